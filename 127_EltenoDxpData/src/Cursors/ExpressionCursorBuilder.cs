using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors
{
	/// <summary>
	/// Builds cursor expressions by composing parsed select items. Each instance carries three
	/// things: the expression to evaluate per row, the subquery parts that expression depends on,
	/// and a ColumnOrigin recording where the value came from. The static factories take existing
	/// builders and return a new one, so a builder is never changed after construction.
	/// </summary>
	internal abstract class ExpressionCursorBuilder
	{
		/// <summary>
		/// The outer expression. When it depends on a subquery, it refers to a subquery part by an
		/// alias qualified with DataRowCursor2.SubQueryName, not by repeating that part.
		/// </summary>
		readonly ParsedSelectItem expression;
		/// <summary>
		/// Select items that must be evaluated in the subquery for Expression to resolve.
		/// Combinators concatenate these lists from their arguments without deduplication, so a
		/// part shared by two arguments appears twice.
		/// </summary>
		readonly ImmutableList<ParsedSelectItem> subQueryParts;
		/// <summary>
		/// Provenance of the value. Most binary combinators merge both arguments' origins with
		/// ColumnOrigin.Combine, but SumOver, InternalSortBy and InternalBarSorting keep only one
		/// argument's origin.
		/// </summary>
		readonly ColumnOrigin origin;

		protected ExpressionCursorBuilder(ParsedSelectItem expression, ImmutableList<ParsedSelectItem> subQueryParts, ColumnOrigin origin)
		{
			this.expression = expression;
			this.subQueryParts = subQueryParts;
			this.origin = origin;
		}

		protected ParsedSelectItem Expression
		{
			get { return expression; }
		}

		protected ImmutableList<ParsedSelectItem> SubQueryParts
		{
			get { return subQueryParts; }
		}

		public ColumnOrigin Origin
		{
			get { return origin; }
		}

		/// <summary>
		/// Shared builder for the internal row index, with no subquery parts. IndexSet also
		/// compares against InternalRowIndex when it needs an explicit list of rows.
		/// </summary>
		public static readonly ExpressionCursorBuilder<int> RowIndex = new ExpressionCursorBuilder<int>(ParsedSelectItem.InternalRowIndex, ParsedSelectItem.EmptyList, ColumnOrigin.RowIndex);

		public static ExpressionCursorBuilder<double> CreateNumeric(CxxDataColumn column)
		{
			return CreateNumeric(column, false);
		}

		/// <summary>
		/// Numeric cursor over a column. For String and Binary columns, the numeric expression is
		/// moved into a subquery part and the outer expression becomes a reference to it. Other
		/// types stay inline with an empty part list.
		/// </summary>
		public static ExpressionCursorBuilder<double> CreateNumeric(CxxDataColumn column, bool performCaching)
		{
			bool isString = column.Properties.DataType == DataType.String || column.Properties.DataType == DataType.Binary;
			var subQueryPart = ParsedSelectItem.NumericCursorExpression(column, false, 0, performCaching);
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
			if (isString)
			{
				// A fresh GUID alias keeps this part from colliding with aliases of other parts
				// that may be concatenated alongside it later.
				string newAlias = Guid.NewGuid().ToString();
				var replacer = new TopLevelAliasReplacer(new ParsedAlias(newAlias));
				// The top-level alias of the moved expression is replaced, so the column reference
				// built next resolves to it.
				subQueryParts.Add(subQueryPart.Accept(replacer));
				// From here on, the returned builder's Expression is a plain column reference into
				// the subquery, and its single subquery part holds the real computation.
				subQueryPart = ParsedSelectItem.Column(new QualifiedName(newAlias, DataRowCursor2.SubQueryName), newAlias);
			}
			return new ExpressionCursorBuilder<double>(subQueryPart, subQueryParts.Build(), column.ColumnOrigin);
		}

		// Arithmetic operations

		public static ExpressionCursorBuilder<T> Plus<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			// Subquery parts keep argument order: arg1's parts first, then arg2's. Every
			// two-argument combinator below follows the same pattern.
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Plus(arg1.Expression, arg2.Expression),
				subQueryParts.Build(),
				ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<T> Minus<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(arg1.Expression.Minus(arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<T> Max<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Max(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<T> Min<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Min(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		/// <summary>
		/// Sums sumColumn grouped by the given columns. The origin comes from sumColumn alone; the
		/// group-by origins are not merged in, but their subquery parts are.
		/// </summary>
		public static ExpressionCursorBuilder<double> SumOver<T>(ExpressionCursorBuilder<T> sumColumn, ImmutableList<ExpressionCursorBuilder> groupByColumns)
		{
			var subQueries = new ImmutableListBuilder<ParsedColumnObject>(Array.Empty<ParsedColumnObject>());
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(sumColumn.SubQueryParts);
			foreach (var builder in groupByColumns)
			{
				// The cast through object is checked at run time. A group-by builder whose
				// Expression is not a ParsedColumnObject (for example, a computed expression
				// rather than a column reference) throws InvalidCastException here.
				subQueries.Add((ParsedColumnObject)(object)builder.Expression);
				subQueryParts.AddRange(builder.SubQueryParts);
			}
			return new ExpressionCursorBuilder<double>(ParsedSelectItem.SumOver(sumColumn.Expression, subQueries.Build()), subQueryParts.Build(), sumColumn.Origin);
		}

		/// <summary>
		/// Sort keys are passed in list order, and their subquery parts are appended after
		/// columnToSort's. The origin is that of columnToSort only.
		/// </summary>
		public static ExpressionCursorBuilder<T> InternalSortBy<T>(ExpressionCursorBuilder<T> columnToSort, SortOrder sortOrder, ImmutableList<ExpressionCursorBuilder> sortByExpressions, bool cache)
		{
			var sortByArgs = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(columnToSort.SubQueryParts);
			foreach (var builder in sortByExpressions)
			{
				sortByArgs.Add(builder.Expression);
				subQueryParts.AddRange(builder.SubQueryParts);
			}
			return new ExpressionCursorBuilder<T>(
				ParsedSelectItem.InternalSortBy(columnToSort.Expression, sortOrder, sortByArgs.Build(), cache),
				subQueryParts.Build(),
				columnToSort.Origin);
		}

		// Misc functions

		public static ExpressionCursorBuilder<T> Cast<T>(ExpressionCursorBuilder expressionToCast, DataType typeToCastTo)
		{
			// The subquery parts and origin pass through unchanged. The caller chooses T, and
			// nothing here checks it against typeToCastTo.
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Cast(expressionToCast.Expression, typeToCastTo), expressionToCast.SubQueryParts, expressionToCast.Origin);
		}

		public static ExpressionCursorBuilder<T> Column<T>(CxxDataColumn column)
		{
			// Refers to the column by its bare name with no qualifier, so it resolves against the
			// main row source rather than the subquery.
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Column(new QualifiedName(column.Properties.Name, null)), ParsedSelectItem.EmptyList, column.ColumnOrigin);
		}

		public static ExpressionCursorBuilder Column(DataType columnDataType, QualifiedName columnName, ColumnOrigin origin)
		{
			// The DataType visitor picks the generic argument, so the returned builder's T matches
			// the column's data type without the caller naming it.
			return columnDataType.Accept(new ColumnCursorCreator(columnName, origin));
		}

		public static ExpressionCursorBuilder<T> Column<T>(QualifiedName columnName, ColumnOrigin origin)
		{
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Column(columnName), ParsedSelectItem.EmptyList, origin);
		}
		
		public static ExpressionCursorBuilder<T> Log10<T>(ExpressionCursorBuilder<T> arg)
		{
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Log10(arg.Expression), arg.SubQueryParts, arg.Origin);
		}

		public static ExpressionCursorBuilder<int> UniqueCount(ExpressionCursorBuilder arg)
		{
			return new ExpressionCursorBuilder<int>(ParsedSelectItem.UniqueCount(arg.Expression), arg.SubQueryParts, arg.Origin);
		}

		public static ExpressionCursorBuilder<string> Format(ExpressionCursorBuilder arg, bool formatInvalidValues)
		{
			return new ExpressionCursorBuilder<string>(ParsedSelectItem.Format(arg.Expression, formatInvalidValues, false), arg.SubQueryParts, arg.Origin);
		}

		/// <summary>
		/// Before filtering, the bar-sorting expression itself is pushed into a new subquery part.
		/// After filtering, it is built inline over the outer expressions.
		/// </summary>
		public static ExpressionCursorBuilder<int> InternalBarSorting(ExpressionCursorBuilder<double> values, SortOrder valuesSortOrder, ExpressionCursorBuilder<int> categories, bool beforeFiltering)
		{
			if (beforeFiltering)
			{
				// This path can only fold a single part per argument into the new subquery, so a
				// second part would be lost. Two or more parts are rejected with an
				// ArgumentException.
				if (values.SubQueryParts.Count > 1 || categories.SubQueryParts.Count > 1)
				{
					throw ExceptionHelper.Argument("Cannot handle more than 1 subquery part");
				}
				// When an argument already has a part, that part's own expression is used rather
				// than the outer alias reference to it. For example, a string column from
				// CreateNumeric contributes its moved numeric expression here, not the column
				// reference.
				var aggregateExpr = values.SubQueryParts.Count == 0 ? values.Expression : values.SubQueryParts[0];
				var outerExpr = categories.SubQueryParts.Count == 0 ? categories.Expression : categories.SubQueryParts[0];
				var aggregatedValue = ParsedSelectItem.InternalBarSorting(aggregateExpr, valuesSortOrder, outerExpr);
				string newAlias = Guid.NewGuid().ToString();
				var replacer = new TopLevelAliasReplacer(new ParsedAlias(newAlias));
				// The new aggregate gets its own fresh alias so the outer column reference can
				// find it.
				aggregatedValue = aggregatedValue.Accept(replacer);
				var newSubqueryParts = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
				newSubqueryParts.Add(aggregatedValue);
				// The result has exactly one subquery part. The arguments' original parts were
				// folded into it above and are not carried over. The origin is that of the
				// categories.
				return new ExpressionCursorBuilder<int>(ParsedSelectItem.Column(new QualifiedName(newAlias, DataRowCursor2.SubQueryName)), newSubqueryParts.Build(), categories.Origin);
			}
			else
			{
				// After filtering, both arguments' parts are kept, values first, and the origin is
				// still the categories'.
				var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(values.SubQueryParts);
				subQueryParts.AddRange(categories.SubQueryParts);
				return new ExpressionCursorBuilder<int>(
					ParsedSelectItem.InternalBarSorting(values.Expression, valuesSortOrder, categories.Expression),
					subQueryParts.Build(), categories.Origin);
			}
		}

		/// <summary>
		/// The decimals count becomes a constant of the argument's numeric kind: double/Real here,
		/// float/SingleReal below. Rounding 3.14159 with decimals 2 passes the constant 2.0.
		/// </summary>
		public static ExpressionCursorBuilder<double> Round(ExpressionCursorBuilder<double> arg, int decimals)
		{
			return new ExpressionCursorBuilder<double>(
				ParsedSelectItem.InternalRound(arg.Expression, ParsedSelectItem.Constant((double)decimals, DataType.Real)),
				arg.SubQueryParts, arg.Origin);
		}

		public static ExpressionCursorBuilder<float> Round(ExpressionCursorBuilder<float> arg, int decimals)
		{
			return new ExpressionCursorBuilder<float>(
				ParsedSelectItem.InternalRound(arg.Expression, ParsedSelectItem.Constant((float)decimals, DataType.SingleReal)),
				arg.SubQueryParts, arg.Origin);
		}

		/// <summary>
		/// The decimal overload calls Round instead of InternalRound and passes the count as a
		/// decimal constant tagged DataType.Real.
		/// </summary>
		public static ExpressionCursorBuilder<decimal> Round(ExpressionCursorBuilder<decimal> arg, int decimals)
		{
			return new ExpressionCursorBuilder<decimal>(
				ParsedSelectItem.Round(arg.Expression, ParsedSelectItem.Constant((decimal)decimals, DataType.Real)),
				arg.SubQueryParts, arg.Origin);
		}

		public static ExpressionCursorBuilder<double> Abs(ExpressionCursorBuilder<double> arg)
		{
			return new ExpressionCursorBuilder<double>(ParsedSelectItem.Abs(arg.Expression), arg.SubQueryParts, arg.Origin);
		}

		public static ExpressionCursorBuilder<decimal> Abs(ExpressionCursorBuilder<decimal> arg)
		{
			return new ExpressionCursorBuilder<decimal>(ParsedSelectItem.Abs(arg.Expression), arg.SubQueryParts, arg.Origin);
		}

		// Constant arguments
		public static ExpressionCursorBuilder<T> ValidConstant<T>(T value, DataType dataType)
		{
			// The origin records both the data type and the value, so it can carry the constant
			// itself; InvalidConstant records only the type.
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Constant(value, dataType), ParsedSelectItem.EmptyList, ColumnOrigin.ValidConstant(dataType, value));
		}

		public static ExpressionCursorBuilder<T> Divide<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(arg1.Expression.Divide(arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<T> Times<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.Product(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}


		public static ExpressionCursorBuilder<bool> GreaterThanOrEqual<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.GreaterThanOrEqual(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<bool> LessThanOrEqual<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.LessThanOrEqual(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<bool> GreaterThan<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.GreaterThan(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<bool> LessThan<T>(ExpressionCursorBuilder<T> arg1, ExpressionCursorBuilder<T> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.LessThan(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		public static ExpressionCursorBuilder<bool> And(ExpressionCursorBuilder<bool> arg1, ExpressionCursorBuilder<bool> arg2)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(arg1.SubQueryParts);
			subQueryParts.AddRange(arg2.SubQueryParts);
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.And(arg1.Expression, arg2.Expression), subQueryParts.Build(), ColumnOrigin.Combine(arg1.Origin, arg2.origin));
		}

		/// <summary>
		/// Subquery parts are gathered in condition, then, else order, and all three origins are
		/// combined.
		/// </summary>
		public static ExpressionCursorBuilder<T> If<T>(ExpressionCursorBuilder<bool> condition, ExpressionCursorBuilder<T> thenClause, ExpressionCursorBuilder<T> elseClause)
		{
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(condition.SubQueryParts);
			subQueryParts.AddRange(thenClause.SubQueryParts);
			subQueryParts.AddRange(elseClause.subQueryParts);
			return new ExpressionCursorBuilder<T>(ParsedSelectItem.If(condition.Expression, thenClause.Expression, elseClause.Expression, null), subQueryParts.Build(), ColumnOrigin.Combine(condition.Origin, thenClause.Origin, elseClause.Origin));
		}

		/// <summary>
		/// thenClauses is indexed by each condition's position, so it needs at least as many
		/// entries as conditions; otherwise the indexer throws. Each condition is paired with the
		/// then clause at the same index.
		/// </summary>
		public static ExpressionCursorBuilder<T> Case<T>(IList<ExpressionCursorBuilder<bool>> conditions, IList<ExpressionCursorBuilder<T>> thenClauses, ExpressionCursorBuilder<T> elseClause)
		{
			var whenClauses = new ImmutableListBuilder<ParsedWhenClause>(Array.Empty<ParsedWhenClause>());
			int thenId = 0;
			ImmutableListBuilder<ColumnOrigin> origins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
			// Subquery parts interleave per pair: condition 0, then 0, condition 1, then 1, and so
			// on. Origins collect all condition origins here.
			foreach (var condition in conditions)
			{
				whenClauses.Add(new ParsedWhenClause(condition.Expression, thenClauses[thenId].Expression));
				subQueryParts.AddRange(condition.SubQueryParts);
				subQueryParts.AddRange(thenClauses[thenId].subQueryParts);
				origins.Add(condition.Origin);
				thenId++;
			}
			// A second pass adds every then-clause origin, including any then clauses beyond the
			// number of conditions. Those extra clauses get no WHEN clause and contribute no
			// subquery parts.
			foreach (var builder in thenClauses)
			{
				origins.Add(builder.Origin);
			}
			// With no else clause, a null else expression is passed and nothing is added to the
			// parts or origins.
			if (elseClause != null)
			{
				subQueryParts.AddRange(elseClause.subQueryParts);
				origins.Add(elseClause.Origin);
			}
			return new ExpressionCursorBuilder<T>(new ParsedSearchedCase(whenClauses.Build(), elseClause != null ? elseClause.Expression : null, false, null,  null, null, null), subQueryParts.Build(), ColumnOrigin.Combine(origins.Build()));
		}

		/// <summary>
		/// Wraps each argument in IsValid and joins them with BigAnd, so the result is true only
		/// when every argument is valid. Parts and origins are gathered in argument order.
		/// </summary>
		public static ExpressionCursorBuilder<bool> AllValid(params ExpressionCursorBuilder[] expressions)
		{
			// The arguments list is sized to the number of expressions, since exactly one IsValid
			// item is added per expression.
			var arguments = new ImmutableListBuilder<ParsedSelectItem>(expressions.Length);
			var subQueryParts = new ImmutableListBuilder<ParsedSelectItem>(Array.Empty<ParsedSelectItem>());
			var origins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (var builder in expressions)
			{
				arguments.Add(ParsedSelectItem.IsValid(builder.Expression));
				subQueryParts.AddRange(builder.SubQueryParts);
				origins.Add(builder.Origin);
			}
			return new ExpressionCursorBuilder<bool>(ParsedSelectItem.BigAnd(arguments.Build()), subQueryParts.Build(), ColumnOrigin.Combine(origins.Build()));
		}

		public static ExpressionCursorBuilder<T> InvalidConstant<T>(DataType dataType)
		{
			// A null constant cast to dataType, which gives a typed null instead of an untyped
			// one.
			var expr = new ParsedCast(new ParsedNullConstant(null, null), dataType, null, null, null);
			return new ExpressionCursorBuilder<T>(expr, ParsedSelectItem.EmptyList, ColumnOrigin.InvalidConstant(dataType));
		}

		public static ExpressionCursorBuilder<T> FromExpression<T>(ColumnExpressionParsed e, ColumnOrigin origin)
		{
			// Wraps an already parsed syntax tree directly, with no subquery parts. The caller
			// supplies the origin.
			return new ExpressionCursorBuilder<T>(e.SyntaxTree, ParsedSelectItem.EmptyList, origin);
		}

		/// <summary>
		/// Turns a set of row indices into a boolean row filter, choosing the cheapest form. The
		/// checks run in order, and a single row is tested before contiguity, because a single row
		/// would also pass the window test.
		/// </summary>
		public static ExpressionCursorBuilder<bool> IndexSet(IndexSet indexSet)
		{
			if (indexSet.IsFull)
			{
				return ValidConstant(true, DataType.Boolean);
			}
			if (indexSet.IsEmpty)
			{
				return ValidConstant(false, DataType.Boolean);
			}
			if (indexSet.Count == 1)
			{
				return new ExpressionCursorBuilder<bool>(ParsedSelectItem.WhereRow(indexSet.First), ParsedSelectItem.EmptyList, ColumnOrigin.IndexSet);
			}
			// The set is contiguous when its first index plus its count reaches its last index.
			// For {4,5,6}: 4+3-1=6 equals Last, so it becomes WindowWhere(4,6). For {4,6,7}:
			// 4+3-1=6 is not 7, so it falls through to the list below.
			if (indexSet.First + indexSet.Count - 1 == indexSet.Last)
			{
				// continuous window
				return new ExpressionCursorBuilder<bool>(ParsedSelectItem.WindowWhere(indexSet.First, indexSet.Last), ParsedSelectItem.EmptyList, ColumnOrigin.IndexSet);
			}
			// Gaps remain, so every row index becomes an integer constant in an IN comparison
			// against the internal row index; that list grows with the set size.
			var arguments = new ImmutableListBuilder<ParsedSelectItem>(indexSet.Count);
			foreach (var row in indexSet)
			{
				arguments.Add(ParsedSelectItem.Constant(row, DataType.Integer));
			}
			var condition = new ParsedInComparison(ParsedSelectItem.InternalRowIndex, arguments.Build(), false, null, null, null);
			return new ExpressionCursorBuilder<bool>(condition, ParsedSelectItem.EmptyList, ColumnOrigin.IndexSet);
		}

		/// <summary>
		/// Visitor over DataType that turns a runtime data type into a builder whose type parameter
		/// matches it. The name and origin are captured in the constructor.
		/// </summary>
		class ColumnCursorCreator : DataTypeVisitorAdapter<ExpressionCursorBuilder>
		{
			readonly QualifiedName name;
			readonly ColumnOrigin origin;

			public ColumnCursorCreator(QualifiedName name, ColumnOrigin origin)
			{
				this.name = name;
				this.origin = origin;
			}

			/// <summary>
			/// Called with T bound to the CLR type for the visited data type. The builder
			/// references the captured column name and has an empty part list.
			/// </summary>
			protected override ExpressionCursorBuilder Visit<T>(DataType dataType)
			{
				return new ExpressionCursorBuilder<T>(ParsedSelectItem.Column(name), ImmutableList<ParsedSelectItem>.Empty, origin);
			}
		}
	}
}
