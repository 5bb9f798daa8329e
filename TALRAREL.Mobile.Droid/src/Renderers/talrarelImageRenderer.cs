/*
 * Clips a talrarelImage on Android to a circle, a centred square or its full bounds, optionally
 * with rounded corners, paints a fill colour behind the picture and strokes a border over it.
 * DrawChild does the work each time the native image child is drawn. It builds a clip path from
 * the element's Shape, fills it, lets the base draw the image inside the clip, then builds a
 * second path for the border. OnElementPropertyChanged invalidates the view when border colour,
 * border thickness, fill colour or shape change so DrawChild runs again, and both change handlers
 * copy the accessibility identifier to the native control.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Java.Lang;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TALRAREL.Mobile.Controls.talrarelImage), typeof(TALRAREL.Mobile.Droid.Renderers.talrarelImageRenderer))]

namespace TALRAREL.Mobile.Droid.Renderers
{
    /// <summary>
    /// Preserve(AllMembers) keeps the Xamarin linker from stripping members that are reached only
    /// through platform callbacks.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class talrarelImageRenderer : ImageRenderer
    {
        /// <summary>
        /// Kept to read the display density when BorderThickness is turned into pixels in
        /// DrawChild.
        /// </summary>
        private Context context;
        public talrarelImageRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        public static new void Init()
        {
            DateTime temp = DateTime.Now;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // Software layer on pre-Lollipop devices, set once on first attach; some older
                // hardware-accelerated canvases lack the ClipPath support DrawChild relies on.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                {
                    SetLayerType(LayerType.Software, null);
                }
            }

            if (Control != null)
            {
                // Hard cast, so this renderer must only be attached to a talrarelImage.
                talrarelImage image = (talrarelImage)e.NewElement;
                if (!string.IsNullOrEmpty(image.AccessibilityID))
                {
                    Control.ContentDescription = image.AccessibilityID;
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only these four drawing properties force a redraw; other changes are left to the
            // base renderer.
            if (e.PropertyName.Equals(talrarelImage.BorderColorProperty.PropertyName) || e.PropertyName.Equals(talrarelImage.BorderThicknessProperty.PropertyName) || e.PropertyName.Equals(talrarelImage.FillColorProperty.PropertyName) || e.PropertyName.Equals(talrarelImage.ShapeProperty.PropertyName))
            {
                Invalidate();
            }
            if (Control != null)
            {
                talrarelImage image = (talrarelImage)sender;
                if (!string.IsNullOrEmpty(image.AccessibilityID))
                {
                    Control.ContentDescription = image.AccessibilityID;
                }
            }
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                // Radius is half the shorter side in integer pixels; e.g. a 200x150 view gives 75.
                var radius = System.Math.Min(Width, Height) / 2;
                var strokeWidth = ((talrarelImage)Element).BorderThickness;
                var borderWidth = 0;

                if (strokeWidth > 0)
                {
                    var logicalDensity = context.Resources.DisplayMetrics.Density;
                    // BorderThickness is in density-independent units; e.g. 2 at density 3.0 gives
                    // Ceiling(6.5) = 7 pixels, and any positive thickness yields at least 1 pixel.
                    borderWidth = (int)System.Math.Ceiling(strokeWidth * logicalDensity + .5f);
                }

                // Pulls the circle in by half the stroke so the border stays inside the view;
                // radius 75 with border 7 gives 75 - 3 = 72 by integer division.
                radius -= borderWidth / 2;

                var path = new Path();

                switch (((talrarelImage)Element).Shape)
                {
                    case Shapes.Circle:
                        path.AddCircle(Width / 2f, Height / 2f, (float)radius, Path.Direction.Ccw);
                        break;
                    case Shapes.Square:
                        // As Xamarin.Forms.ImageRenderer.Clip uses
                        // Math.Min(clipWidth, clipHeight) for dimensions of square,
                        // we follow in their suits and perform similar checks to
                        // clip the drawing canvas.

                        int yOffset = 0;
                        if (Width < Height)
                        {
                            // The square takes the shorter side and is centred on the longer one;
                            // e.g. 100x160 gives yOffset 30 and a square from y 30 to 130.
                            yOffset = (Height - Width) / 2;
                            if (((talrarelImage)Element).CornerRadius > 0)
                            {
                                float cornerRadius = ((talrarelImage)Element).CornerRadius;
                                path.AddRoundRect(new RectF(0, yOffset, System.Math.Min(Width, Height), System.Math.Min(Width, Height) + yOffset), cornerRadius, cornerRadius, Path.Direction.Ccw);
                            }
                            else
                            {
                                path.AddRect(0, yOffset, System.Math.Min(Width, Height), System.Math.Min(Width, Height) + yOffset, Path.Direction.Ccw);
                            }                            
                        }
                        else
                        {
                            // E.g. 160x100 gives xOffset 30 and a square from x 30 to 130; a view
                            // that is already square gets offset 0.
                            int xOffset = (Width - Height) / 2;
                            if (((talrarelImage)Element).CornerRadius > 0)
                            {
                                float cornerRadius = ((talrarelImage)Element).CornerRadius;
                                path.AddRoundRect(new RectF(xOffset, 0, System.Math.Min(Width, Height) + xOffset, System.Math.Min(Width, Height)), cornerRadius, cornerRadius, Path.Direction.Ccw);
                            }
                            else
                            {
                                path.AddRect(xOffset, 0, System.Math.Min(Width, Height) + xOffset, System.Math.Min(Width, Height), Path.Direction.Ccw);
                            }
                        }
                        break;
                    case Shapes.Default:
                        // Default uses the whole view, rounded only when CornerRadius is positive;
                        // the radius is used as pixels, unconverted.
                        if (((talrarelImage)Element).CornerRadius > 0)
                        {
                            float cornerRadius = ((talrarelImage)Element).CornerRadius;
                            path.AddRoundRect(new RectF(0, 0, Width, Height), cornerRadius, cornerRadius, Path.Direction.Ccw);
                        }
                        else
                        {
                            path.AddRect(0, 0, Width, Height, Path.Direction.Ccw);
                        }
                        break;
                }

                // Save and Restore bracket the clip so it limits only the fill and the image, not
                // the border drawn afterwards.
                canvas.Save();
                canvas.ClipPath(path);

                var bgPaint = new Paint();
                bgPaint.AntiAlias = true;
                bgPaint.SetStyle(Paint.Style.Fill);
                bgPaint.Color = ((talrarelImage)Element).FillColor.ToAndroid();
                // The fill is painted inside the clip before the image, so it shows through
                // transparent parts of the picture.
                canvas.DrawPath(path, bgPaint);
                bgPaint.Dispose();

                // The base draw happens inside the clip, and its result is what DrawChild returns
                // on success.
                bool result = base.DrawChild(canvas, child, drawingTime);

                canvas.Restore();

                // Redraw the path for border and clippath
                path = new Path();
                // The border path uses plain rectangles for Square and Default, and the same inset
                // radius as the clip for Circle.
                switch (((talrarelImage)Element).Shape)
                {
                    case Shapes.Circle:
                        path.AddCircle((float)(Width / 2), (float)(Height / 2), (float)radius, Path.Direction.Ccw);
                        break;
                    case Shapes.Square:
                        int yOffset = 0;
                        if (Width < Height)
                        {
                            yOffset = (Height - Width) / 2;
                            path.AddRect(0, yOffset, System.Math.Min(Width, Height), System.Math.Min(Width, Height) + yOffset, Path.Direction.Ccw);
                        }
                        else
                        {
                            int xOffset = (Width - Height) / 2;
                            path.AddRect(xOffset, 0, (System.Math.Min(Width, Height) + xOffset), System.Math.Min(Width, Height), Path.Direction.Ccw);
                        }
                        break;
                    case Shapes.Default:
                        path.AddRect(0, 0, Width, Height, Path.Direction.Ccw);
                        break;
                }

                // No border is stroked when BorderThickness is zero or negative, since borderWidth
                // then stays 0.
                if (borderWidth > 0)
                {
                    var borderPaint = new Paint();
                    borderPaint.AntiAlias = true;
                    borderPaint.StrokeWidth = borderWidth;
                    borderPaint.SetStyle(Paint.Style.Stroke);
                    borderPaint.Color = ((talrarelImage)Element).BorderColor.ToAndroid();
                    // The stroke is centred on the path, so half of its width lies on each side of
                    // the outline.
                    canvas.DrawPath(path, borderPaint);
                    borderPaint.Dispose();
                }
                path.Dispose();

                return result;
            }
            catch (System.Exception)
            {
            }

            // Reached only when the code above throws; the child is then drawn through the base
            // renderer.
            return base.DrawChild(canvas, child, drawingTime);
        }        
    }
}
