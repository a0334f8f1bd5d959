using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy
{
	/// <summary>
	/// Mutable node for building a tree.
	/// </summary>
	[DataAccessApi]
	public sealed class MutableValuesNode : MutableNode<MutableValuesNode>
	{
		///  <summary>
		///  The text of the node.
		///  </summary>
		public override string Text { get; set; }

		/// <summary>
		/// The text of the node in invariant form (i.e. same independently of the underlying culture).
		/// </summary>
		public string InvariantText { get; set; }

		/// <summary>
		/// The value of the node, can be <code>null</code>.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Indicates there are more children that are not retrieved yet.
		/// </summary>
		public bool HasMoreChildren { get; set; }

		/// <summary>
		/// Cast.
		/// </summary>
		public override MutableValuesNode Content => this;

		internal bool IsSelected { get; set; }

		internal bool IsExpanded { get; set; }

		internal int ViewIndex { get; set; }

		/// <summary>
		/// Creates a shallow copy of the node. I.e all properties are copied (except parent, children).
		/// </summary>
		/// <returns></returns>
		public MutableValuesNode CreateShallowCopy()
		{
			return new MutableValuesNode
			{
				Value = Value,
				Text = Text,
				InvariantText = InvariantText,
				IsMarked = IsMarked,
				IsAlwaysExpanded = IsAlwaysExpanded,
				IsExpanded = IsExpanded,
				IsSelected = IsSelected,
				ViewIndex = ViewIndex,
				HasMoreChildren = HasMoreChildren,
			};
		}

		/// <summary>
		/// Convert to an immutable node. Calling this method on a node that does not have all its ancestors
		/// lined up up to the root (for instance, a clone that has not been added to a tree) will lead to
		/// an exception.
		/// </summary>
		/// <returns>The converted node</returns>
		/// <exception cref="System.InvalidOperationException">Child missing in ancestor node</exception>
		public ValuesNode AsImmutable()
		{
			// Records the child index at each level from this node up to the root, then follows
			// them down in the new immutable tree. Index lookups use value equality, so a sibling
			// with an equal Value can be matched first.
			var path = new List<int>();

			var mutableNode = this;
			while (mutableNode.Parent != null)
			{
				// IndexOf returns -1 when an ancestor no longer contains the node, and the later
				// index lookup then throws.
				path.Add(mutableNode.Parent.Children.IndexOf(mutableNode));
				mutableNode = mutableNode.Parent;
			}

			var root = ValuesNode.CreateRoot(mutableNode);
			// iterate in reverse order
			foreach (var childIndex in path.Reverse<int>())
			{
				root = root.Children[childIndex];
			}

			return root;
		}
	}
}
