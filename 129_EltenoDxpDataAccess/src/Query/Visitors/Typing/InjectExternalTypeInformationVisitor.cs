/*
 * Rebuilds a SQL tree as a copy in which constants and column names carry the external types
 * solved earlier into a map from tree node to TypeExpressionNode. Any node whose solved type asked
 * for an explicit cast is wrapped in a cast expression. Each Visit override lets CopyVisitor or
 * AnnotateExternalType push the copied node onto Stack, and HandleExplicitCast may then replace
 * that top entry with a cast around it. Missing types do not stop the walk; they set a flag, and
 * TryInject then hands back the input tree unchanged with false instead of the copy.
 */
namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using System.Collections.Generic;
    using System.Globalization;

    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class InjectExternalTypeInformationVisitor : CopyVisitor
    {
        /// <summary>
        /// Acts as a sticky failure flag that is only ever set, never cleared, so one untyped
        /// constant, column or cast target anywhere in the tree makes TryInject fail.
        /// </summary>
        private bool error;
        private readonly Dictionary<SqlTreeNode, TypeExpressionNode> typeMap = new Dictionary<SqlTreeNode, TypeExpressionNode>();

        /// <summary>
        /// The map is kept by reference. Every node passed to the lookups below must be a key in
        /// it, or the Dictionary indexer throws KeyNotFoundException.
        /// </summary>
        protected InjectExternalTypeInformationVisitor(Dictionary<SqlTreeNode, TypeExpressionNode> typeMap)
        {
            this.typeMap = typeMap;
        }

        /// <summary>
        /// The copy is pushed first and the cast check follows, because HandleExplicitCast works on
        /// whatever is on top of Stack.
        /// </summary>
        public override void Visit(SqlNotExpression notExpression)
        {
            base.Visit(notExpression);
            this.HandleExplicitCast(notExpression);
        }

        public override void Visit(SqlUnaryMinusExpression unaryMinusExpression)
        {
            base.Visit(unaryMinusExpression);
            this.HandleExplicitCast(unaryMinusExpression);
        }

        public override void Visit(SqlIsExpression sqlIsExpression)
        {
            base.Visit(sqlIsExpression);
            this.HandleExplicitCast(sqlIsExpression);
        }

        public override void Visit(SqlIsNotExpression sqlIsNotExpression)
        {
            base.Visit(sqlIsNotExpression);
            this.HandleExplicitCast(sqlIsNotExpression);
        }

        public override void Visit(SqlIsNullExpression sqlIsNullExpression)
        {
            base.Visit(sqlIsNullExpression);
            this.HandleExplicitCast(sqlIsNullExpression);
        }

        public override void Visit(SqlIsNotNullExpression sqlIsNotNullExpression)
        {
            base.Visit(sqlIsNotNullExpression);
            this.HandleExplicitCast(sqlIsNotNullExpression);
        }

        public override void Visit(SqlInQueryExpression sqlInQueryExpression)
        {
            base.Visit(sqlInQueryExpression);
            this.HandleExplicitCast(sqlInQueryExpression);
        }

        public override void Visit(SqlInValuesExpression sqlInValuesExpression)
        {
            base.Visit(sqlInValuesExpression);
            this.HandleExplicitCast(sqlInValuesExpression);
        }

        public override void Visit(SqlBetweenExpression sqlBetweenExpression)
        {
            base.Visit(sqlBetweenExpression);
            this.HandleExplicitCast(sqlBetweenExpression);
        }

        public override void Visit(SqlLikeExpression sqlLikeExpression)
        {
            base.Visit(sqlLikeExpression);
            this.HandleExplicitCast(sqlLikeExpression);
        }

        public override void Visit(SqlCoalesceExpression sqlCoalesceExpression)
        {
            base.Visit(sqlCoalesceExpression);
            this.HandleExplicitCast(sqlCoalesceExpression);
        }

        public override void Visit(SqlCastExpression sqlCastExpression)
        {
            base.Visit(sqlCastExpression);
            this.HandleExplicitCast(sqlCastExpression);
        }

        public override void Visit(SqlSystemSpecificCastExpression sqlSystemSpecificCastExpression)
        {
            base.Visit(sqlSystemSpecificCastExpression);
            this.HandleExplicitCast(sqlSystemSpecificCastExpression);
        }

        public override void Visit(SqlSimpleCaseExpression sqlSimpleCaseExpression)
        {
            base.Visit(sqlSimpleCaseExpression);
            this.HandleExplicitCast(sqlSimpleCaseExpression);
        }

        public override void Visit(SqlSearchedCaseExpression sqlSearchedCaseExpression)
        {
            base.Visit(sqlSearchedCaseExpression);
            this.HandleExplicitCast(sqlSearchedCaseExpression);
        }

        public override void Visit(SqlRowValueExpression sqlRowValueExpression)
        {
            base.Visit(sqlRowValueExpression);
            this.HandleExplicitCast(sqlRowValueExpression);
        }

        public override void Visit(SqlNull sqlNull)
        {
            base.Visit(sqlNull);
            this.HandleExplicitCast(sqlNull);
        }

        public override void Visit(SqlBinaryValue value)
        {
            // Constants are copied through AnnotateExternalType instead of base.Visit, so the
            // pushed copy carries its solved external type before the cast step sees it.
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlDecimalValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlFloatingPointValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlIntegerValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlLiteralValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlStringValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlDateTimeValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlDateValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlTimeValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlTimeSpanValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlTruthValue value)
        {
            this.Stack.Push(this.AnnotateExternalType(value));
            this.HandleExplicitCast(value);
        }

        public override void Visit(SqlColumnName columnName)
        {
            // Column references have no ExternalTypeInfo slot to annotate, so the solved type is
            // written into a DataColumnSchema as string properties.
            ExternalTypeInfo resultType = this.typeMap[columnName].ResultType;

            // With no solved type, the plain copy from base.Visit is used and no cast is applied;
            // the error flag already makes TryInject fail.
            if (resultType == null)
            {
                this.error = true;
                base.Visit(columnName);
                return;
            }

            string databaseColumnName = columnName.ColumnName;
            var extraTypeProperties = new Dictionary<string, string>();
            // Example: a type with precision 18 and scale 2 adds ExternalPrecision "18" and
            // ExternalScale "2". Invariant culture keeps the digits free of locale formatting, and
            // a missing precision or scale simply leaves its key out.
            extraTypeProperties["ExternalDataType"] = resultType.TypeName;
            if (resultType.Precision != null)
            {
                extraTypeProperties["ExternalPrecision"] = resultType.Precision.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (resultType.Scale != null)
            {
                extraTypeProperties["ExternalScale"] = resultType.Scale.Value.ToString(CultureInfo.InvariantCulture);
            }

            var emptyDictionary = new Dictionary<string, string>();

            // The column name fills all three name arguments. The expected type comes from the
            // input node, not from the solved external type.
            DataColumnSchema schema = new DataColumnSchema(databaseColumnName, databaseColumnName, databaseColumnName, string.Empty, columnName.ExpectedType, extraTypeProperties, emptyDictionary);

            this.Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, columnName.ColumnName, columnName.ExpectedType, schema));
            this.HandleExplicitCast(columnName);
        }

        public override void Visit(SqlSubquery selectSubquery)
        {
            base.Visit(selectSubquery);
            this.HandleExplicitCast(selectSubquery);
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            base.Visit(sqlFunctionCall);
            this.HandleExplicitCast(sqlFunctionCall);
        }

        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            base.Visit(sqlSetFunctionCall);
            this.HandleExplicitCast(sqlSetFunctionCall);
        }

        public override void Visit(SqlBinaryExpression binaryOperatorExpression)
        {
            base.Visit(binaryOperatorExpression);
            this.HandleExplicitCast(binaryOperatorExpression);
        }

        private SqlConstantValue AnnotateExternalType(SqlConstantValue constantNode)
        {
            ExternalTypeInfo resultType = this.typeMap[constantNode].ResultType;

            // The flag is combined with |= rather than assigned, so a null type here cannot clear
            // an earlier failure. The copy is still made with the null type so the walk can go on.
            this.error |= resultType == null;
            return constantNode.CopyWith(resultType);
        }

        private void HandleExplicitCast(SqlExpression inputExpressionNode)
        {
            // An ExplicitCastDataType that is null, empty or whitespace means no cast.
            TypeExpressionNode node = this.typeMap[inputExpressionNode];
            string castToDataType = node.ExplicitCastDataType;

            if (!string.IsNullOrWhiteSpace(castToDataType))
            {
                // A cast target without a solved result type counts as a failure, but the cast is
                // still built so the stack stays consistent.
                this.error |= node.ResultType == null;
                SqlTreeNode item = this.Stack.Pop();
                SqlExpression castItem = item as SqlExpression;
                // Only an SqlExpression can be wrapped; any other tree node is pushed back
                // unchanged.
                this.Stack.Push(castItem != null ? SqlQueryFactory.CreateCast(castItem, castToDataType, null) : item);
            }
        }

        /// <summary>
        /// Runs a fresh visitor over inputTree. On success, outputTree is the copy from
        /// visitor.Result cast to the input's static type T; on failure, it is inputTree itself.
        /// </summary>
        internal static bool TryInject<T>(T inputTree, Dictionary<SqlTreeNode, TypeExpressionNode> typeMap, out T outputTree) where T : SqlTreeNode
        {
            InjectExternalTypeInformationVisitor visitor = new InjectExternalTypeInformationVisitor(typeMap);
            inputTree.Accept(visitor);
            if (visitor.error)
            {
                outputTree = inputTree;
                return false;
            }

            outputTree = (T)visitor.Result;
            return true;
        }
    }
}
