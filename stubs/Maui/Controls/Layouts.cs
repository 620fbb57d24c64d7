// Stand-in for Microsoft.Maui.Controls: layouts that keep their children (StackLayout, Grid, ContentView, ScrollView, Frame).
namespace Microsoft.Maui.Controls;

public abstract class Layout : View
{
    static readonly BindableProperty PaddingProperty = BindableProperty.Create<Thickness>("Padding");

    protected Layout()
    {
        Children = new ElementCollection<View>(this);
    }

    public IList<View> Children { get; }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    /// <summary>
    /// A plain property here, not a bindable one as in MAUI, so it cannot be bound or styled.
    /// </summary>
    public bool IsClippedToBounds { get; set; }

    public void Add(View child)
    {
        Children.Add(child);
    }

    public override IEnumerable<Element> GetVisualChildren()
    {
        return Children;
    }
}

public class StackLayout : Layout
{
    /// <summary>
    /// Plain properties here, unlike MAUI's bindable ones, and nothing is arranged by them.
    /// </summary>
    public StackOrientation Orientation { get; set; }
    public double Spacing { get; set; }
}

public sealed class RowDefinition
{
    public GridLength Height { get; set; } = GridLength.Star;
}

public sealed class ColumnDefinition
{
    public GridLength Width { get; set; } = GridLength.Star;
}

public class Grid : Layout
{
    static readonly BindableProperty RowProperty = BindableProperty.Create("Row", 0);
    static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", 0);

    public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    public double RowSpacing { get; set; }
    public double ColumnSpacing { get; set; }

    public void Add(View view, int column, int row)
    {
        view.SetValue(ColumnProperty, column);
        view.SetValue(RowProperty, row);
        Children.Add(view);
    }

    // Shown row by row, each row from left to right.
    public override IEnumerable<Element> GetVisualChildren()
    {
        // Unlike MAUI, whose Grid gives its children in the order they were added, they are sorted
        // here by their Row value, then their Column value.
        return base.GetVisualChildren().OrderBy(c => (int)c.GetValue(RowProperty)).ThenBy(c => (int)c.GetValue(ColumnProperty));
    }
}

public class ContentView : View
{
    static readonly BindableProperty PaddingProperty = BindableProperty.Create<Thickness>("Padding");
    View content;

    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

    public View Content
    {
        get => content;
        set
        {
            RemoveLogicalChild(content);
            content = value;
            AddLogicalChild(value);
            OnPropertyChanged();
        }
    }

    public override IEnumerable<Element> GetVisualChildren()
    {
        return content == null ? Enumerable.Empty<Element>() : new[] { content };
    }
}

// Nothing scrolls here: a scroll view shows all of its content.
public class ScrollView : ContentView
{
}

public class Frame : ContentView
{
    public Frame()
    {
        Padding = 20;
    }

    public float CornerRadius { get; set; } = -1;
    public bool HasShadow { get; set; } = true;
}
