// Stand-in for the Android host (Mono.Android), namespace Android.Graphics: bitmaps, decoding, encoding,
// drawing, paths, matrices and typefaces, handed on to SkiaSharp. Decoded bitmaps are immutable unless
// Options.InMutable is set, and a Canvas needs a mutable one, as on Android.
using System;
using System.IO;
using System.Linq;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            argb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(0, 0, 0);

        public static Color White => new Color(255, 255, 255);

        public static Color Red => new Color(255, 0, 0);

        public static Color LightGray => new Color(211, 211, 211);

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public int ToArgb()
        {
            return argb;
        }

        /// <summary>
        /// "#RRGGBB", "#AARRGGBB" or a colour name such as "red" or "lightgray".
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
                throw new ArgumentException("Unknown color");
            if (colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out var value))
                    return new Color(hex.Length == 6 ? (int)(value | 0xff000000) : (int)value);
                throw new ArgumentException("Unknown color");
            }
            switch (colorString.ToLowerInvariant())
            {
                case "black": return new Color(0, 0, 0);
                case "darkgray": case "darkgrey": return new Color(68, 68, 68);
                case "gray": case "grey": return new Color(136, 136, 136);
                case "lightgray": case "lightgrey": return new Color(204, 204, 204);
                case "white": return new Color(255, 255, 255);
                case "red": return new Color(255, 0, 0);
                case "green": case "lime": return new Color(0, 255, 0);
                case "blue": return new Color(0, 0, 255);
                case "yellow": return new Color(255, 255, 0);
                case "cyan": case "aqua": return new Color(0, 255, 255);
                case "magenta": case "fuchsia": return new Color(255, 0, 255);
                case "maroon": return new Color(128, 0, 0);
                case "navy": return new Color(0, 0, 128);
                case "olive": return new Color(128, 128, 0);
                case "purple": return new Color(128, 0, 128);
                case "silver": return new Color(192, 192, 192);
                case "teal": return new Color(0, 128, 128);
                default: throw new ArgumentException("Unknown color");
            }
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        internal SKColor ToSKColor()
        {
            return new SKColor((uint)argb);
        }

        public override string ToString()
        {
            return "#" + ((uint)argb).ToString("X8");
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        private SKBitmap skia;

        internal Bitmap(SKBitmap skia, bool mutable)
        {
            this.skia = skia;
            IsMutable = mutable;
        }

        internal SKBitmap Skia => skia ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        /// <summary>
        /// Width and Height go through Skia, so they throw on a recycled bitmap; Android still
        /// returns the size there and only logs a warning.
        /// </summary>
        public int Width => Skia.Width;

        public int Height => Skia.Height;

        public bool IsMutable { get; }

        public bool IsRecycled => skia == null;

        /// <summary>
        /// The pixel as ARGB.
        /// </summary>
        public int GetPixel(int x, int y)
        {
            return (int)(uint)Skia.GetPixel(x, y);
        }

        /// <summary>
        /// Encodes as JPEG (quality 0-100) or PNG (quality ignored) into the stream.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (quality < 0 || quality > 100)
                throw new ArgumentException("quality must be 0..100");
            if (skia == null)
                throw new InvalidOperationException("Can't compress a recycled bitmap");
            using (var image = SKImage.FromBitmap(skia))
            using (var data = image?.Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public void Recycle()
        {
            skia?.Dispose();
            skia = null;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap, true);
        }

        /// <summary>
        /// The part of source at (x, y, width, height), transformed by m; the result has the size of
        /// the transformed part, e.g. a 400x300 part rotated by 90 gives 300x400. Without a change
        /// the source itself comes back when it is immutable.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("x, y, width, height must lie within the source bitmap");
            var matrix = m?.Value ?? SKMatrix.Identity;
            if (!source.IsMutable && x == 0 && y == 0 && width == source.Width && height == source.Height && matrix.IsIdentity)
                return source;

            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap(new SKImageInfo(Math.Max(1, (int)Math.Round(bounds.Width)), Math.Max(1, (int)Math.Round(bounds.Height)),
                SKImageInfo.PlatformColorType, source.Skia.AlphaType == SKAlphaType.Opaque && KeepsRightAngles(matrix) ? SKAlphaType.Opaque : SKAlphaType.Premul));
            result.Erase(SKColors.Transparent);
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None, IsAntialias = filter })
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref matrix);
                canvas.DrawBitmap(source.Skia, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
                canvas.Flush();
            }
            return new Bitmap(result, false);
        }

        // Scaling, translation and turns by multiples of 90 degrees cover the whole result.
        private static bool KeepsRightAngles(SKMatrix m)
        {
            return (m.SkewX == 0 && m.SkewY == 0) || (m.ScaleX == 0 && m.ScaleY == 0);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            if (!src.IsMutable && dstWidth == src.Width && dstHeight == src.Height)
                return src;
            var info = new SKImageInfo(dstWidth, dstHeight, SKImageInfo.PlatformColorType, src.Skia.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
            var scaled = src.Skia.Resize(info, filter ? SKFilterQuality.Medium : SKFilterQuality.None);
            return new Bitmap(scaled, false);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }

            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static readonly Config Argb8888 = new Config();
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// Null when the file is missing or not an image.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            return DecodeFile(pathName, null);
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(pathName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return Decode(null, opts);
            }
            return Decode(data, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            return DecodeByteArray(data, offset, length, null);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (offset < 0 || length < 0 || offset + length > data.Length)
                throw new IndexOutOfRangeException();
            return Decode(data.AsSpan(offset, length).ToArray(), opts);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            return DecodeStream(stream, null, null);
        }

        /// <summary>
        /// outPadding is left untouched in this stub; Android fills it with a nine-patch image's
        /// padding, or with -1 on each side for other images.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (stream == null)
                return null;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Decode(memory.ToArray(), opts);
            }
        }

        private static Bitmap Decode(byte[] data, Options opts)
        {
            if (opts != null)
            {
                opts.OutWidth = -1;
                opts.OutHeight = -1;
                opts.OutMimeType = null;
            }
            if (data == null || data.Length == 0)
                return null;

            using (var skData = SKData.CreateCopy(data))
            using (var codec = SKCodec.Create(skData))
            {
                if (codec == null)
                    return null;
                // The sample size is rounded down to a power of 2; 4 gives a quarter of the width.
                var sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                var info = codec.Info;
                int width = Math.Max(1, info.Width / sample), height = Math.Max(1, info.Height / sample);
                if (opts != null)
                {
                    opts.OutWidth = width;
                    opts.OutHeight = height;
                    // The MIME type is built from SkiaSharp's format name, so JPEG, PNG, WebP, GIF
                    // and BMP match Android, but an icon gives image/ico where Android reports
                    // image/x-ico, and WBMP gives image/wbmp where Android reports
                    // image/vnd.wap.wbmp.
                    opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                    if (opts.InJustDecodeBounds)
                        return null;
                }

                var alpha = info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
                var decoded = SKBitmap.Decode(codec, new SKImageInfo(info.Width, info.Height, SKImageInfo.PlatformColorType, alpha));
                if (decoded == null)
                    return null;
                if (sample > 1)
                {
                    var sampled = decoded.Resize(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, alpha), SKFilterQuality.Medium);
                    decoded.Dispose();
                    decoded = sampled;
                }
                return new Bitmap(decoded, opts?.InMutable ?? false);
            }
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public bool InMutable { get; set; }

            public bool InPurgeable { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }

            public string OutMimeType { get; set; }
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool IsIdentity => Value.IsIdentity;

        /// <summary>
        /// Rotates, after what the matrix already does, by degrees clockwise around (0, 0).
        /// </summary>
        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public bool PostRotate(float degrees, float px, float py)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees, px, py));
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left;
        public float Top;
        public float Right;
        public float Bottom;

        public float Width()
        {
            return Right - Left;
        }

        public float Height()
        {
            return Bottom - Top;
        }

        internal SKRect ToSKRect()
        {
            return new SKRect(Left, Top, Right, Bottom);
        }
    }

    public class Path : Java.Lang.Object
    {
        internal SKPath Skia { get; } = new SKPath();

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
            Skia.AddCircle(x, y, radius, dir.Value);
        }

        public void AddRect(float left, float top, float right, float bottom, Direction dir)
        {
            Skia.AddRect(new SKRect(left, top, right, bottom), dir.Value);
        }

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir)
        {
            Skia.AddRoundRect(rect.ToSKRect(), rx, ry, dir.Value);
        }

        protected override void Dispose(bool disposing)
        {
            Skia.Dispose();
            base.Dispose(disposing);
        }

        public sealed class Direction : Java.Lang.Object
        {
            private Direction(SKPathDirection value)
            {
                Value = value;
            }

            internal SKPathDirection Value { get; }

            public static readonly Direction Cw = new Direction(SKPathDirection.Clockwise);
            public static readonly Direction Ccw = new Direction(SKPathDirection.CounterClockwise);
        }
    }

    public class PathEffect : Java.Lang.Object
    {
        internal virtual SKPathEffect ToSKPathEffect()
        {
            return null;
        }
    }

    /// <summary>
    /// Dashes for stroked lines: intervals alternate on and off lengths, phase is the offset into them.
    /// </summary>
    public class DashPathEffect : PathEffect
    {
        private readonly float[] intervals;
        private readonly float phase;

        public DashPathEffect(float[] intervals, float phase)
        {
            if (intervals == null || intervals.Length < 2 || intervals.Length % 2 != 0)
                throw new ArgumentException("intervals array must have an even number of elements, at least 2");
            this.intervals = (float[])intervals.Clone();
            this.phase = phase;
        }

        internal override SKPathEffect ToSKPathEffect()
        {
            return SKPathEffect.CreateDash(intervals, phase);
        }
    }

    public class Paint : Java.Lang.Object
    {
        private Style style = Style.Fill;

        public bool AntiAlias { get; set; }

        public bool Dither { get; set; }

        public bool FilterBitmap { get; set; }

        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// The colour's alpha; setting Color afterwards replaces it.
        /// </summary>
        public int Alpha
        {
            get => Color.A;
            set => Color = Color.Argb(value, Color.R, Color.G, Color.B);
        }

        public float TextSize { get; set; } = 12f;

        public Align TextAlign { get; set; } = Align.Left;

        public float StrokeWidth { get; set; }

        public Typeface Typeface { get; private set; }

        public PathEffect PathEffect { get; private set; }

        public void SetStyle(Style style)
        {
            this.style = style;
        }

        public Style GetStyle()
        {
            return style;
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }

        public PathEffect SetPathEffect(PathEffect effect)
        {
            PathEffect = effect;
            return effect;
        }

        /// <summary>
        /// The box around text[start..end) when drawn at (0, 0) on its baseline, so Top is
        /// negative.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            var rect = new SKRect();
            using (var paint = ToSKPaint())
                paint.MeasureText(text.Substring(start, end - start), ref rect);
            bounds.Left = (int)Math.Floor(rect.Left);
            bounds.Top = (int)Math.Floor(rect.Top);
            bounds.Right = (int)Math.Ceiling(rect.Right);
            bounds.Bottom = (int)Math.Ceiling(rect.Bottom);
        }

        internal SKPaint ToSKPaint()
        {
            return new SKPaint
            {
                IsAntialias = AntiAlias,
                IsDither = Dither,
                FilterQuality = FilterBitmap ? SKFilterQuality.Medium : SKFilterQuality.None,
                Color = Color.ToSKColor(),
                Style = style.Value,
                StrokeWidth = StrokeWidth,
                TextSize = TextSize,
                TextAlign = TextAlign.Value,
                Typeface = (Typeface ?? Typeface.Default).Skia,
                PathEffect = PathEffect?.ToSKPathEffect()
            };
        }

        public sealed class Align : Java.Lang.Object
        {
            private Align(SKTextAlign value)
            {
                Value = value;
            }

            internal SKTextAlign Value { get; }

            public static readonly Align Left = new Align(SKTextAlign.Left);
            public static readonly Align Center = new Align(SKTextAlign.Center);
            public static readonly Align Right = new Align(SKTextAlign.Right);
        }

        public sealed class Style : Java.Lang.Object
        {
            private Style(SKPaintStyle value)
            {
                Value = value;
            }

            internal SKPaintStyle Value { get; }

            public static readonly Style Fill = new Style(SKPaintStyle.Fill);
            public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
            public static readonly Style FillAndStroke = new Style(SKPaintStyle.StrokeAndFill);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas canvas;
        private readonly Bitmap bitmap;

        /// <summary>
        /// Draws into the bitmap, which must be mutable.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            // An immutable bitmap raises InvalidOperationException here, while on Android it
            // raises Java.Lang.IllegalStateException, so a catch written for one type misses the
            // other.
            if (!bitmap.IsMutable)
                throw new InvalidOperationException("Immutable bitmap passed to Canvas constructor");
            this.bitmap = bitmap;
            canvas = new SKCanvas(bitmap.Skia);
        }

        /// <summary>
        /// Draws onto a SkiaSharp canvas (a surface the platform draws views into).
        /// </summary>
        internal Canvas(SKCanvas canvas)
        {
            this.canvas = canvas;
        }

        public int Save()
        {
            return canvas.Save();
        }

        public void Restore()
        {
            canvas.Restore();
        }

        public bool ClipPath(Path path)
        {
            canvas.ClipPath(path.Skia, SKClipOperation.Intersect, true);
            return !canvas.LocalClipBounds.IsEmpty;
        }

        public void DrawBitmap(Bitmap source, float left, float top, Paint paint)
        {
            using (var skPaint = paint?.ToSKPaint())
            {
                if (source == bitmap)
                {
                    // Drawing a bitmap onto itself reads a copy, so the pixels being written are not
                    // the ones being read.
                    using (var copy = source.Skia.Copy())
                        canvas.DrawBitmap(copy, left, top, skPaint);
                }
                else
                    canvas.DrawBitmap(source.Skia, left, top, skPaint);
            }
            canvas.Flush();
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
            Draw(paint, skPaint => canvas.DrawRoundRect(rect.ToSKRect(), rx, ry, skPaint));
        }

        /// <summary>
        /// y is the baseline.
        /// </summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            Draw(paint, skPaint => canvas.DrawText(text, x, y, skPaint));
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Draw(paint, skPaint => canvas.DrawLine(startX, startY, stopX, stopY, skPaint));
        }

        public void DrawPath(Path path, Paint paint)
        {
            Draw(paint, skPaint => canvas.DrawPath(path.Skia, skPaint));
        }

        private void Draw(Paint paint, Action<SKPaint> draw)
        {
            using (var skPaint = paint.ToSKPaint())
                draw(skPaint);
            canvas.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (bitmap != null)
                canvas.Dispose();
            base.Dispose(disposing);
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        private static Typeface defaultTypeface;

        private Typeface(SKTypeface skia)
        {
            Skia = skia;
        }

        internal SKTypeface Skia { get; }

        /// <summary>
        /// The system font; where SkiaSharp finds none by itself, the first TrueType font under
        /// /usr/share/fonts (DejaVu Sans preferred).
        /// </summary>
        public static Typeface Default
        {
            get
            {
                if (defaultTypeface == null)
                {
                    var skia = SKTypeface.Default;
                    if (skia == null || skia.GlyphCount == 0)
                    {
                        var fonts = Directory.Exists("/usr/share/fonts")
                            ? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).OrderBy(f => System.IO.Path.GetFileName(f) == "DejaVuSans.ttf" ? 0 : 1).ThenBy(f => f).ToList()
                            : new System.Collections.Generic.List<string>();
                        var file = fonts.FirstOrDefault();
                        if (file != null)
                            skia = SKTypeface.FromFile(file) ?? skia;
                    }
                    defaultTypeface = new Typeface(skia);
                }
                return defaultTypeface;
            }
        }

        /// <summary>
        /// A font file from the app's assets folder; throws when it is missing or not a font.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            var file = mgr.GetPath(path);
            var skia = file == null ? null : SKTypeface.FromFile(file);
            if (skia == null)
                throw new Java.Lang.Throwable("Font asset not found " + path);
            return new Typeface(skia);
        }
    }

    public sealed class PorterDuff : Java.Lang.Object
    {
        private PorterDuff()
        {
        }

        public sealed class Mode : Java.Lang.Object
        {
            private Mode(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public static readonly Mode Multiply = new Mode("MULTIPLY");
            public static readonly Mode SrcIn = new Mode("SRC_IN");
            public static readonly Mode SrcAtop = new Mode("SRC_ATOP");
        }
    }
}
