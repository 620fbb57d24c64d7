// Stand-in for MAUI's Android entry points (Microsoft.Maui): the base classes of MainActivity and MainApplication. The
// phone host (stubs/Phone) starts the app in their place.
namespace Microsoft.Maui;

public class MauiAppCompatActivity
{
}

public abstract class MauiApplication : Android.App.Application
{
    /// <summary>
    /// Ignores both arguments Android would use.
    /// </summary>
    protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
    {
    }

    protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();
}
