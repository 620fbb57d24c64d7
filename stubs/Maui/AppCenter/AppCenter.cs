// Stand-in for Microsoft.AppCenter.AppCenter: the install id is made on the phone's first start and kept in its data
// folder, as the SDK keeps it in the app's storage.
using Microsoft.Maui;

namespace Microsoft.AppCenter;

public static class AppCenter
{
    public static Task<Guid?> GetInstallIdAsync()
    {
        if (!PhoneDevice.DeviceStore.TryGet("appCenterInstallId", out var id))
        {
            id = Guid.NewGuid().ToString();
            PhoneDevice.DeviceStore.Set("appCenterInstallId", id);
        }
        return Task.FromResult<Guid?>(Guid.Parse(id));
    }
}
