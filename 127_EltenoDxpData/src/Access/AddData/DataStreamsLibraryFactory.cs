/*
 * Produces at most one data streams library, and only through default creation; creation from
 * stored attributes always fails. A library is built only when a connected cloud tenant registry
 * exists and the adapter needed to open streams is available.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal class DataStreamsLibraryFactory : AdapterLibraryFactory
	{

		public override AdapterLibraryTypeIdentifier TypeId { get; } = new AdapterLibraryTypeIdentifier("Elteno.DataStreamsLibrary");

		protected override bool TryCreateCore(IAdapterLibraryFactoryContext context, ReadOnlyAttributes attributes, out AdapterLibrary library)
		{
			library = null;
			return false;
		}

		protected override IEnumerable<AdapterLibrary> CreateDefaultCore(IAdapterLibraryFactoryContext context)
		{
			// Yields nothing when a precondition fails, otherwise exactly one library.
			if (TryCreateOAuth2(context, out var oauth2Library))
			{
				yield return oauth2Library;
			}
		}

		private static bool TryCreateOAuth2(IAdapterLibraryFactoryContext context, out DataStreamsLibrary library)
		{
			library = null;

			var cloudTenantRegistry = context.GetService<CloudTenantRegistry>();
			if (cloudTenantRegistry == null || !cloudTenantRegistry.IsConnected)
			{
				return false;
			}

			// Opening a stream needs the DraraNor LDM adapter; without it the library would list
			// items that can never open.
			if (!context.IsAdapterAvailable(DraraNorLdmAdapterFactory.TypeIdentifier))
			{
				return false;
			}

			var tokenService = context.GetService<TokenAuthenticationService>();

			// The visibility delegate captures the token service and checks on every call whether
			// any integrated token includes the TCDS scope.
			library = new DataStreamsLibrary(KnownCloudTenants.DataStreams(cloudTenantRegistry), () => tokenService.GetIntegratedTokens(t => t.Scope.Includes(OAuth2Scopes.TCDS)).Any());
			return true;
		}
	}
}
