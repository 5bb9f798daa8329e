/*
 * Holds one signature record with its data, signature type, signing date, signer name and pointer
 * type, and defines value equality over its descriptive fields.
 */
using FacilityManager.Utils;
using Newtonsoft.Json;
using System;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class Signature : talrarelBaseModel
    {
        #region Serialized properties

        public long RecordId { get; set; }

        [SkipProperty]
        public string SignatureData { get; set; }

        public SignatureTypeEnum SignatureType { get; set; }

        public DateTime SignedDate { get; set; }

        public string SignerName{ get; set; }

        public PointerTypeEnum Type { get; set; }

        #endregion Serialized properties

        #region Overrides

        /// <summary>
        /// Two signatures are equal when obj is a Signature, or a subclass of it, with the same
        /// RecordId, SignatureType, SignedDate, SignerName and Type. SignatureData and the
        /// inherited ID are not compared, so two signatures that differ only in SignatureData count
        /// as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && typeof(Signature).IsAssignableFrom(obj.GetType()))
            {
                var newSignature = (Signature)obj;

                return RecordId == newSignature.RecordId &&
                       SignatureType == newSignature.SignatureType &&
                       SignedDate == newSignature.SignedDate &&
                       SignerName == newSignature.SignerName &&
                       Type == newSignature.Type;
            }

            return false;
        }
        #endregion Overrides
    }
}
