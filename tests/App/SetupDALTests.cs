/*
 * Runs SetupDAL.PullSetup against a real server process and checks each setup table's count and
 * contents. The access token comes from the server's own sign-in redirect. Pulling twice shows
 * that a pull replaces the setup rows instead of adding to them. A token the server never issued
 * is refused with AuthenticationRequired, and the tables keep the earlier pull's rows.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FacilityManager.DAL;
using TALRAREL.Mobile.BaseApp;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class SetupDALTests
    {
        [Fact]
        public async Task PullSetup_RefillsTheSetupTablesFromTheServer_UnauthorizedLeavesThem()
        {
            Support.Platform.Init();
            // The app pulls setup from a page on screen; the busy indicator sits over it.
            Xamarin.Forms.Application.Current ??= new Xamarin.Forms.Application { MainPage = new Xamarin.Forms.ContentPage() };
            using var server = Support.ServerProcess.Start();
            // Redirects are turned off so that the sign-in response's Location header, which
            // carries the access token, can be read directly.
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var signIn = await client.GetAsync(server.Url + "signin/authorize?login_hint=bob@acme.example");
            // Takes the access_token query value up to the next & or the end of the URL.
            string token = Regex.Match(signIn.Headers.Location.ToString(), "access_token=([^&]+)").Groups[1].Value;
            string before = Environment.GetEnvironmentVariable("FM_SERVER_URL");
            Environment.SetEnvironmentVariable("FM_SERVER_URL", server.Url);
            talrarelSession.Access_Token = token;
            try
            {
                var dal = new SetupDAL();
                // The counts are checked after both passes. The same numbers on the second pass
                // mean the refill replaced the rows rather than duplicating them.
                for (int pull = 0; pull < 2; pull++)
                {
                    var result = await dal.PullSetup();
                    Assert.True(result.Success, result.ErrorMessage);
                    // After a successful pull the DAL reports that no new pull is needed.
                    Assert.False(dal.ShouldPullNewSetup());
                    Assert.Equal(2, dal.GetProperties().Count);
                    Assert.Equal("Springfield", dal.GetProperty(1).City);
                    Assert.Equal(3, dal.GetBuildings().Count);
                    Assert.Equal(5, dal.GetUnits().Count);
                    Assert.Equal(3, dal.GetTenants().Count);
                    Assert.Equal(3, dal.GetMemoTypes().Count);
                    Assert.Equal(8, dal.GetStatuses().Count);
                    // The first status's first reason is an empty string.
                    Assert.Equal("", dal.GetStatuses().First().Reasons[0]);
                    Assert.Equal(new[] { "Leak", "Drain", "Fixture" }, dal.GetCategories().Single(c => c.ID == 81).Subcategories);
                    // Equipment UDF setup comes in the same pull but is read through EquipmentDAL.
                    // It is sorted because only the set of names is asserted.
                    Assert.Equal(new[] { "EquipmentUDF1", "EquipmentUDF2" }, new EquipmentDAL().GetEquipmentUDFSetup().Select(u => u.UDFElement).OrderBy(e => e));
                }

                talrarelSession.Access_Token = "not issued";
                var refused = await dal.PullSetup();
                Assert.True(refused.AuthenticationRequired);
                Assert.False(refused.Success);
                // Still the two properties from the successful pulls.
                Assert.Equal(2, dal.GetProperties().Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FM_SERVER_URL", before);
                talrarelSession.Access_Token = null;
            }
        }
    }
}
