using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Represents the registry of active web views.
	/// </summary>
	internal sealed class WebViewRegistry
	{
		/// <summary>
		/// All three dictionaries are keyed by view id and are guarded by the lock on views.
		/// </summary>
		private readonly Dictionary<Guid, IWebViewController> controllers = new Dictionary<Guid, IWebViewController>();
		private readonly Dictionary<Guid, IWebViewRenderer> renderers = new Dictionary<Guid, IWebViewRenderer>();
		private readonly Dictionary<Guid, IWebView> views = new Dictionary<Guid, IWebView>();
		
		/// <summary>
		/// Raised when a web view is registered.
		/// </summary>
		public event EventHandler<IWebView> WebViewRegistered;

		/// <summary>
		/// Raised when a web view is unregistered.
		/// </summary>
		public event EventHandler<IWebView> WebViewUnregistered;

		/// <summary>
		/// Gets all views for a specific node.
		/// </summary>
		/// <param name="node">The node whose views are to be retrieved.</param>
		/// <returns>An enumerable of document node web views of the model.</returns>
		public IList<IDocumentNodeWebView> GetViews(DocumentNode node)
		{
			var nodeId = node.DocumentNodeId;
			lock (this.views)
			{
				return this.views.Values.OfType<IDocumentNodeWebView>().Where(v => v.ModelId == nodeId).ToList();
			}
		}

		/// <summary>
		/// Registers a view with the registry.
		/// </summary>
		/// <param name="view">The view to register.</param>
		public void Register(IWebView view)
		{
			// Dictionary.Add throws if the same view id is registered twice.
			lock (this.views)
			{
				this.views.Add(view.Id, view);
			}

			// Handlers are raised outside the lock, so a handler can call back into the registry
			// without deadlocking.
			WebViewRegistered?.Invoke(this, view);
		}

		/// <summary>
		/// Registers the controller of an existing view.
		/// </summary>
		/// <param name="view">The view whose controller is to be registered.</param>
		/// <param name="controller">The controller to register.</param>
		public void RegisterController(IWebView view, IWebViewController controller)
		{
			Robustness.ValidateArgumentNotNull("view", view);
			Robustness.ValidateArgumentNotNull("controller", controller);
			lock (this.views)
			{
				var viewId = view.Id;
				if (!this.views.ContainsKey(viewId))
				{
					throw ExceptionHelper.InvalidOperation("Trying to register controller for non-registered view.");
				}
				if (this.controllers.ContainsKey(viewId))
				{
					throw ExceptionHelper.InvalidOperation("Trying to register a second controller for a view.");
				}
				this.controllers.Add(viewId, controller);
			}
		}

		/// <summary>
		/// Registers the renderer of an existing view.
		/// </summary>
		/// <param name="view">The view whose renderer is to be registered.</param>
		/// <param name="renderer">The renderer to register.</param>
		public void RegisterRenderer(IWebView view, IWebViewRenderer renderer)
		{
			Robustness.ValidateArgumentNotNull("view", view);
			Robustness.ValidateArgumentNotNull("renderer", renderer);
			lock (this.views)
			{
				var viewId = view.Id;
				if (!this.views.ContainsKey(viewId))
				{
					throw ExceptionHelper.InvalidOperation("Trying to register renderer for non-registered view.");
				}
				if (this.renderers.ContainsKey(viewId))
				{
					throw ExceptionHelper.InvalidOperation("Trying to register a second renderer for a view.");
				}
				this.renderers.Add(viewId, renderer);
			}
		}

		/// <summary>
		/// Gets the web view controller based on the corresponding WebView id.
		/// </summary>
		/// <param name="viewId">The id of the <see cref="WebViewController"/></param>
		/// <param name="controller">When the method returns, contains the controller that is associated with the <paramref name="viewId"/>; false otherwise.</param>
		/// <returns>true if the controller is associated with the <paramref name="viewId"/>; otherwise, false.</returns>
		public bool TryGetController(Guid viewId, out IWebViewController controller)
		{
			lock (this.views)
			{
				return this.controllers.TryGetValue(viewId, out controller);
			}
		}

		/// <summary>
		/// Gets the specified web view <see cref="WebViewController"/> based on web view's id.
		/// </summary>
		/// <typeparam name="T">A type that implements <see cref="IWebViewController"/>.</typeparam>
		/// <param name="viewId">The Id of the <see cref="WebViewController"/>.</param>
		/// <param name="controller">When the method returns, contains the controller associated with the
		/// <paramref name="viewId"/> if the controller is found and is of the type <typeparamref name="T"/>,
		/// or is the default value if the controller could not be found or was not of the type <typeparamref name="T"/>.
		/// </param>
		/// <returns>true if the controller is of the type <typeparamref name="T"/>, which implements <see cref="IWebViewController"/>, 
		/// and is associated with the <paramref name="viewId"/>; otherwise, false.</returns>
		public bool TryGetController<T>(Guid viewId, out T controller) where T : class, IWebViewController

		{
			IWebViewController webController;
			if (this.TryGetController(viewId, out webController))
			{
				controller = webController as T;
				return controller != null;
			}
			else
			{
				controller = null;
				return false;
			}
		}

		/// <summary>
		/// Gets the web view renderer based on the corresponding WebView id.
		/// </summary>
		/// <param name="viewId">The id of the web view.</param>
		/// <param name="renderer">When the method returns, contains the renderer that is associated with the <paramref name="viewId"/>; false otherwise.</param>
		/// <returns>true if the renderer is associated with the <paramref name="viewId"/>; otherwise, false.</returns>
		public bool TryGetRenderer(Guid viewId, out IWebViewRenderer renderer)
		{
			lock (this.views)
			{
				return this.renderers.TryGetValue(viewId, out renderer);
			}
		}

		/// <summary>
		/// Gets the specified web view based on its id.
		/// </summary>
		/// <param name="id">The id of the web view to be found.</param>
		/// <param name="view">If the method gets the web view, contains the web view associated with the specified <paramref name="id"/>.</param>
		/// <returns>true if the web view is gotten; otherwise, false.</returns>
		public bool TryGetView(Guid id, out IWebView view)
		{
			lock (this.views)
			{
				return this.views.TryGetValue(id, out view);
			}
		}

		/// <summary>
		/// Gets the specified web view based on its id.
		/// </summary>
		/// <typeparam name="T">A type that implements <see cref="IWebView"/></typeparam>
		/// <param name="id">The id of the web view to be found.</param>
		/// <param name="view">If the method gets the web view, contains the web view associated with the specified <paramref name="id"/>.</param>
		/// <returns>true if the web view type is of the type specified and is gotten based on its id; otherwise, false.</returns>
		public bool TryGetView<T>(Guid id, out T view) where T : class, IWebView
		{
			IWebView webView;
			if (this.TryGetView(id, out webView))
			{
				view = webView as T;
				return view != null;
			}
			else
			{
				view = null;
				return false;
			}
		}

		/// <summary>
		/// Unregisters a view from the registry.
		/// </summary>
		/// <param name="view">The view to unregister.</param>
		public void Unregister(IWebView view)
		{
			IWebViewController controller;
			lock (this.views)
			{
				var viewId = view.Id;
				this.views.Remove(viewId);
				if (this.controllers.TryGetValue(viewId, out controller))
				{
					this.controllers.Remove(viewId);
				}
				if (this.renderers.ContainsKey(viewId))
				{
					this.renderers.Remove(viewId);
				}
			}
			// The controller is disposed after the lock is released, so its Dispose cannot block
			// other registry calls.
			controller?.Dispose();

			// The decoupling subscribes to this event to discard the pending reads of the view.
			WebViewUnregistered?.Invoke(this, view);
		}
	}
}
