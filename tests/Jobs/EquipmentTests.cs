using System.IO;
using System.Runtime.InteropServices;
using FacilityManager.Tests.Support;
using SkiaSharp;
using Xunit;
using ZXing;
using ZXing.Common;

namespace FacilityManager.Tests.Jobs
{
    public class EquipmentTests
    {
        /// <summary>
        /// A QR code label holding the text, as a PNG file.
        /// </summary>
        internal static string QrImage(string text)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
            var pixels = writer.Write(text);
            using var bitmap = new SKBitmap(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
            // Copies the writer's raw bytes straight into the bitmap's buffer; this relies on the
            // pixel data being four bytes per pixel in BGRA order, as the Bgra8888 bitmap expects,
            // with rows the bitmap's width apart.
            Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            // Each call makes a fresh temporary folder, so two labels in one run never overwrite
            // each other's label.png.
            string file = Path.Combine(Directory.CreateTempSubdirectory("fm-qr-").FullName, "label.png");
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(file, data.ToArray());
            return file;
        }

        [Fact]
        public void Equipment_FoundInThePropertysList_OrByScanningAComponentsLabel_ShowsItsDetail()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            device.Do("tap " + device.Item("View Equipment List"));
            device.Do("tap " + device.Item("Select Property"));
            device.Do("tap " + device.Item("Maple Court"));
            device.Do("tap " + device.Item("Select Equipment Type"));
            device.Do("tap " + device.Item("Row: Boiler"));
            device.Do("tap " + device.Item("Button: OK"));
            string screen = device.Do("tap " + device.Item("<U+F002>"));
            // Top-level equipment of Maple Court of the chosen type only.
            Assert.Contains("Row: Boiler B-1 | Boiler | Gas boiler", screen);
            Assert.DoesNotContain("RTU-1", screen);
            Assert.DoesNotContain("Elevator", screen);
            screen = device.Do("tap " + device.Item("Tap area: Boiler B-1"));
            Assert.Contains("== Equipment ==", screen);
            Assert.Contains("Label: Weil-McLain", screen);
            device.Do("back");
            // Another type chosen after the search shows that type's equipment.
            device.Do("tap " + device.Item("Tap area: Boiler |"));
            device.Do("tap " + device.Item("Row: Boiler"));
            device.Do("tap " + device.Item("Row: HVAC"));
            screen = device.Do("tap " + device.Item("Button: OK"));
            Assert.Contains("Row: RTU-1 | HVAC | Rooftop unit 1", screen);
            Assert.DoesNotContain("Boiler B-1", screen);
            // The compressor is a component, not top-level, so it stays out of the HVAC list.
            Assert.DoesNotContain("compressor", screen);
            device.Do("back");

            Assert.Contains("(camera scanning: scan <image>)", device.Do("tap " + device.Item("Scan Equipment")));
            // The label names component 5002 with parent 5001, and the screen that opens is the
            // parent, with the component listed as its row.
            screen = device.Do("scan " + QrImage("{\"ID\":5002,\"Name\":\"RTU-1 compressor\",\"ParentEquipmentId\":5001}"));
            // A component's label opens the equipment it belongs to.
            Assert.Contains("== Equipment ==", screen);
            Assert.Contains("Label: Rooftop unit 1", screen);
            Assert.Contains("Row: RTU-1 compressor | HVAC | Compressor of RTU-1", screen);
        }
    }
}
