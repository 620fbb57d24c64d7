// Stand-in for Microsoft.Maui.Controls: pages, their toolbar, appearing/disappearing, back button and navigation.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Page : VisualElement
{
    bool hasAppeared;

    public Page()
    {
        ToolbarItems = new ElementCollection<ToolbarItem>(this);
        Navigation = new NavigationProxy(this);
    }

    public string Title { get; set; }
    public ImageSource IconImageSource { get; set; }
    public ImageSource BackgroundImageSource { get; set; }
    public IList<ToolbarItem> ToolbarItems { get; }
    public bool IsBusy { get; set; }
    public INavigation Navigation { get; }

    public event EventHandler Disappearing;

    public Task DisplayAlert(string title, string message, string cancel)
    {
        return Alert.Show(title, message, new[] { cancel });
    }

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        return Alert.Show(title, message, new[] { accept, cancel }).ContinueWith(t => t.Result == accept, TaskContinuationOptions.ExecuteSynchronously);
    }

    public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
    {
        var all = buttons.Append(destruction).Append(cancel).Where(b => b != null);
        return Alert.Show(title, null, all.ToArray());
    }

    internal void SendAppearing()
    {
        if (hasAppeared)
            return;
        hasAppeared = true;
        OnAppearing();
        ShownChild?.SendAppearing();
    }

    internal void SendDisappearing()
    {
        if (!hasAppeared)
            return;
        hasAppeared = false;
        ShownChild?.SendDisappearing();
        // This Page has no Appearing event and no OnDisappearing override, both of which MAUI's
        // Page has.
        Disappearing?.Invoke(this, EventArgs.Empty);
    }

    public bool SendBackButtonPressed()
    {
        return OnBackButtonPressed();
    }

    internal bool HasAppeared => hasAppeared;

    // The page shown inside this one (a NavigationPage's or TabbedPage's current page).
    internal virtual Page ShownChild => null;

    protected virtual void OnAppearing()
    {
    }

    // A page leaves the back button to the platform unless it overrides this.
    protected virtual bool OnBackButtonPressed()
    {
        return false;
    }
}

public class ContentPage : Page
{
    View content;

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

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }
    Task PushAsync(Page page);
    Task PushAsync(Page page, bool animated);
    Task<Page> PopAsync();
    Task<Page> PopAsync(bool animated);
}

// A page's Navigation: the stack of the NavigationPage it is in.
sealed class NavigationProxy : INavigation
{
    readonly Page page;

    public NavigationProxy(Page page)
    {
        this.page = page;
    }

    NavigationPage NavigationPage
    {
        get
        {
            for (Element e = page; e != null; e = e.Parent)
            {
                if (e is NavigationPage navigationPage)
                    return navigationPage;
            }
            return null;
        }
    }

    NavigationPage Required => NavigationPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

    public IReadOnlyList<Page> NavigationStack => NavigationPage?.NavigationStack ?? Array.Empty<Page>();

    public Task PushAsync(Page page) => Required.PushAsync(page);
    /// <summary>
    /// The animated flag is ignored, and pushes and pops are finished before the returned task is
    /// handed back.
    /// </summary>
    public Task PushAsync(Page page, bool animated) => Required.PushAsync(page);
    public Task<Page> PopAsync() => Required.PopAsync();
    public Task<Page> PopAsync(bool animated) => Required.PopAsync();
}

public class NavigationPage : Page
{
    readonly List<Page> stack = new();

    public NavigationPage(Page root)
    {
        stack.Add(root);
        AddLogicalChild(root);
    }

    public IReadOnlyList<Page> NavigationStack => stack;
    public Page CurrentPage => stack[^1];

    internal override Page ShownChild => CurrentPage;

    internal Task PushAsync(Page page)
    {
        var shown = HasAppeared;
        if (shown)
            CurrentPage.SendDisappearing();
        stack.Add(page);
        AddLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
        if (shown)
            page.SendAppearing();
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync()
    {
        if (stack.Count == 1)
            return Task.FromResult<Page>(null);
        var page = CurrentPage;
        var shown = HasAppeared;
        if (shown)
            page.SendDisappearing();
        stack.RemoveAt(stack.Count - 1);
        RemoveLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
        if (shown)
            CurrentPage.SendAppearing();
        return Task.FromResult(page);
    }
}

public class TabbedPage : Page
{
    Page currentPage;

    public TabbedPage()
    {
        Children = new ElementCollection<Page>(this, OnChildrenChanged);
    }

    public IList<Page> Children { get; }
    public Color BarBackgroundColor { get; set; }
    public Color SelectedTabColor { get; set; }
    public Color UnselectedTabColor { get; set; }
    public object SelectedItem { get => currentPage; set => CurrentPage = value as Page; }

    public Page CurrentPage
    {
        get => currentPage;
        set
        {
            if (currentPage == value)
                return;
            var shown = HasAppeared;
            if (shown)
                currentPage?.SendDisappearing();
            OnPropertyChanging();
            currentPage = value;
            OnPropertyChanged();
            if (shown)
                value?.SendAppearing();
        }
    }

    internal override Page ShownChild => currentPage;

    public IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : IConfigPlatform
    {
        return new PlatformElementConfiguration<T, TabbedPage>(this);
    }

    void OnChildrenChanged()
    {
        if (currentPage == null || !Children.Contains(currentPage))
            CurrentPage = Children.FirstOrDefault();
    }
}

public enum ToolbarItemOrder
{
    Default,
    Primary
}

public class MenuItem : Element
{
    public string Text { get; set; }
    /// <summary>
    /// Unlike MAUI's MenuItem, there is no Command or CommandParameter; only Clicked runs on
    /// Activate.
    /// </summary>
    public ImageSource IconImageSource { get; set; }

    public event EventHandler Clicked;

    public void Activate()
    {
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class ToolbarItem : MenuItem
{
    public ToolbarItem()
    {
    }

    public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
    {
        Text = name;
        IconImageSource = icon;
        Clicked += (s, e) => activated();
        // The priority is dropped: this ToolbarItem has no Priority property, unlike MAUI's.
        Order = order;
    }

    public ToolbarItemOrder Order { get; set; }
}
