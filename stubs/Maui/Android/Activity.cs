// Stand-in for the .NET for Android types that MainActivity and MainApplication declare themselves with. Nothing reads
// the attributes here: the phone host (stubs/Phone) starts the app in their place.
namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }

        public Android.Content.PM.LaunchMode LaunchMode { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }
}

namespace Android.Content.PM
{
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
}

namespace Android.OS
{
    // MainActivity imports Android.OS; an activity's OnCreate(Bundle) would take this.
    public sealed class Bundle
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public static class ResourceIdManager
    {
        // On Android this copies the app's resource ids into the library resource classes. Here the generated
        // Resource classes hold constants only and there are no library resources, so there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity
    {
    }

    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        {
        }

        protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();
    }
}
