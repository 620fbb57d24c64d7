// Stand-in for ModernHttpClient.NativeMessageHandler: sends real HTTP through .NET's HttpClientHandler and counts the
// requests in flight in PhoneDevice.RequestsInFlight, so the phone host knows when the app is waiting for the network.
using Microsoft.Maui;

namespace ModernHttpClient;

public class NativeMessageHandler : HttpClientHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Interlocked.Increment(ref PhoneDevice.RequestsInFlight);
        try
        {
            // On a phone the answer makes a trip over the network, so it never arrives before the caller awaits it:
            // the request goes out once the UI work that made it is done (a loopback answer could otherwise come back
            // while that work still runs, and its continuation would run inside it).
            await Task.Yield();
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The request is over once its answer has arrived in full, not just its headers.
            await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            return response;
        }
        finally
        {
            Interlocked.Decrement(ref PhoneDevice.RequestsInFlight);
        }
    }
}
