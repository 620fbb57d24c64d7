// Stand-in for CommunityToolkit.Maui.Markup: Bind(...) sets a binding and returns the view, for use in initializers.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Markup;

public static class BindableObjectExtensions
{
    public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path, string stringFormat = null)
        where TBindable : BindableObject
    {
        bindable.SetBinding(targetProperty, new Binding(path, stringFormat: stringFormat));
        return bindable;
    }
}
