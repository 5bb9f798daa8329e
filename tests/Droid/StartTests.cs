/*
 * Starts the app in a device process and checks that the sign-in screen shows a NEXT button. It
 * types into the Domain and Email fields, found by their labels, and checks that both values
 * appear. It then taps the info icon, and the App Info dialog must show the host's version name
 * and build code.
 */
using Android.Host;
using FacilityManager.Tests.Support;
using Xunit;

namespace FacilityManager.Tests.Droid
{
    public class StartTests
    {
        [Fact]
        public void MainActivity_ShowsSignIn_TakesTyping_AndInfoShowsThePackageVersion()
        {
            // Each Do call returns the screen text after its command, and the assertions search
            // that text.
            using var device = DeviceProcess.Start(null);
            Assert.Contains("Button: NEXT", device.Screen);
            device.Do("type " + device.Item("(Domain)") + " acme");
            string screen = device.Do("type " + device.Item("(Email)") + " bob@acme.example");
            Assert.Contains("\"acme\" (Domain)", screen);
            Assert.Contains("\"bob@acme.example\" (Email)", screen);
            // The info icon (Font Awesome's info circle).
            screen = device.Do("tap " + device.Item("<U+F05A>"));
            Assert.Contains("Dialog: App Info", screen);
            Assert.Contains("Version: " + AndroidHost.VersionName + " / Build: " + AndroidHost.VersionCode, screen);
        }
    }
}
