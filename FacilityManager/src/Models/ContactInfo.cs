/*
 * Carries one person's contact details, keyed by PersonId with a code, name, email and two phone
 * numbers, as plain properties.
 */
using Xamarin.Forms;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class ContactInfo
    {
        public long PersonId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber1 { get; set; }
        public string PhoneNumber2 { get; set; }
    }
}
