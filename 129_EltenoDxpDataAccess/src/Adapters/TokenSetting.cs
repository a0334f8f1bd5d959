using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A set of functions to construct token settings.
    /// </summary>
    [DataAccessApi]
    public static class TokenSetting
    {
        /// <summary>
        /// Only TokenSetting's own failure paths log through this logger; the Setting constructor
        /// throws without logging.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TokenSetting));
        /// <summary>
        /// Shared by every FormsLocalhostRedirectAddress call. Uri is immutable, so one instance
        /// can back many settings.
        /// </summary>
        private static readonly Uri FormsLocalhostRedirectAddressValue = new Uri("http://localhost/");

        /// <summary>
        /// These names are the lookup keys that TokenSettingsProvider.ComputeSettings groups
        /// settings by. Renaming one changes which settings it finds.
        /// </summary>
        internal const string ProtocolName = "Protocol";
        internal const string IssuerName = "Issuer";
        internal const string ScopeName = "Scope";
        internal const string AccessScopeName = "AccessScope";
        internal const string DataSourceName = "DataSource";
        internal const string UseResourceName = "UseResource";
        internal const string ResourceName = "Resource";
        internal const string ClientCredentialsName = "ClientCredentials";
        internal const string AuthorizationEndpointName = "AuthorizationEndpoint";
        internal const string TokenEndpointName = "TokenEndpoint";
        /// <summary>
        /// The string and Uri overloads of FormsRedirectAddress and FormsLocalhostRedirectAddress
        /// all share this name. Whichever comes first in the combined sequence wins.
        /// </summary>
        internal const string FormsRedirectAddressName = "FormsRedirectAddress";
        /// <summary>
        /// FormsRedirectPorts and FormsRedirectPort both produce this name, so a single port and a
        /// list of ports are interchangeable to the reader.
        /// </summary>
        internal const string FormsRedirectPortsName = "FormsRedirectPorts";

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="protocol">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the protocol.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="protocol"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<string> Protocol(string protocol, TokenSettingOrigin origin)
        {
            // The null checks on the value and the origin happen in the Setting constructor, which
            // every factory goes through.
            return new Setting<string>(ProtocolName, protocol, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="issuer">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the issuer.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="issuer"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> Issuer(Uri issuer, TokenSettingOrigin origin)
        {
            return new Setting<Uri>(IssuerName, issuer, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="scope">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the scope.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="scope"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<OAuth2Scope> Scope(OAuth2Scope scope, TokenSettingOrigin origin)
        {
            return new Setting<OAuth2Scope>(ScopeName, scope, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="scope">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the scope.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="scope"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<OAuth2Scope> AccessScope(OAuth2Scope scope, TokenSettingOrigin origin)
        {
            return new Setting<OAuth2Scope>(AccessScopeName, scope, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="dataSource">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the data source.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="dataSource"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<string> DataSource(string dataSource, TokenSettingOrigin origin)
        {
            return new Setting<string>(DataSourceName, dataSource, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="useResource">The value of the setting. A string representation of a <see cref="bool"/>, where <c>true</c> means use a resource, and <c>false</c> means do not use a resource.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the use resource flag.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="useResource"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<string> UseResource(string useResource, TokenSettingOrigin origin)
        {
            // The value is kept as a string. ComputeSettings later runs bool.Parse on it, so
            // anything but "true" or "false" (case-insensitive, trimmed) throws there rather than
            // here.
            return new Setting<string>(UseResourceName, useResource, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="resource">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the resource.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="resource"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<OAuth2Resource> Resource(OAuth2Resource resource, TokenSettingOrigin origin)
        {
            return new Setting<OAuth2Resource>(ResourceName, resource, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="credentials">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the client credentials.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="credentials"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<OAuth2ClientCredentials> ClientCredentials(OAuth2ClientCredentials credentials, TokenSettingOrigin origin)
        {
            return new Setting<OAuth2ClientCredentials>(ClientCredentialsName, credentials, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="clientId">The client ID.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the client credentials.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="clientSecret"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <exception cref="DataAdapterMethodErrorException">
        /// <paramref name="clientId"/> is missing. The error type will be <see cref="DataAdapterMethodErrorType.TokenError"/>.
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<OAuth2ClientCredentials> ClientCredentials(string clientId, string clientSecret, TokenSettingOrigin origin)
        {
            // An empty client ID is rejected here with a token error. A null or empty secret
            // passes this check and is left to OAuth2ClientCredentials and the Setting
            // constructor.
            if (string.IsNullOrEmpty(clientId))
            {
                Logger.Warn("Could not create client credentials setting due to that the client ID is empty.");
                throw DataAdapterMethodError
                    .CreateTokenError(Localization.Format(Resources.DataAdapterTokenError_MissingSettingFormat, "client ID"))
                    .Exception();
            }

            // Goes through the credentials overload so the name and the origin check stay in one
            // place.
            return ClientCredentials(new OAuth2ClientCredentials(clientId, clientSecret), origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="endpoint">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the authorization endpoint.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <exception cref="DataAdapterMethodErrorException">
        /// <paramref name="endpoint"/> is <see langword="null"/> or empty or an invalid URI. The error type
        /// will be <see cref="DataAdapterMethodErrorType.TokenError"/>.
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> AuthorizationEndpoint(string endpoint, TokenSettingOrigin origin)
        {
            Uri authorizationEndpoint;
            // Only absolute URIs are accepted. A relative value such as "/authorize" fails here
            // even though it is not empty.
            if (TryCreateAbsoluteUri(endpoint, out authorizationEndpoint) == false)
            {
                Logger.WarnFormat("Could not create authorization endpoint setting with value '{0}'.", endpoint);

                // Null or empty input reports a missing setting. Any other failure reports an
                // invalid one and echoes the raw value into the message.
                var error = string.IsNullOrEmpty(endpoint)
                    ? Localization.Format(Resources.DataAdapterTokenError_MissingSettingFormat, "authorization endpoint")
                    : Localization.Format(Resources.DataAdapterTokenError_InvalidSettingFormat, "authorization endpoint", endpoint);

                throw DataAdapterMethodError.CreateTokenError(error).Exception();
            }

            return new Setting<Uri>(AuthorizationEndpointName, authorizationEndpoint, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="endpoint">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the authorization endpoint.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="endpoint"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> AuthorizationEndpoint(Uri endpoint, TokenSettingOrigin origin)
        {
            // Unlike the string overload, this does not check that the Uri is absolute. A relative
            // Uri is stored as given.
            return new Setting<Uri>(AuthorizationEndpointName, endpoint, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="endpoint">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the token endpoint.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <exception cref="DataAdapterMethodErrorException">
        /// <paramref name="endpoint"/> is <see langword="null"/> or empty or an invalid URI. The error type
        /// will be <see cref="DataAdapterMethodErrorType.TokenError"/>.
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> TokenEndpoint(string endpoint, TokenSettingOrigin origin)
        {
            Uri tokenEndpoint;
            if (TryCreateAbsoluteUri(endpoint, out tokenEndpoint) == false)
            {
                // The value is concatenated into the format string itself. A brace in the endpoint
                // text becomes part of the format pattern.
                Logger.WarnFormat("Could not create token endpoint setting with value '" + endpoint + "'.");

                var error = string.IsNullOrEmpty(endpoint)
                    ? Localization.Format(Resources.DataAdapterTokenError_MissingSettingFormat, "token endpoint")
                    : Localization.Format(Resources.DataAdapterTokenError_InvalidSettingFormat, "token endpoint", endpoint);

                throw DataAdapterMethodError.CreateTokenError(error).Exception();
            }

            return new Setting<Uri>(TokenEndpointName, tokenEndpoint, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="endpoint">The value of the setting.</param>
        /// <param name="origin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the token endpoint.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="endpoint"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="origin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> TokenEndpoint(Uri endpoint, TokenSettingOrigin origin)
        {
            return new Setting<Uri>(TokenEndpointName, endpoint, origin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="address">The value of the setting.</param>
        /// <param name="tokenSettingOrigin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the redirect address.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="tokenSettingOrigin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <exception cref="DataAdapterMethodErrorException">
        /// <paramref name="address"/> is <see langword="null"/> or empty or an invalid URI. The error type
        /// will be <see cref="DataAdapterMethodErrorType.TokenError"/>.
        /// </exception>
        /// <remarks>
        /// This setting will have no effect if the adapter uses an authentication method that is not
        /// internally based on an OAuth 2 public client.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> FormsRedirectAddress(string address, TokenSettingOrigin tokenSettingOrigin)
        {
            Uri redirectAddress;
            // Same rules as the authorization endpoint: null or empty means missing, and anything
            // not absolute means invalid.
            if (TryCreateAbsoluteUri(address, out redirectAddress) == false)
            {
                Logger.WarnFormat("Could not create redirect address setting with value '{0}'.", address);

                var error = string.IsNullOrEmpty(address)
                    ? Localization.Format(Resources.DataAdapterTokenError_MissingSettingFormat, "public client redirect address")
                    : Localization.Format(Resources.DataAdapterTokenError_InvalidSettingFormat, "public client redirect address", address);

                throw DataAdapterMethodError.CreateTokenError(error).Exception();
            }

            return new Setting<Uri>(FormsRedirectAddressName, redirectAddress, tokenSettingOrigin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="address">The value of the setting.</param>
        /// <param name="tokenSettingOrigin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the redirect address.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="address"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="tokenSettingOrigin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <remarks>
        /// This setting will have no effect if the adapter uses an authentication method that is not
        /// internally based on an OAuth 2 public client.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> FormsRedirectAddress(Uri address, TokenSettingOrigin tokenSettingOrigin)
        {
            // No absolute-URI check here either, only the null check in Setting.
            return new Setting<Uri>(FormsRedirectAddressName, address, tokenSettingOrigin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="tokenSettingOrigin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the redirect address.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="tokenSettingOrigin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <remarks>
        /// This setting will have no effect if the adapter uses an authentication method that is not
        /// internally based on an OAuth 2 public client.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<Uri> FormsLocalhostRedirectAddress(TokenSettingOrigin tokenSettingOrigin)
        {
            return new Setting<Uri>(FormsRedirectAddressName, FormsLocalhostRedirectAddressValue, tokenSettingOrigin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="port">The value of the setting.</param>
        /// <param name="tokenSettingOrigin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the redirect port.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="port"/> is <see langword="null"/>.
        ///   </para>
        ///   <para>
        ///     -or-
        ///   </para>
        ///   <para>
        ///     <paramref name="tokenSettingOrigin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <remarks>
        /// This setting will have no effect if the adapter uses an authentication method that is not
        /// internally based on an OAuth 2 public client.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<IReadOnlyList<int>> FormsRedirectPorts(IEnumerable<int> port, TokenSettingOrigin tokenSettingOrigin)
        {
            // ToList materializes the sequence once, so later changes to the caller's collection
            // are not seen. A null sequence throws from ToList before Setting's own null check
            // runs. An empty sequence gives an empty list, which is not rejected.
            return new Setting<IReadOnlyList<int>>(FormsRedirectPortsName, port.ToList(), tokenSettingOrigin);
        }

        /// <summary>
        /// Constructs a setting with the specified name and value.
        /// </summary>
        /// <param name="port">The value of the setting.</param>
        /// <param name="tokenSettingOrigin">The origin of the setting.</param>
        /// <returns>A setting that corresponds to the redirect port.</returns>
        /// <exception cref="ArgumentNullException">
        ///   <para>
        ///     <paramref name="tokenSettingOrigin"/> is <see langword="null"/>.
        ///   </para>
        /// </exception>
        /// <remarks>
        /// This setting will have no effect if the adapter uses an authentication method that is not
        /// internally based on an OAuth 2 public client.
        /// </remarks>
        /// <threadsafety static="true" instance="false"/>
        public static ITokenSetting<IReadOnlyList<int>> FormsRedirectPort(int port, TokenSettingOrigin tokenSettingOrigin)
        {
            // A single port is wrapped in a one-element list, so readers only ever handle the list
            // form.
            return new Setting<IReadOnlyList<int>>(FormsRedirectPortsName, new List<int> { port }, tokenSettingOrigin);
        }

        /// <summary>
        /// An explicit cast, so a setting whose value is not a T throws InvalidCastException.
        /// ComputeSettings relies on each name always being paired with the matching type.
        /// </summary>
        internal static T UnboxValue<T>(this ITokenSetting<object> setting)
        {
            Robustness.ValidateArgumentNotNull(nameof(setting), setting);
            return (T)setting.Value;
        }

        private static bool TryCreateAbsoluteUri(string settingValue, out Uri uri)
        {
            // Null and empty input are short-circuited so callers can tell "missing" from
            // "invalid" by checking the input string again.
            if (string.IsNullOrEmpty(settingValue))
            {
                uri = null;
                return false;
            }

            return Uri.TryCreate(settingValue, UriKind.Absolute, out uri);
        }

        /// <summary>
        /// Immutable after construction. Its covariant use as ITokenSetting&lt;object&gt; in
        /// ComputeSettings depends on ITokenSetting declaring T as out, and only reference-type T
        /// converts that way.
        /// </summary>
        private sealed class Setting<T> : ITokenSetting<T>
        {
            public Setting(string name, T value, TokenSettingOrigin origin)
            {
                Robustness.ValidateArgumentNotNull(nameof(name), name);
                // For a value-type T this check never fails, since a boxed value is never null.
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                Robustness.ValidateArgumentNotNull(nameof(origin), origin);

                Name = name;
                Value = value;
                Origin = origin;
            }

            public string Name { get; }

            public T Value { get; }

            public TokenSettingOrigin Origin { get; }
        }
    }
}
