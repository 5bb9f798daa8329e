/*
 * Index row for an object type with up to two parent links. Each link has a type and both a
 * numeric and a string value.
 */
using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.Models
{
    public class AIIndex : talrarelBaseModel
    {
        public string ObjectType { get; set; }
        public string ParentType1 { get; set; }
        public long ParentValue1 { get; set; }
        public string ParentValueString1 { get; set; }
        public string ParentType2 { get; set; }
        public long ParentValue2 { get; set; }
        public string ParentValueString2 { get; set; }
    }
}
