/*
 * Drives a web dialog for defining virtual join views over a data connection. The client script
 * calls InvokeModifyCore for actions and InvokeReadOnBackgroundThreadCore for data, and the view
 * answers with JsonBundle payloads or with scripts sent through Update. The table list is fetched
 * lazily, once, and kept until a data source edit ends with Ok; table schemas are fetched on
 * demand and cached in loadedTables under a lock. Builders posted by the client are collected, and
 * on Done or Preview UpdateModel rebuilds the model's view builders by matching them against the
 * original views.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Dialog view for editing the virtual join views of one connection; it is only meant for
    /// adapters accepted by IsSupported.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ViewsInConnectionWebView : ViewsInConnectionWebViewBase
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ViewsInConnectionWebView));

        /// <summary>
        /// Names the client must treat as used; filled from the original views only when a
        /// DataManager service is available.
        /// </summary>
        private readonly HashSet<string> takenNames;
        /// <summary>
        /// Maps a view Id to the sorted names of the tables it depends on; it is empty when no
        /// DataManager is available.
        /// </summary>
        private readonly IDictionary<Guid, SortedSet<string>> vjvToTableNames;
        private readonly List<VirtualJoinViewBuilder> builders;
        /// <summary>
        /// Schemas already fetched, keyed by table name; every read and write in this class happens
        /// under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, DataTableSchema> loadedTables = new Dictionary<string, DataTableSchema>();
        /// <summary>
        /// Open preview child, or null; it is set by ShowPreview and cleared when that preview
        /// closes or this view is disposed.
        /// </summary>
        private PreviewWebView previewWebView;
        /// <summary>
        /// Replaced by ResetSourceTables, so the adapter's table list is fetched on first access
        /// and that result, failed or not, is reused until the next reset.
        /// </summary>
        private Lazy<DataAdapterMethodResult<TableIdentifierKeyedCollection>> tables;

        /// <summary>
        /// Collection of table identifiers keyed by Name, so schema requests can look up the
        /// adapter's own identifier by name; adding two tables with the same name throws.
        /// </summary>
        private sealed class TableIdentifierKeyedCollection : System.Collections.ObjectModel.KeyedCollection<string, TableIdentifier>
        {
            protected override string GetKeyForItem(TableIdentifier item)
            {
                return item.Name;
            }
        }

        /// <summary>
        /// Without a DataManager, no dependency mapping or taken names are available, so the client
        /// gets empty lists for both.
        /// </summary>
        public ViewsInConnectionWebView(VirtualJoinViewsModel model)
            : base(model)
        {
            this.takenNames = new HashSet<string>();
            this.builders = new List<VirtualJoinViewBuilder>();
            var dataManager = model.ExecutionContext.GetService<DataManager>();
            if ((object)dataManager != null)
            {
                this.vjvToTableNames = VirtualJoinViewDependentTablesFinder.BuildMapping(dataManager);
                this.takenNames.AddRange(model.OriginalViews.Select(vjv => vjv.Name));
            }
            else
            {
                this.vjvToTableNames = new Dictionary<Guid, SortedSet<string>>();
            }

            // Only sets up the lazy table lookup; nothing is fetched until GetSettings, GetTables
            // or LoadTableSchemas reads it.
            ResetSourceTables();
        }

        /// <summary>
        /// A standalone dialog initializes with its own Id and isPrompt false, while
        /// InitializePrompt uses the given prompt view Id and isPrompt true.
        /// </summary>
        public override void Show()
        {
            Update(this.GetInitializationScript(this.Id, false));
        }

        public override void InitializePrompt(Guid promptViewId)
        {
            Update(this.GetInitializationScript(promptViewId, true));
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
        }

        /// <summary>
        /// Handles client actions that change state; an unknown method name throws an argument
        /// exception.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args)
        {
            switch (method)
            {
                case "Close":
                    OnClose(WebViewResult.None);
                    break;
                case "Cancel":
                    OnClose(WebViewResult.Cancel);
                    break;
                case "Preview":
                    // Preview builds a one-off builder from the posted JSON and does not add it to
                    // the builders list.
                    var previewBuilder = new VirtualJoinViewBuilder(JsonBundle.Deserialize(args));
                    ShowPreview(previewBuilder, this.CancellationToken);
                    break;
                case "EditDataSource":
                    EditDataSource();
                    break;
                // Builders build up across AddBuilder calls, and Done passes the whole list to
                // HandleOnDone.
                case "AddBuilder":
                    var builder = new VirtualJoinViewBuilder(JsonBundle.Deserialize(args));
                    builders.Add(builder);
                    break;
                case "Done":
                    // HandleOnDone runs before the flag is read, so confirmPrompt is sent whenever
                    // needsPromptConfirm is true, whether or not the model update led to an Ok
                    // close.
                    HandleOnDone(builders);
                    var json = JsonBundle.Deserialize(args);
                    var needsPromptConfirm = json.GetBool("needsPromptConfirm", false);
                    if (needsPromptConfirm) // OK clicked in prompt
                    {
                        Update("Elteno.Data.Access.ViewsInConnection.confirmPrompt();");
                    }
                    break;
                default:
                    throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
            }
        }

        private void ResetSourceTables()
        {
            // The lambda reads CancellationToken when the value is first requested, not when the
            // reset happens.
            this.tables = new Lazy<DataAdapterMethodResult<TableIdentifierKeyedCollection>>(() =>
            {
                var tablesLookup = Model.DataSource.DataSourceLink.GetTables(Model.ExecutionContext, Model.TransientCredentials, this.CancellationToken);
                // A failed lookup is wrapped as a failed result instead of throwing, so AddTables
                // can report its message and details to the client.
                if (!tablesLookup.Successful)
                {
                    return new DataAdapterMethodResult<TableIdentifierKeyedCollection>(tablesLookup.Error);
                }

                var tablesCollection = new TableIdentifierKeyedCollection();
                foreach (var tableIdentifier in tablesLookup.Content)
                {
                    tablesCollection.Add(tableIdentifier);
                }

                return new DataAdapterMethodResult<TableIdentifierKeyedCollection>(tablesCollection);
            });
        }

        /// <summary>
        /// Handles client data requests; each branch returns a JsonBundle as the read result, and
        /// an unknown method throws.
        /// </summary>
        protected override Dxp.Application.WebView.IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            switch (method)
            {
                // Views are only added when the table list loaded, so a failed or canceled lookup
                // returns just the table status fields.
                case "GetSettings":
                    {
                        try
                        {
                            var json = new JsonBundle();
                            if (this.AddTables(json))
                            {
                                this.AddViews(json);
                            }

                            return json.AsReadResult();
                        }
                        catch (DataAdapterException ex)
                        {
                            // Uses the same keys as a failed AddTables result, so the client can
                            // read both failure paths the same way.
                            return new JsonBundle
                            {
                                ["Successful"] = false,
                                ["Canceled"] = false,
                                ["Tables"] = new List<JsonBundle>(),
                                ["Message"] = ex.Error.GetShortDisplayMessage(),
                                ["Details"] = ex.Error.GetErrorDetails()
                            }.AsReadResult();
                        }
                    }
                // The return value of AddTables is ignored here because the bundle already carries
                // the Successful and Canceled flags.
                case "GetTables":
                    {
                        var json = new JsonBundle();
                        AddTables(json);
                        return json.AsReadResult();
                    }

                case "LoadTableSchemas":
                    {
                        var parameters = JsonBundle.Deserialize(args);
                        // Each posted identifier is swapped for the cached adapter identifier with
                        // the same name; a name not in the table list throws a
                        // KeyNotFoundException.
                        var requestedTableIdentifiers = parameters.GetBundles("Tables")
                            .Select(json => new TableIdentifier(json))
                            .Select(ti => this.tables.Value.Content[ti.Name])
                            .ToList();
                        return this.HandleLoadTablesSchemas(requestedTableIdentifiers).AsReadResult();
                    }
                    
                default:
                    throw ExceptionHelper.Argument("Unknown action: '{0}'.", method);
            }
        }

        /// <summary>
        /// Once cancellation is requested, closing does nothing, so neither the preview nor the
        /// base close runs.
        /// </summary>
        protected override void OnClose(WebViewResult result)
        {
            if (this.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The preview child is closed before the base close runs.
            if (this.previewWebView != null)
            {
                this.previewWebView.Close();
            }

            base.OnClose(result);
        }

        /// <summary>
        /// Disposes a preview that is still open; a preview that already closed has cleared the
        /// field in its Closed handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.previewWebView != null)
            {
                this.previewWebView.Dispose();
                this.previewWebView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only views without relation paths can be edited here; for the rest, ToJsonBundle reports
        /// them as unsupported and UpdateModel keeps the original definition.
        /// </summary>
        internal static bool SupportsEditView(VirtualJoinView view)
        {
            return !view.RelationPaths.Any();
        }

        /// <summary>
        /// An adapter qualifies only if it supports none of custom queries, custom relations or
        /// native relations.
        /// </summary>
        internal static bool IsSupported(DataAdapterCapabilities capabilities)
        {
            return !capabilities.SupportsCustomQueries && !capabilities.SupportsCustomRelations && !capabilities.SupportsNativeRelations;
        }

        /// <summary>
        /// Builds the client call that opens the dialog, passing its settings as one JSON argument.
        /// </summary>
        private string GetInitializationScript(Guid viewId, bool isPrompt)
        {
            var adapterService = this.RequireService<GlobalDataAdapterRegistry>();
            var canEditDataSource = this.Model.DataSource.DataSourceLink.SupportsWebUIs(adapterService);
            // The edit button needs all three conditions: the destination is a new page, the data
            // source is not a library item, and the link supports web UIs.
            var showEditDataSourceButton = this.Model.Destination == DataDestination.AddNewPage && this.Model.DataSource.LibraryItem == null && canEditDataSource;

            var unlockEditInfo = string.Empty;
            if (this.Model.SelectedView.HasValue)
            {
                // Single throws if the selected Id matches no original view, or matches more than
                // one.
                var name = this.Model.OriginalViews.Single(vjv => vjv.Id == this.Model.SelectedView.Value).Name;
                unlockEditInfo = Localization.Format(WebControlResources.ViewsInConnection_UnlockEditAllInfo, name);
            }

            var json = new JsonBundle();
            json["viewId"] = viewId;
            json["title"] = this.Title;
            json["existingNames"] = this.takenNames;
            json["selectedView"] = this.Model.SelectedView;
            json["dataDestination"] = this.Model.Destination;
            json["isPromptControl"] = isPrompt;
            json["canEditDataSource"] = showEditDataSourceButton;
            json["unlockEditInfo"] = unlockEditInfo;
            return Localization.FormatInvariant("Elteno.Data.Access.ViewsInConnection.show({0});", json.ToJson());
        }

        /// <summary>
        /// Converts a table schema into the client's form, attaching a PromptDefinition only to
        /// columns that have one in the model.
        /// </summary>
        private JsonBundle ToJsonBundle(DataTableSchema tableSchema)
        {
            var json = new JsonBundle();
            json["Name"] = tableSchema.Name;
            json["DisplayName"] = tableSchema.DisplayName;
            json["DisplayGroup"] = tableSchema.Group;

            var columns = new List<JsonBundle>(tableSchema.Columns.Count);
            foreach (var col in tableSchema.Columns)
            {
                var jsonCol = new JsonBundle();
                jsonCol["Name"] = col.Name;
                jsonCol["DisplayName"] = col.GetDisplayName();
                if (TryGetColumnPromptDefinition(tableSchema, col, out PromptDefinition promptDefinition))
                {
                    jsonCol["PromptDefinition"] = promptDefinition.ToJsonBundle();
                }

                columns.Add(jsonCol);
            }

            json["Columns"] = columns;
            return json;
        }

        /// <summary>
        /// Adds the dependent table names and a support flag to the view's own JSON; a view with no
        /// mapping entry gets an empty set.
        /// </summary>
        private JsonBundle ToJsonBundle(VirtualJoinView vjv)
        {
            var json = vjv.ToJsonBundle();
            if (!vjvToTableNames.TryGetValue(vjv.Id, out SortedSet<string> tableNames))
            {
                tableNames = new SortedSet<string>();
            }

            json["DependentTables"] = tableNames;
            if (SupportsEditView(vjv))
            {
                json["Supported"] = true;
            }
            else
            {
                json["Supported"] = false;
                json["NotSupportedReason"] = WebControlResources.UnsupportedViewReason;
            }

            return json;
        }

        /// <summary>
        /// Two-level lookup: first by table name, then by an internal key built from the table
        /// name, the column name and a fixed parameter kind string.
        /// </summary>
        private bool TryGetColumnPromptDefinition(DataTableSchema tableSchema, DataColumnSchema column, out PromptDefinition promptDefinition)
        {
            if (!this.Model.AvailablePromptDefinitions.ContainsKey(tableSchema.Name))
            {
                promptDefinition = null;
                return false;
            }

            var key = PromptDefinition.CreateInternalKey(tableSchema.Name, column.Name, "Elteno.WhereParameter");
            if (!this.Model.AvailablePromptDefinitions[tableSchema.Name].ContainsKey(key))
            {
                promptDefinition = null;
                return false;
            }

            promptDefinition = this.Model.AvailablePromptDefinitions[tableSchema.Name][key];
            return true;
        }

        #region Callbacks

        /// <summary>
        /// Runs the non-preview model update, so the data schema is trimmed, and then asks the
        /// adapter for schema info on the extended schema with no cancellation token.
        /// </summary>
        private void HandleOnDone(IEnumerable<VirtualJoinViewBuilder> builders)
        {
            this.UpdateModel(builders, false);
            var extendedDataStructure = this.Model.BuildExtendedSchema();
            var firstResult = this.Model.DataSource.DataSourceLink.GetAdapterSchemaInfo(
                new DataAdapterExecutionContext(this),
                this.Model.TransientCredentials,
                cancellationToken: null,
                extendedDataStructure);
            // On failure the method returns without closing, so the dialog stays open and the
            // model keeps the update already applied.
            if (!firstResult.Successful)
            {
                return;
            }

            // We have to send the schema info, since it's used to set the prompt configuration.
            this.Model.ModellingBuilder.AdapterDataSchema.AdapterSchemaInfo = firstResult.Content;
            OnClose(WebViewResult.Ok);
        }

        /// <summary>
        /// Returns schemas for every requested table but fetches only those not yet cached.
        /// Example: A is cached and A and B are requested, so toLoad is B, and after the fetch
        /// schemas holds both A and B.
        /// </summary>
        private JsonBundle HandleLoadTablesSchemas(IList<TableIdentifier> tableIdentifiers)
        {
            List<TableIdentifier> toLoad;
            lock (this.loadedTables)
            {
                // only load those we haven't loaded already
                toLoad = tableIdentifiers.Where(ti => this.loadedTables.All(t => ti.Name != t.Key)).ToList();
            }

            var schemaLookup = this.Model.DataSource.DataSourceLink.GetTableSchemas(this.Model.ExecutionContext, this.Model.TransientCredentials,
                this.CancellationToken, toLoad);
            var output = new JsonBundle();
            try
            {
                schemaLookup.AssertSuccessful();

                // If any fetched table has no columns, the whole request fails and none of the
                // fetched schemas are cached.
                if (schemaLookup.Content.Any(schema => schema.Columns.Count == 0))
                {
                    output["Successful"] = false;
                    output["Message"] = WebControlResources.ViewsInConnection_NoColumns;
                    return output;
                }

                List<DataTableSchema> schemas;
                lock (this.loadedTables)
                {
                    foreach (var tableSchema in schemaLookup.Content)
                    {
                        // we might have loaded this table schema now and earlier
                        this.loadedTables[tableSchema.Name] = tableSchema;
                    }

                    // Order follows the dictionary's enumeration, not the order of the request.
                    schemas = this.loadedTables.Where(t => tableIdentifiers.Any(ti => t.Key == ti.Name)).Select(t => t.Value).ToList();
                }

                // when updating the client side with the table schema,
                // we also need the existing settings, so update the model as well
                this.LoadPromptDefinitionToModel(schemas);
                
                var output1 = schemas.Select(ToJsonBundle).ToList();
                
                output["Successful"] = true;
                output["TableSchemas"] = output1;
            }
            catch (DataAdapterException ex)
            {
                // The log lists only the tables that were being fetched, not the ones already
                // cached.
                if (Logger.IsErrorEnabled)
                {
                    string toLoadString = String.Join(", ", toLoad.Select(t => t.QualifiedDisplayName));
                    Logger.Error(Localization.FormatInvariant("An adapter exception occurred when loading schema for '{0}'.", toLoadString), ex);
                }

                output["Successful"] = false;
                output["Message"] = ex.Error.GetShortDisplayMessage();
                output["Details"] = ex.Error.GetErrorDetails();
            }

            return output;
        }
        #endregion

        /// <summary>
        /// Fills the table status fields and returns true only when the table list loaded; Canceled
        /// is true only when cancellation was already requested.
        /// </summary>
        private bool AddTables(JsonBundle bundle)
        {
            bundle["Canceled"] = false;

            // @note, we expect CancellationToken to be signaled at later points as well, to enable the procedure to exit.
            if (this.CancellationToken.IsCancellationRequested)
            {
                bundle["Canceled"] = true;
                return false;
            }

            // The first access runs the lazy GetTables call on this thread; later accesses reuse
            // its result.
            var tableList = this.tables.Value;
            if (tableList.Successful)
            {
                bundle["Successful"] = true;
                // Tables are sent without their attributes.
                bundle["Tables"] = tableList.Content.Select(t => t.ToJsonBundleWithoutAttributes()).ToList();
                bundle["Message"] = string.Empty;
                bundle["Details"] = string.Empty;

                return true;
            }
            else
            {
                bundle["Successful"] = false;
                bundle["Tables"] = new List<JsonBundle>();
                bundle["Message"] = tableList.Error.GetShortDisplayMessage();
                bundle["Details"] = tableList.Error.GetErrorDetails();

                tableList.Error.Log(Logger, "An adapter error occurred when loading available tables.");

                return false;
            }
        }

        /// <summary>
        /// Both keys are always set, as empty lists when the connection has no original views.
        /// </summary>
        private void AddViews(JsonBundle bundle)
        {
            bundle["Builders"] = new List<JsonBundle>();
            bundle["TableSchemas"] = new List<JsonBundle>();
            if (this.Model.OriginalViews.Any())
            {
                // The extended schema provides the schemas of the tables the original views use;
                // their prompt definitions are loaded into the model before the tables are
                // converted.
                var schema = this.Model.BuildExtendedSchema();
                bundle["Builders"] = this.Model.OriginalViews.Select(this.ToJsonBundle).ToList();

                // This is only used for prompts. But, if it's not a prompt, we won't know that and will
                // have to do a second trip to the server.
                this.LoadPromptDefinitionToModel(schema.Tables);
                bundle["TableSchemas"] = schema.Tables.Select(this.ToJsonBundle).ToList();
            }
        }

        /// <summary>
        /// Copies the immutable schemas into one mutable schema and converts it back, so that
        /// prompt definitions can be derived for these tables alone; the predicate accepts every
        /// candidate.
        /// </summary>
        private void LoadPromptDefinitionToModel(IEnumerable<DataTableSchema> dataTableSchemas)
        {
            var mutableDataSchema = new MutableDataSchema();
            foreach (var item in dataTableSchemas.Select(immutable => immutable.AsMutable()))
            {
                mutableDataSchema.Tables.Add(item);
            }

            this.Model.UpdatePromptDefinitions(this.Model.GetPromptDefinitionsFromSchema(mutableDataSchema.AsImmutable(), _ => true));
        }

        /// <summary>
        /// Does nothing once cancellation is requested; otherwise it opens a preview of one
        /// builder's view against the current model.
        /// </summary>
        private void ShowPreview(VirtualJoinViewBuilder builder, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            // Runs as a preview update, so the data schema is not trimmed, and the model ends up
            // holding just this one builder.
            this.UpdateModel(new[] { builder }, true);
            // Uses the builder that UpdateModel put into the modelling builder, which may be the
            // original view for an unsupported view, rather than the posted builder.
            var actualView = this.Model.ModellingBuilder.VirtualJoinViewBuilders.First(v => v.Id == builder.Id);
            var dataStructure = this.Model.BuildExtendedSchema();
            var tableSchema = actualView.Build().CreateSchema(dataStructure, true, true);
            var previewCalculator = this.Model.GetPreviewCalculator(tableSchema, false);
            var title = Localization.Format(WebControlResources.PreviewTableTitle, tableSchema.DisplayName);

            this.previewWebView = new PreviewWebView(this, title, previewCalculator);

            // Scripts from the preview are relayed to this view's client.
            this.previewWebView.Updated += (sender, args) => Update(args.Value);
            // The handler disposes and clears the preview, and unblocks the client's preview
            // button only when cancellation has not been requested.
            this.previewWebView.Closed += (sender, args) =>
                                              {
                                                  this.previewWebView.Dispose();
                                                  this.previewWebView = null;
                                                  if (!token.IsCancellationRequested)
                                                  {
                                                      // Unblock preview button if not closing the dialog
                                                      Update("Elteno.Data.Access.ViewsInConnection.unblock();");
                                                  }
            };
            this.previewWebView.Show();
        }

        /// <summary>
        /// Opens the data source editor as a child and applies its results when it closes.
        /// </summary>
        private void EditDataSource()
        {
            var webView = new ConnectorDataSourceWebView(this.Model, this.Title);
            AddChild(webView);
            webView.Close += (sender, args) =>
                                                 {
                                                     // Credentials and the link are copied back on every
                                                     // close, not just Ok; only an Ok close discards the
                                                     // cached table list so it is fetched again.
                                                     // loadedTables is not cleared.
                                                     this.Model.TransientCredentials = webView.TransientCredentials;
                                                     this.Model.ReplaceDataSourceLink(webView.DataSourceLink);
                                                     this.RemoveChild(webView);
                                                     webView.Dispose();
                                                     var ok = args.Value == WebViewResult.Ok;
                                                     if (ok)
                                                     {
                                                         ResetSourceTables();
                                                     }

                                                     // The client learns whether the edit ended with Ok
                                                     // through a serialized boolean.
                                                     var script = Localization.FormatInvariant("Elteno.Data.Access.ViewsInConnection.onDataSourceDone({0});", JsonSerializer.Serialize(ok));
                                                     this.Update(script);
                                                 };

            webView.Show();
        }

        /// <summary>
        /// Rebuilds the modelling builder's view builders from the posted builders, then merges the
        /// cached table schemas into the model.
        /// </summary>
        private void UpdateModel(IEnumerable<VirtualJoinViewBuilder> builders, bool isPreview)
        {
            var allUpdatedViews = new List<VirtualJoinView>(builders.Select(vjv => vjv.Build()));
            // Splits the views into pairs of originals and their updates, and newly added views;
            // views that were removed are discarded.
            VirtualJoinView.Match(this.Model.OriginalViews, allUpdatedViews,
                out var common, out _, out var added);
            var viewBuilders = this.Model.ModellingBuilder.VirtualJoinViewBuilders;
            // Originals without a matching update are not re-added, so they drop out of the model.
            viewBuilders.Clear();
            foreach (var originalView in this.Model.OriginalViews)
            {
                if (common.TryGetValue(originalView, out var updatedView))
                {
                    // An unsupported original keeps its own definition when the update has the
                    // same Id; in either case its column data type changes are reapplied.
                    if (!SupportsEditView(originalView) && originalView.Id == updatedView.Id)
                    {
                        // Unsupported view. Use original view rather than the edited view.
                        updatedView = originalView;
                    }

                    var builder = new VirtualJoinViewBuilder(updatedView);
                    ReapplyColumnDataTypeChanges(builder, originalView);
                    viewBuilders.Add(builder);
                }
            }

            // Only the Ids of newly added views go into the sync options.
            var addedToJoinIds = new HashSet<Guid>();
            foreach (var newView in added)
            {
                addedToJoinIds.Add(newView.Id);
                viewBuilders.Add(new VirtualJoinViewBuilder(newView));
            }

            var preferenceManager = this.GetService<PreferenceManager>();
            var autoCreateFilters = preferenceManager.GetPreference<ApplicationPreferences>().AutoCreateFilters;
            this.Model.SyncOptions = new DataConnectionSyncOptions(true, addedToJoinIds, autoCreateFilters, false);

            // All cached schemas are merged, including tables fetched but not used by any view;
            // trimming afterwards happens only when this is not a preview.
            lock (this.loadedTables)
            {
                this.Model.MergeIntoSchema(this.loadedTables.Values);
            }

            if (!isPreview)
            {
                this.Model.TrimDataSchema();
            }
        }

        /// <summary>
        /// Copies column data type changes from the old view onto the builder: base table changes
        /// use an empty relation path, and relation path changes use that path's relation names.
        /// </summary>
        private static void ReapplyColumnDataTypeChanges(VirtualJoinViewBuilder builder, VirtualJoinView oldView)
        {
            foreach (var change in oldView.ColumnDataTypeChanges)
            {
                builder.SetColumnDataType(Array.Empty<string>(), change.ColumnName, change.OriginalType, change.NewType);
            }

            foreach (var relationPath in oldView.RelationPaths)
            {
                foreach (var change in relationPath.ColumnDataTypeChanges)
                {
                    builder.SetColumnDataType(relationPath.RelationNames.ToList(), change.ColumnName, change.OriginalType, change.NewType);
                }
            }
        }
    }
}
