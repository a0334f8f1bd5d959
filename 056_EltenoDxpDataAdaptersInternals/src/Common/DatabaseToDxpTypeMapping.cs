using System.Collections.Generic;
using System.Data.Common;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	/// <summary>
	/// Adds tables of a database to a schema, each with the columns whose external data types a
	/// <see cref="DatabaseTypeConverter"/> converts to a <see cref="DataValueType"/>.
	/// </summary>
	internal sealed class DatabaseToDxpTypeMapping {
		private readonly ILog logger;
		private readonly MutableDataSchema schema;
		private readonly DatabaseTypeConverter converter;

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		/// <param name="logger">The logger of the calling adapter.</param>
		/// <param name="schema">The schema that the tables are added to.</param>
		/// <param name="converter">The converter of the columns' types.</param>
		public DatabaseToDxpTypeMapping(ILog logger, MutableDataSchema schema, DatabaseTypeConverter converter) {
			this.logger = logger;
			this.schema = schema;
			this.converter = converter;
		}

		/// <summary>
		/// Reads the columns of each table from the connection's "Columns" metadata collection and
		/// adds the table to the schema with the columns whose types convert; a column whose type
		/// does not convert is left out.
		/// </summary>
		/// <param name="tableNames">The names of the tables.</param>
		/// <param name="connection">An open connection.</param>
		/// <param name="database">The database (schema) the tables are in, or null for any.</param>
		/// <exception cref="DataAdapterMethodException">The metadata could not be read.</exception>
		public void MapToDxpTypes(IList<string> tableNames, DbConnection connection, string database) {
			converter.InitNetMapping(connection);
			foreach (string tableName in tableNames) {
				DataTable columns;
				DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "Columns", new[] { null, database, tableName }, out columns, logger);
				if (error != null) {
					throw new DataAdapterMethodException(error);
				}

				MutableDataTableSchema table = schema.AddTable(tableName, tableName);
				foreach (DataRow row in columns.Rows) {
					var metadata = new MetadataInfo(row);
					DataValueType type = converter.Convert(metadata);
					if (type == null) {
						continue;
					}

					var column = table.AddColumn(metadata.ColumnName, type);
					column.Attributes.Add("ExternalDataType", metadata.ExternalDataType);
				}
			}
		}
	}
}
