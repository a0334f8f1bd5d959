/*
 * Types a join of two table nodes. Solving types both sides when no suggestion is given, then
 * converts the left side's type to the suggestion. Column lookups search the left side before the
 * right. The join condition takes no part in solving and only affects ordering.
 */
namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class JoinedTableNode : TableNode
    {
        private readonly TableNode leftNode;

        private readonly TableNode rightNode;

        private readonly TypeExpressionNode conditionNode;

        public JoinedTableNode(TableNode left, TableNode right, TypeExpressionNode condition)
        {
            this.leftNode = left;
            this.rightNode = right;
            this.conditionNode = condition;
        }

        /// <summary>
        /// A join has no table name of its own.
        /// </summary>
        internal override string TableName => null;

        internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
        {
            // Sides are solved only when there is no suggestion; with a suggestion,
            // leftNode.ResultType must already have been set by an earlier solve. The ||
            // short-circuits, so the right side is not solved when the left fails.
            if (suggestedType == null)
            {
                ExternalTypeInfo temporaryType;
                string temporaryDataType;
                if (!this.leftNode.TrySolve(null, typeArbiter, out temporaryType, out temporaryDataType) || !this.rightNode.TrySolve(null, typeArbiter, out temporaryType, out temporaryDataType))
                {
                    resultType = this.ResultType = null;
                    explicitCastDataType = this.ExplicitCastDataType = null;
                    return false;
                }
            }

            ExternalTypeInfo resultingType;
            string dataType;
            // The join's type is the left side's type converted to the suggestion; the right
            // side's type is not consulted.
            if (typeArbiter.TryConvert(this.leftNode.ResultType, suggestedType, out resultingType, out dataType))
            {
                resultType = this.ResultType = resultingType;
                explicitCastDataType = this.ExplicitCastDataType = dataType;
                return true;
            }

            resultType = this.ResultType = null;
            explicitCastDataType = this.ExplicitCastDataType = null;
            return false;
        }

        internal override TypeExpressionNode LookupColumnType(string columnName)
        {
            // A column name found on both sides resolves to the left side's node, and null means
            // neither side has it.
            return this.leftNode.LookupColumnType(columnName) ?? this.rightNode.LookupColumnType(columnName);
        }

        internal override int CompareTo(TypeExpressionNode right)
        {
            int compareTo = this.LexicalCompareTypeWith(right);
            if (0 == compareTo)
            {
                return this.CompareTo((JoinedTableNode)right);
            }

            return compareTo;
        }

        private int CompareTo(JoinedTableNode right)
        {
            int compareTo = this.leftNode.CompareTo(right.leftNode);
            if (0 != compareTo)
            {
                return compareTo;
            }

            compareTo = this.rightNode.CompareTo(right.rightNode);
            if (0 != compareTo)
            {
                return compareTo;
            }

            // Order is by left side, then right side, then condition, where a missing condition
            // sorts before a present one.
            if (this.conditionNode == null)
            {
                if (right.conditionNode != null)
                {
                    return -1;
                }

                return 0;
            }
            
            if (right.conditionNode != null)
            {
                return this.conditionNode.CompareTo(right.conditionNode);
            }

            return 1;
        }
    }
}
