/*
 * Shows a modal, searchable list of IFMLookup items and lets the user pick one or several of them.
 * The chosen result goes out through OnLookupAction, and then the page pops itself. Typing in the
 * search entry moves items that do not match from VMs into VMTrashCan and back again, so VMs holds
 * the items currently shown. OnAppearing records which items are selected so that Cancel can
 * restore them. OK and Cancel share the IsClosing flag so that a second tap does nothing while the
 * page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using FacilityManager.LocalizationResources;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using FacilityManager.Views;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Entry = Xamarin.Forms.Entry;
using ListView = Xamarin.Forms.ListView;

namespace FacilityManager.Pages
{
    public class LookupPage : TALRAREL.Mobile.Views.talrarelBaseContentPage
    {
        private talrarelMobileStyleSheet _talrarelStyle;

        /// <summary>
        /// The stylesheet is fetched from the theme on first use and cached; the constructor reads
        /// its Danger and Success colors for the two buttons.
        /// </summary>
        private talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null)
                {
                    _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                }
                return _talrarelStyle;
            }
        }

        Entry SearchEntry;
        public ListView _listView;
        bool IsMultiselect = false;
        /// <summary>
        /// VMs is the very list bound as ItemsSource and is edited in place by the filter, while
        /// VMTrashCan holds the items the current search hides.
        /// </summary>
        List<IFMLookup> VMs = new List<IFMLookup>();
        List<IFMLookup> VMTrashCan = new List<IFMLookup>();
        /// <summary>
        /// Rebuilt from the visible VMs on each appearance, so items hidden in VMTrashCan at that
        /// moment are not recorded.
        /// </summary>
        List<IFMLookup> OrigSelected = new List<IFMLookup>();
        /// <summary>
        /// Reset on each appearance so the page can be closed again after it is shown anew.
        /// </summary>
        bool IsClosing = false;

        /// <summary>
        /// Raised with VMs and false after OK or a single-select pick, and with null and true after
        /// Cancel.
        /// </summary>
        public EventHandler<LookupEventArgs> OnLookupAction;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsClosing = false;

            OrigSelected = new List<IFMLookup>();
            if (VMs != null)
            {
                foreach (var v in VMs)
                {
                    if (v.IsSelected)
                        OrigSelected.Add(v);
                }
            }

        }

        public LookupPage(IEnumerable<IFMLookup> itemSource, bool multiselect = false) : base(0L, "", "")
        {
            On<iOS>().SetUseSafeArea(true);

            IsMultiselect = multiselect;

            SearchEntry = new Entry()
            {
                Placeholder = Locale.search,
                FontSize = 16
            };
            SearchEntry.TextChanged += SearchEntry_TextChanged;

            // The item objects are shared with the caller, so changes to IsSelected are visible
            // outside, but filtering only reorders and trims this copy.
            VMs = itemSource.ToList();

            _listView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(LookupViewCell)),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                Margin = 0,
                ItemsSource = VMs
            };
            _listView.ItemSelected += ItemSelected;

            talrarelButton btnClose = new talrarelButton() { IsPrimary = true, Text = Locale.cancel, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger), TextColor = Color.White };
            btnClose.Clicked += CancelBtnClicked;

            talrarelButton btnOk = new talrarelButton() { IsPrimary = true, Text = Locale.ok, BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success), TextColor = Color.White };
            btnOk.Clicked += OKBtnClicked;

            // Two equal star columns: Cancel on the left in column 0 and OK on the right in column
            // 1.
            var grid1 = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Star}
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star},
                },
                Margin = new Thickness(40, 20),
                ColumnSpacing = 20,
                Children = {
                    { btnOk, 1, 0 },
                    { btnClose, 0, 0}
                }
            };

            talrarelStackLayout outerLayout = new talrarelStackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Children = { SearchEntry, _listView, grid1 }
            };
            Content = outerLayout;

        }

        private async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            var view = (IFMLookup)e.SelectedItem;
            if (view == null)
                return;

            // Clearing the selection lets the same row be tapped again; this raises ItemSelected
            // once more with null, which the check above ignores.
            listView.SelectedItem = null;

            if (IsMultiselect)
            {
                // In multiselect mode a tap only toggles the item, and the page stays open until
                // OK or Cancel.
                view.IsSelected = !view.IsSelected;
            }
            else
            {
                if (view.IsSelected)
                {
                    view.IsSelected = false;
                }
                else
                {
                    // Clear empties the search, which through SearchEntry_TextChanged returns
                    // hidden items to VMs, and then deselects them all, so only the tapped item is
                    // selected when VMs is reported.
                    Clear();
                    view.IsSelected = true;
                    OnLookupAction?.Invoke(this, new LookupEventArgs(VMs, false));
                    try
                    {
                        await Navigation.PopModalAsync();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Clear()
        {
            SearchEntry.Text = "";
            if (VMs != null)
            {
                foreach (var v in VMs)
                {
                    v.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Both loops run backwards so that RemoveAt does not shift indices not yet visited; items
        /// restored from VMTrashCan are appended to the end of VMs, so the list's original order is
        /// not kept.
        /// </summary>
        private void ApplyFilter(bool checkTrashcan = false)
        {

            // List<T> raises no change notifications, so ItemsSource is detached and set again to
            // make the ListView redraw after VMs changes.
            _listView.ItemsSource = null;
            // Lowercases the text and splits it on spaces, commas, tabs and newlines; consecutive
            // separators give empty entries, so "Pump, North" becomes ["pump", "", "north"], and
            // IFMLookup.Filter decides how these match.
            var searches = SearchEntry.Text.ToLower().Split(' ', ',', '\t', '\n').ToList();


            if (checkTrashcan)
            {
                for (int i = (VMTrashCan.Count - 1); i >= 0; i--)
                {
                    var item = VMTrashCan[i];

                    if (item.Filter(searches))
                    {
                        VMTrashCan.RemoveAt(i);
                        VMs.Add(item);
                    }
                }
            }
            else
            {
                for (int i = (VMs.Count - 1); i >= 0; i--)
                {
                    var item = VMs[i];

                    if (!item.Filter(searches))
                    {
                        VMs.RemoveAt(i);
                        VMTrashCan.Add(item);
                    }
                }
            }

            _listView.ItemsSource = VMs;
        }

        void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null value counts as empty, so the length comparison below never fails.
            var oldText = e.OldTextValue != null ? e.OldTextValue : "";
            var newText = e.NewTextValue != null ? e.NewTextValue : "";

            // When the text does not grow, it may have been replaced, so both VMTrashCan and the
            // visible VMs are rechecked; adding characters can only narrow the matches, so only
            // the visible VMs are checked. For example, "pump" to "pum" rechecks both lists, and
            // "pum" to "pump" rechecks shown ones.
            if (oldText.Length >= newText.Length)
            {
                // Restoring matching hidden items first and then pruning visible ones leaves VMs
                // holding exactly the items that match the new text.
                ApplyFilter(true);
                ApplyFilter();
            }
            else
            {
                ApplyFilter();
            }
        }

        private async void OKBtnClicked(object sender, EventArgs e)
        {
            if (IsClosing)
                return;
            // Set before the await so that a tap during the pop animation returns early.
            IsClosing = true;
            // Emptying the search brings items hidden by the filter back from VMTrashCan into
            // VMs before the list is reported.
            SearchEntry.Text = "";
            // The whole VMs list goes out, selected and unselected alike; GetSelectedItems gives
            // only the selected ones.
            OnLookupAction?.Invoke(this, new LookupEventArgs(VMs, false));
            await Navigation.PopModalAsync();
        }
        private async void CancelBtnClicked(object sender, EventArgs e)
        {
            if (IsClosing)
                return;
            IsClosing = true;
            // Deselects everything and then reselects the snapshot from OnAppearing, undoing any
            // toggles made while the page was open.
            Clear();
            if (OrigSelected != null)
            {
                foreach (var v in OrigSelected)
                {
                    v.IsSelected = true;
                }
            }
            OnLookupAction?.Invoke(this, new LookupEventArgs(null, true));
            await Navigation.PopModalAsync();
        }

        public List<IFMLookup> GetSelectedItems()
        {
            // Only visible items are checked, so a selected item hidden by the search is left out.
            return VMs.Where(v => v.IsSelected).ToList();
        }

        public void SetSelectedItems(List<long> IDs)
        {
            // An empty ID list returns early and leaves the current selection as it is rather than
            // clearing it.
            if( IDs.Count <= 0 || VMs.Count() <= 0 )
                return;

            for(var i = 0; i < VMs.Count; i ++)
            {
                // Each visible item is selected exactly when its Id is in IDs, so the others are
                // deselected; items in VMTrashCan are left untouched.
                VMs[i].IsSelected = IDs.Contains(VMs[i].Id);
            }
        }
    }
}
