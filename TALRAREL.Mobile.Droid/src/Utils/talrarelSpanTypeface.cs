/*
 * Draws a span of text in a font asset: the typeface is loaded once from the app assets, using the
 * font's family as the asset path. Both measuring and drawing apply it, so layout and rendering
 * use the same metrics.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TALRAREL.Mobile.Droid.Utils
{
    public class talrarelSpanTypeface : MetricAffectingSpan
    {
        private Context context;

        private Typeface typeFace;

        private TextView textView;

        private Font font;

        public talrarelSpanTypeface(Context context, TextView textView, Font font)
        {
            this.context = context;
            this.textView = textView;
            this.font = font;
            typeFace = Typeface.CreateFromAsset(context.Assets, font.FontFamily);
        }

        public override void UpdateDrawState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint);
        }

        private void ApplyCustomTypeFace(Paint paint)
        {
            paint.SetTypeface(typeFace);
            // Converting from sp follows screen density and the user's font scale, e.g. 14 sp at
            // density 2 and scale 1 gives 28 pixels.
            paint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, font.ToScaledPixel(), textView.Resources.DisplayMetrics);
        }
    }
}
