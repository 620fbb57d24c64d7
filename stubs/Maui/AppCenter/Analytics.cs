// Stand-in for Microsoft.AppCenter.Analytics: LoginPage imports the namespace and tracks no event, so the class has no
// members.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
}
