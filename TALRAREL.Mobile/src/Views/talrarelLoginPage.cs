/*
 * Builds a login screen entirely in code and runs two sign-in flows from it: a username/password
 * flow against the "Login" web call, and a token flow driven by a talrarelCaldanexOneViewer that
 * can also import connection profiles. The constructor assembles the layout tree and wires the
 * input, icon and button handlers. OnAppearing runs on every appearance: it routes the user to
 * profile setup when needed, then restores the stored LoginInfo and decides whether to pre-fill,
 * auto-login, start a fingerprint prompt or resume a stored token login. DoLogin and
 * DoLoginCaldanexOne write their outcome into the static talrarelSession, persist a LoginInfo
 * record and report back only through the OnAuthenticationSuccess and OnAuthenticationFailure
 * events. A server-forced password change is diverted to ShowChangePasswordPopup, which ends by
 * clearing the session so the user must sign in again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// Login page built on talrarelBaseContentPage3. It publishes itself as
    /// talrarelConfigurations.LoginPage, both when constructed and on each appearance, so other
    /// code can reach the current instance. Several success paths do nothing further when no
    /// handler is attached to OnAuthenticationSuccess, so a host page has to subscribe before any
    /// login can finish.
    /// </summary>
    public class talrarelLoginPage : talrarelBaseContentPage3, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the raw string behind BackgroundImageSource. The default is "" and the binding
        /// mode is TwoWay. Only the CLR setter below turns the string into an ImageSource for
        /// OverlayBackgroundImage, so a value written straight through SetValue is stored here but
        /// not displayed.
        /// </summary>
        private static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create("BackgroundImageSource", typeof(string), typeof(string), (object)"", BindingMode.TwoWay);
        private talrarelIcon iconConfig;
        private talrarelIcon iconInfo;
        private talrarelIcon iconUserName;
        private talrarelIcon iconPassword;
        private talrarelIcon iconFingerprint;
        private talrarelEntry entryUserName;
        private talrarelEntry entryPassword;
        private talrarelBoxView boxViewUserName;
        private talrarelBoxView boxViewPassword;
        private talrarelCheckBox checkBoxRememberMe;
        private talrarelButton buttonLogin;
        private talrarelLabel labelLoading;
        private talrarelLabel labelRememberMe;
        private ActivityIndicator activityIndicator;
        private RelativeLayout relativeLayoutMain;
        private RelativeLayout relativeLayoutButtonLogin;
        private ScrollView scrollViewTop;
        private talrarelStackLayout layoutMain;
        private talrarelStackLayout layoutTop;
        private talrarelStackLayout layoutBottom;
        private talrarelStackLayout layoutLogin;
        private talrarelStackLayout layoutCaldanexOne;
        private talrarelStackLayout layoutUserName;
        private talrarelStackLayout layoutPassword;
        private talrarelStackLayout layoutLoading;
        private talrarelStackLayout layoutRememberMe;
        private talrarelStackLayout layoutVersion;
        private talrarelFrame frameHeader;
        private talrarelInfoPage pageInfo;
        private talrarelCaldanexOneViewer oneViewer;
        private View popupViewChangePassword;
        /// <summary>
        /// Both DAL objects exist from construction, so CreateLoginProfile and the settings icon
        /// can query profiles before the first appearance. dalLoginInfo is replaced with a fresh
        /// instance on every OnAppearing.
        /// </summary>
        private talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        private talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// Serves as the page's BindingContext. The username and password entries bind their Text
        /// to its Username and Password, which lets TryLogin ask it through CanLogin whether a
        /// login may be attempted.
        /// </summary>
        private talrarelLoginCredentials credentialsLogin;
        /// <summary>
        /// The stored login record read in OnAppearing. It is null when nothing is stored. DoLogin
        /// and DoLoginCaldanexOne overwrite it, and the change-password popup resets it to an empty
        /// LoginInfo.
        /// </summary>
        private LoginInfo infoLogin;
        /// <summary>
        /// Created in OnAppearing only when the Fingerprint user setting is "true" and a stored
        /// login exists. Fingerprint_Failure disposes and recreates it. It can still be null when
        /// the fingerprint icon is tapped, and that handler checks for this.
        /// </summary>
        private talrarelFingerprint fingerprint;
        /// <summary>
        /// Assigned only in OnAppearing. DoLogin later reads the Fingerprint setting through it
        /// again.
        /// </summary>
        private talrarelUserSettingsDAL dalUserSettings;
        private UserSettings userSetting;
        /// <summary>
        /// Prompt text passed to every fingerprint Initialize call, in the form "Sign-In to: "
        /// followed by the stored user name. It stays empty when no login is stored.
        /// </summary>
        private string sFingerPrintMessage = string.Empty;
        /// <summary>
        /// Server message kept from a forced-change Login response. ShowChangePasswordPopup shows
        /// it as a toast.
        /// </summary>
        private string sForcePasswordChangeMessage = string.Empty;
        private talrarelFingerprintSetup setupFingerprint;
        /// <summary>
        /// True only when the stored setting says "true", a stored login exists and the device
        /// reports fingerprint support. OnAppearing and Fingerprint_Failure recompute it.
        /// </summary>
        private bool bIsFingerprintEnabled;
        /// <summary>
        /// Set from each successful Login response. After success it decides whether the user sees
        /// the change-password popup or OnAuthenticationSuccess is raised.
        /// </summary>
        private bool bForcePasswordChange;
        /// <summary>
        /// Remembers the login button caption while ShowLoading blanks the button to make room for
        /// the spinner.
        /// </summary>
        private string sButtonLoginText = "";
        public event EventHandler OnAuthenticationSuccess;
        public event EventHandler<AuthEventArgs> OnAuthenticationFailure;

        /// <summary>
        /// Write-only. The supplied view becomes the content of the transparent frame at the top of
        /// the credential column.
        /// </summary>
        public View LoginHeader
        {
            set => this.frameHeader.Content = value;
        }

        /// <summary>
        /// Reads and writes the text shown beside the spinner while loading. The constructor sets a
        /// default that depends on the platform.
        /// </summary>
        public string LoadingText
        {
            get => this.labelLoading.Text;
            set => this.labelLoading.Text = value;
        }

        /// <summary>
        /// Switches the login button between its caption and the spinner overlay that shares its
        /// box. It also disables the button and both footer icons while loading. Reading the
        /// property reports whether the overlay is visible.
        /// </summary>
        public bool ShowLoading
        {
            get => this.layoutLoading.IsVisible;
            set
            {
                // The caption is cached only when the button currently has text, so setting true
                // twice keeps the original caption. For example, "Sign in" is cached on the first
                // true; on the second true the text is already "" and the cache still holds "Sign
                // in".
                this.sButtonLoginText = string.IsNullOrEmpty(this.buttonLogin.Text) ? this.sButtonLoginText : this.buttonLogin.Text;
                // Loading blanks the caption. Ending the load restores the cached caption, or
                // "Login" if no caption was ever cached.
                this.buttonLogin.Text = value ? "" : string.IsNullOrEmpty(this.sButtonLoginText) ? "Login" : this.sButtonLoginText;
                this.buttonLogin.IsEnabled = !value;
                this.iconConfig.IsEnabled = !value;
                this.iconInfo.IsEnabled = !value;
                this.layoutLoading.IsVisible = value;
            }
        }

        public talrarelLabel Version { get; }

        public talrarelLabel FrameworkVersion { get; }

        public talrarelLabel ProfileName { get; }

        /// <summary>
        /// Setting a non-null view makes the info icon visible and attaches a handler that plays
        /// the tap animation and then pushes pageInfo. Setting null only clears the page content
        /// and leaves the icon's visibility and handlers as they were.
        /// </summary>
        public View Information
        {
            get => this.pageInfo.Content;
            set
            {
                this.pageInfo.Content = value;
                if (value == null)
                    return;
                this.iconInfo.IsVisible = true;
                this.iconInfo.IconClicked += async (io, ie) =>
                {
                    await talrarelAnimations.TapAnimations((View)this.iconInfo, 100U);
                    await this.Navigation.PushAsync((Page)this.pageInfo);
                };
            }
        }

        public bool ShowSettings
        {
            get => this.iconConfig.IsVisible;
            set => this.iconConfig.IsVisible = value;
        }

        public string BackgroundImageSource
        {
            get => (string)this.GetValue(talrarelLoginPage.BackgroundImageSourceProperty);
            set
            {
                this.SetValue(talrarelLoginPage.BackgroundImageSourceProperty, value);
                if (string.IsNullOrEmpty(value))
                    return;
                this.OverlayBackgroundImage.Source = value.Contains("http://") || value.Contains("https://") ? ImageSource.FromUri(new Uri(value)) : (ImageSource)value;
            }
        }

        /// <summary>
        /// Full-page image placed first in relativeLayoutMain, so every other view draws on top of
        /// it.
        /// </summary>
        public talrarelImage OverlayBackgroundImage { get; }

        public string UsernamePlaceholder
        {
            get => this.entryUserName.Placeholder;
            set => this.entryUserName.Placeholder = value;
        }

        public string PasswordPlaceholder
        {
            get => this.entryPassword.Placeholder;
            set => this.entryPassword.Placeholder = value;
        }

        /// <summary>
        /// Write-only. It sets the entry text directly.
        /// </summary>
        public string Username
        {
            set => this.entryUserName.Text = value;
        }

        /// <summary>
        /// Write-only. It sets the password entry text directly.
        /// </summary>
        public string Password
        {
            set => this.entryPassword.Text = value;
        }

        public TextAlignment UsernameTextAlignment
        {
            get => this.entryUserName.HorizontalTextAlignment;
            set => this.entryUserName.HorizontalTextAlignment = value;
        }

        public TextAlignment PasswordTextAlignment
        {
            get => this.entryPassword.HorizontalTextAlignment;
            set => this.entryPassword.HorizontalTextAlignment = value;
        }

        public string LoginButtonText
        {
            get => this.buttonLogin.Text;
            set => this.buttonLogin.Text = value;
        }

        public Color LoginButtonBackground
        {
            set => this.buttonLogin.BackgroundColor = value;
        }

        public Color LoginButtonTextColor
        {
            set => this.buttonLogin.TextColor = value;
        }

        /// <summary>
        /// Applies to both entries and the "Remember Me" caption. Icons are coloured separately
        /// through IconColor.
        /// </summary>
        public Color TextColor
        {
            set
            {
                this.entryUserName.TextColor = value;
                this.entryPassword.TextColor = value;
                this.labelRememberMe.TextColor = value;
            }
        }

        /// <summary>
        /// Gives the checked and unchecked checkbox states the same colour. The fingerprint icon is
        /// not included and keeps the caption-based colour set in the constructor.
        /// </summary>
        public Color IconColor
        {
            set
            {
                this.iconUserName.IconColor = value;
                this.iconPassword.IconColor = value;
                this.iconInfo.IconColor = value;
                this.iconConfig.IconColor = value;
                this.checkBoxRememberMe.ColorChecked = value;
                this.checkBoxRememberMe.ColorUnchecked = value;
            }
        }

        /// <summary>
        /// Builds the visual tree top-down and then wires the handlers. relativeLayoutMain holds
        /// the background image and layoutMain; layoutMain holds the scroll view; layoutTop holds
        /// the credential column and the hidden token-login container. The footer bar is added as a
        /// separate layer of the base page. Parent containers are attached before their children
        /// are created, so later lines only append.
        /// </summary>
        public talrarelLoginPage(string themeFileName = "", string variationThemeName = "")
          : base(0L, themeFileName, variationThemeName)
        {
            this.PageTitle.IsVisible = false;
            this.PageIcon.IsVisible = false;
            // Registers this instance globally before anything else runs, so code reached during
            // construction already sees the current login page.
            talrarelConfigurations.LoginPage = this;
            this.Title = "Login";
            this.credentialsLogin = new talrarelLoginCredentials();
            this.pageInfo = new talrarelInfoPage();
            // The binding context must be the credentials object before the entries call
            // SetBinding with "Username" and "Password" further down.
            this.BindingContext = this.credentialsLogin;
            this.relativeLayoutMain = new RelativeLayout();
            this.SetContent(this.relativeLayoutMain, true);
            // BackgroundImageSource still holds its default "" at this point, so the image starts
            // empty. A real picture only appears once the BackgroundImageSource setter is called
            // after construction.
            this.OverlayBackgroundImage = new talrarelImage()
            {
                Aspect = Aspect.Fill,
                Source = string.IsNullOrEmpty(this.BackgroundImageSource) ? (ImageSource)"" : (this.BackgroundImageSource.Contains("http://") || this.BackgroundImageSource.Contains("https://") ? ImageSource.FromUri(new Uri(this.BackgroundImageSource)) : (ImageSource)this.BackgroundImageSource)
            };
            // Constant x and y of 0, with width and height tied to the parent, make the image
            // cover the whole page. layoutMain is added with the same constraints afterwards, so
            // it sits above the image.
            this.relativeLayoutMain.Children.Add((View)this.OverlayBackgroundImage, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Width)), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Height)));
            this.layoutMain = new talrarelStackLayout()
            {
                Padding = (Thickness)0.0,
                Spacing = 0.0
            };
            this.relativeLayoutMain.Children.Add((View)this.layoutMain, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Width)), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Height)));
            this.scrollViewTop = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.layoutMain.Children.Add((View)this.scrollViewTop);
            this.layoutTop = new talrarelStackLayout()
            {
                Padding = (Thickness)0.0,
                Margin = (Thickness)0.0,
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.scrollViewTop.Content = (View)this.layoutTop;
            // A fixed 300-unit column centred in the scroll area. It holds the header frame, the
            // two input rows with their dividers, the remember-me row and the button box.
            this.layoutLogin = new talrarelStackLayout()
            {
                Padding = (Thickness)0.0,
                Margin = (Thickness)0.0,
                Spacing = 5.0,
                WidthRequest = 300.0,
                IsVisible = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            this.layoutTop.Children.Add((View)this.layoutLogin);
            this.frameHeader = new talrarelFrame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            this.layoutLogin.Children.Add((View)this.frameHeader);
            this.layoutUserName = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            this.layoutLogin.Children.Add((View)this.layoutUserName);
            this.entryUserName = new talrarelEntry()
            {
                Placeholder = "Username",
                CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_username",
                Padding = (Thickness)0.0
            };
            // Keeps the typed user name in credentialsLogin.Username, which CanLogin inspects in
            // TryLogin.
            this.entryUserName.SetBinding(talrarelEntry.TextProperty, "Username");
            this.layoutUserName.Children.Add((View)this.entryUserName);
            this.iconUserName = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Person_Outline,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = (Thickness)0.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0),
                IconPadding = (Thickness)0.0
            };
            // Icons scale with the entry font. For example, a 14-point entry gives a 28-point
            // icon. The same rule is used for every icon on the page.
            this.iconUserName.IconSize = this.entryUserName.FontSize * 2.0;
            // The colour key is the theme caption colour name prefixed with "40%", resolved by
            // Theme.GetColor.
            this.iconUserName.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutUserName.Children.Add((View)this.iconUserName);
            this.boxViewUserName = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
            };
            this.layoutLogin.Children.Add((View)this.boxViewUserName);
            this.layoutPassword = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            this.layoutLogin.Children.Add((View)this.layoutPassword);
            this.entryPassword = new talrarelEntry()
            {
                IsPassword = true,
                Placeholder = "Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_password",
                Padding = (Thickness)0.0
            };
            // Keeps the typed password in credentialsLogin.Password for the CanLogin check.
            this.entryPassword.SetBinding(talrarelEntry.TextProperty, "Password");
            this.layoutPassword.Children.Add((View)this.entryPassword);
            // Hidden by default. OnAppearing shows it only when the stored Fingerprint setting is
            // "true" and a stored login exists.
            this.iconFingerprint = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Fingerprint,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                AccessibilityID = "acc_id_icon_finger_print",
                Padding = (Thickness)0.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0),
                IconPadding = (Thickness)0.0
            };
            this.iconFingerprint.IconSize = this.entryUserName.FontSize * 2.0;
            this.iconFingerprint.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutPassword.Children.Add((View)this.iconFingerprint);
            // The eye icon starts in the "hidden" state to match IsPassword = true on the entry.
            // Its click handler keeps the two in step.
            this.iconPassword = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Visibility_Off,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = (Thickness)0.0,
                Margin = new Thickness(0.0, 0.0, 0.0, 5.0),
                IconPadding = (Thickness)0.0
            };
            this.iconPassword.IconSize = this.entryUserName.FontSize * 2.0;
            this.iconPassword.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutPassword.Children.Add((View)this.iconPassword);
            this.boxViewPassword = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
            };
            this.layoutLogin.Children.Add((View)this.boxViewPassword);
            // The visibility of this row is decided further down by
            // talrarelConfigurations.LoginOption.
            this.layoutRememberMe = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0.0
            };
            this.layoutLogin.Children.Add((View)this.layoutRememberMe);
            this.checkBoxRememberMe = new talrarelCheckBox()
            {
                Margin = (Thickness)0.0,
                Padding = (Thickness)0.0,
                Spacing = 0.0,
                IsCaptionVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                AccessibilityID = "acc_id_chk_remember_me"
            };
            this.layoutRememberMe.Children.Add((View)this.checkBoxRememberMe);
            this.labelRememberMe = new talrarelLabel()
            {
                Text = "Remember Me",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LabelType = LabelTypes.Caption,
                Margin = (Thickness)0.0
            };
            this.labelRememberMe.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
            this.layoutRememberMe.Children.Add((View)this.labelRememberMe);
            // Tapping the caption toggles the checkbox too, so the whole row acts as one control.
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (EventHandler)((o, e) =>
           {
               this.checkBoxRememberMe.IsChecked = !this.checkBoxRememberMe.IsChecked;
           });
            this.labelRememberMe.GestureRecognizers.Add((IGestureRecognizer)gestureRecognizer);
            // A 50-unit box in which the login button and the loading overlay both fill the full
            // area. ShowLoading decides which of the two is visible.
            this.relativeLayoutButtonLogin = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 50.0,
                Margin = new Thickness(0.0, 20.0, 0.0, 0.0)
            };
            this.layoutLogin.Children.Add((View)this.relativeLayoutButtonLogin);
            this.buttonLogin = new talrarelButton()
            {
                Text = "Login",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Padding = (Thickness)0.0,
                Margin = (Thickness)0.0
            };
            this.relativeLayoutButtonLogin.Children.Add((View)this.buttonLogin, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Width)), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Height)));
            this.layoutLoading = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = (Thickness)10.0,
                Margin = (Thickness)0.0,
                Spacing = 10.0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.relativeLayoutButtonLogin.Children.Add((View)this.layoutLoading, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Width)), Constraint.RelativeToParent((Func<RelativeLayout, double>)(parent => parent.Height)));
            this.activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            this.activityIndicator.Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            this.layoutLoading.Children.Add((View)this.activityIndicator);
            // Android gets the upper-case form of the text and other platforms the mixed-case
            // form.
            this.labelLoading = new talrarelLabel()
            {
                Margin = (Thickness)0.0,
                Text = Xamarin.Forms.Device.RuntimePlatform == "Android" ? "AUTHENTICATING..." : "Authenticating...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The theme stores the button font size as a string. double.Parse throws if that value
            // is not numeric in the current culture.
            this.labelLoading.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize);
            this.labelLoading.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            this.labelLoading.FontAttributes = FontAttributes.Bold;
            this.layoutLoading.Children.Add((View)this.labelLoading);
            // Hidden container for the token-login viewer. AuthorizeCaldanexOneLogin and
            // InitiateCaldanexLogin toggle it opposite to layoutLogin, so only one sign-in surface
            // is visible at a time.
            this.layoutCaldanexOne = new talrarelStackLayout()
            {
                Padding = (Thickness)0.0,
                Margin = (Thickness)0.0,
                Spacing = 0.0,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.layoutTop.Children.Add((View)this.layoutCaldanexOne);
            // The footer bar with the version text, profile alias and icons. It is added as a
            // ContentLayer of the base page rather than inside the scroll view, so it stays fixed.
            // OnSizeAllocated offsets layoutTop by this bar's height.
            this.layoutBottom = new talrarelStackLayout()
            {
                Padding = new Thickness(15.0, 7.0, 15.0, 7.0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Theme.GetColor("10%" + Theme.talrarelStyle.Variables.Colors.DisabledText)
            };
            this.AddLayer((View)this.layoutBottom, talrarelBaseContentPage3.LayerType.ContentLayer);
            this.layoutVersion = new talrarelStackLayout()
            {
                Margin = (Thickness)0.0,
                Padding = (Thickness)0.0,
                Spacing = 0.0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            this.layoutBottom.Children.Add((View)this.layoutVersion);
            // Reports the assembly of the runtime type. When an application subclasses this page,
            // this shows the application's version while FrameworkVersion shows the version of the
            // assembly that defines talrarelLoginPage.
            this.Version = new talrarelLabel()
            {
                Margin = (Thickness)0.0,
                Text = Util.GetAssemblyVersion(this.GetType()),
                LabelType = LabelTypes.SmallText
            };
            this.Version.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutVersion.Children.Add((View)this.Version);
            this.FrameworkVersion = new talrarelLabel()
            {
                Margin = (Thickness)0.0,
                Text = Util.GetAssemblyVersion(typeof(talrarelLoginPage)),
                LabelType = LabelTypes.TinyText
            };
            this.FrameworkVersion.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutVersion.Children.Add((View)this.FrameworkVersion);
            // Starts empty. OnAppearing fills it with the alias of the default connection profile.
            this.ProfileName = new talrarelLabel()
            {
                Margin = (Thickness)0.0,
                Text = "",
                LabelType = LabelTypes.SmallText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            this.ProfileName.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            this.layoutBottom.Children.Add((View)this.ProfileName);
            this.iconConfig = new talrarelIcon("FontAwesome.otf")
            {
                Margin = (Thickness)0.0,
                Padding = (Thickness)0.0,
                IconPadding = (Thickness)0.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Icon = IconSet.md_Settings,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_icon_config"
            };
            this.iconConfig.IconSize = this.entryUserName.FontSize * 2.0;
            this.layoutBottom.Children.Add((View)this.iconConfig);
            this.iconInfo = new talrarelIcon("FontAwesome.otf")
            {
                Margin = (Thickness)0.0,
                Padding = (Thickness)0.0,
                IconPadding = (Thickness)0.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Icon = IconSet.md_Info,
                IsVisible = false,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_icon_info"
            };
            this.iconInfo.IconSize = this.entryUserName.FontSize * 2.0;
            this.layoutBottom.Children.Add((View)this.iconInfo);
            // Pressing return in the username field moves focus to the password field. On Android
            // the keyboard is dismissed first through the platform keyboard service.
            this.entryUserName.Completed += (EventHandler)((sender, args) =>
           {
               if (Device.RuntimePlatform == "Android")
                   DependencyService.Get<IForceKeyboardDismissalService>(DependencyFetchTarget.GlobalInstance).DismissKeyboard();
               this.entryPassword.Focus();
           });
            // Android only: the keyboard is explicitly reopened whenever the password entry gains
            // focus, after the username handler has dismissed it.
            if (Device.RuntimePlatform == "Android")
                this.entryPassword.Focused += (EventHandler<FocusEventArgs>)((a, c) => DependencyService.Get<IForceKeyboardDismissalService>(DependencyFetchTarget.GlobalInstance).ShowKeyboard());
            // Pressing return in the password field submits through the same TryLogin path as the
            // button.
            this.entryPassword.Completed += (EventHandler)((sender, args) =>
           {
               if (Device.RuntimePlatform == "Android")
                   DependencyService.Get<IForceKeyboardDismissalService>(DependencyFetchTarget.GlobalInstance).DismissKeyboard();
               this.TryLogin();
           });
            // Restarts the fingerprint prompt on demand. It does nothing when no fingerprint
            // object exists or the device reports no support.
            this.iconFingerprint.IconClicked += (EventHandler)((sender, args) =>
           {
               if (this.fingerprint == null || !this.fingerprint.IsFingerprintAvailable)
                   return;
               this.fingerprint.Initialize(this.sFingerPrintMessage);
           });
            // Toggles masking, switches the eye glyph to match and returns focus to the password
            // field.
            this.iconPassword.IconClicked += (EventHandler)((sender, args) =>
           {
               this.entryPassword.IsPassword = !this.entryPassword.IsPassword;
               this.iconPassword.Icon = this.entryPassword.IsPassword ? IconSet.md_Visibility_Off : IconSet.md_Visibility;
               this.entryPassword.Focus();
           });
            // Both remember options show the checkbox pre-checked, and None hides the row.
            // OnAppearing later overwrites IsChecked with the stored RememberMe value whenever a
            // login record exists.
            switch (talrarelConfigurations.LoginOption)
            {
                case LoginOptions.RememberPassword:
                    this.layoutRememberMe.IsVisible = true;
                    this.checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.RememberPasswordAndAutoLogin:
                    this.layoutRememberMe.IsVisible = true;
                    this.checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.None:
                    this.layoutRememberMe.IsVisible = false;
                    break;
            }
            // The button validates and logs in through TryLogin, after Util.PreventDoubleClick is
            // applied with a time of 0.
            this.buttonLogin.Clicked += (EventHandler)((sender, args) =>
           {
               int timeMs = 0;
               Util.PreventDoubleClick((View)this.buttonLogin, timeMs);
               this.TryLogin();
           });
            // Fills the global AppVersion only when nothing has set it yet. It uses the same
            // assembly as the Version label.
            if (string.IsNullOrWhiteSpace(talrarelConfigurations.AppVersion))
                talrarelConfigurations.AppVersion = Util.GetAssemblyVersion(this.GetType());
            // With no stored connection profiles, MainPage is replaced by a new navigation page
            // rooted at the add-profile screen, so the current navigation stack is discarded.
            // Otherwise the profiles page is pushed on top of this page.
            this.iconConfig.IconClicked += (EventHandler)((sender, args) =>
           {
               if (this.dalConnectionProfile.GetAllProfiles().Count == 0)
               {
                   Application.Current.MainPage = (Page)new talrarelNavigationPage((talrarelBaseContentPage)new talrarelAddUserProfile((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
               }
               else
               {
                   this.Navigation.PushAsync((Page)new talrarelProfilesPage((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
               }
           });
        }

        /// <summary>
        /// Lets other code rerun the appearance logic, but only while a token login is active.
        /// Otherwise the call does nothing.
        /// </summary>
        internal void OnAppear()
        {
            if (!talrarelSession.IsCaldanexOneLogin)
                return;
            this.OnAppearing();
        }

        /// <summary>
        /// Runs on every appearance and is also called directly by OnAppear, the cancel path of
        /// OneViewer_Completed and the no-profiles path of DoLoginCaldanexOne. It first settles the
        /// connection profile, then restores the stored login and fingerprint state, and finally
        /// applies LoginOption. Any exception inside is logged by message only and the page stays
        /// as it is.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            talrarelNavigationPage.SetHasNavigationBar((Page)this, false);
            talrarelConfigurations.LoginPage = this;
            // Raises a change notification named "BackgroundImage".
            this.OnPropertyChanged("BackgroundImage");
            // Re-enables the button in case an earlier login attempt left it disabled.
            this.buttonLogin.IsEnabled = true;
            try
            {
                // May replace MainPage, push a setup page or start token authorization. The rest
                // of this method still runs afterwards on this page.
                this.CreateLoginProfile();
                // Shows the default profile's alias, or an empty label when no default profile
                // exists.
                this.ProfileName.Text = this.dalConnectionProfile.GetDefaultProfile() != null ? this.dalConnectionProfile.GetDefaultProfile().Alias : "";
                this.dalLoginInfo = new talrarelLoginInfoDAL();
                // A null result means nothing is stored. In that case every branch below that
                // needs stored data is skipped.
                this.infoLogin = this.dalLoginInfo.GetLoginInfo();
                if (this.infoLogin != null)
                    this.sFingerPrintMessage = "Sign-In to: " + this.infoLogin.UserName;
                this.dalUserSettings = new talrarelUserSettingsDAL();
                this.userSetting = this.dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (this.userSetting != null)
                {
                    // The setting value is compared as lower-case "true", so "True" also counts. A
                    // null SettingValue throws here and ends the method in the catch block.
                    this.bIsFingerprintEnabled = this.userSetting.SettingValue.ToLower() == "true";
                    // Fingerprint login replays the stored credentials, so it is switched off when
                    // no login record exists.
                    if (this.infoLogin == null)
                        this.bIsFingerprintEnabled = false;
                    // Visibility is set before the device check. When the device reports no
                    // support, the icon stays visible but bIsFingerprintEnabled becomes false, and
                    // tapping the icon does nothing.
                    this.iconFingerprint.IsVisible = this.bIsFingerprintEnabled;
                    if (this.bIsFingerprintEnabled)
                    {
                        this.fingerprint = new talrarelFingerprint();
                        if (this.fingerprint.IsFingerprintAvailable)
                        {
                            this.fingerprint.Success += new EventHandler<FingerprintAuthenticationEventArgs>(this.Fingerprint_Success);
                            this.fingerprint.Failure += new EventHandler<FingerprintAuthenticationEventArgs>(this.Fingerprint_Failure);
                        }
                        else
                            this.bIsFingerprintEnabled = false;
                    }
                }
                // From here on the stored record drives the page: the checkbox is restored first,
                // then either the token path or the LoginOption rules apply.
                if (this.infoLogin != null)
                {
                    this.checkBoxRememberMe.IsChecked = this.infoLogin.RememberMe;
                    // A stored token login copies its email, tenant and tokens into the session.
                    // It resumes automatically through DoLoginCaldanexOne only when RememberMe was
                    // saved as true.
                    if (this.infoLogin.IsCaldanexOneLogin)
                    {
                        talrarelSession.IsCaldanexOneLogin = true;
                        talrarelSession.UserEmail = this.infoLogin.UserEmail;
                        talrarelSession.TenantName = this.infoLogin.TenantName;
                        talrarelSession.ID_Token = this.infoLogin.ID_Token;
                        talrarelSession.Access_Token = this.infoLogin.Access_Token;
                        if (this.infoLogin.RememberMe)
                            this.DoLoginCaldanexOne();
                    }
                    else
                    {
                        switch (talrarelConfigurations.LoginOption)
                        {
                            case LoginOptions.RememberPassword:
                                // The record is kept when it is younger than LoginExpireInDays,
                                // when LoginExpireInDays is 0, or when RememberMe is false. For
                                // example, with 30 days, a record saved 10 days ago is kept and
                                // one saved 45 days ago with RememberMe true is deleted.
                                if ((DateTime.Now - this.infoLogin.ModifiedOn).TotalDays < (double)talrarelConfigurations.LoginExpireInDays || talrarelConfigurations.LoginExpireInDays == 0 || !this.infoLogin.RememberMe)
                                {
                                    // Fields are filled only for records saved with RememberMe. An
                                    // expired record never reaches this point.
                                    if (this.infoLogin.RememberMe)
                                    {
                                        this.entryUserName.Text = this.infoLogin.UserName;
                                        this.entryPassword.Text = this.infoLogin.Password;
                                    }
                                    // The fingerprint prompt starts only when the stored record
                                    // has both a user name and a password, because
                                    // Fingerprint_Success replays them.
                                    if (this.bIsFingerprintEnabled && !string.IsNullOrWhiteSpace(this.infoLogin.UserName) && !string.IsNullOrWhiteSpace(this.infoLogin.Password))
                                        this.fingerprint.Initialize(this.sFingerPrintMessage);
                                    break;
                                }
                                // An expired record is deleted, so the next appearance starts
                                // blank. The toast tells the user why the fields are empty.
                                this.dalLoginInfo.DeleteAll();
                                this.DisplayToast("Local session expired. Please login again.");
                                return;
                            case LoginOptions.RememberPasswordAndAutoLogin:
                                if ((DateTime.Now - this.infoLogin.ModifiedOn).TotalDays < (double)talrarelConfigurations.LoginExpireInDays || talrarelConfigurations.LoginExpireInDays == 0 || !this.infoLogin.RememberMe)
                                {
                                    if (this.infoLogin.RememberMe)
                                    {
                                        this.entryUserName.Text = this.infoLogin.UserName;
                                        this.entryPassword.Text = this.infoLogin.Password;
                                    }
                                    // Auto-login needs both stored fields and RememberMe.
                                    // Otherwise the fields are only pre-filled, or left empty, and
                                    // the user presses Login.
                                    if (!string.IsNullOrWhiteSpace(this.infoLogin.UserName) && !string.IsNullOrWhiteSpace(this.infoLogin.Password) && this.infoLogin.RememberMe)
                                    {
                                        this.DoLogin(this.infoLogin.UserName, this.infoLogin.Password);
                                        break;
                                    }
                                    break;
                                }
                                this.dalLoginInfo.DeleteAll();
                                this.DisplayToast("Local session expired. Please login again.");
                                return;
                            // Without a remember option nothing is pre-filled. A stored record can
                            // still be used through the fingerprint prompt.
                            case LoginOptions.None:
                                if (this.bIsFingerprintEnabled && !string.IsNullOrWhiteSpace(this.infoLogin.UserName) && !string.IsNullOrWhiteSpace(this.infoLogin.Password))
                                    this.fingerprint.Initialize(this.sFingerPrintMessage);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.SaveLog(ex.Message);
            }
        }

        /// <summary>
        /// Validates through credentialsLogin.CanLogin and maps each known code to either a login
        /// or a toast. Codes other than the three handled here are ignored. The login itself reads
        /// the entry texts, not the credentials object.
        /// </summary>
        private void TryLogin()
        {
            if (this.credentialsLogin == null)
                return;
            int loginError = this.credentialsLogin.CanLogin();
            switch (loginError)
            {
                case (int)LoginErrorMessage.NoError:
                    this.DoLogin(this.entryUserName.Text, this.entryPassword.Text);
                    break;
                case (int)LoginErrorMessage.UsernameOrPasswordEmpty:
                    this.DisplayToast("Please enter Username and Password", ToastType.Error, "Security");
                    break;
                case (int)LoginErrorMessage.ConnectionProfileNotSet:
                    // The numeric error code is appended to the toast title. For example, a code
                    // of 2 would give "Setup - Level:2".
                    this.DisplayToast("Default Profile not set or is incomplete.", ToastType.Error, "Setup - Level:" + loginError.ToString().Trim());
                    break;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Every exception inside ends up in the catch
        /// block below. The token branch clears the stored tokens and starts a new authorization.
        /// The credential branch calls the "Login" web service and then records the session, saves
        /// the login record and routes the user.
        /// </summary>
        private async void DoLogin(string username, string password)
        {
            try
            {
                int timeMs = 0;
                Util.PreventDoubleClick((View)this.buttonLogin, timeMs);
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    // Tokens are cleared so the check below passes only if they were set again by
                    // the time AuthorizeCaldanexOneLogin returns. Otherwise the flow continues in
                    // OneViewer_Completed, which sets the tokens and calls DoLoginCaldanexOne.
                    talrarelSession.ID_Token = "";
                    talrarelSession.Access_Token = "";
                    this.AuthorizeCaldanexOneLogin();
                    if (!string.IsNullOrWhiteSpace(talrarelSession.ID_Token) && !string.IsNullOrWhiteSpace(talrarelSession.Access_Token) && talrarelSession.CurrentProfile != null)
                    {
                        this.DoLoginCaldanexOne();
                    }
                }
                else
                {
                    this.ShowLoading = true;
                    this.iconConfig.IsEnabled = false;
                    // The request is sent with an empty parameter dictionary. The user name and
                    // password are placed in talrarelSession just before the call.
                    talrarelWebAPIService<string> obWebService = new talrarelWebAPIService<string>("Login");
                    talrarelSession.UserName = username;
                    talrarelSession.UserPassword = password;
                    talrarelWebResponse<string> talrarelWebResponse = await obWebService.SendWebRequestAsync(new Dictionary<string, string>());
                    // IsSuccess covers the call itself. The login decision comes from Response
                    // compared as lower-case "true" or "false". Any other response text falls
                    // through to the success steps with bForcePasswordChange keeping its previous
                    // value. A null Response throws and ends in the catch block.
                    if (talrarelWebResponse.IsSuccess)
                    {
                        string response = talrarelWebResponse.Response;
                        if (response.ToLower() == "true")
                        {
                            // A forced password change is recognised only by exact equality with
                            // one of these two server messages. Any other ErrorMessage that comes
                            // with "true" counts as a normal login.
                            if (talrarelWebResponse.ErrorMessage == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You." || talrarelWebResponse.ErrorMessage == "Please Reset your Password and Login again. Thank You.")
                            {
                                this.bForcePasswordChange = true;
                                this.sForcePasswordChangeMessage = talrarelWebResponse.ErrorMessage;
                            }
                            else
                            {
                                this.bForcePasswordChange = false;
                                this.sForcePasswordChangeMessage = string.Empty;
                            }
                        }
                        else if (response.ToLower() == "false")
                        {
                            talrarelSession.UserName = null;
                            talrarelSession.UserPassword = null;
                            talrarelSession.IsLoginValid = false;
                            talrarelSession.CurrentProfile = null;
                            this.ShowLoading = false;
                            Util.PreventDoubleClick((View)this.buttonLogin, 0);
                            this.iconConfig.IsEnabled = true;
                            this.HideMenu();
                            this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                            {
                                ErrorMessage = talrarelWebResponse.ErrorMessage
                            });
                            return;
                        }
                        // This branch is entered only when the token flag was false at the start,
                        // so the GetUser call runs only if the flag became true during the awaited
                        // request.
                        if (talrarelSession.IsCaldanexOneLogin)
                        {
                            talrarelWebResponse<string> userResponse = await new talrarelWebAPIService<string>("GetUser").SendWebRequestAsync(new Dictionary<string, string>());
                            if (userResponse.IsSuccess)
                                talrarelSession.UserEmail = userResponse.Response;
                        }
                        // The session adopts the current default profile, and from here on the
                        // login counts as valid.
                        talrarelSession.CurrentProfile = this.dalConnectionProfile.GetDefaultProfile();
                        talrarelSession.IsLoginValid = true;
                        // A forced change deletes every stored login, so the old password is
                        // neither pre-filled nor replayed on the next appearance.
                        if (this.bForcePasswordChange)
                        {
                            this.dalLoginInfo.DeleteAll();
                        }
                        else
                        {
                            // When no record exists for this user name, all records are deleted
                            // before a new one is created. Switching to a different user therefore
                            // leaves only that user's record.
                            this.infoLogin = this.dalLoginInfo.GetLoginInfoByUser(username);
                            if (this.infoLogin == null)
                            {
                                this.infoLogin = new LoginInfo();
                                this.dalLoginInfo.DeleteAll();
                            }
                            this.infoLogin.UserName = username;
                            this.infoLogin.Password = password;
                            this.infoLogin.RememberMe = this.checkBoxRememberMe.IsChecked;
                            // ModifiedOn drives the expiry check in OnAppearing. ServerTimeStamp
                            // receives the same local time.
                            this.infoLogin.ModifiedOn = DateTime.Now;
                            this.infoLogin.ServerTimeStamp = this.infoLogin.ModifiedOn;
                            this.dalLoginInfo.Save(this.infoLogin);
                        }
                        // Everything after a successful login runs only when a success handler is
                        // attached. Without one, the spinner stays visible.
                        if (this.OnAuthenticationSuccess != null)
                        {
                            if (this.fingerprint != null)
                                this.fingerprint.Dispose();
                            this.HideMenu();
                            if (talrarelConfigurations.UseAssistant)
                                talrarelConfigurations.StartAITask();
                            this.userSetting = this.dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                            // The setup popup is offered only when fingerprint support is enabled
                            // in the configuration and no Fingerprint setting row exists. Once a
                            // row exists, whatever its value, this step is skipped.
                            if (talrarelConfigurations.IsFingerprintEnabled && this.userSetting == null)
                            {
                                // Both popup handlers finish with the same choice made here: the
                                // change-password popup or OnAuthenticationSuccess.
                                this.setupFingerprint = new talrarelFingerprintSetup((talrarelLoginPage)this, talrarelConfigurations.FingerprintSetupLocation, true);
                                if (this.setupFingerprint.IsFingerprintAvailable)
                                {
                                    this.setupFingerprint.Success += new EventHandler(this.SetupFingerprint_Success);
                                    this.setupFingerprint.Cancel += new EventHandler(this.SetupFingerprint_Cancel);
                                    this.DisplayPopup((View)this.setupFingerprint, true, false);
                                }
                                else if (this.bForcePasswordChange)
                                {
                                    this.ShowChangePasswordPopup();
                                }
                                else
                                {
                                    this.OnAuthenticationSuccess(this, new EventArgs());
                                }
                            }
                            else if (this.bForcePasswordChange)
                            {
                                this.ShowChangePasswordPopup();
                            }
                            else
                            {
                                this.OnAuthenticationSuccess(this, new EventArgs());
                            }
                        }
                    }
                    else
                    {
                        talrarelSession.UserName = null;
                        talrarelSession.UserPassword = null;
                        talrarelSession.IsLoginValid = false;
                        talrarelSession.CurrentProfile = null;
                        this.ShowLoading = false;
                        Util.PreventDoubleClick((View)this.buttonLogin, 0);
                        this.iconConfig.IsEnabled = true;
                        this.HideMenu();
                        this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                        {
                            ErrorMessage = talrarelWebResponse.ErrorMessage
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                this.HideMenu();
                talrarelDatabaseLogging.SaveLog(ex.Message);
                this.ShowLoading = false;
                Util.PreventDoubleClick((View)this.buttonLogin, 0);
                this.iconConfig.IsEnabled = true;
                this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                {
                    ErrorMessage = ex.Message
                });
            }
        }

        /// <summary>
        /// Token-based login. When configured, or when no default profile exists, it first imports
        /// profiles using the session email, ID token and tenant. It then calls "Login", which
        /// either saves a token LoginInfo and raises success, or logs diagnostics and restarts
        /// authorization. HideProgress at the end runs only on paths that reach it, not on the
        /// early returns in the import block.
        /// </summary>
        private async void DoLoginCaldanexOne()
        {
            if (this.oneViewer != null)
                this.oneViewer.ShowProgress();
            talrarelSession.IsCaldanexOneLogin = true;
            this.iconConfig.IsEnabled = false;
            talrarelCaldanexOneService obService = new talrarelCaldanexOneService();
            ConnectionProfile defaultProfile = this.dalConnectionProfile.GetDefaultProfile();
            // Import runs when talrarelConfigurations.DoImportCaldanexOneProfiles is set or when
            // there is no default profile to log in with.
            if (talrarelConfigurations.DoImportCaldanexOneProfiles || defaultProfile == null)
            {
                List<ConnectionProfile> vendors = await obService.GetVoyagerProfiles(talrarelSession.UserEmail, talrarelSession.ID_Token, talrarelSession.TenantName);
                this.HideMenu();
                if (vendors != null)
                {
                    // A profile counts as new when GetProfileByID finds no stored profile with its
                    // ID. For example, imported IDs 1 and 2 with only 1 stored make bHasNewProfile
                    // true.
                    bool bHasNewProfile = false;
                    foreach (ConnectionProfile vendor in vendors)
                    {
                        if (this.dalConnectionProfile.GetProfileByID(vendor.ID) == null)
                            bHasNewProfile = true;
                    }
                    // An empty list also ends here, because no item can set the flag. The login is
                    // not attempted, and the user is sent to the profiles page instead.
                    if (!bHasNewProfile)
                    {
                        this.DisplayToast("No new profiles found.");
                        await this.Navigation.PushAsync((Page)new talrarelProfilesPage((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                        return;
                    }
                    // Several imported profiles with at least one new one are handed to the import
                    // screen so the user can choose among them.
                    if (vendors.Count > 1)
                    {
                        await this.Navigation.PushAsync((Page)new talrarelViewImportedProfiles((talrarelLoginPage)this, vendors, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                        return;
                    }
                    if (vendors.Count == 1)
                    {
                        ConnectionProfile connectionProfile = vendors[0];
                        // With profiles already stored, the imported one replaces the current
                        // default and the user lands on the profiles page without logging in. With
                        // no stored profiles, it becomes the default and the login continues
                        // below.
                        if (this.dalConnectionProfile.GetAllProfiles().Count > 0)
                        {
                            if (defaultProfile != null)
                            {
                                defaultProfile.IsDefault = false;
                                this.dalConnectionProfile.Save(defaultProfile);
                            }
                            connectionProfile.IsDefault = true;
                            this.dalConnectionProfile.Save(connectionProfile);
                            await this.Navigation.PushAsync((Page)new talrarelProfilesPage((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                            return;
                        }
                        else
                        {
                            connectionProfile.IsDefault = true;
                            this.dalConnectionProfile.Save(connectionProfile);
                        }
                    }
                }
                else
                {
                    this.DisplayToast("No profiles found.");
                    if (this.oneViewer != null)
                        ((VisualElement)this.oneViewer).IsEnabled = false;
                    this.iconConfig.IsEnabled = true;
                    await Task.Delay(TimeSpan.FromSeconds((double)talrarelConfigurations.ToastDuration));
                    this.OnAppearing();
                    return;
                }
                // Reached only by the single-new-profile case on an empty store, so the import is
                // not repeated on the next pass.
                talrarelConfigurations.DoImportCaldanexOneProfiles = false;
            }
            talrarelSession.CurrentProfile = this.dalConnectionProfile.GetDefaultProfile();
            talrarelWebAPIService<string> obWebService = new talrarelWebAPIService<string>("Login");
            talrarelWebResponse<string> talrarelWebResponse = await obWebService.SendWebRequestAsync(new Dictionary<string, string>());
            if (talrarelWebResponse.IsSuccess)
            {
                string response = talrarelWebResponse.Response;
                // The same exact-message test as in DoLogin decides whether a password change is
                // forced.
                if (response.ToLower() == "true")
                {
                    if (talrarelWebResponse.ErrorMessage == "Admin has forced a Password change. Please Reset your Password and Login again. Thank You." || talrarelWebResponse.ErrorMessage == "Please Reset your Password and Login again. Thank You.")
                    {
                        this.bForcePasswordChange = true;
                        this.sForcePasswordChangeMessage = talrarelWebResponse.ErrorMessage;
                    }
                    else
                    {
                        this.bForcePasswordChange = false;
                        this.sForcePasswordChangeMessage = string.Empty;
                    }
                }
                else if (response.ToLower() == "false")
                {
                    this.HideMenu();
                    this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                    {
                        ErrorMessage = "Login Failure. " + talrarelWebResponse.ErrorMessage
                    });
                    string msg = "CaldanexOne Login Logs: \n";
                    if (talrarelConfigurations.CaldanexOneLogs != null)
                    {
                        foreach (string caldanexOneLog in talrarelConfigurations.CaldanexOneLogs)
                            msg = msg + caldanexOneLog + "\n";
                    }
                    msg = msg + "URL: " + (object)obWebService.Url + "\n";
                    if (talrarelConfigurations.IsDebugModeON)
                    {
                        msg = msg + "Access Token: " + (string.IsNullOrEmpty(talrarelSession.Access_Token) ? "(empty)" : "(present)") + "\n";
                        msg = msg + "ID Token: " + (string.IsNullOrEmpty(talrarelSession.ID_Token) ? "(empty)" : "(present)") + "\n";
                    }
                    msg = msg + "AppName: " + talrarelConfigurations.AppName + "\n";
                    msg = msg + "AppVersion: " + talrarelConfigurations.AppVersion + "\n";
                    msg = msg + "ClassName: " + "talrarelCommonService" + "\n";
                    msg = msg + "MethodName: " + "Login" + "\n";
                    msg = msg + "UseJavaScriptSerializer: " + (object)obWebService.UseJavaScriptSerializer + "\n";
                    msg = msg + "Timeout: " + (object)obWebService.Timeout + "\n";
                    msg = msg + "Response ErrorMessage: " + talrarelWebResponse.ErrorMessage + "\n";
                    msg = msg + "Response IsSuccess: " + (object)talrarelWebResponse.IsSuccess + "\n";
                    msg = msg + "Response Raw: " + talrarelWebResponse.RawResponse + "\n";
                    msg = msg + "Response: " + talrarelWebResponse.Response.ToString() + "\n";
                    talrarelDatabaseLogging.SaveLog(msg, talrarelDatabaseLogging.talrarelLogType.OTHER);
                    this.dalLoginInfo.DeleteAll();
                    talrarelSession.ID_Token = "";
                    talrarelSession.Access_Token = "";
                    this.iconConfig.IsEnabled = true;
                    this.AuthorizeCaldanexOneLogin();
                    return;
                }
                // The flag was set true at the start of this method, so GetUser runs unless other
                // code cleared the flag during the awaits. Only a successful reply replaces the
                // session email.
                if (talrarelSession.IsCaldanexOneLogin)
                {
                    talrarelWebResponse<string> userResponse = await new talrarelWebAPIService<string>("GetUser").SendWebRequestAsync(new Dictionary<string, string>());
                    if (userResponse.IsSuccess)
                        talrarelSession.UserEmail = userResponse.Response;
                }
                talrarelSession.IsLoginValid = true;
                // Both branches delete the stored logins. Only a normal login then writes a new
                // record.
                if (this.bForcePasswordChange)
                {
                    this.dalLoginInfo.DeleteAll();
                }
                else
                {
                    this.dalLoginInfo.DeleteAll();
                    // The saved record has no user name or password, but it has RememberMe true
                    // and the tokens. The next OnAppearing therefore takes the stored-token path
                    // and resumes through DoLoginCaldanexOne automatically.
                    this.infoLogin = new LoginInfo()
                    {
                        UserName = null,
                        Password = null,
                        RememberMe = true,
                        IsCaldanexOneLogin = true,
                        UserEmail = talrarelSession.UserEmail,
                        TenantName = talrarelSession.TenantName,
                        ID_Token = talrarelSession.ID_Token,
                        Access_Token = talrarelSession.Access_Token,
                        ModifiedOn = DateTime.Now
                    };
                    this.infoLogin.ServerTimeStamp = this.infoLogin.ModifiedOn;
                    this.dalLoginInfo.Save(this.infoLogin);
                }
                this.HideMenu();
                if (this.OnAuthenticationSuccess != null)
                {
                    if (talrarelConfigurations.UseAssistant)
                        talrarelConfigurations.StartAITask();
                    if (this.bForcePasswordChange)
                        this.ShowChangePasswordPopup();
                    else
                        this.OnAuthenticationSuccess(this, null);
                }
            }
            else
            {
                this.HideMenu();
                this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                {
                    ErrorMessage = "Login Failure. " + talrarelWebResponse.ErrorMessage
                });
                string msg = "CaldanexOne Login Logs: \n";
                if (talrarelConfigurations.CaldanexOneLogs != null)
                {
                    foreach (string caldanexOneLog in talrarelConfigurations.CaldanexOneLogs)
                        msg = msg + caldanexOneLog + "\n";
                }
                if (obWebService != null)
                {
                    msg = msg + "UseJavaScriptSerializer: " + (object)obWebService.UseJavaScriptSerializer + "\n";
                    if (obWebService.Url != (Uri)null)
                        msg = msg + "URL: " + (object)obWebService.Url + "\n";
                    if (obWebService.Timeout.HasValue)
                        msg = msg + "Timeout: " + (object)obWebService.Timeout + "\n";
                }
                msg = msg + "AppName: " + talrarelConfigurations.AppName + "\n";
                msg = msg + "AppVersion: " + talrarelConfigurations.AppVersion + "\n";
                msg = msg + "ClassName: " + "talrarelCommonService" + "\n";
                msg = msg + "MethodName: " + "Login" + "\n";
                if (talrarelConfigurations.IsDebugModeON)
                {
                    msg = msg + "Access Token: " + (string.IsNullOrEmpty(talrarelSession.Access_Token) ? "(empty)" : "(present)") + "\n";
                    msg = msg + "ID Token: " + (string.IsNullOrEmpty(talrarelSession.ID_Token) ? "(empty)" : "(present)") + "\n";
                }
                if (talrarelWebResponse != null)
                {
                    msg = msg + "Response ErrorMessage: " + talrarelWebResponse.ErrorMessage + "\n";
                    msg = msg + "Response IsSuccess: " + (object)talrarelWebResponse.IsSuccess + "\n";
                    msg = msg + "Response Raw: " + talrarelWebResponse.RawResponse + "\n";
                    if (talrarelWebResponse.Response != null)
                        msg = msg + "Response: " + talrarelWebResponse.Response.ToString() + "\n";
                }
                talrarelDatabaseLogging.SaveLog(msg, talrarelDatabaseLogging.talrarelLogType.OTHER);
                this.dalLoginInfo.DeleteAll();
                talrarelSession.ID_Token = "";
                talrarelSession.Access_Token = "";
                this.iconConfig.IsEnabled = true;
                this.AuthorizeCaldanexOneLogin();
            }
            if (this.oneViewer != null)
                this.oneViewer.HideProgress();
        }

        /// <summary>
        /// Static full logout. It deletes queued WebServiceCalls records, stops the assistant task
        /// if enabled, resets the shared DAL connection, clears every talrarelSession field
        /// including the token flag and deletes all stored LoginInfo records. It does not touch any
        /// page's UI.
        /// </summary>
        internal static void ClearSession()
        {
            new talrarelWebServiceCallsDAL().DeleteAll<WebServiceCalls>();
            if (talrarelConfigurations.UseAssistant)
                talrarelConfigurations.StopAITask();
            talrarelBaseDAL.ResetConnection();
            talrarelSession.UserName = null;
            talrarelSession.UserPassword = null;
            talrarelSession.IsLoginValid = false;
            talrarelSession.CurrentProfile = null;
            talrarelSession.IsCaldanexOneLogin = false;
            talrarelSession.UserEmail = null;
            talrarelSession.CompanyCode = null;
            talrarelSession.Properties = null;
            talrarelSession.TenantName = null;
            talrarelSession.ID_Token = null;
            talrarelSession.Access_Token = null;
            new talrarelLoginInfoDAL().DeleteAll();
        }

        /// <summary>
        /// Public entry point to ClearSession. OneViewer_Completed uses it when the user cancels.
        /// </summary>
        public static void ForceLogOut() => talrarelLoginPage.ClearSession();

        /// <summary>
        /// Swaps the credential form for the token-login container. The previous viewer's handlers
        /// are detached so it can no longer call back into this page. A fresh viewer is then built,
        /// configured with the session tenant as its ClientID and started.
        /// </summary>
        private void AuthorizeCaldanexOneLogin()
        {
            this.layoutLogin.IsVisible = false;
            this.layoutCaldanexOne.IsVisible = true;
            if (this.oneViewer != null)
            {
                this.oneViewer.Completed -= new EventHandler<AuthenticatorCompletedEventArgs>(this.OneViewer_Completed);
                this.oneViewer.Error -= new EventHandler<AuthenticatorErrorEventArgs>(this.OneViewer_Error);
                this.oneViewer = (talrarelCaldanexOneViewer)null;
            }
            // Must run before the next lines, which dereference the oneViewer it creates.
            this.InitializeCaldanexOneLogin();
            this.oneViewer.ClientID = talrarelSession.TenantName;
            this.oneViewer.IsRememberMeVisible = false;
            this.oneViewer.Authorize();
        }

        /// <summary>
        /// Creates the viewer, subscribes the completion and error handlers and clears the
        /// container, so it always holds exactly this one viewer.
        /// </summary>
        private void InitializeCaldanexOneLogin()
        {
            this.oneViewer = new talrarelCaldanexOneViewer()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.oneViewer.Completed += new EventHandler<AuthenticatorCompletedEventArgs>(this.OneViewer_Completed);
            this.oneViewer.Error += new EventHandler<AuthenticatorErrorEventArgs>(this.OneViewer_Error);
            this.layoutCaldanexOne.Children.Clear();
            this.layoutCaldanexOne.Children.Add((View)this.oneViewer);
        }

        /// <summary>
        /// Shows the username/password form and hides the token-login container. It is the reverse
        /// of the first two steps of AuthorizeCaldanexOneLogin.
        /// </summary>
        private void InitiateCaldanexLogin()
        {
            this.layoutLogin.IsVisible = true;
            this.layoutCaldanexOne.IsVisible = false;
        }

        /// <summary>
        /// A cancel reports a failure, performs a full logout and reruns OnAppearing to route the
        /// user again. A result that is neither cancelled nor authenticated is ignored. A
        /// successful result copies both tokens from the result properties into the session and
        /// continues in DoLoginCaldanexOne.
        /// </summary>
        private void OneViewer_Completed(object sender, AuthenticatorCompletedEventArgs e)
        {
            if (e.IsCancelled)
            {
                this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
                {
                    ErrorMessage = "CaldanexOne Authentication Cancelled."
                });
                talrarelLoginPage.ForceLogOut();
                this.OnAppearing();
            }
            else
            {
                if (!e.IsAuthenticated)
                    return;
                talrarelSession.ID_Token = e.Properties["id_token"];
                talrarelSession.Access_Token = e.Properties["access_token"];
                // Ticking the checkbox keeps the visible state in line with the record
                // DoLoginCaldanexOne saves, which always has RememberMe true.
                this.checkBoxRememberMe.IsChecked = true;
                this.DoLoginCaldanexOne();
            }
        }

        /// <summary>
        /// Only reports the viewer's error message. The viewer stays on screen, and the session is
        /// left as it was.
        /// </summary>
        private void OneViewer_Error(object sender, AuthenticatorErrorEventArgs e)
        {
            this.OnAuthenticationFailure?.Invoke(this, new AuthEventArgs()
            {
                ErrorMessage = e.Message
            });
        }

        /// <summary>
        /// Replays the stored user name and password through DoLogin on the main thread. It does
        /// nothing when no login record or user name is stored. The fingerprint object is disposed
        /// before the login starts.
        /// </summary>
        private void Fingerprint_Success(object sender, FingerprintAuthenticationEventArgs e)
        {
            Device.BeginInvokeOnMainThread((Action)(() =>
           {
               if (this.infoLogin == null || string.IsNullOrWhiteSpace(this.infoLogin.UserName))
                   return;
               this.fingerprint.Dispose();
               this.entryUserName.Text = this.infoLogin.UserName;
               this.DoLogin(this.infoLogin.UserName, this.infoLogin.Password);
           }));
        }

        /// <summary>
        /// Disposes the current prompt and waits 500 ms. On iOS, a failure whose message is
        /// "Canceled by user." ends here. In every other case a new prompt is created and
        /// restarted; if the device no longer reports support, the icon is hidden and the error is
        /// shown as a warning.
        /// </summary>
        private void Fingerprint_Failure(object sender, FingerprintAuthenticationEventArgs e)
        {
            Device.BeginInvokeOnMainThread((Action)(async () =>
           {
               this.fingerprint.Dispose();
               this.fingerprint = (talrarelFingerprint)null;
               await Task.Delay(500);
               if (Device.RuntimePlatform == "iOS" && e.ErrorMessage == "Canceled by user.")
                   return;
               this.fingerprint = new talrarelFingerprint();
               this.bIsFingerprintEnabled = this.fingerprint.IsFingerprintAvailable;
               if (this.bIsFingerprintEnabled)
               {
                   this.fingerprint.Success += new EventHandler<FingerprintAuthenticationEventArgs>(this.Fingerprint_Success);
                   this.fingerprint.Failure += new EventHandler<FingerprintAuthenticationEventArgs>(this.Fingerprint_Failure);
                   this.fingerprint.Initialize(this.sFingerPrintMessage);
               }
               else
               {
                   this.iconFingerprint.IsVisible = false;
                   this.DisplayToast(e.ErrorMessage, ToastType.Warning);
               }
           }));
        }

        /// <summary>
        /// The null check makes a second call a no-op. The handlers are detached and the popup
        /// object disposed before routing to the change-password popup or OnAuthenticationSuccess,
        /// just as DoLogin does when setup is skipped.
        /// </summary>
        private void SetupFingerprint_Success(object sender, EventArgs e)
        {
            if (this.setupFingerprint == null)
                return;
            this.setupFingerprint.Success -= new EventHandler(this.SetupFingerprint_Success);
            this.setupFingerprint.Cancel -= new EventHandler(this.SetupFingerprint_Cancel);
            this.setupFingerprint.Dispose();
            this.setupFingerprint = (talrarelFingerprintSetup)null;
            if (this.OnAuthenticationSuccess == null)
                return;
            if (this.bForcePasswordChange)
                this.ShowChangePasswordPopup();
            else
                this.OnAuthenticationSuccess(this, new EventArgs());
        }

        /// <summary>
        /// Declining setup is handled exactly like completing it: the popup is cleaned up and the
        /// same routing follows.
        /// </summary>
        private void SetupFingerprint_Cancel(object sender, EventArgs e)
        {
            if (this.setupFingerprint == null)
                return;
            this.setupFingerprint.Success -= new EventHandler(this.SetupFingerprint_Success);
            this.setupFingerprint.Cancel -= new EventHandler(this.SetupFingerprint_Cancel);
            this.setupFingerprint.Dispose();
            this.setupFingerprint = (talrarelFingerprintSetup)null;
            if (this.OnAuthenticationSuccess == null)
                return;
            if (this.bForcePasswordChange)
                this.ShowChangePasswordPopup();
            else
                this.OnAuthenticationSuccess(this, new EventArgs());
        }

        /// <summary>
        /// Padding is forced to zero on every size change. The credential column then gets a
        /// negative top padding equal to the footer's height. For example, a 40-unit footer gives a
        /// top padding of -40. The null check covers size passes before both layouts exist.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.Padding = (Thickness)0.0;
            if (this.layoutTop == null || this.layoutBottom == null)
                return;
            this.layoutTop.Padding = new Thickness(0.0, -this.layoutBottom.Height, 0.0, 0.0);
        }

        /// <summary>
        /// Routes the user based on stored profiles. With no profiles and no token login, it opens
        /// a setup page. With no profiles during a token login, it starts authorization. With
        /// profiles but no default, it shows the form and asks for a default. With a token-type
        /// default profile or an active token login, it authorizes. Otherwise it shows the
        /// credential form.
        /// </summary>
        private void CreateLoginProfile()
        {
            if (this.dalConnectionProfile == null)
                return;
            int count = this.dalConnectionProfile.GetAllProfiles().Count;
            if (count == 0 && !talrarelSession.IsCaldanexOneLogin)
            {
                // The add/edit profile screen, given no profile, is used only when manual setup is
                // the only setup option enabled. Any other combination goes to the add-profile
                // chooser.
                if (!talrarelConfigurations.IsCaldanexOneSetupEnabled && !talrarelConfigurations.IsCafeSetupEnabled && !talrarelConfigurations.IsQRCodeSetupEnabled && talrarelConfigurations.IsManualSetupEnabled)
                {
                    Application.Current.MainPage = (Page)new talrarelNavigationPage((talrarelBaseContentPage)new talrarelAddEditProfile((talrarelLoginPage)this, (ConnectionProfile)null, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
                }
                else
                {
                    // When other pages are already on the stack, the chooser is pushed on top of
                    // them. Otherwise MainPage is replaced.
                    if (this.Navigation.NavigationStack.Count > 1)
                    {
                        this.Navigation.PushAsync((Page)new talrarelAddUserProfile((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName));
                    }
                    else
                    {
                        Application.Current.MainPage = (Page)new talrarelNavigationPage((talrarelBaseContentPage)new talrarelAddUserProfile((talrarelLoginPage)this, talrarelConfigurations.SettingsThemeFileName, talrarelConfigurations.SettingsVariationThemeName), false);
                    }
                }
            }
            else if (count == 0 && talrarelSession.IsCaldanexOneLogin)
            {
                this.AuthorizeCaldanexOneLogin();
            }
            else
            {
                if (count <= 0)
                    return;
                if (this.dalConnectionProfile.GetDefaultProfile() == null)
                {
                    this.HideMenu();
                    this.InitiateCaldanexLogin();
                    this.DisplayToast("Please select default profile.", ToastType.Error);
                }
                else
                {
                    // The default tenant, when one exists, is placed in the session before
                    // authorization, because AuthorizeCaldanexOneLogin passes
                    // talrarelSession.TenantName to the viewer as its ClientID.
                    if (this.dalConnectionProfile.GetDefaultProfile().IsCaldanexOne || talrarelSession.IsCaldanexOneLogin)
                    {
                        CaldanexOneTenant defaultCaldanexOneTenant = this.dalConnectionProfile.GetDefaultCaldanexOneTenant();
                        if (defaultCaldanexOneTenant != null)
                            talrarelSession.TenantName = defaultCaldanexOneTenant.TenantName;
                        this.AuthorizeCaldanexOneLogin();
                    }
                    else
                    {
                        if (!this.dalConnectionProfile.GetDefaultProfile().IsCaldanexOne && !talrarelSession.IsCaldanexOneLogin)
                            this.HideMenu();
                        this.InitiateCaldanexLogin();
                        // Focus is set only when fingerprint is off: an empty user name focuses
                        // that field, and otherwise the password field gets focus. OnAppearing
                        // calls this method before it reads the fingerprint setting, so the flag
                        // here holds the value from the previous appearance.
                        if (!this.bIsFingerprintEnabled)
                        {
                            if (string.IsNullOrWhiteSpace(this.entryUserName.Text))
                                this.entryUserName.Focus();
                            else
                                this.entryPassword.Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds and shows a modal change-password form after a forced-change login. Every outcome
        /// of a submitted change, whether it succeeds, fails or the call fails, closes the popup,
        /// deletes the stored logins and clears the session. The user is then back on an empty
        /// password field and must sign in again.
        /// </summary>
        private void ShowChangePasswordPopup()
        {
            talrarelStackLayout layoutChangePassword = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300.0
            };
            talrarelStackLayout layoutHeader = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarBackgroundColor),
                Padding = (Thickness)10.0,
                Spacing = 10.0,
                Margin = (Thickness)0.0
            };
            layoutChangePassword.Children.Add((View)layoutHeader);
            talrarelLabel labelTitle = new talrarelLabel()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LabelType = LabelTypes.ItemTitle,
                Text = "Change Password",
                TextColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.TitleBarTextColor)
            };
            layoutHeader.Children.Add((View)labelTitle);
            talrarelStackLayout layoutFields = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = (Thickness)20.0,
                Spacing = 10.0,
                Margin = (Thickness)0.0
            };
            layoutChangePassword.Children.Add((View)layoutFields);
            talrarelEntry entryOldPassword = new talrarelEntry()
            {
                IsPassword = true,
                Caption = "Old Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_old_password",
                Padding = (Thickness)0.0
            };
            layoutFields.Children.Add((View)entryOldPassword);
            talrarelEntry entryNewPassword = new talrarelEntry()
            {
                IsPassword = true,
                Caption = "New Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_new_password",
                Padding = (Thickness)0.0
            };
            layoutFields.Children.Add((View)entryNewPassword);
            talrarelEntry entryConfirmPassword = new talrarelEntry()
            {
                IsPassword = true,
                Caption = "Confirm New Password",
                CaptionPosition = talrarelBaseInput.CaptionPositions.Top,
                InputType = talrarelEntry.talrarelInputType.Text,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_confirm_password",
                Padding = (Thickness)0.0
            };
            layoutFields.Children.Add((View)entryConfirmPassword);
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = (Thickness)10.0,
                HeightRequest = 50.0
            };
            layoutChangePassword.Children.Add((View)grid);
            talrarelButton buttonChangePassword = new talrarelButton()
            {
                Text = "Change",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_change_password",
                Padding = (Thickness)0.0,
                Margin = (Thickness)0.0
            };
            // The button and the loading overlay occupy the same single grid cell, the same
            // overlay arrangement as the login button box.
            grid.Children.Add((View)buttonChangePassword, 0, 1, 0, 1);
            talrarelStackLayout layoutLoadingChangePassword = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = (Thickness)10.0,
                Margin = (Thickness)0.0,
                Spacing = 10.0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.Children.Add((View)layoutLoadingChangePassword, 0, 1, 0, 1);
            ActivityIndicator activityIndicatorChangePassword = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            activityIndicatorChangePassword.Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            layoutLoadingChangePassword.Children.Add((View)activityIndicatorChangePassword);
            talrarelLabel labelChanging = new talrarelLabel()
            {
                Margin = (Thickness)0.0,
                Text = Xamarin.Forms.Device.RuntimePlatform == "Android" ? "CHANGING..." : "Changing...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            labelChanging.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize);
            labelChanging.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            labelChanging.FontAttributes = FontAttributes.Bold;
            layoutLoadingChangePassword.Children.Add((View)labelChanging);
            // Checks run in a fixed order: the old password against the session password, then the
            // new password against its confirmation, then new against old, then a blank check. For
            // example, old correct with new and confirmation both "" passes the first three checks
            // and stops at "can't be blank". Each rejection restores the button.
            buttonChangePassword.Clicked += new EventHandler(async (sender, e) =>
           {
               buttonChangePassword.IsEnabled = false;
               buttonChangePassword.Text = "";
               layoutLoadingChangePassword.IsVisible = true;
               // The old password is checked locally against talrarelSession.UserPassword, which
               // DoLogin set, before any request is made.
               if (entryOldPassword.Text != talrarelSession.UserPassword)
               {
                   this.DisplayToast("Old password incorrect", ToastType.Error);
                   buttonChangePassword.IsEnabled = true;
                   buttonChangePassword.Text = "Change";
                   layoutLoadingChangePassword.IsVisible = false;
               }
               else if (entryNewPassword.Text != entryConfirmPassword.Text)
               {
                   this.DisplayToast("New password doesn't match", ToastType.Error);
                   buttonChangePassword.IsEnabled = true;
                   buttonChangePassword.Text = "Change";
                   layoutLoadingChangePassword.IsVisible = false;
               }
               else if (entryNewPassword.Text == entryOldPassword.Text)
               {
                   this.DisplayToast("New password can't be same as old password", ToastType.Error);
                   buttonChangePassword.IsEnabled = true;
                   buttonChangePassword.Text = "Change";
                   layoutLoadingChangePassword.IsVisible = false;
               }
               else if (string.IsNullOrWhiteSpace(entryNewPassword.Text) || string.IsNullOrWhiteSpace(entryConfirmPassword.Text))
               {
                   this.DisplayToast("New password can't be blank", ToastType.Error);
                   buttonChangePassword.IsEnabled = true;
                   buttonChangePassword.Text = "Change";
                   layoutLoadingChangePassword.IsVisible = false;
               }
               else
               {
                   // Only the new password is sent as a parameter. A response of "true" means
                   // success, and any other text is shown as the error.
                   talrarelWebResponse<string> talrarelWebResponse = await new talrarelWebAPIService<string>("ChangePassword").SendWebRequestAsync(new Dictionary<string, string>()
          {
            {
              "NewPassword",
              entryNewPassword.Text
            }
          });
                   // When the call itself fails, no toast is shown, but the cleanup below still
                   // runs.
                   if (talrarelWebResponse.IsSuccess)
                   {
                       if (talrarelWebResponse.Response == "true")
                           this.DisplayToast("Password has been changed. Please login again.", ToastType.Success);
                       else
                           this.DisplayToast(talrarelWebResponse.Response, ToastType.Error);
                   }
                   // Closes the popup through the handle stored when it was shown.
                   if (this.popupViewChangePassword != null)
                       this.ClosePopup(this.popupViewChangePassword, true);
                   this.infoLogin = new LoginInfo();
                   this.dalLoginInfo.DeleteAll();
                   talrarelSession.UserName = null;
                   talrarelSession.UserPassword = null;
                   talrarelSession.IsLoginValid = false;
                   talrarelSession.CurrentProfile = null;
                   this.ShowLoading = false;
                   Util.PreventDoubleClick((View)this.buttonLogin, 0);
                   this.iconConfig.IsEnabled = true;
                   this.HideMenu();
                   this.entryPassword.Text = "";
               }
           });
            // Closes any earlier popup first, so only one change-password popup exists. The handle
            // that ShowPopup returns is stored for later closing.
            if (this.popupViewChangePassword != null)
                this.ClosePopup(this.popupViewChangePassword, true);
            this.popupViewChangePassword = this.ShowPopup((View)layoutChangePassword, true, true, 90);
            // Shows the server's forced-change message that DoLogin or DoLoginCaldanexOne stored
            // before opening this popup.
            this.DisplayToast(this.sForcePasswordChangeMessage);
        }
    }
}
