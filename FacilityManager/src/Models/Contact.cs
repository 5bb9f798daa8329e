/*
 * Holds one contact record stored through the SQLite mapping and shown in selectable lookup lists.
 * Id mirrors the inherited ID, the label properties are built from the name fields and the
 * inherited Description, and IsSelected is the only property that raises PropertyChanged. Filter
 * decides visibility by matching each search term against the lookup label, the email and the
 * phone number.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using FacilityManager.Utils;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using FacilityManager.Interfaces;
using System.Linq;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Models
{
    public class Contact : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        public long RecordId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public ContactTypeEnum ContactType { get; set; }
        public DateTime LastPulledDate { get; set; }

        #region Non-serialized properties

        /// <summary>
        /// Id only aliases the inherited ID and is ignored by SQLite, so reads and writes go
        /// straight to ID and no second key column is created.
        /// </summary>
        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return string.Format("{0} {1}", FirstName, LastName); } }

        /// <summary>
        /// Example: Description "Plumber", FirstName "Ann", LastName "Lee" gives "Plumber - Ann
        /// Lee"; an empty Description drops the prefix and gives "Ann Lee".
        /// </summary>
        [SQLite.Ignore]
        public string LookupLabel { get { return string.Format("{0}{1} {2}", (string.IsNullOrEmpty(Description) ? "" : Description + " - "), FirstName, LastName); } }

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
        /// Every term must match for the contact to show, and a term matches if it occurs, ignoring
        /// case, in the lookup label, the email or the phone number. Terms ["ann", "555"] keep a
        /// contact labelled "Ann Lee" with phone "555-1234", and a null or empty term list shows
        /// every contact.
        /// </summary>
        public bool Filter(List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
                return true;

            bool show = true;

            foreach (string term in searchTerms)
            {
                if ((string.IsNullOrEmpty(LookupLabel) || LookupLabel.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1) &&
                    (string.IsNullOrEmpty(Email) || Email.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1) &&
                    (string.IsNullOrEmpty(PhoneNumber) || PhoneNumber.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    show = false;
                }
            }

            return show;
        }
        #endregion Public methods
    }
}
