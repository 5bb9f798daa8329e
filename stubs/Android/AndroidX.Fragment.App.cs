// Stand-in for the Android host (AndroidX.Fragment), namespace AndroidX.Fragment.App: the fragment transaction
// type that a navigation renderer's transition hook takes.
namespace AndroidX.Fragment.App
{
    public abstract class FragmentTransaction : Java.Lang.Object
    {
    }
}
