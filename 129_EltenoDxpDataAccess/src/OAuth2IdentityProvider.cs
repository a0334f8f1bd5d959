/*
 * Describes an OAuth2 identity provider by issuer, display name and optional default scope, and
 * separately holds a smaller issuer and name pair for display. Equality and hash code depend on
 * Issuer alone. Two providers with the same issuer but different names or scopes therefore compare
 * equal and hash alike.
 */
using System;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access {
	[DataAccessApi]
	public sealed class OAuth2IdentityProvider {
		internal OAuth2IdentityProvider(Uri issuer, string displayName, string defaultScope) {
			this.Issuer = issuer;
			this.DisplayName = displayName;
			// A null defaultScope leaves DefaultScope null; any other string is turned into a
			// scope by OAuth2Scope.Create.
			this.DefaultScope = (defaultScope != null) ? OAuth2Scope.Create(defaultScope) : null;
		}

		public Uri Issuer { get; }
		public string DisplayName { get; }
		public OAuth2Scope DefaultScope { get; }

		public override bool Equals(object obj) {
			if (!(obj is OAuth2IdentityProvider idp))
				return false;
			return idp.Issuer.Equals(Issuer);
		}

		public override int GetHashCode() { return Issuer.GetHashCode(); }
	}

	/// <summary>
	/// Minimal display information about an Identity Provider.
	/// Used in the UI when selecting the idp to use.
	/// </summary>
	internal sealed class OAuth2IdentityProviderDisplayInfo {
		public OAuth2IdentityProviderDisplayInfo(Uri issuer, string displayName) {
			this.Issuer = issuer;
			this.DisplayName = displayName;
		}

		public Uri Issuer { get; }
		public string DisplayName { get; }
	}
}
