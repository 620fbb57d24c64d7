// Stand-in for Microsoft.Maui.Controls: the element tree (parents, inherited BindingContext) and the base view types.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Element : BindableObject
{
    readonly List<Element> logicalChildren = new();
    Element parent;

    public Element Parent
    {
        get => parent;
        set
        {
            if (parent == value)
                return;
            OnPropertyChanging();
            parent = value;
            if (value != null)
                SetInheritedBindingContext(value.BindingContext);
            OnPropertyChanged();
        }
    }

    public string ClassId { get; set; }

    public virtual IEnumerable<Element> GetVisualChildren()
    {
        return Enumerable.Empty<Element>();
    }

    internal void AddLogicalChild(Element child)
    {
        if (child == null)
            return;
        logicalChildren.Add(child);
        child.Parent = this;
    }

    internal void RemoveLogicalChild(Element child)
    {
        if (child == null || !logicalChildren.Remove(child))
            return;
        if (child.Parent == this)
            child.Parent = null;
    }

    internal override void OnBindingContextChanged()
    {
        foreach (var child in logicalChildren.ToList())
            child.SetInheritedBindingContext(BindingContext);
        base.OnBindingContextChanged();
    }
}

// A list whose items become logical children of its owner while they are in it.
class ElementCollection<T> : Collection<T>
{
    readonly Element owner;
    readonly Action changed;

    public ElementCollection(Element owner, Action changed = null)
    {
        this.owner = owner;
        this.changed = changed;
    }

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        owner.AddLogicalChild(item as Element);
        changed?.Invoke();
    }

    protected override void SetItem(int index, T item)
    {
        owner.RemoveLogicalChild(this[index] as Element);
        base.SetItem(index, item);
        owner.AddLogicalChild(item as Element);
        changed?.Invoke();
    }

    protected override void RemoveItem(int index)
    {
        owner.RemoveLogicalChild(this[index] as Element);
        base.RemoveItem(index);
        changed?.Invoke();
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
            owner.RemoveLogicalChild(item as Element);
        base.ClearItems();
        changed?.Invoke();
    }
}

public class FocusEventArgs : EventArgs
{
}

public interface IViewHandler
{
    void UpdateValue(string property);
}

sealed class ViewHandler : IViewHandler
{
    public void UpdateValue(string property)
    {
        // Nothing is drawn: the phone host reads every value from the view each time it shows the screen.
    }
}

public class VisualElement : Element
{
    public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", true);
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create<Color>("BackgroundColor");
    public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", false,
        propertyChanged: (b, o, n) => ((VisualElement)b).OnIsFocusedChanged((bool)n));
    /// <summary>
    /// These are private here, while MAUI exposes IsEnabledProperty, BackgroundProperty,
    /// WidthRequestProperty and HeightRequestProperty as public fields.
    /// </summary>
    static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", true);
    static readonly BindableProperty BackgroundProperty = BindableProperty.Create<Brush>("Background");
    static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", -1d);
    static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", -1d);
    static VisualElement focused;
    IViewHandler handler;

    public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
    public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
    public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
    public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
    public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
    public bool IsFocused => (bool)GetValue(IsFocusedProperty);

    // Nothing is laid out: sizes are the requested ones.
    public double Width => WidthRequest;
    public double Height => HeightRequest;

    /// <summary>
    /// Never null here, unlike MAUI, where Handler stays null until the view is connected to a
    /// platform view.
    /// </summary>
    public IViewHandler Handler => handler ??= new ViewHandler();

    public event EventHandler<FocusEventArgs> Focused;
    public event EventHandler<FocusEventArgs> Unfocused;

    public SizeRequest Measure(double widthConstraint, double heightConstraint)
    {
        // Returns the requested size, with unset (-1) sides taken as 0, instead of measuring
        // content as MAUI does.
        return new SizeRequest(new Size(Math.Max(0, WidthRequest), Math.Max(0, HeightRequest)));
    }

    // One element holds the focus at a time, as on the phone.
    public bool Focus()
    {
        // Focus always succeeds, even when the element is disabled or hidden; MAUI's Focus can
        // return false when the platform view does not take focus.
        if (focused != this)
            focused?.Unfocus();
        focused = this;
        SetValueCore(IsFocusedProperty, true, false);
        return true;
    }

    public void Unfocus()
    {
        if (focused == this)
            focused = null;
        SetValueCore(IsFocusedProperty, false, false);
    }

    void OnIsFocusedChanged(bool isFocused)
    {
        (isFocused ? Focused : Unfocused)?.Invoke(this, new FocusEventArgs());
    }
}

public class View : VisualElement
{
    static readonly BindableProperty MarginProperty = BindableProperty.Create<Thickness>("Margin");
    static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", LayoutOptions.Fill);
    static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", LayoutOptions.Fill);

    public View()
    {
        GestureRecognizers = new ElementCollection<TapGestureRecognizer>(this);
    }

    public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
    public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
    public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
    /// <summary>
    /// Holds only tap gestures; MAUI's GestureRecognizers is a list of IGestureRecognizer.
    /// </summary>
    public IList<TapGestureRecognizer> GestureRecognizers { get; }
}

public enum LayoutAlignment
{
    Start,
    Center,
    End,
    Fill
}

public readonly struct LayoutOptions
{
    public LayoutOptions(LayoutAlignment alignment, bool expands)
    {
        Alignment = alignment;
        Expands = expands;
    }

    public LayoutAlignment Alignment { get; }
    public bool Expands { get; }

    public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
    public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
    public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
    public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
    public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
}

[Flags]
public enum FontAttributes
{
    None = 0,
    Bold = 1,
    Italic = 2
}

public enum StackOrientation
{
    Vertical,
    Horizontal
}
