/*
 * Shows a four-box verification code screen that takes one digit per box and moves focus forward
 * as digits arrive. On Proceed, it sends the joined code, the stored phone number and the model's
 * server name to the token login service. The constructor builds the controls and wires their
 * events. The TextChanged and Unfocused handlers keep each box to digits and set lblCheckCode, and
 * the Proceed handler reads that label's single-space text as the sign that the last box left was
 * valid. A returned token is kept in App.UserToken and written to secure storage as JSON before
 * the app moves to its success page, while Cancel goes back to the phone number page.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SymeRia.Services;
using SymeRia.Models;
using SymeRia.Helpers;
using Newtonsoft.Json;
using Plugin.DeviceInfo;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.AppCenter.Crashes;

namespace SymeRia.Pages
{
    public class LoginPage2 : ContentPage
    {
        /// <summary>
        /// Carries the server name passed to the token login call; it is set once from the
        /// constructor argument.
        /// </summary>
        EmployeeModel model;
        DateTime dtFirstCall;
        bool flag;

        StackLayout layoutCalling;
        /// <summary>
        /// The four single-digit boxes, filled left to right; their texts are concatenated in this
        /// order into the code sent on Proceed.
        /// </summary>
        Entry entryCode1, entryCode2, entryCode3, entryCode4;
        /// <summary>
        /// lblCheckCode holds a single space when the last box to lose focus had exactly one
        /// character, and a warning sentence otherwise; btnProceed_Clicked compares against that
        /// exact space.
        /// </summary>
        Label lblCheckCode, lblCalling;
        Button btnProceed, btnCancel;

        public LoginPage2(EmployeeModel inputModel)
        {
            // All four boxes are styled alike and use the numeric keyboard; the keyboard setting
            // does not by itself block other characters, so EntryCode_TextChanged also filters
            // what is typed.
            entryCode1 = new Entry
            {
                BackgroundColor = Color.FromRgb(255, 255, 255),
                FontSize = 22,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromRgb(0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entryCode2 = new Entry
            {
                BackgroundColor = Color.FromRgb(255, 255, 255),
                FontSize = 22,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromRgb(0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entryCode3 = new Entry
            {
                BackgroundColor = Color.FromRgb(255, 255, 255),
                FontSize = 22,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromRgb(0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entryCode4 = new Entry
            {
                BackgroundColor = Color.FromRgb(255, 255, 255),
                FontSize = 22,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromRgb(0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Starts as a single space rather than empty, so btnProceed_Clicked treats an
            // untouched page as passing the label check and relies on the code-length test
            // instead.
            lblCheckCode = new Label
            {
                Text = " ",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.FromRgb(255, 255, 255),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblCalling = new Label
            {
                Text = "Call me",
                TextColor = Color.FromRgb(0, 0, 255),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Italic
            };
            btnProceed = new Button
            {
                Text = "Proceed",
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255),
                BorderWidth = 1
            };
            btnCancel = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255),
                BorderWidth = 1
            };

            // Keeps the caller's model for its ServerName, which is read when requesting the
            // token.
            model = inputModel;
            dtFirstCall = new DateTime();

            BackgroundImageSource = new FileImageSource { File = "blue_gradient.png" };

            StackLayout mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,

                Children =
                {
                    new Image
                    {
                        Source = "top_nav_2.png",
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    }
                }
            };

            StackLayout verificationLabelLayout = new StackLayout
            {
                Spacing = 10,
                HorizontalOptions = LayoutOptions.Start,
                Children =
                {
                    new Label
                    {
                        Text = "Enter Code",
                        TextColor = Color.FromRgb(255, 255, 255),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                    },
                    new Label
                    {
                        Text = "We sent a text message with the verification code to your provided phone number. Please enter the code to the entries below. It will expire in 10 minutes.",
                        TextColor = Color.FromRgb(255, 255, 255),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    }
                }
            };

            //Create a tap gesture recognizer
            TapGestureRecognizer callingGestureRecognizer = new TapGestureRecognizer();
            lblCalling.GestureRecognizers.Add(callingGestureRecognizer);

            // Row holding the prompt and the "Call me" label; it is created hidden.
            layoutCalling = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Didn't receive verification code?",
                        TextColor = Color.FromRgb(255, 255, 255),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Italic
                    },
                    lblCalling
                }
            };

            // Seven columns: the star-sized columns 0, 2, 4 and 6 share the width equally among
            // the four boxes, while the Auto columns 1, 3 and 5 shrink to the dash labels between
            // them. The single row is fixed at 50 units high.
            Grid entryLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = 5
            };

            // Add(view, column, row) places boxes and dashes alternately across row 0.
            entryLayout.Add(entryCode1, 0, 0);
            entryLayout.Add(new Label { Text = "-", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.FromRgb(255, 255, 255), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center }, 1, 0);
            entryLayout.Add(entryCode2, 2, 0);
            entryLayout.Add(new Label { Text = "-", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.FromRgb(255, 255, 255), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center }, 3, 0);
            entryLayout.Add(entryCode3, 4, 0);
            entryLayout.Add(new Label { Text = "-", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), TextColor = Color.FromRgb(255, 255, 255), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center }, 5, 0);
            entryLayout.Add(entryCode4, 6, 0);

            // Each box is limited to one digit (maxLength 1) and hands focus to the next box; the
            // last box passes null, so focus stays on it.
            entryCode1.TextChanged += (s, e) => EntryCode_TextChanged(s, e, 1, entryCode2);
            entryCode2.TextChanged += (s, e) => EntryCode_TextChanged(s, e, 1, entryCode3);
            entryCode3.TextChanged += (s, e) => EntryCode_TextChanged(s, e, 1, entryCode4);
            entryCode4.TextChanged += (s, e) => EntryCode_TextChanged(s, e, 1, null);

            // Focusing a box wipes its text, so a new digit replaces the old one instead of
            // appending. The cleared box then fires TextChanged with an empty value.
            entryCode1.Focused += (s, e) => { (s as Entry).Text = ""; };
            entryCode2.Focused += (s, e) => { (s as Entry).Text = ""; };
            entryCode3.Focused += (s, e) => { (s as Entry).Text = ""; };
            entryCode4.Focused += (s, e) => { (s as Entry).Text = ""; };

            // Each box validates when it loses focus and overwrites lblCheckCode, so the message
            // reflects the most recently left box, not all four.
            entryCode1.Unfocused += (s, e) => EntryCode_Unfocused(s, e, 1);
            entryCode2.Unfocused += (s, e) => EntryCode_Unfocused(s, e, 1);
            entryCode3.Unfocused += (s, e) => EntryCode_Unfocused(s, e, 1);
            entryCode4.Unfocused += (s, e) => EntryCode_Unfocused(s, e, 1);

            btnProceed.Clicked += btnProceed_Clicked;
            btnCancel.Clicked += btnCancel_Clicked;

            // Side padding is a fraction of App.DeviceWidth: a fifth on tablets and an eighth
            // elsewhere. For example, a 400-wide phone gets 50 on the left and right and 20 on the
            // top and bottom.
            StackLayout subLayout = new StackLayout
            {
                Padding = new Thickness((App.DeviceWidth / (Device.Idiom == TargetIdiom.Tablet ? 5 : 8)), 20),
                Spacing = 20,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,

                Children =
                {
                    verificationLabelLayout,
                    new StackLayout
                    {
                        Spacing = 10,
                        Children = 
                        {
                            entryLayout,
                            lblCheckCode,
                            layoutCalling
                        }
                    },
                    new StackLayout
                    {
                        Spacing = 10,
                        Children =
                        {
                            btnProceed,
                            btnCancel
                        }
                    }
                }
            };
            // The header image and form sit in one scroll view, so they can scroll when taller
            // than the screen.
            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        mainLayout,
                        subLayout
                    }
                }
            };

            Content = scrollView;
        }

        /// <summary>
        /// Keeps a box to digits: a value of one or more digits is kept, and once it reaches
        /// maxLength, focus moves to nextEntry. Any other value loses its last character. For
        /// example, typing 7 into an empty box gives "7", which matches, has length 1 and moves
        /// focus on. Typing "x" fails the pattern and is cut back to "", which fires TextChanged
        /// again with an empty string that the IsNullOrEmpty guard leaves alone.
        /// </summary>
        private void EntryCode_TextChanged(object sender, TextChangedEventArgs e, int maxLength, Entry nextEntry)
        {
            var text = e.NewTextValue;
            if (Regex.IsMatch(text, @"^\d+$"))
            {
                if (e.NewTextValue.Length == maxLength)
                {
                    // A box that already has text is skipped, because focusing it would clear it
                    // through its Focused handler.
                    if (nextEntry != null && string.IsNullOrEmpty(nextEntry.Text))
                    {
                        nextEntry.Focus();
                    }
                }
            }
            else
            {
                // Only the last character is dropped, so "5a" becomes "5", which then matches on
                // the next TextChanged.
                if (!string.IsNullOrEmpty(text))
                {
                    (sender as Entry).Text = text
                        .Substring(0, text.Length - 1);
                }
            }
        }

        /// <summary>
        /// Sets lblCheckCode from the box being left. Empty or whitespace text asks for the code,
        /// and a length other than maxLength asks for it correctly. Exactly maxLength characters
        /// restore the single-space marker that btnProceed_Clicked requires.
        /// </summary>
        private void EntryCode_Unfocused(object s, FocusEventArgs e, int maxLength)
        {
            var text = (s as Entry).Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                lblCheckCode.Text = "Please enter your verification code";
            }
            else if (text.Length != maxLength)
            {
                lblCheckCode.Text = "Please enter your verification code correctly";
            }
            else
            {
                lblCheckCode.Text = " ";
            }
        }

        /// <summary>
        /// Checks connectivity, disables input and joins the four boxes into one code. If
        /// lblCheckCode carries the space marker and the code has four characters, it asks
        /// ServiceController for a token. A failed result clears all four boxes and shows an alert,
        /// while a success stores the token and opens the success page. Any other code sets a
        /// warning without calling the service.
        /// </summary>
        async void btnProceed_Clicked(object sender, EventArgs e)
        {
            // Without Internet access, the handler returns before EnableUI(false), so the controls
            // stay enabled.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert(
                           "Secure Connection Failed",
                           "The connection to the server failed. Please check your Internet connection.",
                           "OK");
                return;
            }

            EnableUI(false);
            // Blank boxes add nothing, so "1", "", "3", "4" joins to "134", three characters,
            // which fails the length test below.
            string code = (!string.IsNullOrEmpty(entryCode1.Text) ? entryCode1.Text.Trim() : "") +
                           (!string.IsNullOrEmpty(entryCode2.Text) ? entryCode2.Text.Trim() : "") +
                           (!string.IsNullOrEmpty(entryCode3.Text) ? entryCode3.Text.Trim() : "") +
                           (!string.IsNullOrEmpty(entryCode4.Text) ? entryCode4.Text.Trim() : "");

            // Both tests are needed: the marker reflects only the last box left, while the length
            // catches a box that was never focused and stayed empty.
            if (lblCheckCode.Text == " " && !(string.IsNullOrEmpty(code)) && code.Length == 4)
            {
                string phoneNumber = Settings.PhoneNumber;
                TokenModel token = null;
                // The phone number comes from Settings rather than from this page, and
                // model.ServerName selects the server.
                ServiceResult<TokenModel> serviceResult = await ServiceController.GetTokenLogin<TokenModel>(this, phoneNumber, code, model.ServerName);

                if (serviceResult.IsOK)
                {
                    token = serviceResult.Result;
                }
                else
                {
                    // Input is re-enabled before the boxes are cleared and the alert shown, so the
                    // user can type the code again; clearing fires TextChanged with empty values,
                    // which the handler ignores.
                    EnableUI(true);
                    entryCode4.Text = entryCode3.Text = entryCode2.Text =
                    entryCode1.Text = "";
                    await DisplayAlert(
                        "Wrong verification Code",
                        "Please re-enter the verification code.",
                        "OK");
                    return;
                }

                // The token is kept in memory on App.UserToken and serialized to JSON for storage.
                var res = JsonConvert.SerializeObject(token);
                App.UserToken = token;

                SecureStorage.Default.SetAsync("token", res);

                try
                {
                    // A storage failure is reported to App Center Crashes with the phone number
                    // and device details, and the login still continues to the success page.
                    await SecureStorage.SetAsync("token", res);
                }
                catch(Exception ex)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string> {
                        { "Function", "btnProceed_Clicked" },
                        { "Where", "loginpage2.cs" },
                        { "Issue", "storing token using Essentials" },
                        { "PhoneNumber", Settings.PhoneNumber },
                        { "DeviceModel", App.DeviceModel },
                        { "DeviceID", App.DeviceID}
                    });
                }

                EnableUI(true);

                App.Ilm.ShowSuccessfulPage();
            }
            else
            {
                // Also reached when the boxes hold four characters but lblCheckCode shows a
                // warning.
                lblCheckCode.Text = "Please enter your verification code correctly";
            }
            EnableUI(true);
        }

        /// <summary>
        /// Toggles the four boxes and Proceed together; Cancel is not touched, so it stays usable
        /// while a request is pending.
        /// </summary>
        private void EnableUI(bool enabled)
        {
            entryCode1.IsEnabled = enabled;
            entryCode2.IsEnabled = enabled;
            entryCode3.IsEnabled = enabled;
            entryCode4.IsEnabled = enabled;
            btnProceed.IsEnabled = enabled;
        }

        /// <summary>
        /// Returns to the phone number page through App.Ilm; nothing on this page is reset first.
        /// </summary>
        void btnCancel_Clicked(object sender, EventArgs e)
        {
            App.Ilm.ShowPhoneNumberPage();
        }
    }
}
