/*
 * Shows the memos of one work order as a bordered table: a fixed header row, then one tappable row
 * per memo that is not flagged deleted. The work order is loaded once, lazily, through WOId, and
 * every later step reads and edits that same cached instance. Rows are never built directly:
 * adding to or removing from MemosList raises OnCollectionChanged, which creates or drops the
 * matching row view. Adding a memo or tapping a row opens NewMemoPage, whose MemoSaved event comes
 * back to HandleMemoSaved. That handler updates both the work order's memo list and MemosList, so
 * the rows follow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using static TALRAREL.Mobile.Utils.Theme;
using Locale = FacilityManager.LocalizationResources.Locale;
using ScrollView = Xamarin.Forms.ScrollView;

namespace FacilityManager.Pages
{
    public class MemosPage : TALRAREL.Mobile.Views.talrarelBaseContentPage
    {
        /// <summary>
        /// Compared with WO.Status using string.Equals, which is ordinal and case-sensitive, so
        /// only these exact spellings count as closed.
        /// </summary>
        private const string STATUS_CANCELED = "Canceled";
        private const string STATUS_COMPLETED = "Work Completed";

        /// <summary>
        /// Must be set before the first read of WO. The constructor assigns it before calling
        /// InitPage.
        /// </summary>
        private long WOId;
        private talrarelMobileStyleSheet _talrarelStyle;
        private talrarelMobileStyleSheet talrarelStyle
        {
            get { return _talrarelStyle ?? (_talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle); }
        }
        private SetupDAL setupDal;
        private SetupDAL SetupDAL
        {
            get { return setupDal ?? (setupDal = new SetupDAL()); }
        }
        private WorkOrderDAL dal;
        private WorkOrderDAL DAL
        {
            get { return dal ?? (dal = new WorkOrderDAL()); }
        }
        private WorkOrder wo;
        private WorkOrder WO
        {
            // Loads the work order on first access and then keeps it for the life of the page.
            // Edits made in HandleMemoSaved go to this in-memory copy.
            get { return wo ?? (wo = DAL.GetWorkOrder(WOId)); }
        }
        /// <summary>
        /// Holds the header frame at index 0, followed by one frame per memo in the order the memos
        /// were added to MemosList.
        /// </summary>
        private talrarelStackLayout MemosStack;
        /// <summary>
        /// Acts as the row source: OnCollectionChanged mirrors each add or remove into MemosStack.
        /// </summary>
        private ObservableCollection<Memos> MemosList { get; set; }

        public MemosPage (long id) : base(0, "", "")
        {
            Padding = new Thickness(0, 0, 0, 0);
            WOId = id;
            Title = Locale.memos;

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            InitPage();
        }

        private void InitPage()
        {
            // Clearing first keeps a repeated call from stacking duplicate toolbar items.
            if (ToolbarItems.Count > 0) { ToolbarItems.Clear(); };

            // The add action appears only when the status is neither closed value and the user
            // holds the memo permission. With status "Work Completed" there is no add item, but
            // tapping a row still opens NewMemoPage.
            if (!(WO.Status.Equals(STATUS_COMPLETED) || WO.Status.Equals(STATUS_CANCELED))
                && FMSession.CheckElementPermission("FM_WORKORDERADDEDITMEMO"))
            {
                // iOS gets an icon that opens an action sheet. Other platforms get an overflow
                // menu entry. Both paths end in AddMemoBtnClicked.
                if (Device.RuntimePlatform == "iOS")
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        IconImageSource = "icon_more_dots.png",
                        Command = new Command(HandleMoreOptions),
                        Order = ToolbarItemOrder.Primary,
                        Priority = 0
                    });
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = Locale.addMemo,
                        Command = new Command(AddMemoBtnClicked),
                        Order = ToolbarItemOrder.Secondary
                    });
                }
            }

            var mainlayout = new talrarelStackLayout
            {
                Spacing = 10,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainlayout.Children.Add(GetMemosFrame());
            var container = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, Content = mainlayout };

            var outerLayout = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Margin = 0
            };
            outerLayout.Children.Add(container);

            Content = outerLayout;
        }

        private talrarelFrame GetMemosFrame()
        {
            // The header goes in first so it stays at index 0 above every memo row.
            MemosStack = new talrarelStackLayout { Padding = 0, Margin = 0, Spacing = 0 };
            MemosStack.Children.Add(BuildMemosHeaderFrame());

            MemosList = new ObservableCollection<Memos>();
            // Subscribed before the loop below, so each initial memo is turned into a row by
            // OnCollectionChanged. Adding the memos first would leave the table empty.
            MemosList.CollectionChanged += OnCollectionChanged;

            // Memos flagged deleted stay in WO.Memos but get no row.
            foreach (Memos memo in WO.Memos.Where(m => !m.IsDeleted))
            {
                MemosList.Add(memo);
            }

            var memosFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1
            };
            var memosStack = new talrarelStackLayout { Margin = 0, Padding = 0, Spacing = 0, Orientation = StackOrientation.Vertical };
            memosStack.Children.Add(MemosStack);
            memosFrame.Content = memosStack;

            return memosFrame;
        }

        /// <summary>
        /// For each added memo it builds a row, binds it to the memo and wires a tap that passes
        /// the memo's ID. For each removed memo it finds the row whose BindingContext is that same
        /// object reference and drops it.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Memos m in e.NewItems)
                {
                    var memosItemFrame = BuildMemosItemFrame();
                    memosItemFrame.BindingContext = m;
                    memosItemFrame.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(MemoClicked),
                        CommandParameter = m.ID
                    });
                    MemosStack.Children.Add(memosItemFrame);
                }
            }

            if (e.OldItems != null)
            {
                foreach (Memos m in e.OldItems)
                {
                    // The match is by reference, so removal works only when the removed item is
                    // the instance that was originally added.
                    View view = MemosStack.Children.Where(item => item.BindingContext == m).First();
                    MemosStack.Children.Remove(view);
                }
            }
        }

        private talrarelFrame BuildMemosItemFrame()
        {
            // Three equal star columns match the header grid, so each value sits under its
            // heading.
            var memosRowGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowSpacing = 0
            };

            var dcLabel = new talrarelLabel
            {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText)
            };
            // The path names resolve against the memo set as BindingContext in
            // OnCollectionChanged.
            dcLabel.SetBinding(Label.TextProperty, "UDate", BindingMode.Default);
            memosRowGrid.Children.Add(dcLabel, 0, 0);

            var typeLabel = new talrarelLabel
            { LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption, TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText) };
            typeLabel.SetBinding(Label.TextProperty, "EventDescription", BindingMode.Default);
            memosRowGrid.Children.Add(typeLabel, 1, 0);

            var notesLabel = new talrarelLabel {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.BaseText),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            notesLabel.SetBinding(Label.TextProperty, "Text", BindingMode.Default);
            memosRowGrid.Children.Add(notesLabel, 2, 0);

            var memosRowFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = memosRowGrid
            };

            return memosRowFrame;
        }

        private talrarelFrame BuildMemosHeaderFrame()
        {
            var memosRowGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowSpacing = 0
            };

            var dcLabel = new talrarelLabel {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption, Text = Locale.date
            };
            memosRowGrid.Children.Add(dcLabel, 0, 0);

            var typeLabel = new talrarelLabel {
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption, Text = Locale.type
            };
            memosRowGrid.Children.Add(typeLabel, 1, 0);

            var notesLabel = new talrarelLabel {
                Text = Locale.notes,
                LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption
            };
            memosRowGrid.Children.Add(notesLabel, 2, 0);

            var memosRowFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = memosRowGrid
            };

            return memosRowFrame;
        }

        private async void HandleMoreOptions()
        {
            var actionArray = new List<string>
            {
                Locale.addMemo
            };
            // Cancel and dismissal return a string that differs from addMemo, so nothing happens
            // in those cases.
            var choice = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, actionArray.ToArray());
            if (Locale.addMemo.Equals(choice))
            {
                AddMemoBtnClicked();
            }
        }

        private async void AddMemoBtnClicked()
        {
            // Passes 0 where MemoClicked passes the tapped memo's ID.
            var newMemoPage = new NewMemoPage(WOId, 0);
            // Subscribing before the push ensures the save result comes back here and updates the
            // table.
            newMemoPage.MemoSaved += HandleMemoSaved;
            await Navigation.PushAsync(newMemoPage);
        }

        private async void MemoClicked(object id)
        {
            var newMemoPage = new NewMemoPage(WOId, (long)id);
            newMemoPage.MemoSaved += HandleMemoSaved;
            await Navigation.PushAsync(newMemoPage);
        }

        /// <summary>
        /// Looks up the saved memo by ID in WO.Memos, which also holds memos flagged deleted.
        /// Example: if ID 42 is not found, the memo is appended to both lists and its row appears
        /// at the bottom. If ID 42 is found, its fields are copied onto the existing object.
        /// </summary>
        private void HandleMemoSaved(object sender, MemoSavedEventArgs e)
        {
            var savedMemo = e.Memo;
            var memo = WO.Memos.FirstOrDefault(m => m.ID == savedMemo.ID);
            if (memo == null)
            {
                WO.Memos.Add(savedMemo);
                // This Add triggers OnCollectionChanged, which appends the row.
                MemosList.Add(savedMemo);
            }
            else
            {
                // Fields are copied onto the existing instance rather than swapping in savedMemo,
                // because that instance is the row's BindingContext and the removal lookup depends
                // on it.
                memo.TableConstant = savedMemo.TableConstant;
                memo.ObjectRef = savedMemo.ObjectRef;
                memo.EmployeeId = savedMemo.EmployeeId;
                memo.Text = savedMemo.Text;
                memo.EventIndex = savedMemo.EventIndex;
                memo.EventDescription = savedMemo.EventDescription;
                memo.PropertyId = savedMemo.PropertyId;
                memo.UnitId = savedMemo.UnitId;
                memo.UDate = savedMemo.UDate;
                memo.IsDeleted = savedMemo.IsDeleted;
                if (memo.IsDeleted)
                {
                    WO.Memos.Remove(memo);
                    // Removes the existing instance rather than savedMemo, so the reference match
                    // in OnCollectionChanged finds its row.
                    MemosList.Remove(memo);
                }
            }
        }
    }
}
