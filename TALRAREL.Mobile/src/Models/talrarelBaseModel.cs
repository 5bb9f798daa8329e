using System;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using SQLite;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Base model.
    /// </summary>
    public abstract class talrarelBaseModel
    {
        /// <summary>
        /// This is COMPULSORY! Make sure that each model is indexed on ID.
        /// This is set in SQLite so it is not populated from the service.
        /// </summary>
        /// <value>The ID.</value>
        [AutoIncrement, PrimaryKey]
        public long ID { get; set; }

        /// <summary>
        /// This signifies is the data has been posted locally only or has been posted to the web service too.
        /// </summary>
        /// <value><c>true</c> if has local changes; otherwise, <c>false</c>.</value>
        public bool HasLocalChanges { get; set; }

        /// <summary>
        /// This is the base key for any data.
        /// This is a series of numbers which for each table, where
        /// the first 2 digits denote the key field and the last 10 digits
        /// are the unique key.For example, Buildings are denoted by 
        /// 7100000000000002. This every other sub key is derived from the base key.
        /// </summary>
        /// <value>The h my.</value>
        public long hMy { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Code.
        /// </summary>
        /// <value>The code.</value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the modification time stamp. It will be helpful to know the date stamp on client device
        /// when last time data got modified.
        /// </summary>
        /// <value>The modified on.</value>
        public DateTime ModifiedOn { get; set; }

        /// <summary>
        /// Gets or sets the server time stamp. It will be helpful to know the time stamp on server 
        /// when last time data got modified. This will be get updated only when a respective 
        /// entity is updated on device.
        /// </summary>
        /// <value>The server time stamp.</value>
        public DateTime ServerTimeStamp { get; set; }

        /// <summary>
        /// Indicates whether this instance is modified.
        /// </summary>
        /// <value><c>true</c> if this instance is modified; otherwise, <c>false</c>.</value>
        public bool IsModified { get; set; }
    }
}
