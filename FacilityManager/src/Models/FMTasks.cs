/*
 * Container for task lists: work orders, inspections and planned maintenance, each with an
 * assigned, a team and an unassigned list.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class FMTasks
    {
        public List<WorkOrder> AssignedWorkOrders { get; set; }
        public List<WorkOrder> TeamWorkOrders { get; set; }
        public List<WorkOrder> UnassignedWorkOrders { get; set; }
        
        public List<Inspection> CommInspections { get; set; }

        public List<Inspection> TeamCommInspections { get; set; }
        public List<Inspection> UnassignedCommInspections { get; set; }

        public List<PM> PlannedMaintenance { get; set; }

        public List<PM> TeamPlannedMaintenance { get; set; }
        public List<PM> UnassignedPlannedMaintenance { get; set; }
  }
}
