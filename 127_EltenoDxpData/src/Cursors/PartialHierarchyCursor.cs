/*
 * Walks a hierarchy level by level. For each depth it keeps the forest being iterated and the
 * index within it, starting with only the root forest at level 0 and every index at -1. MoveNext
 * steps at the current level. MoveDown enters a valid non-leaf node's child forest, and MoveUp
 * returns from it. Current and ParentNodeId turn the indices up to the current level into index
 * paths. MoveNext throws while the current forest is a missing sub-hierarchy, so such a forest
 * must be loaded before it is iterated.
 */
using System;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	internal class PartialHierarchyCursor: IHierarchyCursor {
		private readonly int[] currentIndeces;
		private readonly int levelCount;
		private readonly PartialHierarchyForest[] currentForests;
		private int level;

		public PartialHierarchyCursor(int levelCount, PartialHierarchyForest rootForest) {
			this.level = 0;
			this.levelCount = levelCount;
			// An index of -1 means before the first node, so the first MoveNext lands on index 0.
			this.currentIndeces = new int[levelCount];
			for (int i = 0; i < levelCount; i++) {
				this.currentIndeces[i] = -1;
			}
			this.currentForests = new PartialHierarchyForest[levelCount];
			this.currentForests[0] = rootForest;
		}

		public HierarchyNodeId Current {
			get {
				// One index per level from 0 to the current level; at level 1 with indices [2,0],
				// the path is [2,0].
				int[] indexPath = new int[this.level + 1];
				for (int i = 0; i <= this.level; i++) {
					indexPath[i] = this.currentIndeces[i];
				}
				return new PartialHierarchyNodeId(indexPath);
			}
		}

		public HierarchyNodeId ParentNodeId {
			get { 
				// The same path without the current level; at level 0 it is the empty root path.
				int[] indexPath = new int[this.level];
				for (int i = 0; i < this.level; i++) {
					indexPath[i] = this.currentIndeces[i];
				}
				return new PartialHierarchyNodeId(indexPath);
			}
		}


		public HierarchyNodeId RootNodeId {
			get { return new PartialHierarchyNodeId(new int[0]); }
		}

		public object CurrentKey {
			get {
				return this.CurrentNode.KeyOf;
			}
		}

		public int CurrentNodeIndex {
			get {
				// Always -1 for this cursor.
				return -1;
			}
		}

		public object CurrentValue {
			get {
				return this.CurrentNode.Value;
			}
		}

		public int Level {
			get {
				return this.level;
			}
		}

		object System.Collections.IEnumerator.Current {
			get { return Current; }
		}

		private PartialHierarchyForest CurrentForest {
			get {
				return this.currentForests[this.level];
			}
		}

		private int CurrentIndex {
			get {
				return this.currentIndeces[this.level];
			}
		}

		private PartialHierarchyNode CurrentNode {
			get {
				PartialHierarchyForest currentForest = CurrentForest;
				int index = CurrentIndex;
				// Valid only while the index lies inside the current forest; -1 before the first
				// MoveNext and Count after the last one both throw.
				if (0 <= index && index < currentForest.Count) {
					return currentForest[index];
				}
				throw new InvalidOperationException("Atttemt to get the current node when the index is not valid");
			}
		}

		public bool IsValid() {
			PartialHierarchyForest currentForest = CurrentForest;
			int index = CurrentIndex;
			return 0 <= index && index < currentForest.Count;
		}

		public void Dispose() {
		}

		public bool MoveNext() {
			if (IsSubHierarchyMissing()) {
				throw new InvalidOperationException("Attempt to move to the next node when the current sub hierarchy is partial.");
			}
			PartialHierarchyForest currentForest = CurrentForest;
			int levelCount = currentForest.Count;
			// An index equal to Count means an earlier MoveNext already returned false, so
			// stepping again throws.
			if (this.currentIndeces[this.level] == levelCount) {
				throw new InvalidOperationException("Attempt to move when already at the of the nodes");
			}
			this.currentIndeces[this.level]++;
			// With Count 3, the first three calls land on 0, 1 and 2 and return true; the fourth
			// reaches 3 and returns false.
			return this.currentIndeces[this.level] < levelCount;
		}

		public void Reset() {
			throw new NotSupportedException();
		}

		public bool IsLeaf() {
			// Leaves are the deepest level, levelCount - 1, whatever the forest contains.
			return this.level == this.levelCount - 1;
		}

		/// <summary>
		/// Return true if the current node represents a sub hierarchy that is not fully loaded
		/// </summary>
		public bool IsSubHierarchyMissing() {
			return this.CurrentForest.IsSubHierarchyMissing();
		}

		public bool IsSubHierarchyMissing(out ViewHandleError error, out bool isRetrying) {
			return this.CurrentForest.IsSubHierarchyMissing(out error, out isRetrying);
		}

		public void MoveDown() {
			if (!IsValid()) {
				throw new InvalidOperationException("Attempt to move down in the hierarchy when the iterator is not valid.");
			}
			if (IsLeaf()) {
				throw new InvalidOperationException("Attempt to move down in the hierarchy from a leaf node.");
			}
			// The child forest goes into the next depth, whose index is still -1 from the
			// constructor or MoveUp, so the child iteration starts before the first node.
			this.currentForests[this.level + 1] = this.CurrentNode.ChildForest;
			this.level++;
		}

		public void MoveUp() {
			if (IsAtTopLevel()) {
				throw new InvalidOperationException("Attempt to move up in the hierarchy when at the top level.");
			}
			// Clearing this depth lets a later MoveDown start fresh; the parent's index is kept,
			// so MoveNext continues with the parent's next sibling.
			this.currentForests[this.level] = null;
			this.currentIndeces[this.level] = -1;
			this.level--;
		}

		private bool IsAtTopLevel() {
			return this.level == 0;
		}
	}
}
