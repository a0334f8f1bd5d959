using System;
using System.Collections.Specialized;
using System.Reflection;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Represents the view implementation of a panel using WebView.
    /// Override this class to create your own WebView implementation of a <see cref="CustomPanel"/>.
    /// </summary>
    [ApiVersion("7.7.0")]
    public abstract class CustomPanelView : ICustomViewFacade<CustomPanel>, IDisposable
    {
        /// <summary>
        /// Set to null by Dispose(true). The protected helpers then have no implementation to call.
        /// </summary>
        CustomView<CustomPanel> impl;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The Panel object this view is meant to visualize.</param>
        [DoNotUseOutsideAssembly]
        internal CustomPanelView(CustomPanel model)
        {
            // The model must not be null, since the implementation is built around it.
            Robustness.ValidateArgumentNotNull(nameof(model), model);

            // Passing this lets the implementation call back into the subclass through the facade
            // interface.
            impl = new CustomView<CustomPanel>(model, this);
        }

        /// <summary>
        /// Styling for every custom panel view comes from the panel content node.
        /// </summary>
        ContainmentModel.INode ICustomViewFacade<CustomPanel>.StyleNode => ContainmentModel.PanelContent;

        /// <summary>
        /// Releases the resources used by this class. Often called when there is no longer need for this instance.
        /// (Functionality similar to IDispose.)
        /// </summary>
        [ApiVersion("7.7.0")]
        public void Dispose()
        {
            // Managed cleanup runs here, and finalization is then suppressed because nothing is
            // left for a finalizer to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers a specified event handler for triggered (internal) events. Events are triggered from the UI thread.
        /// </summary>
        /// <param name="eventHandler">A handler to be invoked when the event is triggered.</param>
        /// <param name="triggers">A set of events that trigger the event handler.</param>
        [ApiVersion("7.7.0")]
        protected void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
        {
            impl.AddEventHandler(eventHandler, triggers);
        }

        /// <summary>
        /// Releases the resources used by this class. Often called when there is no longer need for this instance.
        /// (Functionality similar to IDispose.)
        /// </summary>
        /// <param name="disposing">Indicates whether to release both managed and unmanaged resources
        /// or just unmanaged resources.</param>
        [ApiVersion("7.7.0")]
        protected virtual void Dispose(bool disposing)
        {
            // The null check makes repeated Dispose calls harmless; only the first one releases
            // the implementation.
            if (disposing && impl != null)
            {
                impl.Dispose();
                impl = null;
            }
        }

        /// <summary>
        /// Requests that the container is updated by flushing property changes to the web browser.
        /// Call this after the script has finished changing a large block of properties.
        /// </summary>
        [ApiVersion("7.7.0")]
        protected void Invalidate()
        {
            impl.Invalidate();
        }

        /// <summary>
        /// Invokes an event handler from the script environment.
        /// </summary>
        /// <param name="name">The name of the event.</param>
        /// <param name="args">The arguments to pass to the event handler.</param>
        [ApiVersion("7.7.0")]
        protected void InvokeClientEventHandler(string name, string args)
        {
            impl.InvokeClientEventHandler(name, args);
        }

        CustomView<CustomPanel> ICustomViewFacade<CustomPanel>.GetImplWebView()
        {
            return impl;
        }

        /// <summary>
        /// Called when a GET request is made to a URI with this instance as the prefix.
        /// </summary>
        /// <param name="path">Path to a resource.</param>
        /// <returns>The content of the resource.</returns>
        [DoNotUseOutsideAssembly]
        internal abstract HttpContent GetResource(string args, CustomPanel snapshotNode);
        /// <summary>
        /// Explicit interface forwarding keeps these entry points off the public surface of the
        /// class.
        /// </summary>
        HttpContent ICustomViewFacade<CustomPanel>.GetResource(string args, CustomPanel snapshotNode)
        {
            return GetResource(args, snapshotNode);
        }

        /// <summary>
        /// Asynchronous method used to process JSON data coming from WebView in a script environment. Invoked by a server request.
        /// </summary>
        /// <param name="method">The arbitrary string identifying the action being processed.</param>
        /// <param name="args">The arbitrary string allocating the parameter of the action being processed.</param>
        /// <param name="liveNode">The node being visualized.</param>
        [DoNotUseOutsideAssembly]
        internal abstract void Modify(string method, string args, CustomPanel liveNode);
        void ICustomViewFacade<CustomPanel>.Modify(string method, string args, CustomPanel model)
        {
            Modify(method, args, model);
        }

        [ApiVersion("7.7.0")]
        protected abstract void OnUpdateRequiredCore();
        /// <summary>
        /// Forwards update notifications from the implementation to the subclass hook.
        /// </summary>
        void ICustomViewFacade<CustomPanel>.OnUpdateRequired()
        {
            OnUpdateRequiredCore();
        }

        /// <summary>
        /// Synchronous method used to process JSON data coming from WebView in a script environment. Invoked by a server request.
        /// </summary>
        /// <param name="method">The arbitrary string identifying the action being processed.</param>
        /// <param name="args">The arbitrary string allocating the parameter of the action being processed.</param>
        /// <param name="snapshotNode">The node being visualized.</param>
        /// <returns>A javascript serialized object which represents the result of the action.</returns>
        [DoNotUseOutsideAssembly]
        internal abstract string Read(string method, string args, CustomPanel snapshotNode);
        string ICustomViewFacade<CustomPanel>.Read(string method, string args, CustomPanel snapshotNode)
        {
            return Read(method, args, snapshotNode);
        }
    }

    /// <summary>
    /// Represents the view implementation of a panel using WebView. Override this class to create your own
    /// WebView implementation of a <see cref="CustomPanel"/>.
    /// </summary>
    /// <typeparam name="T">The type of model visualized by the view.</typeparam>
    [ApiVersion("7.7.0")]
    [ApiExtendable]
    public abstract class CustomPanelView<T> : CustomPanelView where T : CustomPanel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The Panel object this view is meant to visualize.</param>
        [ApiVersion("7.7.0")]
        protected CustomPanelView(T model) : base(model)
        {
            // Leave empty.
        }

        internal override HttpContent GetResource(string args, CustomPanel snapshotNode)
        {
            NameValueCollection query;
            // The raw args are split into a resource path and parsed query parameters before being
            // passed to the subclass.
            var path = CustomView<T>.SplitPathAndQuery(args, out query);
            // The node is cast to T. A node of any other panel type throws InvalidCastException.
            return GetResourceCore(path, query, (T)snapshotNode);
        }
        internal override void Modify(string method, string args, CustomPanel liveNode)
        {
            // Same cast rule as GetResource: the live node must be a T.
            ModifyCore(method, args, (T)liveNode);
        }
        internal override string Read(string method, string args, CustomPanel snapshotNode)
        {
            return ReadCore(method, args, (T)snapshotNode);
        }

        /// <summary>
        /// Retrieves a string resource embedded in the calling assembly.
        /// </summary>
        /// <param name="resourceName">The partial name of the resource.</param>
        /// <returns>A UTF-8 encoded string, presumably UI content.</returns>
        [ApiVersion("7.7.0")]
        protected static byte[] GetEmbeddedResource(string resourceName)
        {
            // GetCallingAssembly returns the assembly that calls this method, normally the
            // subclass's own assembly. Calling it from a helper in another assembly makes it look
            // up resources there instead.
            return CustomView<T>.GetEmbeddedResource(Assembly.GetCallingAssembly(), resourceName);
        }

        /// <summary>
        /// Determines the MIME type of a file based on its extension.
        /// </summary>
        /// <param name="path">The name or path of a file.</param>
        /// <returns>A MIME type.</returns>
        [ApiVersion("7.7.0")]
        protected static string ResolveContentType(string path)
        {
            return ContentTypes.Resolve(path);
        }

        /// <summary>
        /// Called when a GET request is made to a URI with this instance as the prefix.
        /// </summary>
        /// <param name="path">Path to a resource.</param>
        /// <returns>The content of the resource.</returns>
        [ApiVersion("7.7.0")]
        protected virtual HttpContent GetResourceCore(string path, NameValueCollection query, T snapshotNode)
        {
            // Only an empty or null path gets content by default. Any other path returns null.
            if (string.IsNullOrEmpty(path))
            {
                // Placeholder page that shows the concrete view type until a subclass serves real
                // content.
                return new HttpContent("text/html", "<html><body>" + GetType().FullName + "</body></html>");
            }
            return null;
        }

        /// <summary>
        /// Asynchronous method used to process JSON data coming from WebView in a script environment. Invoked by a server request.
        /// </summary>
        /// <param name="method">The arbitrary string identifying the action being processed.</param>
        /// <param name="args">The arbitrary string allocating the parameter of the action being processed.</param>
        /// <param name="liveNode">The node being visualized.</param>
        [ApiVersion("7.7.0")]
        protected virtual void ModifyCore(string method, string args, T liveNode)
        {
            // Do nothing.
        }

        /// <summary>
        /// Synchronous method used to process JSON data coming from WebView in a script environment.
        /// Invoked by a server request.
        /// </summary>
        /// <param name="method">The arbitrary string identifying the action being processed.</param>
        /// <param name="args">The arbitrary string allocating the parameter of the action being processed.</param>
        /// <param name="snapshotNode">The node being visualized.</param>
        /// <returns>A javascript serialized object which represents the result of the action.</returns>
        [ApiVersion("7.7.0")]
        protected virtual string ReadCore(string method, string args, T snapshotNode)
        {
            // By default a read has no result.
            return null;
        }
    }
}
