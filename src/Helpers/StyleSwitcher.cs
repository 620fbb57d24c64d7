using Microsoft.Maui.Storage;

namespace SymeRia.Helpers
{
    public class StyleSwitcher
    {
        /// <summary>
        /// Only CustomStyle.Dark stores true; any other style, null included, stores false.
        /// </summary>
        public void SwitchStyle(CustomStyle style)
        {
            // RootPage takes its bar colour from the style this key names.
            Preferences.Default.Set("SwitchTheme", style == CustomStyle.Dark);
        }
    }
}
