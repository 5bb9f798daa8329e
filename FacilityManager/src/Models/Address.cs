/*
 * Holds a postal address as eight string fields and gives it value equality, so two separately
 * built addresses with the same text compare equal.
 */
using Xamarin.Forms;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Address
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Matches when obj is an Address or a subclass and all eight fields are equal by ordinal
        /// string ==; two nulls match, but null and empty do not.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (typeof(Address).IsAssignableFrom(obj.GetType()))
            {
                var val = (Address)obj;
                return this.Address1 == val.Address1
                    && this.Address2 == val.Address2
                    && this.Address3 == val.Address3
                    && this.Address4 == val.Address4
                    && this.City == val.City
                    && this.State == val.State
                    && this.ZipCode == val.ZipCode
                    && this.Country == val.Country;

            }
            return false;
        }

        public Address()
        {

        }
    }
}
