/*
 * Holds a document's data model as read-only child properties: tables, markings, filterings,
 * highlight, the AllRows and NoRows selections, relations, data functions, data-on-demand and the
 * managed access plan. It also drives loading data into them. LoadData wraps LoadDataCore, which
 * registers calculated columns with the data pool and opens an internal transaction. It then
 * either loads sequentially or hands the work to DataTablesLoader. The sequential path loads
 * tables producer by producer, then runtime properties, on-demand rebuilds, library sync actions,
 * data functions, on-demand and consistency passes. Every stage yields PromptRequest objects so
 * the caller can answer prompts mid-load, while GetObjectData and the deserialization constructor
 * write and read the same children plus live data buffers, in a form chosen by the streaming
 * context state.
 */
using EmbeddedResource = Elteno.Dxp.Framework.Persistence.EmbeddedResource;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data;

/// <summary>
/// The persistence version declared here is what the deserialization constructor compares against:
/// documents persisted below 14.0 carry no expression functions entry, so an empty collection is
/// created for them instead.
/// </summary>
[Serializable]
[ApiVersion("2.0")]
[PersistenceVersion(14, 0)]
public sealed class DataManager : DocumentNode
{
	/// <summary>
	/// Names visible elsewhere in the assembly; AccessPlan backs no stored child but names the
	/// event relay registered in InitRuntimeProperties, and DataCanvas names the canvas child.
	/// </summary>
	internal abstract new class PropertyNames : DocumentNode.PropertyNames
	{
		internal static readonly PropertyName AccessPlan = CreatePropertyName("AccessPlan");

		internal static PropertyName DataCanvas = CreatePropertyName("DataCanvas");
	}

	/// <summary>
	/// Names of the stored children; each name is passed to creation, serialization and
	/// deserialization alike, so the three calls must use the same name for a child.
	/// </summary>
	private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
	{
		public static readonly PropertyName ExpressionFunctions = CreatePropertyName("ExpressionFunctions");

		public static readonly PropertyName Tables = CreatePropertyName("Tables");

		public static readonly PropertyName Markings = CreatePropertyName("Markings");

		public static readonly PropertyName Filterings = CreatePropertyName("Filterings");

		public static readonly PropertyName Highlight = CreatePropertyName("Highlight");

		public static readonly PropertyName PropertyRegistry = CreatePropertyName("PropertyRegistry");

		public static readonly PropertyName AllRows = CreatePropertyName("AllRows");

		public static readonly PropertyName NoRows = CreatePropertyName("NoRows");

		public static readonly PropertyName Relations = CreatePropertyName("Relations");

		public static readonly PropertyName DataFunctions = CreatePropertyName("DataFunctions");

		public static readonly PropertyName DataOnDemand = CreatePropertyName("DataOnDemand");

		public static readonly PropertyName ManagedDataAccessPlan = CreatePropertyName("ManagedDataAccessPlan");

		public static readonly PropertyName ColumnRelations = CreatePropertyName("ColumnRelations");

		public static readonly PropertyName ShowDialogWhenSaving = CreatePropertyName("ShowDialogWhenSaving");

		public static readonly PropertyName LoadTransactionCompleted = CreatePropertyName("LoadTransactionCompleted");
	}

	/// <summary>
	/// Shared key object for transaction info that belongs to the load as a whole rather than to
	/// one manager instance; PendingProducers and OnDemandsRequiringRebuild are stored against it.
	/// </summary>
	internal static readonly object LoadTransactionMarker = new object();

	private static readonly ILog Logger = LogManager.GetLogger(typeof(DataManager));

	private readonly DataTableCollection tables;

	private readonly DataMarkingSelectionCollection markings;

	private readonly DataFilteringSelectionCollection filterings;

	private readonly HighlightSelection highlight;

	private readonly DataSelection allRows;

	private readonly DataSelection noRows;

	private readonly DataPropertyRegistry propertyRegistry;

	private readonly DataRelationCollection relations;

	private readonly ColumnRelationCollection columnRelations;

	private readonly DataFunctionCollection dataFunctions;

	private readonly DataFunctionExpressionFunctionCollection expressionFunctions;

	private readonly DataOnDemandCollection dataOnDemand;

	private readonly ManagedDataAccessPlan managedDataAccessPlan;

	/// <summary>
	/// Not handled by the generic property mechanism: GetObjectData writes live buffers explicitly,
	/// and the deserialization constructor builds a new cache only for persistence, undo/redo and
	/// clone contexts, leaving the field unassigned for any other state.
	/// </summary>
	[NonSerialized]
	private readonly DataBufferCache dataBufferCache;

	private readonly UndoableProperty<bool> showDialogWhenSaving;

	private readonly DataCanvas canvas;

	/// <summary>
	/// Starts true for a new manager and false for a document read from persistence; LoadData sets
	/// it to true only after every prompt request of the load has been enumerated without an
	/// exception.
	/// </summary>
	[NonSerialized]
	private readonly UndoableProperty<bool> loadTransactionCompleted;

	/// <summary>
	/// Held in a static field so one declarer instance serves every manager; the event relay
	/// created in InitRuntimeProperties uses it.
	/// </summary>
	private static readonly StatelessDependencyDeclarer AccessPlanTrigger = AccessPlanTrigger_;

	public DataTableCollection Tables
	{
		[ApiVersion("2.0")]
		get
		{
			return tables;
		}
	}

	public DataMarkingSelectionCollection Markings
	{
		[ApiVersion("2.0")]
		get
		{
			return markings;
		}
	}

	public HighlightSelection Highlight
	{
		[ApiVersion("2.0")]
		get
		{
			return highlight;
		}
	}

	public DataFilteringSelectionCollection Filterings
	{
		[ApiVersion("2.0")]
		get
		{
			return filterings;
		}
	}

	public DataPropertyRegistry Properties
	{
		[ApiVersion("2.0")]
		get
		{
			return propertyRegistry;
		}
	}

	public DataRelationCollection Relations
	{
		[ApiVersion("2.0")]
		get
		{
			return relations;
		}
	}

	public ColumnRelationCollection ColumnRelations
	{
		[ApiVersion("5.5.0")]
		get
		{
			return columnRelations;
		}
	}

	public DataSelection AllRows
	{
		[ApiVersion("2.1.0")]
		get
		{
			return allRows;
		}
	}

	public DataFunctionCollection DataFunctions
	{
		[ApiVersion("3.1.0")]
		get
		{
			return dataFunctions;
		}
	}

	public DataFunctionExpressionFunctionCollection ExpressionFunctions
	{
		[ApiVersion("6.5.0")]
		get
		{
			return expressionFunctions;
		}
	}

	[ApiVersion("2.0")]
	public DataLoadReport LoadReport
	{
		[ApiVersion("2.0")]
		get
		{
			// The report lives on the document manager, not on this node; a null report passes
			// through as null, which LoadDataCore checks before loading.
			return (DataLoadReport)DocumentManager.LoadReport;
		}
		[ApiVersion("2.0")]
		set
		{
			DocumentManager.LoadReport = value;
		}
	}

	[ApiVersion("2.0")]
	public DataSaveSettings SaveSettings
	{
		[ApiVersion("2.0")]
		get
		{
			// Without a document manager a fresh settings object is returned on every read and
			// nothing is stored, so changes made to it are not kept; with one, missing settings
			// are created once and stored there.
			IDocumentManager documentManager = DocumentManager;
			if (documentManager == null)
			{
				Logger.Debug("Trying to retrieve document manager with no document manager, creating new.");
				return new DataSaveSettings(this);
			}
			if (documentManager.SaveSettings == null)
			{
				Logger.Debug("No save settings defined in document manager, creating new.");
				documentManager.SaveSettings = new DataSaveSettings(this);
			}
			TraceLogger.Trace(Logger, "Retrieving data save settings from the document manager.");
			return (DataSaveSettings)documentManager.SaveSettings;
		}
		[ApiVersion("2.0")]
		set
		{
			DocumentManager.SaveSettings = value;
		}
	}

	internal ManagedDataAccessPlan ManagedDataAccessPlan => managedDataAccessPlan;

	internal DataOnDemandCollection DataOnDemand => dataOnDemand;

	/// <summary>
	/// Resolved through the context on every access rather than cached in a field.
	/// </summary>
	private IDocumentManager DocumentManager => Context.GetService<IDocumentManager>();

	/// <summary>
	/// True while LoadDataCore runs or while any table is still flagged Refreshing, which
	/// LoadDataTables sets for every table up front and clears as each table's own producer
	/// finishes.
	/// </summary>
	internal bool PerformingLoad
	{
		get
		{
			if (PerformingLoadData)
			{
				return true;
			}
			foreach (DataTable table in Tables)
			{
				if (table.Refreshing)
				{
					return true;
				}
			}
			return false;
		}
	}

	internal bool ShowDialogWhenSaving
	{
		get
		{
			return showDialogWhenSaving.Value;
		}
		set
		{
			showDialogWhenSaving.Value = value;
		}
	}

	internal DataBufferCache DataBufferCache
	{
		get
		{
			// Every read is checked against the application thread before the cache is handed out.
			Context.GetService<ApplicationThread>().ValidateOnApplicationThread();
			return dataBufferCache;
		}
	}

	internal string WritableDataSectionKey => Context.GetService<IDocumentManager>().WritableDataSectionKey;

	internal IEnumerable<string> ReadableDataSectionKeys => Context.GetService<IDocumentManager>().ReadableDataSectionKeys;

	internal DataSelection NoRows => noRows;

	/// <summary>
	/// Lazily yields filterings first, then markings, then AllRows and NoRows; GetSelection
	/// searches the same sources but checks NoRows before AllRows.
	/// </summary>
	internal IEnumerable<DataSelection> AllSelections
	{
		get
		{
			foreach (DataFilteringSelection filtering in Filterings)
			{
				yield return filtering;
			}
			foreach (DataMarkingSelection marking in Markings)
			{
				yield return marking;
			}
			yield return AllRows;
			yield return NoRows;
		}
	}

	internal bool PerformingLoadData
	{
		get
		{
			bool info;
			// Stored in the current transaction's info keyed by this instance, so the flag lives
			// only as long as that transaction; a missing entry reads as false.
			return TransactionContext.TryGetInfo<bool>(this, "PerformingLoadData", out info) && info;
		}
		set
		{
			TransactionContext.SetInfo(this, "PerformingLoadData", value);
		}
	}

	internal DataCanvas Canvas => canvas;

	internal bool LoadTransactionCompleted => loadTransactionCompleted.Value;

	/// <summary>
	/// Creates every child empty. The save dialog flag and the load-completed flag start true, and
	/// the canvas is given no table, unlike the persistence path of the deserialization
	/// constructor, which points it at the default table.
	/// </summary>
	internal DataManager()
	{
		CreateReadOnlyProperty(PrivatePropertyNames.Tables, new DataTableCollection(), out tables);
		CreateReadOnlyProperty(PrivatePropertyNames.Highlight, new HighlightSelection(), out highlight);
		CreateReadOnlyProperty(PrivatePropertyNames.NoRows, (DataSelection)new DataSpecialSelection("NoRows", fill: false), out noRows);
		CreateReadOnlyProperty(PrivatePropertyNames.AllRows, (DataSelection)new DataSpecialSelection("AllRows", fill: true), out allRows);
		CreateReadOnlyProperty(PrivatePropertyNames.Markings, new DataMarkingSelectionCollection(), out markings);
		CreateReadOnlyProperty(PrivatePropertyNames.Filterings, new DataFilteringSelectionCollection(), out filterings);
		CreateReadOnlyProperty(PrivatePropertyNames.PropertyRegistry, new DataPropertyRegistry(), out propertyRegistry);
		CreateReadOnlyProperty(PrivatePropertyNames.Relations, new DataRelationCollection(), out relations);
		CreateReadOnlyProperty(PrivatePropertyNames.ColumnRelations, new ColumnRelationCollection(), out columnRelations);
		// The buffer cache is a plain field, not a document property, so it is created directly.
		dataBufferCache = new DataBufferCache();
		CreateReadOnlyProperty(PrivatePropertyNames.DataFunctions, new DataFunctionCollection(), out dataFunctions);
		CreateReadOnlyProperty(PrivatePropertyNames.ExpressionFunctions, new DataFunctionExpressionFunctionCollection(), out expressionFunctions);
		CreateReadOnlyProperty(PrivatePropertyNames.DataOnDemand, new DataOnDemandCollection(), out dataOnDemand);
		CreateReadOnlyProperty(PrivatePropertyNames.ManagedDataAccessPlan, new ManagedDataAccessPlan(), out managedDataAccessPlan);
		CreateProperty(PrivatePropertyNames.ShowDialogWhenSaving, out showDialogWhenSaving, initialValue: true);
		CreateReadOnlyProperty(PropertyNames.DataCanvas, new DataCanvas(null), out canvas);
		CreateProperty(PrivatePropertyNames.LoadTransactionCompleted, out loadTransactionCompleted, initialValue: true);
		// Both constructors call this last, after every child exists, to register the AccessPlan
		// event relay.
		InitRuntimeProperties();
	}

	/// <summary>
	/// Restores the manager for three kinds of context. Persistence and undo/redo read the embedded
	/// buffer stream written by GetObjectData, clone copies the cache dictionary, and children are
	/// then read back by name.
	/// </summary>
	private DataManager(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		TraceLogger.Trace(Logger, "Deserializing data manager.");
		PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(DataManager));
		// Without a persisted version the version-dependent branch below cannot be decided, so
		// deserialization stops here.
		if (persistedVersion == null)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to deserialize DataManager without persistence version available.");
		}
		if (TraceLogger.IsTraceEnabled(Logger))
		{
			TraceLogger.Trace(Logger, Localization.FormatInvariant("Version {0}.{1}", persistedVersion.MajorVersion, persistedVersion.MinorVersion));
		}
		if (context.State == StreamingContextStates.Persistence || context.IsUndoRedoSerialization())
		{
			Logger.Debug("Deserializing from persistence, creating data buffer cache.");
			dataBufferCache = new DataBufferCache();
			Logger.Debug("Deserializing embedded buffers.");
			// The identifier array and the buffer stream are written together by GetObjectData;
			// DeserializeEmbeddedBuffers pairs them by position, so the nth identifier names the
			// nth object in the stream.
			string[] identifiers = (string[])info.GetValue("EmbeddedBufferIdentifiers", typeof(string[]));
			EmbeddedResource resource = (EmbeddedResource)info.GetValue("EmbeddedBuffers", typeof(EmbeddedResource));
			DeserializeEmbeddedBuffers(identifiers, resource);
		}
		else if (context.State == StreamingContextStates.Clone)
		{
			Logger.Debug("Cloning data buffer cache.");
			// A clone carries the cache contents as a dictionary of identifier to buffer, and each
			// entry is added to a new cache.
			Dictionary<string, IList> dataBufferCacheDictionary = (Dictionary<string, IList>)info.GetValue("DataBufferCacheDictionary", typeof(Dictionary<string, IList>));
			dataBufferCache = new DataBufferCache();
			foreach (KeyValuePair<string, IList> item in dataBufferCacheDictionary)
			{
				dataBufferCache.AddDeserializedBuffer(item.Key, item.Value);
			}
		}
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataFunctions, out dataFunctions);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataOnDemand, out dataOnDemand);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ManagedDataAccessPlan, out managedDataAccessPlan);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnRelations, out columnRelations);
		// Only versions below 14.0 take this branch: a file marked 13.2 gets a new empty
		// collection, while one marked 14.0 reads the stored collection.
		if (persistedVersion.IsLessThan(14, 0))
		{
			CreateReadOnlyProperty(PrivatePropertyNames.ExpressionFunctions, new DataFunctionExpressionFunctionCollection(), out expressionFunctions);
		}
		else
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionFunctions, out expressionFunctions);
		}
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Tables, out tables);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyRegistry, out propertyRegistry);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Relations, out relations);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Markings, out markings);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Filterings, out filterings);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Highlight, out highlight);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AllRows, out allRows);
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NoRows, out noRows);
		if (context.State == StreamingContextStates.Persistence)
		{
			// The persistent data container is kept as a property of the persistence context under
			// the same key rather than on this node, where code holding that context can retrieve
			// it.
			PersistentDataContainer persistentData = (PersistentDataContainer)info.GetValue("PersistentData", typeof(PersistentDataContainer));
			PersistenceContextBase.SetProperty(context, "PersistentData", persistentData);
		}
		// GetObjectData leaves the dialog flag, canvas and load-completed flag out of persisted
		// files, so fresh values are made: dialog off, load not completed, canvas on the default
		// table.
		if (context.State == StreamingContextStates.Persistence)
		{
			CreateProperty(PrivatePropertyNames.ShowDialogWhenSaving, out showDialogWhenSaving, initialValue: false);
			CreateReadOnlyProperty(PropertyNames.DataCanvas, new DataCanvas(Tables.DefaultTableReference), out canvas);
			CreateProperty(PrivatePropertyNames.LoadTransactionCompleted, out loadTransactionCompleted, initialValue: false);
			// Runs once the whole graph is deserialized; if the canvas still has no active table
			// then, the default table reference is assigned.
			DeserializationContext.AddPostDeserializationCallback(context, delegate
			{
				if (Canvas.ActiveTable == null)
				{
					Canvas.ActiveTable = Tables.DefaultTableReference;
				}
			});
		}
		else
		{
			// Undo/redo and clone contexts did serialize these three children, so they are read
			// back unchanged.
			DeserializeProperty(info, context, PrivatePropertyNames.ShowDialogWhenSaving, out showDialogWhenSaving);
			DeserializeReadOnlyProperty(info, context, PropertyNames.DataCanvas, out canvas);
			DeserializeProperty(info, context, PrivatePropertyNames.LoadTransactionCompleted, out loadTransactionCompleted);
		}
		InitRuntimeProperties();
	}

	/// <summary>
	/// Turns the set of currency culture names recorded during deserialization into one error
	/// notification per name; nothing is reported when no such item was recorded or no notification
	/// service is available.
	/// </summary>
	internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
	{
		base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
		object obj = compatibilityItems.Get("MissingCurrencyCultureDuringDeserialization", "MissingCurrencyCultureDuringDeserialization");
		if (obj == null)
		{
			return;
		}
		NotificationService service = base.Context.GetService<NotificationService>();
		if (service == null)
		{
			return;
		}
		foreach (string item in (HashSet<string>)obj)
		{
			service.AddErrorNotification(Data.Properties.Resources.UnknownCultureTitle, Localization.Format(Data.Properties.Resources.UnknownCultureSummary, item), string.Empty);
		}
	}

	[ApiVersion("2.0")]
	public DataSource CreateFileDataSource(string filePath)
	{
		// The file is opened through the user-level persistence manager and asked for a document
		// bound to this node; anything that is not a DataSource raises ArgumentException naming
		// the path.
		if (!(base.Context.GetService<UserLevelPersistenceManager>().Open(filePath).GetDocument(this) is DataSource dataSource))
		{
			throw new ArgumentException("Not a data source: " + filePath);
		}
		return dataSource;
	}

	[ApiVersion("2.0")]
	public DataWriter CreateDataWriter(TypeIdentifier typeId)
	{
		// Delegates to the licensed writer registry found in the context.
		return base.Context.GetService<LicensedDataWriterRegistry>().CreateDataWriter(typeId);
	}

	/// <summary>
	/// Refreshes only producers flagged to reload for each user, plus every producer on the path
	/// from each table's producer to them, inside one internal transaction. Tables whose source
	/// data is all embedded are skipped. Flagged producers get a full Refresh whose prompt requests
	/// are passed through; the other producers on the path only refresh themselves. Reaching a
	/// table's own producer updates that table against the primary key captured for it earlier.
	/// </summary>
	internal IEnumerable<PromptRequest> LoadUserSpecificData(DataLoadSettings loadSettings)
	{
		using (TransactionHandle transaction = BeginInternalTransaction())
		{
			TraceLogger.Trace(Logger, "Starting internal transaction and loading tables.");
			// Reference equality keeps producers distinct even if a producer type defines value
			// equality.
			HashSet<DataColumnProducer> sourceColumnProducersNeedingRefresh = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
			Logger.Debug("Collecting producers from tables.");
			// Owns the primary key view handles gathered below, so they are disposed after all
			// producers are handled or when an exception leaves the block.
			using (DisposableCollection toDispose = new DisposableCollection())
			{
				HashSet<DataColumnProducer> producersInPathToSourceDataProducer = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
				foreach (DataTable table in Tables)
				{
					if (table.EmbedAllSourceData())
					{
						continue;
					}
					foreach (DataColumnProducer p in table.AllProducersExcludingFrozenChildren)
					{
						if (p.ReloadDataForEachUser)
						{
							sourceColumnProducersNeedingRefresh.Add(p);
							// Fills the shared set, so a producer reached from several flagged
							// producers is handled once.
							table.Producer.GetAllProducersInPathTo(p, producersInPathToSourceDataProducer);
						}
					}
				}
				TraceLogger.Trace(Logger, "Sorting producers in topological order.");
				CxxSession cxxSession = base.Context.GetService<CxxSession>();
				GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();
				List<DataColumnProducer> list = producersInPathToSourceDataProducer.ToList();
				// The loop handles producers strictly in the order returned by
				// DataTable.SortProducersTopologically.
				ICollection<DataColumnProducer> sortedProducers = DataTable.SortProducersTopologically(list);
				Dictionary<DataTable, IList<CxxDataColumn>> tablePrimaryKeys = new Dictionary<DataTable, IList<CxxDataColumn>>();
				foreach (DataColumnProducer producer in sortedProducers)
				{
					DataTable t = producer.Context.GetAncestor<DataTable>();
					if (TraceLogger.IsTraceEnabled(Logger))
					{
						TraceLogger.TraceFormat(Logger, "Handling producer of type: {0}.", producer.GetType().FullName);
						TraceLogger.TraceFormat(Logger, "Producer was present in table '{0}'.", t.Name);
					}
					// A table's key is captured on the first of its producers met in the sorted
					// order, before this loop refreshes any of them; a table without a key maps to
					// null so the lookup below still succeeds.
					if (!tablePrimaryKeys.ContainsKey(t))
					{
						Data.Hub.ViewHandle primaryKey = t.GetPrimaryKeyForRefresh();
						if (primaryKey != null)
						{
							toDispose.Add(primaryKey);
							tablePrimaryKeys.Add(t, primaryKey.ViewResult.CreateColumns(cxxSession, globalMethodRegistry));
						}
						else
						{
							tablePrimaryKeys.Add(t, null);
						}
					}
					if (sourceColumnProducersNeedingRefresh.Contains(producer))
					{
						CorePerformanceCounters.DataPool.IncrementUserSpecificDataLoadingCount();
						// The callback wraps any failure other than LoadEmptyDataException in
						// TargetInvocationException and throws it, so empty data is tolerated
						// while other errors end the enumeration before FlagForCommit.
						foreach (PromptRequest item in producer.Refresh(delegate(Exception exception, bool changed, Data.Hub.ViewHandle primaryKeys)
						{
							if (exception != null && !(exception is LoadEmptyDataException))
							{
								throw new TargetInvocationException(exception);
							}
							return new PromptRequest[0];
						}, false, (DataColumnProducer p) => true, null, false, loadSettings))
						{
							yield return item;
						}
					}
					else
					{
						producer.RefreshThisProducerOnly();
					}
					// Only the table's own producer triggers the table update; every other
					// producer moves on to the next item.
					if ((object)producer != t.Producer)
					{
						continue;
					}
					// The table is reconciled with its producer, renaming and reordering columns
					// to match and prompting for a match where needed, then its additional
					// producers refresh and its distinct value count is cached.
					t.UpdateAfterRefreshCore(tablePrimaryKeys[t], ColumnsChangedBehavior.RenameColumnsToMatchProducer | ColumnsChangedBehavior.ReorderColumnsToMatchProducer | ColumnsChangedBehavior.PromptForMatchIfNeeded);
					t.RefreshAdditionalProducers();
					t.TryCacheDistinctValueCount();
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Table {0} loaded.", t.Name);
					}
				}
			}
			Logger.Debug("Marking tables as finished.");
			// Runs only after every producer is handled; if anything above throws or the caller
			// stops enumerating early, disposing the transaction happens without FlagForCommit.
			ValidateTableOwnership();
			EnsureEvaluationOfRuntimeProperties();
			transaction.FlagForCommit();
			TraceLogger.Trace(Logger, "Finishing internal data load transaction.");
		}
		Logger.Debug("Internal transaction event sending complete.");
	}

	/// <summary>
	/// Returns null when the node has no DataManager service, the manager has no document manager,
	/// or no save location is set.
	/// </summary>
	internal static string GetDocumentPath(DocumentNode node)
	{
		string result = null;
		if (node.GetService<DataManager>() is DataManager dataManager)
		{
			IDocumentManager documentManager = dataManager.DocumentManager;
			if (documentManager != null)
			{
				result = documentManager.DocumentSaveLocation?.Path;
			}
		}
		return result;
	}

	internal static bool IsCyclicThroughHardDependencies(IDependentComponent nodeToCheck, out string cycleDisplayDescription)
	{
		// Follows only hard dependencies and adds no pending outputs, so only the existing graph
		// around the node is examined.
		return IsCyclic(nodeToCheck, new HashSet<IDependentComponent>(), includeSoftDependencies: false, out cycleDisplayDescription);
	}

	/// <summary>
	/// Asks whether adding one output would close a cycle: that output is treated as depending on
	/// nodeToCheck, and both hard and soft dependencies are followed.
	/// </summary>
	internal static bool IsCyclic(IDependentComponent nodeToCheck, IDependentComponent outputAboutToBeAdded, out string cycleDisplayDescription)
	{
		HashSet<IDependentComponent> outputsAboutToBeAdded = new HashSet<IDependentComponent>();
		outputsAboutToBeAdded.Add(outputAboutToBeAdded);
		return IsCyclic(nodeToCheck, outputsAboutToBeAdded, includeSoftDependencies: true, out cycleDisplayDescription);
	}

	/// <summary>
	/// The getter gives each pending output nodeToCheck as its only dependency, while every other
	/// component reports its real hard and, if asked, soft dependencies. Strongly connected
	/// components are computed from the pending outputs and nodeToCheck. Example: N depends on X
	/// and X depends on pending output O; O is made to depend on N, so N, X and O form one cyclic
	/// component and true is returned.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static bool IsCyclic(IDependentComponent nodeToCheck, HashSet<IDependentComponent> outputAboutToBeAdded, bool includeSoftDependencies, out string cycleDisplayDescription)
	{
		TopologicalSort.DependencyGetter<IDependentComponent> dependencyGetter = delegate(IDependentComponent component)
		{
			HashSet<IDependentComponent> dependencies = new HashSet<IDependentComponent>();
			if (outputAboutToBeAdded.Contains(component))
			{
				dependencies.Add(nodeToCheck);
			}
			else
			{
				dependencies.AddRange(component.GetHardDependencies());
				if (includeSoftDependencies)
				{
					dependencies.AddRange(component.GetSoftDependencies());
				}
			}
			return dependencies;
		};
		HashSet<IDependentComponent> hashSet = new HashSet<IDependentComponent>();
		hashSet.AddRange(outputAboutToBeAdded);
		hashSet.Add(nodeToCheck);
		foreach (StronglyConnectedComponent<IDependentComponent> component in new StronglyConnectedComponents<IDependentComponent>(hashSet, dependencyGetter))
		{
			foreach (IDependentComponent item in hashSet)
			{
				// A cycle counts only when the cyclic component contains one of the starting
				// nodes.
				if (component.Contains(item) && component.IsCyclic)
				{
					cycleDisplayDescription = GetCyclicDisplayMessage(component);
					return true;
				}
				// For a starting node that is a table producer, the test is repeated for the
				// Producer of the DataTable that contains it.
				if (item is DataColumnProducer { IsTableProducer: not false } dataColumnProducer)
				{
					DataTable ancestor = dataColumnProducer.Context.GetAncestor<DataTable>();
					if (component.Contains(ancestor.Producer) && component.IsCyclic)
					{
						cycleDisplayDescription = GetCyclicDisplayMessage(component);
						return true;
					}
				}
			}
		}
		// No cyclic component touched a starting node; the description is empty rather than null.
		cycleDisplayDescription = string.Empty;
		return false;
	}

	/// <summary>
	/// Starts with the localized heading, then one line per member whose
	/// ShouldBePresentInCycleDescriptions is true, so the list can be shorter than the component.
	/// </summary>
	private static string GetCyclicDisplayMessage(IEnumerable<IDependentComponent> component)
	{
		StringBuilder stringBuilder = new StringBuilder(Data.Properties.Resources.DependentComponentCycleFoundDisplayMessage);
		stringBuilder.AppendLine();
		foreach (IDependentComponent item in component)
		{
			if (item.ShouldBePresentInCycleDescriptions)
			{
				stringBuilder.AppendLine(item.DisplayName);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns false at the first failing condition: an external table; a table whose data is
	/// linked when embed-all is off; or any data function or data-on-demand whose definition
	/// disallows caching.
	/// </summary>
	internal bool CheckIfShareable(DataSaveSettings saveSettings)
	{
		foreach (DataTable table in Tables)
		{
			if (table.IsExternal)
			{
				Logger.Debug("The document is not shareable since the document contains external tables.");
				return false;
			}
			// With EmbedAllSourceData off, a table that has no per-table settings fails here just
			// like one set to UseLinkedData.
			if (!saveSettings.EmbedAllSourceData && (!saveSettings.TryGetDataTableSettings(table.Id, out var dataTableSettings) || dataTableSettings.UseLinkedData))
			{
				Logger.Debug("The document is not sharable since the document contains non-embedded tables.");
				return false;
			}
		}
		foreach (DataFunction dataFunction in DataFunctions)
		{
			if (!dataFunction.DataFunctionDefinition.AllowCaching)
			{
				Logger.Debug("The document is not shareable since the document contains data functions that do not allow caching.");
				return false;
			}
		}
		HashSet<DataTable> dataOnDemandTables = new HashSet<DataTable>();
		foreach (Data.OnDemand.DataOnDemand item in DataOnDemand)
		{
			if (!item.Implementation.FunctionDefinition.AllowCaching)
			{
				Logger.Debug("The document is not shareable since the document contains data-on-demand that does not allow caching.");
				return false;
			}
			dataOnDemandTables.Add(item.ResultTable);
		}
		Logger.Debug("The document is shareable.");
		return true;
	}

	[DoNotUseOutsideAssembly]
	internal void ValidateTableOwnership()
	{
		foreach (DataTable table in Tables)
		{
			table.ValidateColumnOwnership();
		}
	}

	/// <summary>
	/// Switches every data-on-demand to manual refresh, so none of them runs automatically on a
	/// later load.
	/// </summary>
	internal void EmbedDataSourceLikeDataFunctions()
	{
		foreach (Data.OnDemand.DataOnDemand item in DataOnDemand)
		{
			item.RefreshMode = DataTableRefreshMode.Manual;
		}
	}

	/// <summary>
	/// Lookup order is filterings, markings, NoRows, AllRows; a name found in more than one place
	/// resolves to the first, and unknown names give null.
	/// </summary>
	internal DataSelection GetSelection(string name)
	{
		if (Filterings.Contains(name))
		{
			return Filterings[name];
		}
		if (Markings.Contains(name))
		{
			return Markings[name];
		}
		if (NoRows.Name.Equals(name))
		{
			return NoRows;
		}
		if (AllRows.Name.Equals(name))
		{
			return AllRows;
		}
		return null;
	}

	/// <summary>
	/// Parses the name as a column expression and uses only its first qualified column name; fails
	/// when parsing is invalid, no column name results, the name has no table part, or the table or
	/// column is not found.
	/// </summary>
	internal bool TryGetDataColumnFromColumnName(string columnName, out DataColumn dataColumn)
	{
		dataColumn = null;
		Data.Expressions.ColumnExpressionParsed columnExpressionParsed = Data.Expressions.ColumnExpressionParsed.Create(columnName, Data.Expressions.Preprocessing.PreprocessorContext.Empty);
		if (!columnExpressionParsed.IsValid)
		{
			return false;
		}
		Data.Expressions.QualifiedName qualifiedName = columnExpressionParsed.ColumnNamesQualified.FirstOrDefault();
		if (qualifiedName == null)
		{
			return false;
		}
		string tableName = qualifiedName.TableName;
		if (string.IsNullOrEmpty(tableName))
		{
			return false;
		}
		if (!Tables.TryGetValue(tableName, out var table))
		{
			return false;
		}
		return table.Columns.TryGetValue(qualifiedName.Name, out dataColumn);
	}

	internal bool TryGetSelection(string name, out DataSelection selection)
	{
		// ContainsSelection and GetSelection check the same four sources, so a name that passes
		// the first is also found by the second.
		if (!ContainsSelection(name))
		{
			selection = null;
			return false;
		}
		selection = GetSelection(name);
		return true;
	}

	[DoNotUseOutsideAssembly]
	internal bool ContainsSelection(string name)
	{
		// Null or empty names are rejected before any collection is asked.
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (!Filterings.Contains(name) && !Markings.Contains(name) && !NoRows.Name.Equals(name))
		{
			return AllRows.Name.Equals(name);
		}
		return true;
	}

	/// <summary>
	/// Creates a new embedded section key in the pool and restores persisted data into it under a
	/// progress subtask. Before restoring, it gathers the keys of producers that save persistent
	/// data, are not the table producer and feed none of the table's columns, and passes that set
	/// to RestoreData. A null container returns the new key with nothing restored.
	/// </summary>
	internal DisposableDataPoolSectionKey LoadEmbeddedData(PersistentDataContainer persistentDataContainer, DataPool dataPool, PersistenceManager persistenceManager, FileMetadata fileMetadata)
	{
		DataLoadInfo dataLoadInfo = new DataLoadInfo(base.Context.GetService<LoadInfo>());
		using (dataLoadInfo.BeginLoadBlock(DataLoadInfo.InfoType.EmbeddedDataLoadTime))
		{
			DisposableDataPoolSectionKey embeddedSectionKey = dataPool.CreateEmbeddedSectionKey();
			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Loading embedded data with new key: {0}", embeddedSectionKey.Value);
				}
				if (persistentDataContainer != null)
				{
					Logger.Debug("Found persistent data container.");
					ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_LoadingEmbeddedData, delegate
					{
						HashSet<string> hashSet = new HashSet<string>();
						foreach (DataTable dataTable in tables)
						{
							HashSet<DataColumnProducer> columnProducers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
							foreach (DataColumn column in dataTable.Columns)
							{
								DataColumnProducer producer = column.Source.Producer;
								if (producer != null)
								{
									columnProducers.Add(producer);
								}
							}
							foreach (DataColumnProducer producer in dataTable.Producers)
							{
								if (!producer.IsTableProducer && producer.SavePersistentData && !columnProducers.Contains(producer))
								{
									hashSet.Add(producer.ProducerKey);
								}
							}
						}
						persistentDataContainer.RestoreData(dataPool, embeddedSectionKey.Value, persistenceManager, this, hashSet, fileMetadata);
					});
				}
				return embeddedSectionKey;
			}
			catch
			{
				embeddedSectionKey.DisposeIfNotNull();
				throw;
			}
		}
	}

	/// <summary>
	/// Same section key and progress setup as LoadEmbeddedData, but restoring runs without a
	/// container null check and always with an empty producer key set.
	/// </summary>
	internal DisposableDataPoolSectionKey LoadCrashDumpData(PersistentDataContainer persistentDataContainer, DataPool dataPool, PersistenceManager persistenceManager, FileMetadata fileMetadata)
	{
		DataLoadInfo dataLoadInfo = new DataLoadInfo(base.Context.GetService<LoadInfo>());
		using (dataLoadInfo.BeginLoadBlock(DataLoadInfo.InfoType.EmbeddedDataLoadTime))
		{
			DisposableDataPoolSectionKey embeddedSectionKey = dataPool.CreateEmbeddedSectionKey();
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Loading embedded data with new key: {0}", embeddedSectionKey.Value);
			}
			ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_LoadingEmbeddedData, delegate
			{
				persistentDataContainer.RestoreData(dataPool, embeddedSectionKey.Value, persistenceManager, this, new HashSet<string>(), fileMetadata);
			});
			return embeddedSectionKey;
		}
	}

	/// <summary>
	/// Wraps LoadDataCore so that any exception, raised when enumeration starts or on any MoveNext,
	/// is stored in transaction info as InitialLoadException before propagating. A yield cannot sit
	/// inside a try that has a catch, so each step is wrapped on its own and the item is yielded
	/// outside it. The completed flag is set only when enumeration reaches the end.
	/// </summary>
	internal IEnumerable<PromptRequest> LoadData(DataLoadSettings loadSettings)
	{
		IEnumerator<PromptRequest> promptRequests;
		try
		{
			promptRequests = LoadDataCore(loadSettings).GetEnumerator();
		}
		catch (Exception exception)
		{
			TransactionContext.SetInfo(this, "InitialLoadException", exception);
			throw;
		}
		using (promptRequests)
		{
			while (true)
			{
				PromptRequest current;
				try
				{
					if (!promptRequests.MoveNext())
					{
						break;
					}
					current = promptRequests.Current;
				}
				catch (Exception exception)
				{
					TransactionContext.SetInfo(this, "InitialLoadException", exception);
					throw;
				}
				yield return current;
			}
		}
		loadTransactionCompleted.Value = true;
	}

	internal void CleanUpTemporaryStructuresUsedDuringDataLoad()
	{
		DataPool pool = base.Context.GetService<DataPool>();
		// Undoes the registration made by InitializeCalculatedColumns: every calculated column
		// producer in the subtree is removed from the pool's nursed set.
		ForEachNodeInSubTree(delegate(Node node)
		{
			if (node is CalculatedColumnProducer producer)
			{
				pool.RemoveNursedProducer(producer);
			}
		});
	}

	protected override void OnConfigure()
	{
		base.OnConfigure();
		// Reading SaveSettings here can create default settings and store them on the document
		// manager; settings found not applicable are only logged.
		if (!SaveSettings.AreApplicable(this))
		{
			Logger.Debug("Default save settings are not applicable");
		}
	}

	/// <summary>
	/// Answers for itself and for the property registry; for save settings it falls back to a new
	/// unstored instance when the base lookup finds none, so that type never resolves to null here.
	/// </summary>
	protected override object GetService(Type serviceType)
	{
		if (serviceType == typeof(DataManager))
		{
			return this;
		}
		if (serviceType == typeof(IDataPropertyRegistry))
		{
			return Properties;
		}
		if (serviceType == typeof(DataSaveSettings))
		{
			DataSaveSettings dataSaveSettings = (DataSaveSettings)base.GetService(serviceType);
			if (Logger.IsDebugEnabled)
			{
				if (dataSaveSettings == null)
				{
					Logger.Debug("Retrieving data save settings through service, no save settings found. Creating new.");
				}
				else
				{
					Logger.Debug("Retrieving data save settings through service.");
				}
			}
			return dataSaveSettings ?? new DataSaveSettings(this);
		}
		return base.GetService(serviceType);
	}

	/// <summary>
	/// Writes buffers according to the context, then every read-only child. For persistence and
	/// undo/redo only buffers referenced by a DataBufferReference under the ancestor document node
	/// are written; for clone the whole cache dictionary is copied. Persistence also builds the
	/// persistent data container and leaves out the dialog flag, canvas and load-completed flag,
	/// which other contexts keep.
	/// </summary>
	protected override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		TraceLogger.Trace(Logger, "Serializing data manager.");
		if (context.State == StreamingContextStates.Persistence || context.IsUndoRedoSerialization())
		{
			HashSet<string> liveBuffers = new HashSet<string>();
			base.Context.GetAncestor<DocumentNode>().ForEachNodeInSubTree(delegate(Node node)
			{
				if (node is DataBufferReference { Identifier: not null } dataBufferReference)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Found live buffer reference {0}.", dataBufferReference.Identifier);
					}
					liveBuffers.Add(dataBufferReference.Identifier);
				}
			});
			// The identifier array and the stream writer both iterate the same unchanged HashSet,
			// so the stream order matches the array order that deserialization relies on.
			List<string> value = new List<string>(liveBuffers);
			// Buffers go back to back into one stream, each a separate BinaryFormatter object with
			// no length prefix, so they can only be read back in the same order.
			Action<Stream> streamWriter = delegate(Stream binaryStream)
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				foreach (string liveBufferKey in liveBuffers)
				{
					IList buffer = dataBufferCache.GetBuffer(liveBufferKey);
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Serializing buffer of type: {0}.", buffer.GetType().FullName);
					}
					binaryFormatter.Serialize(binaryStream, buffer);
				}
			};
			EmbeddedResource embeddedBuffers = new EmbeddedResource("DataBufferCache", streamWriter, base.DocumentNodeId.ToString());
			info.AddValue("EmbeddedBuffers", embeddedBuffers, typeof(EmbeddedResource));
			info.AddValue("EmbeddedBufferIdentifiers", value.ToArray(), typeof(string[]));
		}
		else if (context.State == StreamingContextStates.Clone)
		{
			info.AddValue("DataBufferCacheDictionary", dataBufferCache.DictionaryForClone);
		}
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Markings, markings);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Filterings, filterings);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Highlight, highlight);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AllRows, allRows);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NoRows, noRows);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Tables, tables);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PropertyRegistry, propertyRegistry);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Relations, relations);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnRelations, columnRelations);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataFunctions, dataFunctions);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionFunctions, expressionFunctions);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataOnDemand, dataOnDemand);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ManagedDataAccessPlan, managedDataAccessPlan);
		if (context.State == StreamingContextStates.Persistence)
		{
			Logger.Debug("Adapting save settings.");
			// The current settings are copied aside and replaced by a version whose per-table
			// settings follow the embed-all flag while the container is built, then the copy is
			// put back.
			DataSaveSettings dataSaveSettings = new DataSaveSettings(this, SaveSettings);
			SaveSettings = new DataSaveSettings(this, SaveSettings, updateTablesAccordingToEmbedAll: true);
			Logger.Debug("Creating persistent data container.");
			ValidateTableOwnership();
			PersistentDataContainerBuilder persistentDataContainerBuilder = new PersistentDataContainerBuilder(this, (SerializationContext)context.Context);
			// Every IPersistentDataProvider under the ancestor document node adds its data to the
			// builder before the container is built.
			base.Context.GetAncestor<DocumentNode>().ForEachNodeInSubTree(delegate(IPersistentDataProvider provider)
			{
				provider.GetPersistentData(persistentDataContainerBuilder);
			});
			info.AddValue("PersistentData", persistentDataContainerBuilder.Build());
			SaveSettings = dataSaveSettings;
		}
		if (context.State != StreamingContextStates.Persistence)
		{
			SerializeProperty(info, context, showDialogWhenSaving);
			SerializeReadOnlyProperty(info, context, PropertyNames.DataCanvas, canvas);
			SerializeProperty(info, context, loadTransactionCompleted);
		}
	}

	/// <summary>
	/// Sets PerformingLoadData for the whole run and clears it in finally, which also runs when the
	/// caller disposes the enumeration early. It creates a load report if there is none, registers
	/// calculated columns with the pool, then loads in an internal transaction by the path
	/// DataTablesLoader picks. After the transaction, save settings are replaced as described
	/// below.
	/// </summary>
	private IEnumerable<PromptRequest> LoadDataCore(DataLoadSettings loadSettings)
	{
		using (Timing.BeginBlock("DataManager.LoadDataCore"))
		{
			Logger.Debug("DataManager.LoadDataCore called.");
			try
			{
				PerformingLoadData = true;
				if (LoadReport == null)
				{
					Logger.Debug("No load report defined, creating new.");
					LoadReport = new DataLoadReport();
				}
				using (Timing.BeginBlock("DataManager.LoadDataCore Core"))
				{
					DataPool service = base.Context.GetService<DataPool>();
					InitializeCalculatedColumns(service);
					using (TransactionHandle transaction = BeginInternalTransaction())
					{
						TraceLogger.Trace(Logger, "Starting internal transaction and loading tables.");
						if (!DataTablesLoader.ShouldLoadInParallel(this))
						{
							ProgressService.CurrentProgress.ForceTextLayout();
							foreach (PromptRequest item in LoadDataSequentially(loadSettings, service))
							{
								yield return item;
							}
						}
						else
						{
							foreach (PromptRequest item in DataTablesLoader.LoadData(this, loadSettings))
							{
								yield return item;
							}
						}
						transaction.FlagForCommit();
						TraceLogger.Trace(Logger, "Finishing internal data load transaction.");
					}
					Logger.Debug("Internal transaction event sending complete.");
				}
				// The constructor applies the embed-all flag to the per-table settings first and
				// the initializer clears the flag afterward, so a document loaded with embed-all
				// on keeps per-table embedding while the global flag ends up off.
				SaveSettings = new DataSaveSettings(this, SaveSettings, updateTablesAccordingToEmbedAll: true)
				{
					EmbedAllSourceData = false
				};
			}
			finally
			{
				PerformingLoadData = false;
			}
		}
	}

	internal static IDisposable InitializeScriptContext(string scriptName)
	{
		return ScriptExecutionContext.Create(scriptName);
	}

	/// <summary>
	/// A function with no output producers can always load. With outputs, nothing loads when
	/// embed-all is on; otherwise it loads if at least one output belongs to a table that is not
	/// fully embedded and is among that table's non-frozen producers. Example: one output in an
	/// embedded table and one in a linked table gives true.
	/// </summary>
	internal bool CanLoadDataFunction(DataFunctionImpl function)
	{
		HashSet<DataColumnProducer> outputProducers = function.GetOutputProducers();
		if (outputProducers.Count > 0)
		{
			if (SaveSettings.EmbedAllSourceData)
			{
				return false;
			}
			foreach (DataColumnProducer item in outputProducers)
			{
				DataTable ancestor = item.Context.GetAncestor<DataTable>();
				if (!ancestor.EmbedAllSourceData() && ancestor.AllProducersExcludingFrozenChildren.Contains(item))
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	[DoNotUseOutsideAssembly]
	internal IEnumerable<PromptRequest> InitializeOnDemandAfterLoad(DataLoadSettings loadSettings)
	{
		// Stale entries are collected and removed after the loop, because the collection cannot
		// change while it is being enumerated.
		List<Data.OnDemand.DataOnDemand> onDemandsToBeRemoved = new List<Data.OnDemand.DataOnDemand>();
		foreach (Data.OnDemand.DataOnDemand onDemand in DataOnDemand)
		{
			if (onDemand.Implementation.IsStale())
			{
				onDemandsToBeRemoved.Add(onDemand);
				continue;
			}
			// Once empty loading for all failed tables is set, every remaining entry is skipped,
			// including the stale check for those after this point.
			if (loadSettings.LoadAllTablesWithErrorsEmpty)
			{
				break;
			}
			if (!CanLoadDataFunction(onDemand.Implementation))
			{
				continue;
			}
			// Automatic entries execute now; the rest only gather prompt requests for their
			// parameters.
			if (onDemand.RefreshMode == DataTableRefreshMode.Automatic)
			{
				foreach (PromptRequest item in onDemand.Implementation.ExecuteDuringLoad())
				{
					yield return item;
				}
				continue;
			}
			Exception capturedException = null;
			// With empty loading allowed, any exception is stored and false is returned; otherwise
			// the handler returns true, except that executor failures are thrown as an
			// ImportException wrapping their inner exception.
			foreach (PromptRequest item in onDemand.Implementation.GetPromptRequests().EnumerateWithExceptionHandling<PromptRequest, Exception>(delegate(Exception e)
			{
				if (e is DataFunctionExecutorException)
				{
					ImportException importException = new ImportException("Unable to get prompt requests.", e.InnerException);
					if (!loadSettings.CanLoadEmpty)
					{
						throw importException;
					}
					capturedException = e;
					return false;
				}
				if (!loadSettings.CanLoadEmpty)
				{
					return true;
				}
				capturedException = e;
				return false;
			}))
			{
				yield return item;
			}
			// Cancellation is rethrown as is; any other stored failure becomes a prompt offering
			// to open the result table empty.
			if (capturedException != null)
			{
				if (capturedException is CanceledException)
				{
					throw capturedException;
				}
				Logger.Warn("Prompting for failed to open table.", capturedException);
				// An entry without a result table is named with an empty string in the prompt.
				FailedToOpenDataTableModel failedToOpenModel = new FailedToOpenDataTableModel((object)onDemand.ResultTable == null ? string.Empty : onDemand.ResultTable.Name, ExceptionHelper.GetErrorDialogStyleExceptionText(capturedException));
				PromptRequest promptRequest = new PromptRequest(failedToOpenModel);
				yield return promptRequest;
				// Answering Cancel or declining empty data aborts with ProgressCanceledException;
				// choosing the same for all sets the flag that makes the loop break on the next
				// entry, and the broken table is recorded.
				if (promptRequest.PromptResult == PromptResult.Cancel || !failedToOpenModel.OpenEmptyData)
				{
					throw new ProgressCanceledException();
				}
				if (failedToOpenModel.DoSameForAll)
				{
					loadSettings.LoadAllTablesWithErrorsEmpty = true;
				}
				if (onDemand.ResultTable != null)
				{
					loadSettings.BrokenTables.Add(onDemand.ResultTable);
				}
			}
		}
		foreach (Data.OnDemand.DataOnDemand onDemand in onDemandsToBeRemoved)
		{
			DataOnDemand.Remove(onDemand);
		}
	}

	/// <summary>
	/// Considers only data functions with automatic update; once empty loading for all failed
	/// tables is set, the rest are skipped, and each remaining function that passes
	/// CanLoadDataFunction executes now with its prompts passed through.
	/// </summary>
	internal IEnumerable<PromptRequest> HandleDataFunctionsAfterLoad(DataLoadSettings loadSettings)
	{
		foreach (DataFunction dataFunction in DataFunctions)
		{
			if (dataFunction.UpdateBehavior != DataFunctionUpdateBehavior.Automatic)
			{
				continue;
			}
			if (loadSettings.LoadAllTablesWithErrorsEmpty)
			{
				break;
			}
			if (CanLoadDataFunction(dataFunction.ImplementationFunction))
			{
				foreach (PromptRequest item in dataFunction.ImplementationFunction.ExecuteDuringLoad())
				{
					yield return item;
				}
			}
		}
	}

	/// <summary>
	/// Logs opening each data connection that is not linked and each data source that is not
	/// linked; the source check runs once per connection, so a source shared by two connections is
	/// logged twice. It then collects the access plan's library sync actions, which are returned
	/// for the caller to run later.
	/// </summary>
	internal List<Action> LogAndSynchronizeConnectionsWithLibraryBeforeLoad()
	{
		foreach (ManagedDataConnection dataConnection in ManagedDataAccessPlan.DataConnections)
		{
			if (!dataConnection.IsLinked)
			{
				DataAccessLogging.LogOpenDataConnection(new Data.Access.Adapters.DataAdapterExecutionContext(this), dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, dataConnection.ManagedDataConnectionLink.ManagedDataSource.LibraryItem, dataConnection.LibraryItem);
			}
			if (!dataConnection.ManagedDataConnectionLink.ManagedDataSource.IsLinked)
			{
				DataAccessLogging.LogOpenDataSource(new Data.Access.Adapters.DataAdapterExecutionContext(this), dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, null);
			}
		}
		List<Action> list = new List<Action>();
		ManagedDataAccessPlan.SynchronizeWithLibraryDuringLoad(list);
		return list;
	}

	/// <summary>
	/// Merges on-demands flagged during the load under the shared marker with any whose parameters
	/// lack selections, reapplies each one's current settings with its definition's caching flag,
	/// then removes the flagged set from transaction info so it is not handled twice.
	/// </summary>
	internal void HandleOnDemandsRequiringRebuild()
	{
		if (!TransactionContext.TryGetInfo<HashSet<BaseDataOnDemandImpl>>(LoadTransactionMarker, "OnDemandsRequiringRebuild", out var onDemandsRequiringRebuild))
		{
			onDemandsRequiringRebuild = new HashSet<BaseDataOnDemandImpl>();
		}
		onDemandsRequiringRebuild.AddRange(from dod in DataOnDemand
			select dod.Implementation into impl
			where impl.HasParametersWithoutSelections()
			select impl);
		foreach (BaseDataOnDemandImpl item in onDemandsRequiringRebuild)
		{
			item.SetSettings(item.Settings, item.FunctionDefinition.AllowCaching);
		}
		TransactionContext.RemoveInfo(LoadTransactionMarker, "OnDemandsRequiringRebuild");
	}

	/// <summary>
	/// Sync actions are gathered before tables load but run only after tables, runtime properties
	/// and on-demand rebuilds; data functions run before on-demand, and consistency passes and
	/// reserved-name renaming come last.
	/// </summary>
	private IEnumerable<PromptRequest> LoadDataSequentially(DataLoadSettings loadSettings, DataPool pool)
	{
		Logger.Debug("Loading data sequentially.");
		List<Action> actionsToPerformBeforeLoadingOnDemand = LogAndSynchronizeConnectionsWithLibraryBeforeLoad();
		foreach (PromptRequest loadDataTablePromptRequest in LoadDataTables(loadSettings))
		{
			yield return loadDataTablePromptRequest;
		}
		EnsureEvaluationOfRuntimeProperties();
		HandleOnDemandsRequiringRebuild();
		foreach (Action action in actionsToPerformBeforeLoadingOnDemand)
		{
			action();
		}
		foreach (PromptRequest dataFunctionPromptRequest in HandleDataFunctionsAfterLoad(loadSettings))
		{
			yield return dataFunctionPromptRequest;
		}
		foreach (PromptRequest onDemandPromptRequest in InitializeOnDemandAfterLoad(loadSettings))
		{
			yield return onDemandPromptRequest;
		}
		Relations.EnsureConsistency();
		Tables.EnsureConsistency();
		Markings.EnsureConsistency();
		Properties.EnsureConsistency();
		Tables.RenameColumnsUsingReservedNames();
	}

	/// <summary>
	/// External tables are skipped. Each column's RowValues is read, a null result is only logged,
	/// and distinct values are cached where possible.
	/// </summary>
	private void EnsureEvaluationOfRuntimeProperties()
	{
		foreach (DataTable table in Tables)
		{
			if (table.IsExternal)
			{
				continue;
			}
			foreach (DataColumn column in table.Columns)
			{
				if (column.RowValues == null && Logger.IsErrorEnabled)
				{
					Logger.ErrorFormat("Retrieved null RowValues from column {0}.", column.Name);
				}
				column.TryCacheDistinctValues();
			}
		}
	}

	/// <summary>
	/// Registers every calculated column producer in the subtree as nursed in the pool, the
	/// counterpart of CleanUpTemporaryStructuresUsedDuringDataLoad. Producers reached through table
	/// columns with RecalculateOnLoad set are collected first and forced to recalculate afterward.
	/// </summary>
	private void InitializeCalculatedColumns(DataPool pool)
	{
		ForEachNodeInSubTree(delegate(Node node)
		{
			if (node is CalculatedColumnProducer producer)
			{
				pool.AddNursedProducer(producer);
			}
		});
		List<CalculatedColumnProducer> list = new List<CalculatedColumnProducer>();
		foreach (DataTable table in Tables)
		{
			foreach (DataColumn column in table.Columns)
			{
				if (column.Source is CalculatedColumnImpl calculatedColumnImpl && calculatedColumnImpl.Producer is CalculatedColumnProducer calculatedColumnProducer && calculatedColumnProducer.RecalculateOnLoad)
				{
					list.Add(calculatedColumnProducer);
				}
			}
		}
		foreach (CalculatedColumnProducer item in list)
		{
			Logger.Debug("Marking calculated column as needing forced recalculation.");
			item.ForceRecalculation();
		}
	}

	/// <summary>
	/// Only constructs a ShelfDataHandle bound to this manager; nothing is read in this method.
	/// </summary>
	internal Persistence.DataShelf.ShelfDataHandle TryReadLinkedDataFromCache(DocumentLocation documentLocation, DateTime? timestamp, DataLoadSettings loadSettings)
	{
		return new Persistence.DataShelf.ShelfDataHandle(this, documentLocation, timestamp, loadSettings);
	}

	/// <summary>
	/// Gathers producers from every table, using only the table producer for external tables, marks
	/// each table Refreshing and publishes the pending set under the load marker. Producers then
	/// load in topological order and leave the pending set as they finish. Reaching a table's own
	/// producer completes the table with its earlier primary key and a new-data flag, then clears
	/// Refreshing.
	/// </summary>
	private IEnumerable<PromptRequest> LoadDataTables(DataLoadSettings loadSettings)
	{
		List<DataColumnProducer> list = new List<DataColumnProducer>();
		Logger.Debug("Collecting producers from tables.");
		foreach (DataTable table in Tables)
		{
			table.PurgeRedundantProducers();
			if (table.IsExternal)
			{
				list.Add(table.Producer);
			}
			else
			{
				list.AddRange(table.AllProducersExcludingFrozenChildren);
			}
			table.Refreshing = true;
		}
		List<DataTable> orderedTables = new List<DataTable>();
		HashSet<DataColumnProducer> pendingProducers = new HashSet<DataColumnProducer>(list, ReferenceEqualityComparer<DataColumnProducer>.Default);
		// The set is shared by reference, so removals below are visible to anything reading it
		// from transaction info during the load.
		TransactionContext.SetInfo(LoadTransactionMarker, "PendingProducers", pendingProducers);
		TraceLogger.Trace(Logger, "Sorting producers in topological order.");
		DataPool pool = base.Context.GetService<DataPool>();
		ICollection<DataColumnProducer> canBeSortedAfterTableSourceProducers = DataTable.SortProducersTopologically(list);
		foreach (DataColumnProducer producer in canBeSortedAfterTableSourceProducers)
		{
			DataTable t = producer.Context.GetAncestor<DataTable>();
			bool isTableProducer = producer.IsTableProducer;
			if (TraceLogger.IsTraceEnabled(Logger))
			{
				TraceLogger.TraceFormat(Logger, "Handling producer of type: {0}.", producer.GetType().FullName);
				TraceLogger.TraceFormat(Logger, "Producer was present in table '{0}'.", t.Name);
			}
			// Tables are ordered by the first of their producers met in the sorted list; this
			// order is used for the final report pass.
			if (!orderedTables.Contains(t))
			{
				orderedTables.Add(t);
			}
			// A non-table external producer with no result columns is dropped if it has no
			// need-refresh computer; otherwise it receives empty data, is counted as having new
			// data and still loads below.
			if (producer is ExternalColumnProducer externalColumnProducer && !isTableProducer && externalColumnProducer.GetResultColumns().Count == 0)
			{
				if (externalColumnProducer.NeedsRefreshComputer == null)
				{
					t.RemoveProducer(externalColumnProducer);
					Logger.Debug("Removed external producer with no output columns.");
					continue;
				}
				externalColumnProducer.PushEmptyData();
				loadSettings.ProducersWithNewData.Add(externalColumnProducer);
			}
			// The same rule for calculation producers, keyed on whether a calculation is set.
			if (producer is CalculationColumnProducer calculationColumnProducer && !isTableProducer && calculationColumnProducer.GetResultColumns().Count == 0)
			{
				if (calculationColumnProducer.Calculation == null)
				{
					t.RemoveProducer(calculationColumnProducer);
					Logger.Debug("Removed external producer with no output columns.");
					continue;
				}
				calculationColumnProducer.PushEmptyData();
				loadSettings.ProducersWithNewData.Add(calculationColumnProducer);
			}
			bool isCalculatedColumnProducer = producer is CalculatedColumnProducer;
			ImmutableList<CxxDataColumn> primaryKeyColumns = null;
			// The key columns are taken from the pool before the table producer loads and handed
			// to LoadLinkedDataFinish afterward.
			if ((object)producer == t.Producer)
			{
				primaryKeyColumns = t.GetAndClearPrimaryKeyColumnsFromDataPool();
			}
			foreach (PromptRequest item in t.PerformLoadLinkedData(producer, loadSettings))
			{
				yield return item;
			}
			pendingProducers.Remove(producer);
			bool finishFailed = false;
			if ((object)producer == t.Producer)
			{
				// Example: a table with table producer A and producer B, where B received empty
				// data above, has B in ProducersWithNewData, so hasNewData is true.
				bool hasNewData = ((IEnumerable<DataColumnProducer>)t.Producers).Any((Func<DataColumnProducer, bool>)loadSettings.ProducersWithNewData.Contains);
				finishFailed = !t.LoadLinkedDataFinish(primaryKeyColumns, hasNewData);
				t.Refreshing = false;
			}
			// Pool tables are unified only for producers that are neither table nor calculated
			// column producers, and not when finishing the table failed.
			if (!finishFailed && !isCalculatedColumnProducer && !isTableProducer)
			{
				pool.EnsureUnifiedCxxTables(producer, producer.DataPoolReferenceType);
			}
			primaryKeyColumns = null;
		}
		TraceLogger.Trace(Logger, "Marking tables as finished.");
		ValidateTableOwnership();
		// Each table in first-seen order adds its invalid columns to the load report and caches
		// its distinct value count.
		foreach (DataTable table in orderedTables)
		{
			Context.GetService<DataManager>().LoadReport.AddInvalidColumns(table);
			table.TryCacheDistinctValueCount();
		}
	}

	/// <summary>
	/// Reads one BinaryFormatter object per identifier from a single stream, pairing them by
	/// position with the identifier array, and uses PersistentDataContainer's binder for type
	/// resolution. A buffer that is disposable is copied into a plain list and then disposed, so
	/// the cache holds only the copy.
	/// </summary>
	private void DeserializeEmbeddedBuffers(IEnumerable<string> embeddedBufferIdentifiers, EmbeddedResource embeddedResource)
	{
		using Stream serializedBuffers = embeddedResource.OpenAndClear();
		BinaryFormatter binaryFormatter = new BinaryFormatter
		{
			Binder = new PersistentDataContainer.AssemblyVersionAgnosticSerializationBinder()
		};
		foreach (string embeddedBufferIdentifier in embeddedBufferIdentifiers)
		{
			IList buffer = (IList)binaryFormatter.Deserialize(serializedBuffers);
			if (buffer is IDisposable disposable)
			{
				IList bufferCopy = new List<object>();
				foreach (object item in buffer)
				{
					bufferCopy.Add(item);
				}
				disposable.Dispose();
				buffer = bufferCopy;
			}
			dataBufferCache.AddDeserializedBuffer(embeddedBufferIdentifier, buffer);
		}
	}

	/// <summary>
	/// Fires when the connection list changes or when the DataConnection property of any
	/// ManagedDataConnection under it changes.
	/// </summary>
	private static Trigger AccessPlanTrigger_(DocumentNode node)
	{
		ManagedDataConnectionCollection dataConnections = ((DataManager)node).ManagedDataAccessPlan.DataConnections;
		return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(dataConnections, DocumentNodeListBase<ManagedDataConnection>.PropertyNames.Items), Trigger.CreateSubTreeTrigger(dataConnections, typeof(ManagedDataConnection), ManagedDataConnection.PropertyNames.DataConnection));
	}

	private void InitRuntimeProperties()
	{
		// Events matched by the access plan trigger are raised as AccessPlan and propagated in
		// affected views.
		CreateEventRelay(PropertyNames.AccessPlan, AccessPlanTrigger, EventRelayMode.PropagateEventsInAffectedViews);
	}
}
