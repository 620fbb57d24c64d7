// Stand-in for .NET for Android's Android.OS: MainActivity imports the namespace; an activity's OnCreate(Bundle) would
// take this.
namespace Android.OS;

public sealed class Bundle
{
}
