/*
 * Shows a lazily loaded tree of cached items as rows of an owner-drawn virtual ListView, with
 * multi-selection, keyboard navigation, tooltips and drag-and-drop move or copy into folders. A
 * private TreeItem mirrors each loaded node. Its SubNodeCount, the number of visible descendant
 * rows, is pushed up to the hidden root on every change, and the root's event resets the list's
 * VirtualListSize. Row indexes are not stored per node: they are computed by walking siblings and
 * summing SubNodeCount + 1, and Find(int) maps a row back to its node for drawing and hit tests.
 * Initialize must run before the control paints or handles input, since nearly every path reads
 * root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	[DoNotUseOutsideAssembly]
	internal sealed class VirtualMultiSelectTreeView : UserControl
	{
		/// <summary>
		/// Selected cached items. The same instance is handed to DoDragDrop as drag data, which
		/// lets DragOver recognise drags started here by reference.
		/// </summary>
		private readonly CachedItemCollection<CachedItem> selectedItems;
		
		/// <summary>
		/// Row with the keyboard focus, drawn with a focus rectangle. Read it through ActiveItem so
		/// that a disposed node is dropped.
		/// </summary>
		private TreeItem activeItem;
		private static readonly System.Drawing.Image plusImage = Resources.Plus;
		private static readonly System.Drawing.Image minusImage = Resources.Minus;
		/// <summary>
		/// A 1x1 blank drawn in place of plus/minus for rows with nothing to expand, so the drawing
		/// code needs no null check.
		/// </summary>
		private static readonly System.Drawing.Image noImage = new System.Drawing.Bitmap(1, 1);
		/// <summary>
		/// Width of the plus/minus column. A click between a row's level offset and that offset
		/// plus this value toggles expansion instead of selecting.
		/// </summary>
		private const int ExpandedWidth = 13;
		private const int IconWidth = 16;
		private const int IconHeight = 16;
		/// <summary>
		/// Indent for an item that cannot have children, added to (level - 1) * ChildOffset in
		/// GetLevelOffset.
		/// </summary>
		private const int ChildOffSetWithoutExpansionIcon = 3;
		private const int ChildOffset = 16;
		/// <summary>
		/// DragEventArgs.KeyState values. 1 is the left button alone, 5 adds Shift (4) and 9 adds
		/// Ctrl (8). The first two map to Move and the last to Copy; any other combination leaves
		/// the effect None.
		/// </summary>
		private const int DefaultDrag = 1;
		private const int MoveDrag = 5;
		private const int CopyDrag = 9;

		/// <summary>
		/// One shared ListViewItem returned for every virtual row. Its text is never shown, because
		/// rows are painted from the tree in ListView_DrawItem.
		/// </summary>
		private static readonly ListViewItem dummyItem = new ListViewItem(new string[] {string.Empty, string.Empty, string.Empty});
		/// <summary>
		/// Row index of the selection anchor for Shift ranges; -1 until a click sets it.
		/// </summary>
		private int firstSelectedIndex = -1;
		private TreeItem root;
		private bool singleSelect;
		private DesignerForm controller;
		/// <summary>
		/// In the second band from an edge, drag auto-scroll waits at least this long between
		/// steps; the outer band scrolls on every DragOver.
		/// </summary>
		private static readonly TimeSpan scrollSlowDelay = TimeSpan.FromMilliseconds(250);
		private DateTime lastVScrollTime = DateTime.Now;
		private DateTime lastHScrollTime = DateTime.Now;

		/// <summary>
		/// Row under the pointer during a drag, with the time the pointer arrived on it. Used to
		/// expand the row after the system hover time and to highlight it when it accepts the
		/// dragged items.
		/// </summary>
		private TreeItem hoverNode;
		private bool hoverNodeIsAcceptableParent;
		private DateTime startHoverTime;
		/// <summary>
		/// Row whose path the tooltip shows, -1 for none, so SetToolTip runs only when the pointer
		/// moves to another row.
		/// </summary>
		private int currentToolTipIndex = -1;

		private IContainer components;
		private DoubleBufferedListView listView;
		private ColumnHeader col;
		private ToolTip toolTip;

		public IList<CachedItem> SelectedItems
		{
			get
			{ 
				// Returns a copy, so callers cannot change the selection through it, and it does
				// not follow later changes.
				return new List<CachedItem>(selectedItems);
			}
		}

		/// <summary>
		/// Read from the search view held by the hidden root. It decides whether the walk-up loops
		/// stop at the top-level rows or go on to the root.
		/// </summary>
		private bool ShowRoot
		{
			get
			{ 
				return ((SearchView)root.Item).ShowRoot;
			}
		}

		private TreeItem ActiveItem
		{
			get
			{
				// A node is disposed when an ancestor collapses or is refreshed away. Forgetting
				// it here keeps key handling from walking a dead node whose Parent is null.
				if (activeItem != null && activeItem.IsDisposed)
					activeItem = null;

				return activeItem;
			}
			set
			{
				// Repaints only on a real change, since the focus rectangle is drawn from this
				// value.
				if (!ReferenceEquals(activeItem, value))
				{
					activeItem = value;
					listView.Invalidate();
				}
			}
		}

		public VirtualMultiSelectTreeView()
		{
			InitializeComponent();
			selectedItems = new CachedItemCollection<CachedItem>();
			selectedItems.ItemsChanged += SelectedItemsItemsChanged;
			hoverNodeIsAcceptableParent = false;
			activeItem = null;
			root = null;
		}

		public event EventHandler SelectedItemsChanged;

		public event EventHandler<EventArgs<CachedItem>> LeafItemDoubleClicked;

		/// <summary>
		/// Replaces the tree with a fresh hidden root around the search view. Handlers are first
		/// removed from any earlier root so that it no longer updates this list. Expanding the root
		/// loads the top-level rows and raises SubNodeCountChanged, which sets VirtualListSize.
		/// </summary>
		public void Initialize(SearchView root, DesignerForm controller, bool singleSelect)
		{
			if (this.root != null)
			{
				this.root.SubNodeCountChanged -= Root_SubNodeCountChanged;
				this.root.ReDraw -= Root_ReDraw;
			}

			this.root = new TreeItem(root, null);
			this.root.SubNodeCountChanged += Root_SubNodeCountChanged;
			this.root.ReDraw += Root_ReDraw;
			this.singleSelect = singleSelect;
			this.controller = controller;

			this.root.Expand();
		}

		/// <summary>
		/// Expands every ancestor of the item as needed, scrolls its row into view and makes it the
		/// only selection. The chain is built bottom-up until it meets a top-level row, then walked
		/// top-down. Each step adds one row for the parent plus the rows of earlier siblings, as in
		/// Find(TreeItem).
		/// </summary>
		public void ExpandTo(CachedItem item)
		{
			List<CachedItem> chain = new List<CachedItem> {item};

			// The first chain entry is the item itself and the last is its top-level ancestor.
			while ((ShowRoot ? item.Parent != null : item.Parent.Parent != null) && !root.Children.ContainsKey(item))
			{
				chain.Add(item.Parent);
				item = item.Parent;
			}

			TreeItem currentItem = root.Children[chain[chain.Count - 1]];
			int index = GetPartialListViewIndex(root.Children, currentItem);
			listView.SuspendLayout();

			// Expanding before looking up the next link matters: a collapsed node returns the
			// shared empty collection, which cannot hold the next chain entry.
			for (int i = chain.Count - 1; i > -1; i--)
			{
				if (!currentItem.IsExpanded)
				{
					currentItem.Expand();
				}
				if (i > 0)
				{
					currentItem = currentItem.Children[chain[i - 1]];

					if (currentItem.Parent != null)
					{
						index += GetPartialListViewIndex(currentItem.Parent.Children, currentItem) + 1;
					}
				}
			}
			listView.EnsureVisible(index);
			selectedItems.Replace(new[] {currentItem.Item});
			listView.ResumeLayout();
		}

		/// <summary>
		/// Reports whether the item's whole ancestor chain is already loaded, without expanding
		/// anything. Any collapsed ancestor yields false, because its Children is the shared empty
		/// collection.
		/// </summary>
		public bool FindItem(CachedItem item)
		{
			List<CachedItem> chain = new List<CachedItem> {item};

			while ((ShowRoot ? item.Parent != null : item.Parent.Parent != null) && !root.Children.ContainsKey(item))
			{
				chain.Add(item.Parent);
				item = item.Parent;
			}

			TreeItem currentItem;
			if (root.Children.TryGetValue(chain[chain.Count - 1], out currentItem))
			{
				for (int i = chain.Count - 1; i > -1; i--)
				{
					// TryGetValue overwrites currentItem, so each pass steps one level down the
					// chain.
					if (i > 0 && !currentItem.Children.TryGetValue(chain[i - 1], out currentItem))
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}
			return true;
		}
	   
		/// <summary>
		/// Detaches from the selection and from the root before disposing them, so events raised
		/// during teardown do not reach this control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (selectedItems != null)
				{
					selectedItems.ItemsChanged -= SelectedItemsItemsChanged;
					((IDisposable)selectedItems).Dispose();
				}

				if (root != null)
				{
					root.SubNodeCountChanged -= Root_SubNodeCountChanged;
					root.ReDraw -= Root_ReDraw;
					root.Dispose();
					root = null;
				}

				activeItem = null;
				hoverNode = null;
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Counts the rows taken by the siblings in front of item: each contributes itself plus its
		/// visible descendants. For siblings A (2 visible descendants), B (none) and C, the result
		/// for C is 3 + 1 = 4, its row offset from A's row.
		/// </summary>
		private static int GetPartialListViewIndex(ReplaceableKeyedCollection<CachedItem, TreeItem> collection, TreeItem item)
		{
			int index = collection.IndexOf(item);
			int sum = 0;
			for (int i = 0; i < index; i++)
			{
				sum += (collection[i].SubNodeCount + 1);
			}
			return sum;
		}   

		/// <summary>
		/// Repaints so that highlights follow the new selection, then forwards the change to
		/// subscribers.
		/// </summary>
		private void SelectedItemsItemsChanged(object sender, EventArgs e)
		{
			listView.Invalidate();
			if (SelectedItemsChanged != null)
			{
				SelectedItemsChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Total visible rows: each top-level row plus its visible descendants. Two top-level rows,
		/// one expanded with three visible descendants, give (3 + 1) + (0 + 1) = 5.
		/// </summary>
		private void Root_SubNodeCountChanged(object sender, EventArgs e)
		{
			int subsubnodes = 0;

			foreach(var child in root.Children)
			{
				subsubnodes += (child.SubNodeCount + 1);
			}
			listView.VirtualListSize = subsubnodes;
			listView.Invalidate();
		}

		/// <summary>
		/// The tooltip shows the path of the hovered row and is cleared when the pointer is over no
		/// row.
		/// </summary>
		private void ListView_MouseMove(object sender, MouseEventArgs e)
		{
			var info = listView.HitTest(e.Location);

			if (info.Item == null)
			{
				toolTip.Hide(listView);
				currentToolTipIndex = -1;
				return;
			}

			if (currentToolTipIndex != info.Item.Index)
			{
				currentToolTipIndex = info.Item.Index;
				string PathToUse = string.Empty;

				TreeItem item = Find(currentToolTipIndex);
				if(item != null)
				{
					PathToUse = item.Item.Path;
				}
				toolTip.SetToolTip(listView, PathToUse);
			}
		}

		/// <summary>
		/// Lists the node and its ancestors bottom-up, stopping at the top-level ancestor when
		/// ShowRoot is false.
		/// </summary>
		private List<TreeItem> GetParentPath(TreeItem item)
		{
			List<TreeItem> chain = new List<TreeItem> {item};
			while (ShowRoot ? item.Parent != null : item.Parent.Parent != null)
			{
				chain.Add(item.Parent);
				item = item.Parent;
			}
			return chain;
		}

		/// <summary>
		/// A keyboard move either selects the target like a click, using the current modifier keys,
		/// or only moves the focus rectangle.
		/// </summary>
		private void ActivateAndPossiblySelectItem(TreeItem item, int itemIndex, bool select)
		{
			if (select)
			{
				Select(item, itemIndex);
			}
			else
			{
				ActiveItem = item;
			}
		}

		private void ListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			e.Item = dummyItem;
		}

		/// <summary>
		/// Maps a list row to its node by walking the tree from the hidden root; returns null past
		/// the last row.
		/// </summary>
		private TreeItem Find(int index)
		{
			return root.Find(index, 0);
		}

		/// <summary>
		/// Items of all rows between the two indexes inclusive, given in either order.
		/// </summary>
		private IEnumerable<CachedItem> Find(int startIndex, int finishIndex)
		{
			return root.Find(Math.Min(startIndex, finishIndex), Math.Max(startIndex, finishIndex), 0);
		}

		/// <summary>
		/// Paints one row: the plus/minus glyph at the level indent, the 16x16 icon, then the name
		/// on a background that shows selection, focus or an accepting drop target.
		/// </summary>
		private void ListView_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			// Shifts drawing by the row's X so the content follows horizontal scrolling.
			e.Graphics.TranslateTransform(e.Bounds.X, 0);
			e.DrawBackground();
			TreeItem node = Find(e.ItemIndex);
			if (node == null)
			{
				return;
			}
			CachedItem item = node.Item;
			System.Drawing.Image plusMinusImage = noImage;
			// An expanded node with no children gets no glyph; an unexpanded one gets plus only if
			// it may have children.
			if (node.IsExpanded)
			{
				if (node.Children.Count > 0)
				{
					plusMinusImage = minusImage;
				}
			}
			else if (item.PotentiallyHasChildren)
			{
				plusMinusImage = plusImage;
			}
			int levelOffset = GetLevelOffset(node);
			int plusMinusY = e.Bounds.Y + (e.Bounds.Height / 2) - (plusMinusImage.Height / 2);
			e.Graphics.DrawImage(plusMinusImage, new System.Drawing.Point(levelOffset, plusMinusY));
			int itemX = levelOffset + ExpandedWidth;
			int itemY = e.Bounds.Y + (e.Bounds.Height / 2) - (IconHeight / 2);
			e.Graphics.DrawImage(item.Icon, new System.Drawing.Rectangle(itemX, itemY, IconWidth, IconHeight));
			
			System.Drawing.Brush itemBackgroundBrush;
			System.Drawing.Brush itemForegroundBrush;
			
			bool focus = listView.Focused;
			bool active = ReferenceEquals(ActiveItem, node);
			if (selectedItems.Contains(node.Item))
			{
				if (focus)
				{
					itemBackgroundBrush = System.Drawing.SystemBrushes.Highlight;
					itemForegroundBrush = System.Drawing.SystemBrushes.HighlightText;
				}
				else
				{
					itemBackgroundBrush = System.Drawing.SystemBrushes.FromSystemColor(System.Drawing.SystemColors.InactiveCaption);
					itemForegroundBrush = System.Drawing.SystemBrushes.FromSystemColor(System.Drawing.SystemColors.InactiveCaptionText);
				}
			}
			else
			{
				itemBackgroundBrush = System.Drawing.SystemBrushes.FromSystemColor(listView.BackColor);
				itemForegroundBrush = System.Drawing.SystemBrushes.FromSystemColor(listView.ForeColor);
			}
			// A hovered drop target that accepts the dragged items uses the focused selection
			// colors, overriding the choices above.
			if (ReferenceEquals(node, hoverNode) && hoverNodeIsAcceptableParent)
			{
				itemBackgroundBrush = System.Drawing.SystemBrushes.Highlight;
				itemForegroundBrush = System.Drawing.SystemBrushes.HighlightText;
			}

			String itemText = item.Name;
			System.Drawing.Font itemFont = Font;
			System.Drawing.SizeF itemSize = e.Graphics.MeasureString(itemText, itemFont);
			System.Drawing.Rectangle itemBounds = new System.Drawing.Rectangle(itemX + IconWidth + 1, e.Bounds.Y + 1, (int)itemSize.Width + 1, (int)itemSize.Height + 1);
			System.Drawing.Rectangle itemBackgroundBounds = new System.Drawing.Rectangle(itemBounds.X, itemBounds.Y, itemBounds.Width, itemBounds.Height);
			itemBackgroundBounds.Width = Math.Max(itemBackgroundBounds.Width, (int)itemSize.Width) + 2;
			e.Graphics.FillRectangle(itemBackgroundBrush, itemBackgroundBounds);

			if (active && focus)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, new System.Drawing.Rectangle(itemBackgroundBounds.X - 1, itemBackgroundBounds.Y - 1, itemBackgroundBounds.Width + 2, itemBackgroundBounds.Height + 2));
			}
			e.Graphics.DrawString(itemText, itemFont, itemForegroundBrush, itemBounds);
			// Widens the single column to the rightmost drawn text so the horizontal scroll range
			// covers it; it is never shrunk here.
			if (col.Width < itemBackgroundBounds.Right)
			{
				col.Width = itemBackgroundBounds.Right;
			}
		}

		/// <summary>
		/// Row index of a node. It starts with the offset of the top-level ancestor among root's
		/// children, then at each lower level adds one row for the parent plus the rows of earlier
		/// siblings. For top-level A at row 0 whose children are a1 (collapsed) and a2, a2 gets 0 +
		/// (1 + 1) = 2.
		/// </summary>
		private int Find(TreeItem item)
		{
			List<TreeItem> chain = GetParentPath(item);

			TreeItem currentItem = chain[chain.Count - 1];
			int index = GetPartialListViewIndex(root.Children, currentItem);
			for (int i = chain.Count - 1; i > 0; i--)
			{
				currentItem = chain[i - 1];

				if (currentItem.Parent != null)
				{
					index += GetPartialListViewIndex(currentItem.Parent.Children, currentItem) + 1;
				}
			}
			return index;
		}

		/// <summary>
		/// The row above a node is the deepest last visible descendant of its previous sibling, or
		/// the parent when there is no previous sibling; both are exactly one row up. Returns null
		/// with index -1 at the first top-level row.
		/// </summary>
		private TreeItem FindPreviousVisibleItem(TreeItem treeItem, out int index)
		{
			index = Find(treeItem);
			ReplaceableKeyedCollection<CachedItem, TreeItem> siblings;

			if (!TryGetSiblings(treeItem, out siblings))
			{
				index = -1;
				return null;
			}

			int treeItemIndex = siblings.IndexOf(treeItem);
			if (treeItemIndex > 0)
			{
				TreeItem prev = siblings[treeItemIndex - 1];

				while (prev.IsExpanded && prev.Children.Count > 0)
				{
					prev = prev.Children[prev.Children.Count - 1];
				}
				index = index - 1;
				return prev;
			}

			if (ReferenceEquals(treeItem.Parent, root))
			{
				index = -1;
				return null;
			}
			
			index = index - 1;
			return treeItem.Parent;
		}

		/// <summary>
		/// The row below is the first child of an expanded node with children; otherwise it is the
		/// next sibling of the node, or of its nearest ancestor that has one.
		/// </summary>
		private TreeItem FindNextVisibleItem(TreeItem treeItem, out int index)
		{
			index = Find(treeItem);
			if (treeItem.IsExpanded && treeItem.Children.Count > 0)
			{
				index = index + 1;
				return treeItem.Children[0];
			}

			return FindNextVisibleSibling(treeItem, index, out index);
		}

		/// <summary>
		/// Reached only for nodes with no visible children, so the next sibling found, at any
		/// level, sits right after the original row, and the index is itemIndex + 1. Reaching the
		/// hidden root means there is no next row, giving null and -1.
		/// </summary>
		private TreeItem FindNextVisibleSibling(TreeItem treeItem, int itemIndex, out int index)
		{
			ReplaceableKeyedCollection<CachedItem, TreeItem> siblings;
			if (!TryGetSiblings(treeItem, out siblings))
			{
				index = -1;
				return null;
			}

			index = itemIndex;
			int treeItemIndex = siblings.IndexOf(treeItem);
			if (treeItemIndex == siblings.Count - 1)
			{
				return FindNextVisibleSibling(treeItem.Parent, itemIndex, out index);
			}

			index = index + 1;
			return siblings[treeItemIndex + 1];
		}

		/// <summary>
		/// The hidden root has no siblings; for every other node they are its parent's children.
		/// </summary>
		private bool TryGetSiblings(TreeItem treeItem, out ReplaceableKeyedCollection<CachedItem, TreeItem> siblings)
		{
			if (ReferenceEquals(treeItem, root))
			{
				siblings = null;
				return false;
			}

			siblings = treeItem.Parent.Children;
			return true;
		}

		/// <summary>
		/// Walks down from the last top-level row through the last children of expanded nodes.
		/// Callers check that root has children, since the lookup below indexes the last one.
		/// </summary>
		private TreeItem FindLastVisibleItem(out int index)
		{
			index = 0;
			foreach (TreeItem child in root.Children)
			{
				index += (1 + child.SubNodeCount);
			}
			TreeItem last = root.Children[root.Children.Count - 1];

			while (last.IsExpanded && last.Children.Count > 0)
			{
				last = last.Children[last.Children.Count - 1];
			}
			return last;
		}

		private void ListView_KeyDown(object sender, KeyEventArgs e)
		{
			// select is false only for Ctrl without Shift. Ctrl plus an arrow therefore moves the
			// focus rectangle without selecting, and Ctrl+Space then toggles the focused row.
			bool select = !e.Control || (e.Control && e.Shift);
			TreeItem newActive;
			if (e.KeyCode == Keys.Home)
			{
				if (root.Children.Count > 0)
				{
					newActive = root.Children[0];
					ActivateAndPossiblySelectItem(newActive, 0, select);
				}
			}
			else if (e.KeyCode == Keys.End)
			{
				if (root.Children.Count > 0)
				{
					int index;
					newActive = FindLastVisibleItem(out index);
					ActivateAndPossiblySelectItem(newActive, index, select);
				}
			}
			else if (e.KeyCode == Keys.A && e.Control)	// Ctrl-A for select all
			{
				var items = new List<CachedItem>();
				if(ShowRoot)
				{
			 		// With ShowRoot, the hidden root's own item is included; otherwise only the
			 		// loaded subtrees of the top-level rows. Collapsed nodes add nothing below
			 		// themselves.
			 		root.GetEntireSubTree(items);
				}
				else
				{
					foreach (TreeItem child in root.Children)
					{
						child.GetEntireSubTree(items);
					}
				}
				selectedItems.Replace(items);
			}
			else if (e.KeyCode == Keys.Delete)
			{
				// Deletes a snapshot of the selection taken through SelectedItems, then clears the
				// focus row.
				controller.Delete(SelectedItems);
				ActiveItem = null;
			}
			else if (e.KeyCode == Keys.Multiply)	// All the way down, one level
			{
				if (selectedItems.Count > 0)
				{
					// Numpad * expands, under each selected node, the shallowest level that still
					// has unexpanded potential parents. Root events are detached during the bulk
					// expansion so the list is not resized and repainted for each node;
					// VirtualListSize is recomputed once afterwards.
					listView.SuspendLayout();
					root.SubNodeCountChanged -= Root_SubNodeCountChanged;
					root.ReDraw -= Root_ReDraw;

					using (controller.NotifyWork())
					{
						root.ExpandSubTreesFor(selectedItems);
					}

					root.SubNodeCountChanged += Root_SubNodeCountChanged;
					root.ReDraw += Root_ReDraw;
					listView.ResumeLayout(false);
					Root_SubNodeCountChanged(root, EventArgs.Empty);
				}
			}
			else if (ActiveItem != null)
			{
				switch (e.KeyCode)
				{
					case Keys.Left:
						newActive = ActiveItem;
						int index = Find(newActive);

						// Left collapses an expanded node; otherwise it moves to the parent,
						// unless that would leave the visible rows.
						if (newActive.IsExpanded)
						{
							newActive.Collapse();
						}
						else if (ShowRoot ? !ReferenceEquals(newActive, root) : !ReferenceEquals(newActive.Parent, root))
						{
							ActivateAndPossiblySelectItem(newActive.Parent, Find(newActive.Parent), select);
						}
						e.Handled = true;
						break;

					case Keys.Right:
						newActive = ActiveItem;
						// Right expands a collapsed node and scrolls its children into view. On an
						// expanded node it moves to the first child, which is the next row.
						if (newActive.Item.PotentiallyHasChildren)
						{
							int index2 = Find(newActive);

							if (!newActive.IsExpanded)
							{
								ExpandAndScrollToShowChildren(newActive);
							}
							else if (newActive.Children.Count > 0)
							{
								ActivateAndPossiblySelectItem(newActive.Children[0], index2 + 1, select);
							}
						}

						e.Handled = true;
						break;

					case Keys.Up:
					{
						int indexOfNewActive;
						newActive = FindPreviousVisibleItem(ActiveItem, out indexOfNewActive);
						if (newActive != null)
						{
							ActivateAndPossiblySelectItem(newActive, indexOfNewActive, select);
							listView.EnsureVisible(indexOfNewActive);
						}

						e.Handled = true;
						break;
					}

					case Keys.Down:
					{
						int indexOfNewActive;
						newActive = FindNextVisibleItem(ActiveItem, out indexOfNewActive);
						if (newActive != null)
						{
							ActivateAndPossiblySelectItem(newActive, indexOfNewActive, select);
							listView.EnsureVisible(indexOfNewActive);
						}

						e.Handled = true;
						break;
					}

					// Page Up and Page Down are left to the ListView.
					case Keys.Prior:
					case Keys.Next:
					case Keys.End:
					case Keys.Home:
						break;

					// Ctrl+Space runs Select with Ctrl held, which toggles the focused row in or
					// out of the selection.
					case Keys.Space:
						if (e.Control)
						{
							int index3 = Find(ActiveItem);
							Select(ActiveItem, index3);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Acts on single clicks only. Within the plus/minus column a left click toggles expansion;
		/// to its right a click selects. A click left of the level indent does nothing, and a click
		/// on no row clears the selection. Exceptions are reported as recoverable errors.
		/// </summary>
		private void ListView_MouseClick(object sender, MouseEventArgs e)
		{
			try
			{
				ListViewHitTestInfo info = listView.HitTest(e.Location);

				if (info.Item == null)
				{
					selectedItems.Clear();
					return;
				}
				int itemIndex = info.Item.Index;
				TreeItem node = Find(itemIndex);
				if (node == null)
				{
					selectedItems.Clear();
					return;
				}
				if (e.Clicks == 1)
				{
					int levelOffset = GetLevelOffset(node);
					if (e.X > levelOffset)
					{
						using (controller.NotifyWork())
						{
							if (e.X < (levelOffset + ExpandedWidth))
							{
								if (node.Item.PotentiallyHasChildren)
								{
									if (e.Button == MouseButtons.Left)
									{
										if (node.IsExpanded)
											node.Collapse();
										else
											ExpandAndScrollToShowChildren(node);
									}
								}
							}
							else if (e.Button == MouseButtons.Left)
							{
								Select(node, itemIndex);
							}
							else if (e.Button == MouseButtons.Right)
							{
								// Right button. Only change selection on right click if we are not
								// currently selected.
								if (!selectedItems.Contains(node.Item))
								{
									Select(node, itemIndex);
								}
							}
						}
					}
				}
			}
			catch (Exception x)
			{
				DesignerForm.ShowRecoverableExceptionMessage(x, (CachedItem)null, true, Resources.IsFailedToLoadElement);
			}
		}
		
		/// <summary>
		/// Expands the node, then calls EnsureVisible on a row near the end of its children before
		/// the node's own row. The children thus scroll into view as far as possible while the node
		/// itself stays visible.
		/// </summary>
		private void ExpandAndScrollToShowChildren(TreeItem treeItem)
		{
			treeItem.Expand();
			if (treeItem.Children.Count > 0)
			{
				int itemIndex = Find(treeItem);
				int lastIndex = itemIndex + GetPartialListViewIndex(treeItem.Children, treeItem.Children[treeItem.Children.Count - 1]);
				listView.EnsureVisible(lastIndex);
				listView.EnsureVisible(itemIndex);
			}
		}

		/// <summary>
		/// Applies a click-style selection to the row using the current modifier keys. Shift with
		/// an anchor selects the range from the anchor to the row, added with Ctrl and replacing
		/// otherwise. Ctrl toggles the row, and no modifier replaces the selection. In
		/// single-select mode anything that would add replaces instead, and the anchor is never
		/// set.
		/// </summary>
		private void Select(TreeItem item, int itemIndex)
		{
			this.SuspendLayout();
			if ((ModifierKeys & Keys.Shift) == Keys.Shift)
			{
				if (firstSelectedIndex > -1)
				{
					if ((ModifierKeys & Keys.Control) == Keys.Control)
					{
						// If both shift and control are current, add the new ones to the end
						var toAdd = new List<CachedItem>();
						foreach (var e in Find(firstSelectedIndex, itemIndex))
						{
							if (!selectedItems.Contains(e))
							{
								toAdd.Add(e);
							}
						}
						selectedItems.AddRange(toAdd);
					}
					else
					{
						selectedItems.Replace(Find(firstSelectedIndex, itemIndex));
					}
				}
				else if (singleSelect)
				{
					selectedItems.Replace(new[] { item.Item });
				}
				else
				{
					// Shift with no anchor yet only sets the anchor; the row gets the focus but is
					// not selected.
					firstSelectedIndex = itemIndex;
				}
			}
			else if ((ModifierKeys & Keys.Control) == Keys.Control)
			{
				if (selectedItems.Contains(item.Item))
				{
					selectedItems.Remove(new[] { item.Item });
				}
				else
				{
					if (singleSelect)
					{
						selectedItems.Replace(new[] { item.Item });
					}
					else
					{
						selectedItems.Add(item.Item);
						firstSelectedIndex = itemIndex;
					}
				}
			}
			else
			{
				selectedItems.Replace(new[] { item.Item });
				if (!singleSelect)
				{
					firstSelectedIndex = itemIndex;
				}
			}

			ActiveItem = item;
			this.ResumeLayout();
		}

		/// <summary>
		/// Indent in pixels. l counts the ancestors between the node and the hidden root, 0 for
		/// top-level rows. Nodes that can have children get l * 16; others get (l - 1) * 16 + 3, or
		/// 0 at top level. A leaf two levels below a top-level row gets 16 + 3 = 19, and a folder
		/// there gets 32.
		/// </summary>
		private int GetLevelOffset(TreeItem item)
		{
			int l = 0;

			TreeItem treeItem = item.Parent;
			while (!ReferenceEquals(treeItem, root))
			{
				treeItem = treeItem.Parent;
				l++;
			}
			return item.Item.CanHaveChildren ? l * ChildOffset : l > 0 ? (l - 1) * ChildOffset + ChildOffSetWithoutExpansionIcon : 0;
		}

		/// <summary>
		/// Moves or copies the dragged model elements into the folder under the pointer, or into
		/// the cache root when dropped on empty space. Items that are not CachedModelElement are
		/// skipped. A target row whose item is not a CachedFolderElement fails the cast, which is
		/// caught and reported like other drop failures.
		/// </summary>
		private void ListView_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				// The effect must be verified when dropping as well, the mouse pointer may have changed effects during the drag operation.
				CachedItemCollection<CachedItem> droppedItems = (CachedItemCollection<CachedItem>)e.Data.GetData(e.Data.GetFormats()[0]);
				CachedFolderElement parentFolder = null;
				TreeItem treeItem;
				int itemIndex;
				if (!TryGetTreeItem(e, out treeItem, out itemIndex))
				{
					parentFolder = controller.Cache.Root;
				}
				else
				{
					parentFolder = (CachedFolderElement)treeItem.Item;
				}
				List<CachedModelElement> modelElements = new List<CachedModelElement>();
				foreach (CachedItem droppedItem in droppedItems)
				{
					CachedModelElement modelElement = droppedItem as CachedModelElement;
					if (modelElement != null)
					{
						modelElements.Add(modelElement);
					}
				}
				// Any other effect does nothing.
				switch (e.Effect)
				{
					case DragDropEffects.Copy:
						parentFolder.CopyTo(modelElements);
						break;
					case DragDropEffects.Move:
						parentFolder.MoveTo(modelElements);
						break;
				}
				hoverNode = null;
				hoverNodeIsAcceptableParent = false;
			}
			catch (Exception x)
			{
				DesignerForm.ShowRecoverableExceptionMessage(x, (CachedItem)null, true, Resources.IsFailedToLoadElement);
			}
		}

		private void Root_ReDraw(object sender, EventArgs e)
		{
			listView.Invalidate();
		}

		/// <summary>
		/// Hit-tests the drag point, which arrives in screen coordinates, against the list's rows.
		/// </summary>
		private bool TryGetTreeItem(DragEventArgs args, out TreeItem treeItem, out int itemIndex)
		{
			var info = listView.HitTest(listView.PointToClient(new System.Drawing.Point(args.X, args.Y)));
			if (info.Item == null)
			{
				treeItem = null;
				itemIndex = 0;
				return false;
			}
			itemIndex = info.Item.Index;
			treeItem = Find(itemIndex);
			return treeItem != null;
		}
		
		/// <summary>
		/// Repaints only when the hovered row or its acceptability changes, which keeps frequent
		/// DragOver events cheap.
		/// </summary>
		private void ListView_DragOver(object sender, DragEventArgs e)
		{
			bool previousHoverNodeIsAcceptableParent = hoverNodeIsAcceptableParent;
			TreeItem previousHoverNode = hoverNode;
			ListView_DragOverCore(e);
			hoverNodeIsAcceptableParent = !(e.Effect == DragDropEffects.None);
			if (previousHoverNodeIsAcceptableParent != hoverNodeIsAcceptableParent || !ReferenceEquals(previousHoverNode, hoverNode))
			{
				listView.Invalidate();
			}
		}

		private void ListView_DragOverCore(DragEventArgs e)
		{
			// The effect starts at None. A drag is accepted only when its data is this control's
			// own selection instance and that selection is not empty, so data from other sources
			// is refused.
			e.Effect = DragDropEffects.None;
			if (!ReferenceEquals(e.Data.GetData(e.Data.GetFormats()[0]), selectedItems) || selectedItems.Count == 0)
			{
				return;
			}

			var dragItems = selectedItems;

			TreeItem treeItem;
			int itemIndex;
			if (!TryGetTreeItem(e, out treeItem, out itemIndex))
			{
				// Empty space outside the rows stands for the cache root, which is offered only
				// when ShowRoot is false.
				if (!ShowRoot && controller.Cache.Root.IsApplicableParent(dragItems))
				{
					if (e.KeyState == DefaultDrag || e.KeyState == MoveDrag)
					{
						e.Effect = DragDropEffects.Move;
					}
					if (e.KeyState == CopyDrag)
					{
						e.Effect = DragDropEffects.Copy;
					}
				}
				hoverNode = null;
				return;
			}
			var now = DateTime.Now;
			// Resting on the same accepting, collapsed row for longer than the system hover time
			// expands it, so the drag can go deeper.
			if (ReferenceEquals(treeItem, hoverNode))
			{
				if (treeItem.Item.IsApplicableParent(dragItems) &&
					now - startHoverTime > TimeSpan.FromMilliseconds(SystemInformation.MouseHoverTime) &&
					!treeItem.IsExpanded)
				{
					treeItem.Expand();
				}
			}
			else
			{
				hoverNode = treeItem;
				startHoverTime = now;
			}

			// Scrolling runs even over rows that refuse the drop, so other targets can still be
			// reached.
			TryScroll(e, treeItem, itemIndex);

			if (!treeItem.Item.IsApplicableParent(dragItems))
			{
				return;
			}
			if (e.KeyState == DefaultDrag || e.KeyState == MoveDrag)
			{
				e.Effect = DragDropEffects.Move;
			}
			if (e.KeyState == CopyDrag)
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// A left double-click toggles a potential parent, as the glyph does. On an item that
		/// cannot have children, it raises LeafItemDoubleClicked.
		/// </summary>
		private void ListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ListViewHitTestInfo info = listView.HitTest(e.Location);

			if (info.Item == null)
			{
				selectedItems.Clear();
				return;
			}
			int itemIndex = info.Item.Index;
			TreeItem node = Find(itemIndex);
			if (node == null)
			{
				selectedItems.Clear();
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				if (node.Item.PotentiallyHasChildren)
				{
					if (node.IsExpanded)
						node.Collapse();
					else
						ExpandAndScrollToShowChildren(node);
				}
				else if (!node.Item.CanHaveChildren && LeafItemDoubleClicked != null)
				{
					LeafItemDoubleClicked(this, new EventArgs<CachedItem>(node.Item));
				}
			}
		}

		/// <summary>
		/// Dragging an unselected row selects it first so that the drag carries it. The selection
		/// collection itself is the drag data.
		/// </summary>
		private void ListView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			ListViewItem lvi = (ListViewItem)e.Item;
			TreeItem node = Find(lvi.Index);

			if (node == null)
			{
				return;
			}
			if (!selectedItems.Contains(node.Item))
			{
				Select(node, lvi.Index);
			}
			DoDragDrop(selectedItems, DragDropEffects.Copy | DragDropEffects.Move);
		}

		/// <summary>
		/// Edge auto-scroll during a drag, in this control's coordinates, with one row height as
		/// the band width. In the outer band it steps on every DragOver; in the second band only
		/// after scrollSlowDelay has passed since the last step on that axis.
		/// </summary>
		private void TryScroll(DragEventArgs e, TreeItem overNode, int itemIndex)
		{
			var p = PointToClient(new System.Drawing.Point(e.X, e.Y));
			TimeSpan vSinceLast = (DateTime.Now - lastVScrollTime);
			TimeSpan hSinceLast = (DateTime.Now - lastHScrollTime);
			int i = dummyItem.Bounds.Height;

			if (p.Y < i)
			{
				/* Up sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Up);

			}
			else if (p.Y < i * 2)
			{
				/* Up slow sensor area */
				if (vSinceLast > scrollSlowDelay)
				{
					ScrollFromNode(itemIndex, overNode, ScrollDirection.Up);
				}
			}
			else if (p.Y > listView.Height - i)
			{
				/* Down sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Down);
			}
			else if (p.Y > listView.Height - (i * 2) && vSinceLast > scrollSlowDelay)
			{
				/* Down slow sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Down);
			}

			if (p.X < i)
			{
				/* Left sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Left);
			}
			else if (p.X < i * 2)
			{
				/* Left slow sensor area */
				if (hSinceLast > scrollSlowDelay)
				{
					ScrollFromNode(itemIndex, overNode, ScrollDirection.Left);
				}
			}
			else if (p.X > listView.Width - i)
			{
				/* Right sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Right);
			}
			else if (p.X > listView.Width - (i * 2) && hSinceLast > scrollSlowDelay)
			{
				/* Right slow sensor area */
				ScrollFromNode(itemIndex, overNode, ScrollDirection.Right);
			}
		}

		/// <summary>
		/// Picks a row next to the hovered one and scrolls it into view. Up and down move one row,
		/// clamped to the list. Left goes to the parent's row: a second child after a collapsed
		/// first child, at row 6, gives 6 - (1 + 1) = 4. Right goes to the first child, one row
		/// down, if there is one.
		/// </summary>
		private void ScrollFromNode(int itemIndex, TreeItem node, ScrollDirection dir)
		{
			switch (dir)
			{
				case ScrollDirection.Up:
					if (itemIndex > 0)
					{
						itemIndex--;
					}
					lastVScrollTime = DateTime.Now;
					break;
				case ScrollDirection.Down:
					if (itemIndex < listView.VirtualListSize - 1)
					{
						itemIndex++;
					}
					lastVScrollTime = DateTime.Now;
					break;
				case ScrollDirection.Left:
					if (!ReferenceEquals(node.Parent, root))
					{
						itemIndex -= 1 + GetPartialListViewIndex(node.Parent.Children, node);
					}
					lastHScrollTime = DateTime.Now;
					break;
				case ScrollDirection.Right:
					if (node.IsExpanded && node.Children.Count > 0)
					{
						itemIndex++;
					}
					lastHScrollTime = DateTime.Now;
					break;
			}
			listView.EnsureVisible(itemIndex);
		}

		/// <summary>
		/// Sets up the inner ListView as a headerless, owner-drawn, virtual details list with one
		/// column, and connects its events to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(VirtualMultiSelectTreeView));
			this.listView = new DoubleBufferedListView();
			this.col = new ColumnHeader();
			this.toolTip = new ToolTip(this.components);
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.AllowDrop = true;
			this.listView.BorderStyle = BorderStyle.None;
			this.listView.Columns.AddRange(new ColumnHeader[] { this.col });
			resources.ApplyResources(this.listView, "listView");
			this.listView.FullRowSelect = true;
			this.listView.HeaderStyle = ColumnHeaderStyle.None;
			this.listView.Name = "listView";
			this.listView.OwnerDraw = true;
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = View.Details;
			this.listView.VirtualMode = true;
			this.listView.MouseDoubleClick += new MouseEventHandler(this.ListView_MouseDoubleClick);
			this.listView.MouseClick += new MouseEventHandler(this.ListView_MouseClick);
			this.listView.DrawItem += new DrawListViewItemEventHandler(this.ListView_DrawItem);
			this.listView.DragDrop += new DragEventHandler(this.ListView_DragDrop);
			this.listView.MouseMove += new MouseEventHandler(this.ListView_MouseMove);
			this.listView.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.ListView_RetrieveVirtualItem);
			this.listView.KeyDown += new KeyEventHandler(this.ListView_KeyDown);
			this.listView.ItemDrag += new ItemDragEventHandler(this.ListView_ItemDrag);
			this.listView.DragOver += new DragEventHandler(this.ListView_DragOver);
			// 
			// col
			// 
			resources.ApplyResources(this.col, "col");
			// 
			// VirtualMultiSelectTreeView
			// 
			this.Controls.Add(this.listView);
			this.DoubleBuffered = true;
			this.Name = "VirtualMultiSelectTreeView";
			this.ResumeLayout(false);
		}

		private enum ScrollDirection
		{
			Up,
			Down,
			Left,
			Right
		}

		/// <summary>
		/// Node of the loaded tree. children is null while collapsed. subNodeCount holds the number
		/// of visible descendant rows, kept equal to the sum of each child's count plus one. The
		/// node listens to its item's Refreshed event to rebuild its children.
		/// </summary>
		private sealed class TreeItem : IDisposable
		{
			/// <summary>
			/// Shared by every collapsed node as its Children, so callers can iterate without null
			/// checks. It is only read here; Expand builds a new collection instead.
			/// </summary>
			private static readonly ReplaceableKeyedCollection<CachedItem, TreeItem> EmptyChildren =
				new ReplaceableKeyedCollection<CachedItem, TreeItem>(KeyGetter);

			private CachedItemReference<CachedItem> item;
			private ReplaceableKeyedCollection<CachedItem, TreeItem> children;
			private int subNodeCount;
			private TreeItem parent;
			private bool isDisposed;

			public event EventHandler SubNodeCountChanged;

			public event EventHandler ReDraw;

			public TreeItem(CachedItem item, TreeItem parent)
			{
				this.item = new CachedItemReference<CachedItem>(item);
				this.item.Value.Refreshed += Item_Refreshed;
				this.parent = parent;
				this.subNodeCount = 0;
				this.isDisposed = false;
			}

			public TreeItem Parent
			{
				get
				{
					return parent;
				}
			}

			public CachedItem Item
			{
				get
				{
					return item.Value;
				}
			}

			public bool IsDisposed
			{
				get
				{
					return isDisposed;
				}
			}

			public bool IsExpanded
			{
				get
				{
					return children != null;
				}
			}

			public int SubNodeCount
			{
				get
				{
					return subNodeCount;
				}
				// Pushes the difference to every ancestor, so one change keeps all counts correct.
				// Expanding a node with three children under a top-level row adds 3 to the node,
				// to that row and to the hidden root. An unchanged value bubbles a repaint
				// instead, which Item_Refreshed relies on when a refresh keeps the count.
				private set
				{
					int diff = value - subNodeCount;
					if (diff != 0)
					{
						subNodeCount = value;
						if (Parent != null)
						{
							Parent.SubNodeCount += diff;
						}
						if (SubNodeCountChanged != null)
						{
							SubNodeCountChanged(this, EventArgs.Empty);
						}
					}
					else
					{
						Redraw();
					}
				}
			}

			private static CachedItem KeyGetter(TreeItem item)
			{
				return item.Item;
			}

			public ReplaceableKeyedCollection<CachedItem, TreeItem> Children
			{
				get
				{
					return children ?? EmptyChildren;
				}
			}

			/// <summary>
			/// Adds this item and, in pre-order, every loaded descendant; collapsed nodes
			/// contribute only themselves.
			/// </summary>
			public void GetEntireSubTree(List<CachedItem> items)
			{
				items.Add(Item);
				foreach(TreeItem child in Children)
				{
					child.GetEntireSubTree(items);
				}
			}

			/// <summary>
			/// Finds selected nodes among expanded branches and expands one level below each. The
			/// children of a selected node are not searched, so a selected descendant adds no
			/// second level.
			/// </summary>
			public void ExpandSubTreesFor(CachedItemCollection<CachedItem> selectedItems)
			{
				if (selectedItems.Contains(Item))
				{
					ExpandFirstSubLevelWithUnexpandedChildren(0, FindFirstSubLevelWithUnexpandedChildren(0));
				}
				else if (IsExpanded)
				{
					foreach (TreeItem child in Children)
					{
						child.ExpandSubTreesFor(selectedItems);
					}
				}
			}

			/// <summary>
			/// Expands the unexpanded potential parents at depth bottomLevel below the starting
			/// node. With Int32.MaxValue, meaning nothing is left to expand, it walks the loaded
			/// subtree and expands nothing.
			/// </summary>
			private void ExpandFirstSubLevelWithUnexpandedChildren(int currentLevel, int bottomLevel)
			{
				if (currentLevel > bottomLevel)
				{
					return;
				}
				if (!IsExpanded && Item.PotentiallyHasChildren)
				{
					Expand();
				}
				else
				{
					foreach (TreeItem child in Children)
					{
						child.ExpandFirstSubLevelWithUnexpandedChildren(currentLevel + 1, bottomLevel);
					}
				}
			}

			/// <summary>
			/// Depth of the shallowest node that could be expanded but is not, with 0 being this
			/// node; Int32.MaxValue when there is none. For an expanded node whose children include
			/// one collapsed folder, this gives 1.
			/// </summary>
			private int FindFirstSubLevelWithUnexpandedChildren(int currentLevel)
			{
				if (!IsExpanded && Item.PotentiallyHasChildren)
				{
					return currentLevel;
				}
				int minLevel = Int32.MaxValue;
				foreach (TreeItem child in Children)
				{
					minLevel = Math.Min(minLevel, child.FindFirstSubLevelWithUnexpandedChildren(currentLevel + 1));
				}
				return minLevel;
			}

			/// <summary>
			/// Loads the item's children as collapsed nodes and sets the count to their number,
			/// which propagates upward. On an InformationModelException the error is shown
			/// according to its fault code, and children is reset to null, leaving the node
			/// collapsed.
			/// </summary>
			public void Expand()
			{
				children = new ReplaceableKeyedCollection<CachedItem, TreeItem>(KeyGetter);
				try
				{
					foreach (CachedItem child in Item.Children)
					{
						children.Add(new TreeItem(child, this));
					}
					SubNodeCount = Children.Count;
				}
				catch (InformationModelException e)
				{
					if (e.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
					{
						ErrorDialog.ShowDialog(Resources.IsInformationDesignerName, Resources.IsExUnauthorizedError, e, ErrorDialogPromptModel.Severity.Error);
					}
					else if (e.FaultCode == InformationModelExceptionFaultCode.InternalError)
					{
						DesignerForm.ShowConnectionLostMessage(e);
					}
					else
					{
						DesignerForm.ShowRecoverableExceptionMessage(e, Item, true, Resources.IsGetChildrenFailure, Item.Name);
					}

					children = null;
				}
			}

			/// <summary>
			/// Disposes the loaded children and sets the count to 0, which removes their rows from
			/// every ancestor's count.
			/// </summary>
			public void Collapse()
			{
				if (children != null)
				{
					foreach (TreeItem child in children)
					{
						child.Dispose();
					}
					children.Clear();
					children = null;
				}
				SubNodeCount = 0;
			}

			/// <summary>
			/// Returns the node at row index, where seenNodes is the row of the first child. A
			/// child matches when its row equals index. If index falls within its visible
			/// descendants, the search descends with seenNodes + 1; otherwise it skips the child's
			/// 1 + SubNodeCount rows. With children A (2 descendants) and B, index 3 skips A's
			/// three rows and returns B.
			/// </summary>
			public TreeItem Find(int index, int seenNodes)
			{
				foreach (TreeItem child in Children)
				{
					if (seenNodes == index)
					{
						return child;
					}
					if (seenNodes + 1 + child.SubNodeCount > index)
					{
						return child.Find(index, seenNodes + 1);
					}
					else
					{
						seenNodes += (child.SubNodeCount + 1);
					}
				}
				return null;
			}

			/// <summary>
			/// Collects, in row order, the items whose rows lie between startIndex and endIndex. It
			/// descends only into children whose rows reach startIndex and stops once a subtree
			/// reaches endIndex. The gathered rows are contiguous from startIndex, so startIndex +
			/// items.Count is the next row wanted when descending.
			/// </summary>
			public IEnumerable<CachedItem> Find(int startIndex, int endIndex, int seenNodes)
			{
				List<CachedItem> items = new List<CachedItem>();
				foreach (TreeItem childNode in Children)
				{
					if (seenNodes >= startIndex && seenNodes <= endIndex)
					{
						items.Add(childNode.Item);
					}
					if (seenNodes + childNode.SubNodeCount >= startIndex)
					{
						items.AddRange(childNode.Find(startIndex + items.Count, endIndex, seenNodes + 1));
						if (seenNodes + childNode.SubNodeCount >= endIndex)
						{
							return items;
						}
					}
					seenNodes += (childNode.SubNodeCount + 1);
				}
				return items;
			}

			/// <summary>
			/// Runs once. It disposes the loaded children, unhooks Refreshed and releases the item
			/// reference; afterwards IsDisposed lets ActiveItem drop stale references.
			/// </summary>
			public void Dispose()
			{
				if (!isDisposed)
				{
					if (children != null)
					{
						foreach (TreeItem child in Children)
						{
							child.Dispose();
						}
						children.Clear();
						children = null;
					}

					if (item != null)
					{
						if (item.Value != null)
						{
							item.Value.Refreshed -= Item_Refreshed;
						}
						((IDisposable)item).Dispose();
						item = null;
					}

					parent = null;
					isDisposed = true;
				}
			}

			/// <summary>
			/// Bubbles up to the parentless node, whose ReDraw handler repaints the list.
			/// </summary>
			private void Redraw()
			{
				if (Parent != null)
				{
					Parent.Redraw();
				}
				else
				{
					if (ReDraw != null)
					{
						ReDraw(this, EventArgs.Empty);
					}
				}
			}

			/// <summary>
			/// When an expanded node's item is refreshed, its children are rebuilt in the item's
			/// current order. Existing nodes are reused, so their expansion state and counts
			/// survive, and new children get collapsed nodes. Children whose item became null are
			/// disposed first. Setting the summed count propagates the change, or repaints if it is
			/// equal; a collapsed node only repaints.
			/// </summary>
			private void Item_Refreshed(object sender, EventArgs e)
			{
				if (IsExpanded)
				{
					List<TreeItem> newItems = new List<TreeItem>();
					foreach (TreeItem child in children)
					{
						if (child.Item == null)
						{
							child.Dispose();
						}
					}
					int subNodeCount = 0;
					foreach (CachedItem item in Item.Children)
					{
						TreeItem child;
						if (!children.TryGetValue(item, out child))
						{
							child = new TreeItem(item, this);
						}
						newItems.Add(child);
						subNodeCount += (child.SubNodeCount + 1);
					}
					children.Replace(newItems);
					SubNodeCount = subNodeCount;
				}
				else
				{
					Redraw();
				}
			}
		}

		/// <summary>
		/// ListView with its protected DoubleBuffered property switched on, to reduce flicker from
		/// owner drawing.
		/// </summary>
		private sealed class DoubleBufferedListView : ListView
		{
			public DoubleBufferedListView()
			{
				this.DoubleBuffered = true;
			}
		}
	}
}
