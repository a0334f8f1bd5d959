/*
 * Forwards relation lookups to a provider that the factory builds on first use; later calls reuse
 * that instance. Under Lazy's default mode, an exception thrown by the factory is cached and
 * rethrown on every later call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class LazyTableRelationsProvider : Lazy<ITableRelationsProvider>, ITableRelationsProvider
	{
		public LazyTableRelationsProvider(Func<ITableRelationsProvider> func) : base(func)
		{
		}

		public DataAdapterMethodError GetTableRelations(IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations, CancellationToken cancellationToken)
		{
			return Value.GetTableRelations(tables, recursive, out relations, cancellationToken);
		}
	}
}
