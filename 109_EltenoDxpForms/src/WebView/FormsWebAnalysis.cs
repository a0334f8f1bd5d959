/*
 * Hosts a web-based analysis view inside a desktop application by joining a web socket proxy to a
 * tree of web controls rooted at a RootWebControl. Incoming socket messages are parsed as JSON
 * bundles and acknowledgements are dropped. Every other message goes through a RequestQueue that
 * runs HandleRequest on the application thread, which passes it to a registered web view or to a
 * web control found by id. When the control tree changes, OnWebControlTreeChanged collects client
 * changes on the application thread and pushes them as a "wc" message with an Executing or Idle
 * status, and QueueEmptied sends a trailing Idle status when the last message said Executing. The
 * hasPendingUpdate flag is shared by these paths to merge updates and to hold them back until a
 * connection exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Customization;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// Acts as its own service provider: GetService answers for a few locally owned types and
    /// passes every other type on to the analysis application.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class FormsWebAnalysis : IWebAnalysis, IWebSocketSend, IServiceProvider, IDisposable
    {
        private readonly AnalysisApplication analysisApplication;
        private readonly ApplicationThread applicationThread;
        private readonly BackgroundControlHost backgroundControlHost;
        private readonly Customization customization;
        private readonly DocumentView documentView;
        private readonly string waid;
        private readonly IWebConfig webConfig;
        private readonly WebControlRegistry webControlRegistry;
        private readonly WebViewRegistry webViewRegistry;

        /// <summary>
        /// Set while an update is scheduled on the application thread or held back for lack of a
        /// connection, and cleared once the "wc" message is sent; while it is set, further
        /// tree-change notifications are absorbed and QueueEmptied sends nothing.
        /// </summary>
        private bool hasPendingUpdate;
        private bool isDisposed;
        /// <summary>
        /// Changed only by SetAuthorMode, and becomes true only when CanEnterAuthorMode allowed it.
        /// </summary>
        private bool isInAutorMode;

        private RootWebControl rootWebControl;
        private WebSocketProxy webSocketProxy;

        private readonly RequestQueue requestQueue;
        /// <summary>
        /// Status carried by the most recent "wc" message; QueueEmptied reads it to decide whether
        /// a closing Idle message is still owed.
        /// </summary>
        private WebAnalysisStatus lastSentStatus;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(FormsWebAnalysis));

        public FormsWebAnalysis(AnalysisApplication analysisApplication, BackgroundControlHost backgroundControlHost)
        {
            this.analysisApplication = analysisApplication;
            this.backgroundControlHost = backgroundControlHost;
            // The document view current at construction; queued updates enter it again through
            // DocumentView.BeginUse before collecting changes.
            this.documentView = DocumentView.Current;

            this.waid = Identifier.NewIdentifier();

            // Both handlers subscribed here are removed again in Dispose before the proxy is
            // released.
            this.webSocketProxy = this.analysisApplication.RequireService<WebSocketServer>().CreateProxy();
            this.webSocketProxy.ConnectionEstablished += this.OnWebSocketConnectionEstablished;
            this.webSocketProxy.MessageRecieved += this.OnWebSocketMessage;

            // Must be the application thread: change collection and request handling are posted
            // here and check that they run on it.
            this.applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;

            this.customization = new Customization(false, false, false, true, false, false,
                                                   true, true, true, true, true, true, false, false,
                                                   true, true, true, false);

            this.webConfig = new FormsWebConfig();

            // Resolved through GetService, which passes this type on to the analysis application;
            // this works inside the constructor because analysisApplication is already assigned.
            this.webViewRegistry = this.GetService<WebViewRegistry>();

            // The root control is registered so that HandleRequest and CreateImageUrl can find it
            // by id like any other control.
            this.rootWebControl = new RootWebControl(this);
            this.webControlRegistry = new WebControlRegistry();
            this.webControlRegistry.RegisterWebControl(this.rootWebControl);

            // Created last because it reads DocumentView; HandleRequest must run on the
            // application thread and QueueEmptied is handed over as the callback for a drained
            // queue.
            this.requestQueue = new RequestQueue(
                this.applicationThread,
                this.AnalysisApplication,
                this.DocumentView.AnalysisView,
                this.HandleRequest,
                this.QueueEmptied);
        }

        public event EventHandler AuthorModeChanged;
        public event Action RootWebControlInitialized;
        public event EventHandler AnalysisFileInfoChanged
        {
            // Subscribing throws, so no handler can be attached; removing does nothing.
            add { throw ExceptionHelper.NotSupported("AnalysisFileInfoChanged event only supported in web client"); }
            remove { }
        }

        public string SessionId => string.Empty;
        public AnalysisApplication AnalysisApplication => this.analysisApplication;
        public IWebConfig Configuration => this.webConfig;
        public Customization Customization => this.customization;
        public DocumentView DocumentView => this.documentView;
        public string Id => this.waid;
        public bool IsHighlightBrushLinkingEnabled => true;
        public bool IsInAuthorMode => this.isInAutorMode;
        public bool IsShareable => false;
        public bool IsProfessionalClient => true;
        public EltenoPrincipal Principal => EltenoPrincipal.Current;
        public Uri WebSocketUri => this.webSocketProxy.Url;

        /// <summary>
        /// Reading the property throws; no upload manager exists here.
        /// </summary>
        public IUploadFileManager UploadFileManager { get => throw new NotSupportedException(); }


        public void BuildWebControlTree()
        {
            this.rootWebControl.BuildWebControlTree();
        }

        public bool IsInMaximizeCanvasMode { get; set; }

        public string CreateImageUrl(Guid webViewId, string args)
        {
            return WebServer.GetImageUrl(webViewId, args).ToString();
        }

        /// <summary>
        /// Finds the control by id and, if it is an IImageSource, renders the image for args and
        /// seed, saves it to a memory stream and reads it back to build an embedded image URL. seed
        /// must parse as a long, otherwise long.Parse throws. Returns null for an unknown id or a
        /// control that is not an image source.
        /// </summary>
        public string CreateImageUrl(string nodeId, string args, string seed)
        {
            WebControlBase webControl;
            if (this.webControlRegistry.TryGetWebControlById(nodeId, out webControl))
            {
                var imageSource = webControl as IImageSource;
                if (!(imageSource is null))
                {
                    using (RichImage bitmap = imageSource.GetImage(args, long.Parse(seed)))
                    using (var ms = new ChunkedMemoryStream())
                    {
                        // Write bitmap to memory stream
                        bitmap.Save(ms);
                        using (var image = SfImage.FromStream(ms))
                        {
                            return image.ToEmbeddedImageUrl(false);
                        }
                    }
                }
            }

            return null;
        }

        public InitializationParameters CreateInitializationParameters()
        {
            return new InitializationParameters(0, false, false, null, null);
        }

        /// <summary>
        /// Releases the root control and the socket proxy and sets each field to null, so a second
        /// call skips those two; a null proxy makes WebSocketSend log instead of sending.
        /// isDisposed lets a connection callback already queued on the application thread return
        /// early.
        /// </summary>
        public void Dispose()
        {
            if (this.rootWebControl != null)
            {
                this.rootWebControl.Dispose();
                this.rootWebControl = null;
            }
            if (this.webSocketProxy != null)
            {
                this.webSocketProxy.ConnectionEstablished -= this.OnWebSocketConnectionEstablished;
                this.webSocketProxy.MessageRecieved -= this.OnWebSocketMessage;
                this.webSocketProxy.Dispose();
                this.webSocketProxy = null;
            }

            this.requestQueue.Dispose();

            this.isDisposed = true;
        }

        /// <summary>
        /// Example: a request for WebViewRegistry matches none of the four local types and is
        /// answered by the analysis application.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IWebAnalysis))
            {
                return this;
            }
            if (serviceType == typeof(WebControlRegistry))
            {
                return this.webControlRegistry;
            }
            if (serviceType == typeof(DocumentView))
            {
                return this.documentView;
            }
            if (serviceType == typeof(BackgroundControlHost))
            {
                return this.backgroundControlHost;
            }

            return this.analysisApplication.GetService(serviceType);
        }

        public WebControlBase GetWebControl(string controlId)
        {
            // The read lock covers only the lookup; the caller uses the returned control after the
            // lock is released.
            using (this.webControlRegistry.LockForReading())
            {
                return this.webControlRegistry.GetWebControlById(controlId);
            }
        }

        public TWebControl GetWebControl<TWebControl>() where TWebControl : WebControlBase
        {
            using (this.webControlRegistry.LockForReading())
            {
                // Returns the first registered control of that type, or null when there is none;
                // with several matches the registry's enumeration order decides.
                return (TWebControl)this.webControlRegistry.FirstOrDefault(c => c is TWebControl);
            }
        }

        public IWebView GetWebView(Guid viewId)
        {
            IWebView view;
            // Returns null for a view id that was never registered or has been unregistered.
            return this.webViewRegistry.TryGetView(viewId, out view) ? view : null;
        }

        public void InvokeScript(string script)
        {
            this.rootWebControl.EnqueueClientScript(script, sb => sb.Append(script));
        }

        public void OnInitWebRoot()
        {
            if (this.RootWebControlInitialized != null)
            {
                this.RootWebControlInitialized();
            }
        }

        /// <summary>
        /// When not connected, only marks the update as pending, and
        /// OnWebSocketConnectionEstablished later clears the flag and calls back here. When
        /// connected, it schedules at most one collection at a time, so a burst of notifications
        /// produces a single message.
        /// </summary>
        public void OnWebControlTreeChanged()
        {
            if (!this.webSocketProxy.Connected)
            {
                this.hasPendingUpdate = true;
                return;
            }

            // An update is already scheduled or waiting for the connection handler; that update
            // collects these changes too.
            if (this.hasPendingUpdate)
            {
                return;
            }
            this.hasPendingUpdate = true;

            this.applicationThread.InvokeAsynchronously(
                new ApplicationInvocation(() =>
                {
                    using (DocumentView.BeginUse(this.documentView))
                    {
                        var changes = this.CollectChanges();
                        // Reports Executing while requests remain queued, so the client knows more
                        // changes may follow; QueueEmptied later sends the matching Idle.
                        WebAnalysisStatus status = this.requestQueue.Count > 0
                            ? WebAnalysisStatus.Executing
                            : WebAnalysisStatus.Idle;
                        JsonBundle data = CreateResponse(status, changes);
                        this.WebSocketSend(
                            "wc",
                            data,
                            null);

                        // Clearing the flag allows the next notification to schedule an update and
                        // lets QueueEmptied send Idle again.
                        this.hasPendingUpdate = false;
                        this.lastSentStatus = status;
                    }
                }));
        }

        public void RegisterWebView(IWebView view)
        {
            this.webViewRegistry.Register(view);
        }

        /// <summary>
        /// Entering needs both the request and CanEnterAuthorMode, while leaving only flips the
        /// flag without calling the application. Example: enabled true with CanEnterAuthorMode
        /// false gives false, which matches a current false state, so the method returns without
        /// raising AuthorModeChanged.
        /// </summary>
        public void SetAuthorMode(bool enabled)
        {
            bool enterAuthorMode = enabled && this.CanEnterAuthorMode();
            if (this.isInAutorMode == enterAuthorMode)
            {
                return;
            }
            if (enterAuthorMode)
            {
                this.AnalysisApplication.EnterAuthorMode();
            }
            this.isInAutorMode = enterAuthorMode;

            if (this.AuthorModeChanged != null)
            {
                this.AuthorModeChanged(this, EventArgs.Empty);
            }
        }

        public void ToggleVisualizationPropertiesPanel()
        {
            // This should cause an update on the change set for the web control.
            this.rootWebControl.UpdateDocumentWebControlLayout();
        }

        public void UnregisterWebView(IWebView view)
        {
            this.webViewRegistry.Unregister(view);
        }

        public bool WebSocketEnabled()
        {
            return this.webSocketProxy != null && this.webSocketProxy.Connected;
        }

        /// <summary>
        /// Builds the payload first so that every failure can be logged with it, then sends only
        /// through an existing, connected proxy. Send failures are logged with the message cut to
        /// 10000 characters and are not thrown. The returned task is already completed, and ack
        /// receives true whether or not anything was sent.
        /// </summary>
        public Task WebSocketSend(string type, JsonBundle bundle, IReadResult data, Action<bool> ack = null)
        {
            void LogWarn(string format, params object[] args)
            {
                string msg = StringExtensions.Printf(format, args).Truncate(10000);
                Logger.Warn(msg);
            }

            // Runs before the try block, so an empty type throws without invoking ack.
            Robustness.ValidateArgumentNotNullOrEmptyString("type", type);

            var task = Task.FromResult(0);
            try
            {
                var payload = WebSocketProxy.CreatePayloadString(type, bundle, data, 0);

                // Read once into a local so that the null and connection checks and the send all
                // use the same proxy.
                WebSocketProxy webSocket = this.webSocketProxy;
                if (null == webSocket)
                {
                    LogWarn("Could not send websocket message - shutting down. Payload: {0}", payload);
                    return task;
                }
                if (!webSocket.Connected)
                {
                    LogWarn("Could not send websocket message - not connected. Payload: {0}", payload);
                    return task;
                }
                if (!webSocket.Send(payload))
                {
                    LogWarn("Could not send websocket message. Payload: {0}", payload);
                }
                return task;
            }
            finally 
            {
                // The acknowledgement is given without waiting for the message to be transferred
                ack?.Invoke(true);
            }
        }

        public WebSocketChannel CreateWebsocketChannel(int maxOutstandingMessages)
        {
            return new WebSocketChannel(this, maxOutstandingMessages);
        }

        /// <summary>
        /// Must run on the application thread. Merges the root control's pending client changes
        /// with ScriptChange.MergeScriptChanges and turns each into a bundle. If any step throws,
        /// it logs and returns the bundles converted so far; after Dispose it returns an empty
        /// list.
        /// </summary>
        private List<JsonBundle> CollectChanges()
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            var result = new List<JsonBundle>();

            try
            {
                if (this.rootWebControl != null)
                {
                    IEnumerable<WebControlChange> changes =
                        ScriptChange.MergeScriptChanges(this.rootWebControl.GetClientChanges());
                    foreach (Elteno.Dxp.Web.WebControlChange change in changes)
                    {
                        result.Add(change.ToBundle());
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetClientChanges failed.", ex);
            }
            return result;
        }

        /// <summary>
        /// Only Status and Changes vary; a null list becomes an empty array, which QueueEmptied
        /// uses for its status-only message.
        /// </summary>
        private static JsonBundle CreateResponse(WebAnalysisStatus status, List<JsonBundle> changes = null)
        {
            return new JsonBundle
            {
                { "Progress", null },
                { "Status", status.ToString() },
                { "Changes", changes != null ? changes.ToArray() : Array.Empty<JsonBundle>() },
                { "Error", null },
                { "ErrorId", null },
                { "Prompt", null },
                { "PollInterval", 0 },
                { "DocumentNumber", 0 }
            };
        }

        /// <summary>
        /// A message counts as an acknowledgement only when ackId is nonzero; a missing ackId reads
        /// as 0, so the message is handled as a request.
        /// </summary>
        private static bool HandleAckMessage(JsonBundle data)
        {
            long ackId = data.GetLong("ackId", 0);
            return ackId != 0;
        }

        /// <summary>
        /// Routes by nodeId: the literal "WVM" addresses a web view whose viewId, method and args
        /// are nested as JSON inside args, and any other id addresses a registered web control,
        /// whose ApplyAction receives callback and args. Exceptions are logged and rethrown to the
        /// caller.
        /// </summary>
        private void HandleRequest(JsonBundle request)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            var requestInfoForLog = string.Empty;
            try
            {
                string nodeId = request.GetString("nodeId", null);
                string action = request.GetString("callback", null);
                // A missing args value becomes an empty string, so neither Deserialize nor
                // ApplyAction receives null from here.
                string args = request.GetString("args", null) ?? string.Empty;
                if ("WVM".Equals(nodeId, StringComparison.Ordinal))
                {
                    JsonBundle jsonBundle = JsonBundle.Deserialize(args);
                    // A missing or malformed viewId makes Guid.Parse throw, which the outer
                    // handler logs and rethrows.
                    var viewId = Guid.Parse(jsonBundle.GetString("viewId", null));
                    IWebView view = this.GetWebView(viewId);
                    // Requests for an unknown view are dropped without logging.
                    if (view != null)
                    {
                        var method = jsonBundle.GetString("method", null);
                        var actionArgs = jsonBundle.GetString("args", null);
                        try
                        {
                            view.InvokeModify(method, actionArgs);
                        }
                        catch (Exception)
                        {
                            // Records method and args so the outer log line names the failing
                            // call, then rethrows unchanged.
                            requestInfoForLog = StringExtensions.Printf(
                                " WebView.InvokeModify: method = '{0}', args = '{1}'",
                                method ?? "null",
                                actionArgs ?? "null");
                            throw;
                        }
                    }
                }
                else // To correct node...
                {
                    WebControlBase control;
                    // The lock covers only the lookup; ApplyAction runs after it is released.
                    using (this.webControlRegistry.LockForReading())
                    {
                        if (!this.webControlRegistry.TryGetWebControlById(nodeId, out control))
                        {
                            // The request is dropped after this warning, because control stays
                            // null.
                            Logger.WarnFormat("OnWebSocketMessage failed. Control '{0}' does not exist.", nodeId);
                        }
                    }
                    if (control != null)
                    {
                        control.ApplyAction(action, args);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OnWebSocketMessage failed." + requestInfoForLog, ex);
                throw;
            }
        }

        /// <summary>
        /// Sends a status-only Idle message when the last message said Executing; while an update
        /// is pending, that update computes and reports the status itself, so nothing is sent here.
        /// </summary>
        private void QueueEmptied()
        {
            if (this.lastSentStatus == WebAnalysisStatus.Executing && !this.hasPendingUpdate)
            {
                var data = CreateResponse(WebAnalysisStatus.Idle);
                this.WebSocketSend("wc", data, null);
                this.lastSentStatus = WebAnalysisStatus.Idle;
            }
        }

        /// <summary>
        /// Moved onto the application thread, where hasPendingUpdate is otherwise handled; the flag
        /// is cleared first because OnWebControlTreeChanged returns early while it is set.
        /// </summary>
        private void OnWebSocketConnectionEstablished()
        {
            this.applicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
            {
                if (this.isDisposed)
                {
                    return;
                }
                if (this.hasPendingUpdate)
                {
                    this.hasPendingUpdate = false;
                    this.OnWebControlTreeChanged();
                }
            }));
        }

        /// <summary>
        /// Invalid JSON and acknowledgements are dropped on the socket's calling thread; every
        /// other bundle is queued and handled later by HandleRequest.
        /// </summary>
        private void OnWebSocketMessage(object sender, string message)
        {
            if (!JsonBundle.TryDeserialize(message, out JsonBundle data))
            {
                // Not a valid json_bundle, skip it.
                return;
            }

            if (HandleAckMessage(data))
            {
                return;
            }

            this.requestQueue.Enqueue(data);
        }



        /// <summary>
        /// The members from here on return fixed null, empty, false or zero values or throw
        /// NotSupportedException, and the two marked NOP ignore their arguments.
        /// </summary>
        public IAnalysisFileInfo AnalysisFileInfo => null;

        public string AnalysisPath => string.Empty;

        public Authenticator Authenticator
        {
            get { return null; }
        }

        public bool IsMobileTouch => false;

        public bool IsWebMashup => false;

        public int UserTimeZoneDiff => 0;

        public string ViewId => string.Empty;

        string IWebAnalysis.CreateUrl()
        {
            throw new NotSupportedException();
        }

        void IWebAnalysis.InvokeAsynchronousPromptingOperation(string title, string description, PromptingApplicationInvocation promptingApplicationInvocation, PromptFinishedHandlerCallback finishedCallback)
        {
            throw new NotSupportedException();
        }

        void IWebAnalysis.OnDocumentWebControlCreated(WebControlBase documentWebControl)
        {
            //NOP
        }

        void IWebAnalysis.RevertState()
        {
            throw new NotSupportedException();
        }

        void IWebAnalysis.SetTimeZoneDiffFromGmt(int minutes)
        {
            //NOP
        }

        string IWebAnalysis.SpawnWebAnalysisView(Page activePage)
        {
            throw new NotSupportedException();
        }

        public IReadResult InitializeClient()
        {
            throw new NotSupportedException();
        }

        public IReadResult GetTitleForWeb()
        {
            throw new NotSupportedException();
        }
    }
}
