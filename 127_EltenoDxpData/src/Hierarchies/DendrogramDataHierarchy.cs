/*
 * Describes a tree whose nodes are indexed from zero to NodeCount - 1, with sets of roots and
 * leaves, a level, a height and a set of rows for each node, and parent and child links between
 * nodes. ValidateHierarchy checks that these abstract members agree with one another, throwing on
 * the first mismatch. The cheap checks run on every tree, while the per-node, parent-chain, row,
 * pairwise-children and level checks run only for trees of at most MaxNodeCountForHeavyValidation
 * nodes.
 */
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Hierarchies
{
	internal abstract class DendrogramDataHierarchy : IDisposableRuntimePropertyValue
	{
		public abstract int LevelCount { get; }
		public abstract IndexSet Leaves { get; }
		public abstract int NodeCount { get; }
		public abstract IndexSet Roots { get; }

		public abstract IEnumerable<ICategoryKey> GetLeafKeys(ICategoryKeyFactory categoryKeyFactory);
		public abstract ColumnBuilder<string> CreatePruneColumn(IDataPropertyContainer props, DisposableCollection disposable, int level);
		public abstract int GetNode(int rowIndex, int level);
		public abstract IndexSet GetChildren(int nodeIndex);
		public abstract bool IsLeaf(int nodeIndex);
		public abstract IndexSet GetRowsForNode(int nodeIndex);
		protected abstract IndexSet GetRowsForNodeCore(int nodeIndex);
		public abstract int GetParent(int nodeIndex);

		public abstract double LevelHeight(int levelIndex);
		public abstract double LevelPresentationHeight(int levelIndex);
		public abstract int LevelIndex(int nodeIndex);

		public abstract double GetNodeHeight(int nodeIndex);

		public abstract CxxViewResult Export(string description);

		public abstract void Dispose();

		/// <summary>
		/// Leaves get a star and their one-based index, so node 0 gives "*1"; other nodes count
		/// down from NodeCount, so node 7 of 10 gives "3".
		/// </summary>
		public string GetNodePathDO_NOT_USE(int nodeIndex)
		{
			return IsLeaf(nodeIndex) ?
				Localization.FormatInvariant("*{0}", nodeIndex + 1) :
				Localization.FormatInvariant("{0}", this.NodeCount - nodeIndex);
		}

		/// <summary>
		/// The pairwise children check compares every pair of nodes, so its cost grows with the
		/// square of NodeCount; larger trees skip the heavy checks.
		/// </summary>
		private const int MaxNodeCountForHeavyValidation = 30;

		protected void ValidateHierarchy()
		{
			using (Timing.BeginBlock("CxxDataHierarchy.ValidateHierarchy()"))
			{
				// These run before the empty-tree return, so an empty hierarchy must still report
				// sets of capacity zero.
				if (this.Roots.Capacity != this.NodeCount)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Roots capacity should be same as NodeCount");

				if (this.Leaves.Capacity != this.NodeCount)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Leaves capacity should be same as NodeCount");

				if (this.NodeCount == 0)
					return;

				if (this.LevelCount < 1)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: There are nodes, but there are no levels?");

				if (this.Roots.IsEmpty)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-empty hierarchy has to have roots!");

				if (this.Leaves.IsEmpty)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-empty hierarchy has to have leaves!");

				if (this.NodeCount > MaxNodeCountForHeavyValidation)
					return;

				for (var i = 0; i < this.NodeCount; i++)
				{
					// A node's flag in Leaves must match what IsLeaf reports for it.
					if (this.Leaves[i] != this.IsLeaf(i))
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: this.Leaves[i] != this.IsLeaf(i)");
				}

				// Leaves must form one unbroken index range: leaves {2, 3, 4} give 4 - 2 + 1 = 3,
				// matching Count, while {2, 4} give 3 against a Count of 2.
				if (this.Leaves.Last - this.Leaves.First + 1 != this.Leaves.Count)
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Leaves are not in order?");

				if (this.LevelCount == 1 && !this.Roots.Equals(this.Leaves))
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A single-level hierarchy should have the same roots as leaves!");

				if (this.LevelCount > 1)
				{
					// From each leaf, parent links are followed until a root is reached; every
					// step checks that the parent lists the previous node among its children, and
					// the reached root must have no parent.
					var nodeSet = this.Roots;
					foreach (var leaf in this.Leaves)
					{
						var thisNode = leaf;
						do
						{
							if (nodeSet.Contains(thisNode))
							{
								if (this.GetParent(thisNode) >= 0)
									throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A root node should not have a parent!");
								break;
							}

							var prevNode = thisNode;
							thisNode = this.GetParent(thisNode);
							// A negative parent means no parent, which only a root may have.
							if (thisNode < 0)
								throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-root node should have a parent!");

							if (!this.GetChildren(thisNode)[prevNode])
								throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: A non-root node should be the child of its parent!");
						} while (true);
					}
				}

                this.ValidateRows();

				// No two nodes may share a child, so each node hangs under at most one parent.
				for (var ix = 0; ix < NodeCount; ix++)
				{
					for (var jx = ix + 1; jx < NodeCount; jx++)
					{
						var set1 = this.GetChildren(ix);
						var set2 = this.GetChildren(jx);

						if (set1.Intersects(set2))
							throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: The children of a node intersects with children of another node?");
					}
				}

				this.ValidateLevels();
			}
		}

		private void ValidateLevels()
		{
			for (var i = 0; i < this.NodeCount; i++)
			{
				var parent = this.GetParent(i);
				if (parent < 0)
					continue;

				// A child must sit on a higher level index than its parent, and its height may not
				// exceed the parent's height.
				if (this.LevelIndex(i) <= this.LevelIndex(parent))
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: a parent's level is higher than or equal to the node itself (?!)");

				if (this.GetNodeHeight(i) > this.GetNodeHeight(parent))
					throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: a parent's layout height is lower than the node itself (?!)");
			}
		}

		private void ValidateRows()
		{
			for (var i = 0; i < this.NodeCount; i++)
			{
				// Uses the protected core lookup rather than GetRowsForNode when reading each
				// node's rows.
				var rows = this.GetRowsForNodeCore(i);

				// Go up in tree, verifying that this node's rows are present in the parents' rows.
				var pi = i;
				while (true)
				{
					pi = this.GetParent(pi);
					if (pi < 0)
						break;

					var parentRows = this.GetRowsForNodeCore(pi);
					// AND-ing the parent's rows with the child's rows gives back the child's rows
					// only when every child row is also a parent row.
					if (!IndexSet.And(parentRows, rows).Equals(rows))
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Child node's rows are not present in parent's rows?");

					if (parentRows.Count < rows.Count)
						throw ExceptionHelper.InvalidOperation("Hierarchy is not internally consistent: Parent node has fewer rows than the node itself?");

					// The next pass compares the grandparent against this parent, so each adjacent
					// pair along the chain up to the root is checked.
					rows = parentRows;
				}
			}
		}
	}
}
