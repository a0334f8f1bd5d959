using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Computations.Clustering {
	/// <summary>
	/// Result of hierarchical clustering.
	/// </summary>
	[Serializable]
	[NotPersisted]
	[Immutable]
	internal sealed class HierarchicalClusteringResult2 : ISerializable {
		private readonly ChunkedList<int> merge1;
		private readonly ChunkedList<int> merge2;
		private readonly ChunkedList<double> height;		
		private readonly ChunkedList<int> order;

		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringResult2(ChunkedList<int> merge1, ChunkedList<int> merge2,
			ChunkedList<double> height, ChunkedList<int> order) {
			// The lists are kept as given and left writable.
			this.merge1 = merge1;
			this.merge2 = merge2;
			this.height = height;
			this.order = order;
		}

		/// <summary>
		/// Constructs an instance by deserializing.
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		private HierarchicalClusteringResult2(SerializationInfo info, StreamingContext context) {
			// Field names must match GetObjectData exactly, since deserialization looks them up by
			// name.
			merge1 = (ChunkedList<int>)info.GetValue("Merge1", typeof(ChunkedList<int>));
			merge2 = (ChunkedList<int>)info.GetValue("Merge2", typeof(ChunkedList<int>));
            height = (ChunkedList<double>)info.GetValue("Height", typeof(ChunkedList<double>));
			order = (ChunkedList<int>)info.GetValue("Order", typeof(ChunkedList<int>));
		}

		/// <summary>
		/// Fist row in each merge pair
		/// </summary>	
		public ChunkedList<int> Merge1 {
			get {
				return merge1;
			}
		}

		/// <summary>
		/// Second row in each merge pair
		/// </summary>
		public ChunkedList<int> Merge2 {
			get {
				return merge2;
			}
		}

		/// <summary>
		/// Distance between the merged groups of rows
		/// </summary>
		public ChunkedList<double> Height {
			get {
				return height;
			}
		}

		/// <summary>
		/// A permutation of the numbers 1 to N indicating an ordering of the rows
		/// </summary>	
		public ChunkedList<int> Order {
			get {
				return order;
			}
		}

		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            // These names are the only contract with the deserializing constructor; renaming one
            // side alone breaks round-trips.
            info.AddValue("Merge1", merge1);
            info.AddValue("Merge2", merge2);
            info.AddValue("Height", height);
            info.AddValue("Order", order);
        }
	}
}
