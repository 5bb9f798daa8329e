/*
 * Inspection template with recurrence and posting settings, assigned position and employee, and
 * inactive state; unlike the other models here it declares its own Id instead of deriving from
 * talrarelBaseModel.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Utils;
using Newtonsoft.Json;
using SQLite;

namespace FacilityManager.Models
{
    public class InspectionTemplate
    {
        public InspectionTemplate()
        {
        }

        public long Id { get; set; }
        public long PropertyId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyCode { get; set; }

        public string Name { get; set; }
        public string RecurrenceRule { get; set; }
        public int PostDaysPriorToDueDate { get; set; }
        public int PostMonthsPriorToDueDate { get; set; }
        public string Category { get; set; }

        public long PositionId { get; set; }
        public string PositionName { get; set; }

        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeCode { get; set; }

        public bool PostPerBuilding { get; set; }
        public bool IsInactive { get; set; }
        public bool TenantUnitOnCreation { get; set; }

        public DateTime? InactiveDate { get; set; }

        /// <summary>
        /// Ignore keeps the list out of the SQLite table; SignatureSetupJSON beside it is a string.
        /// </summary>
        [Ignore]
        public List<SignatureSetup> SignatureSetup { get; set; }
        [SkipProperty]
        public string SignatureSetupJSON { get; set; }
    }
}
