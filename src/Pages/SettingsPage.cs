/*
 * Builds the settings screen in code and ties its controls to app-wide state kept on App, Settings
 * and Preferences. The constructor creates the switches and buttons, seeds the switches from
 * stored settings, and stacks them into labelled rows made by the template helpers. Each time the
 * page shows, OnAppearing rebuilds the toolbar from App.scheduleListGlobal. It adds a chat item
 * only when some schedule entry allows chat, and sets that item's icon from the unread count. The
 * button and switch handlers post settings or reactions through ServiceController, compose a
 * support email, switch styles, or log out.
 */
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using SymeRia.Helpers;
using System.Threading.Tasks;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages
{
    public class SettingsPage : ContentPage
    {
        /// <summary>
        /// Toolbar items are rebuilt in OnAppearing; tbiChat is also read by the Disappearing
        /// handler in openChatPage to reset its icon.
        /// </summary>
        ToolbarItem tbiChat;
        ToolbarItem tbiHelp;
        /// <summary>
        /// Row holding the chat notification label and switch, kept as a field so OnAppearing can
        /// hide it when no schedule entry allows chat.
        /// </summary>
        StackLayout layoutChatNotification;
        public Switch switchTheme;
        public Switch switchChatNotification;
        public Button btnSwitch;
        public Button btnLogout;
        public Button btnRate;
        public Button btnSupport;
        public Button btnGuide;

        #region Common template
        /// <summary>
        /// Section heading label in the app's dark blue at the platform's medium named size.
        /// </summary>
        Label SettingsTitle(string title)
        {
            return new Label
            {
                Text = title,
                TextColor = CustomColor.blue_800.ToFormsColor(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
        }

        /// <summary>
        /// One-pixel-high grey rule stretched across the width, used to separate groups of rows.
        /// </summary>
        BoxView HorizontalLine()
        {
            return new BoxView
            {
                Color = Color.FromHex("ddd"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
        }

        /// <summary>
        /// Builds a 40-high horizontal row in which the label takes the remaining width at the
        /// start and the given view sits at the end. It overwrites the passed view's
        /// HorizontalOptions, so any value the caller set there is lost.
        /// </summary>
        public StackLayout SettingsLayout(string text, View view)
        {
            StackLayout layoutSettings = new StackLayout
            {
                Padding = 1,
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Label labelSettings = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = text
            };

            view.HorizontalOptions = LayoutOptions.End;

            // Add items to the Layouts
            layoutSettings.Children.Add(labelSettings);
            layoutSettings.Children.Add(view);

            return layoutSettings;
        }
        #endregion

        public SettingsPage()
        {
            Title = "Settings";
            IconImageSource = ImageSource.FromFile("settings.png");

            #region Settings

            // Built by hand rather than with SettingsLayout so the field can be shown or hidden
            // from OnAppearing.
            layoutChatNotification = new()
            {
                HeightRequest = 40,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            switchTheme = new Switch();

            switchChatNotification = new()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // IsToggled is set before each Toggled handler is attached, here and for the theme
            // switch below, so seeding the stored values during construction neither posts a
            // notification setting nor switches the style.
            switchChatNotification.IsToggled = Settings.SettingChatPushNotificationSwitch;
            switchChatNotification.Toggled += SwitchChatNotification_Toggled;

            switchTheme.IsToggled = Settings.SettingThemeSwitch;
            switchTheme.Toggled += SwitchTheme_Toggled;

            btnSwitch = new()
            {
                Text = "Switch Theme"
            };

            // The log-out colour is picked once from the stored theme flag; toggling the theme
            // later does not recolour it on this page instance.
            btnLogout = new()
            {
                Text = "Log Out",
                WidthRequest = 100,
                BackgroundColor = Settings.SettingThemeSwitch ? CustomColor.gray_700.ToFormsColor() : Colors.Red
            };
            btnLogout.Clicked += BtnLogout_Clicked;

            btnRate = new()
            {
                Text = "Rate",
                WidthRequest = 100,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Colors.White
            };
            btnRate.Clicked += BtnRate_Clicked;

            btnSupport = new()
            {
                Text = "Support",
                WidthRequest = 100,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Colors.White
            };
            btnSupport.Clicked += BtnSupport_Clicked;

            btnSwitch.Clicked += BtnSwitch_Clicked;

            // Guide opens the knowledge-base page in the system browser through a Command instead
            // of a Clicked handler.
            btnGuide = new()
            {
                Text = "Guide",
                WidthRequest = 100,
                BackgroundColor = CustomColor.blue_400.ToFormsColor(),
                TextColor = Colors.White,
                Command = new Command(() => Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(new Uri("https://support.schedulingapp.example/knowledge-base/scheduling-app-2/")))
            };

            layoutChatNotification.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Chat Notifications"
            });
            layoutChatNotification.Children.Add(switchChatNotification);

            // Rows are added in display order, and the theme row and the action rows share the
            // SettingsLayout template.
            StackLayout layoutSetting = new()
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            layoutSetting.Children.Add(SettingsTitle("General Settings"));
            layoutSetting.Children.Add(layoutChatNotification);
            layoutSetting.Children.Add(SettingsLayout("Secondary Theme", switchTheme));
            layoutSetting.Children.Add(HorizontalLine());
            layoutSetting.Children.Add(SettingsLayout("Help Guide", btnGuide));
            layoutSetting.Children.Add(SettingsLayout("Contact Support", btnSupport));
            // When App.ShowAppReview is false an empty StackLayout takes the rate row's place, so
            // the rate button is not shown.
            layoutSetting.Children.Add(App.ShowAppReview ? SettingsLayout("Rate the App", btnRate) : new StackLayout { });
            layoutSetting.Children.Add(SettingsLayout("Log Out", btnLogout));
            layoutSetting.Children.Add(HorizontalLine());

            Content = layoutSetting;

            #endregion
        }

        /// <summary>
        /// Runs on every appearance. When the schedule list is null or empty nothing changes, so
        /// the toolbar and the chat row keep whatever state they had.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
            {
                // Because the toolbar is cleared first, the Contains checks below find nothing,
                // and fresh chat and help items are built and added on each appearance.
                ToolbarItems.Clear();

                bool isChatEnabled = false;
                // Chat counts as enabled when any schedule entry has AllowChat true; for example,
                // entries with AllowChat false and true give true.
                if (App.scheduleListGlobal.FirstOrDefault(i => i.AllowChat == true) != null)
                {
                    isChatEnabled = true;
                }

                if (isChatEnabled)
                {
                    layoutChatNotification.IsVisible = true;

                    #region Toolbar item

                    if (!ToolbarItems.Contains(tbiChat))
                    {
                        // Tapping the chat item checks the distinct (UnitID, UnitName, AllowChat)
                        // combinations. With one combination, or several that all share one
                        // AllowChat value, the chat page opens directly. Only when units differ in
                        // AllowChat does the user pick a unit: with unit North allowing chat and
                        // unit South not, picking South shows the disabled notice and picking
                        // North opens chat.
                        tbiChat = new ToolbarItem("Chat", "chat.png", async () =>
                        {
                            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                            {
                                var listUnit = App.scheduleListGlobal.Select(i => new { i.UnitID, i.UnitName, i.AllowChat }).Distinct();

                                if (listUnit.Count() > 1)
                                {
                                    if (listUnit.Select(i => i.AllowChat).Distinct().Count() > 1)
                                    {
                                        // The sheet lists distinct unit names; if two combinations
                                        // share a name, FirstOrDefault below takes the first
                                        // match.
                                        string selectedUnit = await DisplayActionSheet("Select a unit to open chat", "Cancel", null, listUnit.Select(i => i.UnitName).Distinct().ToArray());

                                        // A cancelled sheet returns the cancel label, which skips
                                        // the rest.
                                        if (selectedUnit != "Cancel")
                                        {
                                            var chooseUnit = listUnit.FirstOrDefault(i => i.UnitName == selectedUnit);
                                            if (chooseUnit != null)
                                            {
                                                if (chooseUnit.AllowChat)
                                                {
                                                    await openChatPage();
                                                }
                                                else
                                                {
                                                    await DisplayAlert("Notice", "The chat feature is disabled for this unit. Please contact your manager.", "OK");
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the returned text matches no unit
                                                // name.
                                                await DisplayAlert("Oops! Something went wrong", "The unit you have selected doesn't exist. Please try again later", "OK");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        await openChatPage();
                                    }
                                }
                                else
                                {
                                    await openChatPage();
                                }
                            }
                        }, ToolbarItemOrder.Primary, 0);
                        ToolbarItems.Add(tbiChat);
                    }

                    if (!ToolbarItems.Contains(tbiHelp))
                    {
                        // The Info item opens the tutorial with the HomePage key.
                        tbiHelp = new ToolbarItem("Info", "help.png", () =>
                        {
                            Navigation.PushAsync(new TutorialPage("HomePage"));
                        }, ToolbarItemOrder.Primary, 0);
                        ToolbarItems.Add(tbiHelp);
                    }

                    // The unread count is queried with the first schedule entry's phone and
                    // employee name. Any positive count swaps in the has-message icon, and zero
                    // restores the plain one.
                    if (await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName) > 0)
                    {
                        tbiChat.IconImageSource = "chathasmessage.png";
                    }
                    else
                    {
                        tbiChat.IconImageSource = "chat.png";
                    }
                    #endregion
                }
                else
                {
                    // Without chat, only the help item goes on the toolbar and the notification
                    // row is hidden.
                    layoutChatNotification.IsVisible = false;

                    #region Toolbar item

                    if (!ToolbarItems.Contains(tbiHelp))
                    {
                        tbiHelp = new ToolbarItem("Info", "help.png", () =>
                        {
                            Navigation.PushAsync(new TutorialPage("HomePage"));
                        }, ToolbarItemOrder.Primary, 0);
                        ToolbarItems.Add(tbiHelp);
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// Opens the web chat with the whole schedule list, and does nothing when the list is null
        /// or empty.
        /// </summary>
        private async Task openChatPage()
        {
            if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
            {
                WebChatPage webChatPage = new(App.scheduleListGlobal);
                // On leaving the chat page the unread count is queried again. The icon is only
                // reset to plain when the count reaches zero, and this handler never sets the
                // has-message icon.
                webChatPage.Disappearing += async (se, ev) =>
                {
                    if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                    {
                        if (await App.GetUnreadChatMessage(App.scheduleListGlobal[0].CellPhone, App.scheduleListGlobal[0].EmployeeName) == 0)
                        {
                            tbiChat.IconImageSource = "chat.png";
                        }
                    }
                };
                await Navigation.PushAsync(webChatPage);
            }
        }
        
        /// <summary>
        /// DisplayAlert returns true for its accept button, here labelled Support, so only that
        /// choice composes the support email.
        /// </summary>
        private async void BtnSupport_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Notice", "For questions about your availability or changing your phone number, please contact your manager. For questions about the Scheduling app, please click the Support button.", "Support", "OK");

            if (answer)
            {
                await SendEmail();
            }
        }

        /// <summary>
        /// Composes a support email whose body leaves blank lines for the user's text above a
        /// separator. It then appends the employee name, phone, device platform and model, and a
        /// UnitRef of CompanyID.UnitID, all taken from the first schedule entry. Any exception
        /// while building or composing, including one from a null or empty schedule list, is caught
        /// and shown as a single notice.
        /// </summary>
        private async Task SendEmail()
        {
            try
            {
                var toRecipients = new List<string> { "support@schedulingapp.example" };

                var message = new EmailMessage
                {
                    Subject = "Scheduling App Support",
                    Body = "\n" + "\n" + "\n" + "------------------------------------------" + "\n" +
                    "In the space above, please describe the problem you are experiencing." + "\n" + "\n" + "The FenviLia Team may contact you for more information." +
                    "\n" + "\n" + "Sent by:" + "\n" + App.scheduleListGlobal[0].EmployeeName + "\n" + App.scheduleListGlobal[0].CellPhone + "\n" + App.DevicePlatform + " - " + App.DeviceModel + "\n"
                    + "UnitRef: " + App.scheduleListGlobal[0].CompanyID.ToString() + "." + App.scheduleListGlobal[0].UnitID.ToString(),
                    To = new List<string>(toRecipients)
                };

                await Email.Default.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                await DisplayAlert("Notice", "Can't send email from this device", "OK");
            }
        }

        /// <summary>
        /// Records a dislike reaction for the first schedule entry's company, unit and employee.
        /// The review popup opens only if the post succeeds, and a tap on its background closes it.
        /// </summary>
        private async Task ShowFeedbackPopup()
        {
            UserReactionModel userReactionModel = new()
            {
                ClientID = Constant.ClientId,
                CompanyID = App.scheduleListGlobal[0].CompanyID,
                UnitID = App.scheduleListGlobal[0].UnitID,
                EmployeeID = App.scheduleListGlobal[0].EmployeeID,
                DetailName = "SchedulingAppDislikeOn"
            };

            ServiceResult<bool> result = await ServiceController.PostUserReaction<bool>(this, userReactionModel);

            if (result.IsOK)
            {
                var page = new Pages.ReviewPopupPage();
                page.CloseWhenBackgroundIsClicked = true;
                await Mopups.Services.MopupService.Instance.PushAsync(page);
            }
        }

        /// <summary>
        /// Records that a review was offered and, if the post succeeds, opens the store listing for
        /// the current platform in the browser without awaiting it.
        /// </summary>
        private async Task GoToStore()
        {
            UserReactionModel userReactionModel = new()
            {
                ClientID = Constant.ClientId,
                CompanyID = App.scheduleListGlobal[0].CompanyID,
                UnitID = App.scheduleListGlobal[0].UnitID,
                EmployeeID = App.scheduleListGlobal[0].EmployeeID,
                DetailName = "SchedulingAppOfferedToReviewOn"
            };

            ServiceResult<bool> result = await ServiceController.PostUserReaction<bool>(this, userReactionModel);

            if (result.IsOK)
            {
                string url = string.Empty;

                // Only the Android and iOS runtime platforms have a store link.
                switch (Device.RuntimePlatform)
                {
                    case "Android":
                        url = "https://play.google.com/store/apps/details?id=com.example.mobilescheduling";
                        break;
                    case "iOS":
                        url = "https://itunes.apple.com/us/app/mobile-scheduling/id0000000000?ls=1&mt=8";
                        break;
                }

                _ = Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(new Uri(url));
            }
        }

        /// <summary>
        /// DisplayAlert returns true for its accept button, which is the first button label. So
        /// answer1 is true when the user taps Not really, which leads to the feedback popup, and
        /// answer2 is false when the user taps Yes, which leads to the store. Both paths need a
        /// non-empty schedule list because the helpers read its first entry.
        /// </summary>
        private async void BtnRate_Clicked(object sender, EventArgs e)
        {
            bool answer1 = await DisplayAlert("Review", "Do you love having your schedule with you all the time?", "Not really", "Yes I do");

            if (answer1 is true)
            {
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                {
                    await ShowFeedbackPopup();
                }
            }
            else
            {
                bool answer2 = await DisplayAlert("Review", "Could you spare a moment to rate the app?", "Not now", "Yes");

                if (!answer2)
                {
                    if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                    {
                        await GoToStore();
                    }
                }
            }
        }

        /// <summary>
        /// Flips the stored theme flag and applies the matching style: a false flag applies Dark
        /// and then stores true, and a true flag applies Red and stores false. Unlike the switch
        /// handler, it does not write the SwitchTheme preference.
        /// </summary>
        private void BtnSwitch_Clicked(object sender, EventArgs e)
        {
            if (Settings.SettingThemeSwitch is false)
            {
                App.StyleSwitcher.SwitchStyle(CustomStyle.Dark);
            }
            else
            {
                App.StyleSwitcher.SwitchStyle(CustomStyle.Red);
            }

            Settings.SettingThemeSwitch = !Settings.SettingThemeSwitch;
            App.Ilm.ShowMainPage();
        }

        /// <summary>
        /// Switch on means the Dark style and off means the Red style. The flag is stored both in
        /// Settings and under the SwitchTheme preference, and App.Ilm.ShowMainPage is called only
        /// after the style has changed.
        /// </summary>
        private void SwitchTheme_Toggled(object sender, ToggledEventArgs e)
        {
            if (e.Value is true)
            {
                App.StyleSwitcher.SwitchStyle(CustomStyle.Dark);

            }
            else
            {
                App.StyleSwitcher.SwitchStyle(CustomStyle.Red);

            }

            Settings.SettingThemeSwitch = e.Value;
            Preferences.Set("SwitchTheme", e.Value);

            App.Ilm.ShowMainPage();
        }

        /// <summary>
        /// The local flag is written before the server call, so it keeps the new value whether or
        /// not the post succeeds. A failed post only shows an alert, and the switch stays where the
        /// user left it.
        /// </summary>
        private async void SwitchChatNotification_Toggled(object sender, ToggledEventArgs e)
        {
            Settings.SettingChatPushNotificationSwitch = e.Value;

            NotificationSettingModel notificationSettingModel = new()
            {
                TokenType = Constant.ClientId,
                DevicePlatform = App.DevicePlatform,
                DeviceID = App.DeviceID,
                SettingValue = e.Value
            };

            ServiceResult<bool> result = await ServiceController.PostChatNotificationSetting<bool>(this, notificationSettingModel);

            if (!result.IsOK)
            {
                await DisplayAlert("Oops! Something went wrong", "Can't update the chat setting. Please try again later", "OK");

            }
        }

        /// <summary>
        /// Passes false to App.Ilm.Logout.
        /// </summary>
        private void BtnLogout_Clicked(object sender, EventArgs e)
        {
            App.Ilm.Logout(false);
        }
    }
}
