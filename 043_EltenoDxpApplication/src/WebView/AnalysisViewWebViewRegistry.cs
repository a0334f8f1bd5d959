using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// A registry for <see cref="IWebView"/>s that implements <see cref="IDisposable"/> and unregisters itself from the
    /// <see cref="WebViewRegistry"/>.
    /// </summary>
    internal sealed class AnalysisViewWebViewRegistry : IDisposableService
    {
        /// <summary>
        /// This is captured once at construction, so only views from the analysis view that was
        /// current at that moment are tracked.
        /// </summary>
        private readonly AnalysisView analysisView;
        private readonly WebViewRegistry webViewRegistry;
        private readonly Dictionary<Guid, IWebView> views = new Dictionary<Guid, IWebView>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisViewWebViewRegistry"/> class.
        /// </summary>
        /// <param name="webViewRegistry">The underlying registry instance to monitor.</param>
        public AnalysisViewWebViewRegistry(WebViewRegistry webViewRegistry)
        {
            // AnalysisView.Current must not be null when this is built, so the registry has to be
            // created inside an analysis view context.
            this.analysisView = Robustness.ValidateNotNull(AnalysisView.Current);
            this.webViewRegistry = webViewRegistry;
            // Both handlers must be removed in Dispose. Otherwise the shared registry keeps this
            // instance alive and keeps sending it events.
            this.webViewRegistry.WebViewRegistered += this.WebViewRegistered;
            this.webViewRegistry.WebViewUnregistered += this.WebViewUnregistered;
        }

        /// <summary>
        /// Removes this instance's event handlers from the underlying <see cref="WebViewRegistry"/>.
        /// </summary>
        public void Dispose()
        {
            this.webViewRegistry.WebViewRegistered -= this.WebViewRegistered;
            this.webViewRegistry.WebViewUnregistered -= this.WebViewUnregistered;
        }

        /// <summary>
        /// Attempts to retrieve a view that satisfies the specified predicate. Only views belonging to this registry's
        /// <see cref="AnalysisView"/> are considered.
        /// </summary>
        /// <param name="predicate">
        /// An optional predicate that will be called for each view until <c>true</c> is returned. When <c>null</c>, the first
        /// matching view will be returned.
        /// </param>
        /// <returns>
        /// The first view that satisfies the predicate or, when no view satisfies the predicate, the default value.
        /// </returns>
        public TView GetView<TView>(Func<TView, bool> predicate = null) where TView : IWebView
        {
            predicate = predicate ?? (view => true);

            // Register and unregister events can arrive on other threads, so every access to the
            // dictionary goes through this lock.
            lock (this.views)
            {
                return this.views.Values.OfType<TView>().FirstOrDefault(predicate);
            }
        }

        private void WebViewRegistered(object sender, IWebView view)
        {
            // Views that belong to other analysis views, or that have no document view, are
            // ignored.
            if (this.analysisView != view.DocumentView?.AnalysisView)
            {
                return;
            }

            lock (this.views)
            {
                // Add throws if a view with the same Id arrives twice without being unregistered
                // in between.
                this.views.Add(view.Id, view);
            }
        }

        private void WebViewUnregistered(object sender, IWebView view)
        {
            lock (this.views)
            {
                // The removal is done without the analysis-view check, so unregistering a view
                // that was never tracked does nothing.
                _ = this.views.Remove(view.Id);
            }
        }
    }
}
