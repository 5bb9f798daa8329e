/*
 * Builds parts of the work order page and keeps the shown work order (WO) in step with the data
 * layer. The equipment section has a header with add, edit and cancel icons and a body grid
 * holding a lookup, a scan button, a save button and the equipment list. The lookup and the
 * barcode scanner page report the picked equipment into SelectedEquipment, and the cancel icon
 * reloads the equipment list from the data layer. The two toggle handlers save a flag as soon as
 * it is switched, the general info section lists the filled-in user-defined fields, and
 * CalculateLaborHours totals the current employee's labor and updates the labor header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.Views;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        talrarelFrame GetEquipmentFrame()
        {
            // A null list becomes an empty one so the Count checks and the ListView binding below
            // can run without null tests.
            if (WO.EquipmentList == null) WO.EquipmentList = new List<EquipmentWOXref>();
            // The first linked equipment is selected by default, and 0 means none is selected.
            this.SelectedEquipment = WO.EquipmentList.Count > 0 ? WO.EquipmentList[0].EquipmentId : 0;

            talrarelStackLayout stackLvl1 = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Margin = 0, Padding = 0, Spacing = 0 };
            stackLvl1.Children.Add(new talrarelLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = Locale.equipment
            });

            // Add and edit controls appear only on an open, editable work order and only if the
            // session has the add-equipment permission; otherwise the header shows just the title.
            bool canAddEquipment = !IsCompletedOrCanceled && !ReadOnly && FMSession.CheckElementPermission("FM_WORKORDERSADDEQUIPMENT");

            if (canAddEquipment)
            {
                // With equipment already linked the header shows only the edit icon, and with none
                // it shows the add text followed by a plus icon.
                AddEditEquipmentButton = new talrarelLabel
                {
                    Text = WO.EquipmentList.Count > 0 ? IconSet.fa_Edit.GetDescription() : $"{Locale.addEquipment} {IconSet.fa_Plus.GetDescription()}",
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                };
                AddEditEquipmentButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(SwitchEditingEquipment) });

                CancelEditEquipmentButton = new talrarelLabel
                {
                    Text = IconSet.fa_Times.GetDescription(),
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    IsVisible = false
                };
                // Cancelling leaves edit mode and drops unsaved changes.
                CancelEditEquipmentButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
                {
                    SwitchEditingEquipment();
                    // reset to the previous selection and array length
                    var selectedItemIds = WO.EquipmentList.Select(x => x.EquipmentId).ToList();
                    // The lookup is reset from the in-memory list before that list is reloaded, so
                    // it shows the selection as it was before editing began; an empty selection is
                    // passed as a single 0.
                    EquipmentLookup.SetSelectedItems(selectedItemIds.Count > 0 ? selectedItemIds : new List<long> { 0 });
                    // The link list is then read again from the data layer for this work order,
                    // and the selection goes back to its first entry or 0.
                    WO.EquipmentList = DAL.GetEquipmentWOXrefs(WOId);
                    this.SelectedEquipment = WO.EquipmentList.Count > 0 ? WO.EquipmentList.First().EquipmentId : 0;
                })});

                ScanBarcodeButton = new talrarelLabel
                {
                    Text = IconSet.fa_Qrcode.GetDescription(),
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    Padding = new Thickness(0, 0, 10, 0),
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                };
                ScanBarcodeButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ScanBtnClicked) });
                stackLvl1.Children.Add(AddEditEquipmentButton);
                stackLvl1.Children.Add(CancelEditEquipmentButton);
            }

            talrarelFrame headerFrame = new talrarelFrame { Padding = 16, Margin = 0, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, Content = stackLvl1 };

            // The body frame starts hidden when no equipment is linked.
            EqBodyFrame = new talrarelFrame { Padding = 16, Margin = 0, BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider), BorderThickness = 1, IsVisible = WO.EquipmentList.Count() > 0 };

            // The grid uses a 3:1 column split and three equal rows; the lookup and scan button
            // share the top row and the save button sits in the right column of the bottom row.
            EqBody = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Star },
                    new RowDefinition {Height = GridLength.Star },
                    new RowDefinition {Height = GridLength.Star },
                },
                Margin = 0,
                Padding = 0,
                HeightRequest = 125,
            };

            EquipmentList = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(Views.EquipmentListItemCell)),
                HasUnevenRows = true,
                Margin = 0,
                ItemsSource = WO.EquipmentList,
                Header = new Views.EquipmentListItem(Locale.componentSingular),
                IsPullToRefreshEnabled = false,
                SelectionMode = ListViewSelectionMode.None,

            };

            // The lookup, scan button and save button all start hidden, so only the list shows
            // until editing is switched on.
            EquipmentLookup = new LookupControl(false, true)
            {
                Placeholder = Locale.equipment,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            // A cancelled lookup leaves SelectedEquipment as it is; otherwise it takes the Id of
            // the first selected item, or 0 when nothing is selected.
            EquipmentLookup.OnLookupAction += (object sender, LookupEventArgs e) => 
            {
                if (!e.DidCancel)
                {
                    var equipment = EquipmentLookup.GetSelectedItems().FirstOrDefault();
                    this.SelectedEquipment = equipment != null ? equipment.Id : 0;
                }
            };       

            ScanBarcodeButton = new talrarelLabel
            {
                Text = IconSet.fa_Barcode.GetDescription(),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 18,
                Padding = new Thickness(10, 0, 10, 0),
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsVisible = false
            };
            ScanBarcodeButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ScanBtnClicked) });

            EquipmentSaveButton = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.save,
                Padding = 0,
                Margin = 0,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            EquipmentSaveButton.Clicked += EquipmentSaveButtonClicked;

            EqBody.Children.Add(EquipmentLookup, 0, 0);
            EqBody.Children.Add(ScanBarcodeButton, 1, 0);
            EqBody.Children.Add(EquipmentSaveButton, 1, 2, 2, 3);
            // The list spans both columns and all three rows (left 0 to right 2, top 0 to bottom
            // 3), so it covers the whole grid behind the controls placed in it.
            EqBody.Children.Add(EquipmentList, 0, 2, 0, 3);
            EqBodyFrame.Content = EqBody;

            // The scanner page is made each time this frame is built, and its results go to
            // _OnScanResult.
            ScannerPage = CommonViewGenerators.GetQRScannerPage("");
            ScannerPage.OnScanResult += _OnScanResult;

            // The outer frame stacks the header frame on top of the equipment body frame.
            talrarelFrame Box = new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = new talrarelStackLayout
                {
                    Spacing = 0,
                    Margin = 0,
                    Padding = 0,
                    Children =
                    {
                        headerFrame,
                        EqBodyFrame
                    }
                }
            };

            return Box;
        }

        async void TenantResponsible_Toggled(object sender, ToggledEventArgs e)
        {
            Switch s = sender as Switch;
            if (s != null)
            {
                // The local work order is updated before the save, so it keeps the new value even
                // if the save returns an error.
                WO.TenantResponsible = s.IsToggled;
                // The save call is not awaited; it returns a response whose ErrorMessage is shown
                // in an alert when it is not blank.
                var woResponse =  DAL.SaveTenantResponsible(WO.ID, s.IsToggled);
                if (!string.IsNullOrWhiteSpace(woResponse.ErrorMessage))
                {
                    await DisplayAlert(Locale.err_err, woResponse.ErrorMessage, Locale.ok);
                }
            }
        }

        async void OkToEnter_Toggled(object sender, ToggledEventArgs e)
        {
            Switch s = sender as Switch;
            if (s != null)
            {
                // This follows the same pattern as the tenant-responsible switch: set the local
                // flag, save it, and show any error message in an alert.
                WO.OKToEnter = s.IsToggled;
                var woResponse = DAL.SaveOkToEnter(WO.ID, s.IsToggled);
                if (!String.IsNullOrWhiteSpace(woResponse.ErrorMessage))
                {
                    await DisplayAlert(Locale.err_err, woResponse.ErrorMessage, Locale.ok);
                }
            }
        }

        talrarelStackLayout GetUDFFrameContent()
        {
            var infoHeaderLabel = new talrarelLabel
            {
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                FontSize = talrarelStyle.Variables.FontSizes.Large,
                Text = Locale.genInfo,
                Margin = 16
            };
            var HeaderStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 16,
                Children =
                {
                    infoHeaderLabel
                }
            };

            // The edit info button is added only when the work order is assigned to the current
            // user, is not completed or canceled, and is not read-only.
            if (IsAssignedToMe && !IsCompletedOrCanceled && !ReadOnly)
            {
                EditUDFButton = new talrarelButton
                {
                    IsPrimary = true,
                   Text = $"{Locale.editInfo} {IconSet.fa_Edit.GetDescription()}",
                    FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                    TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                };

                EditUDFButton.Clicked += EditUDFClicked;
                HeaderStack.Children.Add(EditUDFButton);
            }

            Frame HeaderFrame = new talrarelFrame {
                Margin = 0,
                Padding = 0,
                BorderThickness = 1,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                Content = HeaderStack
            };

            var UDFBodyStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            var UDFDataStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = 0,
                Spacing = 0
            };

            // Option index i matches UserDefinedFields[i]. Options that are not selected are
            // skipped, and blank values are not shown.
            for (int i = 0; i < MobileDefaultOptions.UDFOptions.Count; i++)
            {
                UDFOption option = MobileDefaultOptions.UDFOptions[i];
                if (option.isSelected)
                {
                    // Once a selected option's index reaches past the stored field values, the
                    // loop stops and no later option is checked.
                    if (WO.UserDefinedFields.Count <= i) break;
                    if (!String.IsNullOrWhiteSpace(WO.UserDefinedFields[i]))
                    {
                        // Each shown field adds a caption label and a value label. Every caption
                        // except index 0 gets an 8-unit top margin. For example, with options A
                        // and C selected and fields ["x", "", "z"], A shows with no margin and C
                        // shows with a top margin.
                        UDFDataStack.Children.Add(new talrarelLabel
                        {
                            Text = option.UDFText,
                            LabelType = LabelTypes.SectionSubTitle,
                            Margin = i > 0 ? new Thickness(0, 8, 0, 0) : 0
                        });
                        UDFDataStack.Children.Add(new talrarelLabel
                        {
                            Text = wo.UserDefinedFields[i],
                            LabelType = LabelTypes.SectionSubTitle,
                            TextColor = Color.Black
                        });
                    }
                }
            }
            // The padding is applied only when at least one field is shown, so an empty section
            // adds no blank space under the header.
            UDFDataStack.Padding = UDFDataStack.Children.Count > 0 ? 16 : 0;
            UDFBodyStack.Children.Add(HeaderFrame);
            UDFBodyStack.Children.Add(UDFDataStack);

            return UDFBodyStack;
        }

        /// <summary>
        /// Sums the Quantity of this employee's labor entries that are not deleted. For example,
        /// entries of 1.5 and 2 plus a deleted entry of 3 give 3.5, shown as the labor-hours
        /// caption followed by ": 3.5". LaborHeaderLabel must already exist when this runs.
        /// </summary>
        double CalculateLaborHours()
        {
            double QTY = 0;
            if (WO.Labors != null) QTY = WO.Labors.Where(l => (l.EmployeeId == FMSession.Employee.ID && !l.IsDeleted)).Sum(l => l.Quantity);

            LaborHeaderLabel.Text = Locale.laborHrs + ": " + QTY.ToString();
            // The view labor button is shown only when the total is above zero, and is left alone
            // when it has not been created.
            if (QTY > 0 && ViewLaborButton != null) ViewLaborButton.IsVisible = true;
            else if (ViewLaborButton != null) ViewLaborButton.IsVisible = false;
            return QTY;
        }
    }
}
