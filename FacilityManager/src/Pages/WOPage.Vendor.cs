/*
 * Builds the vendor card of the work order page, whose body swaps between a read-only contact view
 * and an edit view holding a vendor lookup and a save label. The pending vendor choice lives in
 * two local variables that the lambdas capture. The lookup's action event updates them, save
 * copies them onto WO and persists it, and cancel resets them to the stored vendor. Lookup items
 * are fetched once by property when editing first opens. SetVendorContact runs once after the
 * controls are built and again after each successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FacilityManager.Controls;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using PhoneNumbers;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Returns the finished card and assigns the page fields VendorLookup, VendorLabel,
        /// VendorPhoneLabel, VendorEmailLabel, VendorPhoneStack and VendorEmailStack, so calling it
        /// again replaces the controls those fields point to.
        /// </summary>
        private talrarelFrame GetVendorFrame()
        {
            var editIcon = new talrarelLabel
            {
                Text = IconSet.fa_Edit.GetDescription().ToString(),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                IsVisible = false
            };

            // Visible only while the edit view occupies the body frame; the edit and cancel icons
            // take turns being shown.
            var cancelIcon = new talrarelLabel
            {
                Text = IconSet.fa_TimesCircle.GetDescription().ToString(),
                FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Danger),
                IsVisible = false,
            };

            // Editing is offered only when the work order is not completed or canceled, the page
            // is not read-only, no proposal has been accepted and the user holds the add-vendor
            // permission. These checks run once, when the card is built.
            if (IsCompletedOrCanceled == false && ReadOnly == false && DAL.HasAcceptedProposal(WO.ID) == false
                && FMSession.CheckElementPermission("FM_WORKORDERSADDVENDOR"))
            {
                editIcon.IsVisible = true;
            }

            var vendorHeaderFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = 
                    new talrarelStackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            new talrarelLabel
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.SecondaryText),
                                FontSize = talrarelStyle.Variables.FontSizes.Large,
                                Text = Locale.vendor
                            },
                            editIcon,
                            cancelIcon
                        }
                    }
            };

            // The pending choice starts as the stored vendor, so a save without a fresh pick
            // compares equal and makes no server call.
            var newVendorId = WO.VendorId;
            var newVendorName = WO.VendorName;
            VendorLookup = new LookupControl(false, true)
            {
                Placeholder = Locale.vendor
            };
            // A canceled lookup leaves the pending choice untouched. A confirmed lookup with
            // nothing selected sets id 0 and an empty name; for example, with WO.VendorId 42 a
            // later save sees 0 != 42 and stores no vendor.
            VendorLookup.OnLookupAction += (sender, e) =>
            {
                if (!e.DidCancel)
                {
                    // Only the first selected item is taken, even if the lookup returns several.
                    var selectedVendorItem = VendorLookup.GetSelectedItems().FirstOrDefault();
                    if (selectedVendorItem != null)
                    {
                        newVendorId = selectedVendorItem.Id;
                        newVendorName = selectedVendorItem.PlaceholderLabel;
                    }
                    else
                    {
                        newVendorId = 0;
                        newVendorName = "";
                    }
                }
            };

            var saveButton = new talrarelLabel
            {
                Text = Locale.save,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
            };

            VendorLabel = new talrarelLabel
            {
                Text = "",
                FontSize = 18,
            };

            VendorPhoneLabel = new talrarelLabel
            {
                Text = "",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 14,
            };

            VendorEmailLabel = new talrarelLabel
            {
                Text = "",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontSize = 14,
            };

            // The phone and email rows start hidden with empty text and are not made visible
            // anywhere in this method.
            VendorPhoneStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 15,
                Children =
                {
                    new talrarelLabel
                    {
                        Text = IconSet.fa_Phone.GetDescription().ToString(),
                        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                        FontSize = 14,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                    },
                    VendorPhoneLabel
                },
                IsVisible = false
            };

            VendorEmailStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Margin = 0,
                Spacing = 15,
                Children =
                {
                    new talrarelLabel
                    {
                        Text = IconSet.fa_Envelope.GetDescription().ToString(),
                        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
                        FontSize = 14,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info)
                    },
                    VendorEmailLabel
                },
                IsVisible = false
            };

            // The contact and edit layouts are built once and swapped in and out of
            // vendorBodyFrame.Content, so the lookup keeps its items and selection between edits.
            var contactStack = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    VendorLabel,
                    VendorPhoneStack,
                    VendorEmailStack
                }
            };

            var vendorEditContent = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Margin = 0,
                Children =
                {
                    VendorLookup,
                    saveButton
                }
            };

            var vendorBodyFrame = new talrarelFrame
            {
                Padding = 16,
                Margin = 0,
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = contactStack
            };

            // Runs only after every contact label and stack above has been assigned.
            SetVendorContact();

            saveButton.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = new Command(async () => {
                    // When the choice is unchanged, the server call is skipped but the view still
                    // returns to contact details below.
                    if (newVendorId != WO.VendorId)
                    {
                        // The previous values are kept so a failed save can put WO back the way it
                        // was.
                        var oldVendorId = WO.VendorId;
                        var oldVendorName = WO.VendorName;
                        // WO is changed before the call because SaveWorkOrder takes the whole work
                        // order object.
                        WO.VendorId = newVendorId;
                        WO.VendorName = newVendorName;
                        try
                        {
                            ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_save);
                            var doWOResponse = await DAL.SaveWorkOrder(WO, true, true);
                            // A result counts as saved if either Success is set or an Item came
                            // back. Otherwise its ErrorMessage is thrown so the alert and rollback
                            // in the catch handle both failure paths.
                            if (doWOResponse.Success || doWOResponse.Item != null)
                            {
                                SetVendorContact();
                            }
                            else
                            {
                                throw new Exception(doWOResponse.ErrorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The rollback runs after the alert is dismissed. The pending choice
                            // is not reset, so tapping save again retries the same vendor.
                            await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                            WO.VendorId = oldVendorId;
                            WO.VendorName = oldVendorName;
                        }
                        finally
                        {
                            // Runs on every path, including after the awaited alert in the catch
                            // returns.
                            ActivityIndicator.HideActivityIndicatorDialog();
                        }
                    }

                    // Whether the save worked or failed, the body returns to contact details.
                    vendorBodyFrame.Content = contactStack;
                    cancelIcon.IsVisible = false;
                    // The edit icon comes back only when the work order still has no accepted
                    // proposal.
                    if (!DAL.HasAcceptedProposal(WO.ID))
                    {
                        editIcon.IsVisible = true;
                    }
                })
            });

            cancelIcon.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = new Command(() => {
                    vendorBodyFrame.Content = contactStack;
                    cancelIcon.IsVisible = false;
                    // Cancel drops the view back to contact details and resets the pending choice
                    // to the stored vendor, so a later save without a fresh pick stores nothing new.
                    newVendorId = WO.VendorId;
                    newVendorName = WO.VendorName;
                    // Unlike the save path, cancel shows the edit icon again without checking for
                    // an accepted proposal.
                    editIcon.IsVisible = true;
                })
            });

            editIcon.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = new Command(async () => {
                    // Items are fetched only when the lookup has none, so later edits reuse the
                    // first successful load.
                    if (VendorLookup.Items == null || VendorLookup.Items.Count() == 0)
                    {
                        ActivityIndicator.ShowActivityIndicatorDialog(Locale.load_data);

                        var scriptedReportResult = await ACDAL.GetVendorAutocompleteData(WO.PropertyId);

                        // The indicator is hidden before the result is checked, so it never stays
                        // up behind the error alert.
                        ActivityIndicator.HideActivityIndicatorDialog();

                        if (scriptedReportResult.Success)
                        {
                            VendorLookup.Items = scriptedReportResult.Item;
                        }
                        else
                        {
                            await DisplayAlert(Locale.err_err, scriptedReportResult.ErrorMessage, Locale.ok);
                            // On a failed load the method returns while the contact view is still
                            // shown and the icons are unchanged.
                            return;
                        }
                    }
                    // Each time editing opens, the lookup is preselected with the stored vendor
                    // rather than an earlier abandoned pick.
                    VendorLookup.SetSelectedItems(new List<long> { WO.VendorId });
                    vendorBodyFrame.Content = vendorEditContent;
                    editIcon.IsVisible = false;
                    cancelIcon.IsVisible = true;
                })
            });

            VendorPhoneLabel.GestureRecognizers.Add(new TapGestureRecognizer() {
                Command = new Command(async () => {
                    // If the label text parses, the number is rebuilt as "+" plus the country code
                    // and national number before formatting; for example, country code 1 with
                    // national number 5551234567 becomes "+15551234567". Otherwise the raw label
                    // text is dialed.
                    var phoneInfo = Common.GetPhoneNumber(VendorPhoneLabel.Text);
                    var toCall = "";
                    if (phoneInfo.IsInitialized)
                    {
                        toCall = Common.FormatPhoneNumber($"+{phoneInfo.CountryCode}{phoneInfo.NationalNumber}");
                    }
                    else
                    {
                        toCall = VendorPhoneLabel.Text;
                    }
                    // The number appears on its own line inside the confirmation message.
                    bool accepted = await this.DisplayAlert(Locale.confirm, string.Format(Locale.confirm_Call, "\n" + toCall), Locale.yes, Locale.cancel);
                    if (accepted)
                    {
                        // Permission is checked only after the user agrees to call. A refused
                        // request shows an error and no call is placed.
                        var permissions = DependencyService.Get<IPermissions>();
                        if (!permissions.CheckPermissionStatus(FMPermissionsEnum.Phone))
                        {
                            if (!await permissions.RequestPermissionsAsync(FMPermissionsEnum.Phone))
                            {
                                await DisplayAlert(Locale.err_err, Locale.err_rsn_noPerm, Locale.ok);
                                return;
                            }
                        }
                        TALRAREL.Mobile.Utils.Util.MakePhoneCall(toCall, "", true);
                    }
                })
            });

            VendorEmailLabel.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(async () =>
            {
                // Before opening the email page, the work order's address fields are packed into
                // EntityInformation and its seven user-defined fields into a list, so
                // SendEmailPage receives them on WO. Both are rebuilt on every tap.
                WO.EntityInformation = new EntityInfo()
                {
                    Address = new Address()
                    {
                        Address1 = WO.Address1,
                        Address2 = WO.Address2,
                        City = WO.City,
                        State = WO.State,
                        ZipCode = WO.ZipCode,
                        Country = WO.Country
                    }
                };
                WO.UserDefinedFields = new List<string> { WO.UserDefined1, WO.UserDefined2, WO.UserDefined3, WO.UserDefined4, WO.UserDefined5, WO.UserDefined6, WO.UserDefined7 };
                await Navigation.PushAsync(new SendEmailPage(WO));
                    
            })});

            // The header sits directly above the body with no spacing, so their borders meet.
            var layout = new talrarelStackLayout()
            {
                Spacing = 0,
                Margin = 0,
                Padding = 0,
                Children =
                {
                    vendorHeaderFrame,
                    vendorBodyFrame
                }
            };

            // The outer frame has zero padding so the inner frames' borders line up with its edge.
            return new talrarelFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1,
                Content = layout
            };
        }
    }
}
