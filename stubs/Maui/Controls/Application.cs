// Stand-in for Microsoft.Maui.Controls: the application with its main page, modal stack and lifecycle.
namespace Microsoft.Maui.Controls;

public class Application : Element
{
    readonly List<Page> modalPages = new();
    Page mainPage;
    bool running;

    public Application()
    {
        Current = this;
    }

    public static Application Current { get; private set; }

    public Page MainPage
    {
        get => mainPage;
        set
        {
            if (mainPage == value)
                return;
            if (running)
                mainPage?.SendDisappearing();
            RemoveLogicalChild(mainPage);
            mainPage = value;
            AddLogicalChild(value);
            OnPropertyChanged();
            if (running)
                value?.SendAppearing();
        }
    }

    internal IReadOnlyList<Page> ModalPages => modalPages;

    Page TopPage => modalPages.Count > 0 ? modalPages[^1] : mainPage;

    public void SendStart()
    {
        OnStart();
        running = true;
        TopPage?.SendAppearing();
    }

    public void SendSleep()
    {
        OnSleep();
    }

    public void SendResume()
    {
        OnResume();
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnSleep()
    {
    }

    protected virtual void OnResume()
    {
    }

    public override IEnumerable<Element> GetVisualChildren()
    {
        return mainPage == null ? Enumerable.Empty<Element>() : new[] { mainPage };
    }

    internal Task PushModal(Page page)
    {
        if (running)
            TopPage?.SendDisappearing();
        modalPages.Add(page);
        AddLogicalChild(page);
        if (running)
            page.SendAppearing();
        return Task.CompletedTask;
    }

    internal Task<Page> PopModal()
    {
        if (modalPages.Count == 0)
            throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
        var page = modalPages[^1];
        if (running)
            page.SendDisappearing();
        modalPages.RemoveAt(modalPages.Count - 1);
        RemoveLogicalChild(page);
        if (running)
            TopPage?.SendAppearing();
        return Task.FromResult(page);
    }
}
