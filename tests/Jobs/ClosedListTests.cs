/*
 * Signs in and walks through the closed-item search pages for work orders, PMs and inspections,
 * checking their filters and that an opened item is read-only. OpenClosed waits for Workload
 * before tapping a card, so every section must first return there; the three back presses after
 * each section do that.
 */
using FacilityManager.Tests.Support;
using Xunit;
using static FacilityManager.Tests.Jobs.PMTests;

namespace FacilityManager.Tests.Jobs
{
    public class ClosedListTests
    {
        /// <summary>
        /// From Workload, the card's dashboard, then its "View Closed ..." page.
        /// </summary>
        private static void OpenClosed(DeviceProcess device, string card, string closed)
        {
            // Waiting first makes sure the card labels exist before Tap looks them up.
            device.WaitFor("== Workload ==");
            Tap(device, "Label: " + card, 2);
            Tap(device, closed);
        }

        [Fact]
        public void ClosedLists_FindWorkOrdersPMsAndInspections_AndOpenThemReadOnly()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            SignInTests.SignIn(device, "bob@acme.example");

            // Work orders of the last 30 days, canceled only: 1007, not the completed 1006.
            OpenClosed(device, "Work Orders", "View Closed Work Orders");
            device.Do("type " + device.Item("(Work Order #)") + " 9999");
            // An unknown number gives an error toast rather than an empty list.
            Assert.Contains("Toast: <U+F071> | Error | Work Order #9999 not found.", Tap(device, "Button: Search"));
            // Typing nothing empties the number field, so the next search is not limited to 9999.
            device.Do("type " + device.Item("(Work Order #)"));
            device.Do("pick " + device.Item("Picker: Created") + " Last 30 days");
            // The switch follows its label, hence the index plus one; turning it off leaves
            // completed 1006 out.
            device.Do("pick " + (device.Item("Include completed") + 1) + " off");
            string screen = Tap(device, "Button: Search");
            Assert.Contains("Created Last 30 days, including canceled", screen);
            Assert.Contains("| 1007 | Outlet cover missing |", screen);
            Assert.DoesNotContain("| 1006 |", screen);
            // Viewing a closed work order offers Reopen instead of editing.
            Assert.Contains("Button: Reopen", Tap(device, "Button: View"));
            // Three backs return through the result, the search page and the dashboard to
            // Workload, which OpenClosed waits for.
            device.Do("back");
            device.Do("back");
            device.Do("back");

            // A PM by its number, opened read-only.
            OpenClosed(device, "PM", "View Closed PMs");
            device.Do("type " + device.Item("(PM #)") + " 3006");
            Assert.Contains("| 3006 | RTU-1 |", Tap(device, "Button: Search"));
            screen = Tap(device, "Button: View");
            Assert.Contains("PM #3006", screen);
            // The Fail button is disabled because closed PMs open read-only.
            Assert.Contains("Button: Fail (disabled)", screen);
            device.Do("back");
            device.Do("back");
            device.Do("back");

            OpenClosed(device, "Inspections", "View Closed Inspections");
            device.Do("pick " + device.Item("Picker: Created") + " Last 30 days");
            screen = Tap(device, "Button: Search");
            // With only the Created filter set, exactly one closed inspection matches.
            Assert.Contains("Label: 1 of 1", screen);
            Assert.Contains("| 4006 | Monthly safety walk |", screen);
        }
    }
}
