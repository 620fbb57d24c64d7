// Stand-in for the phone's alert dialogs (MAUI's DisplayAlert/DisplayActionSheet): open until the phone host answers.
namespace Microsoft.Maui.Controls;

public sealed class Alert
{
    static readonly List<Alert> open = new();
    readonly TaskCompletionSource<string> answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

    Alert(string title, string message, string[] buttons)
    {
        Title = title;
        Message = message;
        Buttons = buttons;
    }

    public static IReadOnlyList<Alert> Open
    {
        get
        {
            lock (open)
                return open.ToList();
        }
    }

    public string Title { get; }
    public string Message { get; }
    public IReadOnlyList<string> Buttons { get; }

    public void Answer(string button)
    {
        lock (open)
            open.Remove(this);
        answer.TrySetResult(button);
    }

    internal static Task<string> Show(string title, string message, string[] buttons)
    {
        var alert = new Alert(title, message, buttons);
        lock (open)
            open.Add(alert);
        return alert.answer.Task;
    }
}
