/*
 * Builds a page where the user picks one of four ways to add a connection profile: Caldanex One by
 * email, Café by company code, QR code scan, or manual entry. It then acts on that choice.
 * RenderLayout creates one bordered frame per method, shows each frame only when its
 * talrarelConfigurations flag is on, and wires every radio-style checkbox and label tap to
 * SelectAuthenticationMode. That method keeps the selection flags, the checkboxes and the two
 * entries in step. The Proceed tile calls NextButtonClicked, which runs Validate and then
 * FetchProfiles. FetchProfiles calls a service or DAL fetch, checks a permission, or pushes
 * another page. The AuthenticationMethod property is set as a side effect of the selection flags,
 * and Validate, NextButtonClicked and FetchProfiles all branch on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Resources;
using TALRAREL.Mobile.Interfaces;
using System.ComponentModel;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Opened from another talrarelBaseContentPage3, which is passed in as the sender. Every later
    /// page and every rebuilt navigation root is built around that sender, or around a new instance
    /// of its type.
    /// </summary>
    public class talrarelAddUserProfile : talrarelBaseContentPage3, INotifyPropertyChanged
    {
        #region Controls

        /// <summary>
        /// Validate, FetchCaldanexOneProfiles and the tenant lookup read this entry's Text
        /// directly. They never read the EmailAddress property.
        /// </summary>
        talrarelEntry entryEmailAddress;
        /// <summary>
        /// Its Text is the company code handed to SyncCompanyProfile. Its MaxLength is 12.
        /// </summary>
        talrarelEntry entryCompanyCode;
        /// <summary>
        /// Created only when the email matches two or more tenants. Its SelectionChanged handler
        /// reads the chosen item back from this field.
        /// </summary>
        talrarelLookup lookupCaldanexOneTenants;
        /// <summary>
        /// Holds the four method frames, stacked top to bottom in the order they are added:
        /// Caldanex One, Café, QR code, Manual.
        /// </summary>
        talrarelStackLayout layoutAuthMode;
        talrarelStackLayout layoutContent;
        /// <summary>
        /// Bottom bar that holds the busy animator and the Proceed tile. It is added as its own
        /// content layer instead of being placed inside the scroll view.
        /// </summary>
        talrarelStackLayout layoutNextIconTile;
        talrarelCheckBox checkboxCaldanexOne;
        talrarelCheckBox checkboxCafe;
        talrarelCheckBox checkboxQRCode;
        talrarelCheckBox checkboxManual;
        /// <summary>
        /// Wraps iconLoading. Both stay hidden until a Caldanex One or Café fetch starts, and are
        /// hidden again when the await returns.
        /// </summary>
        talrarelAnimator animatorLoading;
        talrarelIconTile iconTileNext;
        talrarelIcon iconLoading;

        #endregion

        #region Other Variables

        /// <summary>
        /// One DAL instance shared by OnAppearing, the tenant flow and the Café flow, for reading
        /// and saving connection profiles.
        /// </summary>
        talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// The page that opened this one. Pushed pages receive it, and the single-tenant and
        /// single-Café-profile paths make it the root of the new MainPage.
        /// </summary>
        talrarelBaseContentPage3 parentPage;
        /// <summary>
        /// Filled by CreateCafeConnectionProfiles and read by FetchCafeProfiles after the await. It
        /// is rebuilt only when company profiles came back. FetchCafeProfiles reads it only after a
        /// true result, and a true result is only possible after the rebuild.
        /// </summary>
        List<ConnectionProfile> listConnectionProfile;

        /// <summary>
        /// Theme names from the constructor. They are forwarded to every page this one pushes.
        /// </summary>
        string sThemeFileName = "";
        string sVariationThemeName = "";

        bool isCaldanexOneSetupSelected = false;
        bool isCafeSetupSelected = false;
        bool isQRCodeAutoSetupSelected = false;
        bool isManualSetupSelected = false;

        #endregion

        #region Properties

        /// <summary>
        /// Changed only when one of the four flags is set to true. Clearing a flag leaves it as it
        /// was, so it always names the method selected most recently.
        /// </summary>
        public AuthenticationMethods AuthenticationMethod { get; set; }
        /// <summary>
        /// Setting this to true clears the other three flags through their own setters. Those calls
        /// pass false, so they change no method and trigger no further setters. Example: true here
        /// sets the method to CaldanexOne, then sets Café, QR code and Manual to false, and the
        /// chain stops there.
        /// </summary>
        public bool IsCaldanexOneSetupSelected
        {
            get { return isCaldanexOneSetupSelected; }
            set
            {
                isCaldanexOneSetupSelected = value;

                if (value == true)
                {
                    AuthenticationMethod = AuthenticationMethods.CaldanexOne;
                    IsCafeSetupSelected = false;
                    IsQRCodeSetupSelected = false;
                    IsManualSetupSelected = false;
                }
            }
        }
        /// <summary>
        /// Same rule as the Caldanex One flag: true makes Café the method and clears the other
        /// three, while false only clears this flag.
        /// </summary>
        public bool IsCafeSetupSelected
        {
            get { return isCafeSetupSelected; }
            set
            {
                isCafeSetupSelected = value;

                if (value == true)
                {
                    AuthenticationMethod = AuthenticationMethods.Café;
                    IsCaldanexOneSetupSelected = false;
                    IsQRCodeSetupSelected = false;
                    IsManualSetupSelected = false;
                }
            }
        }
        public bool IsQRCodeSetupSelected
        {
            get { return isQRCodeAutoSetupSelected; }
            set
            {
                isQRCodeAutoSetupSelected = value;

                if (value == true)
                {
                    AuthenticationMethod = AuthenticationMethods.QRCode;
                    IsCaldanexOneSetupSelected = false;
                    IsCafeSetupSelected = false;
                    IsManualSetupSelected = false;
                }
            }
        }
        /// <summary>
        /// Manual follows the same rule. When no other method is enabled, SetSelectedOption selects
        /// Manual through SelectAuthenticationMode.
        /// </summary>
        public bool IsManualSetupSelected
        {
            get { return isManualSetupSelected; }
            set
            {
                isManualSetupSelected = value;

                if (value == true)
                {
                    AuthenticationMethod = AuthenticationMethods.Manual;
                    IsCaldanexOneSetupSelected = false;
                    IsCafeSetupSelected = false;
                    IsQRCodeSetupSelected = false;
                }
            }
        }
        /// <summary>
        /// These names match the binding paths given to the two entries. The validation and fetch
        /// code reads the entries' Text instead of these properties.
        /// </summary>
        public string EmailAddress { get; set; }
        public string CompanyCode { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The theme names go both to the base page and to fields, so they can be passed on to
        /// later pages.
        /// </summary>
        public talrarelAddUserProfile(talrarelBaseContentPage3 sender, string themeFileName = "", string variationThemeName = "") : base(themeFileName: themeFileName, variationThemeName: variationThemeName)
        {
            parentPage = sender;
            this.sThemeFileName = themeFileName;
            this.sVariationThemeName = variationThemeName;
            // Reset on every construction. Only a successful Caldanex One tenant selection sets it
            // back to true.
            talrarelConfigurations.DoImportCaldanexOneProfiles = false;
            RenderLayout();

        }

        #endregion
        /// <summary>
        /// Runs on every appearance, so coming back after a profile was added updates the icon.
        /// PageIcon is shown when at least one connection profile is stored and hidden when none
        /// are.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(dalConnectionProfile.GetAllProfiles().Count > 0)
            {
                PageIcon.IsVisible = true;
            }
            else
            {
                PageIcon.IsVisible = false;
            }
        }
        #region General

        /// <summary>
        /// Called once, from the constructor. Tablets get centred, margined layouts, and phones get
        /// full-width ones. Every control field used later is assigned here, including the controls
        /// of hidden frames.
        /// </summary>
        void RenderLayout()
        {
            Title = FXResources.Settings_AuthenticationMode_Title;

            ScrollView sv = new ScrollView()
            {
                HorizontalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.FillAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.FillAndExpand,
                Margin = Device.Idiom == TargetIdiom.Tablet ? new Thickness(20, 20, 20, 20) : new Thickness(0, 0, 0, 0)
            };
            // content container
            layoutContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = Device.Idiom == TargetIdiom.Tablet ? new Thickness(20, 20, 20, 20) : new Thickness(0, 0, 0, 0)
            };
            // The scroll view's content is set here and set again below. The call to SetContent
            // uses whatever content is set last.
            sv.Content = layoutContent;
            // authentication modes
            layoutAuthMode = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10,
                Margin = Device.Idiom == TargetIdiom.Tablet ? new Thickness(0, 0, 0, 0) : new Thickness(5, 10, 5, 0)
            };
            sv.Content = layoutAuthMode;
            // Passes the scroll view to the base page marked as scrollable. The frames added to
            // layoutAuthMode after this call still show, because the scroll view's content is that
            // same layout object.
            SetContent(sv, hasScrollableView: true);

            // Visibility comes from the configuration flag, but the frame and its controls are
            // built either way. SelectAuthenticationMode and the entry updates therefore never
            // meet a null field.
            talrarelFrame frameCaldanexOne = new talrarelFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0,
                IsVisible = talrarelConfigurations.IsCaldanexOneSetupEnabled
            };
            talrarelStackLayout layoutCaldanexOneContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = new Thickness(0, 15, 50, 15)
            };
            frameCaldanexOne.Content = layoutCaldanexOneContent;
            // caldanex one checkbox
            checkboxCaldanexOne = new talrarelCheckBox()
            {
                CheckBoxType = talrarelCheckBox.CheckBoxTypes.RadioButton,
                Margin = new Thickness(8, 0, 0, 0),
                AccessibilityID = "acc_id_chk_yardione"
            };
            // Every change of this box's state routes to SelectAuthenticationMode with this box.
            // That method works out the rest of the selection.
            checkboxCaldanexOne.Toggled += (sender, e) => 
            {
                SelectAuthenticationMode(checkboxCaldanexOne);
            };
            layoutCaldanexOneContent.Children.Add(checkboxCaldanexOne);
            // label and entry container
            talrarelStackLayout layoutCaldanexOne = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            layoutCaldanexOneContent.Children.Add(layoutCaldanexOne);
            // caldanex one label
            talrarelLabel lblCaldanexOne = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.CaldanexOne,
                Margin = new Thickness(10, 5, 0, 0),
                AccessibilityID = "acc_id_lbl_yardione"
            };
            layoutCaldanexOne.Children.Add(lblCaldanexOne);

            // Tapping the title label checks the box and selects the method, so the label acts as
            // a larger touch target for the radio button.
            TapGestureRecognizer tgrStandard = new TapGestureRecognizer();
            lblCaldanexOne.GestureRecognizers.Add(tgrStandard);
            tgrStandard.Tapped += (sender2, e) =>
            {
                checkboxCaldanexOne.IsChecked = true;
                SelectAuthenticationMode(checkboxCaldanexOne);
            };
            // description label
            talrarelLabel lblCaldanexOneMsg = new talrarelLabel()
            {
                Text = "(" + FXResources.Settings_AddUserProfile_CaldanexOne + ")",
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(10, 0, 0, 0)
            };
            layoutCaldanexOne.Children.Add(lblCaldanexOneMsg);
            // email entry
            entryEmailAddress = new talrarelEntry
            {
                Placeholder = "Email Address",
                InputType = talrarelEntry.talrarelInputType.Email,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_txt_email"
            };
            // Binds the entry's Text and IsEnabled by property name. SelectAuthenticationMode also
            // sets IsEnabled directly whenever the selection changes.
            entryEmailAddress.SetBinding(talrarelEntry.TextProperty, "EmailAddress");
            entryEmailAddress.SetBinding(talrarelEntry.IsEnabledProperty, "IsCaldanexOneSetupSelected");
            ((talrarelStackLayout)layoutCaldanexOneContent.Children[1]).Children.Add(entryEmailAddress);

            // The frame is appended only after its inner layout holds the entry. The order of
            // these Add calls fixes the order on screen.
            layoutAuthMode.Children.Add(frameCaldanexOne);
            // cafe
            talrarelFrame frameCafe = new talrarelFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0,
                IsVisible = talrarelConfigurations.IsCafeSetupEnabled
            };

            talrarelStackLayout layoutCafeContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = new Thickness(0, 15, 50, 15)
            };
            frameCafe.Content = layoutCafeContent;
            // cafe checkbox
            checkboxCafe = new talrarelCheckBox()
            {
                CheckBoxType = talrarelCheckBox.CheckBoxTypes.RadioButton,
                Margin = new Thickness(8, 0, 0, 0),
                AccessibilityID = "acc_id_chk_cafe"
            };
            // Same wiring as Caldanex One: a toggle or a label tap both lead to
            // SelectAuthenticationMode with the Café box.
            checkboxCafe.Toggled += (sender, e) =>
            {
                SelectAuthenticationMode(checkboxCafe);
            };
            layoutCafeContent.Children.Add(checkboxCafe);
            // company label and entry container
            talrarelStackLayout layoutCafe = new talrarelStackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            layoutCafeContent.Children.Add(layoutCafe);
            // cafe label
            talrarelLabel lblCafe = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.Cafe,
                Margin = new Thickness(10, 5, 0, 0),
                AccessibilityID = "acc_id_lbl_cafe"
            };
            layoutCafe.Children.Add(lblCafe);

            TapGestureRecognizer tgrCafe = new TapGestureRecognizer();
            lblCafe.GestureRecognizers.Add(tgrCafe);
            tgrCafe.Tapped += (sender2, e) =>
            {
                checkboxCafe.IsChecked = true;
                SelectAuthenticationMode(checkboxCafe);
            };
            // description label
            talrarelLabel lblCafeMsg = new talrarelLabel()
            {
                Text = "(" + FXResources.Settings_AddUserProfile_Cafe + ")",
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(10, 0, 0, 0)
            };
            layoutCafe.Children.Add(lblCafeMsg);

            // company code entry
            entryCompanyCode = new talrarelEntry
            {
                Placeholder = "Enter Café Company Code",
                InputType = talrarelEntry.talrarelInputType.Text,
                MaxLength = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AccessibilityID = "acc_id_txt_company_code"
            };
            entryCompanyCode.SetBinding(talrarelEntry.TextProperty, "CompanyCode");
            // The company code entry can be edited only while Café is selected.
            // SelectAuthenticationMode enforces the same rule.
            entryCompanyCode.SetBinding(talrarelEntry.IsEnabledProperty, "IsCafeSetupSelected");
            ((talrarelStackLayout)layoutCafeContent.Children[1]).Children.Add(entryCompanyCode);

            // add frame in stack
            layoutAuthMode.Children.Add(frameCafe);
            // QRCode
            talrarelFrame frameQRCode = new talrarelFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0,
                IsVisible = talrarelConfigurations.IsQRCodeSetupEnabled
            };
            // The QR code and manual frames have no entry. Their inner layout holds only the title
            // and the description labels.
            talrarelStackLayout layoutQRCodeContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = new Thickness(0, 15, 50, 15)
            };
            frameQRCode.Content = layoutQRCodeContent;
            // qrcode checkbox
            checkboxQRCode = new talrarelCheckBox()
            {
                CheckBoxType = talrarelCheckBox.CheckBoxTypes.RadioButton,
                Margin = new Thickness(8, 0, 0, 0),
                AccessibilityID = "acc_id_chk_QRcode"
            };
            // Selecting QR code disables both entries, because this method needs no typed input.
            checkboxQRCode.Toggled += (sender, e) =>
            {
                SelectAuthenticationMode(checkboxQRCode);
            };
            layoutQRCodeContent.Children.Add(checkboxQRCode);
            // label container
            talrarelStackLayout layoutQRCode = new talrarelStackLayout();
            layoutQRCodeContent.Children.Add(layoutQRCode);
            // qrcode label
            talrarelLabel lblQRCode = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.QRCode,
                Margin = new Thickness(10, 5, 0, 0),
                AccessibilityID = "acc_id_lbl_QRcode"
            };
            layoutQRCode.Children.Add(lblQRCode);

            TapGestureRecognizer tgrQRCode = new TapGestureRecognizer();
            lblQRCode.GestureRecognizers.Add(tgrQRCode);
            tgrQRCode.Tapped += (sender2, e) =>
            {
                checkboxQRCode.IsChecked = true;
                SelectAuthenticationMode(checkboxQRCode);
            };
            // description label
            talrarelLabel lblQRCodeMsg = new talrarelLabel()
            {
                Text = "(" + FXResources.Settings_AddUserProfile_QRCode + ")",
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(10, 0, 0, 0)
            };
            layoutQRCode.Children.Add(lblQRCodeMsg);
            // add frame in stack
            layoutAuthMode.Children.Add(frameQRCode);
            // manual
            talrarelFrame frameManual = new talrarelFrame()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = Device.Idiom == TargetIdiom.Tablet ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand,
                BorderColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText),
                BorderThickness = 1,
                CornerRadius = 0,
                IsVisible = talrarelConfigurations.IsManualSetupEnabled
            };
            talrarelStackLayout layoutManualContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StackType = StackTypes.Cell,
                Padding = new Thickness(0, 15, 50, 15)
            };
            frameManual.Content = layoutManualContent;
            // manual checkbox
            checkboxManual = new talrarelCheckBox()
            {
                CheckBoxType = talrarelCheckBox.CheckBoxTypes.RadioButton,
                Margin = new Thickness(8, 0, 0, 0),
                AccessibilityID = "acc_id_chk_manual"
            };
            // Selecting Manual also disables both entries. The manual flow collects its data on
            // the page it pushes.
            checkboxManual.Toggled += (sender, e) =>
            {
                SelectAuthenticationMode(checkboxManual);
            };
            layoutManualContent.Children.Add(checkboxManual);
            // label container
            talrarelStackLayout layoutManual = new talrarelStackLayout();
            layoutManualContent.Children.Add(layoutManual);
            // manual label
            talrarelLabel lblManual = new talrarelLabel()
            {
                LabelType = LabelTypes.PageSubTitle,
                Text = FXResources.ManualSetup,
                Margin = new Thickness(10, 5, 0, 0),
                AccessibilityID = "acc_id_lbl_manual"
            };
            layoutManual.Children.Add(lblManual);

            TapGestureRecognizer tgrManual = new TapGestureRecognizer();
            lblManual.GestureRecognizers.Add(tgrManual);
            tgrManual.Tapped += (sender2, e) =>
            {
                checkboxManual.IsChecked = true;
                SelectAuthenticationMode(checkboxManual);
            };
            // description label
            talrarelLabel lblManualMsg = new talrarelLabel()
            {
                Text = "(" + FXResources.Settings_AddUserProfile_Manual + ")",
                LabelType = LabelTypes.SmallText,
                Margin = new Thickness(10, 0, 0, 0)
            };
            layoutManual.Children.Add(lblManualMsg);
            // add frame in stack
            layoutAuthMode.Children.Add(frameManual);

            // init settings
            SetSelectedOption();

            // add next icon
            iconTileNext = new talrarelIconTile
            {
                TileIcon = IconSet.md_Arrow_Forward,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor),
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Proceed",
                TextFontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0),
                TileShape = Shapes.Circle,
                AccessibilityID = "acc_id_icontile_next"
            };

            // The bottom bar uses the disabled-text colour at 30% as its background. It holds the
            // animator first and the tile second.
            layoutNextIconTile = new talrarelStackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = 0,
                Padding = 0,
                BackgroundColor = Theme.GetColor("30%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
            };

            // Its size is set at fetch time to the tile's current height, so the busy ring takes
            // up the same space as the hidden tile.
            iconLoading = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.fa_Circle,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IconColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                IconBackgroundColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor),
                Padding = 0,
                IsVisible = false,
                IconShape = Shapes.Circle
            };

            animatorLoading = new talrarelAnimator(iconLoading)
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 0,
                Padding = 0,
                IsVisible = false
            };

            // Each click goes to NextButtonClicked. That method disables the tile first, so a
            // second click cannot start a second fetch while one is running.
            iconTileNext.TileClicked += (sender, e) =>
            {
                NextButtonClicked();
            };

            layoutNextIconTile.Children.Add(animatorLoading);
            layoutNextIconTile.Children.Add(iconTileNext);

            // Added as a separate layer, so the Proceed bar stays in place while the frames
            // scroll.
            AddLayer(layoutNextIconTile, talrarelBaseContentPage3.LayerType.ContentLayer);

            // Bottom padding of the default tile height plus 5 lets the last frame scroll clear of
            // the bar, which sits over the scroll view.
            sv.Padding = new Thickness(0, 0, 0, Util.GetDefaultIconTileHeight() + 5); // extra space allocated for the next button

        }
        #endregion

        #region Events

        /// <summary>
        /// The tile stays disabled while work goes on. This method re-enables it only when
        /// validation fails. On success, the QR code, manual and fetch paths each re-enable it
        /// themselves.
        /// </summary>
        void NextButtonClicked()
        {
            iconTileNext.IsEnabled = false;

            if (Validate())
            {
                FetchProfiles();
            }
            else
            {
                // Only the Caldanex One and Café methods can fail validation. QR code and manual
                // setup always pass, so they have no message here.
                switch (AuthenticationMethod)
                {
                    case AuthenticationMethods.CaldanexOne:
                        DisplayToast("Please enter a valid Email Address to proceed.", ToastType.Error, "Email Address");
                        break;
                    case AuthenticationMethods.Café:
                        DisplayToast("Please enter a valid Company Code to proceed.", ToastType.Error, "Company Code");
                        break;
                }

                iconTileNext.IsEnabled = true;
            }
        }

        #endregion

        #region Auth Mode Selection

        /// <summary>
        /// This selects the first enabled method in the order Caldanex One, Café, QR code. Manual is
        /// the fallback even when manual setup itself is not enabled.
        /// </summary>
        void SetSelectedOption()
        {
            if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
            {
                SelectAuthenticationMode(checkboxCaldanexOne);
            }
            else if (talrarelConfigurations.IsCafeSetupEnabled)
            {
                SelectAuthenticationMode(checkboxCafe);
            }
            else if (talrarelConfigurations.IsQRCodeSetupEnabled)
            {
                SelectAuthenticationMode(checkboxQRCode);
            }
            else
            {
                SelectAuthenticationMode(checkboxManual);
            }
        }
        /// <summary>
        /// Selecting a method through its property already clears the other flags. The extra false
        /// assignments and checkbox unchecks are limited to methods enabled in configuration, so
        /// boxes in hidden frames are left as they are. The entries' IsEnabled is set directly as
        /// well. A checkbox that matches none of the four changes nothing.
        /// </summary>
        void SelectAuthenticationMode(talrarelCheckBox selectedOption)
        {
            if (selectedOption == checkboxCaldanexOne)
            {
                IsCaldanexOneSetupSelected = true;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    IsCafeSetupSelected = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    IsQRCodeSetupSelected = false;
                if (talrarelConfigurations.IsManualSetupEnabled)
                    IsManualSetupSelected = false;
                // Checks the chosen box explicitly. That matters when the call comes from
                // SetSelectedOption rather than from a tap.
                checkboxCaldanexOne.IsChecked = true;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    checkboxCafe.IsChecked = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    checkboxQRCode.IsChecked = false;
                if (talrarelConfigurations.IsManualSetupEnabled)
                    checkboxManual.IsChecked = false;
                // The email entry is usable only for Caldanex One, and the company code entry only
                // for Café. QR code and manual use neither.
                entryEmailAddress.IsEnabled = true;
                entryCompanyCode.IsEnabled = false;
            }
            else if (selectedOption == checkboxCafe)
            {
                // Same pattern for Café: set its flag, clear the enabled others, check its box and
                // uncheck the enabled others. Only the company code entry stays usable.
                IsCafeSetupSelected = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    IsCaldanexOneSetupSelected = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    IsQRCodeSetupSelected = false;
                if (talrarelConfigurations.IsManualSetupEnabled)
                    IsManualSetupSelected = false;
                checkboxCafe.IsChecked = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    checkboxCaldanexOne.IsChecked = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    checkboxQRCode.IsChecked = false;
                if (talrarelConfigurations.IsManualSetupEnabled)
                    checkboxManual.IsChecked = false;
                entryEmailAddress.IsEnabled = false;
                entryCompanyCode.IsEnabled = true;
            }
            else if (selectedOption == checkboxQRCode)
            {
                // QR code selection leaves both entries disabled. Any text already typed stays in
                // them but is not validated.
                IsQRCodeSetupSelected = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    IsCaldanexOneSetupSelected = false;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    IsCafeSetupSelected = false;
               if(talrarelConfigurations.IsManualSetupEnabled)
                    IsManualSetupSelected = false;
                checkboxQRCode.IsChecked = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    checkboxCaldanexOne.IsChecked = false;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    checkboxCafe.IsChecked = false;
                if (talrarelConfigurations.IsManualSetupEnabled)
                    checkboxManual.IsChecked = false;
                entryEmailAddress.IsEnabled = false;
                entryCompanyCode.IsEnabled = false;
            }
            else if (selectedOption == checkboxManual)
            {
                // Manual selection is the only one reachable when no method is enabled, since
                // SetSelectedOption falls back to it.
                IsManualSetupSelected = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    IsCaldanexOneSetupSelected = false;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    IsCafeSetupSelected = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    IsQRCodeSetupSelected = false;
                checkboxManual.IsChecked = true;
                if (talrarelConfigurations.IsCaldanexOneSetupEnabled)
                    checkboxCaldanexOne.IsChecked = false;
                if (talrarelConfigurations.IsCafeSetupEnabled)
                    checkboxCafe.IsChecked = false;
                if (talrarelConfigurations.IsQRCodeSetupEnabled)
                    checkboxQRCode.IsChecked = false;
                entryEmailAddress.IsEnabled = false;
                entryCompanyCode.IsEnabled = false;
            }
        }

        #endregion

        #region Validations

        /// <summary>
        /// Returns true for QR code and manual without any checks. For Caldanex One, the text must
        /// be non-blank and pass Util.IsEmailValid. For Café, the code must be non-blank and at
        /// least 12 characters, which the entry's MaxLength limits to exactly 12.
        /// </summary>
        bool Validate()
        {
            // A method is always set by the time this runs, because SetSelectedOption selects one
            // while the page is being built. QRCode and Manual fall to default and return true.
            switch (AuthenticationMethod)
            {
                case AuthenticationMethods.CaldanexOne:
                    if (!string.IsNullOrWhiteSpace(entryEmailAddress.Text))
                    {
                        // A non-blank email is accepted only if Util.IsEmailValid accepts it. Its
                        // result is returned as is.
                        return Util.IsEmailValid(entryEmailAddress.Text);
                    }
                    break;
                case AuthenticationMethods.Café:
                    // Example: "ABC123" has 6 characters and fails. A 12-character code passes,
                    // because the MaxLength of 12 allows nothing longer.
                    if (!string.IsNullOrWhiteSpace(entryCompanyCode.Text) && entryCompanyCode.Text.Length >= 12)
                    {
                        return true;
                    }
                    break;
                default:
                    return true;
            }

            // Reached only for CaldanexOne with blank text, or Café with blank or short text.
            return false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Dispatches the validated method. The Caldanex One and Café fetches are started without
        /// being awaited, and they manage the tile state themselves.
        /// </summary>
        async void FetchProfiles()
        {
            // Each case handles the tile itself. The fetch methods re-enable it after their await,
            // and QR code and manual re-enable it inline.
            switch (AuthenticationMethod)
            {
                case AuthenticationMethods.CaldanexOne:
                    FetchCaldanexOneProfiles();
                    break;
                case AuthenticationMethods.Café:
                    FetchCafeProfiles();
                    break;
                case AuthenticationMethods.QRCode:
                    // Re-enabled before the permission check, so the tile works again whether
                    // permission is granted or refused.
                    iconTileNext.IsEnabled = true;
                    if (await CheckCameraPermission())
                    {
                        await this.Navigation.PushAsync(new talrarelAddProfileViaQRCode(parentPage, sThemeFileName, sVariationThemeName));
                    }
                    else
                    {
                        // On iOS a refusal shows a toast here. On Android, CheckCameraPermission
                        // may already have shown the same message before requesting permission.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            DisplayToast("The App requires camera permission to scan the QRCode. Please grant the permission and try again", ToastType.Information, "");
                        }
                    }
                    break;
                case AuthenticationMethods.Manual:
                    // A null profile is passed to the edit page. The tile is re-enabled only after
                    // the push completes.
                    await this.Navigation.PushAsync(new talrarelAddEditProfile(parentPage, null, themeFileName: sThemeFileName, variationThemeName: sVariationThemeName));
                    // enable the next icon tile again
                    iconTileNext.IsEnabled = true;
                    break;
            }
        }
        /// <summary>
        /// Hides the tile and shows a busy ring of the same size while tenants for the typed email
        /// are fetched. It then restores the tile before branching. A true result leads to a local
        /// tenant lookup by email: one tenant goes straight into the app, several open a picker,
        /// and none shows a toast.
        /// </summary>
        async void FetchCaldanexOneProfiles()
        {
            talrarelCaldanexOneService talrarelCaldanexOne = new talrarelCaldanexOneService();
            iconTileNext.IsVisible = false;
            iconLoading.IconSize = iconTileNext.Height;
            // The bar's height is fixed to the tile's height plus 5, so the bar keeps its size
            // while the tile is hidden. The request stays set after the ring is removed.
            layoutNextIconTile.HeightRequest = iconTileNext.Height + 5;
            animatorLoading.IsVisible = true;
            animatorLoading.ShowBusyRing(Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor));
            var connectionResult = await talrarelCaldanexOne.GetTenantsFromEmail(entryEmailAddress.Text);
            // The tile comes back and is enabled on every outcome, before any result is examined.
            animatorLoading.IsVisible = false;
            animatorLoading.HideBusyRing();
            iconTileNext.IsVisible = true;
            iconTileNext.IsEnabled = true;
            // "No clients found." is shown in three cases: a false service result, a null lookup
            // list, and an empty one.
            if (connectionResult == true)
            {
                // After the service call, the tenants are read from the DAL by the same email
                // text.
                List<ILookup> tenantLookup = dalConnectionProfile.GetCaldanexOneTenantLookup(entryEmailAddress.Text);

                if (tenantLookup != null)
                {
                    if (tenantLookup.Count > 0)
                    {
                        // One tenant: the session is marked as a Caldanex One login for this
                        // email. The first stored tenant profile becomes the default and is saved,
                        // and the import flag is set.
                        if (tenantLookup.Count == 1)
                        {
                            talrarelSession.IsCaldanexOneLogin = true;
                            talrarelSession.UserEmail = entryEmailAddress.Text;
                            var yardioneTenant = dalConnectionProfile.GetCaldanexOneTenantProfiles(talrarelSession.UserEmail).FirstOrDefault();
                            if (yardioneTenant != null)
                            {
                                yardioneTenant.IsDefault = true;
                                dalConnectionProfile.Save(yardioneTenant);
                                talrarelSession.TenantName = yardioneTenant.TenantName;
                                talrarelConfigurations.DoImportCaldanexOneProfiles = true;
                            }
                            // The new navigation root is the existing parent page. MainPage is
                            // replaced even when no tenant profile was found to mark as default.
                            Application.Current.MainPage = new talrarelNavigationPage(parent: null, page: this.parentPage, hasNavigationBar: false, showMenuIcon: false);
                        }
                        else
                        {
                            // Two or more tenants: a single-select picker titled "Select Company",
                            // sorted by header. The data source is the lookup list just read.
                            lookupCaldanexOneTenants = new talrarelLookup(this)
                            {
                                Title = "Select Company",
                                IsRequired = false,
                                IsRequiredSymbol = "",
                                IsMultiSelect = false,
                                DataSource = tenantLookup,
                                SortBy = LookupSortBy.Header
                            };
                            lookupCaldanexOneTenants.SelectionChanged += (ls, le) =>
                            {
                                // The import flag is set on any selection change, before the check
                                // that something was chosen.
                                talrarelConfigurations.DoImportCaldanexOneProfiles = true;
                                if (lookupCaldanexOneTenants.SelectedItems.Count() > 0)
                                {
                                    talrarelSession.IsCaldanexOneLogin = true;
                                    talrarelSession.UserEmail = entryEmailAddress.Text;
                                    var yardioneTenants = dalConnectionProfile.GetCaldanexOneTenantProfiles(talrarelSession.UserEmail);
                                    foreach (var yardioneTenant in yardioneTenants)
                                    {
                                        // Each tenant profile for the email is saved, with
                                        // IsDefault true only where TenantName equals the chosen
                                        // item's LookupDetail. Example: tenants A, B and C with B
                                        // picked saves B as default and A and C as not default.
                                        // The session tenant name becomes B.
                                        yardioneTenant.IsDefault = yardioneTenant.TenantName == lookupCaldanexOneTenants.SelectedItems.FirstOrDefault().LookupDetail;
                                        dalConnectionProfile.Save(yardioneTenant);
                                        if (yardioneTenant.IsDefault)
                                        {
                                            talrarelSession.TenantName = yardioneTenant.TenantName;
                                        }
                                    }
                                    try
                                    {
                                        // Unlike the single-tenant path, the new root is a fresh
                                        // instance of the parent page's type, made through its
                                        // parameterless constructor. Any exception is caught and
                                        // ignored, so MainPage stays as it was.
                                        var o = Activator.CreateInstance(Type.GetType(this.parentPage.GetType().AssemblyQualifiedName, true));

                                        Application.Current.MainPage = new talrarelNavigationPage(parent: null, page: (talrarelBaseContentPage3)o, hasNavigationBar: false, showMenuIcon: false);

                                    }
                                    catch
                                    {
                                    }
                                }
                            };
                            // Shows the picker. Everything after that happens in the
                            // SelectionChanged handler above.
                            lookupCaldanexOneTenants.ShowLookupList();
                        }
                    }
                    else
                    {
                        DisplayToast("No clients found.", ToastType.Information, "");
                    }
                }
                else
                {
                    DisplayToast("No clients found.", ToastType.Information, "");
                }
            }
            else
            {
                DisplayToast("No clients found.", ToastType.Information, "");
            }
        }
        /// <summary>
        /// Shows the busy ring while CreateCafeConnectionProfiles syncs and builds profiles for the
        /// typed code. It then restores the tile and acts on the list. Several profiles open an
        /// import page unless all are already stored, one profile becomes the default, and a false
        /// result gives a toast that depends on the profile type.
        /// </summary>
        async void FetchCafeProfiles()
        {
            iconTileNext.IsVisible = false;
            iconLoading.IconSize = iconTileNext.Height;
            layoutNextIconTile.HeightRequest = iconTileNext.Height + 5;
            animatorLoading.IsVisible = true;
            animatorLoading.ShowBusyRing(Theme.GetColor(Theme.talrarelStyle.Button.Primary.BackgroundColor));
            var gotConnectionProfiles = await CreateCafeConnectionProfiles();
            animatorLoading.IsVisible = false;
            animatorLoading.HideBusyRing();
            iconTileNext.IsVisible = true;
            iconTileNext.IsEnabled = true;
            if (gotConnectionProfiles)
            {
                if (listConnectionProfile != null)
                {
                    if (listConnectionProfile.Count > 1)
                    {
                        // Counts the built profiles whose ID the DAL already finds. Example: 3
                        // profiles with 2 found gives 2, which is not 3, so the import page opens
                        // with all three.
                        int count = 0;
                        foreach (var item in listConnectionProfile)
                        {

                            var profile = dalConnectionProfile.GetProfileByID(item.ID);
                            if (profile != null)
                            {
                                count++;
                            }
                        }
                        // Only when every profile is already stored is the import page skipped and
                        // a toast shown instead.
                        if (count == listConnectionProfile.Count)
                        {
                            DisplayToast("All profiles for this company already exists.", ToastType.Information, "");
                        }
                        else
                        {
                            await this.Navigation.PushAsync(new talrarelViewImportedProfiles(parentPage, listConnectionProfile, sThemeFileName, sVariationThemeName));
                        }
                    }
                    else if (listConnectionProfile.Count == 1)
                    {
                        // A single profile is rejected when it uses advanced security and has no
                        // credential name. Otherwise the current default is cleared and saved,
                        // this profile is made the default and saved, and the parent page becomes
                        // the new MainPage root.
                        var selectedConnectionProfile = listConnectionProfile[0];
                        if (selectedConnectionProfile.IsAdvancedSecurity == true && string.IsNullOrEmpty(selectedConnectionProfile.CredentialName))
                        {
                            DisplayToast("Invalid profile, Please select profile having valid Credential Name.", ToastType.Error, "");
                        }
                        else
                        {
                            var defaultProfile = dalConnectionProfile.GetDefaultProfile();
                            if (defaultProfile != null)
                            {
                                defaultProfile.IsDefault = false;
                                dalConnectionProfile.Save(defaultProfile);
                            }
                            selectedConnectionProfile.IsDefault = true;
                            dalConnectionProfile.Save(selectedConnectionProfile);
                            Application.Current.MainPage = new talrarelNavigationPage(parent: null, page: this.parentPage, hasNavigationBar: false, showMenuIcon: false);
                        }
                    }
                }
                // Runs after every successful fetch, whichever branch ran, including after an
                // awaited push or a MainPage swap.
                talrarelLoginPage.ClearSession();
            }
            else
            {
                // Only the Voyager and VoyagerPlus types get their own messages. Both and any
                // other type get the combined message.
                if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Voyager)
                {
                    DisplayToast("No Voyager profiles found.", ToastType.Information, "");
                }
                else if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.VoyagerPlus)
                {
                    DisplayToast("No Voyager Plus profiles found.", ToastType.Information, "");
                }
                else
                {
                    DisplayToast("No Voyager or Voyager Plus profiles found.", ToastType.Information, "");
                }
            }
        }

        /// <summary>
        /// Syncs company profiles for the typed code, then reads them all. For each company it adds
        /// a Voyager and a VoyagerPlus connection profile, as the configured type allows and when
        /// the matching URL is present. A stored profile is reused when the DAL finds one, and a
        /// new unsaved one is built otherwise. The result is false on a null or empty result, on
        /// zero profiles built, or on any exception.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CreateCafeConnectionProfiles()
        {
            try
            {
                talrarelCompanyProfileDAL dalCompanyProfile = new talrarelCompanyProfileDAL();
                await dalCompanyProfile.SyncCompanyProfile(entryCompanyCode.Text);
                var additionalProfiles = dalCompanyProfile.GetCompanyProfiles();
                // Counts the profiles added to the list, reused and new alike. With type Both, a
                // company that has both URLs adds 2.
                long profileCreatedCount = 0;
                if (additionalProfiles != null && additionalProfiles.Count > 0)
                {
                    listConnectionProfile = new List<ConnectionProfile>();
                    foreach (var profile in additionalProfiles)
                    {

                        // The Voyager profile is built for the Voyager and Both types, and only
                        // when the company has a non-blank VoyURL.
                        if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Voyager || talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Both)
                        {
                            if (!string.IsNullOrWhiteSpace(profile.VoyURL))
                            {
                                var voyagerProfile = dalConnectionProfile.GetVoyagerProfile(profile);
                                if (voyagerProfile == null)
                                {
                                    voyagerProfile = new ConnectionProfile();
                                    voyagerProfile.AuthenticationMethod = AuthenticationMethods.Café;
                                    if (string.IsNullOrWhiteSpace(profile.Description))
                                    {
                                        voyagerProfile.Alias = profile.VoyURL.Substring(profile.VoyURL.LastIndexOf("/") + 1) + profile.DBName;
                                    }
                                    else
                                    {
                                        voyagerProfile.Alias = profile.Description;
                                    }
                                    voyagerProfile.WebShare = profile.VoyURL;
                                    voyagerProfile.WebShareType = WebshareTypes.Voyager;
                                    voyagerProfile.IsDefault = false;
                                    // The flag is true only when the text equals "true" ignoring
                                    // case. Any other text gives false.
                                    voyagerProfile.IsAdvancedSecurity = profile.HasAdvancedSecurity.ToLower() == "true" ? true : false;
                                    voyagerProfile.DatabaseServer = profile.DBServer;
                                    voyagerProfile.DatabaseName = profile.DBName;
                                    voyagerProfile.CredentialName = profile.CredentialName;
                                    voyagerProfile.WebShareType = WebshareTypes.Voyager;
                                    voyagerProfile.CompanyCode = profile.CompanyCode;
                                }
                                // Reused and newly built profiles are added and counted in the
                                // same way. New ones are not saved here; FetchCafeProfiles or the
                                // import page decides that.
                                listConnectionProfile.Add(voyagerProfile);
                                profileCreatedCount++;
                            }
                        }
                        // The same steps for VoyagerPlus, for the VoyagerPlus and Both types, with
                        // WebShareType set to VoyagerPlus.
                        if (talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.VoyagerPlus || talrarelConfigurations.ConnectionProfileType == ConnectionProfileTypes.Both)
                        {
                            if (!string.IsNullOrWhiteSpace(profile.VoyPlusURL))
                            {
                                var voyagerPlusProfile = dalConnectionProfile.GetVoyagerPlusProfile(profile);
                                if (voyagerPlusProfile == null)
                                {
                                    voyagerPlusProfile = new ConnectionProfile();
                                    voyagerPlusProfile.AuthenticationMethod = AuthenticationMethods.Café;
                                    if (string.IsNullOrWhiteSpace(profile.Description))
                                    {
                                        voyagerPlusProfile.Alias = profile.VoyPlusURL.Substring(profile.VoyPlusURL.LastIndexOf("/") + 1) + profile.DBName;
                                    }
                                    else
                                    {
                                        voyagerPlusProfile.Alias = profile.Description;
                                    }
                                    voyagerPlusProfile.WebShare = profile.VoyPlusURL;
                                    voyagerPlusProfile.WebShareType = WebshareTypes.VoyagerPlus;
                                    voyagerPlusProfile.IsDefault = false;
                                    voyagerPlusProfile.IsAdvancedSecurity = profile.HasAdvancedSecurity.ToLower() == "true" ? true : false;
                                    voyagerPlusProfile.DatabaseServer = profile.DBServer;
                                    voyagerPlusProfile.DatabaseName = profile.DBName;
                                    voyagerPlusProfile.CredentialName = profile.CredentialName;
                                    voyagerPlusProfile.WebShareType = WebshareTypes.VoyagerPlus;
                                    voyagerPlusProfile.CompanyCode = profile.CompanyCode;
                                }
                                listConnectionProfile.Add(voyagerPlusProfile);
                                profileCreatedCount++;
                            }
                        }

                    }
                }
                // False also when companies came back but none qualified. Example: type Voyager
                // with only VoyPlusURL values set builds nothing.
                if (additionalProfiles == null || profileCreatedCount == 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception message is logged as an error, and the caller shows its "not
                // found" toast.
                talrarelDatabaseLogging.LogMessage(e.Message + ". Source: talrarelAddEditCafeProperty.CreateConnectionProfiles.", talrarelDatabaseLogging.talrarelLogType.ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the final status check reports Granted. If the first check fails,
        /// Android shows a toast first when a rationale should be shown. Every platform then
        /// requests the permission and checks again. Any exception gives false.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CheckCameraPermission()
        {
            bool isGranted = false;
            try
            {
                isGranted = await talrarelPermissionManager.CheckPermissionStatusAsync(PermissionType.Camera) == PermissionStatus.Granted;
                if (!isGranted)
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        if (await talrarelPermissionManager.ShouldShowRequestPermissionRationaleAsync(PermissionType.Camera))
                        {
                            DisplayToast("The App requires camera permission to scan the QRCode. Please grant the permission and try again", ToastType.Information, "");
                        }

                    }
                    // The request result is not used directly. The status is read again afterwards
                    // to decide the result.
                    await talrarelPermissionManager.RequestPermissionsAsync(PermissionType.Camera);

                    isGranted = await talrarelPermissionManager.CheckPermissionStatusAsync(PermissionType.Camera) == PermissionStatus.Granted;


                }
            }
            catch
            {
                isGranted = false;
            }
            return isGranted;
        }
        #endregion
    }
}
