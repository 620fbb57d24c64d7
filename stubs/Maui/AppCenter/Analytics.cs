// Stand-in for Microsoft.AppCenter.Analytics: events are written to standard error instead of being sent to App Center.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
    public static void TrackEvent(string name, IDictionary<string, string> properties = null)
    {
        Console.Error.WriteLine("AppCenter event: " + name);
        if (properties != null)
        {
            foreach (var property in properties)
            {
                Console.Error.WriteLine("    " + property.Key + " = " + property.Value);
            }
        }
    }
}
