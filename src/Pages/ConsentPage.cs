/*
 * Asks the user to consent to SMS notifications before entering a phone number. Submit starts
 * disabled and grey, and the checkbox alone turns it on (blue) or off (grey). Submit then routes
 * through App.Ilm to the phone number page, while Cancel routes to the login notice page whatever
 * the checkbox state.
 */
using Microsoft.Maui.Controls;
using SymeRia.Helpers;

namespace SymeRia.Pages;

public class ConsentPage : ContentPage
{
    public ConsentPage()
    {
        BackgroundImageSource = "landing_background.png";

        var checkBox = new CheckBox
        {
            Margin = new Thickness(0, 5, 0, 5),
            VerticalOptions = LayoutOptions.Start,
            IsChecked = false,
            HeightRequest = 20,
            WidthRequest = 20,
            Background = Colors.White
        };

        // The consent text carries embedded newlines, so some of its line breaks are fixed, and
        // WordWrap only splits lines that are still too wide.
        var label = new Label
        {
            Margin = new Thickness(5, 0, 10, 0),
            Text = "By submitting my phone number, I consent to \n  receiving SMS notifications and information \n from FenviLia. FenviLia is committed \n to protecting and respecting your privacy.",
            TextColor = Colors.White,
            LineBreakMode = LineBreakMode.WordWrap,
            FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(NamedSize.Medium, typeof(Label))
        };

        var submitButton = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(18, 0, 0, 0),
            Text = "Submit",
            IsEnabled = false,
            BackgroundColor = CustomColor.gray_400.ToFormsColor(),
            TextColor = Color.FromRgb(255, 255, 255)
        };

        var cancelButton = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Text = "Cancel",
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            TextColor = Color.FromRgb(255, 255, 255)
        };

        cancelButton.Clicked += (sender, e) =>
        {
            App.Ilm.ShowLoginNoticePage();
        };

        // Keeps Submit's enabled state equal to the checkbox, so unchecking after checking
        // disables it again; the colour swap mirrors that state.
        checkBox.CheckedChanged += (sender, e) =>
        {
            submitButton.IsEnabled = e.Value;
            if (e.Value)
                submitButton.BackgroundColor = CustomColor.blue_400.ToFormsColor();
            else
                submitButton.BackgroundColor = CustomColor.gray_400.ToFormsColor();

            // Asks the button's platform handler to re-apply its Background mapping, so the native
            // view picks up the new colour.
            submitButton.Handler.UpdateValue("Background");
        };

        submitButton.Clicked += (sender, e) =>
        {
            App.Ilm.ShowPhoneNumberPage();
        };

        // The checkbox and the consent text sit side by side, with the checkbox aligned to the top
        // of the multi-line text.
        var consentLayout = new StackLayout
        {
            Padding = new Thickness(20),
            VerticalOptions = LayoutOptions.Start,
            Orientation = StackOrientation.Horizontal,
            Children = { checkBox, label }
        };

        Content = new StackLayout
        {
            Spacing = 10,
            Margin = new Thickness(20),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Children =
            {
                consentLayout,
                new StackLayout
                {
                    Spacing = 20,
                    Orientation = StackOrientation.Horizontal,
                    Children = { submitButton, cancelButton }
                }
            }
        };
    }
}
