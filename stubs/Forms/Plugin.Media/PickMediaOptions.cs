// Stand-in for Plugin.Media's PickMediaOptions (Xam.Plugin.Media), not served by any registry. The app
// passes null; no option of it is read.
namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }
}
