using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a node in a data hierarchy.
	/// </summary>
	/// <remarks>An hierarchy may have a maximum of 65535 nodes.</remarks>
	[ApiVersion("2.0")]
	[PersistenceVersion(2,0)]
	[Serializable]
	public sealed class DataNode : IDataNodeProducer, ISerializable
	{
		/// <summary>
		/// Every property forwards to this collection using nodeIndex, so the collection must know
		/// this index.
		/// </summary>
		private readonly DataNodeCollection nodeCollection;
		/// <summary>
		/// Not readonly, because NodeIndex can be reassigned, so the same instance can be reused
		/// for another node.
		/// </summary>
		private int nodeIndex;

		/// <summary>
		/// Initializes a new instance of the DataNode class.
		/// </summary>
		/// <param name="nodes">A collection of nodes that this node will belong to.</param>
		[ApiVersion("2.0")]
		public DataNode(DataNodeCollection nodes)
		{
			// The public constructor leaves nodeIndex at 0, so it refers to node 0 until NodeIndex
			// is set.
			Robustness.ValidateArgumentNotNull("nodes", nodes);
			nodeCollection = nodes;
		}

		/// <summary>
		/// Runs the public constructor first, so the null check still applies.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataNode(DataNodeCollection nodes, int nodeIndex)
			: this(nodes)
		{
			// The index is not checked against the size of the collection.
			this.nodeIndex = nodeIndex;
		}

		/// <summary>
		/// The "NodeCollection" and "NodeIndex" names must match the ones used in GetObjectData.
		/// </summary>
		private DataNode(SerializationInfo info, StreamingContext context)
		{
			nodeCollection = (DataNodeCollection)info.GetValue("NodeCollection", typeof(DataNodeCollection));
			nodeIndex = info.GetInt32("NodeIndex");
		}

		#region Properties
		/// <summary>
		/// Gets the formatted value of the node.
		/// </summary>
		public string FormattedValue
		{
			// Computed on every read; nothing is cached in the node.
			[ApiVersion("2.0")]
			get { return nodeCollection.GetFormattedNode(nodeIndex); }
		}

		/// <summary>
		/// Gets the data value of the node. Note that for each node not having any rows at all,
		/// the DataValue returned will be one with DataType.Empty as DataType, which indicates that
		/// the node does not have any rows under it.
		/// </summary>
		public DataValue Value
		{
			// Computed on every read by the collection.
			[ApiVersion("2.0")]
			get { return nodeCollection.GetNodeValue(nodeIndex); }
		}

		/// <summary>
		/// Gets the parents of the node.
		/// </summary>
		public DataNodeCollection Parents
		{
			// Computed on every read, so each call returns a new collection from the owning
			// collection.
			[ApiVersion("2.0")]
			get { return nodeCollection.GetParents(nodeIndex); }
		}

		/// <summary>
		/// Gets the children of the node.
		/// </summary>
		[ApiVersion("2.0")]
		public DataNodeCollection Children
		{
			// Computed on every read by the owning collection.
			[ApiVersion("2.0")]
			get { return nodeCollection.GetChildren(nodeIndex); }
		}

		/// <summary>
		/// Gets the siblings of the node.
		/// </summary>
		[ApiVersion("2.0")]
		public DataNodeCollection Siblings
		{
			// Computed on every read by the owning collection.
			[ApiVersion("2.0")]
			get { return nodeCollection.GetSiblings(nodeIndex); }
		}

		/// <summary>
		/// Internal setter, so code in this assembly can point this instance at a different node.
		/// </summary>
		internal int NodeIndex
		{
			// No range check is made on the stored index.
			get { return nodeIndex; }
			// No range check is made on the assigned value.
			set { nodeIndex = value; }
		}

		/// <summary>
		/// Gets the next node in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public DataNode Next()
		{
			// Returns this same instance without moving, so any change of node comes from setting
			// NodeIndex.
			return this;
		}
		#endregion

		/// <summary>
		/// Specified by <see cref="ISerializable.GetObjectData"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes both the collection and the index, so a deserialized node still refers to the
			// same node position.
			info.AddValue("NodeCollection", nodeCollection, typeof(DataNodeCollection));
			// Read back with GetInt32 under the same name.
			info.AddValue("NodeIndex", nodeIndex);
		}
	}
}
