// Stand-in for the Xamarin.Forms Android platform: what the renderers of an Entry and of an Editor share, an
// EditText holding the view's text and placeholder.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class InputViewRendererBase<TElement, TControl> : ViewRenderer<TElement, TControl> where TElement : InputView where TControl : global::Android.Views.View
    {
        protected InputViewRendererBase(Context context) : base(context)
        {
        }

        protected abstract EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == InputView.TextProperty.PropertyName || e.PropertyName == InputView.PlaceholderProperty.PropertyName)
                UpdateText();
        }

        /// <summary>
        /// Text flows only from the element to the EditText here; the platform's Entry and Editor
        /// renderers also write typed text back to the element.
        /// </summary>
        private void UpdateText()
        {
            if (EditText != null && Element != null)
            {
                EditText.Text = Element.Text;
                EditText.Hint = Element.Placeholder;
            }
        }
    }
}
