// Stand-in for Plugin.DeviceInfo: CrossDeviceInfo.Current describes the same phone as Microsoft.Maui.Devices.DeviceInfo
// (see PhoneDevice), with the phone's own id kept in its data folder.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo;

public static class CrossDeviceInfo
{
    public static IDeviceInfo Current { get; } = new PhoneDeviceInfo();

    sealed class PhoneDeviceInfo : IDeviceInfo
    {
        public string Id => Microsoft.Maui.PhoneDevice.Id;

        public string Model => Microsoft.Maui.Devices.DeviceInfo.Current.Model;

        public Platform Platform => Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android
            ? Platform.Android
            : Platform.Unknown;
    }
}
