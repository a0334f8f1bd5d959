/*
 * Wraps the root forest of a hierarchy whose sub-levels may be loaded piece by piece, and
 * delegates each path operation to that forest starting at depth 0. The root-forest field is
 * readonly. A successful insert or retry mark returns a new PartialHierarchy around the forest
 * that the update produced. When the forest rejects the path, the result is false and null.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	internal class PartialHierarchy {

		private readonly PartialHierarchyForest rootForest;

		public PartialHierarchy(PartialHierarchyForest rootForest) {
			this.rootForest = rootForest;
		}

		/// <summary>
		/// An index path holds one child index per level; for example, [2,0] is the first child of
		/// the third top-level node.
		/// </summary>
		public void BuildPath(int[] indexPath, List<DistinctDataValue> path) {
			this.rootForest.BuildPath(indexPath, 0, path);
		}

		public PartialHierarchyCursor CreateHierarchyCursor(int levelCount) {
			return new PartialHierarchyCursor(levelCount, rootForest);
		}

		public bool TryInsertNodes(PartialHierarchyNodeId nodeId, List<HierarchyNodeInfo> nodes, out PartialHierarchy updatedHierarchy) {
			// The nodes are first wrapped in a forest, so node inserts and error inserts share
			// TryInsert.
			var forest = PartialHierarchyForest.CreateNodes(nodes);
			return TryInsert(nodeId, forest, out updatedHierarchy);
		}

		public bool TryInsertError(PartialHierarchyNodeId nodeId, ViewHandleError error, out PartialHierarchy updatedHierarchy) {
			var forest = PartialHierarchyForest.CreateError(error);
			return TryInsert(nodeId, forest, out updatedHierarchy);
		}

		public bool TryInsert(PartialHierarchyNodeId nodeId, PartialHierarchyForest forest, out PartialHierarchy updatedHierarchy) {
			var indexPath = nodeId.IndexPath;
			PartialHierarchyForest updatedForest;
			if (!rootForest.TryInsert(indexPath, 0, forest, out updatedForest)) {
				updatedHierarchy = null;
				return false;
			}
			updatedHierarchy = new PartialHierarchy(updatedForest);
			return true;
		}

		/// <summary>
		/// Fills path through the forest and returns the forest's answer.
		/// </summary>
		public bool TryBuildPathToMissingSubHierarchy(PartialHierarchyNodeId nodeId, List<object> path) {
			var indexPath = nodeId.IndexPath;
			return this.rootForest.TryBuildPathToMissingSubHierarchy(indexPath, 0, path);
		}

		public bool TryMarkErrorAsRetrying(PartialHierarchyNodeId nodeId, out PartialHierarchy updatedPartialHierarchy) {
			var indexPath = nodeId.IndexPath;
			PartialHierarchyForest updatedForest;
			if (this.rootForest.TryMarkErrorAsRetrying(indexPath, 0, out updatedForest)) {
				updatedPartialHierarchy = new PartialHierarchy(updatedForest);
				return true;
			}
			updatedPartialHierarchy = null;
			return false;
		}

	}
}
