using Android.App;
using Android.Content;
using Android.OS;

namespace TALRAREL.Mobile.Droid.Interfaces
{
    /// <summary>
    /// The activity in front, kept current by the application's activity lifecycle callbacks once
    /// Init has been called.
    /// </summary>
    public interface ICurrentActivity
    {
        Activity Activity { get; }

        Context AppContext { get; }

        void Init(Activity activity, Bundle bundle);
    }
}
