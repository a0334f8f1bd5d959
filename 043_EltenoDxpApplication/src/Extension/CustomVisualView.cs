using System;
using System.Collections.Specialized;
using System.Reflection;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A visualization that the user can add to an <see cref="IAnalysis">analysis</see> and arrange by moving and resizing it.
    /// </summary>
    /// <since>7.5.0</since>
    [ApiVersion("7.5.0")]
    public abstract class CustomVisualView : ICustomViewFacade<CustomVisual>, IDisposable
    {
        /// <summary>
        /// Internal view that this facade forwards to. It is set to null on dispose, so any later
        /// call through it throws.
        /// </summary>
        private CustomView<CustomVisual> impl;
        /// <summary>
        /// Becomes true only through SetStatic and never goes back to false.
        /// </summary>
        private bool isStatic;
        /// <summary>
        /// Read once from the author-mode provider at construction and not refreshed later.
        /// SetStatic clears it.
        /// </summary>
        private bool isEditing;

        [DoNotUseOutsideAssembly]
        internal abstract HttpContent GetResource(string args, CustomVisual snapshotNode);

        [DoNotUseOutsideAssembly]
        internal abstract void Modify(string method, string args, CustomVisual liveNode);

        [DoNotUseOutsideAssembly]
        internal abstract string Read(string method, string args, CustomVisual snapshotNode);

        [DoNotUseOutsideAssembly]
        internal CustomVisualView(CustomVisual model)
        {
            // This check must run before the view is created, because both the view and the
            // service lookup use the model.
            Robustness.ValidateArgumentNotNull("model", model);

            impl = new CustomView<CustomVisual>(model, this);
            var authorModeProvider = Framework.Services.Extensions.GetService<IAuthorModeProvider>(model);
            // If the model yields no author-mode provider, the session counts as user mode.
            isEditing = authorModeProvider != null && authorModeProvider.IsInAuthorMode;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is displayed in
        /// Elteno.Dxp.Viewing.
        /// </summary>
        /// <value>
        /// True if this instance is displayed in Elteno.Dxp.Viewing; false if in Elteno.Dxp.Desktop (or other
        /// web applications derived from Elteno.Dxp.Services).
        /// </value>
        /// <since>7.5.0</since>
        public bool IsStatic
        {
            [ApiVersion("7.5.0")]
            get { return isStatic; }
        }

        /// <summary>
        /// Gets a value indicating whether the current session is in author mode.
        /// </summary>
        /// <value>
        /// True if the current session is in author mode; false if in user mode.
        /// </value>
        /// <since>11.4.0</since>
        public bool IsEditing
            {
            [ApiVersion("11.4.0")]
            get { return isEditing; }
            }

        /// <summary>
        /// Every custom visual view uses the same style node, whatever its model.
        /// </summary>
        Framework.Styles.ContainmentModel.INode ICustomViewFacade<CustomVisual>.StyleNode { get { return Framework.Styles.ContainmentModel.VisualContent; } }

        /// <inheritdoc/>
        [ApiVersion("7.5.0")]
        public void Dispose()
        {
            Dispose(true);
            // Calling Dispose again is harmless, because Dispose(bool) checks impl for null before
            // using it.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forces a static view out of editing mode, so IsEditing is always false after this call.
        /// </summary>
        internal void SetStatic()
        {
            isStatic = true;
            isEditing = false;
        }

        /// <summary>
        /// Adds an event handler to a visual.
        /// </summary>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="triggers">The host actions that will trigger the event handler.</param>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
        {
            impl.AddEventHandler(eventHandler, triggers);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="CustomVisualView"/> and optionally releases the
        /// managed resources.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected virtual void Dispose(bool disposing)
        {
            // impl is null after the first dispose, so the check makes repeated calls do nothing.
            // Unmanaged cleanup has nothing to release here.
            if (disposing && impl != null)
            {
                impl.Dispose();
                impl = null;
            }
        }

        /// <summary>
        /// Causes the contents of the visual to be re-rendered.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected void Invalidate()
        {
            impl.Invalidate();
        }

        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected void InvokeClientEventHandler(string name, string args)
        {
            impl.InvokeClientEventHandler(name, args);
        }

        CustomView<CustomVisual> ICustomViewFacade<CustomVisual>.GetImplWebView()
        {
            return impl;
        }

        /// <summary>
        /// The explicit facade members only forward to the internal abstract members. This keeps
        /// the facade contract hidden from derived types.
        /// </summary>
        HttpContent ICustomViewFacade<CustomVisual>.GetResource(string args, CustomVisual snapshotNode)
        {
            return GetResource(args, snapshotNode);
        }

        void ICustomViewFacade<CustomVisual>.Modify(string method, string args, CustomVisual model)
        {
            Modify(method, args, model);
        }

        void ICustomViewFacade<CustomVisual>.OnUpdateRequired()
        {
            OnUpdateRequiredCore();
        }

        string ICustomViewFacade<CustomVisual>.Read(string method, string args, CustomVisual snapshotNode)
        {
            return Read(method, args, snapshotNode);
        }

        /// <summary>
        /// Occurs when the implicit state of the data is updated and the implicit state of this extension is out of
        /// date.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected abstract void OnUpdateRequiredCore();
    }

    /// <summary>
    /// A visualization that the user can add to an <see cref="IAnalysis">analysis</see> and arrange by moving and
    /// resizing it.
    /// </summary>
    [ApiVersion("7.5.0")]
    [ApiExtendable]
    public abstract class CustomVisualView<T> : CustomVisualView
        where T : CustomVisual
    {
        /// <summary>
        /// Query key that requests a built-in resource package instead of one supplied by the
        /// extension.
        /// </summary>
        private const string QueryStringPackage = "EltenoPackage";

        private const string PackageFonts = "fonts";

        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected CustomVisualView(T model)
            : base(model)
        {
        }

        internal override HttpContent GetResource(string args, CustomVisual snapshotNode)
        {
            NameValueCollection query;
            string path = CustomView<T>.SplitPathAndQuery(args, out query);
            // The package route is taken only when the path is empty and the query has exactly
            // this one key. For example, "?EltenoPackage=fonts" matches, but
            // "?EltenoPackage=fonts&x=1" goes to GetResourceCore.
            if (string.IsNullOrEmpty(path) && query.Count == 1 && QueryStringPackage.EqualsOrdinal(query.GetKey(0)))
            {
                string package = query[QueryStringPackage];
                if (PackageFonts.EqualsOrdinal(package))
                {
                    // A new stream is filled on every request, so each response owns its own copy
                    // of the font CSS.
                    var bytes = new ChunkedMemoryStream();
                    WebViewResources.CustomWebViewFonts.CopyTo(bytes, ChunkedMemoryStream.DefaultBlockSize);
                    return new HttpContent("text/css", bytes);
                }
            }
            // The casts assume the host only passes nodes of type T. Any other node type throws
            // InvalidCastException.
            return GetResourceCore(path, query, (T)snapshotNode);
        }

        internal override void Modify(string method, string args, CustomVisual liveNode)
        {
            ModifyCore(method, args, (T)liveNode);
        }

        internal override string Read(string method, string args, CustomVisual snapshotNode)
        {
            return ReadCore(method, args, (T)snapshotNode);
        }

        /// <summary>
        /// Gets the byte representation of an embedded resource, for passing on to the WebView.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected static byte[] GetEmbeddedResource(string resourceName)
        {
            // GetCallingAssembly resolves the derived extension's assembly only because this
            // helper sits one call above it. Wrapping or inlining the call would change which
            // assembly is searched.
            return CustomView<T>.GetEmbeddedResource(Assembly.GetCallingAssembly(), resourceName);
        }

        /// <summary>
        /// Given the path of a resource, returns the content type of the resource.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected static string ResolveContentType(string path)
        {
            return ContentTypes.Resolve(path);
        }

        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected virtual HttpContent GetResourceCore(string path, NameValueCollection query, T snapshotNode)
        {
            if (string.IsNullOrEmpty(path))
            {
                // With an empty path the default page shows only the view's type name. Any other
                // path returns null.
                return new HttpContent("text/html", "<html><body>" + GetType().FullName + "</body></html>");
            }
            return null;
        }

        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected virtual void ModifyCore(string method, string args, T liveNode)
        {
        }

        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        protected virtual string ReadCore(string method, string args, T snapshotNode)
        {
            return null;
        }
    }
}
