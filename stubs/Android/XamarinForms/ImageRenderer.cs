// Stand-in for the Xamarin.Forms Android platform: the renderer of an Image (the legacy one, in this namespace), an
// ImageView.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ImageRenderer : ViewRenderer<Image, ImageView>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }

        protected override ImageView CreateNativeControl()
        {
            return new ImageView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }
}
