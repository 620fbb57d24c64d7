// Stand-in for Plugin.DeviceInfo.Abstractions: the device description CrossDeviceInfo.Current gives.
namespace Plugin.DeviceInfo.Abstractions;

public interface IDeviceInfo
{
    string Id { get; }

    string Model { get; }

    Platform Platform { get; }
}

public enum Platform
{
    Unknown,
    Android
}
