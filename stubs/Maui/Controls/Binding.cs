// Stand-in for Microsoft.Maui.Controls: bindings with a property path, converter, string format and source.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public sealed class Binding
{
    /// <summary>
    /// Unlike MAUI's Binding, there is no mode, converter parameter or fallback value: the mode
    /// comes from the target property's default, and converters get a null parameter.
    /// </summary>
    public Binding(string path, IValueConverter converter = null, string stringFormat = null, object source = null)
    {
        Path = path;
        Converter = converter;
        StringFormat = stringFormat;
        Source = source;
    }

    internal string Path { get; }
    internal IValueConverter Converter { get; }
    internal string StringFormat { get; }
    internal object Source { get; }

    // Reads the path from source; false when a part of the path can't be read.
    internal bool TryGetValue(object source, Action<INotifyPropertyChanged, string> subscribe, out object value, out object owner, out PropertyInfo leaf)
    {
        value = source;
        owner = null;
        leaf = null;
        if (string.IsNullOrEmpty(Path) || Path == ".")
            return true;
        var parts = Path.Split('.');
        for (int i = 0; i < parts.Length; i++)
        {
            if (value == null)
                return false;
            if (value is INotifyPropertyChanged notifier)
                subscribe?.Invoke(notifier, parts[i]);
            // Only plain dotted property names are followed; MAUI paths can also use indexers such
            // as Items[0], which here find no property and fail.
            var property = value.GetType().GetProperties().FirstOrDefault(p => p.Name == parts[i] && p.GetIndexParameters().Length == 0);
            if (property == null)
                return false;
            owner = value;
            leaf = property;
            value = property.GetValue(value);
        }
        return true;
    }

    internal object GetSourceValue(object value, Type targetType)
    {
        if (Converter != null)
            value = Converter.Convert(value, targetType, null, CultureInfo.CurrentUICulture);
        if (StringFormat != null)
        {
            try
            {
                value = string.Format(StringFormat, value);
            }
            catch (FormatException)
            {
            }
        }
        return value;
    }

    internal static bool TryConvert(ref object value, Type type)
    {
        if (value == null)
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        if (type.IsInstanceOfType(value))
            return true;
        try
        {
            value = System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
        {
            return false;
        }
    }
}

// One applied binding: follows the path from the source, listens to each object on it, writes back for two-way.
sealed class BindingExpression
{
    readonly BindableObject target;
    readonly BindableProperty property;
    readonly Binding binding;
    readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = new();
    object owner;
    PropertyInfo leaf;

    public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
    {
        this.target = target;
        this.property = property;
        this.binding = binding;
    }

    public BindingMode Mode => property.DefaultBindingMode;

    public void Apply()
    {
        Unsubscribe();
        var source = binding.Source ?? target.BindingContext;
        bool found = binding.TryGetValue(source, Subscribe, out var value, out owner, out leaf);
        value = found ? binding.GetSourceValue(value, property.ReturnType) : property.DefaultValue;
        if (Binding.TryConvert(ref value, property.ReturnType))
            target.SetValueCore(property, value, true);
    }

    public void ApplyToSource()
    {
        if (Mode != BindingMode.TwoWay || owner == null || !leaf.CanWrite)
            return;
        object value = target.GetValue(property);
        if (binding.Converter != null)
            value = binding.Converter.ConvertBack(value, leaf.PropertyType, null, CultureInfo.CurrentUICulture);
        if (Binding.TryConvert(ref value, leaf.PropertyType))
            leaf.SetValue(owner, value);
    }

    void Subscribe(INotifyPropertyChanged source, string propertyName)
    {
        PropertyChangedEventHandler handler = (s, e) =>
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
                Apply();
        };
        source.PropertyChanged += handler;
        subscriptions.Add((source, handler));
    }

    public void Unsubscribe()
    {
        foreach (var (source, handler) in subscriptions)
            source.PropertyChanged -= handler;
        subscriptions.Clear();
    }
}

public static class BindableObjectExtensions
{
    /// <summary>
    /// Lacks the mode and converter arguments of MAUI's SetBinding extension.
    /// </summary>
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, string stringFormat = null)
    {
        self.SetBinding(targetProperty, new Binding(path, stringFormat: stringFormat));
    }
}
