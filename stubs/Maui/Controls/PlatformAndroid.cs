// Stand-in for Microsoft.Maui.Controls.PlatformConfiguration: the Android platform, as the type argument of On<T>().
namespace Microsoft.Maui.Controls.PlatformConfiguration;

public sealed class Android : IConfigPlatform
{
}
