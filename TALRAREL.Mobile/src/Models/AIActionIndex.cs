/*
 * Pairs an object type string with an action name.
 */
namespace TALRAREL.Mobile.Models
{
    public class AIActionIndex : talrarelBaseModel
    {
        public string OType { get; set; }
        public string AIAction { get; set; }
    }
}
