// Stand-in for the Xamarin.Forms Android platform: the renderer of a Switch (the legacy one, in this namespace), an
// Android switch.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.Switch CreateNativeControl()
        {
            return new global::Android.Widget.Switch(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }
}
