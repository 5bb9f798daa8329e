// Stand-in for the Xamarin.Forms Android platform: the renderer of a Frame (the legacy one, in this namespace).
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
        }
    }
}
