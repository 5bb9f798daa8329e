// Stand-in for the Android host (Mono.Android), namespace Android.Text.Style: the span bases that TALRAREL.Mobile.Droid's
// typeface span derives from, and the bold/italic and underline spans; they mark text, nothing is drawn.
namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateMeasureState(TextPaint textPaint);
    }

    public class StyleSpan : MetricAffectingSpan
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style)
        {
            Style = style;
        }

        public Android.Graphics.TypefaceStyle Style { get; }

        public override void UpdateDrawState(TextPaint tp)
        {
        }

        public override void UpdateMeasureState(TextPaint textPaint)
        {
        }
    }

    public class UnderlineSpan : CharacterStyle
    {
        public override void UpdateDrawState(TextPaint tp)
        {
        }
    }
}
