// Stand-in for Microsoft.Maui.Controls: the views the pages create, with the events the phone host raises on them.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Label : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create<string>("Text");
    static readonly BindableProperty TextColorProperty = BindableProperty.Create<Color>("TextColor");

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Label));
    public FontAttributes FontAttributes { get; set; }
    public LineBreakMode LineBreakMode { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }
    public TextType TextType { get; set; }
}

public class Button : View
{
    static readonly BindableProperty TextProperty = BindableProperty.Create<string>("Text");
    static readonly BindableProperty TextColorProperty = BindableProperty.Create<Color>("TextColor");

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Button));
    public Color BorderColor { get; set; }
    public double BorderWidth { get; set; } = -1;
    public int CornerRadius { get; set; } = -1;
    public ICommand Command { get; set; }

    public event EventHandler Clicked;

    public void SendClicked()
    {
        if (!IsEnabled)
            return;
        // Only IsEnabled is checked here, so the command runs even while its CanExecute is false,
        // which in MAUI disables the button. The command also always gets null, since this stub
        // has no CommandParameter.
        Command?.Execute(null);
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue)
    {
        OldTextValue = oldTextValue;
        NewTextValue = newTextValue;
    }

    public string OldTextValue { get; }
    public string NewTextValue { get; }
}

public class InputView : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create<string>("Text", null, BindingMode.TwoWay,
        (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
    static readonly BindableProperty TextColorProperty = BindableProperty.Create<Color>("TextColor");

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(InputView));
    public FontAttributes FontAttributes { get; set; }
    public Keyboard Keyboard { get; set; }

    public event EventHandler<TextChangedEventArgs> TextChanged;
}

public class Entry : InputView
{
    public TextAlignment HorizontalTextAlignment { get; set; }

    // The phone host types text without the keyboard's return key, so the event is never raised.
    public event EventHandler Completed { add { } remove { } }
}

public class Editor : InputView
{
}

public class Picker : View
{
    static readonly BindableProperty TitleProperty = BindableProperty.Create<string>("Title");
    static readonly BindableProperty TextColorProperty = BindableProperty.Create<Color>("TextColor");
    static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", -1, BindingMode.TwoWay,
        (b, o, n) => ((Picker)b).OnSelectedIndexChanged((int)n),
        (b, v) => Math.Clamp((int)v, -1, ((Picker)b).Items.Count - 1));
    static readonly BindableProperty SelectedItemProperty = BindableProperty.Create<object>("SelectedItem", null, BindingMode.TwoWay,
        (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
    readonly ObservableCollection<string> items = new();
    IList itemsSource;
    Binding itemDisplayBinding;
    bool resetting;

    public Picker()
    {
        items.CollectionChanged += (s, e) =>
        {
            if (!resetting)
                ClampSelectedIndex();
        };
    }

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Picker));
    /// <summary>
    /// Items stays writable while ItemsSource is set, and the next ItemsSource change clears it.
    /// MAUI locks Items while ItemsSource is set and throws InvalidOperationException on any change
    /// to it.
    /// </summary>
    public IList<string> Items => items;
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public IList ItemsSource
    {
        get => itemsSource;
        set
        {
            if (itemsSource is INotifyCollectionChanged oldSource)
                oldSource.CollectionChanged -= OnItemsSourceChanged;
            itemsSource = value;
            if (value is INotifyCollectionChanged newSource)
                newSource.CollectionChanged += OnItemsSourceChanged;
            OnPropertyChanged();
            ResetItems();
        }
    }

    public Binding ItemDisplayBinding
    {
        get => itemDisplayBinding;
        set
        {
            itemDisplayBinding = value;
            ResetItems();
        }
    }

    public event EventHandler SelectedIndexChanged;

    void OnItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        ResetItems();
    }

    // With an ItemsSource, Items holds the text shown for each of its items.
    void ResetItems()
    {
        if (itemsSource == null)
            return;
        resetting = true;
        items.Clear();
        foreach (var item in itemsSource)
            items.Add(GetDisplayText(item));
        resetting = false;
        ClampSelectedIndex();
    }

    string GetDisplayText(object item)
    {
        if (itemDisplayBinding == null)
            return item?.ToString();
        return itemDisplayBinding.TryGetValue(item, null, out var value, out _, out _) ? itemDisplayBinding.GetSourceValue(value, typeof(string))?.ToString() : null;
    }

    void ClampSelectedIndex()
    {
        var oldIndex = SelectedIndex;
        SelectedIndex = Math.Clamp(oldIndex, -1, items.Count - 1);
        if (SelectedIndex == oldIndex)
            UpdateSelectedItem(oldIndex);
    }

    void OnSelectedIndexChanged(int index)
    {
        UpdateSelectedItem(index);
        SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }

    void UpdateSelectedItem(int index)
    {
        if (index == -1)
            SelectedItem = null;
        else if (itemsSource != null)
            SelectedItem = itemsSource[index];
        else
            SelectedItem = items[index];
    }

    void OnSelectedItemChanged(object item)
    {
        SelectedIndex = itemsSource != null ? itemsSource.IndexOf(item) : items.IndexOf(item as string);
    }
}

/// <summary>
/// Carries only the new date, while MAUI's DateChangedEventArgs also has OldDate, passed to its
/// constructor before the new date.
/// </summary>
public class DateChangedEventArgs : EventArgs
{
    public DateChangedEventArgs(DateTime newDate)
    {
        NewDate = newDate;
    }

    public DateTime NewDate { get; }
}

public class DatePicker : View
{
    public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", DateTime.Today, BindingMode.TwoWay,
        (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)n)),
        (b, v) => ((DatePicker)b).Clamp(((DateTime)v).Date));
    /// <summary>
    /// Nothing here stops MinimumDate from being later than MaximumDate, whereas MAUI rejects such
    /// a limit with an ArgumentException.
    /// </summary>
    static readonly BindableProperty MinimumDateProperty = BindableProperty.Create("MinimumDate", new DateTime(1900, 1, 1),
        propertyChanged: (b, o, n) => ((DatePicker)b).Date = ((DatePicker)b).Date, coerceValue: (b, v) => ((DateTime)v).Date);
    static readonly BindableProperty MaximumDateProperty = BindableProperty.Create("MaximumDate", new DateTime(2100, 12, 31),
        propertyChanged: (b, o, n) => ((DatePicker)b).Date = ((DatePicker)b).Date, coerceValue: (b, v) => ((DateTime)v).Date);

    public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
    public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    public string Format { get; set; } = "d";

    public event EventHandler<DateChangedEventArgs> DateSelected;

    DateTime Clamp(DateTime date)
    {
        return date < MinimumDate ? MinimumDate : date > MaximumDate ? MaximumDate : date;
    }
}

public class TimePicker : View
{
    public static readonly BindableProperty TimeProperty = BindableProperty.Create("Time", TimeSpan.Zero, BindingMode.TwoWay,
        validateValue: v => (TimeSpan)v >= TimeSpan.Zero && (TimeSpan)v < TimeSpan.FromDays(1));

    public TimeSpan Time { get => (TimeSpan)GetValue(TimeProperty); set => SetValue(TimeProperty, value); }
    public string Format { get; set; } = "t";
    public double FontSize { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(TimePicker));
}

public class ToggledEventArgs : EventArgs
{
    public ToggledEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

public class Switch : View
{
    static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", false, BindingMode.TwoWay,
        (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

    public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

    public event EventHandler<ToggledEventArgs> Toggled;
}

public class CheckedChangedEventArgs : EventArgs
{
    public CheckedChangedEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

public class CheckBox : View
{
    static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", false, BindingMode.TwoWay,
        (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
}

public abstract class ImageSource : Element
{
    public static ImageSource FromFile(string file)
    {
        return new FileImageSource { File = file };
    }

    /// <summary>
    /// Every string becomes a FileImageSource, web addresses included, whereas MAUI turns an
    /// absolute URI whose scheme is not file into a UriImageSource.
    /// </summary>
    public static implicit operator ImageSource(string source) => FromFile(source);
}

public sealed class FileImageSource : ImageSource
{
    public string File { get; set; }
}

public class Image : View
{
    static readonly BindableProperty SourceProperty = BindableProperty.Create<ImageSource>("Source");

    public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public Aspect Aspect { get; set; }
}

public abstract class Brush : Element
{
    public static implicit operator Brush(Color color) => new SolidColorBrush { Color = color };
}

public sealed class SolidColorBrush : Brush
{
    public Color Color { get; set; }
}

public class BoxView : View
{
    static readonly BindableProperty ColorProperty = BindableProperty.Create<Color>("Color");

    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class ActivityIndicator : View
{
    static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning", false);

    public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
    public Color Color { get; set; }
}

public abstract class WebViewSource : BindableObject
{
    public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
}

public sealed class UrlWebViewSource : WebViewSource
{
    public string Url { get; set; }
}

public sealed class HtmlWebViewSource : WebViewSource
{
    public string Html { get; set; }
}

public class WebView : View
{
    static readonly BindableProperty SourceProperty = BindableProperty.Create<WebViewSource>("Source");

    public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

    // No page is rendered, so a script finds nothing to run on: its result is null, as for an undefined value.
    public Task<string> EvaluateJavaScriptAsync(string script)
    {
        return Task.FromResult<string>(null);
    }

    public void Eval(string script)
    {
        // No page is rendered: there is nothing for the script to act on.
    }
}

/// <summary>
/// Has none of MAUI's CarouselView members, such as ItemsSource, Position or CurrentItem.
/// </summary>
public class CarouselView : View
{
}
