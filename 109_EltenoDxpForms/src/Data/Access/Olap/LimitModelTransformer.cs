using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	/// <summary>
	/// Applies heuristics for splitting limit data to i-expression and exclude values.
	/// </summary>
	/// <devdoc>
	/// We choose the variant, that gives the minimum data transfer. Say we've got N values of which M are selected.
	/// If one moves not selected, the numbers become M, N-M+1, if one changes the expression to exclude all not selected,
	/// the numbers become 1, M.
	/// <example><code>
	/// [A] -> *
	///         + [AA]
	///         | + *
	///         |   + *
	///         |     + A1
	///         |     | [1]
	///         |     + A2 : not selected
	///         |       [2]
	///         + B
	///           [3]
	///           
	/// [3], [A1] : ty
	/// [B] : ne
	/// [AA] : in [A1]
	/// </code></example>
	/// It gives
	/// <code>
	///         + [AA]
	///         + *
	///         + *
	///         + *
	///         + B
	///           [3]
	///      
	///      ~ excluded: [3], [A2]
	/// </code>
	/// </devdoc>
	[DoNotUseOutsideAssembly]
	internal class LimitModelTransformer
	{
		private readonly int maxExcludeValues;
		private readonly int maxExcludeRatio;

		public LimitModelTransformer(int maxExcludeValues, int maxExcludeRatio)
		{
			this.maxExcludeRatio = maxExcludeRatio;
			this.maxExcludeValues = maxExcludeValues;
		}

		public static bool IsNodeLimited(MutableLimitModel limitData, string columnName)
		{
			DataHierarchyNode node;
			if (!limitData.Nodes.TryGetValue(columnName, out node))
			{
				return false;
			}
			return node.IsLimited;
		}

		/// <summary>
		/// Adjusts the limit tree to fit olap model/server crawler limitations.
		/// </summary>
		/// <param name="limitData">Input limit tree.</param>
		/// <returns>Adjusted limit tree.</returns>
		public MutableLimitModel TransformToLimitTree(MutableLimitModel limitData)
		{
			// No columns means no limit tree, and callers receive null.
			if (limitData.Nodes.Count == 0)
			{
				return null;
			}

			// The transform mutates nodes, so it works on a new model built from the input rather
			// than on limitData itself.
			MutableLimitModel newLimitData = new MutableLimitModel(limitData);
			foreach (KeyValuePair<string, DataHierarchyNode> column in newLimitData.Nodes)
			{
				column.Value.IsLimited = TransformToExpressionTree(column.Value);
				HierarchyNodeTraverser.Traverse(column.Value, node =>
					{
						// Root nodes are always marked as having more children; below them, it
						// follows the metadata.
						node.HasMoreChildren = node.Parent == null || node.MetadataNode.Children.Count > 0;
						node.IsExpanded = false;
					});
			}
			return newLimitData;
		}

		/// <summary>
		/// Percentage of excluded among all counted children, e.g. 3 excluded and 1 kept gives 75;
		/// when both counts are zero the division yields NaN, and NaN compares false against the
		/// ratio limit.
		/// </summary>
		private static double ComputeExcludeRatio(int inExpressionNodes, int excluded)
		{
			return (double)excluded / (inExpressionNodes + excluded) * 100;
		}

		private static void AddChildren(DataHierarchyNode parent, IEnumerable<DataHierarchyNode> children)
		{
			foreach (DataHierarchyNode child in children)
			{
				parent.Children.Add(child);
			}
		}

		/// <summary>
		/// Rewrites the children of curNode in place and returns whether anything below it is
		/// filtered out; a leaf always returns false.
		/// </summary>
		private bool TransformToExpressionTree(DataHierarchyNode curNode)
		{
			if (curNode.Children.Count == 0)
			{
				return false;
			}

			IList<DataHierarchyNode> inExpressions = new List<DataHierarchyNode>();
			IList<DataHierarchyNode> excluded = new List<DataHierarchyNode>();
			IList<DataHierarchyNode> propagated = new List<DataHierarchyNode>();
			bool isLimited = curNode.IsLimited;

			foreach (DataHierarchyNode child in curNode.Children)
			{
				if (!child.IsSelected)
				{
					isLimited = true;
					excluded.Add(child);
					// An unselected child drops its whole subtree, since excluding it already
					// excludes everything beneath it.
					child.Children.Clear();
					continue;
				}

				// Selected children that stay unfiltered can be listed as kept values; filtered
				// ones must always stay in the tree with their own children.
				if (!TransformToExpressionTree(child))
				{
					inExpressions.Add(child);
					continue;
				}

				propagated.Add(child);
				isLimited = true;
			}
			curNode.Children.Clear();

			// An unfiltered node without more children keeps no children at all.
			if (isLimited || curNode.HasMoreChildren)
			{
				bool moreIsInExpressions;

				// Only with a complete child list are both forms equivalent, so the cheaper one is
				// picked; with more children the existing sense of the unlisted rest is kept.
				if (!curNode.HasMoreChildren)
				{
					moreIsInExpressions = ShouldCreatePositive(inExpressions.Count, excluded.Count, propagated.Count);
				}
				else
				{
					moreIsInExpressions = !curNode.IsMoreChildrenSelected;
				}

				curNode.HasMoreChildren = true;
				curNode.IsMoreChildrenSelected = !moreIsInExpressions;

				IList<DataHierarchyNode> newChildren = moreIsInExpressions ? inExpressions : excluded;

				// Filtered children are attached in either form, after whichever list was chosen.
				AddChildren(curNode, newChildren.Concat(propagated));
			}

			return isLimited;
		}

		private bool ShouldCreatePositive(int inExpressionNodes, int excluded, int hasFilteredChlidren)
		{
			// Positive listing wins once the excluded side is too long in absolute terms or as a
			// share, e.g. 2 kept, 5 excluded, 1 filtered gives 75 percent.
			bool bExceedAbsoluteLimit = excluded + hasFilteredChlidren > maxExcludeValues;

			double excludedRationPercent = ComputeExcludeRatio(inExpressionNodes, excluded + hasFilteredChlidren);
			bool bExceedRelativeLimit = excludedRationPercent > maxExcludeRatio;

			return bExceedAbsoluteLimit || bExceedRelativeLimit;
		}
	}
}
