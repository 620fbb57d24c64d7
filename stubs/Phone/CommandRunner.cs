// Stand-in for the phone itself (Android and MAUI's renderer): part of the phone host.
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace PhoneHost;

// Starts the app as Android and MAUI would and runs the host's commands against it; the console Program and the tests
// drive it. Run posts a command to the UI thread, waits until the app is idle and returns the screen as text.
public sealed class CommandRunner : IDisposable
{
    // How long an async void handler that is neither working nor showing an alert is waited for (it may be awaiting a
    // popup's or a page's result). Longer than LoadingPage's 3-second retry delay.
    static readonly TimeSpan QuietPeriod = TimeSpan.FromSeconds(5);

    // How long the app must stay idle before the screen is taken (a network answer may be on its way back to the UI).
    static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(50);

    readonly UiThread ui = new UiThread();
    Application app;
    Screen last;
    int openedShown;

    public CommandRunner(string dataFolder)
    {
        ui.Post(_ =>
        {
            PhoneDevice.Init(dataFolder, ui);
            // A new start has no popups or alerts left over from the app run before it in this process (both are static).
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                MopupService.Instance.PopAllAsync(false);
            }
            foreach (var alert in Alert.Open)
            {
                alert.Answer(null);
            }
            app = SymeRia.MauiProgram.CreateMauiApp().CreateApplication();
            app.SendStart();
            FirstScreen = Show();
        }, null);
        WaitUntilIdle();
    }

    // The screen as the app first showed it, before its start-up work went on (Run("") shows it once idle).
    public string FirstScreen { get; private set; }

    // Runs one command (an empty one only shows the screen) and returns the screen after it, led by a line saying
    // why, if the command could not be done.
    public string Run(string command)
    {
        var error = Execute(command.Trim());
        WaitUntilIdle();
        string screen = null;
        ui.Send(_ => screen = Show(), null);
        return error == null ? screen : "? " + error + "\n" + screen;
    }

    public void Dispose() => ui.Stop();

    string Execute(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return null;
        }
        var rest = string.Join(" ", words.Skip(1));
        if (Alert.Open.Count > 0 && words[0] != "answer" && words[0] != "back")
        {
            return "an alert is open: answer it";
        }

        switch (words[0])
        {
            case "tap":
                return Do(Find(rest), Tap);
            case "toggle":
                return Do(Find(rest), control => control.Target switch
                {
                    Switch toggle => () => toggle.IsToggled = !toggle.IsToggled,
                    CheckBox check => () => check.IsChecked = !check.IsChecked,
                    _ => null
                });
            case "type":
                return DoWith(words, (control, text) => control.Target switch
                {
                    Entry entry => () =>
                    {
                        entry.Focus();
                        // Sets the whole text at once, so TextChanged fires once rather than per
                        // keystroke as on a phone keyboard.
                        entry.Text = text;
                        entry.Unfocus();
                    },
                    Editor editor => () =>
                    {
                        editor.Focus();
                        editor.Text = text;
                        editor.Unfocus();
                    },
                    _ => null
                });
            case "pick":
                return DoWith(words, (control, item) => control.Target is Picker picker && picker.Items.Contains(item)
                    ? () => picker.SelectedIndex = picker.Items.IndexOf(item)
                    : null);
            case "date":
                return DoWith(words, (control, value) =>
                    control.Target is DatePicker picker && DateTime.TryParseExact(value, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        ? () => picker.Date = date
                        : null);
            case "time":
                return DoWith(words, (control, value) =>
                    control.Target is TimePicker picker && DateTime.TryParseExact(value, new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                        ? () =>
                        {
                            picker.Focus();
                            picker.Time = time.TimeOfDay;
                            picker.Unfocus();
                        }
                        : null);
            case "back":
                ui.Post(_ => Back(), null);
                return null;
            case "answer":
                var alert = Alert.Open.LastOrDefault();
                if (alert == null || !alert.Buttons.Contains(rest))
                {
                    return "no alert button " + rest;
                }
                ui.Post(_ => alert.Answer(rest), null);
                return null;
            case "resume":
                ui.Post(_ => app.SendResume(), null);
                return null;
            default:
                return "unknown command " + words[0];
        }
    }

    // A control by its number on the last screen, or by its text where that is unique.
    ScreenControl Find(string name)
    {
        if (last == null)
        {
            return null;
        }
        if (int.TryParse(name, out var number))
        {
            return last.Controls.FirstOrDefault(c => c.Number == number);
        }
        var named = last.Controls.Where(c => c.Text?.Trim() == name).ToList();
        return named.Count == 1 ? named[0] : null;
    }

    string Do(ScreenControl control, Func<ScreenControl, Action> action)
    {
        var work = control == null ? null : action(control);
        if (work == null)
        {
            return control == null ? "no such control" : "that control can't do this";
        }
        ui.Post(_ => work(), null);
        return null;
    }

    // For "verb N VALUE": N is the first word, or the first words when a control's text names it.
    string DoWith(string[] words, Func<ScreenControl, string, Action> action)
    {
        for (var i = 2; i <= words.Length; i++)
        {
            var control = Find(string.Join(" ", words.Skip(1).Take(i - 1)));
            if (control != null)
            {
                return Do(control, c => action(c, string.Join(" ", words.Skip(i))));
            }
        }
        return "no such control";
    }

    static Action Tap(ScreenControl control)
    {
        if (control.Owner is ListView list)
        {
            return () => list.NotifyItemTapped(control.Target);
        }
        if (control.Owner is TabbedPage tabs)
        {
            return () => tabs.CurrentPage = (Page)control.Target;
        }
        // On a phone, tapping a picker opens its dialog; here a tap does nothing and the pick,
        // date and time commands set the value.
        return control.Target switch
        {
            ToolbarItem item => item.Activate,
            Button button => button.SendClicked,
            Switch toggle => () => toggle.IsToggled = !toggle.IsToggled,
            CheckBox check => () => check.IsChecked = !check.IsChecked,
            Entry or Editor => () => ((VisualElement)control.Target).Focus(),
            Picker or DatePicker or TimePicker => null,
            View view => () =>
            {
                foreach (var gesture in view.GestureRecognizers.ToList())
                {
                    gesture.SendTapped(view);
                }
            },
            _ => null
        };
    }

    // The back button: it dismisses an open alert (answered with no button); else the top popup or page may take it
    // (OnBackButtonPressed); if not, it is popped.
    void Back()
    {
        var alert = Alert.Open.LastOrDefault();
        if (alert != null)
        {
            alert.Answer(null);
            return;
        }
        var popups = MopupService.Instance.PopupStack;
        if (popups.Count > 0)
        {
            if (!popups[popups.Count - 1].SendBackButtonPressed())
            {
                MopupService.Instance.PopAsync();
            }
            return;
        }

        var path = Screen.Path(app.MainPage);
        if (path[path.Count - 1].SendBackButtonPressed())
        {
            return;
        }
        // With no page to pop, nothing happens here, whereas Android's back button would leave the
        // app.
        path.OfType<NavigationPage>().LastOrDefault(n => n.NavigationStack.Count > 1)?.PopAsync();
    }

    string Show()
    {
        List<string> opened;
        lock (PhoneDevice.Opened)
        {
            opened = PhoneDevice.Opened.Skip(openedShown).ToList();
            openedShown = PhoneDevice.Opened.Count;
        }
        var errors = new List<Exception>();
        while (ui.Errors.TryDequeue(out var error))
        {
            errors.Add(error);
        }
        last = new Screen(opened, errors);
        return last.ToString();
    }

    // Idle: no UI work queued or running, no HTTP request in flight, and no async void handler still running, unless
    // it is waiting on an open alert or nothing has happened for the quiet period; then settled for a moment.
    void WaitUntilIdle()
    {
        var sinceWork = System.Diagnostics.Stopwatch.StartNew();
        var sinceBusy = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            Thread.Sleep(10);
            if (ui.Pending > 0 || Volatile.Read(ref PhoneDevice.RequestsInFlight) > 0)
            {
                sinceWork.Restart();
                sinceBusy.Restart();
            }
            else if (ui.Operations > 0 && Alert.Open.Count == 0 && sinceWork.Elapsed < QuietPeriod)
            {
                sinceBusy.Restart();
            }
            else if (sinceBusy.Elapsed >= Settle)
            {
                return;
            }
        }
    }
}
