// Stand-in for Android.App.Application.Context and its PackageManager: the installed package is the app's own
// assembly (the running Application's), and its version code is the ApplicationVersion that the app's build stamps on
// it ([AssemblyMetadata("ApplicationVersion", ...)]).
using Microsoft.Maui;

namespace Android.App
{
    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public string PackageName => PhoneDevice.AppAssembly.GetName().Name;

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
    }
}

namespace Android.Content.PM
{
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
}
