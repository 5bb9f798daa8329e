/*
 * Holds a unit record that points to its property, building and floor by id, for use in selectable
 * lookup lists. Both labels return the inherited Code, Id aliases the inherited ID, and IsSelected
 * is the only property that raises PropertyChanged. Filter keeps the unit only when every search
 * term occurs in Code, ignoring case.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Models;
using Newtonsoft.Json;
using FacilityManager.Utils;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using FacilityManager.Interfaces;

namespace FacilityManager.Models
{
    public class Unit : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        #region Serialized properties

        public long PropertyId { get; set; }

        public long BuildingId { get; set; }

        public long FloorId { get; set; }

        #endregion Serialized properties

        #region Non-serialized properties
        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return Code; } }

        [SQLite.Ignore]
        public string LookupLabel { get { return Code; } }

        private bool _isSelected;
        [SQLite.Ignore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Because of this guard, PropertyChanged fires only when the selection really
                // changes.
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
                // With Code "B-204", terms ["b-2", "04"] keep the unit and ["204", "A"] hide it; a
                // null Code hides it under any non-empty term list.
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
