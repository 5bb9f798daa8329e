/*
 * Provides an observable, named group for grouped list views whose visible contents can be
 * collapsed and expanded. Bindings see the collection itself, while OriginalItems keeps the full
 * item set. SetExpanded either copies OriginalItems into the collection or empties it, then
 * records the new state in Expanded. Expanded has a private setter, so only the constructors and
 * SetExpanded change it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FacilityManager.Models
{
    public class ListGrouping<T> : ObservableCollection<T>
    {
        #region Public properties

        public string GroupName { get; set; }
        public string ShortName { get; set; }

        public string Subtitle { get; set; }
        public bool ShowSeparator { get; set; }

        public bool Expanded { get; private set; }

        public List<T> OriginalItems { get; set; }

        #endregion Public properties

        #region Constructors

        public ListGrouping() : base()
        {
            GroupName = "";
            ShortName = "";
            Subtitle = "";
            ShowSeparator = true;
            Expanded = false;
            OriginalItems = new List<T>();
        }

        public ListGrouping(string groupName, string shortName = "", string subtitle = "", bool showSeparator = true, bool expanded = false) : base()
        {
            GroupName = groupName;
            ShortName = shortName;
            Subtitle = subtitle;
            ShowSeparator = showSeparator;
            // Passing expanded as true only sets the flag; no items are added, so the group still
            // starts empty.
            Expanded = expanded;
            OriginalItems = new List<T>();
        }

        #endregion Constructors

        #region Public methods

        public void SetExpanded(bool expanded)
        {
            // When the state already matches the request, or OriginalItems is null or empty,
            // nothing happens, and the Expanded flag does not change either. Example: with three
            // original items, SetExpanded(true) adds all three, and SetExpanded(false) then
            // removes indices 2, 1 and 0.
            if (Expanded != expanded && OriginalItems != null && OriginalItems.Count > 0)
            {
                if (expanded)
                {
                    foreach(var item in OriginalItems)
                    {
                        base.Add(item);
                    }
                }
                else
                {
                    // Items are removed from the last index down, one at a time. Each removal
                    // raises its own Remove notification, and every visible item is cleared,
                    // including any that were added outside OriginalItems.
                    for(int i = Count - 1; i >= 0; i--)
                    {
                        RemoveAt(i);
                    }
                }
                Expanded = expanded;
            }            
        }

        #endregion Public methods
    }
}
