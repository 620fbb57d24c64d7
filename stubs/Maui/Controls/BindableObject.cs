// Stand-in for Microsoft.Maui.Controls: bindable properties, their values and change notification.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

public class PropertyChangingEventArgs : EventArgs
{
    public PropertyChangingEventArgs(string propertyName)
    {
        PropertyName = propertyName;
    }

    public string PropertyName { get; }
}

internal enum BindingMode
{
    OneWay,
    TwoWay
}

public sealed class BindableProperty
{
    BindableProperty(string propertyName, Type returnType, object defaultValue, BindingMode defaultBindingMode,
        Action<BindableObject, object, object> propertyChanged, Func<BindableObject, object, object> coerceValue,
        Func<object, bool> validateValue)
    {
        PropertyName = propertyName;
        ReturnType = returnType;
        DefaultValue = defaultValue;
        DefaultBindingMode = defaultBindingMode;
        PropertyChanged = propertyChanged;
        CoerceValue = coerceValue;
        ValidateValue = validateValue;
    }

    public string PropertyName { get; }
    internal Type ReturnType { get; }
    internal object DefaultValue { get; }
    internal BindingMode DefaultBindingMode { get; }
    internal Action<BindableObject, object, object> PropertyChanged { get; }
    internal Func<BindableObject, object, object> CoerceValue { get; }
    internal Func<object, bool> ValidateValue { get; }

    internal static BindableProperty Create<T>(string propertyName, T defaultValue = default, BindingMode defaultBindingMode = BindingMode.OneWay,
        Action<BindableObject, object, object> propertyChanged = null, Func<BindableObject, object, object> coerceValue = null,
        Func<object, bool> validateValue = null)
    {
        return new BindableProperty(propertyName, typeof(T), defaultValue, defaultBindingMode, propertyChanged, coerceValue, validateValue);
    }
}

public class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<BindableProperty, object> values = new();
    readonly Dictionary<BindableProperty, BindingExpression> bindings = new();
    object bindingContext;
    bool bindingContextSet;

    public event PropertyChangedEventHandler PropertyChanged;
    public event PropertyChangingEventHandler PropertyChanging;
    public event EventHandler BindingContextChanged;

    public object BindingContext
    {
        get => bindingContext;
        set
        {
            bindingContextSet = true;
            ChangeBindingContext(value);
        }
    }

    internal object GetValue(BindableProperty property)
    {
        return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
    }

    internal void SetValue(BindableProperty property, object value)
    {
        // A value set by hand replaces a one-way binding, as in MAUI.
        if (bindings.TryGetValue(property, out var binding) && binding.Mode == BindingMode.OneWay)
        {
            binding.Unsubscribe();
            bindings.Remove(property);
        }
        // No conversion to the property's type happens here, so a value of another type is stored
        // as given, while MAUI converts it or drops it with a logged warning.
        SetValueCore(property, value, false);
    }

    public void ClearValue(BindableProperty property)
    {
        var old = GetValue(property);
        if (Equals(old, property.DefaultValue))
        {
            values.Remove(property);
            return;
        }
        OnPropertyChanging(property.PropertyName);
        values.Remove(property);
        OnPropertyChanged(property.PropertyName);
        property.PropertyChanged?.Invoke(this, old, property.DefaultValue);
    }

    public void SetBinding(BindableProperty targetProperty, Binding binding)
    {
        var expression = new BindingExpression(this, targetProperty, binding);
        if (bindings.TryGetValue(targetProperty, out var old))
            old.Unsubscribe();
        bindings[targetProperty] = expression;
        expression.Apply();
    }

    internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
    {
        if (property.CoerceValue != null)
            value = property.CoerceValue(this, value);
        // The validator runs on the coerced value and sees only the value, whereas MAUI validates
        // before coercing and also passes the object.
        if (property.ValidateValue != null && !property.ValidateValue(value))
            throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
        var old = GetValue(property);
        if (Equals(old, value))
            return;
        OnPropertyChanging(property.PropertyName);
        values[property] = value;
        if (!fromBinding && bindings.TryGetValue(property, out var binding))
            binding.ApplyToSource();
        OnPropertyChanged(property.PropertyName);
        property.PropertyChanged?.Invoke(this, old, value);
    }

    internal void SetInheritedBindingContext(object value)
    {
        if (!bindingContextSet)
            ChangeBindingContext(value);
    }

    void ChangeBindingContext(object value)
    {
        if (ReferenceEquals(bindingContext, value))
            return;
        OnPropertyChanging(nameof(BindingContext));
        bindingContext = value;
        foreach (var binding in bindings.Values.ToList())
            binding.Apply();
        OnBindingContextChanged();
        OnPropertyChanged(nameof(BindingContext));
    }

    internal virtual void OnBindingContextChanged()
    {
        BindingContextChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// These are internal and not virtual, while MAUI's OnPropertyChanging and OnPropertyChanged
    /// are protected virtual, so a class outside this assembly can neither call nor override them.
    /// </summary>
    internal void OnPropertyChanging([CallerMemberName] string propertyName = null)
    {
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    internal void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
