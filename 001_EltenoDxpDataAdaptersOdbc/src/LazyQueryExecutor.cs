/*
 * Defers creating the query executor until the first query. ExecuteQueryCore forwards to Value,
 * which runs the factory once under Lazy's default thread-safe mode, and Dispose disposes the
 * executor only if it was created and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class LazyQueryExecutor : Lazy<IQueryExecutor>, IQueryExecutor, IDisposable
	{
		public LazyQueryExecutor(Func<IQueryExecutor> valueFactory) : base(valueFactory)
		{
		}

		public DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter,
			IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			return Value.ExecuteQueryCore(query, schema, resultWriter, logContext, cancellationToken);
		}

		public void Dispose()
		{
			// Checking IsValueCreated keeps Dispose from running the factory just to dispose its
			// result.
			if (IsValueCreated)
			{
				(Value as IDisposable)?.Dispose();
			}
		}
	}
}
