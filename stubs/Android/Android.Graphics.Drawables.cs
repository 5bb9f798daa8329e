// Stand-in for the Android host (Mono.Android), namespace Android.Graphics.Drawables: drawables that keep the
// colours, strokes, radius and filter they are given.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilterColor { get; private set; }

        public PorterDuff.Mode ColorFilterMode { get; private set; }

        /// <summary>
        /// The filter is only recorded for ColorFilterColor and ColorFilterMode and nothing draws
        /// with it, whereas on Android it changes how the drawable renders.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilterColor = color;
            ColorFilterMode = mode;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }

        public int StrokeWidth { get; private set; }

        public int StrokeColor { get; private set; }

        public float StrokeDashWidth { get; private set; }

        public float StrokeDashGap { get; private set; }

        public float CornerRadius { get; private set; }

        public void SetColor(int argb)
        {
            Color = argb;
        }

        public void SetStroke(int width, Color color)
        {
            SetStroke(width, color, 0, 0);
        }

        public void SetStroke(int width, Color color, float dashWidth, float dashGap)
        {
            StrokeWidth = width;
            StrokeColor = color;
            StrokeDashWidth = dashWidth;
            StrokeDashGap = dashGap;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }
    }
}
