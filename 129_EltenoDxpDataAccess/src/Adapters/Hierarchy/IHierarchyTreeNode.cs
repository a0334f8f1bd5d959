using System.Collections.Generic;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters.Hierarchy {

	/// <summary>
	/// Interface for all hierarchy tree nodes
	/// </summary>
	/// <typeparam name="T">The concrete type of the node.</typeparam>
	[DataAccessApi]
	public interface IHierarchyTreeNode<out T> where T : class, IHierarchyTreeNode<T> {

		/// <summary>
		/// The enumerable view of child nodes under the current node.
		/// </summary>
		IEnumerable<T> ChildrenEnumerable { get; }

		/// <summary>
		/// The parent of this node. <see langword="null"/> if this is the root node.
		/// </summary>
		T? Parent { get; }

		/// <summary>
		/// The text displayed for this node to the user.
		/// </summary>
		string? Text { get; }

		/// <summary>
		/// The content of this node.
		/// </summary>
		T Content { get; }
	}
}
