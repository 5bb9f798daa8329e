// Stand-in for SignaturePad.Forms' SignaturePadView, not served by any registry: a pad that keeps the
// strokes drawn on it (points in device-independent units, added by the device or a test through
// AddStroke) and draws them with SkiaSharp to a PNG or JPEG image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : Grid
    {
        private const float StrokeWidth = 2f;

        private readonly List<Point[]> strokes = new List<Point[]>();
        private readonly Image backgroundImageView;
        private readonly Label captionLabel;
        private readonly Button clearButton;

        public SignaturePadView()
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            backgroundImageView = new Image { Aspect = Aspect.AspectFit };
            Children.Add(backgroundImageView, 0, 0);
            Grid.SetRowSpan(backgroundImageView, 2);

            captionLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            Children.Add(captionLabel, 0, 1);

            clearButton = new Button { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            clearButton.Clicked += (sender, e) => Clear();
            Children.Add(clearButton, 0, 0);
        }

        /// <summary>
        /// Image shown behind the strokes; it is not part of the image GetImageStreamAsync draws.
        /// </summary>
        public ImageSource BackgroundImage
        {
            get => backgroundImageView.Source;
            set => backgroundImageView.Source = value;
        }

        /// <summary>
        /// Text under the signing line.
        /// </summary>
        public string CaptionText
        {
            get => captionLabel.Text;
            set => captionLabel.Text = value;
        }

        /// <summary>
        /// Text of the pad's own clear button, shown while there are strokes; empty hides the button.
        /// </summary>
        public string ClearText
        {
            get => clearButton.Text;
            set
            {
                clearButton.Text = value;
                UpdateClearButton();
            }
        }

        public IEnumerable<IEnumerable<Point>> Strokes => strokes.Select(stroke => (IEnumerable<Point>)stroke).ToList();

        public bool IsBlank => strokes.All(stroke => stroke.Length == 0);

        /// <summary>
        /// Adds one stroke, the points the pen passed through from touching the pad to lifting off.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            strokes.Add(points.ToArray());
            UpdateClearButton();
        }

        public void Clear()
        {
            strokes.Clear();
            UpdateClearButton();
        }

        /// <summary>
        /// Draws the strokes in the given colour, StrokeWidth units wide, on a transparent background
        /// (white for JPEG, which has no transparency). The image covers the pad, or with shouldCrop
        /// only the strokes, widened to the pad's shape when keepAspectRatio is set; scale gives the
        /// pixels per unit. Null when the pad is blank.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat, Color strokeColor, float scale, bool shouldCrop, bool keepAspectRatio)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);

            SKRect strokeBounds = GetStrokeBounds();
            float padWidth = Width > 0 ? (float)Width : strokeBounds.Right;
            float padHeight = Height > 0 ? (float)Height : strokeBounds.Bottom;

            SKRect area;
            if (shouldCrop)
            {
                area = strokeBounds;
                if (keepAspectRatio && padWidth > 0 && padHeight > 0)
                {
                    float padRatio = padWidth / padHeight;
                    if (area.Width / area.Height < padRatio)
                        area.Inflate((area.Height * padRatio - area.Width) / 2, 0);
                    else
                        area.Inflate(0, (area.Width / padRatio - area.Height) / 2);
                }
            }
            else
            {
                area = new SKRect(0, 0, padWidth, padHeight);
            }

            int pixelWidth = Math.Max(1, (int)Math.Ceiling(area.Width * scale));
            int pixelHeight = Math.Max(1, (int)Math.Ceiling(area.Height * scale));

            var info = new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                SKCanvas canvas = surface.Canvas;
                canvas.Clear(imageFormat == SignatureImageFormat.Jpeg ? SKColors.White : SKColors.Transparent);
                canvas.Scale(scale);
                canvas.Translate(-area.Left, -area.Top);

                using (var paint = new SKPaint())
                {
                    paint.Color = new SKColor((byte)(strokeColor.R * 255), (byte)(strokeColor.G * 255), (byte)(strokeColor.B * 255), (byte)(strokeColor.A * 255));
                    paint.IsAntialias = true;
                    paint.StrokeWidth = StrokeWidth;
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.StrokeJoin = SKStrokeJoin.Round;

                    foreach (Point[] stroke in strokes.Where(s => s.Length > 0))
                    {
                        if (stroke.Length == 1)
                        {
                            paint.Style = SKPaintStyle.Fill;
                            canvas.DrawCircle((float)stroke[0].X, (float)stroke[0].Y, StrokeWidth / 2, paint);
                            continue;
                        }

                        paint.Style = SKPaintStyle.Stroke;
                        using (var path = new SKPath())
                        {
                            path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                            for (int i = 1; i < stroke.Length; i++)
                                path.LineTo((float)stroke[i].X, (float)stroke[i].Y);
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
                canvas.Flush();

                using (SKImage image = surface.Snapshot())
                using (SKData data = image.Encode(imageFormat == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    Stream stream = new MemoryStream(data.ToArray());
                    return Task.FromResult(stream);
                }
            }
        }

        /// <summary>
        /// Box around every point, widened by half a stroke on each side.
        /// </summary>
        private SKRect GetStrokeBounds()
        {
            IEnumerable<Point> points = strokes.SelectMany(stroke => stroke);
            var bounds = new SKRect(
                (float)points.Min(p => p.X),
                (float)points.Min(p => p.Y),
                (float)points.Max(p => p.X),
                (float)points.Max(p => p.Y));
            bounds.Inflate(StrokeWidth / 2, StrokeWidth / 2);
            return bounds;
        }

        private void UpdateClearButton()
        {
            clearButton.IsVisible = !string.IsNullOrEmpty(clearButton.Text) && !IsBlank;
        }
    }
}
