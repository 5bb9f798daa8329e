// Stand-in for the Xamarin.Forms Android platform: the renderer of a DatePicker, an EditText showing the date.
using Android.App;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class DatePickerRendererBase<TControl> : ViewRenderer<DatePicker, TControl> where TControl : global::Android.Views.View
    {
        public DatePickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateDate();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName)
                UpdateDate();
        }

        /// <summary>
        /// Nothing in this stub opens this dialog; the platform renderer shows it when the field is
        /// tapped.
        /// </summary>
        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            DatePicker view = Element;
            return new DatePickerDialog(Context, (o, e) =>
            {
                view.Date = e.Date;
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }, year, month, day);
        }

        protected abstract void UpdateTextColor();

        private void UpdateDate()
        {
            if (EditText != null && Element != null)
                EditText.Text = Element.Date.ToString(Element.Format);
        }
    }

    public class DatePickerRenderer : DatePickerRendererBase<EditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText EditText => Control;

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }

        /// <summary>
        /// Empty in this stub; the platform renderer applies the element's TextColor to the
        /// EditText.
        /// </summary>
        protected override void UpdateTextColor()
        {
        }
    }
}
