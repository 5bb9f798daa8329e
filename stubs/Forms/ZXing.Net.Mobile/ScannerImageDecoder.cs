// Part of the ZXing.Net.Mobile.Forms stand-in (not served by any registry): reads a barcode from an image
// file that the device gives in place of a camera frame. SkiaSharp loads the pixels, ZXing.Net decodes.
using System.Collections.Generic;
using SkiaSharp;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    internal static class ScannerImageDecoder
    {
        /// <summary>
        /// The code found in the image, or null when there is none (or the file is no image).
        /// </summary>
        public static Result Decode(string imagePath, MobileBarcodeScanningOptions options)
        {
            using (SKBitmap source = SKBitmap.Decode(imagePath))
            {
                if (source == null)
                    return null;

                // Drawn onto white, as a camera would see a transparent background printed on paper.
                var info = new SKImageInfo(source.Width, source.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
                using (var frame = new SKBitmap(info))
                using (var canvas = new SKCanvas(frame))
                {
                    canvas.Clear(SKColors.White);
                    canvas.DrawBitmap(source, 0, 0);
                    canvas.Flush();

                    byte[] pixels = new byte[frame.Width * frame.Height * 4];
                    byte[] rows = frame.Bytes;
                    for (int y = 0; y < frame.Height; y++)
                        System.Array.Copy(rows, y * frame.RowBytes, pixels, y * frame.Width * 4, frame.Width * 4);

                    var luminance = new RGBLuminanceSource(pixels, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    var reader = new BarcodeReaderGeneric();
                    if (options != null)
                    {
                        if (options.PossibleFormats != null && options.PossibleFormats.Count > 0)
                            reader.Options.PossibleFormats = new List<BarcodeFormat>(options.PossibleFormats);
                        if (options.TryHarder.HasValue)
                            reader.Options.TryHarder = options.TryHarder.Value;
                        if (options.AutoRotate.HasValue)
                            reader.AutoRotate = options.AutoRotate.Value;
                    }
                    return reader.Decode(luminance);
                }
            }
        }
    }
}
