/*
 * State lookup row that points to its country through CountryhMy.
 */
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class State : talrarelBaseModel
    {
		public long CountryhMy { get; set; }
	}
}
