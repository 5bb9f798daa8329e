/*
 * Builds and drives a login screen that checks a username and password against a remote web
 * service and records the outcome in the shared talrarelSession. The constructor assembles the
 * view tree and wires the input events. OnAppearing then makes sure a matching default connection
 * profile exists, loads the saved login and fingerprint setting, and depending on
 * talrarelConfigurations.LoginOption may pre-fill the fields, prompt for a fingerprint or log in
 * automatically. Every path that authenticates (button, password Completed, fingerprint success,
 * auto login) ends in DoLogin, which fills the session and the saved LoginInfo and raises
 * OnAuthenticationSuccess or OnAuthenticationFailure. ClearSession wipes session and stored login
 * and is used both when the profile changes and by ForceLogOut.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Interfaces;
using System.Linq;
namespace TALRAREL.Mobile.Views
{
    /// <summary>
    /// The page stores itself in talrarelConfigurations.LoginPage in the constructor and again in
    /// every OnAppearing, so that setting always points at the instance most recently shown.
    /// </summary>
    public class talrarelLoginRentCafePage : talrarelBaseContentPage3
    {
        #region Local Controls
        talrarelIcon iconUserName;
        talrarelIcon iconPassword;
        talrarelIcon iconFingerprint;
        talrarelEntry entryUserName;
        talrarelEntry entryPassword;
        talrarelBoxView boxViewUserName;
        talrarelBoxView boxViewPassword;
        talrarelCheckBox checkBoxRememberMe;
        talrarelButton buttonLogin;
        talrarelLabel labelLoading;
        talrarelLabel labelRememberMe;
        ActivityIndicator activityIndicator;
        RelativeLayout relativeLayoutMain;
        RelativeLayout relativeLayoutButtonLogin;
        ScrollView scrollViewTop;
        talrarelStackLayout layoutMain;
        talrarelStackLayout layoutTop;
        talrarelStackLayout layoutBottom;
        talrarelStackLayout layoutLogin;
        talrarelStackLayout layoutUserName;
        talrarelStackLayout layoutPassword;
        talrarelStackLayout layoutLoading;
        talrarelStackLayout layoutRememberMe;
        talrarelStackLayout layoutVersion;
        talrarelStackLayout layoutBottomRight;
        talrarelFrame frameHeader;
        /// <summary>
        /// Binding context of the page. The username and password entries bind their Text to its
        /// Username and Password, and TryLogin asks it through CanLogin whether a login may be
        /// attempted.
        /// </summary>
        talrarelLoginCredentials credentialsLogin;
        /// <summary>
        /// Saved login record loaded in OnAppearing and rewritten by DoLogin after a successful
        /// login. It is null when nothing is stored, and that disables fingerprint sign-in and
        /// every pre-fill or auto-login branch.
        /// </summary>
        LoginInfo infoLogin;
        /// <summary>
        /// Fingerprint reader, created only when the saved setting enables it. Fingerprint_Failure
        /// disposes it and sets it to null, then may create a new one, so callers check for null
        /// before using it.
        /// </summary>
        talrarelFingerprint fingerprint;
        talrarelUserSettingsDAL dalUserSettings;
        UserSettings userSetting;
        talrarelFingerprintSetup setupFingerprint;
        /// <summary>
        /// True only when the stored fingerprint setting reads "true", a saved login exists and the
        /// device reports a fingerprint as available. While true, OnAppearing leaves keyboard focus
        /// alone so the fingerprint prompt is not covered.
        /// </summary>
        bool bIsFingerprintEnabled;
        #endregion

        /// <summary>
        /// Raised after a successful web login, and after the optional fingerprint setup popup is
        /// either completed or cancelled. DoLogin skips all post-login steps when nothing is
        /// subscribed.
        /// </summary>
        public event EventHandler OnAuthenticationSuccess;
        /// <summary>
        /// Raised only when the web service answers with IsSuccess false, carrying its
        /// ErrorMessage. Exceptions thrown inside DoLogin do not raise it.
        /// </summary>
        public event EventHandler<AuthEventArgs> OnAuthenticationFailure;

        #region Properties
        /// <summary>
        /// Write-only: the supplied view replaces whatever the transparent header frame above the
        /// entries currently shows.
        /// </summary>
        public View LoginHeader
        {
            set { frameHeader.Content = value; }
        }
        public string LoadingText
        {
            get { return labelLoading.Text; }
            set { labelLoading.Text = value; }
        }
        public bool ShowLoading
        {
            get { return layoutLoading.IsVisible; }
            // Remembers the last non-empty button caption before blanking it, so it can be
            // restored later. Example: with the caption "Sign In", setting true saves "Sign In",
            // empties the text, disables the button and shows the spinner. Setting false finds the
            // text empty, keeps the saved value and restores "Sign In". If no caption was ever
            // saved, "Login" is used.
            set {
                sButtonLoginText = (string.IsNullOrEmpty(buttonLogin.Text) ? sButtonLoginText : buttonLogin.Text);
                buttonLogin.Text = value ? "" : (string.IsNullOrEmpty(sButtonLoginText) ? "Login" : sButtonLoginText);
                buttonLogin.IsEnabled = !value;
                layoutLoading.IsVisible = value; }
        }
        /// <summary>
        /// Shows the assembly version of the page's runtime type. FrameworkVersion shows the
        /// version of the assembly containing talrarelLoginPage, so a subclass in another assembly
        /// displays both.
        /// </summary>
        public talrarelLabel Version { get; }
        public talrarelLabel FrameworkVersion { get; }
        public talrarelLabel ProfileName { get; }
        public bool ShowBottomBar
        {
            get { return layoutBottom.IsVisible; }
            set { layoutBottom.IsVisible = value; }
        }
        public string BackgroundImageSource
        {
            get { return (string)GetValue(BackgroundImageSourceProperty); }
            set {
                SetValue(BackgroundImageSourceProperty, value);
                if (!string.IsNullOrEmpty(value)) { OverlayBackgroundImage.Source = ((value.Contains("http://") || value.Contains("https://")) ? ImageSource.FromUri(new Uri(value)) : value); }
            }
        }
        public talrarelImage OverlayBackgroundImage { get; }
        public string UsernamePlaceholder
        {
            get { return entryUserName.Placeholder; }
            set { entryUserName.Placeholder = value; }
        }
        public string PasswordPlaceholder
        {
            get { return entryPassword.Placeholder; }
            set { entryPassword.Placeholder = value; }
        }
        /// <summary>
        /// Write-only setter that only changes the entry's displayed text; Password below works the
        /// same way for the password entry.
        /// </summary>
        public string Username
        {
            set { entryUserName.Text = value; }
        }
        public string Password
        {
            set { entryPassword.Text = value; }
        }
        public TextAlignment UsernameTextAlignment
        {
            get { return entryUserName.HorizontalTextAlignment; }
            set { entryUserName.HorizontalTextAlignment = value; }
        }
        public TextAlignment PasswordTextAlignment
        {
            get { return entryPassword.HorizontalTextAlignment; }
            set { entryPassword.HorizontalTextAlignment = value; }
        }
        public string LoginButtonText
        {
            get { return buttonLogin.Text; }
            set { buttonLogin.Text = value; }
        }
        public Color LoginButtonBackground
        {
            set { buttonLogin.BackgroundColor = value; }
        }
        public Color LoginButtonTextColor
        {
            set { buttonLogin.TextColor = value; }
        }
        public Color TextColor
        {
            set {
                entryUserName.TextColor = value;
                entryPassword.TextColor = value;
                labelRememberMe.TextColor = value;
            }
        }
        /// <summary>
        /// Covers the username and password icons and both checkbox states. The fingerprint icon is
        /// not included and keeps the theme color set in the constructor.
        /// </summary>
        public Color IconColor
        {
            set {
                iconUserName.IconColor = value;
                iconPassword.IconColor = value;
                checkBoxRememberMe.ColorChecked = value;
                checkBoxRememberMe.ColorUnchecked = value;
            }
        }
        /// <summary>
        /// When the value is anything other than All, DoLogin sends its integer value as the
        /// UserType request parameter; All leaves that parameter out.
        /// </summary>
        public RentCaféUserTypes RentCaféUserType { get; set; }
        /// <summary>
        /// Sent unchanged as the APIToken parameter of every authentication request.
        /// </summary>
        private string sAPIToken = "YOUR_API_TOKEN";
        /// <summary>
        /// Replaced with a fresh instance on each OnAppearing before the saved login is read.
        /// </summary>
        private talrarelLoginInfoDAL dalLoginInfo = new talrarelLoginInfoDAL();
        private talrarelConnectionProfileDAL dalConnectionProfile = new talrarelConnectionProfileDAL();
        /// <summary>
        /// Fingerprint prompt text, built in OnAppearing from the "FingerPrintSignInTo" message
        /// with %user% replaced by the saved user name. It stays empty when no login is saved.
        /// </summary>
        private string sFingerPrintMessage = "";
        /// <summary>
        /// Last non-empty login button caption, kept by ShowLoading so the caption can be restored
        /// after the spinner is hidden.
        /// </summary>
        private string sButtonLoginText = "";
        /// <summary>
        /// Shape of each element in the list the authentication request returns. DoLogin reads
        /// CompanyId and Property from the first element only.
        /// </summary>
        private class CafeUserInfo
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public long CompanyId { get; set; }
            public RentCaféUserTypes UserType { get; set; }
            public List<Property> Property { get; set; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the entire view tree before anything else can touch the page. Every property
        /// wrapper above dereferences controls created here, so none of them may be used before the
        /// constructor has run.
        /// </summary>
        public talrarelLoginRentCafePage(string themeFileName = "", string variationThemeName = "") : base(0, themeFileName, variationThemeName)
        {
            PageTitle.IsVisible = false;
            PageIcon.IsVisible = false;
            talrarelConfigurations.LoginPage = this;
            Title = "Login";
            credentialsLogin = new talrarelLoginCredentials();
            // Entries bound below read and write through this object, which lets TryLogin validate
            // what the user typed without reading the controls directly.
            BindingContext = credentialsLogin;
            relativeLayoutMain = new RelativeLayout();
            SetContent(relativeLayoutMain);
            // At this point BackgroundImageSource still holds its bindable default "", so Source
            // starts as "". A real image arrives only when the property setter runs later.
            this.OverlayBackgroundImage = new talrarelImage()
            {
                Aspect = Aspect.AspectFill,
                Source = (string.IsNullOrEmpty(BackgroundImageSource)) ? "" : (BackgroundImageSource.Contains("http://") || BackgroundImageSource.Contains("https://")) ? ImageSource.FromUri(new Uri(BackgroundImageSource)) : BackgroundImageSource
            };
            // Added first so it draws beneath layoutMain. Both children are pinned at 0,0 and
            // sized to the parent's full width and height.
            relativeLayoutMain.Children.Add(this.OverlayBackgroundImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            layoutMain = new talrarelStackLayout()
            {
                Padding = 0,
                Spacing = 0,
            };
            relativeLayoutMain.Children.Add(layoutMain,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            // scroll view
            scrollViewTop = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            layoutMain.Children.Add(scrollViewTop);
            layoutTop = new talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scrollViewTop.Content = layoutTop;
            // Fixed 300-unit column, centered both ways inside the scrolling area, holding the
            // header, fields, remember-me row and button.
            layoutLogin = new talrarelStackLayout()
            {
                Padding = 0,
                Margin = 0,
                Spacing = 5,
                WidthRequest = 300,
                IsVisible = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            layoutTop.Children.Add(layoutLogin);
            // heading
            frameHeader = new talrarelFrame()
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            layoutLogin.Children.Add(frameHeader);
            // username
            layoutUserName = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            layoutLogin.Children.Add(layoutUserName);
            entryUserName = new talrarelEntry()
            {
                Placeholder = "Username",
                CaptionPosition = talrarelBaseInput.CaptionPositions.CaptionOff,
                InputType = talrarelEntry.talrarelInputType.Email,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_username",
                Padding = 0,
            };
            // Two-way link between the typed text and credentialsLogin.Username; the password
            // entry below binds Password the same way.
            entryUserName.SetBinding(talrarelEntry.TextProperty, "Username");
            layoutUserName.Children.Add(entryUserName);
            iconUserName = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Person_Outline,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0,
            };
            // Icon size follows the entry font; for example, a 14-point entry font gives a
            // 28-point icon. The fingerprint and visibility icons use the same rule.
            iconUserName.IconSize = entryUserName.FontSize * 2;
            iconUserName.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            layoutUserName.Children.Add(iconUserName);
            boxViewUserName = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10),
            };
            layoutLogin.Children.Add(boxViewUserName);
            // password
            layoutPassword = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            layoutLogin.Children.Add(layoutPassword);
            entryPassword = new talrarelEntry()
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
                Padding = 0,
            };
            entryPassword.SetBinding(talrarelEntry.TextProperty, "Password");
            layoutPassword.Children.Add(entryPassword);
            // Hidden until OnAppearing finds fingerprint sign-in enabled for a saved user.
            iconFingerprint = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Fingerprint,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                AccessibilityID = "acc_id_icon_finger_print",
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0,
            };
            iconFingerprint.IconSize = entryUserName.FontSize * 2;
            iconFingerprint.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            layoutPassword.Children.Add(iconFingerprint);
            iconPassword = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.md_Visibility_Off,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0,
            };
            iconPassword.IconSize = entryUserName.FontSize * 2;
            iconPassword.IconColor = Theme.GetColor("40%" + Theme.talrarelStyle.Variables.Colors.Caption);
            layoutPassword.Children.Add(iconPassword);
            boxViewPassword = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = new Thickness(0, 0, 0, 10),
            };
            layoutLogin.Children.Add(boxViewPassword);
            // remember me
            layoutRememberMe = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
            };
            layoutLogin.Children.Add(layoutRememberMe);
            checkBoxRememberMe = new talrarelCheckBox()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                IsCaptionVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                AccessibilityID = "acc_id_chk_remember_me",
            };
            layoutRememberMe.Children.Add(checkBoxRememberMe);
            labelRememberMe = new talrarelLabel()
            {
                Text = "Remember Me",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                LabelType = LabelTypes.Caption,
                Margin = 0,
            };
            labelRememberMe.TextColor = Theme.GetColor(Theme.talrarelStyle.Input.DefaultValues.TextColor);
            layoutRememberMe.Children.Add(labelRememberMe);
            // Lets a tap on the caption flip the checkbox as well as a tap on the box itself.
            TapGestureRecognizer tapRememberMe = new TapGestureRecognizer();
            tapRememberMe.Tapped += (o, e) =>
            {
                checkBoxRememberMe.IsChecked = !checkBoxRememberMe.IsChecked;
            };
            labelRememberMe.GestureRecognizers.Add(tapRememberMe);
            // login button
            relativeLayoutButtonLogin = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 50,
                Margin = new Thickness(0, 20, 0, 0),
            };
            layoutLogin.Children.Add(relativeLayoutButtonLogin);
            buttonLogin = new talrarelButton()
            {
                Text = "Login",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Padding = 0,
                Margin = 0
            };
            // The button and layoutLoading occupy the same bounds in this relative layout.
            // ShowLoading blanks and disables the button and shows the spinner and text on top of
            // it.
            relativeLayoutButtonLogin.Children.Add(buttonLogin,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            // Hidden by default; only ShowLoading changes its visibility.
            layoutLoading = new talrarelStackLayout()
            {
                IsVisible = false,
                Padding = 10,
                Margin = 0,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            relativeLayoutButtonLogin.Children.Add(layoutLoading,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; })
            );
            activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            activityIndicator.Color = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            layoutLoading.Children.Add(activityIndicator);
            labelLoading = new talrarelLabel()
            {
                Margin = 0,
                Text = (Device.RuntimePlatform == Device.Android) ? "AUTHENTICATING..." : "Authenticating...",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            labelLoading.FontSize = double.Parse(Theme.talrarelStyle.Button.Primary.FontSize);
            labelLoading.TextColor = Theme.GetColor(Theme.talrarelStyle.Button.Primary.TextColor);
            labelLoading.FontAttributes = FontAttributes.Bold;
            layoutLoading.Children.Add(labelLoading);
            // bottom
            layoutBottom = new talrarelStackLayout()
            {
                Padding = new Thickness(15, 7, 15, 7),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Theme.GetColor("10%" + Theme.talrarelStyle.Variables.Colors.DisabledText),
            };
            // The bottom bar is added as a separate content layer rather than inside layoutMain,
            // so it sits outside the scrolling login column.
            AddLayer(layoutBottom, LayerType.ContentLayer);
            layoutVersion = new talrarelStackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };
            layoutBottom.Children.Add(layoutVersion);
            Version = new talrarelLabel()
            {
                Margin = 0,
                Text = Util.GetAssemblyVersion(GetType()),
                LabelType = LabelTypes.SmallText,
            };
            Version.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            layoutVersion.Children.Add(Version);
            FrameworkVersion = new talrarelLabel()
            {
                Margin = 0,
                Text = Util.GetAssemblyVersion(typeof(talrarelLoginPage)),
                LabelType = LabelTypes.TinyText,
            };
            FrameworkVersion.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            layoutVersion.Children.Add(FrameworkVersion);
            // Filled in OnAppearing with the alias of the default connection profile, or "" when
            // none exists.
            ProfileName = new talrarelLabel()
            {
                Margin = 0,
                Text = "",
                LabelType = LabelTypes.SmallText,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            ProfileName.TextColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Caption);
            layoutBottom.Children.Add(ProfileName);
            layoutBottomRight = new talrarelStackLayout()
            {
                Margin = 0,
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            layoutBottom.Children.Add(layoutBottomRight);
            // set up event handling
            entryUserName.Completed += (sender, args) =>
            {
                // On Android the keyboard is dismissed through the platform service before focus
                // moves to the password entry; other platforms only move focus.
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }
                entryPassword.Focus();
            };
            // Android only: focusing the password entry asks the platform service to show the
            // keyboard, balancing the dismissal done by the username Completed handler.
            if (Device.RuntimePlatform == Device.Android)
            {
                entryPassword.Focused += (a, c) =>
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().ShowKeyboard();
                };
            }
            // Pressing return in the password field submits exactly like the login button, after
            // dismissing the Android keyboard.
            entryPassword.Completed += (sender, args) =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();
                }
                this.TryLogin();
            };
            // Tapping the fingerprint icon restarts the prompt, but only when a reader exists and
            // still reports a fingerprint as available.
            iconFingerprint.IconClicked += (sender, args) =>
            {
                if (fingerprint != null && fingerprint.IsFingerprintAvailable) { fingerprint.Initialize(sFingerPrintMessage); }
            };
            // Toggles masking and swaps the icon, so the eye icon always matches whether the
            // password is hidden.
            iconPassword.IconClicked += (sender, args) =>
            {
                entryPassword.IsPassword = !entryPassword.IsPassword;
                iconPassword.Icon = (entryPassword.IsPassword) ? IconSet.md_Visibility_Off : IconSet.md_Visibility;
            };
            // Shows or hides the remember-me row for the configured option. The checked state set
            // here is only a default; OnAppearing overwrites it with the saved RememberMe whenever
            // a login is stored.
            switch (talrarelConfigurations.LoginOption)
            {
                case LoginOptions.RememberPassword:
                    layoutRememberMe.IsVisible = true;
                    checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.RememberPasswordAndAutoLogin:
                    layoutRememberMe.IsVisible = true;
                    checkBoxRememberMe.IsChecked = true;
                    break;
                case LoginOptions.None:
                    layoutRememberMe.IsVisible = false;
                    break;
            }
            // Button taps and the password Completed event share TryLogin, so both paths go
            // through the same validation.
            buttonLogin.Clicked += (sender, args) =>
            {
                Util.PreventDoubleClick(buttonLogin);
                this.TryLogin();
            };
            // Fills talrarelConfigurations.AppVersion from this page's assembly only when nothing
            // else has set it.
            if (string.IsNullOrWhiteSpace(talrarelConfigurations.AppVersion))
            {
                talrarelConfigurations.AppVersion = Util.GetAssemblyVersion(GetType());
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Runs on every appearance, including a return to this page. It refreshes the profile,
        /// saved login and fingerprint state and decides between doing nothing, pre-filling,
        /// prompting for a fingerprint or logging in automatically.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            talrarelNavigationPage.SetHasNavigationBar(this, false);
            talrarelConfigurations.LoginPage = this;
            OnPropertyChanged("BackgroundImage");
            // Re-enabled on each appearance so a button left disabled by an earlier login attempt
            // is usable again.
            buttonLogin.IsEnabled = true;
            try
            {
                // Must run first: it guarantees the default profile that ProfileName and later
                // DoLogin read. When the profile has changed, it also clears the session and
                // stored login before infoLogin is read below.
                CreateLoginProfile();
                ProfileName.Text = (dalConnectionProfile.GetDefaultProfile() != null) ? dalConnectionProfile.GetDefaultProfile().Alias : "";
                dalLoginInfo = new talrarelLoginInfoDAL();
                infoLogin = dalLoginInfo.GetLoginInfo();
                if (infoLogin != null)
                {
                    sFingerPrintMessage = Util.GetMessage("FingerPrintSignInTo").Replace("%user%", infoLogin.UserName);
                }
                dalUserSettings = new talrarelUserSettingsDAL();
                userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                if (userSetting != null)
                {
                    // Only the text "true", in any letter case, enables fingerprint sign-in. A
                    // saved setting without a saved login is forced off, because there would be no
                    // credentials to submit after a successful scan.
                    bIsFingerprintEnabled = (userSetting.SettingValue.ToLower() == "true");
                    if (infoLogin == null) { bIsFingerprintEnabled = false; }
                    iconFingerprint.IsVisible = bIsFingerprintEnabled;
                    if (bIsFingerprintEnabled)
                    {
                        fingerprint = new talrarelFingerprint();
                        // If the device has no usable fingerprint the flag drops back to false,
                        // but the icon keeps the visibility set above; handlers are attached only
                        // when a reader is usable.
                        if (fingerprint.IsFingerprintAvailable)
                        {
                            fingerprint.Success += Fingerprint_Success;
                            fingerprint.Failure += Fingerprint_Failure;
                        }
                        else { bIsFingerprintEnabled = false; }
                    }
                }
                if (infoLogin != null)
                {
                    // The saved preference overrides the default check state chosen in the
                    // constructor.
                    checkBoxRememberMe.IsChecked = infoLogin.RememberMe;
                    switch (talrarelConfigurations.LoginOption)
                    {
                        // This option never pre-fills fields; it only offers the fingerprint
                        // prompt, and only when both stored credentials are non-blank.
                        case LoginOptions.None:
                            //Checks if FingerPrint is Enabled and only prompts upon login screen
                            if (bIsFingerprintEnabled)
                            {
                                if (!string.IsNullOrWhiteSpace(infoLogin.UserName) && !string.IsNullOrWhiteSpace(infoLogin.Password))
                                    {
                                        fingerprint.Initialize(sFingerPrintMessage);
                                    }
                                }
                            break;
                        case LoginOptions.RememberPassword:
                            // Expiry applies only when LoginExpireInDays is non-zero and
                            // RememberMe was saved. Example: a limit of 30 with ModifiedOn 31 days
                            // ago deletes all stored logins and shows a toast. A limit of 0 never
                            // expires, and a saved login with RememberMe false skips expiry and
                            // only reaches the fingerprint check.
                            if ((DateTime.Now - infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe == true)
                            {
                                dalLoginInfo.DeleteAll();
                                DisplayToast(Util.GetMessage("LocalSessionExpired"), ToastType.Information);
                            }
                            else
                            {
                                if (infoLogin.RememberMe)
                                {
                                    entryUserName.Text = infoLogin.UserName;
                                    entryPassword.Text = infoLogin.Password;
                                }
                                if (bIsFingerprintEnabled)
                                {
                                    if (!string.IsNullOrWhiteSpace(infoLogin.UserName) && !string.IsNullOrWhiteSpace(infoLogin.Password))
                                    {
                                        fingerprint.Initialize(sFingerPrintMessage);
                                    }
                                }
                            }
                            break;
                        // Same expiry rule and pre-fill as RememberPassword, but instead of a
                        // fingerprint prompt it calls DoLogin directly. It does so only when
                        // RememberMe is set and both stored credentials are non-blank.
                        case LoginOptions.RememberPasswordAndAutoLogin:
                            if ((DateTime.Now - infoLogin.ModifiedOn).TotalDays >= talrarelConfigurations.LoginExpireInDays && talrarelConfigurations.LoginExpireInDays != 0 && infoLogin.RememberMe == true)
                            {
                                dalLoginInfo.DeleteAll();
                                DisplayToast(Util.GetMessage("LocalSessionExpired"), ToastType.Information);
                            }
                            else
                            {
                                if (infoLogin.RememberMe)
                                {
                                    entryUserName.Text = infoLogin.UserName;
                                    entryPassword.Text = infoLogin.Password;
                                }
                                if (!string.IsNullOrWhiteSpace(infoLogin.UserName) && !string.IsNullOrWhiteSpace(infoLogin.Password))
                                {
                                    if (infoLogin.RememberMe) { DoLogin(infoLogin.UserName, infoLogin.Password); }
                                }
                            }
                            break;
                    }
                }
                // Without fingerprint sign-in, focus goes to the first field that still needs
                // input: the username when it is blank, otherwise the password.
                if (!bIsFingerprintEnabled)
                {
                    if (string.IsNullOrWhiteSpace(entryUserName.Text)) { entryUserName.Focus(); }
                    else
                    {
                        entryPassword.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading profiles, settings or stored login is only logged by
                // message, and the page stays usable for manual entry.
                talrarelDatabaseLogging.SaveLog(ex.Message);
            }
        }
        /// <summary>
        /// Gives the right-hand column the same width as the version column on the left, so
        /// ProfileName, which expands between them, stays centered in the bottom bar.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            layoutBottomRight.WidthRequest = layoutVersion.Width;
        }
        /// <summary>
        /// Maps the integer from CanLogin onto LoginErrorMessage values. NoError submits the
        /// current entry texts, the two known errors show toasts, and any other code is silently
        /// ignored.
        /// </summary>
        private void TryLogin()
        {
            if (credentialsLogin != null)
            {
                int loginError = credentialsLogin.CanLogin();
                switch (loginError)
                {
                    case (int)LoginErrorMessage.NoError:
                        DoLogin(entryUserName.Text, entryPassword.Text);
                        break;
                    case (int)LoginErrorMessage.UsernameOrPasswordEmpty:
                        DisplayToast("Please enter Username and Password", ToastType.Error, "Security");
                        break;
                    case (int)LoginErrorMessage.ConnectionProfileNotSet:
                        DisplayToast("Default Profile not set or is incomplete.", ToastType.Error, "Setup - Level:" + loginError.ToString().Trim());
                        break;
                }
            }
        }
        /// <summary>
        /// async void, so callers cannot await it. Every exception is caught inside, and the
        /// session is reset there so a failed attempt never leaves a half-filled login state.
        /// </summary>
        private async void DoLogin(string username, string password)
        {
            try
            {
                // The request URL is the WebShare of the default profile, which CreateLoginProfile
                // ensures exists when the page appears.
                string sWebShare = dalConnectionProfile.GetDefaultProfile().WebShare;
                Util.PreventDoubleClick(buttonLogin);
                // From here until success or failure the button is blank and disabled and the
                // spinner text is shown.
                ShowLoading = true;
                username = username.ToLower().Trim();
                talrarelSession.UserName = username;
                talrarelSession.UserEmail = username;
                talrarelSession.UserPassword = password;
                var oCafeInfo = new talrarelCafeWebService<List<CafeUserInfo>>();
                oCafeInfo.Url = sWebShare;
                var dicParams = new Dictionary<string, string>();
                dicParams.Add("RequestType", "AuthenticateUser");
                dicParams.Add("APIToken", sAPIToken);
                // Both credentials are URL-encoded, so characters such as & or = in a password
                // cannot break the request parameters.
                dicParams.Add("UserName", System.Net.WebUtility.UrlEncode(username));
                dicParams.Add("Password", System.Net.WebUtility.UrlEncode(password));
                if (RentCaféUserType != RentCaféUserTypes.All)
                {
                    dicParams.Add("UserType", ((int)RentCaféUserType).ToString());
                }
                var oWebResponse = await oCafeInfo.SendWebRequestAsync(dicParams);
                if (oWebResponse.IsSuccess)
                {
                    // Only the first returned user record is used; its CompanyId becomes the
                    // session company code.
                    var data = oWebResponse.Response.FirstOrDefault();
                    talrarelSession.CurrentProfile = dalConnectionProfile.GetDefaultProfile();
                    talrarelSession.IsLoginValid = true;
                    talrarelSession.CompanyCode = data.CompanyId.ToString();
                    // Properties is only overwritten when the response lists at least one
                    // property; otherwise the session keeps whatever value it already held.
                    if (data.Property != null && data.Property.Count > 0)
                    {
                        talrarelSession.Properties = data.Property;
                    }
                    // Looks up the stored record for this normalized user. When none exists, every
                    // stored login is deleted before a new one is created, so at most one user's
                    // login is kept.
                    infoLogin = dalLoginInfo.GetLoginInfoByUser(username);
                    if (infoLogin == null)
                    {
                        infoLogin = new LoginInfo();
                        dalLoginInfo.DeleteAll();
                    }
                    infoLogin.UserName = username;
                    infoLogin.UserEmail = username;
                    infoLogin.Password = password;
                    infoLogin.CompanyCode = talrarelSession.CompanyCode;
                    // The checkbox state at the moment of login decides whether the next
                    // appearance pre-fills the fields and allows auto login.
                    infoLogin.RememberMe = checkBoxRememberMe.IsChecked;
                    infoLogin.ModifiedOn = DateTime.Now;
                    // ModifiedOn is the timestamp OnAppearing compares against LoginExpireInDays
                    // on the next visit.
                    infoLogin.ServerTimeStamp = infoLogin.ModifiedOn;
                    dalLoginInfo.Save(infoLogin);
                    if (OnAuthenticationSuccess != null)
                    {
                        // The current reader is disposed before the page is left, so a running
                        // prompt does not keep firing once authentication has succeeded.
                        if (fingerprint != null) { fingerprint.Dispose(); }
                        HideMenu();
                        userSetting = dalUserSettings.GetUserSetting(UserSettingType.Fingerprint);
                        // A fingerprint setup popup is offered only when the feature is enabled in
                        // configuration, no fingerprint setting has been saved yet and the device
                        // supports it. Otherwise success is raised at once. When the popup is
                        // shown, success is raised later by its Success or Cancel handler.
                        if (talrarelConfigurations.IsFingerprintEnabled && userSetting == null)
                        {
                            setupFingerprint = new talrarelFingerprintSetup(this, talrarelConfigurations.FingerprintSetupLocation, true);
                            if (setupFingerprint.IsFingerprintAvailable)
                            {
                                setupFingerprint.Success += SetupFingerprint_Success;
                                setupFingerprint.Cancel += SetupFingerprint_Cancel;
                                DisplayPopup(setupFingerprint, true);
                            }
                            else { OnAuthenticationSuccess.Invoke(this, new EventArgs()); }
                        }
                        else
                        {
                            OnAuthenticationSuccess.Invoke(this, new EventArgs());
                        }
                    }
                }
                else
                {
                    // A rejected login clears the identity fields written at the start of DoLogin
                    // and restores the button before the failure event reports the service's
                    // message.
                    talrarelSession.UserName = null;
                    talrarelSession.UserEmail = null;
                    talrarelSession.UserPassword = null;
                    talrarelSession.IsLoginValid = false;
                    talrarelSession.CurrentProfile = null;
                    ShowLoading = false;
                    Util.PreventDoubleClick(buttonLogin);
                    if (OnAuthenticationFailure != null) { OnAuthenticationFailure.Invoke(this, new AuthEventArgs() { ErrorMessage = oWebResponse.ErrorMessage }); }
                }
            }
            catch (Exception ex)
            {
                // Exceptions get the same reset as a rejected login plus HideMenu and logging, but
                // no OnAuthenticationFailure is raised.
                HideMenu();
                talrarelDatabaseLogging.SaveLog(ex.Message);
                talrarelSession.UserName = null;
                talrarelSession.UserEmail = null;
                talrarelSession.UserPassword = null;
                talrarelSession.IsLoginValid = false;
                talrarelSession.CurrentProfile = null;
                ShowLoading = false;
                Util.PreventDoubleClick(buttonLogin);
            }
        }
        /// <summary>
        /// Used by CreateLoginProfile when the connection profile changes and by ForceLogOut. It
        /// deletes queued web service calls, stops the assistant task when enabled, resets the data
        /// connection, nulls every session identity field and deletes all stored logins.
        /// </summary>
        internal static void ClearSession()
        {
            new talrarelWebServiceCallsDAL().DeleteAll<WebServiceCalls>();
            if (talrarelConfigurations.UseAssistant) { talrarelConfigurations.StopAITask(); }
            // The connection is reset after the web service calls are deleted and before the
            // stored login is removed.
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
        /// Public entry point for logging out from elsewhere; it performs exactly the same cleanup
        /// as ClearSession.
        /// </summary>
        public static void ForceLogOut()
        {
            ClearSession();
        }
        #endregion

        #region Events
        /// <summary>
        /// The reader may report on a background thread, so the login is marshalled onto the UI
        /// thread. It submits the saved credentials only when a saved login with a non-blank user
        /// name exists.
        /// </summary>
        void Fingerprint_Success(object sender, FingerprintAuthenticationEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (infoLogin != null && !string.IsNullOrWhiteSpace(infoLogin.UserName))
                {
                    // The reader is released before DoLogin starts, so a second scan cannot start
                    // a parallel login.
                    fingerprint.Dispose();
                    entryUserName.Text = infoLogin.UserName;
                    DoLogin(infoLogin.UserName, infoLogin.Password);
                }
            });
        }
        /// <summary>
        /// After any failure the reader is disposed and dropped, then after a 500 ms pause a new
        /// one is created and the prompt shown again. On iOS, the error message "Canceled by user."
        /// stops here and leaves fingerprint null until the page appears again.
        /// </summary>
        void Fingerprint_Failure(object sender, FingerprintAuthenticationEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                fingerprint.Dispose();
                fingerprint = null;
                await Task.Delay(500);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (e.ErrorMessage == "Canceled by user.") { return; }
                }
                fingerprint = new talrarelFingerprint();
                // When the new reader reports the fingerprint as unavailable, the icon is hidden
                // and the error message is shown as a warning instead of prompting again.
                bIsFingerprintEnabled = fingerprint.IsFingerprintAvailable;
                if (bIsFingerprintEnabled)
                {
                    fingerprint.Success += Fingerprint_Success;
                    fingerprint.Failure += Fingerprint_Failure;
                    fingerprint.Initialize(sFingerPrintMessage);
                }
                else
                {
                    iconFingerprint.IsVisible = false;
                    DisplayToast(e.ErrorMessage, ToastType.Warning);
                }
            });
        }
        /// <summary>
        /// Detaches both handlers and disposes the popup before raising success, so a later event
        /// from the same popup is ignored because setupFingerprint is already null.
        /// </summary>
        void SetupFingerprint_Success(object sender, EventArgs e)
        {
            if (setupFingerprint != null)
            {
                setupFingerprint.Success -= SetupFingerprint_Success;
                setupFingerprint.Cancel -= SetupFingerprint_Cancel;
                setupFingerprint.Dispose();
                setupFingerprint = null;
                OnAuthenticationSuccess?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Cancelling fingerprint setup still completes the login: the cleanup is identical to
        /// SetupFingerprint_Success and OnAuthenticationSuccess is raised the same way.
        /// </summary>
        void SetupFingerprint_Cancel(object sender, EventArgs e)
        {
            if (setupFingerprint != null)
            {
                setupFingerprint.Success -= SetupFingerprint_Success;
                setupFingerprint.Cancel -= SetupFingerprint_Cancel;
                setupFingerprint.Dispose();
                setupFingerprint = null;
                OnAuthenticationSuccess?.Invoke(this, new EventArgs());
            }
        }
        #endregion

        #region BindableProperties
        /// <summary>
        /// Builds the expected default profile for the current debug mode: alias and WebShare
        /// switch between the QA and live values. It saves that profile when no default exists.
        /// </summary>
        private void CreateLoginProfile()
        {
            talrarelConnectionProfileDAL dal = new talrarelConnectionProfileDAL();
            ConnectionProfile model = new ConnectionProfile()
            {
                Alias = (talrarelConfigurations.IsDebugModeON) ? "RENTCafé QA" : "RENTCafé Live",
                AuthenticationMethod = AuthenticationMethods.Manual,
                IsDefault = true,
                WebShare = (talrarelConfigurations.IsDebugModeON) ? "https://api.qa-portal.example/PortalAPI.aspx" : "https://api.live-portal.example/PortalAPI.aspx",
                WebShareType = WebshareTypes.RentCafé,
                DatabaseServer = "",
                DatabaseName = ""
            };
            if (dal != null)
            {
                ConnectionProfile defaultProfile = dal.GetDefaultProfile();
                if (defaultProfile == null) { dal.Save(model); }
                else
                {
                    // A stored default that differs in WebShare, WebShareType or Alias, for
                    // example after switching debug mode, is replaced. All profiles are deleted
                    // and the new one saved.
                    if (defaultProfile.WebShare != model.WebShare || defaultProfile.WebShareType != model.WebShareType || defaultProfile.Alias != model.Alias)
                    {
                        dal.DeleteAll<ConnectionProfile>();
                        dal.Save(model);
                        // The session and stored login belong to the old endpoint, so they are
                        // wiped along with the profile, and OnAppearing then finds no saved login.
                        ClearSession();
                    }
                }
            }
        }
        /// <summary>
        /// Backs BackgroundImageSource with an empty-string default and one-way binding. Static
        /// initialization runs before the constructor, so the constructor can already read the
        /// property.
        /// </summary>
        static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create("BackgroundImageSource", typeof(string), typeof(string), "", BindingMode.OneWay);
        #endregion
    }
}
