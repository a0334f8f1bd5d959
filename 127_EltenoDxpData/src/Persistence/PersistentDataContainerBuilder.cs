/*
 * Collects producers whose data is to be embedded, then Build turns them into a
 * PersistentDataContainer. Build drops duplicate producers, stores each distinct DataItem once and
 * gives every producer the index of its data item. Data pool references taken here are handed to
 * the serialization context, which disposes them later, so they stay alive through serialization.
 * All Add calls must come before Build, which reads the list as it stands.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
using System.Diagnostics;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Persistence
{
	internal class PersistentDataContainerBuilder
	{
		internal PersistentDataContainerBuilder(
			DataManager dataManager,
			SerializationContext serializationContext)
		{
			this.dataManager = dataManager;
			this.serializationContext = serializationContext;
			producerList = new List<PersistentProducerItem>();
		}

		public void AddData(DataPoolReference dataPoolReference)
		{
			// The clone is what gets stored and later disposed, leaving the caller's reference
			// under the caller's control.
			dataPoolReference = dataPoolReference.Clone();
			serializationContext.ScheduleDispose(new DataPoolReferenceDisposer(dataPoolReference));
			producerList.Add(new PersistentProducerItem(dataPoolReference));
		}

		public void AddData(DataColumnProducer producer)
		{
			DataPool dataPool = producer.Context.GetService<DataPool>();

			// Non-persistent producers are rejected with InvalidOperationException before any pool
			// reference is taken.
			if (!producer.SavePersistentData)
			{
				throw ExceptionHelper.InvalidOperation("Only persistent producers may save persistent data.");
			}

			// The reference taken here belongs to the builder and is disposed through the
			// serialization context.
			DataPoolReference dataPoolReference = dataPool.GetData(producer, producer.DataPoolReferenceType);
			serializationContext.ScheduleDispose(new DataPoolReferenceDisposer(dataPoolReference));

			var result = new PersistentProducerItem(dataPoolReference);
			producerList.Add(result);
		}

		public void AddData(DataColumnProducer producer, ProducerResult result)
		{
			if (!producer.SavePersistentData)
			{
				throw ExceptionHelper.InvalidOperation("Only persistent producers may save persistent data.");
			}
			// The given result is wrapped with a fresh UniqueProducerContext, and no disposal is
			// scheduled for it here.
			producerList.Add(
				new PersistentProducerItem(producer, new DataItem(result, new UniqueProducerContext())));
		}

		public void AddEmbeddedSourceData(DataColumnProducer producer)
		{
			DataPool dataPool = producer.Context.GetService<DataPool>();

			if (!producer.SavePersistentData)
			{
				throw ExceptionHelper.InvalidOperation("Only persistent producers may save persistent data.");
			}

			DataPoolReference dataPoolReference = dataPool.GetData(producer, producer.DataPoolReferenceType);
			serializationContext.ScheduleDispose(new DataPoolReferenceDisposer(dataPoolReference));

			// The extra UniqueProducerContext becomes the overridden context, which
			// PersistentDataItem uses in place of the item's own.
			var result = new PersistentProducerItem(dataPoolReference, new UniqueProducerContext());
			producerList.Add(result);
		}

		public void AddPrimaryKey(DataColumnProducer producer, PrivateEmbeddedDataContext context, ProducerResult producerResult)
		{
			// Checked only in debug builds.
			Debug.Assert(context != null);
			var item = new DataItem(producerResult, context);
			var producerItem = new PersistentProducerItem(producer, item);
			// The result is owned from here on and disposed with the serialization context.
			serializationContext.ScheduleDispose(producerResult);
			producerList.Add(producerItem);
		}

		public PersistentDataContainer Build()
		{
			Dictionary<Pair<string, DataItem>, PersistentProducerItem> shared =
				new Dictionary<Pair<string, DataItem>, PersistentProducerItem>();
			// Keeps the first producer for each key and data pair; later duplicates are dropped
			// without being scheduled or indexed.
			foreach (PersistentProducerItem producer in producerList)
			{
				Pair<string, DataItem> key = new Pair<string, DataItem>(producer.Key, producer.Data);
				if (!shared.ContainsKey(key))
				{
					shared.Add(key, producer);
				}
			}

			List<PersistentProducerItem> producers = new List<PersistentProducerItem>(shared.Values);
			Dictionary<DataItem, PersistentDataItem> unique = new Dictionary<DataItem, PersistentDataItem>();
			List<PersistentDataItem> dataItems = new List<PersistentDataItem>();
			// One PersistentDataItem is made per distinct DataItem, indexed by its position in
			// dataItems. Example: P1 and P2 share D1 and P3 has D2, so D1 gets 0 and D2 gets 1,
			// and P1 and P2 get DataIndex 0. The first producer's overridden context wins.
			foreach (PersistentProducerItem producer in producers)
			{
				PersistentDataItem dataItem;
				if (!unique.TryGetValue(producer.Data, out dataItem))
				{
				    dataItem = new PersistentDataItem(producer.Data, producer.OverriddenProducerContext, dataItems.Count);
					dataItems.Add(dataItem);
					unique.Add(producer.Data, dataItem);
				}
				producer.DataIndex = dataItem.DataIndex;
			}
			return new PersistentDataContainer(
				dataManager,
				dataItems.ToArray(),
				producers.ToArray());
		}

		internal void SetSerializationContextProperty(string name, object value)
		{
			serializationContext.SetProperty(name, value);
		}

		internal object GetSerializationContextProperty(string name)
		{
			return serializationContext.GetProperty(name);
		}

		internal void ScheduleDispose(IDisposable item)
		{
			serializationContext.ScheduleDispose(item);
		}

		private readonly DataManager dataManager;
		private readonly SerializationContext serializationContext;
		private readonly List<PersistentProducerItem> producerList;

		/// <summary>
		/// Lets the serialization context dispose a pool reference along with its other scheduled
		/// items.
		/// </summary>
		private class DataPoolReferenceDisposer : IDisposable
		{
			private readonly DataPoolReference poolReference;

			public DataPoolReferenceDisposer(DataPoolReference poolReference)
			{
				this.poolReference = poolReference;
			}

			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// NOTE: Leave out the finalizer altogether if this class doesn't 
			/// own unmanaged resources itself, but leave the other methods
			/// exactly as they are. 
			/// </summary>
			private void Dispose(bool disposing)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources. 
				if (disposing)
				{
					// Dispose unmanaged resources
					poolReference.Dispose();
				}
			}

			#endregion
		}
	}
}
