/*
 * Drives work order screens on the device and checks the server copy after each step. OpenList and
 * Start1003 bring each test to the list or to order 1003, WorkOrder reads the server record, and
 * Before compares where two texts first appear on a screen. Some saves are visible on the server
 * at once, such as status, hours, material edits and technician notes. The description text and
 * the material deletion only reach the server after SyncFromList goes back to the list and taps
 * Sync Work, so those assertions come after that call.
 */
using System.Linq;
using System.Text.RegularExpressions;
using FacilityManager.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    /// <summary>
    /// Work order jobs, worked by Bob (one team): his 1003 is Scheduled, 1001/1002 are his team's,
    /// 1004/1005 nobody's.
    /// </summary>
    public class WorkOrderTests
    {
        private static string OpenList(DeviceProcess device)
        {
            SignInTests.SignIn(device, "bob@acme.example");
            device.WaitFor("== Workload ==");
            // Returns the list screen so that callers can assert on its rows.
            return device.Do("tap " + device.Item("Button: View"));
        }

        /// <summary>
        /// Starts Bob's 1003 from his list and gives the work order screen.
        /// </summary>
        private static string Start1003(DeviceProcess device)
        {
            OpenList(device);
            // The first Start button in the default own list belongs to 1003.
            return device.Do("tap " + device.Item("Button: Start"));
        }

        private static string Tap(DeviceProcess device, string text)
        {
            return device.Do("tap " + device.Item(text));
        }

        private static JObject WorkOrder(ServerProcess server, long id)
        {
            // The cast to JObject lets callers index fields and arrays directly.
            return (JObject)server.Data()["workOrders"].First(w => (long)w["ID"] == id);
        }

        private static bool Before(string screen, string first, string second)
        {
            // IndexOf returns -1 for a missing text, so a missing first text gives false, and a
            // missing second text also gives false because no index is below -1; first at 10 and
            // second at 40 gives true.
            return screen.IndexOf(first) >= 0 && screen.IndexOf(first) < screen.IndexOf(second);
        }

        /// <summary>
        /// Back to the list, and Sync Work there sends what was saved only on the device.
        /// </summary>
        private static void SyncFromList(DeviceProcess device)
        {
            // Sync Work is on the list, so the work order screen has to be left first.
            device.Do("back");
            Tap(device, "Sync Work");
        }

        [Fact]
        public void List_ShowsMineTeamAndUnassigned_SortsAndSearches()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            string screen = OpenList(device);
            Assert.Contains("| 1003 |", screen);
            // The default tab shows only the user's own orders, so team order 1001 is absent.
            Assert.DoesNotContain("| 1001 |", screen);
            screen = Tap(device, "Tap area: Team");
            Assert.True(Before(screen, "| 1001 |", "| 1002 |"));
            Assert.DoesNotContain("| 1003 |", screen);
            Tap(device, "<U+F0DC>");
            // Sorting by Status puts 1002 first, and the next icon tap turns the order back.
            screen = device.Do("pick " + device.Item("Sort By") + " Status");
            Assert.True(Before(screen, "| 1002 |", "| 1001 |"));
            screen = Tap(device, "<U+F161>");
            Assert.True(Before(screen, "| 1001 |", "| 1002 |"));
            Tap(device, "<U+F0DC>");
            Tap(device, "Tap area: Unassigned");
            Tap(device, "<U+F002>");
            // Search runs over the Unassigned tab, where only 1005 matches this word.
            screen = device.Do("type " + device.Item("(Search)") + " drain");
            Assert.Contains("| 1005 |", screen);
            Assert.DoesNotContain("| 1004 |", screen);
            // Another word of the same length searches afresh.
            screen = device.Do("type " + device.Item("(Search)") + " blind");
            Assert.Contains("| 1004 |", screen);
            Assert.DoesNotContain("| 1005 |", screen);
        }

        [Fact]
        public void Start_OpensTheWorkOrder_InProgressOnTheServer()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            string screen = Start1003(device);
            Assert.Contains("Label: Office is cold, thermostat shows 60F.", screen);
            Assert.Contains("Button: Complete", screen);
            // The start is sent at once, so the server shows In Progress without a sync.
            Assert.Equal("In Progress", (string)WorkOrder(server, 1003)["Status"]);
            // Back in the list, 1003 now offers Continue instead of Start.
            Assert.Contains("| Continue | 1003 |", device.Do("back"));
        }

        [Fact]
        public void PutOnHold_SavesStatusAndReason_AndReturnsToTheList()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            Tap(device, "Put On Hold");
            device.Do("pick " + device.Item("Select Reason") + " Waiting for parts");
            Assert.Contains("Dialog: Saved", Tap(device, "Button: Save"));
            string screen = device.Do("answer OK");
            // Saving returns to the list, where 1003 shows On Hold and Start again.
            Assert.Contains("Status | On Hold", screen);
            Assert.Contains("Button: Start", screen);
            var wo = WorkOrder(server, 1003);
            Assert.Equal("On Hold", (string)wo["Status"]);
            Assert.Equal("Waiting for parts", (string)wo["Reason"]);
        }

        [Fact]
        public void Complete_CompletesMyLabor_AndTheWorkOrderLeavesMyList()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            // With no hours logged a warning appears, and answering Complete goes ahead anyway.
            Assert.Contains("No hours have been logged", Tap(device, "Button: Complete"));
            string screen = device.Do("answer Complete");
            Assert.Contains("Label: 0 of 0", screen);
            var wo = WorkOrder(server, 1003);
            Assert.Equal("Work Completed", (string)wo["Status"]);
            // Only the labor row of employee 102 is marked complete.
            Assert.True((bool)wo["Labors"].Single(l => (long)l["EmployeeId"] == 102)["IsCompleted"]);
        }

        [Fact]
        public void PickUp_UnassignedWorkOrder_BecomesMine()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            OpenList(device);
            Tap(device, "Tap area: Unassigned");
            Assert.Contains("Button: Pick Up", Tap(device, "Button: View"));
            Assert.Contains("The work order was picked up.", Tap(device, "Button: Pick Up"));
            Assert.Contains("Button: Complete", device.Do("answer OK"));
            var wo = WorkOrder(server, 1004);
            // Picking up leaves the status as Scheduled and adds a labor row for employee 102.
            Assert.Equal("Scheduled", (string)wo["Status"]);
            Assert.Contains(wo["Labors"], l => (long)l["EmployeeId"] == 102);
        }

        [Fact]
        public void AddHours_RecordsLaborOnTheServer_AndLaborLoggedChangesItsDate()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            device.Do("pick " + device.Item("Picker: Hours") + " 1.5");
            Assert.Contains("Label: Labor Hours: 1.5", Tap(device, "Button: Add"));
            var labor = WorkOrder(server, 1003)["Labors"].Single(l => (long)l["EmployeeId"] == 102);
            Assert.Equal(1.5, (double)labor["Quantity"]);
            // Adding hours also sets a finish time, which the Labor Logged page then moves.
            Assert.NotNull((string)labor["ActualFinishDateTime"]);

            Assert.Contains("== Labor Logged ==", Tap(device, "View Labor"));
            System.DateTime day = System.DateTime.Today.AddDays(-2);
            // The date picker takes yyyy-MM-dd text; the day two days before today must become the
            // date part of the server's finish time.
            device.Do("pick " + device.Item("DatePicker:") + " " + day.ToString("yyyy-MM-dd"));
            Tap(device, "Button: Save");
            labor = WorkOrder(server, 1003)["Labors"].Single(l => (long)l["EmployeeId"] == 102);
            Assert.Equal(day, ((System.DateTime)labor["ActualFinishDateTime"]).Date);
        }

        [Fact]
        public void PunchClock_StopsAfterAMinute_AndRecordsTheHoursOnTheServer()
        {
            using var server = ServerProcess.Start();
            // Alice's role has the punch clock; her 1001 holds an empty labor of hers, which the first stop fills.
            using var device = AttachmentTests.OpenWorkOrder(server, "alice@acme.example", "Start");
            // This role has no Hours picker, so time comes from the punch clock.
            Assert.DoesNotContain("Picker: Hours", device.Screen);
            Assert.Contains("Label: Started:", Tap(device, "Button: Start"));
            // Stopping right away leaves the clock running, so each 61-second sleep takes a run
            // past one minute before Stop works.
            Assert.Contains("Button: Stop", Tap(device, "Button: Stop"));
            System.Threading.Thread.Sleep(61000);
            Assert.Contains("Button: Start", Tap(device, "Button: Stop"));
            Tap(device, "Button: Start");
            System.Threading.Thread.Sleep(61000);
            string screen = Tap(device, "Button: Stop");
            var labors = WorkOrder(server, 1001)["Labors"].ToList();
            // Two runs give exactly two labor rows, all for employee 101 and all with a finish
            // time.
            Assert.Equal(2, labors.Count);
            Assert.All(labors, l => Assert.Equal(101, (long)l["EmployeeId"]));
            Assert.All(labors, l => Assert.NotNull((string)l["ActualFinishDateTime"]));
            // The screen's Labor Hours must equal the sum of both rows' quantities, written with
            // the default double-to-string format.
            Assert.Contains("Label: Labor Hours: " + labors.Sum(l => (double)l["Quantity"]), screen);
        }

        [Fact]
        public void Material_IsAddedEditedAndDeleted()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            Tap(device, "Add Material");
            device.Do("pick " + device.Item("Select Item Type") + " Air filter");
            // The quantity entry starts at "0", and the price shown after saving comes from the
            // chosen item type.
            device.Do("type " + device.Item("Entry: \"0\"") + " 3");
            Assert.Contains("Air filter | Quantity | 3 | Price | $12.50", Tap(device, "Button: Save"));
            Tap(device, "Air filter");
            device.Do("type " + device.Item("Entry: \"3\"") + " 5");
            Assert.Contains("Air filter | Quantity | 5", Tap(device, "Button: Save"));
            var material = (JObject)WorkOrder(server, 1003)["Materials"].Single();
            // Quantity 5 is already on the server before any sync, under item type 51.
            Assert.Equal(51, (long)material["ItemTypeId"]);
            Assert.Equal(5, (double)material["Quantity"]);
            Assert.Equal(12.5m, (decimal)material["UnitPrice"]);
            Tap(device, "Air filter");
            Assert.Contains("delete this material", Tap(device, "Delete Material"));
            // The deletion shows on the device at once but reaches the server only through the
            // sync below.
            Assert.DoesNotContain("Air filter", device.Do("answer yes"));
            SyncFromList(device);
            Assert.Empty(WorkOrder(server, 1003)["Materials"]);
            // Reopening through Continue shows the order without the deleted material.
            Assert.DoesNotContain("Air filter", Tap(device, "Button: Continue"));
        }

        [Fact]
        public void Description_IsSavedAndSynced_TechnicianNoteIsUploaded()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            Tap(device, "Edit Description");
            device.Do("type " + device.Item("Editor:") + " Boiler pilot is out.");
            Assert.Contains("Label: Boiler pilot is out.", Tap(device, "Button: Save"));
            // The note entry has no text of its own, so it is found two lines below the icon
            // label, and the group captures its item number.
            var notes = Regex.Match(device.Screen, @"Label: <U\+F044>\n\[\d+\] Tap area: \(talrarelBadge\)\n\[(\d+)\] Tap area: \(ContentView\)");
            device.Do("tap " + notes.Groups[1].Value);
            device.Do("type " + device.Item("(Add a note)") + " Relit the pilot light.");
            Assert.Contains("== Work Order ==", Tap(device, "Button: Save"));
            // The note is sent on save, with a bracketed prefix before its text, while
            // ProblemDescription keeps its old value until the sync.
            Assert.EndsWith("]\nRelit the pilot light.", (string)WorkOrder(server, 1003)["TechnicianNotes"]);
            Assert.Equal("Office is cold, thermostat shows 60F.", (string)WorkOrder(server, 1003)["ProblemDescription"]);
            SyncFromList(device);
            Assert.Equal("Boiler pilot is out.", (string)WorkOrder(server, 1003)["ProblemDescription"]);
        }

        [Fact]
        public void TenantResponsibleAndUserDefinedFields_AreSavedAndSynced()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            // The first off switch is picked on, and the returned screen must show it on.
            Assert.Contains("Switch: on", device.Do("pick " + device.Item("Switch: off") + " on"));
            Tap(device, "Edit Info");
            // The empty entry and the (none) picker end up as user-defined fields 0 and 1 on the
            // server.
            device.Do("type " + device.Item("Entry: \"\"") + " 4711");
            device.Do("pick " + device.Item("Picker: (none)") + " Wear");
            Tap(device, "Button: Save");
            Assert.Contains("\"4711\"", Tap(device, "Edit Info"));
            // Leaving the info page first lets SyncFromList's back reach the list.
            device.Do("back");
            SyncFromList(device);
            var wo = WorkOrder(server, 1003);
            Assert.True((bool)wo["TenantResponsible"]);
            Assert.Equal("4711", (string)wo["UserDefinedFields"][0]);
            Assert.Equal("Wear", (string)wo["UserDefinedFields"][1]);
            Tap(device, "Button: Continue");
            // Reopening through Continue still shows the saved field value.
            Assert.Contains("\"4711\"", Tap(device, "Edit Info"));
        }

        [Fact]
        public void Memo_IsAdded_SyncedAndShownAfterReopening()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            Start1003(device);
            Tap(device, "Memos");
            Tap(device, "Add Memo");
            device.Do("pick " + device.Item("Select Memo Type") + " Parts order");
            device.Do("type " + device.Item("Editor:") + " Ordered a thermocouple.");
            Assert.Contains("| Parts order | Ordered a thermocouple.", Tap(device, "Button: Save"));
            device.Do("back");
            SyncFromList(device);
            Assert.Contains(WorkOrder(server, 1003)["Memos"], m => (string)m["Text"] == "Ordered a thermocouple.");
            Tap(device, "Button: Continue");
            // The memo is still listed after reopening from the list.
            Assert.Contains("| Parts order | Ordered a thermocouple.", Tap(device, "Memos"));
        }

        [Fact]
        public void AssignTo_ATeamMember_GivesThemTheWorkOrder()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "alice@acme.example");
            Tap(device, "Button: View");
            Tap(device, "Tap area: Unassigned");
            Assert.Contains("Label: 1004", Tap(device, "Button: View"));
            // Assign To offers the team members, and answering with one of them assigns the order.
            Assert.Contains("Button: Bob Brown", Tap(device, "Assign To"));
            string screen = device.Do("answer Bob Brown");
            Assert.Contains("== Work Order ==", screen);
            // The screen after assigning no longer lists 1004.
            Assert.DoesNotContain("| 1004 |", screen);
            var wo = WorkOrder(server, 1004);
            Assert.Equal("Scheduled", (string)wo["Status"]);
            // The assigned order keeps the Scheduled status and holds a single labor row, for
            // employee 102.
            Assert.Equal(102, (long)wo["Labors"].Single()["EmployeeId"]);
        }

        [Fact]
        public void AddNew_CreatesTheWorkOrderOnTheServer_AndOpensIt()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            OpenList(device);
            Tap(device, "Add New");
            Tap(device, "Select Property");
            Tap(device, "Maple Court");
            Tap(device, "Select Priority");
            Tap(device, "Row: Medium");
            Tap(device, "Select Category");
            Tap(device, "Row: Plumbing");
            device.Do("type " + device.Item("(Brief Description)") + " Toilet runs nonstop");
            // Adding saves the new order straight to the server.
            Assert.Contains("Dialog: Saved", Tap(device, "Button: Add Work Order"));
            string screen = device.Do("answer OK");
            var wo = (JObject)server.Data()["workOrders"].Single(w => (string)w["BriefDescription"] == "Toilet runs nonstop");
            // The chosen property is stored as PropertyId 1, along with the picked priority and
            // category.
            Assert.Equal(1L, (long)wo["PropertyId"]);
            Assert.Equal("Medium", (string)wo["Priority"]);
            Assert.Equal("Plumbing", (string)wo["Category"]);
            Assert.Contains("== Work Order ==", screen);
            // The opened order shows its server-assigned ID on a line of its own.
            Assert.Contains("Label: " + (long)wo["ID"] + "\n", screen);
        }
    }
}
