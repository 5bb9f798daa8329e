/*
 * Country lookup row, which adds only an address-type number to the base model.
 */
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class Country : talrarelBaseModel
    {
        public int AddrType { get; set; }
    }
}
