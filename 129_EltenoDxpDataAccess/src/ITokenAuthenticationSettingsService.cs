/*
 * Computes the TokenAuthenticationSettings that token operations take, starting either from a data
 * adapter or from a token settings provider; only the provider overload accepts a null execution
 * context.
 */
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	[DataAccessApi]
	public interface ITokenAuthenticationSettingsService {

		TokenAuthenticationSettings ComputeSettings(DataAdapter adapter, IDataAdapterExecutionContext executionContext, CancellationToken cancellationToken);

		TokenAuthenticationSettings ComputeSettings(TokenSettingsProvider provider, IDataAdapterExecutionContext? executionContext, CancellationToken cancellationToken);
	}
}
