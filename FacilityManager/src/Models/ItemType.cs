using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using FacilityManager.Utils;
using System.Runtime.CompilerServices;

namespace FacilityManager.Models
{
    /// <summary>
    /// Only Price is added here; identity and text come from the base model.
    /// </summary>
    [Serializable]
    public class ItemType : talrarelBaseModel
    {
        #region Serialized properties
        public decimal Price { get; set; }
        #endregion Serialized properties
    }
    /// <summary>
    /// ItemTypes is not stored; SerializedItemTypes holds the list as a string for the database, so
    /// the two must be kept in step.
    /// </summary>
    public class ItemTypeGroupByProperty:talrarelBaseModel
    {
        #region Serialized properties
        public string Name { get; set; }
        [SQLite.Ignore]
        public List<ItemType> ItemTypes { get; set; }
        public string SerializedItemTypes { get; set; }
        #endregion Serialized properties
    }

    public class ItemTypeComparer : IEqualityComparer<ItemType>
    {
        /// <summary>
        /// Two item types match only when ID, Code and Description all match.
        /// </summary>
        public bool Equals(ItemType x, ItemType y)
        {

            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            //Check whether the ItemType' properties are equal.
            return x.ID == y.ID && x.Code == y.Code && x.Description == y.Description;
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(ItemType item)
        {
            //Check whether the object is null
            if (ReferenceEquals(item, null)) return 0;

            //Get hash code for the Code field if it is not null.
            var itemCodeHashCode = item.Code == null ? 0 : item.Code.GetHashCode();

            //Get hash code for the Description field if it is not null.
            var itemDescriptionHashCode = item.Description == null ? 0 : item.Description.GetHashCode();

            //Get hash code for the ID field.
            var itemIdHashCode = item.ID.GetHashCode();

            //Calculate the hash code for the object.
            return itemCodeHashCode | itemDescriptionHashCode | itemIdHashCode;
        }


    }
}
