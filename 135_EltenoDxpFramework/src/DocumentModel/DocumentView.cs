/*
 * Tracks which document view is current on the calling thread and lets callers switch it for a
 * scope. The state is stored in one of two places. If the thread has an ApplicationThread, it
 * lives on that object. Otherwise it lives in a thread-static field. Every lookup and every
 * BeginUse chooses the same place by checking ApplicationThread.ApplicationThreadOfCurrentThread.
 * On an application thread, a non-null AnalysisViewOverride takes precedence over the stored
 * execution info in Current, UnsafeCurrent and GetCurrent, and BeginUse clears it while a scope is
 * open. BeginUse returns a handle that holds the previous execution info (and previous override),
 * so nested scopes are expected to be disposed innermost first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{

    /// <summary>
    /// Defines the context in which document nodes are used.
    /// </summary>
    [ApiVersion("7.5.0")]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Temporarily named DocumentView until we can rename Visualization to DocumentView.")]
    public sealed class DocumentView
    {

        /// <summary>
        /// Key of the master (initial) view in view-keyed dictionaries.
        /// TryGetSingleInitialViewEntry accepts a dictionary only if its sole entry, if any, uses
        /// this key.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal const int MasterDocumentViewId = 0;
        /// <summary>
        /// Each thread has its own copy of this field. It is read and written only when the current
        /// thread has no ApplicationThread. The null initializer runs only on the thread that runs
        /// static initialization, but other threads also start at null, so the result is the same.
        /// </summary>
        [ThreadStatic]
        private static DocumentViewExecutionInfo workerThreadExecutionInfo = null;

        /// <summary>
        /// BeginUse gives this analysis view, not the DocumentView itself, to the execution info
        /// stored on an application thread.
        /// </summary>
        private readonly AnalysisView analysisView;
        /// <summary>
        /// GetUnsafeCurrent compares this field by reference, so that it returns a view only to
        /// callers asking about the thread the view belongs to.
        /// </summary>
        private readonly ApplicationThread applicationThread;
        private readonly DocumentViewManager documentViewManager;
        /// <summary>
        /// Written into PersistedDocumentView together with the key's Id.
        /// </summary>
        private readonly int id;
        /// <summary>
        /// The only mutable instance field. It can be replaced through the internal DocumentViewKey
        /// setter, and IsDescendantOf and CreatePersistedDocumentView read whatever value it has at
        /// the time.
        /// </summary>
        private DocumentViewKey documentViewKey;

        [DoNotUseOutsideAssembly]
        internal DocumentView(int id, DocumentViewKey documentViewKey, ApplicationThread applicationThread, AnalysisView analysisView, DocumentViewManager documentViewManager)
        {
            this.id = id;
            this.documentViewKey = documentViewKey;
            this.applicationThread = applicationThread;
            this.analysisView = analysisView;
            this.documentViewManager = documentViewManager;
        }

        /// <summary>
        /// The view from the current thread's execution info, with any AnalysisViewOverride
        /// ignored. It is null when no execution info has been set on this thread.
        /// </summary>
        private static DocumentView CurrentWithoutOverride
        {
            get
            {
                DocumentViewExecutionInfo documentViewExecutionInfo = CurrentExecutionInfo;
                if (documentViewExecutionInfo == null)
                {
                    return null;
                }
                else
                {
                    return documentViewExecutionInfo.DocumentView;
                }
            }
        }

        /// <summary>
        /// Picks the storage for the current thread. An application thread uses its own
        /// DocumentViewExecutionInfo. Any other thread uses the thread-static
        /// workerThreadExecutionInfo.
        /// </summary>
        private static DocumentViewExecutionInfo CurrentExecutionInfo
        {
            get
            {
                ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
                if (applicationThread != null)
                {
                    return applicationThread.DocumentViewExecutionInfo;
                }
                else
                {
                    return workerThreadExecutionInfo;
                }
            }
        }

        /// <summary>
        /// Same lookup as CurrentWithoutOverride, but reads DocumentViewUnsafe from the execution
        /// info instead of DocumentView.
        /// </summary>
        private static DocumentView UnsafeCurrentWithoutOverride
        {
            get
            {
                DocumentViewExecutionInfo documentViewExecutionInfo = CurrentExecutionInfo;
                if (documentViewExecutionInfo == null)
                {
                    return null;
                }
                else
                {
                    return documentViewExecutionInfo.DocumentViewUnsafe;
                }
            }
        }

        /// <summary>
        /// Gets the current view.
        /// </summary>
        public static DocumentView Current
        {
            [ApiVersion("7.5.0")]
            get
            {
                // The stored view is read first, but it is returned only when the thread has no
                // ApplicationThread or its AnalysisViewOverride is null. Otherwise the override's
                // view wins.
                DocumentView currentWithoutOverride = CurrentWithoutOverride;
                ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
                if (applicationThread != null)
                {
                    AnalysisViewOverride analysisViewOverride = applicationThread.AnalysisViewOverride;
                    if (analysisViewOverride != null)
                    {
                        return analysisViewOverride.DocumentView;
                    }
                }
                return currentWithoutOverride;
            }
        }

        /// <summary>
        /// Same override precedence as Current, but the fallback comes from DocumentViewUnsafe.
        /// GetUnsafeCurrent builds its thread check on top of this.
        /// </summary>
        internal static DocumentView UnsafeCurrent
        {
            get
            {
                DocumentView unsafeCurrentWithoutOverride = UnsafeCurrentWithoutOverride;
                ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
                if (applicationThread != null)
                {
                    AnalysisViewOverride analysisViewOverride = applicationThread.AnalysisViewOverride;
                    if (analysisViewOverride != null)
                    {
                        return analysisViewOverride.DocumentView;
                    }
                }
                return unsafeCurrentWithoutOverride;
            }
        }

        /// <summary>
        /// Gets or sets only the calling thread's slot. Values written here are not seen by other
        /// threads, or by threads that have an ApplicationThread.
        /// </summary>
        internal static DocumentViewExecutionInfo WorkerThreadExecutionInfo 
        {
            set
            {
                workerThreadExecutionInfo = value;
            }
            get
            {
                return workerThreadExecutionInfo;
            }
        }

        internal AnalysisView AnalysisView
        {
            get
            {
                return analysisView;
            }
        }

        [DoNotUseOutsideAssembly]
        internal DocumentViewKey DocumentViewKey 
        {
            set
            {
                documentViewKey = value;
            }
            get
            {
                return documentViewKey;
            }
        }

        [DoNotUseOutsideAssembly]
        internal DocumentViewManager DocumentViewManager
        {
            get
            {
                return documentViewManager;
            }
        }

        internal int Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Begins use of a document view.
        /// </summary>
        /// <param name="documentView">The view to use.</param>
        /// <returns>A handle, which must be disposed at the end of the view context.</returns>
        [ApiVersion("7.5.0")]
        public static IDisposable BeginUse(DocumentView documentView)
        {
            // Uses the Normal execution state. The caller owns the returned handle and must
            // dispose it to end the scope.
            return BeginUse(documentView, DocumentViewExecutionState.Normal);
        }

        /// <summary>
        /// Specifies an action which will be run in the context of the specified document view.
        /// </summary>
        /// <param name="documentView">The view to use.</param>
        /// <param name="action">The action to run.</param>
        internal static void Use(DocumentView documentView, Action action)
        {
            Use(documentView, DocumentViewExecutionState.Normal, action);
        }

        /// <summary>
        /// Executes the given action in the context of the given document view.
        /// </summary>
        /// <param name="documentView">The view to use.</param>
        /// <param name="documentViewExecutionState">The execution state.</param>
        /// <param name="action">The action to execute.</param>
        [DoNotUseOutsideAssembly]
        internal static void Use(DocumentView documentView, DocumentViewExecutionState documentViewExecutionState, Action action)
        {
            // The using block disposes the scope handle even when the action throws, so the
            // earlier context is handed back in every case.
            using (DocumentView.BeginUse(documentView, documentViewExecutionState))
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Applies an action to a document node graph for each document view to which it is attached.
        /// </summary>
        /// <param name="documentNode">The document node.</param>
        /// <param name="action">The action to apply to each document view.</param>
        [ApiVersion("7.5.0")]
        public static void ForEach(DocumentNode documentNode, Action action)
        {
            // All iteration over attached views is done by the node itself; this method only
            // forwards the action.
            documentNode.ForEachDocumentView(action);
        }

        /// <summary>
        /// Begins using the specified view for a non-normal purpose.
        /// </summary>
        /// <param name="documentView">The document view to use.</param>
        /// <param name="documentViewExecutionState">The execution state.</param>
        /// <returns>A handle that must be disposed at the end of the view context.</returns>
        internal static IDisposable BeginUse(DocumentView documentView, DocumentViewExecutionState documentViewExecutionState)
        {
            ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            if (applicationThread != null)
            {
                ApplicationThreadDocumentViewExecutionInfo oldExecutionInfo = applicationThread.DocumentViewExecutionInfo;
                AnalysisViewOverride oldAnalysisViewOverride = applicationThread.AnalysisViewOverride;
                // A null documentView gives a null analysis view, so BeginUse(null, ...) sets up a
                // scope in which no view is selected.
                AnalysisView analysisView = (documentView == null) ? null : documentView.AnalysisView;
                applicationThread.DocumentViewExecutionInfo = new ApplicationThreadDocumentViewExecutionInfo(analysisView, documentViewExecutionState);
                // Clears the override so that Current inside the scope returns the view just set,
                // not an outer override. The old override is kept in the handle.
                applicationThread.AnalysisViewOverride = null;
                return new ApplicationThreadDocumentViewUseHandle(oldExecutionInfo, oldAnalysisViewOverride);
            }
            else
            {
                DocumentViewExecutionInfo oldExecutionInfo = workerThreadExecutionInfo;
                // Worker threads store the DocumentView directly, not its analysis view, along
                // with the execution state.
                workerThreadExecutionInfo = new WorkerThreadDocumentViewExecutionInfo(documentViewExecutionState, documentView);
                return new WorkerThreadDocumentViewUseHandle(oldExecutionInfo);
            }
        }

        [DoNotUseOutsideAssembly]
        internal static DocumentView GetCurrent(DocumentViewManager documentViewManager)
        {
            // Unlike Current, the stored execution info resolves the view through the given
            // manager. An AnalysisViewOverride still takes precedence.
            DocumentView currentWithoutOverride = GetCurrentWithoutOverride(documentViewManager);
            ApplicationThread applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            if (applicationThread != null)
            {
                AnalysisViewOverride analysisViewOverride = applicationThread.AnalysisViewOverride;
                if (analysisViewOverride != null)
                {
                    return analysisViewOverride.DocumentView;
                }
            }
            return currentWithoutOverride;
        }

        [DoNotUseOutsideAssembly]
        internal bool IsDescendantOf(DocumentViewKey documentViewKey)
        {
            // Delegates to the key, so the result follows the key currently assigned to this view.
            return this.documentViewKey.IsDescendantOf(documentViewKey);
        }

        /// <summary>
        /// Returns default(T) when the dictionary is empty. It throws in the same cases as
        /// TryGetSingleInitialViewEntry.
        /// </summary>
        internal static T GetSingleInitialViewEntryOrDefault<T>(System.Collections.Generic.Dictionary<int, T> viewMultiplexor)
        {
            T value;

            TryGetSingleInitialViewEntry(viewMultiplexor, out value);

            return value;
        }

        [DoNotUseOutsideAssembly]
        internal PersistedDocumentView CreatePersistedDocumentView()
        {
            return new PersistedDocumentView(id, documentViewKey.Id);
        }

        /// <summary>
        /// Returns null when there is no current view, or when the current view belongs to a
        /// different ApplicationThread than the one passed in. For example, a view owned by thread
        /// A, queried with thread B, gives null.
        /// </summary>
        internal static DocumentView GetUnsafeCurrent(ApplicationThread applicationThread)
        {
            DocumentView documentViewUnsafe = UnsafeCurrent;
            if (documentViewUnsafe == null)
            {
                return null;
            }
            else if (!ReferenceEquals(documentViewUnsafe.applicationThread, applicationThread))
            {
                return null;
            }
            else
            {
                return documentViewUnsafe;
            }
        }

        private static DocumentView GetCurrentWithoutOverride(DocumentViewManager documentViewManager)
        {
            DocumentViewExecutionInfo documentViewExecutionInfo = CurrentExecutionInfo;
            if (documentViewExecutionInfo == null)
            {
                return null;
            }
            else
            {
                return documentViewExecutionInfo.GetDocumentView(documentViewManager);
            }
        }

        /// <summary>
        /// Examples with MasterDocumentViewId 0: {0:a} gives true with value a. An empty dictionary
        /// gives false with the default value. {1:b} throws because the key is missing but Count is
        /// 1. {0:a, 1:b} throws because the key is found but Count is 2.
        /// </summary>
        internal static bool TryGetSingleInitialViewEntry<T>(System.Collections.Generic.Dictionary<int, T> viewMultiplexor, out T value)
        {
            bool viewRequestIsForInitialView = viewMultiplexor.TryGetValue(MasterDocumentViewId, out value);
            if (!viewRequestIsForInitialView && viewMultiplexor.Count != 0)
            {
                throw new InvalidOperationException("There are entries for other views than the initial view.");
            }
            else if (viewRequestIsForInitialView && viewMultiplexor.Count != 1)
            {
                throw new InvalidOperationException("There are entries for other views than the initial view.");
            }

            return viewRequestIsForInitialView;
        }
    }
}
