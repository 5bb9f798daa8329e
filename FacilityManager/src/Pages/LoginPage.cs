/*
 * Builds a login screen that collects a domain and an email, signs the user in either through an
 * external page or from a stored token, and then opens the landing page or the team page. A tap on
 * the button asks AuthenticationTypeService how the account signs in. For yAuth it pushes
 * ElevateCaldanexOnePage, whose CaldanexOneAuthenticated event hands the token to
 * OnAuthenticationSuccess. On the first appearance, a stored token triggers TryAutoLogin, which
 * repeats the same profile, role, database, employee and team steps, or restores a saved session
 * when the device is offline. Both paths share state through Application.Current.Properties keys,
 * FMSession and talrarelSession, and the Authenticating setter swaps the button for a spinner
 * while they run.
 */
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using Application = Xamarin.Forms.Application;
using Page = Xamarin.Forms.Page;

namespace FacilityManager.Pages
{
    /// <summary>
    /// The page builds a fixed layout with no navigation bar. Sign-in is started from three places:
    /// the button, OnAppearing, and the CaldanexOneAuthenticated event of the pages it pushes.
    /// </summary>
    public class LoginPage : talrarelBaseContentPage3
    {

        #region Constants
        /// <summary>
        /// Keys into Application.Current.Properties. In this page, values written under them are
        /// saved to disk by SavePropertiesAsync in the team branches. The offline branch of
        /// TryAutoLogin needs the token, email, employee JSON, domain and database keys all present
        /// before it restores a session.
        /// </summary>
        internal const string DOMAIN_PREF = "CompanyDomain";
        internal const string EMAIL_PREF = "UserEmail";
        internal const string PASSWORD_PREF = "UserPassword";
        internal const string TOKEN_PREF = "AccessToken";
        internal const string REMEMBER_PREF = "RememberMe";
        internal const string EMPLOYEE_JSON_PREF = "Employee";
        internal const string EMPLOYEE_ID_PREF = "EmployeeId";
        internal const string EMPLOYEE_CODE_PREF = "EmployeeCode";
        internal const string EMPLOYEE_NAME_PREF = "EmployeeName";
        internal const string DATABASE_NAME_PREF = "DatabaseName";
        /// <summary>
        /// Holds the sign-in URL returned for yAuth accounts, or an empty string for any other
        /// mode. TryAutoLogin reopens the external page from this key only when its value is not
        /// blank.
        /// </summary>
        internal const string YARDIONE_URL_PREF = "CaldanexOneUrl";
        /// <summary>
        /// Removed when the user has no teams, written when there is exactly one, and read back
        /// when there are several or when signing in offline. The read is an unboxing cast to long,
        /// so it succeeds only if the stored object is a boxed long.
        /// </summary>
        internal const string TEAM_ID_PREF = "TeamId";
        #endregion Constants

        #region Members
        /// <summary>
        /// Domain input. Its trimmed text becomes the tenant name in both sessions and the company
        /// code of new connection profiles. The constructor prefills it from DOMAIN_PREF, which
        /// lets TryAutoLogin reuse it without typing.
        /// </summary>
        private talrarelEntry companyEntry;
        /// <summary>
        /// Email input, prefilled from EMAIL_PREF. The offline branch of TryAutoLogin compares its
        /// text with the stored email, ignoring case, before restoring a session.
        /// </summary>
        private talrarelEntry usernameEntry;
        /// <summary>
        /// Host whose single child is swapped between loginButton and loginLoadingStack by
        /// Authenticating. Both views are built once in the constructor and reused on every swap.
        /// </summary>
        private ContentView loginContent;
        private talrarelButton loginButton;
        private talrarelStackLayout loginLoadingStack;
        /// <summary>
        /// Write-only switch with no getter. Setting it true replaces the button with the spinner
        /// stack, which takes the button out of the visual tree so it cannot be tapped again until
        /// the value is set back to false. Each sign-in method does that in its finally block.
        /// </summary>
        protected bool Authenticating
        {
            set
            {
                if (value)
                {
                    loginContent.Content = loginLoadingStack;
                }
                else
                {
                    loginContent.Content = loginButton;
                }
            }
        }
        /// <summary>
        /// True until the end of the first OnAppearing. It limits automatic sign-in to the first
        /// appearance, and it adds a short delay before the first call pushes the external page.
        /// </summary>
        private bool IsInit = true;
        #endregion Members


        #region View Methods
        /// <summary>
        /// Builds the tree. mainStackLayout holds the logo, a centred container and the info glyph.
        /// The container holds the domain row, a separator line, the email row, another separator
        /// and loginContent. No network work happens here; that waits for OnAppearing or a button
        /// tap.
        /// </summary>
        public LoginPage() : base(0, "", "")
        {
            // Make the navigation stack go away
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // The bar is hidden through both the Xamarin.Forms NavigationPage setter and the
            // talrarelNavigationPage setter, so it stays hidden whichever of the two hosts this
            // page.
            talrarelNavigationPage.SetHasNavigationBar(this, false);
            SetTitleBarVisibility = false;
            PageIcon.IsVisible = false;
            Padding = 20;

            //Sets up the page to not hide content under the navigationbar upon swiping back between ios pages
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // Platforms other than iOS get one fixed background here. On iOS the background is
            // chosen in OnSizeAllocated from the current width and height.
            if(Device.RuntimePlatform != Device.iOS) BackgroundImageSource = "BackgroundImage.png";

            IsInit = true;

            talrarelStackLayout mainStackLayout = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = 20,
                Padding = 10,
                Spacing = 5
            };

            mainStackLayout.Children.Add(new talrarelImage() { Source = "facility_manager_white.png", Aspect = Aspect.AspectFit, Margin = new Thickness(0, 15, 0, 15) });

            talrarelStackLayout containerStackLayout = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                Margin = 0,
                Spacing = 5,
            };
            mainStackLayout.Children.Add(containerStackLayout);

            talrarelStackLayout companyStackLayout = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            containerStackLayout.Children.Add(companyStackLayout);

            // Prefilled from DOMAIN_PREF when that key exists, otherwise empty, so after a
            // previous successful sign-in the field already holds the last domain. The cast
            // expects the stored value to be a string.
            companyEntry = new talrarelEntry()
            {
                Placeholder = Locale.domain,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                InputType = talrarelEntry.talrarelInputType.Url,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_company",
                Padding = 0,
                Text = Application.Current.Properties.ContainsKey(DOMAIN_PREF) ? (string)Application.Current.Properties[DOMAIN_PREF] : "",
                FontSize = 18,
                TextColor = Color.White,
                PlaceHolderColor = Theme.GetColor("60%White"),
            };
            companyStackLayout.Children.Add(companyEntry);

            // The icon is sized at twice the entry font, 18 * 2 = 36, so it matches the height of
            // the text row. It has no tap handler of its own.
            talrarelIcon companyIcon = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.fa_AngleRight,
                IconSize = companyEntry.FontSize * 2,
                IconColor = Color.White,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0
            };
            companyStackLayout.Children.Add(companyIcon);


            talrarelBoxView seperatorTop = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.Line,
                Margin = new Thickness(0, 0, 0, 10),
            };
            containerStackLayout.Children.Add(seperatorTop);

            talrarelStackLayout usernameStackLayout = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            containerStackLayout.Children.Add(usernameStackLayout);

            // Prefilled from EMAIL_PREF in the same way as the domain entry, which means an
            // offline sign-in passes the email check without retyping.
            usernameEntry = new talrarelEntry()
            {
                Text = Application.Current.Properties.ContainsKey(EMAIL_PREF) ? (string)Application.Current.Properties[EMAIL_PREF] : "",
                Placeholder = Locale.email,
                CaptionPosition = talrarelBaseInput.CaptionPositions.Center,
                InputType = talrarelEntry.talrarelInputType.Email,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                IsBorderLess = true,
                BackgroundColor = Color.Transparent,
                AccessibilityID = "acc_id_txt_username",
                FontSize = 18,
                TextColor = Color.White,
                PlaceHolderColor = Theme.GetColor("60%White"),
                Padding = 0,
            };
            usernameStackLayout.Children.Add(usernameEntry);

            talrarelIcon usernameIcon = new talrarelIcon("FontAwesome.otf")
            {
                Icon = IconSet.fa_User,
                IconSize = usernameEntry.FontSize * 2,
                IconColor = Color.White,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 5),
                IconPadding = 0
            };
            usernameStackLayout.Children.Add(usernameIcon);

            talrarelBoxView seperatorBottom = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.Line,
                Margin = new Thickness(0, 0, 0, 10),
            };
            containerStackLayout.Children.Add(seperatorBottom);



            // Fixed-height white host, 50 units tall, placed under the email separator. It shows
            // either the button or the spinner stack, never both.
            loginContent = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.White
            };

            // Spinner and "authenticating" label in the theme's Info colour. The stack is shown
            // only while Authenticating is true.
            loginLoadingStack = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
                Margin = 0,
                Spacing = 10,
                BackgroundColor = Color.White
            };

            loginLoadingStack.Children.Add(new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true,
                Color = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
            });

            loginLoadingStack.Children.Add(new talrarelLabel()
            {
                Margin = 0,
                Text = Locale.load_auth,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
                VerticalOptions = LayoutOptions.CenterAndExpand,
            });

            // The only control that starts an interactive sign-in. Its text colour uses the same
            // Info colour as the spinner, so the swap keeps the look consistent.
            loginButton = new talrarelButton()
            {
                Text = Locale.NEXT,
                FontSize = 24,
                IsPrimary = true,
                FontAttributes = FontAttributes.Bold,
                AccessibilityID = "acc_id_btn_login",
                Margin = 0,
                Padding = 0,
                BackgroundColor = Color.White,
                TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),

            };
            // Event Handler
            loginButton.Clicked += OnLoginClicked;

            // The button is shown first, which matches the state Authenticating = false leaves.
            loginContent.Content = loginButton;
            containerStackLayout.Children.Add(loginContent);



            //info button
            mainStackLayout.Children.Add(new talrarelLabel()
            {
                HorizontalTextAlignment = TextAlignment.End,
                Text = "\uf05a",
                TextColor = Color.White,
                FontFamily = FacilityManager.Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 20,
                GestureRecognizers =
                {
                  new TapGestureRecognizer()
                  {
                      // Tapping the glyph runs OnInfoClicked, which shows the app version and
                      // build number in an alert.
                      Command = new Command(OnInfoClicked),
                  }
                }
            });

            SetContent(mainStackLayout, false);
        }

        /// <summary>
        /// Runs each time the page comes on screen, including when the user navigates back to it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cancels whatever object FMSession.ServerCheck holds and clears the field. This runs
            // on every appearance, so a second appearance finds null and skips the cancel.
            if (FacilityManager.Utils.FMSession.ServerCheck != null)
            {
                FacilityManager.Utils.FMSession.ServerCheck.Cancel();
                FacilityManager.Utils.FMSession.ServerCheck = null;
            }

            // if there is a saved JWT token on the device and it is valid, then automatically log in
            if (IsInit && Application.Current.Properties.ContainsKey(TOKEN_PREF))
            {
                // Called only on the first appearance, so returning to this page later does not
                // sign in again automatically. TryAutoLogin is async void, so OnAppearing moves to
                // the next line as soon as TryAutoLogin reaches its first await.
                TryAutoLogin();
            }
            // Cleared after the call, but TryAutoLogin has already read IsInit before its first
            // await. On the invalid-token path, the 500 ms delay therefore still applies to this
            // first call.
            IsInit = false;
        }

        /// <summary>
        /// Runs on each layout pass with the new page size. Only iOS reacts; other platforms keep
        /// the background set in the constructor.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Worked cases: width 768 and height 1024 make the flag true, so a tablet gets
                // BackgroundImageTab.png. Width 1024 and height 768 make it false, so a tablet
                // gets BackgroundImageTabLand.png. Equal sides count as true.
                bool landscape = width <= height;
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    BackgroundImageSource = landscape ? "BackgroundImageTab.png" : "BackgroundImageTabLand.png";
                }
                else
                {
                    BackgroundImageSource = landscape ? "BackgroundImage.png" : "BackgroundImageLand.png";
                }

            }
        }
        #endregion View Methods

        #region Button Event Handlers

        /// <summary>
        /// Starts an interactive sign-in. With a connection it asks the server for the account's
        /// sign-in mode. Without one it falls back to TryAutoLogin, whose offline branch restores
        /// the session saved by an earlier online sign-in.
        /// </summary>
        private async void OnLoginClicked(object sender, EventArgs args)
        {
            try
            {
                Authenticating = true;
                if (CrossConnectivity.Current.IsConnected)
                {

                    // The returned bool is not read. For yAuth, sign-in continues in
                    // OnAuthenticationSuccess once the external page raises its event; for any
                    // other mode the click ends here after the URL key is cleared.
                    await CheckAuthenticationType();
                }
                else
                {
                    TryAutoLogin();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the connectivity check or the call above ends in a generic
                // localized alert; the exception text is not shown.
                await DisplayAlert(Locale.err_err, Locale.err_unknown, Locale.ok);
            }
            finally
            {
                // Runs once CheckAuthenticationType returns, which for yAuth is right after the
                // external page is pushed. The button is therefore back before the event fires,
                // and OnAuthenticationSuccess shows the spinner again. CheckAuthenticationType
                // also disposes the connectivity instance in its own finally block.
                Authenticating = false;
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Resolves the IAppVersion dependency and shows its version and build in a single alert,
        /// separated by a newline.
        /// </summary>
        private async void OnInfoClicked()
        {
            var versionProvider = DependencyService.Get<FacilityManager.Interfaces.IAppVersion>();
            await DisplayAlert($"{Locale.info_app}",
                $"{Locale.info_version}{versionProvider.GetAppVersion()}\n{Locale.info_code}{versionProvider.GetAppBuild()}",
                Locale.ok);
        }


        /// <summary>
        /// Receives the token from ElevateCaldanexOnePage and turns it into a full session. It
        /// stores the token, email and domain, loads the user profile, narrows the roles and
        /// databases, uploads the push token, then loads the employee and teams before navigating.
        /// Any step that finds nothing usable either shows an alert or stops, and the finally block
        /// restores the button in every case.
        /// </summary>
        private async void OnAuthenticationSuccess(string accessToken)
        {
            try
            {
                Authenticating = true;
                //Forcing TALRAREL to Logout now that we have a valid jwt, so we don't get a redirect popup on our first request
                talrarelLoginPage.ForceLogOut();

                // These writes only change the in-memory dictionary. This method calls
                // SavePropertiesAsync only in the team branches below, after the employee and
                // teams have loaded.
                Application.Current.Properties[TOKEN_PREF] = accessToken;
                Application.Current.Properties[EMAIL_PREF] = this.usernameEntry.Text.Trim();
                Application.Current.Properties[DOMAIN_PREF] = this.companyEntry.Text.Trim();

                // Each chained assignment writes the same value into FMSession and
                // talrarelSession, so both session holders agree before the profile request below
                // is sent.
                FacilityManager.Utils.FMSession.AccessToken = TALRAREL.Mobile.BaseApp.talrarelSession.Access_Token = accessToken;
                FacilityManager.Utils.FMSession.UserEmail = TALRAREL.Mobile.BaseApp.talrarelSession.UserEmail = this.usernameEntry.Text.Trim();
                FacilityManager.Utils.FMSession.Domain = TALRAREL.Mobile.BaseApp.talrarelSession.TenantName = this.companyEntry.Text.Trim();

                // Everything after this request depends on the returned profile. A successful
                // response with a null body skips all later steps and shows no alert.
                talrarelWebResponse<UserProfile> webServiceResponse = await new UserProfileService().SendWebRequestAsync();
                if (webServiceResponse.IsSuccess)
                {
                    if (webServiceResponse.Response != null)
                    {
                        UserProfile userProfile = webServiceResponse.Response;
                        talrarelConnectionProfileDAL profileDAL = new talrarelConnectionProfileDAL();
                        FacilityManager.DAL.UserAccessDAL accessDAL = new DAL.UserAccessDAL();

                        //Pick role that has access:
                        List<Role> userRoles = GetRolesWithFMAccess(userProfile.Roles);
                        Role selectedRole = null;
                        // Role choice. If no role has access, selectedRole stays null and the
                        // method ends with no alert. A single role is taken directly. Several
                        // roles are offered by name, and the first role whose name equals the
                        // tapped item is used. Example: roles A and B both qualify and the user
                        // taps B, so B's security and databases drive the rest.
                        if (userRoles.Count > 0)
                        {
                            if (userRoles.Count == 1)
                            {
                                selectedRole = userRoles.First();
                            }
                            else
                            {
                                // Both the cancel and destruction buttons are null, so the sheet
                                // lists only role names. A null result leaves no role selected.
                                string action = await DisplayActionSheet(Locale.selectRole, null, null, userRoles.Select(r => r.Name).ToArray());
                                if (action != null)
                                {
                                    selectedRole = userRoles.FirstOrDefault(r => r.Name.Equals(action));
                                }
                            }
                        }

                        if (selectedRole != null)
                        {

                            // The chosen role's security is kept in FMSession for this run and
                            // written through UserAccessDAL. The offline branch of TryAutoLogin
                            // reads those stored values back to rebuild ElevateSecurity without
                            // contacting the server.
                            FacilityManager.Utils.FMSession.ElevateSecurity = selectedRole.Security;
                            accessDAL.UpdatePageAccess(selectedRole.Security.page);
                            accessDAL.UpdateElementAccess(selectedRole.Security.element);

                            // A role with a null or empty database list ends in the
                            // err_rsn_noDBAccess alert further down.
                            if (selectedRole.Databases != null && selectedRole.Databases.Count > 0)
                            {

                                if (selectedRole.Databases.Count == 1)
                                {
                                    FacilityManager.Models.VoyagerDatabase database = selectedRole.Databases[0];

                                    // Looks up an existing profile by tenant and database name,
                                    // ignoring case. Only a miss creates and saves a new profile,
                                    // so repeated sign-ins to the same database reuse the stored
                                    // one.
                                    ConnectionProfile connectionProfile = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, database.Name);
                                    //If profile does not exist, create it
                                    if (connectionProfile == null)
                                    {
                                        // Alias and DatabaseName both take the database name, and
                                        // CompanyCode takes the tenant. CompanyCode and
                                        // DatabaseName are the fields GetConnectionProfile matches
                                        // on later.
                                        connectionProfile = new ConnectionProfile() { Alias = database.Name, CompanyCode = TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, DatabaseName = database.Name, IsCaldanexOne = true };
                                        profileDAL.Save(connectionProfile);
                                    }

                                    //Assign Profile
                                    profileDAL.SetDefaultProfile(connectionProfile);
                                }
                                else
                                {
                                    // Every listed database gets a saved profile before the sheet
                                    // appears, so whichever name is tapped can be found.
                                    foreach (FacilityManager.Models.VoyagerDatabase database in selectedRole.Databases)
                                    {
                                        ConnectionProfile localConnection = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, database.Name);
                                        if (localConnection == null)
                                        {
                                            localConnection = new ConnectionProfile() { Alias = database.Name, CompanyCode = TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, DatabaseName = database.Name, IsCaldanexOne = true };
                                            profileDAL.Save(localConnection);
                                        }
                                    }

                                    string action = await DisplayActionSheet(Locale.selectDB, null, null, selectedRole.Databases.Select(db => db.Name).ToArray());
                                    // The chosen name is looked up again rather than taken from
                                    // the loop, because profiles were saved just above; if the
                                    // sheet is dismissed the action is null and the method
                                    // ends with no message.
                                    ConnectionProfile selectedProfile = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, action);
                                    if (selectedProfile != null)
                                    {
                                        profileDAL.SetDefaultProfile(selectedProfile);
                                    }
                                    else
                                    {
                                        // Returning here still runs the finally block, so the
                                        // spinner is replaced by the button.
                                        return;
                                    }
                                }

                                // GetDefaultProfile must return a profile here, since the next
                                // line reads DatabaseName from it; it was set just above from
                                // the chosen database.
                                TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile = profileDAL.GetDefaultProfile();
                                // The database name is copied into FMSession and into
                                // DATABASE_NAME_PREF. The offline branch of TryAutoLogin uses that
                                // key to find the same profile again.
                                FacilityManager.Utils.FMSession.DatabaseName = TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile.DatabaseName;
                                Application.Current.Properties[DATABASE_NAME_PREF] = FacilityManager.Utils.FMSession.DatabaseName;

                                // The push token upload depends on the platform. Android asks the
                                // IStoreFirebaseToken dependency to build the token record for the
                                // profile email. iOS sends a record only when
                                // FMSession.FirebaseToken is already set, pairing that token with
                                // the email. Other platforms skip the upload. The upload responses
                                // are not checked, so a failed upload does not stop sign-in.
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    FacilityManager.Models.FirebaseUserToken fireBaseUserToken = DependencyService.Get<FacilityManager.Interfaces.IStoreFirebaseToken>().UploadFirebaseUserToken(userProfile.Email);
                                    FacilityManager.WebAPI.UploadFirebaseInstanceTokenService uploadFireBaseTokenService = new FacilityManager.WebAPI.UploadFirebaseInstanceTokenService();
                                    await uploadFireBaseTokenService.SendWebRequestAsync(fireBaseUserToken);
                                }
                                else if (Device.RuntimePlatform == Device.iOS && !string.IsNullOrWhiteSpace(FacilityManager.Utils.FMSession.FirebaseToken))
                                {
                                    FacilityManager.Models.FirebaseUserToken fireBaseUserToken = new FacilityManager.Models.FirebaseUserToken()
                                    {
                                        MultitenantUserName = userProfile.Email,
                                        Token = FacilityManager.Utils.FMSession.FirebaseToken
                                    };
                                    FacilityManager.WebAPI.UploadFirebaseInstanceTokenService uploadFireBaseTokenService = new FacilityManager.WebAPI.UploadFirebaseInstanceTokenService();
                                    await uploadFireBaseTokenService.SendWebRequestAsync(fireBaseUserToken);
                                }
                                // A failed employee request shows err_login with the service's
                                // message. A successful one is read without a null check on
                                // Response.
                                talrarelWebResponse<Models.Employee> employeeProfileResponce = await new EmployeeInfoService().SendWebRequestAsync();
                                if (employeeProfileResponce.IsSuccess)
                                {
                                    // ID, name and code are stored as separate keys, and the whole
                                    // employee is also stored as JSON for the offline restore.
                                    Application.Current.Properties[EMPLOYEE_ID_PREF] = employeeProfileResponce.Response.ID;
                                    Application.Current.Properties[EMPLOYEE_NAME_PREF] = employeeProfileResponce.Response.FullName;
                                    Application.Current.Properties[EMPLOYEE_CODE_PREF] = employeeProfileResponce.Response.Code;
                                    try
                                    {
                                        // If serialization fails, the exception is swallowed and
                                        // EMPLOYEE_JSON_PREF keeps whatever it held before. The
                                        // offline branch needs that key and throws
                                        // err_rsn_failedRestore if its text cannot be read back as
                                        // an Employee.
                                        string employeeJson = JsonConvert.SerializeObject(employeeProfileResponce.Response);
                                        Application.Current.Properties[EMPLOYEE_JSON_PREF] = employeeJson;
                                    }
                                    catch { }

                                    FMSession.Employee = employeeProfileResponce.Response;

                                    Common.UpdateMobileStatusAvailable();

                                    // Must follow the FMSession.Employee assignment above, because
                                    // that employee's ID selects whose teams are fetched.
                                    talrarelWebResponse<List<Team>> teamsResponce = await new EmployeeTeamsService(FMSession.Employee.ID).SendWebRequestAsync();

                                    if (teamsResponce.IsSuccess)
                                    {
                                        List<Team> teams = teamsResponce.Response;
                                        // The fetched list is written through TeamDAL before the
                                        // code branches on its size.
                                        new FacilityManager.DAL.TeamDAL().InsertOrReplaceAll(teams);

                                        // With no teams, TeamId becomes 0 and the stored key is
                                        // removed. With one team, its ID is stored; for example, a
                                        // team with ID 42 sets both TeamId and TEAM_ID_PREF to 42
                                        // and goes straight to LandingPage.
                                        if (teams == null || teams.Count == 0)
                                        {
                                            FMSession.TeamId = 0;
                                            Application.Current.Properties.Remove(TEAM_ID_PREF);
                                            // In each branch, properties are saved before
                                            // navigating, so the token, email, domain, database
                                            // and employee keys written earlier reach storage
                                            // before the next page opens.
                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new LandingPage());
                                        }
                                        else if (teams.Count == 1)
                                        {
                                            FMSession.TeamId = teams[0].ID;
                                            Application.Current.Properties[TEAM_ID_PREF] = FMSession.TeamId;
                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new LandingPage());
                                        }
                                        else
                                        {
                                            // With several teams, a previously stored team ID is
                                            // copied into FMSession, and TeamDashboardPage
                                            // receives the full list to choose from.
                                            if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                                            {
                                                FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];
                                            }
                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new TeamDashboardPage(teams));
                                        }
                                    }
                                    else
                                    {
                                        // The employee has already been stored at this point; only
                                        // navigation is skipped.
                                        await DisplayAlert(Locale.err_teamWSFail, teamsResponce.ErrorMessage, Locale.ok);
                                    }
                                }
                                else
                                {
                                    await DisplayAlert(Locale.err_login, employeeProfileResponce.ErrorMessage, Locale.ok);
                                }
                            }
                            else
                            {
                                // Reached when the chosen role has no databases.
                                await DisplayAlert(Locale.err_err, Locale.err_rsn_noDBAccess, Locale.ok);
                            }
                        }

                    }
                }
                else
                {
                    // A failed profile request shows err_login with the service's error message,
                    // and no role or database work is done.
                    await DisplayAlert(Locale.err_login, webServiceResponse.ErrorMessage, Locale.ok);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including failures in the DAL calls, shows
                // its own message under err_login.
                await DisplayAlert(Locale.err_login, ex.Message, Locale.ok);
            }
            finally
            {
                // Also runs after the early return when the database sheet is dismissed, and after
                // any navigation push has completed.
                Authenticating = false;
            }
        }

        #endregion Button Event Handlers

        #region Authentication

        /// <summary>
        /// Asks AuthenticationTypeService, with the trimmed domain and email, how this account
        /// signs in. It returns true only after pushing ElevateCaldanexOnePage for yAuth. It
        /// returns false when offline, for any other mode, and after showing an alert for a failed
        /// or empty response or an exception.
        /// </summary>
        private async Task<bool> CheckAuthenticationType()
        {
            try
            {
                // determine if the email is associated with a Caldanex One account and
                // if so, redirect for yardionline elevate authentication
                if (CrossConnectivity.Current.IsConnected)
                {
                    talrarelWebResponse<AuthenticationType> webServiceResponse = await new AuthenticationTypeService(companyEntry.Text.Trim(), usernameEntry.Text.Trim()).SendWebRequestAsync();
                    if (webServiceResponse != null && webServiceResponse.IsSuccess && webServiceResponse.Response != null)
                    {
                        if (webServiceResponse.Response.mode == LoginAuthenticationMode.yAuth)
                        {
                            // Storing the URL here lets a later TryAutoLogin reopen the same
                            // external page once the saved token fails IsJWTValid.
                            Application.Current.Properties[YARDIONE_URL_PREF] = webServiceResponse.Response.yardioneurl;

                            //Authenticate with CaldanexOne
                            ElevateCaldanexOnePage caldanexOnePage = new ElevateCaldanexOnePage(webServiceResponse.Response.yardioneurl);
                            // The handler runs OnAuthenticationSuccess on this page with the token
                            // the external page reports, so the session is completed here rather
                            // than on the pushed page.
                            caldanexOnePage.CaldanexOneAuthenticated += (s, e) =>
                            {
                                OnAuthenticationSuccess(e.AccessToken);
                            };
                            await Navigation.PushAsync(caldanexOnePage); // redirect the user to login through Caldanex One

                            return true;
                        }
                        else
                        {
                            // Any mode other than yAuth clears the stored URL, so TryAutoLogin
                            // will not open the external page for this account.
                            Application.Current.Properties[YARDIONE_URL_PREF] = "";
                        }
                    }
                    else
                    {
                        // A null response is reported with the generic err_rsn_webServiceUnknown
                        // reason; a failed one uses the service's own message.
                        await DisplayAlert(Locale.err_webService, webServiceResponse != null ? webServiceResponse.ErrorMessage : Locale.err_rsn_webServiceUnknown, Locale.ok);
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
                return false;
            }
            finally
            {
                // Disposes the connectivity instance after every path, including the return true
                // after the push.
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Signs in without the button. Online, a saved token that fails IsJWTValid sends the user
        /// back to the stored external URL. A valid token repeats the profile, role, database,
        /// employee and team steps of OnAuthenticationSuccess, without ForceLogOut or the push
        /// token upload. Offline, it restores the session saved by an earlier online sign-in.
        /// </summary>
        private async void TryAutoLogin()
        {
            try
            {
                Authenticating = true;
                if (CrossConnectivity.Current.IsConnected)
                {
                    //check the token is still valid?
                    string token = Application.Current.Properties[TOKEN_PREF] as string;
                    // Only IsJWTValid decides whether the saved token is reused. When it returns
                    // false, the method ends inside this block: it opens the external page if a
                    // URL is stored, and otherwise shows nothing.
                    if (!FacilityManager.Utils.Common.IsJWTValid(token))
                    {
                        //launch the CaldanexOne authentication again.
                        if (Application.Current.Properties.ContainsKey(YARDIONE_URL_PREF) && !string.IsNullOrWhiteSpace(Application.Current.Properties[YARDIONE_URL_PREF] as string))
                        {

                            ElevateCaldanexOnePage caldanexOnePage = new ElevateCaldanexOnePage(Application.Current.Properties[YARDIONE_URL_PREF] as string);
                            caldanexOnePage.CaldanexOneAuthenticated += (s, e) =>
                            {
                                OnAuthenticationSuccess(e.AccessToken);
                            };
                            // No earlier await runs on this path, so a call from the first
                            // OnAppearing still sees IsInit true and waits 500 ms before pushing.
                            // A call from the button sees false and pushes at once.
                            if (IsInit) await Task.Delay(500);
                            await Navigation.PushAsync(caldanexOnePage); // redirect the user to login through Caldanex One
                        }
                        return;
                    }

                    // Unlike OnAuthenticationSuccess, the email and domain come from the entries,
                    // which the constructor filled from EMAIL_PREF and DOMAIN_PREF. If the user
                    // edited the entries first, the edited text is used.
                    TALRAREL.Mobile.BaseApp.talrarelSession.Access_Token = FacilityManager.Utils.FMSession.AccessToken = token;
                    TALRAREL.Mobile.BaseApp.talrarelSession.UserEmail = FacilityManager.Utils.FMSession.UserEmail = usernameEntry.Text.Trim();
                    TALRAREL.Mobile.BaseApp.talrarelSession.TenantName = FacilityManager.Utils.FMSession.Domain = companyEntry.Text.Trim();

                    FacilityManager.Utils.FMSession.AccessToken = Application.Current.Properties[TOKEN_PREF] as string;
                    talrarelWebResponse<UserProfile> webServiceResponse = await new UserProfileService().SendWebRequestAsync();
                    if (webServiceResponse.IsSuccess)
                    {
                        if (webServiceResponse.Response != null)
                        {
                            UserProfile userProfile = webServiceResponse.Response;
                            talrarelConnectionProfileDAL profileDAL = new talrarelConnectionProfileDAL();
                            FacilityManager.DAL.UserAccessDAL accessDAL = new DAL.UserAccessDAL();

                            //Pick role that has access:
                            List<Role> userRoles = GetRolesWithFMAccess(userProfile.Roles);
                            Role selectedRole = null;
                            // Role and database selection matches OnAuthenticationSuccess. No
                            // qualifying role or a dismissed role sheet ends the method with no
                            // alert; a dismissed database sheet returns before any session profile
                            // is set.
                            if (userRoles.Count > 0)
                            {
                                if (userRoles.Count == 1)
                                {
                                    selectedRole = userRoles.First();
                                }
                                else
                                {
                                    string action = await DisplayActionSheet(Locale.selectRole, null, null, userRoles.Select(r => r.Name).ToArray());
                                    if (action != null)
                                    {
                                        selectedRole = userRoles.FirstOrDefault(r => r.Name.Equals(action));
                                    }
                                }
                            }

                            if (selectedRole != null)
                            {

                                FacilityManager.Utils.FMSession.ElevateSecurity = selectedRole.Security;
                                accessDAL.UpdatePageAccess(selectedRole.Security.page);
                                accessDAL.UpdateElementAccess(selectedRole.Security.element);

                                if (selectedRole.Databases != null && selectedRole.Databases.Count > 0)
                                {

                                    if (selectedRole.Databases.Count == 1)
                                    {
                                        FacilityManager.Models.VoyagerDatabase database = selectedRole.Databases[0];

                                        ConnectionProfile connectionProfile = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, database.Name);
                                        //If profile does not exist, create it
                                        if (connectionProfile == null)
                                        {
                                            connectionProfile = new ConnectionProfile() { Alias = database.Name, CompanyCode = TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, DatabaseName = database.Name, IsCaldanexOne = true };
                                            profileDAL.Save(connectionProfile);
                                        }

                                        //Assign Profile
                                        profileDAL.SetDefaultProfile(connectionProfile);
                                    }
                                    else
                                    {
                                        foreach (FacilityManager.Models.VoyagerDatabase database in selectedRole.Databases)
                                        {
                                            ConnectionProfile localConnection = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, database.Name);
                                            if (localConnection == null)
                                            {
                                                localConnection = new ConnectionProfile() { Alias = database.Name, CompanyCode = TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, DatabaseName = database.Name, IsCaldanexOne = true };
                                                profileDAL.Save(localConnection);
                                            }
                                        }

                                        string action = await DisplayActionSheet(Locale.selectDB, null, null, selectedRole.Databases.Select(db => db.Name).ToArray());
                                        ConnectionProfile selectedProfile = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, action);
                                        if (selectedProfile != null)
                                        {
                                            profileDAL.SetDefaultProfile(selectedProfile);
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }

                                    // Same as the interactive path: a dismissed database sheet
                                    // ends the method, so the next line has the chosen profile.
                                    TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile = profileDAL.GetDefaultProfile();
                                    // DATABASE_NAME_PREF is refreshed here too, so the offline
                                    // branch follows the database chosen in the latest online run.
                                    FacilityManager.Utils.FMSession.DatabaseName = TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile.DatabaseName;
                                    Application.Current.Properties[DATABASE_NAME_PREF] = FacilityManager.Utils.FMSession.DatabaseName;

                                    // Uses the same employee, team and navigation handling as
                                    // OnAuthenticationSuccess, including saving properties before
                                    // each push.
                                    talrarelWebResponse<Models.Employee> employeeProfileResponce = await new EmployeeInfoService().SendWebRequestAsync();
                                    if (employeeProfileResponce.IsSuccess)
                                    {
                                        Application.Current.Properties[EMPLOYEE_ID_PREF] = employeeProfileResponce.Response.ID;
                                        Application.Current.Properties[EMPLOYEE_NAME_PREF] = employeeProfileResponce.Response.FullName;
                                        Application.Current.Properties[EMPLOYEE_CODE_PREF] = employeeProfileResponce.Response.Code;
                                        try
                                        {
                                            string employeeJson = JsonConvert.SerializeObject(employeeProfileResponce.Response);
                                            Application.Current.Properties[EMPLOYEE_JSON_PREF] = employeeJson;
                                        }
                                        catch { }

                                        FMSession.Employee = employeeProfileResponce.Response;

                                        Common.UpdateMobileStatusAvailable();

                                        talrarelWebResponse<List<Team>> teamsResponce = await new EmployeeTeamsService(FMSession.Employee.ID).SendWebRequestAsync();

                                        if (teamsResponce.IsSuccess)
                                        {
                                            List<Team> teams = teamsResponce.Response;
                                            new FacilityManager.DAL.TeamDAL().InsertOrReplaceAll(teams);

                                            if (teams == null || teams.Count == 0)
                                            {
                                                FMSession.TeamId = 0;
                                                Application.Current.Properties.Remove(TEAM_ID_PREF);
                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new LandingPage());
                                            }
                                            else if (teams.Count == 1)
                                            {
                                                FMSession.TeamId = teams[0].ID;
                                                Application.Current.Properties[TEAM_ID_PREF] = FMSession.TeamId;
                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new LandingPage());
                                            }
                                            else
                                            {
                                                if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                                                {
                                                    FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];
                                                }
                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new TeamDashboardPage(teams));
                                            }
                                        }
                                        else
                                        {
                                            await DisplayAlert(Locale.err_teamWSFail, teamsResponce.ErrorMessage, Locale.ok);
                                        }
                                    }
                                    else
                                    {
                                        await DisplayAlert(Locale.err_login, employeeProfileResponce.ErrorMessage, Locale.ok);
                                    }
                                }
                                else
                                {
                                    await DisplayAlert(Locale.err_err, Locale.err_rsn_noDBAccess, Locale.ok);
                                }
                            }

                        }
                    }
                    else
                    {
                        // A failed profile request reopens the external page at the stored URL,
                        // and its event then completes sign-in through OnAuthenticationSuccess.
                        ElevateCaldanexOnePage caldanexOnePage = new ElevateCaldanexOnePage(Application.Current.Properties[YARDIONE_URL_PREF] as string);
                        caldanexOnePage.CaldanexOneAuthenticated += (s, e) =>
                        {
                            OnAuthenticationSuccess(e.AccessToken);
                        };
                        await Navigation.PushAsync(caldanexOnePage); // redirect the user to login through Caldanex One
                    }
                }
                else
                {

                    // offline mode - login with the saved credentials
                    if (Application.Current.Properties.ContainsKey(TOKEN_PREF)
                        && Application.Current.Properties.ContainsKey(EMAIL_PREF)
                        && Application.Current.Properties.ContainsKey(EMPLOYEE_JSON_PREF)
                        && Application.Current.Properties.ContainsKey(DOMAIN_PREF)
                        && Application.Current.Properties.ContainsKey(DATABASE_NAME_PREF))
                    {

                        // user has previously logged in
                        string token = Application.Current.Properties[TOKEN_PREF] as string;
                        // Offline sign-in needs a non-blank token that still passes IsJWTValid,
                        // and an email entry equal to the stored email ignoring case. Example:
                        // stored "ABC" and typed "abc" match; a different value gets the
                        // err_rsn_offlnCred alert.
                        if (!string.IsNullOrWhiteSpace(token) && FacilityManager.Utils.Common.IsJWTValid(token) && string.Equals(usernameEntry.Text, (string)Application.Current.Properties[EMAIL_PREF], StringComparison.OrdinalIgnoreCase))
                        {
                            // Session values come from the stored keys rather than the entries, so
                            // a domain edited in the form is ignored offline.
                            TALRAREL.Mobile.BaseApp.talrarelSession.TenantName = Application.Current.Properties[DOMAIN_PREF] as string;
                            TALRAREL.Mobile.BaseApp.talrarelSession.Access_Token = Application.Current.Properties[TOKEN_PREF] as string;
                            TALRAREL.Mobile.BaseApp.talrarelSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                            string databaseName = Application.Current.Properties[DATABASE_NAME_PREF] as string;

                            talrarelConnectionProfileDAL profileDAL = new talrarelConnectionProfileDAL();
                            // Finds the profile created during an earlier online sign-in. When
                            // none matches, CurrentProfile stays null and the default profile is
                            // left unchanged.
                            TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile = GetConnectionProfile(TALRAREL.Mobile.BaseApp.talrarelSession.TenantName, databaseName);

                            if (TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile != null)
                            {
                                profileDAL.SetDefaultProfile(TALRAREL.Mobile.BaseApp.talrarelSession.CurrentProfile);
                            }

                            try
                            {
                                FacilityManager.Utils.FMSession.Employee = JsonConvert.DeserializeObject<Models.Employee>(Application.Current.Properties[EMPLOYEE_JSON_PREF] as string);
                            }
                            catch
                            {
                                // Any deserialization failure becomes an exception carrying the
                                // localized err_rsn_failedRestore text, which the outer catch
                                // shows as the alert message.
                                throw new Exception(Locale.err_rsn_failedRestore);
                            }

                            FacilityManager.Utils.FMSession.AccessToken = TALRAREL.Mobile.BaseApp.talrarelSession.Access_Token;
                            FacilityManager.DAL.UserAccessDAL accessDAL = new FacilityManager.DAL.UserAccessDAL();
                            // Rebuilds the security object from the page and element access that
                            // UserAccessDAL saved during the last online sign-in.
                            FacilityManager.Utils.FMSession.ElevateSecurity = new Models.Security() { page = accessDAL.GetPageAccess(), element = accessDAL.GetElementAccess() };
                            FacilityManager.Utils.FMSession.Domain = Application.Current.Properties[DOMAIN_PREF] as string;
                            FacilityManager.Utils.FMSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                            FacilityManager.Utils.FMSession.DatabaseName = databaseName;

                            // The team ID is restored only when it was stored. Otherwise
                            // FMSession.TeamId keeps whatever value it already had.
                            if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                            {
                                FacilityManager.Utils.FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];
                            }

                            // Offline sign-in goes to LandingPage, even for users with several
                            // teams.
                            await Navigation.PushAsync(new LandingPage());
                        }
                        else
                        {

                            await DisplayAlert(Locale.err_login, Locale.err_rsn_offlnCred, Locale.ok);
                        }
                    }
                    else
                    {
                        // Reached when any of the five keys is missing, for example on a device
                        // that has not finished an online sign-in.
                        await DisplayAlert(Locale.err_login, Locale.err_rsn_offlnSess, Locale.ok);
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches failures from both branches, including the err_rsn_failedRestore
                // exception, and shows the exception's message.
                await DisplayAlert(Locale.err_err, ex.Message, Locale.ok);
            }
            finally
            {
                // Restores the button and disposes the connectivity instance once the method has
                // finished, including after an early return.
                Authenticating = false;
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Returns the first stored profile whose CompanyCode and DatabaseName equal the arguments
        /// after both sides are lower-cased. It returns null when either argument is null or
        /// nothing matches. Example: company "North" and database "Main" match a profile saved as
        /// "NORTH" and "main". Every call reloads all profiles from talrarelConnectionProfileDAL.
        /// </summary>
        private ConnectionProfile GetConnectionProfile(string company, string dbName)
        {
            // A null database name arrives when the database sheet is dismissed. Returning null
            // here makes both callers return early.
            if (company == null || dbName == null)
            {
                return null;
            }

            IEnumerable<TALRAREL.Mobile.Models.ConnectionProfile> allProfiles = new talrarelConnectionProfileDAL().GetAllProfiles();
            return allProfiles.FirstOrDefault(p => company.ToLower().Equals(p.CompanyCode.ToLower()) && dbName.ToLower().Equals(p.DatabaseName.ToLower()));
        }

        /// <summary>
        /// Keeps the roles whose security grants some access to a facility product, in their
        /// original order. A null input gives an empty list, so the callers' Count checks are safe.
        /// </summary>
        private List<Role> GetRolesWithFMAccess(List<Role> allUserRoles)
        {
            if (allUserRoles == null)
            {
                return new List<Role>();
            }

            // Example: a page entry with ProductName "Facilities Mobile" and access "read"
            // qualifies its role, while the same entry with access "NONE" does not. Both prefixes
            // are tested because "facilities" does not start with "facility".
            return allUserRoles.Where(r => r.Security.page.Any(pa => !pa.access.Equals("none", StringComparison.OrdinalIgnoreCase) && (pa.ProductName.StartsWith("facility", StringComparison.OrdinalIgnoreCase) || pa.ProductName.StartsWith("facilities", StringComparison.OrdinalIgnoreCase)))).ToList();
        }


        /// <summary>
        /// Deletes every file with the .db3 extension that the IFileSystem dependency lists in the
        /// application file directory. A null or empty list deletes nothing.
        /// </summary>
        private void CleanOldDBs()
        {
            var appDataDir = DependencyService.Get<TALRAREL.Mobile.Interfaces.IFileSystem>().GetApplicationFileDirectory();
            var extension = ".db3";
            var dbList = DependencyService.Get<TALRAREL.Mobile.Interfaces.IFileSystem>().GetFileNames(appDataDir, extension);
            if (dbList != null && dbList.Count() > 0)
            {
                foreach (var db in dbList)
                {
                    // The file system dependency is resolved again for each file deleted.
                    DependencyService.Get<TALRAREL.Mobile.Interfaces.IFileSystem>().DeleteFile(db);
                }
            }
        }
        #endregion Authentication
    }
}
