/*
 * Turns flat foreign-key rows, one per constrained column, into ForeignKey objects. Subclasses
 * supply the rows as name-to-value dictionaries. Rows are grouped by the qualified constraint name
 * together with both tables' catalog, schema and name, and each group's rows are ordered by the
 * ordinal-position value to form the column pairs.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	internal abstract class DbForeignKeysLoader : IForeignKeysLoader<DbConnection> {
		private readonly DbIdentifierFactory identifierFactory;
		private readonly ForeignKeyMetadataColumnNames columnNames;

		protected abstract IEnumerable<IDictionary<string, object>> ExecuteQuery(DbConnection connection, CancellationToken cancellationToken);

		protected DbForeignKeysLoader(
			log4net.ILog logger,
			DbIdentifierFactory identifierFactory,
			ForeignKeyMetadataColumnNames columnNames) {
			Logger = logger;
			this.identifierFactory = identifierFactory;
			this.columnNames = columnNames;
		}

		protected log4net.ILog Logger { get; }

		public IEnumerable<ForeignKey> GetForeignKeys(DbConnection connection, CancellationToken cancellationToken) {
			ILookup<(string ConstraintName, string PrimaryTable, string ForeignTable, string PrimarySchema, string ForeignSchema, string PrimaryCatalog,
					string ForeignCatalog), IDictionary<string, object>> lookup = ExecuteQuery(connection, cancellationToken)
				.ToLookup(
					row => {
						// The constraint name is qualified with the foreign table's catalog and
						// schema, so equally named constraints in different schemas stay separate.
						// With the default factory, catalog "db", schema "dbo" and constraint
						// "FK_A" give "db#dbo#FK_A".
						return (
							ConstraintName: identifierFactory.CreateUniqueName(
								ExtractString(row, columnNames.FkCatalogColumn),
								ExtractString(row, columnNames.FkSchemaColumn),
								ExtractString(row, columnNames.ConstraintNameColumn)),

							PrimaryTable: ExtractString(row, columnNames.PkTableColumn),
							ForeignTable: ExtractString(row, columnNames.FkTableColumn),
							PrimarySchema: ExtractString(row, columnNames.PkSchemaColumn),
							ForeignSchema: ExtractString(row, columnNames.FkSchemaColumn),
							PrimaryCatalog: ExtractString(row, columnNames.PkCatalogColumn),
							ForeignCatalog: ExtractString(row, columnNames.FkCatalogColumn));
					});

			foreach (var group in lookup) {
				(string constraintName, string primaryTable, string foreignTable, string primarySchema, string foreignSchema, string primaryCatalog,
					string foreignCatalog) = group.Key;
				TableIdentifier foreignTableId = identifierFactory.CreateTableIdentifier(foreignCatalog, foreignSchema, foreignTable);
				TableIdentifier primaryTableId = identifierFactory.CreateTableIdentifier(primaryCatalog, primarySchema, primaryTable);

				var columns = new List<(string primaryColumn, string foreignColumn)>();

				// Ordering uses the default comparer on the raw boxed values, so all values must
				// be mutually comparable, for example all Int32. Mixed types or a missing ordinal
				// column throw.
				foreach (var row in group.OrderBy(r => r[columnNames.OrdinalPositionColumn])) {
					// Unlike the grouping columns, these are read with the indexer and cast. A
					// missing column therefore throws, and a DBNull value throws
					// InvalidCastException.
					string primaryColumn = (string)row[columnNames.PkColumnColumn];
					string foreignColumn = (string)row[columnNames.FkColumnColumn];
					columns.Add((primaryColumn, foreignColumn));
				}

				yield return new ForeignKey(constraintName, foreignTableId, primaryTableId, columns);

			}
		}

		/// <summary>
		/// Returns null for an absent key or a DBNull value; a present value that is not a string
		/// throws InvalidCastException.
		/// </summary>
		internal static string ExtractString(IDictionary<string, object> row, string columnName) {
			if (row.TryGetValue(columnName, out object value) && !(value is DBNull)) {
				return (string)value;
			}

			return null;
		}
	}
}
