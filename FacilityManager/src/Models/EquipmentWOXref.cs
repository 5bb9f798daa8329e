/*
 * Link record joining an equipment item, with its name, parent and description, to a work order by
 * WorkOrderId.
 */
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class EquipmentWOXref : talrarelBaseModel
    {
        public long EquipmentId { get; set; }
        public string EquipmentName { get; set; }
        public long ParentEquipmentId { get; set; }
        public string ParentEquipmentName { get; set; }
        public string EquipmentDescription { get; set; }
        public long WorkOrderId { get; set; }
    }
}
