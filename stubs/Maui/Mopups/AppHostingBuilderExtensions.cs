// Stand-in for Mopups.Hosting: ConfigureMopups() in MauiProgram. The popups need no platform hook here: the phone
// host shows MopupService.Instance.PopupStack above the pages.
using Microsoft.Maui.Hosting;

namespace Mopups.Hosting;

public static class AppHostingBuilderExtensions
{
    public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder)
    {
        return builder;
    }
}
