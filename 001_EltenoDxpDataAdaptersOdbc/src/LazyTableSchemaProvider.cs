/*
 * Forwards table schema requests to a provider that the factory creates on the first
 * GetTableSchemas call and that is reused afterwards, so nothing is built until schemas are
 * actually requested.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class LazyTableSchemaProvider : Lazy<ITableSchemaProvider>, ITableSchemaProvider
	{
		public LazyTableSchemaProvider(Func<ITableSchemaProvider> valueFactory) : base(valueFactory)
		{
		}

		public DataAdapterMethodError GetTableSchemas(IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas, CancellationToken cancellationToken)
		{
			return Value.GetTableSchemas(tables, out tableSchemas, cancellationToken);
		}
	}
}
