/*
 * Holds a vendor record for use in selectable lookup lists. The ContactInfo and Address objects
 * are ignored by SQLite, so the flat address, email and phone columns carry their data in the
 * table. Both labels return Name, Id aliases the inherited ID, and IsSelected is the only property
 * that raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using FacilityManager.Utils;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using FacilityManager.Interfaces;
using SQLite;

namespace FacilityManager.Models
{
    public class Vendor : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        #region Serialized properties

        public string Name { get; set; }

        /// <summary>
        /// Not stored by SQLite, so this object is not filled when the row is read back from the
        /// table.
        /// </summary>
        [Ignore]
        public ContactInfo Contact { get; set; }

        [Ignore]
        public Address Address { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime LastPulledDate { get; set; }

        // Flattened Address and Contact objects
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string PhoneNumber1 { get; set; }
        public string PhoneNumber2 { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties
        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return Name; } }

        [SQLite.Ignore]
        public string LookupLabel { get { return Name; } }

        private bool _isSelected;
        [SQLite.Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion Non-serialized properties

        #region Public methods
        /// <summary>
        /// Only Name is searched: unlike Contact, the email, phone and address columns never match.
        /// Every term must occur in Name, ignoring case, and a null or empty term list shows the
        /// vendor.
        /// </summary>
        public bool Filter(List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
                return true;

            bool show = true;

            foreach (string term in searchTerms)
            {
                if ((string.IsNullOrEmpty(LookupLabel) || LookupLabel.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    show = false;
                }
            }

            return show;
        }
        #endregion Public methods
    }
}
