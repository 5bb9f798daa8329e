/*
 * Row for one step of an action: its sequence number, the question asked, the expected answer,
 * whether it is required, and its target column and condition.
 */
using System;
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class AIActionData : talrarelBaseModel
    {
        public int Sequence { get; set; }
        public string Action { get; set; }
        public string Question { get; set; }
        public string ExpectedAnswer { get; set; }
        public bool IsRequired { get; set; }
        public string ColumnName { get; set; }
        public string Condition { get; set; }
    }
}
