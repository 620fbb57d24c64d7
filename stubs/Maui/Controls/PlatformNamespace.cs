// Stand-in for Microsoft.Maui.Platform: LoginPage imports the namespace and uses none of it. Nothing is drawn here,
// so the platform-view helpers it holds in MAUI have no members.
namespace Microsoft.Maui.Platform;

public static class ElementExtensions
{
}
