// Stand-in for Microsoft.Maui.Controls platform configuration: On<TPlatform>() gives an element's platform-specific settings.
namespace Microsoft.Maui.Controls;

public interface IConfigPlatform
{
}

public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
{
    TElement Element { get; }
}

sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
    where TPlatform : IConfigPlatform where TElement : Element
{
    public PlatformElementConfiguration(TElement element)
    {
        Element = element;
    }

    public TElement Element { get; }
}
