/*
 * Walks a hierarchy one level at a time over a flat row cursor whose rows carry a node index per
 * level, read through indexCursors. A node starts wherever a row's index at the current level
 * differs from the last one seen, and rows repeating that index are skipped. Moving down reuses
 * the current row as the first child row. A row whose parent index has changed ends the child
 * level but stays looked-ahead, so the parent level picks it up without advancing.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Elteno.Dxp.Data.Cursors
{
    // This cursor keeps track of all the separate ExpressionCursors and requires that the level cursors
    // are moved in lockstep with the other cursors. (If you move all the cursors to the next value for level 3 then you must 
    // also move all the other cursors so they are in the same state).
    internal class CxxHierarchyCursor : IHierarchyCursor
    {
        /// <summary>
        /// Holds the last node index returned at each level. A value of -1 means none yet, so the
        /// first row seen at that level always counts as a new node.
        /// </summary>
        private readonly int[] currentNodeIds;
        private readonly DataRowCursor2 rowCursor;
        private readonly ExpressionCursor<int> rowIndexCursor;
        private readonly ExpressionCursor<int>[] indexCursors;
        bool isAtEndOfCursor;
        bool isAtEndOfNodes;
        /// <summary>
        /// True when rowCursor already sits on a row not yet consumed, so MoveNext must not advance
        /// it first.
        /// </summary>
        bool hasLookedAhead;
        /// <summary>
        /// Set at construction and on every level change, so reads are refused until the next
        /// MoveNext positions the cursor.
        /// </summary>
        private bool invalidUntilMoveNext;
        // 0 is the top level
        // level must be < indexCursors.Length
        int level;

        public CxxHierarchyCursor(DataRowCursor2 rowCursor, ExpressionCursor<int> rowIndexCursor, ExpressionCursor<int>[] indexCursors)
        {
            this.rowCursor = rowCursor;
            this.indexCursors = indexCursors;
            this.rowIndexCursor = rowIndexCursor;
            this.level = 0;
            isAtEndOfCursor = false;
            hasLookedAhead = false;
            invalidUntilMoveNext = true;
            isAtEndOfNodes = false;
            currentNodeIds = new int[this.indexCursors.Length];
            for (int i = 0; i < this.indexCursors.Length; i++)
            {
                currentNodeIds[i] = -1;
            }
        }

        public HierarchyNodeId Current => new CxxHierarchyNodeId(rowIndexCursor.CurrentValue, level);
        public int CurrentRowIndex => rowIndexCursor.CurrentValue;
        public HierarchyNodeId ParentNodeId { get => throw new NotSupportedException(); }
        public HierarchyNodeId RootNodeId => new CxxHierarchyNodeId(0, -1);
        public int CurrentNodeIndex => currentNodeIds[level];

        public bool IsSubHierarchyMissing(out Hub.ViewHandleError error, out bool isRetrying)
        {
            error = null;
            isRetrying = false;
            return false;
        }

        public bool IsSubHierarchyMissing()
        {
            return false;
        }

        /// <summary>
        /// The deepest level is indexCursors.Length - 1; for example, with three index cursors,
        /// level 2 is the leaf.
        /// </summary>
        public bool IsLeaf()
        {
            return level == indexCursors.Length - 1;
        }

        public int Level => level;

        public bool IsValid()
        {
            return !invalidUntilMoveNext && !isAtEndOfNodes;
        }

        object IEnumerator.Current => Current;

        public void MoveDown()
        {
            if (!IsValid())
            {
                throw new InvalidOperationException("Attempt to move down in the hierarchy when the iterator is not valid.");
            }
            if (IsLeaf())
            {
                throw new InvalidOperationException("Attempt to move down in the hierarchy from a leaf node.");
            }
            level++;
            invalidUntilMoveNext = true;
            isAtEndOfNodes = false;
            // The current row is also the first row of its child node, so the next MoveNext must
            // examine it instead of advancing.
            hasLookedAhead = true;
        }

        public void MoveUp()
        {
            if (IsAtTopLevel())
            {
                throw new InvalidOperationException("Attempt to move up in the hierarchy when at the top level.");
            }
            // Remove any remaining rows at the current level
            if (!isAtEndOfNodes)
            {
                // Drains the remaining sibling nodes, so the row cursor ends on the first row
                // outside this parent, where the parent level's MoveNext expects it.
                do { } while (MoveNext());
            }
            level--;
            invalidUntilMoveNext = true;
            isAtEndOfNodes = false;
        }

        public void Dispose()
        {
            rowCursor.Dispose();
        }

        /// <summary>
        /// Example at level 1 with currentNodeIds [3, 8]. A row with indexes [3, 8] is skipped, and
        /// [3, 9] returns true with node 9. A row [4, 2] sets level 1 to -1, ends the nodes and
        /// returns false while keeping the row. After MoveUp, the level-0 MoveNext sees 4 != 3
        /// without advancing.
        /// </summary>
        public bool MoveNext()
        {
            if (isAtEndOfNodes)
            {
                throw new InvalidOperationException("Attempt to move when already at the of the nodes");
            }
            invalidUntilMoveNext = false;
            if (!hasLookedAhead)
            {
                if (!rowCursor.MoveNext())
                {
                    isAtEndOfCursor = true;
                }
                hasLookedAhead = true;
            }
            if (isAtEndOfCursor)
            {
                isAtEndOfNodes = true;
                return false;
            }
            while (true)
            {
                var nextNodeIndex = indexCursors[level].CurrentValue;
                if (nextNodeIndex != currentNodeIds[level])
                {
                    if (level == 0)
                    {
                        currentNodeIds[level] = nextNodeIndex;
                        // The row has been consumed as this node's first row, so the next call
                        // advances before testing.
                        hasLookedAhead = false;
                        return true;
                    }
                    // A new index counts as a sibling only if the row still belongs to the parent
                    // node currently selected one level up.
                    if (indexCursors[level - 1].CurrentValue == currentNodeIds[level - 1])
                    {
                        currentNodeIds[level] = nextNodeIndex;
                        hasLookedAhead = false;
                        return true;
                    }
                    currentNodeIds[level] = -1;
                    isAtEndOfNodes = true;
                    return false;
                }
                // The row still belongs to the current node, so advance and test the next one.
                // Running out of rows here returns false without setting isAtEndOfNodes.
                if (!rowCursor.MoveNext())
                {
                    isAtEndOfCursor = true;
                    return false;
                }
            }
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        private bool IsAtTopLevel()
        {
            return level == 0;
        }
    }
}
