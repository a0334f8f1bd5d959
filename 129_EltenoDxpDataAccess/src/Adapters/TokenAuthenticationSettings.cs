/*
 * Holds an immutable set of OAuth2 parameters for one data source. It is built either from
 * explicit arguments, which are normalised here, or from a JsonBundle written earlier by
 * ToJsonBundle. It is converted to OAuth2AuthenticationSettings for sign-in, and to an
 * AdapterTokenKey that identifies matching tokens. ValidUntilUtc and IsExpired let callers, such
 * as the settings cache, decide when to compute the settings again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using String = System.String;

namespace Elteno.Dxp.Data.Access.Adapters
{
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class TokenAuthenticationSettings
	{
		/// <summary>
		/// IPAddress.Loopback is the IPv4 loopback address, so the default is an http address on
		/// the local machine under /auth/.
		/// </summary>
		internal static readonly Uri DefaultFormsRedirectAddress = new Uri(Localization.FormatInvariant("http://{0}/auth/", IPAddress.Loopback));

		public OAuth2Scope Scope { get; }

		public OAuth2Scope AccessScope { get; }

		public OAuth2Resource Rfc8707Resource { get; }

		public bool UseResource { get; }

		public string Protocol { get; }

		public String ClientId { get; }

		public String ClientSecret { get; }

		public Uri Issuer { get; }

		public String Resource { get; }

		public Uri AuthorizationEndpoint { get; }

		public Uri TokenEndpoint { get; }

		public Uri FormsRedirectAddress { get; }

		public IReadOnlyList<int> FormsRedirectPorts { get; }

		internal DateTime ValidUntilUtc { get; }

		/// <summary>
		/// Settings created with no expiry hold DateTime.MaxValue, so they never count as expired.
		/// </summary>
		internal bool IsExpired => ValidUntilUtc < DateTime.UtcNow;

		/// <summary>
		/// Null arguments are replaced with defaults: empty scope and resource, the default
		/// redirect address, and an empty port list. Null client credentials leave both ClientId
		/// and ClientSecret null.
		/// </summary>
		internal TokenAuthenticationSettings(
			string protocol,
			Uri issuer,
			OAuth2Scope scope,
			OAuth2Scope accessScopes,
			OAuth2Resource rfc8707Resource,
			String resource,
			OAuth2ClientCredentials clientCredentials,
			Uri authorizationEndpoint,
			Uri tokenEndpoint,
			Uri formsRedirectAddress,
			IEnumerable<int> formsRedirectPorts,
			bool useRfc8707,
			TimeSpan? expiresIn)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(protocol), protocol);
			Robustness.ValidateArgumentNotNull(nameof(issuer), issuer);

			Protocol = protocol;
			Issuer = issuer;
			Scope = scope ?? OAuth2Scope.Empty;
			// This must run after Scope is assigned, because a null access scope falls back to the
			// already normalised Scope rather than to null.
			AccessScope = accessScopes ?? Scope;
			Rfc8707Resource = rfc8707Resource ?? OAuth2Resource.Empty;
			Resource = resource;
			ClientId = clientCredentials?.ClientId;
			ClientSecret = clientCredentials?.ClientSecret;
			AuthorizationEndpoint = authorizationEndpoint;
			TokenEndpoint = tokenEndpoint;
			FormsRedirectAddress = formsRedirectAddress ?? DefaultFormsRedirectAddress;
			// ToList takes a snapshot, so later changes to the caller's sequence do not reach this
			// immutable object.
			FormsRedirectPorts = (formsRedirectPorts ?? Enumerable.Empty<int>()).ToList();
			UseResource = useRfc8707;
			ValidUntilUtc = GetValidUntilUtc(expiresIn);
		}

		/// <summary>
		/// Reads the keys written by ToJsonBundle. ValidUntilUtc is rebuilt from stored ticks as a
		/// UTC time, a missing Rfc8707Resource becomes an empty resource, and a missing port array
		/// becomes an empty one.
		/// </summary>
		internal TokenAuthenticationSettings(JsonBundle bundle)
		{
			Robustness.ValidateArgumentNotNull(nameof(bundle), bundle);
			Issuer = bundle.GetUri("Issuer");
			Scope = OAuth2Scope.Create(bundle.GetString("Scope"));
			AccessScope = OAuth2Scope.Create(bundle.GetString("AccessScope"));
			Resource = bundle.GetString("Resource");
			UseResource = bundle.GetBool("UseResource");
			Rfc8707Resource = OAuth2Resource.Create(bundle.GetString("Rfc8707Resource", String.Empty));
			Protocol = bundle.GetString("Protocol");
			ClientId = bundle.GetString("ClientId");
			ClientSecret = bundle.GetString("ClientSecret");
			AuthorizationEndpoint = bundle.GetUri("AuthorizationEndpoint");
			TokenEndpoint = bundle.GetUri("TokenEndpoint");
			FormsRedirectAddress = bundle.GetUri("FormsRedirectAddress");
			ValidUntilUtc = new DateTime(bundle.GetLong("ValidUntilUtc"), DateTimeKind.Utc);

			FormsRedirectPorts = bundle.GetIntegerArray("FormsRedirectPorts") ?? Array.Empty<int>();
		}

		public override string ToString()
		{
			// The client secret is never printed: an empty or null secret shows as null, and any
			// other value shows as asterisks.
			return Localization.FormatInvariant("issuer: '{0}', scope: [{1}], access scope: [{2}], data source: [{3}], use RFC8707: '{4}', RFC8707 resources: '{5}',  protocol: '{6}', client ID: '{7}', client secret: '{8}', authorization endpoint: '{9}', token endpoint: '{10}', forms redirect address: '{11}', forms redirect port: '{12}', valid until UTC: '{13}', is expired: {14}",
				Issuer.OriginalString,
				Scope,
				AccessScope,
				Resource,
				UseResource,
				Rfc8707Resource,
				Protocol,
				ClientId,
				String.IsNullOrEmpty(ClientSecret) ? null : "********",
				AuthorizationEndpoint,
				TokenEndpoint,
				FormsRedirectAddress,
				FormsRedirectPorts,
				ValidUntilUtc,
				IsExpired);
		}

		internal JsonBundle ToJsonBundle()
		{
			// Uris are stored as their original strings, and the expiry is stored as ticks, so the
			// bundle constructor can restore the same values. Only Issuer is read without a null
			// check, because it is always set when the object is created.
			return new JsonBundle
			{
				{ "Issuer", Issuer.OriginalString },
				{ "Scope", Scope.ToString() },
				{ "AccessScope", AccessScope.ToString() },
				{ "Resource", Resource },
				{ "UseResource", UseResource },
				{ "Rfc8707Resource", Rfc8707Resource.ToString() },
				{ "Protocol", Protocol },
				{ "ClientId", ClientId },
				{ "ClientSecret", ClientSecret },
				{ "AuthorizationEndpoint", AuthorizationEndpoint?.OriginalString },
				{ "TokenEndpoint", TokenEndpoint?.OriginalString },
				{ "FormsRedirectAddress", FormsRedirectAddress?.OriginalString },
				{ "ValidUntilUtc", ValidUntilUtc.Ticks},
				{ "FormsRedirectPorts", FormsRedirectPorts}
			};
		}

		internal OAuth2AuthenticationSettings ToOAuth2AuthenticationSettings(string redirectUri = null)
		{
			// A non-empty Resource is added to the RFC 8707 resources before they are passed on.
			// Example: an empty Rfc8707Resource with Resource "X" passes Empty.Add(Create("X")) as
			// a string.
			var rfc8707Resources = string.IsNullOrEmpty(Resource) ? Rfc8707Resource.ToString() : Rfc8707Resource.Add(OAuth2Resource.Create(Resource)).ToString();

			return new OAuth2AuthenticationSettings(Scope.ToString(), UseResource, rfc8707Resources, ClientId, ClientSecret, AuthorizationEndpoint?.OriginalString,
					TokenEndpoint?.OriginalString, null, redirectUri, true);
		}

		internal AdapterTokenKey CreateKey()
		{
			// The key uses AccessScope rather than Scope, and it includes Resource only when
			// UseResource is set and Resource is non-empty. Settings that differ only in Scope
			// therefore share a key.
			var rfc8707Resource = UseResource && !string.IsNullOrEmpty(Resource) ? OAuth2Resource.Create(Resource) : OAuth2Resource.Empty;
			return AdapterTokenKey.Create(Protocol, Issuer, AccessScope, rfc8707Resource);
		}

		private static DateTime GetValidUntilUtc(TimeSpan? expiresIn)
		{
			var validUntilUtc = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
			// A null or negative lifetime means no expiry. A zero lifetime gives the current time,
			// so the settings count as expired almost at once.
			if (expiresIn == null || expiresIn.Value < TimeSpan.Zero)
			{
				return validUntilUtc;
			}

			try
			{
				// Example: a one-hour lifetime expires one hour from now. A span so large that the
				// sum goes past the DateTime range, such as TimeSpan.MaxValue, makes the addition
				// throw, and the handler below falls back to MaxValue.
				return DateTime.UtcNow + expiresIn.Value;
			}
			catch (ArgumentOutOfRangeException)
			{
				//validUntilUtc is DateTime.MaxValue by default, lets use this if we get a 'too big' TimeSpan as input
				return validUntilUtc;
			}
		}
	}
}
