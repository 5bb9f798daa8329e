/*
 * Covers how changes kept only on the device reach the server: Sync Work, Full Sync, an offline
 * attempt, sync logs, and the background download of a new work order. Each test reads the server
 * copy through WorkOrder before and after a sync, so a value that changes only after the sync
 * shows the device sent it then. Start1003 opens order 1003 from the list, and later edits on its
 * screen become the queued changes. The last test posts an order over HTTP as a separate client
 * and waits for the device's periodic check to pick it up.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FacilityManager.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    public class SyncTests
    {
        private static JToken WorkOrder(ServerProcess server, long id)
        {
            // Single throws if the ID is absent or repeated, so a changed fixture fails the test
            // at once.
            return server.Data()["workOrders"].Single(w => (long)w["ID"] == id);
        }

        /// <summary>
        /// Starts Bob's work order 1003 from the work order list (saved and sent at once).
        /// </summary>
        private static string Start1003(DeviceProcess device)
        {
            device.Do("tap " + device.Item("Button: View"));
            return device.Do("tap " + device.Item("Button: Start"));
        }

        [Fact]
        public void SyncWork_SendsTheChangesKeptOnTheDevice()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            Start1003(device);
            // The switch is the item right after its label, hence the +1.
            device.Do("pick " + (device.Item("Label: Tenant Responsible") + 1) + " on");
            device.Do("back");
            string screen = device.Do("back");
            Assert.Contains("Label: 1 change on this device", screen);
            // Still false on the server, because the switch change waits on the device.
            Assert.False((bool)WorkOrder(server, 1003)["TenantResponsible"]);
            device.Do("tap " + device.Item("Tap area: Sync Work"));
            // The sync finishes after the tap returns, so the screen is awaited instead.
            Assert.Contains("Label: No changes on this device", device.WaitFor("No changes on this device"));
            Assert.True((bool)WorkOrder(server, 1003)["TenantResponsible"]);

            // The menu's Full Sync sends them too.
            device.Do("tap " + device.Item("Button: View"));
            device.Do("tap " + device.Item("Button: Continue"));
            device.Do("pick " + (device.Item("Label: OK to Enter") + 1) + " off");
            device.Do("back");
            device.Do("back");
            // Full Sync returns the screen with no pending changes directly.
            Assert.Contains("Label: No changes on this device", device.Do("tap " + device.Item("Full Sync")));
            Assert.False((bool)WorkOrder(server, 1003)["OKToEnter"]);
        }

        [Fact]
        public void WorkDoneOffline_StaysOnTheDevice_UntilSyncWorkSendsIt()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            device.Do("network off");
            Start1003(device);
            // With the network off, even starting 1003 is kept on the device.
            device.Do("pick " + device.Item("Picker: Hours") + " 1.5");
            device.Do("tap " + device.Item("Button: Add"));
            device.Do("back");
            Assert.Contains("Label: 1 change on this device", device.Do("back"));
            // A sync tried offline finds no connection and offers Sync Work again.
            Assert.Contains("No Connection", device.Do("tap " + device.Item("Tap area: Sync Work")));
            // Dismissing the message leaves the one queued change in place.
            Assert.Contains("Tap area: Sync Work | 1 change on this device", device.Do("answer OK"));
            // Scheduled shows that the start was not sent while offline.
            Assert.Equal("Scheduled", (string)WorkOrder(server, 1003)["Status"]);
            device.Do("network on");
            device.Do("tap " + device.Item("Tap area: Sync Work"));
            Assert.Contains("Label: No changes on this device", device.WaitFor("No changes on this device"));
            // The 1.5 hours for employee 102 arrive only after the network is back.
            Assert.Equal(1.5, (double)WorkOrder(server, 1003)["Labors"].Single(l => (long)l["EmployeeId"] == 102)["Quantity"]);
        }

        [Fact]
        public void SyncLogs_ListWhatWasSent_OpenTheWork_AndCanBeDeleted()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            Start1003(device);
            device.Do("back");
            device.Do("back");
            string screen = device.Do("tap " + device.Item("View Sync Logs"));
            // The log line begins with a bracketed prefix, so only its closing "]: |" is matched.
            Assert.Contains("]: | Work order #1003 synced.", screen);
            // The log row opens the work order it refers to.
            screen = device.Do("tap " + device.Item("Row: <U+F00C>"));
            Assert.Contains("== Work Order ==", screen);
            Assert.Contains("Label: No heat in B101", screen);
            device.Do("back");
            device.Do("tap " + device.Item("Delete Logs"));
            screen = device.Do("answer yes");
            Assert.Contains("== Sync Logs ==", screen);
            // After the delete is confirmed, no rows remain.
            Assert.DoesNotContain("Row:", screen);
        }

        [Fact]
        public void AWorkOrderAddedForMeOnTheServer_IsDownloadedInTheBackground()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            // The dispatcher (Alice's sign-in) posts a work order with labor for Bob, as another client does.
            long id;
            // AllowAutoRedirect is off so that the authorize reply's Location header can be read
            // instead of followed.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var signIn = client.GetAsync(server.Url + "signin/authorize?login_hint=alice@acme.example").Result;
                // The token is the value of the first fragment parameter: a fragment of #t=abc&x=1
                // splits to "#t=abc", then to "abc".
                string token = signIn.Headers.Location.Fragment.Split('&')[0].Split('=')[1];
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // ID 0 marks a new order, and its labor line with EmployeeId 102 gives it to the
                // device's user.
                string wo = "{\"ID\":0,\"PropertyId\":1,\"BuildingId\":11,\"Category\":\"General\",\"Status\":\"Scheduled\",\"BriefDescription\":\"Door sticks\",\"Labors\":[{\"EmployeeId\":102}]}";
                var posted = client.PostAsync(server.Url + "facilitymanager/api/connect/workorders", new StringContent(wo, Encoding.UTF8, "application/json")).Result;
                // EnsureSuccessStatusCode throws on a failed post; the new ID is read from the
                // response body.
                id = (long)JObject.Parse(posted.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result)["ID"];
            }
            // The check runs once a minute.
            string screen = device.WaitFor("Label: Work Orders\n[15] Label: 2\n", 100);
            Assert.Contains("Label: Work Orders\n[15] Label: 2\n", screen);
            screen = device.Do("tap " + device.Item("Tap area: 1"));
            // The log line shows that the order came in by download under its server ID.
            Assert.Contains("]: | Work order #" + id + " downloaded.", screen);
        }
    }
}
