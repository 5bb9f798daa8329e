using System.IO;
using System.Linq;
using FacilityManager.Tests.Droid;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using SkiaSharp;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    /// <summary>
    /// Photos of a work order: taken or picked and uploaded; viewed, annotated and deleted.
    /// </summary>
    public class AttachmentTests
    {
        /// <summary>
        /// Signs in, opens the Work Orders list and opens a work order with its row's button
        /// (Bob's 1003: Start; Alice's 1002: Continue).
        /// </summary>
        internal static DeviceProcess OpenWorkOrder(ServerProcess server, string email, string button)
        {
            var device = LandingTests.Landing(server, email);
            device.Do("tap " + device.Item("Button: View"));
            device.Do("tap " + device.Item("Button: " + button));
            device.WaitFor("== Work Order ==");
            return device;
        }

        private static string Photo(int width, int height)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory("fm-photo-").FullName, width + ".jpg");
            File.WriteAllBytes(file, ImageTests.Jpeg(width, height));
            return file;
        }

        [Fact]
        public void AttachPhotos_FromTheCameraAndTheGallery_UploadsThemToTheWorkOrder()
        {
            using var server = ServerProcess.Start();
            using var device = OpenWorkOrder(server, "bob@acme.example", "Start");
            // The images icon: the frame after the photo glyph (the badge is empty).
            PMTests.Tap(device, "<U+F03E>", 2);
            Assert.Contains("The camera is open", PMTests.Tap(device, "Add from Camera"));
            Assert.Contains("Tap area: 1", device.Do("photo " + Photo(640, 480)));
            PMTests.Tap(device, "<U+F03E>", 3);
            Assert.Contains("The photo gallery is open", PMTests.Tap(device, "Add from Gallery"));
            Assert.Contains("Tap area: 3", device.Do("photo " + Photo(320, 240) + " " + Photo(240, 320)));

            var photos = server.Data()["attachments"].Where(a => (long)a["ObjectId"] == 1003 && (int)a["ObjectType"] == (int)PointerTypeEnum.WorkOrder && (string)a["FileName"] != "quote.pdf").ToList();
            Assert.Equal(3, photos.Count);
            Assert.All(photos, p => Assert.StartsWith("photo_", (string)p["FileName"]));
            using var camera = SKBitmap.Decode(System.Convert.FromBase64String((string)photos[0]["Data"]));
            Assert.Equal((640, 480), (camera.Width, camera.Height));
        }

        [Fact]
        public void APhotoOnTheServer_OpensInAViewer_AndDeletingItRemovesItFromTheServer()
        {
            using var server = ServerProcess.Start();
            // Alice's 1002 has hallway.png (9001) on the server.
            using var device = OpenWorkOrder(server, "alice@acme.example", "Continue");
            // Not on the device yet: the first tap downloads it.
            PMTests.Tap(device, "Image: icon_download.png");
            PMTests.Tap(device, "Image: (StreamImageSource)");
            Assert.Contains("(image/png)", PMTests.Tap(device, "View"));
            Assert.Contains("== Work Order ==", device.Do("back"));
            PMTests.Tap(device, "Image: (StreamImageSource)");
            Assert.Contains("hallway.png", PMTests.Tap(device, "Delete"));
            string screen = device.Do("answer yes");
            Assert.DoesNotContain("Image: (StreamImageSource)", screen);
            Assert.DoesNotContain(server.Data()["attachments"], a => (long)a["ID"] == 9001);
        }

        [Fact]
        public void AnnotatingAServerPhoto_DrawsOnIt_AndUploadsTheChangedImage()
        {
            using var server = ServerProcess.Start();
            using var device = OpenWorkOrder(server, "alice@acme.example", "Continue");
            string before = (string)server.Data()["attachments"].First(a => (long)a["ID"] == 9001)["Data"];
            PMTests.Tap(device, "Image: icon_download.png");
            PMTests.Tap(device, "Image: (StreamImageSource)");
            PMTests.Tap(device, "Edit");
            // The brush (paint-brush glyph), then a stroke across the photo, which fills the
            // canvas's width: undo comes on.
            PMTests.Tap(device, "Button: <U+F1FC>");
            string drawn = device.Do("drag " + device.Item("Touch area: (SKCanvasView)") + " 40,150 300,350");
            Assert.DoesNotContain("<U+F0E2> (disabled)", drawn);
            Assert.Contains("== Work Order ==", PMTests.Tap(device, "Save"));

            string after = (string)server.Data()["attachments"].First(a => (long)a["ID"] == 9001)["Data"];
            Assert.NotEqual(before, after);
            // hallway.png is plain grey (200); the black stroke is in the uploaded image.
            using var annotated = SKBitmap.Decode(System.Convert.FromBase64String(after));
            Assert.Equal((8, 8), (annotated.Width, annotated.Height));
            Assert.Contains(annotated.Pixels, p => p.Red < 100);
        }
    }
}
