/*
 * Builds the ordered sequence of add-data steps that creates a new data connection from one of
 * three sources: an existing data source, a library entry, or a new adapter type. A private
 * constructor behind three static factories stores the choice in a NewConnectionSource. StartCore
 * lazily yields the steps of whichever branch matches the first non-null source field. Later steps
 * read earlier ones in Init(previousStep): the views and auto-load steps take the data source and
 * transient credentials from a preceding IDataSourceStep. Each step that produces a connection
 * calls back into CreateManagedDataConnection, which makes the name unique against the connections
 * already in the managed plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData {
    /// <summary>
    /// Instances come only from the static factories, so every flow has its own execution context
    /// and exactly one source description.
    /// </summary>
    sealed class NewConnectionAddDataFlow : ConnectionAddDataFlow {
        
        static readonly ILog Logger = LogManager.GetLogger(typeof(NewConnectionAddDataFlow));
        
        /// <summary>
        /// This context is shared with every step the flow creates, so services and logging resolve
        /// through the same provider.
        /// </summary>
        readonly DataAdapterExecutionContext executionContext;
        readonly NewConnectionSource source;
        
        NewConnectionAddDataFlow(DataAdapterExecutionContext executionContext, NewConnectionSource source) {
            this.executionContext = executionContext;
            this.source = source;
        }

        /// <summary>
        /// Because this is an iterator, the services are resolved, and the missing-source exception
        /// is thrown, only when enumeration starts, not when StartCore is called. A DataSource
        /// takes precedence over a LibraryEntry, which takes precedence over a TypeId. A source
        /// with none of them set, for example a TypeId factory called with null, throws
        /// InvalidOperationException.
        /// </summary>
        protected override IEnumerable<AddDataStep> StartCore() {
            var registry = this.executionContext.RequireService<GlobalDataAdapterRegistry>();
            var client = this.executionContext.RequireService<DataAccessClient>();

            if (this.source.DataSource != null) {
                foreach (var s in this.AddDataFromDataSource(this.source.DataSource, registry, this.source.AutoAddViews, this.source.TransientCredentials))
                    yield return s;
            } else if (this.source.LibraryEntry != null) {
                foreach (var s in this.AddDataFromLibraryEntry(this.source.LibraryEntry, client, registry))
                    yield return s;
            } else if (this.source.TypeId != null) {
                foreach (var s in this.AddDataFromNewDataSource(this.source.TypeId, client))
                    yield return s;
            } else {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Only flows started from a library entry record an MRU entry; flows from a data source or
        /// a new adapter type leave the list unchanged.
        /// </summary>
        protected override void AddMruEntries(MRUListService mruListService) {
            if (this.source.LibraryEntry != null)
                mruListService.AddLibraryEntry(this.source.LibraryEntry);
        }

        public static NewConnectionAddDataFlow FromNewDataSource(IServiceProvider serviceProvider, DataAdapterTypeIdentifier typeId, DataAdapterAliasName aliasName) {
            var context = new DataAdapterExecutionContext(serviceProvider);
            return new NewConnectionAddDataFlow(context, new NewConnectionSource(typeId, aliasName));
        }

        /// <summary>
        /// A null autoAddViews is accepted here because NewConnectionSource turns it into an empty
        /// array.
        /// </summary>
        public static NewConnectionAddDataFlow FromExistingDataSource(IServiceProvider serviceProvider, DataAccessDataSource dataSource, IReadOnlyList<string> autoAddViews, AdapterCredentials transientCredentials) {
            var context = new DataAdapterExecutionContext(serviceProvider);
            return new NewConnectionAddDataFlow(context, new NewConnectionSource(dataSource, autoAddViews, transientCredentials));
        }

        public static NewConnectionAddDataFlow FromLibraryEntry(IServiceProvider serviceProvider, LibraryEntry libraryEntry) {
            var context = new DataAdapterExecutionContext(serviceProvider);
            return new NewConnectionAddDataFlow(context, new NewConnectionSource(libraryEntry));
        }

        /// <summary>
        /// The availability check runs when enumeration first reaches this branch, so an
        /// unavailable adapter throws ImportException before any step is yielded. The suggested
        /// name prefers the library item's title in the localized format. Without one, it uses the
        /// link's alias display name and falls back to its plain display name when that is null.
        /// </summary>
        IEnumerable<AddDataStep> AddDataFromDataSource(DataAccessDataSource dataSource, GlobalDataAdapterRegistry globalAdapterRegistry, IReadOnlyList<string> autoAddViews, AdapterCredentials transientCredentials) {
            AssertAvailable(dataSource.DataSourceLink);

            string suggestedConnectionName;
            if (dataSource.LibraryItem != null)
                suggestedConnectionName = Localization.Format(Resources.DataSource_NewConnectionSuggestedNameFormat, dataSource.LibraryItem.Title);
            else
                suggestedConnectionName = dataSource.DataSourceLink.GetDisplayAliasName(globalAdapterRegistry) ?? dataSource.DataSourceLink.GetDisplayName(globalAdapterRegistry);

            ViewsInConnectionStep viewsInConnectionsStep;
            // When a prompt is needed, the credentials step comes first and the views step gets no
            // data source. Its model is then built in Init from the credentials step's data source
            // and entered credentials. Otherwise the model is built immediately with the caller's
            // transient credentials.
            if (dataSource.DataSourceLink.NeedsToPromptForCredentials(this.executionContext, transientCredentials).NeedsToPrompt) {
                yield return new DataSourceCredentialsStep(this.executionContext, dataSource, suggestedConnectionName);
                viewsInConnectionsStep = new ViewsInConnectionStep(this, this.executionContext, suggestedConnectionName, null, this.Info.DataDestination, null);
            } else {
                viewsInConnectionsStep = new ViewsInConnectionStep(this, this.executionContext, suggestedConnectionName, dataSource, this.Info.DataDestination, transientCredentials);
            }

            // A non-empty auto-add list replaces the interactive view selection with automatic
            // loading of the named tables. The auto step still picks up credentials in Init if a
            // credentials step came before it.
            if (autoAddViews.Any()) {
                yield return new AutoLoadedDataConnectionStep(this, this.executionContext, suggestedConnectionName, dataSource, autoAddViews, transientCredentials);
            } else {
                yield return viewsInConnectionsStep;
            }
            // The configuration step is always last in this branch and receives null, not a ready
            // connection.
            yield return new DataConnectionConfigurationStep(this, this.Info.DataDestination, null);
        }

        /// <summary>
        /// The license check runs before the library manager is resolved or the entry is opened.
        /// </summary>
        IEnumerable<AddDataStep> AddDataFromLibraryEntry(LibraryEntry entry, DataAccessClient client, GlobalDataAdapterRegistry globalAdapterRegistry) {
            this.ValidateHasLicenses(LicensedFeatures.OpenLibraryDataConnection);

            var libraryService = this.executionContext.RequireService<InternalLibraryManager>();
            switch (entry.ItemType.Type) {
                // A plain data entry is opened as a link and wrapped with the entry's description
                // and library item, then handed to the data-source path. It gets no auto-add views
                // and no transient credentials. Because LibraryItem is set, the suggested name is
                // the formatted library title.
                case InternalLibraryItemType.KnownType.Data: {
                    var dataSourceLink = DataAccessDataSourceLink.OpenFromLibrary(libraryService, entry, globalAdapterRegistry, client);
                    var dataSource = new DataAccessDataSource(entry.Description, new DataAccessLibraryItem(entry), dataSourceLink);
                    foreach (var step in this.AddDataFromDataSource(dataSource, globalAdapterRegistry, Array.Empty<string>(), null))
                        yield return step;
                }
                    break;
                // A managed connection entry is opened with its data source synchronized, named
                // after the entry's display name, and checked for adapter availability before any
                // step is yielded.
                case InternalLibraryItemType.KnownType.ManagedDataConnection: {
                    var notificationService = this.executionContext.RequireService<NotificationService>();
                    var name = entry.DisplayName;
                    var dataConnectionLink = ManagedDataConnection.OpenFromLibraryAndSynchDataSource(notificationService, libraryService, entry, globalAdapterRegistry, client, name);
                    AssertAvailable(dataConnectionLink.DataSource.DataSourceLink);

                    // Each enumeration creates a new Guid. ValidateAnyViewSupported then checks
                    // the connection's virtual join views against the extended schema built from
                    // its modelling.
                    var dataConnection = new DataConnection(Guid.NewGuid(), name, entry.Description, new DataAccessLibraryItem(entry), dataConnectionLink);
                    ValidateAnyViewSupported(dataConnectionLink.Modelling.VirtualJoinViews, dataConnectionLink.Modelling.BuildExtendedSchema());

                    // Without a credentials prompt, the managed connection is built now with a
                    // unique name and handed straight to configuration. With a prompt, the
                    // credentials step builds it later from the entered credentials, and
                    // configuration gets null.
                    if (!dataConnectionLink.DataSource.DataSourceLink.NeedsToPromptForCredentials(this.executionContext, null).NeedsToPrompt) {
                        var newDataConnection = this.CreateManagedDataConnection(dataConnection, null);
                        yield return new DataConnectionConfigurationStep(this, this.Info.DataDestination, newDataConnection);
                    } else {
                        yield return new DataConnectionCredentialsStep(this, this.executionContext, dataConnection);
                        yield return new DataConnectionConfigurationStep(this, this.Info.DataDestination, null);
                    }
                }
                    break;
                // Library item types other than Data and ManagedDataConnection are rejected when
                // enumeration reaches this branch.
                default:
                    throw ExceptionHelper.InvalidOperation("Unsupported library entry type.");
            }
        }

        /// <summary>
        /// Each branch yields one step that creates the adapter's data source, followed by the
        /// views and configuration steps. The server-side branch drives a web UI handler, and the
        /// local branch drives a factory view model.
        /// </summary>
        IEnumerable<AddDataStep> AddDataFromNewDataSource(DataAdapterTypeIdentifier typeId, DataAccessClient client) {
            var alias = this.source.AliasName;

            string aliasDisplayName = null;
            string factoryDisplayName;
            string title;
            if (client.UseServerSide) {
                // Single throws when no licensed adapter, or more than one, has this type name, so
                // the type must be licensed on the server.
                var factory = client.LicensedAdapters.Single(a => a.TypeId == typeId.Name);
                if (alias != null)
                    aliasDisplayName = factory.Aliases.FirstOrDefault(a => a.Name == alias)?.DisplayName;

                factoryDisplayName = factory.DisplayName;
                title = Localization.Format(Resources.LoadDataTitle, factoryDisplayName);
                var handler = client.CreateAdapterWebUIHandler(this.executionContext, typeId, alias);
                var viewModel = new WebUIHandlerViewModel(typeId, alias, title, handler);
                yield return new ProxyCreateDataAdapterStep(this.executionContext, viewModel);
            } else {
                var registry = this.executionContext.RequireService<LicensedDataAdapterRegistry>();
                var factory = registry.GetFactory(typeId);
                if (alias != null)
                    aliasDisplayName = factory.AdapterAliases.FirstOrDefault(a => a.Name == alias)?.DisplayName;

                var model = factory.CreateViewModel(this.executionContext, new CredentialsViewModel(), alias);
                factoryDisplayName = factory.DisplayName;
                title = Localization.Format(Resources.LoadDataTitle, factoryDisplayName);
                var viewModel = new ConnectionDataSourceModelWrapper(model, typeId, alias, title, this.executionContext);
                yield return new CreateDataAdapterStep(viewModel);
            }

            // For example, an alias displayed as "Sales DB" gives that name; with no alias, the
            // factory's display name is used instead.
            var suggestedConnectionName = aliasDisplayName ?? factoryDisplayName;
            // The views step gets no data source here. Its Init reads both the data source and the
            // credentials from the create step just before it, and both create steps implement
            // IDataSourceStep.
            yield return new ViewsInConnectionStep(this, this.executionContext, suggestedConnectionName, null, this.Info.DataDestination, null);
            yield return new DataConnectionConfigurationStep(this, this.Info.DataDestination, null);
        }

        /// <summary>
        /// A null error means the adapter is available. Otherwise the user message is the short
        /// display message, plus the reason after a blank line when the reason is not blank. It is
        /// attached to an ImportException whose own message names the adapter type.
        /// </summary>
        static void AssertAvailable(DataAccessDataSourceLink dataSourceLink) {
            var error = dataSourceLink.CheckIfAdapterIsAvailable();

            if (error != null) {
                var msg = error.GetShortDisplayMessage();
                if (!string.IsNullOrWhiteSpace(error.ErrorReason))
                    msg += Environment.NewLine + Environment.NewLine + error.ErrorReason;
                throw ExceptionHelper.SetUserMessage(new ImportException($"Data adapter '{dataSourceLink.TypeId}' is not available."), msg, true);
            }
        }

        /// <summary>
        /// The connection's name is replaced with one that does not collide with any connection
        /// already in the managed access plan. Each call creates a new Guid and a new link wrapper,
        /// so two calls give two distinct connections.
        /// </summary>
        ManagedDataConnection CreateManagedDataConnection(DataConnection dataConnection, AdapterCredentials credentials) {
            var name = dataConnection.Name;

            var nameGen = new UniqueNameGenerator(this.DataManager.ManagedDataAccessPlan.DataConnections.Select(dc => dc.Name));
            name = nameGen.CreateUniqueName(name);

            var dcLink = new ManagedDataConnectionLink(dataConnection.DataConnectionLink);
            return new ManagedDataConnection(Guid.NewGuid(), name, dataConnection.Description, dataConnection.LibraryItem, dcLink, credentials);
        }
        
        /// <summary>
        /// This is implemented by steps that end with a data source. ViewsInConnectionStep and
        /// AutoLoadedDataConnectionStep read it from their previous step in Init.
        /// </summary>
        interface IDataSourceStep {
            AdapterCredentials GetTransientCredentials();
            DataAccessDataSource GetDataSource();
        }

        /// <summary>
        /// Each constructor sets exactly one of TypeId, LibraryEntry or DataSource, which StartCore
        /// uses to choose the branch. AutoAddViews is never null, so callers can call Any() on it
        /// without a null check.
        /// </summary>
        class NewConnectionSource {
          
            public NewConnectionSource(DataAdapterTypeIdentifier typeId, DataAdapterAliasName aliasName) {
                this.TypeId = typeId;
                this.AliasName = aliasName;
                this.AutoAddViews = Array.Empty<string>();
            }

            public NewConnectionSource(LibraryEntry entry) {
                this.LibraryEntry = entry;
                this.AutoAddViews = Array.Empty<string>();
            }

            public NewConnectionSource(DataAccessDataSource dataSource, IReadOnlyList<string> autoAddViews, AdapterCredentials transientCredentials) {
                this.DataSource = dataSource;
                this.AutoAddViews = autoAddViews ?? Array.Empty<string>();
                this.TransientCredentials = transientCredentials;
            }

            public DataAdapterTypeIdentifier TypeId { get; }

            public DataAdapterAliasName AliasName { get; }

            public LibraryEntry LibraryEntry { get; }

            public DataAccessDataSource DataSource { get; }

            public AdapterCredentials TransientCredentials { get; }

            public IReadOnlyList<string> AutoAddViews { get; }
        }

        /// <summary>
        /// This is the server-side creation step: its model holds the link and credentials produced
        /// by the web UI handler. Init does nothing because it is the first step of its branch.
        /// </summary>
        class ProxyCreateDataAdapterStep : ViewModelAddDataStep<WebUIHandlerViewModel>, IDataSourceStep {
            private readonly DataAdapterExecutionContext executionContext;

            public ProxyCreateDataAdapterStep(DataAdapterExecutionContext executionContext, WebUIHandlerViewModel model) {
                this.executionContext = executionContext;
                this.Model = model;
            }

            public override void Init(AddDataStep previousStep) {}

            public override void Complete() {
                DataAccessLogging.LogCreateDataSource(this.executionContext, this.Model.DataSourceLink);
            }
            
            /// <summary>
            /// It returns null when the UI produced no credentials; otherwise the credentials are
            /// passed through the link's prompt-result handling before being returned.
            /// </summary>
            public AdapterCredentials GetTransientCredentials() {
                var credentials = this.Model.TransientCredentials;
                return credentials != null ? this.Model.DataSourceLink.HandleCredentialsPromptResult(this.executionContext, credentials) : null;
            }

            /// <summary>
            /// The data source has an empty description and no library item, because it did not
            /// come from the library.
            /// </summary>
            public DataAccessDataSource GetDataSource() {
                var link = this.Model.DataSourceLink;
                return new DataAccessDataSource(string.Empty, null, link);
            }
        }

        /// <summary>
        /// This is the local creation step. Every link is rebuilt from the adapter view model's
        /// current state, so the latest user input is always the one used.
        /// </summary>
        class CreateDataAdapterStep : ViewModelAddDataStep<ConnectionDataSourceModelWrapper>, IDataSourceStep {
            public CreateDataAdapterStep(ConnectionDataSourceModelWrapper viewModel) {
                this.Model = viewModel;
            }

            public override void Init(AddDataStep previousStep) {}

            /// <summary>
            /// Complete builds a link only to log the creation of the data source.
            /// </summary>
            public override void Complete() {
                var link = this.CreateDataSourceLink();
                DataAccessLogging.LogCreateDataSource(this.Model.ExecutionContext, link);
            }

            /// <summary>
            /// It builds the adapter data source to find the authentication method implied by
            /// UseDatabaseCredentials, then fetches matching credentials from the settings. If
            /// credentials exist, they go through the prompt-result handling of a freshly built
            /// link.
            /// </summary>
            public AdapterCredentials GetTransientCredentials() {
                var ds = this.Model.AdapterModel.Build();
                var credentialSettings = this.Model.AdapterModel.CredentialSettings;
                var credentials = this.Model.AdapterModel.CredentialSettings.GetCredentials(ds.CompatibilityGetAuthenticationMethod(credentialSettings.UseDatabaseCredentials));
                return credentials != null ? this.CreateDataSourceLink().HandleCredentialsPromptResult(this.Model.ExecutionContext, credentials) : null;
            }
            
            public DataAccessDataSource GetDataSource() {
                var link = this.CreateDataSourceLink();
                return new DataAccessDataSource(string.Empty, null, link);
            }

            /// <summary>
            /// The credential settings in the link hold only the authentication method; the actual
            /// credentials are returned separately by GetTransientCredentials.
            /// </summary>
            DataAccessDataSourceLink CreateDataSourceLink() {
                var ds = this.Model.AdapterModel.Build();
                var credSetings = this.Model.AdapterModel.CredentialSettings;
                var credentialsSettings = DataAdapterCredentialsSettings.Create(ds.CompatibilityGetAuthenticationMethod(credSetings.UseDatabaseCredentials));
                return new DataAccessDataSourceLink(ds, this.Model.TypeId, credentialsSettings, this.Model.AliasName);
            }
        }

        /// <summary>
        /// This step prompts for credentials of an existing data source. GetTransientCredentials
        /// comes from CredentialsStep, and GetDataSource returns the original data source
        /// unchanged.
        /// </summary>
        class DataSourceCredentialsStep : CredentialsStep, IDataSourceStep {
            readonly DataAccessDataSource dataSource;
            
            public DataSourceCredentialsStep(DataAdapterExecutionContext executionContext, DataAccessDataSource dataSource, string name)
                : base(executionContext, dataSource.DataSourceLink, name) {
                this.dataSource = dataSource;
            }
            
            public DataAccessDataSource GetDataSource() {
                return this.dataSource;
            }
        }

        /// <summary>
        /// This step prompts for credentials of a library-backed managed connection. The
        /// unique-named managed connection is built only when requested, using the credentials that
        /// were entered.
        /// </summary>
        class DataConnectionCredentialsStep : CredentialsStep, IDataConnectionStep {
            readonly NewConnectionAddDataFlow flow;
            readonly DataConnection dataConnection;
            
            public DataConnectionCredentialsStep(NewConnectionAddDataFlow flow, DataAdapterExecutionContext executionContext, DataConnection dataConnection)
                : base(executionContext, dataConnection.DataConnectionLink.DataSource.DataSourceLink, dataConnection.Name) {
                this.flow = flow;
                this.dataConnection = dataConnection;
            }
            
            public ManagedDataConnection GetDataConnection() {
                return this.flow.CreateManagedDataConnection(this.dataConnection, this.GetTransientCredentials());
            }
        }

        /// <summary>
        /// This step lets the user choose views for the new connection. Its model exists from
        /// construction when a data source was known; otherwise Init creates it from the previous
        /// step.
        /// </summary>
        class ViewsInConnectionStep : ViewModelAddDataStep<VirtualJoinViewsModel>, IDataConnectionStep {
            readonly NewConnectionAddDataFlow flow;
            readonly DataAdapterExecutionContext executionContext;
            readonly string connectionName;
            readonly DataDestination destination;

            public ViewsInConnectionStep(NewConnectionAddDataFlow flow, DataAdapterExecutionContext executionContext, string connectionName, DataAccessDataSource dataSource, DataDestination destination, AdapterCredentials transientCredentials) {
                this.flow = flow;
                this.executionContext = executionContext;
                this.connectionName = connectionName;
                this.destination = destination;

                // A null data source leaves Model null until Init runs, and GetDataConnection
                // needs Model to be set.
                if (dataSource != null)
                    this.Model = this.CreateModel(dataSource, transientCredentials);
            }
            
            /// <summary>
            /// With no previous step, the model built in the constructor is kept. Any other
            /// previous step must implement IDataSourceStep, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public override void Init(AddDataStep previousStep) {
                if (previousStep == null)
                    return;

                var step = (IDataSourceStep)previousStep;
                var dataSource = step.GetDataSource();
                var transientCredentials = step.GetTransientCredentials();

                // An existing model is updated in place rather than rebuilt. Its credentials are
                // assigned before the link is replaced, so the new link is paired with the new
                // credentials.
                if (this.Model == null) {
                    this.Model = this.CreateModel(dataSource, transientCredentials);
                } else {
                    this.Model.TransientCredentials = transientCredentials;
                    this.Model.ReplaceDataSourceLink(dataSource.DataSourceLink);
                }
            }

            VirtualJoinViewsModel CreateModel(DataAccessDataSource dataSource, AdapterCredentials transientCredentials) {
                return VirtualJoinViewsModel.Create(this.executionContext, dataSource, null, null, transientCredentials, null, null, this.destination);
            }

            /// <summary>
            /// The connection is built under the suggested name and carries the model's
            /// credentials. CreateManagedDataConnection may still change the name to keep it
            /// unique.
            /// </summary>
            public ManagedDataConnection GetDataConnection() {
                return this.flow.CreateManagedDataConnection(this.Model.CreateDataConnection(this.connectionName), this.Model.TransientCredentials);
            }
        }

        /// <summary>
        /// This step adds the named tables as views without prompting. The schema work happens when
        /// the models are enumerated, not at construction.
        /// </summary>
        class AutoLoadedDataConnectionStep : AddDataStep, IDataConnectionStep {
            readonly NewConnectionAddDataFlow flow;
            readonly string suggestedName;
            readonly IReadOnlyList<string> autoAddViewNames;
            readonly VirtualJoinViewsModel model;
           
            public AutoLoadedDataConnectionStep(NewConnectionAddDataFlow flow, DataAdapterExecutionContext executionContext, string suggestedName, DataAccessDataSource dataSource, IReadOnlyList<string> autoAddViewNames, AdapterCredentials transientCredentials) {
                this.flow = flow;
                this.suggestedName = suggestedName;
                this.autoAddViewNames = autoAddViewNames;
                
                // The modelling builder is seeded with the adapter type id, and the destination is
                // fixed to AddData whatever destination the flow has.
                this.model = VirtualJoinViewsModel.Create(executionContext, dataSource, new DataConnectionModellingBuilder(dataSource.DataSourceLink.TypeId), transientCredentials, null, null, DataDestination.AddData);
            }
            
            public ManagedDataConnection GetDataConnection() {
                var dataConnection = this.model.CreateDataConnection(this.suggestedName);
                return this.flow.CreateManagedDataConnection(dataConnection, this.model.TransientCredentials);
            }

            /// <summary>
            /// The loading runs as soon as enumeration begins, and the step yields no prompts. The
            /// adapter's capability decides whether tables load iteratively or through the legacy
            /// full-schema path.
            /// </summary>
            public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context) {
                var dsl = this.model.DataSource.DataSourceLink;

                if (dsl.DataAdapter.Capabilities.SupportsIterativeSchemaLoading) {
                    this.AutoAddIterative(dsl);
                } else {
                    this.AutoAddLegacy(dsl);
                }

                // A partial match is accepted: for ["Orders", "Missing"], only Orders gets a view.
                // If neither matches, the exception reads "Could not find table(s): 'Orders',
                // 'Missing'."
                if (this.model.ModellingBuilder.VirtualJoinViewBuilders.Count == 0) {
                    var names = string.Join(", ", this.autoAddViewNames.Select(v => "'" + v + "'"));
                    Logger.DebugFormat("Could not find any of the views to add automatically: {0}.", names);
                    throw new ImportException("Could not find table(s): " + names + ".");
                }

                yield break;
            }

            /// <summary>
            /// Only credentials are taken from a preceding data-source step. Without one, the
            /// credentials passed to the constructor remain.
            /// </summary>
            public override void Init(AddDataStep previousStep) {
                if (previousStep is IDataSourceStep step) {
                    this.model.TransientCredentials = step.GetTransientCredentials();
                }
            }

            /// <summary>
            /// Table identifiers are indexed by name, and ToDictionary throws if two tables share a
            /// name. Unmatched names are logged and skipped. Schemas are fetched only for the
            /// matched tables, the adapter schema info is computed from the merged schema, and one
            /// view builder is added per returned schema.
            /// </summary>
            void AutoAddIterative(DataAccessDataSourceLink link) {
                var byName = link.GetTables(this.model.ExecutionContext, this.model.TransientCredentials).AssertSuccessful().ToDictionary(t => t.Name);

                var selectedTables = new List<TableIdentifier>();
                foreach (var viewName in this.autoAddViewNames) {
                    if (byName.TryGetValue(viewName, out var tableId)) {
                        selectedTables.Add(tableId);
                    } else {
                        Logger.DebugFormat("There was no table identifier with the name '{0}'.", viewName);
                    }
                }

                var tableSchemas = link.GetTableSchemas(this.model.ExecutionContext, this.model.TransientCredentials, null, selectedTables).AssertSuccessful();
                this.model.MergeIntoSchema(tableSchemas);
                this.model.ModellingBuilder.AdapterDataSchema.AdapterSchemaInfo = link.GetAdapterSchemaInfo(this.model.ExecutionContext, this.model.TransientCredentials, null, this.model.DataSchema.AsImmutable()).AssertSuccessful();

                foreach (var tableSchema in tableSchemas) {
                    var viewBuilder = new VirtualJoinViewBuilder(tableSchema.Name, tableSchema.TableDisplayName, null);
                    this.model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);
                }
            }

            /// <summary>
            /// Every table is listed, its schema is loaded, and all tables are recorded as the
            /// selection. Only tables whose names match the auto-add list get view builders.
            /// </summary>
            void AutoAddLegacy(DataAccessDataSourceLink link) {
                var tables = link.ListTables(this.model.ExecutionContext, this.model.TransientCredentials).AssertSuccessful();
                var data = link.GetSchema(this.model.ExecutionContext, this.model.TransientCredentials, tables).AssertSuccessful();
                this.model.ModellingBuilder.TableSelection = tables;

                this.model.MergeIntoSchema(data.DataSchema.Tables);
                this.model.MergeIntoSchema(data.DataSchema.Relations);
                this.model.ModellingBuilder.AdapterDataSchema.AdapterSchemaInfo = data.AdapterSchemaInfo;

                // The index is built over the merged model schema, so it also includes tables
                // already in the model; a duplicate name makes ToDictionary throw.
                var dt = this.model.DataSchema.Tables.ToDictionary(t => t.Name);

                foreach (var viewName in this.autoAddViewNames) {
                    if (!dt.TryGetValue(viewName, out var tableSchema)) {
                        Logger.DebugFormat("There was no table schema with the name '{0}'.", viewName);
                        continue;
                    }

                    var viewBuilder = new VirtualJoinViewBuilder(tableSchema.Name, tableSchema.DisplayName, null);
                    this.model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);
                }
            }
        }
    }
}
