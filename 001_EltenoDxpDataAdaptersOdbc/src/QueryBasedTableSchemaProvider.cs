/*
 * Derives table schemas from an ODBC source by running, for each requested table, a query built to
 * return no rows and reading the column descriptors the driver reports for it. GetTableSchemas
 * opens one connection for all tables and has FormatWhereQuery or FormatLimitQuery build the query
 * text according to the chosen ReductionMethod. It then maps each descriptor to a typed column
 * with ODBC metadata attributes and drops columns it cannot name or type.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using static Elteno.Dxp.Data.Access.Odbc.Statement;

#nullable enable

namespace Elteno.Dxp.Data.Adapters.Odbc {
	internal class QueryBasedTableSchemaProvider : ITableSchemaProvider {
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(QueryBasedTableSchemaProvider));

		/// <summary>
		/// Chooses the clause that keeps the schema query from returning rows: Where10 appends
		/// "WHERE 1 = 0", and Limit0 appends "LIMIT 0".
		/// </summary>
		internal enum ReductionMethod {
			Where10,
			Limit0
		}
		
		private readonly IConnectionProvider connectionProvider;
		private readonly TableReferenceFormatter tableReferenceFormatter;
		private readonly ReductionMethod reductionMethod;

		public QueryBasedTableSchemaProvider(IConnectionProvider connectionProvider, TableReferenceFormatter tableReferenceFormatter) {
			this.connectionProvider = connectionProvider;
			this.tableReferenceFormatter = tableReferenceFormatter;
			this.reductionMethod = ReductionMethod.Where10;
		}

		public QueryBasedTableSchemaProvider(IConnectionProvider connectionProvider, TableReferenceFormatter tableReferenceFormatter, ReductionMethod reductionMethod) {
			this.connectionProvider = connectionProvider;
			this.tableReferenceFormatter = tableReferenceFormatter;
			this.reductionMethod = reductionMethod;
		}

		public DataAdapterMethodError? GetTableSchemas(IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas, CancellationToken cancellationToken) {
			DataAdapterMethodError? dataAdapterMethodError = this.connectionProvider.OpenConnection(out Connection100 connection);
			// The using disposes the connection on the error return as well as on success.
			using (connection) {
				List<MutableDataTableSchema> mutableDataTableSchemas = new();
				if (dataAdapterMethodError != null) {
					// Callers must check the returned error before reading tableSchemas, which is
					// null on this path.
					tableSchemas = null!;
					return dataAdapterMethodError;
				}
				StringBuilder query = new();
				// Tables carrying the SupportsCustomDefinition attribute are skipped and get no
				// entry in the result; the shared builder is cleared for each remaining table.
				foreach (var tableIdentifier in tables.Where(ti => !ti.Attributes.ContainsKey("SupportsCustomDefinition"))) {
					query.Clear();
					switch (this.reductionMethod) {
						case ReductionMethod.Where10:
							this.FormatWhereQuery(query, tableIdentifier);
							break;
						case ReductionMethod.Limit0:
							this.FormatLimitQuery(query, tableIdentifier);
							break;
						default:
							break;
					}
					using ResultSetDescriptor descriptors = connection.GetExtendedDescriptors(query.ToString());

					MutableDataTableSchema mutableDataTableSchema = new(tableIdentifier.Name, tableIdentifier.Attributes["ODBC.TableName"]);
					// Group is added before the identifier's own attributes are copied in.
					mutableDataTableSchema.Attributes.Add("Group", tableIdentifier.DisplayGroup);
					foreach (var att in tableIdentifier.Attributes) {
						((ICollection<KeyValuePair<string, string>>)mutableDataTableSchema.Attributes).Add(att);
					}
					
					foreach (var column in descriptors) {
						// Cancellation is checked once per column, after the descriptor query has
						// already run.
						cancellationToken.ThrowIfCancellationRequested();
						if (column != null) {
							DataValueType? internalType = null;
							// ODBC gives date, time and timestamp columns the verbose type 9
							// (SQL_DATETIME), so the concise type decides which one; any other
							// concise type under type 9 leaves internalType null, and the column
							// is dropped below.
							if ((short)column.NumericAttributes[SqlDesc.Type] == 9) {
								switch ((int)column.NumericAttributes[SqlDesc.ConciseType]) {
									case (int)ConciseType.Date:
										internalType = DataValueType.Date;
										break;

									case (int)ConciseType.Time:
										internalType = DataValueType.Time;
										break;

									case (int)ConciseType.TimeStamp:
										internalType = DataValueType.DateTime;
										break;
								}
							} else {
								internalType = SqlTypeScope.DataValueTypeFromOdbcTypeCode((OdbcTypeCode)(short)column.NumericAttributes[SqlDesc.Type]);
							}

							// The descriptor name falls back to the base column name when it is
							// blank.
							string? columnName = column.StringAttributes[SqlDesc.Name];
							if (string.IsNullOrWhiteSpace(columnName)) {
								columnName = column.StringAttributes[SqlDesc.BaseColumnName];
							}

							// Nameless columns are dropped before the type check, so an unnamed
							// column of an unsupported type logs only the name warning.
							if (string.IsNullOrWhiteSpace(columnName)) {
								if (Logger.IsWarnEnabled) {
									string tableName = tableIdentifier.Attributes["ODBC.TableName"];
									Logger.WarnFormat(CultureInfo.InvariantCulture, "A name for a column in table {0} could not be found. The column is removed from the schema and cannot be used.", tableName);
								}
								continue;
							} else if (internalType == null) {
								if (Logger.IsWarnEnabled) {
									string tableName = tableIdentifier.Attributes["ODBC.TableName"];
									string externalColumnType = column.StringAttributes[SqlDesc.TypeName];
									Logger.WarnFormat(CultureInfo.InvariantCulture, "The column {0} in table {1} has an unsupported type ({2}). The column is removed from the schema and cannot be used.", columnName, tableName, externalColumnType);
								}
								continue;
							}
							MutableDataColumnSchema dataColumnSchema = mutableDataTableSchema.AddColumn(columnName, internalType);

							// The column label serves as both the display name and the Description
							// attribute.
							dataColumnSchema.DisplayName = column.StringAttributes[SqlDesc.Label];
							dataColumnSchema.Attributes.Add("ExternalDataType", column.StringAttributes[SqlDesc.TypeName]);
							dataColumnSchema.Attributes.Add("ExternalPrecision", ((int)column.NumericAttributes[SqlDesc.Precision]).ToString(CultureInfo.InvariantCulture));
							dataColumnSchema.Attributes.Add("ExternalScale", ((int)column.NumericAttributes[SqlDesc.Scale]).ToString(CultureInfo.InvariantCulture));
							dataColumnSchema.Attributes.Add("Description", column.StringAttributes[SqlDesc.Label]);
							// Any nonzero searchability, such as 2, gives "True"; 0 gives "False".
							dataColumnSchema.Attributes.Add("SupportsDataOnDemandFilter", ((short)column.NumericAttributes[SqlDesc.Searchable] != 0).ToString(CultureInfo.InvariantCulture));
							dataColumnSchema.Attributes.Add("ODBC.Searchable", ((WherePredicate)((short)column.NumericAttributes[SqlDesc.Searchable])).ToString());
							// The type code is written as 16-bit hex: 12 becomes "C", and -9
							// becomes "FFF7".
							dataColumnSchema.Attributes.Add("ODBC.TypeCode", ((short)column.NumericAttributes[SqlDesc.Type]).ToString("X", CultureInfo.InvariantCulture));
							dataColumnSchema.Attributes.Add("ODBC.TableName", tableIdentifier.Attributes["ODBC.TableName"]);
						}
					}

					mutableDataTableSchemas.Add(mutableDataTableSchema);
				}

				// Schemas are converted to immutable form only after every table has been read,
				// and they keep the input order.
				tableSchemas = mutableDataTableSchemas.Select(t => t.AsImmutable()).ToList().AsReadOnly();
				return null;
			}
		}

		private void FormatWhereQuery(StringBuilder query, TableIdentifier tableIdentifier) {
			query.Append("SELECT * FROM ");
			this.tableReferenceFormatter.Format(query, tableIdentifier.Attributes["ODBC.TableCatalog"],
				tableIdentifier.Attributes["ODBC.SchemaName"], tableIdentifier.Attributes["ODBC.TableName"]);
			// The always-false predicate yields the column metadata without fetching any rows.
			query.Append(" WHERE 1 = 0");
		}

		private void FormatLimitQuery(StringBuilder query, TableIdentifier tableIdentifier) {
			query.Append("SELECT * FROM ");
			this.tableReferenceFormatter.Format(query, tableIdentifier.Attributes["ODBC.TableCatalog"],
				tableIdentifier.Attributes["ODBC.SchemaName"], tableIdentifier.Attributes["ODBC.TableName"]);
			query.Append(" LIMIT 0");
		}
	}
}
