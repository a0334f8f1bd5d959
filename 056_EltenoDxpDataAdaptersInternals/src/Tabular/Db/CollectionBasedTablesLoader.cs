/*
 * Lists a connection's tables by reading a provider metadata collection whose catalog, schema and
 * table-name column names are given by the caller. Each row becomes a TableIdentifier. The
 * optional filter sees the raw (catalog, schema, name) triple first, so rejected rows never reach
 * DbIdentifierFactory.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	internal sealed class CollectionBasedTablesLoader : ITablesLoader<DbConnection> {
		private readonly log4net.ILog logger;
		private readonly DbIdentifierFactory identifierFactory;
		private readonly string collectionName;
		private readonly string catalogColumn;
		private readonly string schemaColumn;
		private readonly string tableNameColumn;
		private readonly Predicate<(string catalog, string schema, string name)> tableFilter;

		public CollectionBasedTablesLoader(
			log4net.ILog logger,
			DbIdentifierFactory identifierFactory,
			string collectionName,
			string catalogColumn,
			string schemaColumn,
			string tableNameColumn,
			Predicate<(string catalog, string schema, string name)> tableFilter = null) {
			this.logger = logger;
			this.identifierFactory = identifierFactory;
			this.collectionName = collectionName;
			this.catalogColumn = catalogColumn;
			this.schemaColumn = schemaColumn;
			this.tableNameColumn = tableNameColumn;

			// A null filter is replaced by one that accepts every row, so GetTables can call it
			// without a null check.
			this.tableFilter = tableFilter ?? (_ => true);
		}

		/// <summary>
		/// This is an iterator, so the metadata is read only when enumeration starts. A failed read
		/// therefore throws from the first MoveNext, not from this call.
		/// </summary>
		public IEnumerable<TableIdentifier> GetTables(DbConnection connection, CancellationToken cancellationToken) {
			ExceptionHelper.AssertSuccess(MetadataLoader.GetMetadata(connection, collectionName, out DataTable dt, logger));
			foreach (DataRow r in dt.Rows) {
				// DBNull and non-string values both become null. A null catalog or schema is then
				// left out of the identifier's unique and display names.
				string tableCatalog = r[catalogColumn] is DBNull ? null : r[catalogColumn] as string;
				string tableSchema = r[schemaColumn] is DBNull ? null : r[schemaColumn] as string;
				// The table name is cast directly, so a DBNull or non-string value here throws
				// InvalidCastException.
				string tableName = (string)r[tableNameColumn];

				if (tableFilter((tableCatalog, tableSchema, tableName))) {
					yield return identifierFactory.CreateTableIdentifier(tableCatalog, tableSchema, tableName);
				}
			}
		}
	}
}
