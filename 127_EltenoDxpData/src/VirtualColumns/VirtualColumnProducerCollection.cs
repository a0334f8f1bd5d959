namespace Elteno.Dxp.Data.VirtualColumns {
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents a collection of virtual column producers.
	/// </summary>
	[Serializable]
	[PersistenceVersion(4, 0)]
	[ApiVersion("2.2.0")]
	public sealed class VirtualColumnProducerCollection : DocumentNode, IEnumerable<VirtualColumnProducer> {
		/// <summary>
		/// Provides a list of search keywords for the <see cref="VirtualColumnProducerCollection"/>.
		/// </summary>
		[ApiVersion("2.2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Used when serializing or deserializing <see cref="Items"/> properties.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>
			/// The default constructor.
			/// </summary>
			protected PropertyNames() {
			}
		}

		/// <summary>
		/// Undoable list registered as the Items property, so adds and removes take part in undo
		/// and are written with the document.
		/// </summary>
		private readonly UndoableList<VirtualColumnProducer> items;

		internal VirtualColumnProducerCollection() {
			CreateProperty(PropertyNames.Items, out this.items);
		}

		/// <summary>
		/// Adds a new virtual column producer.
		/// </summary>
		/// <remarks>
		/// Virtual columns that are added to the data table using adaptation work by referring to
		/// the externally callable code in your extension. The extension is declared as a server side
		/// extension through this interface.
		/// </remarks>
		/// <param name="typeId">The type id of the <see cref="VirtualColumnProducerFactory"/> that you want to add.</param>
		[ApiVersion("2.2.0")]
		public VirtualColumnProducer AddNew(TypeIdentifier typeId) {
			VirtualColumnProducerFactory factory;

			// The factory must already be registered with the registry service of this document's
			// context; an unknown type id throws an argument exception and nothing is added.
			if (!this.Context.GetService<VirtualColumnRegistry>().TryGetFactory(typeId, out factory)) {
				throw ExceptionHelper.Argument("Typeidentifier {0} does not match any registered VirtualColumnFactory", typeId.Name);
			}

			// The producer is created before it is added, so a failing factory leaves the
			// collection unchanged.
			VirtualColumnProducer producer = factory.Create();
			items.Add(producer);
			return producer;
		}

		/// <summary>
		/// Removes a virtual column producer from the <see cref="VirtualColumnProducerCollection"/>.
		/// </summary>
		/// <param name="producer">The producer that you want to remove.</param>
		[ApiVersion("2.2.0")]
		public bool Remove(VirtualColumnProducer producer) {
			// Returns false when the producer is not in the collection.
			return this.items.Remove(producer);
		}

		/// <summary>
		/// Flattens the columns of every producer in collection order, lazily; the list is read as
		/// the caller enumerates, so changes made meanwhile affect what is returned.
		/// </summary>
		internal IEnumerable<VirtualColumn> GetVirtualColums() {
			using (IEnumerator<VirtualColumnProducer> iterator = this.GetEnumerator()) {
				while (iterator.MoveNext()) {
					VirtualColumnProducer producer = iterator.Current;

					foreach (VirtualColumn column in producer.Columns) {
						yield return column;
					}
				}
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection
		/// </summary>
		/// <returns>A System.Collections.Generic.IEnumerator that can be used to iterate through the collection.</returns>
		[ApiVersion("2.2.0")]
		public IEnumerator<VirtualColumnProducer> GetEnumerator() {
			return this.items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Deserialization constructor; the Items property must be read under the same name that
		/// GetObjectData writes.
		/// </summary>
		private VirtualColumnProducerCollection(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PropertyNames.Items, out this.items);
		}

		/// <exclude/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			// Base data is written first, matching the order in which the deserialization
			// constructor reads it back.
			SerializeProperty(info, context, this.items);
		}
	}
}
