/*
 * Describes a user's profile and permissions as nested objects: the profile lists Voyager
 * databases and roles, each role names its own databases and a Security block, and Security splits
 * access into page and element lists. PageAccess and ElementAccess derive from the shared base
 * model and expose id as an alias of accessId, so both names read and write the same value.
 */
using Xamarin.Forms;
using FacilityManager.Utils;
using System.Collections.Generic;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class UserProfile
    {
        public decimal Id { get; set; }
        public decimal CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Name { get; set; }
        public bool isAdmin { get; set; }
        public string MobilePhone { get; set; }
        public string ClientPIN { get; set; }
        public string ProfileImage { get; set; }
        public List<VoyagerDatabase> VoyagerDatabases { get; set; }
        public string Culture { get; set; }
        public List<Role> Roles { get; set; }
    }
    public class VoyagerDatabase
    {
        public string Name { get; set; }
    }
    public class Role
    {
        public string Name { get; set; }
        public List<VoyagerDatabase> Databases { get; set; }
        public Security Security { get; set; }
    }
    public class Security
    {
        public List<PageAccess> page { get; set; }
        public List<ElementAccess> element { get; set; }
    }
    public class PageAccess : talrarelBaseModel
    {
        /// <summary>
        /// Ignore keeps the alias out of the SQLite table, so only accessId is stored as a column
        /// while id still reads and writes it.
        /// </summary>
        [Ignore]
        public string id 
        {
            get
            {
                return accessId;
            }
            set
            {
                accessId = value;
            }
        }
        public string accessId { get; set; }
        public string access { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Not a SQLite column, so the nested items are not kept with the stored row.
        /// </summary>
        [Ignore]
        public List<PageAccessItem> accessItem { get; set; }
    }
    public class PageAccessItem
    {
        public string id { get; set; }
        public string access { get; set; }
    }
    public class ElementAccess : talrarelBaseModel
    {
        /// <summary>
        /// Same alias as in PageAccess, also kept out of the table.
        /// </summary>
        [Ignore]
        public string id
        {
            get
            {
                return accessId;
            }
            set
            {
                accessId = value;
            }
        }
        public string accessId { get; set; }
        public string access { get; set; }
        public string ProductName { get; set; }
    }
}
