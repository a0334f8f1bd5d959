using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Loader
{
    /// <summary>
    /// Valid keys to use in the argument dictionary to the
    /// Elteno.Dxp.Application.LoaderExtension methods.
    /// </summary>
    [DoNotUseOutsideAssembly]
    static class LoaderStateKeys
    {
        /// <summary>
        /// <para>
        /// The value of this key should be an <c>IEnumerable&lt;ApplicationModule&gt;</c>
        /// containing modules that have been probed for.
        /// </para>
        ///
        /// <para>
        /// This is used by LoaderExtension methods to resolve assemblies, and by the core
        /// framework later on for initialization.
        /// </para>
        ///
        /// <para>
        /// All methods that read this state can expect that all the requested modules are in it,
        /// without having to deal with a missing states case.
        /// </para>
        /// </summary>
        internal const string ProbedModules = nameof(ProbedModules);

        /// <summary>
        /// <para>
        /// The value of this key should be a <c>IEnumerable&lt;ApplicationModuleDescription&gt;</c>.
        /// </para>
        ///
        /// <para>
        /// This module is either specified by the caller explicitly, or if none have been
        /// specified, it's calculated from the specified client version, and the defaults for
        /// the application loader.
        /// </para>
        ///
        /// <para>
        /// This is used by LoaderExtension methods to resolve assemblies, and by the corefx framework later on for initialization.
        /// </para>
        /// </summary>
        internal const string SpecifiedModules = nameof(SpecifiedModules);

        /// <summary>
        /// The value is a <c>string</c>. It contains a path to a directory where
        /// probed module definitions can be cached.
        /// </summary>
        internal const string ProbedModulesCachePath = nameof(ProbedModulesCachePath);

        /// <summary>
        /// The value is a <c>bool</c>. It indicates that the module probing step should not
        /// make any network calls.
        /// </summary>
        internal const string WorkOffline = nameof(WorkOffline);

        /// <summary>
        /// The value is a <c>string</c>. It contains an absolute path to a directory where
        /// the platform can store application settings.
        /// </summary>
        internal const string ApplicationSettingsDirectory = nameof(ApplicationSettingsDirectory);

        /// <summary>
        /// The value is a <c>string</c>. It contains the username to use when performing
        /// username and password authentication against a web service.
        /// </summary>
        /// <remarks>
        /// This is optional to specify, as the authentication interface should ask for
        /// the username if not specified.
        /// </remarks>
        internal const string AuthenticationUsername = nameof(AuthenticationUsername);

        /// <summary>
        /// The value is a <c>char[]</c>. It contains the password to use when performing
        /// username and password authentication against a web service.
        /// </summary>
        /// <remarks>
        /// This is optional to specify, as the authentication interface should ask for
        /// the password if not specified. It also works just fine to mix the approach of
        /// username specified together with an interactive query for the password.
        /// </remarks>
        internal const string AuthenticationPassword = nameof(AuthenticationPassword);

        /// <summary>
        /// The value is a <c>string</c>. It contains a authorization token to be used when
        /// accessing REST services.
        /// </summary>
        internal const string AuthenticationOAuth2AuthorizationToken = nameof(AuthenticationOAuth2AuthorizationToken);

        /// <summary>
        /// The value is a <c>string</c>. It contains a refresh token to be used when making
        /// access token requests with the authorization server.
        /// </summary>
        internal const string AuthenticationOAuth2RefreshToken = nameof(AuthenticationOAuth2RefreshToken);

        /// <summary>
        /// The value is a <c>string</c>. It contains a scope to to access client resources.
        /// </summary>
        internal const string AuthenticationOAuth2Scope = nameof(AuthenticationOAuth2Scope);

        /// <summary>
        /// The value is a <see cref="Boolean"/>. It indicates whether or not Windows integrated
        /// authentication with the Windows default security credentials should be used when
        /// performing HTTP requests towards a web service. If not set, it defaults to <c>false</c>.
        /// This requires a platform that is domain joined using Kerberos as authentication
        /// protocol.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This cannot be specified together with an authentication username and password.
        /// </para>
        /// </remarks>
        internal const string AuthenticationUseWindowsDefaultCredentials = nameof(AuthenticationUseWindowsDefaultCredentials);

        /// <summary>
        /// The value is a <c>string</c>. It contains the certificate thumbprint to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// </summary>
        internal const string AuthenticationClientCertificateThumbPrint = nameof(AuthenticationClientCertificateThumbPrint);

        /// <summary>
        /// The value is a <c>string</c>. It contains the store location to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// </summary>
        internal const string AuthenticationClientCertificateStoreLocation = nameof(AuthenticationClientCertificateStoreLocation);

        /// <summary>
        /// The value is a <c>string</c>. It contains the physical store name to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// </summary>
        internal const string AuthenticationClientCertificateStoreName = nameof(AuthenticationClientCertificateStoreName);

        /// <summary>
        /// The value is a <c>string</c>. It contains the certificate thumbprint to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// Specifically for two factor authentication.
        /// </summary>
        internal const string TwoFactorAuthenticationClientCertificateThumbPrint = nameof(TwoFactorAuthenticationClientCertificateThumbPrint);

        /// <summary>
        /// The value is a <c>string</c>. It contains the store location to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// Specifically for two factor authentication.
        /// </summary>
        internal const string TwoFactorAuthenticationClientCertificateStoreLocation = nameof(TwoFactorAuthenticationClientCertificateStoreLocation);

        /// <summary>
        /// The value is a <c>string</c>. It contains the physical store name to use when loading
        /// the client certificate used for connecting to services using certificate authentication.
        /// Specifically for two factor authentication.
        /// </summary>
        internal const string TwoFactorAuthenticationClientCertificateStoreName = nameof(TwoFactorAuthenticationClientCertificateStoreName);

        /// <summary>
        /// The value is an <c>IEnumerable&lt;SslPolicyErrors&gt;</c>. It contains a
        /// collection of zero or more SSL policy error types that the caller wants to
        /// have enumerated as allowed. All other certificate policy failure conditions
        /// should be treated as unbreakable and will cause a failure to initialize if
        /// encountered.
        /// </summary>
        internal const string AllowedCertificateWarnings = nameof(AllowedCertificateWarnings);

        /// <summary>
        /// The value is a <c>bool</c> indicating whether applications can assume they
        /// have a fresh AppDomain (and to not reconfigure it, e.g. endorse additional
        /// certificates.)
        /// </summary>
        internal const string HasAppDomainBeenReconfigured = nameof(HasAppDomainBeenReconfigured);

        /// <summary>
        /// The value is a <c>bool</c>. Set to true if running in a serverless configuration.
        /// </summary>
        internal const string Serverless = nameof(Serverless);

        /// <summary>
        /// The value is <c>string</c>. Name of the folder where the product with its settings is stored (inside Application Data)
        /// </summary>
        internal const string ProductFolderName = nameof(ProductFolderName);

        /// <summary>
        /// The value is <c>string</c>. Full Path to ".exe" that will be used to restart the application.
        /// Note that the defaultpath is Process.GetCurrentProcess().MainModule.FileName, However in .Net 5.0 mode
        /// this has to be changed to get full path to ".exe.config"
        /// <para>
        /// Currently its only used from ResetUserSettingsOnRestart API
        /// </para>
        /// </summary>
        internal const string PathToDxpExeWithConfig = nameof(PathToDxpExeWithConfig);

        /// <summary>
        /// The value is <c>string</c>. Path to ".config" file that will be used to carry the login information to new session when Application restarts.
        /// </summary>
        internal const string LoginInformationPathAfterRestart = nameof(LoginInformationPathAfterRestart);

        /// <summary>
        /// The value is <c>bool</c>. Indicating if previous session was run in NoServerMode.
        /// </summary>
        internal const string PreviousSessionWasNoServer = nameof(PreviousSessionWasNoServer);

        /// <summary>
        /// The value is <c>string</c>. Indicating the module id that should be used when checking for a co-branding assembly for serverless mode.
        /// </summary>
        internal const string CobrandingForServerlessModuleId = nameof(CobrandingForServerlessModuleId);

        /// <summary>
        /// A <c>bool</c> value indicating that the Application launched should be allowed to run in serverless mode.
        /// </summary>
        internal const string ServerlessAllowed = nameof(ServerlessAllowed);

        /// <summary>
        /// Returns defaultValue only when the key is absent; a present value of the wrong type
        /// still throws InvalidCastException.
        /// </summary>
        internal static T TryGetValue<T>(Dictionary<string, object> state, string key, T defaultValue)
        {
            object res;
            if (!state.TryGetValue(key, out res))
            {
                return defaultValue;
            }
            // A stored null cast to a non-nullable value type throws NullReferenceException rather
            // than returning the default.
            return (T)res;
        }

        /// <summary>
        /// For keys the caller requires; the exception lists present keys to help spot a misspelled
        /// or missing key.
        /// </summary>
        internal static T GetValue<T>(Dictionary<string, object> state, string key)
        {
            object res;
            if (!state.TryGetValue(key, out res))
            {
                // Only key names are listed, so values such as passwords or tokens never reach the
                // message.
                var availableKeys = string.Join(", ", state.Select(kvp => kvp.Key));
                throw new KeyNotFoundException("The key '" + key + "' was not found in the state dictionary: " + availableKeys);
            }
            return (T)res;
        }
    }
}
