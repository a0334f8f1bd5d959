/*
 * Shows a loaded hierarchy as a flat list of visible rows with tri-state checkboxes.
 * UpdateViewNodes walks the loader's CurrentData, keeps only the rows of expanded branches, and
 * writes each row's position into the node's ViewIndex. The check methods change the node flags
 * first and then patch the CheckState of the matching rows through that ViewIndex, so the rows
 * stay in step without a rebuild. Expanding a node can load more children through the loader, and
 * adapter failures are reported through the Error event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Nodes are compared by data value and ancestry, so the base class can keep the checked rows
	/// after ViewNodes is rebuilt.
	/// </summary>
	internal class HierarchyTreeViewModel : VirtualTreeViewModel
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (HierarchyTreeViewModel));

		private readonly IHierarchyLoader selectData;
		private readonly CancellationToken cancellation;
		private readonly bool isMultiSelect;

		public HierarchyTreeViewModel(IHierarchyLoader selectData, CancellationToken cancellation, bool isMultiSelect = true)
			: base(new CubeNodeEqualityComparer())
		{
			this.cancellation = cancellation;
			this.selectData = selectData;
			this.isMultiSelect = isMultiSelect;

			// The selection is still empty here, so the getter already returns -1 and the setter
			// does nothing.
			SelectedIndex = -1;
			UpdateViewNodes();
		}
		public event EventHandler<EventArgs<DataAdapterException>> Error;

		/// <summary>
		/// Updates this class with the latest data in <see cref="IHierarchyLoader.CurrentData"/>.
		/// </summary>
		public void NotifyNewDataAvailable()
		{
			UpdateViewNodes();
		}

		public void SetChecked(DataHierarchyNode hierarchyNode, bool isChecked)
		{
			hierarchyNode.IsSelected = true;
			hierarchyNode.IsLimited = false;

			if (hierarchyNode.ViewIndex > 0)
			{
				// This only patches the visible row; CheckChildren and CheckParents then update
				// the subtree and the ancestors.
				ViewNodes[hierarchyNode.ViewIndex].CheckState = isChecked ? VirtualTreeViewNodeCheckState.Checked : VirtualTreeViewNodeCheckState.Unchecked;
			}

			CheckChildren(hierarchyNode, isChecked);

			CheckParents(hierarchyNode);

			OnUpdated(EventArgs.Empty);
		}
		protected override bool HasCheckBoxesCore()
		{
			return true;
		}
		protected override void SetCheckedCore(int index, bool isChecked)
		{
			if (!isMultiSelect)
			{
				// In single-select mode, clearing the whole tree first leaves at most the clicked
				// node's branch checked.
				CheckAll(false);
			}

			var hierarchyNode = (DataHierarchyNode) ViewNodes[index].Tag;

			SetChecked(hierarchyNode, isChecked);
		}
		protected override void CollapseCore(int index)
		{
			var hierarchyNode = (DataHierarchyNode) ViewNodes[index].Tag;
			hierarchyNode.IsExpanded = false;

			// Clearing ViewIndex across the collapsed subtree stops later check updates from
			// writing into rows that no longer belong to it; the rebuild then gives indexes only
			// to the rows that are still visible.
			DetachChildrenFromViewList(hierarchyNode);

			UpdateViewNodes();
		}

		protected override void ExpandCore(int index)
		{
			try
			{
				var hierarchyNode = (DataHierarchyNode) ViewNodes[index].Tag;
				hierarchyNode.IsExpanded = true;

				if (hierarchyNode.HasMoreChildren)
				{
					// The loader fills in the remaining children of this node under CurrentData,
					// and the rebuild below then picks them up.
					selectData.LoadData(hierarchyNode, cancellation);
				}

				UpdateViewNodes();
			}
			catch (DataAdapterException e)
			{
				Log.Error(e);
				OnError(new EventArgs<DataAdapterException>(e));
			}
			catch (OperationCanceledException)
			{
			}
		}
		protected override void CheckAllCore()
		{
			CheckAll(true);
		}
		protected override void UncheckOthersCore(int index)
		{
			CheckAll(false);

			// Goes through the public entry point, so the call reaches SetCheckedCore and so
			// checks this node's subtree and updates its ancestors.
			base.SetChecked(index, true);
		}

		protected virtual void OnError(EventArgs<DataAdapterException> e)
		{
			if (Error != null)
			{
				Error(this, e);
			}
		}

		private static VirtualTreeViewNode ToVirtualTreeViewNode(DataHierarchyNode node)
		{
			return new VirtualTreeViewNode
			{
				Text = node.Text,
				CheckState = GetCheckState(node),
				IsExpanded = node.IsExpanded,
				Level = node.Level,
				HasChildren = node.Children.Count > 0 || node.HasMoreChildren,
				Tag = node
			};
		}
		private static VirtualTreeViewNodeCheckState GetCheckState(DataHierarchyNode node)
		{
			if (node.IsSelected)
			{
				// A node that is selected but limited is only partly covered and shows as Mixed.
				return node.IsLimited ? VirtualTreeViewNodeCheckState.Mixed : VirtualTreeViewNodeCheckState.Checked;
			}
			return VirtualTreeViewNodeCheckState.Unchecked;
		}

		private static void DetachChildrenFromViewList(DataHierarchyNode dataHierarchyNode)
		{
			// Each node in the subtree is marked as having no visible row.
			HierarchyNodeTraverser.Traverse(dataHierarchyNode, node => { node.ViewIndex = -1; });
		}

		private void CheckAll(bool isChecked)
		{
			HierarchyNodeTraverser.Traverse(selectData.CurrentData, n =>
			{
				n.IsSelected = isChecked;
				n.IsLimited = false;

				if (n.ViewIndex != -1)
				{
					ViewNodes[n.ViewIndex].CheckState = isChecked ? VirtualTreeViewNodeCheckState.Checked : VirtualTreeViewNodeCheckState.Unchecked;
				}
			});
		}
		private void CheckChildren(DataHierarchyNode dataHierarchyNode, bool isChecked)
		{
			HierarchyNodeTraverser.Traverse(dataHierarchyNode, node =>
			{
				node.IsSelected = isChecked;
				node.IsLimited = false;

				if (node.ViewIndex != -1)
				{
					ViewNodes[node.ViewIndex].CheckState = isChecked ? VirtualTreeViewNodeCheckState.Checked : VirtualTreeViewNodeCheckState.Unchecked;
				}
			});
		}
		/// <summary>
		/// Works upward from the node's parent. A parent counts as selected if any child is
		/// selected, and as limited if any child is unselected or limited. Limited is cleared when
		/// the parent is not selected. For example, children [Checked, Unchecked] give Mixed, two
		/// Checked children give Checked, and no selected child gives Unchecked.
		/// </summary>
		private void CheckParents(DataHierarchyNode hierarchyNode)
		{
			var parent = hierarchyNode.Parent;
			while (parent != null)
			{
				parent.IsSelected = false;
				parent.IsLimited = false;
				foreach (DataHierarchyNode child in parent.Children)
				{
					if (child.IsSelected)
					{
						parent.IsSelected = true;
					}
					if (!child.IsSelected || child.IsLimited)
					{
						parent.IsLimited = true;
					}
				}
				if (parent.IsSelected == false)
				{
					parent.IsLimited = false;
				}

				// The top-level node (CurrentData) has no row, because UpdateViewNodes starts from
				// its children.
				if (parent.Parent != null)
				{
					ViewNodes[parent.ViewIndex].CheckState = GetCheckState(parent);
				}

				parent = parent.Parent;
			}
		}
		private void UpdateViewNodes()
		{
			var viewNodes = new List<VirtualTreeViewNode>();
			int viewIndex = 0;

			foreach (DataHierarchyNode node in selectData.CurrentData.Children)
			{
				// iterative traverse, preorder, only expanded nodes
				var stack = new Stack<DataHierarchyNode>();
				stack.Push(node);
				while (stack.Count > 0)
				{
					DataHierarchyNode current = stack.Pop();

					current.ViewIndex = viewIndex++;
					viewNodes.Add(ToVirtualTreeViewNode(current));

					// Children are pushed in reverse so the first child is popped first. For
					// example, expanded A with children B and C pushes C and then B, which gives
					// A=0, B=1, C=2.
					if (current.IsExpanded)
					{
						for (int i = current.Children.Count - 1; i >= 0; i--)
						{
							stack.Push(current.Children[i]);
						}
					}
				}
			}

			// Assigning ViewNodes makes the base setter remap the selection and raise Updated.
			ViewNodes = viewNodes;
		}

		private class CubeNodeEqualityComparer : IEqualityComparer<VirtualTreeViewNode>
		{
			public bool Equals(VirtualTreeViewNode x, VirtualTreeViewNode y)
			{
				return Equals(x.Tag as DataHierarchyNode, y.Tag as DataHierarchyNode);
			}

			public int GetHashCode(VirtualTreeViewNode obj)
			{
				// The hash uses only the node's own value; equal nodes share a value, so equal
				// nodes get equal hashes.
				var value = GetValue(obj);
				return value != null ? value.GetHashCode() : 0;
			}

			private static object GetValue(VirtualTreeViewNode node)
			{
				return ((DataHierarchyNode) node.Tag).DataValue.Value;
			}
			private bool Equals(DataHierarchyNode x, DataHierarchyNode y)
			{
				if (x == null && y == null)
					return true;

				if (x == null || y == null)
					return false;

				// Equals on the parents calls this method again, so the comparison goes up the
				// ancestor chain. Two nodes match only if they and every pair of ancestors have
				// equal values, and both chains end at null together.
				return Equals(x.DataValue.Value, y.DataValue.Value) && Equals(x.Parent, y.Parent);
			}
		}
	}
}
