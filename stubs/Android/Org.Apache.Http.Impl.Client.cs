// Stand-in for the Android host (Mono.Android), namespace Org.Apache.Http.Impl.Client: imported by TALRAREL.Mobile.Droid but
// nothing of it is used, so it holds only an empty client type.
namespace Org.Apache.Http.Impl.Client
{
    public class DefaultHttpClient : Java.Lang.Object
    {
    }
}
