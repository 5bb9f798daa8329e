/*
 * Rebuilds the whole work order page from one work order, and can run again to refresh it. It
 * assigns the wo field, reloads skills and marks the order seen. It counts technician notes, then
 * rebuilds the toolbar: one icon on iOS, a list of overflow entries elsewhere, chosen by status,
 * assignment and session permissions. It then builds three stacked parts and installs them as
 * Content. These are a fixed header (number, priority, category), a scrolling stack of section
 * frames and a fixed bottom frame holding one action button. The status flags
 * (IsCompletedOrCanceled, ReadOnly, IsAssignedToMe, IsUnassigned, IsOnHold) decide which sections
 * and buttons appear.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages
{
    public partial class WOPage : TALRAREL.Mobile.Views.talrarelBaseContentPage
    {
        /// <summary>
        /// Calling this with no argument sets the wo field to null before anything reads WO. It
        /// also writes SkillsList and, when user-defined fields are selected, UDFFrame.
        /// </summary>
        void InitPage(Models.WorkOrder initWO = null)
        {
            //set the WO
            wo = initWO;

            //because of constant polling, need to clear out the toolbar
            //then we will re-create.
            if (ToolbarItems.Count > 0)
            {
                // Every call adds its toolbar items again, so without this clear a repeated
                // refresh would stack up duplicate menu entries.
                ToolbarItems.Clear();
            }

            //the skills won't be loaded in time if we only load them in the constructor
            //so we load them here.
            SkillsList = SetupDAL.GetSkills(WO.PropertyId);

            //mark the item as seen
            new FacilityManager.DAL.SyncLogDAL().MarkItemSeen(Utils.LogTypeEnum.WO, WO.ID);

            //count the number of technician notes to display
            var matches = new System.Text.RegularExpressions.Regex("]");
            // Each "]" in the notes counts as one note, so "[a] x [b] y" gives 2. Null or empty
            // notes give 0 and never reach Regex.Matches, which does not accept a null input.
            if (String.IsNullOrEmpty(WO.TechnicianNotes))
            {
                WO.TechnicianNotesCount = 0;
            } else
            {
                // Brackets are counted wherever they appear, so a "]" typed inside a note's text
                // also adds one to the count.
                WO.TechnicianNotesCount = matches.Matches(WO.TechnicianNotes).Count;
            }

            //create the more options
            if (!IsCompletedOrCanceled)
            {
                // On iOS a single primary icon opens HandleMoreOptions; the entries below are
                // added only on other platforms, as secondary (overflow) items.
                if(Device.RuntimePlatform == Device.iOS)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        IconImageSource = "icon_more_dots.png",
                        Command = new Command(HandleMoreOptions),
                        Order = ToolbarItemOrder.Primary,
                        Priority = 0,
                    });
                } else
                {
                    // Requesting reassignment is offered only on the user's own order and only
                    // while no reassignment request is already pending.
                    if (IsAssignedToMe && !IsRequestReassignment)
                    {
                        //request reassignment
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.reassign,
                            Command = new Command(RequestReassignment),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }

                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = LocalizationResources.Locale.contacts,
                        Command = new Command(OpenContactsPage),
                        Order = ToolbarItemOrder.Secondary
                    });

                    // Putting the order on hold needs it to be the user's own order and not
                    // already on hold.
                    if (IsAssignedToMe && !IsOnHold)
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.setHold,
                            Command = new Command(PutOnHold),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }

                    // Assigning to someone is independent of who holds the order; it needs a
                    // positive team id in the session plus the assign-work permission.
                    if (FacilityManager.Utils.FMSession.TeamId > 0 && Utils.FMSession.CheckElementPermission("FM_ASSIGNWORK"))
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.assignTo,
                            Command = new Command(Reassign),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }


                    // ID > 0 limits the signature entry to orders that already have an id, and
                    // only for the assigned user when the page is editable.
                    if (IsAssignedToMe && WO.ID > 0 && !ReadOnly && FacilityManager.Utils.FMSession.CheckElementPermission("FM_WORKORDERSSIGNATURE"))
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.signature,
                            Command = new Command(SignatureBtnClicked),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }

                    if (FacilityManager.Utils.FMSession.CheckElementPermission("FM_WORKORDERMEMO"))
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.memos,
                            Command = new Command(MemoBtnClicked),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }

                    // Cancel has no condition here beyond the order being open and the platform
                    // not being iOS.
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = LocalizationResources.Locale.cancelWO,
                        Command = new Command(CancelWO),
                        Order = ToolbarItemOrder.Secondary
                    });

                    // Discarding changes is offered only when the page is editable.
                    if (!ReadOnly)
                    {
                        ToolbarItems.Add(new ToolbarItem
                        {
                            Text = LocalizationResources.Locale.discardChanges,
                            Command = new Command(RemoveWO),
                            Order = ToolbarItemOrder.Secondary
                        });
                    }
                }

            }

            //main layout
            talrarelStackLayout mainLay = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0
            };

            //work order small-height-detail-grid
            Grid smallDetailGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,

                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto}
                },
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Star},
                    new ColumnDefinition{ Width = GridLength.Star}
                },
                RowSpacing = 0
            };
            // Header grid layout: column 0 holds the number, column 1 the priority, with titles in
            // row 0 and values in row 1. Column 2 is filled later by the category block spanning
            // both rows.
            smallDetailGrid.Children.Add(new talrarelLabel
            {
                LabelType = LabelTypes.ItemSubTitle,
                Text = LocalizationResources.Locale.woFullNum
            }, 0, 0);
            smallDetailGrid.Children.Add(new talrarelLabel
            {
                LabelType = LabelTypes.ItemSubTitle,
                Text = LocalizationResources.Locale.priority
            }, 1, 0);
            smallDetailGrid.Children.Add(new talrarelLabel
            {
                LabelType = LabelTypes.ItemSubTitle,
                TextColor = Color.Black,
                Text = WO.ID.ToString()
            }, 0, 1);

            // The priority list is matched by Value ignoring case, so "high" finds "High". With no
            // match priorityColor stays empty and is still passed to GetPriorityColor.
            var priority = setupDal.GetPriorities().FirstOrDefault(x => string.Equals(x.Value, WO.Priority, System.StringComparison.OrdinalIgnoreCase));
            string priorityColor = "";
            if (priority != null)
            {
                priorityColor = priority.Color;
            }

            talrarelStackLayout priorityStack = new talrarelStackLayout
            {
                Margin = 0,
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new talrarelLabel
                    {
                        // The icon glyph is drawn in the platform font from
                        // GetFAPlatformFontFamily and coloured by the looked-up priority colour.
                        Margin = 0,
                        FontFamily = Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
                        Text = "\uF06A",
                        FontSize = 18,
                        TextColor = Utils.FMColorMap.GetPriorityColor(priorityColor),
                    }, new talrarelLabel
                    {
                        LabelType = LabelTypes.ItemSubTitle,
                        TextColor = Color.Black,
                        Text = WO.Priority
                    }}
            };

            smallDetailGrid.Children.Add(priorityStack, 1, 1);

            //category
            Image categoryImage = new Image();
            Grid categoryGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = GridLength.Auto},
                    new ColumnDefinition{ Width = GridLength.Auto}
                },
                RowDefinitions = {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Auto}
                },
                RowSpacing = 2,
                ColumnSpacing = 2
            };
            // The category text is compared with the three constants; any other value, including
            // null, falls to the default wrench icon.
            switch (WO.Category)
            {
                case CAT_HVAC:
                    categoryImage.Source = "icon_hvac.png";
                    break;
                case CAT_PLUMBING:
                    categoryImage.Source = "icon_plumbing.png";
                    break;
                case CAT_ELECTRICAL:
                    categoryImage.Source = "icon_electrical.png";
                    break;
                default:
                    categoryImage.Source = "icon_wrench.png";
                    break;
            }

            Grid.SetColumn(categoryImage, 0);
            Grid.SetRow(categoryImage, 0);
            // The icon spans both rows of column 0, leaving column 1 for the title in row 0 and
            // the category/subcategory stack in row 1.
            Grid.SetRowSpan(categoryImage, 2);
            categoryGrid.Children.Add(categoryImage);

            categoryGrid.Children.Add(new talrarelLabel
            {
                LabelType = LabelTypes.ItemSubTitle,
                Text = LocalizationResources.Locale.category
            }, 1, 0);

            talrarelStackLayout buildingStack = new talrarelStackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    new talrarelLabel
                    {
                        Margin = 0,
                        Padding = 0,
                        LabelType = LabelTypes.ItemSubTitle,
                        TextColor = Color.Black,
                        Text = WO.Category
                    }
                }
            };

            // The subcategory line is added only when it has visible text, so the stack shows one
            // or two lines.
            if (!String.IsNullOrWhiteSpace(WO.Subcategory))
            {
                buildingStack.Children.Add(
                    new talrarelLabel
                    {
                        Margin = 0,
                        Padding = 0,
                        LabelType = LabelTypes.ItemSubTitle,
                        TextColor = Color.Black,
                        Text = WO.Subcategory
                    }
                );
            }

            categoryGrid.Children.Add(buildingStack, 1, 1);

            // The category grid is positioned through attached properties before Add, which is why
            // Add is called without coordinates here.
            Grid.SetColumn(categoryGrid, 2);
            Grid.SetRow(categoryGrid, 0);
            Grid.SetRowSpan(categoryGrid, 2);
            smallDetailGrid.Children.Add(categoryGrid);

            mainLay.Children.Add(smallDetailGrid);

            // The header frame wraps mainLay and sits outside the scroll view, so it stays fixed
            // while the sections scroll.
            talrarelFrame smallDetailFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Content = mainLay,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)

            };

            // Children are shown in the order they are added: location and details first, then the
            // optional user-defined fields, labor and equipment, then the status-specific frames.
            talrarelStackLayout scaffoldStack = new talrarelStackLayout
            {
                
                Spacing = 10,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    //frame for location
                    GetLocationFrame(),

                    //frame for main details
                    GetDetailFrame()

                }
            };

            //Frame for user defined fields
            if (MobileDefaultOptions.UDFOptions != null)
            {
                // The frame is built only when the options list exists and at least one option is
                // selected. This method does not reset UDFFrame otherwise, so it keeps whatever
                // value it held before.
                if (MobileDefaultOptions.UDFOptions.Any(o => o.isSelected == true))
                {
                    UDFFrame = new talrarelFrame
                    {
                        Padding = 0,
                        BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                        BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                        BorderThickness = 1,
                        Content = GetUDFFrameContent()
                    };

                    scaffoldStack.Children.Add(UDFFrame);
                }
            }

            //frame for pickup
            talrarelFrame pickupFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,


            };

            // The labor frame is left out only when the order is unassigned or read-only and the
            // user also holds the add-labor or edit-labor permission. For example, an unassigned
            // order with the add permission hides it, while an unassigned order with neither
            // permission still shows it.
            if (!((IsUnassigned || ReadOnly) && (FacilityManager.Utils.FMSession.CheckElementPermission("FM_WORKORDERSADDLABOR") || FacilityManager.Utils.FMSession.CheckElementPermission("FM_WORKORDERSEDITLABOR"))))
            {
                scaffoldStack.Children.Add(GetLaborFrame());
            }

            //frame for equipment
            scaffoldStack.Children.Add(GetEquipmentFrame());

            // Both are declared here and assigned after the branch below, which only fills
            // scaffoldStack and pickupFrame.
            ScrollView scaffold;
            talrarelStackLayout stackView;
            // The branches are checked in order, so a completed or canceled order takes this
            // branch even when ReadOnly is also true.
            if (IsCompletedOrCanceled)
            {
                scaffoldStack.Children.Add(GetMaterialsFrame());
                scaffoldStack.Children.Add(GetVendorFrame());

                // When reopening is disabled the bottom frame gets no content but stays visible.
                if (!WO.DisableReopen)
                {
                    talrarelButton btnReopen = new talrarelButton
                    {
                        IsPrimary = true,
                        Text = LocalizationResources.Locale.reopen
                    };
                    btnReopen.Clicked += ReopenBtnClicked;
                    pickupFrame.Content = btnReopen;
                }
            }
            else if (ReadOnly)
            {
                talrarelButton btnClose = new talrarelButton
                {
                    IsPrimary = true,
                    Text = LocalizationResources.Locale.close
                };

                // Closing simply pops this page off the navigation stack.
                btnClose.Clicked += async (sender, e) => await Navigation.PopAsync();
                pickupFrame.Content = btnClose;
            }
            else if (IsAssignedToMe)  //uncompleted, which is your wo
            {

                // On the user's own open order the materials, vendor and completion sections are
                // shown. The Complete button stays disabled while the order is on hold.
                scaffoldStack.Children.Add(GetMaterialsFrame());
                scaffoldStack.Children.Add(GetVendorFrame());
                scaffoldStack.Children.Add(GetCompletionFrame());

                talrarelButton btnComplete = new talrarelButton
                {
                    IsPrimary = true,
                    Text = LocalizationResources.Locale.complete,
                    IsEnabled = !IsOnHold
                };

                btnComplete.Clicked += LogCompletionHoursBtnClicked;
                pickupFrame.Content = btnComplete;
            }
            else //it's either unassigned or assigned to a coworker
            {
                // For an unassigned order or a coworker's order, the vendor and completion
                // sections are shown but materials are not.
                scaffoldStack.Children.Add(GetVendorFrame());
                scaffoldStack.Children.Add(GetCompletionFrame());

                //its unassigned and we can pick up work
                if (IsUnassigned && Utils.FMSession.CheckElementPermission("FM_PICKUPUNASSIGNEDWORK"))
                {
                    talrarelButton btnPickup = new talrarelButton
                    {
                        IsPrimary = true,
                        Text = LocalizationResources.Locale.pickup
                    };

                    // Both pickup variants share PickupBtnClicked; only the button text differs
                    // between unassigned and team work.
                    btnPickup.Clicked += PickupBtnClicked;
                    pickupFrame.Content = btnPickup;
                }
                else if (!IsUnassigned && Utils.FMSession.CheckElementPermission("FM_PICKUPTEAMWORK"))
                {
                    //no need to check skills, since we won't worry about that for coworkers

                    talrarelButton btnPickup = new talrarelButton
                    {
                        IsPrimary = true,
                        Text = LocalizationResources.Locale.addToMyWorkload
                    };

                    btnPickup.Clicked += PickupBtnClicked;
                    pickupFrame.Content = btnPickup;
                }
                else
                {
                    // With neither pickup permission there is no action to offer, so the whole
                    // bottom frame is hidden.
                    pickupFrame.IsVisible = false;
                }
            }

            // Only the section stack scrolls; the header frame above it and the action frame below
            // it stay in place.
            scaffold = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = scaffoldStack
            };

            stackView = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Margin = 0,
                Children = {
                    smallDetailFrame,
                    scaffold,
                    pickupFrame
                }

            };

            // Assigning Content replaces the previous view tree, so each call builds the page from
            // scratch rather than updating existing controls.
            Content = stackView;
        }//InitPage() 
    }
}
