/*
 * Links a keywords string to an action data record through the ActionData key.
 */
namespace TALRAREL.Mobile.Models
{
    public class AIActionDataKeywords : talrarelBaseModel
    {
		public long ActionData { get; set; }
		public string Keywords { get; set; }
	}
}
