/*
 * Produces a copy of a select item that differs only in its top-level alias. Each Visit overload
 * calls the constructor of the node's own type, passing the node's children, flags and layout
 * fields as they are and putting newAlias where the node's alias goes. Children are not visited,
 * so any alias nested inside an argument, operand or subquery stays as it was. The only state is
 * the readonly alias given to the constructor, so one instance can be applied to any number of
 * select items and gives each the same alias.
 */
using ParsedFunctionCallC = Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed.ParsedFunctionCall;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces or clears the top level alias of a select item.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TopLevelAliasReplacer : IParsedSelectItemVisitor<ParsedSelectItem>
    {
        /// <summary>
        /// The alias handed to every node this visitor builds, in place of whatever alias the
        /// visited node carried.
        /// </summary>
        private readonly ParsedAlias newAlias;

        /// <summary>
        /// Constructs a new <see cref="TopLevelAliasReplacer"/> instance.
        /// </summary>
        /// <param name="newAlias">The new alias to apply.</param>
        public TopLevelAliasReplacer(ParsedAlias newAlias)
        {
            this.newAlias = newAlias;
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit<T>(ParsedConstant<T> constant)
        {
            // Value, DataType and layout are passed unchanged, and the type argument T is kept, so
            // the copy holds the same constant type as the input.
            return new ParsedConstant<T>(constant.Value, constant.DataType, newAlias, constant.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedBinaryOperator op)
        {
            return new ParsedBinaryOperator(op.OperatorSymbol, op.LeftHandSide, op.RightHandSide, newAlias, op.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedUnaryOperator op)
        {
            return new ParsedUnaryOperator(op.Operator, op.Argument, newAlias, op.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedFunctionCall fc)
        {
            // Every part of the call is passed through, including the arguments, the OVER
            // expressions, Cache and DisableOverOptimizations, so the copy differs from the input
            // only in its alias.
            return new ParsedFunctionCallC(fc.Namespace, fc.FunctionName,
                fc.LeftParenLayout, fc.DistinctLayout, fc.Arguments,  fc.RightParenLayout, fc.OverExpressions, fc.OverLayout, newAlias, fc.LayoutInformation, fc.Cache, fc.DisableOverOptimizations);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSearchComparisonOperator comparisonOperator)
        {
            return new ParsedSearchComparisonOperator(comparisonOperator.Operator, comparisonOperator.First, comparisonOperator.Second, newAlias, comparisonOperator.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedNullComparison comp)
        {
            return new ParsedNullComparison(comp.Expression, comp.CheckForNotNull, newAlias, comp.LayoutInformation, comp.NotLayout, comp.NullLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedCast cast)
        {
            return new ParsedCast(cast.Expression, cast.ResultingDataType, newAlias, cast.LayoutInformation, cast.AsLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSimpleCase sc)
        {
            return new ParsedSimpleCase(sc.Expression, sc.WhenClauses, sc.ElseClause, newAlias, sc.LayoutInformation, sc.ElseLayout, sc.EndLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSearchedCase sc)
        {
            return new ParsedSearchedCase(sc.WhenClauses, sc.ElseClause, sc.IsIf, newAlias, sc.LayoutInformation, sc.ElseLayout, sc.EndLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedColumnObject columnObject)
        {
            // The qualified column name is kept, so the copy still refers to the same table and
            // column and only its output name changes.
            return new ParsedColumnObject(columnObject.QualifiedColumnName, newAlias, columnObject.LayoutInformation, columnObject.DotLayout, columnObject.SecondPartLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedHierarchyObject hierachyObject)
        {
            return new ParsedHierarchyObject(hierachyObject.Namespace, hierachyObject.Name, newAlias, hierachyObject.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSelectionObject selectionObject)
        {
            return new ParsedSelectionObject(selectionObject.Name, selectionObject.TableName, newAlias, selectionObject.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedNullConstant nullConstant)
        {
            // A null constant holds nothing but an alias and layout, so newAlias and the original
            // layout are all it needs.
            return new ParsedNullConstant(newAlias, nullConstant.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedScalarSubQuery subQuery)
        {
            // The inner Query is reused without being visited, so aliases on the subquery's own
            // select items are left as they were.
            return new ParsedScalarSubQuery(subQuery.Query, newAlias, subQuery.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedInComparison inComparison)
        {
            return new ParsedInComparison(inComparison.LeftHandSide, inComparison.RightHandSide, inComparison.CheckForNotIn, newAlias, inComparison.LayoutInformation, inComparison.NotLayout);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSelectTupleComparison comparison)
        {
            return new ParsedSelectTupleComparison(comparison.Lhs, comparison.Rhs, comparison.IsNot, newAlias, comparison.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedTuplesComparison comparison)
        {
            return new ParsedTuplesComparison(comparison.Lhs, comparison.Rhs, comparison.IsNot, newAlias, comparison.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedLowLevelColumnExpression lowLevelExpression)
        {
            // The low-level expression and its ReturnType are passed as they are, so the evaluated
            // value and its type do not change.
            return new ParsedLowLevelColumnExpression(lowLevelExpression.LowLevelExpression, lowLevelExpression.ReturnType, newAlias, lowLevelExpression.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedPostAggregatingExpression postAggregatingExpression)
        {
            // Unlike the other overloads, no LayoutInformation is passed here; the expression, the
            // THEN tokens and the post-aggregation expressions are carried over and newAlias is
            // added.
            return new ParsedPostAggregatingExpression(postAggregatingExpression.Expression, postAggregatingExpression.ThenTokens, postAggregatingExpression.PostAggregationExpressions, newAlias);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedColumnNames columnNames)
        {
            // Apart from the alias, only the layout is carried over, because the constructor takes
            // no other content for this node.
            return new ParsedColumnNames(newAlias, columnNames.LayoutInformation);
        }

        /// <inheritdoc />
        public ParsedSelectItem Visit(ParsedSubsets subsets)
        {
            // As with column names, the copy is built from newAlias and the original layout alone.
            return new ParsedSubsets(newAlias, subsets.LayoutInformation);
        }
    }
}
