/*
 * Wraps a parsed plot expression in one of two shapes: continuous, a flat list of post-aggregating
 * items, or categorical, a bracketed list with a nesting mode. Each instance exposes those items
 * as AxisExpressionParsed values. Each constructor picks a private impl for the shape, and most
 * public members forward to it. No member changes an instance: the impl builds a new syntax tree
 * and wraps it in a new PlotExpressionParsed, or returns the owner unchanged. Most static
 * factories format expression text and parse it through ExpressionParser with no document context.
 * Failed parses carry a null tree, and IsValid gates AxisExpressions and IsEmpty so that such
 * instances read as empty.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using System.Globalization;
using System.Data;
using System.Text;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Properties;
using Settings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using static Elteno.Dxp.Internal.Utilities.Localization;

namespace Elteno.Dxp.Data.Expressions {
	/// <summary>
	/// The base holds the syntax tree, the input text generator, the preprocessor variables and the
	/// comments. This class adds the shape-specific impl, and its public members either read
	/// AxisExpressions or delegate to that impl.
	/// </summary>
	internal sealed class PlotExpressionParsed : ParsedExpression<ParsedPlotExpression, TypeCheckedPlotExpression, PlotExpressionTypeChecked> {
		/// <summary>
		/// Assigned once in each constructor, after the base call. It holds a back-reference to
		/// this instance and an axis list built from the same tree that was handed to the base.
		/// </summary>
		private readonly PlotExpressionImpl impl;

		/// <summary>
		/// Builds a continuous expression from a successfully parsed tree. The optional comments
		/// are layout information, and PrettyPrint emits them around the printed text.
		/// </summary>
		internal PlotExpressionParsed(ParsedContinuousPlotExpression plotExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, IEnumerable<ASTLayoutInformation> comments = null) : 
				base((ParsedPlotExpression) plotExpression, originalExpressionGenerator, usedPreprocessorVariables, comments) {
			// The impl builds its AxisExpressions list from the tree during construction, one
			// entry per item in order.
			impl = new ContinuousPlotExpressionImpl(plotExpression, this);
		}

		[DoNotUseOutsideAssembly]
		internal PlotExpressionParsed(ParsedCategoricalPlotExpression plotExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, IEnumerable<ASTLayoutInformation> comments = null) : 
				base((ParsedPlotExpression) plotExpression, originalExpressionGenerator, usedPreprocessorVariables, comments) {
			// Same as the continuous constructor, but the categorical impl also carries the tree's
			// nesting mode.
			impl = new CategoricalPlotExpressionImpl(plotExpression, this);
		}

		/// <summary>
		/// Used only for failed parses: the base receives the parse exception, and the tree passed
		/// here is null. The impl's axis list is then null, which is why AxisExpressions checks
		/// IsValid before reading it.
		/// </summary>
		private PlotExpressionParsed(ParsedContinuousPlotExpression continuousPlotExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException)
			: base(originalExpressionGenerator, usedPreprocessorVariables, parseException) {
			impl = new ContinuousPlotExpressionImpl(continuousPlotExpression, this);
		}

		/// <summary>
		/// Categorical counterpart of the error constructor. The null tree is typed so that
		/// IsContinuous still reports false for a failed categorical parse.
		/// </summary>
		private PlotExpressionParsed(ParsedCategoricalPlotExpression categoricalPlotExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException)
			: base(originalExpressionGenerator, usedPreprocessorVariables, parseException) {
			impl = new CategoricalPlotExpressionImpl(categoricalPlotExpression, this);
		}

		/// <summary>
		/// Fixed by which impl the constructor created, so it also holds for expressions that
		/// failed to parse.
		/// </summary>
		public bool IsContinuous => impl.IsContinuous;

		/// <summary>
		/// IsValid is tested first, so the impl is asked only for a valid expression; the
		/// categorical impl reads its tree without a null check.
		/// </summary>
		public bool IsEmpty => !IsValid || impl.IsEmpty;

		/// <summary>
		/// Runs AllTablesFinder over the whole tree on every read. Nothing is cached, so each
		/// access walks the tree again and returns a fresh set.
		/// </summary>
		public IImmutableSet<string> TableNames {
			get {
				AllTablesFinder finder = new AllTablesFinder();
				SyntaxTree.Accept(finder);
				return finder.Tables;
			}
		}

		/// <summary>
		/// An invalid expression has zero axis expressions, so IsSingle and IsMultiple are both
		/// false for it.
		/// </summary>
		public bool IsSingle => AxisExpressions.Count == 1;

		/// <summary>
		/// The IsSingle test short-circuits, so index 0 is only read when exactly one axis
		/// expression exists.
		/// </summary>
		public bool IsSingleDefaultColumnNamesLevel => IsSingle && AxisExpressions[0].IsDefaultColumnNamesLevel;

		public bool IsSingleColumnNamesLevel => IsSingle && AxisExpressions[0].IsColumnNamesLevel;

		public bool IsMultiple => AxisExpressions.Count > 1;

		/// <summary>
		/// A failed parse leaves the impl's list null, so a new empty list is returned instead.
		/// Callers can therefore iterate without a null check.
		/// </summary>
		public ImmutableList<AxisExpressionParsed> AxisExpressions => IsValid
			? impl.AxisExpressions
			: new ImmutableList<AxisExpressionParsed>(Array.Empty<AxisExpressionParsed>());

		/// <summary>
		/// Throws for continuous expressions, because the continuous impl has no nesting mode;
		/// check IsContinuous first.
		/// </summary>
		public PlotExpressionNestingMode NestingMode => impl.NestingMode;

		/// <summary>
		/// Every factory below that passes a null DocumentNode parses without document context. The
		/// parser result is returned as is, including an error expression when parsing fails.
		/// </summary>
		public static PlotExpressionParsed Create(string expression, DocumentNode nodeContext) {
			return ExpressionParser.ParsePlotExpression(expression, nodeContext);
		}

		public static PlotExpressionParsed Create(string expression, PreprocessorContext ctx) {
			return ExpressionParser.ParsePlotExpression(expression, ctx);
		}


		/// <summary>
		/// The axis name is inserted unescaped inside the brackets. For axisName X the parsed text
		/// is "THEN [X.FinalValue]".
		/// </summary>
		public static PlotExpressionParsed CreateContinuousAxisThenReferenceExpression(string axisName) {
			return Create(Format("{0} [{1}{2}]", "THEN",  axisName, ".FinalValue"), (DocumentNode) null);
		}
		
		/// <summary>
		/// The shared instances below are parsed once, when the type initializes. Because no member
		/// changes an instance, they can be handed out and reused directly.
		/// </summary>
		public static readonly PlotExpressionParsed EmptyContinuous = Create(string.Empty, (DocumentNode) null);

		/// <summary>
		/// The factories that produce categorical expressions wrap their text in angle brackets,
		/// while the continuous ones leave the text bare. Here the empty brackets give the empty
		/// categorical counterpart of EmptyContinuous.
		/// </summary>
		public static readonly PlotExpressionParsed EmptyCategorical = Create("<>", (DocumentNode) null);

		public static readonly PlotExpressionParsed SelectionsCategorical = Create("<[Axis.Subsets.Names]>", (DocumentNode) null);

		public static readonly PlotExpressionParsed RowNumberContinuous = Create("baserowid()", (DocumentNode) null);

		public static readonly PlotExpressionParsed RowNumberCategorical = Create("<baserowid()>", (DocumentNode) null);

		public static readonly PlotExpressionParsed RowCountContinuous = Create("count()", (DocumentNode) null);

		public static readonly PlotExpressionParsed ColumnNamesCategorical = Create("<[Axis.Default.Names]>", (DocumentNode) null);

		/// <summary>
		/// Resource text placed between axis display names by the GetDisplayString overloads that
		/// take no separator.
		/// </summary>
		private static readonly string DefaultSeparator = Resources.PlotExpressionDefaultDisplayNameSeparator;

		/// <summary>
		/// Only the column's unqualified name is used, so the result is "Default(...)" with the
		/// escaped name and no table prefix.
		/// </summary>
		public static PlotExpressionParsed DefaultContinuousUnqualified(DataColumn column) {
			return SingleColumnMethodContinuousUnqualified("Default", column.Name);
		}

		/// <summary>
		/// Produces methodName(escapedTable.Column) followed by the optional alias clause. For
		/// example, Sum with alias Total gives "Sum(...) as ..." with Total escaped.
		/// </summary>
		public static PlotExpressionParsed SingleColumnMethodContinuous(string methodName, QualifiedName column, string alias = null) {
			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("{0}({1}){2}",  methodName, ExpressionUtilities.EscapeQualifiedName(column),
				aliasClause), (DocumentNode) null);
		}

		/// <summary>
		/// Same as SingleColumnMethodContinuous, but with a bare escaped identifier and no alias
		/// clause.
		/// </summary>
		public static PlotExpressionParsed SingleColumnMethodContinuousUnqualified(string methodName, string columnName) {
			return Create(FormatInvariant("{0}({1})", methodName, ExpressionUtilities.EscapeIdentifier(columnName)), (DocumentNode) null);
		}

		public static PlotExpressionParsed SingleColumnMethodCategorical(string methodName, QualifiedName column) {
			return Create(FormatInvariant("<{0}({1})>", methodName, ExpressionUtilities.EscapeQualifiedName(column)), (DocumentNode) null);
		}

		/// <summary>
		/// The enum member's ToString becomes the method name, so each TimeHierarchyLevel name must
		/// match an expression function of the same name.
		/// </summary>
		public static PlotExpressionParsed TimeLevelContinuous(QualifiedName qualifiedColumnName, TimeHierarchyLevel level) {
			return SingleColumnMethodContinuous(level.ToString(), qualifiedColumnName);
		}

		public static PlotExpressionParsed TimeLevelCategorical(QualifiedName qualifiedColumnName, TimeHierarchyLevel level) {
			return SingleColumnMethodCategorical(level.ToString(), qualifiedColumnName);
		}

		/// <summary>
		/// Builds the tree directly instead of parsing text. It has one post-aggregating item with
		/// no THEN tokens, no post-aggregation items and no alias. The input text generator returns
		/// the escaped qualified name.
		/// </summary>
		public static PlotExpressionParsed ColumnContinuous(QualifiedName columnName) {
			string column = ExpressionUtilities.EscapeQualifiedName(columnName);
			var builder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
			var columnObject = ParsedSelectItem.Column(columnName);
			builder.Add(new ParsedPostAggregatingExpression(columnObject, ImmutableList<ASTLayoutInformation>.Empty, ImmutableList<ParsedSelectItem>.Empty, null));
			return new PlotExpressionParsed(new ParsedContinuousPlotExpression(builder.Build()), () => column, UsedPreprocessorVariables.None, Array.Empty<ASTLayoutInformation>());
		}

		/// <summary>
		/// The column name is escaped as a single identifier, so it resolves against whatever table
		/// the later context supplies.
		/// </summary>
		public static PlotExpressionParsed ColumnContinuousUnqualified(string columnName) {
			return Create(ExpressionUtilities.EscapeIdentifier(columnName), (DocumentNode) null);
		}

		public static PlotExpressionParsed ColumnContinuous(QualifiedName columnName, string alias) {
			return Create(FormatInvariant("{0}{1}", ExpressionUtilities.EscapeQualifiedName(columnName), AliasClause(alias)), (DocumentNode) null);
		}

		/// <summary>
		/// Delegates with no previous method, so the binning function falls back to AutoBinNumeric.
		/// </summary>
		public static PlotExpressionParsed BinnedColumnLevelContinuous(QualifiedName column, int binCount, bool useQualifiedName = true) {
			return BinnedColumnLevelContinuousWithMethod(null, column, binCount, useQualifiedName);
		}

		/// <summary>
		/// The column must be non-null and binCount must be at least 1, or validation throws.
		/// Example: previousMethod null, binCount 10 and alias null give "AutoBinNumeric(col, 10)".
		/// The format places the method ({2}) before its arguments ({0}, {1}).
		/// </summary>
		public static PlotExpressionParsed BinnedColumnLevelContinuousWithMethod(string previousMethod, QualifiedName column, int binCount, bool useQualifiedName = true,
			string alias = null) {
			Robustness.ValidateArgumentNotNull("column", column);
			Robustness.ValidateArgumentRange("binCount", 1, int.MaxValue, binCount);

			string usedMethod = previousMethod ?? "AutoBinNumeric";
			// With useQualifiedName false only column.Name is escaped, so the table prefix is
			// dropped.
			string columnName = useQualifiedName ? ExpressionUtilities.EscapeQualifiedName(column) : ExpressionUtilities.EscapeIdentifier(column.Name);
			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("{2}({0}, {1}){3}", columnName, binCount, usedMethod, aliasClause), (DocumentNode) null);
		}

		/// <summary>
		/// Categorical form of the binned level; it always uses the qualified column name.
		/// </summary>
		public static PlotExpressionParsed BinnedColumnLevelCategoricalWithMethod(string previousMethod, QualifiedName column, int binCount, string alias) {
			Robustness.ValidateArgumentNotNull("column", column);
			Robustness.ValidateArgumentRange("binCount", 1, int.MaxValue, binCount);

			string usedMethod = previousMethod ?? "AutoBinNumeric";
			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("<{2}({0}, {1}){3}>", ExpressionUtilities.EscapeQualifiedName(column), binCount, usedMethod, aliasClause), (DocumentNode) null);
		}

		/// <summary>
		/// Requires a non-empty column name and binCount of at least 1. It always uses
		/// BinByEvenIntervals, whatever binning was used before.
		/// </summary>
		public static PlotExpressionParsed BinnedColumnLevelCategoricalUnqualified(string columnName, int binCount) {
			Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);
			Robustness.ValidateArgumentRange("binCount", 1, int.MaxValue, binCount);
			return Create(FormatInvariant("<BinByEvenIntervals({0}, {1})>", ExpressionUtilities.EscapeIdentifier(columnName), binCount), (DocumentNode) null);
		}

		/// <summary>
		/// Aggregates the column, then accumulates [Value] over all previous X-axis positions. The
		/// result is aliased with the escaped display name from
		/// AxisExpressionParsed.GetCumulativeSumDisplayName.
		/// </summary>
		public static PlotExpressionParsed CumulativeSum(QualifiedName column) {
			string columnQualifiedName = ExpressionUtilities.EscapeQualifiedName(column);
			string resultName = ExpressionUtilities.EscapeIdentifier(AxisExpressionParsed.GetCumulativeSumDisplayName(column.Name));
			return Create(FormatInvariant("Sum({0}) THEN Sum([Value]) OVER AllPrevious([Axis.X]) AS {1}", columnQualifiedName, resultName), (DocumentNode) null);
		}

		public static PlotExpressionParsed ColumnCategorical(QualifiedName columnName) {
			return Create(FormatInvariant("<{0}>", ExpressionUtilities.EscapeQualifiedName(columnName)), (DocumentNode) null);
		}

		/// <summary>
		/// A hierarchy column is referenced as its table followed by "Hierarchy." plus its name,
		/// each part escaped separately, and wrapped in PruneHierarchy at level 0. Other columns
		/// are simply bracketed by qualified name.
		/// </summary>
		public static PlotExpressionParsed ColumnCategorical(DataColumn column) {
			string expr;
			if (column.IsHierarchyColumn) {
				expr = FormatInvariant("<PruneHierarchy({0}.{1}, 0)>", ExpressionUtilities.EscapeIdentifier(column.QualifiedName.TableName),
					 ExpressionUtilities.EscapeIdentifier("Hierarchy." + column.Name));
			} else {
				expr = FormatInvariant("<{0}>", ExpressionUtilities.EscapeQualifiedName(column.QualifiedName));
			}

			return Create(expr, (DocumentNode) null);
		}

		/// <summary>
		/// Same branching as ColumnCategorical, but without the table name. It parses with
		/// PreprocessorContext.Empty instead of a null document node.
		/// </summary>
		public static PlotExpressionParsed ColumnCategoricalUnqualified(DataColumn column) {
			string expr;
			if (column.IsHierarchyColumn) {
				expr = FormatInvariant("<PruneHierarchy({0}, 0)>", ExpressionUtilities.EscapeIdentifier("Hierarchy." + column.Name));
			} else {
				expr = FormatInvariant("<{0}>", column.NameEscapedForExpression);
			}
			return Create(expr, PreprocessorContext.Empty);
		}

		/// <summary>
		/// Reuses the column expression's tree, converted to a post-aggregating item, together with
		/// its input text generator, preprocessor variables and comments. The new expression
		/// therefore prints the column expression's original text.
		/// </summary>
		public static PlotExpressionParsed Continuous(ColumnExpressionParsed parsed) {
			return new PlotExpressionParsed(new ParsedContinuousPlotExpression(ParsedExpressionList<ParsedPostAggregatingExpression>
					.Unit(ParsedPostAggregatingExpression.Convert(parsed.SyntaxTree))), parsed.InputStringGenerator,
				parsed.UsedPreprocessorVariables, parsed.Comments);
		}

		/// <summary>
		/// Joins the input texts with ", " in enumeration order and combines all preprocessor
		/// variables; comments of the items are not carried over. An empty sequence gives an empty
		/// continuous expression with empty text.
		/// </summary>
		public static PlotExpressionParsed Continuous(IEnumerable<ColumnExpressionParsed> parsed) {
			var builder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
			var variables = new List<UsedPreprocessorVariables>();
			StringBuilder inputStringBuilder = new StringBuilder();


			foreach (var item in parsed) {
				var postAggregatingExpression = ParsedPostAggregatingExpression.Convert(item.SyntaxTree);
				builder.Add(postAggregatingExpression);
				variables.Add(item.UsedPreprocessorVariables);

				inputStringBuilder.Append(item.InputString);
				inputStringBuilder.Append(", ");
			}

			// Each item appended a trailing ", ", so the last two characters are dropped. For
			// inputs A and B the text goes from "A, B, " to "A, B".
			if (inputStringBuilder.Length > 0) {
				inputStringBuilder = inputStringBuilder.Remove(inputStringBuilder.Length - 2, 2);
			}

			// The generator is the builder's ToString method, bound to the same builder that
			// Remove returned, so it yields the trimmed text.
			return new PlotExpressionParsed(new ParsedContinuousPlotExpression(builder.Build()), inputStringBuilder.ToString,
				UsedPreprocessorVariables.Combine(variables));
		}

		/// <summary>
		/// The result is categorical if any input is categorical, using the first categorical
		/// input's nesting mode; otherwise it is continuous. Axis trees are taken in input order,
		/// and invalid inputs contribute none. The text is regenerated by PrettyPrint, and comments
		/// are dropped.
		/// </summary>
		public static PlotExpressionParsed Concatenate(IList<PlotExpressionParsed> expressions) {
			PlotExpressionNestingMode? categoricalConcatenatingMethod = null;

			foreach (var e in expressions) {
				if (e.impl is CategoricalPlotExpressionImpl categorical) {
					categoricalConcatenatingMethod = categorical.NestingMode;
					break;
				}
			}

			var axisSelects = (from e in expressions
				from axis in e.AxisExpressions
				select axis.SyntaxTree).ToList();

			var variables = UsedPreprocessorVariables.Combine(from e in expressions
				select e.UsedPreprocessorVariables);
			if (categoricalConcatenatingMethod != null) {
				var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
				builder.AddRange(axisSelects);
				var nestPlot = new ParsedCategoricalPlotExpression(null, categoricalConcatenatingMethod.Value, builder.Build(), null);
				return new PlotExpressionParsed(nestPlot, nestPlot.PrettyPrint, variables);
			} else {
				var builder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				// In the all-continuous branch, every axis tree must be a
				// ParsedPostAggregatingExpression, or Cast throws while the builder enumerates.
				builder.AddRange(axisSelects.Cast<ParsedPostAggregatingExpression>());
				var continousPlot = new ParsedContinuousPlotExpression(builder.Build());
				return new PlotExpressionParsed(continousPlot, continousPlot.PrettyPrint, variables);
			}
		}

		/// <summary>
		/// The hierarchy name must be non-empty and pruneLevel non-negative. Example: hierarchy
		/// Geo, level 2, no alias gives "&lt;PruneHierarchy(...Hierarchy.Geo escaped..., 2)&gt;".
		/// </summary>
		public static PlotExpressionParsed PrunedHierarchyLevelCategorical(string hierarchyName, int pruneLevel, string alias) {
			Robustness.ValidateArgumentNotNullOrEmptyString("hierarchyName", hierarchyName);
			Robustness.ValidateArgumentRange("pruneLevel", 0, int.MaxValue, pruneLevel);

			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("<{0}({1}, {2}){3}>", "PruneHierarchy",
				ExpressionUtilities.EscapeIdentifier("Hierarchy." + hierarchyName), pruneLevel, aliasClause), (DocumentNode) null);
		}

		/// <summary>
		/// columnName is formatted through its ToString. The levels are joined with "." using their
		/// invariant names and placed in quotes, followed by pruneLevel and the optional alias.
		/// </summary>
		public static PlotExpressionParsed BinByTimeSpanContinuous(ColumnExpressionParsed columnName, List<TimeSpanHierarchyLevel> levels, int pruneLevel, string alias) {
			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("{0}({1}, \"{2}\", {3}){4}", "BinByTimeSpan", columnName,
				string.Join(".", levels.ConvertAll(BinByTimeSpanMethod.GetInvariantName).ToArray()), pruneLevel, aliasClause), (DocumentNode) null);
		}

		public static PlotExpressionParsed BinByTimeSpanCategorical(ColumnExpressionParsed columnName, List<TimeSpanHierarchyLevel> levels, int pruneLevel,
			string alias) {
			string aliasClause = AliasClause(alias);
			return Create(FormatInvariant("<{0}({1}, \"{2}\", {3}){4}>", "BinByTimeSpan", columnName,
				string.Join(".", levels.ConvertAll(BinByTimeSpanMethod.GetInvariantName).ToArray()), pruneLevel, aliasClause), (DocumentNode) null);
		}

		/// <summary>
		/// Builds its text with BinByDateTimeExpression and parses it as a continuous expression.
		/// </summary>
		public static PlotExpressionParsed BinByDateTimeContinuous(ColumnExpressionParsed columnName, TimeHierarchyLevelsExpression levels, int pruneLevel,
			bool isFiscalBinByDateTime,
			bool explicitMonthsOffset, int monthsOffset, string alias) {
			string expression = BinByDateTimeExpression(columnName, levels, pruneLevel, isFiscalBinByDateTime, explicitMonthsOffset, monthsOffset, alias);
			return Create(expression, (DocumentNode) null);
		}

		/// <summary>
		/// Same text as the continuous form, wrapped in angle brackets before parsing.
		/// </summary>
		public static PlotExpressionParsed BinByDateTimeCategorical(ColumnExpressionParsed columnName, TimeHierarchyLevelsExpression levels, int pruneLevel,
			bool isFiscalBinByDateTime, bool explicitMonthsOffset,
			int monthsOffset, string alias) {
			string expression = BinByDateTimeExpression(columnName, levels, pruneLevel, isFiscalBinByDateTime, explicitMonthsOffset, monthsOffset, alias);
			return Create("<" + expression + ">", (DocumentNode) null);
		}

		/// <summary>
		/// The fiscal form appends ", monthsOffset" only when explicitMonthsOffset is set; the
		/// plain form ignores both offset arguments. Example: fiscal, pruneLevel 2, explicit offset
		/// 3 gives FiscalBinByDateTime(col, "levels", 2, 3).
		/// </summary>
		private static string BinByDateTimeExpression(ColumnExpressionParsed columnName, TimeHierarchyLevelsExpression levels, int pruneLevel,
			bool isFiscalBinByDateTime, bool explicitMonthsOffset,
			int monthsOffset, string alias) {
			string aliasClause = AliasClause(alias);
			string expression;
			if (isFiscalBinByDateTime) {
				expression = FormatInvariant("{0}({1}, \"{2}\", {3}{4}){5}", "FiscalBinByDateTime", columnName,
					levels.Expression, pruneLevel, explicitMonthsOffset ? ", " + monthsOffset : string.Empty, aliasClause);
			} else {
				expression = FormatInvariant("{0}({1}, \"{2}\", {3}){4}", "BinByDateTime", columnName,
					levels.Expression, pruneLevel, aliasClause);
			}
			return expression;
		}

		/// <summary>
		/// These forward to the impl for the current shape. Each returns a new instance, except
		/// MakeCategorical or MakeContinuous on an expression that already has that shape, which
		/// returns it unchanged.
		/// </summary>
		public PlotExpressionParsed FixCaseSensitivity(IDataTable table) => impl.FixCaseSensitivity(table);

		public PlotExpressionParsed MakeCategorical() => impl.MakeCategorical();

		public PlotExpressionParsed MakeContinuous() => impl.MakeContinuous();

		public PlotExpressionParsed SetNestingMode(PlotExpressionNestingMode nestingMode) => impl.SetNestingMode(nestingMode);

		public PlotExpressionParsed GetPartAsPlotExpression(int index) => impl.GetPartAsPlotExpression(index);

		public PlotExpressionParsed RemoveAll(Predicate<AxisExpressionParsed> remove) => impl.RemoveAll(remove);

		/// <summary>
		/// The pair is passed to the impl in ascending order. Equal indexes leave the item list
		/// unchanged.
		/// </summary>
		public PlotExpressionParsed Switch(int index, int otherIndex) {
			int smallerIndex = Math.Min(index, otherIndex);
			int largerIndex = Math.Max(index, otherIndex);
			return impl.Switch(smallerIndex, largerIndex);
		}
		
		/// <summary>
		/// Removal compares by reference. For a valid expression AxisExpressions returns the impl's
		/// own list, so only the entry at index matches, even when other entries print identically.
		/// </summary>
		public PlotExpressionParsed RemoveAt(int index) {
			return RemoveAll(a => ReferenceEquals(AxisExpressions[index], a));
		}

		public bool TryRewriteSymbolicMethodArguments(QualifiedTypeCheckContext context, out string error, out PlotExpressionParsed newExpr) =>
			impl.TryRewriteSymbolicMethodArguments(context, out error, out newExpr);

		public PlotExpressionParsed AddDisableOverExpressionOptimizationsAnnotations(HashSet<string> groupingColumns)
			=> impl.AddDisableOverExpressionOptimizationsAnnotations(groupingColumns);

		/// <summary>
		/// The comparer is built on the other tree, and this tree visits it. compareAlias and
		/// ignoreIdentifierCase widen or narrow what counts as equal.
		/// </summary>
		public bool IsEqualTo(PlotExpressionParsed other, bool compareAlias, bool ignoreIdentifierCase) {
			ParsedSqlAstComparer comparer = new ParsedSqlAstComparer(other.SyntaxTree, compareAlias, ignoreIdentifierCase);
			return SyntaxTree.Accept(comparer);
		}

		/// <summary>
		/// All display-string overloads end in the five-argument GetTruncatedDisplayString. The
		/// untruncated forms pass 0 truncated characters and include the default column-names
		/// level.
		/// </summary>
		public string GetDisplayString(IDictionary<string, string> axisNameMap = null) {
			return GetDisplayString(null, DefaultSeparator, axisNameMap);
		}

		public string GetDisplayString(DataTable dataTable) {
			return GetDisplayString(dataTable, DefaultSeparator, null);
		}

		public string GetDisplayString(DataTable dataTable, string separator, IDictionary<string, string> axisNameMap = null) {
			return GetTruncatedDisplayString(dataTable, separator, 0, axisNameMap);
		}

		public string GetTruncatedDisplayString(DataTable dataTable, string separator, int truncatedCharacters, IDictionary<string, string> axisNameMap = null) {
			return GetTruncatedDisplayString(dataTable, separator, truncatedCharacters, true, axisNameMap);
		}

		public string GetTruncatedDisplayString(DataTable dataTable, int truncatedCharacters, bool includeDefaultColumnNamesLevel, IDictionary<string, string> axisNameMap = null) {
			return GetTruncatedDisplayString(dataTable, DefaultSeparator, truncatedCharacters, includeDefaultColumnNamesLevel, axisNameMap);
		}
		
		/// <summary>
		/// The cut applies to each display name, not to the joined string. The budget is the
		/// longest name's length minus truncatedCharacters, measured over every axis even when the
		/// default column-names level is excluded. Example: names Category (8) and Region (6) with
		/// 3 truncated characters give a budget of 5, so the result is "Categ..." then "Regio...".
		/// </summary>
		public string GetTruncatedDisplayString(DataTable dataTable, string separator, int truncatedCharacters, bool includeDefaultColumnNamesLevel, IDictionary<string, string> axisNameMap) {
			StringBuilder result = new StringBuilder();
			int useWantedChars = LongestDisplayStringLength(dataTable, axisNameMap) - truncatedCharacters;
			bool first = true;
			foreach (AxisExpressionParsed expression in AxisExpressions) {
				// The separator is added only between included names, so an excluded default
				// column-names level leaves no stray separator.
				if (!expression.IsDefaultColumnNamesLevel || includeDefaultColumnNamesLevel) {
					if (first) {
						first = false;
					} else {
						result.Append(separator);
					}

					string displayName = expression.GetDisplayName(dataTable, false, false, axisNameMap);
					// A budget above the longest length never cuts. truncatedCharacters larger
					// than the longest length makes the budget negative, and Substring rejects
					// that.
					if (displayName.Length > useWantedChars) {
						result.Append(displayName.Substring(0, useWantedChars));
						// The ellipsis is skipped when the budget is 2 or less, so very short
						// budgets show only the bare prefix.
						if (useWantedChars > 2) {
							result.Append("...");
						}
					} else {
						result.Append(displayName);
					}
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Compares axis expressions by their pretty-printed text using the default ordinal string
		/// set. With ignoreAliases, both sides first have every alias removed, so "Sum(A) as X"
		/// matches "Sum(A)".
		/// </summary>
		public bool IsAnySubExpressionPresent(PlotExpressionParsed other, bool ignoreAliases) {
			var defaultCase = ignoreAliases ? WithoutAliases() : this;
			var otherCase = ignoreAliases ? other.WithoutAliases() : other;
			var set = new HashSet<string>();
			foreach (var axis in defaultCase.AxisExpressions) {
				set.Add(axis.PrettyPrint());
			}

			foreach (var axis in otherCase.AxisExpressions) {
				if (set.Contains(axis.PrettyPrint())) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns 0 when there are no axis expressions, including for invalid ones.
		/// </summary>
		public int LongestDisplayStringLength(DataTable dataTable, IDictionary<string, string> axisNameMap) {
			int longest = 0;
			foreach (AxisExpressionParsed expression in AxisExpressions) {
				longest = Math.Max(longest, expression.GetDisplayName(dataTable, false, false, axisNameMap).Length);
			}

			return longest;
		}

		public PlotExpressionParsed Add(PlotExpressionParsed other) => impl.Add(other);

		public bool ContainsColumnNamesLevel() {
			return AxisExpressions.Any(expression => expression.IsColumnNamesLevel);
		}

		public bool ContainsSubsetsName() {
			return AxisExpressions.Any(axisExpression => axisExpression.IsSubsetsName);
		}

		public bool ContainsRowNumber() {
			return AxisExpressions.Any(axisExpression => axisExpression.IsRowNumber);
		}

		/// <summary>
		/// Visits through the base Accept. The flag is handed to the finder as
		/// VisitPostAggregationExpressions before the walk.
		/// </summary>
		public bool ContainsOverMethod(bool visitPostAggregationExpressions) {
			ContainsOverExpressionFinder finder = new ContainsOverExpressionFinder();
			finder.VisitPostAggregationExpressions = visitPostAggregationExpressions;
			Accept(finder);
			return finder.OverExpressionsFound;
		}

		/// <summary>
		/// Each axis expression validates itself; an invalid plot expression has no axis
		/// expressions, so nothing is checked.
		/// </summary>
		public void ValidateNoPlotExpressions() {
			AxisExpressions.ForEach(axisExpression => axisExpression.ValidateNoPlotExpressions());
		}

		/// <summary>
		/// Builds a list in which each axis expression takes one slot per hierarchy level it spans.
		/// A simple pruned hierarchy takes ClippedPruneLevel plus 1 slots, BinByDateTime takes
		/// PruneLevel plus 1, and anything else takes 1. Example: [BinByDateTime prune 2, Region]
		/// maps to [0,0,0,1]. Level 3 then gives index 1, and level 4 returns false with index 0.
		/// level must not be negative.
		/// </summary>
		public bool TryMapAxisHierarchyLevelToAxisExpressionIndex(DataTable dataTable, int level, out int axisExpressionIndex) {
			var hierarchyLevelToAxisExpressionMapping = new List<int>();
			int expressionIndex = 0;
			foreach (AxisExpressionParsed axisExpression in AxisExpressions) {
				if (axisExpression.IsSimplePrunedHierarchyLevel) {
					for (int prunedHierarchyLevel = 0; prunedHierarchyLevel <= axisExpression.ClippedPruneLevel(dataTable); prunedHierarchyLevel++) {
						hierarchyLevelToAxisExpressionMapping.Add(expressionIndex);
					}
				} else if (axisExpression.IsBinByDateTime) {
					for (int prunedHierarchyLevel = 0; prunedHierarchyLevel <= axisExpression.BinByDateTimeParameters.PruneLevel; prunedHierarchyLevel++) {
						hierarchyLevelToAxisExpressionMapping.Add(expressionIndex);
					}
				} else {
					hierarchyLevelToAxisExpressionMapping.Add(expressionIndex);
				}

				expressionIndex++;
			}

			if (level < hierarchyLevelToAxisExpressionMapping.Count) {
				axisExpressionIndex = hierarchyLevelToAxisExpressionMapping[level];
				return true;
			} else {
				axisExpressionIndex = 0;
				return false;
			}
		}


		public PlotExpressionParsed ReplaceAliases(Func<AxisExpressionParsed, string> aliasCreator) => impl.ReplaceAliases(aliasCreator);

		/// <summary>
		/// Passes a null alias for every axis expression, which each impl turns into a replacer
		/// that removes the top-level alias.
		/// </summary>
		public PlotExpressionParsed WithoutAliases() => impl.ReplaceAliases(a => null);

		public PlotExpressionParsed Replace(Func<int, AxisExpressionParsed, AxisExpressionParsed> replacer) => impl.Replace(replacer);

		/// <summary>
		/// index may equal the count, which appends through Add; anything else goes to impl.Insert.
		/// Add converts a mismatched shape, while impl.Insert throws on one. Appending a
		/// categorical to a continuous expression therefore succeeds, but inserting it mid-list
		/// fails.
		/// </summary>
		public PlotExpressionParsed Insert(int index, PlotExpressionParsed newExpression) {
			Robustness.ValidateArgumentIndex("index", AxisExpressions.Count + 1, index);

			if (index == AxisExpressions.Count) {
				return Add(newExpression);
			}
			return impl.Insert(newExpression, index);
		}

		/// <summary>
		/// The argument must hold exactly one axis expression. An index at or beyond the count
		/// appends it through Add. Otherwise its shape is converted to match this one before it
		/// replaces the item at index.
		/// </summary>
		public PlotExpressionParsed ReplaceOrAdd(int index, PlotExpressionParsed e) {
			if (!e.IsSingle) {
				throw ExceptionHelper.InvalidOperation("Expected single plot expression not: {0}", e.PrettyPrint());
			}
			if (index < AxisExpressions.Count) {
				e = IsContinuous ? e.MakeContinuous() : e.MakeCategorical();
				return ReplaceAxisExpression(e.AxisExpressions[0], index);
			}
			return Add(e);
		}

		public PlotExpressionParsed ReplaceAxisExpression(AxisExpressionParsed expression, int expressionIndex) => impl.ReplaceAxisExpression(expression, expressionIndex);

		/// <summary>
		/// Both helpers use CombineExpressionsFromLevels, which differs only in the operator text,
		/// "-" or "+".
		/// </summary>
		public PlotExpressionParsed SubtractExpressionsFromLevels(Func<AxisExpressionParsed, ColumnExpressionParsed> replacer) => impl.CombineExpressionsFromLevels(replacer, "-");

		public PlotExpressionParsed AddExpressionsFromLevels(Func<AxisExpressionParsed, ColumnExpressionParsed> replacer) => impl.CombineExpressionsFromLevels(replacer, "+");

		public HierarchyExpressionParsed CreateHierarchyExpression(string axisName, NestingMode nestingMode, QualifiedTypeCheckContext tcc, string mainDataTableName) =>
			impl.CreateHierarchyExpression(axisName, nestingMode, tcc, mainDataTableName);

		/// <summary>
		/// Uses a fixed Settings value and builds the table scope from the context through the
		/// internal overload below.
		/// </summary>
		public PlotExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName) {
			return CreateTypecheckedExpression(typecheckContext, mainTableName, new Settings(true, true, true, false));
		}

		public string PrettyPrint() {
			return PrettyPrint(PrettyPrintContext.Default);
		}

		public string PrettyPrint(PrettyPrintContext context) {
			StringBuilder sb = new StringBuilder();
			PrettyPrint(context, sb);
			return sb.ToString();
		}

		/// <summary>
		/// Sets the passed context's Comments to this expression's comments. Leading comments are
		/// written only for a non-empty expression, while FinalizeComments always runs after the
		/// body.
		/// </summary>
		public void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder) {
			context.Comments = Comments;
			if (!IsEmpty) {
				context.PreComments(resultStringBuilder);
			}

			impl.PrettyPrint(context, resultStringBuilder);
			context.FinalizeComments(resultStringBuilder);
		}

		public PlotExpressionParsed ReMapPossiblyUnqualifiedNames(QualifiedNameMapper qualifiedNameMapper, string possiblyNewTableName) =>
			impl.ReMapPossiblyUnqualifiedNames(qualifiedNameMapper, possiblyNewTableName);

		/// <summary>
		/// Produces the same text as PrettyPrint() with the default context.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			PrettyPrint(PrettyPrintContext.Default, sb);
			return sb.ToString();
		}

		public PlotExpressionParsed Unqualify(string tableToUnqualify) {
			return Unqualify(new[] {tableToUnqualify});
		}

		public PlotExpressionParsed Unqualify(IEnumerable<string> tablesToUnqualify) => impl.Unqualify(tablesToUnqualify);

		/// <summary>
		/// The cast selects between the two private error constructors, since an untyped null would
		/// match both. The resulting impl has a null tree and a null axis list.
		/// </summary>
		internal static PlotExpressionParsed CreateContinuousErrorExpression(Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException) {
			return new PlotExpressionParsed((ParsedContinuousPlotExpression) null, originalExpressionGenerator, usedPreprocessorVariables, parseException);
		}

		internal static PlotExpressionParsed CreateCategoricalErrorExpression(Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables, ExpressionParseException parseException) {
			return new PlotExpressionParsed((ParsedCategoricalPlotExpression) null, originalExpressionGenerator, usedPreprocessorVariables, parseException);
		}
		
		/// <summary>
		/// The scope allows several tables when the settings permit multiple tables in a column
		/// expression. The result is built through the base's CreateTypecheckedExpression.
		/// </summary>
		internal PlotExpressionTypeChecked CreateTypecheckedExpression(QualifiedTypeCheckContext typecheckContext, string mainTableName, Settings settings) {
			var scope = TableScope.FromTypeCheckContext(typecheckContext, settings.AllowMultipleTablesInColumnExpression);
			return CreateTypecheckedExpression(typecheckContext, scope, mainTableName, false, settings);
		}

		internal PlotExpressionParsed QualifyNames(string tableName) => impl.QualifyNames(tableName);
		internal PlotExpressionParsed ReplaceHierarchyNamespace(DataTable context) => impl.ReplaceHierarchyNamespace(context);

		/// <summary>
		/// Rewraps a tree produced by the base, choosing the constructor from the tree's runtime
		/// type. Any tree that is not continuous is cast to categorical, and the comments are
		/// dropped.
		/// </summary>
		protected override ParsedExpression<ParsedPlotExpression, TypeCheckedPlotExpression, PlotExpressionTypeChecked> Create(ParsedPlotExpression ast, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables) {
			if (ast is ParsedContinuousPlotExpression continuous) {
				return new PlotExpressionParsed(continuous, originalExpressionGenerator, usedPreprocessorVariables, Array.Empty<ASTLayoutInformation>());
			}

			return new PlotExpressionParsed((ParsedCategoricalPlotExpression) ast, originalExpressionGenerator, usedPreprocessorVariables, Array.Empty<ASTLayoutInformation>());
		}

		protected override PlotExpressionTypeChecked Create(TypeCheckedPlotExpression typeCheckedAst, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables) {
			return new PlotExpressionTypeChecked(typeCheckedAst, originalExpressionGenerator, usedPreprocessorVariables);
		}

		/// <summary>
		/// A null alias gives an empty clause. Otherwise it gives " as " followed by the escaped
		/// alias, ready to append after an item.
		/// </summary>
		private static string AliasClause(string alias) {
			if (alias != null) {
				return " as " + ExpressionUtilities.EscapeIdentifier(alias);
			}

			return string.Empty;
		}

		/// <summary>
		/// Shape-specific behaviour behind PlotExpressionParsed. It keeps a back-reference to its
		/// owner to read validity, input text and preprocessor variables, plus the axis list built
		/// from the owner's tree. Subclasses rebuild trees and wrap them in new owners.
		/// </summary>
		private abstract class PlotExpressionImpl {
			private readonly PlotExpressionParsed plotExpression;
			private readonly ImmutableList<AxisExpressionParsed> axisExpressions;

			/// <summary>
			/// axisExpressions is null when the owner was built from a failed parse.
			/// </summary>
			protected PlotExpressionImpl(PlotExpressionParsed plotExpression, ImmutableList<AxisExpressionParsed> axisExpressions) {
				this.plotExpression = plotExpression;
				this.axisExpressions = axisExpressions;
			}

			public ImmutableList<AxisExpressionParsed> AxisExpressions => axisExpressions;
			protected bool IsValid => PlotExpression.IsValid;
			protected string InputString => PlotExpression.InputString;
			protected UsedPreprocessorVariables UsedPreprocessorVariables => PlotExpression.UsedPreprocessorVariables;
			protected PlotExpressionParsed PlotExpression => plotExpression;


			/// <summary>
			/// Turns each axis expression into hierarchy-statement items. BinByDateTime expands
			/// into one column per time level up to its prune level. A pruned hierarchy expands
			/// into that hierarchy's level expressions. Anything else is copied with an alias. One
			/// name generator serves all axes, so aliases never repeat. Returns null when nothing
			/// was added, or when a plain axis has post-aggregation expressions.
			/// </summary>
			public HierarchyExpressionParsed CreateHierarchyExpression(string axisName, NestingMode nestingMode, QualifiedTypeCheckContext tcc,
				string mainDataTableName) {
				ImmutableListBuilder<ParsedSelectItem> builder = new ImmutableListBuilder<ParsedSelectItem>();
				UniqueNameGenerator generator = new UniqueNameGenerator();
				int expressionsCount = 0;
				foreach (AxisExpressionParsed axisExpression in AxisExpressions) {
					string tableName = null;
					QualifiedName columnName = null;
					if (axisExpression.IsBinByDateTime) {
						BinByDateTimeParameters binByParams = axisExpression.BinByDateTimeParameters;
						// The same prefix is put in front of the level's alias and of the function
						// name. The function name concatenates the prefix with the level's enum
						// name.
						string isFiscalBinByDateTime = binByParams.IsFiscalBinByDateTime ? "Fiscal" : string.Empty;
						// Stops at whichever is reached first, the last level or the prune level.
						// Example: four levels with prune level 1 produce two columns.
						for (int i = 0; i < binByParams.Levels.Levels.Count && i <= binByParams.PruneLevel; i++) {
							TimeHierarchyLevel level = binByParams.Levels.Levels[i];
							string levelName = TimeHierarchy.GetInvariantLevelName(level);
							levelName = generator.CreateUniqueName(isFiscalBinByDateTime + levelName);
							string functionName = isFiscalBinByDateTime + level;
							// Each level becomes a parsed column expression of the form
							// function(columnExpression[, monthsOffset]) as alias. The months
							// offset is added only when it was explicit.
							ColumnExpressionParsed timeLevel = ColumnExpressionParsed.Create(string.Format(CultureInfo.InvariantCulture, "{0}({1}{2}) as {3}", functionName, binByParams.ColumnExpression.Expression,
								binByParams.ExplicitMonthsOffset ? ", " + binByParams.MonthsOffset : string.Empty,
								ExpressionUtilities.EscapeIdentifier(levelName)), PreprocessorContext.Empty);

							builder.Add(timeLevel.SyntaxTree);
							expressionsCount++;
						}
					} else if (axisExpression.IsSimplePrunedHierarchyLevel || axisExpression.TryGetPruneHierarchyWithColumnLevel(out tableName, out columnName)) {
						int pruneLevel;
						if (string.IsNullOrEmpty(tableName)) {
							PrunedHierarchyParameters prunedParams = axisExpression.PrunedHierarchyParameters;
							tableName = prunedParams.HierarchyName;
							pruneLevel = prunedParams.PruneLevel;
						} else {
							// For a PruneHierarchy whose level comes from a column, that column
							// must exist and be of Integer type; otherwise this axis is skipped
							// without error. The prune level is the column's minimum numeric
							// value.
							if (!tcc.TryGetDataTable(columnName.TableName, out var dataTable) || !dataTable.Columns.TryGetValue(columnName.Name, out var column)
							    || !column.DataType.Equals(DataType.Integer)) {
								continue;
							}

							pruneLevel = (int) column.RowValues.GetMinNumericValue().ValidValue;
						}


						QualifiedTypeCheckContext.HierarchyEntry hierarchy;
						// Without a valid hierarchy entry the axis adds nothing. The level range
						// is clamped: prune level 5 on a three-level hierarchy takes levels 0 to
						// 2.
						if (tcc.TryGetValidDataTableHierarchyEntry(new QualifiedName(tableName, mainDataTableName), out hierarchy)) {
							IList<ColumnExpressionParsed> levelExpressions = hierarchy.Expression.LevelExpressions;
							int maxLevel = Math.Min(pruneLevel, levelExpressions.Count - 1);
							for (int i = 0; i <= maxLevel; i++) {
								string levelAlias = levelExpressions[i].Alias;
								string alias = levelAlias;
								// A blank or whitespace-only alias is replaced by the level's
								// display name before it is made unique.
								if (string.IsNullOrEmpty(levelAlias) || levelAlias.Trim().Length == 0) {
									alias = levelExpressions[i].GetDisplayName(null, true);
								}

								alias = generator.CreateUniqueName(alias);
								TopLevelAliasReplacer replacer = new TopLevelAliasReplacer(new ParsedAlias(alias));
								ParsedSelectItem aliasedItem = levelExpressions[i].SyntaxTree.Accept(replacer);
								builder.Add(aliasedItem);
								expressionsCount++;
							}
						}
					} else {
						string axisAlias = axisExpression.Alias;
						string alias = axisAlias;
						if (string.IsNullOrEmpty(axisAlias) || axisAlias.Trim().Length == 0) {
							alias = axisExpression.GetDisplayName(null, true);
						}

						ParsedSelectItem selectItem = axisExpression.SyntaxTree;
						// A post-aggregating item with any post-aggregation part makes the whole
						// method return null, not just skip the axis. Otherwise only its inner
						// expression is kept.
						if (selectItem is ParsedPostAggregatingExpression postAggreg) {
							if (postAggreg.PostAggregationExpressions.Any()) {
								return null;
							}

							selectItem = postAggreg.Expression;
						}

						// Plain axes get their unique name from CreateUniqueNameAllowEmpty, unlike
						// the level branches above.
						alias = generator.CreateUniqueNameAllowEmpty(alias);
						TopLevelAliasReplacer replacer = new TopLevelAliasReplacer(new ParsedAlias(alias));
						builder.Add(selectItem.Accept(replacer));
						expressionsCount++;
					}
				}

				if (expressionsCount == 0) {
					return null;
				} else {
					return new HierarchyExpressionParsed(new ParsedHierarchyStatement(axisName, nestingMode, builder.Build(), null));
				}
			}

			/// <summary>
			/// Each operation below is implemented once per shape. Where a continuous and a
			/// categorical version differ in whether they keep separators, bracket layout or
			/// comments, that is noted on the subclass method.
			/// </summary>
			public abstract bool IsContinuous { get; }
			public abstract bool IsEmpty { get; }
			public abstract PlotExpressionNestingMode NestingMode { get; }

			public abstract PlotExpressionParsed FixCaseSensitivity(IDataTable table);
			public abstract PlotExpressionParsed MakeCategorical();
			public abstract PlotExpressionParsed MakeContinuous();
			public abstract PlotExpressionParsed SetNestingMode(PlotExpressionNestingMode nestingMode);
			public abstract PlotExpressionParsed GetPartAsPlotExpression(int index);
			public abstract PlotExpressionParsed Add(PlotExpressionParsed other);
			public abstract PlotExpressionParsed ReMapPossiblyUnqualifiedNames(QualifiedNameMapper qualifiedNameMapper, string possiblyNewTableName);
			public abstract PlotExpressionParsed ReplaceAxisExpression(AxisExpressionParsed expression, int expressionIndex);
			public abstract PlotExpressionParsed ReplaceAliases(Func<AxisExpressionParsed, string> aliasCreator);
			public abstract PlotExpressionParsed Replace(Func<int, AxisExpressionParsed, AxisExpressionParsed> replacer);
			public abstract PlotExpressionParsed Insert(PlotExpressionParsed newExpression, int index);
			public abstract PlotExpressionParsed RemoveAll(Predicate<AxisExpressionParsed> remove);
			public abstract PlotExpressionParsed Switch(int index, int otherIndex);
			public abstract bool TryRewriteSymbolicMethodArguments(QualifiedTypeCheckContext context, out string error, out PlotExpressionParsed newExpr);
			public abstract PlotExpressionParsed AddDisableOverExpressionOptimizationsAnnotations(HashSet<string> groupingColumns);
			public abstract void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder);
			public abstract PlotExpressionParsed QualifyNames(string tableName);
			public abstract PlotExpressionParsed Unqualify(IEnumerable<string> tablesToUnqualify);
			public abstract PlotExpressionParsed ReplaceHierarchyNamespace(DataTable context);
			public abstract PlotExpressionParsed CombineExpressionsFromLevels(Func<AxisExpressionParsed, ColumnExpressionParsed> replacer, string binaryMethod);
		}
		
		/// <summary>
		/// Continuous shape: the tree is a flat list of post-aggregating items, and AxisExpressions
		/// is index-aligned with it. Index-based loops below rely on that alignment.
		/// </summary>
		private sealed class ContinuousPlotExpressionImpl : PlotExpressionImpl {
			private readonly ParsedContinuousPlotExpression expression;

			/// <summary>
			/// The axis list is computed from the tree before the base constructor runs, since it
			/// is passed to the base. The tree may be null for failed parses.
			/// </summary>
			public ContinuousPlotExpressionImpl(ParsedContinuousPlotExpression parsedContinuousPlotExpression, PlotExpressionParsed plotExpression) : base(plotExpression,
				create(parsedContinuousPlotExpression)) {
				expression = parsedContinuousPlotExpression;
			}

			public override bool IsContinuous => true;

			/// <summary>
			/// Safe on a null tree or a null item list, both of which count as empty.
			/// </summary>
			public override bool IsEmpty {
				get {
					if (expression == null || expression.Expressions == null) {
						return true;
					}

					return expression.Expressions.Count == 0;
				}
			}

			public override PlotExpressionNestingMode NestingMode => throw new InvalidOperationException("The plot expression is not a valid categorical expression.");

			public override PlotExpressionParsed SetNestingMode(PlotExpressionNestingMode nestingMode) {
				throw new InvalidOperationException("Nestingmode only has meaning for categorical expressions");
			}

			/// <summary>
			/// Wraps one item in a new continuous tree whose text comes from PrettyPrint. The
			/// owner's preprocessor variables are kept, and its comments are dropped.
			/// </summary>
			public override PlotExpressionParsed GetPartAsPlotExpression(int index) {
				var continuous = new ParsedContinuousPlotExpression(ParsedExpressionList<ParsedPostAggregatingExpression>.Unit(expression.Expressions[index]));
				return new PlotExpressionParsed(continuous, continuous.PrettyPrint, UsedPreprocessorVariables, Array.Empty<ASTLayoutInformation>());
			}

			/// <summary>
			/// The visitor rewrites names to match the table's casing; the owner's comments are
			/// kept.
			/// </summary>
			public override PlotExpressionParsed FixCaseSensitivity(IDataTable context) {
				var fixer = new CaseSensitivityFixer(context);
				expression.Accept(fixer);
				return new PlotExpressionParsed((ParsedContinuousPlotExpression) fixer.Result, ((ParsedContinuousPlotExpression) fixer.Result).PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// Fails if any item has post-aggregation parts, since a categorical item cannot carry
			/// them. Each item's alias sits on the post-aggregating wrapper, so it is moved onto
			/// the inner expression to survive the conversion. The result uses Nest mode, no
			/// bracket layout and no comments.
			/// </summary>
			public override PlotExpressionParsed MakeCategorical() {
				var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
				foreach (var exp in expression.Expressions) {
					if (exp.PostAggregationExpressions.Count > 0) {
						throw ExceptionHelper.InvalidOperation("Cannot convert a postaggregating expression to a categorical expression");
					}

					var expr = exp.Expression;
					if (exp.Alias != null && expr != null) {
						TopLevelAliasReplacer replacer = new TopLevelAliasReplacer(exp.Alias);
						expr = expr.Accept(replacer);
					}

					builder.Add(expr);
				}


				var plot = new ParsedCategoricalPlotExpression(null, PlotExpressionNestingMode.Nest, builder.Build(), null);
				return new PlotExpressionParsed(plot, plot.PrettyPrint, UsedPreprocessorVariables);
			}

			public override PlotExpressionParsed MakeContinuous() {
				return PlotExpression;
			}

			/// <summary>
			/// The other expression is converted to continuous first. An empty other, which
			/// includes an invalid one, returns this unchanged, and an empty this returns the
			/// other. The texts are joined with ", " and captured once, so the new text does not
			/// change afterwards.
			/// </summary>
			public override PlotExpressionParsed Add(PlotExpressionParsed other) {
				if (!other.IsContinuous) {
					other = other.MakeContinuous();
				}

				if (other.IsEmpty) {
					return PlotExpression;
				}

				if (IsEmpty) {
					return other;
				}

				var expressionsBuilder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>(expression.Expressions);
				// The cast holds because other was converted to continuous above.
				expressionsBuilder.AddRange(((ContinuousPlotExpressionImpl) other.impl).expression.Expressions);
				var plotExp = new ParsedContinuousPlotExpression(expressionsBuilder.Build());
				string newInputString = InputString;
				newInputString += ", ";
				newInputString += other.InputString;
				UsedPreprocessorVariables variables = UsedPreprocessorVariables.Combine(UsedPreprocessorVariables, other.UsedPreprocessorVariables);
				return new PlotExpressionParsed(plotExp, () => newInputString, variables);
			}

			/// <summary>
			/// An empty or null error counts as success. On failure newExpr is null, and the error
			/// text is returned unchanged.
			/// </summary>
			public override bool TryRewriteSymbolicMethodArguments(QualifiedTypeCheckContext context, out string error, out PlotExpressionParsed newExpr) {
				var rewriter = new RewriteMethodArgumentsVisitor(context);
				expression.Accept(rewriter);
				error = rewriter.Error;
				if (string.IsNullOrEmpty(error)) {
					var result = (ParsedContinuousPlotExpression) rewriter.Result;
					newExpr = new PlotExpressionParsed(result, result.PrettyPrint, UsedPreprocessorVariables);
					return true;
				} else {
					newExpr = null;
					return false;
				}
			}

			public override PlotExpressionParsed AddDisableOverExpressionOptimizationsAnnotations(HashSet<string> groupingColumns) {
				var fixer = new AddDisableOverOptimizationsAnnotationVisitor(groupingColumns);
				expression.Accept(fixer);
				var res = (ParsedContinuousPlotExpression) fixer.Result;
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Separators are copied so the printed layout keeps its original spacing. Each
			/// replacer result must wrap a post-aggregating tree, or the cast throws.
			/// </summary>
			public override PlotExpressionParsed Replace(Func<int, AxisExpressionParsed, AxisExpressionParsed> replacer) {
				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				list.AddSeparators(expression.Expressions.Separators);
				for (int i = 0; i < AxisExpressions.Count; i++) {
					var newExpression = replacer(i, AxisExpressions[i]);
					list.Add((ParsedPostAggregatingExpression) newExpression.SyntaxTree);
				}

				var res = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// The builder starts as a copy of the current items and overwrites the one at
			/// expressionIndex. The separators are then re-added to keep the layout. The
			/// replacement must be post-aggregating, or the cast throws.
			/// </summary>
			public override PlotExpressionParsed ReplaceAxisExpression(AxisExpressionParsed expression, int expressionIndex) {
				ParsedExpressionListBuilder<ParsedPostAggregatingExpression> replacedExpressions =
					new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>(this.expression.Expressions)
					{
						[expressionIndex] = (ParsedPostAggregatingExpression) expression.SyntaxTree
				};
				replacedExpressions.AddSeparators(this.expression.Expressions.Separators);
				var contExp = new ParsedContinuousPlotExpression(replacedExpressions.Build());
				return new PlotExpressionParsed(contExp, contExp.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// The index i pairs each tree item with its axis wrapper for the callback. A null
			/// alias from the callback removes the top-level alias.
			/// </summary>
			public override PlotExpressionParsed ReplaceAliases(Func<AxisExpressionParsed, string> aliasCreator) {
				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				list.AddSeparators(expression.Expressions.Separators);
				int i = 0;
				foreach (var item in expression.Expressions) {
					var alias = aliasCreator(AxisExpressions[i]);
					var re = new TopLevelAliasReplacer(alias == null ? null : new ParsedAlias(alias));
					list.Add((ParsedPostAggregatingExpression) item.Accept(re));
					i++;
				}

				var res = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// Separators and comments are not copied, so the surviving items print with default
			/// layout. Removing every item yields an empty continuous expression.
			/// </summary>
			public override PlotExpressionParsed RemoveAll(Predicate<AxisExpressionParsed> remove) {
				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				int i = 0;
				foreach (var axis in expression.Expressions) {
					if (!remove(AxisExpressions[i])) {
						list.Add(axis);
					}

					i++;
				}

				var e = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(e, e.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Items for which the replacer returns null or an invalid expression are dropped from
			/// the result, not kept as they were. For a kept item, the inner expression loses its
			/// top-level alias and becomes the left operand. The original alias and THEN parts are
			/// reattached on the wrapper. Example: "Sum(Sales) as S" with Sum(Cost) and "-" becomes
			/// Sum(Sales) - Sum(Cost) as S.
			/// </summary>
			public override PlotExpressionParsed CombineExpressionsFromLevels(Func<AxisExpressionParsed, ColumnExpressionParsed> replacer, string binaryMethod) {
				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				int i = 0;
				foreach (var axis in expression.Expressions) {
					var exp = replacer(AxisExpressions[i]);
					if (exp != null && exp.IsValid) {
						var aliasReplacer = new TopLevelAliasReplacer(null);
						var expr = axis.Expression.Accept(aliasReplacer);
						var binaryOperator = new ParsedBinaryOperator(binaryMethod, expr, exp.SyntaxTree, null, null);
						list.Add(new ParsedPostAggregatingExpression(binaryOperator, axis.ThenTokens, axis.PostAggregationExpressions, axis.Alias));
					}

					i++;
				}

				var plot = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(plot, plot.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// An invalid expression prints its raw input text, or "???" when that text is null.
			/// </summary>
			public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder) {
				if (!IsValid) {
					resultStringBuilder.Append(InputString ?? "???");
					return;
				}

				expression.PrettyPrint(context, resultStringBuilder);
			}

			/// <summary>
			/// The three rewrites below each run a visitor and wrap its result tree; the owner's
			/// comments are not carried over.
			/// </summary>
			public override PlotExpressionParsed QualifyNames(string tableName) {
				var q = new QualifyNamesVisitor(tableName);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedContinuousPlotExpression) q.Result, ((ParsedContinuousPlotExpression) q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			public override PlotExpressionParsed Unqualify(IEnumerable<string> tablesToUnqualify) {
				var q = new Unqualifier(tablesToUnqualify);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedContinuousPlotExpression) q.Result, ((ParsedContinuousPlotExpression) q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			public override PlotExpressionParsed ReplaceHierarchyNamespace(DataTable context) {
				HierarchyNamespaceReplacer q = new HierarchyNamespaceReplacer(context, true);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedContinuousPlotExpression)q.Result, ((ParsedContinuousPlotExpression)q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// When the visitor reports no change, the same instance is returned, so callers can
			/// detect a no-op by reference. A changed tree keeps the owner's comments.
			/// </summary>
			public override PlotExpressionParsed ReMapPossiblyUnqualifiedNames(QualifiedNameMapper qualifiedNameMapper, string possiblyNewTableName) {
				var visitor = new QualifiedMapNamesVisitor(qualifiedNameMapper, false, possiblyNewTableName);
				expression.Accept(visitor);
				if (!visitor.AstModified) {
					return PlotExpression;
				}

				return new PlotExpressionParsed((ParsedContinuousPlotExpression) visitor.Result, ((ParsedContinuousPlotExpression) visitor.Result).PrettyPrint, UsedPreprocessorVariables,
					PlotExpression.Comments);
			}

			/// <summary>
			/// Builds a new list with the two positions exchanged. Separators are not copied, so
			/// the layout is reset.
			/// </summary>
			public override PlotExpressionParsed Switch(int index, int otherIndex) {
				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				int i = 0;
				foreach (var item in expression.Expressions) {
					if (i == index) {
						list.Add(expression.Expressions[otherIndex]);
					} else if (i == otherIndex) {
						list.Add(expression.Expressions[index]);
					} else {
						list.Add(item);
					}

					i++;
				}

				var plotExp = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(plotExp, plotExp.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Splices the new items in just before the item at index. Example: [A,B,C] with [X] at
			/// 1 gives [A,X,B,C]. An index equal to the count splices nothing, which is why the
			/// owner sends that case to Add.
			/// </summary>
			public override PlotExpressionParsed Insert(PlotExpressionParsed newExpression, int index) {
				if (!newExpression.IsContinuous) {
					throw ExceptionHelper.InvalidOperation("Cannot insert categorical expressions into continuous ones");
				}

				if (newExpression.IsEmpty) {
					return PlotExpression;
				}

				if (IsEmpty) {
					return newExpression;
				}

				var list = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				int i = 0;
				foreach (var item in expression.Expressions) {
					if (i == index) {
						list.AddRange(((ParsedContinuousPlotExpression) newExpression.SyntaxTree).Expressions);
					}

					list.Add(item);
					i++;
				}

				var plotExp = new ParsedContinuousPlotExpression(list.Build());
				return new PlotExpressionParsed(plotExp, plotExp.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Returns null for a null tree. Otherwise it creates one continuous axis wrapper per
			/// item, in tree order.
			/// </summary>
			private static ImmutableList<AxisExpressionParsed> create(ParsedContinuousPlotExpression syntaxTree) {
				if (syntaxTree == null) {
					return null;
				}

				var builder = new ImmutableListBuilder<AxisExpressionParsed>();
				foreach (var item in syntaxTree.Expressions) {
					builder.Add(AxisExpressionParsed.CreateContinuous(item));
				}

				return builder.Build();
			}
		}

		/// <summary>
		/// Categorical shape: the tree is the bracketed hierarchy statement plus its nesting mode,
		/// and AxisExpressions is index-aligned with the statement's items.
		/// </summary>
		private sealed class CategoricalPlotExpressionImpl : PlotExpressionImpl {
			private readonly ParsedCategoricalPlotExpression expression;

			public CategoricalPlotExpressionImpl(ParsedCategoricalPlotExpression parsedCategoricalPlotExpression, PlotExpressionParsed plotExpression) : base(plotExpression,
				create(parsedCategoricalPlotExpression)) {
				expression = parsedCategoricalPlotExpression;
			}

			public override bool IsContinuous => false;


			/// <summary>
			/// Reads the tree without a null check, so it relies on the owner testing IsValid
			/// first.
			/// </summary>
			public override bool IsEmpty => expression.HierarchyStatement.Count == 0;

			public override PlotExpressionNestingMode NestingMode => expression.NestingMode;

			/// <summary>
			/// Only the mode changes; the items and the bracket layout are reused. Comments are
			/// dropped.
			/// </summary>
			public override PlotExpressionParsed SetNestingMode(PlotExpressionNestingMode nestingMode) {
				var categorical = new ParsedCategoricalPlotExpression(expression.LeftBracketLayout, nestingMode, expression.HierarchyStatement, expression.RightBracketLayout);
				return new PlotExpressionParsed(categorical, categorical.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// After the inserted items are added, i moves past them, so the test cannot match
			/// again. Example: [A,B,C] with [X,Y] at 1 gives [A,X,Y,B,C]. The result keeps this
			/// expression's nesting mode and ignores the inserted one's.
			/// </summary>
			public override PlotExpressionParsed Insert(PlotExpressionParsed newExpression, int index) {
				if (newExpression.IsContinuous) {
					throw ExceptionHelper.InvalidOperation("Cannot insert continuous expressions into categorical ones");
				}

				if (newExpression.IsEmpty) {
					return PlotExpression;
				}

				if (IsEmpty) {
					return newExpression;
				}

				var list = new ParsedExpressionListBuilder<ParsedSelectItem>();
				int i = 0;
				foreach (var item in expression.HierarchyStatement) {
					if (i == index) {
						foreach (var insertedItem in ((ParsedCategoricalPlotExpression) newExpression.SyntaxTree).HierarchyStatement) {
							list.Add(insertedItem);
							i++;
						}
					}

					list.Add(item);
					i++;
				}

				var plot = new ParsedCategoricalPlotExpression(null, NestingMode, list.Build(), null);
				return new PlotExpressionParsed(plot, plot.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Same as the continuous version; the owner's comments are kept.
			/// </summary>
			public override PlotExpressionParsed FixCaseSensitivity(IDataTable context) {
				var fixer = new CaseSensitivityFixer(context);
				expression.Accept(fixer);
				return new PlotExpressionParsed((ParsedCategoricalPlotExpression) fixer.Result, ((ParsedCategoricalPlotExpression) fixer.Result).PrettyPrint,
					UsedPreprocessorVariables, PlotExpression.Comments);
			}

			public override PlotExpressionParsed MakeCategorical() {
				return PlotExpression;
			}

			/// <summary>
			/// Each item is wrapped as a post-aggregating item, and separators and comments carry
			/// over. The nesting mode is lost, since continuous expressions have none.
			/// </summary>
			public override PlotExpressionParsed MakeContinuous() {
				var builder = new ParsedExpressionListBuilder<ParsedPostAggregatingExpression>();
				// copy over the whitespace and separators
				builder.AddSeparators(expression.HierarchyStatement.Separators);
				foreach (var item in expression.HierarchyStatement) {
					builder.Add(ParsedPostAggregatingExpression.Convert(item));
				}

				var continuous = new ParsedContinuousPlotExpression(builder.Build());
				return new PlotExpressionParsed(continuous, continuous.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// The single item keeps this expression's nesting mode but not its bracket layout or
			/// comments.
			/// </summary>
			public override PlotExpressionParsed GetPartAsPlotExpression(int index) {
				var categorical = new ParsedCategoricalPlotExpression(null, NestingMode, ParsedExpressionList<ParsedSelectItem>.Unit(expression.HierarchyStatement[index]), null);
				return new PlotExpressionParsed(categorical, categorical.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Rebuilds every item and swaps in the new tree at expressionIndex. An index outside
			/// the list matches nothing, so the result equals the original. Bracket layout,
			/// separators and comments are kept.
			/// </summary>
			public override PlotExpressionParsed ReplaceAxisExpression(AxisExpressionParsed expression, int expressionIndex) {
				var replacedExpressions = new ParsedExpressionListBuilder<ParsedSelectItem>();
				replacedExpressions.AddSeparators(this.expression.HierarchyStatement.Separators);
				for (int i = 0; i < this.expression.HierarchyStatement.Count; i++) {
					replacedExpressions.Add(i == expressionIndex ? expression.SyntaxTree : this.expression.HierarchyStatement[i]);
				}

				var catExp = new ParsedCategoricalPlotExpression(this.expression.LeftBracketLayout, NestingMode, replacedExpressions.Build(), this.expression.RightBracketLayout);
				return new PlotExpressionParsed(catExp, catExp.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}


			/// <summary>
			/// Same contract as the continuous version: an empty or null error means success.
			/// </summary>
			public override bool TryRewriteSymbolicMethodArguments(QualifiedTypeCheckContext context, out string error, out PlotExpressionParsed newExpr) {
				var rewriter = new RewriteMethodArgumentsVisitor(context);
				expression.Accept(rewriter);
				error = rewriter.Error;
				if (string.IsNullOrEmpty(error)) {
					var result = (ParsedCategoricalPlotExpression) rewriter.Result;
					newExpr = new PlotExpressionParsed(result, result.PrettyPrint, UsedPreprocessorVariables);
					return true;
				} else {
					newExpr = null;
					return false;
				}
			}

			public override PlotExpressionParsed AddDisableOverExpressionOptimizationsAnnotations(HashSet<string> groupingColumns) {
				var fixer = new AddDisableOverOptimizationsAnnotationVisitor(groupingColumns);
				expression.Accept(fixer);
				var res = (ParsedCategoricalPlotExpression) fixer.Result;
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Keeps separators and bracket layout. A null alias from the callback removes the
			/// top-level alias.
			/// </summary>
			public override PlotExpressionParsed ReplaceAliases(Func<AxisExpressionParsed, string> aliasCreator) {
				var list = new ParsedExpressionListBuilder<ParsedSelectItem>();
				list.AddSeparators(expression.HierarchyStatement.Separators);
				int i = 0;

				foreach (var item in expression.HierarchyStatement) {
					var alias = aliasCreator(AxisExpressions[i]);
					var re = new TopLevelAliasReplacer(alias == null ? null : new ParsedAlias(alias));
					list.Add(item.Accept(re));
					i++;
				}

				var res = new ParsedCategoricalPlotExpression(expression.LeftBracketLayout, NestingMode, list.Build(), expression.RightBracketLayout);
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// Unlike the continuous version, any select item returned by the replacer is accepted
			/// without a cast.
			/// </summary>
			public override PlotExpressionParsed Replace(Func<int, AxisExpressionParsed, AxisExpressionParsed> replacer) {
				var list = new ParsedExpressionListBuilder<ParsedSelectItem>();
				list.AddSeparators(expression.HierarchyStatement.Separators);
				for (int i = 0; i < expression.HierarchyStatement.Count; i++) {
					var newExpression = replacer(i, AxisExpressions[i]);
					list.Add(newExpression.SyntaxTree);
				}

				var res = new ParsedCategoricalPlotExpression(expression.LeftBracketLayout, NestingMode, list.Build(), expression.RightBracketLayout);
				return new PlotExpressionParsed(res, res.PrettyPrint, UsedPreprocessorVariables, PlotExpression.Comments);
			}

			/// <summary>
			/// Bracket layout, separators and comments are dropped, while the nesting mode is kept.
			/// </summary>
			public override PlotExpressionParsed RemoveAll(Predicate<AxisExpressionParsed> remove) {
				var list = new ParsedExpressionListBuilder<ParsedSelectItem>();
				int i = 0;
				foreach (var axis in expression.HierarchyStatement) {
					if (!remove(AxisExpressions[i])) {
						list.Add(axis);
					}

					i++;
				}

				var e = new ParsedCategoricalPlotExpression(null, NestingMode, list.Build(), null);
				return new PlotExpressionParsed(e, e.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// As with continuous, axes for which the replacer returns null or an invalid
			/// expression are dropped. The original item's alias, read before it is stripped,
			/// becomes the alias of the new binary operator.
			/// </summary>
			public override PlotExpressionParsed CombineExpressionsFromLevels(Func<AxisExpressionParsed, ColumnExpressionParsed> replacer, string binaryMethod) {
				var list = new ParsedExpressionListBuilder<ParsedSelectItem>();
				int i = 0;
				foreach (var axis in expression.HierarchyStatement) {
					var exp = replacer(AxisExpressions[i]);
					if (exp != null && exp.IsValid) {
						var aliasReplacer = new TopLevelAliasReplacer(null);
						var expr = axis.Accept(aliasReplacer);
						var binaryOperator = new ParsedBinaryOperator(binaryMethod, expr, exp.SyntaxTree, axis.Alias, null);
						list.Add(binaryOperator);
					}

					i++;
				}

				var plot = new ParsedCategoricalPlotExpression(null, NestingMode, list.Build(), null);
				return new PlotExpressionParsed(plot, plot.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// The other expression is converted to categorical, and the combined items use this
			/// expression's nesting mode. The empty cases return one side unchanged.
			/// </summary>
			public override PlotExpressionParsed Add(PlotExpressionParsed other) {
				if (other.IsContinuous) {
					other = other.MakeCategorical();
				}

				if (other.IsEmpty) {
					return PlotExpression;
				}

				if (IsEmpty) {
					return other;
				}

				var exp = new ParsedExpressionListBuilder<ParsedSelectItem>();
				exp.AddRange(expression.HierarchyStatement);
				exp.AddRange(((CategoricalPlotExpressionImpl) other.impl).expression.HierarchyStatement);
				var plotExp = new ParsedCategoricalPlotExpression(null, NestingMode, exp.Build(), null);
				// Example: this text "<[A]>" in Nest mode and other text "< CROSS [B]>" produce
				// "<[A] NEST [B]>". When this text does not end with ">", the result text is just
				// the trimmed text of this expression.
				string newInputString = InputString.Trim();
				if (newInputString.EndsWith(">", StringComparison.Ordinal)) {
					newInputString = newInputString.Remove(newInputString.Length - 1); // remove ">" without whitespace

					// The joining keyword matches this expression's own mode. The new
					// tree keeps this expression's mode for all items, as the text
					// shows.
					newInputString += NestingMode == PlotExpressionNestingMode.Nest ? " NEST " : " CROSS ";

					var newExpression = other.InputString.Remove(0, 1).TrimStart(' '); // remove "<" and optional whitespace
					// A leading CROSS or NEST in the other text is matched without regard to case
					// and removed, so only the joining keyword chosen above appears.
					if (newExpression.StartsWith("CROSS ", StringComparison.OrdinalIgnoreCase)) {
						newExpression = newExpression.Remove(0, "CROSS ".Length);
					} else if (newExpression.StartsWith("NEST ", StringComparison.OrdinalIgnoreCase)) {
						newExpression = newExpression.Remove(0, "NEST ".Length);
					}

					newInputString += newExpression;
				}

				UsedPreprocessorVariables variables = UsedPreprocessorVariables.Combine(UsedPreprocessorVariables, other.UsedPreprocessorVariables);
				return new PlotExpressionParsed(plotExp, () => newInputString, variables);
			}

			/// <summary>
			/// Same fallback as the continuous version: the raw input text, or "???" when it is
			/// null.
			/// </summary>
			public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder) {
				if (!IsValid) {
					resultStringBuilder.Append(InputString ?? "???");
					return;
				}

				expression.PrettyPrint(context, resultStringBuilder);
			}

			/// <summary>
			/// These rewrites mirror the continuous ones. The namespace replacer is constructed
			/// with false here, where the continuous version passes true.
			/// </summary>
			public override PlotExpressionParsed QualifyNames(string tableName) {
				var q = new QualifyNamesVisitor(tableName);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedCategoricalPlotExpression) q.Result, ((ParsedCategoricalPlotExpression) q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			public override PlotExpressionParsed Unqualify(IEnumerable<string> tablesToUnqualify) {
				var q = new Unqualifier(tablesToUnqualify);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedCategoricalPlotExpression) q.Result, ((ParsedCategoricalPlotExpression) q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			public override PlotExpressionParsed ReplaceHierarchyNamespace(DataTable context) {
				HierarchyNamespaceReplacer q = new HierarchyNamespaceReplacer(context, false);
				expression.Accept(q);
				return new PlotExpressionParsed((ParsedCategoricalPlotExpression)q.Result, ((ParsedCategoricalPlotExpression)q.Result).PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Returns the same instance when nothing was remapped. Otherwise it keeps comments but
			/// drops bracket layout only if the visitor's tree lacks it.
			/// </summary>
			public override PlotExpressionParsed ReMapPossiblyUnqualifiedNames(QualifiedNameMapper qualifiedNameMapper, string possiblyNewTableName) {
				var visitor = new QualifiedMapNamesVisitor(qualifiedNameMapper, false, possiblyNewTableName);
				expression.Accept(visitor);
				if (!visitor.AstModified) {
					return PlotExpression;
				}

				return new PlotExpressionParsed((ParsedCategoricalPlotExpression) visitor.Result, ((ParsedCategoricalPlotExpression) visitor.Result).PrettyPrint, UsedPreprocessorVariables,
					PlotExpression.Comments);
			}

			/// <summary>
			/// Swaps through the builder's indexers. Bracket layout and separators are not carried
			/// over, so the result prints with default layout.
			/// </summary>
			public override PlotExpressionParsed Switch(int index, int otherIndex) {
				var column = new ParsedExpressionListBuilder<ParsedSelectItem>(expression.HierarchyStatement);
				var swap = column[otherIndex];
				column[otherIndex] = column[index];
				column[index] = swap;
				var plotExp = new ParsedCategoricalPlotExpression(null, NestingMode, column.Build(), null);
				return new PlotExpressionParsed(plotExp, plotExp.PrettyPrint, UsedPreprocessorVariables);
			}

			/// <summary>
			/// Returns null for a null tree. Otherwise it creates one categorical axis wrapper per
			/// statement item, in order.
			/// </summary>
			private static ImmutableList<AxisExpressionParsed> create(ParsedCategoricalPlotExpression syntaxTree) {
				if (syntaxTree == null) {
					return null;
				}

				var builder = new ImmutableListBuilder<AxisExpressionParsed>();
				foreach (var item in syntaxTree.HierarchyStatement) {
					builder.Add(AxisExpressionParsed.CreateCategorical(item));
				}

				return builder.Build();
			}
		}
	}
}
