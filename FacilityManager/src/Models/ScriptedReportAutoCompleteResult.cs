/*
 * Holds one autocomplete result for a scripted report, with up to three text labels, for use in
 * selectable lookup lists. PlaceholderLabel is the first label, and LookupLabel stacks the labels
 * on separate lines. Filter keeps the result only when every search term occurs in that stacked
 * text, ignoring case. IsSelected is the only property that raises PropertyChanged.
 */
using FacilityManager.Interfaces;
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;
using System.ComponentModel;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class ScriptedReportAutoCompleteResult : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    { 
        #region Serialized properties

        public string label { get; set; }

        public string label2 { get; set; }

        public string label3 { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties

        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return label; } }

        /// <summary>
        /// label and label2 are always joined by a line break, and label3 adds a second break only
        /// when it is not null. Example: "Pump", "Room 3" and null give "Pump\nRoom 3", while an
        /// empty label3 leaves a trailing break.
        /// </summary>
        [SQLite.Ignore]
        public string LookupLabel { get { return label + "\n" + label2 + (label3 == null ? "" : "\n" + label3); } }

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
                // LookupLabel always holds at least one line break, so the empty check never
                // passes here.
                if ((string.IsNullOrEmpty(LookupLabel) || LookupLabel.IndexOf(term, System.StringComparison.OrdinalIgnoreCase) == -1))
                {
                    show = false;
                }
            }

            return show;
        }

        #endregion Public methods
    }
}
