// Stand-in for Microsoft.Maui.Controls.Hosting: UseMauiApp<TApp>() names the app class the builder creates.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
    {
        builder.CreateApplication = () => new TApp();
        return builder;
    }
}
