/*
 * Two pieces of UI plumbing for adding and editing data. The first is a web view that lists the
 * licensed data connectors and recommended library items, and turns script calls into add-data
 * flows or library opens. The second is an abstract helper for a data canvas that refreshes,
 * removes and edits producers on a table, then moves the canvas selection to the affected node or
 * group. Connector JSON built here is sent back by the script: "typeId" and "aliasName" return as
 * AddData arguments, and a library item's "args" returns as the OpenFromLibrary argument.
 */
using Elteno.Dxp.Framework.Services;
namespace Elteno.Dxp.Web {
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal sealed class DataAccessContentWebView : Elteno.Dxp.Application.WebView.NonDocumentWebView {
        /// <summary>
        /// Visible cap on recommended library items. The library search asks for one more than
        /// this, so the extra hit only signals that more results exist.
        /// </summary>
        private const int MaxRecommendedFromLibrary = 5;
        private readonly Elteno.Dxp.Data.Access.AddData.AddDataEngine addDataEngine;
        private readonly Elteno.Dxp.Data.Access.DataAccessClient dataAccessClient;
        private readonly Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager;
        /// <summary>
        /// Handles OpenFromLibrary requests, so opening a recommended library item uses that view's
        /// logic.
        /// </summary>
        private readonly LibraryContentWebView libraryContentWebView;
        /// <summary>
        /// Lists the connections already in the current document. It is used both to add them to
        /// the recommendations and to open one when the script picks it.
        /// </summary>
        private readonly CurrentDocumentDataConnections existingDataConnections;
        private readonly Elteno.Dxp.Framework.ApplicationModel.ConnectivityService connectivityService;
        /// <summary>
        /// The data access client and the connectivity service are resolved with RequireService.
        /// The library manager is resolved with a plain GetService.
        /// </summary>
        public DataAccessContentWebView(Elteno.Dxp.Application.AnalysisApplication analysisApplication, Elteno.Dxp.Data.Access.AddData.AddDataEngine addDataEngine, LibraryContentWebView libraryContentWebView) : base((System.IServiceProvider)analysisApplication) {
            this.addDataEngine = addDataEngine;
            dataAccessClient = Elteno.Dxp.Framework.Services.Extensions.RequireService<Elteno.Dxp.Data.Access.DataAccessClient>((System.IServiceProvider)this);
            this.libraryContentWebView = libraryContentWebView;
            libraryManager = analysisApplication.GetService<Elteno.Dxp.Framework.Library.InternalLibraryManager>();
            existingDataConnections = new CurrentDocumentDataConnections(analysisApplication);
            connectivityService = Elteno.Dxp.Framework.Services.Extensions.RequireService<Elteno.Dxp.Framework.ApplicationModel.ConnectivityService>((System.IServiceProvider)analysisApplication);
        }
        /// <summary>
        /// Emits one script call of the form initialize('&lt;view id&gt;', &lt;serverless flag as
        /// JSON&gt;, &lt;connector array as JSON&gt;), so the page starts with the full connector
        /// list and needs no first GetConnectors round trip.
        /// </summary>
        protected override void InitializeCore(System.Text.StringBuilder scriptBuilder) {
            System.Collections.Generic.IEnumerable<Elteno.Dxp.Json.JsonBundle> connectors = GetConnectors();
            scriptBuilder.AppendFormat(
                "Elteno.Application.DataAccessContent.initialize('{0}', {1}, {2});",
                base.Id,
                Elteno.Dxp.Json.JsonSerializer.Serialize(connectivityService.Serverless),
                Elteno.Dxp.Json.JsonSerializer.Serialize(connectors));
        }
        /// <summary>
        /// Dispatches on the ordinal, case-sensitive method name. The existing-connection handler
        /// at the end runs for every method, including AddData and OpenFromLibrary.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args) {
            if (Elteno.Dxp.Internal.StringExtensions.EqualsOrdinal("AddData", method)) {
                Elteno.Dxp.Json.JsonBundle bundle = Elteno.Dxp.Json.JsonBundle.Deserialize(args);
                // "typeId" is read with a null default and wrapped as it is. The script is
                // expected to send back the typeId that ToJson produced for a connector.
                Elteno.Dxp.Data.Access.Adapters.DataAdapterTypeIdentifier typeIdentifier = new Elteno.Dxp.Data.Access.Adapters.DataAdapterTypeIdentifier(bundle.GetString("typeId", null));
                string aliasNameText = bundle.GetString("aliasName", null);
                // Entries for a plain adapter carry a null "aliasName" from ToJson, so a missing
                // or null alias starts the flow for the adapter itself rather than for one of its
                // aliases.
                Elteno.Dxp.Data.Access.Adapters.DataAdapterAliasName aliasName = aliasNameText == null ? null : new Elteno.Dxp.Data.Access.Adapters.DataAdapterAliasName(aliasNameText);
                Elteno.Dxp.Data.Access.AddData.NewConnectionAddDataFlow flow = Elteno.Dxp.Data.Access.AddData.NewConnectionAddDataFlow.FromNewDataSource(this, typeIdentifier, aliasName);
                addDataEngine.StartFlow(flow, null);
            }
            // The argument is the library entry id string that CreateJsonLibraryItem put into
            // "args".
            if (Elteno.Dxp.Internal.StringExtensions.EqualsOrdinal("OpenFromLibrary", method)) {
                libraryContentWebView.OpenLibraryEntry(args);
            }
            existingDataConnections.OpenIfExistingConnection(addDataEngine, method, args);
        }
        /// <summary>
        /// Returns null for any method name other than GetConnectors and GetRecommended.
        /// </summary>
        protected override Elteno.Dxp.Application.WebView.IReadResult InvokeReadOnBackgroundThreadCore(string method, string args) {
            if (Elteno.Dxp.Internal.StringExtensions.EqualsOrdinal("GetConnectors", method)) {
                return Elteno.Dxp.Application.WebView.ReadResultExtensions.AsReadResult(GetConnectors());
            }
            if (Elteno.Dxp.Internal.StringExtensions.EqualsOrdinal("GetRecommended", method)) {
                // While the add-data engine has a file open, existing document connections are
                // left out and only library items are recommended. The args string is passed
                // through unchanged.
                System.Collections.Generic.IEnumerable<Elteno.Dxp.Json.JsonBundle> existingConnections = addDataEngine.FileOpen
                    ? System.Linq.Enumerable.Empty<Elteno.Dxp.Json.JsonBundle>()
                    : existingDataConnections.GetExistingConnectionsJson(true, args);
                // The same args string is used as the connector type id in the library search
                // pattern.
                Elteno.Dxp.Json.JsonBundle libraryItems = GetRecommendedFromLibrary(args);
                return Elteno.Dxp.Application.WebView.ReadResultExtensions.AsReadResult(RecommendedContentWebView.GetRecommendedItemsBundle(null, null, libraryItems, existingConnections));
            }
            return null;
        }
        /// <summary>
        /// Lazy projection. Connector items are built and serialized only when the result is
        /// enumerated, as when InitializeCore serializes it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Elteno.Dxp.Json.JsonBundle> GetConnectors() {
            return System.Linq.Enumerable.Select(GetConnectorItems(), ToJson);
        }
        /// <summary>
        /// Each licensed authoring adapter expands into one item per alias plus one for the adapter
        /// itself, sorted by display name. For example, an adapter with two aliases gives three
        /// items. The view id is copied to a local so the lambda does not read base.Id once per
        /// adapter.
        /// </summary>
        private System.Collections.Generic.IEnumerable<DataAccessContentWebView.ConnectorItem> GetConnectorItems() {
            System.Guid webViewId = base.Id;
            System.Collections.Generic.IEnumerable<DataAccessContentWebView.ConnectorItem> items = System.Linq.Enumerable.SelectMany(
                dataAccessClient.LicensedAuthoringAdapters,
                (Elteno.Dxp.Data.Access.DataAdapterFactoryInfo adapterInfo) => DataAccessContentWebView.ConnectorItem.Create(adapterInfo, webViewId));
            return System.Linq.Enumerable.OrderBy(items, (DataAccessContentWebView.ConnectorItem c) => c.DisplayName);
        }
        [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
        internal System.Collections.Generic.IEnumerable<Elteno.Dxp.Json.JsonBundle> SearchConnectors(string searchExpression) {
            System.Collections.Generic.IEnumerable<DataAccessContentWebView.ConnectorItem> matches = System.Linq.Enumerable.Where(
                GetConnectorItems(),
                (DataAccessContentWebView.ConnectorItem item) => item.IsSupported && IsMatch(item, searchExpression));
            return System.Linq.Enumerable.Select(matches, ToJson);
        }
        private static bool IsMatch(DataAccessContentWebView.ConnectorItem item, string searchExpression) {
            // Substring match under the current culture, ignoring case: "sql" matches "Microsoft
            // SQL Server". A null searchExpression makes IndexOf throw ArgumentNullException.
            return item.DisplayName.IndexOf(searchExpression, System.StringComparison.CurrentCultureIgnoreCase) != -1;
        }
        /// <summary>
        /// Builds the library part of the recommendations as a bundle with "items" and
        /// "hasMoreItems". When offline, when no wanted item type is supported, or when the search
        /// fails, the result is an empty list with hasMoreItems false.
        /// </summary>
        private Elteno.Dxp.Json.JsonBundle GetRecommendedFromLibrary(string typeId) {
            if (!connectivityService.IsOnline) {
                return new Elteno.Dxp.Json.JsonBundle(){["items"] = new System.Collections.Generic.List<Elteno.Dxp.Json.JsonBundle>(), ["hasMoreItems"] = false};
            }
            // Starts from two fixed library item types and keeps only those the add-data engine
            // reports as supported.
            System.Collections.Generic.HashSet<Elteno.Dxp.Framework.Library.InternalLibraryItemType> itemTypeSet = new System.Collections.Generic.HashSet<Elteno.Dxp.Framework.Library.InternalLibraryItemType>() {
                Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get((Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType)21),
                Elteno.Dxp.Framework.Library.InternalLibraryItemType.Get((Elteno.Dxp.Framework.Library.InternalLibraryItemType.KnownType)20)
            };
            itemTypeSet.IntersectWith(addDataEngine.GetSupportedLibraryItemTypes());
            System.Collections.Generic.List<Elteno.Dxp.Framework.Library.InternalLibraryItemType> itemTypes = System.Linq.Enumerable.ToList(itemTypeSet);
            if (itemTypes.Count == 0) {
                return new Elteno.Dxp.Json.JsonBundle(){["items"] = new System.Collections.Generic.List<Elteno.Dxp.Json.JsonBundle>(), ["hasMoreItems"] = false};
            }
            Elteno.Dxp.Framework.Library.SearchParameters searchParameters = new Elteno.Dxp.Framework.Library.SearchParameters();
            // Searches by a connector tag built from the requested type id with invariant
            // formatting.
            searchParameters.SearchPattern = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Elteno.Connector:{0}", new object[]{typeId});
            searchParameters.ItemTypes = itemTypes;
            // Asks for 6 results. If 6 come back, 5 are shown and hasMoreItems is true. If 5 or
            // fewer come back, all are shown and hasMoreItems is false.
            searchParameters.MaxResults = MaxRecommendedFromLibrary + 1;
            // Starts with an empty list so that a LibraryException, which is only logged, still
            // produces a valid empty result.
            System.Collections.Generic.List<Elteno.Dxp.Framework.Library.LibraryEntry> entries = new System.Collections.Generic.List<Elteno.Dxp.Framework.Library.LibraryEntry>();
            try {
                entries = libraryManager.Search(searchParameters, (Elteno.Dxp.Framework.Library.LibraryEntry.Fields)8);
            } catch (Elteno.Dxp.Framework.Library.LibraryException ex) {
                Logger.Warn("Failed to access the library", ex);
            }
            return new Elteno.Dxp.Json.JsonBundle(){
                ["items"] = System.Linq.Enumerable.Select(System.Linq.Enumerable.Take(entries, MaxRecommendedFromLibrary), CreateJsonLibraryItem),
                ["hasMoreItems"] = entries.Count > MaxRecommendedFromLibrary
            };
        }
        private static Elteno.Dxp.Json.JsonBundle CreateJsonLibraryItem(Elteno.Dxp.Framework.Library.LibraryEntry libraryEntry) {
            // "method" and "args" make the item open itself: the script can send them straight
            // back, and InvokeModifyCore passes the id to the library view.
            return new Elteno.Dxp.Json.JsonBundle(){["title"] = libraryEntry.Title, ["method"] = "OpenFromLibrary", ["args"] = libraryEntry.Id.ToString(), ["path"] = libraryEntry.Path, ["description"] = libraryEntry.Description, ["itemType"] = libraryEntry.ItemType.Type};
        }
        /// <summary>
        /// Flattens a connector into the JSON shape that the script reads. "originalDisplayName"
        /// and "originalSvgIcon16x16" are set only on alias items and stay null for adapter items.
        /// </summary>
        private static Elteno.Dxp.Json.JsonBundle ToJson(DataAccessContentWebView.ConnectorItem item) {
            return new Elteno.Dxp.Json.JsonBundle(){
                ["displayName"] = item.DisplayName,
                ["typeId"] = item.TypeId,
                ["webViewId"] = item.WebViewId,
                ["isEnabled"] = item.IsEnabled,
                ["adapterType"] = item.AdapterType,
                ["isSupported"] = item.IsSupported,
                ["description"] = item.Description,
                ["svgIcon32x32"] = item.SvgIcon32x32,
                ["unavailableMessage"] = item.UnavailableMessage,
                ["aliasName"] = item.AliasName?.Name,
                ["originalDisplayName"] = item.OriginalDisplayName,
                ["originalSvgIcon16x16"] = item.OriginalSvgIcon16x16
            };
        }
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataAccessContentWebView));
        /// <summary>
        /// Immutable view model for one entry in the connector list. It stands for either an
        /// adapter or one of that adapter's aliases.
        /// </summary>
        private sealed class ConnectorItem {
            public string DisplayName {
                get;
            }
            public string TypeId {
                get;
            }
            public System.Guid WebViewId {
                get;
            }
            public bool IsEnabled {
                get;
            }
            public Elteno.Dxp.Data.Access.Adapters.DataAdapterFactoryKind AdapterType {
                get;
            }
            public bool IsSupported {
                get;
            }
            public string Description {
                get;
            }
            public string SvgIcon32x32 {
                get;
            }
            public string UnavailableMessage {
                get;
            }
            public Elteno.Dxp.Data.Access.Adapters.DataAdapterAliasName AliasName {
                get;
            }
            public string OriginalDisplayName {
                get;
            }
            public string OriginalSvgIcon16x16 {
                get;
            }
            /// <summary>
            /// displayName and typeId must be non-null and are validated here. The last three
            /// parameters are supplied only for alias items.
            /// </summary>
            private ConnectorItem(string displayName, string typeId, System.Guid webViewId, bool isEnabled, Elteno.Dxp.Data.Access.Adapters.DataAdapterFactoryKind adapterType, Elteno.Dxp.Data.Access.Adapters.DriverAvailability driverAvailability, string description, string svgIcon32x32, string unavailableMessage, Elteno.Dxp.Data.Access.Adapters.DataAdapterAliasName aliasName = null, string originalDisplayName = null, string originalSvgIcon16x16 = null) {
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("displayName", displayName);
                Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
                DisplayName = displayName;
                TypeId = typeId;
                WebViewId = webViewId;
                IsEnabled = isEnabled;
                AdapterType = adapterType;
                // A connector counts as unsupported only for one specific driver availability
                // value. Every other value leaves it supported, and SearchConnectors drops
                // unsupported items.
                IsSupported = driverAvailability != (Elteno.Dxp.Data.Access.Adapters.DriverAvailability)3;
                Description = description;
                SvgIcon32x32 = svgIcon32x32;
                UnavailableMessage = unavailableMessage;
                AliasName = aliasName;
                OriginalDisplayName = originalDisplayName;
                OriginalSvgIcon16x16 = originalSvgIcon16x16;
            }
            /// <summary>
            /// Iterator. Alias items come first, in the adapter's alias order, then the adapter
            /// item. All of them share the adapter's type id, enabled state, kind and unavailable
            /// message.
            /// </summary>
            public static System.Collections.Generic.IEnumerable<DataAccessContentWebView.ConnectorItem> Create(Elteno.Dxp.Data.Access.DataAdapterFactoryInfo adapterInfo, System.Guid webViewId) {
                foreach (Elteno.Dxp.Data.Access.Adapters.DataAdapterAlias alias in adapterInfo.Aliases) {
                    // An alias without its own description gets a generic localized text built
                    // from the alias display name.
                    string aliasDescription = alias.Description ?? Elteno.Dxp.Internal.Utilities.Localization.Format(WebControlResources.DataAccessDetails_GenericAliasDescription, new object[]{alias.DisplayName});
                    // An alias without its own icon falls back to the adapter's 32x32 icon.
                    string aliasIcon = alias.SvgIcon ?? adapterInfo.Resources.SvgIcons.Icon32x32;
                    // The original adapter icon prefers the 16x16 size and falls back to 32x32
                    // when that is missing.
                    string originalIcon = adapterInfo.Resources.SvgIcons.Icon16x16 ?? adapterInfo.Resources.SvgIcons.Icon32x32;
                    yield return new DataAccessContentWebView.ConnectorItem(alias.DisplayName, adapterInfo.TypeId, webViewId, adapterInfo.IsEnabled, adapterInfo.Kind, adapterInfo.DriverAvailability, aliasDescription, aliasIcon, adapterInfo.UnavailableMessage, alias.Name, adapterInfo.DisplayName, originalIcon);
                }
                // The adapter item uses the adapter's own description, or a generic localized text
                // built from the adapter display name.
                string adapterDescription = adapterInfo.Resources.Description ?? Elteno.Dxp.Internal.Utilities.Localization.Format(WebControlResources.DataAccessDetails_GenericAdapterDescription, new object[]{adapterInfo.DisplayName});
                yield return new DataAccessContentWebView.ConnectorItem(adapterInfo.DisplayName, adapterInfo.TypeId, webViewId, adapterInfo.IsEnabled, adapterInfo.Kind, adapterInfo.DriverAvailability, adapterDescription, adapterInfo.Resources.SvgIcons.Icon32x32, adapterInfo.UnavailableMessage);
            }
        }
    }
    /// <summary>
    /// Shared logic for data canvas views. Subclasses implement the Handle methods and can call the
    /// protected iterators here. The document and progress service are read once from the data
    /// manager's context at construction.
    /// </summary>
    internal abstract class DataCanvasWebViewImpl {
        private readonly Elteno.Dxp.Data.DataManager dataManager;
        private readonly Elteno.Dxp.Application.Document document;
        private readonly Elteno.Dxp.Framework.ApplicationModel.ProgressService progressService;
        private readonly IDataUserActions dataUserActions;
        public abstract void HandleRemoveAllTransformations(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer);
        public abstract void HandleInsertTransformationsProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer);
        public abstract void HandleRemoveProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer, System.Guid previousGroupId);
        public abstract void HandleEditProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer, Elteno.Dxp.Data.Producers.Visitors.StructuralOverviewEditType editType, System.Guid previousGroupId);
        public abstract void HandleRefreshProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer);
        public abstract void OpenEditDataFunctionDefinition(Elteno.Dxp.Data.DataFunctions.DataFunction dataFunction);
        public abstract void AssignErrorHandler(System.Action<System.Exception, string, string> errorHandler);
        /// <summary>
        /// dataManager is cast to DocumentNode to reach its context, so it must be a document node
        /// with a context, or the constructor throws.
        /// </summary>
        protected DataCanvasWebViewImpl(Elteno.Dxp.Data.DataManager dataManager, IDataUserActions dataUserActions) {
            this.dataManager = dataManager;
            document = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)dataManager).Context.GetService<Elteno.Dxp.Application.Document>();
            progressService = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)dataManager).Context.GetService<Elteno.Dxp.Framework.ApplicationModel.ProgressService>();
            this.dataUserActions = dataUserActions;
        }
        public IDataUserActions DataUserActions {
            get {
                return dataUserActions;
            }
        }
        public Elteno.Dxp.Data.DataManager DataManager {
            get {
                return dataManager;
            }
        }
        public Elteno.Dxp.Application.Document Document {
            get {
                return document;
            }
        }
        public Elteno.Dxp.Framework.ApplicationModel.ProgressService ProgressService {
            get {
                return progressService;
            }
        }
        /// <summary>
        /// Iterator method: nothing runs until the caller enumerates the result. It yields the
        /// prompts raised by refreshing this producer. The load report is sent only after the
        /// caller has enumerated every prompt.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<Elteno.Dxp.Framework.ApplicationModel.PromptRequest> RefreshProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer) {
            // Skips producers that are not refreshable, or that the owning table's producer
            // refuses to refresh, and yields no prompts.
            if (!producer.IsRefreshable(true)) {
                yield break;
            }
            if (!((Elteno.Dxp.Framework.DocumentModel.DocumentNode)producer).GetAncestor<Elteno.Dxp.Data.DataTable>().Producer.CanProducerBeRefreshed(producer)) {
                yield break;
            }
            // Load settings use the document manager and prompt services of the table, with an
            // empty set of ids.
            Elteno.Dxp.Data.Import.DataLoadSettings loadSettings = new Elteno.Dxp.Data.Import.DataLoadSettings(
                false,
                false,
                false,
                Elteno.Dxp.Framework.Services.Extensions.GetService<Elteno.Dxp.Framework.DocumentModel.IDocumentManager>((System.IServiceProvider)table),
                Elteno.Dxp.Framework.Services.Extensions.GetService<Elteno.Dxp.Framework.ApplicationModel.PromptService>((System.IServiceProvider)table),
                Elteno.Dxp.Framework.Services.Extensions.GetService<Elteno.Dxp.Framework.ApplicationModel.IPromptUserService>((System.IServiceProvider)table),
                false,
                new System.Collections.Generic.HashSet<System.Guid>(),
                false);
            // Created before the refresh so that its later Report covers the loads the refresh
            // causes.
            Elteno.Dxp.Data.DataLoadReportNotifier notifier = new Elteno.Dxp.Data.DataLoadReportNotifier(dataManager);
            System.Collections.Generic.IEnumerable<Elteno.Dxp.Framework.ApplicationModel.PromptRequest> prompts;
            // On-demand producers refresh themselves synchronously. Any other producer is
            // refreshed through its table, with a filter that matches only this exact producer
            // instance by reference.
            if (producer is Elteno.Dxp.Data.OnDemand.DataOnDemandColumnProducer) {
                prompts = producer.RefreshSynchronously(loadSettings);
            } else {
                prompts = table.RefreshWithReturnedPrompts(false, (Elteno.Dxp.Data.DataColumnProducer dcp) => ReferenceEquals(dcp, producer), true, loadSettings);
            }
            foreach (Elteno.Dxp.Framework.ApplicationModel.PromptRequest prompt in prompts) {
                yield return prompt;
            }
            notifier.Report();
        }
        /// <summary>
        /// Also an iterator that yields no prompts. Because of the yield break, the removal runs
        /// only when the result is enumerated.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<Elteno.Dxp.Framework.ApplicationModel.PromptRequest> RemoveProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer, System.Guid previousGroupId) {
            Elteno.Dxp.Data.DataLoadReportNotifier notifier = new Elteno.Dxp.Data.DataLoadReportNotifier(dataManager);
            // The removal and the group reselection are in one aggregated transaction. The load
            // report follows once the transaction is closed.
            using (Elteno.Dxp.Framework.DocumentModel.AggregatedTransactionHandle transactionHandle = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)dataManager.Canvas).BeginAggregatedTransaction("Removing Producer")) {
                Elteno.Dxp.Data.SourceView sourceView = table.GenerateSourceView();
                Elteno.Dxp.Data.DataOperations.DataOperation operation = sourceView.Internals.GetOperation(producer);
                sourceView.RemoveOperation(operation);
                // Restores the group that was selected before, so the selection does not point at
                // the removed producer.
                dataManager.Canvas.DataTables.SetSelectedDataTableGroup(table, previousGroupId);
                transactionHandle.Commit();
            }
            notifier.Report();
            yield break;
        }
        /// <summary>
        /// Iterator. It applies an edit of the given type through a visitor, yields that visitor's
        /// prompts from inside the open transaction, and then fixes the selection. The commit and
        /// the report happen only once every prompt has been enumerated.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<Elteno.Dxp.Framework.ApplicationModel.PromptRequest> EditProducer(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer, Elteno.Dxp.Data.Producers.Visitors.StructuralOverviewEditType editType, System.Guid previousGroupId, bool isFormsClient) {
            // Only one edit type asks for the newly created node to be selected. For that type
            // alone, the operations are snapshotted before the edit so they can be compared
            // afterwards.
            bool selectNewNode = editType == (Elteno.Dxp.Data.Producers.Visitors.StructuralOverviewEditType)2;
            System.Collections.Generic.IReadOnlyList<Elteno.Dxp.Data.DataOperations.DataOperation> oldOperations = new System.Collections.Generic.List<Elteno.Dxp.Data.DataOperations.DataOperation>();
            if (selectNewNode) {
                oldOperations = table.GenerateSourceView().GetAllOperations<Elteno.Dxp.Data.DataOperations.DataOperation>();
            }
            Elteno.Dxp.Data.DataLoadReportNotifier notifier = new Elteno.Dxp.Data.DataLoadReportNotifier(dataManager);
            using (Elteno.Dxp.Framework.DocumentModel.AggregatedTransactionHandle transactionHandle = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)dataManager.Canvas).BeginAggregatedTransaction("Editing producer")) {
                Elteno.Dxp.Data.Producers.Visitors.StructuralOverviewEditHandler handler = new Elteno.Dxp.Data.Producers.Visitors.StructuralOverviewEditHandler(editType, isFormsClient, table);
                foreach (Elteno.Dxp.Framework.ApplicationModel.PromptRequest prompt in producer.Accept<System.Collections.Generic.IEnumerable<Elteno.Dxp.Framework.ApplicationModel.PromptRequest>>(handler)) {
                    yield return prompt;
                }
                // When the visitor removed the producer, the previously selected group is
                // restored.
                if (handler.ProducerRemoved) {
                    dataManager.Canvas.DataTables.SetSelectedDataTableGroup(table, previousGroupId);
                }
                if (selectNewNode) {
                    SelectAddedOrChangedNode(oldOperations, table);
                }
                transactionHandle.Commit();
            }
            notifier.Report();
        }
        /// <summary>
        /// Selects the last non-transformation operation that appeared since the snapshot, using
        /// the same node id for both arguments. If nothing new was added, the selection is
        /// unchanged.
        /// </summary>
        internal void SelectAddedOrChangedNode(System.Collections.Generic.IReadOnlyList<Elteno.Dxp.Data.DataOperations.DataOperation> oldOperations, Elteno.Dxp.Data.DataTable dataTable) {
            Elteno.Dxp.Data.DataOperations.DataOperation addedOperation = System.Linq.Enumerable.LastOrDefault(
                GetNewlyAddedDataOperations(oldOperations, dataTable),
                (Elteno.Dxp.Data.DataOperations.DataOperation op) => !(op is Elteno.Dxp.Data.DataOperations.DataTransformationsOperation));
            if (addedOperation != null) {
                System.Guid nodeId = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)addedOperation.Producer).DocumentNodeId;
                dataManager.Canvas.DataTables.SetSelectedDataTableNode(dataTable, nodeId, nodeId);
            }
        }
        /// <summary>
        /// Selects the node the operation belongs to, then the last transformation group added
        /// since the snapshot, if there is one.
        /// </summary>
        internal void SelectAddedGroup(System.Collections.Generic.IReadOnlyList<Elteno.Dxp.Data.DataOperations.DataOperation> oldOperations, Elteno.Dxp.Data.DataOperations.DataOperation operation, Elteno.Dxp.Data.DataTable dataTable) {
            SelectNodeThatTransformationIsPartOf(operation, dataTable);
            Elteno.Dxp.Data.DataOperations.DataOperation addedGroup = System.Linq.Enumerable.LastOrDefault(
                GetNewlyAddedDataOperations(oldOperations, dataTable),
                (Elteno.Dxp.Data.DataOperations.DataOperation op) => op is Elteno.Dxp.Data.DataOperations.DataTransformationsOperation);
            if (addedGroup != null) {
                dataManager.Canvas.DataTables.SetSelectedDataTableGroup(dataTable, ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)addedGroup.Producer).DocumentNodeId);
            }
        }
        /// <summary>
        /// Walks back through transformation, remove-columns and remove-rows operations, always
        /// along the first input, until it reaches an operation of another kind, and selects that
        /// operation's producer node. First throws if an operation on that path has no inputs.
        /// </summary>
        private void SelectNodeThatTransformationIsPartOf(Elteno.Dxp.Data.DataOperations.DataOperation operation, Elteno.Dxp.Data.DataTable dataTable) {
            if (operation is Elteno.Dxp.Data.DataOperations.DataTransformationsOperation || operation is Elteno.Dxp.Data.DataOperations.RemoveColumnsOperation || operation is Elteno.Dxp.Data.DataOperations.RemoveRowsOperation) {
                SelectNodeThatTransformationIsPartOf(System.Linq.Enumerable.First(operation.Inputs), dataTable);
                return;
            }
            System.Guid nodeId = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)operation.Producer).DocumentNodeId;
            dataManager.Canvas.DataTables.SetSelectedDataTableNode(dataTable, nodeId, nodeId);
        }
        /// <summary>
        /// Operations count as new when their producer's node id is missing from the snapshot. An
        /// empty snapshot makes every current operation count as new. The result keeps source-view
        /// order, which the LastOrDefault calls depend on.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Elteno.Dxp.Data.DataOperations.DataOperation> GetNewlyAddedDataOperations(System.Collections.Generic.IReadOnlyList<Elteno.Dxp.Data.DataOperations.DataOperation> oldOperations, Elteno.Dxp.Data.DataTable dataTable) {
            System.Collections.Generic.IReadOnlyList<Elteno.Dxp.Data.DataOperations.DataOperation> currentOperations = dataTable.GenerateSourceView().GetAllOperations<Elteno.Dxp.Data.DataOperations.DataOperation>();
            // Lazy sequence, so it is evaluated again for every current operation tested by
            // Contains.
            System.Collections.Generic.IEnumerable<System.Guid> oldOpIds = System.Linq.Enumerable.Select(
                oldOperations,
                (Elteno.Dxp.Data.DataOperations.DataOperation oldOp) => ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)oldOp.Producer).DocumentNodeId);
            return System.Linq.Enumerable.Where(
                currentOperations,
                (Elteno.Dxp.Data.DataOperations.DataOperation op) => !System.Linq.Enumerable.Contains(oldOpIds, ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)op.Producer).DocumentNodeId));
        }
        /// <summary>
        /// Runs at once, unlike the iterators above. Transformations are cleared only when the
        /// producer's operation owns transformations and allows replacing them. The load report is
        /// sent either way.
        /// </summary>
        protected void RemoveAllTransformations(Elteno.Dxp.Data.DataTable table, Elteno.Dxp.Data.DataColumnProducer producer) {
            Elteno.Dxp.Data.DataLoadReportNotifier notifier = new Elteno.Dxp.Data.DataLoadReportNotifier(dataManager);
            Elteno.Dxp.Data.DataOperations.IHasTransformations transformationsOwner = table.GenerateSourceView().Internals.GetOperation(producer) as Elteno.Dxp.Data.DataOperations.IHasTransformations;
            if (transformationsOwner != null && transformationsOwner.CanReplaceTransformations()) {
                // Replacing the transformations with an empty list removes all of them.
                transformationsOwner.ReplaceTransformations(new System.Collections.Generic.List<Elteno.Dxp.Data.DataTransformation>());
            }
            notifier.Report();
        }
    }
}
