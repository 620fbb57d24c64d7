// Stand-in for Microsoft.Maui.Controls: ListView with cells realized from its templates (rows and group headers).
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class DataTemplate
{
    readonly Func<object> loadTemplate;

    public DataTemplate(Func<object> loadTemplate)
    {
        this.loadTemplate = loadTemplate;
    }

    internal object CreateContent()
    {
        return loadTemplate();
    }
}

public abstract class Cell : Element
{
    public bool IsGroupHeader { get; internal set; }
}

public class ViewCell : Cell
{
    View view;

    public View View
    {
        get => view;
        set
        {
            RemoveLogicalChild(view);
            view = value;
            AddLogicalChild(value);
        }
    }
}

public enum ListViewCachingStrategy
{
    RetainElement,
    RecycleElement
}

public enum SeparatorVisibility
{
    Default,
    None
}

public enum ScrollToPosition
{
    Start
}

public class ItemTappedEventArgs : EventArgs
{
    public ItemTappedEventArgs(object item)
    {
        Item = item;
    }

    public object Item { get; }
}

public class ListView : View
{
    readonly List<INotifyCollectionChanged> observed = new();
    List<Cell> cells = new();
    IEnumerable itemsSource;
    DataTemplate itemTemplate;
    DataTemplate groupHeaderTemplate;
    bool isGroupingEnabled;
    object header;

    public ListView() : this(ListViewCachingStrategy.RetainElement)
    {
    }

    // Whatever the strategy, a cell is kept for its item while the item stays in the list.
    public ListView(ListViewCachingStrategy cachingStrategy)
    {
    }

    /// <summary>
    /// These are plain properties without change notification, unlike MAUI's bindable ones.
    /// </summary>
    public bool HasUnevenRows { get; set; }
    public SeparatorVisibility SeparatorVisibility { get; set; }
    public Color SeparatorColor { get; set; }
    public object SelectedItem { get; set; }
    public IEnumerable ItemsSource { get => itemsSource; set => Change(ref itemsSource, value); }
    public DataTemplate ItemTemplate { get => itemTemplate; set => Change(ref itemTemplate, value); }
    public DataTemplate GroupHeaderTemplate { get => groupHeaderTemplate; set => Change(ref groupHeaderTemplate, value); }
    public bool IsGroupingEnabled { get => isGroupingEnabled; set => Change(ref isGroupingEnabled, value); }

    public object Header
    {
        get => header;
        set
        {
            RemoveLogicalChild(header as Element);
            header = value;
            AddLogicalChild(value as Element);
            OnPropertyChanged();
        }
    }

    // Group headers (BindingContext the group) and rows (BindingContext the item) in the order shown.
    public IReadOnlyList<Cell> RealizedCells => cells;

    // The group (or item) the list was last scrolled to; the list is shown from there (a group from its header, which
    // stays in view above its first item on a phone).
    public object ScrolledTo { get; private set; }

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
    {
        // Only records the target: no scrolling happens, and position and animated are ignored.
        ScrolledTo = group ?? item;
        OnPropertyChanged(nameof(ScrolledTo));
    }

    public void NotifyItemTapped(object item)
    {
        // No ItemSelected event is raised, unlike MAUI's ListView when the selection changes.
        SelectedItem = item;
        ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
    }

    void Change<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        field = value;
        OnPropertyChanged(propertyName);
        Realize(false);
    }

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        Realize(true);
    }

    // Builds the cells for the current items; when the collection changed, an item still there keeps its cell.
    void Realize(bool reuse)
    {
        foreach (var collection in observed)
            collection.CollectionChanged -= OnCollectionChanged;
        observed.Clear();
        Observe(itemsSource);

        var old = cells;
        var kept = reuse ? new List<Cell>(old) : new List<Cell>();
        cells = new List<Cell>();
        if (itemsSource != null)
        {
            foreach (var entry in itemsSource)
            {
                if (!isGroupingEnabled)
                {
                    cells.Add(Reuse(kept, entry, false) ?? CreateCell(itemTemplate, entry, false));
                    continue;
                }
                if (groupHeaderTemplate != null)
                    cells.Add(Reuse(kept, entry, true) ?? CreateCell(groupHeaderTemplate, entry, true));
                if (entry is not IEnumerable group)
                    continue;
                Observe(group);
                foreach (var item in group)
                    cells.Add(Reuse(kept, item, false) ?? CreateCell(itemTemplate, item, false));
            }
        }
        foreach (var cell in old.Except(cells))
            RemoveLogicalChild(cell);
        OnPropertyChanged(nameof(RealizedCells));
    }

    void Observe(object collection)
    {
        if (collection is not INotifyCollectionChanged notifier)
            return;
        notifier.CollectionChanged += OnCollectionChanged;
        observed.Add(notifier);
    }

    static Cell Reuse(List<Cell> old, object item, bool isGroupHeader)
    {
        var index = old.FindIndex(c => c.IsGroupHeader == isGroupHeader && ReferenceEquals(c.BindingContext, item));
        if (index < 0)
            return null;
        var cell = old[index];
        old.RemoveAt(index);
        return cell;
    }

    Cell CreateCell(DataTemplate template, object item, bool isGroupHeader)
    {
        // Without an ItemTemplate, the row is a Label with the item's ToString text; MAUI shows a
        // TextCell with that text.
        var content = template != null ? template.CreateContent() : new Label { Text = item?.ToString() };
        var cell = content as Cell ?? new ViewCell { View = (View)content };
        cell.IsGroupHeader = isGroupHeader;
        cell.BindingContext = item;
        AddLogicalChild(cell);
        return cell;
    }
}
