/*
 * Renders an HTML text area as a web view and answers the client's calls on it. The initialization
 * script carries a JSON bundle with background CSS, one init script per control whose token is
 * still in the HTML, an optional filter initialization call and the approved custom scripts. Model
 * changes are coalesced through ScheduleInitialize into either a full Invalidate or a client
 * reInitialize call. Miniature visualization controls get nested web views that are kept in step
 * with the control list. Filter controls get VisibleFilter views that the client creates through
 * InitializeFilters and then reads or modifies by formatted id. Per-control client generations are
 * tracked for update scripts.
 */
using Elteno.Dxp.Application;
using static Elteno.Dxp.Application.Document;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using System;
using System.Web;
using System.Linq;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.Visuals;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots {
    /// <summary>
    /// Abstract base for text area web views; the shared dictionaries are each guarded by locking
    /// the dictionary itself.
    /// </summary>
    internal abstract class HtmlTextAreaBaseWebView<TModel> : VisualContentWebView<TModel>, IOffscreenRenderableWebView where TModel : HtmlTextArea {
        /// <summary>
        /// Filter views keyed by the control's FormattedId. Entries are added only in
        /// InitializeFilters, looked up by ModifyControl and ReadFromFilter, and disposed by
        /// ClearVisibleFilters on every scheduled initialize and on dispose.
        /// </summary>
        private readonly Dictionary<string, VisibleFilter> visibleFilters = new Dictionary<string, VisibleFilter>();
        private readonly ColumnValuesMaterializationService columnValuesMaterializationService;
        private readonly FilterContextMenu filterContextMenu;

        /// <summary>
        /// Wires model triggers to three reactions: background property changes request a full
        /// re-render, and changes to controls, custom scripts, images or HTML content request a
        /// client-side re-initialization. A control's Update property change sends only the client
        /// update call.
        /// </summary>
        protected HtmlTextAreaBaseWebView(TModel model)
            : base(model) {
            disposeTracker = DisposeTrackerLog<HtmlTextAreaBaseWebView<TModel>>.CreateDisposeTracker();
            InternalPreferenceManager preferenceManager = model.Context.GetService<InternalPreferenceManager>();
            // The sanitation preference is read once into a readonly field, so this instance keeps
            // the value it had at construction.
            performHtmlSanitation = preferenceManager.GetPreference<TextAreaPreferences>().PerformHtmlSanitation;
            columnValuesMaterializationService = model.Context.GetService<ColumnValuesMaterializationService>();

            Trigger propertyTriggerBackground = Trigger.CreatePropertyTrigger(base.Model, 
                HtmlTextArea.PropertyNames.BackgroundColor, 
                HtmlTextArea.PropertyNames.BackgroundImage,
                HtmlTextArea.PropertyNames.BackgroundImageHorizontalPosition, 
                HtmlTextArea.PropertyNames.BackgroundImageVerticalPosition,
                HtmlTextArea.PropertyNames.BackgroundImageRepeatMode);
            Trigger subTreeTriggerControlInitialize = Trigger.CreateSubTreeTrigger(base.Model.Controls,
                typeof(HtmlTextAreaControl),
                HtmlTextAreaControl.PropertyNames.Initialize);
            Trigger propertyTriggerControls = Trigger.CreatePropertyTrigger(Model.Controls, DocumentNodeListBase<HtmlTextAreaControl>.PropertyNames.Items);
            Trigger propertyTriggerCustomScripts = Trigger.CreatePropertyTrigger(Model.CustomJavaScripts, DocumentNodeListBase<ManagedJavaScript>.PropertyNames.Items);
            Trigger subTreeTriggerCustomScripts = Trigger.CreateSubTreeTrigger(Model.CustomJavaScripts,
                typeof(ManagedJavaScript),
                ManagedJavaScript.PropertyNames.ManagedScript);
            Trigger propertyTriggerImages = Trigger.CreatePropertyTrigger(Model.Images, ImageCollection.PropertyNames.Items);
            Trigger propertyTriggerContent = Trigger.CreatePropertyTrigger(base.Model, HtmlTextArea.PropertyNames.HtmlContent);
            // Passing true makes ScheduleInitialize invalidate the whole view, because the
            // background CSS is part of the initialization bundle.
            base.AddEventHandler(() => this.ScheduleInitialize(true), propertyTriggerBackground);
            base.AddEventHandler(() => this.ScheduleInitialize(false),  
                Trigger.CreateCompositeTrigger(subTreeTriggerControlInitialize, propertyTriggerControls, propertyTriggerCustomScripts, subTreeTriggerCustomScripts, propertyTriggerImages, propertyTriggerContent));

            Trigger propertyTriggerUpdate = 
                            Trigger.CreateSubTreeTrigger(base.Model.Controls,
                            typeof (HtmlTextAreaControl),
                            HtmlTextAreaControl.PropertyNames.Update);
            base.AddEventHandler(this.UpdateControls, propertyTriggerUpdate);
            // Scripts produced by the context menu are pushed to the client through the normal
            // Update channel.
            filterContextMenu = FilterContextMenu.Create(Model, Id, s => { Update(s); });
        }

        private readonly bool performHtmlSanitation;

        public bool PerformHtmlSanitation => performHtmlSanitation;

        /// <summary>
        /// Builds a render context from a copy of the nested web views, so rendering can iterate
        /// them without holding the lock while UpdateNestedWebViews changes the original.
        /// </summary>
        protected override HtmlRenderContext CreateContext() {
            var backupDictionary = new Dictionary<Guid, IDocumentNodeWebView>();
            lock (nestedWebViews) {
                backupDictionary = new Dictionary<Guid, IDocumentNodeWebView>(nestedWebViews);
            }
            // Without a container box the purpose stays at its default value, which
            // GetInitSettings also treats as scrollbars enabled.
            RenderPurpose purpose = default(RenderPurpose);
            if (ContainerBox != null) {
                purpose = ContainerBox.ViewSettings.RenderPurpose;
            }
            return new HtmlRenderContext(base.ImageUrlGenerator, backupDictionary, purpose);
        }

        /// <summary>
        /// Yields CSS pairs lazily. Pure white is skipped by an ordinal, case-sensitive comparison,
        /// so "#FFFFFF" would still be emitted. For example, "#336699" with no image key yields
        /// background-color and background-image: none, and no repeat or position entries.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetBackgroundCss(TModel model) {
            if (!"#ffffff".Equals(model.BackgroundColorHex, StringComparison.Ordinal)) {
                yield return new KeyValuePair<string, string>("background-color", model.BackgroundColorHex);
            }
            string key = model.BackgroundImageKey;
            if (string.IsNullOrEmpty(key)) {
                yield return new KeyValuePair<string, string>("background-image", "none");
            }
            else {
                // The image key is turned into a client URL through the generator, wrapped in
                // url(...).
                yield return new KeyValuePair<string, string>("background-image", "url(" + base.ImageUrlGenerator(key) + ")");
                yield return new KeyValuePair<string, string>("background-repeat", model.BackgroundImageRepeat);
                yield return new KeyValuePair<string, string>("background-position", model.BackgroundImagePosition);
            }
        }

        public void SetAuthorMode(bool authorMode) => filterContextMenu.IsInAuthorMode = authorMode;

        internal HtmlRenderContext CreateTextAreaContext() => CreateContext();

        /// <summary>
        /// Last known client generation per control FormattedId, read when building update scripts.
        /// </summary>
        private readonly Dictionary<string, int> currentClientGenerations = new Dictionary<string, int>();
        /// <summary>
        /// Nested web views keyed by the DocumentNodeId of each MiniatureVisualizationControl.
        /// </summary>
        private readonly Dictionary<Guid, IDocumentNodeWebView> nestedWebViews = new Dictionary<Guid, IDocumentNodeWebView>();

        /// <summary>
        /// Adds the snapshot's font properties on top of the base CSS; a null font leaves the base
        /// CSS unchanged.
        /// </summary>
        protected override void CreateCssCore(IDictionary<string, string> css, TModel snapshotNode) {
            base.CreateCssCore(css, snapshotNode);
            var font = snapshotNode.Font;
            font?.ApplyToCssMap(css);
        }

        /// <summary>
        /// Nested views are copied and cleared under the lock, then unregistered, unhooked and
        /// disposed outside it, so disposal code never runs while the lock is held.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                DisposeTracker.DisposeAndClear(ref disposeTracker);
                WebViewRegistry webViewRegistry = AnalysisServices.GetService<WebViewRegistry>();
                IDocumentNodeWebView[] backupDictionaryValues;
                lock (nestedWebViews) {
                    backupDictionaryValues = nestedWebViews.Values.ToArray();
                    nestedWebViews.Clear();
                }
                foreach (var webView in backupDictionaryValues) {
                    DisposeWebView(webViewRegistry, webView);
                }
                ClearVisibleFilters();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only an opening div carrying the view id is emitted here; the real markup is fetched
        /// later by the client through the GetHtml read.
        /// </summary>
        protected override string GetContentCore(TModel snapshotNode) => "<div id=\"{0}\">".Printf(Id);

        /// <summary>
        /// Image bytes are looked up on the snapshot by the key that the image URL generator
        /// produced.
        /// </summary>
        protected override ImageData GetImageDataCore(TModel snapshotNode, string key) {
            return ImageData.Create(snapshotNode.GetImageBytes(key));
        }

        /// <summary>
        /// The client initializer receives the view id and the same settings bundle that the
        /// GetSettings read returns.
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TModel snapshotNode) {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            JsonBundle bundle = GetInitSettings(snapshotNode);
            scriptBuilder.AppendFormat("Elteno.HtmlTextArea.initialize('{0}',{1});", Id, bundle.ToJson());
        }

        /// <summary>
        /// Builds the settings bundle. Enumerating the control scripts with ToArray runs them here,
        /// which also resets each control's client generation.
        /// </summary>
        private JsonBundle GetInitSettings(TModel snapshotNode) {
            var backgroundCss = new JsonBundle();
            foreach (KeyValuePair<String, String> item in GetBackgroundCss(snapshotNode)) {
                backgroundCss[item.Key] = item.Value;
            }

            //Make an image url for any background image
            String bgImageKey = snapshotNode.BackgroundImageKey;
            // Scrollbars are disabled whenever a container box gives a render purpose other than
            // zero.
            bool scrollbarDisabled = ContainerBox != null && ContainerBox.ViewSettings.RenderPurpose != 0;
            JsonBundle bundle = new JsonBundle()
                .Add("backgroundCss", backgroundCss)
                .Add("scrollbarDisabled", scrollbarDisabled)
                .Add("initScripts", GetControlInitializationScripts(snapshotNode).ToArray())
                .Add("customScripts", GetCustomScripts(snapshotNode).ToArray());
            // The image URL is also sent separately, but only when a background image key is set.
            if (!string.IsNullOrEmpty(bgImageKey)) {
                bundle.Add("backgroundImageUrl", ImageUrlGenerator(bgImageKey));
            }
            return bundle;
        }

        /// <summary>
        /// Lazy iterator: the generation resets and control Initialize calls happen only when the
        /// caller enumerates it.
        /// </summary>
        private IEnumerable<String> GetControlInitializationScripts(TModel snapshotNode) {
            HtmlRenderContext context = CreateContext();
            string html = snapshotNode.HtmlContent ?? String.Empty;
            //Get all controls that exists in the html. We don't want to generate initialization scripts for controls that *don't* exist in the html anymore.
            //This can happen while undoing to a state where a control initialization was removed before the actual control.
            HtmlTextAreaControl[] existingControls = snapshotNode.Controls.Where(c => html.ContainsOrdinal(c.GetToken())).ToArray();

            foreach (HtmlTextAreaControl control in existingControls) {
                // A fresh client initialization starts at generation 0, and
                // SetCurrentClientGeneration always stores 0 as given instead of taking the
                // maximum.
                SetCurrentClientGeneration(control.FormattedId, 0);
                StringBuilder sb = new StringBuilder();
                control.Initialize(sb, context);
                yield return sb.ToString();
            }

            List<string> initFilterIds = new List<string>();
            // Only filter controls with a resolved FilterBase are listed, which is the same
            // condition InitializeFilters uses to select filters.
            foreach (FilterControl filterControl in existingControls.Where(c => c is FilterControl)) {
                if (filterControl.FilterReference?.FilterBase != null) {
                    initFilterIds.Add(filterControl.FormattedId);
                }
            }
            if (initFilterIds.Count > 0) {
                // Initialize the filter views _after_ all controls have been initialized to prevent that updates are sent to the client before the filter views have been initialized.
                JsonBundle filterArgs = new JsonBundle() {
                    //The controls and their settings are serialized explicitly since the filter id  may not be unique in the visual.
                    { "filterIds", initFilterIds.ToArray() },
                    { "viewId", Id }
                };
                // This call is yielded last, after every control init script.
                yield return "Elteno.HtmlTextArea.initializeFilters({0});".Printf(filterArgs.ToJson());
            }
        }

        /// <summary>
        /// Custom scripts without an application or a definition are skipped silently. Scripts that
        /// are neither approved nor trusted are skipped with an error notification, which is raised
        /// again each time the settings are built.
        /// </summary>
        private static IEnumerable<JsonBundle> GetCustomScripts(TModel snapshotNode) {
            foreach (ManagedJavaScript customScript in snapshotNode.CustomJavaScripts) {
                var managedScript = customScript.ScriptApplication;
                if (managedScript == null) {
                    continue;
                }
                ManagedScriptDefinition definition = managedScript.ManagedScriptReference;
                if (definition == null) {
                    continue;
                }
                if (!definition.IsApprovedOrTrusted()) {
                    snapshotNode.RequireService<NotificationService>()
                        .AddNotification(NotificationType.Error, new ScriptTrustError(definition.ScriptDefinition));
                    continue;
                }
                JsonBundle bundle = new JsonBundle();
                bundle["code"] = definition.ScriptDefinition.ScriptCode;
                //Preserve the order for the set arguments
                IDictionary<string, ManagedScriptArgumentValue> arguments = managedScript.GetArguments();
                // Keys and values come from the same dictionary, so paramNames[i] pairs with
                // paramValues[i].
                bundle["paramNames"] = arguments.Keys.ToArray();
                // Every argument value is sent to the client as a string.
                bundle["paramValues"] = arguments.Values.Select(v => v.Value.ToString()).ToArray();
                yield return bundle;
            }
        }

        /// <summary>
        /// Key-down handling runs first and consumes the call. A ModifyControl call goes to the
        /// visible filter when its id belongs to one; otherwise the call updates the control model.
        /// </summary>
        protected override void InvokeModifyImpl(String method, string args) {
            if (HandleKeyDown(method, args)) {
                return;
            }
            if ("ModifyControl".EqualsOrdinal(method)) {
                var bundle = JsonBundle.Deserialize(args);
                var id = bundle.GetString("id");
                var clientGeneration = bundle.GetInt("clientGeneration");
                VisibleFilter filter;
                lock (visibleFilters) {
                    visibleFilters.TryGetValue(id, out filter);
                }
                // Filter modifications return early, so no client generation is recorded for
                // filter ids.
                if (filter != null) {
                    filter.ModifyFilter(bundle, new FilterViewContext(), "TextArea");
                    return;
                }
                // The generation is stored before the model change, so update scripts built for
                // this control can use the newest client generation.
                SetCurrentClientGeneration(id, clientGeneration);

                Model.ModifyControl(id, bundle.GetObject("args"));
            }
            if (("ContextMenu").EqualsOrdinal(method)) {
                // Context menu clicks act on the filter panel of the page that contains this
                // visual.
                filterContextMenu.ContextMenuItemClick(args, Model.Context.GetAncestor<Page>().FilterPanel);
            }
        }

        /// <summary>
        /// Dispatches client reads by method name; an unknown method returns null.
        /// </summary>
        protected override IReadResult InvokeReadImpl(String method, String args, TModel snapshotNode, ReadContext readContext) {
            if ("GetHtml".EqualsOrdinal(method)) {
                return new HttpContentReadResult(new HttpContent("text/html", GetInnerHtml(snapshotNode)));
            }
            if ("GetSettings".EqualsOrdinal(method)) {
                return GetInitSettings(snapshotNode).AsReadResult();
            }
            if ("InitializeFilters".EqualsOrdinal(method)) {
                return InitializeFilters(snapshotNode, args).AsReadResult();
            }
            if ("ReadControl".EqualsOrdinal(method)) {
                var bundle = JsonBundle.Deserialize(args);
                var jsonBundle = ReadFromFilter(bundle.GetString("id"), bundle.GetString("args"));
                // The result is null when the id has no visible filter, for example before
                // InitializeFilters has created it.
                return jsonBundle?.AsReadResult();
            }
            // Concatenates the update scripts of all controls into one code string, passing each
            // control its last client generation (0 if none is known).
            if ("Update".EqualsOrdinal(method)) {
                StringBuilder sb = new StringBuilder();
                foreach (HtmlTextAreaControl control in snapshotNode.Controls) {
                    int currentClientGeneration = GetCurrentClientGeneration(control.FormattedId);
                    control.Update(sb, ImageUrlGenerator, currentClientGeneration);
                }
                JsonBundle resultBundle = new JsonBundle { { "code", sb.ToString() } };
                return resultBundle.AsReadResult();
            }
            if ("BatchReadControl".EqualsOrdinal(method)) {
                // Expects an array of {id, args} objects. Results are keyed by id, so a repeated
                // id keeps only its last result and an unknown id maps to null.
                var commandArray = JsonSerializer.Deserialize<JsonBundle[]>(args);
                var resultBundle = new JsonBundle();
                foreach (JsonBundle commandBundle in commandArray) {
                    var id = commandBundle.GetString("id");
                    resultBundle[id] = ReadFromFilter(id, commandBundle.GetString("args"));
                }
                return resultBundle.AsReadResult();
            }
            if ("GetContextMenu".EqualsOrdinal(method)) {
                // A null menu from the context menu helper is returned as a null result.
                var menuItems = filterContextMenu.GetContextMenu(snapshotNode.Context.GetAncestor<Page>().FilterPanel, args);
                if (menuItems == null) {
                    return null;
                }
                return menuItems.AsReadResult();
            }
            return null;
        }

        /// <summary>
        /// Filter views are moved out under the lock; the using block disposes them after the lock
        /// is released.
        /// </summary>
        private void ClearVisibleFilters() {
            using (var filterViews = new DisposableCollection()) {
                lock (visibleFilters) {
                    filterViews.AddRange(visibleFilters.Values);
                    visibleFilters.Clear();
                }
            }
        }

        /// <summary>
        /// Nested views are given the same live container box and locked along with this view.
        /// </summary>
        protected override void OnContainerBoxLocked() {
            base.OnContainerBoxLocked();

            IDocumentNodeWebView[] backupDictionaryValues;
            lock (nestedWebViews) {
                backupDictionaryValues = nestedWebViews.Values.ToArray();
            }
            foreach (var webView in backupDictionaryValues) {
                webView.LiveContainerBox = LiveContainerBox;
                webView.LockContainerBox();
            }
        }

        /// <summary>
        /// Nested views depend on the image URL generator factory, so they are refreshed once it is
        /// set; static views do this inside a snapshot read.
        /// </summary>
        protected override void OnImageUrlGeneratorGeneratorSet() {
            base.OnImageUrlGeneratorGeneratorSet();

            if (IsStatic) {
                ReadSnapshot(z => UpdateNestedWebViews());
            }
            else {
                UpdateNestedWebViews();
            }
        }

        
        /// <summary>
        /// Set when any pending request asked for a full re-render; cleared after the Invalidate.
        /// </summary>
        private bool doFullInitialize;
        /// <summary>
        /// True while an asynchronous initialize callback is queued, so further triggers only
        /// update doFullInitialize.
        /// </summary>
        private bool initializeScheduled;
        private DisposeTracker disposeTracker;

        /// <summary>
        /// Coalesces triggers into one queued callback. For example, a background change followed
        /// by a content change before the callback runs leads to a single Invalidate and no
        /// reInitialize call, because the flag is combined with OR.
        /// </summary>
        private void ScheduleInitialize(bool doFullInitialize) {
            this.doFullInitialize |= doFullInitialize;
            //We use one schedule function here to prevent that both scripts are executed for a single change.
            if (initializeScheduled) {
                return;
            }
            initializeScheduled = true;

            // Wait until after attach, to ensure that controls required for initialization has been attached.
            base.ApplicationThread.InvokeAsynchronously(delegate {
                // Nothing is done when the view has been disposed or the model is detached by the
                // time the callback runs.
                if (Disposed || !Model.IsAttached) {
                    return;
                }
                UpdateNestedWebViews();
                // Existing filter views are discarded, so the next InitializeFilters call builds
                // new ones against the current controls.
                ClearVisibleFilters();
                if (this.doFullInitialize) {
                    base.Invalidate();
                    this.doFullInitialize = false;
                }
                else {
                    Update("Elteno.HtmlTextArea.reInitialize('{0}');".Printf(Id));
                }
                initializeScheduled = false;
            });
        }

        protected override void OnUpdateRequired(bool isStreaming) => UpdateControls();

        /// <summary>
        /// Unregisters from the registry when one is given, detaches the event forwarding set up in
        /// UpdateNestedWebViews, and then disposes the view.
        /// </summary>
        private void DisposeWebView(WebViewRegistry webViewRegistry, IWebView webView) {
            webViewRegistry?.Unregister(webView);
            // Forward any events from nested web views up to this web view.
            webView.Invalidated -= this.ForwardInvalidated;
            webView.Updated -= this.ForwardUpdated;
            webView.Dispose();
        }

        private void UpdateControls() {
            String script = Localization.FormatInvariant("Elteno.HtmlTextArea.update('{0}');", Id);
            base.Update(script);
        }

        /// <summary>
        /// Unknown ids read as generation 0.
        /// </summary>
        private int GetCurrentClientGeneration(string id) {
            lock (currentClientGenerations) {
                if (currentClientGenerations.TryGetValue(id, out int clientGeneration)) {
                    return clientGeneration;
                }
            }
            return 0;
        }

        private void SetCurrentClientGeneration(string id, int clientGeneration) {
            lock (currentClientGenerations) {
                currentClientGenerations.TryGetValue(id, out int lastClientGeneration);

                // Generations never go backwards except through an explicit reset: with 5 stored,
                // an incoming 3 keeps 5, an incoming 7 stores 7, and an incoming 0 stores 0.
                currentClientGenerations[id] = clientGeneration == 0 ? 0 : Math.Max(clientGeneration, lastClientGeneration);
            }
        }

        /// <summary>
        /// Replaces image keys with URLs first and control tokens with rendered markup second, so
        /// key text inside rendered control output is left untouched.
        /// </summary>
        private string GetInnerHtml(TModel snapshotNode) {
            StringBuilder sb = new StringBuilder();
            var html = snapshotNode.GetSanitizedHtmlContent(performHtmlSanitation);
            var context = CreateContext();
            foreach (var key in snapshotNode.GetImageKeys()) {
                html = html.ReplaceOrdinal(key, base.ImageUrlGenerator(key).ToString());
            }
            foreach (HtmlTextAreaControl control in snapshotNode.Controls) {
                html = html.ReplaceOrdinal(control.GetToken(), control.Render(context));
            }
            sb.Append(html);
            return sb.ToString();
        }

        /// <summary>
        /// Reconciles nested views with the current MiniatureVisualizationControls. Controls and
        /// registry come from a snapshot when the view is static and from the live model otherwise.
        /// </summary>
        private void UpdateNestedWebViews() {
            WebViewRegistry webViewRegistry = null;
            HtmlTextAreaControl[] controls = null;
            if (IsStatic) {
                ReadSnapshot((TModel snapshotModel) => {
                    controls = snapshotModel.Controls.ToArray();
                    webViewRegistry = snapshotModel.Context.GetService<WebViewRegistry>();
                });
            }
            else {
                controls = Model.Controls.ToArray();
                webViewRegistry = Model.Context.GetService<WebViewRegistry>();
            }
            // Inside the lock, missing views are created, sizes are refreshed on every pass, and
            // views whose DocumentNodeId no longer appears among the controls are removed and
            // disposed.
            lock (nestedWebViews) {
                Set<Guid> currentControlIds = new Set<Guid>();
                foreach (HtmlTextAreaControl control in controls) {
                    if (control is MiniatureVisualizationControl miniatureVisualizationControl) {
                        Guid visualizationId = miniatureVisualizationControl.DocumentNodeId;

                        currentControlIds.Add(visualizationId);
                        if (!nestedWebViews.TryGetValue(visualizationId, out IDocumentNodeWebView nestedWebView)) {
                            // A new nested view is locked to this view's container box when one
                            // exists, shares the image URL generator factory and is registered
                            // before its events are forwarded.
                            nestedWebView = miniatureVisualizationControl.CreateWebView();
                            if (ContainerBox != null) {
                                nestedWebView.LiveContainerBox = ContainerBox;
                                nestedWebView.LockContainerBox();
                            }
                            nestedWebView.ImageUrlGeneratorFactory = ImageUrlGeneratorFactory;
                            nestedWebViews.Add(visualizationId, nestedWebView);
                            webViewRegistry.Register(nestedWebView);

                            // Forward any events from nested web views up to this web view.
                            nestedWebView.Invalidated += this.ForwardInvalidated;
                            nestedWebView.Updated += this.ForwardUpdated;
                        }
                        // Size is copied on every reconciliation, so resizing a control reaches an
                        // existing nested view.
                        nestedWebView.Size = miniatureVisualizationControl.Size;
                    }
                }
                // The removed ids are the existing keys minus the ids seen in this pass. For
                // example, keys {A, B} with current controls {B, C} removes A and adds C.
                Set<Guid> removedIds = new Set<Guid>(nestedWebViews.Keys);
                removedIds.RemoveAll(currentControlIds);
                foreach (Guid id in removedIds) {
                    IDocumentNodeWebView nestedWebView = nestedWebViews[id];
                    nestedWebViews.Remove(id);
                    DisposeWebView(webViewRegistry, nestedWebView);
                }
            }
        }

        /// <summary>
        /// Takes a JSON array of formatted ids. It creates missing filter views and returns one
        /// bundle per selected filter: the id and filter id with either a pending flag, or a height
        /// and an init script.
        /// </summary>
        private JsonBundle[] InitializeFilters(HtmlTextArea htmlTextArea, string args) {
            var resultBundles = new List<JsonBundle>();
            var filterIds = JsonSerializer.Deserialize<string[]>(args);

            List<FilterControl> filters = htmlTextArea.Controls.Where(c => c is FilterControl).Cast<FilterControl>()
                    .Where(filterControl => filterControl.FilterReference?.FilterBase != null && filterIds.Contains(filterControl.FormattedId))
                    .ToList();

            var initializingFilters = new Dictionary<string, bool>();
            var renderContext = CreateContext();
            Dictionary<string, VisibleFilter> filterViews;
            lock (this.visibleFilters) {
                // The working copy lets the second loop look up views without holding the lock.
                filterViews = new Dictionary<string, VisibleFilter>(this.visibleFilters);

                // Create whatever is still missing
                foreach (var filterControl in filters) {
                    var filter = filterControl.FilterReference.FilterBase;
                    var id = filterControl.FormattedId;
                    if (filterViews.ContainsKey(id)) {
                        continue;
                    }
                    // A filter whose column values are still materializing gets no view yet and is
                    // reported as pending, so a later call can create it.
                    if (columnValuesMaterializationService.IsPendingMaterialization(filter, ExchangeSnapshot)) {
                        initializingFilters.Add(id, true);
                        continue;
                    }

                    // The view sends its scripts to the client through this view's Update.
                    VisibleFilter filterView = new VisibleFilter(
                        ApplicationThread.GetImpl(),
                        DocumentView,
                        id,
                        filter,
                        script => Update(script),
                        renderContext,
                        true,
                        IsStatic);
                    this.visibleFilters.Add(id, filterView);
                    filterViews.Add(id, filterView);
                }
            }
            foreach (FilterControl filter in filters) {
                JsonBundle bundle = new JsonBundle();
                var xmlFilter = filter.FilterReference.FilterBase;
                var id = filter.FormattedId;
                bundle["id"] = id;
                bundle["filterId"] = xmlFilter.DocumentNodeId.ToString();
                if (initializingFilters.ContainsKey(id)) {
                    bundle["pending"] = true;
                    resultBundles.Add(bundle);
                    continue;
                }
                var sb = new StringBuilder();
                // A filter whose InitializeFilter returns false is left out of the result
                // entirely.
                if (!filterViews[id].InitializeFilter(xmlFilter, sb, renderContext.RenderPurpose)) {
                    continue;
                }
                bundle["height"] = xmlFilter.ClientHeight;
                bundle["initScript"] = sb.ToString();
                resultBundles.Add(bundle);
            }
            return resultBundles.ToArray();
        }

        /// <summary>
        /// Looks up the filter view under the lock but reads from it outside the lock; an unknown
        /// id returns null.
        /// </summary>
        private JsonBundle ReadFromFilter(String filterId, String args) {
            VisibleFilter filterView;
            lock (this.visibleFilters) {
                if (!visibleFilters.TryGetValue(filterId, out filterView)) {
                    return null;
                }
            }
            FilterViewContext filterContext = new FilterViewContext();
            return filterView.ReadFromFilter(args, filterContext);
        }
    }
}
