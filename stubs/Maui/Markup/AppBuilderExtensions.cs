// Stand-in for CommunityToolkit.Maui.Markup: UseMauiCommunityToolkitMarkup() in MauiProgram; the markup extensions
// need nothing registered.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Markup;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder)
    {
        return builder;
    }
}
