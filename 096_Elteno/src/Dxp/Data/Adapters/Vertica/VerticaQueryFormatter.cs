using JetBrains.Annotations;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
	/// <summary>
	/// Handles specific SQL differences in the Vertica dialect.
	/// </summary>
	internal static class VerticaQueryFormatter
	{
		/// <summary>
		/// Formats the query into valid vertica sql.
		/// </summary>
		/// <param name="query">The query to format.</param>
		/// <param name="schema">The database schema.</param>
		/// <param name="mapping">The table name and column name mappings.</param>
		/// <param name="parameters">The output dictionary of parameters.</param>
		/// <returns>A formatted query.</returns>
		[CanBeNull]
		public static string FormatQuery([NotNull] SqlQuery query, [NotNull] DataSchema schema, [CanBeNull] Dictionary<string, VerticaQualifiedTableName> mapping, [NotNull] out Dictionary<string, SqlConstantValue> parameters)
		{
			var formatter = new VerticaQueryFormatterVisitor(schema, query.Parameters, mapping);
			var tmp = formatter.FormatQuery(query);
			parameters = new Dictionary<string, SqlConstantValue>();
			foreach (var item in formatter.PreparedStatementValues)
			{
				parameters[item.Item1] = item.Item2;
			}
			return tmp;
		}

		/// <summary>
		/// Returns a visitor that is properly initialized for formatting SQL expressions.
		/// </summary>
		/// <returns>A visitor that is properly initialized for formatting SQL expressions.</returns>
		public static SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, SqlParameterCollection parameters)
		{
			return new VerticaQueryFormatterVisitor(schema?.DataSchema, parameters, ((VerticaAdapterSchemaInfo)schema?.AdapterSchemaInfo)?.TableMapping);
		}

		private class VerticaQueryFormatterVisitor : SqlQueryFormatterVisitor
		{
			/// <summary>
			/// Contains mappings from table names and column names in the <see cref="DataTableSchema"/> to the table names and column names in the underlying database.
			/// </summary>
			private readonly Dictionary<string, VerticaQualifiedTableName> mapping;

			/// <summary>
			/// Instantiates the visitor.
			/// </summary>
			/// <param name="schema">The schema for which the queries will be formatted.</param>
			/// <param name="parameters">Parameters to passed along with the SQL expressions to the query; may be null.</param>
			/// <param name="mapping">The mappings from table names and column names in the <see cref="DataTableSchema"/> to the table names and column names in the underlying database.</param>
			public VerticaQueryFormatterVisitor(DataSchema schema, SqlParameterCollection parameters, Dictionary<string, VerticaQualifiedTableName> mapping)
				: base(SqlQueryFormatter.IdentifierEscapeCharacterType.DoubleQuote, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote, SqlQueryFormatter.Formatting.None, SqlQueryFormatter.PreparedStatementMode.None, schema, parameters)
			{
				NamedParameterCharacter = ":";
				this.mapping = mapping;
			}

			public override void Visit(SqlSelectClause selectClause)
			{
				IndentSection();
				Append(selectClause.Distinct ? "SELECT DISTINCT " : "SELECT ");
				if (selectClause.Columns.Count > 0)
				{
					AppendColumnReferences(selectClause.Columns);
				}
				else
				{
					Append("*");
				}
			}

			public override void Visit(SqlTruthValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				if (value.Value != null)
				{
					Append(value.Value.GetValueOrDefault() ? "TRUE" : "FALSE");
				}
				else
				{
					Append("NULL");
				}
			}

			public override void Visit(SqlTableNameReference tableName)
			{
				if (mapping == null)
				{
					base.Visit(tableName);
					return;
				}

				// Write out an alias that can be used to reference columns
				// in the query.
				tableName.TableName.Accept(this);
				if (string.IsNullOrEmpty(tableName.Alias))
				{
					Append(" AS ");
					AppendIdentifier(tableName.TableName.Name);
				}
				else
				{
					Append(" AS ");
					AppendIdentifier(tableName.Alias);
				}
			}

			public override void Visit(SqlTableName tableName)
			{
				if (DataSchema.Tables.TryGet(tableName.Name, out DataTableSchema table) && table.IsCustomQuery)
				{
					AppendLeftParenthesis();
					SqlQueryFormatter.PreparedStatementMode oldMode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
					FormatCustomQuery(table.CustomQuery);
					SetPreparedStatementMode(oldMode);
					AppendRightParenthesis();
				}
				else if (mapping == null || !mapping.TryGetValue(tableName.Name, out VerticaQualifiedTableName actualTableName))
				{
					base.Visit(tableName);
				}
				else
				{
					AppendIdentifier(actualTableName.SchemaName);
					Append(".");
					AppendIdentifier(actualTableName.TableName);
				}
			}

			public override void Visit(SqlQuery query)
			{
				base.Visit(query);
				if (query.SelectClause.TopClause != null)
				{
					AppendTopClause(query.SelectClause.TopClause.GetValueOrDefault());
				}
			}

			public override void Visit(SqlColumnName columnName)
			{
				AppendIdentifier(columnName.TableName);
				Append(".");
				AppendIdentifier(columnName.ColumnName);
			}

			public override void Visit(SqlBitType bitType)
			{
				Append("BOOLEAN");
			}

			public override void Visit(SqlDateTimeValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				var timestampString = value.ExpectedExternalTypeInfo?.Precision != null
					? string.Format(CultureInfo.InvariantCulture, $"{{0:yyyy-MM-dd HH:mm:ss{(value.ExpectedExternalTypeInfo.Precision.Value > 0 ? "." + new string('f', value.ExpectedExternalTypeInfo.Precision.Value) : string.Empty)}}}", value.Value)
					: string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.ffffff}", value.Value);

				Append(string.Format(CultureInfo.InvariantCulture, "TIMESTAMP '{0}'", timestampString));
			}

			public override void Visit(SqlTimeValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				var timeString = value.ExpectedExternalTypeInfo?.Precision != null
					? value.Value.ToString($"HH:mm:ss{(value.ExpectedExternalTypeInfo.Precision.Value > 0 ? "." + new string('f', value.ExpectedExternalTypeInfo.Precision.Value) : string.Empty)}", CultureInfo.InvariantCulture)
					: string.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.ffffff}", value.Value);
				Append(string.Format(CultureInfo.InvariantCulture, "TIME '{0}'", timeString));
			}

			public override void Visit(SqlTimeSpanValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				var timeSpan = value.Value;
				string negation;

				if (timeSpan.Ticks < 0)
				{
					timeSpan = timeSpan - timeSpan - timeSpan;
					negation = "-";
				}
				else
				{
					negation = string.Empty;
				}

				switch ((value.ExpectedExternalTypeInfo?.TypeName ?? string.Empty).ToUpperInvariant())
				{
					case "INTERVAL DAY":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' DAY", negation, timeSpan.ToString("dd", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL DAY TO HOUR":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' DAY TO HOUR", negation, timeSpan.ToString(@"dd\ hh", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL DAY TO MINUTE":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' DAY TO MINUTE", negation, timeSpan.ToString(@"dd\ hh\:mm", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL DAY TO SECOND":
					case "INTERVAL":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' DAY TO SECOND", negation, timeSpan.ToString(@"dd\ hh\:mm\:ss", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL HOUR":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' HOUR", negation, timeSpan.ToString("hh", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL HOUR TO MINUTE":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' HOUR TO MINUTE", negation, timeSpan.ToString(@"hh\:mm", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL HOUR TO SECOND":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' HOUR TO SECOND", negation, timeSpan.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL MINUTE":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' MINUTE", negation, timeSpan.ToString("mm", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL MINUTE TO SECOND":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' MINUTE TO SECOND", negation, timeSpan.ToString(@"mm\:ss", CultureInfo.InvariantCulture)));
						break;
					case "INTERVAL SECOND":
						Append(Strings.FormatInvariant("INTERVAL {0}'{1}' SECOND", negation, timeSpan.ToString("ss", CultureInfo.InvariantCulture)));
						break;
					default:
						Append(Strings.FormatInvariant("'{0}'", value.Image));
						break;
				}
			}

			public override void Visit(SqlDateValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				base.Visit(value);
			}

			public override void Visit(SqlFloatingPointValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				base.Visit(value);
			}

			public override void Visit(SqlIntegerValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				base.Visit(value);
			}

			public override void Visit(SqlLiteralValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				base.Visit(value);
			}

			public override void Visit(SqlStringValue value)
			{
				if (TryFormatForPreparedStatement(value)) return;

				base.Visit(value);
			}

			public override void Visit(SqlRowValueExpression sqlRowValueExpression)
			{
				AppendLeftParenthesis();
				AppendCommaSeparated(sqlRowValueExpression.Components);
				AppendRightParenthesis();
			}

			public override void Visit(SqlFunctionCall functionCall)
			{
				switch (functionCall.Name.ToUpperInvariant())
				{
					case "NOPARAMETERIZATION":
						SqlQueryFormatter.PreparedStatementMode mode = SetPreparedStatementMode(SqlQueryFormatter.PreparedStatementMode.None);
						functionCall.Parameters.Single().Accept(this);
						SetPreparedStatementMode(mode);
						return;
					case "MAKEUTF8":
						if (functionCall.Parameters.Count > 1)
						{
							if (!(functionCall.Parameters[1] is SqlStringValue replacementString))
								throw ExceptionHelper.Exception(
									DataAdapterMethodError.CreateKnownRuntimeError(
										Localization.Format(Properties.Resources.VerticaFunctionParameterAssignmentError, "replacement_string")));

							AppendWithPadding(functionCall.Name, leftPadding: false, rightPadding: false);
							AppendLeftParenthesis();
							functionCall.Parameters[0].Accept(this);
							Append(string.Format(CultureInfo.InvariantCulture, " USING PARAMETERS {0}=", "replacement_string"));
							replacementString.Accept(this);
							AppendRightParenthesis();
							return;
						}

						break;
				}

				base.Visit(functionCall);
			}

			protected override void AppendTopClause(int numberOfRows)
			{
				Append(" LIMIT ");
				Append(numberOfRows.ToString(CultureInfo.InvariantCulture));
			}
		}
	}
}
