/*
 * Wraps one web-service response (or none) with the page used for alerts, and turns it into yes/no
 * checks and user-facing alerts. A null response stands for a request that got no reply, and it is
 * reported as being offline. IsResponseValid accepts only a 200 status. IsRetryAvailable decides
 * whether the failure is worth offering a retry, and ShowRetryAlert does so with a title and
 * message that GetTitle and GetMessage pick by status code. ShowErrorAlert instead shows the
 * server's own body text.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using SymeRia;

namespace SymeRia.Services
{
    public class WebServiceProcessor
    {
        /// <summary>
        /// Null means no response was received; most methods check this before reading the status
        /// or content.
        /// </summary>
        private WebServiceResponse wsHttpResponseMessage;
        /// <summary>
        /// With a null page no alert is shown and IsRetryAvailable returns false.
        /// </summary>
        private Page page;

        public WebServiceProcessor(Page page, WebServiceResponse webServiceResponse)
        {
            this.wsHttpResponseMessage = webServiceResponse;
            this.page = page;
        }

        /// <summary>
        /// Returns an empty string when there is no response; a response whose Content is null
        /// still returns null.
        /// </summary>
        public string GetResponseContent()
        {
            if (wsHttpResponseMessage != null)
            {
                return wsHttpResponseMessage.Content;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Only 200 OK counts as valid, so other success codes such as 201 return false.
        /// </summary>
        public Boolean IsResponseValid()
        {
            if (wsHttpResponseMessage != null)
            {
                if (wsHttpResponseMessage.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;
        }

        public Boolean IsRetryAvailable()
        {
            if (page != null)
            {
                // A missing response is retryable, matching the "You're Offline" title and message
                // shown by ShowRetryAlert.
                if ( wsHttpResponseMessage == null ) // no internet connection
                    return true;

                // Retry is offered only for 500, 404 and 408; for example, a 401 or 400 returns
                // false.
                if ( wsHttpResponseMessage.StatusCode == HttpStatusCode.InternalServerError
                  || wsHttpResponseMessage.StatusCode == HttpStatusCode.NotFound
                  || wsHttpResponseMessage.StatusCode == HttpStatusCode.RequestTimeout )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves true only when the user taps Retry; with no page it resolves false without
        /// showing anything.
        /// </summary>
        public async Task<Boolean> ShowRetryAlert()
        {
            Boolean retry = false;

            if (page != null)
            {
                retry = await page.DisplayAlert(GetTitle(), GetMessage(), "Retry", "Cancel");
            }

            return retry;
        }

        /// <summary>
        /// Shows the server's body as a notice only when it has non-blank text; otherwise nothing
        /// is displayed.
        /// </summary>
        public async void ShowErrorAlert()
        {
            if ( page != null )
            {
                if ( wsHttpResponseMessage != null
                  && !String.IsNullOrEmpty( wsHttpResponseMessage.Content )
                  && wsHttpResponseMessage.Content.Trim() != "" ) // include alert if there is json error response returned by the (API) server
                {
                    if ( wsHttpResponseMessage.Content.Contains( "\"" ) )
                    {
                        // Quotes are removed from the stored response itself, so later
                        // GetResponseContent calls return the edited text; for example, "\"Invalid
                        // code\"" becomes "Invalid code".
                        wsHttpResponseMessage.Content = wsHttpResponseMessage.Content.Replace( "\"", "" );
                    }

                    await page.DisplayAlert( "Notice", wsHttpResponseMessage.Content, "OK" );
                }
            }
        }

        private String GetTitle()
        {
            String title = "";

            if ( wsHttpResponseMessage == null )
            {
                title = "You're Offline";
            }
            else
            {
                // OK gives an empty title, 408 its own title, and 500, 404 and every other code
                // share "Error".
                switch ( wsHttpResponseMessage.StatusCode )
                {
                    case HttpStatusCode.OK:
                        title = "";
                        break;
                    case HttpStatusCode.RequestTimeout:
                        title = "Request Timeout";
                        break;
                    default:
                        title = "Error";
                        break;
                }
            }

            return title;
        }

        private String GetMessage()
        {
            String message = "";

            if ( wsHttpResponseMessage == null )
            {
                message = "No internet connection. Check your internet connection and try again.";
            }
            else
            {
                // 400, 401 and 403 share one access message, and any code not listed falls to the
                // generic default.
                switch ( wsHttpResponseMessage.StatusCode )
                {
                    case HttpStatusCode.OK:
                        message = "";
                        break;
                    case HttpStatusCode.InternalServerError:
                        message = "Sorry, something went wrong at this time. Please try again later. If the problem persists, go to Settings page and press Support button to email us at support@helpdesk.example.";
                        break;
                    case HttpStatusCode.NotFound:
                        message = "Error retrieving information from server. Please try again later. If the problem persists, go to Settings page and press Support button to email us at support@helpdesk.example.";
                        break;
                    case HttpStatusCode.RequestTimeout:
                        message = "This request takes too long to process. Please try again later.";
                        break;
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        message = "You do not have enough access privileges for this operation.";
                        break;
                    default:
                        message = "Unexpected error occured. Please try again later.";
                        break;
                }
            }

            return message;
        }
    }
}
