/*
 * A tabbed page subclass whose empty constructor adds no behaviour.
 */
namespace SymeRia.Controls
{
    public class RootTabbedPage : TabbedPage
    {
        public RootTabbedPage()
        {
        }
    }
}
