/*
 * Edits one material line of a work order, or creates one when no material id is given. The
 * constructor loads the work order, finds or creates the Material, loads the item types for the
 * work order's property and builds the form. Picking an item type copies its description and price
 * into the entries. Save validates the entries, copies them into the shared Material, sends it
 * through WorkOrderDAL.SaveMaterial, raises MaterialSaved with the returned item and pops the
 * page. Delete flags the same Material and either removes it locally or saves it, then raises the
 * same event.
 */
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Picker = Xamarin.Forms.Picker;
using StackLayout = TALRAREL.Mobile.Controls.talrarelStackLayout;
using talrarelEntry = TALRAREL.Mobile.Controls.talrarelEntry;

namespace FacilityManager.Pages
{
    public class MaterialPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Created on first use of the DAL property and reused for every later call on this page.
        /// </summary>
        private WorkOrderDAL dal = null;
        private WorkOrderDAL DAL
        {
            get
            {
                if (dal == null) dal = new WorkOrderDAL();
                return dal;
            }
        }

        private SetupDAL setupDal = null;
        private SetupDAL SetupDAL
        {
            get
            {
                if (setupDal == null) setupDal = new SetupDAL();
                return setupDal;
            }
        }

        public event EventHandler<MaterialSavedEventArgs> MaterialSaved;

        /// <summary>
        /// Cached on first read; only the page background uses this cached copy, while the other
        /// colours read Theme.talrarelStyle directly.
        /// </summary>
        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle = null;
        private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle
        {
            get
            {
                if (_talrarelStyle == null) _talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
                return _talrarelStyle;
            }
        }

        /// <summary>
        /// The page state that the constructor fills and the save and delete handlers later read
        /// and change.
        /// </summary>
        private WorkOrder WO = null;
        private Material Material = null;
        /// <summary>
        /// Source list for the item type picker, taken from the item type group that matches the
        /// work order's property.
        /// </summary>
        private List<ItemType> ItemTypes = null;
        /// <summary>
        /// Tracks the picker choice so that save can write its ID, or 0 when nothing is picked.
        /// </summary>
        private ItemType SelectedItemType = null;

        private talrarelEntry DescriptionEntry;
        private talrarelEntry QuantityEntry;
        private talrarelEntry UnitPriceEntry;

        private talrarelButton SaveButton;
        private talrarelButton CancelButton;

        public MaterialPage(long WOID, long materialId = 0) : base()
        {
            Title = Locale.material;
            Padding = 0;
            On<iOS>().SetUseSafeArea(true);

            WO = DAL.GetWorkOrder(WOID);
            // A non-zero materialId has to match one of WO.Materials. Otherwise FirstOrDefault
            // gives null, and the reads of Material further down throw.
            if (materialId != 0)
            {
                Material = WO.Materials.FirstOrDefault(m => m.ID == materialId);
            }
            else
            {
                Material = new Material
                {
                    WorkOrderId = WOID
                };
            }

            // Groups are matched on their ID against WO.PropertyId, so each group stands for one
            // property's visible item types.
            var propertyItemTypes = SetupDAL.GetVisibleItemTypeGroupsByProperties().Where(x => x.ID == WO.PropertyId).FirstOrDefault();
            if (propertyItemTypes != null)
            {
                ItemTypes = propertyItemTypes.ItemTypes;
            }
            else
            {
                // The fallback list holds one blank entry, so the picker below still has an item
                // and IsEnabled stays true.
                ItemTypes = new List<ItemType>();
                ItemTypes.Add(new ItemType
                {
                    ID = 0,
                    Description = "",
                });
            }

            DescriptionEntry = new talrarelEntry
            {
                Margin = 0,
                Padding = 0,
                TextColor = Color.Black,
                FontSize = 14,
                Text = Material.ItemDescription,
            };

            talrarelLabel itemTypeLabel = new talrarelLabel { Text = Locale.itemType, LabelType = LabelTypes.Heading };
            Picker itemTypePicker = new Picker
            {
                Title = Locale.select_itemType,
                ItemsSource = ItemTypes,
                ItemDisplayBinding = new Binding("Description"),
                IsEnabled = ItemTypes.Count > 0,
            };
            // The stored type is preselected before the SelectedIndexChanged handler is attached.
            // Because of that order, opening an existing material keeps its saved description and
            // price instead of replacing them with the type's defaults.
            if (Material.ItemTypeId > 0)
            {
                SelectedItemType = ItemTypes.FirstOrDefault(it => it.ID == Material.ItemTypeId);
                itemTypePicker.SelectedItem = SelectedItemType;
            }
            // On iOS the selection is committed only when the picker is dismissed, so the handler
            // below runs once per choice and not on every scroll step.
            itemTypePicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            itemTypePicker.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Picking a type overwrites any typed description and price. UnitPriceEntry is
                // only assigned further down, but this handler cannot run before the constructor
                // has finished.
                if (itemTypePicker.SelectedItem is ItemType selectedType)
                {
                    SelectedItemType = selectedType;
                    DescriptionEntry.Text = selectedType.Description;
                    UnitPriceEntry.Text = selectedType.Price.ToString();
                }
                else
                {
                    SelectedItemType = null;
                }
            };

            // Removes any toolbar items already present, so the only entry is the delete action
            // added next.
            if (ToolbarItems.Count > 0)
            {
                ToolbarItems.Clear();
            }
            // Delete is offered only for an existing material. iOS gets an icon that opens an
            // action sheet; other platforms get a secondary menu item that calls DeleteBtnClicked
            // directly.
            if (materialId != 0)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Icon = "icon_more_dots.png",
                        Command = new Command(HandleMoreOptions),
                        Order = ToolbarItemOrder.Primary,
                        Priority = 0,
                    });
                }
                else
                {
                    ToolbarItems.Add(new ToolbarItem
                    {
                        Text = Locale.deleteMat,
                        Command = new Command(DeleteBtnClicked),
                        Order = ToolbarItemOrder.Secondary,
                    });
                }
            }

            talrarelLabel descLabel = new talrarelLabel { Text = Locale.itemDesc, LabelType = LabelTypes.Heading };
            StackLayout descTextAndAsterisk = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 0,
            };
            descTextAndAsterisk.Children.Add(descLabel);
            // The warning-coloured asterisk marks the description as required, which
            // ValidateFields enforces.
            descTextAndAsterisk.Children.Add(new talrarelLabel
            {
                Text = "*",
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                TextColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Warning),
            });


            talrarelLabel quantityLabel = new talrarelLabel { Text = Locale.qty, LabelType = LabelTypes.Heading };
            StackLayout quantityTextAndAsterisk = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = 0,
                Padding = 0,
            };
            quantityTextAndAsterisk.Children.Add(quantityLabel);
            quantityTextAndAsterisk.Children.Add(new talrarelLabel
            {
                Text = "*",
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                TextColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Warning),
            });

            // Quantity accepts up to four decimal places, while the price entry below allows two.
            // ValidateFields and save read both entries through Value, not Text.
            QuantityEntry = new FMEntry
            {
                InputType = talrarelEntry.talrarelInputType.Number,
                DecimalPlaces = 4,
                Margin = 0,
                Padding = 0,
                TextColor = Color.Black,
                FontSize = 14,
                Text = Material.Quantity.ToString(),
            };

            talrarelLabel priceLabel = new talrarelLabel { Text = Locale.price, LabelType = LabelTypes.Heading };
            UnitPriceEntry = new FMEntry
            {
                InputType = talrarelEntry.talrarelInputType.Currency,
                DecimalPlaces = 2,
                Margin = 0,
                Padding = 0,
                TextColor = Color.Black,
                FontSize = 14,
                Text = Material.UnitPrice.ToString(),
            };

            SaveButton = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.save,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Success),
                FontFamily = FacilityManager.Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
            };
            SaveButton.Clicked += SaveBtnClicked;
            CancelButton = new talrarelButton
            {
                IsPrimary = true,
                Text = Locale.cancel,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Danger),
                FontFamily = FacilityManager.Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
            };
            CancelButton.Clicked += CancelBtnClicked;

            Grid bottomButtons = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                Margin = new Thickness(40, 0, 40, 0),
                ColumnSpacing = 20,
            };
            // Save sits in the right column and Cancel in the left, whatever order they are added
            // in.
            bottomButtons.Children.Add(SaveButton, 1, 0);
            bottomButtons.Children.Add(CancelButton, 0, 0);

            // EndAndExpand pushes the button frame to the bottom of the page, below the form
            // fields.
            talrarelFrame bottomFrame = new talrarelFrame
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.CellBackground),
                Content = bottomButtons,
            };

            StackLayout stackLayout = new StackLayout
            {
                Padding = 16,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    itemTypeLabel,
                    itemTypePicker,
                    descTextAndAsterisk,
                    DescriptionEntry,
                    quantityTextAndAsterisk,
                    QuantityEntry,
                    priceLabel,
                    UnitPriceEntry,
                }
            };

            StackLayout box = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    stackLayout,
                    bottomFrame,
                },
            };

            Content = box;
        }

        /// <summary>
        /// The action sheet holds one action. Choosing cancel, or dismissing the sheet, returns
        /// something other than Locale.deleteMat, so nothing happens.
        /// </summary>
        private async void HandleMoreOptions()
        {
            var actionButtons = new List<string>();
            actionButtons.Add(Locale.deleteMat);
            var selected = await DisplayActionSheet(Locale.chooseAction, Locale.cancel, null, actionButtons.ToArray());

            if (Locale.deleteMat.Equals(selected))
            {
                DeleteBtnClicked();
            }
        }

        /// <summary>
        /// Leaves without writing anything back; Material is changed only inside SaveBtnClicked and
        /// DeleteBtnClicked.
        /// </summary>
        private async void CancelBtnClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Gathers every failing rule into one message and shows it in a single alert. The
        /// separator stays empty for the first failure and becomes ", " after it. For example, an
        /// empty quantity and an empty description produce Locale.checkFields followed by the
        /// quantity message, ", ", and the description message.
        /// </summary>
        private async Task<bool> ValidateFields()
        {
            var pass = true;
            var sb = new StringBuilder();
            var separator = "";

            // A quantity that is empty or won't parse as a double fails. Any messages the entry
            // itself reports are added after the required-field text.
            if (string.IsNullOrEmpty(QuantityEntry.Value) || !double.TryParse(QuantityEntry.Value, out double quantity))
            {
                sb.Append(separator + Locale.err_rsn_qtyReq);
                if (QuantityEntry.ErrorMessages.Count > 0)
                {
                    foreach (var m in QuantityEntry.ErrorMessages)
                    {
                        sb.Append(" " + m);
                    }
                }
                separator = ", ";
                pass = false;
            }

            if (string.IsNullOrEmpty(DescriptionEntry.Value))
            {
                sb.Append(separator + Locale.err_rsn_itemDescReq);
                separator = ", ";
                pass = false;
            }

            // Price is optional, because an empty value is saved as 0. It fails only when the
            // entry reports its own errors.
            if (UnitPriceEntry.ErrorMessages.Count > 0)
            {
                sb.Append(separator + Locale.price);
                foreach (var m in UnitPriceEntry.ErrorMessages)
                {
                    sb.Append(" " + m);
                }
                pass = false;
            }

            if (!pass)
            {
                await DisplayAlert(Locale.err_err, Locale.checkFields + sb.ToString(), Locale.ok);
            }

            return pass;
        }

        /// <summary>
        /// The fields are checked before anything is copied, so a failed check leaves Material as
        /// it was.
        /// </summary>
        private async void SaveBtnClicked(object sender, System.EventArgs e)
        {
            if (!await ValidateFields())
            {
                return;
            }
            try
            {
                // Disabling the button stops a second tap from sending a second save. The finally
                // block turns it back on on every path, including the early return after an
                // expired login.
                SaveButton.IsEnabled = false;
                // With no picked type, ItemTypeId becomes 0.
                Material.ItemTypeId = SelectedItemType != null ? SelectedItemType.ID : 0;
                Material.ItemDescription = DescriptionEntry.Text;
                // ValidateFields already parsed this value with double.TryParse, so this
                // conversion uses the same text. Any exception from the price conversion or the
                // DAL is caught below and shown as an alert.
                Material.Quantity = Convert.ToDouble(QuantityEntry.Value);
                Material.UnitPrice = string.IsNullOrEmpty(UnitPriceEntry.Value) ? 0 : Convert.ToDecimal(UnitPriceEntry.Value);

                // The second argument is true only when the material belongs to a positive work
                // order ID and GetErrorsForWO returns null or an empty string for that order.
                var response = await DAL.SaveMaterial(
                    Material,
                    Material.WorkOrderId > 0 && string.IsNullOrEmpty(DAL.GetErrorsForWO(Material.WorkOrderId))
                );

                // On an expired login the user is sent back to the root page, and MaterialSaved is
                // not raised.
                if (response.AuthenticationRequired)
                {
                    await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                    await Navigation.PopToRootAsync();
                    return;
                }

                if (response.Item != null)
                {
                    // The event carries the item returned by the DAL, not the local Material, so
                    // listeners get the saved version.
                    MaterialSaved?.Invoke(this, new MaterialSavedEventArgs(response.Item));
                    await Navigation.PopAsync();
                }
                else
                {
                    // A response with no item is treated as a failure; the page stays open so the
                    // user can retry.
                    await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                SaveButton.IsEnabled = true;
            }
        }

        private async void DeleteBtnClicked()
        {
            if (await DisplayAlert(Locale.confirm, Locale.confirm_deleteMat, Locale.yes, Locale.cancel))
            {
                // The flag is set before saving, so the save below sends the material as deleted.
                Material.IsDeleted = true;
                // IDs of 0 or below go through the local DeleteMaterial call. There is no response
                // to check on that path, so it goes straight to the event.
                if (Material.ID <= 0)
                {
                    DAL.DeleteMaterial(Material.ID);
                    // Material for unsaved work order so no need to save
                }
                else
                {
                    // The false argument means this save never takes the GetErrorsForWO path that
                    // SaveBtnClicked uses.
                    var response = await DAL.SaveMaterial(Material, false);
                    if (response.AuthenticationRequired)
                    {
                        // Clearing the flag on each failure path leaves the in-memory Material as
                        // it was before the delete attempt.
                        Material.IsDeleted = false;
                        await DisplayAlert(Locale.tokenExpired, Locale.loginRedirect, Locale.ok);
                        await Navigation.PopToRootAsync();
                        return;
                    }
                    if (response.Item == null)
                    {
                        Material.IsDeleted = false;
                        await DisplayAlert(Locale.err_err, response.ErrorMessage, Locale.ok);
                        return;
                    }
                }
                // On both delete paths the event carries the local Material with IsDeleted set to
                // true, not a DAL response item.
                MaterialSaved?.Invoke(this, new MaterialSavedEventArgs(Material));
                await Navigation.PopAsync();
            }
        }
    }
}
