/*
 * Builds a bordered card that shows where WO applies and whom to contact, adding each section only
 * when its source fields on WO have text. The top row reads the property record through SetupDAL
 * to decide whether a notebook icon appears, and tapping it opens the property's notebook HTML in
 * a viewer page. The caller phone and email labels carry tap handlers: one confirms, checks the
 * phone permission and dials, and the other opens an email draft. The handlers read WO again when
 * tapped, not when the card is built, so they use whatever values WO holds at that moment.
 */
using TALRAREL.Mobile.Views;
using FacilityManager.Models;
using System;
using System.Linq;
using System.IdentityModel.Tokens.Jwt;
using FacilityManager.DAL;
using FacilityManager.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Controls;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using PhoneNumbers;
using FacilityManager.Interfaces;

namespace FacilityManager.Pages
{
    public partial class WOPage : talrarelBaseContentPage
    {
        /// <summary>
        /// Builds a new frame and control tree on each call; it only reads WO and the property
        /// lookup and sets no page state.
        /// </summary>
        private talrarelFrame GetLocationFrame()
        {
            talrarelLabel PropertyName = new talrarelLabel()
            {
                LabelType = LabelTypes.SectionSubTitle,
                Margin = 0,
                Padding = 0,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                Text = WO.PropertyName
            };
            // The property name and the optional notebook icon share this horizontal row, 10 units
            // apart.
            talrarelStackLayout sl = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, Padding = 0, Margin = 0, Spacing = 10 };
            sl.Children.Add(PropertyName);

            // A missing property record still leaves the name row in place; only the notebook icon
            // depends on it.
            var woProp = SetupDAL.GetProperty(WO.PropertyId);
            if (woProp != null)
            {
                // Notebook text that is empty or only whitespace adds no icon, so the icon never
                // opens an empty viewer.
                if (!string.IsNullOrWhiteSpace(woProp.Notebook))
                {
                    // The Material Icons font is needed so that the enum's description text
                    // renders as the book glyph.
                    talrarelLabel NotebookLabel = new talrarelLabel()
                    {
                        FontFamily = MaterialIconsUtil.GetMIPlatformFontFamily(),
                        FontSize = 18,
                        TextColor = Xamarin.Forms.Color.FromHex(talrarelStyle.Variables.Colors.Info),
                        Text = IconSet.md_Book.GetDescription().ToString(),
                        Margin = 0,
                        Padding = 0
                    };
                    var tapGestureNotebook = new TapGestureRecognizer();
                    // The handler captures woProp, so the notebook shown is the one read when the
                    // card was built, and it is pushed onto this page's navigation stack.
                    tapGestureNotebook.Command = new Command(async () =>
                    {
                        await Navigation.PushAsync(new HTMLViewerPage(LocalizationResources.Locale.propNotebook, woProp.Notebook));
                    });
                    NotebookLabel.GestureRecognizers.Add(tapGestureNotebook);
                    sl.Children.Add(NotebookLabel);
                }
            }
            talrarelStackLayout PropStack = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, Padding = 0, Margin = 0 };
            PropStack.Children.Add(sl);
            
            // The city, state and ZIP line appears only together with Address2; with Address2
            // empty, a set City is not shown at all.
            if (!string.IsNullOrEmpty(WO.Address2))
            {
                talrarelStackLayout Addr = new talrarelStackLayout();
                Addr.Padding = 0;
                Addr.Margin = 0;
                Addr.Spacing = 0;
                Addr.Orientation = StackOrientation.Vertical;
                Addr.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.Address2, TextColor = Xamarin.Forms.Color.Black });
                // Builds the line as City, a comma and space, State, a space, then ZipCode. City
                // "A", State "B" and ZipCode "1" give "A, B 1". Null parts concatenate as empty
                // text.
                Addr.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.City + ", " + WO.State + " " + WO.ZipCode, TextColor = Color.Black });
                PropStack.Children.Add(Addr);
            }

            // Groups the building, floor, location and unit rows. Each row is a localized caption
            // with a trailing space, then the value in black.
            talrarelStackLayout BuildingFloorUnit = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            BuildingFloorUnit.Margin = 0;
            BuildingFloorUnit.Padding = 0;
            if (!string.IsNullOrEmpty(WO.BuildingCode))
            {
                talrarelStackLayout buildingStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                buildingStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = LocalizationResources.Locale.building + " " });
                buildingStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.BuildingCode, TextColor = Color.Black });
                BuildingFloorUnit.Children.Add(buildingStack);
            }
            if (!string.IsNullOrEmpty(WO.FloorCode))
            {
                talrarelStackLayout floorStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                floorStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = LocalizationResources.Locale.floor + " " });
                floorStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.FloorCode, TextColor = Color.Black });
                BuildingFloorUnit.Children.Add(floorStack);
            }
            if (!string.IsNullOrEmpty(WO.LocationDescription))
            {
                talrarelStackLayout locationStack = new talrarelStackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                locationStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = LocalizationResources.Locale.location + " " });
                locationStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.LocationDescription, TextColor = Color.Black });
                BuildingFloorUnit.Children.Add(locationStack);
            }
            if (!string.IsNullOrEmpty(WO.UnitCode))
            {
                talrarelStackLayout UnitStack = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                UnitStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = LocalizationResources.Locale.unit + " " });
                UnitStack.Children.Add(new talrarelLabel() { LabelType = LabelTypes.Default, Text = WO.UnitCode, TextColor = Color.Black });
                BuildingFloorUnit.Children.Add(UnitStack);
            }
            // Adds the group only when at least one of the four codes had text, so no empty stack
            // takes space in the card.
            if (BuildingFloorUnit.Children.Count > 0)
            {
                PropStack.Children.Add(BuildingFloorUnit);
            }

            talrarelStackLayout rowStack = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            // The tenant caption and name are stacked vertically, and both appear only when
            // TenantName has text.
            if (!string.IsNullOrEmpty(WO.TenantName))
            {
                rowStack.Children.Add(new talrarelLabel() { Text = LocalizationResources.Locale.tenant, LabelType = LabelTypes.Default });
                rowStack.Children.Add(new talrarelLabel() { Text = WO.TenantName, LabelType = LabelTypes.Default, TextColor = Color.Black });
                PropStack.Children.Add(rowStack);
            }

            // This check uses IsNullOrEmpty, but the inner checks use IsNullOrWhiteSpace.
            // Whitespace-only caller fields can therefore enter this block and still create no
            // labels. The count check further down then drops the section.
            if (!string.IsNullOrEmpty(WO.CallerName) || !string.IsNullOrEmpty(WO.CallerPhone) || !string.IsNullOrEmpty(WO.CallerEmail))
            {
                talrarelStackLayout rowStack2 = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal };
                rowStack2.Padding = 0;
                rowStack2.Margin = 0;
                if (!string.IsNullOrWhiteSpace(WO.CallerName))
                {
                    // Appends the " : " separator only when a phone follows. CallerName "X" with a
                    // phone gives "X : ", and with no phone gives just "X".
                    talrarelLabel CallerName = new talrarelLabel() { Text = WO.CallerName + ((string.IsNullOrWhiteSpace(WO.CallerPhone) || string.IsNullOrWhiteSpace(WO.CallerName)) ? "" : " : "), LabelType = LabelTypes.Default, TextColor = Color.Black };
                    rowStack2.Children.Add(CallerName);
                }
                if (!string.IsNullOrWhiteSpace(WO.CallerPhone))
                {
                    // Shows the number as formatted by Common and colors it with the theme's Info
                    // color to mark it as tappable.
                    talrarelLabel CallerPhone = new talrarelLabel
                    {
                        BackgroundColor = Color.Transparent,
                        Text = Common.FormatPhoneNumber(WO.CallerPhone),
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                        Padding = 0,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Command = new Command(async () =>
                    {
                        // A parsed, initialized number is rebuilt as "+" followed by the country
                        // code and the national number before formatting. Country code 1 and
                        // national number 5551234567 give "+15551234567". Input that cannot be
                        // parsed is dialed as stored.
                        PhoneNumber pn = Common.GetPhoneNumber(WO.CallerPhone);
                        var toCall = "";
                        if (pn.IsInitialized)
                        {
                            toCall = Common.FormatPhoneNumber($"+{pn.CountryCode}{pn.NationalNumber}");
                        }
                        else
                        {
                            toCall = WO.CallerPhone;
                        }

                        // The number goes on its own line inside the localized confirmation text,
                        // and nothing is dialed unless the user chooses yes.
                        bool confirmed = await DisplayAlert(LocalizationResources.Locale.confirm, string.Format(LocalizationResources.Locale.confirm_Call, "\n" + toCall), LocalizationResources.Locale.yes, LocalizationResources.Locale.cancel);
                        if (confirmed)
                        {
                            var p = DependencyService.Get<IPermissions>();
                            // The permission is requested only when it is not already granted. A
                            // refusal shows an error and returns before any call is placed.
                            if (!p.CheckPermissionStatus(FMPermissionsEnum.Phone))
                            {
                                var permsGranted = await p.RequestPermissionsAsync(FMPermissionsEnum.Phone);
                                if (!permsGranted)
                                {
                                    await DisplayAlert(LocalizationResources.Locale.err_err, LocalizationResources.Locale.err_rsn_noPerm, LocalizationResources.Locale.ok);
                                    return;
                                }
                            }
                            Util.MakePhoneCall(toCall);
                        }
                    });
                    CallerPhone.GestureRecognizers.Add(tapGestureRecognizer);
                    rowStack2.Children.Add(CallerPhone);
                }

                // The contact section always starts with its caption. That is why the check below
                // needs more than one child before the section is shown.
                talrarelStackLayout rowStack4 = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                rowStack4.Children.Add(new talrarelLabel() { Text = LocalizationResources.Locale.contact, LabelType = LabelTypes.Default });
                // The name and phone row is added only if it received at least one label.
                if (rowStack2.Children.Count() > 0)
                {
                    rowStack4.Children.Add(rowStack2);
                }
                if (!string.IsNullOrEmpty(WO.CallerEmail))
                {
                    talrarelLabel CallerEmail = new talrarelLabel
                    {
                        BackgroundColor = Color.Transparent,
                        Text = WO.CallerEmail,
                        TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                        Padding = 0,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Command = new Command(() =>
                    {
                        // The greeting uses the first space-separated word of CallerName. "A B"
                        // gives "Hello A," and a blank name gives "Hello,". The three newlines
                        // leave room in the body for the user's text.
                        string preBody = "Hello" + (string.IsNullOrWhiteSpace(WO.CallerName) ? "" : (" " + WO.CallerName.Split(' ')[0])) + ",\n\n\n";
                        // WO's brief description becomes the email subject, and the greeting
                        // becomes the start of the body.
                        Common.MakeEmail(WO.CallerEmail, WO.BriefDescription, preBody);
                    });
                    CallerEmail.GestureRecognizers.Add(tapGestureRecognizer);
                    rowStack4.Children.Add(CallerEmail);
                }
                if (rowStack4.Children.Count > 1)
                {
                    PropStack.Children.Add(rowStack4);
                }
            }


            // Access notes get a caption and a black value in their own vertical stack.
            if (!string.IsNullOrEmpty(WO.AccessNotes))
            {
                talrarelStackLayout rowStack5 = new talrarelStackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
                rowStack5.Children.Add(new talrarelLabel() { Text = LocalizationResources.Locale.aNotes, LabelType = LabelTypes.Default });
                rowStack5.Children.Add(new talrarelLabel() { Text = WO.AccessNotes, LabelType = LabelTypes.Default, TextColor = Color.Black });
                PropStack.Children.Add(rowStack5);
            }

            // The tenant notes caption and text are added directly to the main stack rather than
            // grouped, so they follow its default spacing.
            if (!string.IsNullOrWhiteSpace(WO.TenantNotes))
            {
                talrarelLabel tenantNotes = new talrarelLabel() { LabelType = LabelTypes.Default, Text = LocalizationResources.Locale.tNotes };
                talrarelLabel tenantNotes_ = new talrarelLabel { LabelType = LabelTypes.Default, TextColor = Color.Black, Text = WO.TenantNotes };
                PropStack.Children.Add(tenantNotes);
                PropStack.Children.Add(tenantNotes_);
            }

            // The frame's background and border colors come from the theme variables, and the
            // assembled vertical stack becomes its only content.
            talrarelFrame LocationFrame = new talrarelFrame()
            {
                Padding = 16,
                BackgroundColor = Color.FromHex(talrarelStyle.Variables.Colors.CellBackground),
                BorderColor = Color.FromHex(talrarelStyle.Variables.Colors.Divider),
                BorderThickness = 1f,
                Content = PropStack
            };
            return LocationFrame;
        }

    }
}
