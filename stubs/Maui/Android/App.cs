// Stand-in for .NET for Android's Android.App: the attributes MainActivity and MainApplication declare themselves with
// (nothing reads them here: the phone host, stubs/Phone, starts the app in their place) and Application.Context, the
// installed app (see Android.Content.Context).
using Android.Content.PM;

namespace Android.App;

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public ConfigChanges ConfigurationChanges { get; set; }

    public LaunchMode LaunchMode { get; set; }

    public string Theme { get; set; }

    public bool MainLauncher { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}

public class Application
{
    public static Android.Content.Context Context { get; } = new Android.Content.Context();
}
