// Stand-in for the Xamarin.Forms Android platform: the renderer of a Button (the legacy one, in this namespace), an
// Android button.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.Button CreateNativeControl()
        {
            return new global::Android.Widget.Button(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            if (Control != null && Element != null)
                Control.Text = Element.Text;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text is kept in step; the platform renderer also applies font, colours, image
            // and padding.
            if (Control != null && e.PropertyName == Button.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }
}
