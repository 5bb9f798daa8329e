// Stand-in for the Xamarin.Forms Android platform: the base of an Android effect. Its Container is the
// renderer of the element the effect is attached to and its Control the renderer's native control (null
// when the renderer has none); the renderer sets both when the element attaches the effect.
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }
}
