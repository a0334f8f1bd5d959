using System;
using System.Linq;
using Elteno.Dxp.Internal;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Hierarchies {
	/// <summary>
	/// Static class describing the default attributes of a dendrogram node
	/// </summary>
	internal static class DefaultNodeAttributes {
		/// <summary>
		/// The identifier calculation will ensure each node has an unique key
		/// this key is guaranteed to be part of each node
		/// </summary>
		public const string NodeID = "NodeID";
		/// <summary>
		/// Denotes the identifier of the parent node
		/// </summary>
		public const string ParentID = "ParentID";
		/// <summary>
		/// Denotes the node pruning level, values less than 1 indicate that whole branches are collapesed
		/// The most current dendrogram pruning state may be recreated from PruningLevel values
		/// </summary>
		public const string PruningLevel = "PruningLevel";
		/// <summary>
		/// The normalized height of the node
		/// </summary>
		public const string Height = "Height";
		/// <summary>
		/// All dendrograms will have a stable leaf ordering that correctly represents the structure of the dendrogram
		/// </summary>
		public const string LeafOrder = "LeafOrder";
	}
}
