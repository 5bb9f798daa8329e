/*
 * Labor entry tied to an inspection by CommInspectionId and exposed through ILaborVM. The
 * interface members are Ignore-marked aliases or fixed values over the stored columns, so each
 * value is saved once.
 */
using System;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class InspectionLabor : talrarelBaseModel, ILaborVM
    {
        public InspectionLabor()
        {
        }

        // ILabor Interface Properties and Methods
        /////////////////////////////////////////
        [Ignore]
        public long LaborId => base.ID;

        public long CommInspectionId { get; set; }

        /// <summary>
        /// The owning inspection's id; WorkType below is always CommInspection.
        /// </summary>
        [Ignore]
        public long WorkId => CommInspectionId;

        /// <summary>
        /// PropId, WorkDescription and Updated are Ignore-marked, so they live only in memory and
        /// are not saved.
        /// </summary>
        [Ignore]
        public long PropId { get; set; }

        [Ignore]
        public string WorkDescription { get; set; }

        [Ignore]
        public PointerTypeEnum WorkType => PointerTypeEnum.CommInspection;

        public long PersonId { get; set; }
        public string PersonName { get; set; }

        [Ignore]
        public long LaborAssignedToId => PersonId;

        public string RateDescription { get; set; }

        /// <summary>
        /// Write-only: a non-null skill stores its Name in RateDescription, which LaborSkillName
        /// reads back; null leaves it unchanged.
        /// </summary>
        [Ignore]
        public Skill LaborSkill
        {
            set
            {
                if (value != null)
                {
                    RateDescription = value.Name;
                }
            }
        }

        [Ignore]
        public string LaborSkillName => RateDescription;

        public double PayRate { get; set; }
        public double ChargeRate { get; set; }
        public double Hours { get; set; }

        /// <summary>
        /// LaborHours and the two labor date aliases read and write Hours, StartDateTime and
        /// FinishDateTime.
        /// </summary>
        [Ignore]
        public double LaborHours
        {
            get => Hours;
            set => Hours = value;
        }

        public DateTime? StartDateTime { get; set; }

        [Ignore]
        public DateTime? LaborStartDateTime
        {
            get => StartDateTime;
            set => StartDateTime = value;
        }
        public DateTime? FinishDateTime { get; set; }

        [Ignore]
        public DateTime? LaborFinishDateTime
        {
            get => FinishDateTime;
            set => FinishDateTime = value;
        }

        public bool IsDeleted { get; set; }

        [Ignore]
        public bool Updated { get; set; }
    }
}
