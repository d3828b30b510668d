// Stand-in for Android's Android.OS namespace: the host is not rebuilt, only the members the app calls.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}
