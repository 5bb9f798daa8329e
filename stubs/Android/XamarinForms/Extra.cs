// Stand-in for the Xamarin.Forms Android platform: members 003/004 need that the rest of this folder lacks.
// The renderer of an Editor: an EditText holding its text.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : global::Android.Views.View
    {
        protected EditorRendererBase(Context context) : base(context)
        {
        }

        protected abstract EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Editor.TextProperty.PropertyName || e.PropertyName == Editor.PlaceholderProperty.PropertyName)
                UpdateText();
        }

        private void UpdateText()
        {
            if (EditText != null && Element != null)
            {
                EditText.Text = Element.Text;
                EditText.Hint = Element.Placeholder;
            }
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
