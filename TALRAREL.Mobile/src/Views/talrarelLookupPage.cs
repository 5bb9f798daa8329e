/*
 * Builds a lookup list panel that a host page shows through Content: a header with a title and a
 * Done control, a "Loading..." placeholder and a hidden list. The caller sets DataSource, Title,
 * IsMultiSelect and optionally SelectedItems, then calls RefreshValues. That call binds the list
 * on the main thread, hides the placeholder and pre-checks the given items. In single-select mode
 * picking an item closes the lookup through the owning page; in multi-select mode the Done icon or
 * label closes it, refusing when IsRequired is set and nothing is selected.
 */
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Although it derives from View, its visual tree lives in layoutContent, which Content
    /// returns; WidthRequest and HeightRequest forward to that stack.
    /// </summary>
    class talrarelLookupPage : View
	{
		talrarelStackLayout layoutContent;
		talrarelStackLayout layoutHeader;
		talrarelStackLayout loadingLayout;

		talrarelLabel labelTitle;
		talrarelLabel labelDone;
		talrarelListView listViewControl;
		talrarelIcon iconDone;

		/// <summary>
		/// Selects how the owning page is closed; when true, ContentPage must actually be a
		/// talrarelBaseContentPage3 or the casts throw.
		/// </summary>
		bool usesPage3 = false;
		/// <summary>
		/// Pending preselection written by the SelectedItems setter. Only RefreshValues reads it,
		/// so a value set after the last refresh has no effect until the next call.
		/// </summary>
		IEnumerable<ILookup> selectedItems;
		talrarelBaseContentPage ContentPage { get; set; }
		public string Title { get; set; }
		public View Content { 
			get {
				return layoutContent;
			}
		}
		public double WidthRequest { 
			get { return layoutContent.WidthRequest; }
			set { layoutContent.WidthRequest = value; }
		}
		public double HeightRequest
		{
			get { return layoutContent.HeightRequest; }
			set { layoutContent.HeightRequest = value; }
		}
		public bool IsRequired { get; set; }
		public bool IsMultiSelect { get; set; }
		/// <summary>
		/// The getter and setter use different stores. Reading returns the Data of the list's
		/// currently checked rows, or an empty list if the list does not exist yet. Writing only
		/// stores the preselection that RefreshValues applies.
		/// </summary>
		public IEnumerable<ILookup> SelectedItems
		{
			get
			{
				List<ILookup> selectedItems = new List<ILookup>();
				if (listViewControl != null)
				{
					foreach (talrarelListView.ListViewItem item in listViewControl.SelectedItems)
					{
						selectedItems.Add(item.Data);
					}
				}
				return selectedItems;

			}
			set { this.selectedItems = value; }
		}

		internal string AccessibilityID
		{
			get { return listViewControl.AccessibilityID; }
			set { listViewControl.AccessibilityID = value; }
		}

		/// <summary>
		/// Write-only from outside; RefreshValues hands it to the list as its item source.
		/// </summary>
		public List<ILookup> DataSource { private get; set; }
		public talrarelLookupPage(talrarelBaseContentPage ContentPage, 
							 string sortByHeaderCaption = "", 
							 string sortByDetailCaption = "", 
							 LookupSortBy sortBy = LookupSortBy.Default,
							 bool usesPage3 = false,
							 Color? backgroundColor = null)
		{
			this.ContentPage = ContentPage;
			this.usesPage3 = usesPage3;
			layoutContent = new talrarelStackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};

			// Background precedence: a color argument other than Color.Default wins, then the
			// theme's lookup list color, then the content page default color.
			if (backgroundColor.HasValue && backgroundColor.Value != Color.Default)
			{
				layoutContent.BackgroundColor = backgroundColor.Value;
			}
			else if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.BackgroundColor))
			{
				layoutContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.BackgroundColor);
			}
			else
			{
				layoutContent.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor);
			}

			layoutHeader = new talrarelStackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				IsVisible = true,
				HeightRequest = 50,
				Padding = new Thickness(5, 0, 5, 0)
			};

			if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the header is pushed down by the status bar height so it is not drawn
				// under the status bar.
				layoutHeader.Margin = new Thickness(0, talrarelConfigurations.StatusBarHeight, 0, 0);
			}

			layoutContent.Children.Add(layoutHeader);
			labelTitle = new talrarelLabel()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
				VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
			};
			labelTitle.LabelType = LabelTypes.PageSubTitle;
			layoutHeader.Children.Add(labelTitle);

			iconDone = new talrarelIcon("FontAwesome.otf")
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false,
				Icon = IconSet.md_Done,
				AccessibilityID = "acc_id_lookup_icon_done"
			};
			iconDone.IconClicked += IconDone_IconClicked;
			layoutHeader.Children.Add(iconDone);

			if (talrarelConfigurations.ApplyTheme)
			{
				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.BackgroundColor))
				{
					layoutHeader.BackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Title.BackgroundColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.TextColor))
				{
					labelTitle.TextColor = Theme.GetColor(Theme.talrarelStyle.LookupList.Title.TextColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconColor))
				{
					iconDone.IconColor = Theme.GetColor(Theme.talrarelStyle.LookupList.DoneButton.IconColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconBackgroundColor))
				{
					iconDone.IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.LookupList.DoneButton.IconBackgroundColor);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconSize))
				{
					// Parsed with Double.Parse, so a non-numeric theme value throws here.
					iconDone.IconSize = Double.Parse(Theme.talrarelStyle.LookupList.DoneButton.IconSize);
				}

				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.DoneButton.IconShape))
				{
					iconDone.IconShape = Util.GetShape(Theme.talrarelStyle.LookupList.DoneButton.IconShape);
				}

				// A ShowDoneIcon of "NO" in any letter case replaces the icon with a bold DONE
				// label; this happens only when ApplyTheme is on.
				if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.LookupList.Title.ShowDoneIcon) && Theme.talrarelStyle.LookupList.Title.ShowDoneIcon.ToUpper() == "NO")
				{
					iconDone.IsVisible = false;

					labelDone = new talrarelLabel()
					{
						Text = "DONE",
						VerticalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
						HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
						LabelType = LabelTypes.SmallText,
						FontAttributes = Xamarin.Forms.FontAttributes.Bold,
						IsVisible = false,
						AccessibilityID = "acc_id_lookup_lbl_done"
					};

					// Copies the icon color, so it picks up the themed icon color set above.
					labelDone.TextColor = iconDone.IconColor;

					// Since it's not an Icon, but simple a label, we need to handle the click event on this label so when the user clicks on "Done" the Lookup
					//        will simulate that the Done icon button was clicked
					var labelTapped = new TapGestureRecognizer();
					labelTapped.Tapped += IconDone_IconClicked;
					labelDone.GestureRecognizers.Add(labelTapped);

					layoutHeader.Children.Add(labelDone);
				}
			}
			loadingLayout = new talrarelStackLayout()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				IsVisible = true
			};
			var labelLoading = new talrarelLabel()
			{
				Text = "Loading...",
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
				LabelType = LabelTypes.PageSubTitle,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};
			loadingLayout.Children.Add(labelLoading);
			layoutContent.Children.Add(loadingLayout);


			// Stays hidden until RefreshValues runs, and the loading stack is shown in the
			// meantime.
			listViewControl = new talrarelListView(true)
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				SortByDetailCaption = sortByDetailCaption,
				SortByHeaderCaption = sortByHeaderCaption,
				SortBy = sortBy,
			};

			layoutContent.Children.Add(listViewControl);

			listViewControl.ItemSelected += (s, e) =>
			{
				// In multi-select mode a selection only toggles the row, and the lookup stays open
				// until Done is tapped.
				if (!IsMultiSelect)
				{
					//--- Regular Page
					if (!usesPage3)
					{
						ContentPage.HideMenu();
					}
					else
					{
						//--- This is talrarelPage3
						((talrarelBaseContentPage3)ContentPage).HideLookup();
					}
				}
			};
		}

		public void RefreshValues()
		{
			// The work is posted to the main thread, so the controls change after this method
			// returns, not during the call.
			Device.BeginInvokeOnMainThread(() =>
			{
				listViewControl.IsMultiSelect = IsMultiSelect;
				listViewControl.ItemSource = DataSource;
				listViewControl.IsVisible = true;

				loadingLayout.IsVisible = false;

				labelTitle.IsVisible = !string.IsNullOrWhiteSpace(Title) ? true : false;
				labelTitle.Text = Title;

				// labelDone exists only when the theme replaced the icon. Whichever Done control
				// is in use is shown only in multi-select mode, and the icon stays hidden when the
				// label is used.
				if (labelDone == null)
				{
					//--- If we have selected multiple items, then show the Done icon
					iconDone.IsVisible = IsMultiSelect;
				}
				else
				{
					labelDone.IsVisible = IsMultiSelect;
					iconDone.IsVisible = false;
				}
				// Each preselected item is wrapped in a new checked ListViewItem. With no
				// preselection the list receives an empty collection, which replaces any earlier
				// selection.
				ObservableCollection<talrarelListView.ListViewItem> preSelectedItems = new ObservableCollection<talrarelListView.ListViewItem>();
				if (selectedItems != null)
				{
					foreach (ILookup item in selectedItems)
					{
						talrarelListView.ListViewItem newItem = new talrarelListView.ListViewItem(item);
						newItem.IsChecked = true;
						preSelectedItems.Add(newItem);
					}
				}
				listViewControl.SelectedItems = preSelectedItems;
			});
		}

		void IconDone_IconClicked(object sender, EventArgs e)
		{
			// With IsRequired set and zero selected rows, a warning toast is shown through the
			// matching page type and the lookup stays open.
			if (IsRequired && listViewControl.SelectedItems.Count <= 0)
			{
				if (usesPage3)
				{
					((talrarelBaseContentPage3)this.ContentPage).DisplayToast("Select at least one item.", ToastType.Warning);
				}
				else
				{
					this.ContentPage.DisplayToast("Select at least one item.", ToastType.Warning);
				}
				return;
			}

			//--- Regular Page
			if (!usesPage3)
			{
				ContentPage.HideMenu();
			}

			//--- This is usesPage3
			else
			{
				((talrarelBaseContentPage3)ContentPage).HideLookup();
			}


		}
	}
}
