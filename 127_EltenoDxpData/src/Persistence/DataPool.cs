using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// This singleton class manages products and keeps track of the current working set of 
	/// products that are used by the document.
	/// 
	/// The terminology used when talking about cached and derived data is...
	///    - A pushed product is registered with the pool before it is requested.
	///    
	///    - A cached data corresponds to the registered producer instance.
	///    
	///    - Derived data is a generated and post-processed data. It is generated when first needed.
	/// </summary>
	internal sealed class DataPool
	{
		/// <summary>
		/// Guards every dictionary below, and item and data reference counts; RemoveReference and
		/// AddReference re-enter this lock from methods that already hold it, which works because
		/// Monitor locks are reentrant.
		/// </summary>
		private readonly object syncRoot = new object();
		private static readonly DataPool singleton = new DataPool();
		private static readonly ILog log = LogManager.GetLogger(typeof(DataPool));
		private static readonly bool UseLinkedSectionForSticky = Elteno.Dxp.Data.Properties.Settings.Default.DataPool_UseLinkedSectionForSticky;

		/// <summary>
		/// Keyed by producer key plus context, so two producers with equal keys and equal contexts
		/// share one item and its loaded data.
		/// </summary>
		private readonly Dictionary<Pair<string, ColumnProducerContext>, ProducerItem> producerItems;
		/// <summary>
		/// Pushed items wait here by producer key alone until the first derived lookup claims them;
		/// they are not in producerItems until then.
		/// </summary>
		private readonly Dictionary<string, ProducerItem> pushedData;
		/// <summary>
		/// Section key to (producer key to context). An entry here is what makes data "cached" for
		/// producers that read that section; each entry holds one Section reference on its item.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, ColumnProducerContext>> sections;
		/// <summary>
		/// Items held alive per section with a Sticky reference each; the same item may appear
		/// several times in one list, once per AddStickyReference call.
		/// </summary>
		private readonly Dictionary<string, IList<ProducerItem>> stickyProducerItems;
		/// <summary>
		/// A null value means the producer is marked as nursed but not yet connected to an item.
		/// </summary>
		private readonly Dictionary<DataColumnProducer, ProducerItem> nursedProducers;

		private DataPool()
		{
			this.producerItems = new Dictionary<Pair<string, ColumnProducerContext>, ProducerItem>();
			this.pushedData = new Dictionary<string, ProducerItem>();
			this.sections = new Dictionary<string, Dictionary<string, ColumnProducerContext>>();
			this.stickyProducerItems = new Dictionary<string, IList<ProducerItem>>();
			this.nursedProducers = new Dictionary<DataColumnProducer, ProducerItem>();
		}

		public static DataPool GetInstance()
		{
			return singleton;
		}

		public DisposableDataPoolSectionKey CreateLinkedSectionKey()
		{
			return new DisposableDataPoolSectionKey("LinkedData", this, DataPoolSectionKeyType.Linked);
		}

		public DisposableDataPoolSectionKey CreateEmbeddedSectionKey()
		{
			return new DisposableDataPoolSectionKey("EmbeddedData", this, DataPoolSectionKeyType.Embedded);
		}

		/// <summary>
		/// Registers an empty result as cached data for the specified source producer.
		/// </summary>
		/// <param name="sourceProducer">The source producer.</param>
		/// <param name="emptyResult">The empty result to register.</param>
		public void AssignEmptyData(SourceColumnProducer sourceProducer, ProducerResult emptyResult)
		{
			// A fresh unique context means this empty result never matches another producer's
			// context, so it is never shared.
			ColumnProducerContext context = new UniqueProducerContext();
			string producerKey = sourceProducer.ProducerKey;
			lock (this.syncRoot)
			{
				DataItem dataItem = new DataItem(emptyResult, context);
				ProducerItem producerItem = new ProducerItem(producerKey, dataItem);
				this.AddProducerItem(producerItem);
				// AddCachedContext uses Dictionary.Add, so registering the same producer key twice
				// in one section throws.
				this.AddCachedContext(sourceProducer.WritableDataSectionKey, producerKey, context);
				this.AddReference(producerItem, ReferenceReason.Section);
			}
		}

		/// <summary>
		/// Gets a reference to the data of the specified producer, either cached or derived.
		/// </summary>
		/// <param name="producer"></param>
		/// <param name="dataPoolReferenceType"></param>
		public DataPoolReference GetData(DataColumnProducer producer, DataPoolReferenceType dataPoolReferenceType)
		{
			Robustness.ValidateArgumentNotNull("producer", producer);

			if (TraceLogger.IsTraceEnabled(DataPool.log))
			{
				TraceLogger.TraceFormat(DataPool.log, "Getting data for producer of type {0} with key {1}.", producer.GetType().FullName, producer.ProducerKey);
			}

			// Checked before the cache lookup, so a calculated column never reads a section entry
			// even if one exists.
			if (producer is CalculatedColumnProducer)
			{
				// Data for calculated columns are not cached in the product pool because:
				// - Calculated columns are always recreated when loading a document.
				// - Calculated columns are always recreated when there is a product for the corresponding source column in the product pool.
				return GetDerivedData(producer, DataPoolReferenceType.CalculatedColumn);
			}
			else
			{
				ProducerItem producerItem;
				if (TryGetCachedData(producer, out producerItem))
				{
					return new DataPoolReference(producerItem, this, dataPoolReferenceType);
				}
				else if (producer is SourceColumnProducer)
				{
					// This should only happen on a record sequence scheme where additional products, pushed by the connector
					// when we UpdateValuesAndCategories, will not be present in the pool, since they are not cached.
					DataPool.log.ErrorFormat("The data should already be loaded for producer with key {0}.{1}{2}", producer.ProducerKey, Environment.NewLine, Environment.StackTrace);
					// A source producer has no derived path; its data must come from LoadData or
					// AssignEmptyData first.
					throw ExceptionHelper.InvalidOperation("The data should already be loaded for producer with key {0}.", producer.ProducerKey);
				}
				else
				{
					return GetDerivedData(producer, dataPoolReferenceType);
				}
			}
		}

		/// <summary>
		/// Iterator method: nothing runs, not even argument validation, until the caller
		/// enumerates. The caller must answer each yielded prompt before moving on, because the
		/// request is validated right after the yield resumes. Stopping enumeration early skips the
		/// load but still logs the attempt through the finally block.
		/// </summary>
		public IEnumerable<PromptRequest> LoadData(SourceColumnProducer sourceProducer, DataLoadSettings loadSettings, bool updateInternalStateOfDataFlow)
		{
			Robustness.ValidateArgumentNotNull("sourceProducer", sourceProducer);

			using (Timing.BeginBlock("DataPool.LoadData"))
			{
				if (DataPool.log.IsDebugEnabled)
				{
					DataPool.log.DebugFormat("Loading data for producer with key {0}.", sourceProducer.ProducerKey);
				}

				ProducerItem producerItem;
				if (TryGetCachedData(sourceProducer, out producerItem))
				{
					// Already registered in a readable section, so the producer loads from the
					// existing item and no connection or prompt is made.
					sourceProducer.LoadData();
					yield break;
				}

				TraceLogger.Trace(DataPool.log, "Connecting to the DataFlow of the producer, without prompting.");
				bool success = false;
				Stopwatch executionTime = new Stopwatch();
				// Stays -1 in the load log when the load fails before Update returns.
				int rowCount = -1;
				DataFlow dataFlow = sourceProducer.DataFlow;
				using (DataSourceConnection connection = dataFlow.ConnectWithoutPrompting(sourceProducer, sourceProducer.GetPromptMode(), updateInternalStateOfDataFlow, loadSettings))
				{
					TraceLogger.Trace(DataPool.log, "Connection successfully established.");
					try
					{
						foreach (object promptModel in connection.GetPromptModels())
						{
							if (TraceLogger.IsTraceEnabled(DataPool.log))
							{
								if (promptModel == null)
								{
									TraceLogger.Trace(DataPool.log, "Prompt model was null.");
								}
								else
								{
									TraceLogger.TraceFormat(DataPool.log, "Prompting with model of type {0}.", promptModel.GetType().FullName);
								}
							}
							PromptRequest promptRequest = new PromptRequest(promptModel);
							yield return promptRequest;
							promptRequest.ValidateAndThrowExceptionIfNecessary();
						}

						DataUpdateSchedule updateSchedule = DataPool.GetUpdateSchedule(sourceProducer);
						ColumnProducerContext context = sourceProducer.GetProducerContext(connection, updateSchedule);
						string producerKey = sourceProducer.ProducerKey;

						// The context comes from the connection, so an equal context from another
						// producer reuses that item (counted as a sharing hit) instead of loading
						// twice.
						lock (this.syncRoot)
						{
							DataItem dataItem;
							if (!TryGetProducerItem(producerKey, context, out producerItem))
							{
								TraceLogger.Trace(DataPool.log, "Loading data from source.");
								dataItem = new DataItem(context);
								producerItem = new ProducerItem(producerKey, dataItem);
								this.AddProducerItem(producerItem);
							}
							else
							{
								CorePerformanceCounters.DataPool.IncrementSharingRoutinesCacheHits();
								if (DataPool.log.IsDebugEnabled)
								{
									DataPool.log.DebugFormat("TryGetProducerItem found existing item with producerKey {0}, context {1}", producerKey, context);
								}
							}
							// The section reference is taken before Update so the item stays alive
							// during the load, which runs outside the lock.
							this.AddCachedContext(sourceProducer.WritableDataSectionKey, producerKey, context);
							this.AddReference(producerItem, ReferenceReason.Section);
						}
						executionTime.Start();
						rowCount = producerItem.Data.Update(sourceProducer, connection);
						executionTime.Stop();
						sourceProducer.UpdateTimeStamp();
						success = true;
					}
					finally 
					{
						// Runs on success and failure alike; success stays false if prompting,
						// validation or Update throws.
						DataSourceLoadingView.Log(sourceProducer.GetService<ServerLoggerManager>(), success, connection.DataSource, executionTime, rowCount);
					}
				}

				if (DataPool.log.IsDebugEnabled)
				{
					DataPool.log.DebugFormat("Finished loading data for producer with key {0}.", sourceProducer.ProducerKey);
				}
			}
		}

		/// <summary>
		/// Function to check whether some data already have been loaded for a specific producer. This will
		/// only occur for e.g. record sequences, which store extra columns during the UpdateValuesAndCategories.
		/// </summary>
		/// <param name="producer"></param>
		/// <returns>Whether there is any data in the pool, registered to the specified producer.</returns>
		public bool HasData(DataColumnProducer producer)
		{
			// Check if we have cache for this
			if (HasCachedData(producer))
			{
				return true;
			}

			lock (this.syncRoot)
			{
				// Find any cached products with the specified key
				ProducerItem producerItem;
				// Falls back to a context-based lookup outside any section, such as items stored
				// by a record sequence; an item whose result is still null does not count.
				return TryGetProducerItem(producer.ProducerKey, producer.GetProducerContext(), out producerItem) && (producerItem.Data.ProducerResult != null);
			}
		}

		/// <summary>Adds a reference count on the specified item.</summary>
		/// <param name="producerItem">The producer item to add a reference on.</param>
		/// <param name="referenceReason">The reason for the reference.</param>
		[DoNotUseOutsideAssembly]
		internal void AddReference(ProducerItem producerItem, ReferenceReason referenceReason)
		{
			lock (this.syncRoot)
			{
				// Both counts move together; a DataItem may be shared by several ProducerItems,
				// and RemoveProducerItem disposes it only when its own count reaches zero.
				producerItem.AddReference(referenceReason);
				producerItem.Data.AddReference(referenceReason);
			}
		}

		/// <summary>
		/// Restores (registers) a Producer/Data instance that has been persisted and restored from a
		/// SerializedDataProducer.
		/// </summary>
		/// <param name="producerItem">The producer item that was read from the file.</param>
		/// <param name="sectionKey">The section key that will refer to the item after restore.</param>
		[DoNotUseOutsideAssembly]
		internal void RestoreProducerItem(ProducerItem producerItem, string sectionKey)
		{
			// The duplicate's data is disposed only after the lock is released, at the end of the
			// using block.
			using (DisposableCollection disposables = new DisposableCollection())
			{
				lock (this.syncRoot)
				{
					ProducerItem oldItem;
					if (!TryGetProducerItem(producerItem.Key, producerItem.Data.Context, out oldItem))
					{
						AddProducerItem(producerItem);
					}
					else
					{
						DataPool.log.Debug("In RestoreProducerItem, equivalent item already in data pool.");

						// Dispose the data since it is not stored in the cache.
						disposables.Add(producerItem.Data);

						// From here on the existing item takes the references, so the restored
						// duplicate is dropped.
						producerItem = oldItem;
					}

					// Private contexts get no section entry, so TryGetCachedData never finds them;
					// a sticky reference alone keeps them alive until the section is cleared.
					if (producerItem.Data.Context.IsPrivate)
					{
						AddStickyReference(sectionKey, producerItem);
					}
					else
					{
						AddCachedContext(sectionKey, producerItem.Key, producerItem.Data.Context);
						AddReference(producerItem, ReferenceReason.Section);
					}
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void RemoveReference(ProducerItem producerItem, ReferenceReason referenceReason)
		{
			lock (this.syncRoot)
			{
				producerItem.RemoveReference(referenceReason);
				producerItem.Data.RemoveReference(referenceReason);
				// The item leaves the pool when its last reference of any reason goes; its data is
				// disposed only if no other item still references it.
				if (producerItem.ReferenceCount == 0)
				{
					RemoveProducerItem(producerItem);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal void ClearSection(string sectionKey, DataPoolSectionKeyType keyType)
		{
			if (DataPool.log.IsDebugEnabled)
			{
				DataPool.log.DebugFormat("Clearing section for key {0}, {1}.", sectionKey, keyType);
			}

			lock (syncRoot)
			{
				// Need to clear out the Data objects, which held on to resources and will not be referenced by the DataPool anymore
				Dictionary<string, ColumnProducerContext> context;
				if (this.sections.TryGetValue(sectionKey, out context))
				{
					foreach (KeyValuePair<string, ColumnProducerContext> item in context)
					{
						// Find the corresponding producerItem
						ProducerItem producerItem;
						// If the lookup fails, producerItem is null and the RemoveReference call
						// below throws.
						if (!TryGetProducerItem(item.Key, item.Value, out producerItem))
						{
							// NOTE: this should not be able to happen, but a lot has gone wrong to make this occur.
							DataPool.log.Error("Corrupt state in shared data pool.");
						}

						// Remove it from the item
						RemoveReference(producerItem, ReferenceReason.Section);

						// Decremented once for each entry removed, matching the increment in
						// AddCachedContext.
						CorePerformanceCounters.DataPool.DecrementCachedContexts();
					}
					this.sections.Remove(sectionKey);
				}

				// Instead of removing reference to cached products from context, we remove it from the sticky reference.
				IList<ProducerItem> stickyItems;
				if (this.stickyProducerItems.TryGetValue(sectionKey, out stickyItems))
				{
					// Removed from the dictionary before releasing, so the list is not found again
					// while its items are being released.
					this.stickyProducerItems.Remove(sectionKey);
					foreach (ProducerItem producerItem in stickyItems)
					{
						this.RemoveReference(producerItem, ReferenceReason.Sticky);
					}
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool HasEmbeddedData(DataColumnProducer producer)
		{
			// First throws if the producer has no readable section keys.
			return HasEmbeddedData(producer, producer.ReadableDataSectionKeys.First());
		}

		[DoNotUseOutsideAssembly]
		internal bool HasEmbeddedData(DataColumnProducer producer, string embeddedDataSectionKey)
		{
			Robustness.ValidateArgumentNotNull("producer", producer);

			if (!producer.SavePersistentData)
			{
				if (DataPool.log.IsDebugEnabled)
				{
					DataPool.log.DebugFormat("HasEmbeddedData: Producer with type {0} does not use shared data pool.", producer.GetType().FullName);
				}
				return false;
			}

			bool retval = false;
			lock (syncRoot)
			{
				Dictionary<string, ColumnProducerContext> context;
				ColumnProducerContext producerContext;
				if (this.sections.TryGetValue(embeddedDataSectionKey, out context) && context.TryGetValue(producer.ProducerKey, out producerContext))
				{
					if (DataPool.log.IsDebugEnabled)
					{
						DataPool.log.DebugFormat("HasEmbeddedData: Producer with key {0} and type {1} found embedded data in cached contexts.", producer.ProducerKey, producer.GetType().FullName);
					}
					retval = true;
				}
			}
			return retval;
		}

		/// <summary>
		/// Tries to find cached data, then tries to recreate it calling producer.GetProducerContext.
		/// The result (producer result) key will be returned.
		/// </summary>
		/// <param name="producer">The column producer.</param>
		[DoNotUseOutsideAssembly]
		internal string GetResultKey(DataColumnProducer producer)
		{
			Robustness.ValidateArgumentNotNull("producer", producer);

			// Producers that do not save persistent data have no result key here, even when the
			// pool holds their data.
			if (!producer.SavePersistentData)
			{
				return null;
			}

			ProducerItem producerItem;
			if (TryGetCachedData(producer, out producerItem))
			{
				return producerItem.Data.ResultKey;
			}

			// Source producers are resolved only through sections; their context needs a
			// connection, which is not available here.
			if (!(producer is SourceColumnProducer))
			{
				lock (this.syncRoot)
				{
					if (TryGetProducerItem(producer.ProducerKey, producer.GetProducerContext(), out producerItem))
					{
						return producerItem.Data.ResultKey;
					}
				}
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal bool TryGetSpecialData(DataColumnProducer producer, ColumnProducerContext context, out ProducerItem columns)
		{
			lock (this.syncRoot)
			{
				ProducerItem specialItem;
				if (TryGetProducerItem(producer.ProducerKey, context, out specialItem))
				{
					columns = specialItem;
					return true;
				}
			}

			columns = null;
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal bool ContainedCachedDataIgnoringContext(DataColumnProducer p)
		{
			string lookedForProducerKey = p.ProducerKey;
			lock (this.syncRoot)
			{
				// Linear scan over every item, because the dictionary key needs a context;
				// comparison is ordinal.
				foreach (Pair<string, ColumnProducerContext> key in this.producerItems.Keys)
				{
					if (key.First.EqualsOrdinal(lookedForProducerKey))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Checks whether there is cached data for a given producer.
		/// </summary>
		/// <param name="producer"></param>
		/// <returns>Whether there is an cached item, referring to the producer in question.</returns>
		internal bool HasCachedData(DataColumnProducer producer)
		{
			ProducerItem producerItem;
			return TryGetCachedData(producer, out producerItem) && producerItem.Data.ProducerResult != null;
		}

		internal void PushData(string producerKey, ColumnProducerContext context, ProducerResult producerResult)
		{
			lock (this.syncRoot)
			{
				ProducerItem producerItem;
				// Logged but not rejected; the pushed item is still stored. A second push for the
				// same key throws from Dictionary.Add because the first is still waiting in
				// pushedData.
				if (TryGetProducerItem(producerKey, context, out producerItem))
				{
					DataPool.log.Error("PushData invoked on producer for which data is already available.");
				}

				DataItem dataItem = new DataItem(producerResult, context);
				producerItem = new ProducerItem(producerKey, dataItem);
				this.pushedData.Add(producerKey, producerItem);
			}
		}

		internal void AddNursedProducer(DataColumnProducer producer)
		{
			lock (this.syncRoot)
			{
				if (this.nursedProducers.ContainsKey(producer))
				{
					DataPool.log.Error("AddNursedProducer invoked on producer instance that is already marked as nursed.");
					return;
				}

				// Null marks the producer until GetDerivedData first creates an item for it.
				this.nursedProducers.Add(producer, null);
			}
		}

		internal void RemoveNursedProducer(DataColumnProducer producer)
		{
			lock (this.syncRoot)
			{
				ProducerItem producerItem;
				if (!this.nursedProducers.TryGetValue(producer, out producerItem))
				{
					DataPool.log.Error("RemovedNursedProducer invoked on producer instance that is not marked as nursed.");
					return;
				}

				if (null != producerItem)
				{
					this.RemoveReference(producerItem, ReferenceReason.Nursed);
				}

				this.nursedProducers.Remove(producer);
			}
		}

		[DoNotUseOutsideAssembly]
		internal int GetProducerItemCount()
		{
			lock (this.syncRoot)
			{
				return this.producerItems.Count;
			}
		}

		[DoNotUseOutsideAssembly]
		internal int GetDataItemCount()
		{
			lock (this.syncRoot)
			{
				HashSet<DataItem> data = new HashSet<DataItem>();
				foreach (ProducerItem producerItem in this.producerItems.Values)
				{
					data.Add(producerItem.Data);
				}

				return data.Count;
			}
		}

		/// <summary>
		/// This function should only be call on durable producers that will appear in saved files.
		/// 
		/// To ensure backward compatability each column must belong to a data colums and thus
		/// a data table.
		/// </summary>
		/// <param name="producer"></param>
		/// <param name="dataPoolReferenceType"></param>
		internal void EnsureUnifiedCxxTables(DataColumnProducer producer, DataPoolReferenceType dataPoolReferenceType)
		{
			// Early exit where no action is required
			if (!producer.SavePersistentData)
			{
				return; // Not needed for one of these colums
			}

			DataPoolReference derivedData = null;
			ProducerItem producerItem;
			// Data fetched here only for this check is held by a temporary reference that is
			// disposed at the end.
			if (!TryGetCachedData(producer, out producerItem))
			{
				derivedData = GetDerivedData(producer, dataPoolReferenceType);
				producerItem = derivedData.ProducerItem;
			}

			// Retrieve result and, if set, make sure its columns belong to the data table.
			ProducerResult result = producerItem.Data.ProducerResult;
			if (result != null)
			{
				// Throws if the producer has no DataTable ancestor.
				CxxTableId tableId = producer.Context.GetAncestor<DataTable>().LowLevelId;

				// Check if the table is not right
				bool tableIdOk = true;
				foreach (CxxDataColumn column in result.Columns)
				{
					if (column.TableId != tableId)
					{
						tableIdOk = false;
						break;
					}
				}

				// Assign data col and tables if needed
				if (!tableIdOk)
				{
					producer.EnsureUnifiedCxxTables(result);
				}
			}

			// Dispose data if it has been retrieved specifically for this call.
			if (derivedData != null)
			{
				// Not in a finally block, so an exception above leaves this temporary reference
				// undisposed.
				derivedData.Dispose();
			}
		}

		/// <summary>
		/// Some nested column producers, such as all of the column producers used in Filtering Schemes, 
		/// have the requirement that their data sources and column producers must match. But their data 
		/// is volatile and rarely permanently persisted.
		/// </summary>
		internal DataPoolReference GetDerivedData(IServiceProvider serviceProvider, string producerKey, ColumnProducerContext context, DataPoolReferenceType dataPoolReferenceType)
		{
			ProducerItem producerItem;

			lock (this.syncRoot)
			{
				// Unlike the private overload, this one never creates data; it only reuses an item
				// already in the pool or claims pushed data, and throws otherwise.
				if (!TryGetProducerItem(producerKey, context, out producerItem))
				{
					if (TryGetAndClearPushedData(producerKey, out producerItem))
					{
						DataPool.log.Debug("Found pushed data for column producer.");
					}
					else
					{
						throw ExceptionHelper.InvalidOperation("Data should already be available.");
					}
					this.AddProducerItem(producerItem);
				}

				DataManager dataManager = serviceProvider.GetService<DataManager>();

				string stickySectionKey = UseLinkedSectionForSticky ? dataManager.WritableDataSectionKey : dataManager.ReadableDataSectionKeys.First();
				// Added on every call, so each call adds one more sticky reference held until that
				// section is cleared.
				this.AddStickyReference(stickySectionKey, producerItem);
			}

			// Checked outside the lock, after the sticky reference is taken; when this throws,
			// that reference stays until its section is cleared.
			if (producerItem.Data.ProducerResult == null)
			{
				throw ExceptionHelper.InvalidOperation("Data should already be available.");
			}

			return new DataPoolReference(producerItem, this, dataPoolReferenceType);
		}

		/// <summary>
		/// Some nested column producers, such as all of the column producers used in Filtering Schemes, 
		/// have the requirement that their data sources and column producers must match. But their data 
		/// is volatile and rarely permanently persisted.
		/// </summary>
		private DataPoolReference GetDerivedData(DataColumnProducer producer, DataPoolReferenceType dataPoolReferenceType)
		{
			if (DataPool.log.IsDebugEnabled)
			{
				DataPool.log.DebugFormat("Getting derived data for producer of type {0} with key {1}.", producer.GetType().FullName, producer.ProducerKey);
			}

			ProducerItem producerItem;
			string producerKey = producer.ProducerKey;
			ColumnProducerContext context = producer.GetProducerContext();

			lock (this.syncRoot)
			{
				// A newly created item has no references yet; the temporary reference below keeps
				// it alive through the Update.
				if (!TryGetProducerItem(producerKey, context, out producerItem))
				{
					if (TryGetAndClearPushedData(producerKey, out producerItem))
					{
						DataPool.log.Debug("Found pushed data for column producer.");
					}
					else
					{
						TraceLogger.Trace(DataPool.log, "Could not find column producer item, creating new.");
						DataItem dataItem = new DataItem(context);
						producerItem = new ProducerItem(producerKey, dataItem);
					}
					this.AddProducerItem(producerItem);

					// Only on the first item created for this producer instance: it takes a Nursed
					// reference and releases any previous one, so the producer holds at most one.
					if (this.nursedProducers.ContainsKey(producer))
					{
						// This is the first producer item this producer instance has been connected to, we need to acknowledge this with a persistent reference.
						this.AddReference(producerItem, ReferenceReason.Nursed);

						ProducerItem oldItem = this.nursedProducers[producer];
						this.nursedProducers[producer] = producerItem;

						if (null != oldItem)
						{
							// This producer instance had been nursed to a previous producer item. Since our newly chosen item is equal to the connected item by
							// definition, we have no further need for the old one. 
							this.RemoveReference(oldItem, ReferenceReason.Nursed);
						}
					}
				}
			}

			// We need to stay alive while we execute fetching the data, to make sure stuff don't fall apart in the middle of things
			this.AddReference(producerItem, ReferenceReason.ShortLivedTemporary);

			try
			{
				// Runs outside the lock, so two callers can update the same item concurrently.
				producerItem.Data.Update(producer);

				// Add to sticky reference cache so that we avoid having to update multiple times for multiple pivot column producer columns that will be 
				// referenced just once during a view rendering. Do this if the use of sticky data is requested by the producer. Use of sticky data should 
				// only be requested when the lifetimes of the reference created here, and the DataColumn that is referencing it (through the producer), 
				// match. 
				lock (this.syncRoot)
				{
					if (producer.UseStickyData)
					{
						string stickySectionKey = UseLinkedSectionForSticky ? producer.WritableDataSectionKey : producer.ReadableDataSectionKeys.First();
						this.AddStickyReference(stickySectionKey, producerItem);
					}
				}

				// Wrap in a data pool ref
				return new DataPoolReference(producerItem, this, dataPoolReferenceType);
			}
			finally
			{
				// We are now done, since the short lived reference that is returned will take over ownership 
				this.RemoveReference(producerItem, ReferenceReason.ShortLivedTemporary);
			}
		}

		private void AddProducerItem(ProducerItem producerItem)
		{
			ColumnProducerContext producerContext = producerItem.Data.Context;
			if (TraceLogger.IsTraceEnabled(DataPool.log))
			{
				TraceLogger.TraceFormat(DataPool.log, "Adding producer item with key {0}.", producerItem.Key);
			}
			Pair<string, ColumnProducerContext> key = new Pair<string, ColumnProducerContext>(producerItem.Key, producerContext);
			// Throws if an item with an equal key and context is already present; every caller
			// checks with TryGetProducerItem first.
			this.producerItems.Add(key, producerItem);

			CorePerformanceCounters.DataPool.IncrementProducerItems();
		}

		private void RemoveProducerItem(ProducerItem producerItem)
		{
			ColumnProducerContext producerContext = producerItem.Data.Context;
			if (TraceLogger.IsTraceEnabled(DataPool.log))
			{
				TraceLogger.TraceFormat(DataPool.log, "Removing producer item with key {0} and ref count {1}.", producerItem.Key, producerItem.ReferenceCount);
			}
			Pair<string, ColumnProducerContext> key = new Pair<string, ColumnProducerContext>(producerItem.Key, producerContext);

			// Need to kill of the data we hold in that context
			if (producerItem.Data.ReferenceCount == 0)
			{
				producerItem.Data.Dispose();
			}

			this.producerItems.Remove(key);
			CorePerformanceCounters.DataPool.DecrementProducerItems();
		}

		private bool TryGetProducerItem(string producerKey, ColumnProducerContext context, out ProducerItem producerItem)
		{
			return this.producerItems.TryGetValue(new Pair<string, ColumnProducerContext>(producerKey, context), out producerItem);
		}

		private bool TryGetAndClearPushedData(string producerKey, out ProducerItem producerItem)
		{
			if (this.pushedData.TryGetValue(producerKey, out producerItem))
			{
				this.pushedData.Remove(producerKey);
				return true;
			}
			return false;
		}

		private void AddStickyReference(string sectionKey, ProducerItem producerItem)
		{
			IList<ProducerItem> items;
			if (!this.stickyProducerItems.TryGetValue(sectionKey, out items))
			{
				// Small initial capacity; sections usually hold few sticky items.
				items = new List<ProducerItem>(3);
				this.stickyProducerItems.Add(sectionKey, items);
			}
			items.Add(producerItem);
			this.AddReference(producerItem, ReferenceReason.Sticky);
		}

		private void AddCachedContext(string sectionKey, string producerKey, ColumnProducerContext context)
		{
			if (DataPool.log.IsDebugEnabled)
			{
				DataPool.log.DebugFormat("Adding cached context for section key {0} and producer key {1}.", sectionKey, producerKey);
			}

			Dictionary<string, ColumnProducerContext> sectionContexts;
			if (!this.sections.TryGetValue(sectionKey, out sectionContexts))
			{
				sectionContexts = new Dictionary<string, ColumnProducerContext>();
				this.sections.Add(sectionKey, sectionContexts);
			}
			// Throws on a duplicate producer key within one section.
			sectionContexts.Add(producerKey, context);
			CorePerformanceCounters.DataPool.IncrementCachedContexts();
		}

		/// <summary>
		/// Cached data is data registered in one of the readable data sections of the producer.
		/// </summary>
		/// <param name="producer"></param>
		/// <param name="producerItem"></param>
		/// <returns></returns>
		private bool TryGetCachedData(DataColumnProducer producer, out ProducerItem producerItem)
		{
			string producerKey = producer.ProducerKey;
			if (TraceLogger.IsTraceEnabled(DataPool.log))
			{
				TraceLogger.TraceFormat(DataPool.log, "TryGetFrozenData called on producer of type {0} with producer key {1}.", producer.GetType().FullName, producerKey);
			}

			lock (this.syncRoot)
			{
				producerItem = null;
				bool success = false;

				// Sections are tried in the producer's order; the first one whose item exists
				// wins. A context whose item is missing is logged and the search goes on.
				foreach (string sectionKey in producer.ReadableDataSectionKeys)
				{
					Dictionary<string, ColumnProducerContext> sectionContexts;
					ColumnProducerContext producerContext;
					if (this.sections.TryGetValue(sectionKey, out sectionContexts) && sectionContexts.TryGetValue(producerKey, out producerContext))
					{
						TraceLogger.Trace(DataPool.log, "Found frozen context.");
						success = this.TryGetProducerItem(producerKey, producerContext, out producerItem);
						if (success)
						{
							break;
						}
						DataPool.log.Error("Missing producer item for frozen context.");
					}
				}
				return success;
			}
		}

		internal IList<ProducerItem> ListProducerItems()
		{
			lock (this.syncRoot)
			{
				// A copy, so callers can enumerate it without holding the lock.
				return new List<ProducerItem>(this.producerItems.Values);
			}
		}

		internal Dictionary<string, Dictionary<string, ColumnProducerContext>> GetSections()
		{
			lock (this.syncRoot)
			{
				Dictionary<string, Dictionary<string, ColumnProducerContext>> clone = new Dictionary<string, Dictionary<string, ColumnProducerContext>>();
				foreach (KeyValuePair<string, Dictionary<string, ColumnProducerContext>> kvp in this.sections)
				{
					// Inner dictionaries are copied too; the contexts themselves are shared, not
					// cloned.
					clone.Add(kvp.Key, new Dictionary<string, ColumnProducerContext>(kvp.Value));
				}
				return clone;
			}
		}

		private static DataUpdateSchedule GetUpdateSchedule(DataColumnProducer producer)
		{
			DataTable producerDocumentDataTable = producer.Context.GetAncestor<DataTable>();
			// A producer outside any DataTable gets a null schedule.
			DataUpdateSchedule updateSchedule = producerDocumentDataTable == null ? null : producerDocumentDataTable.UpdateSchedule;
			if (DataPool.log.IsDebugEnabled)
			{
				DataPool.log.DebugFormat("Update schedule: {0}.", updateSchedule);
			}
			return updateSchedule;
		}
	}
}
