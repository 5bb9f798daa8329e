/*
 * Records one vendor's quoted cost, scheduled completion and status for a work order, linked
 * through WorkOrderId and VendorId. Its status is typed by VendorProposalStatusEnum, and none of
 * its properties carry an Ignore attribute.
 */
using System;

using TALRAREL.Mobile.Models;
using FacilityManager.Utils;
using Xamarin.Essentials;
using SQLite;

namespace FacilityManager.Models
{
    public class VendorProposal : talrarelBaseModel
    {
        public Int64 VendorId { get; set; }
        public string VendorName { get; set; }
        public Int64 WorkOrderId { get; set; }
        public Decimal Cost { get; set; }
        public DateTime? ScheduledCompletionDate { get; set; }
        public FacilityManager.Utils.VendorProposalStatusEnum Status { get; set; }
        public bool IsDirectAssignment { get; set; }
        public bool Unassign { get; set; }

        // Parameterless constructor needed for deserialization
        public VendorProposal() { }
    }
}
