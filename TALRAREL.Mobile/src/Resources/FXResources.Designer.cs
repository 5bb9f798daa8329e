namespace TALRAREL.Mobile.Resources {
    using System.Reflection;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class FXResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FXResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TALRAREL.Mobile.Resources.FXResources", typeof(FXResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Alias {
            get {
                return ResourceManager.GetString("Alias", resourceCulture);
            }
        }
        
        public static string Cafe {
            get {
                return ResourceManager.GetString("Cafe", resourceCulture);
            }
        }
        
        public static string CredentialName {
            get {
                return ResourceManager.GetString("CredentialName", resourceCulture);
            }
        }
        
        public static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        public static string IsDefault {
            get {
                return ResourceManager.GetString("IsDefault", resourceCulture);
            }
        }
        
        public static string IsVoyagerAdvanced {
            get {
                return ResourceManager.GetString("IsVoyagerAdvanced", resourceCulture);
            }
        }
        
        public static string ManualSetup {
            get {
                return ResourceManager.GetString("ManualSetup", resourceCulture);
            }
        }
        
        public static string QRCode {
            get {
                return ResourceManager.GetString("QRCode", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string Server {
            get {
                return ResourceManager.GetString("Server", resourceCulture);
            }
        }
        
        public static string Settings_AddEditProfile_Title_Add {
            get {
                return ResourceManager.GetString("Settings_AddEditProfile_Title_Add", resourceCulture);
            }
        }
        
        public static string Settings_AddEditProfile_Title_Edit {
            get {
                return ResourceManager.GetString("Settings_AddEditProfile_Title_Edit", resourceCulture);
            }
        }
        
        public static string Settings_AddUserProfile_Cafe {
            get {
                return ResourceManager.GetString("Settings_AddUserProfile_Cafe", resourceCulture);
            }
        }
        
        public static string Settings_AddUserProfile_Manual {
            get {
                return ResourceManager.GetString("Settings_AddUserProfile_Manual", resourceCulture);
            }
        }
        
        public static string Settings_AddUserProfile_QRCode {
            get {
                return ResourceManager.GetString("Settings_AddUserProfile_QRCode", resourceCulture);
            }
        }
        
        public static string Settings_AddUserProfile_CaldanexOne {
            get {
                return ResourceManager.GetString("Settings_AddUserProfile_CaldanexOne", resourceCulture);
            }
        }
        
        public static string Settings_AuthenticationMode_Title {
            get {
                return ResourceManager.GetString("Settings_AuthenticationMode_Title", resourceCulture);
            }
        }
        
        public static string Settings_ImportedProfiles_Title {
            get {
                return ResourceManager.GetString("Settings_ImportedProfiles_Title", resourceCulture);
            }
        }
        
        public static string Settings_Profiles_Title {
            get {
                return ResourceManager.GetString("Settings_Profiles_Title", resourceCulture);
            }
        }
        
        public static string URL {
            get {
                return ResourceManager.GetString("URL", resourceCulture);
            }
        }
        
        public static string CaldanexOne {
            get {
                return ResourceManager.GetString("CaldanexOne", resourceCulture);
            }
        }
    }
}
