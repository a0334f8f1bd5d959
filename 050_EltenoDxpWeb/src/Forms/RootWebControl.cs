/*
 * Acts as the root of the server-side web control tree for one IWebAnalysis, which is built once
 * and then rebuilt whenever the document or author mode changes. BuildWebControlTree, called
 * directly or through InitFrom, marks the control initialized and builds the children through
 * RebuildWebControlTree. RebuildWebControlTree disposes the old children and runs AttachChildren
 * while progress reports are suppressed. BuildWebControlTree then subscribes to the change events,
 * and Dispose removes those subscriptions. AttachChildren shows a landing page when there is no
 * document; otherwise it adds a horizontal splitter that holds the document control and the
 * visualization properties panel. Client callbacks arrive in ApplyActionCore as string
 * identifiers, and Init and Resize record the client window size that UpdateBounds applies to the
 * first child.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms
{
    internal sealed class RootWebControl : WebControlBase
    {
        private readonly IWebAnalysis webAnalysis;
        /// <summary>
        /// Starts out empty. While it is empty, UpdateBounds does nothing, and Resize uses the
        /// empty state to detect the first real size the client reports.
        /// </summary>
        private Size clientWindowSize = Size.Empty;
        private int horizontalScrollBarHeight;
        private int verticalScrollBarWidth;
        /// <summary>
        /// Stays null before the tree is built and when no document is open, because the landing
        /// page is shown without a splitter. DocumentWebControl and UpdateLayout both depend on
        /// this null check.
        /// </summary>
        private SplitterModelWebControl topLevelContainer;
        private VisualizationPropertiesPanelWebControl visualizationPropertiesPanelWebControl;

        public RootWebControl(IWebAnalysis webAnalysis)
            : base(webAnalysis.Id)
        {
            this.webAnalysis = webAnalysis;
        }

        public Size ClientWindowSize
        {
            get { return clientWindowSize; }
            set { clientWindowSize = value; }
        }

        public int HorizontalScrollBarHeight
        {
            get { return horizontalScrollBarHeight; }
        }

        public bool Initialized { get; private set; }

        public int VerticalScrollBarWidth
        {
            get { return verticalScrollBarWidth; }
        }

        /// <summary>
        /// Reports the control as visible only after BuildWebControlTree has run, and
        /// RebuildWebControlTree relies on this to refuse to run earlier.
        /// </summary>
        public override bool Visible
        {
            get { return Initialized; }
        }

        internal DocumentWebControl DocumentWebControl
        {
            get
            {
                // Falls back to searching the root's own children when there is no splitter, so
                // the result is null unless a DocumentWebControl is found there.
                WebControlBase controlBase = topLevelContainer ?? (WebControlBase) this;
                return controlBase.Controls.OfType<DocumentWebControl>().FirstOrDefault();
            }
        }

        public void BuildWebControlTree()
        {
            // A second call throws, and so does a call made when children already exist.
            // Initialized must be set before RebuildWebControlTree runs, because that method
            // checks Visible, which returns Initialized.
            if (Initialized || Controls.Count > 0)
            {
                throw ExceptionHelper.InvalidOperation("Building web control tree twice");
            }

            Initialized = true;

            RebuildWebControlTree();

            // These handlers are attached only here, which is why Dispose detaches them only when
            // Initialized is true.
            webAnalysis.AuthorModeChanged += OnAuthorModeChanged;
            webAnalysis.AnalysisApplication.DocumentChanged += OnDocumentChanged;
        }

        public void CancelOperationFromClient()
        {
            // Queues a script that asks the client-side Ajax layer to cancel its current
            // operation.
            EnqueueScript("Cancel", sb => sb.Append("Ajax.cancelOperation();"));
        }

        public void EnqueueClientScript(string identifier, Action<StringBuilder> handler)
        {
            EnqueueScript(identifier, handler);
        }

        /// <summary>
        /// Stores the sizes before building, so that UpdateBounds inside the rebuild can size the
        /// first child at once. A second call throws, as BuildWebControlTree does.
        /// </summary>
        public void InitFrom(Size size, int horizontalScrollBarHeight, int verticalScrollBarWidth)
        {
            clientWindowSize = size;
            this.horizontalScrollBarHeight = horizontalScrollBarHeight;
            this.verticalScrollBarWidth = verticalScrollBarWidth;

            BuildWebControlTree();
        }

        public void UpdateDocumentWebControlLayout()
        {
            UpdateLayout();
        }

        /// <summary>
        /// Passes the panel's current proposed width to the splitter as its preferred size and then
        /// invalidates the layout. The proposed width is 0 unless the client is in author mode and
        /// the panel is set to visible.
        /// </summary>
        public void UpdateLayout()
        {
            if (topLevelContainer != null && visualizationPropertiesPanelWebControl != null)
            {
                topLevelContainer.UpdatePreferredSize(visualizationPropertiesPanelWebControl, visualizationPropertiesPanelWebControl.GetProposedWidth());
            }
            InvalidateLayout();
        }

        /// <summary>
        /// Runs from RebuildWebControlTree after the previous children have been disposed, so each
        /// call builds a fresh set of controls.
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();

            var document = webAnalysis.AnalysisApplication.Document;
            if (document == null)
            {
                // The splitter is cleared so that DocumentWebControl and UpdateLayout do not act
                // on a splitter left over from the previous document.
                topLevelContainer = null;
                AddControl(new LandingPageWebViewControl(new LandingPageWebView(webAnalysis)), DockStyle.None);
                return;
            }

            var documentWebControl = new DocumentWebControl(document);
            visualizationPropertiesPanelWebControl = new VisualizationPropertiesPanelWebControl(document, webAnalysis);

            // Splitters are enabled only while the client is in author mode and the feature toggle
            // is on, and this is checked each time the splitter reads DisableSplitters. A dragged
            // width is handed to the panel, which saves it to preferences; the callback's first
            // argument is ignored.
            topLevelContainer = new TopLevelSplitterModelWebControl(
                () => webAnalysis.IsInAuthorMode && FeatureToggles.VisualizationPropertiesPanel,
                (_, width) => visualizationPropertiesPanelWebControl.SetWidth(width));

            AddControl(topLevelContainer, DockStyle.None);
            topLevelContainer.Stack(documentWebControl);
            topLevelContainer.Stack(visualizationPropertiesPanelWebControl, visualizationPropertiesPanelWebControl.GetProposedWidth());

            // Runs on every rebuild, so the analysis is told about each newly created document
            // control.
            webAnalysis.OnDocumentWebControlCreated(documentWebControl);
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            // Identifiers are matched exactly with an ordinal comparison. Returning true marks the
            // callback as handled, and any identifier not listed here goes to the base class.
            if ("Resize".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                Resize(arguments);
                return true;
            }
            if ("Refresh".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // Refresh is acknowledged here without any further work.
                return true;
            }
            if ("Init".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                OnInit(arguments);
                return true;
            }
            if ("Invalidate".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                InvalidateContent();
                CorePerformanceCounters.Application.WebSocketReconnectWebControlInvalidated();
                return true;
            }
            if ("Reconnect".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                JsonBundle args = JsonBundle.Deserialize(arguments);
                OnConnect(args);
                return true;
            }
            if ("RecreateSiblings".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // For each entry under "siblings", this spawns a new view URL while keeping the
                // entry's viewId. The new view opens the page whose DocumentNodeId equals the
                // entry's "activePage" Guid, or no page when the Guid is absent or matches
                // nothing. For example, siblings [{viewId:"a"}] becomes views [{url:<spawned>,
                // viewId:"a"}].
                var oldViews = JsonBundle.Deserialize(arguments);
                var oldSiblings = oldViews.GetBundles("siblings");
                var newSiblings = new List<JsonBundle>();
                var jsonBundle = new JsonBundle().Add("views", newSiblings);
                foreach (var sibling in oldSiblings)
                {
                    Guid activePage;
                    Page page = null;
                    if (sibling.TryGetGuid("activePage", out activePage))
                    {
                        page = webAnalysis.AnalysisApplication.Document.Pages.FirstOrDefault(p => p.DocumentNodeId == activePage);
                    }
                    newSiblings.Add(new JsonBundle()
                        .Add("url", webAnalysis.SpawnWebAnalysisView(page))
                        .Add("viewId", sibling.GetString("viewId")));
                }
                // A missing documentId becomes an empty string. The value is escaped because it is
                // placed inside single quotes in the published script.
                string oldDocumentId = TextFunctions.Escape(oldViews.GetString("documentId") ?? string.Empty);
                EnqueueClientScript("RevertSiblings", builder =>
                    builder.AppendFormat("Elteno.MultipleViews.publish('mv-reload',{0},false,'{1}');", jsonBundle.ToJson(), oldDocumentId));
                return true;
            }


            if ("DuplicateView".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                JsonBundle jsonArgs = JsonBundle.Deserialize(arguments);
                string originId = jsonArgs.GetString("origin");
                var updateBundle = new JsonBundle();
                // Before the tree is initialized, no view is spawned and the client receives
                // "about:blank" as the URL instead.
                var url = Initialized
                    ? webAnalysis.SpawnWebAnalysisView(null)
                    : "about:blank";
                var newViewBundle = new JsonBundle()
                    .Add("origin", originId)
                    .Add("url", url);
                updateBundle.Add("views", new List<JsonBundle> { newViewBundle });
                // The script identifier includes the origin id, so each origin that asks for a
                // duplicate gets its own queued script.
                EnqueueClientScript("SpawnView_" + originId,
                    builder => { builder.AppendFormat("Elteno.MultipleViews.publish('mv-reload',{0});", updateBundle.ToJson()); });

                return true;
            }

            if ("ClientWsDisconnected".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (AnalysisView.Current != null)
                {
                    // After the client's web socket disconnects, the current analysis view is
                    // marked invisible if one exists.
                    AnalysisView.Current.Visible = false;
                }
                return true;
            }


            return base.ApplyActionCore(callbackIdentifier, arguments);
        }
        
        protected override void Dispose(bool disposing)
        {
            // Detaches the handlers only when Initialized is true, because BuildWebControlTree is
            // the only place that attached them.
            if (disposing && Initialized)
            {
                webAnalysis.AnalysisApplication.DocumentChanged -= OnDocumentChanged;
                webAnalysis.AuthorModeChanged -= OnAuthorModeChanged;
            }

            base.Dispose(disposing);
        }

        protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
        {
            base.GetContentInitializationScripts(scriptBuilder);
            
            // Hide the content flyout if we launch AWA directly into a document
            if (webAnalysis.AnalysisApplication.Document != null)
            {
                scriptBuilder.Append("Elteno.Application.ClientHandlers.invoke('hideContentFlyout');");
            }
        }

        protected override object GetService(Type serviceType)
        {
            // Service lookups are passed on to the web analysis.
            return webAnalysis.GetService(serviceType);
        }

        private void OnAuthorModeChanged(object sender, EventArgs e)
        {
            RebuildWebControlTree();
        }

        private void OnConnect(JsonBundle args)
        {
            // For clients that are not professional clients, visibility follows the "visible" flag
            // and defaults to false when the flag is absent.
            if (!webAnalysis.IsProfessionalClient)
            {
                bool visible = args.GetBool("visible", false);
                AnalysisView.Current.Visible = visible;
            }
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            RebuildWebControlTree();
        }

        private void OnInit(string arguments)
        {
            // Missing integer values default to 0. The sizes are stored before UpdateBounds and
            // InvalidateContent run, and OnConnect then reads "visible" from the same arguments
            // after OnInitWebRoot.
            JsonBundle args = JsonBundle.Deserialize(arguments);
            webAnalysis.SetTimeZoneDiffFromGmt(args.GetInt("TimezoneOffset", 0));
            clientWindowSize = args.GetBundle("WindowSize").ToSize();
            horizontalScrollBarHeight = args.GetInt("horizontalScrollBarHeight", 0);
            verticalScrollBarWidth = args.GetInt("verticalScrollBarWidth", 0);
            UpdateBounds();
            InvalidateContent();

            webAnalysis.OnInitWebRoot();

            OnConnect(args);
        }

        internal void RebuildWebControlTree()
        {
            // Refuses to run before BuildWebControlTree has set Initialized.
            if (!Visible)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to rebuild when not initialized");
            }

            DisposeChildren();

            // Progress reports raised while the children are attached are ignored. The previous
            // progress object is restored in the finally block even if AttachChildren throws.
            Progress previousProgress = ProgressService.CurrentProgress;
            try
            {
                ProgressService.CurrentProgress = new IgnoringReportsProgress();
                AttachChildren();
            }
            finally
            {
                ProgressService.CurrentProgress = previousProgress;
            }

            // The new first child has default bounds, so it is sized to the client area and its
            // content invalidated straight after attaching.
            UpdateBounds();
            InvalidateContent();
        }

        private void Resize(string arguments)
        {
            // Every resize applies the new bounds and notifies the analysis, but only the first
            // resize after an empty size also invalidates the content.
            bool wasEmptySize = clientWindowSize.IsEmpty;
            clientWindowSize = JsonBundle.Deserialize(arguments).ToSize();
            UpdateBounds();
            webAnalysis.OnWebControlTreeChanged();
            if (wasEmptySize)
            {
                // We didn't know the size required for the complete bounds calculation when the content is invalidated when the AWA
                // is initialized. Thus, we need to re-invalidate the content now that we know it.
                InvalidateContent();
            }
        }

        private void UpdateBounds()
        {
            // Only the first child is sized, which is either the splitter or the landing page. For
            // a 1024x768 window it becomes Rectangle(0,0,1024,768), and the assignment is skipped
            // when the bounds already match.
            WebControlBase documentControl = Controls.FirstOrDefault();
            if (documentControl == null || clientWindowSize.IsEmpty)
            {
                return;
            }

            var clientArea = new Rectangle(Point.Empty, clientWindowSize);
            if (documentControl.Bounds != clientArea)
            {
                documentControl.Bounds = clientArea;
            }
        }

        /// <summary>
        /// A horizontal splitter that never hides overflow and disables its splitters whenever the
        /// supplied delegate returns false.
        /// </summary>
        private class TopLevelSplitterModelWebControl : SplitterModelWebControl
        {
            private readonly Func<bool> enableSplitters;

            internal TopLevelSplitterModelWebControl(Func<bool> enableSplitters, Action<int, int> preferredSizeChangeCallback)
                : base(Orientation.Horizontal, preferredSizeChangeCallback)
            {
                this.enableSplitters = enableSplitters;
            }

            protected override bool HideOverflow
            {
                get { return false; }
            }

            protected override bool DisableSplitters
            {
                get { return !enableSplitters();}
            }
        }
    }
}
