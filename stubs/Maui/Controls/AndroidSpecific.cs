// Stand-in for Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific: Android's tab settings, kept on the TabbedPage.
using Android = Microsoft.Maui.Controls.PlatformConfiguration.Android;
using FormsElement = Microsoft.Maui.Controls.TabbedPage;

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;

public enum ToolbarPlacement
{
    Default,
    Bottom
}

public static class TabbedPage
{
    static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.Create("ToolbarPlacement", ToolbarPlacement.Default);

    public static IPlatformElementConfiguration<Android, FormsElement> SetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsElement> config, ToolbarPlacement value)
    {
        // The value is only stored; unlike MAUI on Android, Bottom moves no tab bar here.
        config.Element.SetValue(ToolbarPlacementProperty, value);
        return config;
    }
}
