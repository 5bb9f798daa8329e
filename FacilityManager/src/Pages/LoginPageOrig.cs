/*
 * Runs the sign-in screen. The form is prefilled from Application.Current.Properties. When the
 * email box loses focus, the page asks the server which sign-in mode applies: it either opens an
 * external sign-in page (ElevateCaldanexOnePage) or enables the password box. Pressing login sends
 * a password grant when online, or rebuilds the last session from stored properties and local
 * tables when offline. Every accepted token goes through OnAuthenticationSuccess, or
 * TryCaldanexOneAutoLogin for a stored token. Each of these fills FMSession and talrarelSession,
 * chooses a role, database and team, calls SavePropertiesAsync and then pushes the next page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Views;

namespace FacilityManager.Pages
{
    /// <summary>
    /// Content page whose fields are built once in the constructor and then read by the event
    /// handlers. The only state it keeps beyond the visible entries is IsY1Login and IsInit.
    /// </summary>
    public class LoginPageOrig : talrarelBaseContentPage
    {

        /// <summary>
        /// Keys into Application.Current.Properties. The online paths write them, the constructor
        /// reads them back to prefill the form, and the offline branches need most of them to
        /// rebuild a session without the server.
        /// </summary>
        internal const string DOMAIN_PREF = "CompanyDomain";
        internal const string EMAIL_PREF = "UserEmail";
        /// <summary>
        /// Written only when the remember switch is on after a successful sign-in. It is removed
        /// when the switch is off, so the constructor leaves the password box empty.
        /// </summary>
        internal const string PASSWORD_PREF = "UserPassword";
        /// <summary>
        /// The access token of the last successful sign-in. The offline branches and OnAppearing
        /// test for its presence before anything else.
        /// </summary>
        internal const string TOKEN_PREF = "AccessToken";
        internal const string REMEMBER_PREF = "RememberMe";
        /// <summary>
        /// Holds the Employee object as JSON. The offline branches deserialize it back into
        /// FMSession.Employee.
        /// </summary>
        internal const string EMPLOYEE_JSON_PREF = "Employee";
        internal const string EMPLOYEE_ID_PREF = "EmployeeId";
        internal const string EMPLOYEE_CODE_PREF = "EmployeeCode";
        internal const string EMPLOYEE_NAME_PREF = "EmployeeName";
        /// <summary>
        /// Set after a database is chosen online. The offline branches use it with DOMAIN_PREF to
        /// find the matching connection profile again.
        /// </summary>
        internal const string DATABASE_NAME_PREF = "DatabaseName";
        /// <summary>
        /// Boolean set by CheckAuthenticationType. When it is true, the constructor disables the
        /// password box and OnAppearing may start the automatic sign-in.
        /// </summary>
        internal const string Y1_PREF = "CaldanexOne";
        /// <summary>
        /// The sign-in URL returned by the authentication-type service. TryCaldanexOneAutoLogin
        /// reuses it to reopen the external sign-in page when the stored token no longer yields a
        /// profile.
        /// </summary>
        internal const string YARDIONE_URL_PREF = "CaldanexOneUrl";
        /// <summary>
        /// Stored as a long, taken from FMSession.TeamId, and cast back with (long) wherever it is
        /// read. It is removed when the employee has no teams.
        /// </summary>
        internal const string TEAM_ID_PREF = "TeamId";
        internal const string FM_ROUTE_PREF = "UseFacilityManagerRoute";

        /// <summary>
        /// Its Content is swapped between LoginStack and LoginProgressStack while OnLoginClicked
        /// runs.
        /// </summary>
        private talrarelFrame contentFrame;
        private talrarelStackLayout LoginStack, LoginProgressStack;

        talrarelEntry companyEntry, usernameEntry, passwordEntry;
        Xamarin.Forms.Switch rememberMe;
        talrarelButton loginButton;

        /// <summary>
        /// Read once from Y1_PREF in the constructor. OnLoginClicked uses it to waive the password
        /// requirement. CheckAuthenticationType writes the property and toggles the password box,
        /// but does not change this field.
        /// </summary>
        bool IsY1Login = false;

        /// <summary>
        /// Stays true until the end of the first OnAppearing. This limits the automatic sign-in to
        /// the page's first appearance, not later returns to it.
        /// </summary>
        bool IsInit = true;

        /// <summary>
        /// Deletes local .db3 files first, then builds a form whose values come from the stored
        /// properties. The result is scrollable and wrapped in a frame.
        /// </summary>
        public LoginPageOrig() : base() {
            // Runs before any control is created, so every .db3 file in the application directory
            // is gone each time this page is constructed.
            CleanOldDBs();
            NavigationPage.SetHasNavigationBar(this, false);
            Padding = 0;

            // Keeps the layout inside the iOS safe area, because the navigation bar is hidden just
            // above.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            var loader = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            var loaderLabel = new talrarelLabel { Text = LocalizationResources.Locale.load_auth, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Built now but shown only while OnLoginClicked waits on the network or the offline
            // restore.
            LoginProgressStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Children = { loader, loaderLabel } };

            // Defaults to false when the key was never written. It decides both the switch state
            // and whether the stored password is placed in the box.
            var rememberCheck = false;
            if (Application.Current.Properties.ContainsKey(REMEMBER_PREF))
                rememberCheck = (bool)Application.Current.Properties[REMEMBER_PREF];

            IsInit = true;
            // A missing key counts as the password mode. When the flag is true the password box
            // starts disabled.
            IsY1Login = Application.Current.Properties.ContainsKey(Y1_PREF) ? (bool)Application.Current.Properties[Y1_PREF] : false;

            Image appBanner = new talrarelImage { Source = "facility_manager_white.png", Aspect = Aspect.AspectFit };

            // Prefilled with the last domain saved by OnAuthenticationSuccess, or empty on first
            // use.
            companyEntry = new talrarelEntry {
                Placeholder = LocalizationResources.Locale.domain,
                Text = Application.Current.Properties.ContainsKey(DOMAIN_PREF) ? (string)Application.Current.Properties[DOMAIN_PREF] : "",
                FontSize = 18,
                IsSpellCheckEnabled = false
            };

            usernameEntry = new talrarelEntry {
                InputType = talrarelEntry.talrarelInputType.Email,
                Placeholder = LocalizationResources.Locale.email,
                Text = Application.Current.Properties.ContainsKey(EMAIL_PREF) ? (string)Application.Current.Properties[EMAIL_PREF] : "",
                FontSize = 18
            };
            // Each time the email box loses focus, the server is asked again which sign-in mode
            // this domain and email use.
            usernameEntry.Unfocused += CheckAuthenticationType;

            // The saved password is shown only if remember was on and the key exists. Otherwise
            // the box starts empty.
            passwordEntry = new talrarelEntry {
                Placeholder = LocalizationResources.Locale.password,
                IsPassword = true,
                Text = (rememberCheck && Application.Current.Properties.ContainsKey(PASSWORD_PREF)) ? (string)Application.Current.Properties[PASSWORD_PREF] : "",
                FontSize = 18,
                IsEnabled = !IsY1Login
            };

            rememberMe = new Xamarin.Forms.Switch {
                VerticalOptions = LayoutOptions.Center,
                IsToggled = rememberCheck
            };
            var rememberMeLabel = new Label {
                VerticalOptions = LayoutOptions.Center,
                Text = LocalizationResources.Locale.rememberMe,
                FontSize = 18
            };
            StackLayout rememberMeStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Children = { rememberMe, rememberMeLabel }
            };

            loginButton = new talrarelButton {
                IsPrimary = true,
                Margin = new Thickness(0, 20, 0, 0),
                Text = LocalizationResources.Locale.login,
                FontSize = 20
            };
            // Validation, the network call and the offline restore all start from this handler.
            loginButton.Clicked += OnLoginClicked;

            talrarelStackLayout scrollLayout = new talrarelStackLayout {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10,
                Children = {
            companyEntry,
            usernameEntry,
            passwordEntry,
            rememberMeStack,
            loginButton,
        }
            };

            // fa-info-circle
            talrarelLabel infoButton = new talrarelLabel {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "\uf05a",
                TextColor = Color.FromHex(talrarelStyle.Variables.Colors.Info),
                FontFamily = Utils.FontAwesomeUtil.GetFAPlatformFontFamily(),
                FontSize = 20,
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command(OnInfoClicked) } }
            };

            // The form shown normally and restored at the end of every OnLoginClicked run. It
            // holds the same entry instances the handlers read.
            LoginStack = new talrarelStackLayout { Orientation = StackOrientation.Vertical, Children = { companyEntry, usernameEntry, passwordEntry, rememberMeStack, loginButton, infoButton } };

            contentFrame = new talrarelFrame {
                Margin = 20,
                Padding = 10,
                Content = LoginStack
            };

            // A ScrollView lets the framed form scroll on small screens or when the keyboard
            // covers it.
            Content = new ScrollView { Content = contentFrame };
        }

        /// <summary>
        /// On each appearance it cancels any pending FMSession.ServerCheck. Only on the first
        /// appearance, it starts the automatic sign-in when the stored mode is external and a token
        /// exists.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            // ServerCheck is cancelled and then set to null, so a later appearance does not cancel
            // it again.
            if (FMSession.ServerCheck != null) {
                FMSession.ServerCheck.Cancel();
                FMSession.ServerCheck = null;
            }

            // All three conditions are needed: first appearance, external mode and a stored token.
            // Without a token there is nothing to reuse, and the user signs in through the form.
            if (IsInit && IsY1Login && Application.Current.Properties.ContainsKey(TOKEN_PREF))
            {
                TryCaldanexOneAutoLogin();
            }
            IsInit = false;
        }

        #region METHODS

        /// <summary>
        /// Async void event handler; every exception is caught inside and shown as an alert. A
        /// blank email returns at once without touching the button. The login button is disabled
        /// for the whole request and re-enabled afterwards, including after an exception, because
        /// the catch block does not rethrow.
        /// </summary>
        private async void CheckAuthenticationType(object sender, EventArgs args) {
            if (string.IsNullOrWhiteSpace(usernameEntry.Text.Trim())) {
                return;
            }

            loginButton.IsEnabled = false;
            try {
                if (CrossConnectivity.Current.IsConnected) {
                    // Both the domain and the email are trimmed before they are sent, so stray
                    // spaces do not change the mode lookup.
                    var response = await new AuthenticationTypeService(companyEntry.Text.Trim(), usernameEntry.Text.Trim()).SendWebRequestAsync();

                    if (response != null && response.IsSuccess && response.Response != null) {
                        // External mode stores the flag and URL, disables the password box and
                        // pushes the sign-in page. That page's CaldanexOneAuthenticated event
                        // later hands its token to OnAuthenticationSuccess.
                        if (response.Response.mode == LoginAuthenticationMode.yAuth) {
                            passwordEntry.IsEnabled = false;
                            Application.Current.Properties[Y1_PREF] = true;
                            Application.Current.Properties[YARDIONE_URL_PREF] = response.Response.yardioneurl;
                            var yhPage = new ElevateCaldanexOnePage(response.Response.yardioneurl);
                            yhPage.CaldanexOneAuthenticated += (object s, CaldanexOneEventArgs e) => {
                                OnAuthenticationSuccess(e.AccessToken);
                            };
                            await Navigation.PushAsync(yhPage);
                        } else {
                            // Any other mode clears the stored flag and URL so the next launch
                            // prefills for password sign-in, and moves focus to the password box.
                            Application.Current.Properties[Y1_PREF] = false;
                            Application.Current.Properties[YARDIONE_URL_PREF] = "";
                            passwordEntry.IsEnabled = true;
                            passwordEntry.Focus();
                        }
                    } else {
                        // A failed or empty response still enables the password box, so the user
                        // can try a password. The alert shows the service's message, or a generic
                        // reason when there was no response at all.
                        passwordEntry.IsEnabled = true;
                        passwordEntry.Focus();
                        await DisplayAlert(LocalizationResources.Locale.err_webService, response != null ? response.ErrorMessage : LocalizationResources.Locale.err_rsn_webServiceUnknown, LocalizationResources.Locale.ok);
                    }
                } else {
                    // Offline, the mode cannot be checked, so the password box is enabled. The
                    // offline branch of OnLoginClicked can then be used.
                    passwordEntry.IsEnabled = true;
                    passwordEntry.Focus();
                }
            } catch (Exception ex) {
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            } finally {
                CrossConnectivity.Dispose();
            }
            // Placed after the try block rather than in finally. It still runs after an exception,
            // because the catch only shows an alert.
            loginButton.IsEnabled = true;
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise it loads every saved profile and
        /// returns the first whose company code and database name match after ToLower, or null when
        /// none matches. Example: ("North", "Db1") finds a profile with CompanyCode "NORTH" and
        /// DatabaseName "db1".
        /// </summary>
        private ConnectionProfile GetConnectionProfile(string company, string dbName) {
            if (company == null || dbName == null) {
                return null;
            }

            talrarelConnectionProfileDAL cpDal = new talrarelConnectionProfileDAL();
            var profiles = cpDal.GetAllProfiles();
            return profiles.FirstOrDefault(p => company.ToLower().Equals(p.CompanyCode.ToLower()) && dbName.ToLower().Equals(p.DatabaseName.ToLower()));
        }

        /// <summary>
        /// Reads the version and build number from the platform's IAppVersion service and shows
        /// them in one alert, on two lines.
        /// </summary>
        private async void OnInfoClicked() {
            IAppVersion appUtils = DependencyService.Get<IAppVersion>();
            await DisplayAlert(LocalizationResources.Locale.info_app, $"{LocalizationResources.Locale.info_version}{appUtils.GetAppVersion()}\n{LocalizationResources.Locale.info_code}{appUtils.GetAppBuild()}", LocalizationResources.Locale.ok);
        }

        /// <summary>
        /// The email is always required, and the password only when IsY1Login is false. Online, it
        /// sends a password grant and passes the token to OnAuthenticationSuccess. Offline, it
        /// restores the last session from stored properties if the typed email matches the stored
        /// one. In every case the form is put back at the end.
        /// </summary>
        private async void OnLoginClicked(object sender, EventArgs args) {
            if (string.IsNullOrWhiteSpace(usernameEntry.Text) || (string.IsNullOrWhiteSpace(passwordEntry.Text) && !IsY1Login)) {
                await DisplayAlert(LocalizationResources.Locale.err_login, LocalizationResources.Locale.err_rsn_EmailPass, LocalizationResources.Locale.ok);
                return;
            }

            // Shows the spinner in place of the form. The form returns only at the last line of
            // this method.
            contentFrame.Content = LoginProgressStack;

            loginButton.IsEnabled = false;
            try {
                // Both branches see the typed domain here. The offline branch later overwrites it
                // with the stored domain.
                FMSession.Domain = companyEntry.Text.Trim();

                if (CrossConnectivity.Current.IsConnected) {
                    var service = new LoginService();

                    // The email and password are sent exactly as typed. OnAuthenticationSuccess
                    // later stores trimmed copies.
                    var requestBody = new LoginResponse {
                        grant_type = "password",
                        username = usernameEntry.Text,
                        password = passwordEntry.Text,
                    };

                    var response = await service.SendWebRequestAsync(requestBody);
                    if (response.IsSuccess) {
                        // OnAuthenticationSuccess is async void and is not awaited. This method
                        // goes on to restore the form while that method shows its own activity
                        // dialog and continues the sign-in.
                        OnAuthenticationSuccess(response.Response.access_token);
                    } else {
                        try {
                            // Parse throws when the message is not JSON. A missing
                            // error_description gives null, and calling ToString on it throws.
                            // Either way the inner catch shows the raw message instead.
                            JObject responseJson = JObject.Parse(response.ErrorMessage);
                            await DisplayAlert(LocalizationResources.Locale.err_login, responseJson["error_description"].ToString(), LocalizationResources.Locale.ok);
                        } catch (Exception) {
                            await DisplayAlert(LocalizationResources.Locale.err_login, response.ErrorMessage, LocalizationResources.Locale.ok);
                        }
                    }
                } else if (Application.Current.Properties.ContainsKey(TOKEN_PREF) &&
                           Application.Current.Properties.ContainsKey(EMAIL_PREF) &&
                           Application.Current.Properties.ContainsKey(EMPLOYEE_JSON_PREF) &&
                           Application.Current.Properties.ContainsKey(DOMAIN_PREF) &&
                           Application.Current.Properties.ContainsKey(DATABASE_NAME_PREF)) {
                    // Offline access needs all five keys and an email equal to the stored one,
                    // ignoring case. The typed text is compared without trimming.
                    if (string.Equals(usernameEntry.Text, (string)Application.Current.Properties[EMAIL_PREF],
                        StringComparison.OrdinalIgnoreCase)) {
                        talrarelSession.TenantName = Application.Current.Properties[DOMAIN_PREF] as string;
                        talrarelSession.Access_Token = Application.Current.Properties[TOKEN_PREF] as string;
                        talrarelSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                        var currentCompany = talrarelSession.TenantName;
                        var currentDB = Application.Current.Properties[DATABASE_NAME_PREF] as string;

                        var sysDal = new talrarelConnectionProfileDAL();
                        // The profile may be null when no saved profile matches. The default
                        // profile is changed only when one is found.
                        talrarelSession.CurrentProfile = GetConnectionProfile(currentCompany, currentDB);
                        if (talrarelSession.CurrentProfile != null) sysDal.SetDefaultProfile(talrarelSession.CurrentProfile);

                        // Deserialize Employee Object
                        try {
                            // A failed deserialization is rethrown as a localized exception. The
                            // outer catch shows it and no page is pushed.
                            FMSession.Employee = JsonConvert.DeserializeObject<Employee>(Application.Current.Properties[EMPLOYEE_JSON_PREF] as string);
                        } catch {
                            throw new Exception(LocalizationResources.Locale.err_rsn_failedRestore);
                        }

                        // Get previous stored security access
                        var userAccessDal = new UserAccessDAL();
                        // Page and element access are read back from the local tables that
                        // UpdatePageAccess and UpdateElementAccess filled during the last online
                        // sign-in.
                        FMSession.ElevateSecurity = new Security {
                            page = userAccessDal.GetPageAccess(),
                            element = userAccessDal.GetElementAccess()
                        };

                        FMSession.Domain = Application.Current.Properties[DOMAIN_PREF] as string;
                        FMSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                        FMSession.DatabaseName = currentDB;
                        // The cast matches the long stored from FMSession.TeamId. Without the key,
                        // TeamId keeps whatever value it already had.
                        if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                            FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];

                        await Navigation.PushAsync(new LandingPage());
                    } else {
                        await DisplayAlert(LocalizationResources.Locale.err_login, LocalizationResources.Locale.err_rsn_offlnCred, LocalizationResources.Locale.ok);
                    }
                } else {
                    await DisplayAlert(LocalizationResources.Locale.err_login, LocalizationResources.Locale.err_rsn_offlnSess, LocalizationResources.Locale.ok);
                }
            } catch (Exception ex) {
                // Any failure in either branch is shown here, after which the button and form are
                // restored below.
                await DisplayAlert(LocalizationResources.Locale.err_login, ex.Message, LocalizationResources.Locale.ok);
            } finally {
                CrossConnectivity.Dispose();
            }

            loginButton.IsEnabled = true;
            contentFrame.Content = LoginStack;
        }

        /// <summary>
        /// Shared by password sign-in and the external sign-in event. It shows an activity dialog,
        /// logs out any earlier session, then persists the token, email, domain and remember
        /// choice. Next it fetches the profile, picks a role and database, loads the employee and
        /// teams, and navigates. The dialog is hidden before each navigation and its variable is
        /// set to null, so the finally block does not hide it a second time.
        /// </summary>
        private async void OnAuthenticationSuccess(string accessToken) {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_login);

            try {
                // Called before any new value is written, so nothing set below is touched by the
                // logout.
                talrarelLoginPage.ForceLogOut();

                // The stored values are trimmed. They are what the constructor prefills next time
                // and what the offline branches check against.
                Application.Current.Properties[TOKEN_PREF] = accessToken;
                Application.Current.Properties[EMAIL_PREF] = usernameEntry.Text.Trim();
                Application.Current.Properties[DOMAIN_PREF] = companyEntry.Text.Trim();

                talrarelSession.Access_Token = accessToken;
                talrarelSession.UserEmail = usernameEntry.Text.Trim();
                talrarelSession.TenantName = companyEntry.Text.Trim();

                FMSession.Domain = companyEntry.Text.Trim();
                FMSession.UserEmail = usernameEntry.Text.Trim();
                FMSession.AccessToken = accessToken;

                // With the switch on, the trimmed password is kept for prefill. With it off, the
                // password key is removed, leaving only the flag.
                if (rememberMe.IsToggled) {
                    Application.Current.Properties[REMEMBER_PREF] = true;
                    Application.Current.Properties[PASSWORD_PREF] = passwordEntry.Text.Trim();
                } else {
                    Application.Current.Properties[REMEMBER_PREF] = false;
                    Application.Current.Properties.Remove(PASSWORD_PREF);
                }

                // Every later step depends on this profile. On failure the method only shows the
                // service's error message.
                var profileResponse = await new UserProfileService().SendWebRequestAsync();
                if (profileResponse.IsSuccess) {
                    if (profileResponse.Response != null) {
                        var profile = profileResponse.Response;
                        talrarelConnectionProfileDAL connectionProfileDAL = new talrarelConnectionProfileDAL();
                        UserAccessDAL accessDAL = new UserAccessDAL();

                        // Filter for roles allowing FaciltyManager access
                        var userRoles = GetRolesWithFMAccess(profile.Roles);

                        // Stays null when no role passes the filter, or when the user dismisses
                        // the role sheet. In that case nothing below runs, no alert is shown and
                        // no page is pushed.
                        Role selectedRole = null;

                        if (userRoles.Count > 0) {
                            // One role is taken without asking. With several, the sheet lists
                            // their names and the choice is matched back by exact Name equality.
                            // Example: roles "Tech" and "Lead", choice "Lead", gives the second
                            // role; if two roles share a name, the first one is taken.
                            if (userRoles.Count == 1) {
                                // If only 1 option, select it
                                selectedRole = userRoles.First();
                            } else {
                                // If user is associated with multiple roles, have them select.
                                var action = await DisplayActionSheet(LocalizationResources.Locale.selectRole, null, null, userRoles.Select(r => r.Name).ToArray());

                                // If action is not null then a role was selected
                                if (action != null)
                                    // Get the role that was selected
                                    selectedRole = userRoles.FirstOrDefault(r => r.Name.Equals(action));
                            }
                        }

                        // The role's security goes into the session and into the local tables,
                        // which the offline branches read back later.
                        if (selectedRole != null) {
                            FMSession.ElevateSecurity = selectedRole.Security;
                            accessDAL.UpdatePageAccess(selectedRole.Security.page);
                            accessDAL.UpdateElementAccess(selectedRole.Security.element);

                            // A role with no databases reaches the "no database access" alert
                            // instead of continuing.
                            if (selectedRole.Databases != null && selectedRole.Databases.Count > 0) {
                                // A single database is found among the saved profiles, or created
                                // and saved with IsCaldanexOne set. It is then made the default
                                // without asking.
                                if (selectedRole.Databases.Count == 1) {
                                    VoyagerDatabase db = selectedRole.Databases[0];
                                    var connProfile = GetConnectionProfile(talrarelSession.TenantName, db.Name);

                                    if (connProfile == null) {
                                        connProfile = new ConnectionProfile {
                                            Alias = db.Name,
                                            CompanyCode = talrarelSession.TenantName,
                                            DatabaseName = db.Name,
                                            IsCaldanexOne = true
                                        };
                                        connectionProfileDAL.Save(connProfile, true);
                                    }
                                    connectionProfileDAL.SetDefaultProfile(connProfile);
                                } else {
                                    // Every database is given a saved profile before the sheet
                                    // opens, so the name the user picks can always be looked up by
                                    // GetConnectionProfile.
                                    foreach (VoyagerDatabase db in selectedRole.Databases) {
                                        var connProfile = GetConnectionProfile(talrarelSession.TenantName, db.Name);
                                        if (connProfile == null) {
                                            connProfile = new ConnectionProfile {
                                                Alias = db.Name,
                                                CompanyCode = talrarelSession.TenantName,
                                                DatabaseName = db.Name,
                                                IsCaldanexOne = true
                                            };
                                            connectionProfileDAL.Save(connProfile, true);
                                        }
                                    }
                                    // If the sheet is dismissed, action is null and
                                    // GetConnectionProfile returns null. The default profile then
                                    // stays whatever it was before.
                                    var action = await DisplayActionSheet(LocalizationResources.Locale.selectDB, null, null, selectedRole.Databases.Select(db => db.Name).ToArray());

                                    var clickedDB = GetConnectionProfile(talrarelSession.TenantName, action);
                                    if (clickedDB != null) {
                                        connectionProfileDAL.SetDefaultProfile(clickedDB);
                                    }
                                }

                                // The current profile comes from the default profile, not from a
                                // local variable, which covers both the single- and multi-database
                                // paths. Its database name is persisted for offline sign-in.
                                talrarelSession.CurrentProfile = connectionProfileDAL.GetDefaultProfile();
                                FMSession.DatabaseName = talrarelSession.CurrentProfile.DatabaseName;
                                Application.Current.Properties[DATABASE_NAME_PREF] = FMSession.DatabaseName;

                                // The ID, name and code are stored separately, along with the
                                // whole object as JSON for offline restore. A serialization
                                // failure is swallowed, which leaves any earlier JSON in place.
                                var employeeResponse = await new EmployeeInfoService().SendWebRequestAsync();
                                if (employeeResponse.IsSuccess) {
                                    Application.Current.Properties[EMPLOYEE_ID_PREF] = employeeResponse.Response.ID;
                                    Application.Current.Properties[EMPLOYEE_NAME_PREF] = employeeResponse.Response.FullName;
                                    Application.Current.Properties[EMPLOYEE_CODE_PREF] = employeeResponse.Response.Code;

                                    try {
                                        string sEmp = JsonConvert.SerializeObject(employeeResponse.Response);
                                        Application.Current.Properties[EMPLOYEE_JSON_PREF] = sEmp;
                                    } catch { }

                                    FMSession.Employee = employeeResponse.Response;
                                    Common.UpdateMobileStatusAvailable();

                                    // Teams are requested for the employee just loaded and written
                                    // to the local table, whatever the count, before the branch on
                                    // their number.
                                    var teamResponse = await new EmployeeTeamsService(FMSession.Employee.ID).SendWebRequestAsync();
                                    if (teamResponse.IsSuccess) {
                                        List<Team> teams = teamResponse.Response;

                                        // Update teams DB table and update first time users
                                        new TeamDAL().InsertOrReplaceAll(teams);

                                        // Go to Login Landing Screen (Logic determines path)
                                        if (teams == null || teams.Count == 0) {
                                            // No Teams in List : Go to Landing Page
                                            FMSession.TeamId = 0;
                                            // With no teams, the stored team is removed so a later
                                            // offline sign-in does not restore a stale TeamId.
                                            Application.Current.Properties.Remove(TEAM_ID_PREF);

                                            // The dialog must be hidden before saving and pushing.
                                            // Setting the variable to null stops the finally block
                                            // from hiding it again.
                                            activityIndicator.HideActivityIndicatorDialog();
                                            activityIndicator = null;

                                            // Flushes every property written earlier in this
                                            // method before the next page opens.
                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new LandingPage());
                                        } else if (teams.Count == 1) // Only 1 Team in list : Choose Team to Landing Page
                                          {
                                            // A single team is chosen automatically and stored,
                                            // both for this session and for offline use.
                                            FMSession.TeamId = teams[0].ID;
                                            Application.Current.Properties[TEAM_ID_PREF] = FMSession.TeamId;

                                            activityIndicator.HideActivityIndicatorDialog();
                                            activityIndicator = null;

                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new LandingPage());
                                        } else // >1 Team in List : Choose Team to Team Dashboard Page (teams.Count > 1)
                                          {
                                            // With several teams, the last stored team, if any, is
                                            // kept in the session and the list goes to the
                                            // dashboard. Example: three teams and a stored TeamId
                                            // of 7 give FMSession.TeamId = 7 before
                                            // TeamDashboardPage opens.
                                            if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                                                FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];

                                            activityIndicator.HideActivityIndicatorDialog();
                                            activityIndicator = null;

                                            await Application.Current.SavePropertiesAsync();
                                            await Navigation.PushAsync(new TeamDashboardPage(teams));
                                        }
                                    } else {
                                        // A team request failure only shows an alert. No page is
                                        // pushed and SavePropertiesAsync is not called here.
                                        await DisplayAlert(LocalizationResources.Locale.err_teamWSFail, teamResponse.ErrorMessage, LocalizationResources.Locale.ok);
                                    }
                                } else {
                                    await DisplayAlert(LocalizationResources.Locale.err_login,
                                            employeeResponse.ErrorMessage,
                                            LocalizationResources.Locale.ok);
                                }
                            } else {
                                await DisplayAlert(LocalizationResources.Locale.err_err, LocalizationResources.Locale.err_rsn_noDBAccess, LocalizationResources.Locale.ok);
                            }
                        }
                    }
                } else {
                    await DisplayAlert(LocalizationResources.Locale.err_login, profileResponse.ErrorMessage, LocalizationResources.Locale.ok);
                }
            } catch (Exception ex) {
                await DisplayAlert(LocalizationResources.Locale.err_login, ex.Message, LocalizationResources.Locale.ok);
            } finally {
                // Hides the dialog only on paths that did not already hide it and set it to null,
                // such as alerts and exceptions.
                if (activityIndicator != null)
                    activityIndicator.HideActivityIndicatorDialog();
            }
        }

        /// <summary>
        /// Runs on the first appearance with the stored token. Unlike OnAuthenticationSuccess, it
        /// neither writes the token nor changes the remember settings. The email and domain come
        /// from the entries, which the constructor prefilled from stored properties. Offline, it
        /// falls back to the same cached restore as OnLoginClicked.
        /// </summary>
        private async void TryCaldanexOneAutoLogin() {
            IActivityIndicatorDialog activityIndicator = DependencyService.Get<IActivityIndicatorDialog>();
            activityIndicator.ShowActivityIndicatorDialog(LocalizationResources.Locale.load_login);
            try {
                if (CrossConnectivity.Current.IsConnected) {
                    // The token comes from storage, while the email and domain are the trimmed
                    // prefilled entry values.
                    talrarelSession.Access_Token = Application.Current.Properties[TOKEN_PREF] as string;
                    talrarelSession.UserEmail = usernameEntry.Text.Trim();
                    talrarelSession.TenantName = companyEntry.Text.Trim();

                    FMSession.Domain = companyEntry.Text.Trim();
                    FMSession.UserEmail = usernameEntry.Text.Trim();
                    FMSession.AccessToken = Application.Current.Properties[TOKEN_PREF] as string;

                    var profileResponse = await new UserProfileService().SendWebRequestAsync();
                    // Role choice, database choice, employee loading and team routing below repeat
                    // OnAuthenticationSuccess step by step.
                    if (profileResponse.IsSuccess) {
                        if (profileResponse.Response != null) {
                            var profile = profileResponse.Response;
                            talrarelConnectionProfileDAL connectionProfileDAL = new talrarelConnectionProfileDAL();
                            UserAccessDAL accessDAL = new UserAccessDAL();

                            // Filter for roles allowing FaciltyManager access
                            var userRoles = GetRolesWithFMAccess(profile.Roles);

                            Role selectedRole = null;

                            // With several roles the user is asked. A dismissed sheet leaves
                            // selectedRole null, and the method then ends silently.
                            if (userRoles.Count > 0) {
                                if (userRoles.Count == 1) {
                                    // If only 1 option, select it
                                    selectedRole = userRoles.First();
                                } else {
                                    // If user is associated with multiple roles, have them select.
                                    var action = await DisplayActionSheet(LocalizationResources.Locale.selectRole, null, null, userRoles.Select(r => r.Name).ToArray());

                                    // If action is not null then a role was selected
                                    if (action != null)
                                        // Get the role that was selected
                                        selectedRole = userRoles.FirstOrDefault(r => r.Name.Equals(action));
                                }
                            }

                            if (selectedRole != null) {
                                FMSession.ElevateSecurity = selectedRole.Security;
                                accessDAL.UpdatePageAccess(selectedRole.Security.page);
                                accessDAL.UpdateElementAccess(selectedRole.Security.element);
                                // An empty or missing database list leads to the "no database
                                // access" alert instead of continuing.
                                if (selectedRole.Databases != null && selectedRole.Databases.Count > 0) {
                                    if (selectedRole.Databases.Count == 1) {
                                        VoyagerDatabase db = selectedRole.Databases[0];
                                        var connProfile = GetConnectionProfile(talrarelSession.TenantName, db.Name);

                                        if (connProfile == null) {
                                            connProfile = new ConnectionProfile {
                                                Alias = db.Name,
                                                CompanyCode = talrarelSession.TenantName,
                                                DatabaseName = db.Name,
                                                IsCaldanexOne = true
                                            };
                                            connectionProfileDAL.Save(connProfile, true);
                                        }
                                        connectionProfileDAL.SetDefaultProfile(connProfile);
                                    } else {
                                        foreach (VoyagerDatabase db in selectedRole.Databases) {
                                            var connProfile = GetConnectionProfile(talrarelSession.TenantName, db.Name);
                                            if (connProfile == null) {
                                                connProfile = new ConnectionProfile {
                                                    Alias = db.Name,
                                                    CompanyCode = talrarelSession.TenantName,
                                                    DatabaseName = db.Name,
                                                    IsCaldanexOne = true
                                                };
                                                connectionProfileDAL.Save(connProfile, true);
                                            }
                                        }
                                        // A dismissed database sheet leaves the earlier default
                                        // profile in place.
                                        var action = await DisplayActionSheet(LocalizationResources.Locale.selectDB, null, null, selectedRole.Databases.Select(db => db.Name).ToArray());

                                        var clickedDB = GetConnectionProfile(talrarelSession.TenantName, action);
                                        if (clickedDB != null) {
                                            connectionProfileDAL.SetDefaultProfile(clickedDB);
                                        }
                                    }

                                    // Reads the default profile back so both the single- and
                                    // multi-database paths end with the same current profile.
                                    talrarelSession.CurrentProfile = connectionProfileDAL.GetDefaultProfile();
                                    FMSession.DatabaseName = talrarelSession.CurrentProfile.DatabaseName;
                                    Application.Current.Properties[DATABASE_NAME_PREF] = FMSession.DatabaseName;

                                    var employeeResponse = await new EmployeeInfoService().SendWebRequestAsync();
                                    if (employeeResponse.IsSuccess) {
                                        Application.Current.Properties[EMPLOYEE_ID_PREF] = employeeResponse.Response.ID;
                                        Application.Current.Properties[EMPLOYEE_NAME_PREF] = employeeResponse.Response.FullName;
                                        Application.Current.Properties[EMPLOYEE_CODE_PREF] = employeeResponse.Response.Code;
                                        try {
                                            string sEmp = JsonConvert.SerializeObject(employeeResponse.Response);
                                            Application.Current.Properties[EMPLOYEE_JSON_PREF] = sEmp;
                                        } catch { }
                                        FMSession.Employee = employeeResponse.Response;
                                        Common.UpdateMobileStatusAvailable();

                                        // The team count decides between LandingPage and
                                        // TeamDashboardPage, exactly as in
                                        // OnAuthenticationSuccess.
                                        var teamResponse = await new EmployeeTeamsService(FMSession.Employee.ID).SendWebRequestAsync();
                                        if (teamResponse.IsSuccess) {
                                            List<Team> teams = teamResponse.Response;

                                            // Update teams DB table and update first time users
                                            new TeamDAL().InsertOrReplaceAll(teams);

                                            // Go to Login Landing Screen (Logic determines path)
                                            if (teams == null || teams.Count == 0) {
                                                // No Teams in List : Go to Landing Page
                                                FMSession.TeamId = 0;
                                                Application.Current.Properties.Remove(TEAM_ID_PREF);

                                                // Hidden and cleared before saving and navigating,
                                                // so the finally block skips it.
                                                activityIndicator.HideActivityIndicatorDialog();
                                                activityIndicator = null;

                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new LandingPage());
                                            } else if (teams.Count == 1) // Only 1 Team in list : Choose Team to Landing Page
                                              {
                                                FMSession.TeamId = teams[0].ID;
                                                Application.Current.Properties[TEAM_ID_PREF] = FMSession.TeamId;

                                                activityIndicator.HideActivityIndicatorDialog();
                                                activityIndicator = null;

                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new LandingPage());
                                            } else // >1 Team in List : Choose Team to Team Dashboard Page (teams.Count > 1)
                                              {
                                                if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                                                    FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];

                                                activityIndicator.HideActivityIndicatorDialog();
                                                activityIndicator = null;

                                                await Application.Current.SavePropertiesAsync();
                                                await Navigation.PushAsync(new TeamDashboardPage(teams));
                                            }
                                        } else {
                                            await DisplayAlert(LocalizationResources.Locale.err_teamWSFail, teamResponse.ErrorMessage, LocalizationResources.Locale.ok);
                                        }
                                    } else {
                                        await DisplayAlert(LocalizationResources.Locale.err_login,
                                                employeeResponse.ErrorMessage,
                                                LocalizationResources.Locale.ok);
                                    }
                                } else {
                                    await DisplayAlert(LocalizationResources.Locale.err_err, LocalizationResources.Locale.err_rsn_noDBAccess, LocalizationResources.Locale.ok);
                                }
                            }
                        }
                    } else {
                        // When the profile request fails, the user signs in again on the external
                        // page using the stored URL. The new token then reaches
                        // OnAuthenticationSuccess, which persists it.
                        var yhPage = new ElevateCaldanexOnePage(Application.Current.Properties[YARDIONE_URL_PREF] as string);
                        yhPage.CaldanexOneAuthenticated += (object s, CaldanexOneEventArgs e) => {
                            OnAuthenticationSuccess(e.AccessToken);
                        };
                        // The dialog is hidden before the external page is pushed, so it does not
                        // stay over that page.
                        activityIndicator.HideActivityIndicatorDialog();
                        activityIndicator = null;
                        await Navigation.PushAsync(yhPage);
                    }
                } else if (Application.Current.Properties.ContainsKey(TOKEN_PREF) &&
                           Application.Current.Properties.ContainsKey(EMAIL_PREF) &&
                           Application.Current.Properties.ContainsKey(EMPLOYEE_JSON_PREF) &&
                           Application.Current.Properties.ContainsKey(DOMAIN_PREF) &&
                           Application.Current.Properties.ContainsKey(DATABASE_NAME_PREF)) {
                    // Offline, this matches OnLoginClicked's offline branch: the typed email must
                    // equal the stored one, ignoring case, and the session is rebuilt from stored
                    // properties and local tables.
                    if (string.Equals(usernameEntry.Text, (string)Application.Current.Properties[EMAIL_PREF],
                        StringComparison.OrdinalIgnoreCase)) {
                        talrarelSession.TenantName = Application.Current.Properties[DOMAIN_PREF] as string;
                        talrarelSession.Access_Token = Application.Current.Properties[TOKEN_PREF] as string;
                        talrarelSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                        var currentCompany = talrarelSession.TenantName;
                        var currentDB = Application.Current.Properties[DATABASE_NAME_PREF] as string;

                        var sysDal = new talrarelConnectionProfileDAL();
                        talrarelSession.CurrentProfile = GetConnectionProfile(currentCompany, currentDB);
                        if (talrarelSession.CurrentProfile != null) sysDal.SetDefaultProfile(talrarelSession.CurrentProfile);

                        // Deserialize Employee Object
                        try {
                            FMSession.Employee = JsonConvert.DeserializeObject<Employee>(Application.Current.Properties[EMPLOYEE_JSON_PREF] as string);
                        } catch {
                            // Rethrown with a localized message and shown by the outer catch. No
                            // page is pushed.
                            throw new Exception(LocalizationResources.Locale.err_rsn_failedRestore);
                        }

                        // Get previous stored security access
                        var userAccessDal = new UserAccessDAL();
                        FMSession.ElevateSecurity = new Security {
                            page = userAccessDal.GetPageAccess(),
                            element = userAccessDal.GetElementAccess()
                        };

                        FMSession.Domain = Application.Current.Properties[DOMAIN_PREF] as string;
                        FMSession.UserEmail = Application.Current.Properties[EMAIL_PREF] as string;
                        FMSession.DatabaseName = currentDB;
                        if (Application.Current.Properties.ContainsKey(TEAM_ID_PREF))
                            FMSession.TeamId = (long)Application.Current.Properties[TEAM_ID_PREF];

                        await Navigation.PushAsync(new LandingPage());
                    } else {
                        await DisplayAlert(LocalizationResources.Locale.err_login, LocalizationResources.Locale.err_rsn_offlnCred, LocalizationResources.Locale.ok);
                    }
                } else {
                    await DisplayAlert(LocalizationResources.Locale.err_login, LocalizationResources.Locale.err_rsn_offlnSess, LocalizationResources.Locale.ok);
                }
            } catch (Exception ex) {
                // Uses the general error title, whereas OnLoginClicked uses the sign-in error
                // title for the same kind of failure.
                await DisplayAlert(LocalizationResources.Locale.err_err, ex.Message, LocalizationResources.Locale.ok);
            } finally {
                if (activityIndicator != null)
                    activityIndicator.HideActivityIndicatorDialog();
                // Runs on every path: the dialog is hidden if still shown, then the connectivity
                // plugin's instance is disposed.
                CrossConnectivity.Dispose();
            }
        }

        /// <summary>
        /// Deletes all local DB's on app reset or re-install.
        /// Users will only have 1 set of credentials,
        /// thus only 1 DB is ever allowed.
        /// </summary>
        private void CleanOldDBs() {
            // Each call resolves the IFileSystem service again through DependencyService. Only the
            // application file directory is searched.
            string path = DependencyService.Get<IFileSystem>().GetApplicationFileDirectory();

            string ext = ".db3";
            // Only files ending in ".db3" are returned. A null or empty result deletes nothing.
            var files = DependencyService.Get<IFileSystem>().GetFileNames(path, ext);

            if (files != null && files.Count() > 0) {
                // Look for old DB's if found, delete them
                foreach (var file in files) {
                    // Each match is deleted with no per-file error handling, so a throw here
                    // escapes the page constructor.
                    DependencyService.Get<IFileSystem>().DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// Returns a new list, never null. Both callers read its Count and take items from it. A
        /// null input yields an empty list, which leads to no role being selected. Each role's
        /// Security.page is enumerated, and a role is kept when any of its page entries satisfies
        /// the access and product-name test, both compared ignoring case.
        /// </summary>
        private List<Role> GetRolesWithFMAccess(List<Role> allUserRoles) {
            if (allUserRoles == null) {
                return new List<Role>();
            }

            // Filters and retrieves only those roles which allow access to Facility Manager product...
            return allUserRoles
                .Where(r => r.Security.page
                .Any(pa => pa.access.Equals("none", StringComparison.OrdinalIgnoreCase)
                && (pa.ProductName.StartsWith("facility", StringComparison.OrdinalIgnoreCase) || pa.ProductName.StartsWith("facilities", StringComparison.OrdinalIgnoreCase))))
                .ToList();
        }
        #endregion
    }
}
