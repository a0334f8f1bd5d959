using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary> Removes hierarchies inside over in the specified Sql ast. </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class HierarchyInOverRemover : ParsedCreator
    {
        private readonly HashSet<QualifiedName> hierarchyNames;

        /// <summary> Create a new object. </summary>
        /// <param name="hierarchyNames"> All hierarchy names in the SQL tree. </param>
        public HierarchyInOverRemover(HashSet<QualifiedName> hierarchyNames)
        {
            this.hierarchyNames = hierarchyNames;
        }

        /// <summary> Set to true to visit post aggregate expressions. </summary>
        protected override bool VisitPostAggreagationExpression => true;

        /// <summary> Returns a new instance of this creator class to be used when recursively visiting the tree. </summary>
        /// <returns> A new instance of this creator class. </returns>
        public override ParsedCreator GetNewCreator()
        {
            // The child shares the same name set rather than a copy, so changes to the set after
            // construction are seen by every creator in the walk.
            return new HierarchyInOverRemover(this.hierarchyNames);
        }

        /// <summary> Method for removing all hierarchies inside an over statement. </summary>
        /// <param name="inputExprs"> The list of expressions to work on. </param>
        /// <returns> A new list with hierarchy references removed. </returns>
        public ImmutableList<ParsedSelectItem> Method(ImmutableList<ParsedSelectItem> inputExprs)
        {
            var resultList = new ImmutableListBuilder<ParsedSelectItem>();

            foreach (var expr in inputExprs)
            {
                // A fresh creator per select item keeps each Result separate; items that rewrite
                // to null are left out of the returned list, so the result may be shorter than the
                // input or empty.
                var creator = GetNewCreator();
                expr.Accept(creator);

                if (creator.Result != null)
                {
                    resultList.Add((ParsedSelectItem)creator.Result);
                }
            }

            return resultList.Build();
        }

        /// <summary> Replaces a hierarchy. </summary>
        /// <param name="old"> The current ParsedSqlAST object. </param>
        /// <returns> The new ParsedSqlAST object. </returns>
        protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
        {
            // Returning null removes the hierarchy reference; the caller drops null results
            // instead of keeping a placeholder.
            if (this.hierarchyNames.Contains(old.Name))
            {
                return null;
            }

            return old;
        }

        /// <summary> Replaces a function call. </summary>
        /// <param name="old"> The current ParsedSqlAST object. </param>
        /// <returns> The new ParsedSqlAST object. </returns>
        protected override ParsedSqlAst Replace(ParsedFunctionCall old)
        {
            var builder = new ParsedExpressionListBuilder<ParsedSelectItem>();
            foreach (var arg in old.Arguments)
            {
                // Null arguments are skipped rather than visited, so they never reach Accept.
                if (arg == null)
                {
                    continue;
                }

                // Each argument is visited by a fresh creator so that one argument's Result cannot
                // leak into the next.
                var creator = this.GetNewCreator();
                arg.Accept(creator);

                if (creator.Result != null)
                {
                    builder.Add((ParsedSelectItem)creator.Result);
                }
            }

            // Separators are copied from the original argument list even when arguments were
            // dropped above, so the rebuilt list may carry more separators than arguments.
            builder.AddSeparators(old.Arguments.Separators);

            // An argument whose rewrite came back null is dropped, so the rebuilt call keeps only
            // surviving arguments; the call is kept only if at least one of them is still a
            // hierarchy or a nested function call, otherwise the whole call is removed.
            if (builder.Count > 0 && builder.Any(expr => expr is ParsedHierarchyObject || expr is ParsedFunctionCall))
            {
                return new ParsedFunctionCall(old.Namespace, old.FunctionName, old.LeftParenLayout, old.DistinctLayout, builder.Build(), old.RightParenLayout, old.OverExpressions, old.OverLayout, old.Alias, old.LayoutInformation, old.Cache, old.DisableOverOptimizations);
            }

            return null;
        }
    }

    /// <summary>
    /// Class for changing namespaces from "Hierarchy".."X" to "Axis".."X" and
    /// from "Axis".."X" to "Hierarchy".."X".
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class HierarchyNamespaceReplacer : ParsedCreator
    {
        private readonly DataTable table;
        private readonly bool fromHierarchyToAxis;

        /// <summary>
        /// Create an instance of the HierarchyNamespaceReplacer class.
        /// </summary>
        /// <param name="table">The DataTable, can be null.</param>
        /// <param name="fromHierarchyToAxis">If true, replaces to hierarchies that are
        /// not contained in the DataTable with axis hierarchies, otherwise replaces
        /// all axis hierarchies with hierarchies.</param>
        public HierarchyNamespaceReplacer(DataTable table, bool fromHierarchyToAxis)
        {
            this.table = table;
            this.fromHierarchyToAxis = fromHierarchyToAxis;
        }

        /// <summary> Returns a new instance of this creator class to be used when recursively visiting the tree. </summary>
        /// <returns> A new instance of this creator class. </returns>
        public override ParsedCreator GetNewCreator()
        {
            return new HierarchyNamespaceReplacer(this.table, this.fromHierarchyToAxis);
        }

        /// <summary> Replaces a hierarchy. </summary>
        /// <param name="old"> The current ParsedSqlAST object. </param>
        /// <returns> The new ParsedSqlAST object. </returns>
        protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
        {
            if (this.fromHierarchyToAxis)
            {
                // Only the short name is looked up in the table; a null table sends every
                // hierarchy to the axis branch.
                if (this.table != null && this.table.ContainsHierarchy(old.Name.Name))
                {
                    return new ParsedHierarchyObject("Hierarchy", old.Name, old.Alias, old.LayoutInformation);
                }
                else
                {
                    // Axis hierarchies drop the qualifier and keep only the short name, so the
                    // reverse direction cannot restore the original qualifier.
                    return new ParsedHierarchyObject("Axis", new QualifiedName(old.Name.Name, string.Empty), old.Alias, old.LayoutInformation);
                }
            }

            // In the axis-to-hierarchy direction, only hierarchies already marked as axis are
            // rewritten; all others are returned unchanged.
            if (!old.IsAxisHierarchy)
            {
                return old;
            }

            return new ParsedHierarchyObject("Hierarchy", old.Name, old.Alias, old.LayoutInformation);
        }
    }

    /// <summary> Class for replacing hierarchy statements. </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class HierarchyStatementRenamer : ParsedCreator
    {
        private readonly string newName;

        /// <summary>
        /// Initializes a new instance of the HierarchyStatementRenamer class.
        /// </summary>
        /// <param name="newName">The new name to rename to.</param>
        public HierarchyStatementRenamer(string newName)
        {
            this.newName = newName;
        }

        /// <summary> Returns a new instance of this creator class to be used when recursively visiting the tree. </summary>
        /// <returns> A new instance of this creator class. </returns>
        public override ParsedCreator GetNewCreator()
        {
            return new HierarchyStatementRenamer(this.newName);
        }

        /// <summary> Replaces a hierarchy statement. </summary>
        /// <param name="old"> The current ParsedSqlAST object. </param>
        /// <returns> The new ParsedSqlAST object. </returns>
        protected override ParsedSqlAst Replace(ParsedHierarchyStatement old)
        {
            // Only the name changes; type, levels and base hierarchy are carried over as they are.
            return new ParsedHierarchyStatement(this.newName, old.Type, old.Levels, old.BaseHierarchy);
        }
    }

    /// <summary>Marks axis hierarchies</summary>
    internal class InsertAxisHierarchyMarkerVisitor : ParsedCreator
    {
        private readonly IDictionary<QualifiedName, QualifiedName> hierarchyNameToIndexColumn;
        private readonly bool isReplacingThenExpressionAxes;

        public InsertAxisHierarchyMarkerVisitor(IDictionary<QualifiedName, QualifiedName> hierarchyNameToIndexColumn, bool applicable, bool isReplacingThenExpressionAxes)
        {
            this.hierarchyNameToIndexColumn = hierarchyNameToIndexColumn;
            this.Applicable = applicable;
            this.isReplacingThenExpressionAxes = isReplacingThenExpressionAxes;
        }

        public bool Applicable { get; set; }

        /// <summary> Returns a new instance of this creator class to be used when recursively visiting the tree. </summary>
        /// <returns> A new instance of this creator class. </returns>
        public override ParsedCreator GetNewCreator()
        {
            return new InsertAxisHierarchyMarkerVisitor(this.hierarchyNameToIndexColumn, this.Applicable, this.isReplacingThenExpressionAxes);
        }

        /// <summary>
        /// Visits the node, and if it contains a hierarchy550BC684 function, expressly marks the axis hierarchies
        /// inside it as unapplicable (to avoid marking them), then resumes applicability.
        /// </summary>
        /// <param name="old">The input parse tree.</param>
        public override void Visit(ParsedFunctionCall old)
        {
            // Hierarchies inside an existing marker call are not marked again, so running this
            // visitor twice does not wrap a hierarchy twice.
            if (old.FunctionName == "Hierarchy550BC684" || old.FunctionName == "ThenExpressionHierarchy550BC684")
            {
                this.Applicable = false;
            }

            base.Visit(old);

            // Since -- unlike most visitor classes -- not all arguments are next visited, restoring when returning
            // in Visit(ParsedSqlAst) would in some cases lead to the visitor not resuming the applicability soon enough.
            // This does introduce the (unlikely in ILPs) scenario where one might want to mark already marked hierarchies.
            // But to overcome this, we would need a marking to say that it has been marked, or a to use a stack instead.
            this.Applicable = true;
        }

        protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
        {
            if (!this.Applicable)
            {
                return old;
            }

            QualifiedName indexColumnName;
            // Hierarchies without a mapped index column are left unmarked.
            if (!this.hierarchyNameToIndexColumn.TryGetValue(old.Name, out indexColumnName))
            {
                return old;
            }

            var data = ParsedSelectItem.Column(indexColumnName);
            // The marker name chosen here must match one of the names checked in
            // Visit(ParsedFunctionCall), or marked hierarchies would be marked again on a later
            // pass.
            var func = this.isReplacingThenExpressionAxes ? "ThenExpressionHierarchy550BC684" : "Hierarchy550BC684";
            // The marker call takes the index column first and the original hierarchy second.
            return ParsedSelectItem.FunctionCall(func, new ImmutableList<ParsedSelectItem>(data, old));
        }
    }

    /// <summary>
    /// Class for inserting log10 transformations around numerical columns in the expression.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class InsertLog10TransformationVisitor : ParsedCreator
    {
        private readonly string columnName;
        private readonly bool useExplicitCast;
        private bool isColumnProperty;

        public InsertLog10TransformationVisitor(string columnName, bool useExplicitCast)
            : this(columnName, useExplicitCast, false)
        {
        }

        private InsertLog10TransformationVisitor(string columnName, bool useExplicitCast, bool isColumnProperty)
        {
            this.columnName = columnName;
            this.useExplicitCast = useExplicitCast;
            this.isColumnProperty = isColumnProperty;
        }

        /// <summary> Returns a new instance of this creator class to be used when recursively visiting the tree. </summary>
        /// <returns> A new instance of this creator class. </returns>
        public override ParsedCreator GetNewCreator()
        {
            return new InsertLog10TransformationVisitor(this.columnName, this.useExplicitCast, this.isColumnProperty);
        }

        /// <summary> The call to function visitor method. </summary>
        /// <param name="fc"> The function call. </param>
        public override void Visit(ParsedFunctionCall fc)
        {
            // Columns inside ColumnProperty calls name a column rather than read its values, so
            // they are not wrapped in Log10.
            if (fc.FunctionName.Equals("ColumnProperty", StringComparison.OrdinalIgnoreCase))
            {
                this.isColumnProperty = true;
            }

            base.Visit(fc);

            // The flag is cleared, not restored, after any function call, so a column after a
            // nested call inside ColumnProperty is wrapped.
            this.isColumnProperty = false;
        }

        /// <summary> Replaces a column. </summary>
        /// <param name="old"> The current ParsedSqlAST object. </param>
        /// <returns> The new ParsedSqlAST object. </returns>
        protected override ParsedSqlAst Replace(ParsedColumnObject old)
        {
            // The match is on the unqualified column name and is case-sensitive, so every column
            // with this name is wrapped whatever its table.
            if (old.QualifiedColumnName.Name == this.columnName &&
                !this.isColumnProperty)
            {
                ParsedSelectItem toBeLogged = old;
                if (this.useExplicitCast)
                {
                    // With the explicit cast, the column is converted to Real before the
                    // logarithm.
                    toBeLogged = new ParsedCast(toBeLogged, DataType.Real, null, null, null);
                }

                // The original alias moves to the Log10 call so the output name is unchanged.
                return ParsedSelectItem.FunctionCall("Log10", new ImmutableList<ParsedSelectItem>(toBeLogged), old.Alias);
            }

            return old;
        }
    }

    /// <summary>
    /// Returns true only for a parameterless BaseRowId, _InternalRowIndex or RowId call with no
    /// over clause, optionally wrapped in a post-aggregating expression that has no
    /// post-aggregation steps; every other node is false.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class IsRowIdExpression : IParsedSelectItemVisitor<bool>
    {
        public bool Visit(ParsedUnaryOperator unaryOperator)
        {
            return false;
        }

        public bool Visit(ParsedSearchComparisonOperator searchComparisonOperator)
        {
            return false;
        }

        public bool Visit(ParsedCast cast)
        {
            return false;
        }

        public bool Visit(ParsedSearchedCase searchedCase)
        {
            return false;
        }

        public bool Visit(ParsedHierarchyObject hierachyObject)
        {
            return false;
        }

        public bool Visit(ParsedNullConstant nullConstant)
        {
            return false;
        }

        public bool Visit(ParsedInComparison inComparison)
        {
            return false;
        }

        public bool Visit(ParsedTuplesComparison inComparison)
        {
            return false;
        }

        public bool Visit(ParsedPostAggregatingExpression postAggregatingExpression)
        {
            // A post-aggregation step changes the value, so the wrapped expression no longer
            // counts as a plain row identifier.
            if (postAggregatingExpression.PostAggregationExpressions.Count > 0)
            {
                return false;
            }

            return postAggregatingExpression.Expression.Accept(this);
        }

        public bool Visit(ParsedSubsets subsets)
        {
            return false;
        }

        public bool Visit(ParsedColumnNames columnNames)
        {
            return false;
        }

        public bool Visit(ParsedLowLevelColumnExpression expression)
        {
            return false;
        }

        public bool Visit(ParsedSelectTupleComparison inComparison)
        {
            return false;
        }

        public bool Visit(ParsedScalarSubQuery subQuery)
        {
            return false;
        }

        public bool Visit(ParsedSelectionObject selectionObject)
        {
            return false;
        }

        public bool Visit(ParsedColumnObject columnObject)
        {
            return false;
        }

        public bool Visit(ParsedSimpleCase simpleCase)
        {
            return false;
        }

        public bool Visit(ParsedNullComparison nullComparison)
        {
            return false;
        }

        public bool Visit(ParsedFunctionCall functionCall)
        {
            // Any argument or over expression means the call computes something beyond the bare
            // row identifier.
            if (functionCall.Arguments.Count > 0 || functionCall.OverExpressions.Count > 0)
            {
                return false;
            }

            return functionCall.FunctionName.Equals("BaseRowId", StringComparison.OrdinalIgnoreCase)
                   || functionCall.FunctionName.Equals("_InternalRowIndex", StringComparison.OrdinalIgnoreCase)
                   || functionCall.FunctionName.Equals("RowId", StringComparison.OrdinalIgnoreCase);
        }

        public bool Visit(ParsedBinaryOperator binaryOperator)
        {
            return false;
        }

        public bool Visit<T>(ParsedConstant<T> constant)
        {
            return false;
        }
    }

    /// <summary>Visits expressions to find any non-aggregated column expression that stands on its own, is first degree. (I.e. not wrapped in functions or binary operators)</summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class IsStraightLineExpressionVisitor
        : ParsedSqlAstVisitor
    {
        private readonly Set<string> columns;
        private bool isStraightLine;
        private int methodNestingCount;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public IsStraightLineExpressionVisitor()
        {
            // The expression starts out straight line and can only be cleared; nothing sets it
            // back to true.
            this.isStraightLine = true;
            this.columns = new Set<string>();
            this.methodNestingCount = 0;
        }

        /// <summary>Gets whether or not the analyzed expression is a straight line expression or not.</summary>
        public bool IsStraightLineExpression => this.isStraightLine;

        /// <summary> Calls the Visit method with the right type for each child.</summary>
        /// <param name="fc">Function object.</param>
        public override void Visit(ParsedFunctionCall fc)
        {
            // Every function call counts as nesting, so a column anywhere inside a call is not
            // straight line.
            this.methodNestingCount++;
            base.Visit(fc);
            this.methodNestingCount--;
        }

        /// <summary> Calls the Visit method with the right type for each child.</summary>
        /// <param name="sc">Searced case object.</param>
        public override void Visit(ParsedSearchedCase sc)
        {
            this.isStraightLine = false;
            base.Visit(sc);
        }

        /// <summary> Calls the Visit method with the right type for each child.</summary>
        /// <param name="sc">Simple case object.</param>
        public override void Visit(ParsedSimpleCase sc)
        {
            this.isStraightLine = false;
            base.Visit(sc);
        }

        /// <summary> Calls the Visit method with the right type for each child.</summary>
        /// <param name="op">Object for the binary operator.</param>
        public override void Visit(ParsedBinaryOperator op)
        {
            // Plus, times and minus do not add nesting, so a single column combined with constants
            // by these operators still counts as straight line; every other operator counts as
            // nesting.
            if (op.OperatorSymbol != "+" && op.OperatorSymbol != "*" && op.OperatorSymbol != "-")
            {
                this.methodNestingCount++;
            }

            base.Visit(op);

            if (op.OperatorSymbol != "+" && op.OperatorSymbol != "*" && op.OperatorSymbol != "-")
            {
                this.methodNestingCount--;
            }
        }

        /// <summary> Records the column of the current node.</summary>
        /// <param name="columnObject">Column object.</param>
        public override void Visit(ParsedColumnObject columnObject)
        {
            if (!this.columns.Contains(columnObject.QualifiedColumnName.Name))
            {
                this.columns.Add(columnObject.QualifiedColumnName.Name);
            }
            else
            {
                // The same column appearing twice clears the flag.
                this.isStraightLine = false;
            }

            // More than one distinct column, or any column under nesting, clears the flag.
            if (this.columns.Count > 1 || this.methodNestingCount > 0)
            {
                this.isStraightLine = false;
            }
        }
    }

    /// <summary>
    /// Builds a key expression for an item of an external table: KeyOf for a plain column, or a
    /// bin-number expression for BinByEvenIntervals; null means no key expression can be built.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class KeyExpressionRewriter : IParsedSelectItemVisitor<ParsedSelectItem>
    {
        private readonly DataTable dataTable;

        public KeyExpressionRewriter(DataTable dataTable)
        {
            this.dataTable = dataTable;
        }

        public ParsedSelectItem Visit<T>(ParsedConstant<T> constant)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedBinaryOperator binaryOperator)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedUnaryOperator unaryOperator)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedFunctionCall functionCall)
        {
            if (!this.dataTable.IsExternal)
            {
                return null;
            }

            // Only the two-argument form with a constant integer bin count is rewritten; other
            // forms give null.
            if (functionCall.FunctionName.Equals("BinByEvenIntervals", StringComparison.OrdinalIgnoreCase) && functionCall.Arguments.Count == 2)
            {
                ParsedConstant<int> numBins = functionCall.Arguments[1].AsWithNoPostAggregate<ParsedConstant<int>>();
                if (numBins == null)
                {
                    return null;
                }

                int numBinsValue = numBins.Value;
                // With one bin or fewer every row falls in bin zero, so the constant zero is
                // returned without querying the table.
                if (numBinsValue > 1)
                {
                    ParsedSelectItem inputExpr = functionCall.Arguments[0];

                    // Column names are qualified with the table name so they resolve inside the
                    // generated sub-queries.
                    var qualifyNamesVisitor = new QualifyNamesVisitor(this.dataTable.Name);
                    inputExpr.Accept(qualifyNamesVisitor);
                    inputExpr = (ParsedSelectItem)qualifyNamesVisitor.Result;

                    ParsedSelectItem maxExpr = ParsedSelectItem.MaxAgg(inputExpr);
                    ParsedSelectItem minExpr = ParsedSelectItem.MinAgg(inputExpr);
                    ParsedScalarSubQuery minSubQueryExpr = ParsedSelectStatement.Select(minExpr).From(this.dataTable.Name).AsScalarSubQuery();
                    // The width sub-query evaluates max - (max - min) / n, which is the lower edge
                    // of the last bin. For min 0, max 100 and 4 bins this is 100 - 25 = 75.
                    ParsedSelectItem widthExpr = maxExpr.Minus(maxExpr.Minus(minExpr).Divide(numBins));
                    ParsedScalarSubQuery widthSubQueryExpr = ParsedSelectStatement.Select(widthExpr).From(this.dataTable.Name).AsScalarSubQuery();

                    // Width_Bucket between min and the last bin's lower edge with n - 1 buckets,
                    // minus one, gives bins 0 to n - 1. For min 0, max 100, 4 bins: values in
                    // 0..25 give bucket 1 and bin 0, and values of 75 and above overflow into
                    // bucket 4 and bin 3, so the maximum lands in the last bin.
                    return ParsedSelectItem.Width_Bucket(inputExpr, minSubQueryExpr, widthSubQueryExpr, ParsedSelectItem.Constant(numBinsValue - 1, DataType.Integer)).Minus(ParsedSelectItem.One);
                }

                return ParsedSelectItem.Zero;
            }

            return null;
        }

        public ParsedSelectItem Visit(ParsedSearchComparisonOperator searchComparisonOperator)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedNullComparison nullComparison)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedCast cast)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedSimpleCase simpleCase)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedSearchedCase searchedCase)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedColumnObject columnObject)
        {
            if (!this.dataTable.Capabilites.SupportsKeyMethod)
            {
                return null;
            }

            // The unpivot identifier and subset columns get no key expression; the name comparison
            // ignores case.
            if (!this.dataTable.Capabilites.SupportsKeyMethod || columnObject.QualifiedColumnName.Name.Equals("__UnpivotId__", StringComparison.OrdinalIgnoreCase) || columnObject.QualifiedColumnName.Name.Equals("__Subset__", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return ParsedSelectItem.KeyOf(ParsedSelectItem.Column(columnObject.QualifiedColumnName));
        }

        public ParsedSelectItem Visit(ParsedHierarchyObject hierachyObject)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedSelectionObject selectionObject)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedNullConstant nullConstant)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedScalarSubQuery subQuery)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedInComparison inComparison)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedSelectTupleComparison inComparison)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedTuplesComparison inComparison)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedLowLevelColumnExpression expression)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedPostAggregatingExpression postAggregatingExpression)
        {
            // A post-aggregation step changes the value, so no key expression is built for it.
            if (postAggregatingExpression.PostAggregationExpressions.Count > 0)
            {
                return null;
            }

            return postAggregatingExpression.Expression.Accept(this);
        }

        public ParsedSelectItem Visit(ParsedColumnNames columnNames)
        {
            return null;
        }

        public ParsedSelectItem Visit(ParsedSubsets subsets)
        {
            return null;
        }
    }

    /// <summary> Class collecting low level queries. </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class LowLevelQueryFinder : ParsedSqlAstVisitor
    {
        /// <summary> Gets the set of low level queries. </summary>
        public Set<string> LowLevelQueries => this.lowLevelQueries;

        /// <summary> Visit a low level expression. </summary>
        /// <param name="lowLevelExpression"> The low level expression. </param>
        public override void Visit(ParsedLowLevelColumnExpression lowLevelExpression)
        {
            // Duplicate low level expressions are stored once, as the result is a set.
            this.lowLevelQueries.Add(lowLevelExpression.LowLevelExpression);
        }

        private readonly Set<string> lowLevelQueries = new Set<string>();
    }
}
