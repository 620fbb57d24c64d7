/*
 * Shows a spinner page while it decides where a launching or resuming app should go. Appearing
 * starts a connectivity check that repeats until internet is available, then runs the start or
 * resume path chosen by the constructor's action string. Both paths first ask the server whether
 * this Android build needs an update, then restore the saved token and service info from secure
 * storage and either show the main page or log out. A static flag, shared by every instance of
 * this page, lets only one caller at a time renew an expired token.
 */
using SymeRia.Controls;
using SymeRia.Models;
using SymeRia.Services;

namespace SymeRia.Pages;

public class LoadingPage : ContentPage
{
    /// <summary>
    /// Selects the path taken once connected; only "StartApp" and "ResumeApp" do anything, and any
    /// other value leaves the spinner showing.
    /// </summary>
    string AppAction = "";
    public LoadingPage(string action)
	{
        Title = "Loading";

        AppAction = action;

        var mainStackLayout = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children = {
                new CustomActivityIndicator() { IsRunning = true, IsVisible = true}
            }
        };
        Content = mainStackLayout;
    }

    /// <summary>
    /// 0 means no token renewal is running and 1 means one is; it is static, so every instance of
    /// this page shares it.
    /// </summary>
    static int usingResource = 0;

    /// <summary>
    /// Runs each time the page appears, so the check and the navigation it leads to can run again.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await CheckInternet();

    }

    private async Task CheckInternet()
    {
        // With no connection the user gets an alert, then a 3 second wait, then the whole check
        // runs again, so the alert repeats until the network returns.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await this.DisplayAlert("Connection issue", "Please check your internet connection and try again.", "OK");
            await System.Threading.Tasks.Task.Delay(3000);
            await CheckInternet();
        }
        else
        {
            //Actions: StartApp    // Initial App Launching (need to check version);
            //         ResumeApp   // App wake from sleep 

            if (AppAction == "StartApp")
                await StartApp();
            else if (AppAction == "ResumeApp")
                await ResumeApp();

        }
    }

	private async Task<bool> IsLoggedIn()
	{
        try
        {
            var token = "";
            var serviceInfo = "";
            
            // Reads the token and service info from the plugin store, which is used as a fallback
            // for the MAUI SecureStorage values read below.
            var token2 = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("token", null);
            var serviceInfo2 = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("serviceInfo", null);
            var token3 = "";
            var serviceInfo3 = "";

            try
            {
                token3 = await Microsoft.Maui.Storage.SecureStorage.GetAsync("token");
            }
            catch (Exception ex)
            {
                // Read failures are reported only when the global schedule list holds entries, and
                // either way the value stays empty.
                if(App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> {
                        { "Function", "IsLoggedIn" },{ "Where", "loadingpage.cs" },{ "Issue", "retrieving token using Essentials"},
                        { "DeviceModel",App.DeviceModel},{ "DeviceID",App.DeviceID}});
            }

            try
            {
                serviceInfo3 = await Microsoft.Maui.Storage.SecureStorage.GetAsync("serviceInfo");
            }
            catch (Exception ex)
            {
                if (App.scheduleListGlobal != null && App.scheduleListGlobal.Count > 0)
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> {
                        { "Function", "IsLoggedIn" },{ "Where", "loadingpage.cs" },{ "Issue", "retrieving serviceInfo using Essentials"},
                        { "DeviceModel",App.DeviceModel},{ "DeviceID",App.DeviceID}});
            }

            if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(serviceInfo))
            {
                // Returns false only when neither store holds a complete pair. For example, if the
                // MAUI store has a token but no service info and the plugin store has service info
                // but no token, both halves are true and the method returns false.
                if ((string.IsNullOrEmpty(token2) || string.IsNullOrEmpty(serviceInfo2)) && (string.IsNullOrEmpty(token3) || string.IsNullOrEmpty(serviceInfo3)))
                    return false; // no token to return          
            }
            // Each value is taken from the MAUI store when it is non-empty and from the plugin
            // store otherwise.
            var si = string.IsNullOrEmpty(serviceInfo3)? (string.IsNullOrEmpty(serviceInfo2) ? "" : serviceInfo2): serviceInfo3;
            var dt = string.IsNullOrEmpty(token3) ? (string.IsNullOrEmpty(token2) ? "" : token2) : token3;

            WebService.Instance.ServiceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceInfoModel>(si);
            App.UserToken = Newtonsoft.Json.JsonConvert.DeserializeObject<TokenModel>(dt);

            // IsExpired is evaluated first, so the flag is only touched for an expired token.
            // Exchange sets the flag to 1 and returns its old value, so only the caller that saw 0
            // renews the token; other callers skip renewal.
            if (App.UserToken.IsExpired() && Interlocked.Exchange(ref usingResource, 1) == 0)
            {
                Console.WriteLine("{0} acquired the lock", Thread.CurrentThread.Name);
                await ServiceController.GetTokenRenew();

                Console.WriteLine("{0} exiting lock", Thread.CurrentThread.Name);
                Interlocked.Exchange(ref usingResource, 0);
            }

            // Any exception, including a failed deserialization, falls through to the catch and
            // counts as not logged in.
            return App.UserToken != null;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
    }

    public async Task StartApp()
    {
        // When an update is required, the user is logged out before any login check runs.
        if (await IsUpdateAvailable())
            App.Ilm.Logout(true);

        else 
        {
            if (await IsLoggedIn())
            {
                // Today's date is added to the review list at most once and then saved to storage
                // as JSON.
                if (!App.listDateReview.Contains(DateTime.Today))
                {
                    App.listDateReview.Add(DateTime.Today);
                    var strListDateReview = Newtonsoft.Json.JsonConvert.SerializeObject(App.listDateReview);
                    Plugin.SecureStorage.CrossSecureStorage.Current.SetValue("listDateReview", strListDateReview);
                }

                // Push registration happens here on a fresh start; the resume path does not
                // register.
                App.RegisterPushNotification();
                
                App.Ilm.ShowMainPage();
            }
            else
            {
                // Client has not been logged in or token has expired
                // Login manually and proceed with auto login
                
                // Send client to login page - when logged in need to update server list and consent
                App.Ilm.Logout(false);
            }
        }


    }

    public async Task ResumeApp()
    {
        if (await IsUpdateAvailable())
            App.Ilm.Logout(true);
        else 
        {
            if (await IsLoggedIn())
            {
                if (!App.listDateReview.Contains(DateTime.Today))
                {
                    App.listDateReview.Add(DateTime.Today);
                    var strListDateReview = Newtonsoft.Json.JsonConvert.SerializeObject(App.listDateReview);
                    Plugin.SecureStorage.CrossSecureStorage.Current.SetValue("listDateReview", strListDateReview);
                }
                App.Ilm.ShowMainPage();
            }
            else
                App.Ilm.Logout(false);

        }    
    }

    public async Task<bool> IsUpdateAvailable()
    {
        string v = "";
        Android.Content.Context context = Android.App.Application.Context;
        // Sends the Android package's version code, as text, to the update check together with the
        // platform name "android".
        v = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString();

        string result;
        var serviceResult = await ServiceController.GetUpdateAvailability<string>("android", v);
        if (serviceResult.IsOK)
        {
            result = serviceResult.Result;
            // Returns true only when the reply, after trimming and uppercasing, equals "UPDATE"; a
            // failed call or any other reply gives false.
            if (!string.IsNullOrEmpty(result))
                if (result.Trim().ToUpper() == "UPDATE")
                    return true;
        }

        return false;
    }
}
