/*
 * Maps a keyword to an action name at a given phase number.
 */
using System;

namespace TALRAREL.Mobile.Models
{
    public class AIKeywordIndex : talrarelBaseModel
    {
        public string Keyword { get; set; }
        public string Action { get; set; }
        public int Phase { get; set; }
    }
}
