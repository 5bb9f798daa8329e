using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Warranty : talrarelBaseModel
    {
    }
}
