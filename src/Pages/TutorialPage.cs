/*
 * Shows a five-step picture tutorial, with Back and Next buttons and a row of five bars that marks
 * the current step in green. Both buttons and the skip label move a single shared index, and each
 * handler repaints the bars, swaps the picture and adjusts the button text to match it. On the
 * last step Next reads "Got It", and pressing it again leaves the page. How it leaves depends on
 * the page name given to the constructor: from "LoginPage" it asks the app to show its main page,
 * and from "HomePage" it pops itself off the navigation stack.
 */
using SymeRia.Helpers;
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Graphics;

namespace SymeRia.Pages
{
    public class TutorialPage : ContentPage
    {
        /// <summary>
        /// Current step, kept between 0 and 4 by the guards in both click handlers so that it
        /// always indexes listImg.
        /// </summary>
        int index = 0;
        string fromPage = "";
        List<Frame> listFrame = new List<Frame>();
        /// <summary>
        /// One picture per step; its five entries must stay in line with the five indicator frames
        /// and with the top index of 4 used in BtnNext_Clicked.
        /// </summary>
        List<string> listImg = new List<string>() { "tutorial1.png", "tutorial2.png", "tutorial3.png", "tutorial4.png", "tutorial5.png" };
        StackLayout layoutIndicator;
        CarouselView myCarousel;
        Label lblSkip, lblTitle;
        Button btnNext, btnBack;
        Image img;
        /// <summary>
        /// Indicator bars for steps 0 to 4; frm1 starts green because the page opens on step 0.
        /// </summary>
        Frame frm1, frm2, frm3, frm4, frm5;

        /// <summary>
        /// inputPage names the calling page and decides the title, the padding and where the last
        /// Next press leads.
        /// </summary>
        public TutorialPage(string inputPage)
        {
            BackgroundImageSource = new FileImageSource { File = "blue_gradient.png" };
            fromPage = inputPage;
            lblSkip = new Label
            {
                Text = "Skip the tutorial",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Italic,
                TextColor = Color.FromRgb(0, 0, 255)
            };

            lblTitle = new Label
            {
                Text = "Quick Tutorial",
                TextColor = Color.FromRgb(255, 255, 255),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            btnNext = new Button
            {
                Text = "Next",
                Margin = new Thickness(0, 5),
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255),
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            btnBack = new Button
            {
                Margin = new Thickness(5, 5),
                Text = "Back",
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255),
                BorderWidth = 1,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            img = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
            };

            frm1 = new Frame
            {
                Padding = 0,
                CornerRadius = 4,
                HeightRequest = 2,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgb(0, 128, 0),
            };

            frm2 = new Frame
            {
                Padding = 0,
                CornerRadius = 4,
                HeightRequest = 2,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgb(255, 255, 255),
            };

            frm3 = new Frame
            {
                Padding = 0,
                CornerRadius = 4,
                HeightRequest = 2,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgb(255, 255, 255),
            };

            frm4 = new Frame
            {
                Padding = 0,
                CornerRadius = 4,
                HeightRequest = 2,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgb(255, 255, 255),
            };

            frm5 = new Frame
            {
                Padding = 0,
                CornerRadius = 4,
                HeightRequest = 2,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromRgb(255, 255, 255),
            };

            // Opened from the home page, the page shows its title in the navigation bar and hides
            // the in-page heading.
            if (fromPage == "HomePage")
            {
                Title = "Tutorial";
                lblTitle.IsVisible = false;
            }
            // Shows the first picture, since index is still 0 here.
            img.Source = listImg[index];

            listFrame.Add(frm1);
            listFrame.Add(frm2);
            listFrame.Add(frm3);
            listFrame.Add(frm4);

            btnNext.Clicked += BtnNext_Clicked;
            btnBack.Clicked += BtnBack_Clicked;

            // Skipping jumps to the last step rather than closing the page: index is set to 3 and
            // the Next handler raises it to 4, which shows the fifth picture and the "Got It"
            // button, so the user still has to press it once more to leave.
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Command = new Command(() =>
            {
                index = 3;
                BtnNext_Clicked(null, null);
            });

            lblSkip.GestureRecognizers.Add(gestureRecognizer);

            Grid gridButton = new Grid()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto},
                            },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Star },
                                new ColumnDefinition { Width = GridLength.Star }
                            },
            };

            gridButton.Add(btnBack, 0, 0);
            gridButton.Add(btnNext, 1, 0);

            var stkButton = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { gridButton, lblSkip }
            };

            // Side padding is a fraction of the device width, for example 400 / 5 = 80 on each
            // side of a phone 400 wide, or width / 8 on other devices.
            var stkMain = new StackLayout
            {
                Padding = new Thickness(App.DeviceWidth / (Device.Idiom == TargetIdiom.Phone ? 5 : 8), 10, App.DeviceWidth / (Device.Idiom == TargetIdiom.Phone ? 5 : 8), 10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { lblTitle, img }
            };

            // The home page variant uses wider side padding, for example 400 / 4 = 100 per side on
            // the same phone.
            if (fromPage == "HomePage")
            {
                stkMain.Padding = new Thickness(App.DeviceWidth / (Device.Idiom == TargetIdiom.Phone ? 4 : 7), 10, App.DeviceWidth / (Device.Idiom == TargetIdiom.Phone ? 4 : 7), 10);
            }

            // Horizontal row that holds the five bars; SetUI walks its children to reset their
            // colour.
            layoutIndicator = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 10,
                Padding = new Thickness(20, 0, 20, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            layoutIndicator.Children.Add(frm1);
            layoutIndicator.Children.Add(frm2);
            layoutIndicator.Children.Add(frm3);
            layoutIndicator.Children.Add(frm4);
            layoutIndicator.Children.Add(frm5);

            // Row 0 takes all spare height for the heading and picture, while rows 1 and 2 size to
            // the indicator and the buttons below it.
            Microsoft.Maui.Controls.Compatibility.Grid grid = new Microsoft.Maui.Controls.Compatibility.Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            grid.Children.Add(stkMain, 0, 0);
            grid.Children.Add(layoutIndicator, 0, 1);
            grid.Children.Add(stkButton, 0, 2);

            Content = grid;
        }

        /// <summary>
        /// Paints every bar white so the caller can then mark just the current one green; the cast
        /// to Frame holds because only frames are added to layoutIndicator.
        /// </summary>
        private void SetUI()
        {
            foreach (Frame view in layoutIndicator.Children)
            {
                view.BackgroundColor = Color.FromRgb(255, 255, 255);
            }
        }

        /// <summary>
        /// Steps back one picture and does nothing on step 0; Back is disabled again on reaching
        /// step 0.
        /// </summary>
        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            if(index > 0)
            {
                index--;
                switch (index)
                {
                    case 0:
                        SetUI();
                        frm1.BackgroundColor = Color.FromRgb(0, 128, 0);
                        btnBack.IsEnabled = false;
                        break;

                    case 1:
                        SetUI();
                        frm2.BackgroundColor = Color.FromRgb(0, 128, 0);
                        break;

                    case 2:
                        SetUI();
                        frm3.BackgroundColor = Color.FromRgb(0, 128, 0);
                        break;

                    // Reaching step 3 means leaving the last step, so the skip label and the
                    // "Next" text that step 4 removed are put back.
                    case 3:
                        SetUI();
                        frm4.BackgroundColor = Color.FromRgb(0, 128, 0);
                        lblSkip.Text = "Skip the tutorial";
                        lblSkip.IsEnabled = true;
                        btnNext.Text = "Next";
                        break;
                }

                img.Source = listImg[index];
            }

        }

        /// <summary>
        /// Advances one step while index is below 4; at 4 it ends the tutorial instead. The skip
        /// gesture also calls it with null arguments, which it never reads.
        /// </summary>
        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Any forward move leaves step 0, so Back is enabled here before the index changes.
            btnBack.IsEnabled = true;
            if(index < 4)
            {
                index++;
                switch (index)
                {
                    case 1:
                        SetUI();
                        frm2.BackgroundColor = Color.FromRgb(0, 128, 0);
                        break;

                    case 2:
                        SetUI();
                        frm3.BackgroundColor = Color.FromRgb(0, 128, 0);
                        break;

                    case 3:
                        SetUI();
                        frm4.BackgroundColor = Color.FromRgb(0, 128, 0);
                        break;

                    // The last step blanks and disables the skip label and relabels Next as "Got
                    // It", which BtnBack_Clicked undoes on its case 3.
                    case 4:
                        SetUI();
                        frm5.BackgroundColor = Color.FromRgb(0, 128, 0);
                        lblSkip.Text = " ";
                        lblSkip.IsEnabled = false;
                        btnNext.Text = "Got It";
                        break;
                }

                img.Source = listImg[index];
            }
            else
            {
                if (fromPage == "LoginPage")
                {
                    App.Ilm.ShowMainPage();
                }
                else if (fromPage == "HomePage")
                {
                    // Pops only when the navigation stack has entries.
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Same jump to the last step as the skip label's tap command, ending on the "Got It" step
        /// rather than closing the page.
        /// </summary>
        private void SkipTutorial()
        {
            index = 3;
            BtnNext_Clicked(null, null);
        }
    }

}
