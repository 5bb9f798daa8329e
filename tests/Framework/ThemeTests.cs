/*
 * Checks that Theme.GetColor parses a plain hex colour exactly and reads a leading percentage as
 * the alpha, so "30%" gives an alpha of 0.3.
 */
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using Xunit;

namespace FacilityManager.Tests.Framework
{
    public class ThemeTests
    {
        [Fact]
        public void GetColor_ReadsHexAndPercentOpacity()
        {
            Support.Platform.Init();
            Assert.Equal(Color.FromHex("#1E88E5"), Theme.GetColor("#1E88E5"));
            Color faded = Theme.GetColor("30%#000000");
            Assert.Equal(0.3, faded.A, 2);
        }
    }
}
