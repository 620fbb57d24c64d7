// Stand-in for .NET for Android's Android.Runtime: MainApplication's constructor argument, and the resource id update
// the generated Resource classes call.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
    TransferLocalRef = 1,
    TransferGlobalRef = 2
}

public static class ResourceIdManager
{
    // On Android this copies the app's resource ids into the library resource classes. Here the generated
    // Resource classes hold constants only and there are no library resources, so there is nothing to update.
    public static void UpdateIdValues()
    {
    }
}
