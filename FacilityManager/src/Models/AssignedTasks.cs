/*
 * Bundles assigned work orders, inspections and planned maintenance into three lists, which stay
 * null until set, since the empty constructor assigns none.
 */
using Xamarin.Forms;
using FacilityManager.Utils;
using System.Collections.Generic;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class AssignedTasks
    {
        public List<WorkOrder> WorkOrders { get; set; }
        public List<Inspection> CommInspections { get; set; }
        public List<PM> PlannedMaintenance { get; set; }

        public AssignedTasks()
        {

        }
    }
}
