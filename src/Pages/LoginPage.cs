/*
 * Builds a phone-number login screen with three numeric entries that are expected to hold 3, 3 and
 * 4 digits. When Verify is pressed, the code either treats a special number as a command to switch
 * the API host, or sends the number to the service to look up units and service info and then
 * opens the verification code page. The entry handlers trim off non-digit input, move focus
 * forward when a box is full, and report length problems in one shared status label. The
 * host-change path stores its choice in customLoginApiHostname; SetServiceInfo turns that into
 * WebService.Instance.ServiceInfo, and the login path later uses it to decide between the server's
 * reply and the custom info. EnableLoginUI disables input while work runs, and every path that
 * stops before navigation turns it back on.
 */
using Microsoft.Maui.Platform;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using System.Text.RegularExpressions;
using System;
using Microsoft.Maui.Networking;
using System.Net.NetworkInformation;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;
using Mopups.Services;
using Microsoft.Maui.Graphics;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SymeRia.Pages;

public class LoginPage : ContentPage
{
    /// <summary>
    /// Starting value that the "00" host-change path gives newHostname. BtnOK_Clicked also falls
    /// back to it when the popup returns no hostname.
    /// </summary>
    string defaultLoginApiHostname = "www5.scheduling.example";
    /// <summary>
    /// Empty means no override. Once a host code or the popup sets it, SetServiceInfo builds
    /// service info from it, and btnVerify_Clicked keeps that info unless the server's reply has
    /// the same ApiUrl.
    /// </summary>
    string customLoginApiHostname = "";
    /// <summary>
    /// Holds the candidate hostname during the popup flow. BtnOK_Clicked overwrites it with the
    /// popup's trimmed ServerUrl or with an empty string.
    /// </summary>
    string newHostname = ""; 

    /// <summary>
    /// Kept as a field so BtnOK_Clicked can read ServerUrl from the same popup instance whose OK
    /// button raised the event.
    /// </summary>
    ServerUrlPopupPage popup;

    /// <summary>
    /// The three parts of the number, expected to hold 3, 3 and 4 digits. btnVerify_Clicked joins
    /// them in this order.
    /// </summary>
    Entry entryPhone1;
    Entry entryPhone2;
    Entry entryPhone3;
    /// <summary>
    /// Shared status line for all three entries. It is reset to a single space when input is valid.
    /// </summary>
    Label lblCheckPhoneNumber;
    Label lblTerm;
    Button btnVerify;
    Button btnBack;

    /// <summary>
    /// Creates every control and the layout first, then attaches the gesture and event handlers at
    /// the end, once all the controls they touch exist.
    /// </summary>
    public LoginPage()
    {
        // label
        lblCheckPhoneNumber = new Label { Text = " ", FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Color.FromRgb(255, 255, 255), HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center};

        lblTerm = new Label { Text = "Terms of Service", 
                HorizontalOptions = LayoutOptions.CenterAndExpand, 
                FontAttributes = FontAttributes.Italic, 
                HorizontalTextAlignment = TextAlignment.Center,  
                TextColor = Color.FromRgb(0, 0, 255) };

        // entry
        entryPhone1 = new Entry 
                { BackgroundColor = Color.FromRgb(255, 255, 255), 
                  FontSize = 22, 
                  Keyboard = Keyboard.Numeric, 
                  TextColor = Color.FromRgb(0, 0, 0),
                  HorizontalOptions = LayoutOptions.FillAndExpand,
                  VerticalOptions = LayoutOptions.FillAndExpand,
                  HorizontalTextAlignment = TextAlignment.Center };
        

        entryPhone2 = new Entry { BackgroundColor = Color.FromRgb(255, 255, 255), 
        FontSize = 22, 
        Keyboard = Keyboard.Numeric, 
        TextColor = Color.FromRgb(0, 0, 0),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center };
     

        entryPhone3 = new Entry 
        { BackgroundColor = Color.FromRgb(255, 255, 255), 
        FontSize = 22, 
        Keyboard = Keyboard.Numeric, 
        TextColor = Color.FromRgb(0, 0, 0),HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalTextAlignment = TextAlignment.Center };

        // button
        btnVerify = new Button {Text = "Verify via SMS", BackgroundColor = Color.FromRgba(0, 0, 0, 0), TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255), BorderWidth = 1} ;

        btnBack = new Button { Text = "Back", BackgroundColor = Color.FromRgba(0, 0, 0, 0), TextColor = Color.FromRgb(255, 255, 255),
                BorderColor = Color.FromRgb(255, 255, 255), BorderWidth = 1 };

        BackgroundImageSource = new FileImageSource { File = "blue_gradient.png" };

        // phone number entries
        var phoneGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
            },
            ColumnSpacing = 5,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        // Entries go in columns 0, 2 and 4, and dash labels in columns 1 and 3, all on the single
        // row.
        phoneGrid.Add(entryPhone1, 0, 0);
        phoneGrid.Add(new Label { Text = "-", 
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                  TextColor = Color.FromRgb(255, 255, 255), FontAttributes = FontAttributes.Bold,  VerticalTextAlignment = TextAlignment.Center}, 1, 0);
        phoneGrid.Add(entryPhone2, 2, 0);
        phoneGrid.Add(new Label { Text = "-", 
                                  FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                  TextColor = Color.FromRgb(255, 255, 255), FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center}, 3, 0);
        phoneGrid.Add(entryPhone3, 4, 0);

        // The ScrollView lets the stacked content scroll when it is taller than the screen. The
        // inner stack's horizontal padding is App.DeviceWidth divided by 5 on tablets and by 8
        // otherwise: a tablet width of 800 gives 160 on each side, a phone width of 400 gives 50.
        // Vertical padding is 20.
        Content = new ScrollView
        {
            Content = new StackLayout
            {
                Children = {
                // top svg
                new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Children =  
                    {
                        new Image
                        {
                           Source = "top_nav_1.png" ,HorizontalOptions = LayoutOptions.FillAndExpand
                        }
                    }
                },
                new StackLayout
                {
                    Children =
                    {
                        // message
                        new StackLayout
                        {
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.Start,
                            Children =
                            {
                                new Label {Text = "Enter Your Phone Number",
                                            TextColor = Color.FromRgb(255, 255, 255), FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))},
                                new Label{ Text = "The phone number must already be registered in the ZENMEREXOnline Scheduler by your store manager.",
                                TextColor = Color.FromRgb(255, 255, 255),
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))}
                            }
                        },
                        // phone number entries and page message
                        new StackLayout
                        {
                            Spacing = 10,
                            Children =
                            {
                                phoneGrid,
                                lblCheckPhoneNumber
                            }
                        },
                        // button
                        new StackLayout
                         {
                            Spacing = 10,
                             Children =
                             {
                                 btnVerify,
                                 btnBack
                             },
                         },
                         // terms of service
                         new StackLayout
                         {
                             Children =
                             {
                                 new Label{Text = "By logging into ZENMEREXOnline, you agree to our", 
                                            HorizontalOptions = LayoutOptions.CenterAndExpand, 
                                            FontAttributes = FontAttributes.Italic, 
                                            HorizontalTextAlignment = TextAlignment.Center,  
                                            TextColor = Color.FromRgb(255, 255, 255) },
                                lblTerm
                             }
                         },
                    },
                    Padding = new Thickness ((App.DeviceWidth / (Device.Idiom == TargetIdiom.Tablet ? 5 : 8)), 20),
                    Spacing = 20,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                }
                }
            }
        };

        // Tapping the terms label asks App.Ilm to show the terms page.
        lblTerm.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                App.Ilm.ShowTermPage();
            })
        });

        // The first two entries use a limit of 3 and pass the following entry as the focus target.
        // The last entry uses its own handler with a limit of 4 and no next entry.
        entryPhone1.TextChanged += (s, e) => EntryPhone_TextChanged(s, e, 3, entryPhone2);
        entryPhone2.TextChanged += (s, e) => EntryPhone_TextChanged(s, e, 3, entryPhone3);
        entryPhone3.TextChanged += (s, e) => EntryPhone3_TextChanged(s, e, 4, null);

        // Focusing a box clears it, so re-entering a part starts it over. The resulting empty
        // TextChanged value passes through the handlers without change, because their non-digit
        // branch skips empty text.
        entryPhone1.Focused += (s, e) => (s as Entry).Text = "";
        entryPhone2.Focused += (s, e) => (s as Entry).Text = "";
        entryPhone3.Focused += (s, e) => (s as Entry).Text = "";

        // Each box checks only its own length on losing focus and writes to the shared label, so
        // the message reflects whichever box lost focus most recently.
        entryPhone1.Unfocused += (s, e) => EntryPhone_Unfocused(s, e, 3);
        entryPhone2.Unfocused += (s, e) => EntryPhone_Unfocused(s, e, 3);
        entryPhone3.Unfocused += (s, e) => EntryPhone_Unfocused(s, e, 4);

        btnVerify.Clicked += btnVerify_Clicked;
        btnBack.Clicked += BtnBack_Clicked;
    }

    /// <summary>
    /// Back hands navigation to App.Ilm's login notice page.
    /// </summary>
    private void BtnBack_Clicked(object sender, EventArgs e)
    {
        App.Ilm.ShowLoginNoticePage();
    }

    /// <summary>
    /// Uses the same digit filtering as EntryPhone_TextChanged but never unfocuses the entry. As
    /// wired, nextEntry is null, so reaching 4 digits leaves focus where it is. If the text
    /// contains a non-digit, its last character is removed. The assignment raises TextChanged
    /// again, so "12a" becomes "12", which then passes, and pasted "a12" shrinks to "a1", then "a",
    /// then empty.
    /// </summary>
    private void EntryPhone3_TextChanged(object sender, TextChangedEventArgs e, int maxLength, Entry nextEntry)
    {
        var value = e.NewTextValue;
        // The pattern requires at least one character, all of them digits.
        if (Regex.IsMatch(value, "^\\d+$"))
        {
            if (e.NewTextValue.Length == maxLength)
            {
                if (nextEntry != null && String.IsNullOrEmpty(nextEntry.Text))
                {
                    { nextEntry.Focus(); }
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(value))
            {
                (sender as Entry).Text = value.Substring(0, value.Length - 1);
            }
        }
    }

    /// <summary>
    /// When the text is all digits and exactly maxLength long, focus moves to nextEntry only if
    /// that box is empty. Otherwise the box unfocuses itself, which raises Unfocused and its length
    /// check. Example: typing "555" into the first box while the second is empty focuses the
    /// second. Non-digit text is trimmed from the end, as in EntryPhone3_TextChanged.
    /// </summary>
    private void EntryPhone_TextChanged(object sender, TextChangedEventArgs e, int maxLength, Entry nextEntry)
    {
        var value = e.NewTextValue;
        if (Regex.IsMatch(value, "^\\d+$"))
        {
            if (e.NewTextValue.Length == maxLength)
            {
                if (nextEntry != null && String.IsNullOrEmpty(nextEntry.Text))
                { nextEntry.Focus(); }
                else { (sender as Entry).Unfocus(); }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(value))
            {
                (sender as Entry).Text = value.Substring(0, value.Length - 1);
            }
        }
    
    }

    /// <summary>
    /// Example: "12" in a 3-digit box shows the "correctly" message, an empty box shows the "enter"
    /// message, and "555" clears the label back to a space.
    /// </summary>
    private void EntryPhone_Unfocused(object s, FocusEventArgs e, int maxLength)
    {
        var value = (s as Entry).Text.Trim();
        if (string.IsNullOrEmpty(value))
        {
            lblCheckPhoneNumber.Text = "Please enter your phone number";
        }
        else if (value.Length != maxLength)
        {
            lblCheckPhoneNumber.Text = "Please enter your phone number correctly";
        }
        else
        {
            lblCheckPhoneNumber.Text = " ";
        }

    }

    /// <summary>
    /// Proceeds only when Connectivity reports NetworkAccess.Internet. Any other state just shows
    /// an alert and leaves the UI enabled.
    /// </summary>
    async void btnVerify_Clicked(object sender, EventArgs e)
        {
            var networkAccess = Connectivity.NetworkAccess;
            if (networkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("Secure Connection Failed", "The connection to the server failed. Please check your Internet connection.", "OK");
                
            }
            else
            {
                // Disables the entries and Verify before the first await, so they stay disabled
                // while the requests below run.
                EnableLoginUI(false);
                // A missing part counts as an empty string, and each part is trimmed before
                // joining.
                string phone = (!string.IsNullOrEmpty(entryPhone1.Text) ? entryPhone1.Text.Trim() : "") + (!string.IsNullOrEmpty(entryPhone2.Text) ? entryPhone2.Text.Trim() : "") + (!string.IsNullOrEmpty(entryPhone3.Text) ? entryPhone3.Text.Trim() : "");
                // The joined number must be exactly 10 characters. For example, parts "555", "12"
                // and empty give "55512", which shows the required message.
                if (string.IsNullOrEmpty(phone) || phone.Length != 10 )
            {
                lblCheckPhoneNumber.Text = "Phone number is required.";
                EnableLoginUI(true);
            }
            else
            {
                // A number starting with the host-change prefix is never sent as a login. Its last
                // two digits choose how the host is changed instead.
                if (phone.StartsWith(Constant.First8DigitsOfHostChangeCode))
                {
                    string last2Digits = phone.Substring(phone.Length - 2);
                    // "00" opens a popup for typing a hostname by hand.
                    if (last2Digits == "00")
                    {
                        newHostname = defaultLoginApiHostname;

                        if (customLoginApiHostname != string.Empty)
                        {
                            newHostname = customLoginApiHostname;
                        }
                        // Tapping the background does not close the popup, so only its OK or
                        // Cancel buttons, handled below, end it.
                        popup = new ServerUrlPopupPage();
                        popup.CloseWhenBackgroundIsClicked = false;
                        popup.btnOK.Clicked += BtnOK_Clicked;
                        popup.btnCancel.Clicked += BtnCancel_Clicked;

                        await MopupService.Instance.PushAsync(popup, true);
                    }
                    else
                    {
                        // Any other pair becomes "www" followed by the number without leading
                        // zeros: "07" gives "www7" and "12" gives "www12". SetServiceInfo then
                        // applies it at once and clears the entries.
                        var hostNumber = Convert.ToInt32(last2Digits);

                        string newWww = "www" + hostNumber.ToString();

                        customLoginApiHostname = newWww + ".scheduling.example";

                        SetServiceInfo();
                    }

                    // PushAsync completes once the popup is pushed, so input is re-enabled while
                    // the popup is still open.
                    EnableLoginUI(true);
                }
                else
                {
                    try
                    {
                        // Only the phone number, client credentials and device fields carry real
                        // values. The numeric IDs are zero, the security code is empty and both
                        // dates are default values.
                        var em = new EmployeeModel
                        {
                            ClientID = Constant.ClientId,
                            ClientSecret = Constant.ClientSecret,
                            CompanyID = 0,
                            UnitID = 0,
                            EmployeeID = 0,
                            SSN = 0,
                            PhoneNumber = phone,
                            DeviceID = App.DeviceID,
                            DeviceModel = App.DeviceModel,
                            DevicePlatform = App.DevicePlatform,
                            SecurityCode = "",
                            FromDate = new DateTime(),
                            ToDate = new DateTime()
                        };


                        var selectedUnit = "";
                        var units = new List<string>();

                        // CheckCompany returns the unit names for this phone. A result that is not
                        // OK leads to the "not registered" alert below.
                        ServiceResult<List<string>> responseUnits = await ServiceController.CheckCompany<List<string>>(this, em);

                        if (responseUnits.IsOK)
                        {
                            units = responseUnits.Result;

                            if (units.Count > 1)
                            {
                                // With several units the user picks one from an action sheet.
                                // Picking "Cancel" is matched by its button text and stops here
                                // with input re-enabled.
                                selectedUnit = await DisplayActionSheet("Select a unit to login to", "Cancel", null, units.ToArray());

                                if (selectedUnit == "Cancel") {
                                    EnableLoginUI(true);
                                    return;
                                }
                            }
                            else if (units.Count == 1)
                            {
                                // A single unit is used without asking. With no units,
                                // selectedUnit stays empty and the else branch below only
                                // re-enables input.
                                selectedUnit = units[0];
                            }

                            if (!string.IsNullOrEmpty(selectedUnit))
                            {
                                // UnitName is set before PostEmployeePhoneNumber so the request
                                // carries the chosen unit.
                                em.UnitName = selectedUnit;

                                ServiceInfoModel model;

                                ServiceResult<ServiceInfoModel> response = await ServiceController.PostEmployeePhoneNumber<ServiceInfoModel>(this, em);

                                if (response.IsOK)
                                {
                                // With no custom host, the server's info is used. With a custom
                                // host, the server's reply is kept only when its ApiUrl equals the
                                // current ServiceInfo.ApiUrl; otherwise the info built by
                                // SetServiceInfo stays in place.
                                if (string.IsNullOrEmpty(customLoginApiHostname))
                                {
                                    model = response.Result;
                                }
                                else
                                {
                                    if (WebService.Instance.ServiceInfo.ApiUrl == response.Result.ApiUrl)
                                    {
                                        model = response.Result;
                                    }
                                    else
                                    {
                                        model = WebService.Instance.ServiceInfo;
                                    }
                                }

                                // Saved before the storage block so its crash report can include
                                // the phone number.
                                Settings.PhoneNumber = em.PhoneNumber;

                                // The chosen model's DatabaseServerName travels with em to the
                                // verification page.
                                em.ServerName = model.DatabaseServerName;
                                WebService.Instance.ServiceInfo = model;

                                // The model is stored as JSON under "serviceInfo". The awaited
                                // write below, under the same key, is the one whose failure is
                                // caught and reported to Crashes with device details.
                                SecureStorage.Default.SetAsync("serviceInfo", JsonConvert.SerializeObject(model));

                                try
                                {
                                    await SecureStorage.SetAsync("serviceInfo",
                                    JsonConvert.SerializeObject(model));
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex, new Dictionary<string, string> {{ "Function", "btnVerify_Clicked" }, 
                                    { "Where", "loginpage.cs" },
                                    { "Issue", "storing token using Essentials" },
                                    { "PhoneNumber", Settings.PhoneNumber }, { "DeviceModel", App.DeviceModel }, { "DeviceID", App.DeviceID } });
                                }

                                var list = new List<ServiceInfoModel>();

                                // A failed or empty list leaves ApiUrlByDatabaseServerName and the
                                // stored list as they were, and login still continues to the
                                // verification page.
                                ServiceResult<List<ServiceInfoModel>> response1 = await ServiceController.GetServiceInfoList<List<ServiceInfoModel>>(this, em);

                                if (response1.IsOK)
                                {
                                    list = response1.Result;
                                    if ((list != null) && (list.Count > 0))
                                    {
                                        // Cleared first so the map holds only the servers from
                                        // this response, each DatabaseServerName mapped to its
                                        // ApiUrl.
                                        Constant.ApiUrlByDatabaseServerName.Clear();

                                        foreach (ServiceInfoModel item in list)
                                        {
                                            Constant.ApiUrlByDatabaseServerName.Add(item.DatabaseServerName, item.ApiUrl);
                                        }

                                        // The same JSON is written under "token" and, awaited,
                                        // under "serviceInfoList".
                                        var serviceInfoList = JsonConvert.SerializeObject(list);

                                        SecureStorage.Default.SetAsync("token", serviceInfoList);

                                        await SecureStorage.SetAsync("serviceInfoList", serviceInfoList);
                                    }
                                }

                                try
                                {
                                    // A navigation failure is reported to Crashes without showing
                                    // the user an alert.
                                    App.Ilm.ShowVerificationCodePage(em);
                                }
                                catch (Exception ex)
                                {
                                    Crashes.TrackError(ex, new Dictionary<string, string> {{ "Function", "btnVerify_Clicked" }, 
                                    { "Where", "App.Ilm.ShowVerificationCodePage" },
                                    { "PhoneNumber", Settings.PhoneNumber }, { "DeviceModel", App.DeviceModel }, { "DeviceID", App.DeviceID } });
                                }


                                }
                                else
                                {
                                    // PostEmployeePhoneNumber failed: re-enable input and show a
                                    // generic retry alert.
                                    EnableLoginUI(true);
                                    await DisplayAlert("Oops! Something went wrong", "Can't verify your phone number. Please try again later", "OK");
                                }
                            }
                            else
                            {
                                // No unit was chosen or available, so nothing was sent.
                                EnableLoginUI(true);
                            }
                        }
                        else 
                        {
                            // CheckCompany did not return OK, which is reported to the user as an
                            // unregistered number.
                            EnableLoginUI(true);
                            await DisplayAlert("Alert", "Phone number not registered in ZENMEREXOnline Labor Scheduler \n Ask your manager to verify your phone number is correct in ZENMEREXOnline Labor Scheduler. ", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the login path, including from the service calls or
                        // from handling their results, ends here. It is reported with the phone
                        // and device details, then input is re-enabled and a generic alert is
                        // shown.
                        Crashes.TrackError(ex, new Dictionary<string, string> {{ "Function", "btnVerify_Clicked" }, 
                            { "Where", "loginpage.cs" },
                            { "Issue", "Object reference not set to an instance of an object" },
                            { "PhoneNumber", phone }, { "DeviceModel", App.DeviceModel }, { "DeviceID", App.DeviceID } });
                        EnableLoginUI(true);
                        await DisplayAlert("Oops! Something went wrong", "Can't verify your phone number. Please try again later", "OK");
                    }
                }
            }
                
            }
        }

    /// <summary>
    /// Toggles the three entries and Verify together. Back is never disabled.
    /// </summary>
    private void EnableLoginUI(bool enabled)
    {
        if (enabled)
        {
            entryPhone1.IsEnabled = true;
            entryPhone2.IsEnabled = true;
            entryPhone3.IsEnabled = true;
            btnVerify.IsEnabled = true;
        }
        else
        {
            entryPhone1.IsEnabled = false;
            entryPhone2.IsEnabled = false;
            entryPhone3.IsEnabled = false;
            btnVerify.IsEnabled = false;
        }
    }

    /// <summary>
    /// Pops the top popup only when one is open. customLoginApiHostname is left unchanged.
    /// </summary>
    async void BtnCancel_Clicked(object sender, EventArgs e)
    {
        if (MopupService.Instance.PopupStack.Any())
        {
            await MopupService.Instance.PopAsync(true);
        }
    }

        async void BtnOK_Clicked(object sender, EventArgs e)
        {
        // An empty ServerUrl, or one that trims to empty such as "   ", leads to the default
        // hostname being used as the custom one.
        if (string.IsNullOrEmpty(popup.ServerUrl))
        {
            newHostname = "";
        }
        else
        {
            newHostname = popup.ServerUrl.Trim();
        }

        if (newHostname == string.Empty)
        {
            customLoginApiHostname = defaultLoginApiHostname;
        }
        else
        {
            customLoginApiHostname = newHostname;
        }

        // Applies the chosen host before closing the popup.
        SetServiceInfo();

        if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync(true);
            }
        }

        private void SetServiceInfo()
        {
            if (!string.IsNullOrEmpty(customLoginApiHostname))
            {
                WebService.Instance.ServiceInfo = new ServiceInfoModel
                {
                    ApiUrl = (customLoginApiHostname.StartsWith("192") ? "http://" : "https://") + customLoginApiHostname + "/qsrmobileapi/",
                    DatabaseServerName = "QSRSQL01"
                };

                // Clears the entries so the host-change code is not left in the boxes.
                entryPhone1.Text = "";
                entryPhone2.Text = "";
                entryPhone3.Text = "";
            }
        }
    }
