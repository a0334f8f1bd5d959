using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Mods {

	/// <summary>
	/// Creates a simple Content-Security-Policy header. By default all connections are prohibited except for 'self'
	/// but one can declare external style resources as host names or a intervals of IP-addresses that will be allowed.
	/// </summary>
	internal static class ModContentSecurityPolicyHeader {
		const string CspHeader = "content-security-policy: sandbox allow-scripts; default-src 'self' 'unsafe-eval' 'unsafe-inline' blob: data: {0}";
		const string OlderCspHeaderUsedByIE = "x-content-security-policy: sandbox allow-scripts";

		/// <summary>
		/// With no definition the policy is issued without external resources, so global
		/// resources get the default restrictive CSP.
		/// </summary>
		public static string[] Create(ModDefinition modDef = null) {
			if (!FeatureToggles.SandboxMods) {
				return Array.Empty<string>();
			}
			
			// Every declared external resource is joined with spaces after default-src. For
			// example, a.com and b.com give "default-src 'self' ... data: a.com b.com".
			string externalResourcesAsPartOfHeader = modDef != null ? string.Join(" ", modDef.ExternalResources) : string.Empty;
			return new[] {
				CspHeader.Printf(externalResourcesAsPartOfHeader),
				OlderCspHeaderUsedByIE
			};
		}
	}
}
