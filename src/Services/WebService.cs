/*
 * Sends the app's HTTP requests through one shared HttpClient, which a lazily created singleton
 * holds, and wraps each reply's status code and body text in a WebServiceResponse. Post and Get
 * send to ServiceInfo.ApiUrl plus an endpoint and attach the bearer token from App.UserToken when
 * asked. If a send throws, they mark the current base URL as excluded and try each remaining URL
 * from Constant.ApiUrlByDatabaseServerName through clientPostAsync or clientGetAsync, saving
 * ServiceInfo to secure storage once one answers OK. GetAppLozic and PostAppLozic send to
 * Constant.ChatUrl with Basic credentials and extra headers, and have no failover. ServiceInfo
 * must be assigned before Post or Get, and each public call returns null when the device has no
 * internet access.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Plugin.SecureStorage;
using Newtonsoft.Json;
using SymeRia.Helpers;
using SymeRia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Text;
using System.Threading.Tasks;

namespace SymeRia.Services
{
    #region " ServiceResult "
    /// <summary>
    /// Pairs a value with a success flag; a new instance holds default(T) and IsOK false until a
    /// caller fills them in.
    /// </summary>
    public class ServiceResult<T>
    {
        public T Result;
        public bool IsOK;

        public ServiceResult()
        {
            Result = default(T);
            IsOK = false;
        }
    }
    #endregion

    /// <summary>
    /// The private constructor means callers can reach the one instance only through Instance.
    /// </summary>
    public sealed class WebService
    {
        /// <summary>
        /// Marked volatile so that a thread reading instance outside the lock in Instance sees a
        /// fully constructed object.
        /// </summary>
        private static volatile WebService instance;
        private static object syncRoot = new Object();
        private static string baseURL = "";
        
        /// <summary>
        /// Holds the active ApiUrl that Post and Get put in front of each endpoint; the failover
        /// paths overwrite ApiUrl and save the whole model as JSON under "serviceInfo".
        /// </summary>
        public ServiceInfoModel ServiceInfo { get; set; }

        /// <summary>
        /// Upper bound on sends per call in the attempt loops: a loop stops once requestCount
        /// reaches 3, so one call sends at most three requests.
        /// </summary>
        private readonly int defaultRetryCount = 3;

        /// <summary>
        /// One HttpClient is shared by every call and thread and is built on ModernHttpClient's
        /// NativeMessageHandler; the 100-second timeout applies to each send.
        /// </summary>
        private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler())
        {
            Timeout = TimeSpan.FromSeconds(100)
        };

        /// <summary>
        /// Base URLs that failed. The field lives on the singleton, so an excluded URL stays
        /// excluded for every later Post or Get in the process; this class never removes entries.
        /// </summary>
        private List<string> listExclude = new List<string>();

        private WebService()
        {
        }

        public static WebService Instance
        {
            get
            {
                // The first check runs without the lock so that calls after creation skip locking;
                // the second check inside the lock stops two threads that both saw null from
                // creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new WebService();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Posts content to ServiceInfo.ApiUrl + endpoint and returns a response whose StatusCode
        /// comes from the last send, or null with no internet. autoRenewAccessToken is only passed
        /// on to clientPostAsync.
        /// </summary>
        public async Task<WebServiceResponse> Post(string endpoint, HttpContent content, bool includeAuth, bool autoRenewAccessToken=true )
        {
            WebServiceResponse wsHttpResponseMessage = null;

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return wsHttpResponseMessage;

            wsHttpResponseMessage = new WebServiceResponse();

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(ServiceInfo.ApiUrl + endpoint),
                };

                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The body is read back to text so it can be wrapped again with an explicit UTF-8
                // charset and a content type chosen from its shape.
                var requestContentString = await content.ReadAsStringAsync()
                  .ConfigureAwait(continueOnCapturedContext: false);

                // Any body that contains a {" sequence goes out as JSON: {"id":5} becomes
                // application/json, while id=5&name=a becomes application/x-www-form-urlencoded.
                if (requestContentString.Contains("{\""))
                {
                    request.Content = new StringContent(requestContentString, Encoding.UTF8, "application/json");
                }
                else
                {
                    request.Content = new StringContent(requestContentString, Encoding.UTF8, "application/x-www-form-urlencoded");
                }
                    
                var requestCount = 0;
                var retry = false;

                // Each pass first sets retry to false, so a further pass happens only if something
                // in the pass sets it to true and fewer than defaultRetryCount sends were made.
                do
                {
                    retry = false;

                    if (includeAuth)
                    {
                        // Without a token the loop ends before anything is sent, so the returned
                        // response holds only what a new WebServiceResponse starts with.
                        if (App.UserToken == null)
                        {
                            break;
                        }
                        else
                        {
                            // The header is set on every pass, so a token renewed during an
                            // earlier pass is picked up.
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.UserToken.AccessToken);
                        }
                    }

                    using (var cts = new CancellationTokenSource())
                    {
                        var httpResponseMessage = new HttpResponseMessage();

                        httpResponseMessage = await client.SendAsync(request, cts.Token)
                          .ConfigureAwait(continueOnCapturedContext: false);

                        // The status is recorded for every reply; Content is filled only for 200
                        // OK.
                        wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                        if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
                        {
                            wsHttpResponseMessage.Content = await httpResponseMessage.Content.ReadAsStringAsync()
                              .ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // A 401 awaits ServiceController.GetTokenRenew, and the 401 status
                            // stays in the returned response.
                            await ServiceController.GetTokenRenew();
                        }

                        // Disposed explicitly because any body needed has already been copied into
                        // a string.
                        httpResponseMessage.Dispose();
                    }

                    requestCount++;
                }
                while (retry && requestCount < defaultRetryCount);
            }
            catch (Exception ex)
            {
                // Any exception from building or sending the request, such as a timeout or an
                // unreachable host, starts the failover below.
                Console.WriteLine(ex.Message);

                // The failing base URL is excluded first so the scan below does not pick it again.
                if (!listExclude.Contains(ServiceInfo.ApiUrl))
                {
                    listExclude.Add(ServiceInfo.ApiUrl);
                }

                // ToList takes a snapshot of the dictionary before iterating. Candidates are tried
                // in its enumeration order, and only values not already excluded are tried.
                foreach (KeyValuePair<string, string> item in Constant.ApiUrlByDatabaseServerName.ToList())
                {
                    if (!listExclude.Contains(item.Value))
                    {
                        // ApiUrl is switched before the call because clientPostAsync builds its
                        // URI from ServiceInfo.ApiUrl. If no candidate answers OK, ApiUrl is left
                        // at the last one tried.
                        ServiceInfo.ApiUrl = item.Value;

                        // The same response object is passed in and returned, so a failed attempt
                        // overwrites the StatusCode and Content it held.
                        wsHttpResponseMessage = await clientPostAsync(wsHttpResponseMessage, endpoint, content, includeAuth, autoRenewAccessToken);

                        if (wsHttpResponseMessage.StatusCode == HttpStatusCode.OK)
                        {
                            // On the first 200 OK the switched URL is saved under the same
                            // "serviceInfo" key in both the plugin's secure storage and MAUI
                            // SecureStorage, and the scan stops.
                            CrossSecureStorage.Current.SetValue("serviceInfo", JsonConvert.SerializeObject(ServiceInfo));

                            string jsonServiceInfoModel = JsonConvert.SerializeObject(ServiceInfo);
                            await SecureStorage.SetAsync("serviceInfo", jsonServiceInfoModel);

                            break;
                        }
                        else
                        {
                            // A candidate that answered with any non-OK status, or threw inside
                            // clientPostAsync, is excluded as well.
                            listExclude.Add(item.Value);
                        }
                    }
                }
            }

            // When every candidate was already excluded, the response left over from before the
            // exception is returned.
            return wsHttpResponseMessage;
        }

        /// <summary>
        /// Sends the same POST as Post to the current ServiceInfo.ApiUrl but has no failover. Any
        /// exception is caught and reported as StatusCode 0 with empty Content, which Post's OK
        /// check treats as a failure.
        /// </summary>
        private async Task<WebServiceResponse> clientPostAsync(WebServiceResponse wsHttpResponseMessage, string endpoint, HttpContent content, bool includeAuth, bool autoRenewAccessToken)
        {
            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(ServiceInfo.ApiUrl + endpoint),
                };

                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var requestContentString = await content.ReadAsStringAsync()
                  .ConfigureAwait(continueOnCapturedContext: false);

                // Here JSON is chosen only when the text starts with {". For example, {"a":1} is
                // sent as JSON, but [{"a":1}] goes out as form-urlencoded.
                if (requestContentString.StartsWith("{\""))
                {
                    request.Content = new StringContent(requestContentString, Encoding.UTF8, "application/json");
                }
                else
                {
                    request.Content = new StringContent(requestContentString, Encoding.UTF8, "application/x-www-form-urlencoded");
                }

                var requestCount = 0;
                var retry = false;

                do
                {
                    retry = false;

                    if (includeAuth)
                    {
                        if (App.UserToken == null)
                        {
                            break;
                        }
                        else
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.UserToken.AccessToken);
                        }
                    }

                    using (var cts = new CancellationTokenSource())
                    {
                        var httpResponseMessage = new HttpResponseMessage();

                        httpResponseMessage = await client.SendAsync(request, cts.Token)
                          .ConfigureAwait(continueOnCapturedContext: false);

                        wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                        if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
                        {
                            wsHttpResponseMessage.Content = await httpResponseMessage.Content.ReadAsStringAsync()
                              .ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            await ServiceController.GetTokenRenew();
                        }
                        
                        httpResponseMessage.Dispose();
                    }

                    requestCount++;
                }
                while (retry && requestCount < defaultRetryCount);
            }
            catch
            {
                // default(HttpStatusCode) is 0, which matches no real HTTP status, so the caller's
                // OK check rejects this candidate.
                wsHttpResponseMessage.StatusCode = default(HttpStatusCode);
                wsHttpResponseMessage.Content = "";
            }

            return wsHttpResponseMessage;
        }

        /// <summary>
        /// Gets ServiceInfo.ApiUrl + endpoint, and returns null with no internet. On 401 it renews
        /// the token and tries again; on an exception it runs the same URL failover as Post,
        /// through clientGetAsync.
        /// </summary>
        public async Task<WebServiceResponse> Get(string endpoint, bool includeAuth)
        {
            WebServiceResponse wsHttpResponseMessage = null;

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return wsHttpResponseMessage;

            wsHttpResponseMessage = new WebServiceResponse();

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri( ServiceInfo.ApiUrl + endpoint ),
                };

                request.Headers.Accept.Clear();
                request.Headers.Accept.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );

                var requestCount = 0;
                var retry = false;

                do
                {
                    retry = false;

                    if ( includeAuth )
                    {
                        if ( App.UserToken == null )
                        {
                            break;
                        }
                        else
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue( "Bearer", App.UserToken.AccessToken );
                        }
                    }

                    using ( var cts = new CancellationTokenSource() )
                    {
                        var httpResponseMessage = new HttpResponseMessage();

                        // ResponseHeadersRead makes SendAsync return once the headers arrive. The
                        // body is then read as a stream and turned into a string by
                        // Utility.StreamToStringAsync.
                        httpResponseMessage = await client.SendAsync( request, HttpCompletionOption.ResponseHeadersRead, cts.Token )
                          .ConfigureAwait( continueOnCapturedContext: false );

                        wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                        if ( httpResponseMessage.StatusCode == HttpStatusCode.OK )
                        {
                            var stream = await httpResponseMessage.Content.ReadAsStreamAsync();
                            
                            wsHttpResponseMessage.Content = await SymeRia.Helpers.Utility.StreamToStringAsync( stream );
                        }
                        else if ( httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized )
                        {
                            // After renewal the loop sends again with the token now in
                            // App.UserToken. Three 401s in a row give requestCount 1, 2, 3, and
                            // the loop ends returning 401; a 401 followed by a 200 ends after two
                            // sends with the body.
                            await ServiceController.GetTokenRenew();

                            retry = true;
                            // HttpClient refuses to send the same HttpRequestMessage twice, so a
                            // new one is built here. Its Authorization header is added at the top
                            // of the next pass.
                            request = new HttpRequestMessage
                            {
                                Method = HttpMethod.Get,
                                RequestUri = new Uri(ServiceInfo.ApiUrl + endpoint),
                            };

                            request.Headers.Accept.Clear();
                            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        }

                        httpResponseMessage.Dispose();
                    }

                    requestCount++;
                }
                while (retry && requestCount < defaultRetryCount);
            }
            catch (Exception ex)
            {
                // The exception message is only written to the console; the failover below decides
                // what is returned.
                Console.WriteLine(ex.Message);

                if (!listExclude.Contains(ServiceInfo.ApiUrl))
                {
                    listExclude.Add(ServiceInfo.ApiUrl);
                }

                // Same failover as in Post: each remaining candidate URL is tried until one
                // answers 200 OK.
                foreach (KeyValuePair<string, string> item in Constant.ApiUrlByDatabaseServerName.ToList())
                {
                    if (!listExclude.Contains(item.Value))
                    {
                        ServiceInfo.ApiUrl = item.Value;

                        // clientGetAsync builds its URI from ServiceInfo.ApiUrl, which is switched
                        // on the line above.
                        wsHttpResponseMessage = await clientGetAsync(wsHttpResponseMessage, endpoint, includeAuth);

                        if (wsHttpResponseMessage.StatusCode == HttpStatusCode.OK)
                        {
                            CrossSecureStorage.Current.SetValue("serviceInfo", JsonConvert.SerializeObject(ServiceInfo));

                            string jsonServiceInfoModel = JsonConvert.SerializeObject(ServiceInfo);
                            await SecureStorage.SetAsync("serviceInfo", jsonServiceInfoModel);

                            break;
                        }
                        else
                        {
                            listExclude.Add(item.Value);
                        }
                    }
                }
            }

            return wsHttpResponseMessage;
        }

        /// <summary>
        /// The GET counterpart of clientPostAsync: one attempt loop and no failover. Exceptions
        /// become StatusCode 0 with empty Content.
        /// </summary>
        private async Task<WebServiceResponse> clientGetAsync(WebServiceResponse wsHttpResponseMessage, string endpoint, bool includeAuth)
        {
            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri(ServiceInfo.ApiUrl + endpoint),
                };

                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var requestCount = 0;
                var retry = false;

                do
                {
                    retry = false;

                    if (includeAuth)
                    {
                        if (App.UserToken == null)
                        {
                            break;
                        }
                        else
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.UserToken.AccessToken);
                        }
                    }

                    using (var cts = new CancellationTokenSource())
                    {
                        var httpResponseMessage = new HttpResponseMessage();

                        httpResponseMessage = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                          .ConfigureAwait(continueOnCapturedContext: false);

                        wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                        if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
                        {
                            var stream = await httpResponseMessage.Content.ReadAsStreamAsync();

                            wsHttpResponseMessage.Content = await SymeRia.Helpers.Utility.StreamToStringAsync(stream);
                        }
                        else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The renewal runs but this pass leaves retry false, so the loop ends
                            // after this send and the 401 stays in the result for the failover
                            // scan to count as a failure.
                            await ServiceController.GetTokenRenew();
                        }

                        httpResponseMessage.Dispose();
                    }

                    requestCount++;
                }
                while (retry && requestCount < defaultRetryCount);
            }
            catch
            {
                wsHttpResponseMessage.StatusCode = default(HttpStatusCode);
                wsHttpResponseMessage.Content = "";
            }

            return wsHttpResponseMessage;
        }

        /// <summary>
        /// Sends a GET to Constant.ChatUrl + endpoint with the chat service's headers and Basic
        /// credentials. It makes one attempt with no failover, returns null when offline, and on an
        /// exception logs it and returns the partly filled response.
        /// </summary>
        public async Task<WebServiceResponse> GetAppLozic( string endpoint, string ofUserID ) // for applozic
        {
            WebServiceResponse wsHttpResponseMessage = null;

            if ( Connectivity.NetworkAccess != NetworkAccess.Internet )
                return wsHttpResponseMessage;

            wsHttpResponseMessage = new WebServiceResponse();

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri( Constant.ChatUrl + endpoint ), // https://docs.applozic.com/reference#group-list
                };

                request.Headers.Accept.Clear();
                request.Headers.Accept.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );

                // Application-Key is sent on every request; Of-User-Id is added only when ofUserID
                // is neither null nor empty.
                request.Headers.Add( "Application-Key", App.AppLozicAppID ); // https://docs.applozic.com/reference#part-2-rest-api-authentication-steps-for-security

                if ( !string.IsNullOrEmpty( ofUserID ) )
                {
                    request.Headers.Add( "Of-User-Id", ofUserID ); // https://docs.applozic.com/reference#same-user-loggedin-as-an-admin
                }

                // The credential is chosen from the endpoint text: an endpoint containing
                // "group/filter" uses the bot credential, and every other endpoint uses the user
                // credential.
                if (endpoint.Contains("group/filter")) // APPLOZIC BOT
                {
                     request.Headers.Authorization = new AuthenticationHeaderValue( "Basic", App.AppLozicBotAuthorization );
                }
                else
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue( "Basic", App.AppLozicUserAuthorization );
                }

                using (var cts = new CancellationTokenSource())
                {
                    var httpResponseMessage = new HttpResponseMessage();

                    httpResponseMessage = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token)
                      .ConfigureAwait(continueOnCapturedContext: false);

                    wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                    if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
                    {
                        var stream = await httpResponseMessage.Content.ReadAsStreamAsync();

                        wsHttpResponseMessage.Content = await SymeRia.Helpers.Utility.StreamToStringAsync(stream);
                    }
                    else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A 401 awaits ServiceController.GetALAuthRenew but nothing is sent again;
                        // the caller receives the 401 and has to call again.
                        await ServiceController.GetALAuthRenew();
                    }

                    httpResponseMessage.Dispose();
                }
            }
            catch ( Exception ex )
            {
                Console.WriteLine( ex.Message );
            }

            return wsHttpResponseMessage;
        }

        /// <summary>
        /// The POST counterpart of GetAppLozic. The body is always sent as UTF-8 JSON, with a
        /// single attempt; exceptions are logged, and the result is null when offline.
        /// </summary>
        public async Task<WebServiceResponse> PostAppLozic(string endpoint, HttpContent content, string ofUserID)
        {
            WebServiceResponse wsHttpResponseMessage = null;

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return wsHttpResponseMessage;

            wsHttpResponseMessage = new WebServiceResponse();

            try
            {
                var request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(Constant.ChatUrl + endpoint), // https://docs.applozic.com/reference#group-list
                };

                // Accept is cleared and not filled again, so this request carries no Accept
                // header, unlike the other methods.
                request.Headers.Accept.Clear();

                request.Headers.Add("Application-Key", App.AppLozicAppID); // https://docs.applozic.com/reference#part-2-rest-api-authentication-steps-for-security
                request.Headers.Add("Device-Key", App.AppLozicDeviceKey);

                request.Content = new StringContent(await content.ReadAsStringAsync(), Encoding.UTF8, "application/json");

                // Unlike GetAppLozic, the credential depends on ofUserID rather than on the
                // endpoint: acting on behalf of a user uses the user credential, and otherwise the
                // bot credential is used.
                if (!string.IsNullOrEmpty(ofUserID))
                {
                    request.Headers.Add("Of-User-Id", ofUserID); // https://docs.applozic.com/reference#same-user-loggedin-as-an-admin
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", App.AppLozicUserAuthorization);
                }
                else
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue( "Basic", App.AppLozicBotAuthorization );
                }

                using ( var cts = new CancellationTokenSource() )
                {
                    var httpResponseMessage = new HttpResponseMessage();

                    httpResponseMessage = await client.SendAsync( request, cts.Token )
                      .ConfigureAwait( continueOnCapturedContext: false );

                    wsHttpResponseMessage.StatusCode = httpResponseMessage.StatusCode;

                    if ( httpResponseMessage.StatusCode == HttpStatusCode.OK )
                    {
                        wsHttpResponseMessage.Content = await httpResponseMessage.Content.ReadAsStringAsync()
                          .ConfigureAwait( continueOnCapturedContext: false );
                    }
                    else if ( httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized )
                    {
                        // The 401 body is kept in Content so the caller can read the error text;
                        // other non-OK replies keep only their status.
                        wsHttpResponseMessage.Content = await httpResponseMessage.Content.ReadAsStringAsync()
                          .ConfigureAwait( continueOnCapturedContext: false );
                    }

                    httpResponseMessage.Dispose();
                }
            }
            catch ( Exception ex )
            {
                Console.WriteLine( ex.Message );
            }

            return wsHttpResponseMessage;
        }
    }
}
