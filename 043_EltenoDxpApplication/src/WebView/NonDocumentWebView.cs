using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Newtonsoft.Json;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Class that represents a non-document web view such as a dialog, floating window or side bar.
	/// </summary>
	internal abstract class NonDocumentWebView : IWebView
	{
		/// <summary>
		/// The application thread related to this view.
		/// </summary>
		private readonly ApplicationThreadProxy applicationThread;

		/// <summary>
		/// The document view.
		/// </summary>
		private readonly DocumentView documentView;

		/// <summary>
		/// Registry for web views.
		/// </summary>
		private readonly WebViewRegistry registry;

		/// <summary>
		/// The service provider.
		/// </summary>
		private readonly IServiceProvider serviceProvider;

		/// <summary>
		/// Gets the child views.
		/// </summary>
		private readonly List<IWebView> children = new List<IWebView>();

		/// <summary>
		/// Gets the unique identifier of this item.
		/// </summary>
		private readonly Guid id = Guid.NewGuid();

		/// <summary>
		/// The URL generator factory for the image URLs.
		/// </summary>
		private UrlGeneratorFactory imageUrlGeneratorFactory;

		/// <summary>
		/// List of data progress items for currently executed reads, per read.
		/// </summary>
		private readonly List<MonitorableProgress> progressOfReads = new List<MonitorableProgress>();

		/// <summary>
		/// The size of the entire visualization, including any visible axes and legends.
		/// </summary>
		private Size size;

		/// <summary>
		/// Initializes a new instance of the <see cref="NonDocumentWebView"/> class.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		protected NonDocumentWebView(IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull(nameof(serviceProvider), serviceProvider);
			this.serviceProvider = serviceProvider;
			// The proxy wraps the application thread obtained from the service provider, so every
			// view built from the same provider uses the same thread.
			this.applicationThread = new ApplicationThreadProxy(serviceProvider.GetService<ApplicationThread>());
			this.registry = serviceProvider.GetService<WebViewRegistry>();
			// The default factory builds image URLs from this view's id and an image key. A
			// nesting parent overwrites it when it adds the view as a child.
			this.ImageUrlGeneratorFactory = new UrlGeneratorFactory(viewId => new UrlGenerator(key => WebServer.GetImageUrl(viewId, key)));
			// The document view that is current at construction time is captured and kept for the
			// whole life of this view.
			this.documentView = DocumentView.Current;
		}

		#region IWebView Members

		/// <summary>
		/// Occurs when the content of this view needs to be regenerated.
		/// </summary>
		public event EventHandler Invalidated;

		/// <summary>
		/// Occurs when the content of this web view has been updated.
		/// </summary>
		public event EventHandler<Internal.Utilities.EventArgs<string>> Updated;

		/// <summary>
		/// Gets the application thread related to this view.
		/// </summary>
		public ApplicationThreadProxy ApplicationThread => this.applicationThread;

		/// <summary>
		/// Gets the document view.
		/// </summary>
		public DocumentView DocumentView => this.documentView;

		/// <summary>
		/// Gets the unique identifier of this web view.
		/// Should be stable for the entire life time of the AnalysisWebServer.
		/// </summary>
		public Guid Id => this.id;

		/// <summary>
		/// Gets or sets the URL generator for the image URLs.
		/// Can be null.
		/// </summary>
		public UrlGeneratorFactory ImageUrlGeneratorFactory
		{
			get
			{
				return this.imageUrlGeneratorFactory;
			}

			set
			{
				this.imageUrlGeneratorFactory = value;
				// Setting null stores the value but does not push it to the children, so each
				// child keeps its previous factory.
				if (value != null)
				{
					this.OnImageUrlGeneratorGeneratorSet();
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the entire visualization, including any visible axes and legends.
		/// </summary>
		public Size Size
		{
			get
			{
				return this.size;
			}

			set
			{
				this.size = value;
				// Every assignment, even one with an unchanged size, sends a resize script to the
				// browser.
				this.OnResize();
			}
		}

		/// <summary>
		/// Cancels ongoing reads that this web view has launched.
		/// </summary>
		public void CancelAllReadOperations()
		{
			// The lock prevents a read from adding or removing its progress item while the list is
			// being iterated.
			lock (this.progressOfReads)
			{
				foreach (MonitorableProgress progress in this.progressOfReads)
				{
					progress.Cancel();
				}
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the HTML of the this web view.
		/// </summary>
		/// <returns>The HTML of this web view.</returns>
		public string GetContent()
		{
			return this.GetContentCore();
		}

		/// <summary>
		/// Gets serialized data for an image for the given key.
		/// </summary>
		/// <param name="key">A key that defines the state/configuration of the view.</param>
		/// <returns>The serialized bytes representing the image.</returns>
		public ImageData GetImageData(string key)
		{
			return this.GetImageDataCore(key);
		}

		/// <summary>
		/// Gets the scripts necessary for initializing this web view.
		/// </summary>
		/// <returns>Scripts for initializing this web view.</returns>
		public string GetInitializationScripts()
		{
			StringBuilder scriptBuilder = new StringBuilder();
			scriptBuilder.Append(this.GetResizeScript());
			this.InitializeCore(scriptBuilder);
			// The children list is locked because AddChild and RemoveChild can run on other
			// threads during this enumeration.
			lock (this.children)
			{
				foreach (IWebView child in this.children)
				{
					// A parent's scripts come before its children's scripts, so the parent's
					// elements exist before the child scripts run.
					scriptBuilder.Append(child.GetInitializationScripts());
				}
			}

			return scriptBuilder.ToString();
		}

		/// <summary>
		/// Gets a service.
		/// </summary>
		/// <param name="serviceType">The type of service to get.</param>
		/// <returns>An object for the given service type.</returns>
		public virtual object GetService(Type serviceType)
		{
			return this.serviceProvider.GetService(serviceType);
		}

		/// <summary>
		/// Invokes an action to this web view, synchronously.
		/// </summary>
		/// <param name="method">The name of the web method to invoke.</param>
		/// <param name="args">Parameters to the web method invoked. Can be null.</param>
		public void InvokeModify(string method, string args)
		{
			this.InvokeModifyCore(method, args);
		}

		/// <summary>
		/// Reads an object synchronously from this web view on a background thread.
		/// </summary>
		/// <param name="method">The name of the web reader to use.</param>
		/// <param name="args">Parameters to the web reader used. Can be null.</param>
		/// <returns>The result of the read.</returns>
		public IReadResult InvokeReadOnBackgroundThread(string method, string args)
		{
			// The caller's progress is saved so that it can be restored in the finally block.
			// Otherwise the read's progress would leak into later work on this thread.
			Progress previousProgress = ProgressService.CurrentProgress;

			// First, attach a progress object to the read operation, that we can use to control cancellations per web view
			MonitorableProgress progress = new MonitorableProgress(this.GetType().Name + " Read: " + method, string.Empty);

			// Save the progress object to be able to cancel all read operations associated with this web view
			lock (this.progressOfReads)
			{
				this.progressOfReads.Add(progress);
			}

			try
			{
				ProgressService.CurrentProgress = progress;
				// Results are returned only when non-null. A null result or a cancellation falls
				// through to the fallback results below.
				IReadResult readResult = this.InvokeReadOnBackgroundThreadCore(method, args);
				if (readResult != null)
				{
					return readResult;
				}
			}
			catch (ProgressCanceledException)
			{
			}
			finally
			{
				ProgressService.CurrentProgress = previousProgress;

				// Stop cancelling read operations associated with this web view
				lock (this.progressOfReads)
				{
					this.progressOfReads.Remove(progress);
				}
			}

			// HTTP GET reads get a 404 result, and all other reads get a JSON null, so callers
			// always receive a result.
			if ("sf-http-get".EqualsOrdinal(method))
			{
				return HttpContent.CreateNotFoundReadResult();
			}

			return new NullJsonReadResult();
		}

		/// <summary>
		/// Schedules an update of this web view.
		/// </summary>
		public void ScheduleUpdate()
		{
		}

		/// <summary>
		/// Asserts that no event handlers are attached.
		/// </summary>
		public void ValidateNoEventHandlers()
		{
			// This is used to detect views that are still subscribed to after they should have
			// been detached. It throws on the first event that still has handlers.
			if (this.Invalidated != null)
			{
				throw ExceptionHelper.InvalidOperation("There are still event handlers attached to the Invalidated event.");
			}
			if (this.Updated != null)
			{
				throw ExceptionHelper.InvalidOperation("There are still event handlers attached to the Updated event.");
			}
		}
		#endregion

		#region Abstract Methods

		/// <summary>
		/// Gets the scripts necessary for initializing this web view in the web browser.
		/// </summary>
		/// <param name="scriptBuilder">Appended to this builder.</param>
		protected abstract void InitializeCore(StringBuilder scriptBuilder);

		/// <summary>
		/// Invokes an action to this web view.
		/// </summary>
		/// <param name="method">The name of the web method to invoke.</param>
		/// <param name="args">Parameters to the web method invoked. Can be null.</param>
		protected abstract void InvokeModifyCore(string method, string args);
		#endregion

		#region NonDocumentWebView Members

		/// <summary>
		/// Adds a child to this web view.
		/// </summary>
		/// <typeparam name="TView">The type of the child.</typeparam>
		/// <param name="child">The child to add.</param>
		/// <returns>The child.</returns>
		protected TView AddChild<TView>(TView child)
			where TView : IWebView
		{
			if (this.registry == null)
			{
				// A view built from a provider without a WebViewRegistry cannot have children.
				throw ExceptionHelper.InvalidOperation("Attempt to add child without access to registry.");
			}

			this.registry.Register(child);
			lock (this.children)
			{
				this.children.Add(child);
			}

			child.ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;
			child.Invalidated += this.ChildInvalidated;
			child.Updated += this.ChildUpdated;
			return child;
		}

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Pending reads are cancelled first, so background reads stop before the view and
				// its children are unregistered.
				this.CancelAllReadOperations();
				this.registry?.Unregister(this);

				IWebView[] childrenCopy;
				lock (this.children)
				{
					// The children are copied under the lock, because RemoveChild changes the list
					// and takes the same lock.
					childrenCopy = this.children.ToArray();
				}

				foreach (IWebView child in childrenCopy)
				{
					this.RemoveChild(child);
					child.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets the HTML of the this web view.
		/// </summary>
		/// <returns>The HTML of this web view.</returns>
		protected virtual string GetContentCore()
		{
			// This placeholder span carries the view id, which is the element that GetResizeScript
			// selects.
			return "<span id=\"{0}\" style=\"position: relative; display: inline-block;\"></span>".FormatInvariant(this.Id);
		}

		/// <summary>
		/// Gets serialized bytes for an image for the given key.
		/// </summary>
		/// <param name="key">A key that defines the state/configuration of the view.</param>
		/// <returns>The serialized bytes representing the image.</returns>
		protected virtual ImageData GetImageDataCore(string key)
		{
			return null;
		}

		/// <summary>
		/// Gets the script used to inform the client side about the size.
		/// </summary>
		/// <returns>The script.</returns>
		protected virtual string GetResizeScript()
		{
			// Example: a size of 300 by 200 gives $('#id').width(300).height(200) followed by
			// triggering "sf-resize".
			return "$('#{0}').width({1}).height({2}).trigger(\"sf-resize\");".FormatInvariant(this.Id, this.Size.Width, this.Size.Height);
		}

		/// <summary>
		/// Invalidates this view, indicating that this view needs to be regenerated.
		/// </summary>
		protected void Invalidate()
		{
			// Reads in flight are cancelled, because their results would belong to content that is
			// about to be regenerated.
			this.CancelAllReadOperations();
			this.Invalidated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Invokes a read synchronously on this web view on a background thread.
		/// </summary>
		/// <param name="method">The name of the web method to invoke.</param>
		/// <param name="args">Parameters to the web method invoked. Can be null.</param>
		/// <returns>The result of the reader, or null if no specific handling of the web method has been implemented.</returns>
		protected virtual IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			return null;
		}

		/// <summary>
		/// Called when the <see cref="ImageUrlGeneratorFactory"/> is set.
		/// </summary>
		protected virtual void OnImageUrlGeneratorGeneratorSet()
		{
			lock (this.children)
			{
				foreach (IWebView child in this.children)
				{
					child.ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;
				}
			}
		}

		/// <summary>
		/// Called when this web view is resized.
		/// </summary>
		protected virtual void OnResize()
		{
			this.Update(this.GetResizeScript());
		}

		/// <summary>
		/// Removes a child from this web view.
		/// </summary>
		/// <param name="child">The child to remove.</param>
		protected void RemoveChild(IWebView child)
		{
			if (this.registry == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to remove child without access to registry.");
			}

			this.registry.Unregister(child);
			lock (this.children)
			{
				this.children.Remove(child);
			}

			child.Invalidated -= this.ChildInvalidated;
			child.Updated -= this.ChildUpdated;
		}

		/// <summary>
		/// Schedules an update of this web view with the specified script.
		/// </summary>
		/// <param name="format">The script to evaluate in the browser.</param>
		/// <param name="args">Arguments that will be applied to the script with string operator.</param>
		[StringFormatMethod(nameof(format))]
		protected void Update(string format, params object[] args)
		{
			// The format is applied only when arguments are given, so braces in a plain script are
			// left as written.
			var script = args.Length > 0 ? format.FormatInvariant(args) : format;
			// The handler is copied first, so an unsubscribe on another thread cannot make it null
			// between the check and the call.
			EventHandler<Internal.Utilities.EventArgs<string>> tmp = this.Updated;
			// Empty or whitespace-only scripts are dropped, so they never reach the browser.
			if (tmp != null && !string.IsNullOrWhiteSpace(script))
			{
				tmp(this, new Internal.Utilities.EventArgs<string>(script));
			}
		}

		/// <summary>
		/// Called when a child is invalidated.
		/// </summary>
		private void ChildInvalidated(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Called when a child is updated.
		/// </summary>
		private void ChildUpdated(object sender, Internal.Utilities.EventArgs<string> e)
		{
			this.Update(e.Value);
		}
		#endregion
	}
}
