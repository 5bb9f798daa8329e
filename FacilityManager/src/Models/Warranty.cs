/*
 * Stored record that ties a warranty to one equipment row through EquipmentId. Both dates are
 * nullable, so a warranty with no start or end date stores null there.
 */
using System;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    /// <summary>
    /// Equipment warranty: valid dates, vendor and comment.
    /// </summary>
    public class Warranty : talrarelBaseModel
    {
        #region Serialized properties

        public long EquipmentId { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public string VendorName { get; set; }

        public string Comment { get; set; }

        #endregion Serialized properties
    }
}
