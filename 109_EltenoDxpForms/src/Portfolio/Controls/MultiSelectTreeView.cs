/*
 * Implements a tree view that keeps its own multi-node selection list, cancels the native single
 * selection and draws each row itself. Mouse presses, arrow, Home, End and Space keys, and calls
 * from other code all lead into SetSelection and SetLastUserInteractedNode. Those two update the
 * selection list, recolor the affected nodes and invalidate their rows. The last user-interacted
 * node gets the focus rectangle and is the cursor for keyboard moves, while a separate shift
 * anchor fixes one end of Shift ranges. During drag and drop, the current DropLocation either
 * highlights a target node or draws a bar between rows, and an optional IController can rewrite
 * each node's text, color and font just before it is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class MultiSelectTreeView : CorrectlyColoredTreeView
    {
        /// <summary>
        /// Control-wide paint state passed to UpdateNodeColor; DropTarget takes precedence over
        /// focus while a drag is over the control, as GetControlDrawMode decides.
        /// </summary>
        protected enum ControlDrawMode
        {
            Focused,
            NonFocused,
            DropTarget
        }

        /// <summary>
        /// Flags combined by GetNodeDrawMode; one node can be selected, last interacted and the
        /// drop target at the same time, so each value is a separate bit.
        /// </summary>
        [Flags]
        protected enum NodeDrawMode
        {
            Normal = 0x00,
            Selected = 0x01,
            LastUserInteracted = 0x02,
            DropTarget = 0x04
        };

        /// <summary>
        /// Hook called from OnDrawNode for every painted node; the implementation may change the
        /// NodeDisplayOptions in place, and only the values left afterwards are drawn.
        /// </summary>
        internal interface IController
        {
            void ModifyNodeDisplayOptions(System.Windows.Forms.TreeNode node, NodeDisplayOptions displayOptions);
        }

        /// <summary>
        /// Immutable pair of target node and placement used during drag and drop; a null node means
        /// there is no drop target.
        /// </summary>
        internal class DropLocation
        {

            #region Constructors

            #endregion

            public DropLocation(System.Windows.Forms.TreeNode node, DropPlacement placement)
            {
                activeNode = node;
                this.placement = placement;
            }

            /// <summary>
            /// Returns a new instance with a null node and placement On on every read; because
            /// ActiveNode is null, GetNodeDrawMode flags no node and OnDrawNode draws no bar for
            /// it.
            /// </summary>
            public static DropLocation InvalidDropLocation
            {
                get
                {
                    return new DropLocation(null, DropPlacement.On);
                }
            }

            #region Properties

            internal System.Windows.Forms.TreeNode ActiveNode
            {
                get
                {
                    return activeNode;
                }
            }
            internal DropPlacement Placement
            {
                get
                {
                    return placement;
                }
            }

            #endregion

            #region Members
            private readonly System.Windows.Forms.TreeNode activeNode;
            private readonly DropPlacement placement;

            #endregion
        }

        /// <summary>
        /// Mutable holder filled with the node's own text, effective color and font, then handed to
        /// the controller so it can override any of them before drawing.
        /// </summary>
        internal class NodeDisplayOptions
        {
            public NodeDisplayOptions(string text, Color textColor, Font font)
            {
                Text = text;
                Font = font;
                TextColor = textColor;
            }

            #region Properties

            public Font Font
            {
                get; 
                set;
            }
            public string Text
            {
                get; 
                set;
            }
            public Color TextColor
            {
                get; 
                set;
            }

            #endregion
        }

        #region Events

        /// <summary>
        /// Happens when the internal selection changes.
        /// </summary>
        public event EventHandler<EventArgs> SelectionChanged;
        /// <summary>
        /// Raised after every repaint request made through InvalidateControl, including the
        /// per-node requests from InvalidateNode.
        /// </summary>
        public event EventHandler InvalidateCalled;

        #endregion

        #region Constructors

        public MultiSelectTreeView()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts from the normalized selection, so no selected node lies below another, and
        /// returns a single node unchanged. Otherwise each round collects the parents of the
        /// current candidates and returns the first parent that IsAncestorOf every selected node,
        /// then climbs one level. Example: with A/B/x and A/C/y selected, round one tests B and C,
        /// both fail, and round two tests A, which contains both. If the parents run out, as with
        /// an empty selection or nodes under different top-level nodes, it falls back to the first
        /// top-level node.
        /// </summary>
        public System.Windows.Forms.TreeNode SelectedNodeOrDeepestCommonAncestor
        {
            get
            {
                Set<System.Windows.Forms.TreeNode> selectedNodesSet = new Set<System.Windows.Forms.TreeNode>(NormalizedSelectedNodes);
                Set<System.Windows.Forms.TreeNode> possibleAncestors = new Set<System.Windows.Forms.TreeNode>(selectedNodesSet);
                System.Windows.Forms.TreeNode deepestAncestor = null;

                if (selectedNodesSet.Count == 1)
                {
                    deepestAncestor = new List<System.Windows.Forms.TreeNode>(selectedNodesSet).ToArray()[0];
                }
                while (deepestAncestor == null)
                {
                    Set<System.Windows.Forms.TreeNode> allParentsSet = new Set<System.Windows.Forms.TreeNode>();
                    foreach (System.Windows.Forms.TreeNode node in possibleAncestors)
                    {
                        if (node.Parent != null)
                        {
                            allParentsSet.Add(node.Parent);
                        }
                    }
                    foreach (System.Windows.Forms.TreeNode possibleAncestor in allParentsSet)
                    {
                        bool foundAll = true;
                        foreach (System.Windows.Forms.TreeNode selectedNode in selectedNodesSet)
                        {
                            if (IsAncestorOf(possibleAncestor, selectedNode) == false)
                            {
                                foundAll = false;
                                break;
                            }
                        }
                        if (foundAll)
                        {
                            deepestAncestor = possibleAncestor;
                            break;
                        }
                    }
                    if (deepestAncestor == null)
                    {
                        possibleAncestors.Clear();
                        possibleAncestors.AddRange(allParentsSet);
                    }
                    // Stops when a match is found or when no candidate has a parent left, which
                    // happens once the climb passes the top-level nodes.
                    if (deepestAncestor != null || possibleAncestors.Count == 0)
                    {
                        break;
                    }
                }
                if (deepestAncestor == null)
                {
                    // Fallback for an empty selection or a selection spanning several top-level
                    // nodes; the result stays null only when no top-level node has a null or
                    // self-referencing Parent, such as in an empty tree.
                    foreach (System.Windows.Forms.TreeNode node in Nodes)
                    {
                        if (node.Parent == null || node.Parent == node) //Special case when root nodes are user created.
                        {
                            deepestAncestor = node;
                            break;
                        }
                    }
                }

                return deepestAncestor;
            }
        }
        /// <summary>
        /// Removes every selected node that lies below another selected node and keeps the order of
        /// the selection list. Example: with A, A/B and C selected, all descendants of the three go
        /// into the ignore set, B is among them, and the result is A, C. With fewer than two
        /// selected nodes, a plain copy is returned.
        /// </summary>
        public ICollection<System.Windows.Forms.TreeNode> NormalizedSelectedNodes { get
        {
            var sortedList = new List<System.Windows.Forms.TreeNode>(selectedNodes);
            if (sortedList.Count < 2) return sortedList;

            // Reference equality keeps the lookup on node identity.
            var ignore = new Set<System.Windows.Forms.TreeNode>(ReferenceEqualityComparer<System.Windows.Forms.TreeNode>.Default);
            foreach (var item in selectedNodes)
            {
                AddChildren(ignore, item);
            }
    
            if (ignore.Count > 0)
            {
                sortedList.RemoveAll((list) =>
                {
                    return ignore.Contains(list);
                });
            }

            return sortedList;
        }}
        /// <summary>
        /// Walks depth first over FirstNode and NextNode and adds every descendant of node, but not
        /// node itself; the recursion goes as deep as the subtree.
        /// </summary>
        private static void AddChildren(Set<System.Windows.Forms.TreeNode> set, System.Windows.Forms.TreeNode node)
        {
            var current = node.FirstNode;
            while (current != null)
            {
                set.Add(current);
                if (current.FirstNode != null)
                {
                    AddChildren(set, current);
                }
                current = current.NextNode;
            }
        }

        /// <summary>
        /// Read-only view of the selection list, which AddNodesToSelection keeps in top-to-bottom
        /// tree order; callers cannot change the selection through it.
        /// </summary>
        public ICollection<System.Windows.Forms.TreeNode> SelectedNodes
        {
            get
            {
                return selectedNodes.AsReadOnly();
            }
        }

        /// <summary>
        /// Each selected node plus every node below it, with repeats from overlapping selections
        /// collapsed; the order comes from the final Set's enumeration, not from the tree.
        /// </summary>
        public ICollection<System.Windows.Forms.TreeNode> SelectedNodesWithDescendants
        {
            get
            {
                return CreateListWithAllDescendants(SelectedNodes);
            }
        }

        /// <summary>
        /// Optional; while it is null, ModifyNodeDisplayOptions does nothing and nodes draw with
        /// their own text, color and font.
        /// </summary>
        internal IController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                controller = value;
            }
        }

        /// <summary>
        /// Setting recolors both the old and the new target node, because the DropTarget flag
        /// depends on this property; their rows are invalidated only when the node or the placement
        /// actually changed. The setter reads the current value first, so assign
        /// InvalidDropLocation rather than null to clear the target.
        /// </summary>
        internal DropLocation CurrentDropLocation
        {
            get
            {
                return currentDropLocation;
            }
            set
            {
                System.Windows.Forms.TreeNode previousDropTargetNode = CurrentDropLocation.ActiveNode;
                DropPlacement previousPlacement = CurrentDropLocation.Placement;

                // Stored before recoloring so GetNodeDrawMode already sees the new target: the old
                // node loses its drop-target colors and the new one gains them.
                currentDropLocation = value;

                System.Windows.Forms.TreeNode newDropTargetNode = CurrentDropLocation.ActiveNode;
                DropPlacement newPlacement = CurrentDropLocation.Placement;

                if (previousDropTargetNode != null)
                {
                    UpdateNodeColor(previousDropTargetNode, GetControlDrawMode(ControlHasFocus));
                    if (previousDropTargetNode != newDropTargetNode || previousPlacement != newPlacement)
                    {
                        InvalidateDropTargetNode(previousDropTargetNode);
                    }
                }

                if (newDropTargetNode != null)
                {
                    UpdateNodeColor(newDropTargetNode, GetControlDrawMode(ControlHasFocus));
                    if (previousDropTargetNode != newDropTargetNode || previousPlacement != newPlacement)
                    {
                        InvalidateDropTargetNode(newDropTargetNode);
                    }
                }
            }
        }

        /// <summary>
        /// Same value as SelectedNodeOrDeepestCommonAncestor, recomputed on every read.
        /// </summary>
        protected internal System.Windows.Forms.TreeNode DeepestCommonAncestorNode
        {
            get
            {
                return SelectedNodeOrDeepestCommonAncestor;
            }
        }

        /// <summary>
        /// The node that carries the focus rectangle and is the starting point for arrow keys; it
        /// changes only through SetLastUserInteractedNode.
        /// </summary>
        protected internal System.Windows.Forms.TreeNode LastUserInteractedNode
        {
            get
            {
                return lastUserInteractedNode;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Null entries and already selected nodes are skipped, and each new node is recolored as
        /// it is added. SelectionChanged is raised once for the whole batch, and only if at least
        /// one node was new.
        /// </summary>
        public void AddNodesToSelection(IEnumerable<System.Windows.Forms.TreeNode> nodesToSelect)
        {
            bool changed = false;
            foreach (System.Windows.Forms.TreeNode node in nodesToSelect)
            {
                if (node != null)
                {
                    changed |= AddNodeToSelection(node, false);
                }
            }

            if (changed == true)
            {
                // CompareNodeOrder returns a positive value when its first node comes earlier, so
                // the arguments are swapped to sort top to bottom. Example: for siblings at index
                // 0 and 1, CompareNodeOrder(n2, n1) is 0.CompareTo(1) = -1, which places index 0
                // first; a parent sorts before its children.
                selectedNodes.Sort((n1, n2) =>
                {
                    return CompareNodeOrder(n2, n1);
                });
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Nodes are recolored with selected passed as false because they are still in the list at
        /// this point, and IsSelected would report them as selected. No SelectionChanged is raised
        /// here; SetSelection decides on the event.
        /// </summary>
        public void ClearCurrentSelection()
        {
            foreach (var node in SelectedNodes)
            {
                UpdateNodeColor(node, false, ControlHasFocus);
            }
            selectedNodes.Clear();
        }

        /// <summary>
        /// Returns a copy of the selection without a node whose Parent is null. If several such
        /// nodes are selected, only the last one in selection order is removed; if there is none,
        /// Remove(null) leaves the copy unchanged.
        /// </summary>
        public ICollection<System.Windows.Forms.TreeNode> GetSelectedListsExcludingPortfolioRoot()
        {
            List<System.Windows.Forms.TreeNode> nonRootLists = new List<System.Windows.Forms.TreeNode>(SelectedNodes);

            System.Windows.Forms.TreeNode root = null;
            //Find the (hopefully only 1) root item
            foreach (System.Windows.Forms.TreeNode node in nonRootLists)
            {
                if (node.Parent == null)
                {
                    root = node;
                }
            }
            nonRootLists.Remove(root);

            return nonRootLists;
        }

        /// <summary>
        /// Replaces the selection. Because the old selection is cleared first, SelectionChanged
        /// fires whenever nodes holds a non-null node, even if it matches the previous selection.
        /// An empty collection fires the event only if something had been selected, and a
        /// collection of only nulls clears the selection without firing it.
        /// </summary>
        public void SetSelection(ICollection<System.Windows.Forms.TreeNode> nodes)
        {
            int numberOfNodesSelectedBefore = SelectedNodes.Count;
            ClearCurrentSelection();
            if (nodes.Count > 0)
            {
                AddNodesToSelection(nodes);
            }
            else if (numberOfNodesSelectedBefore != 0)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Lifts the deeper node to the level of the other one, climbs both in step until they
        /// share a parent, and compares the indexes of those two siblings in reverse. Example: for
        /// A/B with B at index 0 and A/C/y with C at index 1, y is lifted to C, both have parent A,
        /// and 1.CompareTo(0) gives 1, meaning the first node comes earlier. When one node is an
        /// ancestor of the other, the indexes tie and the level comparison makes the shallower node
        /// count as earlier; top-level nodes share a null parent.
        /// </summary>
        internal static int CompareNodeOrder(System.Windows.Forms.TreeNode node1, System.Windows.Forms.TreeNode node2)
        {
            int result = 0;
            System.Windows.Forms.TreeNode ancestor1 = node1;
            System.Windows.Forms.TreeNode ancestor2 = node2;
            if (ancestor1 != ancestor2)
            {
                while (ancestor1.Level > ancestor2.Level)
                {
                    ancestor1 = ancestor1.Parent;
                }
                while (ancestor2.Level > ancestor1.Level)
                {
                    ancestor2 = ancestor2.Parent;
                }
                while (ancestor1.Parent != ancestor2.Parent)
                {
                    ancestor1 = ancestor1.Parent;
                    ancestor2 = ancestor2.Parent;
                }
                result = ancestor2.Index.CompareTo(ancestor1.Index);
                if (result == 0)
                {
                    result = node2.Level.CompareTo(node1.Level);
                }
            }

            return result;
        }

        /// <summary>
        /// Single-select entry point; the selection is set first, so the recolor inside
        /// SetLastUserInteractedNode already sees node as selected.
        /// </summary>
        internal void SetSelectionAndLastUserInteracted(System.Windows.Forms.TreeNode node, bool updateShiftAnchor)
        {
            SetSelection(new[] { node });

            SelectedNode = node; //Required to not miss keyDown events.
            SetLastUserInteractedNode(node, updateShiftAnchor);
        }

        /// <summary>
        /// Passing the current node again only refreshes the shift anchor when asked, which avoids
        /// a repaint. Otherwise the previous node is recolored and invalidated so its focus
        /// rectangle disappears, and the new node is recolored, scrolled into view and invalidated.
        /// Passing null clears the focus node. The anchor follows the new node unless
        /// updateShiftAnchor is false, which is how Shift ranges keep their start.
        /// </summary>
        protected internal void SetLastUserInteractedNode(System.Windows.Forms.TreeNode treeNode, bool updateShiftAnchor)
        {
            if (LastUserInteractedNode == treeNode)
            {
                if (updateShiftAnchor)
                {
                    ShiftAnchorNode = LastUserInteractedNode;
                }
                return;
            }

            System.Windows.Forms.TreeNode previousNode = lastUserInteractedNode;
            lastUserInteractedNode = treeNode;

            if (previousNode != null)
            {
                UpdateNodeColor(previousNode, GetControlDrawMode(ControlHasFocus));
                InvalidateNode(previousNode);
            }

            if (LastUserInteractedNode != null)
            {
                UpdateNodeColor(LastUserInteractedNode, GetControlDrawMode(ControlHasFocus));
                LastUserInteractedNode.EnsureVisible();
                InvalidateNode(LastUserInteractedNode);
            }

            if (updateShiftAnchor)
            {
                ShiftAnchorNode = LastUserInteractedNode;
            }
        }

        /// <summary>
        /// Returns true when parent equals node, otherwise compares parent with each Parent up the
        /// chain. A null parent therefore matches any node in the tree, because the walk reaches a
        /// top-level node whose Parent is null.
        /// </summary>
        protected static bool IsAncestorOf(System.Windows.Forms.TreeNode parent, System.Windows.Forms.TreeNode node)
        {
            bool result = parent == node;
            if (result == false)
            {
                System.Windows.Forms.TreeNode currentNode = node;
                while (currentNode != null)
                {
                    if (parent == currentNode.Parent)
                    {
                        result = true;
                        break;
                    }
                    currentNode = currentNode.Parent;
                }
            }
            return result;
        }

        /// <summary>
        /// A drag over the control overrides focus, so every recolor during a drag uses the
        /// drop-target palette.
        /// </summary>
        protected ControlDrawMode GetControlDrawMode(bool controlHasFocus)
        {
            if (isDropTarget)
            {
                return ControlDrawMode.DropTarget;
            }

            return (controlHasFocus ? ControlDrawMode.Focused : ControlDrawMode.NonFocused);
        }

        /// <summary>
        /// Only an On placement flags the node as the drop target; Before and After are shown as
        /// bars in OnDrawNode, not as node colors.
        /// </summary>
        protected NodeDrawMode GetNodeDrawMode(System.Windows.Forms.TreeNode node, bool selected)
        {
            NodeDrawMode drawMode = NodeDrawMode.Normal;
            if (node == CurrentDropLocation.ActiveNode && CurrentDropLocation.Placement == DropPlacement.On)
            {
                drawMode |= NodeDrawMode.DropTarget;
            }
            if (node == LastUserInteractedNode)
            {
                drawMode |= NodeDrawMode.LastUserInteracted;
            }
            if (selected)
            {
                drawMode |= NodeDrawMode.Selected;
            }

            return drawMode;
        }

        /// <summary>
        /// Every native selection attempt that reaches this handler is cancelled, so selection
        /// lives in selectedNodes instead. A mouse press still moves the focus rectangle, and
        /// holding Shift keeps the anchor so a following range starts from the earlier node.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (e.Action == TreeViewAction.ByMouse)
            {
                SetLastUserInteractedNodeAndShiftAnchorFromModifiers(e.Node, Control.ModifierKeys);
            }
            e.Cancel = true;
            base.OnBeforeSelect(e);
        }

        /// <summary>
        /// Dropping or leaving ends the drop-target palette and entering starts it;
        /// ControlIsDropTarget recolors all reachable rows each time.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            ControlIsDropTarget = false;
            base.OnDragDrop(drgevent);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            ControlIsDropTarget = true;
            base.OnDragEnter(drgevent);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            ControlIsDropTarget = false;
            base.OnDragLeave(e);
        }

        /// <summary>
        /// DrawDefault is cleared after the base call so the control paints the row itself. The
        /// text is drawn first, then the focus rectangle, then any drop bar, so both overlays sit
        /// on top of the text.
        /// </summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            base.OnDrawNode(e);

            e.DrawDefault = false;
            System.Windows.Forms.TreeNode node = e.Node;
            if (!node.IsVisible)
            {
                return;
            }
            // The node's own font and color come first; an unset NodeFont or an empty ForeColor
            // falls back to the control's value before the controller may change it.
            Font font = node.NodeFont ?? this.Font;

            bool isLastUserInteractedNode = (LastUserInteractedNode == node);
            Color textcolor = node.ForeColor;
            if (textcolor.IsEmpty)
            {
                textcolor = ForeColor;
            }
            NodeDisplayOptions displayOptions = new NodeDisplayOptions(node.Text, textcolor, font);
            ModifyNodeDisplayOptions(node, displayOptions);

            string text = displayOptions.Text;
            font = displayOptions.Font;
            textcolor = displayOptions.TextColor;

            // bounds spans the full client width from x = 0, so the focus rectangle and the drop
            // bar cover the whole row rather than only the label.
            Rectangle bounds = e.Bounds;
            bounds.X = 0;
            bounds.Width = this.ClientSize.Width;

            // While the label is being edited, the edit box shows the text, so only the overlays
            // are drawn.
            if (node.IsEditing == false)
            {
                using (SolidBrush brush = new SolidBrush(textcolor))
                {
                    // The text starts 3 pixels right of the node's bounds and is measured with the
                    // same StringFormat used for drawing, so the measured width fits the drawn
                    // string.
                    Rectangle textBounds = e.Bounds;
                    textBounds.X += 3;
                    textBounds.Width = (int)Math.Ceiling(e.Graphics.MeasureString(text, font, textBounds.Location, stringFormat).Width);

                    e.Graphics.DrawString(text, font, brush, textBounds, stringFormat);
                }
            }

            if (isLastUserInteractedNode)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
            }

            System.Windows.Forms.TreeNode dropNode = CurrentDropLocation.ActiveNode;
            DropPlacement dropPlacement = CurrentDropLocation.Placement;
            // Before draws the bar at the top of the target row. After draws it at the top of the
            // following row, when painting the node whose PrevVisibleNode is the target. If the
            // target is the last visible row, there is no following row, so the bar goes 2 pixels
            // above the target's bottom edge.
            if (dropNode != null && dropPlacement != DropPlacement.On)
            {
                int drawPosition = bounds.Top;
                bool drawDropBar = false;
                if (dropNode == node)
                {
                    if (dropPlacement == DropPlacement.Before)
                        drawDropBar = true;
                    else if (node.NextVisibleNode == null)
                    {
                        drawDropBar = true;
                        drawPosition = bounds.Bottom - 2;
                    }
                }
                else
                {
                    if (dropPlacement == DropPlacement.After)
                    {
                        System.Windows.Forms.TreeNode previousNode = node.PrevVisibleNode;
                        if (dropNode == previousNode)
                        {
                            drawDropBar = true;
                        }
                    }

                }
                if (drawDropBar)
                {
                    using (Pen pen = new Pen(SystemColors.HotTrack, 2))
                    {
                        e.Graphics.DrawLine(pen, bounds.Left, drawPosition, bounds.Right, drawPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Recolors every node reachable from the first top-level node, then repaints the row with
        /// the focus rectangle. Focused and NonFocused share one palette in UpdateNodeColor, so
        /// outside a drag this recolor gives an up-to-date node the same colors again.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            UpdateColorForAllVisibleNodes(GetControlDrawMode(true));
            if (LastUserInteractedNode != null)
            {
                InvalidateNode(LastUserInteractedNode);
            }
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            UpdateColorForAllVisibleNodes(GetControlDrawMode(false));
            if (LastUserInteractedNode != null)
            {
                InvalidateNode(LastUserInteractedNode);
            }
            base.OnLeave(e);
        }

        /// <summary>
        /// The delegate is copied to a local first so a handler removed between the null check and
        /// the call cannot lead to a call on null.
        /// </summary>
        protected void OnSelectionChanged()
        {
            var selectionChanged = SelectionChanged;
            if (selectionChanged != null)
            {
                selectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Repaints the node and the rows above and below it, because a drop bar sits on a row boundary.
        /// </summary>
        private void InvalidateDropTargetNode(System.Windows.Forms.TreeNode node)
        {
            InvalidateNode(node);
            System.Windows.Forms.TreeNode previousNode = node.PrevVisibleNode;
            if (previousNode != null)
            {
                InvalidateNode(previousNode);
            }
            System.Windows.Forms.TreeNode nextNode = node.NextVisibleNode;
            if (nextNode != null)
            {
                InvalidateNode(nextNode);
            }
        }

        private void InvokeInvalidateCalled()
        {
            var invalidateCalled = InvalidateCalled;
            if (invalidateCalled != null)
            {
                invalidateCalled(this, EventArgs.Empty);
            }
        }

        private void ModifyNodeDisplayOptions(System.Windows.Forms.TreeNode node, NodeDisplayOptions displayOptions)
        {
            if (Controller != null)
            {
                Controller.ModifyNodeDisplayOptions(node, displayOptions);
            }
        }

        /// <summary>
        /// Holding Shift keeps the existing anchor; any other press makes the pressed node the new
        /// anchor.
        /// </summary>
        private void SetLastUserInteractedNodeAndShiftAnchorFromModifiers(System.Windows.Forms.TreeNode node, Keys modifierKeys)
        {
            bool changeShiftAnchor = !IsShiftKeyPressed(modifierKeys);
            SetLastUserInteractedNode(node, changeShiftAnchor);
        }

        /// <summary>
        /// Recolors every node from the first top-level node to the last one reachable through
        /// NextVisibleNode; nodes inside collapsed parents are not reached.
        /// </summary>
        private void UpdateColorForAllVisibleNodes(ControlDrawMode controlDrawMode)
        {
            foreach (System.Windows.Forms.TreeNode node in GetVisibleNodesBetween(GetFirstVisibleNode(), GetLastVisibleNode()))
            {
                UpdateNodeColor(node, controlDrawMode);
            }
        }

        /// <summary>
        /// Starts from the control's BackColor and ForeColor. During a drag, the On target gets the
        /// highlight pair, and selected nodes get a muted pair based on
        /// GlobalColors.DefaultTextColor so the target stands out. Outside a drag, selected nodes
        /// get the highlight pair. The LastUserInteracted flag does not affect color, because its
        /// focus rectangle comes from OnDrawNode; the chosen colors go to SetNodeColors.
        /// </summary>
        private void UpdateNodeColor(System.Windows.Forms.TreeNode node, ControlDrawMode controlDrawMode, NodeDrawMode nodeDrawMode)
        {
            Color backgroundcolor = BackColor;
            Color textcolor = ForeColor;

            bool nodeIsSelected = (nodeDrawMode & NodeDrawMode.Selected) != 0;

            if (controlDrawMode == ControlDrawMode.DropTarget)
            {
                if ((nodeDrawMode & NodeDrawMode.DropTarget) != 0)
                {
                    textcolor = Color.White;
                    backgroundcolor = Color.FromArgb(80, 148, 210);
                }
                else if (nodeIsSelected)
                {
                    textcolor = GlobalColors.DefaultTextColor.ToColor();
                    backgroundcolor = Color.FromArgb(223, 223, 223);
                }
            }
            else if (nodeIsSelected)
            {
                textcolor = Color.White;
                backgroundcolor = Color.FromArgb(80, 148, 210);
            }
            SetNodeColors(node, backgroundcolor, textcolor);
        }

        /// <summary>
        /// Takes the selected state as a parameter; ClearCurrentSelection needs this because its
        /// nodes are still in the list when they are recolored.
        /// </summary>
        private void UpdateNodeColor(System.Windows.Forms.TreeNode node, bool selected, bool controlHasFocus)
        {
            NodeDrawMode nodeDrawMode = GetNodeDrawMode(node, selected);
            ControlDrawMode controlDrawMode = GetControlDrawMode(controlHasFocus);
            UpdateNodeColor(node, controlDrawMode, nodeDrawMode);
        }

        /// <summary>
        /// Reads the selected state from the list, for recolors where the selection itself does not
        /// change.
        /// </summary>
        private void UpdateNodeColor(System.Windows.Forms.TreeNode node, ControlDrawMode controlDrawMode)
        {
            NodeDrawMode nodeDrawMode = GetNodeDrawMode(node, IsSelected(node));
            UpdateNodeColor(node, controlDrawMode, nodeDrawMode);
        }

        #endregion

        #region Keyboard navigation

        /// <summary>
        /// The first top-level node, whatever the scroll position; null for an empty tree. Home
        /// jumps here.
        /// </summary>
        internal System.Windows.Forms.TreeNode GetFirstVisibleNode()
        {
            if (Nodes.Count == 0)
            {
                return null;
            }
            return Nodes[0];
        }

        /// <summary>
        /// Follows NextVisibleNode to the end, so the cost grows with the number of expanded rows;
        /// End jumps here.
        /// </summary>
        internal System.Windows.Forms.TreeNode GetLastVisibleNode()
        {
            System.Windows.Forms.TreeNode node = GetFirstVisibleNode();
            if (node == null)
            {
                return null;
            }
            while (node.NextVisibleNode != null)
            {
                node = node.NextVisibleNode;
            }
            return node;
        }

        /// <summary>
        /// With no focus node, both Down and Up start at the first node. At either end the focus
        /// node itself is returned, so the key keeps the current position.
        /// </summary>
        protected System.Windows.Forms.TreeNode GetNextVisibleNode()
        {
            if (LastUserInteractedNode == null)
            {
                return GetFirstVisibleNode();
            }
            return LastUserInteractedNode.NextVisibleNode ?? LastUserInteractedNode;
        }

        protected System.Windows.Forms.TreeNode GetPreviousVisibleNode()
        {
            if (LastUserInteractedNode == null)
            {
                return GetFirstVisibleNode();
            }
            return LastUserInteractedNode.PrevVisibleNode ?? LastUserInteractedNode;
        }

        /// <summary>
        /// Reads the live modifier state from Control.ModifierKeys rather than e.Modifiers, and
        /// still calls the base handler afterwards.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Keys key = e.KeyCode;
            SelectNodeFromKeys(key, Control.ModifierKeys);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// With Ctrl held and Shift not held, KeyShouldBeHandledDefault lets only its listed
        /// navigation keys through. Next and Prior pass that check but have no case here, so page
        /// keys change nothing in this method.
        /// </summary>
        protected void SelectNodeFromKeys(Keys key, Keys modifiers)
        {
            if (KeyShouldBeHandledDefault(key, modifiers))
            {
                return;
            }

            switch (key)
            {
                case Keys.Down:
                    HandleDownKeyPressed(modifiers);
                    break;
                case Keys.Up:
                    HandleUpKeyPressed(modifiers);
                    break;
                case Keys.Right:
                    HandleRightKeyPressed(modifiers);
                    break;
                case Keys.Left:
                    HandleLeftKeyPressed(modifiers);
                    break;
                case Keys.Home:
                    HandleHomeKeyPressed(modifiers);
                    break;
                case Keys.End:
                    HandleEndKeyPressed(modifiers);
                    break;
                case Keys.Space:
                    HandleSpaceKeyPressed(modifiers);
                    break;
            }
        }

        /// <summary>
        /// Space acts as a press on the focus node with single-select allowed, so plain Space
        /// selects only that node and Ctrl+Space toggles it.
        /// </summary>
        private void HandleSpaceKeyPressed(Keys modifiers)
        {
            if (LastUserInteractedNode != null)
            {
                HandleSingleLeftClick(LastUserInteractedNode, modifiers, true);
            }
        }

        /// <summary>
        /// Down, Up, Home and End share one pattern: pick the target, build the new set with
        /// GetNextNodes, and keep the anchor while Shift is held. Example: with the anchor on row 2
        /// and focus on row 3, Shift+Down selects rows 2 to 4 and moves focus to row 4.
        /// </summary>
        private void HandleDownKeyPressed(Keys modifiers)
        {
            System.Windows.Forms.TreeNode nextNode = GetNextVisibleNode();
            bool updateShiftAnchor = !IsShiftKeyPressed(modifiers);
            EnsureNodesSelectedAndFocus(GetNextNodes(nextNode, modifiers), nextNode, updateShiftAnchor);
        }

        private void HandleEndKeyPressed(Keys modifiers)
        {
            System.Windows.Forms.TreeNode nextNode = GetLastVisibleNode();
            bool updateShiftAnchor = !IsShiftKeyPressed(modifiers);
            EnsureNodesSelectedAndFocus(GetNextNodes(nextNode, modifiers), nextNode, updateShiftAnchor);
        }

        private void HandleHomeKeyPressed(Keys modifiers)
        {
            System.Windows.Forms.TreeNode nextNode = GetFirstVisibleNode();
            bool updateShiftAnchor = !IsShiftKeyPressed(modifiers);
            EnsureNodesSelectedAndFocus(GetNextNodes(nextNode, modifiers), nextNode, updateShiftAnchor);
        }

        /// <summary>
        /// Left collapses an expanded focus node. Otherwise it moves focus and a single selection
        /// to the parent, unless Shift or Ctrl is held.
        /// </summary>
        private void HandleLeftKeyPressed(Keys modifiers)
        {
            if (LastUserInteractedNode != null && LastUserInteractedNode.IsExpanded)
            {
                LastUserInteractedNode.Collapse();
                LastUserInteractedNode.EnsureVisible();
                return;
            }

            if (LastUserInteractedNode != null)
            {
                System.Windows.Forms.TreeNode parent = LastUserInteractedNode.Parent;
                if (parent != null && !IsShiftKeyPressed(modifiers) && !IsControlKeyPressed(modifiers))
                {
                    EnsureNodesSelectedAndFocus(new[] { parent }, parent, true);
                }
            }
        }

        /// <summary>
        /// Right expands a collapsed focus node. Only when the node is already expanded and has at
        /// least one child does it move focus and a single selection to the first child, and not
        /// while Shift or Ctrl is held.
        /// </summary>
        private void HandleRightKeyPressed(Keys modifiers)
        {
            if (LastUserInteractedNode != null && !LastUserInteractedNode.IsExpanded)
            {
                LastUserInteractedNode.Expand();
                LastUserInteractedNode.EnsureVisible();
                return;
            }

            if (LastUserInteractedNode != null && LastUserInteractedNode.Nodes.Count > 0)
            {
                System.Windows.Forms.TreeNode firstChild = LastUserInteractedNode.Nodes[0];
                if (firstChild != null && !IsShiftKeyPressed(modifiers) && !IsControlKeyPressed(modifiers))
                {
                    EnsureNodesSelectedAndFocus(new[] { firstChild }, firstChild, true);
                }
            }
        }

        private void HandleUpKeyPressed(Keys modifiers)
        {
            System.Windows.Forms.TreeNode nextNode = GetPreviousVisibleNode();
            bool updateShiftAnchor = !IsShiftKeyPressed(modifiers);
            EnsureNodesSelectedAndFocus(GetNextNodes(nextNode, modifiers), nextNode, updateShiftAnchor);
        }

        /// <summary>
        /// Shift adds the visible range from the shift anchor to the target, Ctrl keeps the whole
        /// current selection, and with neither the result is the target alone. With only Ctrl held
        /// the target is not added, so Ctrl+Down moves the focus rectangle without changing which
        /// nodes are selected. With a null anchor the range is empty.
        /// </summary>
        private ICollection<System.Windows.Forms.TreeNode> GetNextNodes(System.Windows.Forms.TreeNode nextNode, Keys modifiers)
        {
            Set<System.Windows.Forms.TreeNode> rangeNodes = new Set<System.Windows.Forms.TreeNode>();
            bool shiftKeyIsPressed = IsShiftKeyPressed(modifiers);
            if (shiftKeyIsPressed)
            {
                rangeNodes.AddRange(GetVisibleNodesBetween(ShiftAnchorNode, nextNode));
            }

            Set<System.Windows.Forms.TreeNode> keptNodes = new Set<System.Windows.Forms.TreeNode>();
            bool controlKeyIsPressed = IsControlKeyPressed(modifiers);
            if (controlKeyIsPressed)
            {
                keptNodes.AddRange(new Set<System.Windows.Forms.TreeNode>(SelectedNodes));
            }

            Set<System.Windows.Forms.TreeNode> result = new Set<System.Windows.Forms.TreeNode>();
            result.AddRange(rangeNodes);
            result.AddRange(keptNodes);
            if (!shiftKeyIsPressed && !controlKeyIsPressed)
            {
                result.Add(nextNode);
            }

            return result;
        }

        /// <summary>
        /// The selection is set before the focus move so the recolor of the focus node reflects its
        /// final selected state.
        /// </summary>
        private void EnsureNodesSelectedAndFocus(ICollection<System.Windows.Forms.TreeNode> nodes, System.Windows.Forms.TreeNode nextAnchor, bool updateShiftAnchor)
        {
            SetSelection(nodes);
            SetLastUserInteractedNode(nextAnchor, updateShiftAnchor);
        }

        #endregion

        #region Members

        /// <summary>
        /// The selection, kept in tree order; only AddNodesToSelection, AddNodeToSelection and
        /// ClearCurrentSelection modify it.
        /// </summary>
        private readonly List<System.Windows.Forms.TreeNode> selectedNodes = new List<System.Windows.Forms.TreeNode>();
        /// <summary>
        /// Cloned from GenericTypographic so the shared instance stays unchanged; centered line
        /// alignment puts the text in the vertical middle of the row.
        /// </summary>
        private readonly StringFormat stringFormat = GetDefaultStringFormat();
        [NonSerialized]
        private System.Windows.Forms.TreeNode lastUserInteractedNode;
        private IController controller;
        /// <summary>
        /// Starts as InvalidDropLocation rather than null, because the CurrentDropLocation setter
        /// and the paint code read its members directly.
        /// </summary>
        private DropLocation currentDropLocation = DropLocation.InvalidDropLocation;
        private bool isDropTarget;
        /// <summary>
        /// Fixed end of Shift ranges; while it is null, Shift ranges come out empty.
        /// </summary>
        private System.Windows.Forms.TreeNode shiftAnchorNode;

        private static StringFormat GetDefaultStringFormat()
        {
            StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;
            return stringFormat;
        }

        #endregion

        #region OBJECT-MODEL

        /// <summary>
        /// Null entries are kept out of the roots, so no walk starts from null. Each root is placed
        /// in the already-added set, so a selected node below another selected node is not listed
        /// twice, although its own children can be visited twice. The final pass through a Set
        /// collapses such repeats.
        /// </summary>
        private static List<System.Windows.Forms.TreeNode> CreateListWithAllDescendants(IEnumerable<System.Windows.Forms.TreeNode> treeNodes)
        {
            List<System.Windows.Forms.TreeNode> nodes = new List<System.Windows.Forms.TreeNode>(treeNodes);
            List<System.Windows.Forms.TreeNode> roots = new List<System.Windows.Forms.TreeNode>(treeNodes);
            roots.RemoveAll((node) =>
                                {
                                    return node == null;
                                });//A hack in case userdefined nodes are null.
            Set<System.Windows.Forms.TreeNode> alredyAdded = new Set<System.Windows.Forms.TreeNode>(roots);

            foreach (System.Windows.Forms.TreeNode item in roots)
			{	
                AddNodeAndChildren(item, alredyAdded, nodes);
			}

            return new List<System.Windows.Forms.TreeNode>(new Set<System.Windows.Forms.TreeNode>(nodes));
        }

        /// <summary>
        /// Adds node unless it is one of the roots, then recurses into every child; inList is never
        /// extended, so it only filters the starting nodes.
        /// </summary>
        private static void AddNodeAndChildren(System.Windows.Forms.TreeNode node, Set<System.Windows.Forms.TreeNode> inList, List<System.Windows.Forms.TreeNode> list)
        {
            if(inList.Contains(node) == false)
            {
                list.Add(node);
            }
            foreach (System.Windows.Forms.TreeNode childNode in node.Nodes)
            {
                AddNodeAndChildren(childNode, inList, list);
            }
        }

        /// <summary>
        /// The Contains check keeps each node in the list at most once, and the recolor passes true
        /// because the node was just added. Returns whether the selection grew.
        /// </summary>
        private bool AddNodeToSelection(System.Windows.Forms.TreeNode node, bool raiseEvent)
        {
            if (!selectedNodes.Contains(node))
            {
                selectedNodes.Add(node);
                UpdateNodeColor(node, true, ControlHasFocus);
                if (raiseEvent)
                {
                    OnSelectionChanged();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Focus test used by every recolor; it is virtual so a subclass can supply its own answer.
        /// </summary>
        protected virtual bool ControlHasFocus
        {
            get { return Focused; }

        }
        /// <summary>
        /// Setting it recolors all reachable rows at once, because GetControlDrawMode depends on
        /// this value.
        /// </summary>
        protected bool ControlIsDropTarget
        {
            get
            {
                return isDropTarget;
            }
            set
            {
                isDropTarget = value;
                UpdateColorForAllVisibleNodes(GetControlDrawMode(ControlHasFocus));
            }
        }
        private System.Windows.Forms.TreeNode ShiftAnchorNode
        {
            get
            {
                return shiftAnchorNode;
            }
            set
            {
                shiftAnchorNode = value;
            }
        }
        #endregion

        #region INTERNALS

        /// <summary>
        /// Checks both the Control modifier flag and the ControlKey key code against the given
        /// mask.
        /// </summary>
        public static bool IsControlKeyPressed(Keys modifiers)
        {
            return IsPressed(Keys.Control, modifiers) || IsPressed(Keys.ControlKey, modifiers);
        }

        public static bool IsShiftKeyPressed(Keys modifiers)
        {
            return IsPressed(Keys.Shift, modifiers) || IsPressed(Keys.ShiftKey, modifiers);
        }

        /// <summary>
        /// True only when Ctrl is held without Shift and the key is not Down, Up, Next, Prior,
        /// Space, End or Home; in that case SelectNodeFromKeys does nothing. Example: Ctrl+Left
        /// gives true, Ctrl+Down gives false and Ctrl+Shift+Left gives false.
        /// </summary>
        public static bool KeyShouldBeHandledDefault(Keys key, Keys modifiers)
        {
            if (IsControlKeyPressed(modifiers) && !IsShiftKeyPressed(modifiers))
            {
                if (key == Keys.Down || key == Keys.Up || key == Keys.Next || key == Keys.Prior || key == Keys.Space || key == Keys.End || key == Keys.Home)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when every bit of key is set in keys.
        /// </summary>
        private static bool IsPressed(Keys key, Keys keys)
        {
            return (keys & key) == key;
        }

        internal Control GetChildFromPoint(Point point)
        {
            return GetChildAtPoint(point);
        }

        /// <summary>
        /// Returns the inclusive run of rows between the two nodes in display order, whichever
        /// argument comes first. It walks from the first top-level node until it meets either
        /// endpoint, then collects rows until it meets an endpoint again. Example: with rows R0 to
        /// R4, the arguments (R3, R1) give R1, R2, R3. The first walk expects at least one endpoint
        /// to be reachable through NextVisibleNode.
        /// </summary>
        internal List<System.Windows.Forms.TreeNode> GetVisibleNodesBetween(System.Windows.Forms.TreeNode node1, System.Windows.Forms.TreeNode node2)
        {
            var result = new List<System.Windows.Forms.TreeNode>();
            if (node1 == null || node2 == null)
            {
                return result;
            }
            if (node1 == node2)
            {
                return new List<System.Windows.Forms.TreeNode>(new[] { node1 });
            }

            System.Windows.Forms.TreeNode first = null;
            System.Windows.Forms.TreeNode node = GetFirstVisibleNode();
            while (first == null)
            {
                if (node == node1)
                {
                    first = node1;
                }
                else if (node == node2)
                {
                    first = node2;
                }

                node = node.NextVisibleNode;
            }

            result.Add(first);
            while (node != null)
            {
                result.Add(node);
                if (node == node1 || node == node2)
                {
                    break;
                }
                node = node.NextVisibleNode;
            }
            // A null here means the walk ran past the last row without meeting the other endpoint,
            // for example one inside a collapsed subtree, so only the endpoint already met is
            // returned.
            if (node == null)
            {
                return new List<System.Windows.Forms.TreeNode>(new[] { first });
            }

            return new List<System.Windows.Forms.TreeNode>(result);
        }

        /// <summary>
        /// With Ctrl, the press starts from the current selection, and on an already selected node
        /// without Shift it removes that node instead of adding it. Shift adds the range from the
        /// anchor to the node, and the node itself is added unless it is being removed. A plain
        /// press on a selected node with allowSingleSelectOnSelectedItems false only moves focus
        /// and anchor, so a multi-selection survives for dragging. Returns false only when the
        /// press removed the node; example: with A and C selected, Ctrl+press on C leaves A
        /// selected and returns false.
        /// </summary>
        internal bool HandleSingleLeftClick(System.Windows.Forms.TreeNode node, Keys modifiers, bool allowSingleSelectOnSelectedItems)
        {
            bool nodesIsSelected = IsSelected(node);
            Set<System.Windows.Forms.TreeNode> newSelectedItems = new Set<System.Windows.Forms.TreeNode>();
            Set<System.Windows.Forms.TreeNode> onlyThisNode = new Set<System.Windows.Forms.TreeNode>(new[] { node });

            bool shiftKeyIsPressed = IsShiftKeyPressed(modifiers);
            bool controlKeyIsPressed = IsControlKeyPressed(modifiers);

            bool singleSelect = false;
            if (controlKeyIsPressed)
            {
                newSelectedItems.AddRange(SelectedNodes);
                if (nodesIsSelected && shiftKeyIsPressed == false)
                {
                    singleSelect = true;
                }
            }
            Set<System.Windows.Forms.TreeNode> selectAsNewSelectionItems = new Set<System.Windows.Forms.TreeNode>();
            if (shiftKeyIsPressed)
            {
                selectAsNewSelectionItems.AddRange(GetVisibleNodesBetween(ShiftAnchorNode, node));
            }
            if (allowSingleSelectOnSelectedItems == false && shiftKeyIsPressed == false && controlKeyIsPressed == false && nodesIsSelected)
            {
                SetLastUserInteractedNode(node, true);
                return true; // We don't want the users to do current drag/drop operation...
            }
            var nodesWeShouldHaveAsSelectedItems = newSelectedItems + selectAsNewSelectionItems;
            nodesWeShouldHaveAsSelectedItems = singleSelect ? nodesWeShouldHaveAsSelectedItems - onlyThisNode : nodesWeShouldHaveAsSelectedItems + onlyThisNode;
            // The anchor moves to the pressed node only when Shift is not held.
            EnsureNodesSelectedAndFocus(nodesWeShouldHaveAsSelectedItems, node, shiftKeyIsPressed == false);

            return !singleSelect;
        }

        /// <summary>
        /// Repaint requests go through here so InvalidateCalled listeners are told about them.
        /// </summary>
        internal void InvalidateControl(Rectangle rectangle)
        {
            Invalidate(rectangle);
            InvokeInvalidateCalled();
        }

        internal void InvalidateControl()
        {
            Invalidate();
            InvokeInvalidateCalled();
        }

        /// <summary>
        /// Skips nodes whose IsVisible is false; otherwise repaints only that node's bounds.
        /// </summary>
        internal void InvalidateNode(System.Windows.Forms.TreeNode node)
        {
            if (node.IsVisible)
            {
                Rectangle bounds = GetNodeBounds(node);

                InvalidateControl(bounds);
            }
        }

        /// <summary>
        /// Lets code outside the class raise AfterSelect, which a selection cancelled in
        /// OnBeforeSelect does not raise.
        /// </summary>
        internal void InvokeAfterSelect(TreeViewEventArgs args)
        {
            OnAfterSelect(args);
        }

        /// <summary>
        /// Linear search of the selection list, so the cost grows with the number of selected
        /// nodes.
        /// </summary>
        internal bool IsSelected(System.Windows.Forms.TreeNode node)
        {
            return SelectedNodes.Contains(node);
        }

        /// <summary>
        /// A hit on the plus/minus glyph returns null, so expanding or collapsing is not treated as
        /// a hit on the node; other hits return the hit-test node, which may be null.
        /// </summary>
        internal System.Windows.Forms.TreeNode NodeFromPoint(Point point)
        {
            TreeViewHitTestInfo hitTestInfo = HitTest(point);
            System.Windows.Forms.TreeNode node = hitTestInfo.Node;
            if (hitTestInfo.Location == TreeViewHitTestLocations.PlusMinus)
            {
                node = null;
            }

            return node;
        }


        #endregion
    }
}
