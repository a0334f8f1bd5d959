/*
 * Ties one distinct DataItem to its index and producer context for embedding. Only the index and
 * context are serialized; the producer result and shared DataItem exist only at runtime. After
 * loading, ProducerResult must be set before AsSharedDataItem is called.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Persistence
{
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(11, 0)]
	internal class PersistentDataItem : ISerializable
    {
	    /// <summary>
	    /// Initializes a new instance of the <see cref="PersistentDataItem"/> class.
	    /// </summary>
	    /// <param name="item">The item.</param>
	    /// <param name="overriddenProducerContext">The overridden producer context.</param>
	    /// <param name="dataIndex">Index of the data.</param>
	    public PersistentDataItem(
			DataItem item,
			ColumnProducerContext overriddenProducerContext,
			int dataIndex)
		{
			// An overridden context takes precedence, and null falls back to the item's own
			// context.
			context = overriddenProducerContext ?? item.Context;
			this.dataIndex = dataIndex;
			
			producerResult = item.ProducerResult;

			// On the save path the original item is kept, so AsSharedDataItem returns it
			// unchanged.
			sharedDataItem = item;
		}

		/// <summary>
		/// Returns this instance of PersistentDataItem as a Shared DataItem
		/// </summary>
		/// <returns>DataItem.</returns>
		/// <exception cref="System.InvalidOperationException">Columns must be set first.</exception>
		public DataItem AsSharedDataItem()
		{
			// After deserialization this is null. It is built once from the current result and
			// cached, so later changes to ProducerResult do not affect the returned item.
			if (sharedDataItem == null)
			{
				if ((producerResult == null) || (producerResult.Columns == null))
				{
					throw new InvalidOperationException("Columns must be set first.");
				}

				sharedDataItem = new DataItem(producerResult, context);
			}
			return sharedDataItem;
		}

	    /// <summary>
	    /// Gets the index of the data.
	    /// </summary>
	    /// <value>The index of the data.</value>
	    public int DataIndex => dataIndex;

	    /// <summary>
	    /// Gets the context.
	    /// </summary>
	    /// <value>The context.</value>
	    public ColumnProducerContext Context => context;

	    /// <summary>
	    /// Gets or sets the producer result.
	    /// </summary>
	    /// <value>The producer result.</value>
	    public ProducerResult ProducerResult { get => producerResult; set => producerResult = value; }

	    private PersistentDataItem(SerializationInfo info, StreamingContext context)
		{
			// Only the index and context are restored; the result and shared item stay null until
			// set.
			this.dataIndex = info.GetInt32("Index");
			this.context = (ColumnProducerContext)info.GetValue("Context", typeof(ColumnProducerContext));
		}

		private readonly ColumnProducerContext context;
		private readonly int dataIndex;
		[NonSerialized]
		private ProducerResult producerResult;
		[NonSerialized]
		private DataItem sharedDataItem;

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Key names must match those read by the private constructor.
			info.AddValue("Index", dataIndex);
			
			info.AddValue("Context", this.context);
		}
	}
}
