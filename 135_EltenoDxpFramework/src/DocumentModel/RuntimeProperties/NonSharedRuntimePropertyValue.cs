/*
 * Tracks one cached result of a runtime property that belongs to a single owner. The record is
 * tied to a generation span and lives from the moment a thread starts computing it until it is
 * published, invalidated or removed. While the value is being computed,
 * threadEvaluatingRuntimeProperty is non-null, and other threads that call WaitForComputation
 * register as waiters; publication clears that field under the lock and wakes the waiters
 * afterwards. Properties read by the computing thread narrow the span and may clear the
 * live-validity flag. Each narrowing is forwarded to the surrounding limitation target and to
 * waiting threads. Nested thread safe transient transaction contexts either migrate the value or
 * get validity span holes created for them. Invalidation state changes are found by comparing flag
 * bits before and after an update inside lock(this), while owner callbacks and thread
 * notifications run only after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Every mutable field is guarded by lock(this), except for the members named
	/// WithoutSynchronization, RawGetValue, TryGetValue and the early test in the private
	/// span-limiting method. lastGeneration == int.MaxValue means the value is still valid in live.
	/// The span may be empty (lastGeneration == firstGeneration - 1), but lastGeneration is never
	/// more than one below firstGeneration when a constructor finishes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NonSharedRuntimePropertyValue<T> : RuntimePropertyValue<T>, INonSharedRuntimePropertyValue, IRuntimePropertyValueState<T>
	{
		/// <summary>
		/// Non-null while a thread is computing the value. The value-carrying constructors set it
		/// to null, and so does MakeValueAvailableToOtherThreads. HasValueImpl is defined by this
		/// field alone.
		/// </summary>
		private ThreadEvaluatingRuntimeProperty threadEvaluatingRuntimeProperty;
		private T value;
		/// <summary>
		/// The publish methods set this before the evaluating thread is cleared, so it can be true
		/// while HasValue is still false. AddDeclarerIfValidInLive and RemoveDeclarerIfValidInLive
		/// use that window to choose between unfolding and folded declarers.
		/// </summary>
		private bool hasComputedValue;
		private int firstGeneration;
		private int firstGenerationIgnoringStreaming;
		/// <summary>
		/// int.MaxValue stands for an open-ended span that is still valid in live; any smaller
		/// value closes the span at that generation.
		/// </summary>
		private int lastGeneration;
		private bool isLastGenerationLimitedByStreaming;
		/// <summary>
		/// Cleared as soon as any property read while computing was not valid in live ignoring
		/// streaming. Once cleared, no method in this class sets it true again.
		/// </summary>
		private bool allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;
		/// <summary>
		/// Only user (non-streaming) modifications in CloseValiditySpanDueToModificationInLive
		/// raise this. CreateValidity treats a span ending before it as not valid in live.
		/// </summary>
		private int mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue;
		/// <summary>
		/// Passed by ref to the owner and to RuntimePropertyValueArray, so those calls can update
		/// the cached flags directly.
		/// </summary>
		private RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationState;
		private IRuntimePropertyValueOwner<T> runtimePropertyValueOwner;

		/// <summary>
		/// Creates a value that is still being computed by the current thread. The record captures
		/// that thread together with its progress and transaction info, so that waiters,
		/// cancellation and cycle detection can refer to it.
		/// </summary>
		public NonSharedRuntimePropertyValue(int computedInGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, int mostRecentGenerationAffectedByUser, bool allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread, int multiplexorLastGeneration)
			: base(computedInGeneration)
		{
			this.runtimePropertyValueOwner = runtimePropertyValueOwner;
			MonitorableProgress monitorableProgress = ProgressService.CurrentProgress as MonitorableProgress;
			threadEvaluatingRuntimeProperty = new ThreadEvaluatingRuntimeProperty(Thread.CurrentThread, monitorableProgress, ThreadTransactionInfo.CurrentInfo);
			hasComputedValue = false;
			this.firstGeneration = firstGeneration;
			this.lastGeneration = lastGeneration;
			mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = mostRecentGenerationAffectedByUser;
			this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;
			this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
			this.isLastGenerationLimitedByStreaming = isLastGenerationLimitedByStreaming;
			// A multiplexor whose last generation is already closed makes the new value start with
			// both Invalid flags set, instead of deriving the flags from its own span.
			runtimePropertyValueInvalidationState = multiplexorLastGeneration < int.MaxValue
				? RuntimePropertyValueInvalidationState.Invalid | RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached
				: ComputeInvalidationState();
			// A span of length -1 is the empty span and is allowed. For example, first 5 and last
			// 4 give -1 and pass, while last 3 gives -2 and throws.
			if (lastGeneration - firstGeneration < -1)
			{
				throw ExceptionHelper.InvalidOperation("Generation ranges are allowed to be negative but only -1. This is probably a symptom of shortcomings in rolling back a transient transaction.");
			}
		}

		/// <summary>
		/// Creates a value that is already published: there is no evaluating thread, and the live
		/// flag is taken as true. The performance counter is incremented here just as in
		/// PublishValue.
		/// </summary>
		public NonSharedRuntimePropertyValue(int computedInGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, int mostRecentGenerationAffectedByUser, T value)
			: base(computedInGeneration)
		{
			this.runtimePropertyValueOwner = runtimePropertyValueOwner;
			this.value = value;
			threadEvaluatingRuntimeProperty = null;
			hasComputedValue = true;
			this.firstGeneration = firstGeneration;
			this.lastGeneration = lastGeneration;
			this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
			this.isLastGenerationLimitedByStreaming = isLastGenerationLimitedByStreaming;
			allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = true;
			mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = mostRecentGenerationAffectedByUser;
			if (lastGeneration - firstGeneration < -1)
			{
				throw ExceptionHelper.InvalidOperation("Generation ranges are allowed to be negative but only -1. This is probably a symptom of shortcomings in rolling back a transient transaction.");
			}
			// The flags are computed only after the range check, so an invalid range never yields
			// a state.
			runtimePropertyValueInvalidationState = ComputeInvalidationState();
			CorePerformanceCounters.DocumentModelFramework.RuntimePropertyValuePublished();
		}

		/// <summary>
		/// Rebuilds a non-shared value from its shared form. Any document-node value has its
		/// runtime-attached subtree unshared first. The span is open-ended in live with
		/// invalidation state None, and no user generation is recorded.
		/// </summary>
		public NonSharedRuntimePropertyValue(int computedInGeneration, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, int firstGeneration, int firstGenerationIgnoringStreaming, T value, SharedComponentFactory sharedComponentFactory)
			: base(computedInGeneration, sharedComponentFactory)
		{
			IDocumentNode documentNode = value as IDocumentNode;
			if (documentNode != null)
			{
				documentNode.UnshareRuntimeAttachedSubTree(sharedComponentFactory);
			}
			// The owner is assigned inside the callback given to Get, after casting the resolved
			// multiplexor to NonSharedRuntimePropertyMultiplexor<T>.
			sharedComponentFactory.Get<RuntimePropertyMultiplexor<T>>(runtimePropertyMultiplexor, m => runtimePropertyValueOwner = (NonSharedRuntimePropertyMultiplexor<T>)m);
			this.value = value;
			threadEvaluatingRuntimeProperty = null;
			hasComputedValue = true;
			this.firstGeneration = firstGeneration;
			this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
			lastGeneration = int.MaxValue;
			isLastGenerationLimitedByStreaming = false;
			mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = 0;
			allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = true;
			runtimePropertyValueInvalidationState = RuntimePropertyValueInvalidationState.None;
		}

		public override RuntimePropertyMultiplexor<T> Mux
		{
			[DebuggerStepThrough]
			get { return runtimePropertyValueOwner.Mux; }
		}

		public RuntimePropertyValueInvalidationState RuntimePropertyValueInvalidationState
		{
			[DebuggerStepThrough]
			get { return runtimePropertyValueInvalidationState; }
		}

		/// <summary>
		/// Read without the lock, so a concurrent narrowing may or may not be seen.
		/// </summary>
		public override int FirstGenerationWithoutSynchronization
		{
			[DebuggerStepThrough]
			get { return firstGeneration; }
		}

		/// <summary>
		/// Takes the lock so that the test does not race MakeValueAvailableToOtherThreads.
		/// </summary>
		public override bool HasValue
		{
			get
			{
				lock (this)
				{
					return HasValueImpl;
				}
			}
		}

		public override int LastGenerationWithoutSynchronization
		{
			[DebuggerStepThrough]
			get { return lastGeneration; }
		}

		public override int FirstGenerationIgnoringStreaming => firstGenerationIgnoringStreaming;
		public override bool IsLastGenerationLimitedByStreaming => isLastGenerationLimitedByStreaming;

		/// <summary>
		/// True only when the value is published and its span is still open-ended in live.
		/// </summary>
		internal override bool HasValueThatIsValidInLive
		{
			get
			{
				lock (this)
				{
					return HasValueImpl && lastGeneration == int.MaxValue;
				}
			}
		}

		/// <summary>
		/// Depends only on the evaluating thread being cleared. A value stored by a publish method
		/// but not yet made available therefore still reports false.
		/// </summary>
		private bool HasValueImpl => threadEvaluatingRuntimeProperty == null;

		public override int FirstGenerationOfParentHole
		{
			get { return runtimePropertyValueOwner.FirstGenerationOfParentHole; }
		}

		/// <remarks>
		/// Assumes that this property is still in evaluation.
		/// </remarks>
		public void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, bool isOwningThread)
		{
			// The owner's context decides this case, not the read property's context.
			if (ThreadSafeTransientTransactionContext.GetNestingLevel(runtimePropertyValueOwner.ThreadSafeTransientTransactionContext) > 0)
			{
				// Values placed in a nested thread safe transient transaction do not propagate their own invalidation.
				return;
			}
			
			List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan;
			// Narrows this value's span by the read property's span. The call returns false
			// without taking the lock when nothing would change. The out list holds only waiters
			// still inside the span, and it is filled only when new invalidation bits appear.
			bool ourselvesClosedTheValiditySpan = LimitValiditySpanDueToEvaluation(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread, out waitingThreadsThatIsNoLongerInValiditySpan);

			PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThreads(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, waitingThreadsThatIsNoLongerInValiditySpan);
			
			// Forwarding happens only when this value changed. A chain of nested evaluations
			// therefore stops at the first value that the read does not affect.
			if (ourselvesClosedTheValiditySpan)
			{
				// Read without the lock, which relies on the remark above that this value is still
				// evaluating.
				ILimitationTarget surroundingLimitationTarget = this.threadEvaluatingRuntimeProperty.SurroundingLimitationTarget;
				if (surroundingLimitationTarget != null)
				{
					surroundingLimitationTarget.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread);									
				}				
			}
		}

		/// <remarks>
		/// Assumes that the owner makes sure that no one else can remove this property.
		/// 
		/// Assumes that this property is still in evaluation.
		/// </remarks>
		public void LimitValiditySpanDueToEvaluation(ILimitationSource limitationSource, ThreadSafeTransientTransactionContext readPropertyThreadSafeTransientTransactionContext, int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, bool isOwningThread)
		{						
			// The nesting depths of the two contexts choose one of three paths: migrate when the
			// read property is nested deeper, narrow directly at equal depth, or end the span
			// before a hole when this value is nested deeper.
			int nestingLevelOfReadPropertyContext = ThreadSafeTransientTransactionContext.GetNestingLevel(readPropertyThreadSafeTransientTransactionContext);
			var ourThreadSafeTransientTransactionContext = runtimePropertyValueOwner.ThreadSafeTransientTransactionContext;
			int nestingLevelOfOurContext = ThreadSafeTransientTransactionContext.GetNestingLevel(ourThreadSafeTransientTransactionContext);
			bool ourselvesClosedTheValiditySpan = false;
			
			if (nestingLevelOfOurContext < nestingLevelOfReadPropertyContext)
			{
				// If our transaction context is embracing the one that started the run evaluation we need to migrate.				
				List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan;
				// The owner moves this value into the read property's context and returns the new
				// owner. Threads that fall outside the new span are notified right away, and the
				// span counts as closed so that the change is forwarded.
				runtimePropertyValueOwner = runtimePropertyValueOwner.Migrate(limitationSource, readPropertyThreadSafeTransientTransactionContext, firstGenerationOfReadProperty, lastGenerationOfReadProperty, ref runtimePropertyValueInvalidationState, this, out waitingThreadsThatIsNoLongerInValiditySpan);
				
				NotifyThreadsNoLongerInValiditySpan(waitingThreadsThatIsNoLongerInValiditySpan);

				// Hole creation further down must use the context this value now belongs to.
				ourThreadSafeTransientTransactionContext = readPropertyThreadSafeTransientTransactionContext;				
				ourselvesClosedTheValiditySpan = true;				
			}
			else
			{
				if (nestingLevelOfOurContext == nestingLevelOfReadPropertyContext)
				{
					List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated;
					
					ourselvesClosedTheValiditySpan = LimitValiditySpanDueToEvaluation(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread, out waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated);

					// At equal depth, waiting threads are told only when neither side is inside
					// any context.
					if (nestingLevelOfReadPropertyContext == 0)
					{
						// There is no context at all.
						PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThreads(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated);
					}
				}
				else
				{
					int firstGenValueRead;
					if (limitationSource.TryGetFirstGenerationOfNestedValiditySpanHole(ourThreadSafeTransientTransactionContext, out firstGenValueRead))
					{
						// The span ends one generation before the hole begins. For example, a hole
						// starting at generation 12 limits this value to 11. Passing false clears
						// the live flag, and the waiters list is not used on this path.
						var firstGenValueReadInOurContext = firstGenValueRead - 1;
						
						List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated;
						ourselvesClosedTheValiditySpan = LimitValiditySpanDueToEvaluation(firstGenerationOfReadProperty, firstGenValueReadInOurContext, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, false, isOwningThread, out waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated);
					}
				}
			}

			// The non-short-circuit | makes hole creation run even when the span was already
			// closed above.
			ourselvesClosedTheValiditySpan = ourselvesClosedTheValiditySpan | CreateOrExtendValidtySpanHolesForNestedContexts(limitationSource, firstGenerationOfReadProperty, lastGenerationOfReadProperty, ourThreadSafeTransientTransactionContext);
			
			if (ourselvesClosedTheValiditySpan)
			{
				// The enclosing evaluation receives the original read arguments, not this value's
				// narrowed span.
				ILimitationTarget surroundingLimitationTarget = this.threadEvaluatingRuntimeProperty.SurroundingLimitationTarget;
				if (surroundingLimitationTarget != null)
				{
					surroundingLimitationTarget.LimitValiditySpanDueToEvaluation(limitationSource, readPropertyThreadSafeTransientTransactionContext, firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, isOwningThread);									
				}				
			}
		}
		
		/// <summary>
		/// Unlike the evaluation path, this method overwrites both first generations instead of
		/// raising them. Any closed read span clears the live flag. It returns true when the span
		/// is still open-ended in live.
		/// </summary>
		public bool LimitValiditySpanDueToMigration(int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan)
		{
			lock (this)
			{
				if (this.threadEvaluatingRuntimeProperty == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to limit the validity span of a runtime property value that has a value.");
				}				
				firstGeneration = firstGenerationOfReadProperty;
				firstGenerationIgnoringStreaming = firstGenerationOfReadProperty;
				if (lastGenerationOfReadProperty != int.MaxValue && allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread)
				{
					allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;
				}
				// The last generation only ever shrinks. A limit coming from migration also clears
				// the streaming marker.
				if (lastGenerationOfReadProperty < lastGeneration)
				{
					lastGeneration = lastGenerationOfReadProperty;
					isLastGenerationLimitedByStreaming = false;
				}
				// Waiters now outside the span are removed and returned, so the caller can notify
				// them outside the lock.
				waitingThreadsThatIsNoLongerInValiditySpan = this.threadEvaluatingRuntimeProperty.ExtractWaitingThreadsThatIsNoLongerInValiditySpan(firstGeneration, lastGeneration);
				return lastGeneration == int.MaxValue;
			}
		}

		/// <summary>
		/// A null list means there is nothing to notify; OnNoLongerInSpan is called with no lock
		/// held here.
		/// </summary>
		static private void NotifyThreadsNoLongerInValiditySpan(List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan)
		{
			if (waitingThreadsThatIsNoLongerInValiditySpan != null)
			{
				foreach (ThreadWaitingForRuntimeProperty threadWaitingForRuntimeProperty in waitingThreadsThatIsNoLongerInValiditySpan)
				{
					threadWaitingForRuntimeProperty.OnNoLongerInSpan();
				}
			}
		}

		/// <summary>
		/// Forwards the read property's span and validity to each waiter that is still inside the
		/// span. A null list does nothing.
		/// </summary>
		public static void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThreads(int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated)
		{
			if (waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated != null)
			{
				foreach (ThreadWaitingForRuntimeProperty threadWaitingForRuntimeProperty in waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated)
				{
					threadWaitingForRuntimeProperty.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGenerationOfReadProperty, lastGenerationOfReadProperty, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming);
				}
			}
		}

		private bool LimitValiditySpanDueToEvaluation(int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, bool isOwningThread, out List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated)
		{
			waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated = null;
			
			// This unlocked test exits early when the read span covers this span at both first
			// bounds and at the last bound, and the live flag would stay as it is. Because | binds
			// tighter than &&, the last clause is (!flag | isValidInLiveIgnoringStreaming). For
			// example, this span [5, Max] read against [3, Max] valid returns false, while a read
			// of [7, 20] moves the span to [7, 20].
			if (firstGenerationOfReadProperty <= firstGeneration && firstGenerationIgnoringStreaming <= this.firstGenerationIgnoringStreaming && lastGeneration <= lastGenerationOfReadProperty && !allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread | isValidInLiveIgnoringStreaming)
			{
				return false;
			}
			
			RuntimePropertyValueInvalidationState previousRuntimePropertyValueInvalidationState;
			RuntimePropertyValueValidity validity;
			
			List<ThreadWaitingForRuntimeProperty> waitingThreadsThatIsNoLongerInValiditySpan;
			
			lock (this)
			{
				if (this.threadEvaluatingRuntimeProperty == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to limit the validity span of a runtime property value that has a value.");
				}
				
				// Snapshot of the flags taken before any field changes, used below to find newly
				// raised bits.
				RuntimePropertyValueInvalidationState invalidationStateAtStart = ComputeInvalidationState();		
							
				bool lastGenerationChanged = false;
				// lastGenerationChanged also becomes true when the first bound moves. It really
				// means that either end of the span moved.
				if (firstGenerationOfReadProperty > firstGeneration)
				{
					firstGeneration = firstGenerationOfReadProperty;
					lastGenerationChanged = true;
				}
				if (firstGenerationIgnoringStreaming > this.firstGenerationIgnoringStreaming)
				{
					this.firstGenerationIgnoringStreaming = firstGenerationIgnoringStreaming;
				}
				if (!isValidInLiveIgnoringStreaming && allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread)
				{
					allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;
				}
				if (lastGenerationOfReadProperty < lastGeneration)
				{
					lastGeneration = lastGenerationOfReadProperty;
					this.isLastGenerationLimitedByStreaming = isLastGenerationLimitedByStreaming;
					lastGenerationChanged = true;
				}
				
				RuntimePropertyValueInvalidationState runtimePropertyValueInvalidationStateAfterEvaluationChange = ComputeInvalidationState();

				// Keeps the bits that are set after the change but not before. For example,
				// Invalid absent at start and present afterwards yields just Invalid. Bits that
				// were cleared are ignored.
				previousRuntimePropertyValueInvalidationState = (RuntimePropertyValueInvalidationState) ((uint) ~invalidationStateAtStart & (uint) runtimePropertyValueInvalidationStateAfterEvaluationChange);
				
				validity = CreateValidity();
				
				if (previousRuntimePropertyValueInvalidationState != RuntimePropertyValueInvalidationState.None)
				{
					// Waiters still inside the span are collected only when invalidation actually
					// grew, so that they can be told about it.
					waitingThreadsThatStillIsInValiditySpanThatMayBeInvalidated = threadEvaluatingRuntimeProperty.GetWaitingThreadsThatStillIsInValiditySpan(firstGeneration, lastGeneration);
				}

				if (lastGenerationChanged)
				{
					// Waiters are extracted only when a bound moved, because otherwise no waiter
					// could have left the span.
					waitingThreadsThatIsNoLongerInValiditySpan = threadEvaluatingRuntimeProperty.ExtractWaitingThreadsThatIsNoLongerInValiditySpan(firstGeneration, lastGeneration);
				}
				else
				{
					waitingThreadsThatIsNoLongerInValiditySpan = null;
				}
			}
			
			// We cannot do the callback while holding our lock: This will bring in the risk for a dead lock.
			
			if (previousRuntimePropertyValueInvalidationState != RuntimePropertyValueInvalidationState.None)
			{
				// The owner receives the new last generation and live validity, and it may rewrite
				// the cached flags by ref.
				runtimePropertyValueOwner.OnRuntimePropertyValueInvalidationStateChanged(validity.LastGeneration, validity.IsValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState);
			}

			NotifyThreadsNoLongerInValiditySpan(waitingThreadsThatIsNoLongerInValiditySpan);				
			
			// Returns true even when only the live flag changed, which makes the callers forward
			// the limitation.
			return true;
		}

		/// <summary>
		/// When the limitation source has a hole for this context, the lock object creates or
		/// extends a hole for the computing value, and the context's nested contexts are visited
		/// only up to the bound returned as the out value. Otherwise the nested contexts are
		/// limited by the multiplexor's existing hole in that context, or all of them are visited.
		/// The result is true when any hole was created.
		/// </summary>
		private bool CreateOrExtendValidtySpanHolesForContext(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> mux, ILimitationSource limitationSource, ThreadSafeTransientTransactionContext runtimePropertyValueThreadSafeTransientTransactionContext, ThreadSafeTransientTransactionContext context)
		{
			int firstGenerationOfContext;
			if (limitationSource.TryGetFirstGenerationOfNestedValiditySpanHole(context, out firstGenerationOfContext))
			{
				int indexOfSelectedRuntimePropertyValue;
				bool createdHole = lockObject.CreateOrExtendHoleForComputingValue(firstGenerationOfContext, context, out indexOfSelectedRuntimePropertyValue);

				var nestedContexts = context.NestedThreadSafeTransientTransactionContexts;
				// | instead of || makes the nested contexts get their holes even after this one
				// reported a new hole.
				return createdHole | this.CreateOrExtendValidtySpanHolesForNestedContextsBeforeGeneration(lockObject, mux, limitationSource, indexOfSelectedRuntimePropertyValue, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContexts);
			}

			var nestedContexts2 = context.NestedThreadSafeTransientTransactionContexts;
			IRuntimePropertyTransientTransactionHole runtimePropertyMultiplexorsHoleInContext;
			if (context.RuntimePropertyTransientTransactionHoleMapping.TryGetValue(mux, out runtimePropertyMultiplexorsHoleInContext))
			{
				int contextFirstGen = runtimePropertyMultiplexorsHoleInContext.FirstGeneration;
				return this.CreateOrExtendValidtySpanHolesForNestedContextsBeforeGeneration(lockObject, mux, limitationSource, contextFirstGen, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContexts2);
			}

			// No hole for this multiplexor exists in the context, so every nested context is
			// visited.
			return this.CreateOrExtendValidtySpanHolesForAllNestedContexts(lockObject, mux, limitationSource, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContexts2);
		}
		
		private bool CreateOrExtendValidtySpanHolesForNestedContextsBeforeGeneration(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> mux, ILimitationSource limitationSource, int generation, ThreadSafeTransientTransactionContext runtimePropertyValueThreadSafeTransientTransactionContext, ThreadSafeTransientTransactionContext[] contexts)
		{
			bool result = false;
			
			foreach (var nestedContext in contexts)
			{
				// The loop stops at the first context whose FirstGeneration is at or past the
				// bound, so contexts listed after it are skipped.
				if (nestedContext.FirstGeneration >= generation)
				{
					break;
				}

				result |= CreateOrExtendValidtySpanHolesForContext(lockObject, mux, limitationSource, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContext);										
			}
			
			return result;
		}
		
		/// <summary>
		/// Recurses into every given context without any generation bound; the result is true if
		/// any of them created a hole.
		/// </summary>
		private bool CreateOrExtendValidtySpanHolesForAllNestedContexts(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> mux, ILimitationSource limitationSource, ThreadSafeTransientTransactionContext runtimePropertyValueThreadSafeTransientTransactionContext, ThreadSafeTransientTransactionContext[] contexts)
		{
			bool result = false;
			
			foreach (var nestedContext in contexts)
			{
				result |= CreateOrExtendValidtySpanHolesForContext(lockObject, mux, limitationSource, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContext);										
			}
			
			return result;
		}
		
		private bool CreateOrExtendValidtySpanHolesForNestedContextsInSpan(IRuntimePropertyMultiplexorLockObject<T> lockObject, RuntimePropertyMultiplexor<T> mux, ILimitationSource runtimePropertyMultiplexor, int firstGen, int lastGen, ThreadSafeTransientTransactionContext runtimePropertyValueThreadSafeTransientTransactionContext, ThreadSafeTransientTransactionContext[] contexts)
		{
			bool result = false;
			
			foreach (var nestedContext in contexts)
			{
				var generation = nestedContext.FirstGeneration;
				// Only contexts that start inside the inclusive range [firstGen, lastGen] are
				// visited, in any order of the array.
				if (firstGen <= generation && generation <= lastGen)
				{
					result |= CreateOrExtendValidtySpanHolesForContext(lockObject, mux, runtimePropertyMultiplexor, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContext);										
				}
			}
			
			return result;
		}

		private bool CreateOrExtendValidtySpanHolesForNestedContexts(ILimitationSource limitationSource, int firstGenerationOfReadProperty, int lastGenerationOfReadProperty, ThreadSafeTransientTransactionContext runtimePropertyValueThreadSafeTransientTransactionContext)
		{
			// A null limitation source means no hole is needed, and the result is false.
			if (limitationSource == null)
			{
				return false;
			}
			
			ThreadSafeTransientTransactionContext[] nestedContexts = ThreadSafeTransientTransactionContext.GetNestedThreadSafeTransientTransactionContexts(SessionOverrides.CurrentOverrides.CommandHistory, runtimePropertyValueThreadSafeTransientTransactionContext);
			
			// The intersection of this span with the read span. For example, this span [5, Max]
			// and a read of [8, 20] give [8, 20], so only nested contexts starting at generations
			// 8 to 20 receive holes.
			var firstGen = Math.Max(this.firstGeneration, firstGenerationOfReadProperty);
			var lastGen = Math.Min(this.lastGeneration, lastGenerationOfReadProperty);
			
			var mux = Mux;
			var lockObject = this.runtimePropertyValueOwner.LockObject;
			return this.CreateOrExtendValidtySpanHolesForNestedContextsInSpan(lockObject, mux, limitationSource, firstGen, lastGen, runtimePropertyValueThreadSafeTransientTransactionContext, nestedContexts);
		}

		/// <summary>
		/// Works only while the span is open in live, and returns false otherwise. Once a value has
		/// been stored, the declarer is unfolded against it and a closure is returned. Before that,
		/// the declarer is registered folded on the multiplexor.
		/// </summary>
		internal override bool AddDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out UnfoldClosure<T, IThreadSafeInvalidationTarget> unfoldClosure)
		{
			lock (this)
			{
				unfoldClosure = null;
				if (lastGeneration == int.MaxValue)
				{
					if (hasComputedValue)
					{
						unfoldClosure = AddDeclarer(threadSafeInvalidationTarget, declarer);
						return true;
					}
					Mux.AddInvalidationDeclarerWithoutUnfolding(threadSafeInvalidationTarget, declarer);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Mirrors AddDeclarerIfValidInLive. A stored value yields the trigger to remove, otherwise
		/// the folded declarer is removed. A closed span returns false with a null trigger.
		/// </summary>
		internal override bool RemoveDeclarerIfValidInLive(IThreadSafeInvalidationTarget threadSafeInvalidationTarget, ReferenceTriggerDeclarer<T> declarer, out Trigger trigger)
		{
			lock (this)
			{
				trigger = null;
				if (lastGeneration == int.MaxValue)
				{
					if (hasComputedValue)
					{
						trigger = Mux.RemoveInvalidationDeclarerWithoutFolding(threadSafeInvalidationTarget, declarer);
						return true;
					}
					Mux.RemoveFoldedInvalidationDeclarer(threadSafeInvalidationTarget, declarer);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Inserts the trigger only while the span is open in live. A refused SetTrigger is treated
		/// as an error rather than as a false result.
		/// </summary>
		internal override bool InsertTriggerIfValidInLive(UnfoldEntry unfoldEntry, Trigger trigger)
		{
			lock (this)
			{
				if (lastGeneration == int.MaxValue)
				{
					if (!unfoldEntry.SetTrigger(trigger))
					{
						throw new InvalidOperationException("Attempt to set trigger failed.");
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the field without the lock or any check, so it yields default(T) while the value
		/// is being computed.
		/// </summary>
		internal override T RawGetValue()
		{
			return value;
		}

		/// <summary>
		/// Builds a value that is being computed and, through the same instance, the validity that
		/// describes it, so the caller gets both from one state.
		/// </summary>
		public static void Create(int currentThreadGeneration, IRuntimePropertyValueOwner<T> runtimePropertyValueOwner, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, int mostRecentGenerationAffectedByUser, bool allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread, int multiplexorLastGeneration, out NonSharedRuntimePropertyValue<T> insertedRuntimePropertyValue, out RuntimePropertyValueValidity insertedRuntimePropertyValueValidity)
		{
			insertedRuntimePropertyValue = new NonSharedRuntimePropertyValue<T>(currentThreadGeneration, runtimePropertyValueOwner, firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, mostRecentGenerationAffectedByUser, allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread, multiplexorLastGeneration);
			insertedRuntimePropertyValueValidity = insertedRuntimePropertyValue.CreateValidity();
		}

		private RuntimePropertyValueValidity CreateValidity()
		{
			// If the value is valid in live and all properties when reading is valid in live then the runtime property itself should be
			// considered as being valid in live when reaching mostRecentGenerationAffectedByUser.
			
			if (lastGeneration != int.MaxValue || allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread)
			{
				// For example, with lastGeneration 10 and a most recent user generation of 12 the
				// value is not valid in live. An open-ended span is valid in live whenever the
				// flag is set.
				bool isValidInLiveIgnoringStreaming = allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread && !(lastGeneration < mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue);
				return new RuntimePropertyValueValidity(this, this.runtimePropertyValueOwner.ThreadSafeTransientTransactionContext, firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming);
			}
			
			// Reached only for an open-ended span whose live flag is cleared. The invalidation
			// paths keep that combination from arising by closing the span.
			throw new InvalidOperationException("Attempt to create a runtime property value validity that is inconsistent.");
		}

		internal override ComputedValue<T> WaitForComputation(int currentThreadGeneration)
		{
			ThreadWaitingForRuntimeProperty threadWaitingForRuntimeProperty;
			RuntimePropertyValueValidity validity;
			
			lock (this)
			{
				// A thread waiting for its own computation could never wake up, so the cycle is
				// reported instead.
				if (threadEvaluatingRuntimeProperty != null && Thread.CurrentThread == threadEvaluatingRuntimeProperty.Thread)
				{
					throw ExceptionHelper.InvalidOperation("Cyclic dependency detected when evaluating runtime property.");
				}
				// Outside the span the caller gets null. For example, with span [5, 9] a thread in
				// generation 10 receives null.
				if (firstGeneration > currentThreadGeneration || currentThreadGeneration > lastGeneration)
				{
					return null;
				}
				validity = CreateValidity();			
				if (threadEvaluatingRuntimeProperty == null)
				{
					return new ComputedValue<T>(value, validity);
				}
				// The waiter is registered under the same lock that
				// MakeValueAvailableToOtherThreads takes, so a publication cannot slip between the
				// check and the registration.
				threadWaitingForRuntimeProperty = new ThreadWaitingForRuntimeProperty(ThreadTransactionInfo.CurrentInfo);
				threadEvaluatingRuntimeProperty.ThreadsWaitingForEvaluation.Add(threadWaitingForRuntimeProperty);
			}

			// Done after the lock is released, with the validity snapshot taken while the lock was
			// held.
			validity.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread();

			// Cancellation is checked before blocking, so a cancelled operation does not start
			// waiting.
			ProgressService.CurrentProgress.CheckCancel();
			// A true result means this thread must not use the value, and the caller gets null.
			if (threadWaitingForRuntimeProperty.WaitForComputation())
			{
				return null;
			}

			int nestingLevelOfThreadSafeTransientTransactionContextOfOurProperty = ThreadSafeTransientTransactionContext.GetNestingLevel(this.runtimePropertyValueOwner.ThreadSafeTransientTransactionContext);
			if (ThreadSafeTransientTransactionContext.GetNestingLevel(ThreadTransactionInfo.CurrentInfo.ThreadSafeTransientTransactionContext) > nestingLevelOfThreadSafeTransientTransactionContextOfOurProperty)
			{
				// A reader in a more deeply nested thread safe transient transaction context does not use this value.
				return null;
			}
			
			lock (this)
			{
				// After a normal wakeup the value must already be published; anything else is
				// inconsistent.
				if (threadEvaluatingRuntimeProperty != null)
				{
					throw new InvalidOperationException("Attempt to get a computed value for a runtime property that is evaluating.");
				}
				validity = CreateValidity();			
				return new ComputedValue<T>(value, validity);
			}
		}

		public override IRuntimePropertyValueState<T> CloseValiditySpanDueToDetachOrUserModificationInLive(InvalidationLevel invalidationLevel, ref int validIgnoringStreamingCount)
		{
			// All the work is delegated to the shared helper, which can update the cached flags
			// through the ref argument.
			return RuntimePropertyValueArray.CloseRuntimePropertyValueValiditySpanDueToDetachOrUserModificationInLive(this, invalidationLevel, ref validIgnoringStreamingCount, ref runtimePropertyValueInvalidationState);
		}

		public override IRuntimePropertyValueState<T> OnInvalidationTriggerFiredByStreaming()
		{
			// Handled by the shared helper, like the detach and user-modification case above.
			return RuntimePropertyValueArray.OnInvalidationTriggerFiredByStreaming(this, ref runtimePropertyValueInvalidationState);
		}

		/// <summary>
		/// Document-node values take a separate path because their subtree needs multiplexors and
		/// triggers. Other values are stored and made available under one lock, and the waiters are
		/// woken after the lock is released.
		/// </summary>
		internal ComputedValue<T> PublishValue(T valueToPublish)
		{
			CorePerformanceCounters.DocumentModelFramework.RuntimePropertyValuePublished();

			IDocumentNode documentNodeToPublish = valueToPublish as IDocumentNode;
			if (documentNodeToPublish != null)
			{
				return PublishValueRuntimeAttachedValue(valueToPublish, documentNodeToPublish);
			}

			PublicationState publicationState;
			lock (this)
			{
				value = valueToPublish;
				hasComputedValue = true;
				publicationState = MakeValueAvailableToOtherThreads();
			}
			publicationState.NotifyWaitingThreads();
			
			RuntimePropertyValueValidity publishedValidity = publicationState.Validity;
			// A closed span gets its owner registered with the snapshot document manager for
			// exactly that generation range.
			if (publishedValidity.LastGeneration < int.MaxValue)
			{
				SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager.AssignOwner(this, publishedValidity.FirstGeneration, publishedValidity.LastGeneration);
			}
			
			// This reads the field without the lock, which at this point holds the value just
			// published.
			return new ComputedValue<T>(value, publishedValidity);
		}

		/// <summary>
		/// Every caller holds lock(this). The waiter list is captured before the evaluating thread
		/// is cleared, and a second publication throws.
		/// </summary>
		private PublicationState MakeValueAvailableToOtherThreads()
		{
			if (threadEvaluatingRuntimeProperty == null)
			{
				throw new InvalidOperationException("Attempt to set a RuntimePropertyValue twice.");
			}
			var threadsWaitingForEvaluation = threadEvaluatingRuntimeProperty.ThreadsWaitingForEvaluation;
			threadEvaluatingRuntimeProperty = null;
			return new PublicationState(CreateValidity(), threadsWaitingForEvaluation);
		}

		public override bool TryGetValue(out T value)
		{
			// Unlocked: the result reflects whichever state this thread happens to observe.
			if (threadEvaluatingRuntimeProperty != null)
			{
				value = default(T);
				return false;
			}

			value = this.value;
			return true;
		}

		/// <summary>
		/// Multiplexors are created for every runtime property in the subtree, from this value's
		/// first generations and in the evaluating property's context. The value is then published
		/// directly if there are no declarers, published after unfolding and inserting triggers if
		/// the span stays open, or published with the span's closed last generation pushed into the
		/// subtree.
		/// </summary>
		internal ComputedValue<T> PublishValueRuntimeAttachedValue(T valueToPublish, IDocumentNode documentNode)
		{
			PublicationState publicationState = null;
			// Copied into locals before the lambda is built, so it uses these first generations
			// even if they change later.
			int firstGenerationForValueForDelegate = firstGeneration;
			int firstGenerationIgnoringStreamingForValueForDelegate = firstGenerationIgnoringStreaming;
			ThreadSafeTransientTransactionContext threadSafeTransientTransactionContextOfEvaluatingProperty = runtimePropertyValueOwner.ThreadSafeTransientTransactionContext;
			documentNode.ForEachRuntimePropertyInSubTree(runtimeProperty => runtimeProperty.CreateMultiplexorForInvalidRuntimeProperty(firstGenerationForValueForDelegate, firstGenerationIgnoringStreamingForValueForDelegate, threadSafeTransientTransactionContextOfEvaluatingProperty));

			DeclarersToUnfold<IThreadSafeInvalidationTarget, T> unfoldDeclarers = null;
			int closedLastGeneration = int.MaxValue;
			RuntimePropertyValueValidity publicationValidity;
			lock (this)
			{
				value = valueToPublish;
				hasComputedValue = true;
				// Declarers are unfolded only while the span is open in live; a closed span is
				// remembered instead.
				if (lastGeneration == int.MaxValue)
				{
					unfoldDeclarers = Mux.GetDeclarersToUnfold();
					if (unfoldDeclarers == null)
					{
						// We don't have any declarers.
						// We may publish the value now.
						publicationState = MakeValueAvailableToOtherThreads();
					}
				}
				else
				{
					closedLastGeneration = lastGeneration;
				}
			}
			if (publicationState != null)
			{
				publicationState.NotifyWaitingThreads();
				return new ComputedValue<T>(valueToPublish, publicationState.Validity);
			}
			if (unfoldDeclarers != null)
			{
				// Unfolding runs outside the lock. The span may close meanwhile, so it is checked
				// again below.
				TriggersToInsert<IThreadSafeInvalidationTarget> triggersToInsert = unfoldDeclarers.Unfold((trigger, target) => trigger.AddRuntimePropertyValueDependencies(target), valueToPublish);
				TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown = null;
				lock (this)
				{
					if (lastGeneration == int.MaxValue)
					{
						// The triggers are inserted and the value published in the same locked
						// step. The triggers that Insert returns for tear-down are removed after
						// the waiters are notified.
						triggersToTearDown = triggersToInsert.Insert();
						publicationState = MakeValueAvailableToOtherThreads();
					}
					else
					{
						closedLastGeneration = lastGeneration;
					}
				}
				if (publicationState != null)
				{
					publicationState.NotifyWaitingThreads();
					if (triggersToTearDown != null)
					{
						triggersToTearDown.TearDown((trigger, target) => trigger.RemoveRuntimePropertyValueDependencies(target));
					}
					return new ComputedValue<T>(valueToPublish, publicationState.Validity);
				}
				// The span closed while unfolding, so the triggers just unfolded are removed and
				// the closed path below is taken.
				triggersToInsert.TearDown((trigger, target) => trigger.RemoveRuntimePropertyValueDependencies(target));
			}
			// Only a closed span can reach this point. A still-open one means no branch above
			// published the value.
			if (closedLastGeneration == int.MaxValue)
			{
				throw new InvalidOperationException("Inconsistent last valid generation");
			}
			// The subtree learns its closed last generation before waiters can see the value.
			documentNode.ForEachRuntimePropertyInSubTree(runtimeProperty => runtimeProperty.PropagateDeterminedLastGenerationInSubTreeToBePublished(closedLastGeneration));
			lock (this)
			{
				publicationState = MakeValueAvailableToOtherThreads();
			}
			publicationState.NotifyWaitingThreads();
			
			publicationValidity = publicationState.Validity;
			// The span is always closed on this path, so the owner is registered unconditionally.
			SessionOverrides.CurrentOverrides.CommandHistory.SnapshotDocumentManager.AssignOwner(this, publicationValidity.FirstGeneration, publicationValidity.LastGeneration);

			return new ComputedValue<T>(valueToPublish, publicationValidity);
		}

		public RuntimePropertyValueInvalidationState ComputeInvalidationState()
		{
			// Derived only from the last generation, the live flag and the last user generation;
			// the first generation does not affect it.
			return RuntimePropertyValueArray.ComputeInvalidationState(lastGeneration, allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread, mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue);
		}

		/// <remarks>
		/// Must be called without holding any lock.
		/// </remarks>
		public void CloseValiditySpanDueToModificationInLive(InvalidationLevel invalidationLevel, RuntimePropertyMultiplexor<T> runtimePropertyMultiplexor, int currentGeneration, bool isStreaming, out TriggersToTearDown<IThreadSafeInvalidationTarget> triggersToTearDown, out IDocumentNode runtimeAttachedSubTree, out int firstValidGeneration, out bool invalidated, out bool invalidatedIfStreamingIsIgnored)
		{
			triggersToTearDown = null;
			runtimeAttachedSubTree = null;
			firstValidGeneration = 0;
			invalidated = false;
			invalidatedIfStreamingIsIgnored = false;
			
			ThreadEvaluatingRuntimeProperty threadEvaluatingRuntimePropertyForDelegate;
			List<ThreadWaitingForRuntimeProperty> threadsWaitingForEvaluationForDelegate;
			ILimitationTarget surroundingLimitationTargetForDelegate;
			
			lock (this)
			{
				RuntimePropertyValueInvalidationState invalidationStateAtStart = ComputeInvalidationState();
				
				// Only NotValidInLive closes an open span, and it ends the span at the previous
				// generation. For example, a modification in generation 15 sets lastGeneration to
				// 14. A span that is already closed is left as it is.
				if (invalidationLevel == InvalidationLevel.NotValidInLive && lastGeneration == int.MaxValue)
				{
					lastGeneration = currentGeneration - 1;
					isLastGenerationLimitedByStreaming = isStreaming;
				}

				// Streaming changes never move the user generation, so they cannot make the
				// user-related flag appear.
				if (!isStreaming)
				{
					mostRecentGenerationAffectedByUserKnownToRuntimePropertyValue = currentGeneration;
				}

				RuntimePropertyValueInvalidationState invalidationStateAfterMofication = ComputeInvalidationState();
			
				// Only bits newly raised by this modification count.
				RuntimePropertyValueInvalidationState statePropertyPropagatedByModification = (RuntimePropertyValueInvalidationState)((uint)~invalidationStateAtStart & (uint)invalidationStateAfterMofication);
				
				// For a published value the result is reported through the out parameters.
				// Triggers are fetched only when the value is a document node, and nothing is
				// propagated to waiters.
				if (threadEvaluatingRuntimeProperty == null)
				{
					// This property is no longer evaluating. Fetch the triggers.
					invalidated = (statePropertyPropagatedByModification & RuntimePropertyValueInvalidationState.Invalid) != 0;
					invalidatedIfStreamingIsIgnored = (statePropertyPropagatedByModification & RuntimePropertyValueInvalidationState.InvalidDueToUserOrDetached) != 0;
					if (invalidated)
					{
						firstValidGeneration = firstGeneration;
						runtimeAttachedSubTree = value as IDocumentNode;
						if (runtimeAttachedSubTree != null)
						{
							triggersToTearDown = runtimePropertyMultiplexor.FetchAndClearTriggers();
						}
					}
					return;
				}

				// Still evaluating, but no new invalidation bits, so nobody needs to hear about
				// it.
				if (statePropertyPropagatedByModification == RuntimePropertyValueInvalidationState.None)
				{
					return;
				}
				
				threadEvaluatingRuntimePropertyForDelegate = threadEvaluatingRuntimeProperty;
				
				threadsWaitingForEvaluationForDelegate = threadEvaluatingRuntimeProperty.GetWaitingThreadsThatStillIsInValiditySpan(firstGeneration, lastGeneration);
			}
			
			// The captured evaluating state is used after the lock is released, so the calls it
			// leads to take no lock of this value.
			surroundingLimitationTargetForDelegate = threadEvaluatingRuntimePropertyForDelegate.SurroundingLimitationTarget;
			if (surroundingLimitationTargetForDelegate != null)
			{
				surroundingLimitationTargetForDelegate.PropagateValiditySpanClosedDueToModificationInLive(currentGeneration, isStreaming);
			}
			
			PropagateValiditySpanClosedDueToModificationInLiveToWaitingThreads(threadsWaitingForEvaluationForDelegate, currentGeneration, isStreaming);
		}

		/// <summary>
		/// Tells each waiter that is still inside the span about the modification. A null list does
		/// nothing.
		/// </summary>
		private static void PropagateValiditySpanClosedDueToModificationInLiveToWaitingThreads(List<ThreadWaitingForRuntimeProperty> waitingThreadsThatStillIsInValiditySpan, int currentGeneration, bool isStreaming)
		{
			if (waitingThreadsThatStillIsInValiditySpan != null)
			{
				foreach (var threadWaitingForRuntimeProperty in waitingThreadsThatStillIsInValiditySpan)
				{
					threadWaitingForRuntimeProperty.PropagateValiditySpanClosedDueToModificationInLive(currentGeneration, isStreaming);
				}
			}
		}

		/// <remarks>
		/// Must be called without holding any lock.
		/// </remarks>
		public void PropagateValiditySpanDueToModificationInLive(int currentGeneration, bool isStreaming)
		{
			// Unlike CloseValiditySpanDueToModificationInLive, a non-streaming change clears the
			// live flag instead of recording the user generation. Only a value that is being
			// computed is affected.
			ILimitationTarget surroundingLimitationTargetForDelegate;
			List<ThreadWaitingForRuntimeProperty> threadsWaitingForEvaluationForDelegate;
			RuntimePropertyValueValidity validity;
			lock (this)
			{
				if (threadEvaluatingRuntimeProperty == null)
				{
					// This runtime property has a value that is valid. It shouldn't have been asked to publish in live.
					return;
				}
				RuntimePropertyValueInvalidationState invalidationStateBeforeChange = ComputeInvalidationState();
				if (lastGeneration == int.MaxValue)
				{
					lastGeneration = currentGeneration - 1;
					isLastGenerationLimitedByStreaming = isStreaming;
				}
				if (!isStreaming)
				{
					allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;
				}
				RuntimePropertyValueInvalidationState invalidationStateAfterChange = ComputeInvalidationState();

				if (invalidationStateBeforeChange == invalidationStateAfterChange)
				{
					// Unchanged.
					return;
				}
				
				// The targets to notify and the validity are captured while the lock is held, and
				// all callbacks run after it is released.
				surroundingLimitationTargetForDelegate = threadEvaluatingRuntimeProperty.SurroundingLimitationTarget;
				threadsWaitingForEvaluationForDelegate = threadEvaluatingRuntimeProperty.GetWaitingThreadsThatStillIsInValiditySpan(firstGeneration, lastGeneration);
				validity = CreateValidity();
			}

			// We cannot do the callback while holding our lock: This will bring in the risk for a dead lock.
			runtimePropertyValueOwner.OnRuntimePropertyValueInvalidationStateChanged(validity.LastGeneration, validity.IsValidInLiveIgnoringStreaming, ref runtimePropertyValueInvalidationState);

			if (surroundingLimitationTargetForDelegate != null)
			{
				surroundingLimitationTargetForDelegate.PropagateValiditySpanClosedDueToModificationInLive(currentGeneration, isStreaming);
			}

			PropagateValiditySpanClosedDueToModificationInLiveToWaitingThreads(threadsWaitingForEvaluationForDelegate, currentGeneration, isStreaming);
		}

		protected override void RemoveAndDispose()
		{
			// As we have a live mux lock it is fine to call even if the computation is in place
			runtimePropertyValueOwner.Remove(this, ref runtimePropertyValueInvalidationState);

			T valueForDelegate;
			lock (this)
			{
				valueForDelegate = value;
			}

			// Node values are shared by owners, and the subtree is disposed only when the last
			// owner goes. Other values are disposed only if they implement
			// IDisposableRuntimePropertyValue.
			INode valueAsINode = valueForDelegate as INode;
			if (valueAsINode != null)
			{
				NodeState nodeState = valueAsINode.NodeState;
				nodeState.RemoveOwner(this);
				if (nodeState.OwnerCount == 0)
				{
					valueAsINode.DisposeRuntimeAttachedSubTree();
				}
			}
			else
			{
				IDisposableRuntimePropertyValue valueAsIDisposableRuntimePropertyValue = valueForDelegate as IDisposableRuntimePropertyValue;
				if (valueAsIDisposableRuntimePropertyValue != null)
				{
					valueAsIDisposableRuntimePropertyValue.Dispose();
				}
			}

			CorePerformanceCounters.DocumentModelFramework.RuntimePropertyValueDisposed();
		}

		protected override ISharedComponent ToSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// The shared copy keeps the computed generation, the multiplexor, the first generation
			// and the value; the last generation is not passed on.
			return new SharedRuntimePropertyValue<T>(ComputedInGeneration, Mux, firstGeneration, value, sharedComponentFactory);
		}

		protected override ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Always throws, because a non-shared value cannot be unshared again.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
		}

		public void RemoveDueToException()
		{
			// The owner removes this value first, and the span is emptied afterwards.
			runtimePropertyValueOwner.RemoveDueToException(this, ref runtimePropertyValueInvalidationState);
			
			List<ThreadWaitingForRuntimeProperty> threadsThatWillLoseTheirValidity;
			int computedInGen = ComputedInGeneration;
			
			lock (this)
			{
				// Makes the span empty with a length of -1, the smallest allowed. For example, a
				// value computed in generation 7 becomes [8, 7].
				firstGeneration = computedInGen + 1;
				firstGenerationIgnoringStreaming = computedInGen + 1;
				allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;				
				lastGeneration = computedInGen;
				isLastGenerationLimitedByStreaming = false;
				// The fields are overwritten before this check, so it throws only after the span
				// has been emptied.
				if (threadEvaluatingRuntimeProperty == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to remove a computing runtime property value that has a value.");
				}
				// Every waiter is removed, since none can be in the empty span, and all of them
				// are notified outside the lock.
				threadsThatWillLoseTheirValidity = threadEvaluatingRuntimeProperty.ExtractWaitingThreads();
			}
			
			NotifyThreadsNoLongerInValiditySpan(threadsThatWillLoseTheirValidity);
		}

		/// <summary>
		/// Satisfies IRuntimePropertyValueState&lt;T&gt; by returning this instance.
		/// </summary>
		public RuntimePropertyValue<T> RuntimePropertyValue
		{
			[DebuggerStepThrough]
			get { return this; }
		}
	}
}
