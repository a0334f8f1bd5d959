using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Persistence {
	/// <summary>
	/// A serializable data container for storing one producer item.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssemblyAttribute]
	[PersistenceVersion(11, 0)]
	internal class PersistentProducerItem : ISerializable {
		private readonly string producerKey;
		/// <summary>
		/// Kept only for the persisted format; the deserializing constructor restores the key and
		/// index, and Data stays null until assigned.
		/// </summary>
		private int dataIndex;
		[NonSerialized]
		private DataItem sharedDataItem;
		[NonSerialized]
		private ColumnProducerContext overriddenProducerContext;

		/// <summary>
		/// Creates a new data item.
		/// </summary>
		/// <param name="dataReference">The data reference to produce this item from.</param>
		public PersistentProducerItem(DataPoolReference dataReference) {
			producerKey = dataReference.Key;
			sharedDataItem = dataReference.Data;
		}

		/// <summary>
		/// Creates a new data item.
		/// </summary>
		/// <param name="dataReference">The data reference to produce this item from.</param>
		/// <param name="overriddenProducerContext">Optional producer context overriding the producer context in the <paramref name="dataReference"/>. Typically set due to an argument
		/// change in one or more data function arguments.</param>
		public PersistentProducerItem(DataPoolReference dataReference, ColumnProducerContext overriddenProducerContext) {
			producerKey = dataReference.Key;
			sharedDataItem = dataReference.Data;
			this.overriddenProducerContext = overriddenProducerContext;
		}

		/// <summary>
		/// Constructs a data item from a producer key and a data item.
		/// </summary>
		/// <param name="producer">The producer that produced the item.</param>
		/// <param name="dataItem">The data.</param>
		public PersistentProducerItem(DataColumnProducer producer, DataItem dataItem) {
			producerKey = producer.ProducerKey;
			sharedDataItem = dataItem;
		}

		/// <summary>
		/// Serializes the item into a shared producer result.
		/// </summary>
		/// <returns>A result item, based on this data item.</returns>
		public ProducerItem AsSharedProducerItem() {
			// A deserialized item has no data, so this guard catches use before Data is assigned.
			if(sharedDataItem == null) {
				throw new InvalidOperationException("Data item must be set first.");
			}

			return new ProducerItem(producerKey, sharedDataItem);
		}

		/// <summary>
		/// Gets the key for the data item.
		/// </summary>
		public string Key {
			get { return producerKey; }
		}

		/// <summary>
		/// Gets or sets the index in the data items list.
		/// </summary>
		public int DataIndex {
			get { return dataIndex; }
			set { dataIndex = value; }
		}

		/// <summary>
		/// Gets or sets the producer result.
		/// </summary>
		public DataItem Data {
			get { return sharedDataItem; }
			set { sharedDataItem = value; }
		}

		/// <summary>
		/// Get the producer context to use when serializing the column (or null if the context should simply not be overridden). This is used when
		/// arguments to the direct parents change after the overall data function tree has been built.
		/// </summary>
		public ColumnProducerContext OverriddenProducerContext {
			get { return overriddenProducerContext; }
		}

		#region ISerializable Members

		/// <summary>
		/// Only the key and index are read; the data item and any overridden context must be
		/// supplied again after loading.
		/// </summary>
		private PersistentProducerItem(SerializationInfo info, StreamingContext context) {
			producerKey = info.GetString("Key");
			dataIndex = info.GetInt32("Index");
		}

		/// <summary>
		/// Gets the object data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Key", producerKey);
			info.AddValue("Index", dataIndex); // not really needed since PersistentDataColumn2 has at most 1 item
		}

		#endregion ISerializable Members
	}
}
