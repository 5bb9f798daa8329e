/*
 * Drives PM 3002 on the device from the workload screen to completion, then checks the stored PM
 * on the server. Tap is also used by other test classes: it looks up an item number by its text,
 * adds an offset, and returns the screen after the tap for assertions. The steps follow a set
 * order: task results, a note, an added task and labor hours come first, and the overall result
 * comes last, because Complete checks that result against the task results. The server data read
 * at the end must reflect every step taken on the device.
 */
using System.Linq;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    public class PMTests
    {
        /// <summary>
        /// Taps a tap item: the number of the first line with the text, moved by offset.
        /// </summary>
        internal static string Tap(DeviceProcess device, string text, int offset = 0)
        {
            // Item gives the number of the first item holding the text, so an offset of -1 or 2
            // taps a neighbour instead of the match itself.
            return device.Do("tap " + (device.Item(text) + offset));
        }

        [Fact]
        public void PerformPM_ResultsNoteTaskAndLabor_ThenCompletesByTheRules()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            SignInTests.SignIn(device, "bob@acme.example");
            device.WaitFor("== Workload ==");
            // The offset of 2 taps the item two numbers past the PM label, not the label.
            Tap(device, "Label: PM", 2);
            // PM 3002: Check burner flame, Test relief valve. Pass moves on; Fail stays.
            Assert.Contains("Label: Check burner flame", Tap(device, "Button: Start"));
            Assert.Contains("Label: Test relief valve", Tap(device, "Button: Pass"));
            Tap(device, "Button: Fail");
            // The failed task's note: the frame before the photo icon.
            Tap(device, "<U+F03E>", -1);
            device.Do("type " + device.Item("(Add a note)") + " Valve stuck");
            Tap(device, "Button: Save");
            Tap(device, "Add Task");
            device.Do("type " + device.Item("(Description)") + " Check flue draft");
            // The added task brings the total to three, while the position stays on the second
            // task.
            Assert.Contains("(2 of 3)", Tap(device, "Button: Save"));
            Assert.Contains("Labor Hours: 1", Tap(device, "Button: Add"));
            Tap(device, "<U+E5CC>");
            Assert.Contains("Label: Check flue draft", device.Screen);
            Tap(device, "Button: Corrected");
            Tap(device, "<U+E5CC>");
            // A failed task forbids an overall pass.
            Tap(device, "Button: Pass");
            Assert.Contains("The result cannot be Pass while a task has failed.", Tap(device, "Button: Complete"));
            // The error dialog has to be dismissed before the result can be switched to Fail.
            device.Do("answer OK");
            Tap(device, "Button: Fail");
            Assert.Contains("Dialog: Saved", Tap(device, "Button: Complete"));
            // The completed PM leaves the list, which then reports 0 of 0.
            Assert.Contains("Label: 0 of 0", device.Do("answer OK"));
            // Nothing is queued on the device, so every saved step was sent as it was made.
            Assert.Contains("No changes on this device", device.Do("back"));

            var pm = server.Data()["pms"].First(p => (long)p["ID"] == 3002);
            Assert.Equal("Completed", (string)pm["Status"]);
            Assert.Equal((int)ResultEnum.Fail, (int)pm["Result"]);
            Assert.Equal((int)DetailResultEnum.Pass, (int)pm["Details"].First(d => (long)d["ID"] == 30021)["Result"]);
            Assert.Equal((int)DetailResultEnum.Fail, (int)pm["Details"].First(d => (long)d["ID"] == 30022)["Result"]);
            Assert.Equal((int)DetailResultEnum.Corrected, (int)pm["Details"].First(d => (string)d["Description"] == "Check flue draft")["Result"]);
            var labor = pm["Labors"].Single();
            // 102 is the signed-in person's ID, so the one labor row belongs to them and holds the
            // single hour added above.
            Assert.Equal(102, (long)labor["PersonId"]);
            Assert.Equal(1.0, (double)labor["Hours"]);
            // EndsWith rather than Equal, since the stored note can hold text before the typed
            // words.
            Assert.EndsWith("Valve stuck", (string)pm["Details"].First(d => (long)d["ID"] == 30022)["Notes"]);
        }
    }
}
