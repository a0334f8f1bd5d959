namespace Elteno.Dxp.Data.Access.Query.Visitors {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;


	/// <summary>
	/// Annotates a query with external types.
	/// </summary>
	[DataAccessApi]
	public sealed class DataSchemaAnnotationVisitor : CopyVisitor {
		/// <summary>
		/// First pass of the annotation: walks the whole query only to collect alias-to-table
		/// mappings, so that columns met later in the second pass can be resolved whatever their
		/// position in the tree.
		/// </summary>
		class TableAliasVisitor : SqlQueryWalker {
			private readonly Dictionary<string, string> aliasToTableName;

			public TableAliasVisitor(Dictionary<string, string> aliasToTableName) {
				this.aliasToTableName = aliasToTableName;
			}

			public override void Visit(SqlTableNameReference tableNameReference) {
				if (!string.IsNullOrWhiteSpace(tableNameReference.Alias)) {
					// A later alias with the same name overwrites an earlier one, so only the last
					// table bound to an alias is remembered.
					aliasToTableName[tableNameReference.Alias] = tableNameReference.TableName.Name;
				}
				base.Visit(tableNameReference);
			}
		}


		private readonly Dictionary<string, string> aliasToTableName;
		private readonly DataSchema dataSchema;
		private readonly ISet<string> referencedTables;


		private DataSchemaAnnotationVisitor(DataSchema dataSchema, Dictionary<string, string> aliasToTableName) {
			this.aliasToTableName = aliasToTableName;
			this.dataSchema = dataSchema;
			referencedTables = new HashSet<string>();
		}


		/// <summary>
		/// Executes an annotation of the query with external types.
		/// </summary>
		/// <param name="query">The query to annotate.</param>
		/// <param name="dataSchema">The data schema to use when annotating.</param>
		/// <returns>A new query with information about external types.</returns>
		public static SqlQuery Execute(SqlQuery query, DataSchema dataSchema) {
			return AnnotateQuery(query, dataSchema);
		}


		/// <summary>
		/// Visits a <see cref="SqlTableName"/> node in the SQL tree.
		/// </summary>
		/// <param name="tableName">The table name node to visit.</param>
		public override void Visit(SqlTableName tableName) {
			referencedTables.Add(tableName.Name);
			base.Visit(tableName);
		}

		/// <summary>
		/// Visits a <see cref="SqlParameterCollection"/> node in the SQL tree.
		/// </summary>
		/// <param name="parameters">The parameter collection to visit.</param>
		public override void Visit(SqlParameterCollection parameters) {
			var newParameters = new Dictionary<string, SqlParameterValue>();

			// Add all named parameters from all key columns to get fallback external types.
			var allNamedParameters = new SortedDictionary<string, DataTableNamedParameter>();
			// Only tables actually named in the query contribute fallbacks; when two tables define
			// a parameter with the same name, the first one enumerated wins.
			foreach (DataTableNamedParameter namedParameter in dataSchema.Tables.Where(t => referencedTables.Contains(t.Name)).SelectMany(t => t.NamedParameters)) {
				if (!allNamedParameters.ContainsKey(namedParameter.Name)) {
					allNamedParameters.Add(namedParameter.Name, namedParameter);
				}
			}

			foreach (KeyValuePair<string, SqlParameterValue> parameter in parameters) {
				ExternalTypeInfo externalType = parameter.Value.ExternalType;

				// Use fallback external type when we do not have any info.
				DataTableNamedParameter namedParameter;
				// An external type already on the parameter always takes precedence; the schema
				// fallback is used only when it is null.
				if (externalType == null && allNamedParameters.TryGetValue(parameter.Key, out namedParameter)) {
					externalType = namedParameter.ExternalType;
				}

				newParameters.Add(parameter.Key, new SqlParameterValue(parameter.Value.ValueType, externalType, parameter.Value.Values));
			}

			// Pushes a rebuilt collection rather than calling the base visit, so the original
			// parameter values are carried over unvisited.
			Stack.Push(new SqlParameterCollection(newParameters));
		}

		/// <summary>
		/// Visits a <see cref="SqlColumnName"/> node in the SQL tree.
		/// </summary>
		/// <param name="columnName">The column name node to visit.</param>
		public override void Visit(SqlColumnName columnName) {
			string tableName = columnName.TableName;
			// Alias resolution and schema lookup both need a table name, so an unqualified column
			// is rejected instead of guessed.
			if (string.IsNullOrEmpty(tableName)) {
				throw ExceptionHelper.InvalidOperation("Attempt to annotate column without a table name.");
			}

			// Follow aliases to find the real table name.
			while (aliasToTableName.TryGetValue(tableName, out string refereeTableName)) {
				if (tableName == refereeTableName) {
					break;
				}
				tableName = refereeTableName;
			}

			string columnNameAsString = columnName.ColumnName;

			// when preparing data table requests, the previous requests are reference within the
			// query (eg. in join clauses) as columns from one table.
			if (dataSchema.Tables.TryGet(tableName, out DataTableSchema targetTable) && targetTable.Columns.TryGet(columnNameAsString, out DataColumnSchema targetColumn)) {
				// Annotate the column name if it is known in the data schema.
				Stack.Push(new SqlColumnName(columnName.TableName, columnNameAsString, columnName.ExpectedType, targetColumn));
			} else {
				// Unknown
				targetColumn = new DataColumnSchema(columnNameAsString, columnNameAsString, columnNameAsString, string.Empty,
					columnName.ExpectedType, new Dictionary<string, string>(), new Dictionary<string, string>());
				// Columns that are not in the schema still get a schema whose names all equal the
				// column name and whose attribute maps are empty, so later steps never see null
				// metadata. The pushed node keeps the original, possibly aliased, table name.
				Stack.Push(new SqlColumnName(columnName.TableName, columnNameAsString, columnName.ExpectedType, targetColumn));
			}
		}


		/// <summary>
		/// Executes an annotation of the query with external types.
		/// </summary>
		/// <param name="query">The query to annotate.</param>
		/// <param name="dataSchema">The data schema to use when annotating.</param>
		/// <returns>A new query with information about external types.</returns>
		internal static SqlQuery AnnotateQuery(SqlQuery query, DataSchema dataSchema) {
			var aliasToTableName = new Dictionary<string, string>();
			var aliasVisitor = new TableAliasVisitor(aliasToTableName);
			// Aliases must all be known before annotation starts, which is why the query is walked
			// twice.
			query.Accept(aliasVisitor);

			var visitor = new DataSchemaAnnotationVisitor(dataSchema, aliasToTableName);
			query.Accept(visitor);
			return (SqlQuery)visitor.Result;
		}
	}
}
