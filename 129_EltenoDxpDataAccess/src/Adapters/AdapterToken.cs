using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// A token including access and/or refresh tokens as well as a collection of attributes.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class AdapterToken : AdapterCredentials
	{
		private enum Origin
		{
			/// <summary>
			/// The token was created as an integrated token.
			/// </summary>
			Integrated,

			/// <summary>
			/// The token was created as an external token.
			/// </summary>
			External,

			/// <summary>
			/// The token was created from a profile.
			/// </summary>
			Profile,
		}

		private const string OriginPropertyName = "Origin";
		private const string ProfilePropertyName = "Profile";
		private const string ProtocolPropertyName = "Protocol";
		private const string IssuerPropertyName = "Issuer";
		private const string AccessTokenPropertyName = "AccessToken";
		private const string RefreshTokenPropertyName = "RefreshToken";
		private const string ScopePropertyName = "Scope";
		private const string ResourcePropertyName = "Resource";
		private const string ValidUntilUtcPropertyName = "ValidUntilUtc";
		private const string AttributesPropertyName = "Attributes";

		private readonly Origin origin;

		/// <summary>
		/// The key kind must agree with the origin: a profile key goes only with Profile, any other
		/// key with Integrated or External.
		/// </summary>
		private AdapterToken(Origin origin, AdapterTokenKey key, string protocol, Uri issuer, string accessToken, string refreshToken, OAuth2Scope scope, OAuth2Resource resource, DateTime? validUntilUtc, IEnumerable<KeyValuePair<string, string>> attributes, string id = null)
		{
			Robustness.ValidateArgumentNotNull(nameof(key), key);
			Robustness.ValidateArgumentNotNull(nameof(protocol), protocol);
			Robustness.ValidateArgumentNotNull(nameof(issuer), issuer);
			// An expiry time of another kind would make IsExpired compare against UtcNow
			// incorrectly, so only UTC is accepted.
			Robustness.Validate(!validUntilUtc.HasValue || validUntilUtc.Value.Kind == DateTimeKind.Utc, "validUntilUtc should be in UTC.");
			Robustness.Validate(key.Handle(
				_ => origin == Origin.Profile,
				(_, _, _, _) => origin == Origin.Integrated || origin == Origin.External),
				"The origin and token key are out of sync.");

			this.origin = origin;
			this.Key = key;
			Protocol = protocol;
			Issuer = issuer;
			AccessToken = accessToken;
			RefreshToken = refreshToken;
			// Null scope and resource become Empty so ToJson and ToString can call them without
			// null checks.
			Scope = scope ?? OAuth2Scope.Empty;
			Resource = resource ?? OAuth2Resource.Empty;
			ValidUntilUtc = validUntilUtc;
			Attributes = new ReadOnlyAttributes(attributes ?? Enumerable.Empty<KeyValuePair<string, string>>());
			Id = id;
		}

		/// <summary>
		/// Gets the name of the authentication protocol, such as OAuth2.
		/// </summary>
		public string Protocol { get; }

		/// <summary>
		/// Gets the issuer of the protocol token.
		/// </summary>
		public Uri Issuer { get; }

		/// <summary>
		/// Gets the access token of the protocol token.
		/// </summary>
		public string AccessToken { get; }

		/// <summary>
		/// Gets a value that indicates whether the token has an <see cref="AccessToken"/>.
		/// </summary>
		public bool HasAccessToken => !string.IsNullOrEmpty(AccessToken);

		/// <summary>
		/// Gets the refresh token of the protocol token.
		/// </summary>
		public string RefreshToken { get; }

		/// <summary>
		/// Gets a value that indicates whether the token has a <see cref="RefreshToken"/>
		/// </summary>
		public bool HasRefreshToken => !string.IsNullOrEmpty(RefreshToken);

		/// <summary>
		/// Gets the scope of the protocol token.
		/// </summary>
		public OAuth2Scope Scope { get; }

		/// <summary>
		/// Gets the resource of the protocol token.
		/// </summary>
		public OAuth2Resource Resource { get; }

		/// <summary>
		/// Gets the identifier:ish that identifies the user represented by this access token.
		/// If set, this can be used by a server to enforce access control meant to lock down a
		/// resource to one user.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Gets all attributes.
		/// </summary>
		public ReadOnlyAttributes Attributes { get; }

		/// <summary>
		/// Gets the UTC timestamp until which the token is valid.
		/// A value of <code>null</code> indicates that the token expires until further notice.
		/// </summary>
		public DateTime? ValidUntilUtc { get; }

		/// <summary>
		/// Gets a value indicating whether the token has expired.
		/// </summary>
		public bool IsExpired
		{
			get
			{
				if (ValidUntilUtc.HasValue)
				{
					// A token whose expiry is exactly now still counts as valid; it counts as
					// expired only once the time has passed.
					return ValidUntilUtc.Value < DateTime.UtcNow;
				}

				return false;
			}
		}

		internal AdapterTokenKey Key { get; }

		/// <summary>
		/// Only an external token with a refresh token can be exported; integrated and profile
		/// tokens never can.
		/// </summary>
		internal bool CanBeExported => origin switch
		{
			Origin.Integrated => false,
			Origin.External => HasRefreshToken,
			Origin.Profile => false,
			_ => false
		};

		internal bool Integrated => origin == Origin.Integrated;

		internal override void Accept(IAdapterCredentialsVisitor visitor) => visitor.Visit(this);

		/// <summary>
		/// Parses a JSON string into an instance of <see cref="AdapterToken"/>.
		/// If the value can be parsed, the return value is <code>true</code>.
		/// If not, the return value is <code>false</code>.
		/// </summary>
		/// <param name="value">The JSON string to parse.</param>
		/// <param name="token">The resulting token.</param>
		/// <returns><code>true</code> if the value can be parsed successfully; <code>false</code> otherwise.</returns>
		public static bool TryParse(string value, out AdapterToken token)
		{
			try
			{
				token = FromJson(value);
				return true;
			}
			catch
			{
				token = null;
				return false;
			}
		}

		/// <summary>
		/// Parses the provided JSON string into an instance of <see cref="AdapterToken"/>.
		/// </summary>
		/// <param name="json">The JSON string.</param>
		/// <returns>The corresponding instance of <see cref="AdapterToken"/>.</returns>
		public static AdapterToken FromJson(string json)
		{
			DateTime? GetValidUntilUtc(JsonBundle bundle, string key)
			{
				// -1 marks a missing expiry; ToJson writes null for no expiry, which reads back as
				// -1.
				var ticks = bundle.GetLong(key, -1);

				if (ticks != -1)
				{
					// Ticks are read as UTC to match what ToJson wrote from a UTC value.
					return new DateTime(ticks, DateTimeKind.Utc);
				}

				return null;
			}

			IEnumerable<KeyValuePair<string, string>> GetAttributes(JsonBundle bundle, string key)
			{
				var attributesBundle = bundle.GetBundle(key);
				if (attributesBundle == null)
				{
					return Enumerable.Empty<KeyValuePair<string, string>>();
				}

				var attributes = new Dictionary<string, string>();
				attributesBundle.ForEach(kvp => attributes[kvp.Key] = attributesBundle.GetString(kvp.Key, null));

				return attributes;
			}

			Robustness.ValidateArgumentNotNull(nameof(json), json);

			var jsonBundle = JsonBundle.Deserialize(json);
			// Throws when Origin is missing or unknown; TryParse turns that into false.
			var origin = (Origin)Enum.Parse(typeof(Origin), jsonBundle.GetString(OriginPropertyName, null));
			var protocol = jsonBundle.GetString(ProtocolPropertyName, null);
			var issuer = jsonBundle.GetUri(IssuerPropertyName, null);
			var scope = OAuth2Scope.Create(jsonBundle.GetString(ScopePropertyName, null));
			var resource = OAuth2Resource.Create(jsonBundle.GetString(ResourcePropertyName, null));
			// Integrated and external tokens rebuild their key from protocol, issuer, scope and
			// resource; profile tokens use the stored profile name.
			var key = origin switch
			{
				Origin.Integrated => AdapterTokenKey.Create(protocol, issuer, scope, resource),
				Origin.External => AdapterTokenKey.Create(protocol, issuer, scope, resource),
				Origin.Profile => AdapterTokenKey.CreateProfileKey(jsonBundle.GetString(ProfilePropertyName, null)),
				_ => throw new EnumNotImplementedException<Origin>(origin)
			};

			return new AdapterToken(
				origin,
				key,
				protocol: protocol,
				issuer: issuer,
				accessToken: jsonBundle.GetString(AccessTokenPropertyName, null),
				refreshToken: jsonBundle.GetString(RefreshTokenPropertyName, null),
				scope: scope,
				resource: resource,
				validUntilUtc: GetValidUntilUtc(jsonBundle, ValidUntilUtcPropertyName),
				attributes: GetAttributes(jsonBundle, AttributesPropertyName));
		}

		/// <summary>
		/// Returns a string that represents this token.
		/// </summary>
		/// <returns>The <see cref="string"/>.</returns>
		public override string ToString()
			=> Localization.FormatInvariant(
			"key=[{0}], protocol='{1}', issuer='{2}', scope='{3}', has access token={4}, has refresh token={5}, is expired: {6}, valid until UTC='{7}'",
				Key,
				Protocol,
				Issuer,
				Scope,
				HasAccessToken,
				HasRefreshToken,
				IsExpired,
				ValidUntilUtc);

		/// <summary>
		/// Creates a JSON string representing this token.
		/// </summary>
		/// <returns>The JSON string.</returns>
		public string ToJson()
		{
			// Attributes are nested as their own bundle so GetAttributes can read them back as
			// key-value pairs.
			var attributes = new JsonBundle();
			Attributes.ForEach(kvp => attributes[kvp.Key] = kvp.Value);

			var bundle = new JsonBundle()
			{
				{ OriginPropertyName, origin.ToString() },
				{ ProtocolPropertyName, Protocol },
				{ IssuerPropertyName, Issuer.OriginalString },
				{ AccessTokenPropertyName, AccessToken },
				{ RefreshTokenPropertyName, RefreshToken },
				{ ScopePropertyName, Scope.ToString() },
				{ ResourcePropertyName, Resource.ToString() },
				{ ValidUntilUtcPropertyName, ValidUntilUtc?.Ticks },
				{ AttributesPropertyName, attributes },
			};

			// Only profile tokens store the profile name, because FromJson needs it to rebuild
			// their key.
			bundle = origin switch
			{
				Origin.Integrated => bundle,
				Origin.External => bundle,
				Origin.Profile => bundle.Add(ProfilePropertyName, Key.ProfileName),
				_ => bundle,
			};

			return bundle.ToJson();
		}

		/// <summary>
		/// Creates a new instance of <see cref="AdapterToken"/> from the current instance using the provided user provided tokens.
		/// </summary>
		/// <param name="accessToken">The access token.</param>
		/// <param name="refreshToken">The refresh token.</param>
		/// <param name="scope">The scope.</param>
		/// <param name="resource">The resource.</param>
		/// <param name="validUntilUtc">The date and time until when the token will be valid.</param>
		/// <param name="attributes">The token attributes.</param>
		/// <returns>The <see cref="AdapterToken"/> instance.</returns>
		public AdapterToken CreateRefreshed(string accessToken, string refreshToken, OAuth2Scope scope, OAuth2Resource resource, DateTime? validUntilUtc, IEnumerable<KeyValuePair<string, string>> attributes)
			=> new(origin, Key, Protocol, Issuer, accessToken, refreshToken, scope, resource, validUntilUtc, attributes, Id);

		internal static AdapterToken CreateIntegrated(string protocol, Uri issuer, string id, string accessToken, string refreshToken, OAuth2Scope scope, OAuth2Resource resource, DateTime? validUntilUtc)
		{
			// The key is built from non-null scope and resource so tokens made with null and with
			// Empty share a key.
			var key = AdapterTokenKey.Create(protocol, issuer, scope ?? OAuth2Scope.Empty, resource ?? OAuth2Resource.Empty);
			return new AdapterToken(Origin.Integrated, key, protocol, issuer, accessToken, refreshToken, scope, resource, validUntilUtc, null, id);
		}

		internal static AdapterToken CreateExternal(string protocol, Uri issuer, string accessToken, string refreshToken, OAuth2Scope scope, OAuth2Resource resource, DateTime? validUntilUtc, IEnumerable<KeyValuePair<string, string>> attributes)
		{
			var key = AdapterTokenKey.Create(protocol, issuer, scope ?? OAuth2Scope.Empty, resource ?? OAuth2Resource.Empty);
			return new AdapterToken(Origin.External, key, protocol, issuer, accessToken, refreshToken, scope, resource, validUntilUtc, attributes);
		}

		internal static bool TryParseProfile(string profileName, string value, out AdapterToken token)
		{
			try
			{
				// Any failure, including invalid JSON or a missing protocol or issuer, is reported
				// as false instead of thrown.
				token = FromProfileJson(profileName, value);
				return true;
			}
			catch
			{
				token = null;
				return false;
			}
		}

		internal static AdapterToken FromProfileJson(string profileName, string json)
		{
			Robustness.ValidateArgumentNotNull(nameof(json), json);

			var jsonBundle = JsonBundle.Deserialize(json);
			var scopeString = jsonBundle.GetString(ScopePropertyName, null);
			var resourceString = jsonBundle.GetString(ResourcePropertyName, null);
			// Profile JSON holds no access token, and the expiry is set one hour in the past, so
			// the token is always expired at creation.
			return new AdapterToken(
				Origin.Profile,
				AdapterTokenKey.CreateProfileKey(profileName),
				protocol: jsonBundle.GetString(ProtocolPropertyName, null),
				issuer: jsonBundle.GetUri(IssuerPropertyName, null),
				accessToken: null,
				refreshToken: jsonBundle.GetString(RefreshTokenPropertyName, null),
				scope: string.IsNullOrEmpty(scopeString) ? OAuth2Scope.Empty : OAuth2Scope.Create(scopeString),
				resource: string.IsNullOrEmpty(resourceString) ? OAuth2Resource.Empty : OAuth2Resource.Create(resourceString),
				validUntilUtc: DateTime.UtcNow.AddHours(-1),
				attributes: null);
		}

		/// <summary>
		/// Saves only what FromProfileJson reads back; the access token, expiry and attributes are
		/// left out.
		/// </summary>
		internal string ToProfileJson() => new JsonBundle()
		{
			{ ProtocolPropertyName, Protocol },
			{ IssuerPropertyName, Issuer.OriginalString },
			{ RefreshTokenPropertyName, RefreshToken },
			{ ScopePropertyName, Scope?.ToString() },
			{ ResourcePropertyName, Resource?.ToString() },
		}.ToJson();
	}
}
