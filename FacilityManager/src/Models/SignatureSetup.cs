/*
 * Describes a signature slot by its Label, its SignatureTypeEnum and an IsMandatory flag, all
 * stored as plain columns with no logic.
 */
using FacilityManager.Utils;
using System;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class SignatureSetup : talrarelBaseModel
    {

        #region Serialized properties

        public bool IsMandatory { get; set; }

        public string Label { get; set; }

        public SignatureTypeEnum Type { get; set; }

        #endregion Serialized properties
    }
}
