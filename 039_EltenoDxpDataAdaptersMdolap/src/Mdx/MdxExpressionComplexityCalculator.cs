/*
 * Walks an MDX syntax tree with the visitor pattern to measure its size and nesting: it counts
 * interior and leaf nodes and tracks the current and deepest nesting level. Each Visit override
 * routes into one of the shared helpers (interior, binary, unary, operator or leaf), and these
 * update the counters and wrap the traversal of children in IncDepth/DecDepth. The two static
 * entry points each build a fresh instance, so all counters start at zero. One stops the walk by
 * throwing a private exception once the depth limit is passed. The other walks with no limits and
 * logs the totals. Going over the node limit is only logged and never stops the walk.
 */
using System;
using System.Globalization;

using log4net;

using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx {
    /// <summary>
    /// Class that is used for testing the complexity of the MDX Expression-query. The complexity can then be used to determine how the query should be executed.
    /// </summary>
    internal class MdxExpressionComplexityCalculator : QueryVisitor {
        /// <summary>
        /// Exists only to unwind the recursive walk at once when the depth limit is exceeded; it is
        /// caught only in IsWithinDepthLimit.
        /// </summary>
        [Serializable]
        private class DepthOverflow : Exception {
            public DepthOverflow() {
            }


            /// <summary>
            /// Serialization constructor required by the Serializable pattern for exceptions.
            /// </summary>
            protected DepthOverflow(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext) {
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MdxExpressionComplexityCalculator));

        /// <summary>
        /// IncDepth throws once maxDepth goes above this value, so long.MaxValue turns the depth
        /// check off.
        /// </summary>
        private readonly  long maxAllowedTreeDepth;
        /// <summary>
        /// Passing this limit only writes an error log entry; traversal continues.
        /// </summary>
        private readonly long maxAllowedNodesCount;

        /// <summary>
        /// Running total of interior plus leaf nodes, used only for the node-limit check.
        /// </summary>
        private long nodesCount;
        private long interiorNodesCount;
        private long leafNodesCount;

        /// <summary>
        /// Current nesting level, counting the node being visited, so a lone leaf at the root
        /// reaches depth 1.
        /// </summary>
        private long depth;
        /// <summary>
        /// Highest value depth has reached during the walk; it is never lowered.
        /// </summary>
        private long maxDepth;

        /// <summary>
        /// Private, so instances are created only by the static entry points, each of which uses
        /// one instance for a single walk.
        /// </summary>
        private MdxExpressionComplexityCalculator(long maxTreeDepth, long maxNodesCount) {
            maxAllowedTreeDepth = maxTreeDepth;
            maxAllowedNodesCount = maxNodesCount;
        }

        /// <summary>
        /// Checks if a sub expression is within the depth limit
        /// </summary>
        /// <param name="node">the expression to check</param>
        /// <param name="depthLimit">the depth treshold</param>
        /// <returns>true if the expression is within the depth limit</returns>
        public static bool IsWithinDepthLimit(AbstractSyntaxTreeNode node, long depthLimit) {
            // The node limit is long.MaxValue, so only depth can fail. With depthLimit 2, And(a,
            // b) reaches depth 2 and returns true, while And(Not(a), b) puts a at depth 3 and
            // returns false.
            var expressionComplexityCalculator = new MdxExpressionComplexityCalculator(depthLimit, long.MaxValue);

            try {
                // When DepthOverflow is thrown, the pending DecDepth calls never run; the instance
                // is discarded afterwards.
                node.Accept(expressionComplexityCalculator);
            }
            catch (DepthOverflow) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs Debug information about complexity of the Mdx-Query
        /// </summary>
        /// <param name="expression">The expression.</param>
        public static void LogDebug(AbstractSyntaxTreeNode expression) {
            // With both limits at long.MaxValue, neither check can trigger, so the walk always
            // finishes.
            var expressionComplexityCalculator =
                new MdxExpressionComplexityCalculator(long.MaxValue, long.MaxValue);
            expression.Accept(expressionComplexityCalculator);

            // The node total is printed as the sum of the two separate counters.
            Logger.Debug(string.Format(CultureInfo.InvariantCulture,
                "ADOMD: Max tree depth: {0} #Nodes: {1} interior: {2} leaves: {3}", expressionComplexityCalculator.maxDepth,
                expressionComplexityCalculator.interiorNodesCount + expressionComplexityCalculator.leafNodesCount,
                expressionComplexityCalculator.interiorNodesCount, expressionComplexityCalculator.leafNodesCount));
        }

        public override void Visit(Flag node) {
            VisitLeafNode();
        }

        public override void Visit(SetDefinitionExpression node) {
            // Only the defined expression is walked; the alias itself adds no node.
            VisitInteriorNode(() => node.Expression.Accept(this));
        }

        public override void Visit(IsExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(IsNullExpression node) {
            VisitInteriorNode(() => node.Left.Accept(this));
        }

        public override void Visit(IsHierarchyLevelMemberExpression node) {
            // The three children all sit one level below this node, and the visiting order does
            // not change the counts.
            VisitInteriorNode(() => {
                node.Left.Accept(this);
                node.NamingLevel.Accept(this);
                node.Right.Accept(this);
            });
        }

        public override void Visit(AndExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(OrExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(XorExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(NotExpression node) {
            VisitUnaryExpression(node);
        }

        public override void Visit(LessThanExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(LessThanOrEqualToExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(GreaterThanExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(GreaterThanOrEqualToExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(EqualsExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(NotEqualsExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(MemberRangeExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(ConcatenationExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(AddExpression node) {
            // Addition is treated as an n-ary operator, so every operand is walked, unlike the
            // two-child subtraction below.
            VisitOperatorExpression(node);
        }

        public override void Visit(SubtractExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(MultiplyExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(DivideExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(PowerExpression node) {
            VisitBinaryExpression(node);
        }

        public override void Visit(UnaryMinusExpression node) {
            VisitUnaryExpression(node);
        }

        public override void Visit(CoalesceExpression node) {
            VisitInteriorNode(() => {
                foreach (var parameter in node.Parameters) {
                    parameter.Accept(this);
                }
            });
        }

        public override void Visit(SimpleCaseExpression node) {
            VisitInteriorNode(() => {
                node.Condition.Accept(this);

                foreach (var clause in node.WhenClauses) {
                    clause.Accept(this);
                }

                // The else branch is optional; when it is absent it adds no node and no depth.
                if (node.ElseClause != null) {
                    node.ElseClause.Accept(this);
                }
            });
        }

        public override void Visit(SearchedCaseExpression node) {
            VisitInteriorNode(() => {
                foreach (var clause in node.WhenClauses) {
                    clause.Accept(this);
                }

                if (node.ElseClause != null) {
                    node.ElseClause.Accept(this);
                }
            });
        }

        public override void Visit(WhenClause node) {
            VisitInteriorNode(() => {
                node.Condition.Accept(this);
                node.Result.Accept(this);
            });
        }

        public override void Visit(Property node) {
            VisitLeafNode();
        }

        public override void Visit(AggregationFunctionCall node) {
            VisitInteriorNode(() => {
                foreach (var param in node.Parameters) {
                    param.Accept(this);
                }
            });
        }

        public override void Visit(FunctionCall node) {
            VisitInteriorNode(() => {
                foreach (var parameter in node.Parameters) {
                    // Null parameters are skipped and are not counted as nodes.
                    if (parameter != null)
                        parameter.Accept(this);
                }
            });
        }

        public override void Visit(Null node) {
            VisitLeafNode();
        }

        public override void Visit(SetLiteral node) {
            VisitInteriorNode(() => {
                foreach (var element in node.Elements) {
                    element.Accept(this);
                }
            });
        }

        public override void Visit(TruthValue node) {
            VisitLeafNode();
        }

        public override void Visit(StringValue node) {
            VisitLeafNode();
        }

        public override void Visit(IntegerValue node) {
            VisitLeafNode();
        }

        public override void Visit(DecimalValue node) {
            VisitLeafNode();
        }

        public override void Visit(FloatingPointValue node) {
            VisitLeafNode();
        }

        public override void Visit(DateTimeValue node) {
            VisitLeafNode();
        }

        public override void Visit(SetReference node) {
            VisitLeafNode();
        }

        public override void Visit(MeasureReference node) {
            VisitLeafNode();
        }

        public override void Visit(HierarchyReference node) {
            VisitLeafNode();
        }

        public override void Visit(LevelReference node) {
            VisitLeafNode();
        }

        public override void Visit(HierarchyMemberNameReference node) {
            VisitInteriorNode(() => {
                node.Hierarchy.Accept(this);
                node.OwnerLevel.Accept(this);
                node.NamingLevel.Accept(this);
            });
        }

        public override void Visit(HierarchyMemberKeyReference node) {
            VisitInteriorNode(() => {
                node.Hierarchy.Accept(this);
                node.OwnerLevel.Accept(this);
            });
        }

        public override void Visit(ColumnKeyExpression node) {
            VisitInteriorNode(() => {
                node.ColumnReference.Accept(this);
            });
        }

        public override void Visit(DotExpression node) {
            VisitInteriorNode(() => {
                foreach (var component in node.Components) {
                    component.Accept(this);
                }
            });
        }

        public override void Visit(InHierarchyLevelMembersExpression node) {
            VisitInteriorNode(() => {
                node.Left.Accept(this);
                node.NamingLevel.Accept(this);

                // Right holds a collection of member references, each walked as a sibling at the
                // same depth.
                foreach (var hierarchyMemberReference in node.Right) {
                    hierarchyMemberReference.Accept(this);
                }
            });
        }

        public override void Visit(ConvertExpression node) {
            VisitInteriorNode(() => {
                node.Operand.Accept(this);
            });
        }

        /// <summary>
        /// Counts one interior node however many operands there are; an empty operand list still
        /// counts this node and reaches its depth.
        /// </summary>
        protected void VisitOperatorExpression(OperatorExpression operatorExpression) {
            IncNumberOfInteriorNodes();
            IncDepth();
            foreach (var operand in operatorExpression.Operands) {
                operand.Accept(this);
            }

            DecDepth();
        }

        /// <summary>
        /// Same accounting as VisitInteriorNode, specialised for exactly two children, left before
        /// right.
        /// </summary>
        protected void VisitBinaryExpression(BinaryExpression binaryExpression) {
            IncNumberOfInteriorNodes();
            IncDepth();
            binaryExpression.Left.Accept(this);
            binaryExpression.Right.Accept(this);
            DecDepth();
        }

        protected void VisitUnaryExpression(UnaryExpression unaryExpression) {
            IncNumberOfInteriorNodes();
            IncDepth();
            unaryExpression.Expression.Accept(this);
            DecDepth();
        }

        /// <summary>
        /// Shared shape for interior nodes: count the node, then go one level deeper before the
        /// children so that they are measured relative to it, then restore the level.
        /// </summary>
        protected void VisitInteriorNode(Action visitSubTreeFunction) {
            IncNumberOfInteriorNodes();
            IncDepth();
            visitSubTreeFunction();
            DecDepth();
        }

        /// <summary>
        /// A leaf still raises and lowers depth, so it can set a new maxDepth and trigger the depth
        /// limit.
        /// </summary>
        protected void VisitLeafNode() {
            IncNumberOfLeafNodes();
            IncDepth();
            DecDepth();
        }

        protected void IncNumberOfLeafNodes() {
            leafNodesCount++;
            nodesCount++;

            // Because the check runs on every increment, each node beyond the limit writes its own
            // error entry.
            if (nodesCount > maxAllowedNodesCount) {
                Logger.Error(string.Format(CultureInfo.InvariantCulture,
                    "The expression contains to many nodes ({0})", nodesCount));
            }
        }

        protected void IncNumberOfInteriorNodes() {
            interiorNodesCount++;
            nodesCount++;

            // Same check as for leaves; both paths share nodesCount, so the limit applies to the
            // combined total.
            if (nodesCount > maxAllowedNodesCount) {
                Logger.Error(string.Format(CultureInfo.InvariantCulture,
                "The expression contains to many nodes ({0})", nodesCount));
            }
        }

        /// <summary>
        /// Called before a node's children are visited and paired with DecDepth after them.
        /// </summary>
        protected void IncDepth() {
            depth++;

            // The limit is only checked when a new maximum is reached; returning to an earlier
            // depth costs nothing.
            if (depth <= maxDepth) return;
            maxDepth = depth;

            // The comparison is strict, so a tree whose depth equals the limit passes: with limit
            // 3, depth 3 returns here and depth 4 throws.
            if (maxDepth <= maxAllowedTreeDepth) return;
            Logger.Error(string.Format(CultureInfo.InvariantCulture, "The expression is too deep ({0})", maxDepth));
            // Throwing leaves depth and maxDepth at their current values; callers rely only on the
            // exception.
            throw new DepthOverflow();
        }

        protected void DecDepth() {
            // Undoes IncDepth when a node's subtree is done, so siblings are measured at the same
            // level.
            depth--;
        }
    }
}
