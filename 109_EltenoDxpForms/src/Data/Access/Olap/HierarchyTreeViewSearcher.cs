using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    /// <summary>
    /// Search in tree and always produce a new TreeNode hierarchy.
    /// The search is done on a separate worker thread.
    /// If the search thread is busy when new a request
    /// arrives the search engine will do the search described last.
    /// That is, a fast typing user will only get search hits for the last thing typed.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class HierarchyTreeViewSearcher : IDisposable
    {
        /// <summary>
        /// Raised on the worker thread, not the UI thread.
        /// </summary>
        internal delegate void HierarchySearchResultCallback(SearchState searchState, List<TreeNode> result);

        private readonly int manyChildren;
        private readonly Font treeViewBoldFont;
        private SearchState searchState;
        private readonly object searchStateLock = new object();

        private AutoResetEvent signalSearch = new AutoResetEvent(false);
        private volatile bool isSearchThreadRunning = true;

        /// <summary>
        /// Construct a <see cref="HierarchyTreeViewSearcher"/> for generating new filtered TreeNode hierarchies
        /// </summary>
        /// <param name="serviceProvider">To be able to create a worker thread used for searching.</param>
        /// <param name="searchThreadName">The name of the search thread, to appear in thread call stack view.</param>
        /// <param name="treeViewBoldFont">The font used for bolding values in found nodes.</param>
        /// <param name="collapseIfChildrenMoreThan">Nodes with more children than this will by default be collapsed (and thus hidden) in result.</param>
        public HierarchyTreeViewSearcher(IServiceProvider serviceProvider, string searchThreadName, Font treeViewBoldFont, int collapseIfChildrenMoreThan)
        {
            this.treeViewBoldFont = treeViewBoldFont;
            manyChildren = collapseIfChildrenMoreThan;

            // The worker loop runs from construction until Dispose.
            var applicationThread = serviceProvider.GetService<ApplicationThread>();
            applicationThread.ExecuteOnWorkerThread(searchThreadName, DoSearch);
        }

        public event HierarchySearchResultCallback SearchResultCallback;

        /// <summary>
        /// Overwrites any pending request, so only the latest one is searched.
        /// </summary>
        public void Search(SearchState searchState)
        {
            lock (searchStateLock)
            {
                this.searchState = searchState;
            }
            signalSearch.Set();
        }

        public void Dispose()
        {
            // The flag is cleared before the signal is set, so the woken worker sees it and exits
            // instead of searching.
            isSearchThreadRunning = false;

            if (signalSearch == null)
            {
                return;
            }
            signalSearch.Set();
            signalSearch.Dispose();
            signalSearch = null;
        }

        private void DoSearch()
        {
            while (isSearchThreadRunning)
            {
                // Auto-reset: several Search calls made before the worker wakes collapse into a
                // single wake-up.
                signalSearch.WaitOne(-1);
                if (!isSearchThreadRunning)
                {
                    break;
                }

                SearchState state;
                lock (searchStateLock)
                {
                    // A copy is taken under the lock so that later Search calls cannot change the
                    // request being processed.
                    state = searchState != null ? new SearchState(searchState) : null;
                    searchState = null;
                }

                while (state != null)
                {
                    var searchNodeTreeViewResult = new List<TreeNode>();

                    for (int i = 0; i < state.CurrentTreeNodes.Count; i++)
                    {
                        var searchNodeTreeView = state.CurrentTreeNodes[i];
                        if (!string.IsNullOrWhiteSpace(state.SearchPattern))
                        {
                            // Assumes each current tree view has at least one child node; an empty
                            // one throws here.
                            var showValues = searchNodeTreeView.Nodes[0].Tag is HierarchyNode;
                            searchNodeTreeView = HierarchyTreeViewTraverser.Search(state.SearchPattern, state.NodesToSearchIn[i], treeViewBoldFont, showValues);

                            // If lots of hits collapse the top node level. Normally, user don't want to see values for that many members
                            foreach (TreeNode node in searchNodeTreeView.Nodes)
                            {
                                // Example: with collapseIfChildrenMoreThan 50, a top node with 51
                                // descendants in total is collapsed.
                                if (node.GetNodeCount(true) > manyChildren)
                                {
                                    node.Collapse();
                                }
                            }
                        }

                        searchNodeTreeViewResult.Add(searchNodeTreeView);
                    }

                    // Is there a new request waiting?
                    var searchStatePreviousRequest = state;
                    // When a newer request arrived during the search, this result is dropped and
                    // the loop searches again. Only the final request's result is reported.
                    lock (searchStateLock)
                    {
                        state = searchState != null ? new SearchState(searchState) : null;
                        searchState = null;
                    }

                    if (state == null && SearchResultCallback != null)
                    {
                        SearchResultCallback(searchStatePreviousRequest, searchNodeTreeViewResult);
                    }
                }
            }
        }

        [DoNotUseOutsideAssembly]
        internal sealed class SearchState
        {
            public SearchState(string searchPattern, string grouping, List<HierarchyNode> toSearchIn, List<TreeNode> currentTreeNodes)
            {
                this.SearchPattern = searchPattern;
                this.Grouping = grouping;
                this.NodesToSearchIn = toSearchIn;
                this.CurrentTreeNodes = currentTreeNodes;
            }

            /// <summary>
            /// Shallow copy: the lists are shared with the original request.
            /// </summary>
            public SearchState(SearchState searchState)
                : this(searchState.SearchPattern, searchState.Grouping, searchState.NodesToSearchIn, searchState.CurrentTreeNodes)
            {
            }

            public string SearchPattern { get; private set; }
            public string Grouping { get; private set; }
            public List<HierarchyNode> NodesToSearchIn { get; private set; }
            public List<TreeNode> CurrentTreeNodes { get; private set; }
        }
    }
}
