/*
 * Shows the requirements a user must meet before logging in, as white text over a background
 * image, with an OK button that moves on to the consent page. The labels are grouped in an inner
 * stack, which sits above the button in an outer padded stack. A scroll view wraps the whole
 * layout.
 */
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;
public class LoginNoticePage : ContentPage
{
	public LoginNoticePage()
	{
        BackgroundImageSource = "landing_background.png";

        var lblTitle = new Label() { Text = "Requirements:", TextColor = Color.FromRgb(255, 255, 255), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), FontAttributes = FontAttributes.Bold,
            VerticalTextAlignment = TextAlignment.Center
        };
        var lblSubTitle = new Label() { Text = "1. Your restaurant is using ZENMEREXOnline to create and manage your work schedule.", TextColor = Color.FromRgb(255, 255, 255), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            VerticalTextAlignment = TextAlignment.Center
        };
        var lblSubTitle2 = new Label() { Text = "2. Your manager has setup your phone number in ZENMEREXOnline.", TextColor = Color.FromRgb(255, 255, 255), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            VerticalTextAlignment = TextAlignment.Center
        };

        var button = new Button() { Text = "OK",
            BackgroundColor = CustomColor.blue_400.ToFormsColor(),
            TextColor = Color.FromRgb(255, 255, 255),
            
        };
        // The button's only job is to move the user on to the consent page.
        button.Clicked += BtnOK_Clicked;

        // Spacing of 40 separates the title and the two requirement lines; the outer stack then
        // puts 60 between this group and the button.
        var mainStackLayout = new StackLayout()
        {
            Spacing = 40,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Children = { lblTitle, lblSubTitle, lblSubTitle2 }
        };

        var buttonStackLayout = new StackLayout()
        {
            Spacing = 60,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Padding = new Thickness(App.DeviceWidth/5,0), 
            Children = { mainStackLayout, button}
        };

        // The scroll view lets the content scroll when it is taller than the screen.
        Content = new ScrollView() { Content = buttonStackLayout };
    }

	private void BtnOK_Clicked(object sender, EventArgs e)
    {
        App.Ilm.ShowConsentPage();
    }
    
}
