/*
 * Builds a SQL filter expression from a tree of selected and unselected hierarchy nodes.
 * CreateExpression recurses into selected children, sorts each child into a list and hands the
 * lists to CreateBranchExpression. That method asks the where-expression factory for a shallow
 * filter, either positive or negative, ORs it with the children's own expressions and ANDs the
 * result with a filter on the parent itself. ShouldCreatePositive picks the kind of shallow filter
 * from the parent's more-children flags or from the list sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;



namespace Elteno.Dxp.Data.Access.Modeling.Olap
{
    [DoNotUseOutsideAssembly]
    internal class LimitExpressionFactory
    {
        #region MinOptimizationConstants

        private const int MaxExcludeValues = 42;
        private const int MaxExcludeRatio = 13;

        #endregion MinOptimizationConstants

        private readonly WhereExpressionFactory factory;

        public LimitExpressionFactory(WhereExpressionFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Returns null for a leaf. It also returns null when every child is selected, no child
        /// yields an expression and the parent has no more children.
        /// </summary>
        public SqlExpression CreateExpression(DataHierarchyNode parent)
        {
            if (parent.Children.Count == 0)
            {
                return null;
            }

            IList<DataHierarchyNode> excluded = new List<DataHierarchyNode>();
            IList<SqlExpression> sqlExpressions = new List<SqlExpression>();
            IList<DataHierarchyNode> inExpressionNodes = new List<DataHierarchyNode>();

            bool containsExcludeNodes = false;

            foreach (DataHierarchyNode node in parent.Children)
            {
                // Unselected children set the flag and join inExpressionNodes; selected children
                // whose subtree gives no expression go to excluded; those that give one add it and
                // join inExpressionNodes.
                if (!node.IsSelected)
                {
                    containsExcludeNodes = true;
                    inExpressionNodes.Add(node);
                }
                else
                {
                    SqlExpression sqlExpression = this.CreateExpression(node);
                    if (sqlExpression == null)
                    {
                        excluded.Add(node);
                    }
                    else
                    {
                        sqlExpressions.Add(sqlExpression);
                        inExpressionNodes.Add(node);
                        containsExcludeNodes = true;
                    }
                }
            }

            if (containsExcludeNodes || parent.HasMoreChildren)
            {
                // The lists are passed as (excluded, inExpressionNodes), which binds them in that
                // order to CreateBranchExpression's parameters named inExpressionNodes and
                // excluded.
                return this.CreateBranchExpression(parent, sqlExpressions, excluded, inExpressionNodes);
            }

            return null;
        }

        private static IEnumerable<DataHierarchyNode> SelectExpressionNodes(
            DataHierarchyNode parent, 
            IList<DataHierarchyNode> inExpressionNodes, 
            IList<DataHierarchyNode> excluded)
        {
            if (ShouldCreatePositive(parent, inExpressionNodes.Count, excluded.Count))
            {
                return inExpressionNodes;
            }

            return excluded;
        }

        /// <summary>
        /// With more children present, the choice follows IsMoreChildrenSelected alone. Otherwise
        /// it is positive when excludedCount exceeds 42 or its share exceeds 13 percent: for counts
        /// 10 and 5 the share is 5 / 15 * 100 = 33.3, so positive; for 100 and 5 it is about 4.8,
        /// and 5 is not above 42, so negative.
        /// </summary>
        private static bool ShouldCreatePositive(DataHierarchyNode parent, int inExpressionCount, int excludedCount)
        {
            if (parent.HasMoreChildren)
            {
                return !parent.IsMoreChildrenSelected;
            }

            bool lastChildrenSelectedAndAboveMinExcludeValues = excludedCount > MaxExcludeValues;

            bool aboveMinExcludeRatio = ComputeExcludeRatio(inExpressionCount, excludedCount) > MaxExcludeRatio;

            return lastChildrenSelectedAndAboveMinExcludeValues || aboveMinExcludeRatio;
        }

        /// <summary>
        /// When reached from CreateExpression, the two counts together equal the parent's child
        /// count, which is never zero there, so the division is defined.
        /// </summary>
        private static double ComputeExcludeRatio(int inExpressionCount, int excludedCount)
        {
            return ((double)excludedCount / (double)(inExpressionCount + excludedCount)) * 100;
        }

        private SqlExpression CreateBranchExpression(
            DataHierarchyNode parent,
            IList<SqlExpression> sqlExpressions,
            IList<DataHierarchyNode> inExpressionNodes,
            IList<DataHierarchyNode> excluded)
        {
            // ShouldCreatePositive is evaluated with the same arguments as inside
            // SelectExpressionNodes, so the chosen list and the positive flag agree.
            SqlExpression filterExpression = factory.CreateShallowExpression(
                SelectExpressionNodes(parent, inExpressionNodes, excluded).ToList<DataHierarchyNode>(),
                ShouldCreatePositive(parent, inExpressionNodes.Count, excluded.Count));

            if (filterExpression != null)
            {
                sqlExpressions.Add(filterExpression);
            }

            SqlExpression childrenExpression = null;
            // Folds left with OR: expressions a, b, c become (a OR b) OR c; with none, the result
            // stays null.
            foreach (SqlExpression expression in sqlExpressions)
            {
                childrenExpression = childrenExpression == null
                                         ? expression
                                         : SqlQueryFactory.CreateOrExpression(childrenExpression, expression, DataValueType.Bool);
            }

            // Below the root, the branch is also restricted to the parent's own value by a
            // positive shallow filter, ANDed with the children's expression or used alone when
            // there is none.
            if (parent.Parent != null)
            {
                List<DataHierarchyNode> nodeList = new List<DataHierarchyNode>();
                nodeList.Add(parent);
                SqlExpression parentFilterExpression = this.factory.CreateShallowExpression(nodeList, true);

                childrenExpression = childrenExpression == null
                                         ? parentFilterExpression
                                         : SqlQueryFactory.CreateAndExpression(parentFilterExpression, childrenExpression, DataValueType.Bool);
            }

            return childrenExpression;
        }
    }
}
