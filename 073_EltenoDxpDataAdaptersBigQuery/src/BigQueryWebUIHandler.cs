/*
 * Google web UI handler that passes OAuth settings to its base and builds a BigQuery data adapter,
 * ignoring the given parameters and cancellation token.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using System.Collections.Generic;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	internal class BigQueryWebUIHandler : GoogleWebUIHandlerBase
	{
		internal BigQueryWebUIHandler(GoogleOAuthSettings googleClientSettings) : base(googleClientSettings)
		{
		}

		protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
		{
			return new BigQueryAdapterBuilder().Build();
		}
	}
}
