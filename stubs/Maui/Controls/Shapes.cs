// Stand-in for Microsoft.Maui.Controls.Shapes: the pages import the namespace but draw no shape; Shape is its base type.
namespace Microsoft.Maui.Controls.Shapes;

public abstract class Shape : View
{
}
