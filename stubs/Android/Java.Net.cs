// Stand-in for the Android host (Mono.Android), namespace Java.Net: imported by TALRAREL.Mobile.Droid but nothing of it is
// used, so it holds only an empty URL type.
namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
    }
}
