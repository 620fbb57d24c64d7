/*
 * Wraps each server call the app makes in a typed static method that builds the endpoint path and
 * body, then hands a request delegate to PerformRequest. PerformRequest runs that request, checks
 * the response through WebServiceProcessor, turns the body into T and can offer the user a retry.
 * Get and Post reach WebService.Instance.Get and Post with an includeAuth flag, while GetAppLozic
 * and PostAppLozic reach the AppLozic variants with a user ID instead. GetTokenRenew and
 * GetALAuthRenew skip that pipeline: they post directly, store the returned credentials in both
 * CrossSecureStorage and SecureStorage, and update static fields on App. The static usingResource
 * flag keeps concurrent GetTokenRenew calls from renewing at the same time.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using SymeRia.Helpers;
using SymeRia.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Device = Microsoft.Maui.Controls.Device;

namespace SymeRia.Services
{
    /// <summary>
    /// Holds no instance state: every member is static. Methods share only usingResource and the
    /// static fields read from App, Settings and WebService.Instance.
    /// </summary>
    public class ServiceController
    {
        /// <summary>
        /// Renewal flag for GetTokenRenew: 0 means free and 1 means a renewal is running. It is
        /// changed only through Interlocked.Exchange, so the test and the set happen as one atomic
        /// step across threads.
        /// </summary>
        static int usingResource = 0;

        /// <summary>
        /// Central request loop. httpMethod is a delegate rather than a finished response so that
        /// each retry issues a fresh call. A valid response is converted into T. An invalid one
        /// with retry available asks the user and loops if they agree. An invalid one without retry
        /// ends the loop and leaves the result as it was created, with IsOK not set in this method.
        /// </summary>
        private static async Task<ServiceResult<T>> PerformRequest<T>(Page page, Func<Task<WebServiceResponse>> httpMethod)
        {
            // One result object is returned however many attempts run; it is written only when a
            // response is valid.
            ServiceResult<T> serviceResult = new ServiceResult<T>();
            bool retry;
            do
            {
                // Reset on every pass so the loop ends unless the retry prompt returns true on
                // this attempt.
                retry = false;
                WebServiceResponse serviceResponse = await httpMethod();

                // A new processor wraps each response. The page is handed to it for alerts, and
                // some callers pass null here.
                var webServiceProcessor = new WebServiceProcessor(page, serviceResponse);

                if (webServiceProcessor.IsResponseValid())
                {
                    try
                    {
                        // String is special-cased so the raw body is returned unchanged.
                        // JSON-deserializing into string would instead require the body to be a
                        // quoted JSON string literal.
                        if (typeof(T) == typeof(string))
                        {
                            // ChangeType from string to string returns the same content, and the
                            // cast to T succeeds because T is string on this branch.
                            serviceResult.Result = (T)Convert.ChangeType(webServiceProcessor.GetResponseContent(), typeof(T));
                        }
                        else
                        {
                            // Any other T, collections and value types included, is parsed as
                            // JSON; a parse failure lands in the catch below.
                            serviceResult.Result = JsonConvert.DeserializeObject<T>(webServiceProcessor.GetResponseContent());
                        }

                        // Set only after conversion has finished, so a throwing conversion never
                        // leaves IsOK true.
                        serviceResult.IsOK = true;
                    }
                    catch (Exception ex)
                    {
                        // A body that cannot be converted counts as a failure and shows the error
                        // alert. It is not retried, because retry is still false.
                        serviceResult.IsOK = false;
                        Console.WriteLine(ex.Message);
                        webServiceProcessor.ShowErrorAlert();
                    }
                }
                else if (webServiceProcessor.IsRetryAvailable())
                {
                    // The user's answer decides whether the do-while calls httpMethod again.
                    retry = await webServiceProcessor.ShowRetryAlert();
                }
            }
            while (retry);

            // Reached after a valid response, a failed conversion, a declined retry, or an invalid
            // response with no retry offered.
            return serviceResult;
        }


        /// <summary>
        /// GET through the shared pipeline, sent to WebService.Instance.GetAppLozic with ofUserID
        /// in place of an includeAuth flag.
        /// </summary>
        private static async Task<ServiceResult<T>> GetAppLozic<T>(Page page, string endpoint, string ofUserID)
        {
            ServiceResult<T> serviceResult = await PerformRequest<T>(page, async () =>
            {
                return await WebService.Instance.GetAppLozic(endpoint, ofUserID);
            });

            return serviceResult;
        }






        /// <summary>
        /// POST through the shared pipeline for RegisterUser, UserChatDetail and UpdateUserDetail.
        /// ofUserID goes to WebService.Instance.PostAppLozic together with the endpoint and JSON
        /// body.
        /// </summary>
        private static async Task<ServiceResult<T>> PostAppLozic<T>(Page page, string endpoint, HttpContent content, string ofUserID)
        {
            ServiceResult<T> serviceResult = await PerformRequest<T>(page, async () =>
            {
                return await WebService.Instance.PostAppLozic(endpoint, content, ofUserID);
            });

            return serviceResult;
        }




        /// <summary>
        /// Re-registers the current user at register/client and rebuilds the user:key credential in
        /// Base64. Nothing is returned; results go to App.AppLozicDeviceKey,
        /// App.AppLozicUserAuthorization and secure-storage keys suffixed with the phone number.
        /// Without a schedule list it only deletes the stored auth for Settings.PhoneNumber.
        /// </summary>
        public static async Task GetALAuthRenew()
        {
            // The phone number of the first schedule entry serves as the user ID below, so a
            // non-null list must hold at least one entry.
            if (App.scheduleListGlobal != null)
            {
                HttpContent content;
                // The body carries the application ID and the same phone number that is sent as
                // the user ID with the request.
                var stringContent = new StringContent(JsonConvert.SerializeObject(new ALUserRegisterModel()
                {
                    applicationId = App.AppLozicAppID,
                    userId = App.scheduleListGlobal[0].CellPhone

                })); ;
                // The one-argument StringContent constructor defaults to text/plain, so the JSON
                // content type is set explicitly.
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                content = stringContent;

                // Called directly rather than through PostAppLozic, so no alert or retry prompt
                // appears; only status OK counts as success.
                WebServiceResponse webServiceResponse = await WebService.Instance.PostAppLozic("register/client", content, App.scheduleListGlobal[0].CellPhone);
                if (webServiceResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Only the device key is used from the parsed reply.
                    ALUserCreatedModel createdData = JsonConvert.DeserializeObject<ALUserCreatedModel>(webServiceResponse.Content);

                    App.AppLozicDeviceKey = createdData.deviceKey;

                    // The key name is "ALUserDeviceKey_" followed by the phone number, so each
                    // number gets its own entry.
                    CrossSecureStorage.Current.SetValue("ALUserDeviceKey_" + App.scheduleListGlobal[0].CellPhone, App.AppLozicDeviceKey);

                    // For user ID "u1" and device key "k9" the string is "u1:k9", whose UTF-8
                    // bytes encode to "dTE6azk=" in Base64. That value is kept in
                    // App.AppLozicUserAuthorization and also stored under "ALUserAuth_" plus the
                    // number.
                    string finalAuth = $"{App.scheduleListGlobal[0].CellPhone}:{createdData.deviceKey}";
                    App.AppLozicUserAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(finalAuth));
                    CrossSecureStorage.Current.SetValue("ALUserAuth_" + App.scheduleListGlobal[0].CellPhone, Convert.ToBase64String(Encoding.UTF8.GetBytes(finalAuth)));
                }
                else
                {
                    // Any non-OK status removes the stored auth for this number.
                    // App.AppLozicUserAuthorization and App.AppLozicDeviceKey keep their previous
                    // values.
                    CrossSecureStorage.Current.DeleteKey("ALUserAuth_" + App.scheduleListGlobal[0].CellPhone);                    
                }                
                    

            }
            else
            {
                // With no schedule list, the auth entry is removed under the number held in
                // Settings instead.
                CrossSecureStorage.Current.DeleteKey("ALUserAuth_" + Settings.PhoneNumber);                
            }
        }





        /// <summary>
        /// GET through the shared pipeline; includeAuth is passed straight to
        /// WebService.Instance.Get.
        /// </summary>
        private static async Task<ServiceResult<T>> Get<T>(Page page, string endpoint, bool includeAuth)
        {
            ServiceResult<T> serviceResult = await PerformRequest<T>(page, async () =>
            {
                return await WebService.Instance.Get(endpoint, includeAuth);
            });
            
            return serviceResult;
        }

        /// <summary>
        /// POST through the shared pipeline. It passes true as the last argument to
        /// WebService.Instance.Post, where GetTokenRenew passes false.
        /// </summary>
        private static async Task<ServiceResult<T>> Post<T>(Page page, string endpoint, HttpContent content, bool includeAuth)
        {
            ServiceResult<T> serviceResult = await PerformRequest<T>(page, async () =>
            {
                return await WebService.Instance.Post(endpoint, content, includeAuth, true);
            });

            return serviceResult;
        }




        /// <summary>
        /// Unauthenticated version check with no page. The path segments are client ID, platform
        /// and version code in that order, so platform "android" and version "12" end the path with
        /// /android/12.
        /// </summary>
        public static async Task<ServiceResult<T>> GetUpdateAvailability<T>(string platform, string versionCode)
        {
            string endpoint = string.Format("api/users/appinfo/{0}/{1}/{2}", Constant.ClientId, platform, versionCode);
            ServiceResult<T> serviceResult = await Get<T>(null, endpoint, false);

            return serviceResult;
        }





        /// <summary>
        /// Unauthenticated GET keyed only by the client ID, also sent without a page.
        /// </summary>
        public static async Task<ServiceResult<T>> ShowAppReview<T>()
        {
            string endpoint = "api/demo/externallink/"+ Constant.ClientId;
            ServiceResult<T> serviceResult = await Get<T>(null, endpoint, false);

            return serviceResult;
        }



        
  
        /// <summary>
        /// Exchanges the saved refresh token for a new token and stores it. Returns at once when
        /// App.UserToken is null, or when another call already holds usingResource. Concurrent
        /// callers therefore neither wait for the renewal in progress nor see its outcome.
        /// </summary>
        public static async Task GetTokenRenew()
        {
            if (App.UserToken != null)
            {
                HttpContent content;
                // Refresh-token grant form. servername comes from the current service info and is
                // replaced below by the value the server returns.
                var stringContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("refresh_token", App.UserToken.RefreshToken),
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("client_id", Constant.ClientId),
                    new KeyValuePair<string, string>("client_secret", Constant.ClientSecret),
                    new KeyValuePair<string, string>("device_id", App.DeviceID),
                    new KeyValuePair<string, string>("device_model", App.DeviceModel),
                    new KeyValuePair<string, string>("device_platform", App.DevicePlatform),
                    new KeyValuePair<string, string>("servername",  WebService.Instance.ServiceInfo.DatabaseServerName),
                });
                content = stringContent;

                // Exchange writes 1 and returns the previous value. Only the caller that saw 0
                // enters, and the flag goes back to 0 at the end of this block.
                if (Interlocked.Exchange(ref usingResource, 1) == 0)
                {
                    Console.WriteLine("{0} acquired the lock",
                      Thread.CurrentThread.Name);

                    // Direct call outside PerformRequest, so a failure shows no alert and offers
                    // no retry.
                    WebServiceResponse webServiceResponse = await WebService.Instance.Post("token", content, true, false);

                    // Assigned only from an OK response. Whatever it holds after the try becomes
                    // App.UserToken, so a non-OK status clears the in-memory token.
                    TokenModel response = null;
                    try
                    {
                        
                        if (webServiceResponse.StatusCode == HttpStatusCode.OK)
                        {
                            response = JsonConvert.DeserializeObject<TokenModel>(webServiceResponse.Content);

                            // The database server name returned with the token replaces the stored
                            // one, and the updated service info is saved before the token itself.
                            WebService.Instance.ServiceInfo.DatabaseServerName = response.ServerName;

                            // Each value goes to CrossSecureStorage first and then to MAUI
                            // SecureStorage. A failure in the second store is only reported to
                            // Crashes, so the first copy stands and the renewal continues.
                            CrossSecureStorage.Current.SetValue("serviceInfo", JsonConvert.SerializeObject(WebService.Instance.ServiceInfo));
                            try
                            {
                                await SecureStorage.SetAsync("serviceInfo", JsonConvert.SerializeObject(WebService.Instance.ServiceInfo));
                            }
                            catch (Exception Ex)
                            {
                                Crashes.TrackError(Ex, new Dictionary<string, string>
                                {
                                    {"Function", "btnVerify_Clicked" },
                                    {"Where", "loginpage.cs" },
                                    {"Issue", "storing token using Essentials" },
                                    {"PhoneNumber", Settings.PhoneNumber },
                                    {"DeviceModel", App.DeviceModel },
                                    {"DeviceID", App.DeviceID }
                                });
                            }
                            // The whole TokenModel is saved as JSON under "token", in the same two
                            // stores and the same order.
                            CrossSecureStorage.Current.SetValue("token", JsonConvert.SerializeObject(response));
                            try
                            {
                                await SecureStorage.SetAsync("token", JsonConvert.SerializeObject(response));
                            }
                            catch (Exception Ex)
                            {
                                // The report fields read index 0 of the schedule list, so the null
                                // check and the count check both have to pass before logging;
                                // otherwise the catch block itself would throw.
                                if(App.scheduleListGlobal != null)
                                {
                                    if(App.scheduleListGlobal.Count > 0)
                                    {
                                        Crashes.TrackError(Ex, new Dictionary<string, string>
                                        {
                                            {"Function", "GetTokenRenew" },
                                            {"Where", "servicecontroller.cs" },
                                            {"Issue", "storing token using Essentials" },
                                            {"CompanyID", App.scheduleListGlobal[0].CompanyID.ToString() },
                                            {"UnitID", App.scheduleListGlobal[0].UnitID.ToString() },
                                            {"EmployeeID", App.scheduleListGlobal[0].EmployeeID.ToString() },
                                            {"CellPhone", App.scheduleListGlobal[0].CellPhone.ToString() },
                                            {"DeviceModel", App.DeviceModel },
                                            {"DeviceID", App.DeviceID }
                                        });
                                    }
                                }
                            }

                            

                        }
                        else
                        {
                            // A rejected refresh removes the saved token from both stores, and
                            // App.UserToken becomes null below.
                            CrossSecureStorage.Current.DeleteKey("token");                            
                            SecureStorage.Remove("token");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from parsing or storing are written to the console only; for
                        // these, the token assignment and flag release below still run.
                        Console.WriteLine(ex.Message);
                    }

                    
                    App.UserToken = response;

                    Console.WriteLine("{0} exiting lock", Thread.CurrentThread.Name);

                    // Releases the flag so that the next GetTokenRenew call can renew.
                    Interlocked.Exchange(ref usingResource, 0);
                }
            }
        }




        /// <summary>
        /// Authenticated GET of the unit list. string.Format with no placeholders returns the
        /// literal path unchanged.
        /// </summary>
        public static async Task<ServiceResult<T>> GetUnitList<T> (Page page)
        {
            string endpoint = string.Format("api/scheduler/unit/");
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }



        /// <summary>
        /// Same pattern for employee info; the trailing slash is part of the path that is sent.
        /// </summary>
        public static async Task<ServiceResult<T>> GetEmployeeInfoList<T> (Page page)
        {
            string endpoint = string.Format("api/scheduler/employeeinfo/"); ;
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }




        /// <summary>
        /// Password-grant login at the token endpoint: phone number as username, security code as
        /// password, plus client and device fields. It goes through Post without auth, so unlike
        /// GetTokenRenew it can show alerts and retries. The parsed T is returned to the caller
        /// instead of being stored here.
        /// </summary>
        public static async Task<ServiceResult<T>> GetTokenLogin<T> (Page page, string phoneNumber, string securityCode, string servername)
        {
            string endpoint = "token";
            var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", phoneNumber),
                new KeyValuePair<string, string>("password", securityCode),
                new KeyValuePair<string, string>("client_id", Constant.ClientId),
                new KeyValuePair<string, string>("client_secret", Constant.ClientSecret),
                new KeyValuePair<string, string>("device_id", App.DeviceID),
                new KeyValuePair<string, string>("device_model", App.DeviceModel),
                new KeyValuePair<string, string>("device_platform", App.DevicePlatform),
                new KeyValuePair<string, string>("servername", servername),
            });

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, false);

            return serviceResult;
        }




        /// <summary>
        /// Authenticated GET on a fixed path through the Get pipeline.
        /// </summary>
        public static async Task<ServiceResult<T>> GetSettingInfo<T>(Page page)
        {
            string endpoint = "api/setting/getsettinginfo";
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }





        /// <summary>
        /// currentDate is inserted as one path segment exactly as the caller formatted it.
        /// </summary>
        public static async Task<ServiceResult<T>> GetFirstDateOfBusinessWeek<T>(Page page, string currentDate)
        {
            string endpoint = string.Format("api/scheduler/firstdayofweek/{0}", currentDate);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;

        }

        /// <summary>
        /// fromDate and toDate become two path segments, in that order.
        /// </summary>
        public static async Task<ServiceResult<T>> GetEmployeeSchedule<T>(Page page, string fromDate, string toDate)
        {
            string endpoint = string.Format("api/scheduler/schedule/{0}/{1}", fromDate, toDate);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// Fixed-path authenticated GET; unlike GetEmployeeSchedule, no date range is sent.
        /// </summary>
        public static async Task<ServiceResult<T>> GetFullSchedule<T>(Page page)
        {
            string endpoint = string.Format("api/scheduler/fullschedule");
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }



        /// <summary>
        /// Same two-date path shape as GetEmployeeSchedule, on the available-shift route.
        /// </summary>
        public static async Task<ServiceResult<T>> GetAvailableShift<T>(Page page, string fromDate, string toDate)
        {
            string endpoint = string.Format("api/scheduler/availableshift/{0}/{1}", fromDate, toDate);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }


        /// <summary>
        /// CompanyID 3, UnitID 7 and date "d" produce api/scheduler/employeeworkingondate/3/7/d.
        /// </summary>
        public static async Task<ServiceResult<T>> GetEmployeeWorkingOnDate<T>(Page page, Int16 CompanyID, Int16 UnitID, string date)
        {
            string endpoint = string.Format("api/scheduler/employeeworkingondate/{0}/{1}/{2}", CompanyID, UnitID, date);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }                
        
        /// <summary>
        /// The Int16 IDs are formatted as plain decimals, so 3, 7 and 42 give
        /// api/scheduler/employeeavailability/3/7/42.
        /// </summary>
        public static async Task<ServiceResult<T>> GetEmployeeAvailability<T>(Page page, Int16 CompanyID, Int16 UnitID, int employeeID)
        {
            string endpoint = string.Format("api/scheduler/employeeavailability/{0}/{1}/{2}", CompanyID, UnitID, employeeID);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }



        /// <summary>
        /// Same company, unit and employee segments as GetEmployeeAvailability, on a different
        /// route.
        /// </summary>
        public static async Task<ServiceResult<T>> GetAvailabilityFillList<T>(Page page, Int16 CompanyID, Int16 UnitID, int employeeID)
        {
            string endpoint = string.Format("api/scheduler/availabilityfilllist/{0}/{1}/{2}", CompanyID, UnitID, employeeID);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }


        /// <summary>
        /// Seven path segments in parameter order: company, unit, employee, job, date, start time
        /// and end time. Each is inserted as its ToString text, with no encoding applied here.
        /// </summary>
        public static async Task<ServiceResult<T>> GetNotifiedEmployee<T>(Page page, Int16 companyID, Int16 unitID, int employeeID, int jobID, string currentDate,string startTime,string endTime)
        {
            string endpoint = string.Format("api/scheduler/employeenotified/{0}/{1}/{2}/{3}/{4}/{5}/{6}", companyID, unitID, employeeID, jobID, currentDate, startTime, endTime);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// Fixed path; no user or unit ID is part of the request.
        /// </summary>
        public static async Task<ServiceResult<T>> GetRequestOff<T>(Page page)
        {
            string endpoint = string.Format("api/scheduler/getrequestoff");
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// The unit ID is the only path segment.
        /// </summary>
        public static async Task<ServiceResult<T>> GetRequestOffSetting<T>(Page page, Int16 unitID)
        {
            string endpoint = string.Format("api/scheduler/getrequestoffsetting/{0}", unitID);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// The unit ID is the only path segment, on the availability-setting route.
        /// </summary>
        public static async Task<ServiceResult<T>> GetAvailabilitySetting<T>(Page page, Int16 unitID)
        {
            string endpoint = string.Format("api/scheduler/getavailabilitysetting/{0}", unitID);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// Fixed-path authenticated GET.
        /// </summary>
        public static async Task<ServiceResult<T>> GetFirstHourOfBusinessDay<T>(Page page)
        {
            string endpoint = string.Format("api/scheduler/firsthourofday");
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// Company, unit and employee segments, the same shape as GetEmployeeAvailability.
        /// </summary>
        public static async Task<ServiceResult<T>> GetPendingAvailability<T>(Page page, Int16 CompanyID, Int16 UnitID, int employeeID)
        {
            string endpoint = string.Format("api/scheduler/getpendingavailability/{0}/{1}/{2}", CompanyID, UnitID, employeeID);
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// Passes a null page to the pipeline, unlike the other authenticated GETs in this class.
        /// </summary>
        public static async Task<ServiceResult<T>> GetMessageUnreadCount<T>()
        {
            string endpoint = "api/scheduler/getunreadcount";
            ServiceResult<T> serviceResult = await Get<T>(null, endpoint, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Fixed-path authenticated GET for the message list.
        /// </summary>
        public static async Task<ServiceResult<T>> GetMessage<T>(Page page)
        {
            string endpoint = "api/scheduler/getmessage";
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Fixed-path authenticated GET.
        /// </summary>
        public static async Task<ServiceResult<T>> GetBlockRequestOffDate<T>(Page page)
        {
            string endpoint = "api/scheduler/getblockrequestoffdate";
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Fixed-path authenticated GET.
        /// </summary>
        public static async Task<ServiceResult<T>> GetEarliestAllowedRequestOffDate<T>(Page page)
        {
            string endpoint = "api/scheduler/getearliestallowedrequestoffdate";
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// The unit ID is appended by concatenation; it is an Int32 here, while the other unit IDs
        /// in this class are Int16.
        /// </summary>
        public static async Task<ServiceResult<T>> GetMaximumRequestOffDays<T>(Page page, Int32 unitID)
        {
            string endpoint = "api/scheduler/getmaximumrequestoffdays/"+ unitID;
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }

        /// <summary>
        /// token is appended to the path as given.
        /// </summary>
        public static async Task<ServiceResult<T>> GetChatURL<T>(Page page, string token)
        {
            string endpoint = "api/scheduler/chaturl/" + token;
            ServiceResult<T> serviceResult = await Get<T>(page, endpoint, true);

            return serviceResult;
        }


        /// <summary>
        /// Serializes the model to JSON and posts it through PostAppLozic, passing ofUserID along
        /// with the request.
        /// </summary>
        public static async Task<ServiceResult<T>> RegisterUser<T>(Page page, ALUserRegisterModel model, string ofUserID)
        {
            string endpoint = "register/client";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(model));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;
             
            ServiceResult<T> serviceResult = await PostAppLozic<T>(page, endpoint, content, ofUserID);

            return serviceResult;
        }


        /// <summary>
        /// Same JSON-over-PostAppLozic pattern, with a detail-list model as the body.
        /// </summary>
        public static async Task<ServiceResult<T>> UserChatDetail<T>(Page page, ALUserDetailListModel model, string ofUserID)
        {
            string endpoint = "user/v2/detail";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(model));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;
             
            ServiceResult<T> serviceResult = await PostAppLozic<T>(page, endpoint, content, ofUserID);

            return serviceResult;
        }


        /// <summary>
        /// Same JSON-over-PostAppLozic pattern, with a user model as the body.
        /// </summary>
        public static async Task<ServiceResult<T>> UpdateUserDetail<T>(Page page, ALUserModel model, string ofUserID)
        {
            string endpoint = "user/update";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(model));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;
             
            ServiceResult<T> serviceResult = await PostAppLozic<T>(page, endpoint, content, ofUserID);

            return serviceResult;
        }

        /// <summary>
        /// Posts a single message as JSON with auth; MarkMassMessageAsRead does the same for a
        /// list.
        /// </summary>
        public static async Task<ServiceResult<T>> MarkMessageAsRead<T>(Page page, MessageModel message)
        {
            string endpoint = "api/scheduler/markmessage";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(message));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// The list is serialized as a JSON array, so an empty list sends [].
        /// </summary>
        public static async Task<ServiceResult<T>> MarkMassMessageAsRead<T>(Page page, List<MessageModel> listMessage)
        {
            string endpoint = "api/scheduler/markmassmessage";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(listMessage));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }



        /// <summary>
        /// Sent without auth, like PostEmployeePhoneNumber, GetServiceInfoList and
        /// PostCallEmployeePhoneNumber.
        /// </summary>
        public static async Task<ServiceResult<T>> CheckCompany<T>(Page page, EmployeeModel token)
        {
            string endpoint = "api/scheduler/checkcompany";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, false);

            return serviceResult;
        }





        /// <summary>
        /// Unauthenticated JSON post of the employee model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostEmployeePhoneNumber<T>(Page page, EmployeeModel token)
        {
            string endpoint = "api/scheduler/checkphonenumber";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, false);

            return serviceResult;
        }


        /// <summary>
        /// Unauthenticated JSON post of the employee model to the service-info route.
        /// </summary>
        public static async Task<ServiceResult<T>> GetServiceInfoList<T>(Page page, EmployeeModel token)
        {
            string endpoint = "api/scheduler/serviceinfolist";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, false);

            return serviceResult;
        }
        /// <summary>
        /// Unauthenticated JSON post of the employee model to the call route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostCallEmployeePhoneNumber<T>(Page page, EmployeeModel token)
        {
            string endpoint = "api/scheduler/callphonenumber";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, false);

            return serviceResult;
        }





        /// <summary>
        /// Authenticated JSON post of one schedule model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostEmployeeShift<T>(Page page, ScheduleModel token)
        {
            string endpoint = "api/scheduler/postshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        /// <summary>
        /// Authenticated post of a schedule list serialized as a JSON array.
        /// </summary>
        public static async Task<ServiceResult<T>> PostNotifiedEmployee<T>(Page page, List<ScheduleModel> token)
        {
            string endpoint = "api/scheduler/postnotifiedemployee";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Authenticated post of an availability list serialized as a JSON array.
        /// </summary>
        public static async Task<ServiceResult<T>> PostEmployeeAvailability<T>(Page page, List<EmployeeAvailabilityModel> list)
        {
            string endpoint = "api/scheduler/postemployeeavailability";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(list));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }




        /// <summary>
        /// Authenticated JSON post of an available-shift model.
        /// </summary>
        public static async Task<ServiceResult<T>> UnpostShift<T>(Page page, AvailableShiftModel token)
        {
            string endpoint = "api/scheduler/unpostshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of an available-shift model to the request route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostRequestingShift<T>(Page page, AvailableShiftModel token)
        {
            string endpoint = "api/scheduler/requestshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of an available-shift model to the cancel route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostCancelShiftRequest<T>(Page page, AvailableShiftModel token)
        {
            string endpoint = "api/scheduler/cancelshiftrequest";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of a request-off model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostRequestOff<T>(Page page, RequestOffModel token)
        {
            string endpoint = "api/scheduler/requestoff";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        
        /// <summary>
        /// Same model and pattern as PostRequestOff, on the cancel route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostCancelRequestOff<T>(Page page, RequestOffModel token)
        {
            string endpoint = "api/scheduler/cancelrequestoff";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Writes the JSON body to the console before posting it; otherwise the same as the other
        /// authenticated posts.
        /// </summary>
        public static async Task<ServiceResult<T>> PostRequestToWork<T>(Page page, MessageModel token)
        {
            string endpoint = "api/scheduler/requesttowork";

            HttpContent content;
            var json = JsonConvert.SerializeObject(token);
            Console.WriteLine(json);
            var stringContent = new StringContent(json);
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Authenticated JSON post of a schedule model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostRequestToPickShift<T>(Page page, ScheduleModel token)
        {
            string endpoint = "api/scheduler/requesttopickshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Authenticated JSON post of a message model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostPickShiftResult<T>(Page page, MessageModel token)
        {
            string endpoint = "api/scheduler/pickshiftresult";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of an available-shift model to the check route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostCheckAvailableShift<T>(Page page, AvailableShiftModel token)
        {
            string endpoint = "api/scheduler/checkavailableshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }
        
        /// <summary>
        /// Authenticated JSON post of a schedule model to the check route.
        /// </summary>
        public static async Task<ServiceResult<T>> PostCheckRequestedShift<T>(Page page, ScheduleModel token)
        {
            string endpoint = "api/scheduler/checkrequestedshift";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of an available-shift model; the reply is parsed as whatever T
        /// the caller gives.
        /// </summary>
        public static async Task<ServiceResult<T>> PostGetRequestedEmployeeList<T>(Page page, AvailableShiftModel token)
        {
            string endpoint = "api/scheduler/getrequestedemployeelist";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of a feedback model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostFeedback<T>(Page page, FeedbackModel token)
        {
            string endpoint = "api/scheduler/feedback";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        
        /// <summary>
        /// Authenticated JSON post of a reaction model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostUserReaction<T>(Page page, UserReactionModel token)
        {
            string endpoint = "api/scheduler/userreaction";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Authenticated JSON post of a notification-setting model.
        /// </summary>
        public static async Task<ServiceResult<T>> PostChatNotificationSetting<T> (Page page, NotificationSettingModel model)
        {
            string endpoint = "api/scheduler/chatnotificationsetting";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(model));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(page, endpoint, content, true);

            return serviceResult;
        }

        /// <summary>
        /// Takes no page and passes null, so this authenticated post hands WebServiceProcessor no
        /// page.
        /// </summary>
        public static async Task<ServiceResult<T>> PostPushNotificationToken<T>(PushModel token)
        {
            string endpoint = "api/push/token";

            HttpContent content;
            var stringContent = new StringContent(JsonConvert.SerializeObject(token));
            stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            content = stringContent;

            ServiceResult<T> serviceResult = await Post<T>(null, endpoint, content, true);

            return serviceResult;
        }
    }
}
