/*
 * Runs the server side of a comments panel that a browser client renders from script calls. The
 * comment bookmarks from the bookmark manager are grouped into threads, sorted newest first, and
 * frozen into immutable snapshots. Script read requests such as GetComments and GetCurrentComment
 * are answered from these snapshots. Modify requests such as apply, capture, reply, delete, search
 * and filter change shared state and push script calls back to the client. All mutable state is
 * guarded by one lock, with two thread lists: the latest full rebuild and the list the panel is
 * showing. Document, undo-stack and bookmark-manager events keep the client's markers, anchor
 * warnings and toolbar in step.
 */
using Elteno.Dxp.Shared;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Bookmarks;
using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
using BookmarkManager = Elteno.Dxp.Application.AnalyticItems.BookmarkManager;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Web.Forms.Application
{
    /// <summary>
    /// Web view over the whole document that backs the comments panel and toolbar. The constructor
    /// subscribes to manager and undo events and registers document triggers. Dispose removes the
    /// manager and undo subscriptions.
    /// </summary>
    internal sealed class CommentsWebView : WebView<Document>
    {
        /// <summary>
        /// Guards every mutable field below, because script requests and document or manager events
        /// can arrive on different threads. Each locked section copies fields into locals and
        /// releases the lock before doing slow work or sending script.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly Document document;
        /// <summary>
        /// Recomputed whenever the permissions trigger fires. It is sent to the client in the
        /// initialization script and through updateAccessRights.
        /// </summary>
        private bool hasLicenseToAddComments;
        /// <summary>
        /// Set to null in Dispose, so handlers that still run afterwards, such as CurrentChanged
        /// and UpdateCurrentIsApplied, check for null and return.
        /// </summary>
        private BookmarkManager bookmarkManager;
        /// <summary>
        /// Latest full thread structure, replaced on every UpdateBookmarkStructure call. It is set
        /// to null while comments are hidden, so readers must handle null.
        /// </summary>
        private ImmutableList<ImmutableThread> threads = new ImmutableList<ImmutableThread>(Array.Empty<ImmutableThread>());
        /// <summary>
        /// Thread list the panel currently shows. Null means GetComments takes the current value of
        /// threads on its next call. Add and remove events patch this list in place, so the list
        /// the user is reading does not reorder until a full update is requested.
        /// </summary>
        private ImmutableList<ImmutableThread> visibleThreads;
        /// <summary>
        /// Mirrors the bookmark manager's CommentsVisible flag. Most handlers return early while it
        /// is false.
        /// </summary>
        private bool visible;
        private bool isEditing;
        /// <summary>
        /// When true and currentPositionCommentId equals the current comment,
        /// GetCurrentCommentBundle returns the stored position unchanged instead of recomputing it
        /// from the anchor.
        /// </summary>
        private bool currentPositionedManually;
        private Guid? currentPositionCommentId;
        /// <summary>
        /// Position of the current comment's marker as fractions of the layout size, for example
        /// (0.4, 0.5) on a 1000×600 area means pixel (400, 300). ReplyInline multiplies it back
        /// into pixels.
        /// </summary>
        private PointD currentPositionOnVisualPage;
        private bool onlyShowAnchor;
        /// <summary>
        /// Null when no search is active. The Search modify case stores null for an empty string,
        /// so a non-null value is never empty.
        /// </summary>
        private string searchExpression;
        /// <summary>
        /// True selects the thread view and false the list view. Entering comments mode with no
        /// comments, starting a new comment and replying all set it to true.
        /// </summary>
        private bool panelMinimized;
        /// <summary>
        /// Set when a rebuild finds threads or items that differ from visibleThreads while the
        /// shown list was kept. The client receives it in update calls and in GetComments.
        /// </summary>
        private bool updateAvailable;
        /// <summary>
        /// Visual id the list is filtered to, or null for no filter. It is cleared when the last
        /// thread anchored to that visual is removed.
        /// </summary>
        private Guid? filteredToVisual;
        private Bookmark currentComment;
        /// <summary>
        /// True while the document state matches the current comment's saved state. Undo-stack
        /// changes and page layout changes set it to false. Applying, capturing or closing a
        /// comment sets it to true.
        /// </summary>
        private bool currentCommentIsApplied;
        /// <summary>
        /// Minutes supplied by the client and subtracted from UTC times in ToUsersLocalTime.
        /// </summary>
        private int userTimeZoneDiff;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CommentsWebView));

        /// <summary>
        /// JavaScript-friendly item used for processing comments.
        /// </summary>
        private class Item
        {
            /// <summary>
            /// Used when grouping bookmarks. The caller sets Value, and Thread.Update sets the
            /// flags.
            /// </summary>
            public Item() { }

            /// <summary>
            /// Copies the flags of a frozen item so a thread can be edited and then refrozen.
            /// </summary>
            public Item(ImmutableItem item)
            {
                this.Value = item.Value;
                this.IsFirst = item.IsFirst;
                this.IsLast = item.IsLast;
                this.MatchesSearch = item.MatchesSearch;
            }

            public Bookmark Value { get; set; }

            public bool IsFirst { get; set; }

            public bool IsLast { get; set; }

            public bool MatchesSearch { get; set; }
        }

        /// <summary>
        /// JavaScript-friendly thread used for processing comments.
        /// </summary>
        private class Thread
        {
            /// <summary>
            /// Starts with no items. Callers add at least one item before calling Update, because
            /// Update calls First and Last, which throw on an empty list.
            /// </summary>
            public Thread(Guid threadId)
            {
                this.ThreadId = threadId;
                this.Items = new List<Item>();
            }

            /// <summary>
            /// Thaws a frozen thread. The copied flags and times are stale once items are added or
            /// removed, so callers run Update afterwards.
            /// </summary>
            public Thread(ImmutableThread thread)
            {
                this.ThreadId = thread.ThreadId;
                this.Items = new List<Item>();
                foreach (var item in thread.Items)
                {
                    this.Items.Add(new Item(item));
                }

                this.LatestModifiedTime = thread.LatestModifiedTime;
                this.AnyMatches = thread.AnyMatches;
            }

            public Guid ThreadId { get; private set; }

            public List<Item> Items { get; set; }

            public DateTime LatestModifiedTime { get; private set; }

            public bool AnyMatches { get; private set; }

            /// <summary>
            /// Sorts the items, marks the first and last, and recomputes the latest time and the
            /// match flag. LatestModifiedTime ends up as the largest Created time among the items.
            /// With no search, every item's MatchesSearch is false but AnyMatches is true, so the
            /// thread still shows in the list. With a search, AnyMatches is true only if at least
            /// one item matches.
            /// </summary>
            public void Update(BookmarkSearchExecutor search)
            {
                // CompareByCreated places the thread's opening comment first, so Items[0] is the
                // thread start that other code reads the anchor from.
                this.Items.Sort(CompareByCreated);
                this.Items.First().IsFirst = true;
                this.Items.Last().IsLast = true;
                this.LatestModifiedTime = DateTime.MinValue;
                bool matchesSearch = search == null;
                foreach (Item item in this.Items)
                {
                    item.MatchesSearch = search != null && search.Match(item.Value);
                    matchesSearch |= item.MatchesSearch;
                    if (item.Value.Comment.Created > this.LatestModifiedTime)
                    {
                        this.LatestModifiedTime = item.Value.Comment.Created;
                    }
                }
                this.AnyMatches = matchesSearch;
            }
        }

        /// <summary>
        /// Read-only copy of an Item, safe to hand out after the lock is released.
        /// </summary>
        private class ImmutableItem
        {
            public ImmutableItem(Item item)
            {
                this.Value = item.Value;
                this.IsFirst = item.IsFirst;
                this.IsLast = item.IsLast;
                this.MatchesSearch = item.MatchesSearch;
            }

            public Bookmark Value { get; private set; }

            public bool IsFirst { get; private set; }

            public bool IsLast { get; private set; }

            public bool MatchesSearch { get; private set; }
        }

        /// <summary>
        /// Frozen thread. Lists of these are swapped in whole under the lock and then read without
        /// it, so readers never see a half-built thread.
        /// </summary>
        private class ImmutableThread
        {
            /// <summary>
            /// Copies items in their current order. Callers freeze a thread only after Update, so
            /// the opener is at index 0.
            /// </summary>
            public ImmutableThread(Thread thread)
            {
                this.ThreadId = thread.ThreadId;
                var builder = new ImmutableListBuilder<ImmutableItem>(Array.Empty<ImmutableItem>());
                foreach (var item in thread.Items)
                {
                    builder.Add(new ImmutableItem(item));
                }
                this.Items = builder.Build();
                this.LatestModifiedTime = thread.LatestModifiedTime;
                this.AnyMatches = thread.AnyMatches;
            }

            public Guid ThreadId { get; private set; }

            public ImmutableList<ImmutableItem> Items { get; private set; }

            public DateTime LatestModifiedTime { get; private set; }

            public bool AnyMatches { get; private set; }
        }

        /// <summary>
        /// Takes over any pending CurrentComment from the manager and clears it there, so the
        /// comment is shown once as applied in the thread view. It then hooks document triggers and
        /// builds the first thread structure.
        /// </summary>
        public CommentsWebView(Document document)
            : base(document)
        {
            this.document = document;
            this.bookmarkManager = document.Context.GetService<BookmarkManager>();
            this.hasLicenseToAddComments = this.bookmarkManager.IsAddCommentsAvailableForCurrentUserAndAnalysis();
            document.Context.GetService<CommandHistory>().UndoStack.Changed += this.OnUndoStackChanged;
            this.bookmarkManager.CommentsChanged += this.CommentsChanged;
            this.bookmarkManager.CommentsVisibleChanged += this.CommentsVisibleChanged;

            // A current comment left on the manager is consumed here and the manager's slot is set
            // to null, so a second view would not pick it up again.
            if (this.bookmarkManager.CurrentComment != null)
            {
                this.currentComment = this.bookmarkManager.CurrentComment;
                this.bookmarkManager.CurrentComment = null;
                this.currentCommentIsApplied = true;
                this.panelMinimized = true;
            }

            this.visible = this.bookmarkManager.CommentsVisible;

            // Active page or its layout changed
            Trigger currentTrigger = Trigger.CreateMutablePropertyTrigger(Model,
                Document.PropertyNames.ActivePageReference,
                delegate (Page page)
                {
                    // Fires when the page's maximized flag changes or when its panels, crosses or
                    // splitters are added or removed.
                    Trigger pageTrigger = Trigger.CreateCompositeTrigger(
                        Trigger.CreatePropertyTrigger(page,
                            Page.PropertyNames.ShowActiveVisualMaximized),
                        Trigger.CreatePropertyTrigger(page.VisualPanels,
                            DocumentNodeListBase<VisualPanel>.PropertyNames.Items),
                        Trigger.CreatePropertyTrigger(page.Crosses,
                            DocumentNodeListBase<CrossModel>.PropertyNames.Items),
                        Trigger.CreatePropertyTrigger(page.Splitters,
                            DocumentNodeListBase<SplitterModel>.PropertyNames.Items));
                    // Fires when any splitter child is resized, since that moves the pixel bounds
                    // of panels and anchored markers.
                    Trigger splitterTrigger = Trigger.CreateSubTreeTrigger(page.VisualPanels,
                        typeof(SplitterChildNode),
                        SplitterChildNode.PropertyNames.RelativeBounds);
                    Trigger canvasTrigger = page.GetVisualizationCanvasSizeTrigger();
                    // Fires when a panel's visual is swapped, which changes which anchor ids
                    // resolve on the page.
                    Trigger visualTrigger = Trigger.CreateSubTreeTrigger(page.VisualPanels,
                        typeof(VisualPanel),
                        VisualPanel.PropertyNames.Visual);
                    return Trigger.CreateCompositeTrigger(
                        pageTrigger,
                        splitterTrigger,
                        canvasTrigger,
                        visualTrigger
                        );
                });
            // On any of these layout changes, takes a fresh snapshot and resends the current
            // comment. Passing false marks the current comment as no longer applied to the
            // document state.
            this.EventManager.AddEventHandler(
                delegate
                {
                    if (this.visible)
                    {
                        this.ExchangeSnapshot();
                        this.CurrentChanged(false);
                    }
                },
                currentTrigger);

            // Visuals changed
            Trigger hasVisualTrigger = Trigger.CreateSubTreeTrigger(Model,
                typeof(VisualCollection),
                VisualCollection.PropertyNames.Items);
            // Visuals added or removed anywhere in the document can make anchors resolve or go
            // missing, so the client is asked to re-query anchor issues.
            this.EventManager.AddEventHandler(
                delegate
                {
                    if (this.visible)
                    {
                        this.ExchangeSnapshot();
                        this.AnyPageLayoutChanged();
                    }
                },
                hasVisualTrigger);

            // Page titles, visual titles and the page or visual lists feed the visual filter menu,
            // so any change there asks the client to re-query that menu.
            this.EventManager.AddEventHandler(() =>
            {
                if (this.visible)
                {
                    this.ExchangeSnapshot();
                    this.VisualFilterInfoChanged();
                }
            },
            Trigger.CreateSubTreeTrigger(Model,
                            typeof(Page),
                            Page.PropertyNames.Title),
                        Trigger.CreateSubTreeTrigger(Model,
                            typeof(Visual),
                            Visual.PropertyNames.Title),
                        Trigger.CreateSubTreeTrigger(Model,
                            typeof(VisualCollection),
                            VisualCollection.PropertyNames.Items),
                        Trigger.CreatePropertyTrigger(Model.Pages,
                            DocumentNodeListBase<Page>.PropertyNames.Items));

            // Re-reads the add-comments permission when it changes and pushes the new value to the
            // client without a snapshot exchange.
            Trigger commentsPermissionTrigger = this.bookmarkManager.GetCommentsPermissionsChangedTrigger();
            this.EventManager.AddEventHandler(
                () =>
                {
                    this.hasLicenseToAddComments = this.bookmarkManager.IsAddCommentsAvailableForCurrentUserAndAnalysis();
                    string script = Localization.FormatInvariant("Elteno.CommentsPanel.updateAccessRights({0});",
                        JsonSerializer.Serialize(this.hasLicenseToAddComments));
                    this.UpdateWithoutExchangingSnapshot(script);
                },
                commentsPermissionTrigger);

            // Called with true, so visibleThreads stays null and the first GetComments takes the
            // freshly built threads directly.
            this.UpdateBookmarkStructure(true);
        }

        /// <summary>
        /// Null when the layout service is missing. Callers check for null before using bounds or
        /// size.
        /// </summary>
        public VisualizationAreaLayout VisualizationAreaLayout
        {
            get
            {
                VisualizationAreaLayoutService layoutService = this.GetService<VisualizationAreaLayoutService>();
                if (layoutService == null)
                {
                    return null;
                }
                return layoutService.CurrentLayout;
            }
            set
            {
                VisualizationAreaLayoutService layoutService = this.GetService<VisualizationAreaLayoutService>();
                if (layoutService != null)
                {
                    layoutService.CurrentLayout = value;
                }
            }
        }

        /// <summary>
        /// Reads the analysis configuration on every call, so a configuration change takes effect
        /// on the next bundle built.
        /// </summary>
        private bool ShowUserName
        {
            get
            {
                var webAnalysis = this.GetService<IWebAnalysis>();
                return webAnalysis.Configuration.ShowUserName;
            }
        }

        /// <summary>
        /// Dispatches client read calls by exact, case-sensitive name. Pages and the active page
        /// come from the snapshot document passed in. GetCurrentComment also reads the live layout
        /// from the service. Unknown names fall through to the base class.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, Document snapshotNode, ReadContext readContext)
        {
            if (method.Equals("GetComments", StringComparison.Ordinal))
            {
                return this.GetComments(args, snapshotNode.Pages).AsReadResult();
            }
            else if (method.Equals("GetCurrentComment", StringComparison.Ordinal))
            {
                return this.GetCurrentCommentBundle(this.VisualizationAreaLayout, snapshotNode.ActivePageReference).AsReadResult();
            }
            else if (method.Equals("GetAnchorIssues", StringComparison.Ordinal))
            {
                // Threads is copied under the lock because it is null while comments are hidden
                // and can be replaced at any time by a rebuild.
                ImmutableList<ImmutableThread> temp;
                lock (this.lockObject)
                {
                    temp = this.threads;
                }
                if (temp != null)
                {
                    return GetAnchorIssues(temp, snapshotNode.Pages).AsReadResult();
                }
                else
                {
                    return Enumerable.Empty<JsonBundle>().AsReadResult();
                }
            }
            else if (method.Equals("GetVisualFilterInfo", StringComparison.Ordinal))
            {
                ImmutableList<ImmutableThread> temp;
                Guid? filterToVisual;
                lock (this.lockObject)
                {
                    temp = this.threads;
                    filterToVisual = this.filteredToVisual;
                }

                if (temp != null)
                {
                    return GetVisualFilterInfo(temp, filterToVisual, snapshotNode.Pages).AsReadResult();
                }
                else
                {
                    return Enumerable.Empty<JsonBundle>().AsReadResult();
                }
            }
            else if (method.Equals("EnableAddInteraction", StringComparison.Ordinal))
            {
                // The add-comment action is enabled only when the snapshot has an active page with
                // at least one visual.
                return (snapshotNode.ActivePageReference != null && snapshotNode.ActivePageReference.Visuals.Count > 0).AsReadResult();
            }
            else if (method.Equals("Search", StringComparison.Ordinal))
            {
                // Returns an empty string rather than null when no search is active, so the client
                // always receives a string.
                lock (this.lockObject)
                {
                    return (this.searchExpression ?? string.Empty).AsReadResult();
                }
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// Removes the comment being edited.
        /// </summary>
        public void InitiateDelete()
        {
            // Only sends a script call. The client side decides which open comment is deleted.
            this.UpdateWithoutExchangingSnapshot(
                "Elteno.CommentsPanel.deleteComment();");
        }

        /// <param name="userTimeZoneDiff">The user's time zone diff, as calculated by
        /// <c>JSCode.getTimeZoneDiff</c>, as local time clock to UTC clock</param>
        [DoNotUseOutsideAssemblyAttribute]
        internal void InitTimeZoneDiff(int userTimeZoneDiff)
        {
            // Example: a stored value of -120 makes ToUsersLocalTime add two hours to UTC times.
            this.userTimeZoneDiff = userTimeZoneDiff;
        }

        /// <summary>
        /// Orders comments inside a thread. The opening comment, whose Id equals its ThreadId,
        /// always sorts first, and the rest sort by ascending Created time. Equal times compare as
        /// 0, and List.Sort is not stable, so such replies may come out in either order.
        /// </summary>
        private static int CompareByCreated(Item x, Item y)
        {
            if (x.Value == y.Value)
            {
                return 0;
            }

            if (x.Value.Comment.ThreadId.Equals(x.Value.Id))
            { return -1; }
            if (y.Value.Comment.ThreadId.Equals(y.Value.Id))
            { return 1; }
            if (x.Value.Comment.Created == y.Value.Comment.Created)
            {
                return 0;
            }
            else if (x.Value.Comment.Created > y.Value.Comment.Created)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Orders threads newest first by LatestModifiedTime. For example, a thread last touched at
        /// 10:05 sorts before one last touched at 09:30, and equal times compare as 0.
        /// </summary>
        private static int CompareDiscussions(Thread x, Thread y)
        {
            if (x == y)
            {
                return 0;
            }

            var left = x.LatestModifiedTime;
            var right = y.LatestModifiedTime;

            if (left == right)
            {
                return 0;
            }
            else if (left < right)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Returns false when no bookmark has that id, and the caller then shows the
        /// missing-comment dialog.
        /// </summary>
        internal bool DeleteComment(Guid id)
        {
            return this.InteractWithBookmark(id, bookmark => this.bookmarkManager.Remove(bookmark));
        }

        /// <summary>
        /// Creates a new comment for current visual, or for item selected.
        /// Opens a thread dialog for the new comment at the center of the active visual
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal void InitiateNewComment()
        {
            // Places the new comment at the centre of the active visual's panel in layout pixels.
            // For example, bounds Left 100, Top 50, Width 300, Height 200 give point (250, 150).
            // Nothing happens if there is no active page, no active visual or no layout.
            VisualizationAreaLayout layout = this.VisualizationAreaLayout;
            Page page = this.Model.ActivePageReference;
            Visual visual = this.Model.ActiveVisualReference;

            if (page != null && visual != null && layout != null)
            {
                var panel = page.FindPanelWithContent(visual);
                var rectangle = layout.GetBounds(panel);

                int xvalue = (int)(0.5 * rectangle.Width) + rectangle.Left;
                int yvalue = (int)(0.5 * rectangle.Height) + rectangle.Top;
                var point = new Point(xvalue, yvalue);

                CreateNewComment(point, false);
            }
        }

        /// <summary>
        /// Clears the current comment and switches to the thread view before asking the client to
        /// capture at the point. The state changes under the lock happen before the script is sent.
        /// </summary>
        internal void CreateNewComment(Point pointOnVisualPageWebControl, bool pointInViewPortCoordinates)
        {
            lock (lockObject)
            {
                ResetCurrentComment();
                panelMinimized = true; // Open thread view
                currentCommentIsApplied = true;
            }

            // The coordinates are forwarded as given. The flag tells the client whether they are
            // viewport or page coordinates.
            var transit = new JsonBundle();
            transit["x"] = pointOnVisualPageWebControl.X;
            transit["y"] = pointOnVisualPageWebControl.Y;
            transit["pointInViewPortCoordinates"] = pointInViewPortCoordinates;
            this.Update("Elteno.Comments.captureAtPoint({0});" +
                "Elteno.CommentsToolbar.invalidate({1});",
                transit.ToJson(),
                JsonSerializer.Serialize(true));
        }

        /// <summary>
        /// Unsubscribes from the manager and the undo stack so this view is no longer called back.
        /// Nulling bookmarkManager makes handlers that are already running bail out.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.bookmarkManager != null)
                {
                    this.bookmarkManager.CommentsChanged -= this.CommentsChanged;
                    this.bookmarkManager.CommentsVisibleChanged -= this.CommentsVisibleChanged;
                    this.bookmarkManager = null;
                }
                if (this.document != null)
                {
                    this.document.Context.GetService<CommandHistory>().UndoStack.Changed -= this.OnUndoStackChanged;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only an empty container keyed by the view id is rendered on the server. The client
        /// script fills it.
        /// </summary>
        protected override string GetContentCore(Document snapshotNode)
        {
            return Localization.FormatInvariant("<div id=\"{0}\"></div>", this.Id);
        }

        /// <summary>
        /// The order matters: the view id is set first, then access rights and component
        /// definitions, and finally the toolbar is shown with the panel state read under the lock.
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Document snapshotNode)
        {
            scriptBuilder.AppendFormat("Elteno.CommentsPanel.viewId = \"{0}\";", this.Id);
            this.GetContentInitializationScripts(scriptBuilder);
            var bundle = new JsonBundle();

            lock (this.lockObject)
            {
                bundle["panelMinimized"] = this.panelMinimized;
                bundle["visible"] = this.visible;
                bundle["updateAvailable"] = this.updateAvailable;
            }

            scriptBuilder.AppendFormat("Elteno.CommentsToolbar.ensureVisible({0});", bundle.ToJson());
        }

        /// <summary>
        /// Dispatches client modify calls by name. Calls that look up a comment report a
        /// missing-comment dialog when the lookup fails. Unknown names go to the base class.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            switch (method)
            {
                case "ApplyComment":
                    if (!this.ApplyComment(args))
                    {
                        this.ReportMissingComment();
                    }
                    break;

                case "CaptureComment":
                    this.CaptureComment(args);
                    break;

                case "DeleteComment":
                    if (!this.DeleteComment(args))
                    {
                        this.ReportMissingComment();
                    }
                    break;

                case "ChangePanelMinimized":
                    this.ChangePanelMinimized(args);
                    break;

                case "ChangeOnlyShowAnchor":
                    this.ChangeOnlyShowAnchor(args);
                    break;

                case "CurrentPositionedManually":
                    this.CurrentPositionedManually(args);
                    break;

                // Closing the thread view clears the current comment and marks it applied.
                // CurrentChanged(false) then leaves that flag alone, because
                // UpdateCurrentIsApplied returns early when there is no current comment.
                case "CurrentClosed":
                    lock (this.lockObject)
                    {
                        this.ResetCurrentComment();
                        this.isEditing = false;
                        this.currentCommentIsApplied = true;
                    }
                    this.CurrentChanged(false);
                    break;

                case "ReplyInplaceComment":
                    this.ReplyInline(args);
                    break;

                // Only the change from editing to not editing has an effect. The manual marker
                // position is dropped so the marker returns to its anchor, and the current comment
                // is resent with its applied flag.
                case "EditingComment":
                    JsonBundle newValues = JsonBundle.Deserialize(args);
                    bool gotNotEditing;
                    lock (this.lockObject)
                    {
                        bool edit = newValues.GetBool("isEditing", false);
                        gotNotEditing = !edit && this.isEditing;
                        this.isEditing = edit;
                        if (gotNotEditing)
                        {
                            this.currentPositionedManually = false;
                        }
                    }
                    if (gotNotEditing)
                    {
                        // Reads currentCommentIsApplied outside the lock, so the value used can
                        // lag a concurrent change.
                        this.CurrentChanged(this.currentCommentIsApplied);
                    }
                    break;

                // A search replaces the shown list immediately: ScheduleUpdate with doUpdate true
                // makes the next GetComments take the rebuilt threads.
                case "Search":
                    lock (this.lockObject)
                    {
                        this.searchExpression = string.IsNullOrEmpty(args) ? null : args;
                    }
                    this.ScheduleUpdate(true, true);
                    break;

                case "GetCopyUrl":
                    if (!this.CopyCommentUrl(args))
                    {
                        this.ReportMissingComment();
                    }
                    break;

                case "InitiateNewComment":
                    this.InitiateNewComment();
                    break;

                case "RefreshCommentsPanel":
                    this.ScheduleUpdate(true, true);
                    break;

                case "FilterToVisual":
                    // A missing or unparsable VisualId gives null, which clears the filter.
                    var visualEntry = GetGuid(JsonBundle.Deserialize(args), "VisualId");
                    lock (this.lockObject)
                    {
                        this.filteredToVisual = visualEntry;
                        // Filtering switches to the list view, and the toolbar is told false to
                        // match.
                        this.panelMinimized = false;
                    }
                    this.ScheduleUpdate(true, true);
                    this.UpdateWithoutExchangingSnapshot(Localization.FormatInvariant("Elteno.CommentsToolbar.invalidate({0});", JsonSerializer.Serialize(false)));
                    break;

                case "ShowContextMenu":
                    // The context menu needs an existing bookmark. Otherwise the missing-comment
                    // dialog is shown and the switch exits.
                    Guid? guid = GetGuid(JsonBundle.Deserialize(args), "CommentId");

                    Bookmark bookmark;
                    if (!guid.HasValue || !this.bookmarkManager.TryGetBookmark(guid.Value, out bookmark))
                    {
                        this.ReportMissingComment();
                        break;
                    }

                    var bundle = new JsonBundle();
                    // The URL itself is discarded. Only whether one could be built decides if the
                    // copy action is enabled.
                    bundle["CopyUrlEnabled"] = this.TryGetCommentUrl(guid, out var webPlayerUrl);
                    bundle["CommentId"] = JsonBundle.Deserialize(args).GetString("CommentId");
                    // A bookmark with no stored components has no state to apply.
                    bundle["CommentHasState"] = bookmark.Components != 0;
                    var json = bundle.ToJson();
                    this.UpdateWithoutExchangingSnapshot(
                        Localization.FormatInvariant(
                            "Elteno.CommentsPanel.initializeDropDown({0});", json));
                    break;
                case "ExitCommentsMode":
                    // Only flips the manager flag. The resulting CommentsVisibleChanged event
                    // clears the structures.
                    this.bookmarkManager.CommentsVisible = false;
                    break;
                default:
                    base.InvokeModifyImpl(method, args);
                    break;
            }
        }

        /// <summary>
        /// Runs only while comments are visible. It refreshes the toolbar for the minimized state
        /// and asks the client to re-pull comments.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
            bool panelMinimized, visible;
            lock (this.lockObject)
            {
                visible = this.visible;
                panelMinimized = this.panelMinimized;
            }
            if (visible)
            {
                // Refresh toolbar button and panel for minimized/maximized mode
                this.Update("Elteno.CommentsToolbar.invalidate({0});" +
                    "Elteno.Comments.updateComments();",
                    JsonSerializer.Serialize(panelMinimized));
            }
        }

        /// <summary>
        /// Empty strings stand for no current comment, so the client always receives both keys.
        /// </summary>
        private static JsonBundle GetCurrentThreadIdBundle(Bookmark bookmark)
        {
            var bundle = new JsonBundle();
            bundle["currentId"] = bookmark != null ? bookmark.Id.ToString() : string.Empty;
            bundle["currentThreadId"] = bookmark != null ? bookmark.Comment.ThreadId.ToString() : string.Empty;
            return bundle;
        }

        /// <summary>
        /// Maps a point given as fractions of the layout to the panel under it, and returns the
        /// point relative to that panel. For example, layout 1000×600 and (0.25, 0.5) give pixel
        /// (250, 300). A panel at X 200 with width 400 then gives relative X (250 − 200) / 400 =
        /// 0.125. When the page is maximized on an active visual, the page fractions are returned
        /// unchanged as visual fractions.
        /// </summary>
        private static VisualPanel GetVisualPanel(float relativePageX, float relativePageY,
            Page page, VisualizationAreaLayout layout, out PointF relativeVisualLocation)
        {
            // Math.Round uses banker's rounding by default, so a fraction landing exactly on .5 of
            // a pixel rounds to the even pixel.
            int absolutePageX = (int)Math.Round(layout.Size.Width * relativePageX);
            int absolutePageY = (int)Math.Round(layout.Size.Height * relativePageY);

            VisualPanel panel = null;
            // A maximized page with no active visual falls through to the nearest-edge search
            // below.
            if (page.ShowActiveVisualMaximized)
            {
                Visual visual = page.ActiveVisualReference;
                if (visual != null)
                {
                    relativeVisualLocation = new PointF(relativePageX, relativePageY);
                    return page.VisualPanels[visual];
                }
            }
            else
            {
                foreach (VisualPanel candidatePanel in page.VisualPanels)
                {
                    Rectangle rectangle = layout.GetBounds(candidatePanel);
                    if (rectangle.Contains(absolutePageX, absolutePageY))
                    {
                        panel = candidatePanel;
                        break;
                    }
                }
            }

            if (panel == null)
            {
                // Someone clicked a location that we couldn't map to a panel. We fill the segments up with our
                // panels and check for the shortest distance, using that panel instead. This is caused by a race condition
                // where the page may have become maximized during the time the comment was being captured.
                PointF point = new PointF(absolutePageX, absolutePageY);
                // Each panel contributes its four edges, so the dictionary is sized at four
                // entries per panel.
                Dictionary<Segment, VisualPanel> segments = new Dictionary<Segment, VisualPanel>(page.VisualPanels.Count * 4);
                foreach (VisualPanel candidatePanel in page.VisualPanels)
                {
                    Rectangle rectangle = layout.GetBounds(candidatePanel);
                    segments.Add(new Segment(new PointF(rectangle.Left, rectangle.Top), new PointF(rectangle.Right, rectangle.Top)), candidatePanel);
                    segments.Add(new Segment(new PointF(rectangle.Right, rectangle.Top), new PointF(rectangle.Right, rectangle.Bottom)), candidatePanel);
                    segments.Add(new Segment(new PointF(rectangle.Right, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Bottom)), candidatePanel);
                    segments.Add(new Segment(new PointF(rectangle.Left, rectangle.Bottom), new PointF(rectangle.Left, rectangle.Top)), candidatePanel);
                }

                // Only edges whose Distance call returns true are compared, and the panel owning
                // the nearest edge wins.
                float bestDistance = float.MaxValue;
                float distance = 0;
                foreach (KeyValuePair<Segment, VisualPanel> kvp in segments)
                {
                    if (kvp.Key.Distance(point, out distance) && FloatingPoint.Less(distance, bestDistance))
                    {
                        bestDistance = distance;
                        panel = kvp.Value;
                    }
                }
            }

            // Reached only when the page has no panels, or none of their edges produced a
            // distance.
            if (panel == null)
            {
                throw ExceptionHelper.InvalidOperation("Could not find any panel for the point.");
            }

            Rectangle actual = layout.GetBounds(panel);
            // When the panel came from the nearest-edge search, the point lies outside it, so the
            // relative values can be below 0 or above 1.
            float relativeX = (float)(absolutePageX - actual.X) / (float)actual.Width;
            float relativeY = (float)(absolutePageY - actual.Y) / (float)actual.Height;
            relativeVisualLocation = new PointF(relativeX, relativeY);
            return panel;
        }

        /// <summary>
        /// Returns null for a missing entry or a string that is not a valid GUID, instead of
        /// throwing.
        /// </summary>
        private static Guid? GetGuid(JsonBundle args, string entry)
        {
            Guid? guid = null;
            string guidString = args.GetString(entry);
            if (guidString != null && Guid.TryParse(guidString, out var result))
            {
                guid = result;
            }
            return guid;
        }

        /// <summary>
        /// Groups bookmarks into threads by ThreadId and fills the caller's lists. It then computes
        /// search matches and sorts the threads newest first. commentsToItems reuses one Item per
        /// bookmark id. Finding a thread is a linear search, so the cost grows with comments times
        /// threads.
        /// </summary>
        private static void CreateBookmarkStructure(IEnumerable<Bookmark> comments,
            Dictionary<Guid, Item> commentsToItems, List<Thread> threads, string searchExpression)
        {
            DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
            {
                start = DateTime.UtcNow;
            }

            foreach (Bookmark comment in comments)
            {
                Item item;
                if (!commentsToItems.TryGetValue(comment.Id, out item))
                {
                    item = new Item();
                    commentsToItems.Add(comment.Id, item);
                }
                item.Value = comment;

                // A reply can arrive before its opener, and the thread is still created here.
                // Sorting in Update later puts the opener first.
                Thread thread = threads.Find(t => t.ThreadId == comment.Comment.ThreadId);

                if (thread == null)
                {
                    thread = new Thread(comment.Comment.ThreadId);
                    thread.Items.Add(item);
                    threads.Add(thread);
                }
                else
                {
                    thread.Items.Add(item);
                }
            }

            // The executor is built once and shared by every thread's Update call.
            BookmarkSearchExecutor search = null;
            if (searchExpression != null)
            {
                search = new BookmarkSearchExecutor(
                    PossiblyExtendExpressionToSearchOnAuthor(searchExpression), false);
            }

            // Matches and latest times must be computed before sorting, because CompareDiscussions
            // reads LatestModifiedTime.
            threads.ForEach(t => t.Update(search));

            threads.Sort(CompareDiscussions);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("CreateBookmarkStructure H" +
                    ((DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond));
            }
        }

        /// <summary>
        /// Example: "sales" becomes "sales or author:sales". "author:kim" and any other expression
        /// containing a colon are left unchanged.
        /// </summary>
        private static string PossiblyExtendExpressionToSearchOnAuthor(string searchExpression)
        {
            // Only add to author if author search is not used explicitly.
            if (searchExpression.ContainsOrdinal(":"))
                return searchExpression;
            else
                return searchExpression + " or author:" + searchExpression;
        }

        /// <summary>
        /// Lists comments whose anchored visual no longer exists in the given pages, each tagged
        /// "Missing". Lookups are cached per visual id, including failed ones, so each id is
        /// resolved once. Comments without an anchor are never reported.
        /// </summary>
        private static JsonBundle[] GetAnchorIssues(ImmutableList<ImmutableThread> currentThreads, PageCollection pages)
        {
            DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
            {
                start = DateTime.UtcNow;
            }

            var visualIdToVisual = new Dictionary<Guid, Visual>();
            var issues = new List<JsonBundle>();
            foreach (var thread in currentThreads)
            {
                foreach (var comment in thread.Items)
                {
                    Guid? visualId = comment.Value.Comment.Anchor.VisualId;
                    if (visualId.HasValue)
                    {
                        Visual visual;
                        if (!visualIdToVisual.TryGetValue(visualId.Value, out visual))
                        {
                            visual = pages.GetVisualWithDocumentNodeId(visualId.Value);
                            visualIdToVisual.Add(visualId.Value, visual);
                        }
                        if (visual == null)
                        {
                            var issueBundle = new JsonBundle();
                            issueBundle["Id"] = comment.Value.Id;
                            issueBundle["Issue"] = "Missing";
                            issues.Add(issueBundle);
                        }
                    }
                }
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("GetAnchorIssues elapsed ms: " + ((DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond));
            }
            return issues.ToArray();
        }

        /// <summary>
        /// Builds the filter menu: pages in document order, each listing only visuals that some
        /// thread's opening comment is anchored to, sorted by title. Pages with no such visuals are
        /// left out. SelectedIndex is the 1-based position of the filtered visual across all listed
        /// visuals, and 0 means none. For example, if the filtered visual is the second visual on
        /// the second listed page after two on the first, the index is 4.
        /// </summary>
        private static JsonBundle GetVisualFilterInfo(ImmutableList<ImmutableThread> threads, Guid? filterToVisual, PageCollection pages)
        {
            DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
            {
                start = DateTime.UtcNow;
            }

            var result = new JsonBundle();
            var visualAnchors = new Set<Guid>();
            foreach (var thread in threads)
            {
                // A thread whose opening comment has no visual anchor is not listed.
                Guid? anchorVisualId = thread.Items[0].Value.Comment.Anchor.VisualId;
                if (anchorVisualId.HasValue)
                {
                    visualAnchors.Add(anchorVisualId.Value);
                }
            }

            int selectedIndex = 0;
            int visualNumber = 0;
            var pageBundles = new List<JsonBundle>();
            foreach (var page in pages)
            {
                var visualBundles = new List<JsonBundle>();
                // Ordering by title gives the client a stable menu order, independent of layout
                // order.
                foreach (var visual in new List<Visual>(page.Visuals.OrderBy(v => v.Title)))
                {
                    if (visualAnchors.Contains(visual.DocumentNodeId))
                    {
                        visualNumber++;
                        var visualBundle = new JsonBundle();
                        visualBundle["title"] = visual.Title;
                        visualBundle["id"] = visual.DocumentNodeId;
                        visualBundles.Add(visualBundle);
                        // Visuals after the selected one keep counting, so only a match updates
                        // selectedIndex.
                        if (visual.DocumentNodeId.Equals(filterToVisual))
                        {
                            selectedIndex = visualNumber;
                        }
                    }
                }
                if (visualBundles.Count > 0)
                {
                    var pageBundle = new JsonBundle();
                    pageBundle["title"] = page.Title;
                    pageBundle["visuals"] = visualBundles.ToArray();
                    pageBundles.Add(pageBundle);
                }
            }

            result["PagesInfo"] = pageBundles.ToArray();
            result["SelectedIndex"] = selectedIndex;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("GetVisualFilterInfo elapsed ms: " + ((DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond));
            }
            return result;
        }

        /// <summary>
        /// Shifts a UTC time by the client's offset. If subtracting the offset would go below the
        /// first representable tick, which happens when a thread's latest time is DateTime.MinValue
        /// and the offset is positive, one day is added first so the result stays in range.
        /// </summary>
        private DateTime ToUsersLocalTime(DateTime time)
        {
            // Convert .NET UTC time to local time using Javascript getTimeZoneDiff
            if (time.Ticks - TimeSpan.FromMinutes(this.userTimeZoneDiff).Ticks < 0)
            {
                return time + TimeSpan.FromDays(1) - TimeSpan.FromMinutes(this.userTimeZoneDiff);
            }
            return time - TimeSpan.FromMinutes(this.userTimeZoneDiff);
        }

        /// <summary>
        /// Every caller holds the lock when calling this.
        /// </summary>
        private void ResetCurrentComment()
        {
            this.currentComment = null;
            this.currentPositionOnVisualPage = PointD.Empty;
            this.currentPositionedManually = false;
            this.currentPositionCommentId = null;
        }

        /// <summary>
        /// Opens the reply field for a thread at a position. It continues the current comment's
        /// marker position when replying in the same thread, and otherwise starts from the centre
        /// of the active visual or of the layout.
        /// </summary>
        private void ReplyInline(string args)
        {
            // Bundle parsing executed first, minimize time used in locked section.
            JsonBundle transit = JsonBundle.Deserialize(args);
            Guid? threadId = GetGuid(transit, "ThreadId");
            string replyText = transit.GetString("Reply");

            PointD nextPosition = PointD.Empty;
            ImmutableList<ImmutableThread> currentThreads;
            ImmutableThread currentThread;

            VisualizationAreaLayout layout;
            Page page;
            Visual visual;

            lock (this.lockObject)
            {
                if (!this.visible)
                {
                    return;
                }

                // Editing is set before the thread is known, so it stays true even when the method
                // returns early below.
                this.isEditing = true;

                // Uses the shown list when one exists, so the reply targets the thread the user
                // sees.
                currentThreads = this.visibleThreads ?? this.threads;

                if (this.currentComment != null && !this.currentComment.Comment.ThreadId.Equals(threadId))
                {
                    // The reply is made to another thread than the current one.
                    this.ResetCurrentComment();
                }
                else
                {
                    // Continue thread position
                    nextPosition = this.currentPositionOnVisualPage;
                }
            }
            // Continue work with local variables duplicated under lock, but no need for lock security now.

            currentThread = currentThreads.FirstOrDefault(t => threadId.HasValue && t.ThreadId == threadId.Value);

            // Returns when ThreadId was missing or the thread is not in the list.
            if (currentThread == null)
            {
                return;
            }

            layout = this.VisualizationAreaLayout;
            page = this.Model.ActivePageReference;
            visual = this.Model.ActiveVisualReference;

            if (page != null && layout != null)
            {
                // Empty means no stored position. The centre is then computed in layout pixels.
                // For example, a panel at Left 100, Top 50, Width 300, Height 200 gives (250,
                // 150).
                if (nextPosition == PointD.Empty)
                {
                    if (visual != null)
                    {
                        var panel = page.FindPanelWithContent(visual);
                        var rectangle = layout.GetBounds(panel);

                        double xvalue = (0.5 * rectangle.Width) + rectangle.Left;
                        double yvalue =  (0.5 * rectangle.Height) + rectangle.Top;
                        nextPosition = new PointD(xvalue, yvalue);
                    }
                    else
                    {
                        nextPosition = new PointD(0.5 * layout.Size.Width, 0.5 * layout.Size.Height);
                    }
                }
                else
                {
                    // The reply will be a continuation of the thread - position at the same place.
                    nextPosition = new PointD(nextPosition.X * layout.Size.Width, nextPosition.Y * layout.Size.Height);
                }

                // A comment is always current after a reply. When none was set, the thread's
                // opener becomes current.
                lock (this.lockObject)
                {
                    if (this.currentComment == null)
                    {
                        // Always set a current thread.
                        this.currentComment = currentThread.Items[0].Value;
                    }
                    // Close search result view, go to thread view, Reply is hidden in thread view only.
                    this.panelMinimized = true;
                }

                // Passing false for search results means the thread bundle is never emptied by a
                // search.
                var threadBundle = this.GetThreadBundle(currentThread, this.ShowUserName, false);

                var transitBundle = new JsonBundle();
                transitBundle["x"] = nextPosition.X;
                transitBundle["y"] = nextPosition.Y;
                transitBundle["Thread"] = threadBundle;
                // Reads currentComment outside the lock, just after setting it.
                transitBundle["CurrentId"] = this.currentComment.Id.ToString();
                transitBundle["ReplyText"] = replyText;
                transitBundle["anchorClean"] = false;
                this.Update("Elteno.Comments.replyAtPoint({0});Elteno.CommentsToolbar.invalidate(true);",
                    transitBundle.ToJson());
            }
        }

        /// <summary>
        /// Keeps state in step with a removed comment. If the whole current thread went away, the
        /// current comment is cleared. If the current reply went away, the thread opener becomes
        /// current and is marked not applied. The shown list is then patched so the removal appears
        /// without reordering: a removed opener drops its whole thread, and a removed reply
        /// rebuilds its thread with search flags recomputed. Threads itself is left for the
        /// following rebuild.
        /// </summary>
        private void RemoveCommentUpdate(Guid id)
        {
            string currentSearchExpression;
            Guid? currentFilteredToVisual;
            ImmutableList<ImmutableThread> currentThreads;

            lock (this.lockObject)
            {
                if (this.currentComment != null)
                {
                    if (this.currentComment.Comment.ThreadId == id)
                    {
                        this.ResetCurrentComment();
                    }
                    else if (this.currentComment.Id == id)
                    {
                        // Looks up the thread in the same list the panel shows, falling back to
                        // threads.
                        var tempThread = (this.visibleThreads ?? this.threads).First(
                            t => t.ThreadId.Equals(this.currentComment.Comment.ThreadId));
                        this.ResetCurrentComment();
                        this.currentComment = tempThread.Items.First().Value;
                        this.currentCommentIsApplied = false;
                    }
                }

                currentThreads = this.visibleThreads;
                currentSearchExpression = this.searchExpression;
                currentFilteredToVisual = this.filteredToVisual;
            }

            if (currentThreads != null)
            {
                // Update visible as well if we have any.
                ImmutableItem item = null;
                // The lambda records the matched item, so one pass finds both the thread and the
                // item.
                var thread = currentThreads.FirstOrDefault(t =>
                    t.Items.Any(i =>
                    {
                        var result = i.Value.Id.Equals(id);
                        if (result)
                        {
                            item = i;
                        }
                        return result;
                    }));
                if (thread != null && item != null)
                {
                    ImmutableList<ImmutableThread> newVisible;
                    // An id equal to the thread id is the thread's opener, so the whole thread is
                    // removed.
                    if (thread.ThreadId.Equals(id))
                    {
                        newVisible = new ImmutableList<ImmutableThread>(currentThreads.Where(
                            t => !t.ThreadId.Equals(id)));
                    }
                    else
                    {
                        newVisible = new ImmutableList<ImmutableThread>(currentThreads.Select(
                            t =>
                            {
                                if (!t.ThreadId.Equals(thread.ThreadId))
                                {
                                    return t;
                                }
                                var newThread = new Thread(t);
                                newThread.Items = new List<Item>(newThread.Items.Where(
                                    i => !i.Value.Id.Equals(id)));
                                BookmarkSearchExecutor search = null;
                                if (!string.IsNullOrEmpty(currentSearchExpression))
                                {
                                    search = new BookmarkSearchExecutor(
                                        CommentsWebView.PossiblyExtendExpressionToSearchOnAuthor(
                                            currentSearchExpression), false);
                                }
                                // Recomputes IsFirst, IsLast, latest time and match flags after
                                // the reply is removed.
                                newThread.Update(search);
                                return new ImmutableThread(newThread);
                            }
                            ));
                    }
                    // If no remaining thread's opener is anchored to the filtered visual, the
                    // filter is dropped so the list does not stay empty.
                    bool resetFilteredToVisual =
                        currentFilteredToVisual.HasValue
                        && !newVisible.Any
                            (t => t.Items[0].Value.Comment.Anchor.VisualId == currentFilteredToVisual
                            );

                    lock (this.lockObject)
                    {
                        this.visibleThreads = newVisible;
                        if (resetFilteredToVisual)
                        {
                            this.filteredToVisual = null;
                        }
                    }
                }
            }
        }

        private bool DeleteComment(string arguments)
        {
            // The Guid constructor throws FormatException on a string that is not a GUID. This is
            // unlike the GetGuid helper, which returns null.
            Guid id = new Guid(arguments);
            return this.DeleteComment(id);
        }

        /// <summary>
        /// Copies the manager's visibility and ends editing. Hiding frees both thread lists.
        /// Showing takes a snapshot and rebuilds while keeping the shown list, minimizes the panel
        /// when there are no comments, resends the current comment and opens the toolbar dialog.
        /// </summary>
        private void CommentsVisibleChanged()
        {
            bool visible;
            lock (this.lockObject)
            {
                visible = this.visible = this.bookmarkManager.CommentsVisible;
                this.isEditing = false;
                if (!this.visible)
                {
                    // Dropping both lists makes readers such as GetAnchorIssues fall back to empty
                    // results.
                    this.threads = this.visibleThreads = null;
                    this.updateAvailable = false;
                }
            }
            if (visible)
            {
                this.ExchangeSnapshot();
                this.UpdateBookmarkStructure(false);

                bool panelMinimized;
                lock (lockObject)
                {
                    // The rebuild above has just set threads to a non-null list, so Count is safe
                    // here.
                    if (threads.Count == 0)
                    {
                        // Set the panel to minimized when entering comments mode for a document with no comments.
                        this.panelMinimized = true;
                    }
                    panelMinimized = this.panelMinimized;
                }

                CurrentChanged(false);
                string action = Localization.FormatInvariant("Elteno.CommentsToolbar.createDialog({0});",
                    JsonSerializer.Serialize(panelMinimized));
                this.UpdateWithoutExchangingSnapshot(action);
            }
        }

        /// <summary>
        /// Sends access rights, then the component flags as a script object literal mapping each
        /// flag's name to its integer value, such as {Name:value,...}. Display names follow as an
        /// array in the same order, so index i in the array names the i-th flag.
        /// </summary>
        private void GetContentInitializationScripts(StringBuilder scripts)
        {
            scripts.AppendFormat("Elteno.CommentsPanel.initializeAccessRights({0});", this.hasLicenseToAddComments ? "true" : "false");

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("CommentsPanel.initializeAccessRights: hasLicenseToAddComments={0}", this.hasLicenseToAddComments);
            }

            var displayNames = new List<string>();

            var jsonEnum = new StringBuilder();
            jsonEnum.Append('{');
            // Using displayNames.Count to decide on a comma means every entry after the first is
            // preceded by one.
            BookmarkManager.ForEachCommentComponentInOfficialOrder(
                flag =>
                {
                    if (displayNames.Count > 0)
                    {
                        jsonEnum.Append(',');
                    }
                    jsonEnum.AppendFormat("{0}:{1}", flag, (int)flag);
                    displayNames.Add(BookmarkManager.GetDisplayName(flag, true));
                });
            jsonEnum.Append('}');

            scripts.AppendFormat("Elteno.CommentsPanel.initializeComponents({0},{1});",
                jsonEnum,
                JsonSerializer.Serialize(displayNames.ToArray()));
        }

        /// <param name="bookmarkId">Guid as a string</param>
        private bool InteractWithBookmark(string bookmarkId, Action<Bookmark> interaction)
        {
            // Parsing with the Guid constructor throws on a malformed id instead of returning
            // false.
            return this.InteractWithBookmark(new Guid(bookmarkId), interaction);
        }

        /// <summary>
        /// Runs the action only when the bookmark exists, and reports whether it did.
        /// </summary>
        private bool InteractWithBookmark(Guid bookmarkId, Action<Bookmark> interaction)
        {
            Bookmark bookmark;
            if (this.bookmarkManager.TryGetBookmark(bookmarkId, out bookmark))
            {
                interaction(bookmark);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows a localized error dialog in the client and does not change any state.
        /// </summary>
        private void ReportMissingComment()
        {
            string action = Localization.FormatInvariant(
                "Elteno.CommentsPanel.showErrorDialog('{0}','{1}');",
                WebControlResources.CommentsErrorDialogTitle,
                WebControlResources.CommentErrorDialogMessage);
            this.UpdateWithoutExchangingSnapshot(action);
        }

        /// <summary>
        /// Shows the copy dialog with the comment's web URL. It returns false when no URL can be
        /// built, and the caller then shows the missing-comment dialog.
        /// </summary>
        private bool CopyCommentUrl(string args)
        {
            var commentsGuid = new Guid(args);
            if (TryGetCommentUrl(commentsGuid, out var webPlayerUrlString))
            {
                this.Update("Elteno.CommentsPanel.showCopyBookmarkUrlDialog({0});", JsonSerializer.Serialize(webPlayerUrlString));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false, with an empty string, when the id is null, the bookmark is unknown, no
        /// link exists for it, or the link gives no URL. Only the absolute URI text is returned.
        /// </summary>
        private bool TryGetCommentUrl(Guid? commentsGuid, out string webPlayerUrlString)
        {
            webPlayerUrlString = string.Empty;

            if (!commentsGuid.HasValue)
            {
                return false;
            }

            if (this.bookmarkManager.TryGetBookmark(commentsGuid.Value, out Bookmark bookmark)
                 && this.bookmarkManager.TryGetMelbeNoLink(bookmark, out MelbeNoLink eltenoLink))
            {
                var webPlayerUrl = eltenoLink.GetWebPlayerUrl(MelbeNoLink.PreferredOutput.DefaultHttp);

                if (webPlayerUrl == null)
                {
                    return false;
                }

                webPlayerUrlString = webPlayerUrl.AbsoluteUri;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a new comment or reply from client input. When Capture is true, the comment is
        /// anchored to the panel under the point and saves page, visual, filter, marking and
        /// property state. Otherwise it has no anchor and no state. A ThreadId that is not found
        /// shows the error dialog before anything is added. A new comment with state becomes
        /// current at the captured page position.
        /// </summary>
        private void CaptureComment(string arguments)
        {
            JsonBundle transit = JsonBundle.Deserialize(arguments);
            string commentText = transit.GetString("Comment");
            Guid? threadId = GetGuid(transit, "ThreadId");
            double relativePageX = transit.GetDouble("X");
            double relativePageY = transit.GetDouble("Y");
            bool capture = transit.GetBool("Capture");
            bool resetIsEditing = transit.GetBool("ResetIsEditing");

            CommentAnchor anchor = CommentAnchor.Empty;
            BookmarkComponentFlags components = default;
            if (capture)
            {
                PointF relativeVisualLocation;
                // The point is given as fractions of the page, and the anchor stores fractions of
                // the visual that GetVisualPanel resolves.
                VisualPanel panel = CommentsWebView.GetVisualPanel((float)relativePageX,
                    (float)relativePageY, this.Model.ActivePageReference, this.VisualizationAreaLayout,
                    out relativeVisualLocation);

                anchor = new CommentAnchor(panel.Visual.DocumentNodeId,
                    relativeVisualLocation.X, relativeVisualLocation.Y);
                components = BookmarkComponentFlags.PageConfiguration |
                    BookmarkComponentFlags.ActiveVisual |
                    BookmarkComponentFlags.FilterSettings |
                    BookmarkComponentFlags.MarkedRecords |
                    BookmarkComponentFlags.Properties;
            }

            Bookmark existing = null;
            // Replies need their thread's opening bookmark to exist. The lookup is by ThreadId as
            // a bookmark id.
            if (threadId.HasValue && !this.bookmarkManager.TryGetBookmark(threadId.Value, out existing))
            {
                this.ReportMissingComment();
                return;
            }

            Bookmark comment = this.bookmarkManager.AddNewComment(commentText, components, threadId, anchor);
            if (comment != null)
            {
                // The logged id is the thread's opener for replies and the new comment's own id
                // otherwise.
                var bookmarkId = existing != null ? existing.Id.ToString() : comment.Id.ToString();
                AnalysisApplication.LogAction(AnalysisAction.CreateComment, true, this.Model.ActiveVisualReference?.Title, bookmarkId, capture.ToString());
                lock (this.lockObject)
                {
                    // Only a comment that saved state becomes current, because only then does the
                    // document match the comment.
                    if (comment.Components != BookmarkComponentFlags.None)
                    {
                        this.currentPositionedManually = false;
                        this.currentPositionCommentId = comment.Id;
                        this.currentPositionOnVisualPage = new PointD(relativePageX, relativePageY);
                        this.currentCommentIsApplied = true;
                        this.currentComment = comment;
                        this.isEditing = false;
                    }
                    if (resetIsEditing)
                    {
                        this.isEditing = false;
                    }
                }
                // Sends the current comment as applied, since its state was just captured from the
                // document.
                this.CurrentChanged(true);
            }
            else
            {
                this.ReportMissingComment();
            }
        }

        /// <summary>
        /// Patches the shown list for an added bookmark. A reply is appended to its thread and the
        /// thread re-sorted and re-matched. If that thread is not shown, the list is left as it is.
        /// A new thread is placed at the top, replacing any thread with the same id.
        /// </summary>
        private void AddCommentUpdate(Bookmark bookmark)
        {
            string currentSearchExpression;
            ImmutableList<ImmutableThread> currentThreads;

            lock (this.lockObject)
            {
                currentSearchExpression = this.searchExpression;
                currentThreads = this.visibleThreads;
            }

            if (currentThreads != null)
            {
                BookmarkSearchExecutor search = null;
                if (currentSearchExpression != null)
                {
                    search = new BookmarkSearchExecutor(
                        PossiblyExtendExpressionToSearchOnAuthor(currentSearchExpression), false);
                }

                ImmutableList<ImmutableThread> newVisible = null;
                if (!bookmark.Id.Equals(bookmark.Comment.ThreadId))
                {
                    var thread = currentThreads.FirstOrDefault(
                        t => t.ThreadId.Equals(bookmark.Comment.ThreadId));
                    if (thread != null)
                    {
                        var newThread = new Thread(thread);
                        var item = new Item();
                        item.Value = bookmark;
                        newThread.Items.Add(item);
                        newThread.Update(search);
                        newVisible = new ImmutableList<ImmutableThread>(
                            currentThreads.Select(
                            t =>
                            {
                                if (t.ThreadId.Equals(newThread.ThreadId))
                                {
                                    return new ImmutableThread(newThread);
                                }
                                return t;
                            }
                            )
                        );
                    }
                }
                else
                {
                    var item = new Item();
                    item.Value = bookmark;
                    var newThread = new Thread(bookmark.Id);
                    newThread.Items.Add(item);
                    newThread.Update(search);
                    List<ImmutableThread> tempVisible = new List<ImmutableThread>(
                        currentThreads.Where(
                        t => !t.ThreadId.Equals(bookmark.Id))
                    );
                    // Index 0 agrees with the newest-first order of a full rebuild, because the
                    // new thread has the latest time.
                    tempVisible.Insert(0, new ImmutableThread(newThread));
                    newVisible = new ImmutableList<ImmutableThread>(tempVisible);
                }

                if (newVisible != null)
                {
                    lock (this.lockObject)
                    {
                        this.visibleThreads = newVisible;
                    }
                }
            }
        }

        private bool ApplyComment(string arguments)
        {
            JsonBundle transit = JsonBundle.Deserialize(arguments);
            string commentId = transit.GetString("BookmarkId");
            BookmarkComponentFlags components = (BookmarkComponentFlags)127;
            int value = transit.GetInt("value");
            if (value > -1) components = (BookmarkComponentFlags)value;
            Bookmark foundComment = null;
            bool found = this.InteractWithBookmark(commentId, bookmark =>
            {
                foundComment = bookmark;

                // Decided from the bookmark's own components, not the requested ones.
                bool exitMaximizedMode = (bookmark.Components & BookmarkComponentFlags.ActiveVisual) == 0;
                // Applying state and leaving maximized mode run in one transaction, so they form a
                // single change.
                this.Model.Transactions.ExecuteTransaction(() =>
                {
                    this.bookmarkManager.Apply(bookmark, components, FilterBookmarkApplyMethod.SetAllFilters);
                    //Applying a bookmark without visual configuration should make the page show its non-maximized state.
                    if (exitMaximizedMode)
                    {
                        Page page = this.Model.ActivePageReference;
                        if (page != null)
                        {
                            page.ShowActiveVisualMaximized = false;
                        }
                    }
                });
            });

            // The layout is read before taking the lock, because the service lookup need not be
            // guarded.
            VisualizationAreaLayout layout = this.VisualizationAreaLayout;
            lock (this.lockObject)
            {
                // New comment selected, no longer edit the current
                if (this.currentComment != null &&
                    (foundComment == null || this.currentComment.Comment.ThreadId != foundComment.Comment.ThreadId))
                {
                    this.isEditing = false;
                }
                // We want a new position for the new comment
                this.currentPositionedManually = false;
                this.currentPositionCommentId = null;
                this.currentPositionOnVisualPage = PointD.Empty;

                Page page = this.Model.ActivePageReference;
                if (layout != null && foundComment != null && page != null && page.Visuals.Any())
                {
                    //Update location of the comment  even if the components does not indicate that we want position from the anchor.
                    if (foundComment.Comment.Anchor.VisualId.HasValue)
                    {
                        Guid currentId = foundComment.Comment.Anchor.VisualId.Value;
                        Visual visual = page.Visuals.FirstOrDefault(vis => vis.DocumentNodeId == currentId);

                        if (visual != null) // if we have it, we can compute the comments position on the page
                        {
                            VisualPanel panel = page.FindPanelWithContent(visual);
                            if (panel != null)
                            {
                                // On a maximized page the visual fills the whole layout, so the
                                // full layout size is used instead of the panel bounds.
                                Rectangle rectangle = page.ShowActiveVisualMaximized
                                    ? new Rectangle(Point.Empty, layout.Size)
                                    : layout.GetBounds(panel);

                                if (layout.Size.Width != 0 && layout.Size.Height != 0)
                                {
                                    // Converts the anchor, given as fractions of the panel, into
                                    // fractions of the layout. For example, anchor (0.5, 0.5),
                                    // panel X 200, Y 100, W 400, H 300 and layout 1000×600 give
                                    // ((200 + 200) / 1000, (150 + 100) / 600) = (0.4, about
                                    // 0.417).
                                    double nextX = (foundComment.Comment.Anchor.X * rectangle.Width + rectangle.X) / layout.Size.Width;
                                    double nextY = (foundComment.Comment.Anchor.Y * rectangle.Height + rectangle.Y) / layout.Size.Height;
                                    this.currentPositionOnVisualPage = new PointD(nextX, nextY);
                                }
                            }
                        }
                    }
                }

                this.currentCommentIsApplied = true;
                this.currentComment = foundComment;
            }
            this.CurrentChanged(true);
            return found;
        }

        /// <summary>
        /// Sends the toolbar update only when the state actually changes. A repeated value returns
        /// inside the lock.
        /// </summary>
        private void ChangePanelMinimized(string arguments)
        {
            JsonBundle args = JsonBundle.Deserialize(arguments);
            bool state = args.GetBool("PanelMinimized");
            lock (this.lockObject)
            {
                if (this.panelMinimized == state)
                {
                    return;
                }
                this.panelMinimized = state;
            }

            this.UpdateWithoutExchangingSnapshot(
                Localization.FormatInvariant("Elteno.CommentsToolbar.invalidate({0});",
                JsonSerializer.Serialize(state)));
        }

        /// <summary>
        /// Stores the marker position the user dragged to, taken from the client as fractions of
        /// the layout, together with the comment it belongs to.
        /// </summary>
        private void CurrentPositionedManually(string arguments)
        {
            JsonBundle args = JsonBundle.Deserialize(arguments);
            Guid? commentId = GetGuid(args, "CommentId");
            double x = args.GetDouble("X");
            double y = args.GetDouble("Y");
            lock (this.lockObject)
            {
                this.currentPositionedManually = true;
                this.currentPositionCommentId = commentId;
                this.currentPositionOnVisualPage = new PointD(x, y);
            }
        }

        /// <summary>
        /// Stored only. It reaches the client the next time the current comment bundle is built.
        /// </summary>
        private void ChangeOnlyShowAnchor(string arguments)
        {
            JsonBundle args = JsonBundle.Deserialize(arguments);
            bool onlyAnchor = args.GetBool("OnlyShowAnchor");
            lock (this.lockObject)
            {
                this.onlyShowAnchor = onlyAnchor;
            }
        }

        //update comment dialog status(delete and apply).
        private void CurrentChanged(bool applied)
        {
            // Returns after Dispose, when the manager reference has been cleared.
            if (this.bookmarkManager == null)
            {
                return;
            }

            Bookmark current;
            lock (this.lockObject)
            {
                current = this.currentComment;
            }

            // Updates the applied flag, and the client's anchor color, before the current comment
            // is resent.
            this.UpdateCurrentIsApplied(applied);

            var transit = GetCurrentThreadIdBundle(current);
            string js = "Elteno.Comments.updateComments(); Elteno.CommentsPanel.setCurrent({0}); Elteno.CommentsToolbar.handleAddInteraction();" +
                "Elteno.CommentsPanel.updateAnchorIssues();";

            this.UpdateWithoutExchangingSnapshot(Localization.FormatInvariant(js, transit.ToJson()));
        }

        private void AnyPageLayoutChanged()
        {
            // Reads visible without the lock, unlike most other readers of the field.
            if (!this.visible)
            {
                return;
            }
            var anchorAction = Localization.FormatInvariant("Elteno.CommentsPanel.updateAnchorIssues();");
            this.UpdateWithoutExchangingSnapshot(anchorAction);
        }

        private void VisualFilterInfoChanged()
        {
            if (!this.visible)
            {
                return;
            }

            var action = Localization.FormatInvariant("Elteno.CommentsPanel.updateVisualFilterInfo();");
            this.UpdateWithoutExchangingSnapshot(action);
        }

        /// <summary>
        /// Handles manager change notifications inside a document view scope. Each added or removed
        /// bookmark patches the shown list, and the structure is then rebuilt without replacing
        /// that list, so only updateAvailable changes. userInitiatedChange becomes true as soon as
        /// there is at least one change.
        /// </summary>
        private void CommentsChanged(object sender, CommentsChangedArgs args)
        {
            using (this.BeginUseDocumentView())
            {
                lock (this.lockObject)
                {
                    if (!this.visible)
                    {
                        return;
                    }
                }
                bool userInitiatedChange = false;

                foreach (var pair in args.GetChanges())
                {
                    userInitiatedChange = true;
                    switch (pair.Second)
                    {
                        case BookmarkCache.PendingChange.Add:
                            this.AddCommentUpdate(pair.First);
                            break;

                        case BookmarkCache.PendingChange.Remove:
                            this.RemoveCommentUpdate(pair.First.Id);
                            break;

                        default:
                            break;
                    }
                }

                // Runs even when there were no changes, passing false as the user flag.
                this.ScheduleUpdate(false, userInitiatedChange);
            }
        }

        /// <summary>
        /// Rebuilds and then tells the client whether the list was replaced, whether newer data is
        /// waiting, and whether the change came from a user, before asking it to re-pull comments.
        /// </summary>
        private void ScheduleUpdate(bool doUpdate, bool userInitiatedChange)
        {
            lock (this.lockObject)
            {
                if (!this.visible)
                {
                    return;
                }
            }

            this.UpdateBookmarkStructure(doUpdate);
            this.UpdateWithoutExchangingSnapshot(
                Localization.FormatInvariant("Elteno.CommentsPanel.update({0}, {1}, {2});Elteno.Comments.updateComments();",
                JsonSerializer.Serialize(doUpdate),
                JsonSerializer.Serialize(this.updateAvailable),
                JsonSerializer.Serialize(userInitiatedChange)));
        }

        /// <summary>
        /// Builds a new thread structure from all comments outside the lock. When the shown list is
        /// kept, it compares the two to decide whether updateAvailable should be set. For example,
        /// 3 shown threads against 4 rebuilt ones sets it, and so does a thread whose items differ
        /// in id or order. threads is always replaced. visibleThreads is cleared only when doUpdate
        /// is true or nothing was shown.
        /// </summary>
        private void UpdateBookmarkStructure(bool doUpdate)
        {
            // This method can be a little tricky to understand. The worker thread can change this.threads at any time.

            // There is a set of searate locked regions and a pattern where visibleThreads are assigned local copies of this.threads.
            // visibleThreads are never replaced by this.threads unless making this thread visible or setting updateAvailable = false.

            // visibleThreads is always assigned a copy of this.threads. The data can never be in visibleThreads but not in this.threads, or vice verca.
            // IndexOutOfBoundsExceptions can happen otherwise.

            var updatedThreads = new List<Thread>();
            var commentsToItems = new Dictionary<Guid, Item>();
            ImmutableList<ImmutableThread> currentVisibleThreads;
            string currentSearchExpression;

            lock (this.lockObject)
            {
                if (!this.visible)
                {
                    return;
                }
                currentVisibleThreads = this.visibleThreads;
                currentSearchExpression = this.searchExpression;
            }

            // Create temporary structure from bookmarks not dependent on locks.
            CreateBookmarkStructure(this.bookmarkManager.GetComments(), commentsToItems, updatedThreads, currentSearchExpression);

            // If doUpdate is either false or there are no visibleThreads, just render to visibleThreads.
            // It is possible to check even more thouroughly, but if this is false, then there is a small chance that
            // doUpdate is false and currentVisibleThreads is empty.
            bool updateNewlyAvailable = false;
            // The comparison is skipped when the list is about to be replaced anyway.
            if (currentVisibleThreads != null && !doUpdate)
            {
                if (currentVisibleThreads.Count != updatedThreads.Count)
                {
                    updateNewlyAvailable = true;
                }
                else
                {
                    // ThreadIds are unique in the rebuilt list because bookmarks were grouped by
                    // ThreadId.
                    var newItems = updatedThreads.ToDictionary(localItem => localItem.ThreadId);
                    var oldItems = currentVisibleThreads.ToDictionary(oldItem => oldItem.ThreadId);

                    foreach (var kvp in newItems)
                    {
                        if (!oldItems.ContainsKey(kvp.Key))
                        {
                            updateNewlyAvailable = true;
                            break;
                        }
                        ImmutableThread oldThread = oldItems[kvp.Key];
                        if (oldThread.Items.Count != kvp.Value.Items.Count)
                        {
                            updateNewlyAvailable = true;
                            break;
                        }
                        int i = 0;
                        foreach (ImmutableItem oldItem in oldThread.Items)
                        {
                            if (!oldItem.Value.Id.Equals(kvp.Value.Items[i].Value.Id))
                            {
                                updateNewlyAvailable = true;
                                break;
                            }
                            i++;
                        }
                        if (updateNewlyAvailable)
                        {
                            break;
                        }
                    }
                }
            }

            // The structure is frozen before taking the lock, so the locked section is just field
            // assignments.
            ImmutableList<ImmutableThread> temp = new ImmutableList<ImmutableThread>(
                updatedThreads.Select(t => new ImmutableThread(t)));

            // Assign the new structure wchich is dependent on locks.
            lock (this.lockObject)
            {
                if (currentVisibleThreads == null || doUpdate)
                {
                    // We had no previous structure, or update is desirable - render immediately.
                    this.visibleThreads = null;
                    this.updateAvailable = false;
                }
                else
                {
                    // Only update if no threads and items are missing in the new structure.
                    this.updateAvailable = updateNewlyAvailable;
                }

                this.threads = temp; //Always update threads
            }
        }

        /// <summary>
        /// Answers a paged list request. low and high are thread indexes from the client, and the
        /// visible list is filled lazily from threads. A filter visual missing from the snapshot
        /// pages is ignored for this call but stays stored. Anchor issues and filter info come from
        /// the full threads, while the list comes from the shown one.
        /// </summary>
        private JsonBundle GetComments(string args, PageCollection pages)
        {
            JsonBundle transit = JsonBundle.Deserialize(args);
            int low = transit.GetInt("low");
            int high = transit.GetInt("high");

            DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
            {
                start = DateTime.UtcNow;
            }

            ImmutableList<ImmutableThread> localVisibleThreads;
            ImmutableList<ImmutableThread> localThreads;
            bool updateAvailable;
            Guid? filterToVisual;
            Bookmark currentComment;

            lock (this.lockObject)
            {
                if (!this.visible)
                {
                    // Hidden comments give an empty bundle, with no Threads key.
                    return new JsonBundle();
                }

                localVisibleThreads = this.visibleThreads;
                updateAvailable = this.updateAvailable;

                if (this.visibleThreads == null)
                {
                    // "lazy visible update" from threads.
                    localVisibleThreads = this.visibleThreads = this.threads;
                }

                localThreads = this.threads;
                filterToVisual = this.filteredToVisual;
                currentComment = this.currentComment;
            }

            // A filter naming a deleted visual would otherwise match nothing and show an empty
            // list.
            if (filterToVisual.HasValue && pages.GetVisualWithDocumentNodeId(filterToVisual.Value) == null)
            {
                filterToVisual = null;
            }
            var result = this.GetCommentThreadsBundle(localVisibleThreads, filterToVisual, low, high, updateAvailable, currentComment);
            result["AnchorIssues"] = GetAnchorIssues(localThreads, pages);

            result["CurrentThread"] = GetCurrentThreadIdBundle(currentComment);
            result["VisualFilterInfo"] = GetVisualFilterInfo(localThreads, filterToVisual, pages);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("GetComments elapsed ms: " + ((DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond));
            }
            return result;
        }

        /// <summary>
        /// Walks the shown threads from index low. It skips threads whose opener is not anchored to
        /// the filter visual, and drops threads that GetThreadBundle empties because they do not
        /// match the search. Skipped threads do not count toward the page size. NumberOfThreads
        /// counts every matching, filtered thread in the whole list, so the client can size its
        /// paging.
        /// </summary>
        private JsonBundle GetCommentThreadsBundle(ImmutableList<ImmutableThread> localVisibleThreads, Guid? visualIdToMatch, int low, int high, bool localUpdateAvaliable, Bookmark currentComment)
        {
            var result = new JsonBundle();

            bool includeUserName = this.ShowUserName;

            var threadBundles = new List<JsonBundle>();
            // Stops at the end of the list or once the page of bundles is full.
            for (int i = low; threadBundles.Count <= high - low + 1 && i < localVisibleThreads.Count; i++)
            {
                if (visualIdToMatch.HasValue)
                {
                    Guid otherVisualId = visualIdToMatch.Value;
                    Guid? actualVisualId = localVisibleThreads[i].Items[0].Value.Comment.Anchor.VisualId;
                    if (!(otherVisualId == actualVisualId))
                    {
                        continue;
                    }
                }

                var jsonThread = this.GetThreadBundle(localVisibleThreads[i], includeUserName, true);
                if (!jsonThread.IsEmpty)
                {
                    threadBundles.Add(jsonThread);
                }
            }
            result["Threads"] = threadBundles.ToArray();
            result["CurrentId"] = currentComment == null ? string.Empty : currentComment.Id.ToString();
            // This correctly counts the threads in visibleThreads that match the search, not threads.Count, as the data in visibleThreads might be missing one or more items.
            result["NumberOfThreads"] = localVisibleThreads.Count(t => t.AnyMatches &&
                (!visualIdToMatch.HasValue ||
                visualIdToMatch.Value == t.Items[0].Value.Comment.Anchor.VisualId));
            result["updateAvaliable"] = localUpdateAvaliable;

            return result;
        }

        /// <summary>
        /// Builds the client view of a thread: the opener as Start, the rest as Replies, and the
        /// latest time in the user's local time. With search results included, a thread without
        /// matches returns an empty bundle, which callers treat as hidden.
        /// </summary>
        private JsonBundle GetThreadBundle(ImmutableThread thread, bool includeUserName, bool includeSearchResult)
        {
            var result = new JsonBundle();//empty bundle

            if (includeSearchResult && !thread.AnyMatches)
            {
                return result;
            }

            // Threads always hold at least their opener, so the reply count is zero or more.
            int replyCount = thread.Items.Count - 1;
            var replies = new List<JsonBundle>(replyCount);
            foreach (var comment in thread.Items.Skip(1))
            {
                JsonBundle reply = GetCommentBundle(comment, includeUserName, includeSearchResult);
                replies.Add(reply);
            }

            result["Start"] = this.GetCommentBundle(thread.Items[0], includeUserName, includeSearchResult);
            result["Replies"] = replies.ToArray();
            result["ReplyCount"] = replyCount;
            result["AnySearchMatches"] = includeSearchResult && thread.AnyMatches;
            result["LatestModified"] = BookmarkManager.FormatDate(this.ToUsersLocalTime(thread.LatestModifiedTime));

            return result;
        }

        /// <summary>
        /// Builds the current comment's marker and thread view for the active page. The result is
        /// empty when comments are hidden, nothing is current, the anchored visual is not on the
        /// page, or the thread is not in the list. It returns null when the layout size is still
        /// zero. While editing, the thread is still sent without a computed position, so the reply
        /// field stays open.
        /// </summary>
        private JsonBundle GetCurrentCommentBundle(
            VisualizationAreaLayout visualizationAreaLayout,
            Page page)
        {
            var result = new JsonBundle();

            DateTime start = DateTime.MinValue;
            if (Logger.IsDebugEnabled)
            {
                start = DateTime.UtcNow;
            }

            //Local values access to minimize lock time
            ImmutableList<ImmutableThread> localVisibleThreads;
            bool visible;
            bool onlyAnchor;
            bool currentPositionedManually;
            Guid? currentPositionCommentId;
            PointD currentPositionOnVisualPage;
            Bookmark currentComment;
            bool currentCommentIsApplied;
            bool isEditing;

            lock (this.lockObject)
            {
                visible = this.visible;
                localVisibleThreads = this.visibleThreads ?? this.threads;
                onlyAnchor = this.onlyShowAnchor;
                currentPositionedManually = this.currentPositionedManually;
                currentPositionCommentId = this.currentPositionCommentId;
                currentPositionOnVisualPage = this.currentPositionOnVisualPage;
                currentComment = this.currentComment; // needs the ID and the ThreadId for JS
                currentCommentIsApplied = this.currentCommentIsApplied;
                isEditing = this.isEditing;
            }

            // Takes the default GUID when the comment has no anchor, but that value is used only
            // after HasValue is checked.
            if (visible && currentComment != null && page != null)
            {
                var transit = new JsonBundle();
                Guid currentId = currentComment.Comment.Anchor.VisualId.GetValueOrDefault();
                // The default visual may not be in the list of visuals on the current page
                if (page.Visuals.Any())
                {
                    if (currentComment.Comment.Anchor.VisualId.HasValue)
                    {
                        Visual visual = page.Visuals.FirstOrDefault(vis => vis.DocumentNodeId == currentId);

                        // If the page is maximized and there are still comments made on other visuals...
                        if (page.ShowActiveVisualMaximized && visual != page.ActiveVisualReference)
                        {
                            visual = null; // pretend that the visual wasn't found
                        }

                        if (visual != null) // if we have it, we can compute the comments position on the page
                        {
                            VisualPanel panel = page.FindPanelWithContent(visual);
                            if (panel != null)
                            {
                                // A manual position is reused only when it belongs to this same
                                // comment. Otherwise it is recomputed from the anchor.
                                if (currentPositionedManually &&
                                    currentPositionCommentId.HasValue &&
                                    currentPositionCommentId.Value == currentComment.Id)
                                {
                                    //last known position was relevant, Return the last known position
                                    transit["x"] = currentPositionOnVisualPage.X;
                                    transit["y"] = currentPositionOnVisualPage.Y;
                                    transit["Moved"] = true;
                                    transit["anchorClean"] = currentCommentIsApplied;
                                }
                                else
                                {
                                    //last known position was not relevant... calc new one
                                    Rectangle rectangle = page.ShowActiveVisualMaximized
                                        ? new Rectangle(Point.Empty, visualizationAreaLayout.Size)
                                        : visualizationAreaLayout.GetBounds(panel);

                                    if (visualizationAreaLayout.Size.Width == 0 || visualizationAreaLayout.Size.Height == 0)
                                    {
                                        //this is a result due to the fact that js and .net are running async and that the
                                        //layout size returns uninitialized values until the "real" layout event has happened
                                        return null;
                                    }

                                    // Same panel-to-layout conversion as in ApplyComment. For
                                    // example, anchor (0.5, 0.5) in a 400×300 panel at (200, 100)
                                    // in a 1000×600 layout gives (0.4, about 0.417).
                                    double x = (currentComment.Comment.Anchor.X * rectangle.Width + rectangle.X) / visualizationAreaLayout.Size.Width;
                                    double y = (currentComment.Comment.Anchor.Y * rectangle.Height + rectangle.Y) / visualizationAreaLayout.Size.Height;
                                    transit["x"] = x;
                                    transit["y"] = y;
                                    transit["Moved"] = false;
                                    transit["anchorClean"] = currentCommentIsApplied;

                                    // The computed position is stored so a reply in the same
                                    // thread starts at this marker.
                                    lock (this.lockObject)
                                    {
                                        this.currentPositionOnVisualPage = new PointD(x, y);
                                    }
                                }
                                // Searches by comment id rather than thread id, so a reply that is
                                // current still finds its thread.
                                ImmutableThread currentThread = localVisibleThreads.FirstOrDefault(
                                    t => t.Items.Any(
                                    c => c.Value.Id.Equals(currentComment.Id)));

                                if (currentThread != null)
                                {
                                    transit["Thread"] = this.GetThreadBundle(currentThread, this.ShowUserName, false);
                                    transit["CurrentId"] = currentComment.Id.ToString();
                                    transit["OnlyShowAnchor"] = onlyAnchor;
                                    transit["Replying"] = isEditing;
                                    result["Comments"] = transit;
                                }
                            }
                        }
                    }
                }
                JsonBundle previous;
                // Reached when editing but no thread view was produced above, for example because
                // the anchor did not resolve. x and y are set only when a manual position exists
                // for this comment.
                if (isEditing && !result.TryGet("Comments",out previous))
                {
                    // The current comment could have been deleted, but we want to show the
                    // thread reply field anyway.
                    if (currentPositionedManually &&
                                                    currentPositionCommentId.HasValue &&
                                                    currentPositionCommentId.Value == currentComment.Id)
                    {
                        //last known position was relevant, Return the last known position
                        transit["x"] = currentPositionOnVisualPage.X;
                        transit["y"] = currentPositionOnVisualPage.Y;
                        transit["anchorClean"] = currentCommentIsApplied;
                        transit["Moved"] = true;
                    }
                        ImmutableThread currentThread = localVisibleThreads.FirstOrDefault(
                        t => t.Items.Any(
                        c => c.Value.Id.Equals(currentComment.Id)));

                    if (currentThread != null)
                    {
                        transit["Thread"] = this.GetThreadBundle(currentThread, this.ShowUserName, false);
                        transit["CurrentId"] = currentComment.Id.ToString();
                        transit["OnlyShowAnchor"] = onlyAnchor;
                        transit["Replying"] = isEditing;
                        result["Comments"] = transit;
                    }
                }
            }

            if (Logger.IsDebugEnabled)
            {
                long elapsedMillis = (DateTime.UtcNow.Ticks - start.Ticks) / TimeSpan.TicksPerMillisecond;
                // Only calls slower than 2 ms are logged, so the log is not flooded on every
                // marker refresh.
                if (elapsedMillis > 2)
                {
                    Logger.Debug("GetCurrentCommentBundle elapsed ms: " + elapsedMillis.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Any change to the undo stack means the document may no longer match the current comment,
        /// so it is marked not applied inside a document view scope.
        /// </summary>
        private void OnUndoStackChanged(object sender, EventArgs eventArgs)
        {
            using (Elteno.Dxp.Framework.DocumentModel.DocumentView.BeginUse(DocumentView))
            {
                this.UpdateCurrentIsApplied(false);
            }
        }

        /// <summary>
        /// Sets whether the document state matches the current comment. It does nothing after
        /// Dispose, while comments are hidden, or when there is no current comment. Script is sent
        /// only when the flag actually changes, so repeated undo events do not resend colors.
        /// </summary>
        private void UpdateCurrentIsApplied(bool currentStateIsCommentState)
        {
            if (this.document == null)
            {
                return;
            }

            if (this.bookmarkManager == null)
            {
                return;
            }

            if (!this.bookmarkManager.CommentsVisible)
            {
                return;
            }

            Bookmark current;
            lock (this.lockObject)
            {
                current = this.currentComment;
            }

            if (current == null || current.Comment == null)
            {
                return;
            }

            bool isUpdated;
            lock (this.lockObject)
            {
                // Reading and writing the flag in one locked section makes the change check and
                // the update a single step.
                isUpdated = (this.currentCommentIsApplied != currentStateIsCommentState);
                this.currentCommentIsApplied = currentStateIsCommentState;
            }

            // Only update if the state changed
            if (isUpdated)
            {
                string scriptToExecute = Localization.FormatInvariant("Elteno.Comments.updateAnchor({0}); Elteno.CommentsPanel.updateStateColor({0});", JsonSerializer.Serialize(currentStateIsCommentState));
                this.UpdateWithoutExchangingSnapshot(scriptToExecute);
            }
        }

        /// <summary>
        /// Builds the client view of one comment. The author appears only when names are shown.
        /// Modifiable reflects whether the current user is the author or an administrator. Created
        /// is formatted in the user's local time. MatchesSearch is false unless search results are
        /// requested.
        /// </summary>
        private JsonBundle GetCommentBundle(ImmutableItem comment, bool includeUserName, bool includeSearchResult)
        {
            var res = new JsonBundle();
            if (includeUserName)
            {
                res["Author"] = comment.Value.AuthorDisplayName;
            }
            res["Id"] = comment.Value.Id.ToString();
            res["ThreadId"] = comment.Value.Comment.ThreadId.ToString();
            res["IsPublic"] = comment.Value.IsPublic;
            res["Name"] = comment.Value.Name;
            res["Components"] = (int)comment.Value.Components;
            res["Modifiable"] = this.bookmarkManager.IsCurrentUserAuthorOrAdministrator(comment.Value);
            res["IsFirst"] = comment.IsFirst;
            res["IsLast"] = comment.IsLast;
            res["HasState"] = comment.Value.Components != 0;
            res["Created"] = BookmarkManager.FormatDate(this.ToUsersLocalTime(comment.Value.Comment.Created));
            res["MatchesSearch"] = includeSearchResult && comment.MatchesSearch;
            return res;
        }
    }
}
