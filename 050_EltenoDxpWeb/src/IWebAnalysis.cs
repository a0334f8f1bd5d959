using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Customization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Forms;
using System.Net.WebSockets;
using Elteno.Dxp.Json;
namespace Elteno.Dxp.Web
{
    /// <summary>
    /// A single analysis session in the web client; it inherits WebSocket sending from
    /// IWebSocketSend.
    /// </summary>
    internal interface IWebAnalysis : IWebSocketSend, IServiceProvider
    {
        event EventHandler AuthorModeChanged;

        /// <summary>
        /// Called when the analysis client has initialized the root control.
        /// </summary>
        event Action RootWebControlInitialized;

        event EventHandler AnalysisFileInfoChanged;
        AnalysisApplication AnalysisApplication { get; }
        IAnalysisFileInfo AnalysisFileInfo { get; }
        IUploadFileManager UploadFileManager { get; }
        string AnalysisPath { get; }
        Authenticator Authenticator { get; }
        IWebConfig Configuration { get; }
        Customization Customization { get; }
        DocumentView DocumentView { get; }
        string Id { get; }
        /// <summary>
        /// Id, SessionId and ViewId are separate identifiers and must not be used interchangeably.
        /// </summary>
        string SessionId { get; }
        bool IsHighlightBrushLinkingEnabled { get; }
        bool IsInAuthorMode { get; }
        bool IsShareable { get; }
        bool IsWebMashup { get; }
        bool IsMobileTouch { get; }
        bool IsProfessionalClient { get; }
        EltenoPrincipal Principal { get; }
        /// <summary>
        /// Difference from GMT in minutes, as set through SetTimeZoneDiffFromGmt.
        /// </summary>
        int UserTimeZoneDiff { get; }
        Uri WebSocketUri { get; }
        string ViewId { get; }

        /// <summary>
        /// This is the only settable property, so maximize-canvas mode can change without changing
        /// the session itself.
        /// </summary>
        bool IsInMaximizeCanvasMode { get; set; }

        string CreateImageUrl(Guid webViewId, string args);
        /// <summary>
        /// The seed is part of the URL; changing it gives a different URL for the same node and
        /// arguments.
        /// </summary>
        string CreateImageUrl(string nodeId, string args, string seed);

        InitializationParameters CreateInitializationParameters();

        string CreateUrl();

        /// <summary>
        /// Looks up a web control by the id the client uses.
        /// </summary>
        WebControlBase GetWebControl(string controlId);

        IWebView GetWebView(Guid viewId);

        /// <summary>
        /// Prompting runs asynchronously; results arrive through finishedCallback, not through a
        /// return value.
        /// </summary>
        void InvokeAsynchronousPromptingOperation(string title, string description, PromptingApplicationInvocation promptingApplicationInvocation, PromptFinishedHandlerCallback finishedCallback);

        /// <summary>
        /// Called by the document webcontrol when it has been created.
        /// This triggers a layer of notification (the viewstate notifies the web analysis which in turn notifies the web analysis view).
        /// </summary>
        void OnDocumentWebControlCreated(WebControlBase documentWebControl);

        void OnInitWebRoot();

        /// <summary>
        /// Notifies the AnalysisApplication that something in this WebAnalysis's web control tree have changed.
        /// </summary>
        void OnWebControlTreeChanged();

        /// <summary>
        /// Every view registered here must be unregistered with UnregisterWebView when it goes
        /// away.
        /// </summary>
        void RegisterWebView(IWebView view);

        void RevertState();

        void SetAuthorMode(bool enabled);

        void ToggleVisualizationPropertiesPanel();
        void SetTimeZoneDiffFromGmt(int minutes);

        /// <summary>
        /// Returns a string that identifies the new view for the given page.
        /// </summary>
        string SpawnWebAnalysisView(Page activePage);

        void UnregisterWebView(IWebView view);

        /// <summary>
        /// maxOutstandingMessages limits how many messages may be unacknowledged on the channel at
        /// one time.
        /// </summary>
        WebSocketChannel CreateWebsocketChannel(int maxOutstandingMessages);

        IReadResult InitializeClient();

        IReadResult GetTitleForWeb();
    }
}
