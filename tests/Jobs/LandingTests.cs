/*
 * Checks the Workload page's menu features end to end, each test on its own stub server: labor and
 * material reviews, contact lookup, setup download, log out, push notifications, the version
 * dialog and the property notebook. Landing is the shared entry point that other test classes also
 * call: it signs in and, for the account that belongs to a team, picks the team before waiting for
 * Workload. Tap finds an item by its text and returns the screen after tapping it. Some tests
 * change server data through its stub endpoint or read it back with server.Data().
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    /// <summary>
    /// The Workload page's menu: labor and material reviews, contacts, setup, log out, and the
    /// property notebook and app version.
    /// </summary>
    public class LandingTests
    {
        /// <summary>
        /// Signs in and lands on Workload; Alice works as the North Team.
        /// </summary>
        internal static DeviceProcess Landing(ServerProcess server, string email)
        {
            var device = DeviceProcess.Start(server);
            SignInTests.SignIn(device, email);
            // Only this account is asked to choose a team after signing in; the others go straight
            // to Workload.
            if (email.StartsWith("alice"))
            {
                device.WaitFor("== Teams ==");
                device.Do("tap " + device.Item("North Team"));
            }
            // Waiting here means every caller gets a device already on Workload.
            device.WaitFor("== Workload ==");
            return device;
        }

        private static string Tap(DeviceProcess device, string text)
        {
            // Item turns visible text into the index that the tap command expects.
            return device.Do("tap " + device.Item(text));
        }

        [Fact]
        public void ReviewLabor_GroupsMyHoursByDay_AndALinkOpensTheWork()
        {
            using var server = ServerProcess.Start();
            using var device = Landing(server, "alice@acme.example");
            Tap(device, "Review Labor");
            Tap(device, "<U+F002>");
            string screen = Tap(device, "<U+F0FE>");
            // Alice: 1.5 h on 1002 yesterday, 0.5 h on 1006 two days ago, 2 h on PM 3006 three days ago.
            Assert.Matches(@"Label: Total Hours\n\[\d+\] Label: 4\n", screen);
            Assert.Contains("Row: WO #1002 | Lights flicker in hallway | 1.5 | (Electrician)", screen);
            Assert.Contains("Row: WO #1006 | * | Replace ceiling tile | 0.5 | (Technician)", screen);
            Assert.Contains("Row: PM #3006 | * | RTU-1 | 2 | (Technician)", screen);
            // A day's header folds that day only.
            screen = Tap(device, "Total Hours: | 0.5 |");
            Assert.DoesNotContain("Row: WO #1006", screen);
            Assert.Contains("Row: PM #3006", screen);
            // A row's label links to its work order, showing its description.
            screen = Tap(device, "Label: WO #1002");
            Assert.Contains("== Work Order ==", screen);
            Assert.Contains("Label: Hallway lights on floor 2 flicker.", screen);
        }

        [Fact]
        public void APushMessage_ShowsANotification_AndTappingItBringsTheAppBack()
        {
            using var server = ServerProcess.Start();
            using var device = Landing(server, "bob@acme.example");
            // The push carries a title and text separated by "|" plus a work order id, and appears
            // as a notification.
            Assert.Contains("Notification: Leak | Water in B101", device.Do("push Leak|Water in B101 WorkOrderId=1003"));
            string screen = Tap(device, "Notification: Leak");
            Assert.Contains("== Workload ==", screen);
            // Tapping the notification brings the app back to Workload and clears it.
            Assert.DoesNotContain("Notification:", screen);
        }

        [Fact]
        public void ReviewMaterials_ShowsTheWeeksMaterials_FilteredByItemType()
        {
            using var server = ServerProcess.Start();
            using var device = Landing(server, "alice@acme.example");
            Tap(device, "Review Materials");
            Tap(device, "Button: Search");
            string screen = Tap(device, "<U+F01A>");
            // The week's only material line is four bulbs, so the total is 4.
            Assert.Matches(@"Label: Total Quantity\n\[\d+\] Label: 4\n", screen);
            Assert.Contains("Row: WO #1002 | LED bulb | x 4.00 | @ $4.25", screen);
            // Changing the item type filters at once, without a new search, so the total drops to
            // 0.
            screen = device.Do("pick " + device.Item("Select Item Type") + " Air filter");
            Assert.Matches(@"Label: Total Quantity\n\[\d+\] Label: 0\n", screen);
            Assert.DoesNotContain("Row: WO #1002", screen);
            // A From date picked without a new search leaves the searched week in place.
            device.Do("pick " + device.Item("DatePicker:") + " " + DateTime.Today.AddDays(-14).ToString("M/d/yyyy", CultureInfo.InvariantCulture));
            screen = device.Do("pick " + device.Item("Select Item Type") + " LED bulb");
            // Switching back to the bulbs shows 4 again, so the earlier search's week is still the
            // one in use.
            Assert.Matches(@"Label: Total Quantity\n\[\d+\] Label: 4\n", screen);
        }

        [Fact]
        public void LookUpContacts_ForALease_ShowsItsContacts()
        {
            using var server = ServerProcess.Start();
            using var device = Landing(server, "bob@acme.example");
            Tap(device, "Look Up Contacts");
            Tap(device, "Select Property");
            Tap(device, "Maple Court");
            device.Do("pick " + device.Item("Select Contact Type") + " Lease");
            // The lease list is limited to the chosen property's tenants.
            string screen = Tap(device, "Select Lease");
            // Maple Court's tenants only.
            Assert.Contains("Row: Cedar Law", screen);
            Assert.DoesNotContain("Delta Dental", screen);
            Tap(device, "Bluebird Cafe");
            // The search returns the chosen lease's contacts only.
            screen = Tap(device, "Button: Search");
            Assert.Contains("Row: Bluebird Cafe - Bella Bird | <U+F095> | +1 5550701 | <U+F0E0> | bella@bluebird.example", screen);
            Assert.DoesNotContain("Paula", screen);
        }

        [Fact]
        public void DownloadSetup_BringsTheServersNewProperty()
        {
            using var server = ServerProcess.Start();
            using var device = Landing(server, "bob@acme.example");
            using (var client = new HttpClient())
            {
                var row = "{\"ID\":3,\"Code\":\"pine\",\"Name\":\"Pine Yard\",\"Description\":\"Pine Yard\",\"Address\":{\"City\":\"Springfield\"}}";
                // Adds a property on the server through the stub endpoint, outside the app.
                client.PostAsync(server.Url + "stub/setup/PropertyList", new StringContent(row, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            }
            Tap(device, "Look Up Contacts");
            // The device does not list the new property until it downloads setup again.
            Assert.DoesNotContain("Pine Yard", Tap(device, "Select Property"));
            Tap(device, "Button: Cancel");
            device.Do("back");
            Tap(device, "Download Setup");
            Tap(device, "Look Up Contacts");
            Assert.Contains("Row: Pine Yard (pine)", Tap(device, "Select Property"));
        }

        [Fact]
        public void LogOut_MarksMeUnavailable_AndTheNextStartAsksToSignIn()
        {
            using var server = ServerProcess.Start();
            string appDirectory;
            using (var device = Landing(server, "bob@acme.example"))
            {
                // Kept so the second process below starts with this run's stored app data.
                appDirectory = device.AppDirectory;
                Assert.Contains("Are you sure you want to log out?", Tap(device, "Log Out"));
                string screen = device.Do("answer yes");
                // Logging out returns to sign-in with the e-mail still filled in.
                Assert.Contains("\"bob@acme.example\" (Email)", screen);
                Assert.Contains("Button: NEXT", screen);
                var status = server.Data()["mobileStatuses"].Single(s => (long)s["PersonId"] == 102);
                // Logging out also tells the server the user, person 102, is unavailable.
                Assert.Equal((int)MobileStatusEnum.Unavailable, (int)status["Status"]);
                // Quitting ends the app before its directory is reused.
                device.Do("quit");
            }
            using (var device = DeviceProcess.Start(server, appDirectory))
            {
                // With the same app data, the next start still asks to sign in, so the logout
                // persisted.
                Assert.Contains("Button: NEXT", device.Screen);
            }
        }

        [Fact]
        public void AppVersion_AndThePropertyNotebook_Show()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            // The version dialog is reachable before signing in.
            Assert.Contains("Version: 1.0 / Build: 1", Tap(device, "<U+F05A>"));
            device.Do("answer OK");
            SignInTests.SignIn(device, "bob@acme.example");
            device.WaitFor("== Workload ==");
            Tap(device, "Button: View");
            string screen = Tap(device, "Label: <U+E865>");
            Assert.Contains("== Property Notebook ==", screen);
            // The notebook shows the property's notes as HTML in a web view.
            Assert.Contains("WebView: (html) Maple Court Keys at the front desk. Roof access by ladder in building MC-B.", screen);
        }
    }
}
