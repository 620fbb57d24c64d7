/*
 * Shows a modal popup listing up to five breaks from a schedule model, each as a line that appears
 * only when that break has a positive length. The constructor builds every control in code, fills
 * the break labels from the model, and nests them in a translucent backdrop holding a white card.
 * Pressing OK only raises BtnOKClicked. The page does not dismiss itself, so whoever opens it must
 * subscribe and close it.
 */
using Microsoft.Maui.Controls;
using Mopups.Pages;
using SymeRia.Helpers;
using SymeRia.Models;

namespace SymeRia.Pages;

public class BreakDetailPage : PopupPage
{
    /// <summary>
    /// Parameterless callback signature for BtnOKClicked, so subscribers get no sender or event
    /// data.
    /// </summary>
    public delegate void BtnOKClickedHandler();

    public event BtnOKClickedHandler? BtnOKClicked;

    /// <summary>
    /// Builds the whole UI once from the given model; later changes to the model do not show,
    /// because the label text is set only here.
    /// </summary>
    public BreakDetailPage(ScheduleModel model)
    {
        var btn_OK = new Button
        {
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            Text = "OK",
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        btn_OK.Clicked += BtnOk_Clicked;

        // All five break labels start empty and hidden, so an unused break takes no room in the
        // card. With no breaks, the card shows only the title, the divider and the OK button.
        var lbl_Break1 = new Label
        {
            Text = "",
            TextColor = Color.FromRgb(0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsVisible = false
        };
        var lbl_Break2 = new Label
        {
            Text = "",
            TextColor = Color.FromRgb(0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsVisible = false
        };
        var lbl_Break3 = new Label
        {
            Text = "",
            TextColor = Color.FromRgb(0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsVisible = false
        };
        var lbl_Break4 = new Label
        {
            Text = "",
            TextColor = Color.FromRgb(0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsVisible = false
        };
        var lbl_Break5 = new Label
        {
            Text = "",
            TextColor = Color.FromRgb(0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            IsVisible = false
        };

        // Each break is shown only when its length is above zero, so a zero or negative length
        // leaves its label hidden. The text is indented with leading spaces and gives the length
        // in minutes, then the start and end through the t format specifier. It appends ", paid"
        // only for paid breaks, so a 30-minute unpaid break reads "30 min (start - end)" with no
        // suffix.
        if (model.Break1Length > 0)
        {
            lbl_Break1.Text = @$"       {model.Break1Length} min ({model.Break1StartMinute:t} - {model.Break1EndMinute:t}){(model.Break1IsPaid ? ", paid" : "")}";
            lbl_Break1.IsVisible = true;
        }
        if (model.Break2Length > 0)
        {
            lbl_Break2.Text = @$"       {model.Break2Length} min ({model.Break2StartMinute:t} - {model.Break2EndMinute:t}){(model.Break2IsPaid ? ", paid" : "")}";
            lbl_Break2.IsVisible = true;
        }

        if (model.Break3Length > 0)
        {
            lbl_Break3.Text = @$"       {model.Break3Length} min ({model.Break3StartMinute:t} - {model.Break3EndMinute:t}){(model.Break3IsPaid ? ", paid" : "")}";
            lbl_Break3.IsVisible = true;
        }
        if (model.Break4Length > 0)
        {
            lbl_Break4.Text = @$"       {model.Break4Length} min ({model.Break4StartMinute:t} - {model.Break4EndMinute:t}){(model.Break4IsPaid ? ", paid" : "")}";
            lbl_Break4.IsVisible = true;
        }

        if (model.Break5Length > 0)
        {
            lbl_Break5.Text = @$"       {model.Break5Length} min ({model.Break5StartMinute:t} - {model.Break5EndMinute:t}){(model.Break5IsPaid ? ", paid" : "")}";
            lbl_Break5.IsVisible = true;
        }

        // The outer layer tints the area behind the card with black at half opacity, and the inner
        // card is opaque white.
        var baseView = new StackLayout
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new StackLayout
                {
                    // Card width is a fraction of App.DeviceWidth: 0.7 on iOS tablets, 0.9 on
                    // other iOS devices and 0.75 on every other platform, so on a 400-unit-wide
                    // Android screen it is 300. Padding follows the same split (40, 10, 20), and
                    // spacing is 40 only on iOS tablets and 10 elsewhere.
                    IsClippedToBounds = true,
                    WidthRequest = App.DeviceWidth * (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.iOS ? (Microsoft.Maui.Controls.Device.Idiom == TargetIdiom.Tablet ? 0.7 : 0.9) : 0.75),
                    Padding = Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.iOS ? (Microsoft.Maui.Controls.Device.Idiom == TargetIdiom.Tablet ? 40 : 10) : 20,
                    Spacing = Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.iOS && Microsoft.Maui.Controls.Device.Idiom == TargetIdiom.Tablet ? 40 : 10,
                    BackgroundColor = Color.FromRgb(255, 255, 255),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        new Label
                        {
                            // The title comes first, then a grey one-unit divider, then the break
                            // labels in fixed order 1 to 5, with OK last.
                            Text = "Break Detail",
                            TextColor = Color.FromRgb(0, 0, 0),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                        },
                        new BoxView
                        {
                            HeightRequest = 1,
                            Color = Color.FromRgb(128, 128, 128),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                        },
                        lbl_Break1,
                        lbl_Break2,
                        lbl_Break3,
                        lbl_Break4,
                        lbl_Break5,
                        btn_OK
                    }
                }
            }
        };

        Content = baseView;
    }

    /// <summary>
    /// Forwards the button click to BtnOKClicked if anyone has subscribed; with no subscriber the
    /// click does nothing.
    /// </summary>
    private void BtnOk_Clicked(object sender, EventArgs e)
    {
        BtnOKClicked?.Invoke();
    }
}
