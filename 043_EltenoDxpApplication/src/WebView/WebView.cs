using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Web;
using System.Xml.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Monitoring;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary> 
	/// Each view inheriting from this class is responsible for presenting model content in different ways. It should be completely possible 
	/// to manipulate the underlying views directly and only use this class to generate the content (for instance JSON).
	/// <para>This class caters for supporting alternate representations of its underlying uri. In particular it supports "gets" on a different thread,
	/// which allows the ui-thread to be released as early as possible.</para> 
	/// <para>It must always be possible to generate a representation of the content independent of any Elteno windows. The recommended way
	/// is to create a regular representation of a Elteno view (the default behaviour) and then implement a serializer (e.g., to JSON) that makes it possible
	/// to get access to the content.</para> 
	/// <para>The view is always available for reads but if operations are done asynchronously, the access will be limited.</para>
	/// </summary>
	internal abstract class WebView<TModel> : IDocumentNodeWebView where TModel : DocumentNode
	{
		private readonly ApplicationThreadProxy applicationThread;
		private readonly CommandHistory commandHistory;
		private readonly DocumentView documentView;
		private readonly bool isStatic;
		private readonly TModel model;
		private readonly IPerformanceLogger performanceLogger;

		private readonly List<IServiceProvider> additionalServiceProviders = new List<IServiceProvider>();
		private readonly Guid id = Guid.NewGuid();
		private readonly List<string> pendingUpdateScripts = new List<string>();
		private readonly List<MonitorableProgress> progressOfReads = new List<MonitorableProgress>();
		private readonly object scheduledUpdateLock = new object();
		private readonly object snapshotLock = new object();
		private volatile bool disposed;
		private DisposeTracker disposeTracker;
		private UrlGeneratorFactory imageUrlGeneratorFactory;
		private Box immutableContainerBox;
		private bool initialized;
		private Box liveContainerBox;
		private Snapshot<TModel> modelSnapshot;
		private WebViewRegistry registry;
		private bool scheduledUpdatesAreStreamingOnly = true;
		private int scheduledUpdateCount;
		private Size size = GetNullSize();

		private WebView()
		{
		}

		protected WebView(TModel model) : this()
		{
			// Snapshot nodes are static. They take no command history subscription, get a disabled
			// event manager, and keep one snapshot for their whole life.
			isStatic = model.IsSnapshot;

			disposeTracker = DisposeTrackerLog<WebView<TModel>>.CreateDisposeTracker();
			this.model = model;
			this.documentView = DocumentView.Current;
			
			this.applicationThread 
				= new ApplicationThreadProxy(model.Context.GetService<ApplicationThread>());

			performanceLogger = model.Context.GetService<IPerformanceLogger>();

			if (IsStatic)
			{
				// We are dealing with a snapshot node.
				EventManager = ExternalEventManager.CreateDisabled();

				DocumentView.Use(documentView, () =>
				{
					modelSnapshot = Snapshot<TModel>.CreateFromSnapshotNode(model);
				});
			}
			else
			{
				// A live model must have a command history, because transaction events drive
				// snapshot refreshes.
				commandHistory = Robustness.ValidateNotNull(model.CommandHistory);

				commandHistory.TransactionCompleted += CommandHistoryTransactionCompleted;
				EventManager = new ExternalEventManager();

				modelSnapshot = CreateSnapshot();
			}
		}

		/// <summary>
		/// Occurs when this view is invalidated.
		/// </summary>
		public event EventHandler Invalidated;

		/// <summary>
		/// Occurs when this view is updated.
		/// </summary>
		public event EventHandler<EventArgs<string>> Updated;

		public ApplicationThreadProxy ApplicationThread
		{
			get { return applicationThread; }
		}

		/// <summary>
		/// Code on the application thread gets the live box. Other threads get the box last
		/// published by LockContainerBox, which is null until the first lock.
		/// </summary>
		public Box ContainerBox
		{
			get
			{
				if (applicationThread.IsCurrentThreadApplicationThread)
				{
					return LiveContainerBox;
				}

				lock (snapshotLock)
				{
					return immutableContainerBox;
				}
			}
		}

		public DocumentView DocumentView
		{
			get { return documentView; }
		}

		public ExternalEventManager EventManager { get; private set; }

		public Guid Id
		{
			get { return id; }
		}

		public UrlGenerator ImageUrlGenerator { get; private set; }

		public UrlGeneratorFactory ImageUrlGeneratorFactory
		{
			get
			{
				return imageUrlGeneratorFactory;
			}

			set
			{
				imageUrlGeneratorFactory = value;

				// Assigning null keeps the previous ImageUrlGenerator.
				if (value != null)
				{
					ImageUrlGenerator = value(id);
					OnImageUrlGeneratorGeneratorSet();
				}
			}
		}

		public bool IsStatic
		{
			get { return isStatic; }
		}

		public Box LiveContainerBox
		{
			get
			{
				ApplicationThread.ValidateOnApplicationThread();

				return liveContainerBox;
			}

			set
			{
				ValidateContainerBox(value);

				liveContainerBox = value;
			}
		}

		public TModel Model
		{
			get { return model; }
		}
        public Guid ModelId { get => model.DocumentNodeId; }

        public Size Size
		{
			get
			{
				return size;
			}

			set
			{
				// The size starts at (-1, -1), which means no size yet. The first real assignment
				// stores the value without calling OnResize, and later changes do call it.
				if (size != value)
				{
					bool hadValidSize = !size.Equals(GetNullSize());

					size = value;

					if (hadValidSize)
					{
						OnResize();
					}
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether this object has been disposed.
        /// </summary>
        protected bool Disposed
		{
			get { return disposed; }
		}

		protected virtual bool EnqueueUpdatesBeforeInitialization
		{
			get { return false; }
		}

		protected IPerformanceLogger PerformanceLogger
		{
			// Returns null when logging is disabled, so callers can test for null instead of
			// checking IsEnabled.
			get { return performanceLogger?.IsEnabled ?? false ? performanceLogger : null; }
		}

		private static bool ExchangeSnapshotOnTransactionCompleted
		{
			get { return FeatureToggles.ExchangeWebViewSnapshotsOnTransactionCompleted; }
		}

		public static TWebView CreateView<TWebView>(TModel model, UrlGeneratorFactory imageUrlGeneratorFactory = null, Size? initialViewSize = null) where TWebView : WebView<TModel>
		{
			var viewType = typeof(TWebView);

			if (CreateView(viewType, model, imageUrlGeneratorFactory, initialViewSize) is not TWebView typedView)
			{
				throw ExceptionHelper.InvalidOperation("Could not create view of type '{0}'.", viewType);
			}

			return typedView;
		}

		public static WebView<TModel> CreateView(Type viewType, TModel model, UrlGeneratorFactory imageUrlGeneratorFactory = null, Size? initialViewSize = null)
		{
			var modelType = typeof(TModel);

			// Create a handler without markers.	
			if (viewType.GetConstructor(new[] { modelType })?.Invoke(new object[] { model }) is not WebView<TModel> typedView)
			{
				throw ExceptionHelper.InvalidOperation("Could not create view of type '{0}'.", viewType);
			}
			
			typedView.ImageUrlGeneratorFactory = imageUrlGeneratorFactory;

			if (initialViewSize != null)
			{
				// Assigned to the field directly so the initial size does not call OnResize.
				typedView.size = initialViewSize.Value;
			}
			
			return typedView;
		}

		public static string EncodeTooltip(string tooltip)
		{
			if (tooltip != null)
			{
				// Encoding comes first so the inserted line breaks are not escaped. Only CRLF
				// pairs become breaks.
				tooltip = HttpUtility.HtmlEncode(tooltip);
				tooltip = tooltip.ReplaceOrdinal("\r\n", "<br/>");
			}

			return tooltip;
		}

		public void CancelAllReadOperations()
		{
			lock (progressOfReads)
			{
				foreach (MonitorableProgress progress in progressOfReads)
				{
					progress.Cancel();
				}
			}
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			// The flag is set before teardown, so Update, Invalidate and scheduled updates become
			// no-ops, and ExchangeSnapshot discards any new snapshot.
			disposed = true;

			Dispose(true);
		}

		public string GetContent()
		{
			string result = null;

			ReadSnapshot(node =>
			{
				result = GetContentCore(node);
			});

			return result;
		}

		public ImageData GetImageData(string key)
		{
			ImageData result = null;

			string progressTitle = $"{GetType().Name} GetImageData: {key}";
			var readContext = new ReadContext();
			SnapshotReadWithProgress(progressTitle, readContext, node =>
			{
				result = GetImageDataCore(node, key);
			});
			// Falls back to an empty PNG when there is no snapshot or the override returns null.
			return result ?? ImageData.Create(SfImage.GetEmptyPngData(), false);
		}

		public string GetInitializationScripts()
		{
			var builder = new StringBuilder();
			bool succeeded;

			if (EnqueueUpdatesBeforeInitialization)
			{
				// The pending-script lock is held through the read and the flag change, so
				// OnUpdated cannot queue a script after the flush. Queued scripts follow the
				// layout script in the order they were queued.
				lock (pendingUpdateScripts)
				{
					succeeded = ReadSnapshot(node => GetInitializationScriptCore(builder, node));

					if (succeeded)
					{
						initialized = true;

						// Add queued updates
						foreach (string pendingUpdateScript in pendingUpdateScripts)
						{
							builder.Append(pendingUpdateScript);
						}

						pendingUpdateScripts.Clear();
					}
				}
			}
			else
			{
				succeeded = ReadSnapshot(node => GetInitializationScriptCore(builder, node));
			}

			// If we are not static we should do re-trigger an invalidation (i.e. a new iteration) if we failed to do an exclusive read.
			if (!succeeded && !IsStatic)
			{
				ApplicationThread.InvokeAsynchronously(Invalidate);
				return string.Empty;
			}

			return builder.ToString();
		}

		public object GetService(Type serviceType)
		{
			// Here we plug-in the service providers passed in to us - for supplying non-core services.

			foreach (IServiceProvider serviceProvider in additionalServiceProviders)
			{
				object service = serviceProvider.GetService(serviceType);

				if (service != null)
				{
					return service;
				}
			}

			if (!IsStatic)
			{
				ApplicationThread.ValidateOnApplicationThread();
			}

			return ((IServiceProvider)model).GetService(serviceType);
		}

		public void InvokeModify(string method, string args)
		{
			if (!Model.IsAttached)
			{
				return;
			}

			InvokeModifyImpl(method, args);
		}

		public IReadResult InvokeReadOnBackgroundThread(string method, string args)
		{
			IReadResult result = null;

			string progressTitle = $"{GetType().Name} Read: {method}";
			var readContext = new ReadContext();
			SnapshotReadWithProgress(progressTitle, readContext, node =>
			{
				result = InvokeReadImpl(method, args, node, readContext);
			});
			// A null result, which includes the case where no snapshot exists, becomes not-found
			// for "sf-http-get" and a null JSON result for any other method.
			return result ?? (StringComparer.Ordinal.Equals("sf-http-get", method)
				? HttpContent.CreateNotFoundReadResult()
				: new NullJsonReadResult());
		}

		public void LockContainerBox()
		{
			if (liveContainerBox == null)
			{
				return;
			}

			// The box is locked before it is published, so background threads only ever see a
			// locked box.
			liveContainerBox.Lock();

			bool hadNewBox;

			lock (snapshotLock)
			{
				hadNewBox = immutableContainerBox != liveContainerBox;
				immutableContainerBox = liveContainerBox;
			}

			// Runs outside the lock, and only when a different box was published.
			if (hadNewBox)
			{
				OnContainerBoxLocked();
			}
		}

		public void Register()
		{
			if (registry == null)
			{
				this.registry = this.GetService<WebViewRegistry>();
			}

			if (registry == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to register view without a registry present.");
			}

			registry.Register(this);
		}

		/// <summary>
		/// Emulate a DI-container that delegates requesting service resolving to additional context dependent sources (controllers and controller/view factories)
		/// </summary>
		public void RegisterServiceProvider(IServiceProvider serviceProvider)
		{
			additionalServiceProviders.Add(serviceProvider);
		}

		public void ScheduleUpdate()
		{
			ScheduleUpdate(false);
		}

		public void ScheduleUpdate(bool isStreaming)
		{
			if (IsStatic)
			{
				return;
			}

			lock (scheduledUpdateLock)
			{
				if (!isStreaming)
				{
					scheduledUpdatesAreStreamingOnly = false;
				}

				scheduledUpdateCount++;
			}

			ApplicationThread.InvokeAsynchronously(UpdateOnLastScheduledUpdate);
		}

		/// <summary>
		/// Adds an event handler that will publish changes to the underlying Elteno Module (document node).
		/// </summary>
		/// <param name="eventHandler">The event handler.</param>
		/// <param name="triggers">The triggers.</param>
		protected void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			EventManager.AddThreadSafeEventHandler(Model, () =>
			{
				// With the toggle off, the snapshot is refreshed here before the handler runs.
				// With it on, CommandHistoryTransactionCompleted does the refresh.
				if (!ExchangeSnapshotOnTransactionCompleted)
				{
					ExchangeSnapshot();
				}

				eventHandler();
			}, triggers);
		}

		protected void AddEventHandler(ExternalStreamingEventHandler streamingEventHandler, params Trigger[] triggers)
		{
			EventManager.AddThreadSafeStreamingEventHandler(isStreaming =>
			{
				if (!ExchangeSnapshotOnTransactionCompleted)
				{
					ExchangeSnapshot();
				}

				streamingEventHandler(isStreaming);
			}, triggers);
		}

		protected IDisposable BeginUseDocumentView()
		{
			return DocumentView.BeginUse(documentView);
		}

		protected virtual HtmlRenderContext CreateContext()
		{
			return new HtmlRenderContext(ImageUrlGenerator, null, RenderPurpose.Display);
		}

		/// <summary>
		/// Fills in the supplied dictionary with CSS rules that should be set for a given model node. The method should read the
		/// snapshot node in light of all the requirements that are needed for ensuring that it is properly displayed.
		/// </summary>
		/// <param name="css">The css.</param>
		/// <param name="snapshotNode">The snapshot node.</param>
		protected virtual void CreateCssCore(IDictionary<string, string> css, TModel snapshotNode)
		{
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Implementors are required to call base though
			if (disposing)
			{
				if (!isStatic)
				{
					commandHistory.TransactionCompleted -= CommandHistoryTransactionCompleted;
				}

				using (DocumentView.BeginUse(documentView))
				{
					// Reads are cancelled before the snapshot is cleared, so no read keeps working
					// on content being released.
					CancelAllReadOperations();
					
					ExchangeSnapshot(null);

					if (EventManager != null)
					{
						EventManager.Dispose();

						EventManager = null;
					}

					if (registry != null)
					{
						registry.Unregister(this);

						registry = null;
					}
				}

				DisposeTracker.DisposeAndClear(ref disposeTracker);
			}
		}

		/// <summary>
		/// Called on the application thread when the last scheduled update is due.
		/// </summary>
		/// <param name="isStreaming">Whether all scheduled updates were streaming updates.</param>
		protected abstract void OnUpdateRequired(bool isStreaming);

		protected void ExchangeSnapshot()
		{
			if (IsStatic)
			{
				OnSnapshotExchanged();
				return; // Nothing more to do
			}

			ExchangeSnapshot(CreateSnapshot());
		}

		protected void ForwardInvalidated(object sender, EventArgs e)
		{
			if (Invalidated != null)
			{
				Invalidated(sender, e);
			}
		}

		protected void ForwardUpdated(object sender, EventArgs<string> e)
		{
			if (Updated != null)
			{
				Updated(sender, e);
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Keep instance to maintain compatibility with existing web views")]
		protected virtual string GetContentCore([NotNull] TModel snapshotNode)
		{
			return "<div id=\"{0}\" style=\"position: relative; display: block;\"></div>".FormatInvariant(Id);
		}

		protected virtual ImageData GetImageDataCore(TModel snapshotNode, string key)
		{
			return null;
		}

		protected virtual void GetInitializationScriptCore(StringBuilder scriptBuilder, TModel snapshotNode)
		{
			GetViewLayoutScript(scriptBuilder, snapshotNode);
		}

		protected bool HandleKeyDown(string method, string args)
		{
			// Applies to all visuals.
			if ("KeyDown".Equals(method, StringComparison.OrdinalIgnoreCase))
			{
				var bundle = JsonBundle.Deserialize(args);
				OnKeyDown(
					(KeyboardKeys)bundle.GetInt("keyCode"),
					bundle.GetBool("shiftKey"),
					bundle.GetBool("ctrlKey"));
				return true;
			}

			return false;
		}

		protected void Invalidate()
		{
			if (disposed)
			{
				return;
			}

			// A fresh snapshot is taken first, reads on older snapshots are cancelled next, and
			// listeners are notified last, so their follow-up reads see the new state.
			ExchangeSnapshot();
			CancelAllReadOperations();

			Invalidated?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void InvokeModifyImpl(string method, string args)
		{
			// no modifications supported
		}

		protected virtual IReadResult InvokeReadImpl(string method, string args, TModel snapshotNode,
			ReadContext readContext)
		{
			// default: not found / no results
			return null;
		}

		protected virtual void OnContainerBoxLocked()
		{
		}

		protected virtual void OnImageUrlGeneratorGeneratorSet()
		{
		}

		protected virtual void OnKeyDown(KeyboardKeys keyCode, bool shiftKey, bool ctrlKey)
		{
			// F1 opens help only when the registry holds a controller for this view's Id.
			if (keyCode == KeyboardKeys.F1 &&
			    Model.Context.GetService<WebViewRegistry>().TryGetController(Id, out var controller))
			{
				controller.ShowHelpTopic();
			}
		}

		protected virtual void OnResize()
		{
		}

		protected virtual void OnSnapshotExchanged()
		{
		}

		/// <summary>
		/// Reads a specified action on snapshot for this view. The read does not influence the ability to read the
		/// snapshot in the view. 
		/// </summary>
		/// <param name="action">The action.</param>
		protected bool ReadSnapshot(Action<TModel> action)
		{
			Snapshot<TModel> snapshot;

			if (!TryCloneSnapshot(out snapshot))
			{
				return false;
			}

			using (snapshot)
			{
				return snapshot.Read(action);
			}
		}

		protected void TriggerEvent(string eventName, IJsonable data = null)
		{
			Update($"Elteno.WebView.triggerEvent('{id}', '{eventName}', {(data != null ? data.ToJson() : null)});");
		}

		/// <summary>
		/// Sends event triggers to the client without invalidating the snapshot.
		/// This is useful if you want to trigger a client event that does not effect
		/// the model state.
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="data"></param>
		protected void TriggerEventWithoutExchangingSnapshot(string eventName, IJsonable data = null)
		{
			OnUpdated($"Elteno.WebView.triggerEvent('{id}', '{eventName}', {(data != null ? data.ToJson() : null)});");
		}

		/// <summary>
		/// Tries to clone snapshot.
		/// </summary>
		/// <param name="snapshot">The snapshot.</param>
		/// <returns></returns>
		protected bool TryCloneSnapshot(out Snapshot<TModel> snapshot)
		{
			// Each reader gets its own clone, which the caller disposes. Exchanging the field
			// later does not affect reads already in progress.
			snapshot = null;

			lock (snapshotLock)
			{
				if (modelSnapshot != null)
				{
					snapshot = modelSnapshot.Clone();
				}
			}

			return snapshot != null;
		}

		[StringFormatMethod("scriptCode")]
		protected void Update(string scriptCode, params object[] args)
		{
			if (disposed)
			{
				return;
			}

			// The snapshot is refreshed before the script is sent, so client reads triggered by it
			// see state that matches the script.
			ExchangeSnapshot();
			OnUpdated(scriptCode, args);
		}

		/// <summary>
		/// Sends updates to the client without invalidating the snapshot.
		/// This is useful if you want to update a control that doesn't really
		/// have any model state.
		/// </summary>
		/// <param name="scriptCode"></param>
		/// <param name="args"></param>
		[StringFormatMethod("scriptCode")]
		protected void UpdateWithoutExchangingSnapshot(string scriptCode, params object[] args)
		{
			OnUpdated(scriptCode, args);
		}

		protected void UseDocumentView(Action action)
		{
			using (BeginUseDocumentView())
			{
				action();
			}
		}

		protected virtual void ValidateContainerBox(Box box)
		{
			if (box == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to set a null container box.");
			}
		}

		private static Size GetNullSize()
		{
			return new Size(-1, -1);
		}

		private void CommandHistoryTransactionCompleted(object sender, TransactionCompletedEventArgs e)
		{
			if (ExchangeSnapshotOnTransactionCompleted)
			{
				ExchangeSnapshot(CreateSnapshot());
			}
		}

		private IEnumerable<KeyValuePair<string, string>> CreateCss(TModel snapshotNode)
		{
			var result = new Dictionary<string, string>();
			CreateCssCore(result, snapshotNode);

			return result;
		}

		private Snapshot<TModel> CreateSnapshot()
		{
			TModel localModel = Model;
			Snapshot<TModel> newSnapshot = null;

			// A detached model yields null, which clears the snapshot when exchanged.
			if (localModel.IsAttached)
			{
				DocumentView.Use(documentView, () =>
				{
					// Capture state that we can use in other threads
					newSnapshot = Snapshot<TModel>.Create(localModel);
				});
			}

			return newSnapshot;
		}

		private void ExchangeSnapshot(Snapshot<TModel> newSnapshot)
		{
			// The old snapshot is disposed when the using block ends, after the lock is released,
			// so disposal never runs under snapshotLock.
			using (var localDisposables = new Disposables())
			{
				lock (snapshotLock)
				{
					if (newSnapshot != null)
					{
						// Validate
						ConsistencyChecker.Validate(!ReferenceEquals(newSnapshot, modelSnapshot), "Not a new snapshot.");
					}

					// Make sure the old snapshot is always disposed
					localDisposables.Add(modelSnapshot);

					// After disposal the incoming snapshot is discarded and the field stays null.
					// TryCloneSnapshot then fails, so later reads return false or fall back to
					// defaults.
					if (disposed)
					{
						// New snapshot became rejected. Dispose it.
						// This is needed to make sure the content is cleared when the view is disposed, without invoking all content appropriately.
						localDisposables.Add(newSnapshot);

						newSnapshot = null;
					}

					// Exchange
					modelSnapshot = newSnapshot;

					// This runs while snapshotLock is held. Overrides that need the snapshot
					// should read it through the lock-free paths.
					OnSnapshotExchanged();
				}
			}
		}

		private void GetViewLayoutScript(StringBuilder scriptBuilder, TModel snapshotNode)
		{
			scriptBuilder.AppendFormat("$(\"[viewId='{0}']\").css(", Id);
			scriptBuilder.Append("{");

			bool first = true;

			foreach (var pair in CreateCss(snapshotNode))
			{
				if (first)
				{
					first = false;
				}
				else
				{
					scriptBuilder.Append(",");
				}

				// Values are JavaScript-escaped and keys are written as given. For a single entry,
				// the output is $("[viewId='<id>']").css({'width':'10px'}); and with no entries it
				// is css({}).
				scriptBuilder.AppendFormat("'{0}':'{1}'", pair.Key, HttpUtility.JavaScriptStringEncode(pair.Value));
			}

			scriptBuilder.Append("});");
		}

		[StringFormatMethod("format")]
		private void OnUpdated(string format, params object[] args)
		{
			// The script is formatted only when arguments are given, so literal braces in scripts
			// without arguments are left as they are.
			var script = args.Length > 0 ? format.FormatInvariant(args) : format;

			if (EnqueueUpdatesBeforeInitialization)
			{
				lock (pendingUpdateScripts)
				{
					// Before initialization, scripts are queued and later delivered by
					// GetInitializationScripts.
					if (!initialized)
					{
						pendingUpdateScripts.Add(script);
						return;
					}
				}
			}

			EventHandler<EventArgs<string>> updated = Updated;

			// Only forward if we truly have something to update with.
			if (updated != null && !string.IsNullOrEmpty(script))
			{
				updated(this, new EventArgs<string>(script));
			}
		}

		/// <summary>
		/// Takes one snapshot clone per invocation and runs the supplied reader on it. If the reader isn't valid in live thereafter
		/// the view is scheduled for a new attempt. 
		/// </summary>
		private void SnapshotReadWithProgress(string progressTitle, ReadContext context, Action<TModel> reader)
		{
			Snapshot<TModel> snapshot;

			if (!TryCloneSnapshot(out snapshot))
			{
				return;
			}

			using (snapshot)
			{
				// Create and register a progress for the duration.
				Progress outerProgress = ProgressService.CurrentProgress;
				var innerProgress = new MonitorableProgress(progressTitle, string.Empty);

				// The progress is registered so CancelAllReadOperations can reach it. It is always
				// removed in the finally block.
				lock (progressOfReads)
				{
					progressOfReads.Add(innerProgress);
				}

				bool isValidInLive = true;
				bool isStreaming = true;

				try
				{
					// Prepare progress environment.
					ProgressService.CurrentProgress = innerProgress;

					// The callback fires when the live document moves past this snapshot. A
					// non-streaming change marks the follow-up update as non-streaming, and it
					// cancels the read only when the context asks for that.
					snapshot.Read(reader, isStreaming_ =>
					{
						isValidInLive = false;

						if (!isStreaming_)
						{
							isStreaming = false;
							if (context.CancelOnNotValidInLive)
							{
								innerProgress.Cancel();
							}
						}
					});
				}
				catch (ProgressCanceledException)
				{
					isValidInLive = false;
					isStreaming = false;
				}
				finally
				{
					// Restore progress
					ProgressService.CurrentProgress = outerProgress;

					lock (progressOfReads)
					{
						progressOfReads.Remove(innerProgress);
					}
				}
				
				// A stale read schedules a new update, so the client asks again against a newer
				// snapshot.
				if (!isValidInLive)
				{
					ScheduleUpdate(isStreaming);
				}
			}
		}

		/// <summary>
		/// Coalesces scheduled updates. Each ScheduleUpdate call adds one to the count and posts
		/// one callback, and only the callback that brings the count back to zero calls
		/// OnUpdateRequired. For example, three calls give a count of 3, the first two callbacks
		/// return at 2 and 1, and the third runs the update once.
		/// </summary>
		private void UpdateOnLastScheduledUpdate()
		{
			if (disposed)
			{
				return;
			}

			bool isStreaming;

			lock (scheduledUpdateLock)
			{
				scheduledUpdateCount--;

				if (scheduledUpdateCount != 0)
				{
					return;
				}

				// The update counts as streaming only if every call in the batch was streaming.
				// The flag is reset to true so the next batch starts fresh.
				isStreaming = scheduledUpdatesAreStreamingOnly;
				scheduledUpdatesAreStreamingOnly = true;
			}

			// OnUpdateRequired runs under this view's DocumentView and only while the model is
			// attached, so a detached model drops the batch.
			using (DocumentView.BeginUse(documentView))
			{
				if (Model.IsAttached)
				{
					OnUpdateRequired(isStreaming);
				}
			}
		}

		/// <summary>
		/// Carries thread-safe settings for a single read on a snapshot.
		/// </summary>
		public class ReadContext
		{
			private readonly object lockObject = new object();
			private bool cancelOnNotValidInLive;

			/// <summary>
			/// Gets or sets a value indicating whether the read should be canceled when it is no longer valid in live.
			/// </summary>
			public bool CancelOnNotValidInLive
			{
				get
				{
					// The lock lets one thread set the flag while the read callback checks it on
					// another.
					lock (lockObject)
					{
						return cancelOnNotValidInLive;
					}
				}

				set
				{
					lock (lockObject)
					{
						cancelOnNotValidInLive = value;
					}
				}
			}
		}
	}
}
