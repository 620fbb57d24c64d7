/*
 * Opens a chat inside a web view for the first employee passed in, identified by that employee's
 * cell phone. When it first appears, LoadChat registers the user with the chat service if no
 * authorization is stored yet, then fetches a chat request value and shows a hosted chat page
 * built from it in place of the loading spinner. Registration stores the device key and a Base64
 * authorization in secure storage under keys built from the phone number, and the authorization is
 * also kept on App for later calls. While the web view exists, the hardware back button is first
 * used to close chat overlays inside the page before the page itself is popped.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using SymeRia.Controls;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using System.Text;

namespace SymeRia.Pages
{
    public class WebChatPage : CustomWebChatPage
    {
        StackLayout mainLayout;

        ExtendedWebView wv;
        /// <summary>
        /// Employee whose chat is opened; never null after the constructor.
        /// </summary>
        ScheduleModel employeeModel;
        /// <summary>
        /// Shown alone until LoadChat swaps in the web view.
        /// </summary>
        CustomActivityIndicator loadingIndicator = new CustomActivityIndicator
        {
            IsRunning = true,
            IsEnabled = true
        };

        /// <summary>
        /// Only the first model in the list is used; a null or empty list gives an empty model,
        /// which LoadChat then turns away.
        /// </summary>
        public WebChatPage(List<ScheduleModel> inputModel)
        {
            Title = "Chat";
            if (inputModel != null && inputModel.Count > 0)
            {
                employeeModel = inputModel[0];
            }
            else
            {
                employeeModel = new ScheduleModel();
            }

            mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { loadingIndicator }
            };

            Content = mainLayout;
        }

        protected override  async void OnAppearing()
        {
            base.OnAppearing();
            // Clears any pending redirect target and its parameters stored in Settings.
            Settings.RedirectPage = string.Empty;
            Settings.RedirectParams = string.Empty;
            // wv is set only after a chat value is fetched, so a loaded chat is not reloaded on
            // returning to the page, while a failed load is tried again the next time the page
            // appears.
            if (wv == null)
            {
                await LoadChat();
            }
        }

        /// <summary>
        /// Without a cell phone there is no chat identity, so the page closes itself. If
        /// registering fails, an alert is shown but the chat value is still requested with the
        /// authorization left as it was.
        /// </summary>
        private async Task LoadChat()
        {
            if (string.IsNullOrEmpty(employeeModel.CellPhone))
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.PopAsync();
                }
                return;
            }
            // Registration runs only when no authorization is held on App yet.
            if (string.IsNullOrEmpty(App.AppLozicUserAuthorization))
            {
                var alUserModel = new ALUserRegisterModel
                {
                    applicationId = App.AppLozicAppID,
                    userId = employeeModel.CellPhone,
                };
                var registerResultObject = await ServiceController.RegisterUser<ALUserCreatedModel>(this, alUserModel, "");
                if (registerResultObject.IsOK)
                {
                    var result = registerResultObject.Result;
                    App.AppLozicDeviceKey = result.deviceKey;
                    // Device key and authorization are saved per phone number, so each number
                    // keeps its own pair.
                    CrossSecureStorage.Current.SetValue("ALUserDeviceKey_" + employeeModel.CellPhone, App.AppLozicDeviceKey);

                    // Authorization is Base64 of the UTF-8 text "phone:deviceKey"; for example
                    // "a:b" encodes to "YTpi".
                    var combineString = employeeModel.CellPhone + ":" + result.deviceKey;
                    App.AppLozicUserAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(combineString));
                    CrossSecureStorage.Current.SetValue("ALUserAuth_" + employeeModel.CellPhone, App.AppLozicUserAuthorization);
                    var alUpdateUser = new ALUserModel()
                    {
                        displayName = employeeModel.EmployeeName
                    };
                    // Sets the chat display name to the employee's name; the result has no effect
                    // on the rest of the flow.
                    var updateResultObject = await ServiceController.UpdateUserDetail<ALResponseModel>(this, alUpdateUser, employeeModel.CellPhone);
                    if (updateResultObject.IsOK)
                    {

                    }
                }
                else
                {
                    await DisplayAlert("Oops! Something went wrong when registering user chat", "Please try again later", "OK");
                }
            }

            var chatURL = "";
            // Quote characters are stripped from the returned value, for example "\"abc\"" becomes
            // abc, before it is appended as the request query parameter.
            var chatResultObject = await ServiceController.GetChatURL<string>(this, App.AppLozicUserAuthorization);
            if (chatResultObject.IsOK)
            {
                chatURL = chatResultObject.Result.Replace("\"", "");
                // Removes the spinner; the web view then replaces the whole content, not just the
                // layout.
                mainLayout.Children.Clear();
                wv = new ExtendedWebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                wv.Source = "https://webchat-host.example/sidebox.html" + $"?request={chatURL}";

                Content = wv;
            }
            else
            {
                chatResultObject = await ServiceController.GetChatURL<string>(this, App.AppLozicUserAuthorization);
                if (chatResultObject.IsOK)
                {
                    chatURL = chatResultObject.Result.Replace("\"", "");
                    mainLayout.Children.Clear();
                    wv = new ExtendedWebView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    wv.Source = "https://webchat-host.example/sidebox.html" + $"?request={chatURL}";

                    Content = wv;
                }
                else
                {
                    if (Navigation.NavigationStack.Count > 0)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while the web view exists, so the platform back action is consumed and the
        /// script below decides what to do; with no web view it returns false and the default back
        /// behaviour applies. The result of the base call is not used.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (wv != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The script results come back as text, so they are compared with the
                        // string "true". An open overlay is closed first.
                        var result = await wv.EvaluateJavaScriptAsync("$applozic(\".fancybox-item\").is(\":visible\")");
                        if (result == "true")
                        {
                            wv.Eval("$applozic(\".fancybox-item\").click();");
                        }
                        else
                        {
                            // Otherwise, when the conversation tab link is visible, clicking it
                            // returns to the conversation list.
                            result = await wv.EvaluateJavaScriptAsync("$applozic(\".mck-conversation-tab-link\").is(\":visible\")");
                            if (result == "true")
                            {
                                wv.Eval("$applozic(\".mck-conversation-tab-link\").click();");
                            }
                            else
                            {
                                // Neither element is visible, so back leaves the chat page.
                                if (Navigation.NavigationStack.Count > 0)
                                {
                                    await Navigation.PopAsync();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Script or navigation errors are reported with the location, phone
                        // number, device id and device model, and the stack trace is attached as
                        // log.txt.
                        var properties = new Dictionary<string, string>
                        {
                         { "Location", $"OnBackButtonPressed in {nameof(WebChatPage)}" },
                         { "PhoneNumber", Settings.PhoneNumber },
                         { "DeviceID", App.DeviceID },
                         { "Device model", App.DeviceModel },
                        };
                        ErrorAttachmentLog attachment = ErrorAttachmentLog.AttachmentWithText(ex.StackTrace, "log.txt");
                        Crashes.TrackError(ex, properties, attachment);
                    }
                });
            }
            return wv != null;
        }
    }
}
