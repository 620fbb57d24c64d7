/*
 * Builds a login confirmation screen entirely in code: a header image over a gradient background,
 * a "Done!" message with a checkmark, and a Next button. The constructor assembles nested stack
 * layouts and wires the button. Its click handler registers for push notifications and then asks
 * App.Ilm to show the tutorial page.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SymeRia.Pages
{
	//third login page
	public class LoginPage3 : ContentPage
	{
		public LoginPage3()
		{
			//set page background image
			BackgroundImageSource = new FileImageSource { File = "blue_gradient.png" };
			//build user interface via c# code
			var layout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Children =
				{
					new Image
					{
						Source = "top_nav_3.png",
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					}
				}
			};
			var labelLayout = new StackLayout
			{
				Spacing = 10,
				HorizontalOptions = LayoutOptions.Center,
				Children =
				{
					new Label
					{
						Text = "Done!",
						TextColor = Color.FromRgb(255, 255, 255), //white
						FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label
					{
						Text = "Start viewing your schedule now",
						TextColor = Color.FromRgb(255, 255, 255), //white
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						HorizontalTextAlignment = TextAlignment.Center
					},
				}
			};
			var imageLayout = new StackLayout
			{
				Padding = 20,
				Children =
				{
					new Image
					{
						Source = "checkmark.png",
						HeightRequest = 60,
						WidthRequest = 60
					}
				}
			};
			// An alpha of 0 makes the button background transparent, so only the one-pixel white
			// border and the white text show against the gradient.
			var btnNext = new Button
			{
				Text = "Next",
				BackgroundColor = Color.FromRgba(0, 0, 0, 0),
				TextColor = Color.FromRgb(255, 255, 255),
				BorderColor = Color.FromRgb(255, 255, 255),
				BorderWidth = 1,
				Margin = new Thickness(20, 0, 20, 0),
			};
			btnNext.Clicked += BtnNext_Clicked;
			var contentLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(App.DeviceWidth / (Device.Idiom == TargetIdiom.Tablet ? 5 : 8), 20),
				Spacing = 20,
				Children =
				{
					labelLayout,
					imageLayout,
					new StackLayout
					{
						Spacing = 10,
						Children =
						{
							new Label
							{
								Text = "Click Next to start using the app",
								TextColor = Color.FromRgb(255, 255, 255), //white
								FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
								HorizontalTextAlignment = TextAlignment.Center
							},
							btnNext
						}
					}
				}
			};
			//build content for page
			Content = new StackLayout
			{
				Children =
				{
					layout,
					contentLayout
				}
			};
		}

		private void BtnNext_Clicked(object sender, EventArgs e)
		{
			// Notification registration runs before the tutorial page is requested, and each tap
			// repeats both calls because the handler stays attached.
			App.RegisterPushNotification();
			App.Ilm.ShowTutorialPage();
		}
	}
}
