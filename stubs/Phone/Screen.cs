// Stand-in for the phone itself (Android and MAUI's renderer): part of the phone host.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace PhoneHost;

// Something on the screen that can be used, with its number and text (either may name it in a command).
public sealed class ScreenControl
{
    public int Number;
    public string Text;
    public object Target;   // the view, toolbar item, tab page or list item
    public object Owner;    // the TabbedPage of a tab, the ListView of a row
}

// Writes the screen as text: page title, tabs and their bar colour, toolbar, then the visible views in display order;
// an open popup over its page, open alerts, and the addresses the app asked to open. Only the top layer's controls get
// numbers (none while an alert is open: it is answered first).
public sealed class Screen
{
    public readonly List<ScreenControl> Controls = new List<ScreenControl>();
    readonly StringBuilder text = new StringBuilder();
    bool numbered;

    record struct Line(string Text, bool Usable);

    public override string ToString() => text.ToString().TrimEnd('\n');

    // Pages shown from the outermost in: through NavigationPage.CurrentPage and TabbedPage.CurrentPage.
    public static List<Page> Path(Page page)
    {
        var path = new List<Page>();
        while (page != null)
        {
            path.Add(page);
            page = page is NavigationPage navigation ? navigation.CurrentPage : page is TabbedPage tabs ? tabs.CurrentPage : null;
        }
        return path;
    }

    public Screen(IEnumerable<string> opened, IEnumerable<Exception> errors)
    {
        var popups = MopupService.Instance.PopupStack;
        var path = Path(Application.Current.MainPage);
        var alerts = Alert.Open;
        numbered = popups.Count == 0 && alerts.Count == 0;

        var title = path.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
        text.Append("== ").Append(title ?? "(no title)").Append(" ==").Append(path.Any(p => p.IsBusy) ? " (busy)" : "").Append('\n');

        var tabbed = path.OfType<TabbedPage>().LastOrDefault();
        if (tabbed != null)
        {
            text.Append("tabs: ").Append(string.Join(" | ", tabbed.Children.Select(child =>
                Numbered(Number(child, child.Title, tabbed), (child == tabbed.CurrentPage ? "*" : "") + child.Title)))).Append('\n');
            if (tabbed.BarBackgroundColor != null)
            {
                text.Append("tab bar: ").Append(tabbed.BarBackgroundColor.ToHex()).Append('\n');
            }
        }

        var toolbar = path.SelectMany(p => p.ToolbarItems).ToList();
        if (toolbar.Count > 0)
        {
            text.Append("toolbar: ").Append(string.Join(" | ", toolbar.Select(item =>
            {
                var name = item.Text ?? Source(item.IconImageSource);
                return Numbered(Number(item, name), name);
            }))).Append('\n');
        }

        Write(path[path.Count - 1]);

        for (var i = 0; i < popups.Count; i++)
        {
            numbered = i == popups.Count - 1 && alerts.Count == 0;
            text.Append("-- popup --\n");
            Write(popups[i]);
        }

        foreach (var alert in alerts)
        {
            text.Append("-- alert: ").Append(alert.Title).Append(" --\n");
            if (!string.IsNullOrEmpty(alert.Message))
            {
                text.Append(alert.Message).Append('\n');
            }
            text.Append("answer: ").Append(string.Join(" | ", alert.Buttons)).Append('\n');
        }

        foreach (var address in opened)
        {
            text.Append("opened: ").Append(address).Append('\n');
        }

        foreach (var error in errors)
        {
            text.Append("crash: ").Append(error.GetType().Name).Append(": ").Append(error.Message).Append('\n');
        }
    }

    void Write(Element page)
    {
        var lines = new List<Line>();
        Render(page, true, lines);
        foreach (var line in lines)
        {
            text.Append(line.Text).Append('\n');
        }
    }

    int Number(object target, string name, object owner = null)
    {
        if (!numbered)
        {
            return 0;
        }
        var control = new ScreenControl { Number = Controls.Count + 1, Text = name, Target = target, Owner = owner };
        Controls.Add(control);
        return control.Number;
    }

    static string Numbered(int number, string text) => number > 0 ? "[" + number + "] " + text : text;

    static string Source(ImageSource source) => source is FileImageSource file ? file.File : source?.ToString();

    // HTML's text, a line per <br> or paragraph, as a web view or an HTML label shows it.
    static IEnumerable<string> HtmlLines(string html)
    {
        var shown = Regex.Replace(Regex.Replace(html ?? "", @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "");
        return WebUtility.HtmlDecode(shown).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    static bool Tappable(Element element) => element is View view && view.GestureRecognizers.Count > 0;

    void Add(List<Line> lines, int number, string line) => lines.Add(new Line(Numbered(number, line), number > 0));

    void Render(Element element, bool enabled, List<Line> lines)
    {
        if (element is VisualElement visual)
        {
            if (!visual.IsVisible)
            {
                return;
            }
            enabled &= visual.IsEnabled;
        }
        var tap = enabled && Tappable(element);

        switch (element)
        {
            case ListView list:
                RenderList(list, enabled, lines);
                return;
            case Button button:
                Add(lines, enabled ? Number(button, button.Text) : 0, "button: " + button.Text + (enabled ? "" : " (disabled)"));
                return;
            case Entry entry:
                Add(lines, enabled ? Number(entry, entry.Text) : 0, "entry: " + entry.Text);
                return;
            case Editor editor:
                Add(lines, enabled ? Number(editor, editor.Text) : 0, "editor: " + editor.Text);
                return;
            case Picker picker:
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                Add(lines, enabled ? Number(picker, picker.Title) : 0, "picker" + Hint(picker.Title) + ": " + selected + " (" + string.Join(" | ", picker.Items) + ")");
                return;
            case DatePicker date:
                // The date is always written as MM-dd-yyyy and DatePicker.Format is ignored,
                // whereas MAUI shows the date in that format.
                Add(lines, enabled ? Number(date, null) : 0, string.Format(CultureInfo.InvariantCulture, "date: {0:MM-dd-yyyy}", date.Date));
                return;
            case TimePicker time:
                // The time is always written as hours and minutes and TimePicker.Format is
                // ignored, whereas MAUI shows the time in that format.
                Add(lines, enabled ? Number(time, null) : 0, string.Format(CultureInfo.InvariantCulture, "time: {0:hh\\:mm}", time.Time));
                return;
            case Switch toggle:
                Add(lines, enabled ? Number(toggle, null) : 0, "switch: " + (toggle.IsToggled ? "on" : "off"));
                return;
            case CheckBox check:
                Add(lines, enabled ? Number(check, null) : 0, "checkbox: " + (check.IsChecked ? "[x]" : "[ ]"));
                return;
            case Label label:
                if (!string.IsNullOrWhiteSpace(label.Text))
                {
                    // An HTML label keeps only its text, with tags dropped, where MAUI renders the
                    // markup.
                    Add(lines, tap ? Number(label, label.Text) : 0, label.TextType == TextType.Html ? string.Join("\n", HtmlLines(label.Text)) : label.Text);
                }
                return;
            case Image image:
                // An image is written only when it can be tapped, although MAUI draws every
                // visible image.
                if (tap)
                {
                    var name = Source(image.Source);
                    Add(lines, Number(image, name), "image: " + name);
                }
                return;
            case ActivityIndicator indicator:
                if (indicator.IsRunning)
                {
                    Add(lines, 0, "(busy)");
                }
                return;
            case WebView web:
                Add(lines, 0, "web: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource ? "(html)" : ""));
                if (web.Source is HtmlWebViewSource html)
                {
                    foreach (var part in HtmlLines(html.Html))
                    {
                        Add(lines, 0, part);
                    }
                }
                return;
        }

        var number = tap ? Number(element, null) : 0;
        var children = new List<Line>();
        foreach (var child in element.GetVisualChildren())
        {
            Render(child, enabled, children);
        }
        if (number > 0)
        {
            Group(lines, number, "", children);
        }
        else
        {
            lines.AddRange(children);
        }
    }

    static string Hint(string hint) => string.IsNullOrEmpty(hint) ? "" : " (" + hint + ")";

    // A list from the item it was scrolled to: group headers (#) and rows, each through its template.
    void RenderList(ListView list, bool enabled, List<Line> lines)
    {
        if (list.Header is View header)
        {
            Render(header, enabled, lines);
        }

        var cells = list.RealizedCells;
        var start = 0;
        for (var i = 0; list.ScrolledTo != null && i < cells.Count; i++)
        {
            if (Equals(cells[i].BindingContext, list.ScrolledTo))
            {
                start = i;
                break;
            }
        }

        for (var i = start; i < cells.Count; i++)
        {
            var cell = cells[i];
            var number = !cell.IsGroupHeader && enabled ? Number(cell.BindingContext, null, list) : 0;
            var children = new List<Line>();
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                Render(viewCell.View, enabled, children);
            }
            Group(lines, number, cell.IsGroupHeader ? "# " : number > 0 ? "" : "- ", children);
        }
    }

    // A tappable area or list cell on one line: its texts and controls, joined.
    void Group(List<Line> lines, int number, string prefix, List<Line> children)
    {
        if (number > 0)
        {
            Controls[number - 1].Text = string.Join(" | ", children.Where(c => !c.Usable).Select(c => Flat(c.Text)));
        }
        var joined = string.Join(" | ", children.Select(c => Flat(c.Text)));
        lines.Add(new Line(Numbered(number, prefix + joined), number > 0 || children.Any(c => c.Usable)));
    }

    static string Flat(string text) => string.Join(" ", text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
}
