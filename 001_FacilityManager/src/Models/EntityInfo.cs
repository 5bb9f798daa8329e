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
        /// Also compares the nested Address. A null Address on this side throws, and a null obj
        /// throws too.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (typeof(EntityInfo).IsAssignableFrom(obj.GetType()))
            {
                EntityInfo val = (EntityInfo)obj;
                return this.Description == val.Description
                        && this.Code == val.Code
                        && this.Address.Equals(val.Address);

            }
            return false;
        }
    }
}
