using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class TaskFilter : talrarelBaseModel
    {
    }
}
