// Stand-in for .NET for Android's Android.Content.PM: MainActivity's configuration values, and the PackageManager whose
// package version code is the ApplicationVersion that the app's build stamps on it
// ([AssemblyMetadata("ApplicationVersion", ...)]).
using Microsoft.Maui;

namespace Android.Content.PM;

[Flags]
public enum ConfigChanges
{
    Orientation = 0x80,
    ScreenLayout = 0x100,
    UiMode = 0x200,
    ScreenSize = 0x400,
    SmallestScreenSize = 0x800,
    Density = 0x1000
}

public enum LaunchMode
{
    SingleInstance = 3
}

public enum PackageInfoFlags
{
}

public class PackageManager
{
    public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
    {
        var app = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == packageName);
        return new PackageInfo { VersionCode = int.Parse(PhoneDevice.AppMetadata(app, "ApplicationVersion")) };
    }
}

public class PackageInfo
{
    public int VersionCode { get; set; }
}
