// Stand-in for Microsoft.Maui (core): the value types and enums the controls take.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui;

public readonly struct Thickness
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
    {
    }

    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
    {
    }

    public Thickness(double left, double top, double right, double bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public double Left { get; }
    public double Top { get; }
    public double Right { get; }
    public double Bottom { get; }

    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
}

public enum GridUnitType
{
    Absolute,
    Star,
    Auto
}

public readonly struct GridLength
{
    public GridLength(double value) : this(value, GridUnitType.Absolute)
    {
    }

    public GridLength(double value, GridUnitType type)
    {
        Value = value;
        GridUnitType = type;
    }

    public double Value { get; }
    public GridUnitType GridUnitType { get; }

    public static readonly GridLength Auto = new(1, GridUnitType.Auto);
    public static readonly GridLength Star = new(1, GridUnitType.Star);
}

public readonly struct SizeRequest
{
    public SizeRequest(Size request)
    {
        Request = request;
    }

    public Size Request { get; }
}

public enum TextAlignment
{
    Start,
    Center,
    End
}

public enum LineBreakMode
{
    WordWrap,
    TailTruncation
}

public enum TextType
{
    Text,
    Html
}

public enum Aspect
{
    AspectFit
}

/// <summary>
/// Only Numeric exists here; MAUI's Keyboard also has Default, Text, Email, Telephone, Url and
/// others.
/// </summary>
public sealed class Keyboard
{
    public static Keyboard Numeric { get; } = new();
}
