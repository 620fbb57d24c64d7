// Stand-in for the phone's Browser, Launcher and Email (Microsoft.Maui.ApplicationModel): each records what the app
// asked to open in PhoneDevice.Opened, for the phone host to show.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Microsoft.Maui;

internal sealed class PhoneBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        PhoneDevice.Open(uri.AbsoluteUri);
        return Task.FromResult(true);
    }
}

internal sealed class PhoneLauncher : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        PhoneDevice.Open(uri.AbsoluteUri);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        PhoneDevice.Open(request.File.FullPath);
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

internal sealed class PhoneEmail : IEmail
{
    public bool IsComposeSupported => true;

    public Task ComposeAsync(EmailMessage message)
    {
        PhoneDevice.Open("mailto:" + string.Join(",", message.To)
            + "?subject=" + Uri.EscapeDataString(message.Subject)
            + "&body=" + Uri.EscapeDataString(message.Body));
        return Task.CompletedTask;
    }
}
