using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.VirtualColumns
{
	/// <summary>
    /// A collection of all the types of <see cref="DataColumnSignature"/> that a virtual
	/// column specifies as inputs.
    /// </summary>
	[Serializable]
    [ApiVersion("2.2.0")]
	[PersistenceVersion(4, 30)]
	public sealed class VirtualColumnAvailableInputCollection : DocumentNode, IEnumerable<DataColumnSignature>
	{
		#region Serialized properties
		/// <summary>
		/// The list is recomputed from the input provider rather than saved, so it is excluded from
		/// serialization and rebuilt after load.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<DataColumnSignature>> availableSignatures;
		#endregion
		
		internal VirtualColumnAvailableInputCollection()
		{
			InitRuntimeProperties(out availableSignatures);
		}

        /// <summary>
        /// Recomputation is tied to the provider's trigger, so the list is refreshed whenever the
        /// set of available columns changes.
        /// </summary>
        private static readonly StatelessDependencyDeclarer AvailableSignaturesTrigger = AvailableSignaturesTrigger_;

        private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<DataColumnSignature>> available)
        {
			CreateRuntimeProperty(PrivatePropertyNames.AvailableSignatures, out available, AvailableSignaturesTrigger, AvailableSignaturesCompute);
        }
		
		private static Trigger AvailableSignaturesTrigger_(DocumentNode node)
		{
			return node.Context.GetService<IVirtualColumnInputProvider>().AvailableColumnsTrigger();
		}

        /// <summary>
        /// Asks the input provider for the columns open to the enclosing producer and keeps only
        /// their signatures, in the provider's order.
        /// </summary>
        private static ImmutableList<DataColumnSignature> AvailableSignaturesCompute(DocumentNode node)
		{
			var cols = new List<DataColumnSignature>();
			foreach (IRowValueProvider c in node.Context.GetService<IVirtualColumnInputProvider>().GetAvailableColumns(node.Context.GetAncestor<VirtualColumnProducer>()))
			{
				cols.Add(c.DataColumnSignature);
			}
			return new ImmutableList<DataColumnSignature>(cols);
		}
		
		#region IEnumerable<DataColumnSignature> Members

		/// <summary>
		/// Gets the <see cref="IEnumerable"/> enumerator for this instance.
		/// </summary>
        [ApiVersion("2.2.0")]
        public IEnumerator<DataColumnSignature> GetEnumerator()
		{
			foreach (DataColumnSignature item in availableSignatures.Value)
				yield return item;
		}

		#endregion

		#region IEnumerable Members

		[ApiVersion("2.2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		#endregion

		/// <summary>
		/// Check if collection contains a <see cref="DataColumnSignature"/>
		/// </summary>
		/// <returns><code>true</code> if the collection contains the signature</returns>
		[ApiVersion("2.2.0")]
        public bool Contains(DataColumnSignature signature)
        {
            return availableSignatures.Value.Contains(signature);
        }

		#region Serialization
		/// <summary>
		/// The deserializing constructor must recreate the runtime property, because nothing about
		/// the available inputs is stored.
		/// </summary>
		private VirtualColumnAvailableInputCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			InitRuntimeProperties(out availableSignatures);
		}
		
		/// <summary>
		/// Set properties on the provided SerializationInfo for a GetObjectData call.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		/// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
		#endregion

		[ApiVersion("2.2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName AvailableSignatures = CreatePropertyName("AvailableSignatures");
		}
		
		/// <summary>
		/// Keeps the order for enumeration and a set for fast lookups; both are filled from the
		/// same input.
		/// </summary>
		[Immutable]
		private class ImmutableList<T> : IEnumerable<T>
		{
			private readonly List<T> items;
			private readonly ImmutableSet<T> set;
			
			public ImmutableList(IEnumerable<T> items)
			{
				this.items = new List<T>(items);
				this.set = new ImmutableSet<T>(items);
			}
			
			public bool Contains(T item)
			{
				// A null signature is reported as absent instead of being passed to the set
				// lookup.
				return item != null && this.set.Contains(item);
			}

			/// <summary>
			/// Returns an enumerator that iterates through a collection.
			/// </summary>
			/// <returns>
			/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
			/// </returns>
			/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
			public IEnumerator<T> GetEnumerator()
			{
				return (IEnumerator<T>) this.items.GetEnumerator();
			}
			
			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion
		}
	}
}
