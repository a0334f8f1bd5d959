using System;
using System.Linq;
using Newtonsoft.Json;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
    /// <summary>
    /// Preferences relating to OAuth 2 identity providers.
    /// </summary>
    internal sealed class OAuth2IdentityProviderInfo
    {
        /// <summary>
        /// Constructs an instance, to be used by the Json.net serializer.
        /// </summary>
        [JsonConstructor]
        private OAuth2IdentityProviderInfo(string type, string issuer, string displayName, OAuth2IdentityProviderMetadataInfo metadata, string confidentialClient,
            OAuth2PublicClientInfo publicClient, string defaultScope, string useResource, string resourceServers)
            : this(ParseEnumArgument(type, nameof(type), OAuth2IdentityProviderType.TibcoCloud),
                   ParseIssuerArgument(issuer),
                   displayName,
                   metadata,
                   ParseEnumArgument(confidentialClient, nameof(confidentialClient), ConfidentialClientMode.UseEltenoServer),
                   publicClient, defaultScope, bool.Parse(useResource ?? "false"), resourceServers)
        {
        }

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        public OAuth2IdentityProviderInfo(OAuth2IdentityProviderType type, Uri issuer, string displayName, OAuth2IdentityProviderMetadataInfo metadata, ConfidentialClientMode confidentialClient,
            OAuth2PublicClientInfo publicClient, string defaultScope, bool useResource, string resourceServers)
        {
            // This constructor assumes issuer is not null, because the display name fallback below
            // reads issuer.OriginalString.
            this.Type = type;
            this.ConfidentialClient = confidentialClient;
            this.PublicClient = publicClient;
            this.Issuer = issuer;
            this.DisplayName = string.IsNullOrWhiteSpace(displayName) ? issuer.OriginalString : displayName;
            this.Metadata = metadata;
            this.DefaultScope = defaultScope;
            this.UseResource = useResource;
            this.Resources = resourceServers;
        }

        /// <summary>
        /// Gets the type of the OAuth2 identity provider.
        /// </summary>
        public OAuth2IdentityProviderType Type { get; }

        /// <summary>
        /// Gets the confidential client mode (used in non-public client configurations) determining how to instantiate a
        /// confidential client.
        /// </summary>
        public ConfidentialClientMode ConfidentialClient { get; }

        /// <summary>
        /// Gets the identity provider's issuer.
        /// </summary>
        public Uri Issuer { get; }

        /// <summary>
        /// Gets the display name of the identity provider.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the metadata of the identity provider.
        /// </summary>
        public OAuth2IdentityProviderMetadataInfo Metadata { get; }
        
        /// <summary>
        /// Gets the public client info of the identity provider.
        /// </summary>
        public OAuth2PublicClientInfo PublicClient { get; }

        /// <summary>
        /// Gets the default scope associated with the identity provider.
        /// </summary>
        public string DefaultScope{ get; }

        /// <summary>
        /// Gets whether the resource is used.
        /// </summary>
        public bool UseResource { get; }

        /// <summary>
        /// Gets the resource associated with the identity provider.
        /// </summary>
        public string Resources { get; }

        /// <summary>
        /// Converts this instance to a string suitable for human diagnostics.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Issuer is dereferenced without a null check, while metadata and public client info
            // print "N/A" when absent.
            return $"display name: '{DisplayName}', issuer: '{Issuer.OriginalString}', " +
                   $"OAuth2 identity provider type: '{Type}', " +
                   $"confidential client mode: '{ConfidentialClient}', " +
                   $"metadata: {Metadata?.ToString() ?? "N/A"}, " +
                   $"public client info: {PublicClient?.ToString() ?? "N/A"}";
        }

        /// <summary>
        /// A missing JSON value yields the supplied default, but a present value that names no
        /// member throws and lists every allowed name.
        /// </summary>
        private static TEnum ParseEnumArgument<TEnum>(string str, string argumentName, TEnum defaultValue) where TEnum : struct
        {
            if (str is null)
                return defaultValue;

            // Matching ignores case, so "tibcocloud" parses the same as "TibcoCloud";
            // Enum.TryParse also accepts numeric strings, which the next check constrains.
            if (!Enum.TryParse(str, ignoreCase: true, out TEnum value))
                throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not supported. Supported values are: [{2}]", argumentName, str, string.Join(", ", Enum.GetNames(typeof(TEnum)))));

            // Numeric input such as "42" parses without error, so this rejects values outside the
            // defined members.
            Robustness.ValidateEnum(nameof(str), typeof(TEnum), value);
            return value;
        }

        private static Uri ParseIssuerArgument(string issuer)
        {
            // Unlike the enum fields, the issuer has no default; a missing issuer in preferences
            // fails deserialization.
            Robustness.ValidateArgumentNotNull(nameof(issuer), issuer);
            // Relative paths are refused so issuers can serve as unique absolute keys in the
            // registry.
            if (!Uri.TryCreate(issuer, UriKind.Absolute, out var issuerUri))
                throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not supported. Expected a well formed '{2}'.", nameof(issuer), issuer, typeof(Uri)));

            return issuerUri;
        }
    }
}
