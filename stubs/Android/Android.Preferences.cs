// Stand-in for the Android host (Mono.Android), namespace Android.Preferences: imported by FacilityManager.Droid but nothing of
// it is used, so it holds only an empty preference manager.
namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
    }
}
