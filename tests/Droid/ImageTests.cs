/*
 * Makes synthetic JPEGs with SkiaSharp and tests two Android services from DependencyService. The
 * resizer must fit an image into a box while keeping its aspect ratio. File compression must
 * return a smaller JPEG with the same pixel size. CameraTests also uses Jpeg to make its fake
 * photo.
 */
using FacilityManager.Interfaces;
using FacilityManager.Tests.Support;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace FacilityManager.Tests.Droid
{
    public class ImageTests
    {
        /// <summary>
        /// A photo-like JPEG: a gradient with circles, so it has detail to compress.
        /// </summary>
        internal static byte[] Jpeg(int width, int height, int quality = 100)
        {
            using var bitmap = new SKBitmap(width, height);
            // The canvas and paint are disposed before Encode, so all drawing is finished when the
            // bitmap is encoded.
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true })
            {
                // A corner-to-corner gradient; Clamp only matters outside those two points.
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(width, height),
                    new[] { SKColors.SteelBlue, SKColors.Orange }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, width, height, paint);
                paint.Shader = null;
                // Draws 40 circles with radii from 10 to 39. The modulo keeps each centre inside
                // the image. The byte casts wrap the colour, so i = 10 gives (370, 910, 530),
                // which becomes (114, 142, 18).
                for (int i = 0; i < 40; i++)
                {
                    paint.Color = new SKColor((byte)(i * 37), (byte)(i * 91), (byte)(i * 53));
                    canvas.DrawCircle(i * 53 % width, i * 71 % height, 10 + i % 30, paint);
                }
            }
            // Quality defaults to 100, so the compression test starts from a large file.
            return bitmap.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();
        }

        [Fact]
        public void ImageResizer_ScalesTheLongerSideToTheTarget_AndFileCompression_ShrinksAJpeg()
        {
            Platform.Init();
            var resizer = DependencyService.Get<IImageResizer>();
            byte[] landscape = Jpeg(800, 600), portrait = Jpeg(600, 800);
            // The photo roll asks for 200 x 200 thumbnails.
            using (var thumb = SKBitmap.Decode(resizer.ResizeImage(landscape, 200, 200)))
                Assert.Equal((200, 150), (thumb.Width, thumb.Height));
            // 800 × 600 fitted into 200 × 200 scales by 200/800 = 0.25 and gives 200 × 150. The
            // portrait 600 × 800 scales the same way and gives 150 × 200.
            using (var thumb = SKBitmap.Decode(resizer.ResizeImage(portrait, 200, 200)))
                Assert.Equal((150, 200), (thumb.Width, thumb.Height));

            // The source was encoded at quality 100, so compression must give fewer bytes while
            // keeping the 800 × 600 size.
            byte[] compressed = DependencyService.Get<IFileCompression>().CompressFile(landscape);
            Assert.True(compressed.Length < landscape.Length, compressed.Length + " >= " + landscape.Length);
            // The codec reads the format from the encoded header, which confirms the output is
            // still a JPEG.
            using var codec = SKCodec.Create(new SKMemoryStream(compressed));
            Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
            using var decoded = SKBitmap.Decode(compressed);
            Assert.Equal((800, 600), (decoded.Width, decoded.Height));
        }
    }
}
