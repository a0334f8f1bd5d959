/*
 * Hosts a mod visualization in a web view. It builds the client initialization script from
 * styling, manifest and developer settings, answers client read calls (queries, developer
 * settings, manifest parsing, icons), and applies client modify calls (transactions, uploaded
 * developer files, manifest reload). Each query is reduced to a subscription key. The first time a
 * key is seen, a trigger handler is registered on the application thread and the key is recorded
 * in addedEventListeners. When that trigger fires, the client gets a NodeChanged event carrying
 * the generation a transaction last stored for the key. The view also keeps its ModContentService
 * registration and development-server connection in step with the current mod reference, and
 * releases both on dispose.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using ApplicationDocument = Elteno.Dxp.Application.Document;

namespace Elteno.Dxp.Web.Mods
{
    /// <summary>
    /// The generic argument is the snapshot node type handed to script generation and read calls
    /// below.
    /// </summary>
    internal sealed class ModVisualizationWebView : VisualContentWebView<ModVisualization>
    {
        /// <summary>
        /// Equals the key SubscriptionKey builds for the data view query registered in
        /// AddEventHandlersForKnownQueries: operation "dataView" plus ":" plus empty args gives
        /// "dataView:". OnUpdateRequired looks this key up to decide whether to push a change
        /// event.
        /// </summary>
        private const string DataViewQuery = "dataView:";
        /// <summary>
        /// Topic of every change event sent for a subscribed query: from triggers, from the update
        /// heuristic, and as rollback notices after a failed transaction.
        /// </summary>
        private const string NodeChanged = "NodeChanged";
        /// <summary>
        /// Reported to the client through GetSdkInfo only.
        /// </summary>
        private const string SdkZipFileName = "elteno-mod-sdk.zip";

        /// <summary>
        /// Resolved from the model's services in the constructor. It is read by developer-server
        /// checks, script generation and the SaveFiles and GetDeveloperSettings calls.
        /// </summary>
        private readonly ModDeveloperSettings developerSettings;
        /// <summary>
        /// Assigned in the constructor after the known-query subscriptions, but before the first
        /// SetupModContentService call that needs it.
        /// </summary>
        private readonly ModContentService modContentService;
        private readonly NotificationService notificationService;
        private readonly InternalPreferenceManager preferenceManager;

        /// <summary>
        /// Styling property names to resolve and add to the style data passed to the mod.
        /// </summary>
        private static readonly Dictionary<string, Func<Box, object>> StylingNames = new Dictionary<string, Func<Box, object>>()
        {
            { "fontFamily",  (box) => box.FontFamily },
            { "fontSize", (box) => box.FontSize },
            { "fontStyle", (box) => box.FontStyle },
            { "fontWeight", (box) => box.FontWeight },
            { "color", (box) => box.Color },
            { "backgroundColor", (box) => box.GetBackgroundColorInHierarchy() },
            { "stroke", (box) => box.Stroke }
        };

        /// <summary>
        /// A set of unique keys corresponding to added event handlers.
        /// </summary>
        private readonly HashSet<string> addedEventListeners = new HashSet<string>();

        /// <summary>
        /// A dictionary over registered queries and their corresponding generation number.
        /// </summary>
        private readonly Dictionary<string, int> generations = new Dictionary<string, int>();

        /// <summary>
        /// Every query read, modify and subscription goes through Resolve, and each returned
        /// context is disposed right after use. The resolver is built with a callback so it reads
        /// ContainerBox at resolve time rather than at construction.
        /// </summary>
        private QueryResolver queryResolver;

        /// <summary>
        /// Cache key currently registered with modContentService, or null. SetupModContentService
        /// keeps at most one key registered, and Dispose unregisters it.
        /// </summary>
        private string registeredModContentCacheKey;
        /// <summary>
        /// Owns the trigger subscriptions added by AddUserEventHandler. RecreateUserEventManager
        /// replaces it and clears addedEventListeners, so that keys can be subscribed again.
        /// </summary>
        private ExternalEventManager userEventManager;
        /// <summary>
        /// Produces tooltip images; its ImageReady event pushes a tooltip refresh to the client.
        /// </summary>
        private ImageFactoryManager tooltipImageFactoryManager;

        public ModVisualizationWebView(ModVisualization model)
            : base(model)
        {
            // Any change to the document's style sheet invalidates the view, so styling sent in
            // the initialization script follows the sheet.
            var trigger = Trigger.CreatePropertyTrigger(model.GetAncestor<ApplicationDocument>(), ApplicationDocument.PropertyNames.StyleSheetHtmlCssJSon);
            AddEventHandler(Invalidate, trigger);

            // Must run before AddEventHandlersForKnownQueries, because AddUserEventHandler adds to
            // userEventManager, which is null until this call.
            RecreateUserEventManager();
            this.developerSettings = model.RequireService<ModDeveloperSettings>();
            this.preferenceManager = model.RequireService<InternalPreferenceManager>();
            this.notificationService = model.RequireService<NotificationService>();

            // Created before queryResolver, which receives this manager as a constructor argument.
            tooltipImageFactoryManager = new ImageFactoryManager();
            tooltipImageFactoryManager.ImageReady += TooltipImageFactoryImageReady;
            //// doing this in mod visualization instead of mod model since mod model does not currently keep track of whether the legend display types are used or not
            AddEventHandler(ConfigureTooltipImageFactories, model.CreateTooltipImageTrigger());
            // Initial configuration; the trigger registered just above only covers later changes.
            ConfigureTooltipImageFactories();

            // Built before AddEventHandlersForKnownQueries, which resolves queries through it.
            queryResolver = new QueryResolver(ApplicationThread.GetImpl(), () => ContainerBox, IsStatic, tooltipImageFactoryManager);

            // Needs both queryResolver and userEventManager to be set, so it must stay after the
            // lines above.
            AddEventHandlersForKnownQueries(model);

            modContentService = model.RequireService<ModContentService>();
            // Runs when the mod definition changes or the referenced mod's ModOrigin changes.
            // Disconnecting and re-registering must happen before Invalidate so the regenerated
            // script sees the new state.
            AddEventHandler(() =>
            {
                SetupObservedStateForDeveloperServerConnection();
                SetupModContentService();

                Invalidate(); // make sure to re generate html to the latest
            }, model.GetModDefinitionTrigger(), Trigger.CreateMutablePropertyTrigger<ManagedModDefinition>(model, ModVisualization.PropertyNames.ModReference, ManagedModDefinition.PropertyNames.ModOrigin));

            // Applies the same two steps once for the initial reference; the handler above only
            // reacts to later changes.
            SetupObservedStateForDeveloperServerConnection();
            SetupModContentService();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the event manager first stops trigger callbacks before the resolver
                // and image factories they use are released.
                userEventManager?.Dispose();
                userEventManager = null;

                queryResolver.Dispose();
                queryResolver = null;

                tooltipImageFactoryManager?.Dispose();
                tooltipImageFactoryManager = null;

                // Only a registered key is unregistered, so disposing a view that never had a mod
                // makes no ModContentService call.
                if (registeredModContentCacheKey != null)
                {
                    modContentService.UnregisterModDefinition(registeredModContentCacheKey);
                    registeredModContentCacheKey = null;
                }
            }

            base.Dispose(disposing);
        }

        private void ConfigureTooltipImageFactories()
        {
            // Called at construction and whenever the tooltip image trigger fires, so factories
            // follow the current renderer settings of the detail items.
            tooltipImageFactoryManager.ConfigureImageFactories(Model.Details.Items.ListRendererSettings(), 20);
        }

        private void SetupModContentService()
        {
            // Example: with "A" registered and a mod whose key is "B", "A" is unregistered, "B"
            // registered, and the field becomes "B". With the same key "A", RegisterModDefinition
            // is called again without unregistering. With no mod, "A" is unregistered and the
            // field cleared.
            var modReference = Model.ModReference;
            if (modReference != null)
            {
                var cacheKey = modReference.ModDefinition.CacheKey;
                // The null check keeps the first registration from unregistering anything. An
                // ordinal match skips unregistering the key about to be registered again.
                if (!cacheKey.EqualsOrdinal(registeredModContentCacheKey) && registeredModContentCacheKey != null)
                {
                    modContentService.UnregisterModDefinition(registeredModContentCacheKey);
                }

                modContentService.RegisterModDefinition(cacheKey, modReference.ModDefinition);
                registeredModContentCacheKey = cacheKey;
            }
            else if (registeredModContentCacheKey != null)
            {
                modContentService.UnregisterModDefinition(registeredModContentCacheKey);
                registeredModContentCacheKey = null;
            }
        }

        /// <summary>
        /// Disconnects the development server if the current mod is not the one it is connected to.
        /// </summary>
        private void SetupObservedStateForDeveloperServerConnection()
        {
            // Acts only when this model has settings and they use a development server. It then
            // disconnects when there is no mod, when the mod id differs from
            // DevelopmentServerModId, or when the mod's origin is not Upload. Example: server mod
            // id "x", referenced mod "x" with a manifest-file origin gives a disconnect.
            if (developerSettings.TryGetSettings(Model, out var devSettings))
            {
                if (!devSettings.UseDevelopmentServer)
                {
                    return;
                }

                var modReference = Model.ModReference;
                if (modReference != null)
                {
                    if (!string.Equals(devSettings.DevelopmentServerModId, modReference.Id, StringComparison.Ordinal)
                        || modReference.ModOrigin.Origin != ModOrigin.OriginValue.Upload)
                    {
                        devSettings.Disconnect();
                    }
                }
                else
                {
                    devSettings.Disconnect();
                }
            }
        }

        private void TooltipImageFactoryImageReady(object sender, EventArgs e)
        {
            // Image callbacks that arrive after the model is detached are dropped.
            if (!Model.IsAttached)
            {
                return;
            }

            // Asks the client's updateTooltip function to refresh the tooltip of this view,
            // identified by Id, without exchanging the snapshot.
            var tooltipTextParam = $"Elteno.Mods.updateTooltip('{Id}');";

            UpdateWithoutExchangingSnapshot(tooltipTextParam);
        }

        /// <summary>
        /// Subscribes every mod property, every axis name and the data view up front. For these
        /// keys, TryAddEventHandlerForQuery then returns false on the client's first ReadQuery, so
        /// that read returns a value instead of only eventHandlerAdded.
        /// </summary>
        private void AddEventHandlersForKnownQueries(ModVisualization model)
        {
            // This local function hides the instance AddEventHandler inside this method. Example:
            // property "Size" yields the key "property:Size".
            void AddEventHandler(JsonBundle bundle)
            {
                var parts = new[]
                {
                    bundle
                };

                var key = SubscriptionKey(parts);

                // The context is disposed when the local function returns, after its trigger and
                // event filter have been taken.
                using var context = queryResolver.Resolve(Model, parts);
                TryAddEventHandlerForQuery(key, context.GetTrigger(), context.GetEventFilter(key));
            }

            foreach (var modProperty in model.Properties)
            {
                AddEventHandler(new JsonBundle().Add("operation", "property").Add("args", modProperty.Name));
            }

            foreach (var axesName in model.AxesNames)
            {
                AddEventHandler(new JsonBundle().Add("operation", "axis").Add("args", axesName));
            }

            // The data view is subscribed through an UnmaterializedDataViewQueryContext built
            // directly rather than through queryResolver. Its key is "dataView:" because token is
            // not part of SubscriptionKey.
            using var context2 = new UnmaterializedDataViewQueryContext(Model, -1);
            var key2 = SubscriptionKey(new[]
            {
                new JsonBundle().Add("operation", "dataView").Add("args", string.Empty).Add("token", "-1")
            });
            TryAddEventHandlerForQuery(key2, context2.GetTrigger(), context2.GetEventFilter(key2));
        }

        /// <summary>
        /// Load a mod from the given path.
        /// </summary>
        public void LoadModFromManifestFile(string filePath)
        {
            // Throws unless developer mode is on and no development server is in use; both checks
            // run before the manifest is read.
            Robustness.ValidateArgumentNotNull(nameof(filePath), filePath);
            ValidateNotUsingDeveloperServer();

            var signingService = (EltenoSigningService)Model.RequireService<SignatureTrustService>().SigningService;

            if (ModDefinition.TryCreateFromManifestFile(filePath, signingService, out var modDefinition, out var errors))
            {
                var origin = ModOrigin.CreateManifestFile(filePath);

                // Cancelling needs no cleanup here, unlike the SaveFiles path, which disconnects
                // the development server on cancel.
                ConfirmReplaceOrAdd(modDefinition, origin, () => { });
            }
            else
            {
                // All parse errors are joined with newlines into a single message for one
                // notification.
                ModManagementWebView.AddFailedToReadModNotification(notificationService, filePath, new[] { string.Join(Environment.NewLine, errors) });
            }
        }

        public void RecreateUserEventManager()
        {
            // Clearing the keys under the lock makes later queries register fresh handlers on the
            // new manager, and makes ReadQuery report eventHandlerAdded again.
            this.userEventManager?.Dispose();

            lock (this.addedEventListeners)
            {
                this.addedEventListeners.Clear();
            }

            this.userEventManager = new ExternalEventManager();
        }

        /// <summary>
        /// The base script is appended first; the mod initialize call then receives this view's Id,
        /// the merged mod and view settings, and the SDK info.
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, ModVisualization snapshotNode)
        {
            JsonBundle GetSdkInfo()
            {
                return new JsonBundle()
                    .Add("zipFileName", SdkZipFileName)
                    .Add("documentationUrl", WebControlResources.ModsDocumentationUrl)
                    .Add("documentationGitUrl", WebControlResources.ModsDocumentationGitUrl);
            }

            JsonBundle GetModViewSettings()
            {
                var bundle = new JsonBundle();

                var debugUrl = string.Empty;
                var developerMode = false;
                // Static views never get developer mode. A debug URL is sent only when developer
                // mode applies, settings exist for the snapshot node, and they use a development
                // server; otherwise it stays empty.
                if (!IsStatic && developerSettings.DeveloperMode)
                {
                    developerMode = true;
                    if (developerSettings.TryGetSettings(snapshotNode, out var settings))
                    {
                        if (settings.UseDevelopmentServer)
                        {
                            debugUrl = settings.DevelopmentServerUrl;
                        }
                    }
                }

                var modDefinition = snapshotNode.ModReference?.ModDefinition;
                if (modDefinition != null)
                {
                    // A mod without a trusted definition stops script generation with an
                    // exception, so no untrusted mod is initialized.
                    var executableModDefinition = modDefinition.GetTrustedModDefinition();
                    if (executableModDefinition is null)
                    {
                        throw ExceptionHelper.InvalidOperation("Expected a trusted mod", Array.Empty<object>());
                    }

                    bundle.Add("mod", modDefinition.GetMetadata().ToBundle());

                    var manifestAxes = new JsonBundle();

                    // Maps each manifest axis name to its mode text; a color axis, when present,
                    // is added under the name "Color".
                    foreach (var axis in executableModDefinition.Axes)
                    {
                        manifestAxes.Add(axis.Name, new JsonBundle().Add("mode", axis.Mode.ToString()));
                    }

                    if (executableModDefinition.ColorAxis != null)
                    {
                        manifestAxes.Add("Color", new JsonBundle().Add("mode", executableModDefinition.ColorAxis.Mode.ToString()));
                    }

                    bundle.Add("manifestAxes", manifestAxes);

                    // The root URL ends in the same cache key that SetupModContentService
                    // registers with modContentService, followed by a slash.
                    bundle.Add("rootUrl", $"{ModContentService.UrlPrefix}{modDefinition.CacheKey}/");
                    bundle.Add("hasTooltips", executableModDefinition.HasTooltips);
                }

                bundle.Add("developerMode", developerMode);
                // The loader, API and font CSS URLs share one pattern: service prefix, global
                // resources hash, "/", then the service path.
                bundle.Add("contentLoaderUrl", ModContentService.UrlPrefix + WebViewResources.GlobalModResourcesHash + "/" + ModContentService.LoaderPath);
                bundle.Add("debugUrl", debugUrl);
                bundle.Add("sandbox", FeatureToggles.SandboxMods);
                bundle.Add("apiUrl", ModContentService.UrlPrefix + WebViewResources.GlobalModResourcesHash + "/" + ModContentService.ApiPath);
                var preference = preferenceManager.GetPreference<ModPreferences>();
                bundle.Add("exportTimeout", preference.ExportTimeout);

                return bundle;
            }

            JsonBundle GetModSettings()
            {
                var bundle = new JsonBundle();
                var box = ContainerBox;
                // The scale area is taken under visual content, and the scale line and tick under
                // that area. Scale fonts come from the area box itself.
                var area = ScaleArea[ContainmentModel.VisualContent];
                var line = ScaleLine[area];
                var tick = ScaleTick[area];
                var boxForFont = Box.CreatePath(area, snapshotNode);
                var scaleLineBox = Box.CreatePath(line, snapshotNode);
                var scaleTickBox = Box.CreatePath(tick, snapshotNode);
                // Container background and font properties are read from the same box; BoxStyling
                // returns an empty bundle when that box is null.
                var general = BoxStyling(box, new[] { "backgroundColor" })
                    .Add("font", BoxStyling(box, new[] { "fontFamily", "fontSize", "fontStyle", "fontWeight", "color" }));
                var scales = new JsonBundle()
                {
                    {
                        "font", BoxStyling(boxForFont, new[]
                        {
                            "fontFamily", "fontSize", "fontStyle", "fontWeight", "color",
                        })
                    },
                    { "line", BoxStyling(scaleLineBox, new[] { "stroke" }) },
                    {
                        "tick",
                        BoxStyling(scaleTickBox, new[]
                        {
                            "stroke",
                        })
                    },
                };

                var styling = new JsonBundle().Add("general", general).Add("scales", scales);

                // Falls back to a ratio of 1 when there is no container box.
                bundle.Add("imagePixelRatio", box?.GetImageScaleFactor() ?? 1f);
                bundle.Add("isStatic", IsStatic);
                bundle.Add("isEditing", !IsStatic && this.RequireService<IWebAnalysis>().IsInAuthorMode);
                // Sends the highest generation stored for any key, or 0 when none is stored.
                // Example: stored generations 3 and 5 give 5.
                bundle.Add("generation", generations.Any() ? generations.Values.Max() : 0);
                bundle.Add("fontCssUrl", ModContentService.UrlPrefix + WebViewResources.GlobalModResourcesHash + "/" + ModContentService.FontCssPath);
                bundle.Add("styling", styling);

                // Static export outside the server client cannot include mods that declare
                // external resources, so the client gets an error message instead.
                if (IsStatic && ProductConstants.ClientType != ClientType.Server && Model.ModReference != null
                    && Model.ModReference.ModDefinition.ExternalResources.Length > 0)
                {
                    bundle.Add("errorMessage", WebControlResources.ModExportErrorDueToExternalResources);
                }

                return bundle;
            }

            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            scriptBuilder.AppendFormat("Elteno.Mods.initialize('{0}',{1},{2});", Id, JsonBundle.Combine(GetModSettings(), GetModViewSettings()).ToJson(), GetSdkInfo().ToJson());
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            // Static views reject every modify call with a notification and change nothing.
            if (IsStatic)
            {
                notificationService.AddErrorNotification(Elteno.Dxp.Application.Properties.Resources.ModVisualizationWebView_InvokeModifyImpl_ErrorNotification_AttemptToModifyWhenNotInteractive.Printf(Model.Title),
                    Elteno.Dxp.Application.Properties.Resources.ModVisualizationWebView_InvokeModifyImpl_ErrorNotificationSummary_AttemptToModifyWhenNotInteractive, null);
                return;
            }

            var modReference = Model.ModReference;
            // SaveFiles is matched case-insensitively; the other modify methods below use ordinal
            // matching, and unmatched methods fall through to the base class.
            if ("SaveFiles".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                if (!developerSettings.DeveloperMode)
                {
                    throw ExceptionHelper.InvalidOperation("Expected developer mode to be enabled", Array.Empty<object>());
                }
                var info = JsonBundle.Deserialize(args);
                var uploadIds = info.GetBundles("uploadIds");
                var serverUrl = info.GetString("serverUrl");
                var manifestJson = info.GetString("manifestJson");
                var connect = info.GetBool("connect", false);
                // A missing upload list or an empty server URL ends the call silently, before any
                // development settings are created.
                if (uploadIds is null || string.IsNullOrEmpty(serverUrl))
                {
                    return;
                }
                var devSettings = developerSettings.GetOrCreateSettings(Model);
                var uploadFileManager = this.RequireService<UploadFileManager>();

                var fileContents = new Dictionary<string, byte[]>();
                foreach (var fileInfo in uploadIds)
                {
                    var uploadId = fileInfo.GetString("id");
                    var filePath = fileInfo.GetString("filePath");

                    IFileUpload fileUpload = null;
                    // Upload ids the manager does not know are skipped, so the definition is built
                    // only from files still available.
                    if (uploadFileManager.TryGetUpload(uploadId, out fileUpload))
                    {
                        using var file = fileUpload.FetchUploadedFile();
                        using var bufferedFile = new MemoryStream();
                        using (var fileStream = file.OpenRead())
                        {
                            fileStream.CopyTo(bufferedFile);
                            // The upload is copied into memory before it is removed, so the bytes
                            // outlive the stored upload.
                            uploadFileManager.RemoveUpload(uploadId); //So the document doesn't grow too large.
                            // Dictionary.Add throws ArgumentException on a repeated filePath; this
                            // loop runs outside the try block below.
                            fileContents.Add(filePath, bufferedFile.ToArray());
                        }
                    }
                }

                try
                {
                    var signingService = (EltenoSigningService)this.RequireService<SignatureTrustService>().SigningService;
                    var uploadedModDefinition = ModDefinition.CreateFromUploadedFiles(fileContents, manifestJson, signingService);
                    var uploadedModOrigin = ModOrigin.CreateClientUpload(serverUrl);

                    // The connection state is set before confirmation. The cancel callback
                    // disconnects and invalidates, undoing a connect chosen here.
                    if (connect)
                    {
                        devSettings.UseDevelopmentServer = true;
                        devSettings.DevelopmentServerUrl = serverUrl;
                        devSettings.DevelopmentServerModId = uploadedModDefinition.Id;
                    }
                    else
                    {
                        devSettings.Disconnect();
                    }

                    ConfirmReplaceOrAdd(uploadedModDefinition, uploadedModOrigin, () =>
                    {
                        devSettings.Disconnect();
                        Invalidate();
                    });
                }
                catch (InvalidOperationException ex)
                {
                    // Only InvalidOperationException is turned into a notification; other
                    // exceptions propagate.
                    ModManagementWebView.AddFailedToReadModNotification(notificationService, devSettings.DevelopmentServerUrl, new[] { ex.Message });
                }

                return;
            }

            if ("ReloadManifest".EqualsOrdinal(method))
            {
                // Reloading applies only to mods whose origin is a manifest file; the origin's
                // Value is passed on as the file path, and the developer checks in
                // LoadModFromManifestFile still apply.
                if (modReference != null && modReference.ModOrigin.Origin == ModOrigin.OriginValue.ManifestFile)
                {
                    LoadModFromManifestFile(modReference.ModOrigin.Value);
                }

                return;
            }

            // Transaction and generation default to 0 when missing. On success the client gets
            // TransactionComplete with the id. On failure it gets the message, and then a
            // NodeChanged event for every key recorded before the failure.
            if ("Transaction".EqualsOrdinal(method))
            {
                var transaction = JsonBundle.Deserialize(args);
                var actions = transaction.GetBundles("actions");
                var transactionId = transaction.GetLong("transactionId", 0);
                var rollbackKeys = new Set<string>();
                try
                {
                    Model.Transactions.ExecuteTransaction(() =>
                    {
                        // The actions are materialized once so both passes walk the same sequence.
                        var actionsArray = actions as JsonBundle[] ?? actions.ToArray();
                        // The first pass stores every action's generation before any Modify runs,
                        // so a NodeChanged event for these keys carries this transaction's
                        // generation. A later action with the same key overwrites the earlier one.
                        foreach (var modifyAction in actionsArray)
                        {
                            var parts = modifyAction.GetBundles("parts").ToArray();
                            var generation = modifyAction.GetInt("generation", 0);

                            var key = SubscriptionKey(parts);
                            rollbackKeys.Add(key);
                            generations[key] = generation;
                        }

                        foreach (var modifyAction in actionsArray)
                        {
                            var parts = modifyAction.GetBundles("parts").ToArray();
                            var modifyArgs = modifyAction.GetBundle("args");
                            var key = SubscriptionKey(parts);

                            using (var context = queryResolver.Resolve(Model, parts))
                            {
                                // The subscription is ensured before modifying, so a change made
                                // by Modify has a handler for its key.
                                TryAddEventHandlerForQuery(key, context.GetTrigger(), context.GetEventFilter(key));
                                context.Modify(modifyArgs);
                            }
                        }
                    });
                    InvokeTransactionCompleteEventHandler(transactionId);
                }
                catch (Exception exception)
                {
                    InvokeTransactionCompleteEventHandler(transactionId, exception.Message);

                    // If an exception is thrown in the first pass, only the keys recorded up to
                    // that point are reported.
                    foreach (var key in rollbackKeys)
                    {
                        InvokeClientEventHandler(NodeChanged, key, false);
                    }
                }

                return;
            }

            if ("ShowErrorNotification".EqualsOrdinal(method))
            {
                var bundle = JsonBundle.Deserialize(args);
                // The client's title and summary are shown directly in the error notification.
                notificationService.AddErrorNotification(bundle.GetString("title"), bundle.GetString("summary"), null);
                return;
            }

            if ("exportCertificate".EqualsOrdinal(method))
            {
                // With no mod referenced, a null definition is passed to the export tool.
                CertificateExportTool.ExportModCertificate(this.GetService<ApplicationDocument>(), modReference?.ModDefinition);
                return;
            }

            base.InvokeModifyImpl(method, args);
        }

        protected override IReadResult InvokeReadImpl(string method, string args, ModVisualization snapshotNode, ReadContext readContext)
        {
            // All read methods here are matched case-insensitively; ModSvgIcon and then the base
            // class handle everything else.
            if ("GetDeveloperSettings".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                var modReference = snapshotNode.ModReference;

                JsonBundle modDefinition = null;
                JsonBundle modOrigin = null;
                var useDevelopmentServer = false;
                // A built-in default URL is reported only when no mod is referenced; with a mod,
                // the stored setting is used instead.
                var devServerUrl = "http://127.0.0.1:8090/";
                var isOnline = false;

                if (modReference != null)
                {
                    // Settings are created for the snapshot node only when a mod is referenced.
                    var settings = developerSettings.GetOrCreateSettings(snapshotNode);

                    modDefinition = modReference.ModDefinition.GetCardBundle();
                    modOrigin = modReference.ModOrigin.ToBundle();
                    useDevelopmentServer = settings.UseDevelopmentServer;
                    devServerUrl = settings.DevelopmentServerUrl;
                    isOnline = this.RequireService<InternalLibraryManager>().IsOnline();
                }

                return new JsonBundle()
                    .Add("mod", modDefinition)
                    .Add("origin", modOrigin)
                    .Add("developmentServerUrl", devServerUrl)
                    .Add("useDevelopmentServer", useDevelopmentServer)
                    .Add("isOnline", isOnline).AsReadResult();
            }

            if ("ParseManifest".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                // On failure the errors are both shown as a notification and returned to the
                // client; on success only the icon and file list are returned.
                if (!ModManifest.TryParse(args, out var manifest, out var errors, false, true))
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    ModManagementWebView.AddFailedToReadModNotification(notificationService, null, new[] { string.Join(Environment.NewLine, errors) });
#pragma warning restore CS0618 // Type or member is obsolete

                    return new JsonBundle()
                        .Add("error", errors).AsReadResult();
                }

                return new JsonBundle()
                    .Add("icon", manifest.Icon)
                    .Add("files", manifest.Files).AsReadResult();
            }

            if ("Query".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                var parts = JsonBundle.Deserialize(args);
                // Args holds a single query bundle whose "parts" array is passed to ReadQuery.
                return ReadQuery(snapshotNode, parts).AsReadResult();
            }

            if ("Queries".Equals(method, StringComparison.OrdinalIgnoreCase))
            {
                var parts = JsonBundle.Deserialize(args);
                var queries = parts.GetBundles("queries");
                var resultList = new List<JsonBundle>();
                // Each query is read independently; an InvalidOperationException in one yields an
                // error entry for that query only.
                foreach (var query in queries)
                {
                    resultList.Add(ReadQuery(snapshotNode, query));
                }
                return new JsonBundle().Add("results", resultList).AsReadResult();
            }

            {
                // The icon helper gets the current mod definition, which may be null, as a
                // one-element array; any non-null result ends the dispatch.
                var result = ModSvgIcon.WebViewRead(method, args, new IModCardData[] { snapshotNode.ModReference?.ModDefinition });
                if (result != null)
                {
                    return result;
                }
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// The first read of a non-static key registers its handler and returns only
        /// eventHandlerAdded, without a value. Later reads, and every read in static mode, return
        /// the value. An InvalidOperationException becomes an error entry; other exceptions
        /// propagate.
        /// </summary>
        private JsonBundle ReadQuery(ModVisualization snapshotNode, JsonBundle query)
        {
            try
            {
                var queryParts = query.GetBundles("parts").ToArray();
                var key = SubscriptionKey(queryParts);

                using var context = queryResolver.Resolve(snapshotNode, queryParts);

                var result = new JsonBundle();
                if (TryAddEventHandlerForQuery(key, context.GetTrigger(), context.GetEventFilter(key)))
                {
                    result.Add("eventHandlerAdded", true);
                }
                else
                {
                    result.Add("value", context.Read());
                }

                return result;
            }
            catch (InvalidOperationException ex)
            {
                return new JsonBundle().Add("error", ex.Message);
            }
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            var addedDataViewListener = false;

            lock (addedEventListeners)
            {
                // Only the data view key is pushed here; every other key relies on its own trigger
                // handler.
                addedDataViewListener = addedEventListeners.Contains(DataViewQuery);
            }

            if (addedDataViewListener) // "NodeChanged" event is the only event from C# so just send this heuristically
            {
                InvokeClientEventHandler(NodeChanged, DataViewQuery, isStreaming);
            }
        }

        /// <summary>
        /// Get a JsonBundle of the given box with the given styling properties properly prepared for passing to javascript.
        /// </summary>
        private static JsonBundle BoxStyling(Box box, IEnumerable<string> properties)
        {
            // Passes the value through the FontFamily HTML style formatter and captures the
            // formatted result through the callback; the raw value is returned if the callback is
            // not invoked.
            object HtmlStyleValue(object value)
            {
                BoxPropertyNames.FontFamily.AppendHtmlStyle((_, formattedValue) => value = formattedValue, value);
                return value;
            }

            var bundle = new JsonBundle();
            if (box != null)
            {
                foreach (var styling in properties)
                {
                    // Names missing from StylingNames are skipped, and a null box yields an empty
                    // bundle.
                    if (StylingNames.ContainsKey(styling))
                    {
                        bundle.Add(styling, HtmlStyleValue(StylingNames[styling](box)));
                    }
                }
            }

            return bundle;
        }

        /// <summary>
        /// Return a unique key representing a query.
        /// </summary>
        private static string SubscriptionKey(JsonBundle[] query)
        {
            // Example: parts [{operation "property", args "P"}, {operation "axis", args "X"}] give
            // "property:P->axis:X". Any other field, such as token or generation, is ignored, so
            // queries differing only there share a key.
            return string.Join("->", query.Select(q => q.GetString("operation") + ":" + q.GetString("args")));
        }

        /// <summary>
        /// Returns false only when the key was already recorded at the first check. It returns true
        /// once addHandler has been scheduled, including when the recheck inside
        /// ProcessEventHandler finds the key added by another caller in the meantime.
        /// </summary>
        private bool AddEventHandlerOnApplicationThread(string eventKey, Action addHandler)
        {
            lock (this.addedEventListeners)
            {
                if (this.addedEventListeners.Contains(eventKey))
                {
                    return false;
                }
            }

            if (ApplicationThread.IsCurrentThreadApplicationThread)
            {
                ProcessEventHandler();
            }
            else
            {
                ApplicationThread.Invoke(ProcessEventHandler);
                // The snapshot is exchanged only on this off-thread path, after the handler has
                // been added on the application thread.
                ExchangeSnapshot();
            }

            return true;

            void ProcessEventHandler()
            {
                lock (this.addedEventListeners)
                {
                    if (this.addedEventListeners.Contains(eventKey))
                    {
                        return; //Someone else added it in parallel.
                    }
                }

                addHandler();
            }
        }

        private void AddUserEventHandler(string key, ExternalStreamingEventHandler eventHandler, params Trigger[] triggers)
        {
            // Must run on the application thread, and a disposed view adds nothing. Adding a
            // recorded key throws, so callers check it first through
            // AddEventHandlerOnApplicationThread.
            ApplicationThread.ValidateOnApplicationThread();

            if (Disposed)
            {
                return;
            }

            lock (this.addedEventListeners)
            {
                if (this.addedEventListeners.Contains(key))
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to add user event handler {0} twice.", key);
                }

                // Every trigger callback exchanges the snapshot before the handler runs. The key
                // is recorded in the same lock as the subscription, so the two stay consistent.
                this.userEventManager.AddThreadSafeStreamingEventHandler(isStreamingUpdate =>
                {
                    ExchangeSnapshot();
                    eventHandler(isStreamingUpdate);
                }, triggers);

                this.addedEventListeners.Add(key);
            }
        }

        private void ConfirmReplaceOrAdd(ModDefinition uploadedModDefinition, ModOrigin uploadedModOrigin, Action onCancel)
        {
            // OnConfirm only assigns Model.ModReference; both the replace and add paths share it.
            var manager = ModManagementWebView.Find(this);

            void OnConfirm(ManagedModDefinition definition)
            {
                // the dialog operation must be done through explicit binding on the bindable model
                Model.ModReference = definition;
            }

            var modReference = Model.ModReference;
            if (modReference != null)
            {
                // Example: current mod "a", upload "b" with "b" in the document's mod manager: "b"
                // is replaced and connectionHasNotChanged is false. An upload "b" with no "b"
                // there replaces the current mod "a".
                var isExactIdMatch = uploadedModDefinition.Id.EqualsOrdinal(modReference.Id);

                // even if upload is from manifest file, the editor might close without updating the manifest,
                // which would leave the link inconsistent and hence prevent it from reconnecting later.
                // therefore use the origin to check if this model has been connected to the uploaded mod's origin before.
                var mod = modReference;
                if (!isExactIdMatch && Model
                    .Context
                    .GetAncestor<ApplicationDocument>()
                    .ModManager
                    .TryGet(uploadedModDefinition.Id, out var matchBasedOnModOrigin))
                {
                    mod = matchBasedOnModOrigin;
                }

                // undo uses the origin reference so if the mod's id was updated in the manifest and in the development server
                // it is necessary to check that both ids are aligned before checking if the origin is equal so there is no confusion
                // the origin can be null when creating an item in the tile browser and dragging and dropping it onto an analysis
                var connectionHasNotChanged = isExactIdMatch
                 && mod.Id.EqualsOrdinal(uploadedModDefinition.Id)
                 && mod.ModOrigin != null && mod.ModOrigin.Equals(uploadedModOrigin);

                manager.ReplaceModWithConfirmation(mod, uploadedModDefinition, uploadedModOrigin, OnConfirm, onCancel, connectionHasNotChanged);
            }
            else
            {
                // With no mod referenced, the upload is offered for adding rather than replacing.
                manager.AddModWithConfirmation(uploadedModDefinition, uploadedModOrigin, OnConfirm, onCancel);
            }
        }

        private void InvokeClientEventHandler(string eventName, string subTopic, bool isStreamingUpdate)
        {
            // Keys without a stored generation send -1.
            if (!generations.TryGetValue(subTopic, out var generation))
            {
                generation = -1; // missing generation
            }

            var eventBundle = new JsonBundle()
                .Add("id", Id)
                .Add("topic", eventName)
                .Add("subTopic", subTopic)
                .Add("data", new JsonBundle()
                    .Add("generation", generation)
                    .Add("isStreamingUpdate", isStreamingUpdate));

            // Sent through Update, unlike the transaction-complete event, which uses
            // UpdateWithoutExchangingSnapshot.
            Update("Elteno.Mods.invokeClientEventHandler({0});", eventBundle.ToJson());
        }

        private void InvokeTransactionCompleteEventHandler(long transactionId, string error = null)
        {
            // An error entry is added only when a message is given, so a successful transaction
            // reports just its id.
            var bundle = new JsonBundle()
                .Add("id", transactionId);

            if (error != null)
            {
                bundle.Add("error", error);
            }

            var eventBundle = new JsonBundle()
                .Add("id", Id)
                .Add("topic", "TransactionComplete")
                .Add("subTopic", string.Empty)
                .Add("data", bundle);

            UpdateWithoutExchangingSnapshot("Elteno.Mods.invokeClientEventHandler(" + eventBundle.ToJson() + ");");
        }

        private bool TryAddEventHandlerForQuery(string key, Trigger trigger, Func<bool> getEventFilter)
        {
            // Static views never subscribe, so ReadQuery always returns values for them.
            if (IsStatic)
            {
                return false; // do not add triggers when in static mode
            }

            return AddEventHandlerOnApplicationThread(key, () =>
                {
                    void EventHandler(bool isStreamingUpdate)
                    {
                        // The filter is evaluated at fire time, so a trigger can fire without any
                        // client event being sent.
                        if (getEventFilter())
                        {
                            InvokeClientEventHandler(NodeChanged, key, isStreamingUpdate);
                        }
                    }

                    AddUserEventHandler(key, EventHandler, trigger);
                }
            );
        }

        private void ValidateNotUsingDeveloperServer()
        {
            // Checks run in order: developer mode first, then the development-server flag.
            // GetOrCreateSettings may create settings for the model as a side effect.
            if (!developerSettings.DeveloperMode)
            {
                throw ExceptionHelper.InvalidOperation("Expected developer mode to be enabled", Array.Empty<object>());
            }

            if (developerSettings.GetOrCreateSettings(Model).UseDevelopmentServer)
            {
                throw ExceptionHelper.InvalidOperation("Expected to not be connected to a developer server", Array.Empty<object>());
            }
        }
    }
}
