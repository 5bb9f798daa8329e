using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Utils;
using System.ComponentModel;

namespace TALRAREL.Mobile.Models
{
    /// <summary>
    /// Connection profile.
    /// </summary>
    public class ConnectionProfile : talrarelBaseModel
    {
        /// <summary>
        /// Get or sets the authentication method.
        /// </summary>
        /// <value>The authentication.</value>
        public AuthenticationMethods AuthenticationMethod { get; set; }

        /// <summary>
        /// Gets or sets the company code.
        /// </summary>
        /// <value>The company code.</value>
        public string CompanyCode { get; set; }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the database server.
        /// </summary>
        /// <value>The database server.</value>
        public string DatabaseServer { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Is advanced security.
        /// </summary>
        /// <value><c>true</c> if this instance is advanced security; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool IsAdvancedSecurity { get; set; }

        /// <summary>
        /// Gets or sets the name of the credential.
        /// </summary>
        /// <value>The name of the credential.</value>
        public string CredentialName { get; set; }

        /// <summary>
        /// Gets or sets the web share.
        /// </summary>
        /// <value>The web share.</value>
        public string WebShare { get; set; }

        /// <summary>
        /// Gets or sets the type of the web share.
        /// </summary>
        /// <value>The type of the web share.</value>
        public WebshareTypes WebShareType { get; set; }

        /// <summary>
        /// Is default.
        /// </summary>
        /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Is caldanex one.
        /// </summary>
        /// <value><c>true</c> if this instance is caldanex one; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool IsCaldanexOne { get; set; }

        /// <summary>
        /// Login type service or standard.
        /// </summary>
        /// <value>The login type.</value>
        public string LoginType { get; set; }


    }
}
