/*
 * Holds a property record with a name, a notebook string and an address, for use in selectable
 * lookup lists. The Address object is ignored by SQLite, so the flat Address1 to Country columns
 * carry it in the table. LookupLabel builds multi-line text from Name, Code and most address
 * parts, and Filter searches that text, so terms can match the name, the code or the address.
 * IsSelected is the only property that raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using FacilityManager.Utils;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using FacilityManager.Interfaces;
using SQLite;

namespace FacilityManager.Models
{
    public class Property : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        #region Serialized properties

        public string Name { get; set; }

        public string Notebook { get; set; }


        [Ignore]
        public Address Address { get; set; }

        // This is only for database. Have to flatten the address object above.
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }

        #endregion Serialized properties

        #region Non-serialized  properties   
        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return Name; } }

        /// <summary>
        /// The label is rebuilt on every read, and Address1 and Country never appear in it.
        /// Example: Name "Main", Code "M1", Address2 "Suite 4", Address3 "Floor 2", City
        /// "Springfield", State "IL" and ZipCode "62701" give "Main (M1)\nSuite 4, Floor
        /// 2\nSpringfield, IL, 62701".
        /// </summary>
        [SQLite.Ignore]
        public string LookupLabel
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(string.Format("{0} ({1})", Name, Code));


                // cont tracks whether the current line already has text, so that the next part on
                // that line is joined with a comma instead of starting a new line.
                bool cont = false;
                if (!string.IsNullOrWhiteSpace(Address2))
                {
                    sb.Append("\n" + Address2);
                    cont = true;
                }
                if (!string.IsNullOrWhiteSpace(Address3))
                {
                    // Address3 shares the Address2 line when Address2 was written, and otherwise
                    // starts its own line.
                    sb.Append((cont ? ", " : "\n") + Address3);
                }
                if (!string.IsNullOrWhiteSpace(Address4))
                {
                    sb.Append("\n" + Address4);
                }
                // A single line break opens the city line when any of City, State or ZipCode is
                // present. cont is reset so the first of them gets no leading comma; with only
                // State and ZipCode, the line reads "IL, 62701".
                if (!string.IsNullOrWhiteSpace(City) || !string.IsNullOrWhiteSpace(State) || !string.IsNullOrWhiteSpace(ZipCode))
                {
                    sb.Append("\n");
                    cont = false;
                }
                if (!string.IsNullOrWhiteSpace(City))
                {
                    sb.Append(City);
                    cont = true;
                }
                if (!string.IsNullOrWhiteSpace(State))
                {
                    sb.Append((cont ? ", " : "") + State);
                    cont = true;
                }
                if (!string.IsNullOrWhiteSpace(ZipCode))
                {
                    sb.Append((cont ? ", " : "") + ZipCode);
                }


                return sb.ToString();
            }
        }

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
        public bool Filter(List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
                return true;

            bool show = true;

            foreach (string term in searchTerms)
            {
                // LookupLabel always contains at least " ()", so the empty check never passes
                // here. Each term is matched with IndexOf against a freshly built label, and every
                // term must occur somewhere in it, ignoring case.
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
