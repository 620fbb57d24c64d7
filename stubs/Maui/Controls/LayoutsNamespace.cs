// Stand-in for Microsoft.Maui.Layouts: SettingsPage imports the namespace and uses none of it. Nothing is laid out
// here, so the layout manager interface it holds in MAUI has no members.
namespace Microsoft.Maui.Layouts;

public interface ILayoutManager
{
}
