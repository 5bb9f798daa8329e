// Stand-in for the Xamarin.Forms Android platform: the renderer of an Entry, an EditText holding its text.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : global::Android.Views.View
    {
        protected EntryRendererBase(Context context) : base(context)
        {
        }

        protected abstract EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName || e.PropertyName == Entry.PlaceholderProperty.PropertyName)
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
