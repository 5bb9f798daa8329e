// Stand-in for the Xamarin.Forms Android platform: the renderer of a page. The platform (PlatformNavigation) raises the
// page's appearing and disappearing, as attaching and detaching the renderer does on a phone.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
        }
    }
}
