/*
 * Turns a SqlQuery into SQL text for the Salesforce driver through a visitor, with double-quoted
 * identifiers and single-quoted strings. Date and time literals become CAST expressions, tables
 * are written by display name, wide NUMERIC columns are cast to DOUBLE and row limits use TOP.
 * When the FROM table is marked as a procedure, the query becomes an ODBC call escape and the
 * visitor records which procedure column feeds each selected column. FormatQuery returns that list
 * as ordinals, or identity ordinals otherwise.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	internal static class SalesforceQueryFormatter
	{
		public static string FormatQuery(SqlQuery query, DataSchema schema, out IReadOnlyList<int> columnOrdinals)
		{
			var visitor = new SalesforceQueryFormatterVisitor(schema, query.Parameters);
			var formattedQuery = visitor.FormatQuery(query);

			// StoredProcedureColumnOrdinals will contain column ordinals in the order they needs to be reordered in the result - or null if no reordering is needed
			columnOrdinals = visitor.StoredProcedureColumnOrdinals ?? Enumerable.Range(0, query.SelectClause.Columns.Count).ToList();
			return formattedQuery;
		}

		private class SalesforceQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			public SalesforceQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters) :
				base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.None, schema, parameters)
			{
			}

			public IReadOnlyList<int> StoredProcedureColumnOrdinals { get; private set; }

			public override void Visit(SqlDateTimeValue value)
			{
				// The double-quoted parts of the format string are copied literally, so only the
				// date and time fields are filled in between Cast(' and ' As Timestamp).
				Append(value.Value.ToString("\"Cast('\"yyyy-MM-dd HH:mm:ss.fff\"' As Timestamp)\"", CultureInfo.InvariantCulture));
			}

			public override void Visit(SqlDateValue value)
			{
				Append(value.Value.ToString("\"Cast('\"yyyy-MM-dd\"' As Date)\"", CultureInfo.InvariantCulture));
			}

			public override void Visit(SqlTimeValue value)
			{
				Append(value.Value.ToString("\"Cast('\"HH:mm:ss.fff\"' As Time)\"", CultureInfo.InvariantCulture));
			}

			public override void Visit(SqlTableName tableName)
			{
				// The table is looked up by its name in the schema, and its display name is
				// written instead.
				var table = DataSchema.Tables[tableName.Name];
				AppendIdentifier(table.DisplayName);
			}

			public override void Visit(SqlColumnName columnName)
			{
				// Precision minus scale is checked, for example precision 38 and scale 2 gives 36,
				// which is over 28 and is cast to DOUBLE, while 18 and 4 gives 14 and is written
				// as is. int.Parse throws if either attribute is missing or not a number.
				if (columnName.Metadata != null && columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out var externalDataType) && externalDataType == "NUMERIC")
				{
					var externalPrecision = int.Parse(columnName.Metadata.Attributes["ExternalPrecision"], CultureInfo.InvariantCulture);
					var externalScale = int.Parse(columnName.Metadata.Attributes["ExternalScale"], CultureInfo.InvariantCulture);
					if (externalPrecision - externalScale > 28)
					{
						Append("CAST(");
						base.Visit(columnName);
						Append(" AS DOUBLE)");
						return;
					}
				}

				base.Visit(columnName);
			}

			public override void Visit(SqlQuery query)
			{
				// A table is found only when the FROM clause names a table; any other reference
				// gives null and the base formatting.
				var table = (query.FromClause.TableReference as SqlTableNameReference) switch
				{
					SqlTableNameReference { TableName: { Name: { } name } } => DataSchema.Tables[name],
					var _ => null
				};

				if (table != null && table.Attributes.ContainsKey("IsProcedure"))
				{
					// Only the call escape is written, for example {call "Proc"}; the select list
					// and other clauses are not formatted.
					Append("{call ");
					AppendIdentifier(table.DisplayName);
					Append("}");

					// Build a list of columns to reorder the dataframe
					var orderedColumns = new List<int>();
					var columnNames = table.Columns.Select(c => c.Name).ToList();
					// Each select expression must name exactly one column or Single throws, and
					// IndexOf gives -1 for a name not among the procedure's columns. For example
					// procedure columns A, B, C and a select of C, A give ordinals 2, 0.
					foreach (var name in query.SelectClause.Columns.Select(expr => ColumnNamesFinder.Find(expr).Single()))
						orderedColumns.Add(columnNames.IndexOf(name));
					StoredProcedureColumnOrdinals = orderedColumns;
				}
				else
				{
					base.Visit(query);
				}
			}

			protected override void AppendTopClause(int numberOfRows)
			{
				// The trailing space keeps the count apart from what follows, as in TOP 10
				// followed by the column list.
				Append("TOP ");
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
				Append(" ");
			}

			/// <summary>
			/// Collects column names that occurs in the visited query.
			/// </summary>
			private class ColumnNamesFinder : SqlQueryWalker
			{
				/// <summary>
				/// A set, so an expression naming the same column twice, such as A + A, still
				/// yields one name for the Single check.
				/// </summary>
				private readonly ISet<string> foundNames = new HashSet<string>();

				public static IEnumerable<string> Find(SqlTreeNode node)
				{
					var finder = new ColumnNamesFinder();
					node.Accept(finder);
					return finder.foundNames;
				}

				public override void Visit(SqlColumnName columnName)
				{
					foundNames.Add(columnName.ColumnName);
				}
			}
		}
	}
}
