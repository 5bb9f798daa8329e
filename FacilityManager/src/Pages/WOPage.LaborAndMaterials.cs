/*
 * Builds the labor and materials sections of the work order page as framed Xamarin.Forms views.
 * The labor section has a header with an optional view-labor button and an entry row. The entry
 * row is either manual (hours picker plus add button) or punch clock (start or stop button with
 * the running start time), chosen by PunchClockMode, and it can include a skills picker. The
 * section assigns page fields such as SkillsPicker, HoursPicker, PunchClockButton and NewLabor,
 * which the click handlers use later. The materials section copies the work order's non-deleted
 * materials into an observable collection and places MaterialsStack under its header. Editing
 * controls are hidden or disabled when the order is on hold, completed or canceled, or when the
 * session lacks the matching element permission.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages
{
    #region Views
    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Returns a header frame, followed by an entry frame only when the order is open and the
        /// user may add labor. The entry controls are still built and assigned to page fields even
        /// when that frame is left out.
        /// </summary>
        private talrarelFrame GetLaborFrame()
        {
            LaborHeaderLabel = new talrarelLabel
            {
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = LocalizationResources.Locale.labor,
                Margin = 16
            };

            ViewLaborButton = new talrarelButton
            {
                IsPrimary = true,
                Text = LocalizationResources.Locale.viewLabor + " \uf06e",
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            // The handler is attached even if the button is never added to the header below.
            ViewLaborButton.Clicked += ViewLaborClicked;

            var layout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 16,
                Children = { LaborHeaderLabel }
            };

            // Viewing labor is offered only while the order is neither on hold nor completed or
            // canceled.
            if(!IsOnHold && !IsCompletedOrCanceled)
            {
                layout.Children.Add(ViewLaborButton);
            }

            var headerFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = layout
            };

            CalculateLaborHours();

            var laborFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider)
            };

            // Column 0 holds the hours label and picker, column 1 (the stretching one) the skills
            // picker, and column 2 the action button. Row 0 is the label row and row 1 the control
            // row.
            var dataGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnSpacing = 5
            };

            SkillsPicker = new Xamarin.Forms.Picker()
            {
                Title = LocalizationResources.Locale.select_skill,
                ItemsSource = SkillsList,
                ItemDisplayBinding = new Binding("LookupLabel")
            };
            // On iOS the selection is committed only when the user finishes with the picker, so
            // the handlers below do not fire while the wheel is scrolling.
            SkillsPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            // A cleared selection gives a null SelectedItem, which the cast turns into a null
            // SelectedSkill.
            SkillsPicker.SelectedIndexChanged += delegate
            {
                SelectedSkill = ((Skill)SkillsPicker.SelectedItem);
            };

            #region patch
            SkillsPicker.IsEnabled = !IsOnHold;
            // The picker is shown only when there is a real choice. With exactly one skill, that
            // skill is still preselected below but stays hidden. The flag is reused for the punch
            // clock layout.
            bool showingSkillsPicker = SkillsList != null && SkillsList.Count > 1;
            if (SkillsList != null)
            {
                if (SkillsList.Count > 0)
                {
                    // The handler is attached before this assignment, so it fires here and sets
                    // SelectedSkill. If no skill is marked default, FindIndex returns -1 and
                    // nothing is selected.
                    SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.IsDefault);
                }
                if (SkillsList.Count > 1)
                {
                    dataGrid.Children.Add(SkillsPicker, 1, 1);
                }
            }
            #endregion

            if (!PunchClockMode)
            {
                var labelHours = new talrarelLabel
                {
                    Text = LocalizationResources.Locale.hours,
                    LabelType = LabelTypes.ItemTitle
                };

                var hours = new List<double>();
                // Quarter-hour steps from 0 to 13 give 53 entries: 0, 0.25, … 13.00. Because 0.25
                // is exact in binary, the sum never drifts, and 13.00 is reached and included.
                for (var h = 0.00; h <= 13.00; h += 0.25)
                {
                    hours.Add(h);
                }

                HoursPicker = new Xamarin.Forms.Picker()
                {
                    Title = LocalizationResources.Locale.hours,
                    ItemsSource = hours
                };
                HoursPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

                HoursPicker.SelectedIndexChanged += delegate
                {
                    // The boxed double from the list is unboxed; the list holds only doubles.
                    HoursSelected = (double)HoursPicker.SelectedItem;
                };
                // This runs after the handler is attached, so HoursSelected starts at the default.
                // The default is selected only if it equals one of the quarter-hour entries.
                HoursPicker.SelectedItem = (double)MobileDefaultOptions.LaborHour;

                // On hold, the picker stays visible but cannot be changed, and the add button
                // below is disabled the same way.
                HoursPicker.IsEnabled = !IsOnHold;

                var updateBtn = new talrarelButton
                {
                    IsPrimary = true,
                    IsEnabled = !IsOnHold,
                    Text = LocalizationResources.Locale.add,
                    BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    TextColor = Color.White
                };
                updateBtn.Clicked += UpdateBtnClicked;

                dataGrid.Children.Add(labelHours, 0, 0);
                dataGrid.Children.Add(HoursPicker, 0, 1);
                dataGrid.Children.Add(updateBtn, 2, 1);
            }
            else //Punch Clock mode
            {
                // A running labor is one for the current employee that has started, has no finish
                // time, and is neither completed nor deleted. If several match, the first in list
                // order is used.
                NewLabor = WO.Labors.FirstOrDefault(l =>
                    l.EmployeeId == FMSession.Employee.ID &&
                    l.ActualStartDateTime != null &&
                    l.ActualFinishDateTime == null &&
                    !l.IsCompleted &&
                    !l.IsDeleted);

                //If there's a running labor in the list, then 
                //fill with info and show stop button
                //Otherwise, only show the start button
                if (NewLabor != null)
                {
                    if (NewLabor.SkillId != 0 && SkillsList != null)
                    {
                        // Restores the skill of the running labor. A SkillId of 0 means no skill
                        // and leaves the default selection. An id missing from the list yields -1
                        // and clears the selection.
                        SkillsPicker.SelectedIndex = SkillsList.FindIndex(s => s.ID == NewLabor.SkillId);
                    }
                }

                #region RunningClock
                // One button serves both states. Its text, color and handler are set once here
                // from the state at build time.
                PunchClockButton = new talrarelButton { IsPrimary = true };

                RunningClockStartLabel = new talrarelLabel
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start
                };

                RunningClockStack = new talrarelStackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 5,
                    Children =
                    {
                        //Display timestart
                        new talrarelLabel
                        {
                            Padding = new Thickness(5, 0, 0, 0),
                            Text = LocalizationResources.Locale.started + ":"
                        },
                        RunningClockStartLabel
                    }
                };

                if (NewLabor != null)
                {
                    PunchClockButton.Text = LocalizationResources.Locale.stop;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger);
                    // Stopping goes through AddLabor, which receives the running labor through
                    // NewLabor.
                    PunchClockButton.Clicked += AddLabor;

                    // Shows the short date in the UI culture, then a 12-hour time. For example, a
                    // start at 14:05 is shown after the date as "02:05 PM", with the AM/PM
                    // designator taken from the current culture.
                    RunningClockStartLabel.Text = $"{NewLabor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture)} {NewLabor.LaborStartDateTime.Value:hh}:{NewLabor.LaborStartDateTime.Value:mm} {NewLabor.LaborStartDateTime.Value:tt}";
                }
                else
                {
                    PunchClockButton.Text = LocalizationResources.Locale.start;
                    PunchClockButton.BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.Success);
                    PunchClockButton.Clicked += StartBtnClicked;

                    // With no running labor there is no start time to show, so the whole "started"
                    // line is hidden.
                    RunningClockStack.IsVisible = false;
                }
                #endregion

                // Children.Add takes left, right, top and bottom, where right and bottom are
                // exclusive. Without the skills picker, the clock spans columns 0–1 of row 1. With
                // the picker occupying column 1 of row 1, the clock moves to columns 1–2 of row 0
                // so they do not overlap.
                if (!showingSkillsPicker)
                {
                    dataGrid.Children.Add(RunningClockStack, 0, 2, 1, 2);
                }
                else
                {
                    dataGrid.Children.Add(RunningClockStack, 1, 3, 0, 1);
                }
                //Always display the button.
                dataGrid.Children.Add(PunchClockButton, 2, 1);
            }

            // Created hidden and not placed in this layout.
            UpdateActivityIndicator = new ActivityIndicator { IsRunning = true, IsVisible = false, Color = Color.White };
            laborFrame.Content = dataGrid;

            //Layout everything.
            var laborLayout = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Children =
                {
                    headerFrame
                }
            };

            // Entry is offered only for open orders when the session has the add-labor permission.
            // Otherwise only the header is shown.
            if (!IsCompletedOrCanceled && FMSession.CheckElementPermission("FM_WORKORDERSADDLABOR"))
            {
                laborLayout.Children.Add(laborFrame);
            }

            var laborData = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = laborLayout
            };

            return laborData;
        }

        /// <summary>
        /// Returns a frame with a header (title plus an optional add button) above MaterialsStack,
        /// and rebuilds the Materials collection from the work order.
        /// </summary>
        private talrarelFrame GetMaterialsFrame()
        {
            var materialsLabel = new talrarelLabel
            {
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = LocalizationResources.Locale.material,
                Margin = 16
            };

            var headerLayout = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Children = { materialsLabel }
            };

            // The add button appears only when the order is open, not on hold, and the session has
            // the add-material permission.
            if (!IsOnHold && !IsCompletedOrCanceled && FMSession.CheckElementPermission("FM_WORKORDERSADDMATERIAL"))
            {
                var addMaterialBtn = new talrarelButton
                {
                    IsPrimary = true,
                    Text = LocalizationResources.Locale.addMaterial + " \uf055",
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent
                };
                addMaterialBtn.Clicked += AddMaterialBtnClicked;
                headerLayout.Children.Add(addMaterialBtn);
            }

            var headerFrame = new talrarelFrame
            {
                Margin = 0,
                Padding = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = headerLayout
            };

            // Created empty here; nothing in this method adds children to it directly.
            MaterialsStack = new talrarelStackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0
            };

            Materials = new ObservableCollection<Material>();
            // The handler is attached before the collection is filled, so it receives a change
            // notification for every material added in the loop below.
            Materials.CollectionChanged += OnCollectionChanged;
            // A null material list leaves the collection empty. Deleted materials are skipped and
            // never reach the collection.
            if (WO.Materials != null)
            {
                foreach (var mat in WO.Materials.Where(mat => !mat.IsDeleted))
                {
                    Materials.Add(mat);
                }
            }

            var materialsFrame = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        headerFrame,
                        MaterialsStack
                    }
                }
            };

            return materialsFrame;
        }
    }
    #endregion
}
