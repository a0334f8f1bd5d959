/*
 * An immutable tree of values, built in one recursive pass from a MutableValuesNode builder, with
 * each node's parent link set as it is created. AsMutable turns any node back into builder form by
 * copying the whole tree from the root, then returns the copy that sits where this node did.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy {

	[ImmutableObject(true)]
	[DataAccessApi]
	public sealed class ValuesNode : IHierarchyTreeNode<ValuesNode> {

		/// <summary>
		/// Filled once in the constructor and wrapped read-only, so the tree's shape can't change
		/// after it is built.
		/// </summary>
		readonly ReadOnlyCollection<ValuesNode> children;

		readonly string? text;
		readonly string? invariantText;
		readonly object? value;

		readonly ValuesNode? parent;

		readonly bool hasMoreChildren;


		/// <summary>
		/// Recursive: each child builder's Content is built with this node as its parent, so the
		/// whole subtree exists before the constructor returns.
		/// </summary>
		private ValuesNode(MutableValuesNode builder, ValuesNode? parent) {
			text = builder.Text;
			value = builder.Value;
			invariantText = builder.InvariantText;
			this.parent = parent;

			var childrenInner = new List<ValuesNode>();
			foreach (var childBuilder in builder.Children) {
				childrenInner.Add(new ValuesNode(childBuilder.Content, this));
			}
			children = new ReadOnlyCollection<ValuesNode>(childrenInner);

			hasMoreChildren = builder.HasMoreChildren;
		}


		public string? Text => text;


		public ValuesNode? Parent => parent;


		/// <summary>
		/// A node is its own content, which satisfies the IHierarchyTreeNode contract.
		/// </summary>
		public ValuesNode Content => this;


		public object? Value => value;


		public string? InvariantText => invariantText;


		public ReadOnlyCollection<ValuesNode> Children => children;


		public IEnumerable<ValuesNode> ChildrenEnumerable => children;


		public bool HasMoreChildren => hasMoreChildren;


		/// <summary>
		/// Copies only the value, both texts and the more-children flag; AsMutable adds the
		/// children.
		/// </summary>
		public MutableValuesNode ShallowCopy {
			get {
				return new MutableValuesNode {
					Value = Value,
					Text = Text,
					InvariantText = InvariantText,
					HasMoreChildren = HasMoreChildren
				};
			}
		}


		/// <summary>
		/// Returns this node as mutable type. The entire tree will be copied.
		/// </summary>
		public MutableValuesNode AsMutable() {

			// Find index path to root. Since the entire tree must be copied we only need this for returning the specific node.
			var path = new List<int>();
			// Walks up to the root, recording this node's index under each parent. For the third
			// child of the root's first child, the path is [2, 0], which is reversed later.
			var parentNode = this;
			while (parentNode.Parent != null) {
				path.Add(parentNode.Parent.Children.IndexOf(parentNode));
				parentNode = parentNode.Parent;
			}

			// Copy the full tree
			var result = parentNode.ShallowCopy;
			// Breadth-first copy that pairs each original node with its copy, so children are
			// appended in their original order and the recorded indexes still point at the
			// matching copies.
			var nodes = new Queue<KeyValuePair<ValuesNode, MutableValuesNode>>();
			nodes.Enqueue(new KeyValuePair<ValuesNode, MutableValuesNode>(parentNode, result));
			while (nodes.Count > 0) {
				var parentPair = nodes.Dequeue();
				foreach (var childNode in parentPair.Key.ChildrenEnumerable) {
					var childCopy = childNode.ShallowCopy;
					parentPair.Value.Children.Add(childCopy);
					nodes.Enqueue(new KeyValuePair<ValuesNode, MutableValuesNode>(childNode, childCopy));
				}
			}

			// Path hits correct copied node
			var finalResult = result;
			// Replays the path from the root down, e.g. [0, 2]: first child, then its third child.
			foreach (var childIndexInPath in path.Reverse<int>()) {
				finalResult = finalResult.Children[childIndexInPath];
			}

			return finalResult;
		}


		/// <summary>
		/// The only way to create a tree here; the root gets a null parent.
		/// </summary>
		internal static ValuesNode CreateRoot(MutableValuesNode builder) {
			return new ValuesNode(builder, null);
		}

	}
}
