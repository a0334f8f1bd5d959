/*
 * Delegate that starts a streaming query which delivers to the given callback. It returns an
 * IDisposable handle wrapped in the adapter result.
 */
using System;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;

namespace Elteno.Dxp.Data.Access
{
	internal delegate DataAdapterMethodResult<IDisposable> StreamingQueryExecuter(StreamingQueryCallback callback);
}
