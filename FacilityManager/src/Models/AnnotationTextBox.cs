/*
 * Text annotation that keeps a string, text size and bounds in the item's own space, draws them
 * through the inherited Matrix and tests touches against them.
 */
using System;
using SkiaSharp;
using TouchTracking;

namespace FacilityManager.Models
{
    public class AnnotationTextBox : AnnotationItem
    {
        public SKRect TextBounds;
        public string Text;
        public float TextSize;

        public AnnotationTextBox(string text, float textSize, SKRect textBounds, SKColor color, SKRect onCreatedBounds, float strokeWidth) : base(color, onCreatedBounds, strokeWidth)
        {
            Text = text;
            TextSize = textSize;
            TextBounds = textBounds;
        }

        public AnnotationTextBox(AnnotationTextBox box) : base(box)
        {
            Text = box.Text;
            TextSize = box.TextSize;
            TextBounds = box.TextBounds;
        }

        /// <summary>
        /// Scales the touch from the current canvas size back to creation-time coordinates, then
        /// inverts Matrix into text space; created 1000 wide at Left 0 and now 500 wide, x = 100
        /// becomes 200. A non-invertible Matrix gives false.
        /// </summary>
        public bool HitTest(SKPoint location, SKRect currentBounds)
        {
            SKMatrix inverseMatrix;
            var rect = TextBounds;

            var scaleX = OnCreatedBounds.Width / currentBounds.Width;
            var scaleY = OnCreatedBounds.Height / currentBounds.Height;

            var point = SKMatrix.CreateScale(scaleX, scaleY).MapPoint(location);

            point.X += OnCreatedBounds.Left;
            point.Y += OnCreatedBounds.Top;

            return Matrix.TryInvert(out inverseMatrix) && rect.Contains(inverseMatrix.MapPoint(point));
        }

        /// <summary>
        /// Stroke width, text size and style of the shared paint are restored after drawing.
        /// Save/Restore keeps Matrix off later draws. Text starts at TextBounds.Left with its
        /// baseline on TextBounds.Bottom.
        /// </summary>
        public void Paint(SKCanvas canvas, SKPaint paint)
        {
            var strokeWidth = paint.StrokeWidth;
            var textSize = paint.TextSize;
            var style = paint.Style;

            paint.Color = Color;
            paint.StrokeWidth = StrokeWidth;
            paint.TextSize = TextSize;
            paint.Style = SKPaintStyle.Fill;

            canvas.Save();
            var matrix = Matrix;
            canvas.Concat(ref matrix);
            canvas.DrawText(Text, TextBounds.Left, TextBounds.Bottom, paint);
            canvas.Restore();

            paint.StrokeWidth = strokeWidth;
            paint.TextSize = textSize;
            paint.Style = style;
        }
    }
}
