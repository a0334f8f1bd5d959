/*
 * Publishes document-model counters such as live generations, nodes, snapshots, runtime property
 * values, triggers, event handlers, finalizer calls and streaming property traffic.
 * GetCounterCreationData builds definitions in cumulative availability tiers, the constructor
 * requests every tier, and CreateCounters binds one value producer per definition. The public
 * methods then either move a live count up and down in Created/Disposed or To/From pairs, add to a
 * running total, or feed a per-second rate. Before CreateCounters runs, the producer fields are
 * null and the null-conditional updates do nothing.
 */
#nullable disable
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class DocumentModelFrameworkPerformance : PerformanceObject
    {
        const string UndoRedoSize = "# bytes in undo/redo stacks on disk";
        const string DocumentGenerationsPerSecond = "# new doc generations/sec";
        const string LiveGenerationsCount = "# live doc generations";
        const string LiveThreadSafeTransientTransactionCount = "# live thread safe transient transactions";
        const string LiveGenerationsCountDesc = "The number of living document generations. That is, generations of the document that are referenced by snapshots.";
        const string StreamingPropertyOnNewValueReceived = "# new values received by streaming properties";
        const string StreamingPropertyOnNewValueReceivedPerSecond = "# new values received by streaming properties/sec";
        const string StreamingPropertyOnNewValueDiscarded = "# new values discarded by streaming properties";
        const string StreamingPropertyOnNewValueDiscardedPerSecond = "# new values discarded by streaming properties/sec";
        const string StreamingPropertyUpdates = "# streaming property updates";
        const string StreamingPropertyUpdatesPerSecond = "# streaming property updates/sec";
        const string AttachedNodesCount = "# attached Nodes";
        const string LiveRuntimePropertyValueCount = "# live RTP values";
        const string LiveRuntimePropertyValueCountDesc = "The number of living runtime property values. This includes those owned by the live document and those owned by snapshots.";
        const string RuntimePropertyInvalidationsPerSecond = "# RTP invalidations/sec";
        const string TriggerCount = "Acc # runtime triggers";
        const string TriggersFiredPerSecond = "# runtime triggers fired/sec";
        const string InternalEventHandlersCalledPerSecond = "# internal events/sec";
        const string InternalEventHandlersCalledPerSecondDesc = "# internal event handlers called/sec";
        const string ExternalEventHandlersCalledPerSecond = "# external events/sec";
        const string ExternalEventHandlersCalledPerSecondDesc = "# external event handlers called/sec";
        const string FinalizerCallsWeb = "# finalizer calls web";
        const string FinalizerCallsApplication = "# finalizer calls application";
        const string FinalizerCallsFramework = "# finalizer calls framework";
        const string FinalizerCallsData = "# finalizer calls data";
        const string FinalizerCallsDatablock = "# finalizer calls datablock";
        const string FinalizerCallsInternal = "# finalizer calls internal";
        const string FinalizerCallsDisposableWeakReference = "# finalizer calls disposable weak reference";

        /// <summary>
        /// Count counters hold a running value that the code raises or lowers. Rate counters use
        /// the RatePerSecond type and are fed the same increments, so they report how often events
        /// occur.
        /// </summary>
        const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;
        const EltenoPerformanceCounterType Rate = EltenoPerformanceCounterType.RatePerSecond;

        PerformanceCounterValueProducer undoRedoSizeBytes;
        PerformanceCounterValueProducer streamingPropertyOnNewValueReceivedCount;
        PerformanceCounterValueProducer streamingPropertyOnNewValueReceivedCountPerSecond;
        PerformanceCounterValueProducer streamingPropertyOnNewValueDiscardedCount;
        PerformanceCounterValueProducer streamingPropertyOnNewValueDiscardedCountPerSecond;
        PerformanceCounterValueProducer streamingPropertyUpdateCount;
        PerformanceCounterValueProducer streamingPropertyUpdateCountPerSecond;
        PerformanceCounterValueProducer documentGenerationsPerSecond;
        PerformanceCounterValueProducer liveDocumentGenerations;
        PerformanceCounterValueProducer liveThreadSafeTransientTransactionContexts;
        PerformanceCounterValueProducer attachedNodesCount;
        /// <summary>
        /// The shared-node, snapshot and master-document producers have no name constants. Their
        /// literal names appear both in GetCounterCreationData and in CreateCounters, and the two
        /// must be kept identical by hand.
        /// </summary>
        PerformanceCounterValueProducer sharedNodesCount;
        PerformanceCounterValueProducer snapshotCount;
        PerformanceCounterValueProducer masterDocumentCount;
        PerformanceCounterValueProducer liveRuntimePropertyValueCount;
        PerformanceCounterValueProducer runtimePropertyInvalidationsPerSecond;
        PerformanceCounterValueProducer triggersFiredPerSecond;
        PerformanceCounterValueProducer internalEventHandlersCalledPerSecond;
        PerformanceCounterValueProducer externalEventHandlersCalledPerSecond;
        PerformanceCounterValueProducer triggerCount;
        PerformanceCounterValueProducer finalizerCallsData;
        PerformanceCounterValueProducer finalizerCallsDatablock;
        PerformanceCounterValueProducer finalizerCallsDisposableWeakReference;
        PerformanceCounterValueProducer finalizerCallsWeb;
        PerformanceCounterValueProducer finalizerCallsInternal;
        PerformanceCounterValueProducer finalizerCallsFramework;
        PerformanceCounterValueProducer finalizerCallsApplication;

		/// <summary>
		/// Passing AvailabilityLevel.All yields all 27 definitions: 1 Minimal, 10 Essential and 16
		/// All.
		/// </summary>
		[DoNotUseOutsideAssembly]
        internal DocumentModelFrameworkPerformance(string categoryName) : base(categoryName, GetCounterCreationData(AvailabilityLevel.All))
        {
        }

		[DoNotUseOutsideAssembly]
		internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
		{
			// The tiers are cumulative because each test uses >=. For example, Essential passes
			// the first two tests and yields 1 + 10 = 11 definitions. All yields 27.
			var collection = new CounterCreationDataCollectionWrapper();
			if (availability >= AvailabilityLevel.Minimal)
			{
				// The master-document counter is the only definition at the Minimal tier.
				collection.Add(new EltenoCounterCreationData("# Master documents", Count));
			}
			// Essential adds the undo/redo size, the node and snapshot counts, and the three
			// count/rate pairs for streaming properties.
			if (availability >= AvailabilityLevel.Essential)
			{
				collection.Add(new EltenoCounterCreationData(UndoRedoSize, Count));
				collection.Add(new EltenoCounterCreationData(AttachedNodesCount, Count));
				collection.Add(new EltenoCounterCreationData("# shared Nodes", Count));
				collection.Add(new EltenoCounterCreationData("# active snapshots", Count));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyOnNewValueReceived, Count));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyOnNewValueReceivedPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyOnNewValueDiscarded, Count));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyOnNewValueDiscardedPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyUpdates, Count));
				collection.Add(new EltenoCounterCreationData(StreamingPropertyUpdatesPerSecond, Rate));
			}
			// All adds the generation, transaction, runtime-property, trigger, event-handler and
			// finalizer counters.
			if (availability >= AvailabilityLevel.All)
			{
				collection.Add(new EltenoCounterCreationData(DocumentGenerationsPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData(LiveThreadSafeTransientTransactionCount, Count));
				collection.Add(new EltenoCounterCreationData(LiveGenerationsCount, LiveGenerationsCountDesc, Count));
				collection.Add(new EltenoCounterCreationData(TriggerCount, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsWeb, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsApplication, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsData, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsDatablock, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsDisposableWeakReference, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsFramework, Count));
				collection.Add(new EltenoCounterCreationData(FinalizerCallsInternal, Count));
				collection.Add(new EltenoCounterCreationData(LiveRuntimePropertyValueCount, LiveRuntimePropertyValueCountDesc, Count));
				collection.Add(new EltenoCounterCreationData(RuntimePropertyInvalidationsPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData(TriggersFiredPerSecond, Rate));
				collection.Add(new EltenoCounterCreationData(InternalEventHandlersCalledPerSecond, InternalEventHandlersCalledPerSecondDesc, Rate));
				collection.Add(new EltenoCounterCreationData(ExternalEventHandlersCalledPerSecond, ExternalEventHandlersCalledPerSecondDesc, Rate));
			}

			return collection;
		}

		[DoNotUseOutsideAssembly]
		internal void CreateCounters()
		{
			// The first counter is created without a flag, and its CategoryExists result is reused
			// for the other 26. This keeps them consistent with a single category check.
			documentGenerationsPerSecond = CreatePerformanceCounter(DocumentGenerationsPerSecond);
			CategoryExists = documentGenerationsPerSecond.CategoryExists;
			liveDocumentGenerations = CreatePerformanceCounter(LiveGenerationsCount, CategoryExists);
			liveThreadSafeTransientTransactionContexts = CreatePerformanceCounter(LiveThreadSafeTransientTransactionCount, CategoryExists);
			attachedNodesCount = CreatePerformanceCounter(AttachedNodesCount, CategoryExists);
			// This literal must match the "# shared Nodes" definition in GetCounterCreationData,
			// and likewise for the two literals that follow.
			sharedNodesCount = CreatePerformanceCounter("# shared Nodes", CategoryExists);
			snapshotCount = CreatePerformanceCounter("# active snapshots", CategoryExists);
			masterDocumentCount = CreatePerformanceCounter("# Master documents", CategoryExists);
			liveRuntimePropertyValueCount = CreatePerformanceCounter(LiveRuntimePropertyValueCount, CategoryExists);
			runtimePropertyInvalidationsPerSecond = CreatePerformanceCounter(RuntimePropertyInvalidationsPerSecond, CategoryExists);
			triggersFiredPerSecond = CreatePerformanceCounter(TriggersFiredPerSecond, CategoryExists);
			internalEventHandlersCalledPerSecond = CreatePerformanceCounter(InternalEventHandlersCalledPerSecond, CategoryExists);
			externalEventHandlersCalledPerSecond = CreatePerformanceCounter(ExternalEventHandlersCalledPerSecond, CategoryExists);
			triggerCount = CreatePerformanceCounter(TriggerCount, CategoryExists);
			finalizerCallsWeb = CreatePerformanceCounter(FinalizerCallsWeb, CategoryExists);
			finalizerCallsApplication = CreatePerformanceCounter(FinalizerCallsApplication, CategoryExists);
			finalizerCallsData = CreatePerformanceCounter(FinalizerCallsData, CategoryExists);
			finalizerCallsDatablock = CreatePerformanceCounter(FinalizerCallsDatablock, CategoryExists);
			finalizerCallsDisposableWeakReference = CreatePerformanceCounter(FinalizerCallsDisposableWeakReference, CategoryExists);
			finalizerCallsInternal = CreatePerformanceCounter(FinalizerCallsInternal, CategoryExists);
			finalizerCallsFramework = CreatePerformanceCounter(FinalizerCallsFramework, CategoryExists);
			undoRedoSizeBytes = CreatePerformanceCounter(UndoRedoSize, CategoryExists);
			streamingPropertyOnNewValueReceivedCount = CreatePerformanceCounter(StreamingPropertyOnNewValueReceived, CategoryExists);
			streamingPropertyOnNewValueReceivedCountPerSecond = CreatePerformanceCounter(StreamingPropertyOnNewValueReceivedPerSecond, CategoryExists);
			streamingPropertyOnNewValueDiscardedCount = CreatePerformanceCounter(StreamingPropertyOnNewValueDiscarded, CategoryExists);
			streamingPropertyOnNewValueDiscardedCountPerSecond = CreatePerformanceCounter(StreamingPropertyOnNewValueDiscardedPerSecond, CategoryExists);
			streamingPropertyUpdateCount = CreatePerformanceCounter(StreamingPropertyUpdates, CategoryExists);
			streamingPropertyUpdateCountPerSecond = CreatePerformanceCounter(StreamingPropertyUpdatesPerSecond, CategoryExists);
		}

		/// <summary>
		/// Uses IncrementBy rather than assigning a value, so the counter is the running sum of
		/// every sizeInBytes passed in. For example, calls with 100 and then 50 leave it 150 above
		/// its starting value.
		/// </summary>
		public void UndoRedoStackSizeChanged(long sizeInBytes)
        {
            undoRedoSizeBytes?.IncrementBy(sizeInBytes);
        }

        /// <summary>
        /// Each streaming property event updates two producers: the total count and its per-second
        /// rate twin. The same applies to the discarded and assigned methods below.
        /// </summary>
        public void StreamingPropertyOnNewValueOccured()
        {
            streamingPropertyOnNewValueReceivedCount?.Increment();
            streamingPropertyOnNewValueReceivedCountPerSecond?.Increment();
        }

        public void StreamingPropertyOnNewValueDiscardedOccured()
        {
            streamingPropertyOnNewValueDiscardedCount?.Increment();
            streamingPropertyOnNewValueDiscardedCountPerSecond?.Increment();
        }

        public void StreamingPropertyAssigned()
        {
            streamingPropertyUpdateCount?.Increment();
            streamingPropertyUpdateCountPerSecond?.Increment();
        }

        /// <summary>
        /// Only a rate counter exists for generation steps, so no running total of steps is kept.
        /// </summary>
        public void DocumentGenerationStepped()
        {
            documentGenerationsPerSecond?.Increment();
        }

        /// <summary>
        /// The trigger count is only ever incremented in this class, so it accumulates for as long
        /// as the counter lives.
        /// </summary>
        public void TriggerCreated()
        {
            triggerCount?.Increment();
        }

        /// <summary>
        /// Each finalizer method bumps its own counter, and none of them is decremented. The values
        /// are therefore cumulative call counts per group.
        /// </summary>
        public void FinalizerCalledApplication()
        {
            finalizerCallsApplication?.Increment();
        }

        public void FinalizerCalledData()
        {
            finalizerCallsData?.Increment();
        }

        public void FinalizerCalledDatablock()
        {
            finalizerCallsDatablock?.Increment();
        }

        public void FinalizerCalledDisposableWeakReference()
        {
            finalizerCallsDisposableWeakReference?.Increment();
        }

        public void FinalizerCalledFramework()
        {
            finalizerCallsFramework?.Increment();
        }

        public void FinalizerCalledInternal()
        {
            finalizerCallsInternal?.Increment();
        }

        public void FinalizerCalledWeb()
        {
            finalizerCallsWeb?.Increment();
        }

        /// <summary>
        /// Feeds the live-generations counter, not snapshotCount. Together with
        /// SnapshotDocumentDisposed, it forms the pair that keeps the live generation count
        /// accurate.
        /// </summary>
        public void SnapshotDocumentCreated()
        {
            liveDocumentGenerations?.Increment();
        }

        /// <summary>
        /// Works as a pair with ThreadSafeTransientTransactionContextDisposed. A missed dispose
        /// call leaves the live transaction count too high.
        /// </summary>
        public void ThreadSafeTransientTransactionContextCreated()
        {
            liveThreadSafeTransientTransactionContexts?.Increment();
        }

        public void ThreadSafeTransientTransactionContextDisposed()
        {
            liveThreadSafeTransientTransactionContexts?.Decrement();
        }

        public void SnapshotDocumentDisposed()
        {
            liveDocumentGenerations?.Decrement();
        }

        /// <summary>
        /// The To/From methods for attached and shared nodes are paired increments and decrements,
        /// so each counter tracks how many nodes are currently in that state.
        /// </summary>
        public void NodeTransitionToAttached()
        {
            attachedNodesCount?.Increment();
        }

        public void NodeTransitionFromAttached()
        {
            attachedNodesCount?.Decrement();
        }

        public void NodeTransitionToShared()
        {
            sharedNodesCount?.Increment();
        }

        public void NodeTransitionFromShared()
        {
            sharedNodesCount?.Decrement();
        }

        /// <summary>
        /// Reads the shared-node counter's current RawValue. If CreateCounters has not run, the
        /// producer is null and the property returns 0.
        /// </summary>
        public long SharedNodesCount
        {
            get { return sharedNodesCount?.RawValue ?? 0; }
        }


        /// <summary>
        /// SnapshotCreated and SnapshotDisposed move the active-snapshots counter. This counter is
        /// separate from the live-generations counter updated by the snapshot-document methods.
        /// </summary>
        public void SnapshotCreated()
        {
            snapshotCount?.Increment();
        }

        public void SnapshotDisposed()
        {
            snapshotCount?.Decrement();
        }

        public void MasterDocumentCreated()
        {
            masterDocumentCount?.Increment();
        }

        public void MasterDocumentDisposed()
        {
            masterDocumentCount?.Decrement();
        }

        public void RuntimePropertyInvalidated()
        {
            runtimePropertyInvalidationsPerSecond?.Increment();
        }

        /// <summary>
        /// Published and disposed runtime property values are paired, so the counter reflects how
        /// many values are currently live.
        /// </summary>
        public void RuntimePropertyValuePublished()
        {
            liveRuntimePropertyValueCount?.Increment();
        }

        public void RuntimePropertyValueDisposed()
        {
            liveRuntimePropertyValueCount?.Decrement();
        }

        /// <summary>
        /// Adds the whole batch in one call. For example, TriggersFired(3) contributes 3 to the
        /// rate, the same as three single increments.
        /// </summary>
        public void TriggersFired(int numberOfTriggers)
        {
            triggersFiredPerSecond?.IncrementBy(numberOfTriggers);
        }

        public void InternalEventHandlerCalled()
        {
            internalEventHandlersCalledPerSecond?.Increment();
        }

        public void ExternalEventHandlerCalled()
        {
            if (internalEventHandlersCalledPerSecond != null)
            {
                externalEventHandlersCalledPerSecond.Increment();
            }
        }
    }
}
