/*
 * Supplies foreign-key rows to the grouping logic in DbForeignKeysLoader by reading a named
 * provider metadata collection instead of running a SQL query. Each row of the returned table
 * becomes a dictionary keyed by column name, so the base class can find values by the names held
 * in ForeignKeyMetadataColumnNames.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

using LocalizedKeyValuePair = Elteno.Dxp.Data.Access.Adapters.LocalizedKeyValuePair;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	using DataColumn = System.Data.DataColumn;
	internal sealed class CollectionBasedForeignKeysLoader : DbForeignKeysLoader {
		private readonly string collectionName;

		public CollectionBasedForeignKeysLoader(
			log4net.ILog logger,
			DbIdentifierFactory identifierFactory,
			string collectionName,
			ForeignKeyMetadataColumnNames columnNames) : base(logger, identifierFactory, columnNames) {
			this.collectionName = collectionName;
		}

		protected override IEnumerable<IDictionary<string, object>> ExecuteQuery(DbConnection connection, CancellationToken cancellationToken) {
			// A failed metadata read is turned into an exception here, before any rows are
			// projected.
			ExceptionHelper.AssertSuccess(MetadataLoader.GetMetadata(connection, collectionName, out DataTable dt, Logger));
			return dt.Rows.Cast<DataRow>().Select(r => {
				// DBNull values are stored as they are; the base class's ExtractString turns them
				// into null.
				return dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c]);
			});
		}
	}
}
