/*
 * Builds a tree from a flat list of hierarchy members and flattens the visible part into ViewNodes
 * for the base virtual tree view. A node is visible when it passes the current search and all its
 * ancestors are expanded. The selection is kept as a set of member unique identifiers.
 * ApplySelection pushes that set onto checkbox states in multi-selection mode, or onto
 * SelectedIndex in single-selection mode. SelectedValue turns each identifier into a value that
 * carries its ancestor lineage. rootNode stays null until HierarchyMembers is set, and Search,
 * SetCheckedCore and CheckAllCore dereference it without a check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.SapBw;

namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	internal sealed class HierarchyMembersTreeViewModel : VirtualTreeViewModel
	{
		private readonly bool multiSelection;
		/// <summary>
		/// Keyed by UniqueIdentifier. CreateMemberVariableValue uses it to resolve selected ids and
		/// to walk parent ids.
		/// </summary>
		private IReadOnlyDictionary<string, MemberInfo> hierarchyMembersLookup;
		/// <summary>
		/// Top node returned by BuildHierarchy. Its children are the displayed top-level members,
		/// and RebuildViewNodes skips any node whose Member is null.
		/// </summary>
		private TreeNode rootNode;
		private StandardValueDisplayFormat valueFormatter;
		private bool isFiltered;
		/// <summary>
		/// Set around the model's own writes to ViewNodes and SelectedIndex, so that
		/// OnSelectionChangedCore does not treat them as user selections.
		/// </summary>
		private bool isUpdatingTreeView;

		/// <summary>
		/// In multi-selection mode this holds the topmost covered nodes only. SetNodeSelected
		/// replaces a set of fully selected siblings with their parent, except directly under the
		/// root, so a checked id also stands for all its descendants.
		/// </summary>
		private ISet<string> selectedValues = new HashSet<string>();


		public HierarchyMembersTreeViewModel(bool multiSelection)
		{
			this.multiSelection = multiSelection;
			RebuildViewNodes();
		}


		public event EventHandler SelectedValueChanged;


		public IList<MemberInfo> HierarchyMembers
		{
			set
			{
				isFiltered = false;

				// ToDictionary throws if two members share a UniqueIdentifier.
				hierarchyMembersLookup = value.ToDictionary(mi => mi.UniqueIdentifier);
				rootNode = BuildTreeNodes(value);
				// Texts must exist before any Search, because filtering matches against
				// TreeViewNode.Text.
				rootNode.Traverse(node => node.UpdateText(valueFormatter));

				RebuildViewNodes();
				// This runs after RebuildViewNodes because single-selection mode looks up the
				// selected node's index in the rebuilt ViewNodes.
				ApplySelection();
				OnUpdated(EventArgs.Empty);
			}
		}


		/// <summary>
		/// Gets the selected value or <c>null</c> if no value is selected.
		/// For multi-selection views, this returns items' values that are parents of selected items in their lineage.
		/// </summary>
		public VariableValue SelectedValue
		{
			get
			{
				if (!selectedValues.Any())
					return null;

				if (multiSelection)
				{
					// Each id expands into its own lineage. A selected parent is therefore
					// returned as one value, not as its children.
					return new MultiMemberVariableValue(selectedValues
															.Select(CreateMemberVariableValue)
															.ToList());
				}

				return CreateMemberVariableValue(selectedValues.First());
			}
			set
			{
				if (value == null)
				{
					selectedValues.Clear();
				}
				else
				{
					// If no tree is loaded yet, the new set is applied later by the
					// HierarchyMembers setter.
					selectedValues = new HashSet<string>(value.Identifiers);

					if (IsPopulated)
					{
						ApplySelection();
						OnUpdated(EventArgs.Empty);
					}
				}
			}
		}

		public StandardValueDisplayFormat ValueDisplayStyle
		{
			get { return valueFormatter; }
			set
			{
				valueFormatter = value;

				if (IsPopulated)
				{
					rootNode.Traverse(node => node.UpdateText(valueFormatter));
					OnUpdated(EventArgs.Empty);
				}
			}
		}


		private bool IsPopulated
		{
			get { return rootNode != null; }
		}


		/// <summary>
		/// An empty or null text clears the filter. Any other text keeps a node when its text
		/// contains the search text, ignoring case in the current culture, or when any descendant
		/// matches. All nodes are expanded while filtering.
		/// </summary>
		public void Search(string searchText)
		{
			if (string.IsNullOrEmpty(searchText))
			{
				isFiltered = false;
				
				// Restores the expansion state that SetExpanded recorded while no filter was
				// active.
				foreach (TreeNode treeNode in rootNode.EnumeratePreOrder())
				{
					treeNode.TreeViewNode.IsExpanded = treeNode.IsExpandedWhenUnfiltered;
					treeNode.IsIncludedInCurrentFiltering = true;
				}
			}
			else
			{
				isFiltered = true;

				// Post-order is required because a parent's inclusion reads its children's flags.
				// For example, with "ber", "Berlin" matches, so its parent "Germany" is kept too.
				// The root is always kept.
				foreach (TreeNode treeNode in rootNode.EnumeratePostOrder())
				{
					treeNode.TreeViewNode.IsExpanded = true;
					treeNode.IsIncludedInCurrentFiltering = treeNode == rootNode ||
					                                        (treeNode.Children != null && treeNode.Children.Any(c => c.IsIncludedInCurrentFiltering)) ||
					                                        (Strings.Contains(treeNode.TreeViewNode.Text, searchText, StringComparison.CurrentCultureIgnoreCase));
				}
			}

			RebuildViewNodes();
			OnUpdated(EventArgs.Empty);
		}


		protected override void SetCheckedCore(int index, bool isChecked)
		{
			// Tag points back to the owning TreeNode, which maps a view row to the model node.
			TreeNode node = (TreeNode) ViewNodes[index].Tag;
			SetNodeSelected(node, isChecked);

			ApplySelection();
			OnUpdated(EventArgs.Empty);
			OnSelectedValueChanged(EventArgs.Empty);
		}


		/// <summary>
		/// Only single-selection mode follows the row selection. Multi-selection is driven by
		/// checkboxes instead.
		/// </summary>
		protected override void OnSelectionChangedCore()
		{
			if (multiSelection || isUpdatingTreeView)
				return;

			selectedValues.Clear();

			if (SelectedIndex >= 0)
			{
				TreeNode node = (TreeNode) ViewNodes[SelectedIndex].Tag;
				selectedValues.Add(node.Member.UniqueIdentifier);
			}

			OnSelectedValueChanged(EventArgs.Empty);
		}


		protected override void CollapseCore(int index)
		{
			SetExpanded(index, false);
		}


		protected override void ExpandCore(int index)
		{
			SetExpanded(index, true);
		}


		protected override void CheckAllCore()
		{
			selectedValues.Clear();

			// Selecting every top-level node covers the whole tree, because a selected id stands
			// for its descendants.
			foreach (TreeNode node in rootNode.Children)
				selectedValues.Add(node.Member.UniqueIdentifier);

			ApplySelection();
			OnUpdated(EventArgs.Empty);
			OnSelectedValueChanged(EventArgs.Empty);
		}


		protected override void UncheckOthersCore(int index)
		{
			TreeNode node = (TreeNode) ViewNodes[index].Tag;
			selectedValues.Clear();
			selectedValues.Add(node.Member.UniqueIdentifier);

			ApplySelection();
			OnUpdated(EventArgs.Empty);
			OnSelectedValueChanged(EventArgs.Empty);
		}


		protected override bool HasCheckBoxesCore()
		{
			return multiSelection;
		}


		/// <summary>
		/// Only the parentless node starts expanded and remembers itself as expanded. As a result,
		/// just the first level of members is visible after loading.
		/// </summary>
		private static TreeNode BuildTreeNodes(IList<MemberInfo> allHierarchyMembers)
		{
			TreeNode CreateNode(MemberInfo hierarchyMember, TreeNode parent)
			{
				var node = new TreeNode(hierarchyMember, parent)
				{
					IsIncludedInCurrentFiltering = true,
					IsExpandedWhenUnfiltered = parent == null
				};

				if (parent == null)
					node.TreeViewNode.IsExpanded = true;

				return node;
			}

			return MemberInfo.BuildHierarchy<TreeNode>(allHierarchyMembers, CreateNode, (node1, node2) => node1.AddChild(node2));
		}


		private MemberVariableValue CreateMemberVariableValue(string memberId)
		{
			// The indexer throws if memberId is not among the loaded members.
			MemberInfo member = hierarchyMembersLookup[memberId];

			var lineage = new List<string> { member.UniqueIdentifier };

			string ancestorId = member.ParentUniqueIdentifier;
			// Walks parent ids until one is empty or not in the lookup. For C under B under A,
			// lineage is built as [C, B, A] and is then reversed to A, B, C.
			while (!string.IsNullOrEmpty(ancestorId) && hierarchyMembersLookup.TryGetValue(ancestorId, out MemberInfo ancestor))
			{
				lineage.Add(ancestorId);
				ancestorId = ancestor.ParentUniqueIdentifier;
			}

			return new MemberVariableValue(member.UniqueIdentifier, member.Caption, Enumerable.Reverse(lineage));
		}


		private void SetExpanded(int index, bool isExpanded)
		{
			VirtualTreeViewNode node = ViewNodes[index];
			node.IsExpanded = isExpanded;

			// Expansion done while filtered is not recorded, so clearing the search restores the
			// user's earlier layout.
			if (!isFiltered)
				((TreeNode) node.Tag).IsExpandedWhenUnfiltered = isExpanded;

			RebuildViewNodes();
		}


		/// <summary>
		/// First removes the node and all its descendants from the set. Selecting adds the node
		/// and, if all of its siblings are now selected, recurses to select the parent instead.
		/// Deselecting a node that was only covered by a selected ancestor breaks that ancestor up.
		/// For example, A with children B and C, where A is selected: unchecking B deselects A and
		/// then adds C, leaving {C}.
		/// </summary>
		private void SetNodeSelected(TreeNode node, bool isSelected)
		{
			bool wasNodeSelected = selectedValues.Contains(node.Member.UniqueIdentifier);

			node.Traverse(n => selectedValues.Remove(n.Member.UniqueIdentifier));

			if (isSelected)
			{
				selectedValues.Add(node.Member.UniqueIdentifier);

				// The root is excluded so that top-level nodes are never merged into the virtual
				// root.
				if (node.Parent.Children.All(n => selectedValues.Contains(n.Member.UniqueIdentifier)) && node.Parent != rootNode)
					SetNodeSelected(node.Parent, true);
			}
			else if (!wasNodeSelected)
			{
				bool wasAncestorNodeSelected = node.EnumerateAncestors().Any(n => n.Member != null && selectedValues.Contains(n.Member.UniqueIdentifier));
				if (wasAncestorNodeSelected)
				{
					SetNodeSelected(node.Parent, false);

					foreach (var sibling in node.Parent.Children.Where(n => n != node))
						selectedValues.Add(sibling.Member.UniqueIdentifier);
				}
			}
		}


		private void OnSelectedValueChanged(EventArgs eventArgs)
		{
			SelectedValueChanged?.Invoke(this, eventArgs);
		}


		/// <summary>
		/// Walks the tree in pre-order and adds included nodes. It only descends into nodes that
		/// are both included and expanded, so collapsed or filtered-out subtrees are hidden.
		/// </summary>
		private void RebuildViewNodes()
		{
			var viewNodes = new List<VirtualTreeViewNode>();

			rootNode?.TraverseConditionally(
				node =>
					{
						if (node.IsIncludedInCurrentFiltering && node.Member != null)	// Exclude virtual root node
							viewNodes.Add(node.TreeViewNode);

						return node.IsIncludedInCurrentFiltering && node.TreeViewNode.IsExpanded;
					});

			isUpdatingTreeView = true;
			ViewNodes = viewNodes;
			isUpdatingTreeView = false;
		}


		private void ApplySelection()
		{
            if (HasCheckBoxes)
			{
				// Clears all check states before re-marking, so stale checks from the previous
				// selection disappear.
				rootNode.SetChecked(false);

                if (selectedValues.Any())
                {
					// Checking a selected node already checks its whole subtree, so returning
					// false stops the walk from descending into it.
					rootNode.TraverseConditionally(node =>
					{
						if (node.Member != null && selectedValues.Contains(node.Member.UniqueIdentifier))
						{
							node.SetChecked(true);
							return false;
						}

						return true;
					});
				}
			}
			else
			{
				if (selectedValues.Any() == false)
				{
					isUpdatingTreeView = true;
					SelectedIndex = -1;
					isUpdatingTreeView = false;
					return;
				}

				// Only the first id matters here; single-selection mode keeps at most one.
				string selectedUniqueId = selectedValues.First();
				for (int i = 0; i < ViewNodes.Count; i++)
				{
					if (((TreeNode) ViewNodes[i].Tag).Member.UniqueIdentifier == selectedUniqueId)
					{
						isUpdatingTreeView = true;
						SelectedIndex = i;
						isUpdatingTreeView = false;
						return;
					}
				}

				// The node exists but is not visible. If it passes the filter, its ancestors pass
				// too, so expanding them and rebuilding makes it visible, and the recursive call
				// then finds its row. Otherwise SelectedIndex is left unchanged.
				TreeNode selectedNode = rootNode
										.EnumeratePreOrder()
										.FirstOrDefault(n => n.Member != null && n.Member.UniqueIdentifier == selectedUniqueId);
				if (selectedNode != null && selectedNode.IsIncludedInCurrentFiltering)
				{
					for (TreeNode node = selectedNode.Parent; node != null; node = node.Parent)
						node.TreeViewNode.IsExpanded = true;

					RebuildViewNodes();
					ApplySelection();
				}
			}
		}


		/// <summary>
		/// Pairs a member with its view node. The view node's Level is one deeper than the
		/// parent's, and its Tag points back to this TreeNode.
		/// </summary>
		private class TreeNode
		{
			private List<TreeNode> children;

			public TreeNode(MemberInfo hierarchyMember, TreeNode parent)
			{
				Member = hierarchyMember;
				Parent = parent;

				TreeViewNode = new VirtualTreeViewNode
				{
					Level = ((parent != null) ? parent.TreeViewNode.Level + 1 : 0),
					Tag = this
				};
			}


			public MemberInfo Member { get; }

			public TreeNode Parent { get; }

			public VirtualTreeViewNode TreeViewNode { get; }

			/// <summary>
			/// Stays null until the first AddChild, which also sets HasChildren. Callers check for
			/// null to detect leaves.
			/// </summary>
			public IList<TreeNode> Children => children;

			public bool IsIncludedInCurrentFiltering { get; set; }

			public bool IsExpandedWhenUnfiltered { get; set; }


			public void AddChild(TreeNode child)
			{
				if (children == null)
				{
					children = new List<TreeNode>();
					TreeViewNode.HasChildren = true;
				}

				children.Add(child);
			}


			/// <summary>
			/// Sets the whole subtree to one state, then walks up the ancestors. Once any ancestor
			/// has a child in a different state, the flag stays set and every higher ancestor
			/// becomes Mixed. For example, checking B under A, where A also has an unchecked child
			/// C, makes A Mixed, and the root above A Mixed as well.
			/// </summary>
			public void SetChecked(bool isChecked)
			{
				Traverse(n => { n.TreeViewNode.CheckState = (isChecked ? VirtualTreeViewNodeCheckState.Checked : VirtualTreeViewNodeCheckState.Unchecked); });

				bool hasCheckedDescendents = isChecked;
				bool hasNotCheckedDescendents = !isChecked;
				for (TreeNode node = Parent; node != null; node = node.Parent)
				{
					if (isChecked)
					{
						hasNotCheckedDescendents = hasNotCheckedDescendents || node.Children.Any(c => c.TreeViewNode.CheckState != VirtualTreeViewNodeCheckState.Checked);
						node.TreeViewNode.CheckState = hasNotCheckedDescendents ? VirtualTreeViewNodeCheckState.Mixed : VirtualTreeViewNodeCheckState.Checked;
					}
					else
					{
						hasCheckedDescendents = hasCheckedDescendents || node.Children.Any(c => c.TreeViewNode.CheckState != VirtualTreeViewNodeCheckState.Unchecked);
						node.TreeViewNode.CheckState = hasCheckedDescendents ? VirtualTreeViewNodeCheckState.Mixed : VirtualTreeViewNodeCheckState.Unchecked;
					}
				}
			}


			public void UpdateText(StandardValueDisplayFormat formatter)
			{
				// Nodes without a real member get empty text. When a formatter is set it combines
				// caption and identifier; otherwise the caption alone is shown.
				if (Member == null || Member == MemberInfo.Empty)
					TreeViewNode.Text = string.Empty;
				else if (formatter != null)
					TreeViewNode.Text = formatter.Format(Member.Caption, Member.UniqueIdentifier);
				else
					TreeViewNode.Text = Member.Caption;
			}


			/// <summary>
			/// Enumerates nodes using pre-order depth-first technique, i.e. node first and then node's children.
			/// </summary>
			/// <returns>A collection of <see cref="TreeNode"/></returns>
			public IEnumerable<TreeNode> EnumeratePreOrder()
			{
				var stack = new Stack<TreeNode>(new[] {this});

				do
				{
					TreeNode node = stack.Pop();
					yield return node;

					if (node.Children != null)
					{
						// Children are pushed in reverse so that the first child is popped, and
						// yielded, first.
						foreach (TreeNode child in node.Children.Reverse())
							stack.Push(child);
					}
				}
				while (stack.Any());
			}


			/// <summary>
			/// Enumerates nodes using post-order depth-first technique, i.e. node's children first and then node.
			/// </summary>
			/// <returns>A collection of <see cref="TreeNode"/></returns>
			public IEnumerable<TreeNode> EnumeratePostOrder()
			{
				TreeNode lastVisitedNode = null;
				var stack = new Stack<TreeNode>(new[] {this});

				do
				{
					TreeNode node = stack.Peek();

					// A node is yielded when it is a leaf, or when the last yielded node is one of
					// its children. Because children are pushed in reverse, its last child is
					// yielded just before it.
					if (node.Children == null || node.Children.Contains(lastVisitedNode))
					{
						stack.Pop();
						yield return node;
						lastVisitedNode = node;
					}
					else
					{
						foreach (TreeNode child in node.Children.Reverse())
							stack.Push(child);
					}
				}
				while (stack.Any());
			}


			/// <summary>
			/// Enumerates through ancestors until the root is reached. This nodes itself is not included in enumeration.
			/// </summary>
			/// <returns>A collection of <see cref="TreeNode"/></returns>
			public IEnumerable<TreeNode> EnumerateAncestors()
			{
				TreeNode node = Parent;

				while (node != null)
				{
					yield return (node);
					node = node.Parent;
				}
			}


			public void Traverse(Action<TreeNode> action)
			{
				foreach (TreeNode node in EnumeratePreOrder())
					action(node);
			}


			/// <summary>
			/// Pre-order walk in which the callback's return value decides whether that node's
			/// children are visited.
			/// </summary>
			public void TraverseConditionally(Func<TreeNode, bool> func)
			{
				var stack = new Stack<TreeNode>(new[] {this});

				do
				{
					TreeNode node = stack.Pop();
					if (func(node) && node.Children != null)
					{
						foreach (TreeNode child in node.Children.Reverse())
							stack.Push(child);
					}
				}
				while (stack.Any());
			}
		}
	}
}
