/*
 * Stored action record holding an action name and its icon.
 */
using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class AIActionMaster : talrarelBaseModel
    {
        public string Action { get; set; }
        public string Icon { get; set; }
    }
}
