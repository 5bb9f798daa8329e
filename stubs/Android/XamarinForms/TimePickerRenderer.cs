// Stand-in for the Xamarin.Forms Android platform: the renderer of a TimePicker, an EditText showing the time.
using System;
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class TimePickerRendererBase<TControl> : ViewRenderer<TimePicker, TControl> where TControl : global::Android.Views.View
    {
        public TimePickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
            UpdateTime();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName)
                UpdateTime();
        }

        protected abstract void UpdateTextColor();

        private void UpdateTime()
        {
            if (EditText != null && Element != null)
                EditText.Text = DateTime.Today.Add(Element.Time).ToString(Element.Format);
        }
    }

    public class TimePickerRenderer : TimePickerRendererBase<EditText>
    {
        public TimePickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText EditText => Control;

        /// <summary>
        /// Unlike the platform's renderer, this edit text opens no time picker dialog when tapped.
        /// </summary>
        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }

        /// <summary>
        /// Empty in this stub, while the platform's renderer applies the element's TextColor to the
        /// edit text.
        /// </summary>
        protected override void UpdateTextColor()
        {
        }
    }
}
