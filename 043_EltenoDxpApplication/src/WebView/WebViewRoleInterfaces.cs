using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// The closing handler is attached after the view is created rather than passed in at
    /// construction.
    /// </summary>
    internal interface IDialogWebView : IWebView, IServiceProvider, IDisposable
    {
        void AssignOnClosedHandler(Action onClosed);
    }

    internal interface IDocumentNodeWebView : IWebView, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Gets the current box which this view is associated with.
        /// </summary>
        Visuals.Styles.Box ContainerBox { get; }

        /// <summary>
        /// ModelId identifies the model node this view presents, separate from the view Id.
        /// </summary>
        Guid ModelId { get; }
        bool IsStatic { get; }

        /// <summary>
        /// Gets/sets current preferred size. The server side may result in another size being assigned to this view.
        /// </summary>
        /// <seealso cref="ContainerBox"/>
        Visuals.Styles.Box LiveContainerBox { get; set; }

        /// <summary>
        /// <para>Locks <see cref="ContainerBox"/> of this view to the current <see cref="LiveContainerBox"/> of this view.</para>
        /// <para>The view is locked during content generation and this method should not be called form other callers.</para>
        /// </summary>
        void LockContainerBox();
    }

    internal interface INestingWebView : IWebView, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Recursively visit this and all descendants.
        /// </summary>
        void ForEachDescendant(Action<IWebView> action);
        /// <summary>
        /// Gets a list of children for this view.
        /// </summary>
        IEnumerable<IWebView> Children { get; }

        /// <summary>
        /// Returns false and leaves view null when no child of that type matches the predicate.
        /// </summary>
        bool TryGetChildOfType<TView>(out TView view, Predicate<TView> predicate) where TView : class, IWebView;
    }
}
