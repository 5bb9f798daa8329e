using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FacilityManager.DAL;
using FacilityManager.Models;
using TALRAREL.Mobile.Models;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class TeamDownloadDALTests
    {
        /// <summary>
        /// A team download (DeleteAll with actuallyAll false) keeps what was made on the device, and hours logged
        /// offline on a server PM or inspection keep the task they belong to, so the next sync can post them.
        /// </summary>
        [Fact]
        public async Task ATeamDownload_KeepsTheServerTasksThatHoursWereLoggedOnOffline()
        {
            Support.Platform.Init();
            var pmDAL = new PMDAL();
            var inspDAL = new InspectionDAL();
            pmDAL.InsertOrReplaceAll(new List<talrarelBaseModel> { new PM { ID = 3901, PropertyName = "Maple Court" }, new PM { ID = 3902 } });
            inspDAL.InsertOrReplaceAll(new List<talrarelBaseModel> { new Inspection { ID = 4901 }, new Inspection { ID = 4902 } });
            var pmLabor = (await pmDAL.SavePMLabor(new PMLabor { PMId = 3901, PersonId = 101, Hours = 2 }, false)).Item;
            var inspLabor = (await inspDAL.SaveInspectionLabor(new InspectionLabor { CommInspectionId = 4901, PersonId = 101, Hours = 1 }, false)).Item;
            Assert.True(pmLabor.ID < 0 && inspLabor.ID < 0);

            pmDAL.DeleteAll<PM>(false);
            inspDAL.DeleteAll<Inspection>(false);

            Assert.Equal("Maple Court", pmDAL.GetPM(3901).PropertyName);
            Assert.Contains(3901, pmDAL.GetDirtyPMs().Select(p => p.ID));
            Assert.NotNull(inspDAL.GetInspection(4901));
            Assert.Contains(4901, inspDAL.GetDirtyInspections().Select(i => i.ID));
            // Tasks with nothing made on the device go.
            Assert.False(pmDAL.HasPM(3902));
            Assert.False(inspDAL.HasInspection(4902));
            pmDAL.DeleteAll<PM>(true);
            inspDAL.DeleteAll<Inspection>(true);
        }
    }
}
