/*
 * Default depth-first traversal over a query tree: each overload visits a node's children in a
 * fixed order, skipping null children where it checks, and leaf nodes do nothing. Subclasses
 * override only the overloads they need and can call the protected helpers, or the base overload,
 * to keep descending. The walk recurses through Accept, so the call stack grows with the tree's
 * nesting depth.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal abstract class QueryWalker : QueryVisitor
    {
        /// <summary>
        /// Flag has no children to descend into.
        /// </summary>
        public override void Visit(Flag node)
        {
        }

        public override void Visit(SetDefinitionExpression node)
        {
            // Only the defined expression is walked; the alias is plain text.
            if (node.Expression != null)
            {
                node.Expression.Accept(this);
            }
        }

        public override void Visit(IsExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(IsNullExpression node)
        {
            if (node.Left != null)
            {
                node.Left.Accept(this);
            }
        }

        public override void Visit(IsHierarchyLevelMemberExpression node)
        {
            // The order is Left, then NamingLevel, then Right, matching the constructor's argument
            // order.
            if (node.Left != null)
            {
                node.Left.Accept(this);
            }

            if (node.NamingLevel != null)
            {
                node.NamingLevel.Accept(this);
            }

            if (node.Right != null)
            {
                node.Right.Accept(this);
            }
        }

        public override void Visit(AndExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(OrExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(XorExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(NotExpression node)
        {
            VisitUnaryExpression(node);
        }

        public override void Visit(LessThanExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(LessThanOrEqualToExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(GreaterThanExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(GreaterThanOrEqualToExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(EqualsExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(NotEqualsExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(MemberRangeExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(ConcatenationExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(AddExpression node)
        {
            // Addition goes through the operand list instead of Left and Right, so every operand
            // is visited, however many there are.
            VisitOperatorExpression(node);
        }

        public override void Visit(SubtractExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(MultiplyExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(DivideExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(PowerExpression node)
        {
            VisitBinaryExpression(node);
        }

        public override void Visit(UnaryMinusExpression node)
        {
            VisitUnaryExpression(node);
        }

        public override void Visit(CoalesceExpression node)
        {
            // Parameters are visited in list order; a null list is skipped.
            if (node.Parameters != null)
            {
                foreach (var element in node.Parameters)

                {
                    element.Accept(this);
                }
            }
        }

        public override void Visit(SimpleCaseExpression node)
        {
            // For a simple CASE the tested value comes first, then each WHEN clause, then the
            // ELSE.
            if (node.Condition != null)
            {
                node.Condition.Accept(this);
            }

            if (node.WhenClauses != null)
            {
                foreach (var element in node.WhenClauses)
                {
                    element.Accept(this);
                }
            }

            if (node.ElseClause != null)
            {
                node.ElseClause.Accept(this);
            }
        }

        public override void Visit(SearchedCaseExpression node)
        {
            // A searched CASE has no tested value, so only the WHEN clauses and the ELSE are
            // walked.
            if (node.WhenClauses != null)
            {
                foreach (var element in node.WhenClauses)
                {
                    element.Accept(this);
                }
            }

            if (node.ElseClause != null)
            {
                node.ElseClause.Accept(this);
            }
        }

        public override void Visit(WhenClause node)
        {
            // The condition is walked before the result.
            if (node.Condition != null)
            {
                node.Condition.Accept(this);
            }

            if (node.Result != null)
            {
                node.Result.Accept(this);
            }
        }

        public override void Visit(Property node)
        {
        }

        public override void Visit(AggregationFunctionCall node)
        {
            // Aggregation and plain function calls are walked alike, parameter by parameter.
            if (node.Parameters != null)
            {
                foreach (var element in node.Parameters)
                {
                    element.Accept(this);
                }
            }
        }

        public override void Visit(FunctionCall node)
        {
            if (node.Parameters != null)
            {
                foreach (var element in node.Parameters)
                {
                    element.Accept(this);
                }
            }
        }

        public override void Visit(Null node)
        {
        }

        public override void Visit(SetLiteral node)
        {
            // Set elements are visited in list order.
            if (node.Elements != null)
            {
                foreach (var element in node.Elements)
                {
                    element.Accept(this);
                }
            }
        }

        /// <summary>
        /// Literal values are leaves; an override here sees the value with no further descent.
        /// </summary>
        public override void Visit(TruthValue node)
        {
        }

        public override void Visit(StringValue node)
        {
        }

        public override void Visit(IntegerValue node)
        {
        }

        public override void Visit(DecimalValue node)
        {
        }

        public override void Visit(FloatingPointValue node)
        {
        }

        public override void Visit(DateTimeValue node)
        {
        }

        /// <summary>
        /// Set, measure, hierarchy and level references are leaves too, so a LevelReference reached
        /// from a member reference ends the descent there.
        /// </summary>
        public override void Visit(SetReference node)
        {
        }

        public override void Visit(MeasureReference node)
        {
        }

        public override void Visit(HierarchyReference node)
        {
        }

        public override void Visit(LevelReference node)
        {
        }

        public override void Visit(HierarchyMemberNameReference node)
        {
            // The reference's hierarchy, owner level and naming level are walked in that order.
            node.Hierarchy.Accept(this);
            node.OwnerLevel.Accept(this);
            node.NamingLevel.Accept(this);
        }

        public override void Visit(HierarchyMemberKeyReference node)
        {
            // Only the hierarchy and the owner level are walked for a key reference.
            node.Hierarchy.Accept(this);
            node.OwnerLevel.Accept(this);
        }

        public override void Visit(ColumnKeyExpression node)
        {
            if (node.ColumnReference != null)
            {
                node.ColumnReference.Accept(this);
            }
        }

        public override void Visit(DotExpression node)
        {
            // Components of a dotted expression are visited in list order.
            if (node.Components != null)
            {
                foreach (var element in node.Components)
                {
                    element.Accept(this);
                }
            }
        }

        public override void Visit(InHierarchyLevelMembersExpression node)
        {
            if (node.Left != null)
            {
                node.Left.Accept(this);
            }

            if (node.NamingLevel != null)
            {
                node.NamingLevel.Accept(this);
            }

            if (node.Right != null)
            {
                // Members come out of the SortedSet in sorter order, not in the order they were
                // added.
                foreach (var element in node.Right)
                {
                    element.Accept(this);
                }
            }
        }

        public override void Visit(ConvertExpression node)
        {
            if (node.Operand != null)
            {
                node.Operand.Accept(this);
            }
        }

        protected void VisitBinaryExpression(BinaryExpression binaryExpression)
        {
            // Left is walked before Right; a null side is skipped.
            if (binaryExpression.Left != null)
            {
                binaryExpression.Left.Accept(this);
            }

            if (binaryExpression.Right != null)
            {
                binaryExpression.Right.Accept(this);
            }
        }

        protected void VisitUnaryExpression(UnaryExpression unaryExpression)
        {
            // The single operand, skipped when null.
            if (unaryExpression.Expression != null)
            {
                unaryExpression.Expression.Accept(this);
            }
        }

        protected void VisitOperatorExpression(OperatorExpression operatorExpression)
        {
            // Operands is set only by OperatorExpression's constructors, which replace null with
            // an empty list, so no null check is needed here.
            foreach (var operand in operatorExpression.Operands)
            {
                operand.Accept(this);
            }
        }
    }
}
