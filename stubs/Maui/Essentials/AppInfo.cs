// Stand-in for the phone's AppInfo (Microsoft.Maui.ApplicationModel): the installed app is the assembly of the running
// Application, with the ApplicationDisplayVersion and ApplicationVersion its build stamps on it.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui;

internal sealed class PhoneAppInfo : IAppInfo
{
    public string PackageName => PhoneDevice.AppAssembly.GetName().Name;

    public string Name => PhoneDevice.AppAssembly.GetName().Name;

    public string VersionString => PhoneDevice.AppMetadata(PhoneDevice.AppAssembly, "ApplicationDisplayVersion");

    public Version Version => Version.Parse(VersionString);

    public string BuildString => PhoneDevice.AppMetadata(PhoneDevice.AppAssembly, "ApplicationVersion");

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI() => PhoneDevice.Open("settings:" + PackageName);
}
