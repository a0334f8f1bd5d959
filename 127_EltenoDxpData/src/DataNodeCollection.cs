using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a collection of nodes.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2,0)]
	[Serializable]
	public abstract class DataNodeCollection : System.Collections.Generic.IEnumerable<DataNode>, ISerializable
	{
		/// <summary>
		/// Internal constructor, so only this assembly can derive through this constructor.
		/// </summary>
		[DoNotUseOutsideAssembly, Protected]
		internal DataNodeCollection() { }

		/// <summary>
		/// Initializes a new instance of the DataNodeCollection class.
		/// Only used for deserialization of serialized formats.
		/// </summary>
		// It is available to make it possible for customers to implement their own derived version of the class.
		// However, they must provide their implementation themselves, since no logic is contained here.
		protected DataNodeCollection(SerializationInfo info, StreamingContext context)
		{
		}

		#region Properties

		/// <summary>
		/// Gets the number of nodes in the collection
		/// </summary>
		public abstract int Count
		{
			// The number of nodes in this collection.
			[ApiVersion("2.0")]
			get; 
		}

		/// <summary>
		/// Gets the node map for this hierarchy.
		/// </summary>
		public abstract NodeToRowIndexMap IndexMap
		{
			// Maps this collection's nodes to row indexes.
			[ApiVersion("2.0")]
			get;
		}

		/// <summary>
		/// Gets the node with the given index from the collection.
		/// </summary>
		public abstract DataNode this[int index]
		{
			// Returns the DataNode at the given position in the collection.
			[ApiVersion("2.0")]
			get;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets the parents for the given nodes.
		/// </summary>
		/// <param name="nodes">The nodes for which to get the parents.</param>
		/// <returns>The parents of the given nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection GetParents( IEnumerable<int> nodes);

		/// <summary>
		/// Gets the children for the given nodes.
		/// </summary>
		/// <param name="nodes">The nodes for which to get the children.</param>
		/// <returns>The children of the given nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection GetChildren( IEnumerable<int> nodes);

		/// <summary>
		/// Gets the parents to a given node.
		/// </summary>
		/// <param name="nodeIndex">The node.</param>
		/// <returns>The parent nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection GetParents( int nodeIndex);

		/// <summary>
		/// Gets the children for a given node.
		/// </summary>
		/// <param name="nodeIndex">The node.</param>
		/// <returns>The child nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection GetChildren( int nodeIndex);

		/// <summary>
		/// Gets the siblings for a given node.
		/// </summary>
		/// <param name="nodeIndex">The node.</param>
		/// <returns>The sibling nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection GetSiblings( int nodeIndex);

		/// <summary>
		/// Gets the index of the specified node.
		/// </summary>
		/// <param name="value">The value of the node to get the index for.</param>
		/// <returns>The index of the node, or -1 if not found.</returns>
		[ApiVersion("2.0")]
		public abstract int IndexOf(object value);

		/// <summary>
		/// Gets an enumerator to enumerate all nodes in the collection. Each node uses the producer given
		/// to associate the node to the leaf nodes beneath itself, allowing for determining a node's descendants.
		/// </summary>
		/// <param name="dataNodeProducer">The producer to pass along to other nodes in the hierarchy</param>
		/// <returns>An enumerator.</returns>
		[ApiVersion("2.0")]
		public abstract System.Collections.Generic.IEnumerable<DataNode> GetEnumerator(IDataNodeProducer dataNodeProducer);

		/// <summary>
		/// Gets an enumerator to enumerate the nodes specified by the given indexes. Each node uses the producer
		/// given to associate the node to the leaf nodes beneath itself, allowing for determining a node's descendants.
		/// </summary>
		/// <param name="nodes">The indexes of the nodes to enumerate.</param>
		/// <param name="dataNodeProducer">The node producer to pass on to this DataNodeCollection's nodes.</param>
		/// <returns>An enumerator.</returns>
		[ApiVersion("2.0")]
		public abstract System.Collections.Generic.IEnumerable<DataNode> GetEnumerator(IEnumerable<int> nodes, IDataNodeProducer dataNodeProducer);

		/// <summary>
		/// Gets a new collection with a subset of the nodes.
		/// </summary>
		/// <param name="nodes">The indexes of the nodes to include in the subset.</param>
		/// <returns>A new collection containing the specified nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection Subset(IEnumerable<int> nodes);

		/// <summary>
		/// Gets the union of this collection and another node collection.
		/// </summary>
		/// <param name="dataNodeCollection">The other collection to take the union with.</param>
		/// <returns>A new collection containing the union.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection Union(DataNodeCollection dataNodeCollection);

		/// <summary>
		/// Gets the intersection of this collection and another node collection.
		/// </summary>
		/// <param name="dataNodeCollection">The other collection to take the intersection with.</param>
		/// <returns>A new collection containing the intersection.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection Intersect( DataNodeCollection dataNodeCollection);

		/// <summary>
		/// Gets the set that includes the nodes in this collection and not in the other.
		/// </summary>
		/// <param name="dataNodeCollection">The collection to subtract.</param>
		/// <returns>A new collection containing the subtracted nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection Subtract( DataNodeCollection dataNodeCollection);

		/// <summary>
		/// Gets the union of this collection and another node collection minus their intersection.
		/// </summary>
		/// <param name="dataNodeCollection">The other collection to take the toggle with.</param>
		/// <returns>A new collection containing the toggled nodes.</returns>
		[ApiVersion("2.0")]
		public abstract DataNodeCollection Toggle(DataNodeCollection dataNodeCollection);
		#endregion

		#region ICollection implementation
		/// <summary>
		/// Gets an enumerator to enumerate all nodes in the collection.
		/// </summary>
		/// <returns>An enumerator.</returns>
		[ApiVersion("2.0")]
		public abstract IEnumerator<DataNode> GetEnumerator();

		/// <summary>
		/// DataNode.FormattedValue goes through this member.
		/// </summary>
		internal abstract string GetFormattedNode(int nodeIndex);

		/// <summary>
		/// DataNode.Value goes through this member.
		/// </summary>
		internal abstract DataValue GetNodeValue(int nodeIndex);

		/// <summary>
		/// The non-generic enumerator forwards to the abstract generic one.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Specified by <see cref="ISerializable.GetObjectData"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) { }
		#endregion
	}
}
