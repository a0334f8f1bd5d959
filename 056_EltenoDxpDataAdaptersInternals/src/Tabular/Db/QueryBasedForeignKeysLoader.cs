/*
 * Supplies foreign-key metadata rows to DbForeignKeysLoader by running one fixed query through
 * DbMetadataQueryExecutor, under the given column names.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class QueryBasedForeignKeysLoader : DbForeignKeysLoader
	{
		private readonly string query;

		public QueryBasedForeignKeysLoader(ILog logger, DbIdentifierFactory identifierFactory, string query, ForeignKeyMetadataColumnNames columnNames)
			: base(logger, identifierFactory, columnNames)
		{
			this.query = query;
		}

		protected override IEnumerable<IDictionary<string, object>> ExecuteQuery(DbConnection connection, CancellationToken cancellationToken)
		{
			var helper = new DbMetadataQueryExecutor(Logger);

			// Rows stream lazily; the query runs only when the result is enumerated.
			return helper.ExecuteQuery("foreign keys", connection, query, cancellationToken);
		}
	}
}
