/*
 * Saves work orders locally through WorkOrderDAL and checks ids, child links and dirty tracking. A
 * new order gets a negative id, and the next new order gets an id one lower. Its labor and
 * material rows also get negative ids and point at the order. Saving with false clears the
 * modified state on the order and its children, and saving one new child makes the order dirty
 * again. Finally both orders are fully deleted from the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FacilityManager.DAL;
using FacilityManager.Models;
using Xunit;

namespace FacilityManager.Tests.App
{
    public class WorkOrderDALTests
    {
        /// <summary>
        /// Ids of the orders GetDirtyWorkOrders reports, used for membership checks.
        /// </summary>
        private static List<long> DirtyIds(WorkOrderDAL dal)
        {
            return dal.GetDirtyWorkOrders().Select(w => w.ID).ToList();
        }

        [Fact]
        public async Task LocalSave_GivesNegativeIds_LinksChildren_AndTheOrderStaysDirtyUntilSavedClean()
        {
            Support.Platform.Init();
            var dal = new WorkOrderDAL();
            var wo = new WorkOrder
            {
                BriefDescription = "Leak under sink",
                Status = "Call",
                Labors = new List<Labor> { new Labor { EmployeeId = 7, ActualStartDateTime = DateTime.Now.AddHours(-1), ActualFinishDateTime = DateTime.Now } },
                Materials = new List<Material> { new Material { ItemDescription = "Washer" } }
            };
            var saved = await dal.SaveWorkOrder(wo);
            Assert.Null(saved.ErrorMessage);
            // The same instance comes back, with its new local id written into it.
            Assert.Same(wo, saved.Item);
            Assert.True(wo.ID < 0);
            var second = new WorkOrder { BriefDescription = "Door sticks", Status = "Call" };
            await dal.SaveWorkOrder(second);
            // Local ids count down: if wo got -5, second gets -6.
            Assert.Equal(wo.ID - 1, second.ID);

            try
            {
                var loaded = dal.GetWorkOrder(wo.ID);
                // Read back from the database, the locally saved order is still marked modified.
                Assert.True(loaded.IsModified);
                Assert.Equal("Leak under sink", loaded.BriefDescription);
                Assert.True(loaded.Labors.Single().ID < 0);
                Assert.Equal(wo.ID, loaded.Labors.Single().WorkOrderId);
                Assert.True(loaded.Materials.Single().ID < 0);
                Assert.Equal(wo.ID, loaded.Materials.Single().WorkOrderId);
                Assert.Contains(wo.ID, DirtyIds(dal));
                Assert.Contains(second.ID, DirtyIds(dal));

                // Saved clean (as after an upload), neither the order nor its children count as changes.
                Assert.Null((await dal.SaveWorkOrder(loaded, false)).ErrorMessage);
                Assert.DoesNotContain(wo.ID, DirtyIds(dal));
                // The clean save also cleared the flag on the order's labor row.
                Assert.False(dal.GetWorkOrder(wo.ID).Labors.Single().IsModified);

                // A changed child alone puts its order back among the changes.
                await dal.SaveMaterial(new Material { WorkOrderId = wo.ID, ItemDescription = "Tape" });
                Assert.Contains(wo.ID, DirtyIds(dal));
                // The new material sits beside the first, and both read back through the order.
                Assert.Equal(2, dal.GetWorkOrder(wo.ID).Materials.Count);
            }
            finally
            {
                // Runs even if an assertion fails, so these negative-id orders are removed from
                // the shared database.
                dal.FullDelete(wo.ID);
                dal.FullDelete(second.ID);
            }
        }
    }
}
