// Stand-in for the device side of Microsoft.Maui.Essentials: what a platform build of the package supplies on a
// phone. It registers the phone's implementations through the package's own registration points.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui;

public static class PhoneDevice
{
    // Addresses and e-mails the app asked the phone to open, in order, for the host to show.
    public static List<string> Opened = new List<string>();

    // HTTP requests sent through ModernHttpClient.NativeMessageHandler and not yet answered.
    public static int RequestsInFlight;

    internal static PhoneStore SecureStore;
    internal static PhoneStore DeviceStore;
    internal static string Id;

    public static void Init(string dataFolder, SynchronizationContext ui)
    {
        Directory.CreateDirectory(dataFolder);
        SecureStore = new PhoneStore(Path.Combine(dataFolder, "securestorage.json"));

        DeviceStore = new PhoneStore(Path.Combine(dataFolder, "device.json"));
        if (!DeviceStore.TryGet("id", out Id))
        {
            Id = Guid.NewGuid().ToString("N").Substring(0, 16);
            DeviceStore.Set("id", Id);
        }

        lock (Opened)
        {
            Opened.Clear();
        }

        Preferences.SetDefault(new PhonePreferences(dataFolder));
        SecureStorage.SetDefault(new PhoneSecureStorage());
        Connectivity.SetCurrent(new PhoneConnectivity());
        DeviceInfo.SetCurrent(new PhoneDeviceInfo());
        DeviceDisplay.SetCurrent(new PhoneDeviceDisplay());
        Browser.SetDefault(new PhoneBrowser());
        Launcher.SetDefault(new PhoneLauncher());
        Email.SetDefault(new PhoneEmail());
        AppInfo.SetCurrent(new PhoneAppInfo());
        MainThread.SetCustomImplementation(() => SynchronizationContext.Current == ui, action => ui.Post(_ => action(), null));
    }

    // The installed app: the assembly of the running Application (the app's App class), with the versions its build
    // stamps on it as [AssemblyMetadata].
    internal static Assembly AppAssembly => Microsoft.Maui.Controls.Application.Current.GetType().Assembly;

    internal static string AppMetadata(Assembly app, string key) =>
        app.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

    internal static void Open(string address)
    {
        lock (Opened)
        {
            Opened.Add(address);
        }
    }
}
