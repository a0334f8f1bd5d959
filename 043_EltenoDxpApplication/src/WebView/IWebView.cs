using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
    internal interface IWebView : IServiceProvider, IDisposable
    {
        /// <summary>
        /// Invalidated asks for a redraw; Updated carries new content as a string.
        /// </summary>
        event EventHandler Invalidated;
        event EventHandler<EventArgs<string>> Updated;

        /// <summary>
        /// Calls into the document must go through this thread proxy.
        /// </summary>
        ApplicationThreadProxy ApplicationThread { get; }
        DocumentView DocumentView { get; }
        Guid Id { get; }
        /// <summary>
        /// Turns an image key into a URL for this view; see UrlGenerator.
        /// </summary>
        UrlGeneratorFactory ImageUrlGeneratorFactory { get; set; }
        Size Size { get; set; }

        /// <summary>
        /// Cancel and dispose any outstanding read operations.
        /// </summary>
        /// <remarks>
        /// If this method is not explicit called, outstanding read must be handled in <see cref="Dispose"/>.
        /// </remarks>
        void CancelAllReadOperations();

        /// <summary>
        /// <para>Gets the content of the current view. This is the content that should be sent to the browser as payload for an
        /// explicit request.</para>
        /// <para>Num different results depending of the progress of content
        /// (see <see cref="HtmlRenderState"/>) may be returned using designated null strings.
        /// </para>
        /// </summary>
        /// <remarks>Content of this view. This is the content that should be sent to the browser as payload for an
        /// explicit request. May return a different set of scripts depending of the progress of content.</remarks>
        /// <returns>Content HTML or scripts. May also return null or empty string depending of progress.</returns>
        string GetContent();

        /// <summary>
        /// <para>Gets an image a the specified <paramref name="key"/> or null if no image exists.</para>
        /// <para>If a presisted content contains an HTML &lt;IMG&gt; tag with the src attribute set to
        /// http://sfc/{viewId}/{key} the client should request it be retrieving it using this method.</para>
        /// </summary>
        /// <param name="key">Value associated to an image.</param>
        ImageData GetImageData(string key);

        /// <summary>
        /// Gets the initialization scripts of the current content.
        /// </summary>
        string GetInitializationScripts();

        /// <summary>
        /// Call a JavaScript function at the remote side. If calls are made from a wrong thread or before initialization has been made
        /// the call will fail silently and subsequent calls are discarded. 
        /// </summary>
        void InvokeModify(string method, string args);
        /// <summary>
        /// Call an implementation of IReadMethod 
        /// </summary>
        /// <returns>If an error occurred a <see cref="IReadResult"/> which indicate that no result was produced is returned.</returns>
        IReadResult InvokeReadOnBackgroundThread(string method, string args);
        /// <summary>
        /// Must be called when a viewId have been determined.
        /// </summary>
        void ScheduleUpdate();
    }

    /// <summary>
    /// Scripts and stylesheet of content. This is also the essential components of persisted content.
    /// </summary>
    interface IWebViewRenderer
    {
        /// <summary>
        /// Appends the index page content to the builder rather than returning a string.
        /// </summary>
        void GenerateIndex(System.Text.StringBuilder builder);
    }
}
