using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// Class that contains cache items from a table instance.
	/// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable]
    [PersistenceVersion(12, 0)]
    internal class PersistentCacheItems : ISerializable
	{
		#region Constructor

        public PersistentCacheItems(PersistentProducerItem[] producerItems, PersistentDataItem[] dataItems)
		{
            this.producerItems = producerItems;
            this.dataItems = dataItems;
		}

		/// <summary>
		/// Constructor used when deserializing.
		/// </summary>
		private PersistentCacheItems(SerializationInfo info, StreamingContext context)
		{
		    // The names "ProducerItems" and "DataItems" must match GetObjectData, or reading
		    // fails.
		    producerItems = (PersistentProducerItem[])info.GetValue("ProducerItems", typeof(PersistentProducerItem[]));
		    dataItems = (PersistentDataItem[])info.GetValue("DataItems", typeof(PersistentDataItem[]));
		}

		#endregion

        /// <summary>
        /// Gets the array of persistent data items
        /// </summary>
        public PersistentDataItem[] DataItems
        {
            get { return this.dataItems; }
        }

        /// <summary>
        /// Producer items to save in the cache item
        /// </summary>
        public PersistentProducerItem[] ProducerItems
        {
            get { return producerItems; }
        }

        #region ISerializable Members

        /// <summary>
        /// ISerializable implementation - adds the producer items and cache items data serialized into the info object
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Either array may be null. It is stored as given and comes back null after reading.
            info.AddValue("ProducerItems", producerItems);
            info.AddValue("DataItems", dataItems);
        }

        #endregion

		#region Private members

        private readonly PersistentDataItem[] dataItems;
        private readonly PersistentProducerItem[] producerItems;
		#endregion
	}
}
