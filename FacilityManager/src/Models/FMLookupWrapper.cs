/*
 * Adapts any base-model item to ILookup, keeping the item itself in Content.
 */
using FacilityManager.Interfaces;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class FMLookupWrapper<T> : ILookup where T : talrarelBaseModel
    {
        public long hMy { get; set; }
        public string LookupHeader { get; }
        public string LookupDetail { get; }
        public byte[] ImageInBytes { get; set; }
        public string Initials { get; set; }
        public T Content { get; set; }

        /// <summary>
        /// Header falls back to item.Description, and detail to the ID as text, when null or empty;
        /// ID 42 with no detail shows "42". Initials come from item.Code.
        /// </summary>
        public FMLookupWrapper(T item, string header = "", string detail = "")
        {
            hMy = item.ID;
            Initials = item.Code;
            LookupHeader = string.IsNullOrEmpty(header) ? item.Description : header;
            LookupDetail = string.IsNullOrEmpty(detail) ? item.ID.ToString() : detail;
            Content = item;
        }
    }
}
