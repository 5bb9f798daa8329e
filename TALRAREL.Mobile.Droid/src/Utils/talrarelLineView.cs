using Android.Content;
using Android.Graphics;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Droid.Utils
{
    /// <summary>
    /// Native view of talrarelLine: one line through the middle of the view, along its width for a
    /// horizontal line and along its height for a vertical one. LineThickness is in dp.
    /// </summary>
    public class talrarelLineView : Android.Views.View
    {
        public float LineThickness { get; set; }
        public Color LineColor { get; set; }
        public LineStyles LineStyle { get; set; }
        public LineType LineType { get; set; }

        public talrarelLineView(Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            float strokeWidth = LineThickness * Resources.DisplayMetrics.Density;
            if (strokeWidth <= 0)
                return;

            using (var paint = new Paint())
            {
                paint.AntiAlias = true;
                paint.Color = LineColor;
                paint.StrokeWidth = strokeWidth;
                paint.SetStyle(Paint.Style.Stroke);

                // Dashes are three strokes long with a two-stroke gap; dots are one stroke long
                // with a one-stroke gap.
                switch (LineStyle)
                {
                    case LineStyles.Dashed:
                        paint.SetPathEffect(new DashPathEffect(new float[] { strokeWidth * 3, strokeWidth * 2 }, 0));
                        break;
                    case LineStyles.Dotted:
                        paint.SetPathEffect(new DashPathEffect(new float[] { strokeWidth, strokeWidth }, 0));
                        break;
                }

                if (LineType == LineType.Vertical)
                    canvas.DrawLine(Width / 2f, 0, Width / 2f, Height, paint);
                else
                    canvas.DrawLine(0, Height / 2f, Width, Height / 2f, paint);
            }
        }
    }
}
