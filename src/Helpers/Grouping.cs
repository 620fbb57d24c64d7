using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeRia.Helpers
{
    // One group of a grouped ListView: its items, with the Key its header shows.
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; private set; }

        public Grouping(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            foreach (var item in items)
            {
                // Adding through Items, the wrapped list, raises no CollectionChanged. That is
                // harmless here because nothing can be subscribed yet.
                Items.Add(item);
            }
        }
    }
}
