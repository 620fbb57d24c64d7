using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.SecureStorage;
using SymeRia.Helpers;
using SymeRia.Models;
using SymeRia.Pages;
using SymeRia.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace SymeRia
{
    public partial class App : Application, ILoginManager
    {
        static Task loadStartSettings;
        static string appLozicUserAuthorization;
        static string appLozicDeviceKey;

        public static ILoginManager Ilm { get; private set; }

        public static TokenModel UserToken { get; set; }

        public static List<ScheduleModel> scheduleListGlobal { get; set; }
        public static List<AvailableShiftModel> availableShiftListGlobal { get; set; }
        public static List<ScheduleUnitModel> unitListGlobal { get; set; }
        public static DateTime firstDateOfWeek { get; set; }

        public static List<DateTime> listDateReview { get; private set; }
        public static bool ShowAppReview { get; private set; }

        public static bool IsRedirected { get; set; }
        public static bool IsShiftChanged { get; set; }

        public static StyleSwitcher StyleSwitcher { get; } = new StyleSwitcher();

        public static Thickness PagePadding { get; } = new Thickness(10);

        public static string DeviceID => CrossDeviceInfo.Current.Id;
        public static string DeviceModel => CrossDeviceInfo.Current.Model;
        public static string DevicePlatform => CrossDeviceInfo.Current.Platform.ToString();

        public static double DeviceWidth => DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        public static double DeviceHeight => DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;

        public static string VersionName => AppInfo.Current.VersionString;

        public static string AppLozicAppID => "3c1f5a9e2b7d4e60a8f1";
        public static string AppLozicBotAuthorization => "c2NoZWR1bGluZy1ib3Q6UXo3bTRSazJWdDl4";

        public static string AppLozicUserAuthorization
        {
            get
            {
                if (string.IsNullOrEmpty(appLozicUserAuthorization) && scheduleListGlobal != null && scheduleListGlobal.Count > 0)
                {
                    appLozicUserAuthorization = CrossSecureStorage.Current.GetValue("ALUserAuth_" + scheduleListGlobal[0].CellPhone, null);
                }
                return appLozicUserAuthorization;
            }
            set
            {
                appLozicUserAuthorization = value;
            }
        }

        public static string AppLozicDeviceKey
        {
            get
            {
                if (string.IsNullOrEmpty(appLozicDeviceKey) && scheduleListGlobal != null && scheduleListGlobal.Count > 0)
                {
                    appLozicDeviceKey = CrossSecureStorage.Current.GetValue("ALUserDeviceKey_" + scheduleListGlobal[0].CellPhone, null);
                }
                return appLozicDeviceKey;
            }
            set
            {
                appLozicDeviceKey = value;
            }
        }

        public App()
        {
            Ilm = this;

            var strListDateReview = CrossSecureStorage.Current.GetValue("listDateReview", null);
            listDateReview = string.IsNullOrEmpty(strListDateReview) ? new List<DateTime>() : JsonConvert.DeserializeObject<List<DateTime>>(strListDateReview);

            WebService.Instance.ServiceInfo = GetDefaultServiceInfo();
            loadStartSettings = LoadStartSettings();

            MainPage = new LoadingPage("StartApp");
        }

        protected override void OnResume()
        {
            // Only a logged-in user is taken through the loading page again; the login pages stay where they are.
            if (UserToken != null)
            {
                MainPage = new LoadingPage("ResumeApp");
            }
        }

        static ServiceInfoModel GetDefaultServiceInfo()
        {
            return new ServiceInfoModel
            {
                ApiUrl = Constant.DefaultApiUrl,
                DatabaseServerName = "QSRSQL01"
            };
        }

        static async Task LoadStartSettings()
        {
            try
            {
                var serviceInfoList = await SecureStorage.GetAsync("serviceInfoList");
                if (!string.IsNullOrEmpty(serviceInfoList))
                {
                    Constant.ApiUrlByDatabaseServerName.Clear();
                    foreach (ServiceInfoModel item in JsonConvert.DeserializeObject<List<ServiceInfoModel>>(serviceInfoList))
                    {
                        Constant.ApiUrlByDatabaseServerName[item.DatabaseServerName] = item.ApiUrl;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            var result = await ServiceController.ShowAppReview<bool>();
            ShowAppReview = result.IsOK && result.Result;
        }

        public static async Task<int> GetUnreadChatMessage(string cellPhone, string employeeName)
        {
            int unreadCount = 0;

            try
            {
                WebServiceResponse webServiceResponse = await WebService.Instance.GetAppLozic("group/filter", cellPhone);
                if (webServiceResponse != null && webServiceResponse.StatusCode == HttpStatusCode.OK)
                {
                    ALGroupChatExistingModel groups = JsonConvert.DeserializeObject<ALGroupChatExistingModel>(webServiceResponse.Content);
                    if (groups != null && groups.response != null)
                    {
                        foreach (ALGroupChatInfoModel group in groups.response)
                        {
                            unreadCount += group.unreadCount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "Function", "GetUnreadChatMessage" },
                    { "Where", "App.cs" },
                    { "CellPhone", cellPhone },
                    { "EmployeeName", employeeName },
                    { "DeviceModel", DeviceModel },
                    { "DeviceID", DeviceID }
                });
            }

            return unreadCount;
        }

        public static async void RegisterPushNotification()
        {
            try
            {
                // The device's push token is its App Center install id, through which the server's push notifications reach it.
                Guid? installId = await AppCenter.GetInstallIdAsync();
                if (installId != null)
                {
                    await ServiceController.PostPushNotificationToken<string>(new PushModel
                    {
                        Token = installId.Value.ToString(),
                        TokenType = Constant.ClientId,
                        DeviceID = DeviceID,
                        DevicePlatform = DevicePlatform
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "Function", "RegisterPushNotification" },
                    { "Where", "App.cs" },
                    { "PhoneNumber", Settings.PhoneNumber },
                    { "DeviceModel", DeviceModel },
                    { "DeviceID", DeviceID }
                });
            }
        }

        #region ILoginManager

        public async void ShowMainPage()
        {
            await loadStartSettings;
            MainPage = new NavigationPage(new RootPage());
        }

        public async void Logout(bool isUpdateAvailable)
        {
            if (isUpdateAvailable)
            {
                await MainPage.DisplayAlert("Update Available", "A new version of the app is available. Please update the app from the store, then log in again.", "OK");
            }

            UserToken = null;
            CrossSecureStorage.Current.DeleteKey("token");
            CrossSecureStorage.Current.DeleteKey("serviceInfo");
            SecureStorage.Remove("token");
            SecureStorage.Remove("serviceInfo");
            WebService.Instance.ServiceInfo = GetDefaultServiceInfo();

            scheduleListGlobal = null;
            availableShiftListGlobal = null;
            unitListGlobal = null;
            firstDateOfWeek = DateTime.MinValue;
            AppLozicUserAuthorization = null;
            AppLozicDeviceKey = null;

            ShowLoginNoticePage();
        }

        public void ShowLoginNoticePage()
        {
            MainPage = new LoginNoticePage();
        }

        public void ShowConsentPage()
        {
            MainPage = new ConsentPage();
        }

        public void ShowPhoneNumberPage()
        {
            MainPage = new LoginPage();
        }

        public void ShowTermPage()
        {
            MainPage = new TermPage("LoginPage");
        }

        public void ShowVerificationCodePage(EmployeeModel model)
        {
            MainPage = new LoginPage2(model);
        }

        public void ShowSuccessfulPage()
        {
            MainPage = new LoginPage3();
        }

        public void ShowTutorialPage()
        {
            MainPage = new TutorialPage("LoginPage");
        }

        #endregion
    }
}
