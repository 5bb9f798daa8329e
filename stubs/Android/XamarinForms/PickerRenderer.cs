// Stand-in for the Xamarin.Forms Android platform: the renderer of a Picker, an EditText showing the selected item.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdatePicker();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName)
                UpdatePicker();
        }

        /// <summary>
        /// Only SelectedIndex and Title refresh the control here; Xamarin.Forms also refreshes when
        /// the Items collection changes and opens a selection dialog on tap.
        /// </summary>
        private void UpdatePicker()
        {
            if (Control == null || Element == null)
                return;
            Control.Hint = Element.Title;
            int index = Element.SelectedIndex;
            Control.Text = index >= 0 && index < Element.Items.Count ? Element.Items[index] : null;
        }
    }
}
