namespace Elteno.Dxp.Application.WebView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Threading;

	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;

	/// <summary>
	/// The server-side state for a filter that is visible on the client.
	/// </summary>
	internal sealed class VisibleFilter : IDisposable
	{
		/// <summary>
		/// Update moves the state between these values while reading and writing it under the lock
		/// on this instance; Disposed is final and SetState throws on any attempt to leave it.
		/// </summary>
		private enum States
		{
			/// <summary>
			/// The constructor initializes a VisibleFilter but Initialize() has not been called.
			/// In such a state no rendering or pumping can be done.
			/// </summary>
			Uninitialized,

			/// <summary>
			/// The VisibleFilter is initialized but this is not acknowledged yet,
			/// therefore expecting no pumping to occur.
			/// </summary>
			InitializedWaitingForAck,

			/// <summary>
			/// The VisibleFilter is initialized but this is not acknowledged yet,
			/// this time pumping of a streaming event is possible.
			/// 
			/// When acknowledged a streaming update will be performed.
			/// </summary>
			InitializedWaitingForAckWithPendingStreamingUpdate,

			/// <summary>
			/// The VisibleFilter is initialized but this is not acknowledged yet,
			/// this time pumping of a non-streaming event is possible.
			/// 
			/// When acknowledged a non-streaming update will be performed
			/// which will overwrite any previous update pumped.
			/// </summary>
			InitializedWaitingForAckWithPendingUpdate,

			/// <summary>
			/// No updating taking place and no streaming event has been pumped.
			/// </summary>
			Idle,

			/// <summary>
			/// Currently updating.
			/// </summary>
			Running,

			/// <summary>
			/// Currently updating but streaming event has been pumped.
			/// Next time a new background update will be initiated resulting from the streaming event
			/// this time instead into the state RunningAndUpdated.
			/// </summary>
			RunningWithPendingStreamingUpdate,

			/// <summary>
			/// This visible Filter is expired. Do not use it.
			/// </summary>
			Expired,

			/// <summary>
			/// This visible Filter is disposed. Do not use it.
			/// </summary>
			Disposed
		}

		//// Store a snapshot of the Filter for all filters not being rendered within a dialog window.
		//// This is in order to avoid concurrency issues - the filters live "universally" but there might be several web views showing this filter at the same time.
		//// Doing it this way, every web view will have a snapshot to work on and the snapshot is not changed during updates.
		private readonly AsyncUpdater<FilterBase> updater = new AsyncUpdater<FilterBase>();

		private DisposeTracker disposeTracker;

		private readonly RenderResultBuffer<RenderResultBase<FilterBase>> snapshotBuffer;
		private readonly ApplicationThread applicationThread;
		private readonly bool autoSize;
		private readonly HtmlRenderContext context;
		private readonly string id;
		private readonly List<KeyValuePair<MonitorableProgress, FilterBase.ReadCancellationStrategy>> progressOfReads = new List<KeyValuePair<MonitorableProgress, FilterBase.ReadCancellationStrategy>>();
		private readonly DocumentNodeHandle<FilterBase> filterNodeHandle;
		private readonly Action<string> updateMethod;
		private int currentClientGeneration = 0;
		/// <summary>
		/// Token of the latest render result added to the snapshot buffer; -1 until the first one
		/// is added.
		/// </summary>
		private long currentToken = -1;
		private int latestClientGenerationUpdate = 0;
		private long lastUserActionLogToken = -1;
		private AsyncVisibilityAwareStreamingSubscriptionHandle<FilterBase> asyncVisibilityAwareStreamingSubscriptionHandle;
		private ExternalEventManager eventManager = new ExternalEventManager();
		private DateTime expires = DateTime.MaxValue;
		private States state = States.Uninitialized;
		/// <summary>
		/// Token of the newest requested update; OnNotValidInLive drops re-renders requested for
		/// tokens older than this.
		/// </summary>
		private long token;
		/// <summary>
		/// Shared by all instances so tokens are unique and increasing across every visible filter.
		/// </summary>
		private static long nextToken;

		/// <summary>
		/// Initializes a new instance of the <see cref="VisibleFilter"/> class.
		/// </summary>
		/// <param name="applicationThread">
		/// The application thread.
		/// </param>
		/// <param name="id">
		/// The filter id.
		/// </param>
		/// <param name="documentView">
		/// The document view of the snapshotFilter, if it belongs to renderable tab,
		/// otherwise null.
		/// </param>
		/// <param name="snapshotFilter">
		/// The "live" Filter object that this VisibleFilter will render.
		/// </param>
		/// <param name="updateMethod">
		/// The update Method.
		/// </param>
		/// <param name="context">
		/// The Render context.
		/// </param>
		/// <param name="autoSize">If true, the height of the web visualization is automatically
		/// adjusted to the client height of the Filter.</param>
		/// <param name="belongsToStaticWebView">If true, this Filter does not belong to a renderable tab but to a static VisualContentWebView.</param>
		public VisibleFilter(ApplicationThread applicationThread, DocumentView documentView, string id, FilterBase snapshotFilter, Action<string> updateMethod, HtmlRenderContext context, bool autoSize, bool belongsToStaticWebView)
			: this(applicationThread, id)
		{
			this.filterNodeHandle = new DocumentNodeHandle<FilterBase>(snapshotFilter);

			this.updateMethod = updateMethod;
			this.context = context;
			this.autoSize = autoSize;

			// Taken before initialization so an early OnNotValidInLive has a token to compare
			// against.
			this.token = GetNextToken();

			this.snapshotBuffer = new RenderResultBuffer<RenderResultBase<FilterBase>>(this.applicationThread);

			// Filters of a static web view get no streaming subscription.
			this.asyncVisibilityAwareStreamingSubscriptionHandle = belongsToStaticWebView
				? null
				: new AsyncVisibilityAwareStreamingSubscriptionHandle<FilterBase>(
					this.applicationThread,
					this.filterNodeHandle,
					documentView,
					liveNode => liveNode.SubscribeToStreamingData());

			var sizeRelayTrigger = Trigger.CreatePropertyTrigger(
				snapshotFilter,
				FilterBase.PropertyNames.ClientHeightRelay);

			// Client height relay changes trigger a full update too, so an auto-sized filter gets
			// its height script re-sent.
			this.eventManager.AddThreadSafeStreamingEventHandler(
				this.Update,
				Trigger.CreateCompositeTrigger(snapshotFilter.GetUpdateTrigger(), sizeRelayTrigger));

			this.eventManager.AddThreadSafeStreamingEventHandler(
				this.UpdateDimming,
				snapshotFilter.GetUpdateDimmingTrigger());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VisibleFilter"/> class.
		/// </summary>
		/// <param name="applicationThread">
		/// The application thread.
		/// </param>
		/// <param name="id">
		/// The filter id.
		/// </param>
		public VisibleFilter(ApplicationThread applicationThread, string id)
		{
			this.id = id;

			// No-op so ScheduleUpdate and UpdateDimming can call updateMethod without a null check
			// when this constructor is used alone.
			this.updateMethod = out_jsstring => { };
			this.context = null;
			this.applicationThread = applicationThread;

			this.disposeTracker = DisposeTrackerLog<VisibleFilter>.CreateDisposeTracker();
		}

		private int CurrentClientGeneration
		{
			get
			{
				lock (this)
				{
					return this.currentClientGeneration;
				}
			}
		}

		/// <summary>
		/// Gets the Filter that this class is visualizing.
		/// The users of this Filter VisibleFilter does not need to keep a hard reference
		/// to the attached Filter, since the VisibleFilter has creation and disposal control.
		/// </summary>
		/// <value>
		/// The attached Filter node.
		/// </value>
		private FilterBase AttachedFilterNode
		{
			get
			{
				lock (this)
				{
					return this.filterNodeHandle?.AttachedLiveNode;
				}
			}
		}

		/// <summary>
		/// Gets the Expires.
		/// </summary>
		public DateTime Expires
		{
			get { return this.expires; }
		}

		/// <summary>
		/// Gets a value indicating whether the Filter has been attached.
		/// </summary>
		public bool FilterAttached
		{
			get { return this.AttachedFilterNode != null; }
		}

		/// <summary>
		/// Gets the Id.
		/// </summary>
		public string Id
		{
			get { return this.id; }
		}

		/// <summary>
		/// Gets the state.
		/// </summary>
		private States State
		{
			get { lock (this) { return this.state; } }
		}

		private static long GetNextToken()
		{
			return Interlocked.Increment(ref nextToken);
		}

		#region Public

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			// State goes to Disposed first so Update, InitializeFilter and Mark stop at once while
			// read operations are being cancelled.
			this.SetState(States.Disposed);
			this.CancelReadOperations();

			if (this.eventManager != null)
			{
				this.eventManager.Dispose();
				this.eventManager = null;
			}

			if (this.asyncVisibilityAwareStreamingSubscriptionHandle != null)
			{
				this.asyncVisibilityAwareStreamingSubscriptionHandle.Dispose();
				this.asyncVisibilityAwareStreamingSubscriptionHandle = null;
			}

			this.snapshotBuffer?.Dispose();

			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
		}

		private void SetState(States newState)
		{
			// We are not allowed to undo a disposal. Once disposed always disposed.
			lock (this)
			{
				// Once disposed always disposed; setting Disposed again is allowed so Dispose may
				// run twice.
				if (this.state == States.Disposed && newState != States.Disposed)
				{
					throw new InvalidOperationException("Attempting to change state of disposed visible filter.");
				}
				this.state = newState;
			}
		}

		/// <summary>
		/// Initializes the Filter.
		/// </summary>
		/// <param name="snapshotNode">
		/// The snapshot node passed being initialized. The passed node needs to be a snapshot and must not be attached.
		/// Will be disposed in this call.
		/// </param>
		/// <param name="sb">The StringBuilder that is updated to contain the server-to-client message to initialize this Filter..</param>
		/// <param name="purpose">The rendering purpose.</param>
		/// <returns>If false, then the VisibleFilter has been disposed.</returns>
		public bool InitializeFilter(FilterBase snapshotNode, StringBuilder sb, RenderPurpose purpose)
		{
			// The snapshot is disposed when this call ends; the buffer entry added below is made
			// from it before then.
			using (var filterSnapshot = Snapshot<FilterBase>.CreateFromSnapshotNode(snapshotNode))
			{
				long newToken;
				
				lock (this)
				{
					//// We do not want further updates when we are supposed to be thrown away.
					if (this.State == States.Disposed)
					{
						return false;
					}

					// A fresh initialize starts the client generation count again, so modify calls
					// from the new client are not taken as already seen.
					this.currentClientGeneration = 0;
					this.latestClientGenerationUpdate = 0;

					// The same new token goes to the buffer entry, the acknowledge script and the
					// initialize markup, so the client's ack can be matched in ReadFromFilter.
					newToken = this.token = GetNextToken();
					this.expires = DateTime.MaxValue;
					this.SetState(States.InitializedWaitingForAck);

					using (var backlogItem = DisposeHandle<RenderResultBase<FilterBase>>.Create(new RenderResultBase<FilterBase>(filterSnapshot, newToken)))
					{
						this.snapshotBuffer.Add(backlogItem);
						this.currentToken = newToken;
					}
				}

				sb.AppendFormat("Elteno.Filters.AcknowledgeInitialize('{0}','{1}');", this.Id, newToken);

				var isStreaming = true;
				var valid = true;
				
				// If the snapshot is not valid in the live node, only flags are set here; the
				// re-render is queued on the application thread after the read.
				filterSnapshot.Read(
					filterBase => filterBase.Initialize(sb, this.Id, purpose, newToken),
					
					// Note: we cannot do anything of this in the callback since sb is a StringBuilder which will not survive calls to another thread. Consider ApplicationInvocation instead.
					streaming =>
					{
						valid = false;
						isStreaming = streaming;
					});

				if (!valid)
				{
					this.applicationThread.InvokeAsynchronously(
						new ApplicationInvocation(() => this.OnNotValidInLive(newToken)(isStreaming)));
				}

				return true;
			}
		}

		/// <summary>
		/// Reads data from the Filter and returns the read data.
		/// </summary>
		/// <param name="args">Receiving arguments.</param>
		/// <param name="viewContext">The context in which the Filter is viewed. Can be null.</param>
		/// <returns>Read data.</returns>
		public JsonBundle ReadFromFilter(string args, FilterViewContext viewContext)
		{
			JsonBundle bundle;
			long readToken;
			// When args have no token, the latest buffered result is read.
			if (!JsonBundle.TryDeserialize(args, out bundle) || !bundle.TryGet("token", out readToken))
			{
				lock (this)
				{
					readToken = this.currentToken;
				}
			}

			var isStreaming = true;
			var valid = true;
			var fail = false;
			string type;
			if (bundle != null && bundle.TryGet("method", out type))
			{
				if ("initialized".Equals(type, StringComparison.OrdinalIgnoreCase))
				{
					// An initialized ack only moves the state to Idle when its token matches the
					// latest buffered result; a pending update pumped while waiting is then run
					// through OnNotValidInLive.
					lock (this)
					{
						//// only when we are currently waiting for an acknoledgement for an initialize
						//// and the first or last recieved rendering has same token as the initialize and we are not disposed of
						switch (this.State)
						{
							case States.InitializedWaitingForAck:
							case States.InitializedWaitingForAckWithPendingUpdate:
							case States.InitializedWaitingForAckWithPendingStreamingUpdate:
								if (readToken == this.currentToken)
								{
									if (this.State != States.InitializedWaitingForAck)
									{
										isStreaming = this.State == States.InitializedWaitingForAckWithPendingStreamingUpdate;
										valid = false;
									}

									this.SetState(States.Idle);
								}
								break;
						}
					}

					// Ack and freeze messages are control messages and never return read data.
					fail = true;
				}

				if ("freeze".Equals(type, StringComparison.OrdinalIgnoreCase))
				{
					var token = bundle.GetLong("token");
					// Freezing keeps the buffered entry with this token from being evicted so
					// later reads can still find it.
					this.snapshotBuffer.FreezeItem(i => i.Token == token);
					//// The current token may or or may not have been frozen or even retrieved (thus disposed) in the meanwile, not a problem.

					fail = true;
				}
			}

			JsonBundle result = null;

			if (!fail)
			{
				using (var reading = this.snapshotBuffer.TryGetResult(r => r.Token == readToken))
				{
					if (reading != null)
					{
						DisposeHandle<RenderResultBase<FilterBase>> otherReading = null;
						if (bundle != null)
						{
							long oldToken;
							if (bundle.TryGet("oldToken", out oldToken))
							{
								// A negative old token asks for a comparison against the current
								// node itself, wrapped with token 0 instead of a buffered result.
								if (oldToken < 0)
								{
									lock (this)
									{
										using (var nodeSnapshot = Snapshot<FilterBase>.CreateFromSnapshotNode(this.filterNodeHandle.Node))
										{
											otherReading = DisposeHandle<RenderResultBase<FilterBase>>.Create(
												new RenderResultBase<FilterBase>(nodeSnapshot, 0));
										}
									}
								}
								else
								{
									otherReading = this.snapshotBuffer.TryGetResult(r => r.Token == oldToken);
								}
							}
						}
						using (otherReading)
						{
							try
							{
								reading.Value.Snapshot.Read(
									snapshotNode =>
									result = this.ReadWithProgress(snapshotNode, args, viewContext, otherReading != null ? otherReading.Value.Snapshot : null, streaming => { valid = false; isStreaming &= streaming; }),
									streaming => { valid = false; isStreaming &= streaming; });
							}
							catch (ProgressCanceledException)
							{
								valid = false;
								isStreaming = false;
							}
						}
					}
					else
					{
						// There is no rendering for the requested token (yet), so request a new update.
						this.applicationThread.InvokeAsynchronously(new ApplicationInvocation(() => this.Update()));
					}
				}
			}

			if (!valid)
			{
				this.applicationThread.InvokeAsynchronously(
					new ApplicationInvocation(() => this.OnNotValidInLive(readToken)(isStreaming)));
			}

			if (result != null)
			{
				// The token is echoed so the client can tell which rendering the data belongs to.
				result["Token"] = readToken;
			}

			return result;
		}

		private Action<bool> OnNotValidInLive(long readToken)
		{
			return
				isStreaming =>
				{
					long tokenToUse;

					lock (this)
					{
						tokenToUse = this.token;
					}

					// If we are using an outdated token for this, then do not bother.
					if (readToken >= tokenToUse)
					{
						this.Update(isStreaming);
					}
				};
		}

		private JsonBundle ReadWithProgress(FilterBase filterSnapshot, string args, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			// Only reads with a monitorable progress are tracked and can be cancelled by
			// CancelReadOperations.
			var monitorableProgress = ProgressService.CurrentProgress as MonitorableProgress;
			var readCancellationStrategy = filterSnapshot.GetReadCancellationStrategy(args);
			var tokenProgressPair = new KeyValuePair<MonitorableProgress, FilterBase.ReadCancellationStrategy>(
																	monitorableProgress,
																	readCancellationStrategy);

			if (monitorableProgress != null)
			{
				lock (this.progressOfReads)
				{
					this.progressOfReads.Add(tokenProgressPair);
				}
			}

			try
			{
				return filterSnapshot.Read(
							args,
							viewContext,
							otherSnapshot,
							invalidCallback);
			}
			finally
			{
				if (monitorableProgress != null)
				{
					lock (this.progressOfReads)
					{
						this.progressOfReads.Remove(tokenProgressPair);
					}
				}
			}
		}

		/// <summary>
		/// A client has modified this Filter and this VisibleFilter will update the attached Filter.
		/// </summary>
		/// <param name="argBundle">Arguments to be passed to ModifyFilter.</param>
		/// <param name="viewContext">The context in which the Filter is viewed. Can be null.</param>
		/// <param name="origin">The origin of the change.</param>
		public void ModifyFilter(JsonBundle argBundle, FilterViewContext viewContext, string origin)
		{
			var args = argBundle.GetString("args");
			var clientGeneration = argBundle.GetInt("clientGeneration");

			var log = false;

			lock (this)
			{
				// Max keeps the generation from going back when modify calls arrive out of order.
				this.currentClientGeneration = Math.Max(this.currentClientGeneration, clientGeneration);
			}

			JsonBundle bundle;

			long token;

			if (JsonBundle.TryDeserialize(args, out bundle) && bundle.TryGet("token", out token))
			{
				using (var nodeReading = this.snapshotBuffer.TryGetResult(r => r.Token == token))
				{
					// We have a backlog and might access the snapshot node (without locking anything).
					if (nodeReading != null)
					{
						this.AttachedFilterNode?.Modify(args, viewContext, nodeReading.Value.Snapshot);

						lock (this)
						{
							// An update is only scheduled if the last one scheduled did not
							// already include this client generation.
							if (this.latestClientGenerationUpdate < clientGeneration)
							{
								this.applicationThread.InvokeAsynchronously(() => this.Update());
							}
						}
					}
					else
					{
						// We don't have a backlog to work on.
						this.applicationThread.InvokeAsynchronously(() => this.Update());
					}

					//// Only take into account new modifications so that drag perfomed too fast will still only register as one modification operation in the logging.
					if (token > this.lastUserActionLogToken)
					{
						log = true;
						this.lastUserActionLogToken = token;
					}
				}
			}
			else
			{
				// No databinding here, still logging user action.
				this.AttachedFilterNode?.Modify(args, viewContext);
				log = true;
			}

			if (log)
			{
				AnalysisApplication.LogAction(AnalysisAction.ModifyFilter, true, this.AttachedFilterNode?.NameForLogging, this.AttachedFilterNode?.TypeId.Name, origin);
			}
		}

		//// The isStreaming parameter indicates that the request to render is due to a streaming event.
		//// In such a case, the Filter markup is passed to the web view, if we are already busy updating.
		//// This is to avoid flickering when live data is updated from a background thread, before the
		//// current update is ready.
		//// If the method is not triggered by a streaming event, the markup is always sent to the web view.

		// The Update method is thread safe, it can be called from the outside at the app-thread.
		/// <summary>
		/// Performs an update.
		/// </summary>
		/// <param name="isStreaming">Indicates if this is a streaming update.</param>
		public void Update(bool isStreaming = false)
		{
			long updateToken;

			lock (this)
			{
				switch (this.State)
				{
					// While waiting for the ack the update is only recorded in the state; it runs
					// when the ack arrives.
					case States.InitializedWaitingForAck:
						this.SetState(isStreaming ? States.InitializedWaitingForAckWithPendingStreamingUpdate : States.InitializedWaitingForAckWithPendingUpdate);
						return;
					case States.InitializedWaitingForAckWithPendingStreamingUpdate:
						// A pending non-streaming update wins over a streaming one, because it
						// re-renders everything anyway.
						if (isStreaming)
						{
							return;
						}
						this.SetState(States.InitializedWaitingForAckWithPendingUpdate);
						return;
					case States.Running:
						if (isStreaming)
						{
							// A new token is taken now so OnNotValidInLive for the running
							// update's token is ignored, and the follow-up update uses this token.
							this.token = GetNextToken();
							this.SetState(States.RunningWithPendingStreamingUpdate);
							return;
						}
						break;
					case States.RunningWithPendingStreamingUpdate:
						if (isStreaming)
						{
							return;
						}
						break;
					case States.Uninitialized:
					// Uninitialized, Expired and Disposed never update; a pending non-streaming
					// update already covers this request.
					case States.InitializedWaitingForAckWithPendingUpdate:
					case States.Expired:
					case States.Disposed:
						return;
				}

				updateToken = this.token = GetNextToken();
			}
			
			// No need to cancel if we are streaming, since the new update is from the same node.
			// This is done since it is really hard to send a reasonable cancellation argument to
			// the Filter read method and to make use of the cancellation.
			if (!isStreaming)
			{
				this.CancelReadOperations();
			}
				
			this.ScheduleUpdate(updateToken, isStreaming);
		}

		private string CreateHeightResizeScript(FilterBase filter)
		{
			var sb = new StringBuilder();
			var height = filter.ClientHeight;

			// A height of zero or less sends no resize script at all.
			if (height <= 0)
			{
				return string.Empty;
			}

			sb.AppendFormat("$('#{0}').css(", this.id);

			sb.Append("{");
			sb.AppendFormat("'height':'{0}px',", height);
			sb.AppendFormat("'min-height':'{0}px',", height);
			sb.Append("}).trigger(\"sf-refresh-scrollbar\");");
			return sb.ToString();
		}

		private void ScheduleUpdate(long theToken, bool isStreaming)
		{
			var filterNode = this.AttachedFilterNode; if (filterNode == null || this.context == null)
			{
				return;
			}

			// Read before the lock and recorded as latestClientGenerationUpdate, so ModifyFilter
			// can tell whether later client changes are included.
			var clientGeneration = this.CurrentClientGeneration;

			// Schedule an update and set the state to running. The update will always trigger the Filter to re-render and send new
			// content (same rules apply as for non-thread based updates).
			lock (this)
			{
				if (this.state == States.Expired || this.state == States.Disposed)
				{
					return;
				}

				this.latestClientGenerationUpdate = clientGeneration;
				this.SetState(States.Running);
			}

			this.updater.Update(
				this.applicationThread,
				filterNode,
				filterSnapshot =>
				{
					var html = new StringBuilder();

					filterSnapshot.Update(html, this.id, this.context.ImageUrlGenerator, clientGeneration, theToken, isStreaming);
					if (this.autoSize)
					{
						html.AppendLine(this.CreateHeightResizeScript(filterSnapshot));
					}

					return html.ToString();
				},

				// Updated delegate sent to the Updater.
				// Note that this delegate must not block!
				(snapshot, script) =>
				{
					long nextUpdateToken;
					States currentState;
					lock (this)
					{
						nextUpdateToken = this.token;
						currentState = this.State;
						if (currentState == States.Running)
						{
							this.SetState(States.Idle);
						}
					}

					// The state may have changed while updating. Act accordingly.
					switch (currentState)
					{
						// A streaming event came in while rendering: schedule the follow-up, then
						// still send this script and buffer its result.
						case States.RunningWithPendingStreamingUpdate:
							// If we need to perform another update because we got the streaming event
							// while running, then perform the update.
							this.ScheduleUpdate(nextUpdateToken, true /* isStreaming */);
							break;

						case States.Running:
							break;

						// Any other state means the filter was expired, disposed or re-initialized
						// while rendering; the result is dropped.
						default:
							return;
					}

					this.updateMethod(script);

					// Use DisposeHandle in case an exception occurs in between.
					using (var backlogItem = DisposeHandle<RenderResultBase<FilterBase>>.Create(new RenderResultBase<FilterBase>(snapshot, theToken)))
					{
						// Keep the last one (+ maximum a few more), to prevent internal states to be thrown away before being used.
						this.snapshotBuffer.Add(backlogItem);
						this.currentToken = theToken;
					}
				},
				this.OnNotValidInLive(theToken));
		}

		private void CancelReadOperations(params FilterBase.ReadCancellationStrategy[] cancellationStrategies)
		{
			lock (this.progressOfReads)
			{
				foreach (var item in this.progressOfReads)
				{
					// No strategies given means every tracked read is cancelled.
					if (cancellationStrategies.Length == 0 || cancellationStrategies.Contains(item.Value))
					{
						item.Key.Cancel();
					}
				}
			}
		}

		/// <summary>
		/// Perform a dimming update.
		/// </summary>
		/// <param name="isStreaming">True if the dimming is a streaming dimming; otherwise false.</param>
		private void UpdateDimming(bool isStreaming = false)
		{
			// Only reads that asked for it are cancelled when dimming changes.
			this.CancelReadOperations(FilterBase.ReadCancellationStrategy.CancelOnDimmingChange);
			var filterNode = this.AttachedFilterNode;
			if (filterNode == null || this.context == null)
			{
				return;
			}

			var sb = new StringBuilder();
			filterNode.UpdateDimming(sb, this.id);
			this.updateMethod(sb.ToString());
		}

		/// <summary>
		/// Marks the filter expired at the given time and cancels reads; an expired or disposed
		/// filter keeps its earlier expiry.
		/// </summary>
		public void Mark(DateTime expirationTime)
		{
			lock (this)
			{
				switch (this.State)
				{
					case States.Expired:
					case States.Disposed:
						return;
				}

				this.expires = expirationTime;
				this.SetState(States.Expired);
			}

			this.CancelReadOperations();
		}

		/// <summary>
		/// Gets a value indicating whether this instance has expired.
		/// </summary>
		/// <param name="markedButNotExpired">A boolean indicating if a peek at a visible Filter that are in the Expired state but has not yet been deleted.</param>
		/// <returns>bool</returns>
		public bool Expired(ref bool markedButNotExpired)
		{
			// Expiry is checked against UtcNow, so expiration times passed to Mark need to be in
			// UTC.
			var expired = DateTime.UtcNow > this.expires;
			// Sets the flag only for filters marked expired whose expiry time is not reached yet;
			// it is never cleared here.
			markedButNotExpired |= this.State == States.Expired && !expired;
			return expired;
		}

		/// <summary>
		/// Brings back an expired filter as Uninitialized, so InitializeFilter must run before it
		/// renders again; a disposed filter throws.
		/// </summary>
		public void UnMark()
		{
			switch (this.State)
			{
				case States.Expired:
					this.expires = DateTime.MaxValue;
					this.SetState(States.Uninitialized);
					break;
				case States.Disposed:
					throw new InvalidOperationException("This is an disposed visible Filter. It can't be used again.");
			}
		}

		#endregion
	}
}
