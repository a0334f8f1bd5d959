/*
 * Type-solves a CASE expression held as a list of two-operand WHEN nodes (condition, then-result)
 * plus an optional ELSE node. With no suggested type, each condition is solved against the
 * arbiter's default boolean type. The then-results and the ELSE are solved in order, each given
 * the type found so far, so the running type becomes the type of the whole expression. With a
 * suggested type, only then-results whose current type differs are solved again against it. A
 * failing child clears this node's type and cast and makes the call return false.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query.Visitors.Typing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// Case expression. Either I'm written 'case when ... Else ... End' or 'Case subject when ... Else ... End'
    /// Either way, the subject is rewritten into a list of comparison expressions
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CaseNode : TypeExpressionNode
    {
        /// <summary>
        /// In each entry, Operands[0] is the condition and Operands[1] is the then-result.
        /// </summary>
        private readonly IList<OperatorNode> whenClauses;
        /// <summary>
        /// Null when the expression has no ELSE; both TrySolve and CompareTo handle that case.
        /// </summary>
        private readonly TypeExpressionNode elseNode;

        public CaseNode(IList<OperatorNode> whenClauses, TypeExpressionNode elseNode)
        {
            this.whenClauses = whenClauses;
            this.elseNode = elseNode;
        }

        internal override bool TrySolve(ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter,
                                        out ExternalTypeInfo resultType, out string explicitCastDataType)
        {
            // The condition type is the arbiter's default for DataValueType.Bool, so the caller's
            // suggestedType applies only to the result branches.
            return TrySolve(typeArbiter.ProvideDefaultTypeFor(DataValueType.Bool), suggestedType, typeArbiter, out resultType, out explicitCastDataType);
        }

        internal override int CompareTo(TypeExpressionNode right)
        {
            // Ranks by LexicalCompareTypeWith first; the cast below runs only on a zero result and
            // throws InvalidCastException if right is not a CaseNode.
            int c = LexicalCompareTypeWith(right);
            if (c != 0)
            {
                return c;
            }
            return CompareTo((CaseNode)right);
        }

        /// <summary>
        /// Inner trySolve with a conditionType
        /// </summary>
        protected bool TrySolve(ExternalTypeInfo conditionType, ExternalTypeInfo suggestedType, ExternalTypeArbiter typeArbiter, out ExternalTypeInfo resultType, out string explicitCastDataType)
        {
            // Running type of the result branches; it starts null, so the first then-result is
            // solved with no suggestion and its type then guides every later branch and the ELSE.
            ExternalTypeInfo currentType = null;
            string explicitCastTypedDataType;

            if (suggestedType == null)
            {
                // First, find out what the then-part will bind the type to - the first 'non-empty' type
                foreach (var whenClauseNode in whenClauses)
                {
                    var currentConditionNode = whenClauseNode.Operands[0];
                    // currentType is both the suggestion passed in and the value written back. For
                    // example, a first branch that resolves to an integer type makes the second
                    // branch solve with that suggestion, and the last value becomes the CASE type.
                    var currentOutputNode = whenClauseNode.Operands[1];

                    // Condition part - but the condition part is optional
                    if (currentConditionNode.ResultType == null || (currentConditionNode.ResultType.StructuralCompareTo(conditionType) != 0))
                    {
                        // A condition is solved again only when it has no type yet or its type
                        // differs structurally from conditionType, so repeated calls skip
                        // conditions already bound to the boolean type.
                        if (!currentConditionNode.TrySolve(conditionType, typeArbiter, out resultType, out explicitCastDataType))
                        {
                            // On failure the out values and this node's own properties are cleared
                            // together; children solved earlier in the loop keep their new types.
                            ResultType = resultType = null;
                            ExplicitCastDataType = explicitCastDataType = null;
                            return false;
                        }
                        currentConditionNode.ResultType = resultType;
                        currentConditionNode.ExplicitCastDataType = explicitCastDataType;
                    }

                    // Then part
                    if (!currentOutputNode.TrySolve(currentType, typeArbiter,
                                         out currentType, out explicitCastTypedDataType))
                    {
                        ResultType = resultType = null;
                        ExplicitCastDataType = explicitCastDataType = null;
                        return false;
                    }
                    currentOutputNode.ResultType = currentType;
                    currentOutputNode.ExplicitCastDataType = explicitCastTypedDataType;
                }

                if (elseNode != null)
                {
                    // The ELSE branch gets the running type as its suggestion, just like a further
                    // then-result.
                    if (!elseNode.TrySolve(currentType, typeArbiter,
                                           out currentType, out explicitCastTypedDataType))
                    {
                        ResultType = resultType = null;
                        ExplicitCastDataType = explicitCastDataType = null;
                        return false;
                    }
                    elseNode.ResultType = currentType;
                    elseNode.ExplicitCastDataType = explicitCastTypedDataType;
                }
                ResultType = resultType = currentType;
                // The explicit cast is always null here; casts needed by single branches stay on
                // the branch nodes.
                ExplicitCastDataType = explicitCastDataType = null;
                return true;
            }
            else
            {
                foreach (var whenClauseNode in whenClauses)
                {
                    var currentOutputNode = whenClauseNode.Operands[1];

                    // Then-results already of the suggested type are left as they are, and
                    // conditions are not revisited in this branch.
                    if (suggestedType.StructuralCompareTo(currentOutputNode.ResultType) != 0)
                    {
                        // then part
                        if (!currentOutputNode.TrySolve(suggestedType, typeArbiter,
                                                        out currentType, out explicitCastTypedDataType))
                        {
                            ResultType = resultType = null;
                            ExplicitCastDataType = explicitCastDataType = null;
                            return false;
                        }
                        currentOutputNode.ResultType = currentType;
                        currentOutputNode.ExplicitCastDataType = explicitCastTypedDataType;
                    }
                }
                // The whole expression takes the suggested type itself, not the types the branches
                // reported.
                ResultType = resultType = suggestedType;
                ExplicitCastDataType = explicitCastDataType = null;
                return true;
            }
        }

        private int CompareTo(CaseNode right)
        {
            // Fewer WHEN clauses sort first: 2 clauses against 3 gives -1.
            int sizeCmp = whenClauses.Count - right.whenClauses.Count;
            if (sizeCmp != 0)
            {
                return sizeCmp;
            }

            // The IList<OperatorNode> enumerators are used as IEnumerator<TypeExpressionNode>
            // through covariance.
            IEnumerator<TypeExpressionNode> leftEnumator = whenClauses.GetEnumerator();
            IEnumerator<TypeExpressionNode> rightEnumator = right.whenClauses.GetEnumerator();
            while (leftEnumator.MoveNext())
            {
                // The right enumerator is advanced without checking its result, which holds
                // because the counts were found equal above.
                rightEnumator.MoveNext();
                sizeCmp = leftEnumator.Current.CompareTo(rightEnumator.Current);
                if (sizeCmp != 0)
                {
                    return sizeCmp;
                }
            }

            // A missing ELSE sorts before a present one, two missing ELSE parts compare equal, and
            // two present ones compare by the ELSE nodes.
            if (elseNode == null)
            {
                if (right.elseNode != null)
                {
                    return -1;
                }
            }
            else
            {
                if (right.elseNode != null)
                {
                    return elseNode.CompareTo(right.elseNode);
                }
                return 1;
            }

            return 0;
        }
    }
}
