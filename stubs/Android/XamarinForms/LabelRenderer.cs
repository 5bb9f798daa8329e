// Stand-in for the Xamarin.Forms Android platform: the renderer of a Label, a TextView holding its text.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override TextView CreateNativeControl()
        {
            return new TextView(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
                UpdateText();
        }

        /// <summary>
        /// Formatted text becomes plain span text here, losing the span styling Xamarin.Forms
        /// applies; only Text and FormattedText changes refresh the control.
        /// </summary>
        private void UpdateText()
        {
            if (Control != null && Element != null)
                Control.Text = Element.FormattedText != null ? Element.FormattedText.ToString() : Element.Text;
        }
    }
}
