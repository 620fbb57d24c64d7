// Stand-in for .NET for Android's Android.Content.Context: the installed package is the app's own assembly (the
// running Application's).
using Microsoft.Maui;

namespace Android.Content;

public class Context
{
    /// <summary>
    /// Assembly name, not Android's manifest package.
    /// </summary>
    public string PackageName => PhoneDevice.AppAssembly.GetName().Name;

    public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
}
