using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Represents constants describing how a user should be authenticated by a client.
    /// </summary>
    [Serializable]
    [PersistenceVersion(68, 0)]
    internal class LoginInfo : ISerializable, IEqualityComparer<LoginInfo>, IEquatable<LoginInfo>
    {
        private const string IdentitySerializationName = "identity";
        private const string IdentityExSerializationName = "identityEx";
        private const string ServerInformationSerializationName = "serverInformation";
        private const string UserAllowedRememberDeploymentAreaSerializationName = "userAllowedRememberDeploymentArea";
        private const string AreaSerializationName = "area";
        private const string UserAllowsRememberMeSerializationName = "userAllowsRememberMe";
        private const string ModulesSpecifiedByServerSerializationName = "ModulesSpecifiedByServer";
        private const string DisplayNameSerializationName = "DisplayName";
        private const string UserLicenseDisplayNameSerializationName = "UserLicenseDisplayName";
        private const string UserLicenseNameSerializationName = "UserLicenseName";
        
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LoginInfo));

        /// <summary>
        /// Predefined login info for serverless mode.
        /// </summary>
        public static LoginInfo ServerlessLoginInfo { get; private set; } = new LoginInfo { displayName = Properties.Resources.ServerlessLoginInfoDisplayName, IsInaccessible = true, Server = ServerInformation.ServerlessServer };

        /// <summary>
        /// Null means "use the default": the server display name, or failing that its URI. The
        /// DisplayName getter resolves it.
        /// </summary>
        private string displayName;
        /// <summary>
        /// This is reset at the start of each manifest download, so it only holds the error from
        /// the latest attempt.
        /// </summary>
        private Exception manifestDownloadException;

        private LoginInfo()
        {
        }

        /// <summary>
        /// The manifest is downloaded first because the DisplayName setter compares against Server,
        /// and Server is set by that download. The download can throw, and then the constructor
        /// fails.
        /// </summary>
        private LoginInfo(Uri serverUri, string displayName = null, string area = null, EltenoIdentity identity = null)
        {
            // Create new server information
            this.UpdateWithNewServerAndDownloadManifest(serverUri);

            // Initialize new instance
            this.Area = area;
            // This goes through the setter, so a name equal to the server default, ignoring case,
            // is stored as null.
            this.DisplayName = displayName;
            this.Identity = identity;
        }

        private LoginInfo(LoginInfo other)
        {
            Robustness.ValidateArgumentNotNull(nameof(other), other);

            // The ServerInformation instance is shared with the original, not copied. Changes to
            // one therefore show in both.
            this.Server = other.Server;
            this.ClientCertificateIdentityForTwoFactorAuthentication = other.ClientCertificateIdentityForTwoFactorAuthentication;
            this.Area = other.Area;
            this.Identity = other.Identity;
            this.UserAllowsRememberMe = other.UserAllowsRememberMe;
            this.UserAllowedRememberDeploymentArea = other.UserAllowedRememberDeploymentArea;
            this.IsInaccessible = other.IsInaccessible;
            this.ModulesSpecifiedByServer = other.ModulesSpecifiedByServer;
            // DisplayName returns the resolved name, so the setter can only store it again when it
            // differs from the default. A default name stays null.
            this.DisplayName = other.DisplayName;
        }

        private LoginInfo(SerializationInfo info, StreamingContext context)
        {
            // Fields added in later persistence versions are only read when the saved version is
            // at least the one that introduced them. Older data gets null for those fields.
            PersistenceVersionAttribute loginInfoVersion = context.GetPersistedVersion(info, typeof(LoginInfo));

            this.UserAllowsRememberMe = info.GetBoolean(UserAllowsRememberMeSerializationName);
            this.Area = info.GetString(AreaSerializationName);
            this.UserAllowedRememberDeploymentArea = info.GetBoolean(UserAllowedRememberDeploymentAreaSerializationName);
            this.Server = info.GetValue<ServerInformation>(ServerInformationSerializationName);
            this.Identity = TryGetSerializedValueOrNull<EltenoIdentity>(info, IdentitySerializationName);
            // A bad or unreadable identity gives null here instead of failing the whole login, so
            // the saved server still loads.
            this.ClientCertificateIdentityForTwoFactorAuthentication = TryGetSerializedValueOrNull<ClientCertificateIdentity>(info, IdentityExSerializationName);

            // UGLY-SPECIAL-CASE: In pre-5.0, it was possible to login with no identity. Translate them to homeless windows identity.
            if (this.Identity != null && loginInfoVersion.IsLessThan(40, 0) && this.Server.Authentication == AuthenticationScheme.IntegratedWindowsAuthentication)
            {
                // The name and password from the old serializable identity are carried over into
                // the Windows integrated identity.
                if (this.Identity is SerializableIdentity s)        // If using SerializableCredentials (a Windows Domain user)
                {
                    LoginInfo.Log.Debug("Upgraded custom Windows identity to new format.");
                    this.Identity = new WindowsIntegratedIdentity(s.Name, s.Password);
                }
                else
                {
                    LoginInfo.Log.Debug("Upgraded default Windows identity to new format.");
                    this.Identity = new WindowsIntegratedIdentity();
                }
            }

            this.ModulesSpecifiedByServer = info.GetValue<ModuleInfoCollection>(ModulesSpecifiedByServerSerializationName);
            // Before version 39 no display name was saved, so the server default is used.
            this.DisplayName = loginInfoVersion.IsLessThan(39, 0) ? null : info.GetValue<string>(DisplayNameSerializationName);
            this.UserLicenseDisplayName = loginInfoVersion.IsLessThan(41, 0) ? null : info.GetValue<string>(UserLicenseDisplayNameSerializationName);
            // The version check here must match the PersistenceVersion on the class. A new field
            // needs the attribute raised and a check like this one.
            this.UserLicenseName = loginInfoVersion.IsLessThan(68, 0) ? null : info.GetValue<string>(UserLicenseNameSerializationName);

            if (TraceLogger.IsTraceEnabled(Log))
            {
                TraceLogger.Trace(Log, "DeSerialized: " + this.GetLoggingString());
            }
        }

        /// <summary>
        /// Gets or sets whether the deployment area is remembered for the user.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Illogical in context")]
        public bool UserAllowedRememberDeploymentArea { get; set; }

        /// <summary>
        /// The server information from server login.
        /// </summary>
        public ServerInformation Server { get; private set; }

        /// <summary>
        /// Return the connection client certificate for two-factor authentication.
        /// </summary>
        public ClientCertificateIdentity ClientCertificateIdentityForTwoFactorAuthentication { get; set; }

        /// <summary>
        /// Information about available modules on server.
        /// </summary>
        public ModuleInfoCollection ModulesSpecifiedByServer { get; set; }

        /// <summary>
        /// Is true if the server is not available.
        /// </summary>
        [field: NonSerialized]
        public bool IsInaccessible { get; private set; }

        /// <summary>
        /// Is true if the username and password is allowed to be stored locally (if the server supports it).
        /// </summary>
        public bool UserAllowsRememberMe { get; set; }

        /// <summary>
        /// Returns true if credentials can be remembered by the client.
        /// </summary>
        public bool HasCredentials => this.UserAllowsRememberMe && this.Identity != null && this.Server.IsRememberMeAllowed;

        /// <summary>
        /// Gets or sets the Deployment area.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "This is the way it is in this version")]
        public string Area { get; set; }

        /// <summary>
        /// Gets the absolute address of this login's deployment area folder on the server, ending
        /// in a slash, so a package's relative path can be appended.
        /// </summary>
        public Uri UpdateLocation => new Uri(Server.Uri, "/elteno/deployment/" + Uri.EscapeDataString(string.IsNullOrEmpty(Area) ? "Production" : Area) + "/");

        /// <summary>
        /// Gets the relative updates url for this login info.
        /// </summary>
        /// <param name="fileName">FileName.</param>
        /// <returns>Relative update uri.</returns>
        public Uri GetRelativeUpdateUri(string fileName)
        {
            return ServerInformation.GetRelativeUpdateFilePath(this.Area, fileName);
        }

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        public EltenoIdentity Identity { get; set; }

        /// <summary>
        /// The display name for the user license
        /// </summary>
        public string UserLicenseDisplayName { get; set; }

        /// <summary>
        /// The license name for the user license
        /// </summary>
        public string UserLicenseName { get; set; }

        /// <summary>
        /// Gets or sets the DisplayName.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "This is the way it is in this version")]
        public string DisplayName
        {
            // The order is: local override, then server display name, then server URI. This needs
            // Server to be set.
            get { return this.displayName ?? this.Server.DisplayName ?? this.Server.Uri.ToString();  }
            set
            {
                // The check ignores case. If the value equals the default, nothing is stored, so
                // the name follows the server when the server renames itself.
                if (String.IsNullOrEmpty(value) || String.Equals(value, this.Server.DisplayName ?? this.Server.Uri.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.displayName = null;        // Null if precisely the same as the default value
                    return;
                }

                // The trimmed value is stored, but the default comparison above is made on the
                // untrimmed value.
                this.displayName = value.Trim();
            }
        }

        /// <summary>
        /// This returns only the user's override, or null. It does not fall back to the default the
        /// way DisplayName does.
        /// </summary>
        public string GetLocalDisplayName()
        {
            return this.displayName;
        }

        /// <summary>
        /// This will return any error that occurred during manifest download, or null if none.
        /// </summary>
        public string ManifestDownloadError => this.manifestDownloadException?.GetUserMessageOrMessage();

        /// <summary>
        /// This will return any exception that occurred during manifest download, or null if none.
        /// </summary>
        public Exception ManifestDownloadException { get { return this.manifestDownloadException; } }

        /// <summary>
        /// This can throw from the manifest download. TryCreateAndDownloadManifest is the version
        /// that does not throw.
        /// </summary>
        public static LoginInfo CreateAndDownloadManifest(Uri serverUri, string displayName = null, string area = null)
        {
            return new LoginInfo(serverUri, displayName, area);
        }

        public static bool TryCreateAndDownloadManifest(out LoginInfo loginInfo, Uri serverUri, string displayName = null, string area = null)
        {
            try
            {
                loginInfo = CreateAndDownloadManifest(serverUri, displayName, area);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn($"Could not create server and download manifest for url {serverUri}: {ex}");
                loginInfo = null;
                return false;
            }
        }

        /// <summary>
        /// Clone a login info without downloading the manifest and reading the server information.  Using cloned login info where identified by its server information can result in illegal state for the login info instance.
        /// </summary>
        /// <param name="other">Login info to clone, must not be null.</param>
        /// <returns>A new instance with the same information, sharing the server information of the original.</returns>
        public static LoginInfo CloneWithoutDownloadingManifest(LoginInfo other)
        {
            Robustness.ValidateArgumentNotNull(nameof(other), other);
            return new LoginInfo(other);
        }

        public static int Compare(LoginInfo x, LoginInfo y)
        {
            // The serverless entry always sorts first. If both are serverless, x is still ranked
            // first and the result is never 0.
            if (x.Equals(ServerlessLoginInfo))
            {
                return -1;
            }

            if (y.Equals(ServerlessLoginInfo))
            {
                return 1;
            }

            // The rest sort by their display text, which includes the area when it is remembered,
            // ignoring case.
            return string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public void TryValidateAgainstServer()
        {
            Log.Debug($"Validate against server {this.Server}.");

            // Without a network, the download is not tried. The connect failure is recorded so
            // ManifestDownloadError has text to show.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                this.IsInaccessible = true;
                this.manifestDownloadException = new EltenoHttpClientException("No network connection.", WebExceptionStatus.ConnectFailure, this.Server.Uri, null, null);
                return;
            }

            try
            {
                // A failure is swallowed after logging. The caller reads IsInaccessible and
                // ManifestDownloadException instead of catching anything.
                this.UpdateWithNewServerAndDownloadManifest(this.Server.Uri);
                this.IsInaccessible = false;
            }
            catch (Exception ex)
            {
                LoginInfo.Log.Info("Could not download manifest.", ex);
                this.IsInaccessible = true;
            }
        }

        public void UpdateWithNewServerAndDownloadManifest(Uri serverUri)
        {
            try
            {
                // This is cleared before validation, so a null URI is recorded as this attempt's
                // error and not as an older one.
                this.manifestDownloadException = null;
                Robustness.ValidateArgumentNotNull(nameof(serverUri), serverUri);

                // If we have a client certificate, set it to use for this server
                X509Certificate2 certificate = this.ClientCertificateIdentityForTwoFactorAuthentication?.ClientCertificate;
                if (certificate != null)
                {
                    // The saved certificate is registered for the URI before the manifest request,
                    // so the request can present it instead of prompting.
                    EltenoHttpClient.Instance.Settings.SetClientCertificate(serverUri, certificate);
                }

                // The old server is kept so its OAuth2 client registration can carry over when the
                // new server uses the same OAuth2 server.
                ServerInformation oldServer = this.Server;

                // Create the new server, clear the manifest reader so when trying to change url from an existing server it will be recreated
                ManifestReader mfReader = ManifestReader.GetReader(serverUri, EltenoHttpClient.ExecuteEltenoManifestRequestWithPromptForClientCertificate, null, true);

                this.Server = mfReader.ServerInformation;
                this.Server.CopyOAuth2ClientRegistrationFromServerIfTheSameOAuth2Server(oldServer);

                // Copy certificate from client agent to login info
                if (EltenoHttpClient.Instance.Settings.TryGetClientCertificate(serverUri, out certificate))
                {
                    // A certificate picked during the prompt in the manifest request is copied
                    // back here, so it is saved along with the login.
                    this.ClientCertificateIdentityForTwoFactorAuthentication = new ClientCertificateIdentity(certificate);
                }
            }
            catch (Exception ex)
            {
                this.manifestDownloadException = ex;
                throw;
            }
        }

        public void ClearManifestReader()
        {
            ManifestReader.ClearReader(this.Server.Uri);
            // Logging out drops the certificate registered for this URI, so the next manifest
            // download can prompt for a certificate again.
            EltenoHttpClient.Instance.Settings.RemoveClientCertificate(this.Server.Uri);
        }

        public override string ToString()
        {
            // The area is only shown when it is remembered. For example, "Prod" with area "eu"
            // gives "Prod (eu)".
            return this.DisplayName + (this.UserAllowedRememberDeploymentArea ? " (" + this.Area + ")" : string.Empty);
        }

        /// <summary>
        /// Returns a string with information about this LoginInfo that is useful for logging/debugging.
        /// </summary>
        public string GetLoggingString()
        {
            return Localization.FormatInvariant("'{0}' [{1} {2}], UserAllowsRememberMe: {3}, IsInaccessible: {4}, Identity: {5} ({6}) - {7}", this.Server,
                this.DisplayName, (this.UserAllowedRememberDeploymentArea ? " (" + this.Area + ")" : string.Empty), this.UserAllowsRememberMe, this.IsInaccessible, this.Identity,
                this.ClientCertificateIdentityForTwoFactorAuthentication,
                this.UserLicenseDisplayName);
        }

        /// <summary>
        /// Authenticate with this login info, this also updates this login info with license information for the server.
        /// </summary>
        /// <returns>Elteno principal result from authentication.</returns>
        public EltenoPrincipal Login()
        {
            // The authenticator is created once and attached to the shared server information, so
            // clones that share the server reuse it.
            Authenticator authenticator = this.Server.Authenticator;
            if (authenticator == null)
            {
                authenticator = this.GetAuthenticator();
                this.Server.InitializeAuthenticator(authenticator, addToManifestReader: true);
            }

            EltenoPrincipal principal = authenticator.Authenticate(this.Identity);
            // The licence details are taken from the authentication result, so they are saved
            // along with the login.
            this.UserLicenseDisplayName = principal.UserLicenseDisplayName;
            this.UserLicenseName = principal.UserLicenseName;

            return principal;
        }

        /// <summary>
        /// Tries to logout the user for this login info on the server.
        /// </summary>
        /// <param name="keepRefreshToken">If true it muss not send an logout message to the ID-Provider what means that the RefreshToken do not be invalidated. The default value is false.</param>
        public void TryLogout(bool keepRefreshToken = false)
        {
            // If no login ever built an authenticator, there is nothing to log out and the
            // manifest and certificate state stay as they are.
            Authenticator authenticator = this.Server.Authenticator;
            if (authenticator == null)
            {
                Log.Debug("Cannot logout user from server since authenticator is null: " + this.GetLoggingString());
                return;
            }

            authenticator.TryLogout(this.Identity, keepRefreshToken);
            this.ClearManifestReader();
            this.ClientCertificateIdentityForTwoFactorAuthentication = null;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(this, obj as LoginInfo);
        }

        public override int GetHashCode()
        {
            // This hashes the URI and area only. Equality also checks the remember-area flag,
            // which is fine because equal objects still hash the same.
            int result = this.Server.Uri.GetHashCode();

            int? temp = this.Area?.GetHashCodeOrdinal();
            // A null area makes the sum null, so the hash becomes 0 instead of the URI hash. The
            // area hash must also ignore case for this to fit Equals, which compares areas
            // ignoring case.
            return (result + temp).GetValueOrDefault();
        }

        /// <summary>
        /// Compare two login infos.
        /// </summary>
        /// <param name="x">First login info to compare.</param>
        /// <param name="y">Second login info to compare.</param>
        /// <returns>True if both have the same server uri, area and remember area setting.</returns>
        public bool Equals(LoginInfo x, LoginInfo y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Two logins are equal when they have the same URI, the same area ignoring case, and
            // the same remember-area flag. Identity and display name are not compared.
            return (x.Server.Uri.Equals(y.Server.Uri)) &&
                     (string.Equals(x.Area, y.Area, StringComparison.OrdinalIgnoreCase)) &&
                        (x.UserAllowedRememberDeploymentArea == y.UserAllowedRememberDeploymentArea);
        }

        /// <summary>
        /// Get the hash code for this instance.
        /// </summary>
        /// <param name="obj">Instance to calculate hash code from.</param>
        /// <returns>Hash value for instance, ie hash code of instance.</returns>
        public int GetHashCode(LoginInfo obj)
        {
            return obj.GetHashCode();
        }

        public bool Equals(LoginInfo other)
        {
            return this.Equals(this, other);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (TraceLogger.IsTraceEnabled(Log))
            {
                TraceLogger.Trace(Log, "Serializing: " + this.GetLoggingString());
            }

            info.AddValue(ServerInformationSerializationName, this.Server);
            info.AddValue(UserAllowsRememberMeSerializationName, this.UserAllowsRememberMe);
            info.AddValue(AreaSerializationName, this.Area);
            info.AddValue(UserAllowedRememberDeploymentAreaSerializationName, this.UserAllowedRememberDeploymentArea);
            // Credentials are written only when the server allows remember-me and the user has
            // chosen it. Otherwise the identity keys are missing and read back as null.
            if (this.Server.IsRememberMeAllowed && this.UserAllowsRememberMe)
            {
                info.AddValue(IdentitySerializationName, this.Identity);
                if (this.ClientCertificateIdentityForTwoFactorAuthentication != null)
                {
                    info.AddValue(IdentityExSerializationName, this.ClientCertificateIdentityForTwoFactorAuthentication);
                }
            }

            info.AddValue(ModulesSpecifiedByServerSerializationName, this.ModulesSpecifiedByServer, typeof(ModuleInfoCollection));
            // Only the local override is saved, so a default name keeps following the server after
            // a restore.
            info.AddValue(DisplayNameSerializationName, this.displayName);
            info.AddValue(UserLicenseDisplayNameSerializationName, this.UserLicenseDisplayName);
            info.AddValue(UserLicenseNameSerializationName, this.UserLicenseName);
        }

        private Authenticator GetAuthenticator()
        {
            switch (this.Server.Authentication)
            {
                case AuthenticationScheme.IntegratedWindowsAuthentication:
                    return new WindowsIntegratedAuthenticator(this.Server);
                case AuthenticationScheme.EltenoOAuth2:
                case AuthenticationScheme.EltenoTscOAuth2:
                case AuthenticationScheme.EltenoOAuth2Password:
                    return new EltenoOAuth2Authenticator(this.Server);
                case AuthenticationScheme.Basic:
                    return new BasicAuthenticator(this.Server);
                case AuthenticationScheme.ClientCertificate:
                    return new ClientCertificateAuthenticator(this.Server);
                default:
                    // Any scheme not listed is rejected, so a new scheme needs a case added here.
                    throw new InvalidOperationException($"The authenticator {this.Server.Authentication} cannot be used with the client.");
            }
        }

        // Reading a serialized value can throw, so failures are logged and null is returned
        private T TryGetSerializedValueOrNull<T>(SerializationInfo info, string name) where T : class
        {
            try
            {
                // A missing key gives null. A value that fails to read, for example an unknown
                // type, throws and is handled below.
                return info.GetValueOrDefault<T>(name, default(T));
            }
            catch (Exception ex)
            {
                // The raw value is read back as UnknownObject only to log it. The failure still
                // leads to null.
                Log.Error(string.Format("Could not serialize '{0}' in saved server information '{1}'. The saved information might have been created with a future version.\nValues:{2}", name, this, info.GetValue<UnknownObject>(name)), ex);
            }

            return default(T);
        }
    }
}
