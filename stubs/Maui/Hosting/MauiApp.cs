// Stand-in for Microsoft.Maui.Hosting: the builder MauiProgram configures and the app it builds.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class MauiAppBuilder
{
    internal Func<Application> CreateApplication { get; set; }

    public MauiApp Build()
    {
        return new MauiApp(CreateApplication ?? throw new InvalidOperationException("UseMauiApp<TApp>() was not called."));
    }
}

public sealed class MauiApp
{
    readonly Func<Application> create;
    Application application;

    internal MauiApp(Func<Application> create)
    {
        this.create = create;
    }

    public static MauiAppBuilder CreateBuilder()
    {
        return new MauiAppBuilder();
    }

    // The app is created once, when the phone host first asks for it.
    public Application CreateApplication()
    {
        return application ??= create();
    }
}
