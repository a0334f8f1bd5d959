/*
 * Keeps one user-defined data connection inside the document. It holds the connection's identity,
 * name, description, library link, connection link, transient credentials, saved prompt values per
 * prompt collection and a reuse flag per collection. Queries go to the connection link with the
 * current transient credentials, and any error that comes back is re-wrapped so that it names this
 * connection. The prompting methods are lazy iterators that yield PromptRequest objects.
 * Validation, write-back and logging run only as the caller moves past each yield, so callers must
 * enumerate them to the end. A runtime property recomputes the consolidated capabilities when the
 * data source or the credentials change, and an invariant keeper drops prompt data for collection
 * ids that no table producer still uses.
 */
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// A data connection is a user's representation of a data source. Multiple data connections can
	/// be defined against the same data source and each may expose a different view of the data.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 100)]
	[PersistenceCompatibilityFieldAdded(21, 100, "PromptValues", typeof(ConnectionPromptValuesDictionary))]
	[PersistenceCompatibilityFieldAdded(21, 100, "ReuseSettings", typeof(Guid))]
	internal sealed class ManagedDataConnection : DocumentNode
	{
		/// <summary>
		/// Read-only after construction. It is also the key this connection is stored under in
		/// DataLoadSettings, in SkippedDataConnections and
		/// ConnectionsWithCachedDataForAllProducers.
		/// </summary>
		private readonly Guid id;
		/// <summary>
		/// Stored wrapped in SerializableAdapterCredentials. The public property unwraps it with
		/// ?., so a null wrapper reads back as null credentials.
		/// </summary>
		private readonly UndoableProperty<SerializableAdapterCredentials> transientCredentials;
		private readonly UndoableProperty<string> name;
		private readonly UndoableProperty<string> description;
		private readonly UndoableProperty<ManagedDataConnectionLink> managedDataConnectionLink;
		private readonly UndoableProperty<DataAccessLibraryItem> libraryItem;
		/// <summary>
		/// Maps a prompt collection id to an immutable dictionary keyed by
		/// PromptDefinition.InternalKey. The outer dictionary is changed in place through its
		/// indexer and Remove; the property itself is never reassigned after construction.
		/// </summary>
		private readonly UndoableProperty<ConnectionPromptValuesDictionary> promptValues;
		/// <summary>
		/// Reuse flag per prompt collection id. A missing key reads as true in
		/// GetReuseSettingsWithoutPrompting.
		/// </summary>
		private readonly UndoableDictionary<Guid, bool> reuseSettings;
		/// <summary>
		/// Not serialized, so both constructors rebuild it through InitRuntimeProperties.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ConsolidatedAdapterCapabilities> consolidatedCapabilities;

		/// <summary>
		/// Property names that other code can use to build triggers on this node.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			/// <summary>
			/// The document node property name for <see cref="ManagedDataConnection.DataConnection"/>.
			/// </summary>
			public static readonly PropertyName DataConnection = CreatePropertyName("DataConnection");

			/// <summary>
			/// The document node property name for <see cref="ManagedDataConnection.Name"/>.
			/// </summary>
			public static readonly PropertyName Name = CreatePropertyName("Name");
		}

		/// <summary>
		/// Names for properties that only this class builds triggers and serialization entries for.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName Id = CreatePropertyName("Id");
			public static readonly PropertyName TransientCredentials = CreatePropertyName("TransientCredentials");
			public static readonly PropertyName Description = CreatePropertyName("Description");
			public static readonly PropertyName LibraryItem = CreatePropertyName("LibraryItem");
			public static readonly PropertyName ManagedDataConnectionLink = CreatePropertyName("ManagedDataConnectionLink");
			public static readonly PropertyName PromptValues = CreatePropertyName("PromptValues");
			public static readonly PropertyName ReuseSettings = CreatePropertyName("ReuseSettings");
			public static readonly PropertyName ConsolidatedCapabilities = CreatePropertyName("ConsolidatedCapabilities");
		}

		/// <summary>
		/// The deserialization constructor. In the persistence branch only Id is read back, and
		/// name, credentials, description, library item and link start as null; this matches the
		/// persistence branch of GetObjectData. UpdateAfterLoad later sets name, description,
		/// library item and link from a DataConnection.
		/// </summary>
		public ManagedDataConnection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (context.IsPersistenceSerialization())
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
				CreateProperty(PropertyNames.Name, out name, null);
				CreateProperty(PrivatePropertyNames.TransientCredentials, out transientCredentials, null);
				CreateProperty(PrivatePropertyNames.Description, out description, null);
				CreateProperty(PrivatePropertyNames.LibraryItem, out libraryItem, null);
				CreateProperty(PrivatePropertyNames.ManagedDataConnectionLink, out managedDataConnectionLink, null);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
				DeserializeProperty(info, context, PrivatePropertyNames.TransientCredentials, out transientCredentials);
				DeserializeProperty(info, context, PropertyNames.Name, out name);
				DeserializeProperty(info, context, PrivatePropertyNames.Description, out description);
				DeserializeProperty(info, context, PrivatePropertyNames.ManagedDataConnectionLink, out managedDataConnectionLink);
				DeserializeProperty(info, context, PrivatePropertyNames.LibraryItem, out libraryItem);
			}

			// Data written before version 21.100 has no PromptValues or ReuseSettings entries, so
			// those two start empty. The PersistenceCompatibilityFieldAdded attributes on the
			// class declare the same version.
			if (GetPersistedVersion(info, context, typeof (ManagedDataConnection)).GreaterThanOrEqual(21, 100))
			{
				DeserializeProperty(info, context, PrivatePropertyNames.PromptValues, out promptValues);
				DeserializeProperty(info, context, PrivatePropertyNames.ReuseSettings, out reuseSettings);
			}
			else
			{
				CreateProperty(PrivatePropertyNames.PromptValues, out promptValues, new ConnectionPromptValuesDictionary());
				CreateProperty(PrivatePropertyNames.ReuseSettings, out reuseSettings);
			}

			// A readonly field can be passed as out only inside a constructor, so this call must
			// stay in both constructors.
			InitRuntimeProperties(out consolidatedCapabilities);
		}

		/// <summary>
		/// Builds a new connection. Prompt values and reuse settings start empty, so the first load
		/// with prompt definitions will prompt, because ShouldPromptForParameters finds no stored
		/// values.
		/// </summary>
		public ManagedDataConnection(Guid id, string name, string description, DataAccessLibraryItem libraryItem,
				ManagedDataConnectionLink managedDataConnectionLink, AdapterCredentials transientCredentials)
		{
			CreateReadOnlyProperty(PrivatePropertyNames.Id, id, out this.id);
			CreateProperty(PrivatePropertyNames.TransientCredentials, out this.transientCredentials, SerializableAdapterCredentials.Create(transientCredentials));
			CreateProperty(PropertyNames.Name, out this.name, name);
			CreateProperty(PrivatePropertyNames.Description, out this.description, description);
			CreateProperty(PrivatePropertyNames.ManagedDataConnectionLink, out this.managedDataConnectionLink, managedDataConnectionLink);
			CreateProperty(PrivatePropertyNames.LibraryItem, out this.libraryItem, libraryItem);
			CreateProperty(PrivatePropertyNames.PromptValues, out promptValues, new ConnectionPromptValuesDictionary());
			CreateProperty(PrivatePropertyNames.ReuseSettings, out reuseSettings);

			InitRuntimeProperties(out consolidatedCapabilities);
		}

		/// <summary>
		/// Gets the capabilities that are supported by all tables in this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public ConsolidatedAdapterCapabilities ConsolidatedCapabilities => consolidatedCapabilities.Value;

		/// <summary>
		/// Gets the id of this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public Guid Id => id;

		/// <summary>
		/// Gets or sets the name of this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public string Name
		{
			get
			{
				return name.Value;
			}
			set
			{
				name.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the credentials of this <see cref="ManagedDataConnection"/> that were not loaded from a file.
		/// </summary>
		public AdapterCredentials TransientCredentials
		{
			get
			{
				// The ?. lets a connection with no stored credentials report null instead of
				// throwing.
				return transientCredentials.Value?.Value;
			}
			set
			{
				// Setting this raises a TransientCredentials change, which GetRowValuesTrigger and
				// the capabilities trigger both listen to.
				transientCredentials.Value = SerializableAdapterCredentials.Create(value);
			}
		}

		/// <summary>
		/// Gets the description of this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public string Description
		{
			get
			{
				return description.Value;
			}
			// Changed only through UpdateAfterLoad and SynchronizeWithConnectionLink inside this
			// class.
			private set
			{
				description.Value = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="ManagedDataConnectionLink"/> of this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public ManagedDataConnectionLink ManagedDataConnectionLink
		{
			get
			{
				return managedDataConnectionLink.Value;
			}
			// Replacing the link fires the mutable-property triggers, which then re-attach to the
			// new link's data source.
			private set
			{
				managedDataConnectionLink.Value = value;
			}
		}

		/// <summary>
		/// Gets the library item containing this <see cref="ManagedDataConnection"/>.
		/// </summary>
		public DataAccessLibraryItem LibraryItem
		{
			get
			{
				return libraryItem.Value;
			}
			private set
			{
				libraryItem.Value = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if this <see cref="ManagedDataConnection"/> is linked to
		/// a library item.
		/// </summary>
		public bool IsLinked => LibraryItem != null;

		/// <summary>
		/// Gets a <see cref="Trigger"/> that can be used to listen for events
		/// that would invalidate the data returned by this instance.
		/// </summary>
		public Trigger GetRowValuesTrigger()
		{
			// Fires when the credentials change, when the link is replaced, or when the
			// DataSourceLink of the link's current data source changes. Any of these can change
			// the rows a query returns.
			Trigger credentialTrigger = Trigger.CreatePropertyTrigger(
				this, PrivatePropertyNames.TransientCredentials);
			Trigger mashupTrigger = Trigger.CreateMutablePropertyTrigger<ManagedDataConnectionLink>(
				this, PrivatePropertyNames.ManagedDataConnectionLink,
				dataConnectionLink => Trigger.CreatePropertyTrigger(
					dataConnectionLink.ManagedDataSource,
					ManagedDataAccessDataSource.PropertyNames.DataSourceLink));
			return Trigger.CreateCompositeTrigger(credentialTrigger, mashupTrigger);
		}

		/// <summary>
		/// Executes the provided <see cref="SqlQuery"/> for the provided <see cref="DataTableSchema"/>.
		/// </summary>
		public DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteMashupQuery(SqlQuery query,
				DataTableSchema schema, DataAdapterExecutionContext executionContext,
				IDictionary<string, string> logContext, PartialTableCallback partialTableCallback,
				CancellationToken? cancellationToken = null)
		{
			// The stopwatch times only the link call. Logging and error re-wrapping after Stop are
			// not included in the elapsed milliseconds.
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start();
			// Counted before the call, so queries that fail are counted as well.
			CorePerformanceCounters.Data.IncrementExternalQueryCount();
			Logger.DebugFormat("Execute mashup query (has transient credentials: {0})", TransientCredentials != null);
			DataAdapterMethodResult<DataAdapterQueryResultContent> result = ManagedDataConnectionLink.ExecuteMashupQuery(
				query, schema, executionContext, TransientCredentials, logContext, partialTableCallback, cancellationToken);
			stopWatch.Stop();
			ServerLoggerManager loggerManager = executionContext.GetService<ServerLoggerManager>();
			DataAccessLibraryItem libraryItem =
				ManagedDataConnectionLink.ManagedDataSource.LibraryItem;
			DataAccessDataSourceLink dataSourceLink =
				ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
			GlobalDataAdapterRegistry registry = executionContext.GetService<GlobalDataAdapterRegistry>();
			// Logged whether the query succeeded or failed. The data source's own library item is
			// passed, not the library item of this connection.
			dataSourceLink.LogQueryExecutionResult(
				loggerManager,
				logContext,
				registry,
				libraryItem,
				query.ToString(),
				result,
				stopWatch.ElapsedMilliseconds);
			// Change the context of the error to the data connection.
			return result.Error == null
				? result
				: new DataAdapterMethodResult<DataAdapterQueryResultContent>(
					new DataAdapterErrorContext(result.Error, this));
		}

		/// <summary>
		/// Executes the provided <see cref="SqlQuery"/> for the provided <see cref="DataTableSchema"/>.
		/// </summary>
		public StreamingQueryHandle ExecuteMashupStreamingQuery(SqlQuery query, DataTableSchema schema,
				DataAdapterExecutionContext executionContext, IDictionary<string, string> logContext,
				bool triggeredByUser, StreamingQueryCallback resultCallback,
				CancellationToken? cancellationToken = null)
		{
			// Unlike ExecuteMashupQuery, nothing is timed or logged here. The error handle is
			// re-wrapped with the original handle passed along.
			CorePerformanceCounters.Data.IncrementExternalQueryCount();
			StreamingQueryHandle result = ManagedDataConnectionLink.ExecuteMashupStreamingQuery(
				query, schema, executionContext, TransientCredentials, logContext, triggeredByUser,
				resultCallback, cancellationToken);
			// Change the context of the error to the data connection.
			return result.Error == null
				? result
				: new StreamingQueryHandle(new DataAdapterErrorContext(result.Error, this), result);
		}

		/// <summary>
		/// Returns true if any of the virtual join views defined in the mashup
		/// query can be refreshed. This includes checking to see if the virtual join
		/// view is still valid, and that all data sources exist. The adapter will
		/// also be sought refreshed
		/// </summary>
		public bool IsViewRefreshable(Guid viewId)
		{
			// Callers that don't need the view found use this overload; the out value is dropped.
			VirtualJoinView discard;
			return IsViewRefreshable(viewId, out discard);
		}

		/// <summary>
		/// See if a specific view can be refreshed according to the implementation
		/// of <see cref="IsViewRefreshable(Guid)"/>. The virtual join view that was
		/// found is returned.
		/// </summary>
		public bool IsViewRefreshable(Guid viewId, out VirtualJoinView view)
		{
			// The out value is null on every false path. An unavailable data source returns false
			// before the view lookup is tried.
			view = null;
			if (!ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.IsAvailable)
			{
				// Since the data source is not up-to-date.
				return false;
			}

			if (!TryGetVirtualJoinView(viewId, out view))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks if the given DataColumnProducer is editable by using this data connection.
		/// It is also checked if the adapter being used is connected to a server.
		/// </summary>
		public bool IsEditable(DataColumnProducer producer, Guid viewId)
		{
			// Four gates in turn: the table's producer must be able to refresh this column
			// producer, the connection must not be linked to a library item, the view must be
			// refreshable, and finally the modeling view handler decides. When the ||
			// short-circuits on IsLinked, the method returns, so view is always set when it
			// reaches SupportsEditView.
			DataTable dataTable = producer.Context.GetAncestor<DataTable>();
			bool canBeRefreshed = dataTable.Producer.CanProducerBeRefreshed(producer);
			if (!canBeRefreshed)
			{
				return false;
			}

			VirtualJoinView view;
			if (IsLinked || !IsViewRefreshable(viewId, out view))
			{
				return false;
			}

			IModelingViewHandler modelingViewHandler = Context.GetService<IModelingViewHandler>();
			VirtualJoinViewsModel model = VirtualJoinViewsModel.CreateEditView(this, viewId);
			bool canEdit = modelingViewHandler.SupportsEditView(model, view);
			return canEdit;
		}

		/// <summary>
		/// Prompts the user for the manual settings of a data connection.
		/// </summary>
		public IEnumerable<PromptRequest> EditSettings(Guid selectedView)
		{
			// Credential prompts come first, then the edit-view model, then any prompts from
			// synchronizing. Each ValidateAndThrowExceptionIfNecessary runs only when the caller
			// asks for the next item, after it has answered the prompt just yielded.
			DataAdapterExecutionContext executionContext = new DataAdapterExecutionContext(this);
			foreach (PromptRequest prompt in PromptForCredentials(executionContext, false, false))
			{
				yield return prompt;
				prompt.ValidateAndThrowExceptionIfNecessary();
			}

			// The view model is built only after the credential prompts have finished.
			// SynchronizeWithModel later copies the model's credentials back onto this connection.
			VirtualJoinViewsModel model = VirtualJoinViewsModel.CreateEditView(this, selectedView);
			PromptRequest prompt2 = new PromptRequest(model);
			yield return prompt2;
			prompt2.ValidateAndThrowExceptionIfNecessary();

			// This step is reached only if the edit-view prompt passed validation.
			foreach (PromptRequest prompt in SynchronizeWithModel(model))
			{
				yield return prompt;
			}
		}

		/// <summary>
		/// Returns a memory representation of the connection's DataConnectionModelling in the LibraryItem file.
		/// Is null if not linked.
		/// </summary>
		public DataConnectionModelling GetModellingInLinkedConnection()
		{
			// Both services are fetched before the link check. Returns null when the connection is
			// unlinked or the library entry can't be read.
			InternalLibraryManager internalLibraryManager = Context.GetService<InternalLibraryManager>();
			GlobalDataAdapterRegistry registry = Context.GetService<GlobalDataAdapterRegistry>();
			if (!IsLinked)
			{
				return null;
			}

			LibraryEntry entry = internalLibraryManager.TryGetEntry(LibraryItem.Id, LibraryEntry.Fields.Content);
			if (entry == null)
			{
				return null;
			}

			return DataConnectionLink.OpenFromLibrary(internalLibraryManager, entry, registry).Modelling;
		}

		/// <summary>
		/// Synchronizes any potential preference changes from the library item during load.
		/// </summary>
		public IEnumerable<PromptRequest> SynchronizeWithLibraryDuringLoad(NotificationService notificationService,
			InternalLibraryManager internalLibraryManager, DataAccessClient dataAccessClient, DataConnectionSyncOptions syncOptions)
		{
			// Passes a fresh list that nobody keeps, so any actions queued during synchronization
			// are dropped. Use the other overload to collect them.
			return SynchronizeWithLibrary(notificationService, internalLibraryManager, dataAccessClient, syncOptions, new List<Action>());
		}

		public IEnumerable<PromptRequest> SynchronizeWithLibraryDuringLoad(NotificationService notificationService,
			InternalLibraryManager internalLibraryManager, DataAccessClient dataAccessClient,
			DataConnectionSyncOptions syncOptions, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			return SynchronizeWithLibrary(notificationService, internalLibraryManager, dataAccessClient, syncOptions, actionsToPerformBeforeLoadingOnDemand);
		}

		private IEnumerable<PromptRequest> SynchronizeWithLibrary(NotificationService notificationService,
			InternalLibraryManager internalLibraryManager, DataAccessClient dataAccessClient,
			DataConnectionSyncOptions syncOptions, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			// Only checked in debug builds; release builds go straight on and use Context.
			Debug.Assert(IsAttached, "Connection not added to data manager.");

			GlobalDataAdapterRegistry globalDataAdapterRegistry = Context.GetService<GlobalDataAdapterRegistry>();
			// An unlinked connection only synchronizes its data source, and yields no prompts.
			if (!IsLinked)
			{
				ManagedDataConnectionLink.ManagedDataSource.SynchronizeWithLibrary(
					notificationService, internalLibraryManager, globalDataAdapterRegistry, dataAccessClient,
					Name);
				yield break;
			}

			// A null entry means the library content could not be read.
			LibraryEntry entry = internalLibraryManager.TryGetEntry(LibraryItem.Id, LibraryEntry.Fields.Content);
			if (entry == null)
			{
				string details = Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataConnectionLibraryAccessSummary,
					LibraryItem.Path, Name);
				notificationService.AddWarningNotification(Elteno.Dxp.Data.Properties.Resources.DataConnectionLibraryAccessTitle,
					details, Elteno.Dxp.Data.Properties.Resources.DataConnectionLibraryAccessDetails);
				// The library item is kept but marked NoAccess, and embedded credentials are
				// removed from the data source. The connection then stays usable without the
				// library content.
				LibraryItem = new DataAccessLibraryItem(LibraryItem, SynchronizationStatus.NoAccess);
				ManagedDataConnectionLink.ManagedDataSource.RemoveEmbeddedCredentials();
			}
			else
			{
				// The library link is opened and its data source is synchronized first. The
				// connection link is then synchronized with it, and that step sets LibraryItem and
				// Description as soon as it is called.
				DataConnectionLink link = OpenFromLibraryAndSynchDataSource(notificationService,
					internalLibraryManager, entry, globalDataAdapterRegistry, dataAccessClient, Name);
				DataAccessLibraryItem libraryItemToLog = new DataAccessLibraryItem(entry);
				IEnumerable<PromptRequest> prompts = SynchronizeWithConnectionLink(libraryItemToLog,
					entry.Description, link, syncOptions, actionsToPerformBeforeLoadingOnDemand);
				foreach (PromptRequest prompt in prompts)
				{
					yield return prompt;
				}

				// Read after all prompts have been enumerated, so the log shows the library item
				// as it stands after synchronization. If the caller stops enumerating early, this
				// logging never runs.
				DataAccessLibraryItem newLibraryItem = LibraryItem;
				DataAccessLogging.LogOpenDataConnection(new DataAdapterExecutionContext(this),
					ManagedDataConnectionLink.ManagedDataSource.DataSourceLink,
					ManagedDataConnectionLink.ManagedDataSource.LibraryItem, newLibraryItem);
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataConnection"/> for this instance.
		/// </summary>
		public DataConnection CreateDataConnection()
		{
			// Builds a snapshot; later changes to this node do not reach the returned
			// DataConnection.
			return new DataConnection(Id, Name, Description, LibraryItem,
				ManagedDataConnectionLink.CreateDataConnectionLink());
		}

		/// <summary>
		/// Updates the internal state of this <see cref="ManagedDataConnection"/> with data from the
		/// provided <see cref="DataConnection"/>. This is typically preformed after
		/// completing a Save As action.
		/// </summary>
		public void UpdateAfterLoad(DataConnection dataConnection)
		{
			// Name, description and library item are copied as they are. Views are rebuilt below
			// because some can arrive without a name.
			Name = dataConnection.Name;
			Description = dataConnection.Description;
			LibraryItem = dataConnection.LibraryItem;

			List<VirtualJoinView> virtualJoinViews = new List<VirtualJoinView>();
			foreach (VirtualJoinView virtualJoinView in dataConnection.DataConnectionLink.Modelling.VirtualJoinViews)
			{
				// Views that already have a name are kept unchanged.
				if (virtualJoinView.Name != null)
				{
					virtualJoinViews.Add(virtualJoinView);
				}
				else
				{
					// An unnamed view takes the name of the first table whose
					// DataAccessColumnProducer refers to its id, and that producer is re-pointed
					// at this connection. For example, a view with no name used by table "Orders"
					// becomes "Orders". If no table matches, the name stays null.
					string name = null;
					foreach (DataTable table in Context.GetAncestor<DataManager>().Tables)
					{
						DataAccessColumnProducer producer = table.Producer as DataAccessColumnProducer;
						if (producer != null && producer.VirtualJoinViewId == virtualJoinView.Id)
						{
							name = table.Name;
							producer.SetDataConnectionReference(this);
							break;
						}
					}

					VirtualJoinViewBuilder virtualJoinViewBuilder = new VirtualJoinViewBuilder(virtualJoinView)
					{
						Name = name
					};
					virtualJoinViews.Add(virtualJoinViewBuilder.Build());
				}
			}

			DataConnectionLink link = dataConnection.DataConnectionLink;
			// Replaces the whole link, keeping the data source, modelling and settings from the
			// given connection but using the renamed views.
			ManagedDataConnectionLink = new ManagedDataConnectionLink(link.DataSource, link.Modelling.TableSelection,
				link.Modelling.AdapterDataSchema, link.Modelling.UserDefinedRelations,
				new ImmutableList<VirtualJoinView>(virtualJoinViews), link.Modelling.CustomQueries,
				link.CacheSettings, link.StreamingSettings, link.PerformanceSettings);
		}

		/// <summary>
		/// Returns all tables that are connected to this connection.
		/// </summary>
		public List<DataTable> GetDataTablesDependingOnThisConnection()
		{
			DataManager manager = Context.GetService<DataManager>();
			// Scans every table in the data manager on each call.
			return manager.Tables.Where(t => t.DependsOnDataConnection(this)).ToList();
		}

		/// <summary>
		/// Gets a virtual join view.
		/// Returns false if the virtual join view does not exist.
		/// </summary>
		public bool TryGetVirtualJoinView(Guid virtualJoinViewId,
			out VirtualJoinView virtualJoinView)
		{
			// A linear scan that returns the first view whose Id matches. The out value is null
			// when nothing matches.
			virtualJoinView = null;
			foreach (VirtualJoinView existingVirtualJoinView in ManagedDataConnectionLink.VirtualJoinViews)
			{
				if (existingVirtualJoinView.Id == virtualJoinViewId)
				{
					virtualJoinView = existingVirtualJoinView;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets a virtual join view.
		/// Throws if the virtual join view does not exist.
		/// </summary>
		public VirtualJoinView GetVirtualJoinView(Guid virtualJoinViewId)
		{
			if (!TryGetVirtualJoinView(virtualJoinViewId, out var virtualJoinView))
			{
				throw ExceptionHelper.InvalidOperation("Missing virtual join view: '{0}'.", virtualJoinViewId);
			}

			return virtualJoinView;
		}

		/// <summary>
		/// Returns the connection named parameter values for the specified selected view.
		/// </summary>
		public ImmutableList<NamedValues> GetConnectionNamedParameterValues(Guid virtualJoinViewId)
		{
			VirtualJoinView connectionTable;
			if (!TryGetVirtualJoinView(virtualJoinViewId, out connectionTable))
			{
				// Returns null, not an empty list, when the view is missing.
				return null;
			}

			return connectionTable.NamedParameterValues;
		}

		/// <summary>
		/// Prompts the user to input missing credentials.
		/// If the data connection is part of a library item the credentials won't be prompted until the
		/// actual save phase (i.e. this should do nothing).
		/// </summary>
		public IEnumerable<PromptRequest> PromptForCredentials(DataAdapterExecutionContext executionContext, bool allowSkip, bool canUseCachedData)
		{
			// When cached data can't be used, skipping the login is allowed only if OpenEmptyData
			// is licensed. A missing license manager counts as unlicensed. For example, allowSkip
			// true, canUseCachedData false and no license give allowSkip false.
			if (!canUseCachedData)
			{
				var licenseManager = Context.GetService<LicenseManager>();
				bool isOpenEmptyLicensed = licenseManager?.IsEnabled(LicensedFeatures.OpenEmptyData) ?? false;
				allowSkip &= isOpenEmptyLicensed;
			}

			// The builder starts from the current credentials, and the prompts fill it in as the
			// caller answers them.
			TransientCredentialsBuilder builder = new TransientCredentialsBuilder(TransientCredentials);
			var prompts = ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.PromptForCredentialsIfNeeded(
				executionContext, builder, Name, allowSkip, canUseCachedData);
			foreach (PromptRequest prompt in prompts)
			{
				yield return prompt;
			}

			// Written back only after the loop ends, so a caller that abandons the enumeration
			// leaves the credentials unchanged. The != check avoids raising a change event when
			// nothing changed.
			if (builder.Credentials != TransientCredentials)
			{
				TransientCredentials = builder.Credentials;
			}
		}

		/// <summary>
		/// Returns a value indicating if the credentials of this data connection
		/// prompts the user when opening. The evaluation is delegated to
		/// <see cref="DataAccessDataSourceLink.NeedsToPromptForCredentials"/>
		/// supplying the transient credentials of this instance.
		/// </summary>
		public bool NeedsToPromptForCredentials()
		{
			// Only asks; no prompt is raised and no credentials are changed.
			DataAdapterExecutionContext executionContext = new DataAdapterExecutionContext(this);
			return ManagedDataConnectionLink.ManagedDataSource.DataSourceLink
				.NeedsToPromptForCredentials(executionContext, TransientCredentials)
				.NeedsToPrompt;
		}

		/// <summary>
		/// Synchronizes this <see cref="ManagedDataConnection"/> with the provided <see cref="DataConnectionLink"/>.
		/// </summary>
		public IEnumerable<PromptRequest> SynchronizeWithConnectionLink(DataAccessLibraryItem libraryItem,
				string description, DataConnectionLink dataConnectionLink, DataConnectionSyncOptions syncOptions)
		{
			return SynchronizeWithConnectionLink(libraryItem, description, dataConnectionLink, syncOptions, new List<Action>());
		}

		/// <summary>
		/// Not an iterator: LibraryItem and Description are set as soon as this is called, before
		/// the caller enumerates the prompts returned.
		/// </summary>
		private IEnumerable<PromptRequest> SynchronizeWithConnectionLink(DataAccessLibraryItem libraryItem,
				string description, DataConnectionLink dataConnectionLink, DataConnectionSyncOptions syncOptions,
				List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			LibraryItem = libraryItem;
			Description = description;
			return ManagedDataConnectionLink.SynchronizeWithConnectionLink(this, dataConnectionLink, syncOptions, actionsToPerformBeforeLoadingOnDemand);
		}

		/// <summary>
		/// Synchronizes this <see cref="ManagedDataConnection"/> based on the provided view model.
		/// </summary>
		public IEnumerable<PromptRequest> SynchronizeWithModel(VirtualJoinViewsModel model)
		{
			TransientCredentials = model.TransientCredentials; // Note: Do this first so the transient credentials are used when connecting.
			ManagedDataConnectionLink.ManagedDataSource.SynchronizeWithDataSource(model.DataSource);
			// Passes null for the actions list, unlike the library synchronization paths.
			return ManagedDataConnectionLink.SynchronizeModelling(this, model.CreateDataConnectionModelling(),
				model.SyncOptions, null);
		}

		/// <summary>
		/// Returns the id of the LibraryItem that the connection has connection to (or the id of the LibraryItem
		/// that contains a linked DataSource).
		/// If not linked, Guid.Empty is returned.
		/// </summary>
		public Guid GetLibraryDependency()
		{
			// The connection's own library link takes precedence over the data source's. For
			// example, an unlinked connection whose data source is linked returns the data
			// source's library item id.
			if (IsLinked)
			{
				return LibraryItem.Id;
			}

			if (ManagedDataConnectionLink.ManagedDataSource.IsLinked)
			{
				return ManagedDataConnectionLink.ManagedDataSource.LibraryItem.Id;
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Appends WHERE-clauses for prompt parameters (using IN operator) to an <see cref="SqlQuery"/>
		/// and returns the resulting <see cref="SqlQuery"/>.
		/// </summary>
		public SqlQuery AppendPromptParameters(SqlQuery sqlQuery, DataTableSchema tableSchema, Guid tableId, DataOnDemandSettings onDemandSettings)
		{
			// Without on-demand settings both sets stay empty, so every prompt definition counts
			// as unassigned. The table id is passed on as the prompt collection id.
			ISet<string> assignedFilterParameters = new HashSet<string>();
			ISet<string> assignedNamedParameters = new HashSet<string>();
			if (onDemandSettings != null)
			{
				assignedFilterParameters = onDemandSettings.AssignedFilterParameters;
				assignedNamedParameters = onDemandSettings.AssignedNamedParameters;
			}

			return AppendPromptParameters(sqlQuery, tableSchema, tableId, assignedFilterParameters,
				assignedNamedParameters);
		}

		/// <summary>
		/// Appends WHERE-clauses for prompt parameters (using IN operator) to an <see cref="SqlQuery"/>
		/// and returns the resulting <see cref="SqlQuery"/>.
		/// </summary>
		public SqlQuery AppendPromptParameters(SqlQuery sqlQuery,
			DataTableSchema tableSchema, Guid promptCollectionId,
			ISet<string> assignedFilterParameters, ISet<string> assignedNamedParameters)
		{
			// All() is also true for an empty definition list, so a schema without prompts leaves
			// the query unchanged.
			if (tableSchema.PromptDefinitions.All(p => IsAssigned(p, assignedFilterParameters, assignedNamedParameters)))
			{
				// No prompt parameters to append
				return sqlQuery;
			}

			// With no saved values for this collection, the query gets WHERE FALSE and returns no
			// rows instead of unfiltered data.
			if (!this.promptValues.Value.TryGetValue(promptCollectionId, out ImmutableDictionary<string, ConnectionPromptValue> promptValues))
			{
				Logger.DebugFormat("The data table schema '{0}' is missing prompt values.", tableSchema.Name);

				// Add a WHERE FALSE to the query since we should not prompt the user to set filter values.
				return AddWhereClauseVisitor.Execute(sqlQuery, SqlQueryFactory.CreateTruthValue(false));
			}

			// The builder is built from the saved definitions, not from the schema's. When no
			// WHERE clause comes out, the named parameters are still appended.
			PromptExpressionBuilder builder = new PromptExpressionBuilder(
				promptValues.Values.Select(c => c.PromptDefinition), tableSchema,
				assignedFilterParameters, assignedNamedParameters);
			SqlQuery result = sqlQuery;
			SqlExpression whereClause = builder.Build();
			if (whereClause != null)
			{
				result = AddWhereClauseVisitor.Execute(sqlQuery, whereClause);
			}

			return builder.AppendNamedParameters(result);
		}

		/// <summary>
		/// Returns the tables that if built and saved would not create any extra 'UI' asking for prompting information.
		/// Specifically, it does not ask for the reuse flag (assuming ManagedDataConnection.ReuseSettings is set to 'true'),
		/// or the actual prompting on prompt parameters, or credentials.
		///
		/// Note that this method assumes that include-lists (and parameters) have already been populated.
		/// </summary>
		/// <param name="loadSettings">the load settings that is currently used to load the table</param>
		/// <param name="promptCollectionId">the prompt collection id</param>
		/// <param name="tableName">the name of the table with 'promptCollectionId'</param>
		/// <param name="tableSchema">the schema of the table with 'promptCollectionId'</param>
		/// <param name="onDemandSettings">for which to get map database & OnDemand-WHERE parameters</param>
		/// <param name="connectionNamedParameterValues">parameter values for connection named parameters</param>
		/// <param name="tableId">the id of the table with 'promptCollectionId'</param>
		public IEnumerable<PromptRequest> GetAllPromptRequests(DataLoadSettings loadSettings,
			Guid promptCollectionId, string tableName, DataTableSchema tableSchema, DataOnDemandSettings onDemandSettings,
			ImmutableList<NamedValues> connectionNamedParameterValues, Guid? tableId = null)
		{
			// When prompting is not allowed, the method yields nothing, and credentials and
			// parameters are left untouched.
			if (!Context.GetService<PromptService>().IsPromptingAllowed) yield break;

			// Cached data may be used only when a load can be tried and this connection has cached
			// data for all of its producers.
			foreach (PromptRequest prompt in PromptForCredentials(loadSettings, loadSettings.CanTryLoad && loadSettings.ConnectionsWithCachedDataForAllProducers.Contains(Id)))
			{
				yield return prompt;
			}

			// Checked after the credential prompts, because skipping a login in that step adds
			// this Id to SkippedDataConnections.
			if (loadSettings.SkippedDataConnections.Contains(Id))
			{
				yield break;
			}

			foreach (PromptRequest request in PromptForParameters(promptCollectionId, tableName, tableSchema, onDemandSettings, connectionNamedParameterValues, tableId))
			{
				yield return request;
			}
		}

		/// <summary>
		/// Saves current prompt values for a selection.
		/// </summary>
		public void SavePromptValues(Guid promptCollectionId, IEnumerable<PromptDefinition> parameterValues)
		{
			// Replaces everything stored for the collection. ToDictionary throws if two
			// definitions share an InternalKey.
			var vals = parameterValues.ToDictionary(p => p.InternalKey, p => new ConnectionPromptValue(p));
			promptValues.Value[promptCollectionId] = new ImmutableDictionary<string, ConnectionPromptValue>(vals);
		}

		/// <summary>
		/// Remove prompt values that are no longer used by the passed in DataTableSchema.
		/// Prompt values might become unused when data connection is re-synched with library.
		/// </summary>
		public void RemoveUnusedPromptValues(Guid promptCollectionId, DataTableSchema tableSchema)
		{
			// Does nothing when the collection has no saved values.
			if (promptValues.Value.TryGetValue(promptCollectionId, out ImmutableDictionary<string, ConnectionPromptValue> currPromptValues))
			{
				var dictionary = new Dictionary<string, ConnectionPromptValue>(currPromptValues);
				foreach (ConnectionPromptValue promptValue in currPromptValues.Values)
				{
					PromptDefinition matchingPromptDefinition =
						tableSchema.PromptDefinitions.FirstOrDefault(p => p.InternalKey == promptValue.PromptDefinition.InternalKey);
					// A value is kept only if the schema still has a definition with the same
					// InternalKey and the same ValueType. For example, a key whose type changed
					// from integer to string is dropped.
					if (matchingPromptDefinition == null || matchingPromptDefinition.ValueType != promptValue.PromptDefinition.ValueType) // <- value type changed (for typed properties)
					{
						dictionary.Remove(promptValue.PromptDefinition.InternalKey);
					}
				}
				// The pruned copy replaces the old immutable dictionary, since that dictionary
				// can't be edited in place.
				promptValues.Value[promptCollectionId] = new ImmutableDictionary<string, ConnectionPromptValue>(dictionary);
			}
		}

		/// <summary>
		/// Tries to open the data connection from library entry and synchs it with datasource
		/// </summary>
		internal static DataConnectionLink OpenFromLibraryAndSynchDataSource(NotificationService notificationService,
			InternalLibraryManager internalLibraryManager, LibraryEntry libraryEntry,
			GlobalDataAdapterRegistry globalDataAdapterRegistry, DataAccessClient dataAccessClient,
			string connectionName)
		{
			// Static so that it can be used without a connection instance. The library's data
			// source is replaced by its synchronized version through a builder, because the link
			// is immutable.
			DataConnectionLink link = DataConnectionLink.OpenFromLibrary(internalLibraryManager, libraryEntry,
				globalDataAdapterRegistry);
			link = new DataConnectionLinkBuilder(link)
			{
				DataSource = link.DataSource.SynchDataSource(notificationService, internalLibraryManager,
					globalDataAdapterRegistry, dataAccessClient, connectionName)
			}.Build();
			return link;
		}

		/// <summary>
		/// Generates a DataHistory for this DataConnection
		/// </summary>
		internal DataHistoryBuilder GenerateDataHistory(Guid virtualJoinViewId,
			GlobalDataAdapterRegistry adapterRegistry, string historyMenuPath, Guid promptCollectionId)
		{
			// Details are added in a fixed order: name, then description only when non-empty, then
			// library path only when linked, then view.
			var historyBuilder = DataHistoryBuilder.CreateMenuPath(historyMenuPath);
			historyBuilder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataAdapterConnectionNameLabel, Name);
			if (!string.IsNullOrEmpty(Description))
			{
				historyBuilder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataAdapterConnectionDescriptionLabel, Description);
			}
			if (IsLinked)
			{
				historyBuilder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataConnectionInLibraryLabel, LibraryItem.Path);
			}
			string selectedView;
			VirtualJoinView virtualJoinView;
			if (TryGetVirtualJoinView(virtualJoinViewId, out virtualJoinView))
			{
				selectedView = virtualJoinView.Name;
			}
			else
			{
				// A missing view still gets a View detail, using a placeholder text.
				selectedView = Elteno.Dxp.Data.Properties.Resources.DataConnectionHistoryNonExistingView;
			}
			historyBuilder.AddDetail(Elteno.Dxp.Data.Properties.Resources.ViewLabel, selectedView);

			ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.PopulateDataHistory(adapterRegistry,
				historyBuilder);
			// Runs only when the view was found and the adapter performs implicit aggregation. An
			// empty list is still added when there is no static filter or it has no nodes.
			if (virtualJoinView != null
				&& ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter.Capabilities.PerformsImplicitAggregation)
			{
				// Only list these details for database adapters since they will be used to create
				// the database hierarchies which make MDX queries perform well.
				var limitModel = virtualJoinView.StaticFilter;
				var limitedHierarchies = new ImmutableListBuilder<string>();
				if (limitModel != null && limitModel.Nodes.Count > 0)
				{
					foreach (DataHierarchyNode node in limitModel.Nodes.Values)
					{
						limitedHierarchies.Add(node.MetadataNode.Text);
					}
				}
				historyBuilder.AddDetail(Elteno.Dxp.Data.Properties.Resources.LimitedHierarchies, limitedHierarchies.Build());
			}

			// Prompt values for the given collection are written after the data source details.
			DataHistoryPromptValuesBuilder.GenerateDataHistory(historyBuilder, promptValues.Value, promptCollectionId);

			return historyBuilder;
		}

		public bool TryExportCredentials(out AdapterCredentials credentialsInfo)
		{
			DataAccessDataSourceLink dataSourceLink = ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
			DataAdapterExecutionContext executionContext = new DataAdapterExecutionContext(this);
			// Passes the transient credentials together with the data source link's own handling;
			// the result and out value come from the data source link.
			return dataSourceLink.TryExportCredentials(executionContext, TransientCredentials, out credentialsInfo);
		}

		/// <summary>
		/// This method is called by reflection.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataOverview.DataSourceNode GetDataSourceNode(Guid virtualJoinViewId, bool isStreamingDataTable)
		{
			// The node is named "view (display name)"; for example, view "Sales" over a source
			// displayed as "Orders DB" gives "Sales (Orders DB)". A missing view uses the same
			// placeholder text as the data history.
			string selectedView;
			VirtualJoinView virtualJoinView;
			if (TryGetVirtualJoinView(virtualJoinViewId, out virtualJoinView))
			{
				selectedView = virtualJoinView.Name;
			}
			else
			{
				selectedView = Elteno.Dxp.Data.Properties.Resources.DataConnectionHistoryNonExistingView;
			}
				
			var dataSourceLink = ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
			GlobalDataAdapterRegistry registry = Context.GetService<GlobalDataAdapterRegistry>();
			string display = dataSourceLink.GetDisplayName(registry);
			string name = $"{selectedView} ({display})";
			DataAdapterSvgIcons svgs = dataSourceLink.GetSvgIcons(registry);
			string iconFile = isStreamingDataTable ? "DataConnectionStreaming.svg" : "DataConnection.svg";
			// When the adapter supplies SVG icons, a resource name is built from its type id name.
			// Otherwise a generic icon is used, chosen by whether the table is streaming.
			string svgResourceName = svgs != null ? $"{dataSourceLink.TypeId.Name}32x32.svg" : iconFile;
			return DataOverview.DataSourceNode.Create(svgResourceName, name);
		}

		/// <summary>
		/// Returns true only when this call added the connection to the access plan.
		/// </summary>
		internal bool AttachIfNeeded(DataManager dataManager)
		{
			if (!IsAttached)
			{
				dataManager.ManagedDataAccessPlan.DataConnections.Add(this);
				return true;
			}

			return false;
		}

		[DoNotUseOutsideAssembly]
		internal bool GetReuseSettingsWithoutPrompting(Guid promptCollectionId)
		{
			bool result;
			// A missing key counts as true. For example, an unknown collection id returns true,
			// and a stored false returns false.
			return !reuseSettings.TryGetValue(promptCollectionId, out result) || result;
		}

		[DoNotUseOutsideAssembly]
		internal void SaveReuseSettingsWithoutPrompting(Guid promptCollectionId, bool value)
		{
			reuseSettings[promptCollectionId] = value;
		}
		
		[DoNotUseOutsideAssembly]
		internal void CopyPromptingInformation(DataColumnProducer producer, BaseDataOnDemandImpl dataOnDemand, bool fromProducerToOnDemand)
		{
			// Guid.Empty means the on-demand source has no prompt collection, so nothing is copied
			// in either direction.
			Guid onDemandPromptCollectionId = dataOnDemand.PromptCollectionId;
			if (onDemandPromptCollectionId == Guid.Empty)
			{
				return;
			}

			// The flag decides the direction; when it is false, data flows from the on-demand
			// collection to the producer's collection.
			Guid from = fromProducerToOnDemand ? producer.PromptCollectionId : onDemandPromptCollectionId;
			Guid to = fromProducerToOnDemand ? onDemandPromptCollectionId : producer.PromptCollectionId;
			CopyPromptingInformation(from, to);
		}

		/// <summary>
		/// The reuse flag is always written to the target, as true when the source has none. Prompt
		/// values are copied only when the source has them; otherwise the target's values are left
		/// as they were.
		/// </summary>
		internal void CopyPromptingInformation(Guid from, Guid to)
		{
			CopyReuseSettingsWithoutPrompting(from, to);
			CopyPromptValues(from, to);
		}

		[DoNotUseOutsideAssembly]
		internal DataTableSchema CreateDataTableSchema(Guid virtualJoinViewId)
		{
			VirtualJoinView virtualJoinView;
			if (TryGetVirtualJoinView(virtualJoinViewId, out virtualJoinView))
			{
				// Builds the schema from the extended data schema. A missing view gives an empty
				// schema instead of throwing.
				return virtualJoinView.CreateSchema(ManagedDataConnectionLink.ExtendedDataSchema, true, true);
			}
			return DataTableSchema.CreateEmpty();
		}
		
		[DoNotUseOutsideAssembly]
		internal Data.DataFunctions.DataFunctionContext CreateDataFunctionContext(Data.DataFunctions.DataFunctionDefinition dataFunctionDefinition, DataOnDemandSettings onDemandSettings, Guid promptCollectionId, Guid virtualJoinViewId)
		{
			VirtualJoinView virtualJoinView;
			if (!TryGetVirtualJoinView(virtualJoinViewId, out virtualJoinView))
			{
				return null;
			}
			// Collects one hash for each prompt value that on-demand settings have not assigned,
			// keyed by InternalKey, plus one for the view, keyed by its Id string. The result is
			// null when the view is missing.
			var hashValues = new List<KeyValuePair<string, Collections.HashValue>>();
			foreach (ConnectionPromptValue promptValue in GetNonOnDemandPromptValues(onDemandSettings, promptCollectionId))
			{
				var hashValueBuilder = Collections.HashValueBuilder.CreateHashValueBuilder();
				promptValue.AddToHashValue(hashValueBuilder);
				hashValues.Add(new KeyValuePair<string, Collections.HashValue>(promptValue.PromptDefinition.InternalKey, hashValueBuilder.Build()));
			}
			var tableHashValueBuilder = Collections.HashValueBuilder.CreateHashValueBuilder();
			virtualJoinView.AddToHashValue(tableHashValueBuilder, ManagedDataConnectionLink.ExtendedDataSchema);
			hashValues.Add(new KeyValuePair<string, Collections.HashValue>(virtualJoinView.Id.ToString(), tableHashValueBuilder.Build()));
			return new Data.DataFunctions.DataFunctionContext(dataFunctionDefinition, hashValues);
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			DataManager dataManager = Context.GetService<DataManager>();
			// Runs UpdatePromptingSettings when tables are added or removed, or when any table's
			// column producer changes, because either can retire a prompt collection id.
			eventManager.AddInvariantKeeper(UpdatePromptingSettings, PrivatePropertyNames.PromptValues,
				Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataTable), DataTable.PropertyNames.ColumnProducer));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The persistence branch writes only Id, matching the deserialization constructor.
			// Prompt values and reuse settings are written in every branch, matching the version
			// 21.100 read path.
			if (context.IsPersistenceSerialization())
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			}
			else
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
				SerializeProperty(info, context, transientCredentials);
				SerializeProperty(info, context, name);
				SerializeProperty(info, context, description);
				SerializeProperty(info, context, libraryItem);
				SerializeProperty(info, context, managedDataConnectionLink);
			}

			SerializeProperty(info, context, promptValues);
			SerializeProperty(info, context, reuseSettings);
		}

		/// <summary>
		/// Shared by every instance.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ManagedDataConnection));

		/// <summary>
		/// Static, stateless delegates that receive the node, so one instance of each serves all
		/// connections.
		/// </summary>
		private static readonly StatelessDependencyDeclarer DataConnectionTriggerDeclarer =
			CreateDataConnectionTrigger;

		private static readonly StatelessDependencyDeclarer
			CapabilitiesTriggerDeclarer = CreateCapabilitiesTrigger;

		private static readonly StatelessPropertyComputer<ConsolidatedAdapterCapabilities>
			CapabilitiesComputer = ComputeCapabilities;

		#region Private Methods

		/// <summary>
		/// Where-type definitions are looked up in the filter set and all others in the named set,
		/// both by Name, not by InternalKey.
		/// </summary>
		private static bool IsAssigned(PromptDefinition definition, ISet<string> assignedFilterParameters,
			ISet<string> assignedNamedParameters)
		{
			return definition.IsWhereParameterType
				? assignedFilterParameters.Contains(definition.Name)
				: assignedNamedParameters.Contains(definition.Name);
		}

		/// <summary>
		/// True only when a value is saved under the definition's InternalKey and
		/// PromptDefinition.IsValidPromptChange accepts the change from the saved definition to the
		/// new one.
		/// </summary>
		private static bool ValidPromptValueExists(
			ImmutableDictionary<string, ConnectionPromptValue> promptValues, PromptDefinition prompt)
		{
			return promptValues.TryGetValue(prompt.InternalKey, out ConnectionPromptValue value)
				&& PromptDefinition.IsValidPromptChange(value.PromptDefinition, prompt);
		}

		private void UpdatePromptingSettings()
		{
			// Remove obsolete PromptCollections
			var tables = Context.GetService<DataManager>().Tables;
			// Gathers the prompt collection id of every producer of every table.
			var promptCollectionIds = new HashSet<Guid>(
				tables.SelectMany(t => t.Producers).Select(p => p.PromptCollectionId));
			// ToList takes a copy of the keys to remove before the loop runs Remove on the
			// dictionary. Reuse flags are removed only for keys that had prompt values.
			foreach (var id in promptValues.Value.Keys.Where(k => !promptCollectionIds.Contains(k)).ToList())
			{
				promptValues.Value.Remove(id);
				reuseSettings.Remove(id);
			}
		}

		private static Trigger CreateDataConnectionTrigger(DocumentNode node)
		{
			// Name, Description and any change inside the link all relay as a DataConnection
			// change.
			Trigger texts = Trigger.CreatePropertyTrigger(
				node, PropertyNames.Name, PrivatePropertyNames.Description);
			Trigger links = Trigger.CreateMutablePropertyTrigger<ManagedDataConnectionLink>(
				node, PrivatePropertyNames.ManagedDataConnectionLink,
				Access.Modeling.ManagedDataConnectionLink.CreateDataConnectionLinkTrigger);
			return Trigger.CreateCompositeTrigger(texts, links);
		}

		private static Trigger CreateCapabilitiesTrigger(DocumentNode node)
		{
			// Capabilities depend on both the data source and the credentials, since they are
			// loaded with those credentials.
			Trigger dataSourceTrigger = Trigger.CreateMutablePropertyTrigger<ManagedDataConnectionLink>(
				node, PrivatePropertyNames.ManagedDataConnectionLink,
				link => link.ManagedDataSource.CreateDataSourceTrigger());
			Trigger credentialsTrigger = Trigger.CreatePropertyTrigger(
				node, PrivatePropertyNames.TransientCredentials);
			return Trigger.CreateCompositeTrigger(dataSourceTrigger, credentialsTrigger);
		}

		/// <summary>
		/// On failure, the static adapter capabilities are used with empty connection capabilities.
		/// A notification is raised only when the error has important details; otherwise the
		/// failure is only logged.
		/// </summary>
		private static ConsolidatedAdapterCapabilities ComputeCapabilities(DocumentNode node)
		{
			ManagedDataConnection dataConnection = (ManagedDataConnection)node;
			DataAccessDataSourceLink dataSourceLink = dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink;
			DataAdapterMethodResult<ConsolidatedAdapterCapabilities> consolidatedCapabilities =
				dataSourceLink.LoadConsolidatedCapabilities(new DataAdapterExecutionContext(dataConnection), dataConnection.TransientCredentials);
			if (!consolidatedCapabilities.Successful)
			{
				if (consolidatedCapabilities.Error.HasImportantDetails())
				{
					// It's not critical, as we can fall back to using static capabilities.
					consolidatedCapabilities.Error.AddDetailedErrorNotification(
						node.Context.GetService<NotificationService>());
				}

				Logger.Debug("Will fall back to using only static capabilities.");
				return new ConsolidatedAdapterCapabilities(dataSourceLink.DataAdapter.Capabilities,
					DataAdapterConnectionCapabilities.Empty);
			}
			return consolidatedCapabilities.Content;
		}

		/// <summary>
		/// Takes the field as an out parameter so that the readonly field can be assigned from the
		/// constructors.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ConsolidatedAdapterCapabilities> consolidatedCapabilities)
		{
			CreateEventRelay(PropertyNames.DataConnection, DataConnectionTriggerDeclarer, EventRelayMode.Immediate);

			CreateRuntimeProperty(PrivatePropertyNames.ConsolidatedCapabilities, out consolidatedCapabilities,
				CapabilitiesTriggerDeclarer, CapabilitiesComputer);
		}

		private void CopyReuseSettingsWithoutPrompting(Guid from, Guid to)
		{
			// Writes true to the target when the source has no saved flag.
			SaveReuseSettingsWithoutPrompting(to, GetReuseSettingsWithoutPrompting(from));
		}

		private void CopyPromptValues(Guid from, Guid to)
		{
			if (promptValues.Value.ContainsKey(from))
			{
				promptValues.Value[to] = promptValues.Value[from];
			}
		}

		/// <summary>
		/// Returns an empty list when nothing is stored. Otherwise the values are filtered lazily,
		/// each time the caller enumerates them.
		/// </summary>
		private IEnumerable<ConnectionPromptValue> GetNonOnDemandPromptValues(DataOnDemandSettings onDemandSettings, Guid promptCollectionId)
		{
			if (!promptValues.Value.ContainsKey(promptCollectionId))
			{
				return new List<ConnectionPromptValue>();
			}
			var filterParameters = onDemandSettings.AssignedFilterParameters;
			var namedParameters = onDemandSettings.AssignedNamedParameters;
			return promptValues.Value[promptCollectionId].Select(kvp => kvp.Value).Where(p => !IsAssigned(p.PromptDefinition, filterParameters, namedParameters));
		}

		private Dictionary<string, IList<object>> ExtractNamedParameterValues(DataOnDemandSettings onDemandSettings,
			DataTableSchema tableSchema, ISet<string> parametersToExclude)
		{
			// Only required named parameters are asked for, and names in parametersToExclude are
			// left out.
			IEnumerable<string> namedParameterNames =
				from np in tableSchema.NamedParameters
				where np.IsRequired && !parametersToExclude.Contains(np.Name)
				select np.Name;

			var dataManager = Context.GetAncestor<DataManager>();
			Dictionary<string, IList<object>> namedParameterValues;
			// When the on-demand settings can't supply values, an empty dictionary is returned
			// instead of null.
			if (!onDemandSettings.TryGetNamedParameterValues(dataManager, namedParameterNames, out namedParameterValues))
			{
				namedParameterValues = new Dictionary<string, IList<object>>();
			}
			return namedParameterValues;
		}

		private IEnumerable<PromptRequest> PromptForCredentials(DataLoadSettings settings, bool canUseCachedData)
		{
			// A connection skipped earlier in this load is neither prompted nor changed again.
			if (settings.SkippedDataConnections.Contains(Id))
			{
				yield break;
			}

			ManagedDataAccessDataSource dataSource = ManagedDataConnectionLink.ManagedDataSource;
			// If another connection in the same load already has credentials for the same linked
			// library data source, they are reused without prompting. Each linked library data
			// source is then prompted once per load.
			if (dataSource.IsLinked &&
				settings.DataConnectionLibraryDataSourceCredentials.TryGetValue(dataSource.LibraryItem.Id, out AdapterCredentials libraryCredentials))
			{
				TransientCredentials = libraryCredentials;
			}
			else
			{
				DataAdapterExecutionContext executionContext = new DataAdapterExecutionContext(this);
				foreach (PromptRequest prompt in PromptForCredentials(executionContext, settings.CanSkipConnectionLogin, canUseCachedData))
				{
					yield return prompt;

					AdapterCredentialsPromptModelBase credentialsPrompt = prompt.PromptModel as AdapterCredentialsPromptModelBase;
					// A skip that leaves no credentials marks the connection as skipped and stops
					// at once. The inner iterator is abandoned, so its write-back of credentials
					// does not run.
					if (prompt.PromptResult == PromptResult.Skip && credentialsPrompt != null && credentialsPrompt.Credentials == null)
					{
						settings.SkippedDataConnections.Add(Id);
						yield break;
					}
				}

				// Stored for reuse only after all credential prompts have been enumerated.
				if (dataSource.IsLinked)
				{
					settings.DataConnectionLibraryDataSourceCredentials[dataSource.LibraryItem.Id] = TransientCredentials;
				}
			}
		}

		private IEnumerable<PromptRequest> PromptForParameters(Guid promptCollectionId, string tableName,
			DataTableSchema tableSchema, DataOnDemandSettings onDemandSettings, ImmutableList<NamedValues> connectionNamedParameterValues, Guid? tableId)
		{
			ISet<string> assignedFilterParameters = new HashSet<string>();
			ISet<string> assignedNamedParameters = new HashSet<string>();
			var namedParameterValues = new Dictionary<string, IList<object>>();
			if (onDemandSettings != null)
			{
				assignedFilterParameters = onDemandSettings.AssignedFilterParameters;
				assignedNamedParameters = onDemandSettings.AssignedNamedParameters;
			}

			// Only unassigned definitions are prompted, in Index order.
			List<PromptDefinition> promptDefinitions = tableSchema.PromptDefinitions
				.Where(p => !IsAssigned(p, assignedFilterParameters, assignedNamedParameters))
				.OrderBy(p => p.Index).ToList();
			if (ShouldPromptForParameters(promptCollectionId, promptDefinitions, tableId))
			{
				var selectedParameters = new List<PromptDefinition>();
				if (!promptValues.Value.TryGetValue(promptCollectionId, out ImmutableDictionary<string, ConnectionPromptValue> currentSettings))
				{
					currentSettings = new ImmutableDictionary<string, ConnectionPromptValue>();
				}
				HashSet<string> connectionNamedParametersInConnection = new HashSet<string>();
				foreach (PromptDefinition promptDefinition in promptDefinitions)
				{
					if (promptDefinition.IsNamedParameterType)
					{
						connectionNamedParametersInConnection.Add(promptDefinition.Name);
					}
					MutablePromptDefinition promptDefinitionWithDefaultSelectedValues =
						promptDefinition.AsMutable();
					// A saved selection pre-fills the prompt only when the change from the saved
					// definition to the current one is valid. Otherwise the schema's own selection
					// is used.
					if (currentSettings.TryGetValue(promptDefinition.InternalKey, out ConnectionPromptValue selectionSettings) &&
						PromptDefinition.IsValidPromptChange(selectionSettings.PromptDefinition, promptDefinition))
					{
						promptDefinitionWithDefaultSelectedValues.SelectedValues = selectionSettings.PromptDefinition.SelectedValues;
					}

					selectedParameters.Add(promptDefinitionWithDefaultSelectedValues.AsImmutable());
				}

				if (connectionNamedParameterValues != null)
				{
					foreach (NamedValues namedValues in connectionNamedParameterValues)
					{
						// Connection-level named values are added first.
						namedParameterValues[namedValues.Name] = namedValues.Values.Select(v => v.Value).ToList();
					}
				}

				if (onDemandSettings != null)
				{
					// On-demand values for required named parameters come next and overwrite
					// connection-level entries with the same name. Names already prompted on this
					// connection are excluded.
					foreach (KeyValuePair<string, IList<object>> namedParameterValuePair in 
                        ExtractNamedParameterValues(onDemandSettings, tableSchema, connectionNamedParametersInConnection))
					{
						namedParameterValues[namedParameterValuePair.Key] = namedParameterValuePair.Value;
					}
				}

				ConnectionPromptModel model = new ConnectionPromptModel(this, tableSchema, tableName,
					selectedParameters, namedParameterValues);
				PromptRequest request = new PromptRequest(model);
				yield return request;
				// The values are saved only after validation passes and the caller resumes the
				// enumeration; they replace everything stored for the collection.
				request.ValidateAndThrowExceptionIfNecessary();
				SavePromptValues(promptCollectionId, model.PromptDefinitions);
			}
		}

		/// <summary>
		/// Checks run in this order: adapter unavailable (any non-null result) gives false; no
		/// definitions gives false; no saved values gives true; PromptMode.Always gives true.
		/// </summary>
		private bool ShouldPromptForParameters(Guid promptCollectionId,
			IReadOnlyCollection<PromptDefinition> promptDefinitions, Guid? tableId)
		{
			if (ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.CheckIfAdapterIsAvailable() != null)
			{
				return false;
			}

			if (!promptDefinitions.Any())
			{
				return false;
			}

			if (!this.promptValues.Value.TryGetValue(promptCollectionId, out ImmutableDictionary<string, ConnectionPromptValue> promptValues))
			{
				return true;
			}

			PromptService promptService = Context.GetService<PromptService>();
			if (promptService.PromptMode == PromptMode.Always)
			{
				return true;
			}

			DataManager manager = Context.GetService<DataManager>();
			// When the table has save settings, its flag is used in place of the connection's
			// reuse flag. For example, the table flag false means prompt even when the
			// connection's flag is true.
			if (tableId.HasValue && manager.SaveSettings.TryGetDataTableSettings(tableId.Value, out DataTableSaveSettings settings))
			{
				if (!settings.ReuseSettingsWithoutPrompting)
				{
					return true;
				}
			}
			else if (!GetReuseSettingsWithoutPrompting(promptCollectionId))
			{
				return true;
			}

			// Reusing is allowed here, so the user is prompted only if some definition has no
			// saved value that is valid for it.
			return promptDefinitions.Any(p => !ValidPromptValueExists(promptValues, p));
		}

		#endregion
	}
}
