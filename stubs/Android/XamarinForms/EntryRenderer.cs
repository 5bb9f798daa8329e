// Stand-in for the Xamarin.Forms Android platform: the renderer of an Entry, an EditText holding its text.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class EntryRendererBase<TControl> : InputViewRendererBase<Entry, TControl> where TControl : global::Android.Views.View
    {
        protected EntryRendererBase(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override EditText EditText => Control;

        protected override FormsEditText CreateNativeControl()
        {
            return new FormsEditText(Context);
        }
    }
}
