/*
 * A ContentPage subclass whose empty constructor sets no content.
 */
namespace SymeRia.Controls
{
    public class CustomWebChatPage : ContentPage
    {
        public CustomWebChatPage()
        {
        }
    }
}
