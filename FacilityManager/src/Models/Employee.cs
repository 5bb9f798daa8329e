/*
 * Employee on the shared base model; FullName is its own value, not built from Name and LastName.
 */
using Xamarin.Forms;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Employee : talrarelBaseModel
    {
        public string Name { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
    }
}
