/*
 * Holds a tenant, keyed to a property by id, for use in selectable lookup lists, together with
 * LeaseInfo rows that link the tenant to units with optional lease dates. Both labels return
 * LastName, Id aliases the inherited ID, and IsSelected is the only property that raises
 * PropertyChanged. Filter keeps the tenant only when every search term occurs in LastName,
 * ignoring case. LeaseInformation is ignored by SQLite, so leases are not saved with the tenant
 * row.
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
    public class Tenant : talrarelBaseModel, IFMLookup, INotifyPropertyChanged
    {
        #region Serialized properties
        public string LastName
        {
            get;
            set;
        }

        public long PropertyId
        {
            get;
            set;
        }
        #endregion

        #region Non-serialized properties

        [SQLite.Ignore]
        public List<LeaseInfo> LeaseInformation { get; set; }

        #endregion Non-serialized properties

        #region Non-serialized properties
        [SQLite.Ignore]
        public long Id { get { return ID; } set { ID = value; } }

        [SQLite.Ignore]
        public string PlaceholderLabel { get { return LastName; } }

        [SQLite.Ignore]
        public string LookupLabel { get { return LastName; } }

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
                // A null or empty LastName hides the tenant under any non-empty term list;
                // otherwise, one missing term is enough to hide it.
                if ((string.IsNullOrEmpty(LookupLabel) || LookupLabel.IndexOf(term, StringComparison.OrdinalIgnoreCase) == -1))
                {
                    show = false;
                }
            }

            return show;
        }
        #endregion Public methods
    }


    /// <summary>
    /// A separate row type that links TenantId to UnitId. Both lease dates are nullable, so either
    /// end of the lease may be unset.
    /// </summary>
    public class LeaseInfo : talrarelBaseModel
    {
        #region Serialized properties
        public long TenantId { get; set; }
        public long UnitId { get; set; }
        public DateTime? LeaseFromDate { get; set; }
        public DateTime? LeaseToDate { get; set; }
        #endregion
    }
    }
