/*
 * Describes a file attached to another record, found through ObjectType and ObjectId, with its
 * name, path, type, description, creation time and a Data string, and compares attachments by
 * value.
 */
using System;
using Xamarin.Forms;
using FacilityManager.Utils;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Attachment : talrarelBaseModel
    {
        public PointerTypeEnum ObjectType { get; set; }
        public long ObjectId { get; set; }
        public string FileName { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Desc { get; set; }
        public string FullFilePath { get; set; }
        public string AttachmentType { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Data is left out of the match; CreatedDate matches when both sides hold the same value
        /// or both are null, and the six other fields must be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (typeof(Attachment).IsAssignableFrom(obj.GetType()))
            {
                Attachment val = (Attachment)obj;
                return this.ObjectType == val.ObjectType
                    && this.ObjectId == val.ObjectId
                    && this.FileName == val.FileName
                    && (this.CreatedDate.HasValue && this.CreatedDate.Equals(val.CreatedDate)
                    || (!this.CreatedDate.HasValue && !val.CreatedDate.HasValue))
                    && this.Desc == val.Desc
                    && this.FullFilePath == val.FullFilePath
                    && this.AttachmentType == val.AttachmentType;
            }
            return false;
        }
    }
}
