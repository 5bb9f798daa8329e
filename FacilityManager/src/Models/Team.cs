/*
 * Data models for a team, the employees in it and the properties it covers, each built on
 * talrarelBaseModel. The team's Categories list and its two link lists carry SQLite.Ignore, so
 * they stay out of its table and are null until assigned. The link rows are separate classes that
 * point back through TeamId.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Team : talrarelBaseModel
    {
        public Int64 PropertyId { get; set; }

        public string PropertyCode { get; set; }
        public string PropertyName { get; set; }

        public string Name { get; set; }

        [SQLite.Ignore]
        public List<string> Categories { get; set; }
        /// <summary>
        /// Only this string column goes into the table, not Categories, and nothing here keeps the
        /// two in step.
        /// </summary>
        public string SerializedCategories { get; set; }

        [SQLite.Ignore]
        public List<TeamEmployeeXref> Employees { get; set; }
        [SQLite.Ignore]
        public List<TeamPropertyXref> Properties { get; set; }

    }

    public class TeamEmployeeXref : talrarelBaseModel
    {
        public Int64 TeamId { get; set; }
        public string TeamName { get; set; }

        public Int64 EmployeeId { get; set; }
        public string EmployeeName { get; set; }
    }

    public class TeamPropertyXref : talrarelBaseModel
    {
        public Int64 TeamId { get; set; }
        public string TeamName { get; set; }

        public Int64 PropertyId { get; set; }
        public string PropertyCode { get; set; }
        public string PropertyName { get; set; }
    }
}
