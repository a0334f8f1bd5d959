/*
 * Manages the value of one runtime property of a document node across command-history generations
 * and decides when that value must be recomputed. GetValue calls LookupOrEvaluateValue, which asks
 * the subclass to find or insert a value entry for the calling thread's generation. It then either
 * waits for another thread's computation or runs ComputeValue itself and publishes the result.
 * Invalidation enters through OnInvalidationTriggerFired or OnAncestorDetachedOrInvalidated: the
 * subclass closes validity spans, the owner states it returns are closed one by one, and the owner
 * multiplexor fires triggers and events. A "read in live" flag, stored by the subclass, decides
 * whether event-handler declarers are unfolded against the live value or torn down again.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Abstract so that subclasses own the storage: per-generation values, the read-in-live flag
	/// and the three unfold managers are reached only through the abstract members at the end of
	/// the class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class RuntimePropertyMultiplexor<T> : ValueManager<T>, IRuntimePropertyMultiplexor, IThreadSafeInvalidationTarget
	{
		private readonly PropertyName propertyName;

		/// <summary>
		/// Owner multiplexor of the node that carries this property; invalidation triggers are
		/// fired through it and events are enqueued on its live document node.
		/// </summary>
		private readonly DocumentNodeSnapshotMultiplexor ownerMux;

		/// <summary>
		/// Stored once at construction and only exposed through FirstGeneration; nothing in this
		/// class changes it.
		/// </summary>
		private readonly int firstGeneration;

		private readonly int firstGenerationIgnoringStreaming;

		/// <summary>
		/// Declarer used for the live value's dependencies, exposed for callers. SetUpTrigger takes
		/// its declarer as a parameter instead of reading this field.
		/// </summary>
		private readonly StatelessDependencyDeclarer liveDependencyDeclarer;

		/// <summary>
		/// Creates a new multiplexor.
		/// </summary>
		protected RuntimePropertyMultiplexor(DocumentNodeSnapshotMultiplexor ownerMux, PropertyName propertyName, StatelessDependencyDeclarer liveDependencyDeclarer, int firstGeneration, int firstGenerationIgnoringStreaming)
		{
			this.ownerMux = ownerMux;
			this.propertyName = propertyName;
			this.firstGeneration = firstGeneration;
			this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
			this.liveDependencyDeclarer = liveDependencyDeclarer;
		}

		public StatelessDependencyDeclarer LiveDependencyDeclarer
		{
			get { return this.liveDependencyDeclarer; }
		}

		/// <summary>
		/// Looks this multiplexor up in the context's hole mapping. On a miss it returns false and
		/// sets the out value to 0, so callers must check the result before using the generation.
		/// </summary>
		public bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGeneration)
		{
			IRuntimePropertyTransientTransactionHole findResult;
			if (threadSafeTransientTransactionContext.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(this, out findResult))
			{
				holeFirstGeneration = findResult.FirstGeneration;
				return true;
			}
			else
			{
				holeFirstGeneration = 0;
				return false;
			}
		}

		public DocumentNodeSnapshotMultiplexor OwnerMux
		{
			get { return ownerMux; }
		}

		// Is the same as this, but avoids a conversion to an interface type
		public RuntimePropertyMultiplexor<T> Mux
		{
			get { return this; }
		}

		public PropertyName PropertyName
		{
			get { return propertyName; }
		}

		public int FirstGeneration
		{
			get { return firstGeneration; }
		}

		public int FirstGenerationIgnoringStreaming
		{
			get { return firstGenerationIgnoringStreaming; }
		}


		public void SetUpTrigger(IRuntimePropertyMultiplexorLockObject<T> lockObject, DocumentNode ownerNode, NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, StatelessDependencyDeclarer dependencyDeclarer)
		{
			Trigger triggerToInsert;
			try
			{
				// The declarer builds the trigger from the owner node. A null result is an error,
				// because the trigger is needed to register this multiplexor as a dependent.
				triggerToInsert = dependencyDeclarer(ownerNode);
				if (triggerToInsert == null)
					throw ExceptionHelper.InvalidOperation("Dependency declarer for runtime property '{0}' on node of type '{1}' returned null.",
						PropertyName, OwnerMux.GetNode().GetType().FullName);

				// Registers this multiplexor with the trigger, so that a change the trigger
				// watches reaches OnInvalidationTriggerFired.
				triggerToInsert.AddRuntimePropertyValueDependencies(this);
				// if an exception occurs here it is because the trigger is created on an invalid owner
				// in this case we have to remove the inserted property value again.
			}
			catch (Exception)
			{
				// On any failure while building or registering the trigger, the value entry
				// inserted for this computation is withdrawn and the lock object is told, before
				// the exception is rethrown unchanged.
				if (insertedRuntimePropertyValue != null)
					insertedRuntimePropertyValue.RemoveDueToException();
				// insertedRuntimePropertyValue can be null in streaming

				lockObject.OnSetupTriggerFailed();
				throw;
			}

			// If the lock object refuses the trigger, the dependencies added above are removed
			// again, so the trigger no longer points at this multiplexor.
			if (!lockObject.TryInsertTrigger(triggerToInsert))
				triggerToInsert.RemoveRuntimePropertyValueDependencies(this);
		}

		public void TearDownTriggers(Trigger triggerToTearDown, int documentViewId)
		{
			// triggerToTearDown may be null. This occurs iff the runtime property was Evaluated during a configuring command
			if (triggerToTearDown == null)
				return;

			DocumentView documentView = null;
			// -1 means no document view: documentView stays null, and BeginUse is called with
			// null.
			if (documentViewId != -1)
				documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);

			// The dependencies are removed while the view found above is in use, matching the view
			// context in which the trigger may have been set up.
			using (DocumentView.BeginUse(documentView))
				triggerToTearDown.RemoveRuntimePropertyValueDependencies(this);
		}

		public sealed override T GetValue(StatelessPropertyComputer<T> propertyComputer, StatelessDependencyDeclarer dependencyDeclarer, DocumentNode ownerNode)
		{
			// Gets a computed value, either by waiting for another thread or by computing it here.
			// It then limits the generations the surrounding evaluation may use to this value's
			// validity.
			ComputedValue<T> computedValue = LookupOrEvaluateValue(propertyComputer, ownerNode, dependencyDeclarer);
			computedValue.LimitGenerationsUsedByRuntimeProperty();
			T result = computedValue.Value;

			if (ThreadTransactionInfo.CurrentInfo.OperatesOnLive)
			{
				// Only the first live read after the flag was cleared gets here. The transient
				// transaction context, if any, records the previous state (false) so that
				// RestoreState can bring it back.
				if (!HasValueBeenReadInLive)
				{
					// This can happen iff the value has been read in a configuring command
					TransientTransactionContext ttc = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
					if (ttc != null)
						ttc.AddRuntimePropertyMultiplexorState(this, false);

					HasValueBeenReadInLive = true;

					// Event-handler declarers registered before the value was read in live are
					// unfolded now, against the value just read.
					UnfoldApplicationThreadDeclarers(result);
				}
			}

			return result;
		}

		private void UnfoldApplicationThreadDeclarers(T value)
		{
			// Declarers only apply to values that are document nodes; any other value type leaves
			// both unfold managers untouched.
			if (value is IDocumentNode)
			{
				UnfoldManager<ExternalEventHandlerConnection,T> externalUnfoldManger = this.ExternalUnfoldManager;
				if (externalUnfoldManger != null)
				{
					DeclarersToUnfold<ExternalEventHandlerConnection,T> declarersToUnfold = externalUnfoldManger.GetDeclarersToUnfold();
					if (declarersToUnfold != null)
					{
						// Each pending external declarer gets a trigger for the value, and the
						// delegate attaches its connection to it. The inserted unfold result is
						// expected to be empty afterwards.
						declarersToUnfold.Unfold(
							delegate(Trigger trigger, ExternalEventHandlerConnection target) { trigger.AddExternal(target); } ,
							value).Insert().ValidateIsEmpty();
					}
				}
				UnfoldManager<InternalEventHandlerConnection,T> internalUnfoldManger = this.InternalUnfoldManager;
				if (internalUnfoldManger != null)
				{
					DeclarersToUnfold<InternalEventHandlerConnection,T> declarersToUnfold = internalUnfoldManger.GetDeclarersToUnfold();
					if (declarersToUnfold != null)
					{
						// Same as the external pass, but it attaches internal event handler
						// connections.
						declarersToUnfold.Unfold(
							delegate(Trigger trigger, InternalEventHandlerConnection target) { trigger.AddInternal(target); } ,
							value).Insert().ValidateIsEmpty();
					}
				}
			}
		}

		/// <summary>
		/// Undoes UnfoldApplicationThreadDeclarers: the triggers stored in both managers are
		/// fetched and cleared, and each connection is detached. The declarers themselves stay
		/// registered so that a later live read can unfold them again.
		/// </summary>
		private void FetchClearAndTearDownApplicationThreadTriggers()
		{
			UnfoldManager<ExternalEventHandlerConnection,T> externalUnfoldManger = this.ExternalUnfoldManager;
			if (externalUnfoldManger != null)
			{
				TriggersToTearDown<ExternalEventHandlerConnection> triggersToTearDown = externalUnfoldManger.FetchAndClearTriggers();
				if (triggersToTearDown != null)
					triggersToTearDown.TearDown(
						delegate(Trigger trigger, ExternalEventHandlerConnection target) { trigger.RemoveExternal(target); });
			}
			UnfoldManager<InternalEventHandlerConnection,T> internalUnfoldManger = this.InternalUnfoldManager;
			if (internalUnfoldManger != null)
			{
				TriggersToTearDown<InternalEventHandlerConnection> triggersToTearDown = internalUnfoldManger.FetchAndClearTriggers();
				if (triggersToTearDown != null)
					triggersToTearDown.TearDown(
						delegate(Trigger trigger, InternalEventHandlerConnection target) { trigger.RemoveInternal(target); });
			}
		}

		/// <summary>
		/// Sets the read-in-live flag back to a value recorded in a transient transaction context.
		/// True unfolds the declarers against the current live value; false tears down their
		/// triggers.
		/// </summary>
		public void RestoreState(bool readInLive)
		{
			HasValueBeenReadInLive = readInLive;
			if (readInLive)
			{
				T liveValue = GetLiveValue();
				UnfoldApplicationThreadDeclarers(liveValue);
			}
			else
				FetchClearAndTearDownApplicationThreadTriggers();
		}

		private void CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, int currentGeneration, bool isStreaming, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents)
		{

			// The subclass closes its own spans and returns the states of external owners that
			// share this value; those are closed next. The flags it sets are then OR-ed with
			// theirs.
			IRuntimePropertyValueState<T>[] correspondingExternalOwners = CloseValiditySpanDueToDetachOrUserModificationInLiveCore(
				invalidationLevel, changedProperty, currentGeneration, isStreaming, out invalidated, out invalidatedIfStreamingIsIgnored, out shallRaiseEvents);
			CloseRuntimePropertyValuesDueToModificationInLive(correspondingExternalOwners, invalidationLevel, currentGeneration, isStreaming, ref invalidated, ref invalidatedIfStreamingIsIgnored, ref shallRaiseEvents);


		}

		/// <summary>
		/// Closes validity spans in runtime property values due to user modification in live.
		/// Must be called without locks due to re-entrancy issues passed in from e.g CloseValiditySpanDueToDetachOrUserModificationInLive()
		/// </summary>
		/// <param name="runtimePropertyValueStates">The runtime property value states</param>
		/// <param name="invalidationLevel">The invalidation level</param>
		/// <param name="currentGeneration">The current generation</param>
		/// <param name="isStreaming">True if streaming, false otherwise</param>
		/// <param name="invalidated">True if invalidated</param>
		/// <param name="invalidatedIfStreamingIsIgnored">True if invalidated if streaming is ignored</param>
		/// <param name="shallRaiseEvents">True if events should be raised</param>
		/// <exception cref="InvalidOperationException">If the runtime property value state is null</exception>
		public void CloseRuntimePropertyValuesDueToModificationInLive(IRuntimePropertyValueState<T>[] runtimePropertyValueStates, InvalidationLevel invalidationLevel, int currentGeneration, bool isStreaming, ref bool invalidated, ref bool invalidatedIfStreamingIsIgnored, ref bool shallRaiseEvents)
		{
			// A null array means there are no external owners. A null element is treated as an
			// error.
			if (runtimePropertyValueStates != null)
			{
				for (int i = 0; i < runtimePropertyValueStates.Length; i++)
				{
					IRuntimePropertyValueState<T> runtimePropertyValueState = runtimePropertyValueStates[i];
					if (runtimePropertyValueState == null)
						throw new InvalidOperationException("The runtime property value state is null.");


					bool internalShallRaiseEvents, internalInvalidatedIfStreamingIsIgnored;
					bool localInvalidated = RuntimePropertyValue<T>.CloseValiditySpanDueToModificationInLive(runtimePropertyValueState, invalidationLevel, this, currentGeneration, isStreaming, out internalShallRaiseEvents, out internalInvalidatedIfStreamingIsIgnored);

					// The flags only ever go from false to true, so one invalidated state is
					// enough to make the caller fire triggers. For example, results false, true,
					// false leave invalidated true.
					invalidated = invalidated || localInvalidated;
					invalidatedIfStreamingIsIgnored = invalidatedIfStreamingIsIgnored || internalInvalidatedIfStreamingIsIgnored;
					shallRaiseEvents = shallRaiseEvents || internalShallRaiseEvents;
				}
			}
		}


		public void OnInvalidationTriggerFired(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty)
		{
			DocumentViewManager documentViewManager = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager;
			// Both configuring-modification reasons report a view-keyed change as an issue, but
			// only the detach reason goes on to invalidate; the runtime-attach reason returns
			// below.
			if (invalidationReason == InvalidationReason.ModificationOfConfiguringForDetach || invalidationReason == InvalidationReason.ModificationOfConfiguringForRuntimeAttach)
			{
				// This is checked since views which are disposed might have live events on them (the get disposed after unrooting).
				if (changedProperty.DocumentViewKey != null)
					documentViewManager.ReportIssue("A view property trigger invalidates a runtime property.");
			}

			// Only user modifications and detach modifications close validity spans; every other
			// reason stops here.
			if (invalidationReason != InvalidationReason.User && invalidationReason != InvalidationReason.ModificationOfConfiguringForDetach)
				return;

			bool isStreaming = SessionOverrides.CurrentOverrides.CommandHistory.IsStreamingTransaction;
			int currentGeneration = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;

			if (isStreaming)
			{
				// When streaming, the subclass selects at most one owner state. A null owner, or a
				// close that reports nothing invalidated, means no triggers are fired.
				IRuntimePropertyValueState<T> correspondingStreamingOwner = OnInvalidationTriggerFiredByStreaming(currentGeneration);

				bool invalidated, shallRaiseEvents;
				if (correspondingStreamingOwner == null || !RuntimePropertyValue<T>.CloseValiditySpanDueToModificationInLive(correspondingStreamingOwner, invalidationLevel, this, currentGeneration, true, out shallRaiseEvents, out invalidated))
					return;

				FireInvalidationTriggersAndRaiseEvents(invalidationReason, changedProperty, shallRaiseEvents);
			}
			else
			{
				// Note that IsStreaming is not given since this is always called in live.
				bool invalidateIfStreamingIsIgnored, invalidated, shallRaiseEvents;
				// Outside streaming the generation is passed with isStreaming false, and the three
				// flags from all owners decide the outcome.
				CloseValiditySpanDueToDetachOrUserModificationInLive(invalidationLevel, changedProperty, currentGeneration, false, out invalidated, out invalidateIfStreamingIsIgnored, out shallRaiseEvents);

				// A real invalidation fires NotValidInLive and may raise events. A span that is
				// invalid only when streaming is ignored fires the weaker level and raises no
				// events.
				if (invalidated)
					FireInvalidationTriggersAndRaiseEvents(invalidationReason, changedProperty, shallRaiseEvents);
				else if (invalidateIfStreamingIsIgnored)
					FireInvalidationTriggers(null, InvalidationLevel.NotValidInLiveIfStreamingIsIgnored, invalidationReason, changedProperty.Trace); // This trigger is never subject to event batching
			}
		}

		/// <summary>
		/// Triggers are fired before the event is enqueued, and the event is added only when at
		/// least one closed span asked for it.
		/// </summary>
		private void FireInvalidationTriggersAndRaiseEvents(InvalidationReason invalidationReason, ChangedProperty changedProperty, bool shallRaiseEvents)
		{
			FireInvalidationTriggers(null, InvalidationLevel.NotValidInLive, invalidationReason, changedProperty.Trace); // This trigger is never subject to event batching
			if (shallRaiseEvents)
				EnqueueEventForNotPersistedProperty(changedProperty.Trace);
		}

		private ComputedValue<T> LookupOrEvaluateValue(StatelessPropertyComputer<T> propertyComputer, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer)
		{
			// The generation is captured once, before the loop, and every retry looks up the value
			// for this same generation.
			int generation = ThreadTransactionInfo.CurrentInfo.Generation;

			// We use a while loop here to avoid a race defect.
			while (true)
			{
				bool useDocumentViewFromTriggerSetup;
				DocumentView documentViewFromTriggerSetup;

				RuntimePropertyValue<T> runtimePropertyValue;
				RuntimePropertyValueValidity insertedRuntimePropertyValueValidity;
				NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue;
				// Subclass contract as used here: either an existing value is returned, or a newly
				// inserted one that this thread must compute. Both being null makes the loop throw
				// below.
				LookupOrInsertRuntimePropertyValue(generation, ownerNode, dependencyDeclarer, out useDocumentViewFromTriggerSetup, out documentViewFromTriggerSetup, out runtimePropertyValue, out insertedRuntimePropertyValue, out insertedRuntimePropertyValueValidity);

				if (runtimePropertyValue != null)
				{
					// If WaitForComputation returns null we spin around once more.
					ComputedValue<T> computedValue = runtimePropertyValue.WaitForComputation(generation);
					// A null result from WaitForComputation means the awaited value did not become
					// usable, so the loop runs the lookup again.
					if (computedValue != null)
						return computedValue;
				}
				else if (insertedRuntimePropertyValue != null)
				{
					// The evaluation is limited to the inserted entry's validity before computing,
					// so that nested reads cannot widen it.
					insertedRuntimePropertyValueValidity.LimitGenerationsUsedByRuntimeProperty();

					ComputedValue<T> computedValue = null;

					// Note that it is here the computation is really started.
					EvaluatingRuntimeProperty evaluationLimitationTarget = new EvaluatingRuntimeProperty(insertedRuntimePropertyValue);

					// The computation runs with the inserted entry as limitation target. Live
					// evaluations are wrapped in a performance log scope named after the property;
					// otherwise the using statement gets null and does nothing.
					ThreadTransactionInfo.CurrentInfo.EvaluateWithLimitationTarget(evaluationLimitationTarget,
						delegate
						{
							using (ThreadTransactionInfo.CurrentInfo.OperatesOnLive ? PerformanceLogger.Begin("RuntimePropertyMultiplexor.ComputeValue." + this.propertyName.Internals.Name) : null) {
							
							// When the subclass reports a document view from trigger setup, the
							// computer runs inside that view, so that the value and its trigger
							// see the same view.
							if (useDocumentViewFromTriggerSetup)
								using (DocumentView.BeginUse(documentViewFromTriggerSetup))
									computedValue = ComputeValue(insertedRuntimePropertyValue, propertyComputer, ownerNode);
							else
								computedValue = ComputeValue(insertedRuntimePropertyValue, propertyComputer, ownerNode);
							}
						});

					// if generation number has incremented since we computed (which means a release process starting in live or generation number in two generations) we must recompute something
					if (computedValue.RuntimePropertyValueValidity.LastGeneration >= generation || !ThreadTransactionInfo.CurrentInfo.OperatesOnLive)
						return computedValue;
				}
				else
				{
					throw new InvalidOperationException("Attempt to lookup or insert a runtime property value failed.");
				}
			}
		}


		private ComputedValue<T> ComputeValue(NonSharedRuntimePropertyValue<T> runtimePropertyValue, StatelessPropertyComputer<T> propertyComputer, DocumentNode ownerNode)
		{
			// The flag stays true until every step that must succeed has run, so the finally block
			// removes the inserted entry if the cancel check, the validation, the computer or the
			// node attach throws.
			bool computationFailed = true;
			T value;
			try
			{
				ProgressService.CurrentProgress.CheckCancel();
				RuntimePropertyComputation.ValidateComputationAllowed();
				// A value that is a document node becomes owned by the entry and is attached. Its
				// node state is then wrapped as the root of a runtime-attached subtree.
				value = propertyComputer(ownerNode);
				IDocumentNode documentNode = value as IDocumentNode;
				if (documentNode != null)
				{
					documentNode.NodeState.AddOwner(runtimePropertyValue);
					documentNode.ConfigureAndRuntimeAttach();
					documentNode.NodeState = new RuntimeAttachedDocumentNodeSubtreeRootState(documentNode.NodeState.AsRuntimeAttachedDocumentNodeState);
				}

				computationFailed = false;

				// Diagnostic only. Behind a feature toggle and a suppression check, a value whose
				// runtime type is named ViewHandle, computed on a non-headless application thread
				// with no progress running, produces a warning and a logged stack trace.
				if (FeatureToggles.ReportDataViewEvaluationOnAppThread && !DataViewEvaluationOnApplicationThreadSuppression.IsSuppressed && ApplicationThread.ApplicationThreadOfCurrentThread != null &&
						!(ApplicationThread.ApplicationThreadOfCurrentThread is HeadlessApplicationThread))
				{
					ProgressService ps = ownerNode.Context.GetService<ProgressService>();
					if (ps != null && !ps.InProgress && value != null && value.GetType().Name.Equals("ViewHandle"))
					{
						NotificationService ns = ownerNode.Context.GetService<NotificationService>();
						string stackTraceUnique = new StackTrace().ToString();
						if (ns != null)
                        {
							ns.AddWarningNotification("Data view evaluated on application thread.",
							   "Performance issue detected. A data view was evaluated on application thread (without progress). Note that this is a diagnostic message that is never triggered in official builds.",
							   stackTraceUnique);
						}
						NotificationService.Logger.Warn("Full stack trace of data view evaluation on application thread: " + Environment.NewLine + stackTraceUnique);
					}
				}

				// Second diagnostic: it warns when such a value is computed while the data view
				// evaluation check is enabled. A missing notification service still leaves the log
				// entry.
				if (FeatureToggles.ReportDataViewEvaluationOnUiThread && DataViewEvaluationCheck.Enabled && value != null && value.GetType().Name.Equals("ViewHandle"))
                {
					NotificationService ns = ownerNode.Context.GetService<NotificationService>();
					string stackTraceUnique = new StackTrace().ToString();
					if (ns != null)
                    {
						ns.AddWarningNotification("Data view evaluated on thread that block the UI.",
							   "Performance issue detected. A data view was evaluated on thread that blocks the UI. Note that this is a diagnostic message that is never triggered in official builds.",
							   stackTraceUnique);
					}
					NotificationService.Logger.Warn("Full stack trace of data view evaluation on thread that blocks the UI: " + Environment.NewLine + stackTraceUnique);
				}
			}
			finally
			{
				if (computationFailed)
					runtimePropertyValue.RemoveDueToException();
			}

			// Reached only when no exception was thrown. Publishing stores the value in the entry
			// and returns the computed value that LookupOrEvaluateValue checks against its
			// generation.
			return runtimePropertyValue.PublishValue(value);
		}

		public sealed override void OnAncestorDetachedOrInvalidated(bool isStreaming)
		{
			// Closes spans at the current command-history generation with the strongest level; no
			// view change is passed, and the flags are not acted on here.
			int generation = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;

			bool doNotInvalidate, streamingInvalidated, nonStreamingInvalidated;
			this.CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel.NotValidInLive, null, generation, isStreaming, out nonStreamingInvalidated, out doNotInvalidate, out streamingInvalidated);
		}

		public sealed override void OnAncestorDetachedOrInvalidatedDuringConfigureForRuntimeAttach()
		{
			// Runtime property multiplexors are not expected inside a subtree configured for
			// runtime attach, so reaching this is always an error.
			throw new InvalidOperationException("A runtime property multiplexor occurs in a subtree during configuration for runtime attach.");
		}

		/// <summary>
		/// Returns whether the value had been read in live. Only in that case is the previous state
		/// recorded as true in the transient context, the flag cleared and the unfolded
		/// event-handler triggers torn down.
		/// </summary>
		public bool InvalidateMultiplexor()
		{
			CorePerformanceCounters.DocumentModelFramework.RuntimePropertyInvalidated();
			bool hasValueBeenReadInLive = HasValueBeenReadInLive;
			if (HasValueBeenReadInLive)
			{
				TransientTransactionContext ttc = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
				if (ttc != null)
					ttc.AddRuntimePropertyMultiplexorState(this, true);

				HasValueBeenReadInLive = false;
				FetchClearAndTearDownApplicationThreadTriggers();
			}
			return hasValueBeenReadInLive;
		}

		public void FireInvalidationTriggers(DocumentViewKey documentViewKey, InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, StreamingTriggerTrace streamingTriggerTrace)
		{
			// Triggers are fired through the owner multiplexor under this property's name; the
			// false argument is fixed for runtime properties.
			ownerMux.FireRuntimePropertyValueInvalidationTriggers(this.propertyName, documentViewKey, invalidationLevel, invalidationReason, false, streamingTriggerTrace);
		}

		public void EnqueueEventForNotPersistedProperty(StreamingTriggerTrace streamingTriggerTrace)
		{
			this.ownerMux.LiveDocumentNode.EnqueueEventForNotPersistedProperty(this.propertyName, null, streamingTriggerTrace);
		}


		/// <summary>
		/// The subclass registers the declarer and may return a closure. It is null when there is
		/// nothing to unfold yet; otherwise it is unfolded at once.
		/// </summary>
		public sealed override void AddInvalidation(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldClosure<T,IThreadSafeInvalidationTarget> closure = this.AddInvalidationDeclarer(threadSafeInvalidationTarget, declarer);
			if (closure != null)
				closure.Unfold();
		}

		public sealed override void RemoveInvalidation(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			// It's OK if there are more than one invalidation declarers that are Equal.  Even if there are two distinct invalidation declarers, RemoveInvalidationDeclarer will
			// remove one of them and that is what we want when removing one of them.
			Trigger triggerFromFolded = RemoveInvalidationDeclarer(threadSafeInvalidationTarget, declarer);
			// A trigger comes back only if the removed declarer had been unfolded; the target's
			// dependencies on it are then removed.
			if (triggerFromFolded != null)
				triggerFromFolded.RemoveRuntimePropertyValueDependencies(threadSafeInvalidationTarget);
		}

		public UnfoldEntry AddInvalidationDeclarerWithoutUnfolding(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			// The manager is created on first use, and the Remove methods below drop it when
			// empty, so a null manager means no invalidation declarers.
			UnfoldManager<IThreadSafeInvalidationTarget,T> unfoldManager = this.UnfoldManager;
			if (unfoldManager == null)
			{
				unfoldManager = new UnfoldManager<IThreadSafeInvalidationTarget,T>();
				this.UnfoldManager = unfoldManager;
			}
			return unfoldManager.Add(threadSafeInvalidationTarget, declarer);
		}


		/// <summary>
		/// Removes an invalidation declarer without folding it.
		/// </summary>
		/// <param name="threadSafeInvalidationTarget"></param>
		/// <param name="declarer"></param>
		public Trigger RemoveInvalidationDeclarerWithoutFolding(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<IThreadSafeInvalidationTarget,T> unfoldManager = this.UnfoldManager;
			// Assumes a manager exists, i.e. that a matching declarer was added earlier; with no
			// manager the call fails.
			Trigger triggerFromFolded = unfoldManager.Remove(threadSafeInvalidationTarget, declarer);
			if (unfoldManager.IsEmpty)
				this.UnfoldManager = null;

			return triggerFromFolded;
		}

		/// <summary>
		/// This method is used during folding of proper unfolded declarers.
		/// </summary>
		/// <param name="threadSafeInvalidationTarget"></param>
		/// <param name="declarer"></param>
		public void RemoveFoldedInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<IThreadSafeInvalidationTarget,T> unfoldManager = this.UnfoldManager;
			// Same precondition and empty-manager cleanup as
			// RemoveInvalidationDeclarerWithoutFolding, but for a declarer whose trigger has
			// already been folded away.
			unfoldManager.RemoveFolded(threadSafeInvalidationTarget, declarer);
			if (unfoldManager.IsEmpty)
				this.UnfoldManager = null;
		}

		public DeclarersToUnfold<IThreadSafeInvalidationTarget,T> GetDeclarersToUnfold()
		{
			UnfoldManager<IThreadSafeInvalidationTarget,T> unfoldManager = this.UnfoldManager;
			// Null when no declarers were ever registered or all were removed.
			if (unfoldManager != null)
				return unfoldManager.GetDeclarersToUnfold();
			else
				return null;
		}

		public TriggersToTearDown<IThreadSafeInvalidationTarget> FetchAndClearTriggers()
		{
			UnfoldManager<IThreadSafeInvalidationTarget,T> unfoldManager = this.UnfoldManager;
			// Null has the same meaning as in GetDeclarersToUnfold: there are no triggers to tear
			// down.
			if (unfoldManager != null)
				return unfoldManager.FetchAndClearTriggers();
			else
				return null;
		}

		public sealed override void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<ExternalEventHandlerConnection,T> unfoldManager = this.ExternalUnfoldManager;
			if (unfoldManager == null)
			{
				unfoldManager = new UnfoldManager<ExternalEventHandlerConnection,T>();
				this.ExternalUnfoldManager = unfoldManager;
			}

			// The entry is always recorded, so a later first live read can unfold it in
			// UnfoldApplicationThreadDeclarers.
			UnfoldEntry entry = unfoldManager.Add(target, declarer);

			// If the value has already been read in live and is a document node, the declarer is
			// unfolded right away. Its trigger is stored in the entry so that RemoveExternal can
			// detach the connection.
			if (this.HasValueBeenReadInLive)
			{
				T value = this.GetLiveValue();
				if (value is IDocumentNode)
				{
					Trigger trigger = declarer(value);
					trigger.AddExternal(target);
					entry.SetTrigger(trigger);
				}
			}
		}

		public sealed override void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<ExternalEventHandlerConnection,T> unfoldManager = this.ExternalUnfoldManager;
			// Removing from a multiplexor that never had an external declarer is an error. The
			// external manager is not dropped when it becomes empty.
			if (unfoldManager == null)
				throw new InvalidOperationException(
					"Attempt to remove an external declarer which does no exist");

			// Remove returns the entry's trigger only if the declarer had been unfolded; otherwise
			// there is nothing to detach.
			Trigger trigger = unfoldManager.Remove(target, declarer);
			if (trigger != null)
				trigger.RemoveExternal(target);
		}

		/// <summary>
		/// Mirrors AddExternal for internal event handler connections, using the internal unfold
		/// manager.
		/// </summary>
		public sealed override void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<InternalEventHandlerConnection,T> unfoldManager = this.InternalUnfoldManager;
			if (unfoldManager == null)
			{
				unfoldManager = new UnfoldManager<InternalEventHandlerConnection,T>();
				this.InternalUnfoldManager = unfoldManager;
			}

			UnfoldEntry entry = unfoldManager.Add(target, declarer);

			if (this.HasValueBeenReadInLive)
			{
				T value = this.GetLiveValue();
				if (value is IDocumentNode)
				{
					Trigger trigger = declarer(value);
					trigger.AddInternal(target);
					entry.SetTrigger(trigger);
				}
			}
		}

		/// <summary>
		/// Mirrors RemoveExternal for internal connections, including the exception when no
		/// internal manager exists.
		/// </summary>
		public sealed override void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			UnfoldManager<InternalEventHandlerConnection,T> unfoldManager = this.InternalUnfoldManager;
			if (unfoldManager == null)
				throw new InvalidOperationException(
					"Attempt to remove an external declarer which does no exist");

			Trigger trigger = unfoldManager.Remove(target, declarer);
			if (trigger != null)
				trigger.RemoveInternal(target);
		}

		public sealed override bool IsEvaluated
		{
			get
			{
				RuntimePropertyValue<T> runtimePropertyValue;
				// Both properties look up by the command history's current generation, not the
				// calling thread's generation, and report false when there is no entry.
				if (!LookupRuntimePropertyValue(SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber, out runtimePropertyValue))
					return false;

				return runtimePropertyValue.HasValue;
			}
		}

		protected sealed override bool IsValidInLive
		{
			get
			{
				RuntimePropertyValue<T> runtimePropertyValue;
				if (!LookupRuntimePropertyValue(SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber, out runtimePropertyValue))
					return false;

				return runtimePropertyValue.HasValueThatIsValidInLive;
			}
		}

		/// <summary>
		/// Streaming path: returns the single owner state to close for this generation, or null
		/// when there is none.
		/// </summary>
		protected abstract IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming(int currentGeneration);

		/// <summary>
		/// Closes the subclass's own spans, sets the three flags, and returns external owner states
		/// to close next (null if there are none).
		/// </summary>
		protected abstract IRuntimePropertyValueState<T>[] CloseValiditySpanDueToDetachOrUserModificationInLiveCore(InvalidationLevel invalidationLevel, ChangedProperty changedProperty, int currentGeneration, bool isStreaming, out bool invalidated, out bool invalidatedIfStreamingIsIgnored, out bool shallRaiseEvents);


		/// <summary>
		/// Must set exactly one of runtimePropertyValue and insertedRuntimePropertyValue. An
		/// inserted entry comes with its validity and with the document view to use during
		/// computation.
		/// </summary>
		protected abstract void LookupOrInsertRuntimePropertyValue(int currentThreadGeneration, DocumentNode ownerNode, StatelessDependencyDeclarer dependencyDeclarer, out bool useDocumentViewFromTriggerSetup, out DocumentView documentViewFromTriggerSetup, out RuntimePropertyValue<T> runtimePropertyValue, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity);
		protected abstract bool LookupRuntimePropertyValue(int currentThreadGeneration, out RuntimePropertyValue<T> runtimePropertyValue);

		/// <summary>
		/// Backing for the read-in-live flag, which GetValue, InvalidateMultiplexor, RestoreState
		/// and the Add methods read and change.
		/// </summary>
		protected abstract bool HasValueBeenReadInLive { get; set; }
		protected abstract UnfoldManager<ExternalEventHandlerConnection, T> ExternalUnfoldManager { get; set; }
		protected abstract UnfoldManager<InternalEventHandlerConnection, T> InternalUnfoldManager { get; set; }
		protected abstract UnfoldClosure<T,IThreadSafeInvalidationTarget> AddInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer);

		protected abstract Trigger RemoveInvalidationDeclarer(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer);
		/// <summary>
		/// Value that is current in live; declarers are unfolded against it once it has been read
		/// there.
		/// </summary>
		protected abstract T GetLiveValue();

		/// <summary>
		/// Settable so that the invalidation declarer methods can create the manager lazily and
		/// clear it when empty.
		/// </summary>
		protected abstract UnfoldManager<IThreadSafeInvalidationTarget,T> UnfoldManager { get; set; }
		public abstract ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext { get; }
	}
}
