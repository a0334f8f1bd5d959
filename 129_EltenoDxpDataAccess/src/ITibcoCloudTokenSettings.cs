/*
 * Builds a token settings provider from a tenant resource URL and an OAuth2 scope.
 */
using System;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access {
	internal interface ITibcoCloudTokenSettings {
		TokenSettingsProvider CreateProvider(Uri tenantResourceUrl, OAuth2Scope scope);
	}
}
