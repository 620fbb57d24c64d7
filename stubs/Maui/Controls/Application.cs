// Stand-in for Microsoft.Maui.Controls: the application with its main page, its start and its resume.
namespace Microsoft.Maui.Controls;

public class Application : Element
{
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

    /// <summary>
    /// Unlike MAUI, starting calls no OnStart override; it only makes the main page appear.
    /// </summary>
    public void SendStart()
    {
        running = true;
        mainPage?.SendAppearing();
    }

    public void SendResume()
    {
        OnResume();
    }

    protected virtual void OnResume()
    {
    }
}
