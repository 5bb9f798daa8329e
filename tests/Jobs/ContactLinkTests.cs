/*
 * Opens work order 1003 as a technician and checks its links against the stub server's stored
 * data: equipment linked by scanning a QR label, a vendor saved and then e-mailed, and the caller
 * reached by phone or mail. AttachmentTests.OpenWorkOrder signs in and opens the order,
 * PMTests.Tap drives the screen, and server.Data() is read after each save to confirm what reached
 * the server.
 */
using System.Linq;
using FacilityManager.Tests.Support;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    /// <summary>
    /// What a work order links to and who it reaches: its equipment, its vendor (and an e-mail to
    /// them), and its caller by phone or e-mail. Bob's 1003 at Maple Court.
    /// </summary>
    public class ContactLinkTests
    {
        [Fact]
        public void ScanningAnEquipmentLabel_LinksItToTheWorkOrder_OnlyWhenItIsAtTheProperty()
        {
            using var server = ServerProcess.Start();
            using var device = AttachmentTests.OpenWorkOrder(server, "bob@acme.example", "Start");
            PMTests.Tap(device, "Label: Equipment", 1);
            // The elevator is at Oak Plaza, not at this work order's property.
            Assert.Contains("(camera scanning: scan <image>)", PMTests.Tap(device, "<U+F02A>"));
            // The label's JSON names equipment 5005, which is rejected with a dialog because it is
            // not at this work order's property.
            Assert.Contains("The equipment is not valid.", device.Do("scan " + EquipmentTests.QrImage("{\"ID\":5005,\"Name\":\"Elevator E-1\"}")));
            // The dialog must be dismissed before the scanner can be opened again.
            device.Do("answer ok");
            PMTests.Tap(device, "<U+F02A>");
            // Equipment 5001 is at the property, so it is accepted and listed on the form.
            string screen = device.Do("scan " + EquipmentTests.QrImage("{\"ID\":5001,\"Name\":\"RTU-1\"}"));
            Assert.Contains("Tap area: RTU-1 | <U+F00D>", screen);
            PMTests.Tap(device, "Button: Save");
            // Single requires exactly one link, so the rejected equipment was never saved.
            var link = server.Data()["workOrders"].First(w => (long)w["ID"] == 1003)["EquipmentList"].Single();
            Assert.Equal(5001, (long)link["EquipmentId"]);
            Assert.Equal("RTU-1", (string)link["EquipmentName"]);
        }

        [Fact]
        public void SetVendor_SavesItOnTheServer_AndEmailingTheVendorHasTheServerSendIt()
        {
            using var server = ServerProcess.Start();
            using var device = AttachmentTests.OpenWorkOrder(server, "bob@acme.example", "Start");
            // A vendor picked and then cancelled is not saved.
            PMTests.Tap(device, "Label: Vendor", 1);
            PMTests.Tap(device, "Tap area: Vendor");
            PMTests.Tap(device, "Rapid Plumbing Co.");
            PMTests.Tap(device, "Label: Vendor", 1);
            PMTests.Tap(device, "Label: Vendor", 1);
            Assert.Contains("Label: No vendor", PMTests.Tap(device, "Label: Save"));
            // A VendorId of 0 confirms that the cancelled pick did not reach the server.
            Assert.Equal(0, (long)server.Data()["workOrders"].First(w => (long)w["ID"] == 1003)["VendorId"]);

            PMTests.Tap(device, "Label: Vendor", 1);
            PMTests.Tap(device, "Tap area: Vendor");
            PMTests.Tap(device, "Rapid Plumbing Co.");
            string screen = PMTests.Tap(device, "Label: Save");
            // After a real save, the vendor's phone number appears on the work order.
            Assert.Contains("Label: +1 5550801", screen);
            Assert.Equal(801, (long)server.Data()["workOrders"].First(w => (long)w["ID"] == 1003)["VendorId"]);

            // Tapping the vendor's address opens a mail form whose subject is built from the order
            // number and title.
            screen = PMTests.Tap(device, "dispatch@rapidplumbing.example");
            Assert.Contains("Entry: \"Work Order #1003 - No heat in B101\" (Subject)", screen);
            device.Do("type " + device.Item("(Notes)") + " Please come Monday.");
            Assert.Contains("== Work Order ==", PMTests.Tap(device, "Button: Send"));
            // Single shows that exactly one e-mail was recorded by the server, with the reply-to
            // set to the signed-in technician's address.
            var email = server.Data()["sentEmails"].Single();
            Assert.Equal("dispatch@rapidplumbing.example", (string)email["EmailToCommaSeparated"]);
            Assert.Equal("bob@acme.example", (string)email["ReplyToEmail"]);
            Assert.Equal("Please come Monday.", (string)email["Notes"]);
            Assert.Equal(1003, (long)email["WorkOrderId"]);
        }

        [Fact]
        public void CallerPhoneAndEmail_OpenTheDialerAfterConfirming_AndTheMailApp()
        {
            using var server = ServerProcess.Start();
            using var device = AttachmentTests.OpenWorkOrder(server, "bob@acme.example", "Start");
            // Calling asks for confirmation before the dialer opens.
            Assert.Contains("Do you want to call", PMTests.Tap(device, "Label: +1 5550199"));
            // The dialer link keeps only the digits, dropping the "+" and the space.
            Assert.Contains("android.intent.action.VIEW tel:15550199.", device.Do("answer yes"));
            device.Do("back");
            // The mail link is URL-encoded: spaces become '+' and the comma becomes %2C.
            Assert.Contains("android.intent.action.VIEW mailto:desk@acme.example?subject=No+heat+in+B101&body=Hello+Front%2C",
                PMTests.Tap(device, "Label: desk@acme.example"));
        }
    }
}
