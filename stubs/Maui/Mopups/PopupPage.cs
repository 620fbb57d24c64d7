// Stand-in for Mopups.Pages: a page shown as a popup above the app's pages.
using Microsoft.Maui.Controls;

namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    public bool CloseWhenBackgroundIsClicked { get; set; } = true;
}
