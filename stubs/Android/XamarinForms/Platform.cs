// Stand-in for the Xamarin.Forms Android platform: the renderer of each element (kept in an attached
// property; having one makes the element platform-enabled), renderer creation from the registrations, and
// the native size of an element for layout, estimated from its text and kind as a phone would measure it.
using System;
using System.Linq;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer),
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                if (bindable is VisualElement view)
                    view.IsPlatformEnabled = newvalue != null;
            });

        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            return (IVisualElementRenderer)bindable.GetValue(RendererProperty);
        }

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
        {
            bindable.SetValue(RendererProperty, value);
        }

        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            return CreateRendererWithContext(element, Forms.Context);
        }

        /// <summary>
        /// The registered renderer for the element's type (or a base type), else the default one; the
        /// element is set on it. The caller attaches it with SetRenderer.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            IVisualElementRenderer renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        public static SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? ScreenWidth : widthConstraint;
            double height = double.IsInfinity(heightConstraint) || heightConstraint <= 0 ? ScreenHeight : heightConstraint;

            switch (view)
            {
                case Label label:
                    return TextSize(LabelText(label), label.FontSize, width, 0, 0);
                case Button button:
                    SizeRequest text = TextSize(button.Text, button.FontSize, width, 32, 24);
                    return new SizeRequest(new Size(Math.Max(88, text.Request.Width), Math.Max(48, text.Request.Height)), new Size(48, 48));
                case ImageButton _:
                    return new SizeRequest(new Size(48, 48));
                case Editor _:
                    return new SizeRequest(new Size(width, 96), new Size(48, 48));
                case Entry _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return new SizeRequest(new Size(width, 48), new Size(48, 48));
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case CheckBox _:
                    return new SizeRequest(new Size(32, 32));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                case ProgressBar _:
                    return new SizeRequest(new Size(width, 8));
                case Slider _:
                case Stepper _:
                    return new SizeRequest(new Size(Math.Min(width, 200), 48));
                case Image _:
                    return new SizeRequest(new Size(Math.Min(width, 48), Math.Min(height, 48)));
                case WebView _:
                    return new SizeRequest(new Size(width, height), new Size(40, 40));
                default:
                    return new SizeRequest(new Size(Math.Min(width, 40), Math.Min(height, 40)));
            }
        }

        internal static double ScreenWidth => Device.Info != null && Device.Info.ScaledScreenSize.Width > 0 ? Device.Info.ScaledScreenSize.Width : 360;

        internal static double ScreenHeight => Device.Info != null && Device.Info.ScaledScreenSize.Height > 0 ? Device.Info.ScaledScreenSize.Height : 640;

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        /// <summary>
        /// Glyphs about half the font size wide, lines wrapped at the width, lines 1.3 font sizes high.
        /// </summary>
        private static SizeRequest TextSize(string text, double fontSize, double width, double padWidth, double padHeight)
        {
            if (fontSize <= 0)
                fontSize = 14;
            int length = string.IsNullOrEmpty(text) ? 0 : text.Length;
            double lineWidth = length * fontSize * 0.55;
            double available = Math.Max(1, width - padWidth);
            int lines = Math.Max(1, (int)Math.Ceiling(lineWidth / available));
            foreach (char c in text ?? "")
            {
                if (c == '\n')
                    lines++;
            }
            var size = new Size(Math.Min(lineWidth, available) + padWidth, lines * fontSize * 1.3 + padHeight);
            return new SizeRequest(size, new Size(Math.Min(size.Width, fontSize), size.Height));
        }

        /// <summary>
        /// The renderer of elements no renderer is registered for (layouts and the like).
        /// </summary>
        private sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
        {
            public DefaultRenderer(Context context) : base(context)
            {
            }
        }
    }
}
