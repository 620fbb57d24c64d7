// Stand-in for Microsoft.AppCenter.Crashes: errors the app reports are written to standard error instead of being
// sent to App Center.
namespace Microsoft.AppCenter.Crashes;

public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

public static class Crashes
{
    // Asked for attachments when a crash report is sent; the stand-in sends none, so it only keeps the callback.
    public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

    public static void TrackError(Exception exception, IDictionary<string, string> properties, params ErrorAttachmentLog[] attachments)
    {
        Console.Error.WriteLine("AppCenter error: " + exception.GetType().Name + ": " + exception.Message);
        if (properties != null)
        {
            foreach (var property in properties)
            {
                Console.Error.WriteLine("    " + property.Key + " = " + property.Value);
            }
        }
        foreach (var attachment in attachments)
        {
            Console.Error.WriteLine("    attachment " + attachment.FileName + ": " + attachment.Text);
        }
    }
}

public class ErrorReport
{
}

public class ErrorAttachmentLog
{
    public string Text { get; private set; }

    public string FileName { get; private set; }

    public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
    {
        return new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
