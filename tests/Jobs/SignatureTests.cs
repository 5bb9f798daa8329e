/*
 * Walks the signature page of work order 1003 through both validation messages, then signs and
 * checks what the server stores. AttachmentTests.OpenWorkOrder opens the already started order,
 * and PMTests.Tap taps items by their text. The stored image is decoded with SkiaSharp and must
 * hold at least one pixel with non-zero alpha, which shows that the drawn stroke was uploaded.
 */
using System.Linq;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using SkiaSharp;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    public class SignatureTests
    {
        [Fact]
        public void Signature_NeedsANameAndAStroke_ThenIsUploaded_AndShowsAsSigned()
        {
            using var server = ServerProcess.Start();
            using var device = AttachmentTests.OpenWorkOrder(server, "bob@acme.example", "Start");
            Assert.Contains("== #1003 Signature ==", PMTests.Tap(device, "Signature (menu)"));
            // The name is checked before the stroke, so with both empty only the name message
            // appears.
            Assert.Contains("The signer's name is required.", PMTests.Tap(device, "OK"));
            device.Do("answer ok");
            device.Do("type " + device.Item("(Signer Name)") + " Dana Tenant");
            Assert.Contains("A signature is required.", PMTests.Tap(device, "OK"));
            device.Do("answer ok");
            device.Do("sign " + device.Item("Sign here"));
            Assert.Contains("== Work Order ==", PMTests.Tap(device, "OK"));

            var signature = server.Data()["signatures"].Single(s => (long)s["RecordId"] == 1003);
            Assert.Equal((int)PointerTypeEnum.WorkOrder, (int)signature["Type"]);
            Assert.Equal("Dana Tenant", (string)signature["SignerName"]);
            // SignatureData holds base64 image bytes, and SKBitmap.Decode reads them into pixels.
            using var image = SKBitmap.Decode(System.Convert.FromBase64String((string)signature["SignatureData"]));
            Assert.Contains(image.Pixels, p => p.Alpha > 0);
            // Signed: the page shows the signer, no pad.
            string screen = PMTests.Tap(device, "Signature (menu)");
            Assert.Contains("Entry: \"Dana Tenant\" (disabled)", screen);
            Assert.DoesNotContain("Sign here", screen);
        }
    }
}
