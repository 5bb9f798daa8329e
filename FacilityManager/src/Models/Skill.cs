/*
 * Holds a skill with a name, pay and bill amounts and a default flag; the per-property links sit
 * in the Properties list, which SQLite ignores.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Skill : talrarelBaseModel
    {
        #region Serialized properties

        public string Name { get; set; }

        public double PayAmount { get; set; }

        public double BillAmount { get; set; }

        public bool IsDefault { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties

        [SQLite.Ignore]
        public List<SkillPropertyXref> Properties { get; set; }

        /// <summary>
        /// Code is appended in brackets only when it is not blank: "Electrician" with Code "EL"
        /// gives "Electrician (EL)", and with a blank Code just "Electrician".
        /// </summary>
        [SQLite.Ignore]
        public string LookupLabel { get { return $"{Name}{(string.IsNullOrWhiteSpace(Code) ? "" : " (" + Code + ")")}"; } }

        #endregion Non-serialized properties

    }
}
