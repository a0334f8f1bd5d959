using System;

using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Provides access to document view services (also known as analysis view in the application model).
    /// </summary>
    /// <remarks>
    /// <para>
    /// Service instances will be automatically disposed if they implement <see cref="IDisposable"/>.
    /// </para></remarks>
    internal sealed class AnalysisView : IDisposable
    {
        private DocumentView documentView;
        private AnalysisViewServiceRegistry serviceRegistry;
        /// <summary>
        /// Starts as true, so a view counts as visible until it is told otherwise.
        /// </summary>
        private bool visible;

        public AnalysisView()
        {
            this.documentView = null;
            this.serviceRegistry = null;
            this.visible = true;
        }

        /// <summary>
        /// Occurs when the visibility changes.
        /// </summary>
        public event EventHandler<bool> VisibleChanged;

        /// <summary>
        /// Occurs when the visibility is determined.
        /// </summary>
        public event EventHandler<bool> VisibilityDetermined;

        /// <summary>
        /// Gets or sets a value indicating whether the visualization should be visible or possible to interact with.
        /// 
        /// Used to indicate that it is not currently visible, e.g. because it is active in a tab on a different page 
        /// or in a tab that is not active in a tabbed report.
        /// </summary>
        internal bool Visible
        {
            set {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                // VisibleChanged fires only on an actual change, whereas VisibilityDetermined
                // fires on every set, including repeated equal values.
                if (this.visible != value)
                {
                    this.visible = value;
                    if (this.VisibleChanged != null)
                    {
                        this.VisibleChanged(this, value);
                    }
                }
                if (this.VisibilityDetermined != null)
                {
                    this.VisibilityDetermined(this, value);
                }
            }
            get { return this.visible; }
        }

        /// <summary>
        /// Gets the current analysis view for the current application thread.
        /// </summary>
        /// <remarks>
        /// For components (formerly known as view services) not running on the application
        /// thread but on some worker thread, use <see cref="UnsafeCurrent"/> instead or call 
        /// <see cref="BeginUse"/>. 
        /// </remarks>
        public static AnalysisView Current
        {
            get
            {
                var documentView = DocumentView.Current;
                // Null when no document view is current on this thread.
                return documentView == null ? null : documentView.AnalysisView;
            }
        }

        /// <summary>
        /// Gets the current analysis view. Can be used from another thread then the application 
        /// thread when <see cref="Current"/> does not, but should be used with extreme care.
        /// </summary>
        public static AnalysisView UnsafeCurrent
        {
            get
            {
                var documentView = DocumentView.UnsafeCurrent;
                return documentView == null ? null : documentView.AnalysisView;
            }
        }

        /// <summary>
        /// Gets the analysis view's document view.
        /// </summary>
        public DocumentView DocumentView
        {
            get
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                if (this.documentView == null)
                {
                    // Throws until the internal setter has assigned a view, and reading is only
                    // allowed on the application thread.
                    throw new InvalidOperationException("Attempt to get the document view from an uninitialized analysis view.");                    
                }
                return this.documentView;
            }
            [DoNotUseOutsideAssembly]
            internal set
            {
                ApplicationThread.ValidateCurrentThreadIsApplicationThread();
                this.documentView = value;
            }
        }

        /// <summary>
        /// Gets <see cref="AnalysisViewServiceRegistry"/>.
        /// </summary>
        public AnalysisViewServiceRegistry ServiceRegistry
        {
            get { return this.serviceRegistry; }
        }

        /// <summary>
        /// Establishes this document view to be the current document view. Always call the returned
        /// disposable object when done. A using block is recommended for this purpose.
        /// </summary>
        public static IDisposable BeginUse(AnalysisView analysisView)
        {
            if (analysisView == null)
            {
                // A null view still returns a scope, and the caller must dispose it as well.
                return DocumentView.BeginUse(null);
            }
            else
            {
                return DocumentView.BeginUse(analysisView.DocumentView);
            }
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();
            // The field is cleared before the registry is disposed, so calling Dispose again, or
            // doing so from inside the registry's dispose, returns early.
            AnalysisViewServiceRegistry analysisViewServiceRegistryToDispose = this.serviceRegistry;
            if (analysisViewServiceRegistryToDispose == null)
            {
                return;
            }
            this.serviceRegistry = null;
            analysisViewServiceRegistryToDispose.Dispose();
        }

        internal void CreateServiceRegistry(AnalysisServiceRegistry analysisServices, ServiceFactory serviceFactory,
            AddInManager addinManager, Action<AnalysisViewServiceRegistry> registrar = null)
        {
            // Replaces any existing registry without disposing it. The registrar runs before the
            // services-created notification, so it can register services first.
            this.serviceRegistry = new AnalysisViewServiceRegistry(analysisServices, serviceFactory, addinManager);
            if (registrar != null)
            {
                registrar(this.serviceRegistry);
            }
            this.serviceRegistry.AnalysisViewServicesCreated(serviceFactory, addinManager);
        }

        internal Commands.PersistedAnalysisView CreatePersistedAnalysisView()
        {
            // Throws a NullReferenceException if no document view has been assigned.
            return new Commands.PersistedAnalysisView(this.documentView.Id);
        }
    }
}
