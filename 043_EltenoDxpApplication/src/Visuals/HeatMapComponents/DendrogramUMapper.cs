using System;
using System.Collections.Generic;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Class that maps a node index to an U-range and vice versa.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DendrogramUMapper
	{
		/// <summary>
		/// Per node, the first and last leaf-order positions it covers; -1 on both means the node
		/// reaches no visible leaf.
		/// </summary>
		private readonly IList<int> nodeToLeftmostValue;
		private readonly IList<int> nodeToRightmostValue;
		private readonly int leafCount;


		/// <summary>
		/// Initializes a new instance of the <see cref="DendrogramUMapper"/> class using the specified leaf order list and dendrogram.
		/// </summary>
		/// <param name="rowMapper">The row mapper.</param>
		/// <param name="dendrogram">The dendrogram.</param>
		public DendrogramUMapper(CategoryMapper rowMapper, Dendrogram dendrogram)
		{
			using (Timing.BeginBlock("DendrogramUMapper.ctor"))
			{
				// With invalid dendrogram data the lists stay null, so MapNodeToURange must not be
				// called on this instance.
				if (!dendrogram.DendrogramData.IsValid)
				{
					// Dendrogram without values
					leafCount = 0;
					return;
				}

				DendrogramDataHierarchy hierarchy = dendrogram.DendrogramData.ValidHierarchy;

				// Map x to index/indices in row mapper
				IList<int> leafOrder = HeatMap.SetSortOrderUsingDendrogram(rowMapper, dendrogram);

				// Validate that multiple points in dendrogram doesn't map to same leaf value
				// i.e. make sure rowmapper is sorted. This is just a simple check.. 
				if (!rowMapper.IsSorted && leafOrder.Count > 0) //allow editcreation dendrogram to use unsorted RM
				{
					throw ExceptionHelper.InvalidOperation("The row mapper should have been sorted by the HeatMap");
				}

				// Validate that NestingMode and LeafValues size is in synch
				if (rowMapper.CategoryMode != InternalCategoryMode.ShowAll && (leafOrder.Count > rowMapper.CategoryCount))
				{
					throw ExceptionHelper.InvalidOperation("In a filtered NestingMode, the visible part of the dendrogram cannot be larger than the rowmapper's range!");
				}

				// The step is the row mapper's category count, not the leaf order length, so
				// hidden leaves still leave room on the axis.
				leafCount = rowMapper.CategoryCount;

				// The dendrogram may have hidden leaves

				int nodeCount = hierarchy.NodeCount;

				this.nodeToLeftmostValue = new List<int>(nodeCount);
				this.nodeToRightmostValue = new List<int>(nodeCount);

				for (int node = 0; node < nodeCount; node++)
				{
					nodeToLeftmostValue.Add(-1);
					nodeToRightmostValue.Add(-1);
				}

				// Initially, calculate the bounds for all leaf nodes 
				// Assume that the same leaf node doesn't appear more that once in the sequence (also assumed by dynamic row filtering)
				for (int leafOrderIndex = 0; leafOrderIndex < leafOrder.Count; leafOrderIndex++)
				{
					// A negative entry in the leaf order is skipped, leaving that position
					// uncovered by any node.
					int nodeIndex = leafOrder[leafOrderIndex];

					if (nodeIndex >= 0)
					{
						nodeToLeftmostValue[nodeIndex] = leafOrderIndex;
						nodeToRightmostValue[nodeIndex] = leafOrderIndex;
					}
				}

				// Calculate the bounds for the dendrogram nodes
				// We cannot loop by index because of remappings
				IList<int> revisitedOrder = DendrogramLayout.CalculateLayoutOrder(hierarchy);
				// Children must be resolved before parents; the layout order is relied on for
				// this, since child indices are not guaranteed below their parent's.
				for (int nodeRevisitedOrderIndex = 0; nodeRevisitedOrderIndex < revisitedOrder.Count; nodeRevisitedOrderIndex++)
				{
					int nodeIndex = revisitedOrder[nodeRevisitedOrderIndex];

					if (!hierarchy.IsLeaf(nodeIndex))
					{
						IndexSet children = hierarchy.GetChildren(nodeIndex);

						// Sentinels for the min/max fold; int.MaxValue surviving the loop means no
						// child had a bound.
						nodeToLeftmostValue[nodeIndex] = int.MaxValue;
						nodeToRightmostValue[nodeIndex] = 0;

						// The range of the node is defined by the min and max of the leafs' bounds
						foreach (int ni in children)
						{
							int childLeftBound = nodeToLeftmostValue[ni];
							int childRightBound = nodeToRightmostValue[ni];

							// A child with only one side set is treated as a single-position range
							// on that side.
							if (childLeftBound == -1)
							{
								childLeftBound = childRightBound;
							}

							if (childRightBound == -1)
							{
								childRightBound = childLeftBound;
							}

							if (childLeftBound != -1 || childRightBound != -1)
							{
								nodeToLeftmostValue[nodeIndex] = Math.Min(nodeToLeftmostValue[nodeIndex], childLeftBound);
								nodeToRightmostValue[nodeIndex] = Math.Max(nodeToRightmostValue[nodeIndex], childRightBound);
							}
						}

						if (nodeToLeftmostValue[nodeIndex] == int.MaxValue)
						{
							// No leaf reached!
							nodeToLeftmostValue[nodeIndex] = -1;
							nodeToRightmostValue[nodeIndex] = -1;
						}
					}
				}
			}
		}


		/// <summary>
		/// Gets the leaf count.
		/// </summary>
		/// <value>The length.</value>
		public int LeafCount
		{
			get
			{
				return leafCount;
			}
		}


		/// <summary>
		/// Maps from node index to u range
		/// </summary>
		/// <param name="node">The node index.</param>
		/// <returns>The corresponding U range.</returns>
		public Range MapNodeToURange(int node)
		{
			// Bounds are leaf positions inclusive, so the right edge uses rightmost + 1. Example:
			// 4 leaves, node over positions 1..2 gives step 0.25 and range 0.25 to 0.75.
			int leftmostValue = nodeToLeftmostValue[node];
			int rightmostValue = nodeToRightmostValue[node];

			if (leftmostValue < 0 || rightmostValue < 0)
			{
				return Range.InvalidRange;
			}
			else
			{
				double stepLength = 1.0 / leafCount;
				return new Range(stepLength * leftmostValue, stepLength * (rightmostValue + 1));
			}
		}
	}
}
