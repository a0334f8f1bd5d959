using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Generalized version of HierarchyPromptViewModel.HierarchyLoader. To be used by
	/// a "prompt-unaware" control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConnectionPromptHierarchyLoader : IHierarchyLoader
	{
		private readonly Func<ValuesNode, ValuesNode> getDataForPrompt;
		private readonly DataHierarchyNode rootNode;

		/// <summary>
		/// Creates a generalized hierarchy loader that is independent of a prompt model.
		/// </summary>
		/// <param name="getDataForPrompt">A function that can be applied to a branch to retrieve new nodes of data for that
		/// branch. See <see cref="ConnectionPromptModel.GetDataForPrompt"/> for more.</param>
		/// <param name="rootNode">The root node of the underlying hierarchy data.</param>
		public ConnectionPromptHierarchyLoader(Func<ValuesNode, ValuesNode> getDataForPrompt, DataHierarchyNode rootNode)
		{
			this.getDataForPrompt = getDataForPrompt;
			this.rootNode = rootNode;
		}

		/// <summary>
		/// Gets the root node of the hierarchy.
		/// </summary>
		public DataHierarchyNode CurrentData => rootNode;

		/// <summary>
		/// Loads child nodes for a given node.
		/// </summary>
		/// <param name="node"> Parent node to load child nodes for.</param>
		/// <param name="cancellation">Cancellation token.</param>
		public void LoadData(DataHierarchyNode node, CancellationToken cancellation)
		{
			Robustness.ValidateArgumentNotNull("node", node);
			Robustness.ValidateArgumentSatisfiesCondition(
				node.Parent != null,
				"node",
				"Node should have a parent.");

			// The branch is copied into adapter nodes so the data function sees only text, value
			// and the more-children flag, without selection state.
			var nodeForAdapter = node.ConvertBranch(n =>
			{
				var newNode = new MutableValuesNode
				{
					Text = n.Text,
					InvariantText = n.InvariantText,
					HasMoreChildren = n.HasMoreChildren,
					Value = n.DataValue.Value
				};
				return newNode;
			});

			var nodeFromAdapter = getDataForPrompt(nodeForAdapter.AsImmutable());
			AddNewChildren(node, nodeFromAdapter, node.DataValue.Key);
		}

		/// <summary>
		/// Gets the set of values currently selected in the prompt.
		/// </summary>
		/// <returns>Set of prompt values.</returns>
		public HashSet<PromptValue> GetSelectedValues()
		{
			var listOfSelectedValues = new HashSet<PromptValue>();

			CurrentData.Traverse(
				(node, path) =>
				{
					// A selected, unlimited node stands for its whole subtree, so its descendants
					// are not added separately.
					if (node.Content.IsSelected && !node.Content.IsLimited)
					{
						// The root is a container and never becomes a value.
						if (node.Parent == null)
						{
							return;
						}

						var value = new MutablePromptValue
						{
							Value = node.Content.DataValue.Value,
							DisplayName = node.Text,
							InvariantDisplayName = node.Content.InvariantText
						};

						// The path skips the root index so each entry names a real ancestor by
						// value.
						foreach (var prompthierarchyItem in EnumeratePathTree(CurrentData, path.Skip(1)).Select(n => n.DataValue.Value.ToString()))
						{
							value.Path.Add(prompthierarchyItem);
						}

						listOfSelectedValues.Add(value.AsImmutable());
					}
					return;
				},
				n => n.Parent == null || n.IsSelected && n.IsLimited);

			return listOfSelectedValues;
		}

		private static IEnumerable<DataHierarchyNode> EnumeratePathTree(DataHierarchyNode root, IEnumerable<int> path)
		{
			var currentParent = root;
			foreach (int index in path)
			{
				currentParent = currentParent.Children[index];
				yield return currentParent;
			}
		}

		/// <summary>
		/// Grafts new hierarchy nodes onto an existing hierarchy model by copying the nodes from a new
		/// set of data.
		/// </summary>
		/// <remarks>
		/// Assumes the newNodes contains a root node per branch that requested data.
		/// </remarks>
		private static void AddNewChildren(DataHierarchyNode loadedNode, ValuesNode nodeFromAdapter, DataValueType dataType)
		{
			var nodesToAddChildren = new Dictionary<DataHierarchyNode, IList<ValuesNode>>();

			// Selected values are captured before the tree is rebuilt, keyed by string, so choices
			// survive when the server returns fresh nodes.
			var selectedValues = new HashSet<string>(loadedNode.Enumerate().
				Where(n => n.Content.IsSelected && !n.Content.IsLimited && n.Content.DataValue.Value != null).
				Select(n => n.Content.DataValue.Value.ToString()));

			using (var valuesEnum = nodeFromAdapter.Content.Enumerate().GetEnumerator())
			using (var nodesEnum = loadedNode.Enumerate().GetEnumerator())
			{
				// Both trees are walked in the same depth-first order; a value mismatch at any
				// step means the server data no longer matches what is shown.
				while (valuesEnum.MoveNext() && nodesEnum.MoveNext())
				{
					var value = valuesEnum.Current;
					var node = nodesEnum.Current;
					if (!Equals(value.Content.Value, node.Content.DataValue.Value))
					{
						throw new DataAdapterException(WebControlResources.DataAdapterHierarchyDataOutOfDateError);
					}

					// Only nodes still awaiting children are replaced; their subtrees are skipped
					// in both enumerators so the walk stays aligned.
					if (node.Content.HasMoreChildren)
					{
						nodesToAddChildren.Add(node.Content, value.Content.Children);
						SkipBranch(value, valuesEnum);
						SkipBranch(node, nodesEnum);

						// Set after skipping, since the skip counts the old subtree of this node.
						node.Content.HasMoreChildren = value.Content.HasMoreChildren;
					}
				}
			}

			foreach (var branchPair in nodesToAddChildren)
			{
				var parent = branchPair.Key;
				// Existing children are dropped and rebuilt from the server copy, so any
				// placeholder children vanish.
				parent.Children.Clear();
				IList<DataHierarchyNode> duplicateSelectedNodes = new List<DataHierarchyNode>();
				foreach (var branch in branchPair.Value)
				{
					var newNode = branch.ConvertBranch(
						node =>
						{
							var n = new DataHierarchyNode
							{
								DataValue = new KeyValuePair<DataValueType, object>(dataType, node.Value),
								Text = node.Text,
								InvariantText = node.InvariantText,
								HasMoreChildren = node.HasMoreChildren,
								MetadataNode = null,
								IsSelected = parent.IsSelected || (node.Value != null && selectedValues.Contains(node.Value.ToString()))
							};

							// Nodes selected by value alone, not by inheriting a selected parent,
							// need their descendants and ancestors brought in line afterwards.
							if (n.IsSelected && !parent.IsSelected)
							{
								duplicateSelectedNodes.Add(n);
							}

							return n;
						});

					parent.Children.Add(newNode);
				}

				foreach (DataHierarchyNode duplicateNode in duplicateSelectedNodes)
				{
					duplicateNode.Traverse(n => n.IsSelected = true);
					duplicateNode.TraverseParents(
						p =>
						{
							p.IsSelected = true;
							// An ancestor counts as limited while any child remains unselected
							// or is limited itself; for example one of three children selected
							// gives selected and limited, and so does each ancestor above it.
							p.IsLimited = p.Children.Any(c => !c.IsSelected || c.IsLimited);
						});
				}
			}
		}

		private static void SkipBranch<T>(IHierarchyTreeNode<T> branchRoot, IEnumerator<IHierarchyTreeNode<T>> nodesEnumerator)
			where T : class, IHierarchyTreeNode<T>
		{
			// Skip(1) leaves out the branch root, which the caller has already consumed.
			foreach (var unused in branchRoot.Enumerate().Skip(1))
			{
				nodesEnumerator.MoveNext();
			}
		}
	}
}
