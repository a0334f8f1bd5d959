namespace Elteno.Dxp.Data.Adapters.Vertica
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Query.Visitors;
	using Elteno.Dxp.Data.Adapters.Internals.Tabular;
	using Elteno.Dxp.Data.Adapters.Vertica.Properties;

	/// <summary>
	/// Query transformation rules for Vertica
	/// </summary>
	internal sealed class VerticaQueryTransformer : TabularQueryTransformer
	{
		/// <summary>
		/// Gets query transformations for Vertica.
		/// </summary>
		/// <returns>A list of transformations</returns>
		protected override IEnumerable<(string, Func<SqlQuery, SqlQuery>)> GetQueryTransformations()
		{
			yield return (nameof(UnnestSqlQueryTransformation), UnnestSqlQueryTransformation.Unnest);
			yield return (nameof(ConstantFoldingAndPropagation), ConstantFoldingAndPropagation.Execute);
			yield return (nameof(SqlQuerySimplifier), SqlQuerySimplifier.Simplify);
			// Identifiers are limited to 128 characters; the renaming map is discarded.
			yield return (nameof(LimitIdentifierNameLengths), query => LimitIdentifierNameLengths.Transform(query, 128, out var _));
			yield return (nameof(ExternalTypePropagation), ExternalTypePropagation.Execute);
			// Runs last so the Vertica rewrites see the unnested, simplified query with external
			// types already attached.
			yield return (nameof(VerticaQueryTransformerVisitor), VerticaQueryTransformerVisitor.TransformQuery);
		}

		/// <summary>
		/// Transforms SqlQuery into a Vertica-compliant SqlQuery.
		/// </summary>
		private sealed class VerticaQueryTransformerVisitor : CopyVisitor
		{
			private static readonly ILog Logger = LogManager.GetLogger(typeof(VerticaQueryTransformerVisitor));

			/// <summary>
			/// Transforms an SqlQuery into a Vertica-compliant SqlQuery.
			/// </summary>
			public static SqlQuery TransformQuery(SqlQuery query)
			{
				var vertica = new VerticaQueryTransformerVisitor();
				query = RowValuesTransformation.ExtractNullComparisons(query);
				if(Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after null comparisons have been extracted: {0}", query);
				}

				query.Accept(vertica);
				// The visitor builds its output on a stack, so Result is the root pushed for the
				// query; the cast yields null if that root is not an SqlQuery.
				return vertica.Result as SqlQuery;
			}

			/// <summary>
			/// Visits the query
			/// </summary>
			public override void Visit(SqlQuery query)
			{
				//Manual transformation of "Add columns" (to data tables with no preexisting columns). The Group By clause needs to be replicated as expressions in the Select clause.
				if(null != query.GroupByClause && null != query.SelectClause && query.GroupByClause.Columns.Count > 0 && query.GroupByClause.Columns.Count != query.SelectClause.Columns.Count)
				{
					//Assuming that the select clause is ordered so that the columns representing the group by expressions come before the actual aggregate columns.
					//Break the loop when we find that it's not the case, for safety.
					var groupByColumns = new List<SqlColumnReference>();
					foreach(var sqlColumnReference in query.SelectClause.Columns)
					{
						if((sqlColumnReference.Expression is SqlColumnName) || (sqlColumnReference.Expression is SqlSubquery))
						{
							//Column/subquery directly matching the GroupBy expression
							groupByColumns.Add(SqlQueryFactory.CreateColumnReference(sqlColumnReference.Expression));
						}
						else
						{
							// Stops at the first non-column expression, so group by columns placed
							// after an aggregate are never collected.
							break; //Aggregate expression, which means that no more group by expressions will be found in the Select clause.
						}
					}

					// Only when every select column is a plain column or subquery is the select
					// list copied into the group by; a single aggregate column leaves the query to
					// the base visitor unchanged.
					if(groupByColumns.Count == query.SelectClause.Columns.Count)
					{
						// The number of checked Group By columns equals all columns in the Select list: this is a special case and it is safe to add all of them as Group By expressions. 
						var groupBy = SqlQueryFactory.CreateGroupByClause(groupByColumns);
						var transformedQuery = SqlQueryFactory.CreateQuery(query.SelectClause, query.FromClause, query.WhereClause, groupBy, query.HavingClause, query.OrderByClause);
						// The rebuilt query is handed to the base visit, so its child clauses are
						// visited by this visitor as well.
						base.Visit(transformedQuery);
						return;
					}
				}

				base.Visit(query);
			}

			/// <summary>
			/// Visits the set function call
			/// </summary>
			public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
			{
				// Vertica lacks the FIRST and LAST set functions, but implementing them is easy, as they can be rewritten to equivalent MIN/MAX set functions over the arguments.
				switch(sqlSetFunctionCall.Name.ToUpperInvariant())
				{
					case "FIRST":
						// FIRST becomes MIN over the same parameter with the expected type kept,
						// so the result is the smallest value, not the first row's value.
						sqlSetFunctionCall = SqlQueryFactory.CreateMinFunction(sqlSetFunctionCall.Parameter, false, sqlSetFunctionCall.ExpectedType);
						break;
					case "LAST":
						sqlSetFunctionCall = SqlQueryFactory.CreateMaxFunction(sqlSetFunctionCall.Parameter, false, sqlSetFunctionCall.ExpectedType);
						break;
				}

				base.Visit(sqlSetFunctionCall);
			}

			/// <summary>
			/// Visits the function call
			/// </summary>
			public override void Visit(SqlFunctionCall sqlFunctionCall)
			{
				// 'SN' means 'SafeNull', and is used to create const columns when there are no columns in the original table.
				if(sqlFunctionCall.Name.ToUpperInvariant() == "SN")
				{
					// SN is replaced by COALESCE over all its parameters; the name match ignores
					// case.
					Stack.Push(SqlQueryFactory.CreateCoalesceFunction(sqlFunctionCall.Parameters, sqlFunctionCall.ExpectedType));
					return;
				}

				base.Visit(sqlFunctionCall);
			}

			/// <summary>
			/// Visits the SqlColumnName
			/// </summary>
			public override void Visit(SqlColumnName columnName)
			{
				// Columns without metadata or without an ExternalDataType attribute are copied
				// unchanged.
				if (columnName.Metadata == null || !columnName.Metadata.Attributes.TryGetValue("ExternalDataType", out var externalDataType))
				{
					base.Visit(columnName);
					return;
				}

				// A null attribute value is treated as empty and falls through to the default
				// branch.
				switch ((externalDataType ?? string.Empty).ToUpperInvariant())
				{
					case "TIME WITHOUT TIME ZONE":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateTimeType(), DataValueType.Time));
						return;
					case "TIMETZ":
					case "TIME WITH TIME ZONE":
						// Time zone aware columns are shifted to the local offset before the cast
						// drops the zone.
						Stack.Push(SqlQueryFactory.CreateCast(AtTimezone(columnName), SqlQueryFactory.CreateTimeType(), DataValueType.Time));
						return;
					case "TIMESTAMP WITHOUT TIME ZONE":
						Stack.Push(SqlQueryFactory.CreateCast(columnName, SqlQueryFactory.CreateDateTimeType(), DataValueType.DateTime));
						return;
					case "TIMESTAMPTZ":
					case "TIMESTAMP WITH TIME ZONE":
						Stack.Push(SqlQueryFactory.CreateCast(AtTimezone(columnName), SqlQueryFactory.CreateDateTimeType(), DataValueType.DateTime));
						return;
					default:
						// Pushes the original node instead of a copy, so unmatched columns are
						// shared with the input tree.
						Stack.Push(columnName);
						break;
				}
			}

			private static SqlExpression AtTimezone(SqlExpression columnName)
			{
				// The offset is read from this machine's clock when the query is built, e.g.
				// "02:00:00" for UTC+2, so results depend on the server's time zone and daylight
				// saving state at that moment.
				var timezoneDiffAsString = SqlQueryFactory.CreateValue(DateTimeOffset.Now.Offset.ToString(), DataValueType.String, null);
				// The offset is wrapped in NOPARAMETERIZATION so it goes into the SQL text rather
				// than becoming a parameter.
				var noParameterizationFunction = SqlQueryFactory.CreateFunctionCall("NOPARAMETERIZATION", new List<SqlExpression>() { timezoneDiffAsString }, timezoneDiffAsString.ExpectedType);
				// Use postfix because DEFAULT_TIMEZONE isn't normally specified in Timestamptz as Vertica default parameter. 
				return SqlQueryFactory.CreateBinaryOperatorExpression("AT TIMEZONE INTERVAL", columnName, noParameterizationFunction, columnName.ExpectedType);
			}
		}
	}
}
