/*
 * Equipment type used as a lookup item: Name serves as both labels, IsSelected notifies on change,
 * and Filter matches search terms against Name and Description.
 */
using System;
using System.ComponentModel;
using SQLite;
using TALRAREL.Mobile.Models;

namespace FacilityManager.Models
{
    public class EquipmentType : talrarelBaseModel, Interfaces.IFMLookup
    {
        public EquipmentType()
        {
        }

        /// <summary>
        /// Wraps the base ID; Ignore keeps it from being stored twice.
        /// </summary>
        [Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [Ignore]
        public string PlaceholderLabel => Name;

        [Ignore]
        public string LookupLabel => Name;

        public string Name { get; set; }

        private bool _isSelected;

        [Ignore]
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

        /// <summary>
        /// Same rule as Equipment.Filter but over Name and Description only: every term must appear
        /// in one of them, ignoring case; null or no terms return true.
        /// </summary>
        public bool Filter(System.Collections.Generic.List<string> searchTerms)
        {
            if (searchTerms == null || searchTerms.Count < 1)
            {
                return true;
            }

            var allMatch = true;
            foreach (var term in searchTerms)
            {
                if ((string.IsNullOrEmpty(this.LookupLabel) || LookupLabel?.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1) 
                    && (string.IsNullOrEmpty(this.Description) || Description?.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    allMatch = false;
                }
            }
            return allMatch;
        }
    }
}
