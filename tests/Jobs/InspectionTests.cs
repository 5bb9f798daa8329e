/*
 * Drives inspections through the device against a stub server. One test performs an in-progress
 * inspection task by task, checking the rule that a failed task needs a note, then adds labor and
 * completes it; the other creates inspections from a template for chosen buildings. Each ends by
 * reading the server's data to confirm results, notes, labor and assignments.
 */
using System.Linq;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using Xunit;
using static FacilityManager.Tests.Jobs.PMTests;

namespace FacilityManager.Tests.Jobs
{
    public class InspectionTests
    {
        [Fact]
        public void PerformInspection_NotesResultsAndLabor_SaveKeepsTheRules_ThenCompletes()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            // Carol has no team; her inspection 4004 (roof) is in progress and needs no signature.
            SignInTests.SignIn(device, "carol@acme.example");
            device.WaitFor("== Workload ==");
            Tap(device, "Label: Inspections", 2);
            // Continue opens the inspection at its first task.
            Assert.Contains("Label: Drains clear", Tap(device, "Button: Continue"));
            Tap(device, "<U+F044>");
            device.Do("type " + device.Item("(Add a note)") + " Ladder at north side");
            Tap(device, "Button: Save");
            // N/A moves on; Fail stays, and a failed task without a note can't be saved.
            Tap(device, "Label: Membrane intact");
            // N/A records the result and moves on to the next task.
            Assert.Contains("Label: Drains clear", Tap(device, "Button: N/A"));
            Tap(device, "Button: Fail");
            // Task 2 has Fail and no note, so saving is refused with the task number.
            Assert.Contains("Task 2 failed and requires a note.", Tap(device, "Button: Save"));
            device.Do("answer OK");
            // Passing task 2 replaces its earlier Fail and moves on to the last task.
            Assert.Contains("Label: Generator exhaust clear", Tap(device, "Button: Pass"));
            // Passing the last task leads to the overall result.
            Assert.Contains("Overall Pass/Fail", Tap(device, "Button: Pass"));
            Assert.Contains("Labor Hours: 1", Tap(device, "Button: Add"));
            Tap(device, "Button: Pass");
            // Completing saves the inspection; after the dialog the list is empty, since the only
            // open inspection is done.
            Assert.Contains("Dialog: Saved", Tap(device, "Button: Complete"));
            Assert.Contains("Label: 0 of 0", device.Do("answer OK"));

            var inspection = server.Data()["inspections"].First(i => (long)i["ID"] == 4004);
            Assert.Equal("Completed", (string)inspection["Status"]);
            Assert.Equal((int)ResultEnum.Pass, (int)inspection["Result"]);
            // Details come back in task order: N/A, then Pass for the task that had failed, then
            // Pass.
            Assert.Equal(new[] { DetailResultEnum.NA, DetailResultEnum.Pass, DetailResultEnum.Pass }, inspection["Details"].Select(d => (DetailResultEnum)(int)d["Result"]));
            // EndsWith allows for text placed before the typed note in TechnicianNotes.
            Assert.EndsWith("Ladder at north side", (string)inspection["TechnicianNotes"]);
            var labor = inspection["Labors"].Single();
            Assert.Equal(103, (long)labor["PersonId"]);
            // One labor line of 1.0 hour, from the single Add above.
            Assert.Equal(1.0, (double)labor["Hours"]);
        }

        [Fact]
        public void AddNew_CreatesAnInspectionPerChosenBuilding_AssignedToMe()
        {
            using var server = ServerProcess.Start();
            using var device = LandingTests.Landing(server, "bob@acme.example");
            Tap(device, "Label: Inspections", 2);
            Tap(device, "Add New");
            Tap(device, "Tap area: Select Property");
            Tap(device, "Maple Court");
            device.Do("pick " + device.Item("Select Inspection Template") + " Monthly safety walk");
            // Each switch follows its label, hence plus one.
            device.Do("pick " + (device.Item("Label: Assign to me") + 1) + " on");
            // The building switches come before their labels, hence minus one.
            device.Do("pick " + (device.Item("MC-A @ Maple Court") - 1) + " on");
            device.Do("pick " + (device.Item("MC-B @ Maple Court") - 1) + " on");
            Assert.Contains("Saved", Tap(device, "Button: Save"));
            string screen = device.Do("answer OK");

            // Assign to me sets the employee to the signed-in user, id 102 here, so this finds
            // exactly the newly created inspections.
            var created = server.Data()["inspections"].Where(i => (string)i["CommInspectionTemplateName"] == "Monthly safety walk" && (long)i["EmployeeAssignedId"] == 102).ToList();
            // One inspection per chosen building, for buildings 11 and 12.
            Assert.Equal(new long[] { 11, 12 }, created.Select(i => (long)i["BuildingId"]).OrderBy(b => b));
            // Each new inspection copies the template's three tasks.
            Assert.All(created, i => Assert.Equal(3, i["Details"].Count()));
            Assert.All(created, i => Assert.Contains("| " + (long)i["ID"] + " | Monthly safety walk |", screen));
        }
    }
}
