// Stand-in for Android's Android.Content namespace: the host is not rebuilt, only the members the app calls.
namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }
}
