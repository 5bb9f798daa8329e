// Stand-in for the Xamarin.Forms Android platform: members the Android projects need that the rest of this folder lacks.
// The renderer of an Editor: an EditText holding its text.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class EditorRendererBase<TControl> : InputViewRendererBase<Editor, TControl> where TControl : global::Android.Views.View
    {
        protected EditorRendererBase(Context context) : base(context)
        {
        }
    }

    public class EditorRenderer : EditorRendererBase<FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override EditText EditText => Control;

        protected override FormsEditText CreateNativeControl()
        {
            return new FormsEditText(Context);
        }
    }
}
