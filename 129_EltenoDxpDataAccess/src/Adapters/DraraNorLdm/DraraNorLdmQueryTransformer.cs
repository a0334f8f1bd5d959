/*
 * Rewrites a generic SQL query tree into the form this adapter's backend accepts, and returns an
 * LdmSqlQuery that pairs the rewritten query with a separately extracted time-range clause.
 * Transform first unnests the query and replaces GROUP BY expressions, then runs this copy
 * visitor, whose overrides rebuild selected nodes: LIKE becomes a regex match or a
 * case-insensitive equality, function names are aliased or expanded, simple CASE becomes searched
 * CASE, typed NULLs are cast, and unsupported constants or casts raise errors. A stack of FROM
 * clauses, pushed and popped per query, lets the GROUP BY check and the default ORDER BY consult
 * the table schema of the query being visited.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	[DoNotUseOutsideAssembly]
	internal sealed class
		DraraNorLdmQueryTransformer : CopyVisitor
	{
		/// <summary>
		/// Table attribute read by the GROUP BY check; a missing attribute or a value equal to
		/// "True", ignoring case, means expressions are allowed.
		/// </summary>
		public const string SupportsGroupByExpressionsAttributeName = "SupportsGroupByExpression";
		/// <summary>
		/// Set while visiting a WHERE clause; a later WHERE clause that yields a when clause
		/// overwrites an earlier one, and Transform reads it only after the whole visit.
		/// </summary>
		private SqlBetweenExpression whenClause;
		private readonly DataSchema schema;
		/// <summary>
		/// Holds one FROM clause per SqlQuery being visited, so nested queries see their own table
		/// on top.
		/// </summary>
		private readonly Stack<SqlFromClause> currentFromClause;

		private DraraNorLdmQueryTransformer(DataSchema schema)
		{
			this.schema = schema;
			currentFromClause = new Stack<SqlFromClause>();
		}

		public static LdmSqlQuery Transform(SqlQuery query, DataSchema schema)
		{
			// Unnesting and GROUP BY replacement run before this visitor, so every override here
			// sees their output rather than the caller's query.
			var replacedGroupBys = GroupByExpressionsReplacer.Execute(UnnestSqlQueryTransformation.UnnestAggressive(query));
			var visitor = new DraraNorLdmQueryTransformer(schema);
			replacedGroupBys.Accept(visitor);
			SqlQuery newQuery = (SqlQuery)visitor.Result;
			// Null when no WHERE clause produced a when clause.
			SqlBetweenExpression whenClause = visitor.whenClause;
			return new LdmSqlQuery(newQuery, whenClause);
		}

		private static readonly SqlConstantValue Zero = SqlQueryFactory.CreateValue(0L, DataValueType.Int);
		private static readonly SqlConstantValue One = SqlQueryFactory.CreateValue(1L, DataValueType.Int);
		private static readonly SqlFunctionCall Now = SqlQueryFactory.CreateFunctionCall("now", Array.Empty<SqlExpression>(), DataValueType.DateTime);
		private static readonly SqlFunctionCall Today = SqlQueryFactory.CreateFunctionCall("today", Array.Empty<SqlExpression>(), DataValueType.DateTime);
		/// <summary>
		/// Expands to today() - days(1), built once and reused for every YESTERDAY call.
		/// </summary>
		private static readonly SqlExpression Yesterday= SqlQueryFactory.CreateBinaryOperatorExpression("-", Today, SqlQueryFactory.CreateFunctionCall("days", new SqlExpression[] { One }, DataValueType.Int), DataValueType.DateTime);
		/// <summary>
		/// Static initializers run in textual order, so Now must stay declared above these fields
		/// or GetCurrentDatePart would wrap a null argument.
		/// </summary>
		private static readonly SqlFunctionCall CurrentYear = GetCurrentDatePart("get_year");
		private static readonly SqlFunctionCall CurrentMonth = GetCurrentDatePart("get_month");
		/// <summary>
		/// Built from the current year and month, with One and three Zero values as the remaining
		/// arguments.
		/// </summary>
		private static readonly SqlFunctionCall ThisMonth = SqlQueryFactory.CreateFunctionCall("from_localtime", new SqlExpression[] { CurrentYear, CurrentMonth, One, Zero, Zero, Zero }, DataValueType.DateTime);

		private static SqlFunctionCall GetCurrentDatePart(string datePartFunctionName)
		{
			return SqlQueryFactory.CreateFunctionCall(datePartFunctionName, new SqlExpression[] { Now }, DataValueType.Int);
		}

		public override void Visit(SqlWhereClause whereClause)
		{
			SqlWhereClause transformedWhereClause;
			SqlBetweenExpression extractedWhenClause;
			// Splits the WHERE clause into the ordinary condition and the extracted
			// between-expression; either output may be null.
			DraraNorLdmWhenClauseExtractor.ExtractWhenClause(whereClause, out transformedWhereClause, out extractedWhenClause);

			if (transformedWhereClause == null)
			{
				// Pushes null in place of a rebuilt clause, so the caller still finds one result
				// on the stack and the new query has no WHERE.
				Stack.Push(null);
			}
			else
			{
				base.Visit(transformedWhereClause);
			}

			if (extractedWhenClause != null)
			{
				// The extracted clause goes through this visitor so its parts are transformed,
				// then is popped so it does not stay on the stack as part of the query.
				extractedWhenClause.Accept(this);
				this.whenClause = (SqlBetweenExpression)Stack.Pop();
			}
		}

		public override void Visit(SqlGroupByClause groupByClause)
		{
			// Duplicates are detected by formatted SQL text, so two references that print the same
			// are kept once.
			var distinctColumns = groupByClause.Columns.Distinct(new SqlColumnReferenceComparer());
			var outputColumns = new List<SqlColumnReference>();
			var table = GetCurrentDataTableSchema();
			string att;
			// No table schema (for example, a FROM that is not a plain table name) counts as
			// supported; an attribute value of "false" allows only bare column names.
			bool groupExpressionsSupported = table == null ||
			                                 !table.Attributes.TryGetValue(SupportsGroupByExpressionsAttributeName, out att) ||
			                                 bool.TrueString.Equals(att, StringComparison.OrdinalIgnoreCase);
			
			foreach (var selectedExpression in distinctColumns)
			{
				if (!groupExpressionsSupported && !(selectedExpression.Expression is SqlColumnName))
				{
					throw DataAdapterMethodError.CreateKnownRuntimeError(Resources.GroupByExpressionNotSupported).Exception();
				}

				outputColumns.Add(selectedExpression);
			}
			var newGroupByClause = SqlQueryFactory.CreateGroupByClause(outputColumns);
			base.Visit(newGroupByClause);
		}

		private DataTableSchema GetCurrentDataTableSchema()
		{
			// Peek needs a FROM clause pushed by Visit(SqlQuery); the result is null unless the
			// FROM is a table name found in the schema.
			if (currentFromClause.Peek().TableReference is SqlTableNameReference ctn &&
			    schema.Tables.TryGet(ctn.TableName.Name, out var table))
			{
				return table;
			}

			return null;
		}

		public override void Visit(SqlLikeExpression likeExpression)
		{
			// Only string-literal patterns can be rewritten; any other pattern expression is
			// rejected.
			var pattern = likeExpression.Pattern as SqlStringValue;
			if (pattern == null)
			{
				throw DataAdapterMethodError.CreateQueryTransformationError("Unexpected usage of LIKE").Exception();
			}

			// With a '%', the pattern becomes a case-insensitive regex: "a%b.c" turns into
			// "a.*b\.c". Without one, both sides are upper-cased and compared, so 'abc' LIKE 'ABC'
			// holds.
			if (pattern.Value.ContainsOrdinal("%"))
			{
				var regexPattern = SqlQueryFactory.CreateValue(ConvertLikePatternToRegex(pattern.Value), DataValueType.String,
				                                                          pattern.ExpectedExternalTypeInfo);
				var regexFunc = SqlQueryFactory.CreateFunctionCall("regexmatch_ignorecase",
				                                                   new SqlExpression[] { regexPattern, likeExpression.MatchExpression },
				                                                   DataValueType.Bool);
				// The replacement node is visited rather than pushed, so it is itself transformed
				// and its result lands on the stack.
				regexFunc.Accept(this);
				return;
			}

			var left = SqlQueryFactory.CreateFunctionCall("upper", new SqlExpression[] { likeExpression.MatchExpression }, DataValueType.String);
			var right = SqlQueryFactory.CreateFunctionCall("upper", new SqlExpression[] { pattern }, DataValueType.String);

			var equalsExpression = SqlQueryFactory.CreateEqualsExpression(left, right, DataValueType.Bool);
			equalsExpression.Accept(this);
		}

		public override void Visit(SqlFunctionCall functionCall)
		{
			if (functionCall.IsFunction("when_between"))
			{
				throw DataAdapterMethodError.CreateQueryTransformationError("WHEN expressions may only be used in the WHERE clause").Exception();
			}

			if (functionCall.IsFunction("TimeSpan"))
			{
				// Single throws unless TimeSpan has exactly one parameter; that parameter must be
				// a string.
				if (functionCall.Parameters.Single().ExpectedType !=  DataValueType.String)
				{
					throw DataAdapterMethodError.CreateKnownRuntimeError(Resources.TimeSpanOnlyStringSupported).Exception();
				}
			}

			bool abs = false;
			if (functionCall.IsFunction("abs"))
			{
				// Recorded before any renaming; an Int argument is later cast to long and the
				// result typed Long.
				abs = functionCall.Parameters.Single().ExpectedType == DataValueType.Int;
			}

			if (DraraNorLdmCapabilities.FunctionAliasNames.TryGetValue(functionCall.Name, out var functionName))
			{
				// Captured before the call is renamed, since the alias replaces the name that
				// IsFunction checks; the renamed call is then cast to int and visited in place of
				// the original.
				bool isSecond = functionCall.IsFunction("second");
				functionCall = SqlQueryFactory.CreateFunctionCall(functionName, functionCall.Parameters, functionCall.ExpectedType);
				if (isSecond)
				{
					SqlQueryFactory.CreateCast(functionCall, new SqlIntegerType(), DataValueType.Int).Accept(this);
					return;
				}
			}
			else
			{
				// Only names without an alias reach this switch, compared case-insensitively;
				// YESTERDAY is replaced and visited outright, while THIS_MONTH continues to
				// base.Visit.
				switch (functionCall.Name.ToUpperInvariant())
				{
					case "YESTERDAY":
						Yesterday.Accept(this);
						return;					
					case "THIS_MONTH":
						functionCall = ThisMonth;
						break;
				}
			}

			if (abs)
			{
				// For abs(x) with x Int, this yields abs(CAST(x AS long)) typed Long.
				var cast = SqlQueryFactory.CreateCast(functionCall.Parameters.Single(), new SqlLongType(),
				                                      DataValueType.Long);
				functionCall = SqlQueryFactory.CreateFunctionCall(functionCall.Name, new SqlExpression[] { cast }, DataValueType.Long);
			}

			base.Visit(functionCall);
		}

		public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
		{
			var whenClauses = new List<SqlWhenClause>();
			foreach (var clause in sqlSimpleCaseExpression.WhenClauses)
			{
				// CASE x WHEN 1 THEN a becomes CASE WHEN x = 1 THEN a, repeating the condition
				// expression in every branch.
				var newWhen = SqlQueryFactory.CreateWhenClause(SqlQueryFactory.CreateEqualsExpression(sqlSimpleCaseExpression.Condition, clause.Condition, DataValueType.Bool), clause.Result);
				whenClauses.Add(newWhen);
			}
			var newCaseExpression = SqlQueryFactory.CreateCaseExpression(whenClauses, sqlSimpleCaseExpression.ElseClause, sqlSimpleCaseExpression.ExpectedType);
			// Dispatches to the searched-CASE overload, so the new node is copied like any other
			// CASE.
			Visit(newCaseExpression);
		}

		public override void Visit(SqlQuery query)
		{
			// Both return paths pop this entry, keeping the stack matched to query nesting.
			currentFromClause.Push(query.FromClause);
			var orderByClause = query.OrderByClause;
			if (orderByClause == null)
			{
				// Without an ORDER BY, a default ordering may still be added before the query is
				// copied.
				query = AddOrderByIfNecessary(query);
				base.Visit(query);
				currentFromClause.Pop();
				return;
			}

			// Maps select aliases to their expressions; duplicate aliases make ToDictionary throw.
			var columns = query.SelectClause.Columns.ToDictionary(column => column.Alias, column => column.Expression);
			var orderByColumns = new List<SqlOrderBySpecification>();
			foreach (var orderedColumn in orderByClause.OrderedColumns)
			{
				SqlExpression expression;
				// An ORDER BY naming a select alias is rewritten to the underlying column name; an
				// alias over a computed expression is rejected, and names that match no alias pass
				// through unchanged.
				if (columns.TryGetValue(orderedColumn.Column, out expression))
				{
					if (expression is SqlColumnName columnName)
					{
						var newOrderBySpecification = SqlQueryFactory.CreateOrderBySpecification(columnName.ColumnName, orderedColumn.SortOrder);
						orderByColumns.Add(newOrderBySpecification);
					}
					else
					{
						throw DataAdapterMethodError.CreateKnownRuntimeError(Resources.OrderByCalculatedColumnsNotSupported).Exception();
					}
				}
				else
				{
					orderByColumns.Add(orderedColumn);
				}
			}
			var newOrderByClause = SqlQueryFactory.CreateOrderByClause(orderByColumns);
			var newQuery = SqlQueryFactory.CreateQuery(query.SelectClause, query.FromClause, query.WhereClause,
			                                           query.GroupByClause, query.HavingClause, newOrderByClause,
			                                           query.Parameters);
			base.Visit(newQuery);
			currentFromClause.Pop();
		}

		public override void Visit(SqlNull sqlNull)
		{
			// A typed NULL is wrapped in a cast to its SQL type and pushed as is; an untyped NULL
			// is copied by the base visitor.
			if (sqlNull.ExpectedType != null)
			{
				var sqlDataType = sqlNull.ExpectedType.ToSqlDataType();
				SqlCastExpression result = SqlQueryFactory.CreateCast(sqlNull, sqlDataType, sqlNull.ExpectedType);
				Stack.Push(result);
				return;
			}

			base.Visit(sqlNull);
		}

		public override void Visit(SqlDecimalValue sqlDecimalValue)
		{
			// Decimal constants are always rejected, whatever their value.
			throw DataAdapterMethodError.CreateQueryTransformationError(string.Format(CultureInfo.InvariantCulture, Resources.UnsupportedConstantDataTypeError, sqlDecimalValue.ExpectedType))
				.Exception();
		}

		public override void Visit(SqlCastExpression sqlCastExpression)
		{
			// Casts with no expected type skip the check; the others are rejected when the target
			// is Date, Time, Float or Decimal.
			if (null != sqlCastExpression.ExpectedType)
			{
				if (!IsDataValueTypeSupported(sqlCastExpression.ExpectedType))
				{
					DataValueType dataType = sqlCastExpression.ExpectedType;
					throw DataAdapterMethodError.CreateQueryTransformationError(string.Format(CultureInfo.InvariantCulture, Resources.UnsupportedCastDestinationDataTypeError, dataType.TypeName))
						.Exception();
				}
			}
			base.Visit(sqlCastExpression);
		}

		private static bool IsDataValueTypeSupported(DataValueType dataValueType)
		{
			return !UnsupportedDataValueTypes.Contains(dataValueType);
		}

		private SqlQuery AddOrderByIfNecessary(SqlQuery query)
		{
			// An ORDER BY is added only for a TOP query with no GROUP BY or ORDER BY, so the TOP
			// applies to an explicit ordering.
			if (query.GroupByClause != null || query.OrderByClause != null || !query.SelectClause.TopClause.HasValue)
			{
				return query;
			}

			string orderByColumn = GetOrderByColumn(query);
			SqlOrderBySpecification[] orderByConstruct = {SqlQueryFactory.CreateOrderBySpecification(orderByColumn, SqlOrderBySpecification.SortOrdering.Ascending)};
			return SqlQueryFactory.CreateQuery(query.SelectClause, query.FromClause, query.WhereClause,
			                                   query.GroupByClause, query.HavingClause, SqlQueryFactory.CreateOrderByClause(orderByConstruct),
			                                   query.Parameters);
		}

		private string GetOrderByColumn(SqlQuery query)
		{
			// Prefers a plain column in the select list, skipping Binary and picking the lowest
			// rank: with a String and an Int column, the Int column (rank 0) beats the String
			// (rank 9).
			var columnInSelect = query.SelectClause.Columns.Select(c => c.Expression)
			                          .OfType<SqlColumnName>()
			                          .Where(c => c.ExpectedType != DataValueType.Binary)
			                          .OrderBy(c => OrderByRank(c.ExpectedType))
			                          .FirstOrDefault();
			if (columnInSelect != null)
			{
				return columnInSelect.ColumnName;
			}

			// Falls back to the table schema when the select list has no usable plain column; this
			// needs a table-name FROM that exists in the schema.
			var createFromClause = query.FromClause.TableReference as SqlTableNameReference;
			Robustness.Validate(createFromClause != null, "The query must select from a table name reference.");

			string tableName = createFromClause.TableName.Name;
			DataTableSchema tableSchema;
			Robustness.Validate(schema.Tables.TryGet(tableName, out tableSchema), "Missing table: '{0}'.".Printf(tableName));
			
			// Same rule as above: the best-ranked non-Binary column of the table, failing if none
			// remains.
			var fromColumns = tableSchema.Columns.Where(c => c.ValueType != DataValueType.Binary)
			                             .OrderBy(c => OrderByRank(c.ValueType))
			                             .FirstOrDefault();

			if (fromColumns == null)
			{
				throw DataAdapterMethodError.CreateQueryTransformationError("No suitable column to order by").Exception();
			}
			return fromColumns.Name;
		}

		private static int OrderByRank(DataValueType dataType)
		{
			// Rank is the position in this array, so Int ranks 0 and Bool ranks 10.
			return CollectionUtilities.IndexOf(new[]
			                                   {
				                                   DataValueType.Int, DataValueType.Long, DataValueType.DateTime, DataValueType.Date, DataValueType.Time,
				                                   DataValueType.Float, DataValueType.Double, DataValueType.Decimal, DataValueType.TimeSpan, DataValueType.String,
				                                   DataValueType.Bool,
			                                   }, dataType);
		}

		private static String ConvertLikePatternToRegex(String likePattern)
		{
			StringBuilder s = new StringBuilder();

			// Only '%' is translated to ".*"; every other character is escaped and matches
			// literally.
			foreach (char c in likePattern)
			{
				switch (c)
				{
					case '%':
						s.Append(".*");
						break;
					default:
						s.Append(Regex.Escape(c.ToString()));
						break;
				}
			}
			return s.ToString();
		}
		
		/// <summary>
		/// Compares column references by their formatted SQL text, with the hash taken from that
		/// same text, so Equals and GetHashCode stay consistent.
		/// </summary>
		private sealed class SqlColumnReferenceComparer : IEqualityComparer<SqlColumnReference>
		{
			public bool Equals(SqlColumnReference x, SqlColumnReference y)
			{
				return Format(x) == Format(y);
			}

			public int GetHashCode(SqlColumnReference obj)
			{
				return Format(obj).GetHashCodeOrdinal();
			}

			private static string Format(SqlColumnReference expression)
			{
				var formatter = new SqlQueryFormatter();
				return formatter.DoFormat(expression);
			}
		}
		
		/// <summary>
		/// Cast targets checked by IsDataValueTypeSupported; a cast to any of these four types is
		/// rejected.
		/// </summary>
		private static readonly IList<DataValueType> UnsupportedDataValueTypes = new List<DataValueType>(new[] { DataValueType.Date, DataValueType.Time, DataValueType.Float, DataValueType.Decimal });
	}
}
