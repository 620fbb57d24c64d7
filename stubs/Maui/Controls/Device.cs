// Stand-in for Microsoft.Maui.Controls.Device: one Android phone with its theme's font sizes.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

public enum NamedSize
{
    Default,
    Micro,
    Small,
    Medium,
    Large
}

public enum TargetIdiom
{
    Phone,
    Tablet
}

public static class Device
{
    public const string iOS = "iOS";
    public const string Android = "Android";

    public static string RuntimePlatform => Android;
    public static TargetIdiom Idiom => TargetIdiom.Phone;

    // The sizes of Android's theme, the same for every kind of view.
    public static double GetNamedSize(NamedSize size, Type targetElementType)
    {
        return size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            _ => 14
        };
    }

    public static void BeginInvokeOnMainThread(Action action)
    {
        MainThread.BeginInvokeOnMainThread(action);
    }
}
