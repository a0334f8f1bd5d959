/*
 * Builds and drives a web-based dialog for viewing and changing trust in a document's content:
 * signed and unsigned entities grouped by author role, plus managed scripts and data functions.
 * The outer view follows the application. While the dialog is visible it keeps at most one nested
 * DocumentWebView for the current document, rebuilds it on every document change, and disposes it
 * when the dialog or the document closes. The nested view answers client calls by acting on the
 * document's SignatureTrustService. It also serves a settings snapshot that Settings,
 * AuthorRoleSettings, AuthorSettings and TrustableSettings turn into JSON bundles. Document
 * triggers and the trust service's change event both push a freshly built bundle to the client.
 * TrustableTypedHash is the string key shared with the client, and it holds either a typed hash or
 * a bare legacy script hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web
{
    /// <summary>
    /// Manages of trusted scripts
    /// </summary>
    internal sealed class ManageTrustWebView : NonDocumentWebView
    {
        /// <summary>
        /// Application whose current document the dialog follows; the two document events are
        /// subscribed to in the constructor and removed in Dispose.
        /// </summary>
        private readonly AnalysisApplication analysisApplication;
        /// <summary>
        /// When false, InitializeCore opens the dialog straight away for
        /// selectedTrustableTypedHash; the flag is also passed to the client in the initialize
        /// call.
        /// </summary>
        private readonly bool singleton;
        /// <summary>
        /// Entity the client should highlight. It is set at construction, replaced whenever an
        /// OpenDialog call carries a parseable bundle, and sent as its typed-hash string in the
        /// openDialog and show scripts.
        /// </summary>
        private TrustableTypedHash selectedTrustableTypedHash;
        /// <summary>
        /// The single nested view for the current document, or null while the dialog is hidden, no
        /// document is open, or after disposal. Only OnDocumentChanged sets it and only
        /// DisposeDocumentWebView clears it.
        /// </summary>
        private DocumentWebView documentWebView;
        /// <summary>
        /// Set by OpenDialog and cleared by Close from the client; OnDocumentChanged builds a
        /// nested view only while this is true, so document switches while hidden just dispose any
        /// old view.
        /// </summary>
        private bool visible;

        public event EventHandler OnClose;

        public ManageTrustWebView(AnalysisApplication analysisApplication, bool singleton = true, TrustableTypedHash selectedTrustableTypedHash = null)
            : base(analysisApplication)
        {
            this.analysisApplication = analysisApplication;
            this.singleton = singleton;
            this.selectedTrustableTypedHash = selectedTrustableTypedHash;

            // Both subscriptions must be undone in Dispose; otherwise the application's events
            // keep a reference to this view and keep calling it after disposal.
            this.analysisApplication.DocumentChangedViewAware += AnalysisApplicationDocumentChanged;
            this.analysisApplication.DocumentClosing += AnalysisApplicationDocumentClosing;
        }

        /// <summary>
        /// Read fresh from the application on each access; it can be null when no document is open,
        /// which OnDocumentChanged checks before building a nested view.
        /// </summary>
        private Document Document
        {
            get { return this.analysisApplication.Document; }
        }

        public void Close()
        {
            // The handlers are copied to a local first, so the null check and the call see the
            // same invocation list even if a handler unsubscribes in between.
            var handlers = this.OnClose;
            if (handlers != null)
                handlers(this, new EventArgs());
        }

        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal: the event handlers and the nested view are managed
            // objects, so with disposing false the method just defers to the base.
            if (disposing)
            {
                this.analysisApplication.DocumentChangedViewAware -= AnalysisApplicationDocumentChanged;
                this.analysisApplication.DocumentClosing -= AnalysisApplicationDocumentClosing;

                this.DisposeDocumentWebView();
            }
            base.Dispose(disposing);
        }

        protected override string GetContentCore()
        {
            return null;
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            // Reports whether a controller is registered under this view's Id. The client is told
            // the result, and PageBusMessage forwards topics only when a controller exists.
            var hasController = this.analysisApplication.RequireService<WebViewRegistry>().TryGetController(this.Id, out _);
            bool isOnline = this.analysisApplication.RequireService<LibraryManager>().InternalLibraryManager.ConnectivityService.IsOnline;
            var showUntrustScripts = FeatureToggles.ShowUntrustScripts;

            // The four flags are JSON-serialized so the client receives literal true/false values,
            // while Id is quoted as a string. Example: a singleton view, online, no controller and
            // the feature toggle off gives initialize('<Id>', false, true, true, false).
            scriptBuilder.AppendFormat("Elteno.Application.ManageTrustControl.initialize('{0}', {1}, {2}, {3}, {4});", this.Id, JsonSerializer.Serialize(hasController), JsonSerializer.Serialize(this.singleton), JsonSerializer.Serialize(isOnline), JsonSerializer.Serialize(showUntrustScripts));

            // A non-singleton view is created to show one entity, so the dialog is opened within
            // the same initialization script instead of waiting for the client to ask.
            if (!this.singleton)
                scriptBuilder.Append(StringExtensions.Printf("Elteno.Application.ManageTrustControl.openDialog('{0}');", this.selectedTrustableTypedHash?.ToTypedHashString));
        }

        protected override void InvokeModifyCore(string method, string args)
        {
            switch (method)
            {
                // Passes a page-bus topic from the client to the registered controller, with the
                // topic's message decoded as a JSON bundle. Unparseable topics, and calls when no
                // controller is registered, are dropped without error.
                case "PageBusMessage":
                    {
                        PageBusTopic topic = PageBusTopic.FromJson(args);
                        if (topic == null)
                            return;

                        IWebViewController controller;
                        if (this.analysisApplication.RequireService<WebViewRegistry>().TryGetController(this.Id, out controller))
                            controller.ProxyTopicPublished(topic, JsonBundle.Deserialize(topic.Message));

                        return;
                    }
                case "Close":
                    // Cleared first, so the following OnDocumentChanged only disposes the nested
                    // view and builds no new one; OnClose subscribers then run with the document
                    // view already gone.
                    this.visible = false;
                    this.OnDocumentChanged();
                    this.Close();
                    break;
                case "OpenDialog":
                    // Set visible before OnDocumentChanged so the nested document view is created
                    // now, and its initialization scripts reach the client before the show script
                    // below.
                    this.visible = true;
                    this.OnDocumentChanged();

                    JsonBundle jsonBundle;
                    // If args is not a JSON bundle the previous selection stays. A bundle with an
                    // empty SelectedTrustableTypedHash clears the selection, because
                    // FromTypedHashString returns null for empty strings.
                    if (JsonBundle.TryDeserialize(args, out jsonBundle))
                    {
                        this.selectedTrustableTypedHash = TrustableTypedHash.FromTypedHashString(jsonBundle.GetString("SelectedTrustableTypedHash"));
                    }
                    this.Update(StringExtensions.Printf("Elteno.Application.ManageTrustControl.show('{0}');", this.selectedTrustableTypedHash?.ToTypedHashString));
                    break;
            }
        }

        private void AnalysisApplicationDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Any document switch rebuilds the nested view for the new document, or only disposes
            // it while the dialog is hidden.
            this.OnDocumentChanged();
        }

        private void AnalysisApplicationDocumentClosing(object sender, ClosingEventArgs<Document> e)
        {
            // Disposal is handed to the closing document as a close action instead of being done
            // here, so the nested view is torn down as part of the document's own close sequence.
            e.AddCloseAction(this.DisposeDocumentWebView);
        }

        private void DisposeDocumentWebView()
        {
            // The field is cleared before the teardown calls, so anything re-entering during
            // TearDown, RemoveChild or Dispose finds no nested view and cannot dispose it twice.
            // The order matters: the client is told to tear down while the child is still
            // attached, and only then is it detached and disposed.
            var disposable = this.documentWebView;
            this.documentWebView = null;
            if (disposable != null)
            {
                disposable.TearDown();
                this.RemoveChild(disposable);
                disposable.Dispose();
            }
        }

        private void OnDocumentChanged()
        {
            // Always starts clean: any old nested view is disposed even if the document did not
            // change, for example on OpenDialog, so the client reinitializes from current state.
            DisposeDocumentWebView();
            if (this.visible)
            {
                var document = Document;
                if (document != null)
                {
                    // AddChild returns the attached child. Its initialization scripts
                    // (initializeDocument followed by the base scripts) are pushed at once so the
                    // client can start reading settings for the new document.
                    var documentWebView = this.AddChild(new DocumentWebView(document));
                    this.documentWebView = documentWebView;
                    this.Update(documentWebView.GetInitializationScripts());
                }
            }
        }

        #region DocumentWebView class

        /// <summary>
        /// A web view for document state.
        /// </summary>
        private class DocumentWebView : NestingWebView<Document>
        {
            /// <summary>
            /// Signers whose AddAuthorTrust threw UserTrustException; each author entry reports
            /// FailedToPersistTrust from this set. Nothing in this class removes entries, so the
            /// flag lasts as long as this nested view, which is rebuilt on each document change.
            /// </summary>
            private readonly HashSet<SignerWithRole> failedToPersistTrust = new HashSet<SignerWithRole>();

            /// <summary>
            /// The document's trust service, used for every trust action and for building settings;
            /// its SignatureTrustChanged event is subscribed to in the constructor and removed in
            /// Dispose.
            /// </summary>
            private readonly SignatureTrustService signatureTrustService;
            private readonly bool canTrustScripts;

            public DocumentWebView(Document document)
                : base(document)
            {
                this.signatureTrustService = document.RequireService<SignatureTrustService>();
                this.signatureTrustService.SignatureTrustChanged += OnSignatureTrustChanged;
                // Script trust is offered only once the script trust service knows the client
                // type. The value is fixed here, so a later determination shows up only after the
                // nested view is rebuilt.
                this.canTrustScripts = Model.RequireService<ScriptTrustService>().ClientType != Dxp.Internal.Utilities.ClientType.NotYetDetermined;

                // Signed-entity changes, data and expression function edits, managed-script edits
                // and row-count changes of any data table are all routed to
                // OnSignatureTrustChanged, so any of them resends the complete settings to the
                // client.
                Trigger signedEntitiesTrigger = document.GetSignedEntitiesTrigger();

                // Events when one of the data functions have been added and/or removed in the document
                Trigger functionsTrigger =
                    Trigger.CreateCompositeTrigger(
                                                   Trigger.CreatePropertyTrigger(
                                                                                 document.Data.DataFunctions,
                                                                                 Dxp.Data.DataFunctions.DataFunctionCollection.PropertyNames.Items),
                    // Events when one of the data functions have been changed(renamed, signed or edited) in the document
                                                   Trigger.CreateSubTreeTrigger(
                                                                                document.Data.DataFunctions,
                                                                                typeof(Dxp.Data.DataFunctions.DataFunction),
                                                                                Dxp.Data.DataFunctions.DataFunction.PropertyNames.DataFunctionDefinition),
                                                   Trigger.CreateSubTreeTrigger(
                                                                                document.Data.DataFunctions,
                                                                                typeof(Dxp.Data.DataFunctions.DataFunctionImpl),
                                                                                Dxp.Data.DataFunctions.DataFunctionImpl.PropertyNames.FunctionDefinition),

                                                   Trigger.CreatePropertyTrigger(
                                                                                 document.Data.ExpressionFunctions,
                                                                                 Dxp.Data.DataFunctions.DataFunctionExpressionFunctionCollection.PropertyNames.Items),
                    // Events when one of the expression functions has been changed(renamed, signed or edited) in the document
                                                   Trigger.CreateSubTreeTrigger(
                                                                                document.Data.DataFunctions,
                                                                                typeof(Dxp.Data.DataFunctions.DataFunctionExpressionFunctionNode),
                                                                                Dxp.Data.DataFunctions.DataFunctionExpressionFunctionNode.PropertyNames.Value),

                    // Managed scripts, i.e. auto-executable and remote procedure calls

                    // Events when one of the managed scripts have been added and/or removed in the document
                                                   Trigger.CreatePropertyTrigger(
                                                                                 document.ScriptManager,
                                                                                 Application.Scripting.ScriptManager.PropertyNames.ManagedScripts),
                    // Events when one of the managed scripts have been changed in the document
                                                   Trigger.CreateSubTreeTrigger(
                                                                                document.ScriptManager,
                                                                                typeof(Application.Scripting.ManagedScriptDefinition),
                                                                                Application.Scripting.ManagedScriptDefinition.PropertyNames.ScriptDefinition));

                // Events when data for one or datatables in a document changes
                Trigger updatedDataTablesTrigger = Trigger.CreateSubTreeTrigger(document.Data,
                                                                                typeof(DataTable),
                                                                                DataTable.PropertyNames.RowCount);

                // Register event handler for signature trust changes
                this.EventManager.AddEventHandler(OnSignatureTrustChanged, signedEntitiesTrigger,
                                                           functionsTrigger, updatedDataTablesTrigger);
            }

            /// <summary>
            /// Called by the outer view before the child is detached and disposed, so the client
            /// can drop its document state while this view can still send scripts.
            /// </summary>
            public void TearDown()
            {
                this.Update("Elteno.Application.ManageTrustControl.tearDown();");
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Must match the subscription in the constructor; otherwise the document's
                    // trust service keeps this disposed view alive and keeps sending update
                    // scripts through it.
                    this.signatureTrustService.SignatureTrustChanged -= OnSignatureTrustChanged;
                }
                base.Dispose(disposing);
            }

            #region WebView impl.

            protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
            {
                // The client's document part is initialized with this child's own Id before the
                // base class appends its scripts.
                scriptBuilder.AppendFormat("Elteno.Application.ManageTrustControl.initializeDocument('{0}');", this.Id);
                base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            }

            protected override void InvokeModifyImpl(string method, string args)
            {
                switch (method)
                {
                    case "ReviewEntity":
                        {
                            TypedHash typedHash = null;
                            ISignedEntity signedEntity;
                            // The client sends a JSON bundle with TrustableTypedHash. A legacy key
                            // (no type prefix) fails TryGetTypedHash, and an unknown entity fails
                            // TryGetSignedEntity; in both cases nothing happens.
                            if (TrustableTypedHash.FromTypedHashString(JsonBundle.Deserialize(args).GetString("TrustableTypedHash"))?.TryGetTypedHash(out typedHash) == true &&
                                Model.TryGetSignedEntity(typedHash, out signedEntity))
                            {
                                var analysisApplication = Model.RequireService<AnalysisApplication>();
                                var reviewWebView = ReviewTrustWebView.Create(analysisApplication, false, signedEntity);
                                // Declared as null before it is assigned so the lambda can refer
                                // to itself and unsubscribe. On close, the ReviewTrustWebView is
                                // detached and the handler is removed, and the using block then
                                // disposes that view.
                                EventHandler onReviewClose = null;
                                onReviewClose = (sender, eventArgs) =>
                                    {
                                        using (reviewWebView)
                                        {
                                            this.RemoveChild<ReviewTrustWebView>(reviewWebView);
                                            reviewWebView.OnClose -= onReviewClose;
                                        }
                                    };
                                reviewWebView.OnClose += onReviewClose;
                                this.AddChild(reviewWebView);
                                // The new child's initialization scripts are sent through this
                                // nested view, after AddChild has attached it.
                                this.Update(reviewWebView.GetInitializationScripts());
                            }
                            break;
                        }
                    case "TrustUnsignedEntities":
                        {
                            // RoleIdentifier matches the value that AuthorSettings.ToBundle
                            // writes, so the client echoes back the role of the unknown-author
                            // entry it acted on.
                            var role = new AuthorRole(JsonBundle.Deserialize(args).GetString("RoleIdentifier"));
                            Model.TrustUnsignedEntities(role, this.signatureTrustService);
                            break;
                        }
                    case "AddAuthorTrust":
                        this.AddAuthorTrust(args);
                        break;
                    case "RevokeAuthorTrust":
                        this.RevokeAuthorTrust(args);
                        break;
                    case "RevokeEntityTrust":
                        this.RevokeEntityTrust(args);
                        break;
                    case "exportCertificate":
                        Document document = this.GetService<Document>();
                        // args has the form type:hash, for example mod:ab12. Input that does not
                        // split into exactly two parts is ignored, as is a missing document
                        // service or any type other than mod or external_action.
                        string[] splitArgs = args.Split(':');
                        if (splitArgs.Length != 2 || document == null)
                            return;

                        string type = splitArgs[0];
                        string hash = splitArgs[1];

                        if (type == "mod")
                        {
                            // Mods are looked up by hash in the model's mod manager; an unknown
                            // hash exports nothing.
                            if (Model.ModManager.TryGetModWithHash(hash, out Application.Mods.ManagedModDefinition mod))
                                CertificateExportTool.ExportModCertificate(document, mod.ModDefinition);
                        }
                        else if (type == "external_action")
                        {
                            // External actions are exported from the hash alone, with no lookup in
                            // this method.
                            CertificateExportTool.ExportExternalActionCertificate(document, hash);
                        }
                        break;
                    default:
                        // Unrecognized methods are passed to the base nesting view.
                        base.InvokeModifyImpl(method, args);
                        break;
                }
            }

            protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, WebView<Document>.ReadContext readContext)
            {
                TypedHash typedHash = null;
                ISignedEntity signedEntity;

                if ("GetSettings".Equals(method, StringComparison.Ordinal))
                {
                    // With args SyncTrust, a trust sync is queued on the application thread and
                    // the current settings are returned at once, without waiting for the sync.
                    if (StringExtensions.EqualsOrdinal(args, "SyncTrust"))
                    {
                        this.ApplicationThread.InvokeAsynchronously(() => Model.SyncTrust(null));
                    }
                    return GetSettings(snapshotNode).AsReadResult();
                }
                else if ("GetModSvg".Equals(method, StringComparison.Ordinal))
                {
                    // The mod id is resolved against the snapshot document. When the result is
                    // null, for example for an unknown mod, control falls through to the base read
                    // below.
                    var result = ModSvgIcon.WebViewRead(method, args, null, modId =>
                    {
                        if (snapshotNode.ModManager.TryGet(modId, out var mod))
                        {
                            return mod.ModDefinition;
                        }

                        return null;
                    });
                    if (result != null)
                    {
                        return result;
                    }
                }
                else if ("sf-http-get".Equals(method, StringComparison.Ordinal) &&
                    TrustableTypedHash.FromTypedHashString(JsonBundle.Deserialize(args).GetString("TrustableTypedHash"))?.TryGetTypedHash(out typedHash) == true &&
                    snapshotNode.TryGetSignedEntity(typedHash, out signedEntity))
                {
                    // certificate is not stored as a resource, retrieve it from the signing service
                    byte[] certificateBytes = signedEntity.SignatureInfo.GetCertificateBytes(this.signatureTrustService);
                    // This branch is reached only for sf-http-get, because the && chain parses
                    // args only after the method matches, and only when the key is typed and the
                    // entity exists in the snapshot. When no certificate bytes come back, control
                    // falls through to the base read.
                    if (certificateBytes != null)
                    {
                        return new HttpContentReadResult(new HttpContent("application/pkix-cert", certificateBytes));
                    }
                }
                // Reached for every other method and for any listed branch whose lookup or result
                // failed.
                return base.InvokeReadImpl(method, args, snapshotNode, readContext);
            }

            protected override void OnUpdateRequired(bool isStreaming)
            {
                // isStreaming is ignored; every update request simply invalidates the view.
                this.Invalidate();
            }

            #endregion

            #region Settings

            private void AddAuthorTrust(string args)
            {
                var signerWithRole = SignerWithRole.CreateFromBundle(JsonBundle.Deserialize(args));
                // If the service throws UserTrustException, the signer is remembered and settings
                // are pushed right away, so the client can show FailedToPersistTrust for that
                // author. Any other exception propagates to the caller.
                try
                {
                    this.signatureTrustService.AddAuthorTrust(signerWithRole);
                }
                catch (UserTrustService.UserTrustException)
                {
                    this.failedToPersistTrust.Add(signerWithRole);
                    OnSignatureTrustChanged();
                }
            }

            private JsonBundle GetSettings(Document document)
            {
                // Builds a new snapshot on every call; no settings are cached between calls.
                return Settings.Create(document, this.signatureTrustService, this.canTrustScripts, this.failedToPersistTrust).ToBundle();
            }

            private void OnSignatureTrustChanged()
            {
                // Handles both the trust service event and the document triggers. It rebuilds
                // settings from Model, the live document, and sends them inline as JSON in an
                // update call.
                string script = Localization.FormatInvariant("Elteno.Application.ManageTrustControl.update({0});", this.GetSettings(Model).ToJson());
                this.Update(script);
            }

            private void RevokeAuthorTrust(string args)
            {
                var signerWithRole = SignerWithRole.CreateFromBundle(JsonBundle.Deserialize(args));
                // Unlike AddAuthorTrust, failures here are not caught.
                this.signatureTrustService.RevokeAuthorTrust(signerWithRole);
            }

            private void RevokeEntityTrust(string args)
            {
                TypedHash typedHash = null;
                // Unlike the other actions, args here is the raw typed-hash string, not a JSON
                // bundle. Legacy and empty keys are ignored.
                if (TrustableTypedHash.FromTypedHashString(args)?.TryGetTypedHash(out typedHash) == true)
                    this.signatureTrustService.RevokeEntityTrust(typedHash);
            }

            #endregion
        }

        #endregion

        #region Settings

        private class Settings
        {
            /// <summary>
            /// One entry per author role that has something to show, kept in the order of
            /// AuthorRoleInfo.All.
            /// </summary>
            private readonly List<AuthorRoleSettings> authorRoles;

            private Settings(List<AuthorRoleSettings> authorRoles)
            {
                this.authorRoles = authorRoles;
            }

            public static Settings Create(Document document, SignatureTrustService trustService, bool canTrustScripts, HashSet<SignerWithRole> failedToPersistTrust)
            {
                LicenseManager licenseManager = document.RequireService<LicenseManager>();

                var loadedSignatures = document.GetSignatureInfos();

                // The trust view is built from the document's loaded signatures only; the third
                // argument is an empty sequence.
                var trustView = TrustView.Create(trustService, loadedSignatures, Enumerable.Empty<SignatureInfo>());

                var authorRoles = new List<AuthorRoleSettings>();

                // Visits the two roles in AuthorRoleInfo.All, Developer first and then
                // Configurator.
                foreach (var authorRoleInfo in AuthorRoleInfo.All)
                {
                    var authorRole = authorRoleInfo.AuthorRole;

                    // Only the Developer role collects legacy trustables (managed scripts and data
                    // functions), which end up under its unknown-author entry.
                    var legacyScriptTrustables = new List<TrustableSettings>();
                    // When the Developer role (containing scripts and code that is to be trusted) appears,
                    // add all managed scripts, ie both auto-executable and remote procedure calls.
                    if (authorRole.Equals(AuthorRole.Developer))
                    {
                        // Managed scripts
                        legacyScriptTrustables.AddRange(TrustableSettings.CreateForManagedScripts(document, canTrustScripts));

                        // Managed calculated columns functions
                        legacyScriptTrustables.AddRange(TrustableSettings.CreateForManagedDataFunctions(document, canTrustScripts));
                    }

                    AuthorRoleTrustView authorRoleTrustView;
                    // A role that has no entry in the trust view is still shown, with an empty
                    // trust view, when it has legacy trustables; otherwise it is left out.
                    // Example: with no Configurator entry and one managed script, only the
                    // Developer role is added, plus Configurator if the trust view lists it.
                    if (!trustView.Roles.TryGetValue(authorRole, out authorRoleTrustView))
                    {
                        if (legacyScriptTrustables.Count > 0)
                            authorRoleTrustView = new AuthorRoleTrustView();
                    }
                    if (authorRoleTrustView != null)
                    {
                        var authorRoleSettings = AuthorRoleSettings.Create(
                                                                          licenseManager,
                                                                          authorRoleInfo,
                                                                          authorRoleTrustView,
                                                                          legacyScriptTrustables,
                                                                          canTrustScripts,
                                                                          failedToPersistTrust);
                        authorRoles.Add(authorRoleSettings);
                    }
                }

                return new Settings(authorRoles);
            }

            public JsonBundle ToBundle()
            {
                // The Select is lazy, so the role bundles are produced only when the sequence is
                // enumerated.
                IEnumerable<JsonBundle> authorRolesBundle = this.authorRoles.Select(r => r.ToBundle());

                return new JsonBundle()
                    .Add("AuthorRoles", authorRolesBundle);
            }
        }

        /// <summary>
        /// Holds the settings for an author role, including the static roles such as developer etc.
        /// </summary>
        private class AuthorRoleSettings
        {
            private readonly string headerText;
            private readonly bool userIsAllowedToUseTrustForNonLegacyItems;
            private readonly string userNotAllowedToTrustNonLegacyItemsTooltip;
            /// <summary>
            /// A lazy projection over the trust view's authors: each AuthorSettings is created when
            /// ToBundle enumerates it, and it reads failedToPersistTrust at that time.
            /// </summary>
            private readonly IEnumerable<AuthorSettings> authors;
            private readonly AuthorSettings unknownAuthor;
            private readonly AuthorSettings invalidAuthor;
            private readonly string listContainsBlockedEntitiesNotification;
            private readonly string authorCouldNotBeTrustedNotification;

            private AuthorRoleSettings(string headerText, IEnumerable<AuthorSettings> authors, AuthorSettings unknownAuthor, AuthorSettings invalidAuthor, bool userIsAllowedToUseTrustForNonLegacyItems, string userNotAllowedToTrustNonLegacyItemsTooltip, string listContainsBlockedEntitiesNotification, string authorCouldNotBeTrustedNotification)
            {
                this.headerText = headerText;
                this.authors = authors;
                this.unknownAuthor = unknownAuthor;
                this.invalidAuthor = invalidAuthor;
                this.userIsAllowedToUseTrustForNonLegacyItems = userIsAllowedToUseTrustForNonLegacyItems;
                this.userNotAllowedToTrustNonLegacyItemsTooltip = userNotAllowedToTrustNonLegacyItemsTooltip;
                this.listContainsBlockedEntitiesNotification = listContainsBlockedEntitiesNotification;
                this.authorCouldNotBeTrustedNotification = authorCouldNotBeTrustedNotification;
            }

            public static AuthorRoleSettings Create(LicenseManager licenseManager, AuthorRoleInfo authorRoleInfo, AuthorRoleTrustView authorRoleTrustView, List<TrustableSettings> legacyTrustables, bool canTrustScripts, HashSet<SignerWithRole> failedToPersistTrust)
            {
                // The licence decides only whether unsigned, non-legacy items of this role may be
                // trusted; legacy scripts depend on canTrustScripts instead.
                bool userIsAllowedToUseTrust = licenseManager.IsEnabled(authorRoleInfo.LicensedFeature);
                string userNotAllowedToTrustNonLegacyItemsTooltip = authorRoleInfo.NoLicenseTooltip;

                string listContainsBlockedEntitiesNotification = authorRoleInfo.ListContainsBlockedEntitiesNotification;
                string authorCouldNotBeTrustedNotification = authorRoleInfo.AuthorCouldNotBeTrustedNotification;

                IEnumerable<AuthorSettings> authors = authorRoleTrustView.Authors.Values.Select(
                    authorView => AuthorSettings.CreateForAuthor(authorView, failedToPersistTrust));

                AuthorRole role = authorRoleInfo.AuthorRole;
                // Every included role gets both an invalid-signature entry and an unknown-author
                // entry, even when their entity lists are empty.
                var invalidSignaturesAuthor = AuthorSettings.CreateForEntitiesWithInvalidSignatures(role, authorRoleTrustView.InvalidSignatureEntities);
                var unknownAuthor = AuthorSettings.CreateForUnsigned(role, authorRoleTrustView.UnsignedEntities, legacyTrustables, userIsAllowedToUseTrust, canTrustScripts);

                return new AuthorRoleSettings(authorRoleInfo.HeaderText, authors, unknownAuthor, invalidSignaturesAuthor, userIsAllowedToUseTrust, userNotAllowedToTrustNonLegacyItemsTooltip, listContainsBlockedEntitiesNotification, authorCouldNotBeTrustedNotification);
            }

            public JsonBundle ToBundle()
            {
                IEnumerable<JsonBundle> authorsBundle = this.authors.Select(a => a.ToBundle());

                return new JsonBundle()
                    .Add("HeaderText", this.headerText)
                    .Add("AuthorsBundle", authorsBundle)
                    .Add("UnknownBundle", this.unknownAuthor.ToBundle())
                    .Add("InvalidBundle", this.invalidAuthor.ToBundle())
                    .Add("UserIsAllowedToUseTrustForNonLegacyItems", this.userIsAllowedToUseTrustForNonLegacyItems)
                    .Add("UserNotAllowedToTrustNonLegacyItemsTooltip", this.userNotAllowedToTrustNonLegacyItemsTooltip)
                    .Add("ListContainsBlockedEntitiesNotification", this.listContainsBlockedEntitiesNotification)
                    .Add("AuthorCouldNotBeTrustedNotification", this.authorCouldNotBeTrustedNotification);
            }
        }

        private class AuthorSettings
        {
            /// <summary>
            /// One author row within a role. It is either a real signer, the invalid-signature
            /// group (isInvalid) or the unsigned group (isUnknown), and the two groups have no
            /// signer identity.
            /// </summary>
            private readonly string displayName;
            private readonly string fullName;
            private readonly SignerWithRole identityWithRole;
            private readonly AuthorRole authorRole;
            private readonly IEnumerable<TrustableSettings> trustables;
            private readonly AuthorTrustStatusSettings status;
            private readonly bool isUnknown;
            private readonly bool isInvalid;
            private readonly bool failedToPersistTrust;

            private AuthorSettings(string displayName, string fullName, SignerWithRole identityWithRole, AuthorRole authorRole, IEnumerable<TrustableSettings> trustables, AuthorTrustStatusSettings status, bool isUnknown, bool isInvalid, bool failedToPersistTrust)
            {
                this.displayName = displayName;
                this.fullName = fullName;
                this.identityWithRole = identityWithRole;
                this.authorRole = authorRole;
                this.trustables = trustables;
                this.status = status;
                this.isUnknown = isUnknown;
                this.isInvalid = isInvalid;
                this.failedToPersistTrust = failedToPersistTrust;
            }

            public static AuthorSettings CreateForAuthor(AuthorTrustView authorView, HashSet<SignerWithRole> failedToTrust)
            {
                AuthorTrustInfo trustInfo = authorView.TrustInfo;
                SignerDisplayInfo signerDisplayInfo = authorView.SignerDisplayInfo;
                SignerWithRole signerWithRole = authorView.SignerWithRole;
                string signerDisplayName = signerDisplayInfo.DisplayName;

                // Each signed entity is labelled with the author's short display name as its
                // signer.
                IEnumerable<TrustableSettings> trustables = authorView.SignedEntities.Select(
                    signedEntity => TrustableSettings.CreateForSigned(signedEntity, signerDisplayName));

                AuthorTrustStatusSettings status = AuthorTrustStatusSettings.Create(trustInfo);

                // The last argument is true only when an earlier AddAuthorTrust for this exact
                // signer and role failed to persist.
                return new AuthorSettings(
                    signerDisplayName,
                    signerDisplayInfo.FullDisplayName,
                    signerWithRole,
                    signerWithRole.AuthorRole,
                    trustables,
                    status,
                    false,
                    false,
                    failedToTrust.Contains(signerWithRole));
            }

            public static AuthorSettings CreateForEntitiesWithInvalidSignatures(AuthorRole authorRole, List<InvalidSignatureEntityTrustView> invalidSignatureEntities)
            {
                IEnumerable<TrustableSettings> trustables = invalidSignatureEntities.Select(
                    TrustableSettings.CreateForEntityWithInvalidSignature);

                // The invalid group is never trusted and cannot be toggled. Its message is empty
                // and its detailed message is null, so ToBundle leaves DetailedMessage out.
                AuthorTrustStatusSettings status = new AuthorTrustStatusSettings(false, null, string.Empty, false);

                return new AuthorSettings(WebControlResources.ManageTrustInvalidItems, WebControlResources.ManageTrustInvalidItems, null, authorRole, trustables, status, false, true, false);
            }

            // Create an unknown author entry 
            public static AuthorSettings CreateForUnsigned(AuthorRole authorRole, List<UnsignedEntityTrustView> unsignedEntities, List<TrustableSettings> legacyTrustables, bool userIsAllowedToUseTrustNonLegacyItems, bool canTrustScripts)
            {
                IEnumerable<TrustableSettings> nonLegacyTrustables =
                    unsignedEntities.Select(TrustableSettings.CreateForUnsigned);

                // True when any legacy trustable is not trusted; false when there are no legacy
                // trustables.
                bool legacyTrustablesAreTrustedOrUntrustable = legacyTrustables.Any(scriptBundle => !scriptBundle.Status.IsTrusted);
                // True when some unsigned non-legacy entity is untrusted and its own status allows
                // toggling.
                bool hasSomeUntrustedNonlegacyTrustablesThatCanBeTrusted = nonLegacyTrustables.Any(modBundle => !modBundle.Status.IsTrusted && modBundle.Status.CanToggleTrust);

                // The toggle appears when scripts can be trusted and a legacy item is untrusted,
                // or when the licence allows trusting a togglable unsigned entity. Example:
                // canTrustScripts true, one untrusted script and no unsigned mods give showToggle
                // true and disabledCheckBox false.
                bool showToggle = (canTrustScripts && legacyTrustablesAreTrustedOrUntrustable) ||
                                  (hasSomeUntrustedNonlegacyTrustablesThatCanBeTrusted && userIsAllowedToUseTrustNonLegacyItems);


                bool disabledCheckBox = !showToggle;

                var allTrustables = new List<TrustableSettings>();
                // Non-legacy items are listed first, then legacy scripts and data functions. The
                // lazy projection above is enumerated again here, creating new TrustableSettings
                // objects.
                allTrustables.AddRange(nonLegacyTrustables);
                allTrustables.AddRange(legacyTrustables);

                // The first constructor argument is stored as IsTrusted, so this entry reports
                // IsTrusted equal to disabledCheckBox, which is true exactly when there is nothing
                // to toggle.
                var status = new AuthorTrustStatusSettings(disabledCheckBox, null, string.Empty, showToggle);
                return new AuthorSettings(WebControlResources.ManageTrustUnsignedItems, WebControlResources.ManageTrustUnsignedItems, null, authorRole, allTrustables, status, true, false, false);
            }

            public JsonBundle ToBundle()
            {
                IEnumerable<JsonBundle> trustablesBundle = this.trustables.Select(t => t.ToBundle());
                JsonBundle statusBundle = this.status.ToBundle();

                // IdentityWithRole is null for the unknown and invalid groups. RoleIdentifier is
                // the value the client sends back in TrustUnsignedEntities.
                return new JsonBundle
                {
                    {"DisplayName", this.displayName},
                    {"FullName", this.fullName},
                    {"IdentityWithRole", this.identityWithRole?.ToBundle()},
                    {"RoleIdentifier", this.authorRole.RoleIdentifier},
                    {"Trustables", trustablesBundle},
                    {"Status", statusBundle},
                    {"IsUnknown", this.isUnknown},
                    {"IsInvalid", this.isInvalid},
                    {"FailedToPersistTrust", this.failedToPersistTrust}
                };
            }
        }

        private class TrustableSettings
        {
            /// <summary>
            /// One trustable row. Non-legacy rows carry a typed key from a trust view, while legacy
            /// rows (managed scripts and data functions) carry a bare hash, or no key when the hash
            /// was null.
            /// </summary>
            private readonly string name;
            private readonly string icon;
            private readonly string description;
            private readonly string type;

            private readonly SignerSettings signer;
            private readonly EntityTrustStatusSettings status;
            private readonly TrustableTypedHash trustableTypedHash;
            private readonly bool isLegacyTrustable;

            private TrustableSettings(string name, string icon, string description, string type, SignerSettings signer, EntityTrustStatusSettings status, TrustableTypedHash trustableTypedHash, bool isLegacyTrustable)
            {
                this.name = name;
                this.icon = icon;
                this.description = description;
                this.type = type;

                this.signer = signer;
                this.status = status;
                this.trustableTypedHash = trustableTypedHash;
                this.isLegacyTrustable = isLegacyTrustable;
            }

            private static TrustableSettings Create(EntityTrustView entityTrustView, SignerSettings signer)
            {
                // Shared by the signed, unsigned and invalid factories, which differ only in the
                // signer; name, icon, texts, status and typed key come from the entity's trust
                // view.
                TrustViewEntityMetaData metaData = entityTrustView.MetaData;
                string name = metaData.Name;
                string icon = metaData.Icon;
                string description = metaData.Description;
                string type = metaData.TypeDisplayName;
                EntityTrustStatusSettings status = EntityTrustStatusSettings.Create(entityTrustView.TrustInfo);
                TrustableTypedHash trustableTypedHash = TrustableTypedHash.CreateFromTypedHash(entityTrustView.TypedHash);
                return new TrustableSettings(name, icon, description, type, signer, status, trustableTypedHash, false);
            }

            public EntityTrustStatusSettings Status
            {
                get { return this.status; }
            }

            public static TrustableSettings CreateForLegacyTrust(string name, string description, string type, EntityTrustStatusSettings status, string hash)
            {
                // Legacy items have no signature, so the signer is shown as unknown with no
                // signature bundle or message, and every legacy row uses the same script icon.
                var signer = new SignerSettings(WebControlResources.ManageTrustAuthor_Unknown, SignatureStatus.Unknown, null, null);
                string icon = "Images/Application/Script_16x16.svg";
                var trustableTypedHash = TrustableTypedHash.CreateForLegacyTrust(hash);
                return new TrustableSettings(name, icon, description, type, signer, status, trustableTypedHash, true);
            }

            public static TrustableSettings CreateForUnsigned(UnsignedEntityTrustView unsignedEntity)
            {
                var signer = new SignerSettings(WebControlResources.ManageTrustAuthor_Unsigned, SignatureStatus.Unsigned, null, null);

                return Create(unsignedEntity, signer);
            }

            public static List<TrustableSettings> CreateForManagedScripts(Document document, bool canTrustScripts)
            {

                TrustableSettings CreateForManagedScript(Application.Scripting.ManagedScriptDefinition managedScript)
                {
                    // Legacy script rows take name, description and hash from the script
                    // definition, and the language's display string as the type.
                    string name = managedScript.ScriptDefinition.Name;
                    string description = managedScript.ScriptDefinition.Description;
                    string type = managedScript.ScriptDefinition.Language.GetDisplayString();
                    EntityTrustStatusSettings status = GetTrustStatus(managedScript);
                    string hash = managedScript.ScriptDefinition.Hash;
                    return CreateForLegacyTrust(name, description, type, status, hash);
                }

                EntityTrustStatusSettings GetTrustStatus(Application.Scripting.ManagedScriptDefinition managedScript)
                {
                    string statusText;
                    string detailedMessageText;
                    // Three outcomes, checked in this order: trusted in the library, approved by
                    // the current user (split by membership of the script author group), and
                    // otherwise untrusted.
                    bool isTrusted = true;

                    // A trusted script can be toggled only with the ShowUntrustScripts feature on,
                    // while an untrusted one always sets isUntrusting; either way toggling also
                    // needs canTrustScripts. Example: library-trusted with the feature off gives
                    // isTrusted true and canToggleTrust false.
                    var isUntrusting = FeatureToggles.ShowUntrustScripts;
                    var locallyApprovedByScriptAuthor = false;

                    if (managedScript.IsTrustedInLibrary())
                    {
                        statusText = WebControlResources.ManageTrustStatus_Trusted;
                        detailedMessageText = WebControlResources.TrustDialog_ScriptTrusted;
                    }
                    else if (managedScript.IsApprovedByCurrentUser())
                    {
                        if (ScriptTrustService.IsMemberOfScriptAuthorGroup())
                        {
                            statusText = WebControlResources.TrustDialog_ScriptApprovedByScriptAuthor;
                            detailedMessageText = WebControlResources.TrustDialog_ScriptApprovedByScriptAuthor;
                            // This is the only path that sets LocallyTrustedByScriptAuthor.
                            locallyApprovedByScriptAuthor = true;
                        }
                        else
                        {
                            statusText = WebControlResources.TrustDialog_ScriptTrusted;
                            detailedMessageText = WebControlResources.ScriptSelectorControl_ScriptTrustedByYou;
                        }
                    }
                    else
                    {
                        statusText = WebControlResources.ManageTrustStatus_Untrusted;
                        detailedMessageText = WebControlResources.TrustDialog_ScriptNotTrusted;
                        isTrusted = false;
                        isUntrusting = true;
                    }

                    // The last argument is false, so legacy script rows never report a blocked
                    // hash.
                    return new EntityTrustStatusSettings(isTrusted, detailedMessageText, statusText, canTrustScripts && isUntrusting, locallyApprovedByScriptAuthor, false);
                }

                // One row per managed script, in the order the script manager returns them.
                var trustables = new List<TrustableSettings>();
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var managedScript in document.ScriptManager.GetManagedScripts())
                {
                    var trustable = CreateForManagedScript(managedScript);
                    trustables.Add(trustable);
                }
                return trustables;
            }

            public static List<TrustableSettings> CreateForManagedDataFunctions(Document document, bool canTrustScripts)
            {
                string GetDataFunctionType(IManagedScript managedDataFunction)
                {
                    // A new import context is built for each data function. When the executor
                    // registry can build a definition model, its service type name is used;
                    // otherwise the data function's own service type name is used.
                    var importContext = new ImportContext(document);
                    if (document.RequireService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(managedDataFunction.ServiceType, importContext, out var model))
                    {
                        return model.ServiceType.DisplayName;
                    }
                    return managedDataFunction.ServiceType.DisplayName;
                }

                TrustableSettings CreateForManagedDataFunction(IManagedScript managedDataFunction)
                {
                    string name = managedDataFunction.DisplayName;
                    string description = managedDataFunction.Description;
                    string type = GetDataFunctionType(managedDataFunction);
                    EntityTrustStatusSettings status = GetTrustStatus(managedDataFunction);
                    // The legacy hash is taken from the data function's TrustApproval.
                    string hash = managedDataFunction.TrustApproval.Hash;
                    return CreateForLegacyTrust(name, description, type, status, hash);
                }

                EntityTrustStatusSettings GetTrustStatus(IManagedScript managedDataFunction)
                {
                    string statusText;
                    string detailedMessageText;
                    bool isTrusted = true;
                    var isUntrusting = FeatureToggles.ShowUntrustScripts;
                    var locallyApprovedByScriptAuthor = false;

                    // Same three-way rule as for managed scripts, but checked on the data
                    // function's Identity.
                    if (managedDataFunction.Identity.IsTrustedInLibrary())
                    {
                        statusText = WebControlResources.ManageTrustStatus_Trusted;
                        detailedMessageText = WebControlResources.TrustDialog_ScriptTrusted;
                    }
                    else if (managedDataFunction.Identity.IsApprovedByCurrentUser())
                    {
                        if (ScriptTrustService.IsMemberOfScriptAuthorGroup())
                        {
                            statusText = WebControlResources.TrustDialog_ScriptApprovedByScriptAuthor;
                            detailedMessageText = WebControlResources.TrustDialog_ScriptApprovedByScriptAuthor;
                            locallyApprovedByScriptAuthor = true;
                        }
                        else
                        {
                            statusText = WebControlResources.ManageTrustStatus_Trusted;
                            detailedMessageText = WebControlResources.ScriptSelectorControl_ScriptTrustedByYou;
                        }
                    }
                    else
                    {
                        statusText = WebControlResources.ManageTrustStatus_Untrusted;
                        detailedMessageText = WebControlResources.TrustDialog_ScriptNotTrusted;
                        isTrusted = false;
                        isUntrusting = true;
                    }

                    return new EntityTrustStatusSettings(isTrusted, detailedMessageText, statusText, canTrustScripts && isUntrusting, locallyApprovedByScriptAuthor, false);
                }

                var trustables = new List<TrustableSettings>();

                // Preferences are read once and passed to IgnoreTrustCheck for each data function.
                var preferences = document.RequireService<IImmutablePreferences>();

                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (var managedDataFunction in document.GetDataFunctionScripts())
                {
                    //Data functions with `ignore trust` should be excluded from the list
                    if (managedDataFunction.Identity.IgnoreTrustCheck(preferences))
                        continue;

                    var trustable = CreateForManagedDataFunction(managedDataFunction);
                    trustables.Add(trustable);
                }
                return trustables;
            }

            public JsonBundle ToBundle()
            {
                JsonBundle signerJsonBundle = this.signer.ToBundle();
                JsonBundle statusJsonBundle = this.status.ToBundle();

                // TrustableTypedHash serializes as null for legacy rows created from a null hash;
                // otherwise it is the type:hash or bare-hash string that client calls send back.
                return new JsonBundle
                {
                    {"Name", this.name},
                    {"Icon", this.icon},
                    {"Description", this.description},
                    {"Type", this.type},
                    {"Signer", signerJsonBundle},
                    {"Status", statusJsonBundle},
                    {"TrustableTypedHash", this.trustableTypedHash?.ToTypedHashString},
                    {"IsLegacyTrustable", this.isLegacyTrustable}
                };
            }

            public static TrustableSettings CreateForSigned(SignedEntityTrustView signedEntity, string signerDisplayName)
            {
                // Signed rows carry the verified signature as a bundle and no message.
                var signer = new SignerSettings(signerDisplayName, SignatureStatus.Signed, signedEntity.VerifiedSignature.ToBundle(), null);

                return Create(signedEntity, signer);
            }

            public static TrustableSettings CreateForEntityWithInvalidSignature(InvalidSignatureEntityTrustView invalidSignatureEntity)
            {
                // Rows with an invalid signature carry the error both as a bundle and as its
                // message text.
                var signer = new SignerSettings(WebControlResources.ManageTrustAuthor_Invalid, SignatureStatus.Invalid, invalidSignatureEntity.Error.ToBundle(),
                                                invalidSignatureEntity.Error.Message);

                return Create(invalidSignatureEntity, signer);
            }
        }

        /// <summary>
        /// Key exchanged with the client. A typed key has both parts and prints as type:hash; a
        /// legacy key has a null type and prints as the bare hash.
        /// </summary>
        public class TrustableTypedHash
        {
            private readonly string hash;
            private readonly string type;

            private TrustableTypedHash(string hash, string type)
            {
                this.hash = hash;
                this.type = type;
            }

            public static TrustableTypedHash CreateForLegacyTrust(string hash)
            {
                // A null hash yields no key, so the row's TrustableTypedHash serializes as null.
                if (hash == null)
                {
                    return null;
                }
                return new TrustableTypedHash(hash, null);
            }

            public static TrustableTypedHash CreateFromTypedHash(TypedHash typedHash)
            {
                // The hash and the entity type identifier are copied as strings, which
                // FromTypedHashString and TryGetTypedHash turn back into the same pair.
                return new TrustableTypedHash(typedHash.Hash.HashString, typedHash.EntityType.TypeIdentifier);
            }

            public bool TryGetTypedHash(out TypedHash typedHash)
            {
                // Only typed keys convert; legacy keys return false, so callers that need a signed
                // entity skip them.
                if (this.type != null)
                {
                    typedHash = new TypedHash(Hash.FromHashString(this.hash), new EntityType(this.type));
                    return true;
                }

                typedHash = null;
                return false;
            }

            /// <summary>
            /// The counterpart of TryGetTypedHash: it succeeds only for legacy keys.
            /// </summary>
            public bool TryGetLegacyTrustHash(out string hash)
            {
                if (this.type == null)
                {
                    hash = this.hash;
                    return true;
                }

                hash = null;
                return false;
            }

            public string ToTypedHashString
            {
                // Example: type mod with hash ab12 gives mod:ab12, and a legacy key ab12 gives
                // ab12.
                get { return this.type != null ? this.type + ":" + this.hash : this.hash; }
            }

            public static TrustableTypedHash FromTypedHashString(string id)
            {
                if (string.IsNullOrEmpty(id))
                {
                    // legacy trust hashes can be empty for the legacy trust interface
                    return null;
                }

                // Splits at the first colon only, so mod:ab12 gives type mod and hash ab12, and
                // a:b:c gives type a and hash b:c. Without a colon the key is legacy. A leading
                // colon gives an empty but non-null type, which still counts as typed.
                int index = id.IndexOf(':');
                if (index == -1)
                {
                    return new TrustableTypedHash(id, null);
                }
                var type = id.Substring(0, index);
                return new TrustableTypedHash(id.Substring(index + 1), type);
            }
        }

        // Signature verification result
        private class SignerSettings
        {
            /// <summary>
            /// Signature and message are written only when set, so unsigned and unknown signers
            /// send just their name and status.
            /// </summary>
            private readonly string displayName;
            private readonly SignatureStatus status;
            private readonly JsonBundle signature;
            private readonly string message;

            public SignerSettings(string displayName, SignatureStatus status, JsonBundle signature, string message)
            {
                this.displayName = displayName;
                this.status = status;
                this.signature = signature;
                this.message = message;
            }

            public JsonBundle ToBundle()
            {
                var bundle = new JsonBundle
                {
                    {"DisplayName", this.displayName},
                    {"Status", this.status}
                };
                if (this.signature != null)
                {
                    bundle.Add("Signature", this.signature);
                }
                if (this.message != null)
                {
                    bundle.Add("Message", this.message);
                }
                return bundle;
            }
        }

        /// <summary>
        /// Holds trust status info for a signed item
        /// </summary>
        private sealed class EntityTrustStatusSettings
        {
            /// <summary>
            /// IsTrusted and CanToggleTrust are exposed for CreateForUnsigned, which decides the
            /// unknown-author toggle from them.
            /// </summary>
            private readonly bool isTrusted;
            private readonly string detailedMessage;
            private readonly string message;
            private readonly bool canToggleTrust;
            private readonly bool locallyTrustedByScriptAuthor;
            private readonly bool isEntityHashBlocked;


            public EntityTrustStatusSettings(bool isTrusted, string detailedMessage, string message, bool canToggleTrust, bool locallyTrustedByScriptAuthor, bool isEntityHashBlocked)
            {
                this.isTrusted = isTrusted;
                this.detailedMessage = detailedMessage;
                this.message = message;
                this.canToggleTrust = canToggleTrust;
                this.locallyTrustedByScriptAuthor = locallyTrustedByScriptAuthor;
                this.isEntityHashBlocked = isEntityHashBlocked;
            }

            public bool IsTrusted
            {
                get { return this.isTrusted; }
            }

            public bool CanToggleTrust
            {
                get { return this.canToggleTrust; }
            }

            public JsonBundle ToBundle()
            {
                return new JsonBundle
                {
                    {"IsTrusted", this.isTrusted},
                    {"DetailedMessage", this.detailedMessage},
                    {"Message", this.message},
                    {"CanToggleTrust", this.canToggleTrust},
                    {"LocallyTrustedByScriptAuthor", this.locallyTrustedByScriptAuthor},
                    {"IsEntityHashBlocked", this.isEntityHashBlocked}
                };
            }
            public static EntityTrustStatusSettings Create(EntityTrustInfo trustInfo)
            {
                // Entities from a trust view never set LocallyTrustedByScriptAuthor; only the
                // legacy script status builders can.
                return new EntityTrustStatusSettings(trustInfo.IsTrusted, trustInfo.DetailedMessage, trustInfo.StatusMessage, trustInfo.CanToggleTrust, false, trustInfo.IsEntityHashBlocked);
            }
        }

        /// <summary>
        /// Holds trust status info for an author
        /// </summary>
        private sealed class AuthorTrustStatusSettings
        {
            private readonly bool isTrusted;
            private readonly string detailedMessage;
            private readonly string message;
            private readonly bool canToggleTrust;
           

            public AuthorTrustStatusSettings(bool isTrusted, string detailedMessage, string message, bool canToggleTrust)
            {
                this.isTrusted = isTrusted;
                this.detailedMessage = detailedMessage;
                this.message = message;
                this.canToggleTrust = canToggleTrust;
            }

            public JsonBundle ToBundle()
            {
                var bundle = new JsonBundle
                {
                    {"IsTrusted", this.isTrusted},
                    {"Message", this.message},
                    {"CanToggleTrust", this.canToggleTrust}
                };
                // DetailedMessage is left out when null, as it is for the invalid and unknown
                // groups.
                if (this.detailedMessage != null)
                {
                    bundle.Add("DetailedMessage", this.detailedMessage);
                }
                return bundle;
            }

            public static AuthorTrustStatusSettings Create(AuthorTrustInfo trustInfo)
            {
                // The author's CanNotToggleTrustMessage fills the Message slot.
                return new AuthorTrustStatusSettings(trustInfo.IsTrusted, trustInfo.DetailedMessage, trustInfo.CanNotToggleTrustMessage, trustInfo.CanToggleTrust);
            }
        }

        #endregion Settings

        /// <summary>
        /// Holds info for each author role such as Developer, Configurator etc
        /// </summary>
        private class AuthorRoleInfo
        {
            /// <summary>
            /// Exactly two roles, Developer then Configurator. This order sets the order of role
            /// sections sent to the client, and each entry adds a section whenever its role is in
            /// the trust view or has legacy items.
            /// </summary>
            public static readonly AuthorRoleInfo[] All =
            {
                new AuthorRoleInfo(AuthorRole.Developer,
                     Dxp.Application.Properties.Resources.ManageTrustHeaderModDeveloper,
                     CustomLicense.Functions.ModsUseTrust,
                     Dxp.Application.Properties.Resources.ManageTrust_Mods_NoLicenseToTrust,
                     WebControlResources.ManageTrustListContainsBlockedMods,
                     WebControlResources.ManageTrustAuthorCouldNotBeTrusted_Mods
                ),

                new AuthorRoleInfo(AuthorRole.Configurator,
                    Dxp.Application.Properties.Resources.ManageTrustHeaderExternalActionConfigurator,
                    CustomLicense.Functions.ExternalActionUseTrust,
                    Dxp.Application.Properties.Resources.ManageTrust_ExternalActions_NoLicenseToTrust,
                    Dxp.Application.Properties.Resources.ManageTrustListContainsBlockedExternalActions,
                    WebControlResources.ManageTrustAuthorCouldNotBeTrusted_ExternalActions
                ),
            };

            public AuthorRoleInfo(AuthorRole authorRole, string headerText,
                ILicensedFeature licensedFeature, string noLicenseTooltip, string listContainsBlockedEntitiesNotification, string authorCouldNotBeTrustedNotification)
            {
                this.AuthorRole = authorRole;
                this.HeaderText = headerText;
                this.LicensedFeature = licensedFeature;
                this.NoLicenseTooltip = noLicenseTooltip;
                this.ListContainsBlockedEntitiesNotification = listContainsBlockedEntitiesNotification;
                this.AuthorCouldNotBeTrustedNotification = authorCouldNotBeTrustedNotification;
            }

            public AuthorRole AuthorRole { get; }

            public string HeaderText { get; }

            /// <summary>
            /// Checked per role against the LicenseManager in AuthorRoleSettings.Create to decide
            /// whether unsigned items of that role may be trusted.
            /// </summary>
            public ILicensedFeature LicensedFeature { get; }

            public string NoLicenseTooltip { get; }

            public string ListContainsBlockedEntitiesNotification { get; }

            public string AuthorCouldNotBeTrustedNotification { get; }
        }
    }
}
