/*
 * Two delegate shapes: one computes token authentication settings, the other checks a token and
 * returns a DataAdapterError, both under cancellation.
 */
using System.Threading;

using Elteno.Dxp.Internal;


#nullable enable


namespace Elteno.Dxp.Data.Access.Adapters {
	internal delegate TokenAuthenticationSettings TokenAuthenticationSettingsComputer(CancellationToken cancellationToken);

	internal delegate DataAdapterError TokenValidator(AdapterToken token, CancellationToken cancellationToken);
}
