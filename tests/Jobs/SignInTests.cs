/*
 * Checks sign-in and the workload counts shown after it. SignIn fills the domain and email fields,
 * taps NEXT and returns the resulting screen; other test classes reuse it. Counts pulls a card's
 * three numbers out of the screen text with one regular expression and joins them as
 * mine/team/unassigned. The first test runs three device sessions that share one app directory, so
 * the later sessions start from the sign-in saved by the first, and the last one starts after the
 * server is disposed.
 */
using System.Linq;
using System.Text.RegularExpressions;
using FacilityManager.Tests.Support;
using FacilityManager.Utils;
using Xunit;

namespace FacilityManager.Tests.Jobs
{
    public class SignInTests
    {
        /// <summary>
        /// Types the company and the e-mail on the sign-in screen and taps NEXT.
        /// </summary>
        internal static string SignIn(DeviceProcess device, string email)
        {
            device.Do("type " + device.Item("(Domain)") + " acme");
            device.Do("type " + device.Item("(Email)") + " " + email);
            // The screen is returned right after NEXT, so a sign-in error can be asserted
            // directly; on success the workload appears later, which is why callers then use
            // WaitFor.
            return device.Do("tap " + device.Item("NEXT"));
        }

        /// <summary>
        /// A workload card's counts as "mine/team/unassigned".
        /// </summary>
        private static string Counts(string screen, string card)
        {
            // The . in .* does not match a newline, so each .* stays within one line: the card
            // label, its own count on the next line, one skipped line, then lines ending in Team:
            // n and Unassigned: n.
            var m = Regex.Match(screen, "Label: " + card + "\n.*Label: (\\d+)\n.*\n.*Team: (\\d+)\n.*Unassigned: (\\d+)");
            // For a card whose captures are 1, 2 and 2 the result is "1/2/2"; if nothing matches,
            // the groups are empty and the result is "//", so a changed layout fails as a mismatch
            // rather than an exception.
            return m.Groups[1].Value + "/" + m.Groups[2].Value + "/" + m.Groups[3].Value;
        }

        [Fact]
        public void SignIn_ShowsTheEmployeesWorkload_AndLaterStartsSignInByThemselves_OfflineToo()
        {
            using var server = ServerProcess.Start();
            string appDirectory;
            using (var device = DeviceProcess.Start(server))
            {
                // The directory is kept so that the later sessions reuse the saved sign-in.
                appDirectory = device.AppDirectory;
                SignIn(device, "bob@acme.example");
                string screen = device.WaitFor("== Workload ==");
                // Bob: 1003 his, 1001/1002 Alice's in his team, 1004/1005 nobody's; PM 3002/3001/3003; inspections 4002/4001/4003.
                Assert.Equal("1/2/2", Counts(screen, "Work Orders"));
                Assert.Equal("1/1/1", Counts(screen, "PM"));
                Assert.Equal("1/1/1", Counts(screen, "Inspections"));
                var data = server.Data();
                // Sign-in also writes an Available status for person 102 and stores a non-empty
                // token under the account's user name.
                Assert.Contains(data["mobileStatuses"], s => (long)s["PersonId"] == 102 && (int)s["Status"] == (int)MobileStatusEnum.Available);
                Assert.Contains(data["firebaseTokens"], t => (string)t["MultitenantUserName"] == "bob@acme.example" && !string.IsNullOrEmpty((string)t["Token"]));
            }
            // No SignIn call here, so the workload must appear from the saved session alone.
            using (var device = DeviceProcess.Start(server, appDirectory))
            {
                string screen = device.WaitFor("== Workload ==");
                Assert.Equal("1/2/2", Counts(screen, "Work Orders"));
                // The network is switched off before this session ends, so the next start begins
                // offline.
                device.Do("network off");
            }
            // The phone stays offline, and the server is away: the saved session signs in.
            server.Dispose();
            // With the server gone, these counts can only come from data saved on the device.
            using (var device = DeviceProcess.Start(server, appDirectory))
                Assert.Equal("1/2/2", Counts(device.WaitFor("== Workload =="), "Work Orders"));
        }

        [Fact]
        public void SignIn_WithTwoTeams_ShowsTheTeamsFirst_ThenTheChosenTeamsWorkload()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            SignIn(device, "alice@acme.example");
            // An account in two teams gets the Teams screen before any workload.
            Assert.Contains("[2] Row: South Team", device.WaitFor("== Teams =="));
            device.Do("tap " + device.Item("South Team"));
            string screen = device.WaitFor("== Workload ==");
            // South Team: 2001 hers, 2004 nobody's; PM 3005 and inspection 4005 nobody's.
            Assert.Equal("1/0/1", Counts(screen, "Work Orders"));
            Assert.Equal("0/0/1", Counts(screen, "PM"));
            Assert.Equal("0/0/1", Counts(screen, "Inspections"));
        }

        [Fact]
        public void SignIn_WithAnUnknownEmail_ShowsTheServersMessage_AndStaysOnSignIn()
        {
            using var server = ServerProcess.Start();
            using var device = DeviceProcess.Start(server);
            string screen = SignIn(device, "zed@acme.example");
            Assert.Contains("No account was found for zed@acme.example.", screen);
            screen = device.Do("answer OK");
            Assert.Contains("Button: NEXT", screen);
            Assert.Contains("\"zed@acme.example\" (Email)", screen);
            // A failed sign-in writes no mobile status.
            Assert.Empty(server.Data()["mobileStatuses"]);
        }
    }
}
