/*
 * A WebView subclass whose constructor adds nothing to the base.
 */
namespace SymeRia.Controls
{
    public class ExtendedWebView : WebView
    {
        public ExtendedWebView()
        {
        }
    }
}
