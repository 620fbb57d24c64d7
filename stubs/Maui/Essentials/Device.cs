// Stand-in for the phone's Connectivity, DeviceInfo and DeviceDisplay (Microsoft.Maui.Networking/Devices): one
// Android phone, online over Wi-Fi.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;

namespace Microsoft.Maui;

internal sealed class PhoneConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };

    public NetworkAccess NetworkAccess => NetworkAccess.Internet;

    // The phone stays online, so the event is never raised.
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
}

internal sealed class PhoneDeviceInfo : IDeviceInfo
{
    public string Model => "Pixel 7";

    public string Manufacturer => "Google";

    public string Name => "Pixel 7";

    public string VersionString => "14";

    public Version Version => new Version(14, 0);

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Physical;
}

internal sealed class PhoneDeviceDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    // The phone is never turned, so the event is never raised.
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}
