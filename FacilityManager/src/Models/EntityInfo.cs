using System;
using Xamarin.Forms;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class EntityInfo
    {
        public string Description { get; set; }
        public string Code { get; set; }
        public Address Address { get; set; }

        /// <summary>
        /// Also compares the nested Address. A null Address on either side is compared as null, and
        /// a null obj returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && typeof(EntityInfo).IsAssignableFrom(obj.GetType()))
            {
                EntityInfo val = (EntityInfo)obj;
                return this.Description == val.Description
                        && this.Code == val.Code
                        && object.Equals(this.Address, val.Address);

            }
            return false;
        }
    }
}
