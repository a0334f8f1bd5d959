using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

#pragma warning disable 0618   // obsolete

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Produces columns whos values are produced by external updaters.
	/// </summary>
	[PersistenceVersion(34, 0)]
	[PersistenceCompatibilityFieldAdded(27, 0, nameof(DataLoadTimeStamp), typeof(DateTime))]
	#pragma warning disable CS0612
	[PersistenceCompatibilityFieldRemoved(34, 0, "EmbeddedHashValue", typeof(HashValue))]
	#pragma warning restore CS0612
	[Serializable]
	internal class ExternalColumnProducer : FilteredColumnProducer, ISourceDataProducer
	{
		/// <summary>
		/// Defines the names of the properties that are defined directly on this class.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The isValid property.
			/// </summary>
			public static readonly PropertyName IsValid = CreatePropertyName("IsValid");

			/// <summary>
			/// The producer key.
			/// </summary>
			public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");

			/// <summary>
			/// The remove when updater is removed.
			/// </summary>
			public static readonly PropertyName RemoveWhenUpdaterIsRemoved = CreatePropertyName("RemoveWhenUpdaterIsRemoved");

			/// <summary>
			/// The output producer.
			/// </summary>
			public static readonly PropertyName NeedsRefreshComputer = CreatePropertyName("NeedsRefreshComputer");

			/// <summary>
			/// The context.
			/// </summary>
			public static readonly PropertyName Context = CreatePropertyName("Context");

			/// <summary>
			/// Holds the pattern used to rename the columns when the external producer is removed.
			/// </summary>
			public static readonly PropertyName RemovedColumnsRenamePattern = CreatePropertyName("RemovedColumnsRenamePattern");

			/// <summary>
			/// Whether or not to rename the columns when the external producer is removed.
			/// </summary>
			public static readonly PropertyName RenameColumnsWhenUpdaterIsRemoved = CreatePropertyName("RenameColumnsWhenUpdaterIsRemoved");
		}

		/// <summary>
		/// Defines the names of the properties that are defined directly on this class.
		/// </summary>
		public abstract new class PropertyNames : FilteredColumnProducer.PropertyNames
		{
			/// <summary>
			/// Constructor that prevents any class from deriving from this one.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Returns the data reference associated with this producer.
		/// </summary>
		private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;

		/// <summary>
		/// Trigger for the <see cref="dataReference"/> property.
		/// </summary>
		private static readonly StatelessDependencyDeclarer DataReferenceTrigger = DataReferenceTrigger_;

		private readonly UndoableProperty<string> producerKey;
		private readonly UndoableProperty<bool> removeWhenUpdaterIsRemoved;
		private readonly UndoableProperty<ColumnProducerContext> context;
		private readonly UndoableCrossReferenceProperty<DocumentNode> needsRefreshComputer;
		private readonly UndoableProperty<bool> isValid;
		private readonly UndoableProperty<string> removedColumnsRenamePattern;
		private readonly UndoableProperty<bool> renameColumnsWhenUpdaterIsRemoved;

		/// <summary>
		/// Cache whether any data source needS refreshing or not.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> needsRefresh;

		/// <summary>
		/// Caches whether the producer can be refreshed.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> isRefreshableByNeed;

		/// <summary>
		/// Reference to the column data.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> dataReference;

		private readonly UndoableProperty<DateTime> dataLoadTimeStamp;

		/// <summary>
		/// Used by the Wizard engine
		/// </summary>
		/// <param name="producerResult">the result of the view</param>
		/// <param name="externalColumnUpdater">the external column updater</param>
		/// <param name="tableToAddToIfNotTableProducer">if the producer result contains more columns than just the ones from
		/// this producer then this value need to contain the table that contains this producer.</param>
		public ExternalColumnProducer(CxxViewResult producerResult, IExternalColumnProducerUpdater externalColumnUpdater, DataTable tableToAddToIfNotTableProducer)
		{
			DocumentNode externalColumnUpdaterDocumentNode = externalColumnUpdater as DocumentNode;

			if (externalColumnUpdaterDocumentNode == null)
			{
				throw ExceptionHelper.Argument("externalColumnUpdater must be a document node");
			}

			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.RemovedColumnsRenamePattern, out this.removedColumnsRenamePattern, null);
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.RenameColumnsWhenUpdaterIsRemoved, out this.renameColumnsWhenUpdaterIsRemoved, false);
			
			// A fresh GUID per producer and per push keeps cache entries for different results
			// from colliding.
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.ProducerKey, out this.producerKey, Guid.NewGuid().ToString());
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.NeedsRefreshComputer, out this.needsRefreshComputer, externalColumnUpdaterDocumentNode);
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.Context, out this.context, externalColumnUpdater.Context);
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.IsValid, out this.isValid, true);
			CreateProperty(ExternalColumnProducer.PrivatePropertyNames.RemoveWhenUpdaterIsRemoved, out this.removeWhenUpdaterIsRemoved, externalColumnUpdater.RemoveOutputWhenUpdaterIsRemoved);
			// New producers are stamped now. Producers read from files older than 27.0 get a zero
			// timestamp instead, which the data history shows as unknown.
			CreateProperty(DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp, DateTime.Now);

			InitRuntimeProperties(out this.needsRefresh, out this.dataReference, out this.isRefreshableByNeed);

			// With a host table, the result is merged into that table's added-columns result;
			// otherwise the underlying view is cloned, so this producer does not own the caller's
			// producerResult.
			ProducerResult newViewResult = tableToAddToIfNotTableProducer != null
				               ? UpdateCxxIfNonTableProducing(producerResult, tableToAddToIfNotTableProducer)
				               : producerResult.CloneUnderlyingView();
			PushData(externalColumnUpdaterDocumentNode.Context.GetService<DataPool>(), newViewResult);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalColumnProducer"/> class from a
		/// serialization stream.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected ExternalColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.RemovedColumnsRenamePattern, out this.removedColumnsRenamePattern);
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.RenameColumnsWhenUpdaterIsRemoved, out this.renameColumnsWhenUpdaterIsRemoved);
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.ProducerKey, out this.producerKey);
			DeserializeProperty(
				info,
				context,
				ExternalColumnProducer.PrivatePropertyNames.NeedsRefreshComputer,
				out this.needsRefreshComputer);
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.Context, out this.context);
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.IsValid, out this.isValid);
			DeserializeProperty(info, context, ExternalColumnProducer.PrivatePropertyNames.RemoveWhenUpdaterIsRemoved, out this.removeWhenUpdaterIsRemoved);

			// The DataLoadTimeStamp field was added in version 27.0, so older streams have no
			// value for it and get a zero timestamp.
			if (context.GetPersistedVersion(info, typeof(ExternalColumnProducer)).IsLessThan(27, 0))
			{
				CreateProperty(DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp, new DateTime(0));
			}
			else
			{
				DeserializeProperty(info, context, DataColumnProducer.PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp);
			}

			InitRuntimeProperties(out this.needsRefresh, out this.dataReference, out this.isRefreshableByNeed);
		}
		
		/// <summary>
		/// Gets a value indicating from where this producer gets data.
		/// </summary>
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get
			{
				if (NeedsRefreshComputer != null)
				{
					return NeedsRefreshComputer.DataPoolReferenceType;
				}

				return DataPoolReferenceType.ExternalColumnProducer;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the data source should save the data to disk in an
		/// embedded scenario
		/// </summary>
		public override bool UseStickyData
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns a value indicating if a new result needs to be computed or not.
		/// </summary>
		public override bool NeedsRefresh
		{
			get
			{
				return this.needsRefresh.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether producer can be refreshed.
		/// </summary>
		public override bool IsRefreshableByNeed
		{
			get
			{
				return this.isRefreshableByNeed.Value;
			}
		}

		/// <summary>
		/// Reload for each user is not supported for an ExternalColumnProducer.
		/// </summary>
		/// <exception cref="NotSupportedException">This is not supported for an ExternalColumnProducer</exception>
		public override bool ReloadDataForEachUser
		{
			get
			{
				return false;
			}

			set
			{
				throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
			}
		}

		/// <summary>
		/// The DisplayString of this producer is always string.Empty
		/// </summary>
		public override string DisplayString
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the properties of the data found in the cache related to this producer.
		/// </summary>
		public override ResultProperties ResultProperties
		{
			get
			{
				return this.dataReference.Value.ResultProperties;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this transformation is valid or not
		/// </summary>
		public override ValidationResult IsValid
		{
			get
			{
				bool valid = this.isValid.Value;

				// The producer is valid only when its own flag is set and, if it has an updater,
				// the updater is valid as well.
				if (valid && NeedsRefreshComputer != null)
				{
					valid = NeedsRefreshComputer.IsValid;
				}

				return ValidationResult.Create(valid);
			}
		}
		/// <summary>
		/// Tells if the data should be saved to disk or not
		/// </summary>
		public override bool SavePersistentData
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Determines if the table already has cached data
		/// </summary>
		public override bool HasData
		{
			get
			{
				return Context.GetService<DataPool>().ContainedCachedDataIgnoringContext(this);
			}
		}

		/// <summary>
		/// Gets a value indicating if this column producer is a leaf in a producer tree
		/// </summary>
		public override bool IsLeafProducer
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// The producer result identifier in the cache
		/// </summary>
		public override string ProducerKey
		{
			get
			{
				return this.producerKey.Value;
			}
		}

		/// <summary>
		/// Gets the timestamp when the data in this ExternalColumnProducer was loaded into memory.
		/// </summary>
		public DateTime DataLoadTimeStamp
		{
			get
			{
				return dataLoadTimeStamp.Value;
			}
		}

		/// <summary>
		/// Gets the transformations that include clones and has run-time transformations removed.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IList<DataTransformation> ClonedTransformations
		{
			get
			{
				return ImmutableTransformations.Select(t => t.Clone()).ToList();
			}
		}

		/// <summary>
		/// The transformations found for this specific column.
		/// This does not include transformations for parent column producer, but it does include run-time transformations.
		/// </summary>
		internal ImmutableList<DataTransformation> ImmutableTransformations
		{
			get
			{
				if (NeedsRefreshComputer == null || !NeedsRefreshComputer.HasImmutableTransformations)
				{
					return new ImmutableList<DataTransformation>();
				}

				return NeedsRefreshComputer.GetImmutableTransformations(this);
			}
		}

		/// <summary>
		/// Gets a snapshot of a map between a transformation id and the notifications still not consumed and fully completed.
		/// If notifications are partially completed this property call is not thread safe, these notifications
		/// must be taken from a copy generated inside an execution on a <see cref="DataExecution"/>.
		/// </summary>
		internal IDictionary<Guid, DataExecutionInfo> TransformationNotifications
		{
			get
			{
				if (NeedsRefreshComputer == null)
				{
					return new Dictionary<Guid, DataExecutionInfo>();
				}

				return NeedsRefreshComputer.GetTransformationNotifications(this);
			}
		}

		/// <summary>
		/// Returns the output producer which refreshes this producer
		/// </summary>
		internal IExternalColumnProducerUpdater NeedsRefreshComputer
		{
			get
			{
				return (IExternalColumnProducerUpdater) this.needsRefreshComputer.Value;
			}

			set
			{
				// The reference must be a document node, so non-node updaters are rejected; this
				// setter also cannot clear the reference, because null fails the check.
				var documentNode = value as DocumentNode;

				if (documentNode == null)
				{
					throw ExceptionHelper.Argument("externalColumnUpdater must be a document node");
				}

				this.needsRefreshComputer.Value = documentNode;
			}
		}

		/// <summary>
		/// Returns the trigger that triggers every time something that adds
		/// properties to the panel has changed.
		/// </summary>
		protected override Trigger SettingsTrigger
		{
			get
			{
				return Trigger.CreateCompositeTrigger(
					base.SettingsTrigger,
					Trigger.CreateMutablePropertyTrigger<DocumentNode>(this, PrivatePropertyNames.NeedsRefreshComputer, node => ((IExternalColumnProducerUpdater) node).GetSettingsTrigger()),
					Trigger.CreatePropertyTrigger(this, PropertyNames.DataLoadTimeStamp)
				);
			}
		}

		/// <summary>
		/// Replaces the current transformations with the new ones.
		/// </summary>
		/// <param name="transformations">The new transformations.</param>
		/// <param name="copyNotifications">Indicates whether existing notifications should be updated
		/// at the same time as the transformations.</param>
		public new void ReplaceTransformations(IEnumerable<DataTransformation> transformations, bool copyNotifications)
		{
			NeedsRefreshComputer.ReplaceTransformations(this, transformations, copyNotifications);
			this.ResolveTypeId();
		}

		/// <summary>
		/// Will resolve the TypeId of all transformations that belong to this.
		/// </summary>
		protected void ResolveTypeId()
		{
			GlobalDataTransformationRegistry transformationsRegistry = Context.GetService<GlobalDataTransformationRegistry>();

			// transformationsRegistry will be null when we are in an assembly which does not register a GlobalDataTransformationRegistry.
			// This is typically analytic engines.
			if (transformationsRegistry != null)
			{
				foreach (DataTransformation transformation in ImmutableTransformations)
				{
					transformation.ResolveTypeId(transformationsRegistry);
				}
			}
		}
		
		/// <summary>
		/// Casting a column is allowed over an embedded data table
		/// </summary>
		/// <returns>Always true</returns>
		public override bool CanUseLinkedData()
		{
			return true;
		}

		/// <summary>
		/// Determines if this transformation can up updated by itself.
		/// </summary>
		/// <param name="refreshEmbeddedSources">Whether embedded sources should be refreshed or not.  Not refreshing them is mimicing stop and store
		/// behavior, which means that foreign sources will not be refreshed and no data generated will assume that no internal transformation will
		/// be refreshed.</param>
		/// <returns>True</returns>
		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			return true;
		}

		/// <summary>
		/// Gets producers that can be refreshed.
		/// </summary>
		/// <param name="refreshEmbeddedSources">Determines whether embedded sources should be refreshed or not.  Not refreshing them is mimicing stop and store
		/// behavior, which means that foreign sources will not be refreshed and no data generated will assume that no internal transformation will
		/// be refreshed.</param>
		/// <returns>This producer.</returns>
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			return new[] { this };
		}

		/// <summary>
		/// Adds persistent data to the <paramref name="container"/>.
		/// </summary>
		/// <param name="container">The container to add data to.</param>
		/// <param name="topEmbedded">Indicates whether we are creating an embedded scenario and whether we are at the 
		/// top of the embedded tree.</param>
		/// <param name="isFrozenChild">This is technically not part of the interface, but is used for this method when
		/// recursing through derived producers.</param>
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
			var dataTable = Context.GetAncestor<DataTable>();
			DataPool dataPool = Context.GetService<DataPool>();

			// A producer that does not define the table saves its cached data only when the pool
			// has it. Only the table producer in the top embedded case saves embedded source data.
			if (this != dataTable.Producer)
			{
				if (dataPool.ContainedCachedDataIgnoringContext(this))
				{
					container.AddData(this);
				}

				return;
			}

			//// Otherwise we are in the table producer and must look for child producers.

			if (!topEmbedded)
			{
				if (dataPool.ContainedCachedDataIgnoringContext(this))
				{
					container.AddData(this);
				}

				return;
			}

			container.AddEmbeddedSourceData(this);
		}
		
		/// <summary>
		/// Used by the Wizard engine
		/// </summary>
		/// <param name="producerResult">the result of the view</param>
		public void Set(CxxViewResult producerResult)
		{
			InternalTransaction(
				() =>
				{
					this.isValid.Value = true;
					DataTable table = Context.GetAncestor<DataTable>();
					List<IDataColumn> columns = new List<IDataColumn>();

					// The columns are collected before any data is pushed, so this list holds the
					// table's columns as they were before the update.
					foreach (var dataColumn in table.Columns)
					{
						if (dataColumn.Source.Producer == this)
						{
							columns.Add(dataColumn);
						}
					}

					var currentlyReloadingTable = IsReloadingTable(table);

					// The primary key view is taken before the new data is pushed and is disposed
					// at the end of the block; it stays null for a non-table producer and during a
					// table reload, so no new columns are passed to the sync below.
					using (var viewHandle = this.IsTableProducer && !currentlyReloadingTable ? this.PrimaryKeyCompute() : null)
					{
						if (NeedsRefreshComputer != null)
						{
							this.context.Value = NeedsRefreshComputer.Context;
						}

						this.dataLoadTimeStamp.Value = DateTime.Now;
						UpdateProducerKey();
						ProducerResult newViewResult = !IsTableProducer ? UpdateCxxIfNonTableProducing(producerResult, table) : producerResult.CloneUnderlyingView();
						PushData(newViewResult);
							
						// Reading the data reference forces its computation inside the
						// transaction, so a bad pushed result raises its error here and not later
						// at an unrelated read.
						DataPoolReference unused = this.dataReference.Value;

						// While the owning table is being reloaded, the later producers and column
						// sync are left to the table load, so the method stops once the data is
						// pushed.
						if (currentlyReloadingTable)
						{
							return;
						}

						// Refresh successive producers if this is the table producer.
						if (IsTableProducer)
						{
							// Reference equality keeps two equal-comparing producers apart. This
							// producer is removed so that it is not refreshed a second time. The
							// topological sort makes each producer refresh only after the
							// producers it depends on.
							var producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
							table.Producer.GetAllProducersInPathTo(this, producers);
							producers.Remove(this);
							var producers2 = producers.ToList();
							var sortedProducers = DataTable.SortProducersTopologically(producers2, false);
							foreach (var producer in sortedProducers)
							{
								producer.RefreshThisProducerOnly();
							}
						}

						if (NeedsRefreshComputer != null)
						{
							ColumnsChangedBehavior columnsChangedBehavior = NeedsRefreshComputer.ColumnsChangedBehavior;
							List<CxxDataColumn> newColumns = new List<CxxDataColumn>();

							if (viewHandle != null)
							{
								for (int i = 0; i < viewHandle.ColumnCount; ++i)
								{
									newColumns.Add(viewHandle.GetColumn(i));
								}
							}

							// Both the previous column list and the new columns go to the table,
							// which reconciles them using the updater's columns-changed behavior.
							table.SyncWithExternalProducerUpdate(columns, newColumns, this, columnsChangedBehavior);
						}
					}
				});
		}
		
		/// <summary>
		/// Returns true if the result of this transformation is editable.
		/// </summary>
		/// <param name="topEmbedded">Determines if this is the top embedded producer or not</param>
		/// <returns>True if this producer is not the top embedded producer and the tool that generated this producer can be
		/// edited. False otherwise.</returns>
		public override bool HasEditableSettings(bool topEmbedded)
		{
			return !topEmbedded && NeedsRefreshComputer != null && NeedsRefreshComputer.IsEditable;
		}

		/// <summary>
		/// Edits the settings of the tool that generated this producer.
		/// </summary>
		/// <param name="topEmbedded">Determines if this is the top embedded producer or not</param>
		/// <returns>The result of editing the tool.</returns>
		public override bool EditSettings(bool topEmbedded)
		{
			return NeedsRefreshComputer.Edit();
		}

		/// <summary>
		/// Checks whether this transformation is updatable and that this producer can be refreshed by its resolver.
		/// </summary>
		/// <returns>Always true.</returns>
		public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			return true;
		}

		/// <summary>
		/// Refresh the data transformation without asynchronous behavior.
		/// Used by the scripting API.
		/// </summary>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			DataTable table = Context.GetAncestor<DataTable>();
			// Old data counts only when the settings allow a load and the cache already holds
			// data; it decides whether a failure keeps the old data or throws.
			bool oldDataExists = loadSettings.CanTryLoad && HasData;
			DataFunctionImpl impl = NeedsRefreshComputer as DataFunctionImpl;

			// Only data-function updaters are refreshed synchronously; any other updater yields no
			// prompts and is not added to the new-data list.
			if (impl == null)
			{
				yield break;
			}

			Exception FailToException(Exception e)
			{
				e = DataFunctionImpl.UnwrapDataFunctionExecutorException(e);
				ImportException importException = new ImportException(e.Message, e);

				if (ExceptionHelper.GetUserMessage(e) == null)
				{
					importException = importException.SetUserMessage(impl.FailedToExecuteMessage, true);
				}

				return importException;
			}

			IEnumerable<PromptRequest> RetrieveRequests()
			{
				foreach (var request in impl.GetPromptRequests())
				{
					yield return request;
				}

				foreach (var request in impl.GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings))
				{
					yield return request;
				}

				// A connection the user chose to skip throws KeepExistingDataException, which the
				// loop below turns into keeping the old data when it exists.
				if (DataConnectionReference != null && loadSettings.SkippedDataConnections.Contains(DataConnectionReference.Id))
				{
					throw new KeepExistingDataException();
				}

				impl.ExecuteSynchronously(true);
			}

			// The enumerator is stepped by hand because C# does not allow a yield return inside a
			// try block that has a catch clause. Each MoveNext is therefore wrapped on its own,
			// and only the yields happen outside it.
			using (IEnumerator<PromptRequest> requests = RetrieveRequests().GetEnumerator())
			{
				while (true)
				{
					bool hasNext = false;
					Exception importException = null;

					try
					{
						hasNext = requests.MoveNext();
					}
					catch (CanceledException)
					{
						// A cancellation is rethrown unchanged, so it is never wrapped or
						// swallowed as old data.
						throw;
					}
					catch (Exception exception)
					{
						importException = FailToException(exception);
					}

					if (importException != null)
					{
						// When old data exists, a failure is recorded and the old data stays in
						// place; otherwise the wrapped exception propagates.
						if (oldDataExists)
						{
							loadSettings.ProducersWithOldData.Add(this, importException);
							yield break;
						}

						throw importException;
					}

					if (!hasNext)
					{
						break;
					}

					yield return requests.Current;
				}
			}

			// This line is reached only when every prompt and the execution succeeded.
			loadSettings.ProducersWithNewData.Add(this);
		}

		/// <summary>
		/// Performs the work of refreshing FilteredColumnProducers.
		/// </summary>
		/// <param name="continuation">Will execute after the await; will be passed the exception, if
		/// this transformation failes to execute or false if it did not and the table's primary key when it has been updated.</param>
		/// <param name="callContinuationAsync">Will call the continuation parameter asynchronously if true.</param>
		/// <param name="isLeafAffected">Predicate that determines if a leaf producer is affected by the change
		/// that triggered this refresh.</param>
		/// <param name="primaryKeyTable">The primary key for all the subsequently executing methods that should run in the background.</param>
		/// <param name="refreshEmbeddedSources">Determines whether embedded sources should be refreshed or not.  Not refreshing them is mimicing stop and store
		/// behavior, which means that foreign sources will not be refreshed and no data generated will assume that no internal transformation will
		/// be refreshed.</param>
		/// <param name="loadSettings">Information about previously executed loads in the current load and new actions should be put inside this object.</param>
		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			bool changed = isLeafAffected(this);
			Exception ex = null;

			if (changed)
			{
				// Without an updater, or with one that cannot update, the columns are nulled and
				// the continuation gets any error from doing so.
				if (NeedsRefreshComputer == null || !NeedsRefreshComputer.CanUpdate)
				{
					try
					{
						InvalidateColumns();
					}
					catch (Exception e)
					{
						ex = e;
					}

					foreach (var pr in continuation(ex, changed, primaryKeyTable))
					{
						yield return pr;
					}
				}
				else
				{
					// In synchronous mode the updater gets a no-op callback and the continuation
					// runs inline below. In async mode the updater calls AsyncCallback when it
					// finishes.
					Func<IEnumerable<PromptRequest>> callback = () => Array.Empty<PromptRequest>();

					if (callContinuationAsync)
					{
						callback = () => AsyncCallback(ex, continuation);
					}

					DataTable table = Context.GetAncestor<DataTable>();

					// Errors from the prompts and from execution are captured in ex and passed to
					// the continuation, so the refresh does not abort partway.
					foreach (var pr in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings).EnumerateWithExceptionHandling((Exception e) => ex = e))
					{
						yield return pr;
					}

					foreach (var pr in NeedsRefreshComputer.Execute(callback).EnumerateWithExceptionHandling((Exception e) => ex = e))
					{
						yield return pr;
					}

					if (!callContinuationAsync)
					{
						foreach (var pr in continuation(ex, changed, primaryKeyTable))
						{
							yield return pr;
						}
					}
				}
			}
			else
			{
				foreach (var pr in continuation(ex, changed, primaryKeyTable))
				{
					yield return pr;
				}
			}
		}

		/// <summary>
		/// This method is never supported for this producer.
		/// </summary>
		/// <param name="columnName">The name of the from column.</param>
		/// <returns>Always false.</returns>
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			columnName = null;
			return false;
		}
		
		/// <summary>
		/// Embed this producer.
		/// </summary>
		public void Embed()
		{
			// Setting the reference to null detaches the updater and fires the ReferenceRemoved
			// handler, which may rename or remove the columns according to the flags.
			this.needsRefreshComputer.Value = null;
		}

		/// <summary>
		/// Enables removed columns renaming when the extension is removed.
		/// </summary>
		/// <param name="renamePattern">The pattern to use for renaming.</param>
		public void EnableRenameColumnsWhenUpdaterIsRemoved(string renamePattern)
		{
			removedColumnsRenamePattern.Value = renamePattern;
			renameColumnsWhenUpdaterIsRemoved.Value = true;
		}

		/// <summary>
		/// Returns all producers which are not chained to this producer.
		/// </summary>
		/// <returns>An empty set.</returns>
		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			return new HashSet<DataColumnProducer>(); // this producer does not have any children.
		}

		/// <summary>
		/// Gets all prompt requests.
		/// </summary>
		/// <returns>Any prompt requests that are required to refresh.</returns>
		public override IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(string tableName, Guid? tableId, DataLoadSettings loadSettings)
		{
			return NeedsRefreshComputer.GetAllDataConnectionPromptRequests(tableName, tableId, loadSettings);
		}

		/// <summary>
		/// This method does nothing because the source column does not
		/// change it's internal datasource.
		/// </summary>
		/// <returns>An empty set.</returns>
		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			return new HashSet<DataColumnProducer>();
		}

		/// <summary>
		/// Activates the ability to receive streaming data and returns a handle for streaming control.
		/// Should only be called on producers that return true from <see cref="IsLeafProducer"/>.
		/// </summary>
		/// <param name="handles">A list that event handles should be added as they are retrieved.</param>
		public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles)
		{
			if (NeedsRefreshComputer != null)
			{
				handles.Add(NeedsRefreshComputer.SubscribeToStreamingData());
			}
		}

		/// <summary>
		/// True if streaming is available and still awaiting data.
		/// </summary>
		public override bool IsAwaitingStreamingData()
		{
			return NeedsRefreshComputer?.IsAwaitingStreamingData() ?? false;
		}

		/// <summary>
		/// Gets the streaming data trigger of the updater, or a trigger that never fires.
		/// </summary>
		public override Trigger GetStreamingDataTrigger()
		{
			return NeedsRefreshComputer?.GetStreamingDataTrigger() ?? Trigger.NeverTrigger;
		}

		/// <summary>
		/// Calls this to produce a visitor result.
		/// </summary>
		/// <typeparam name="T">The expected return type.</typeparam>
		/// <param name="visitor">The visitor.</param>
		/// <returns>The visitor result.</returns>
		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
		
		/// <summary>
		/// Calls this to run visitory code.
		/// </summary>
		/// <param name="visitor">THe visitor</param>
		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Assigns empty data to the producer.
		/// </summary>
		internal override void AssignEmptyData()
		{
			// The service lookup is done before the key change so that the implicit dependency is
			// registered first.
			var dataPool = Context.GetService<DataPool>(); // implicit dependencies
			this.producerKey.Value = Guid.NewGuid().ToString();
			dataPool.PushData(ProducerKey, GetProducerContext(), GenerateEmptyData());
		}

		/// <summary>
		/// Calculates data that will be pushed to the cache to be used as the producers output.
		/// </summary>
		/// <returns>A view representing this producers result.</returns>
		protected override CxxViewResult GetViewResultCore()
		{
			return (CxxViewResult) this.dataReference.Value.ProducerResult;
		}

		/// <summary>
		/// Create a LoadingView, if the <see cref="NeedsRefreshComputer"/> is a <see cref="DataFunctionImpl"/>.
		/// </summary>
		/// <returns>A LoadingView.</returns>
		[DoNotUseOutsideAssembly]
		internal virtual LoadingView CreateLoadingView()
		{
			if (!(NeedsRefreshComputer is DataFunctionImpl impl))
			{
				throw ExceptionHelper.InvalidOperation("Trying to create loading view when there is no DataFunctionImpl");
			}

			DataFunctionOutputImpl functionOutputImpl;

			// The output entry has to exist for this producer; otherwise no loading view can be
			// built.
			if (!impl.OutputsImpl.TryGetValue(this, out functionOutputImpl))
			{
				throw new InvalidOperationException("Output reference was lost, cannot retrieve data flow builder.");
			}

			// We cannot trust the name attribute of the output, so we need to match by impl
			string key = impl.OutputsImpl.GetKeyValuePairs()
				.Where(kvp => functionOutputImpl == kvp.Value)
				.Select(kvp => kvp.Key)
				.FirstOrDefault();

			return DataFunctionLoader.CreateSpecificLoadingViewAndExecuteFunction(impl.Context.GetAncestor<DataFunction>(), key);
		}

		/// <summary>
		/// Assigns empty data to the producer.
		/// </summary>
		internal void PushEmptyData()
		{
			UpdateProducerKey();
			var gmr = Context.GetService<GlobalMethodRegistry>();
			CxxViewResult viewResult = CxxViewResult.CreateEmpty(Context.GetService<CxxSession>(), gmr);

			// A non-table producer wraps the empty result into the table's added-columns result.
			// The source view is then disposed here; a table producer pushes the view itself.
			ProducerResult newViewResult = IsTableProducer ? viewResult : UpdateCxxIfNonTableProducing(viewResult, Context.GetAncestor<DataTable>());

			if (!IsTableProducer)
			{
				viewResult.Dispose();
			}

			PushData(newViewResult);
			// Reading the reference forces its computation now, so errors show up during the push.
			DataPoolReference unused = dataReference.Value; // force unnecessary compute to catch errors
		}

		/// <summary>
		/// Gets all used data selections used by this transformation.
		/// </summary>
		internal override IList<DataSelection> GetUsedSelections()
		{
			if (NeedsRefreshComputer == null)
			{
				return new List<DataSelection>();
			}
			
			return NeedsRefreshComputer.GetUsedSelections();
		}

		/// <summary>
		/// This data source is used on a InformationDesigner.
		/// </summary>
		/// <returns>An information designer data source name.</returns>
		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			if (NeedsRefreshComputer == null)
			{
				return DataSourceNode.Create("DataFunction.svg", Resources.DataSource_UnknownSourceDisplayName);
			}

			return NeedsRefreshComputer.GetDataOverviewDataSourceNode();
		}

		/// <summary>
		/// Gets the columns that will be set to the data table with the result of this producer.
		/// </summary>
		internal IList<DataColumn> GetResultColumns()
		{
			using (Timing.BeginBlock("ExternalColumnProducer.GetResultColumns"))
			{
				DataTable table = Context.GetAncestor<DataTable>();

				List<DataColumn> columns = new List<DataColumn>();
				if (IsTableProducer)
				{
					foreach (DataColumn dataColumn in table.Columns)
					{
						// For a table producer, only source columns that this producer can resolve
						// by name are counted as its result columns.
						if (dataColumn.Source is SourceColumnImpl && TryGetColumn(dataColumn.Source.ColumnProducerColumnName, out IDataColumn col))
						{
							columns.Add(dataColumn);
						}
					}
				}
				else
				{
					foreach (DataColumn column in table.Columns)
					{
						if (column.Source is CalculationColumnImpl && this == column.Source.Producer)
						{
							columns.Add(column);
						}
					}
				}
				return columns;
			}
		}

		/// <summary>
		/// Clears a producer from its data.
		/// </summary>
		internal void ClearResult()
		{
			var dataManager = this.Context.GetService<DataManager>();
			DataTable table = Context.GetAncestor<DataTable>();

			if (IsTableProducer)
			{
				// A producer that defines the table cannot drop its columns alone, so the whole
				// table is removed.
				dataManager.Tables.Remove(table);
				return;
			}

			table.RemoveAdditionalColumnProducer(this);
		}

		/// <summary>
		/// Generates a data history describing this production.  It includes describing the producer's inputs, transformation chains, etc. with
		/// different levels of information depending on the source columns a producer sources from.
		/// </summary>
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			if (NeedsRefreshComputer == null)
			{
				return DataHistoryBuilder.Create(Resources.DataTableHistory_Type, Resources.DataTableHistory_ExternalProducerSourceRemoved);
			}

			DataHistoryBuilder history = NeedsRefreshComputer.GenerateDataHistory();
			// Zero ticks means the load time is unknown, for example after loading a file older
			// than 27.0.
			string timeStampString = (DataLoadTimeStamp.Ticks > 0) ? DataLoadTimeStamp.ToString("g", Localization.CurrentCulture) : Resources.DataLoadTimestamp_Unknown;
			history.AddDetail(Resources.DataHistory_DataLoadedAt, timeStampString);
			GenerateRemovedColumnsEntry(history);
			return history;
		}

		/// <summary>
		/// Loads linked data nodes in the work graphs, i.e. clearly origin external producer nodes.
		/// </summary>
		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			DataTable table = Context.GetAncestor<DataTable>();

			if (table != null && NeedsRefreshComputer != null && NeedsRefreshComputer.CanUpdate)
			{
				foreach (var pr in GetAllDataConnectionPromptRequests(table.Name, table.Id, loadSettings))
				{
					yield return pr;
				}
			}

			if (!IsTableProducer)
			{
				RefreshNonTableDefiningProducer(() => { });
			}
		}

		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			if (NeedsRefreshComputer is DataFunctionImpl dataFunctionImpl)
			{
				var result = new HashSet<string>();
				foreach (DataFunctionOutputImpl dataFunctionOutputImpl in dataFunctionImpl.OutputsImpl)
				{
					result.AddRange(dataFunctionOutputImpl.RemoveErroneusExternalIdsPre50(
						RemoveErroneusExternalIds,
						GetApproximateSetOfCalculatedColumnsWithWrongExternalIdPre50));
				}
				return result;
			}
			return new HashSet<string>();
		}

		internal override void RefreshNonTableDefiningProducer(Action callIfUpdated)
		{
			DataTable table = Context.GetAncestor<DataTable>();
			DataPool dataPool = Context.GetService<DataPool>();

			int tableRowCount = table.RowCount;
			// -1 marks "no column found". A row count can never be negative, so this value cannot
			// be mistaken for a real count of zero.
			int refreshedProducerRowCount = -1;

			foreach (var column in this.dataReference.Value.Columns)
			{
				refreshedProducerRowCount = column.RowValues.Count;
				break;
			}

			// With no columns at all, only the unified tables are ensured. The reference type
			// falls back to ExternalColumnProducer when there is no updater, because the
			// DataPoolReferenceType property would go through the updater.
			if (refreshedProducerRowCount == -1)
			{
				// The producer has been replaced with completely empty default value, so we do not need to do any more processing.
				dataPool.EnsureUnifiedCxxTables(this, NeedsRefreshComputer == null ?
					                                  DataPoolReferenceType.ExternalColumnProducer :
					                                  NeedsRefreshComputer.DataPoolReferenceType);
				return;
			}

			// A result whose row count differs from the table, for example 90 rows against 100,
			// cannot be joined into the table, so the columns are replaced with null columns of
			// the table's size.
			if (refreshedProducerRowCount != tableRowCount)
			{
				InvalidateColumns();
			}
			else
			{
				dataPool.EnsureUnifiedCxxTables(this, DataPoolReferenceType);
			}

			// This runs whether the columns were invalidated or unified; it is skipped only on the
			// early return above.
			callIfUpdated();
		}

		/// <summary>
		/// Redefines the columns on this external column producer.
		/// </summary>
		internal void InvalidateColumns()
		{
			InternalTransaction(
				() =>
				{
					int rowCount;
					DataTable table = null;
					if (!IsTableProducer)
					{
						table = Context.GetAncestor<DataTable>();
						rowCount = table.RowCount;
					}
					else
					{
						// We compute rowCount here because tables are not always synchronized.
						rowCount = 0;
						foreach (var column in this)
						{
							rowCount = column.RowValues.Count;
							break;
						}
					}

					var session = Context.GetService<CxxSession>();
					var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();

					var properties = new List<IDataPropertiesAccessor>();
					foreach (var columnA in this)
						properties.Add(columnA.Properties);

					// The null columns keep each existing column's properties, so column metadata
					// survives while the values become null.
					CxxViewResult viewResult = ColumnFactory.CreateConstantNullColumns(session, globalMethodRegistry, rowCount, properties);
					// Same ownership rule as in PushEmptyData: the wrapped source view is
					// disposed, and a table producer pushes the view itself.
					ProducerResult result = IsTableProducer ? viewResult : UpdateCxxIfNonTableProducing(viewResult, table);
					if (!IsTableProducer)
					{
						viewResult.Dispose();
					}

					// Setting isValid to false makes IsValid report false until Set marks the
					// producer valid again.
					this.isValid.Value = false;
					// A new key makes the cache treat the pushed result as fresh data. The
					// ProducerKey triggers then recompute the data reference and the columns.
					UpdateProducerKey();
					PushData(result);

					var unused = this.dataReference.Value;
				});
		}

		/// <summary>
		/// Gets the producer context.
		/// </summary>
		/// <returns>The producer context.</returns>
		internal override ColumnProducerContext GetProducerContext()
		{
			return this.context.Value;
		}

		/// <summary>
		/// Determines whether this producer can be refreshed.
		/// If this producer is not directly referenced from a table, we always do update it.
		/// </summary>
		/// <returns>True if result can be calculated, false otherwise.</returns>
		internal bool CanBeUpdated()
		{
			if (!IsTableProducer)
			{
				return true;
			}

			DataTable table = Context.GetAncestor<DataTable>();

			// During a reload of its own table, the producer can always be updated, whatever the
			// table producer's rules say.
			if (IsReloadingTable(table))
			{
				return true;
			}

			return table.Producer.CanProducerBeRefreshed(this);
		}

		private bool IsReloadingTable(DataTable owner)
		{
			// Reading the transaction context needs an application thread, so on other threads the
			// table is treated as not reloading.
			if (ApplicationThread.ApplicationThreadOfCurrentThread == null)
			{
				return false;
			}

			// A table counts as reloading when its producer is among the pending producers of the
			// current load transaction.
			return IsTableProducer && TransactionContext.TryGetInfo(DataManager.LoadTransactionMarker, "PendingProducers",
				       out HashSet<DataColumnProducer> producers) && producers.Contains(owner.Producer);
		}

		/// <summary>
		/// Gets producer result irregardles of its cached state.
		/// </summary>
		/// <returns>The result of this producer.</returns>
		[DoNotUseOutsideAssembly]
		internal override ProducerResult GetColumnsAndProperties()
		{
			throw ExceptionHelper.InvalidOperation("Data should have been pushed.");
		}

		/// <summary>
		/// Refreshes the table so its internal data is valid.
		/// </summary>
		/// <param name="oldViewResult">Contains and owns the cxx columns prior to construction.</param>
		internal override void EnsureUnifiedCxxTables(ProducerResult oldViewResult)
		{
			InternalTransaction(
				() =>
				{
					// A table producer's result is already the table, so only added-column
					// producers need to be merged again.
					if (IsTableProducer)
					{
						return;
					}

					DataTable table = Context.GetAncestor<DataTable>();
					ProducerResult newViewResult = UpdateCxxIfNonTableProducing(oldViewResult, table);

					UpdateProducerKey();
					PushData(newViewResult);

					DataPoolReference unused = dataReference.Value;
				});
		}

		/// <summary>
		/// This method does nothing because the source column does not
		/// change it's internal datasource.
		/// </summary>
		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection,
			Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers,
			List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
		}

		/// <summary>
		/// This method does nothing because the source column does not
		/// change it's internal datasource.
		/// </summary>
		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return false;
		}

		/// <summary>
		/// This method does nothing because the source column does not
		/// change it's internal datasource.
		/// </summary>
		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return false;
		}
			
		/// <summary>
		/// This method does nothing because the source column does not
		/// change it's internal datasource.
		/// </summary>
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			return false;
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();

			// Force calculation in case the data source is invalid
			var unused = this.dataReference.Value;
		}

		 /// <summary>
		 /// Declares internal event handlers for the node.
		 /// Note that in the current implementation, the event handler created here will call 
		 /// EventHandlerCore. Although this design is not meant to be a permanent one, it
		 /// may be a good idea to derive from EventHandlerCore in case future versions of
		 /// this class override it.
		 /// </summary>
		 /// <param name="eventManager">The event manager to write into.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// The handler is deferred, so it runs after the change that nulled the updater
			// reference, for example deleting the updater or calling Embed.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, this.ReferenceRemoved,
			                             Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.NeedsRefreshComputer));
		}

		/// <summary>
		/// This method builds a collection of <see cref="IDependentComponent"/>
		/// based on this document node's soft dependencies, for use
		/// when analyzing dependencies between objects in the document.
		/// </summary>
		/// <returns>A collection of dependent components.</returns>
		protected override ICollection<IDependentComponent> GetSoftDependenciesCore()
		{
			var dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);

			if (NeedsRefreshComputer != null)
			{
				dependencies.Add(NeedsRefreshComputer);
			}

			return dependencies;
		}
		
		/// <summary>
		/// This method builds a collection of <see cref="IDependentComponent"/>
		/// based on this document node's hard dependencies, for use
		/// when analyzing dependencies between objects in the document.
		/// </summary>
		/// <returns>A collection of dependent components.</returns>
		protected override ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			var dependencies = new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);

			if (!IsTableProducer)
			{
				var table = Context.GetAncestor<DataTable>();

				if (table != null)
				{
					// An added-columns producer depends on the table producer, because its result
					// is merged with the table's data.
					dependencies.Add(table.Producer);
				}
			}

			return dependencies;
		}

		/// <summary>
		/// Computer that gets columns for this producer result.
		/// </summary>
		/// <returns>Columns</returns>
		protected override IList<CxxDataColumn> ColumnsCoreCompute()
		{
			return dataReference.Value.Columns;
		}

		/// <summary>
		/// Trigger that is used listen for changes to the computer that gets columns for this producer's result.
		/// </summary>
		/// <param name="node">the node the trigger is for</param>
		/// <returns>Columns</returns>
		protected override Trigger ColumnsCoreTrigger(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}

		/// <summary>
		/// Populates a SerializationInfo with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.renameColumnsWhenUpdaterIsRemoved);
			SerializeProperty(info, context, this.removedColumnsRenamePattern);

			SerializeProperty(info, context, this.producerKey);
			SerializeProperty(info, context, this.needsRefreshComputer);
			SerializeProperty(info, context, this.context);
			SerializeProperty(info, context, this.isValid);
			SerializeProperty(info, context, this.removeWhenUpdaterIsRemoved);
			SerializeProperty(info, context, this.dataLoadTimeStamp);

			// Versions older than 34.0 still read an "EmbeddedHashValue" field, so it is written
			// only when persisting in that older format; current versions never write it.
			if (context.GetPersistingVersion().IsLessThan(34,0)) {
				info.AddValue("EmbeddedHashValue", ComputeEmbeddedHashValueForwardsCompatibility(), typeof(HashValue));
			}
		}

		/// <summary>
		/// Trigger is used to determine if we should update the <see cref="NeedsRefresh"/> property.
		/// </summary>
		/// <param name="node">Node that is being triggered.</param>
		/// <returns>A new trigger.</returns>
		private static Trigger NeedsRefreshTrigger_(DocumentNode node)
		{
			var externalColumnProducer = (ExternalColumnProducer) node;

			return Trigger.CreateCompositeTrigger(
				Trigger.CreateMutablePropertyTrigger(externalColumnProducer, PrivatePropertyNames.NeedsRefreshComputer, NeedsRefreshReferenceTrigger),
				Trigger.CreatePropertyTrigger(externalColumnProducer, PrivatePropertyNames.ProducerKey),
				Trigger.CreatePropertyTrigger(externalColumnProducer, PrivatePropertyNames.NeedsRefreshComputer));
		}

		/// <summary>
		/// Determines if result should be refreshed.
		/// </summary>
		/// <param name="node">The node whose data is needs refreshing.</param>
		/// <returns>True if result needs refreshing, false otherwise.</returns>
		private static bool NeedsRefreshCompute_(DocumentNode node)
		{
			var output = (ExternalColumnProducer) node;

			// We can only refresh if we have both a sources an an output.
			return output.NeedsRefreshComputer != null && output.NeedsRefreshComputer.NeedsRefresh && output.CanBeUpdated();
		}

		/// <summary>
		/// Gets the data reference for this node.
		/// </summary>
		/// <param name="node">Node to get the reference for.</param>
		/// <returns>Reference to data.</returns>
		private static DataPoolReference GetDataReference_(DocumentNode node)
		{
			var columnProducer = (DataColumnProducer) node;
			var dataPool = columnProducer.Context.GetService<DataPool>();
			return dataPool.GetData(columnProducer, columnProducer.DataPoolReferenceType);
		}

		/// <summary>
		/// Gets the needs refresh trigger of the referenced updater.
		/// </summary>
		/// <param name="node">The referenced updater.</param>
		/// <returns>The updater's needs refresh trigger.</returns>
		private static Trigger NeedsRefreshReferenceTrigger_(DocumentNode node)
		{
			return ((IExternalColumnProducerUpdater) node).GetNeedsRefreshTrigger();
		}

		/// <summary>
		/// Trigger is used to determine if we should update the <see cref="IsRefreshableByNeed"/> property.
		/// </summary>
		/// <param name="node">Node that is being triggered.</param>
		/// <returns>A new trigger.</returns>
		private static Trigger IsRefreshableByNeedTrigger_(DocumentNode node)
		{
			return Trigger.CreateMutablePropertyTrigger((ExternalColumnProducer) node, PrivatePropertyNames.NeedsRefreshComputer, IsRefreshableByNeedReferenceTrigger);
		}

		/// <summary>
		/// Gets the is refreshable by need trigger of the referenced updater.
		/// </summary>
		/// <param name="node">The referenced updater.</param>
		/// <returns>The updater's is refreshable by need trigger.</returns>
		private static Trigger IsRefreshableByNeedReferenceTrigger_(DocumentNode node)
		{
			return ((IExternalColumnProducerUpdater) node).GetIsRefreshableByNeedTrigger();
		}

		/// <summary>
		/// Determines if the producer can be refreshed by need.
		/// </summary>
		/// <param name="node">The producer node.</param>
		/// <returns>True if the updater is refreshable by need, false otherwise.</returns>
		private static bool IsRefreshableByNeedCompute_(DocumentNode node)
		{
			var output = (ExternalColumnProducer) node;

			return output.NeedsRefreshComputer != null && output.NeedsRefreshComputer.IsRefreshableByNeed;
		}

		/// <summary>
		/// Trigger is used to determine if we should update the data reference.
		/// </summary>
		/// <param name="node">Node that is being triggered.</param>
		/// <returns>A new trigger.</returns>
		private static Trigger DataReferenceTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey);
		}
		
		/// <summary>
		/// Trigger for the <see cref="needsRefresh"/> property.
		/// </summary>
		private static readonly StatelessDependencyDeclarer NeedsRefreshTrigger = NeedsRefreshTrigger_;

		/// <summary>
		/// This trigger (partially) determines when <see cref="needsRefresh"/> is recalculated.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DocumentNode> NeedsRefreshReferenceTrigger = NeedsRefreshReferenceTrigger_;

		/// <summary>
		/// This is the compute logic for <see cref="needsRefresh"/>.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> NeedsRefreshCompute = NeedsRefreshCompute_;
		/// <summary>
		/// Trigger for the <see cref="isRefreshableByNeed"/> property.
		/// </summary>
		private static readonly StatelessDependencyDeclarer IsRefreshableByNeedTrigger = IsRefreshableByNeedTrigger_;

		/// <summary>
		/// This trigger (partially) determines when <see cref="isRefreshableByNeed"/> is recalculated.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DocumentNode> IsRefreshableByNeedReferenceTrigger = IsRefreshableByNeedReferenceTrigger_;

		/// <summary>
		/// This is the compute logic for <see cref="isRefreshableByNeed"/>.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> IsRefreshableByNeedCompute = IsRefreshableByNeedCompute_;

		/// <summary>
		/// The producer result is handled explicitly.
		/// </summary>
		/// <param name="producerResult">The result to add to the table.</param>
		/// <param name="tableToAddTo">The table the result is added to.</param>
		/// <returns>The result with the added columns.</returns>
		private static ProducerResult UpdateCxxIfNonTableProducing(ProducerResult producerResult, DataTable tableToAddTo)
		{
			return CxxAddedColumnsResult.Create(tableToAddTo, producerResult, tableToAddTo.Context.GetService<CxxSession>(), tableToAddTo.Context.GetService<GlobalMethodRegistry>());
		}

		/// <summary>
		/// Connects all runtime properties for this class.
		/// </summary>
		/// <param name="needsRefresh">Whether or not producer needs to be refreshed.</param>
		/// <param name="dataReference">Reference to result.</param>
		/// <param name="isRefreshableByNeed">Producer's refresh capabillity flag.</param>
		private void InitRuntimeProperties(out RuntimeProperty<bool> needsRefresh, out RuntimeProperty<DataPoolReference> dataReference, out RuntimeProperty<bool> isRefreshableByNeed)
		{
			CreateRuntimeProperty(DataColumnProducer.PropertyNames.NeedsRefresh, out needsRefresh, NeedsRefreshTrigger, NeedsRefreshCompute);
			CreateRuntimeProperty(FilteredColumnProducer.PropertyNames.ColumnsCore, out dataReference, DataReferenceTrigger, GetDataReference);
			CreateRuntimeProperty(PropertyNames.IsRefreshableByNeed, out isRefreshableByNeed, IsRefreshableByNeedTrigger, IsRefreshableByNeedCompute);
		}
		private IEnumerable<PromptRequest> AsyncCallback(Exception exception, Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation)
		{
			// Once detached, the producer has no table to work on, so the continuation is skipped
			// entirely.
			if (!IsAttached) // may happen if a producer or table is deleted while there is pending async operations
			{
				yield break;
			}

			using (TransactionHandle transaction = BeginInternalTransaction())
			{
				using (ViewHandle newPrimaryKeys = this.PrimaryKeyCompute())
				{
					foreach (var pr in continuation(exception, true, newPrimaryKeys))
					{
						yield return pr;
					}
				}

				// The transaction is committed only after every continuation prompt is consumed;
				// an exception leaves it uncommitted.
				transaction.FlagForCommit();
			}
		}
		private ViewHandle PrimaryKeyCompute()
		{
			var table = Context.GetAncestor<DataTable>();
			return table.GetPrimaryKeyForRefresh();
		}
		/// <summary>
		/// Returns null for a table producer, since only producers that add columns to an existing
		/// table carry this hash in the older format.
		/// </summary>
		private HashValue ComputeEmbeddedHashValueForwardsCompatibility() {
			if (IsTableProducer) {
				return null;
			}

			HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
			var table = Context.GetAncestor<DataTable>();
			var columnHashes = new List<HashValue>();
			var columnIds = new List<string>();

#pragma warning disable CA1062
			foreach (var dataColumn in table.Columns) {
				// Only columns whose producer is the table producer go into the hash, not the
				// columns this producer adds.
				if (table.Producer == dataColumn.Source.Producer) {
					columnIds.Add(dataColumn.Id.ToString());
					columnHashes.Add(dataColumn.HashValue);
				}
			}
#pragma warning restore CA1062

			var columns = columnHashes.ToArray();

			////Sort the columns to take order in table out of the equation
			Array.Sort(columnIds.ToArray(), columns, StringComparer.InvariantCulture);

			foreach (var hashValue in columns) {
				hashValueBuilder.Add(hashValue);
			}

			return hashValueBuilder.Build();
		}
		private void ReferenceRemoved(DocumentNode node, PropertyName name)
		{
			InternalTransaction(
			  () =>
			  {
				// Renaming happens only once the updater reference is gone and a non-empty pattern
				// was enabled. Each new name goes through CreateUniqueName, so renamed columns
				// never collide with existing ones.
				if (NeedsRefreshComputer == null 
				    && renameColumnsWhenUpdaterIsRemoved.Value 
				    && !string.IsNullOrEmpty(removedColumnsRenamePattern.Value))
				{
					DataTable table = Context.GetAncestor<DataTable>();

					string currentPattern = removedColumnsRenamePattern.Value;

					foreach (var column in table.Columns)
					{
						if (this == column.Source.Producer)
						{
							// The pattern is a format string applied to the current name, so each
							// column's new name is built from its old one.
							column.Name = table.Columns.CreateUniqueName(Localization.Format(currentPattern, column.Name));
						}
					}
				}

				// Renaming comes before removal, so with both flags set the renames are done and
				// then the result is cleared. For a table producer, clearing removes the whole
				// table.
				if (NeedsRefreshComputer == null && removeWhenUpdaterIsRemoved.Value)
				{
					ClearResult();
				}

			  });
		}
		private void UpdateProducerKey()
		{
			this.producerKey.Value = Guid.NewGuid().ToString();
		}
	}
}
