/*
 * Makes a copy of one typechecked column expression node in which only the DataColumnProperties
 * are replaced. The caller constructs the visitor with the new properties, calls Accept on the
 * node and then reads Result. Each supported Visit overload rebuilds the node from its own Parsed,
 * alias, type and child references plus the stored properties. Children are passed by reference
 * and are not rewritten, so only the top node changes. Node kinds that cannot carry column
 * properties in this way throw InvalidOperationException instead of producing a copy.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Creates a copy of the visited expression with the specified DataColumnProperties.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ChangePropertiesVisitor : TypecheckedSqlAstVisitor
    {
        /// <summary>
        /// Properties given to every node this visitor rebuilds; the properties of the visited node
        /// are discarded.
        /// </summary>
        private readonly ImmutableDataColumnProperties _properties;
        private readonly ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin _preprocessorOrigin;

        /// <summary>
        /// Holds the copy made by the most recent Visit call and is overwritten on each one; it
        /// stays null if no supported node has been visited.
        /// </summary>
        private TypecheckedColumnExpression _result;

        public ChangePropertiesVisitor(ImmutableDataColumnProperties properties,
                                       ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
        {
            _properties = properties;
            _preprocessorOrigin = preprocessorOrigin;
        }

        /// <summary>
        /// Read this after Accept has returned; a throwing Visit leaves it at its earlier value.
        /// </summary>
        public TypecheckedColumnExpression Result
        {
            get { return _result; }
        }

        /// <summary>
        /// The constant's ColumnOrigin is passed through unchanged, so the copy keeps the same
        /// origin information.
        /// </summary>
        public override void Visit<T>(TypecheckedConstant<T> constant)
        {
            _result = new TypecheckedConstant<T>(
                constant.Parsed, constant.Alias, constant.ReturnType, _properties,
                constant.MetaDataId, constant.ColumnOrigin);
        }

        /// <summary>
        /// The left and right operands are the same instances as in the original node; only this
        /// operator node is rebuilt around them.
        /// </summary>
        public override void Visit(TypecheckedBinaryOperator binaryOperator)
        {
            _result = new TypecheckedBinaryOperator(
                binaryOperator.Parsed, binaryOperator.LeftHandSide, binaryOperator.RightHandSide,
                binaryOperator.ImplementationMethod, binaryOperator.Alias, binaryOperator.ReturnType, _properties,
                binaryOperator.MetaDataId);
        }

        public override void Visit(TypecheckedCast cast)
        {
            _result = new TypecheckedCast(
                cast.Parsed, cast.Expression, cast.Alias, cast.ReturnType, cast.IsAggregating,
                cast.IsAggregatingOrConstant, _properties, cast.MetaDataId);
        }

        public override void Visit(TypecheckedColumnObject column)
        {
            _result = new TypecheckedColumnObject(
                column.Parsed, column.Alias, column.ReturnType, _properties, column.MetaDataId,
                column.ColumnOrigin);
        }

        /// <summary>
        /// CreateWithSpecificOrigin is used so that the existing ColumnOrigin of the call is
        /// carried into the copy, along with its arguments and Over expressions.
        /// </summary>
        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            _result = TypecheckedFunctionCall.CreateWithSpecificOrigin(functionCall.Parsed, functionCall.Arguments, functionCall.OverExpressions, functionCall.Alias, functionCall.ImplementationMethod,
                    functionCall.ReturnType, functionCall.IsAggregating, functionCall.IsAggregatingOrConstant,
                    _properties, functionCall.MetaDataId, functionCall.ColumnOrigin);
        }

        /// <summary>
        /// This constructor takes no return type, so the copy gets whatever type the in-comparison
        /// constructor itself supplies.
        /// </summary>
        public override void Visit(TypecheckedInComparison inComparison)
        {
            _result = new TypecheckedInComparison(
                inComparison.Parsed, inComparison.LeftHandSide, inComparison.RightHandSide,
                inComparison.Alias, _properties, inComparison.MetaDataId);
        }

        public override void Visit(TypecheckedUnaryOperator unaryOperator)
        {
            _result = new TypecheckedUnaryOperator(
                unaryOperator.Parsed, unaryOperator.Argument, unaryOperator.ImplementationMethod,
                unaryOperator.Alias, unaryOperator.ReturnType, _properties, unaryOperator.MetaDataId);
        }

        public override void Visit(TypeCheckedNullConstant nullConstant)
        {
            _result = new TypeCheckedNullConstant(
                nullConstant.Parsed, nullConstant.Alias, nullConstant.ReturnType, _properties,
                nullConstant.MetaDataId, nullConstant.ColumnOrigin);
        }

        /// <summary>
        /// Only the query, alias and properties are passed here; MetaDataId is not handed to this
        /// constructor.
        /// </summary>
        public override void Visit(TypecheckedScalarSubQuery subQuery)
        {
            _result = new TypecheckedScalarSubQuery(subQuery.Parsed, subQuery.Query, subQuery.Alias, _properties);
        }

        public override void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            _result = new TypecheckedSearchComparisonOperator(
                searchComparisonOperator.Parsed, searchComparisonOperator.First,
                searchComparisonOperator.Second, searchComparisonOperator.ImplementationMethod,
                searchComparisonOperator.Alias, searchComparisonOperator.ReturnType, _properties,
                searchComparisonOperator.MetaDataId);
        }

        public override void Visit(TypecheckedNullComparison nullComparison)
        {
            _result = new TypecheckedNullComparison(
                nullComparison.Parsed, nullComparison.Expression, nullComparison.ImplementationMethod,
                nullComparison.Alias, nullComparison.ReturnType, _properties, nullComparison.MetaDataId);
        }

        /// <summary>
        /// Raises an InvalidOperationException whose message names the node type that was visited;
        /// no copy is made and Result is not touched.
        /// </summary>
        private static void ThrowInvalid(string name)
        {
            throw ExceptionHelper.InvalidOperation(
                Localization.FormatInvariant("ChangePropertiesVisitor is not meant to be run on '{0}'.", name));
        }

        /// <summary>
        /// This and the overloads below reject node kinds the visitor does not copy, so visiting
        /// any of them fails at once instead of returning a partial result.
        /// </summary>
        public override void Visit(TypeCheckedColumnNames columnNames)
        {
            ThrowInvalid("TypeCheckedColumnNames");
        }

        public override void Visit(TypecheckedHierarchyObject hierarchyObject)
        {
            ThrowInvalid("TypecheckedHierarchyObject");
        }

        public override void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
        {
            ThrowInvalid("TypecheckedPostAggregatingExpression");
        }

        public override void Visit(TypecheckedLowLevelColumnExpression expression)
        {
            ThrowInvalid("TypecheckedLowLevelColumnExpression");
        }

        public override void Visit(TypeCheckedTuplesComparison inComparison)
        {
            ThrowInvalid("TypeCheckedTuplesComparison");
        }

        public override void Visit(TypeCheckedSelectTupleComparison inComparison)
        {
            ThrowInvalid("TypeCheckedSelectTupleComparison");
        }

        public override void Visit(TypecheckedSelectionObject selectionObject)
        {
            ThrowInvalid("TypecheckedSelectionObject");
        }

        public override void Visit(TypeCheckedSubsets subsets)
        {
            ThrowInvalid("TypeCheckedSubsets");
        }
    }
}
