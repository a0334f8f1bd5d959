/*
 * Publishes application-level diagnostic counters for bookmarks, scripts, action mod scripts,
 * export rendering, dispose trackers and WebSocket control invalidation. GetCounterCreationData
 * builds the counter definitions for an availability level, and the constructor hands the set
 * built for AvailabilityLevel.All to the PerformanceObject base. CreateCounters must then run to
 * fill the producer fields; until it does, each update method finds its field null and changes
 * nothing. Most update methods increment or decrement one producer. The two average timing methods
 * feed a ten-sample moving average, and the longest-duration method feeds a helper; in each case
 * the result overwrites the counter's raw value.
 */
using System;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class ApplicationPerformance : PerformanceObject
    {
        /// <summary>
        /// Most of these strings are counter names used twice: once to define the counter in
        /// GetCounterCreationData and once to create its producer in CreateCounters. Sharing the
        /// constant keeps the two sites on the same name.
        /// </summary>
        private const string BookmarkValidityChecks = "# bookmark validity checks";
        private const string BookmarkSyncs = "# bookmark syncs";
        private const string BookmarkCacheCount = "# bookmark caches";
        private const string ScriptExecutions = "# active script executions";
        private const string AccumulatedScriptExecutions = "Acc # script executions";
        private const string ActionModScriptExecutions = "# active action mod script executions";
        private const string AccumulatedActionModScriptExecutions = "Acc # action mod script executions";
        private const string LongestModExecutionTime = "The longest execution time of a script in a mod in the last day";
        private const string AccumulatedActionModScriptFailures = "Acc # action mod script execution failures";
        private const string ActionModHeapUsage = "# bytes currently allocated on heap by action mod script runtime";

        private const string ExportRenderingEngineRegisteredPackageCount =
            "Current # export rendering packages registered with the Export Rendering Engine";

        private const string ExportRenderingEngineRenderingPackageCount =
            "Current # export rendering packages being actively rendered by a renderer in the Export Rendering Engine";

        private const string AverageSheetExportRenderSetupMs = "Average ms to setup a sheet for export rendering";
        private const string AverageSheetExportRenderMs = "Average ms to render a sheet for export (incl. setup)";
        private const string DisposeTrackerFinalizedDesc = "# objects that have been finalized before the associated resources have been released";

        private const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;

        /// <summary>
        /// Producers filled by CreateCounters. Each stays null until then, which is why every
        /// update method reaches them through a null check.
        /// </summary>
        private PerformanceCounterValueProducer bookmarkApplications;
        private PerformanceCounterValueProducer bookmarkValidityCheck;
        private PerformanceCounterValueProducer bookmarkSyncs;
        private PerformanceCounterValueProducer bookmarkCacheCount;
        private PerformanceCounterValueProducer scriptExecutionsCount;
        private PerformanceCounterValueProducer accumulatedScriptExecutionsCount;
        private PerformanceCounterValueProducer exportRenderingEngineRegisteredPackageCount;
        private PerformanceCounterValueProducer exportRenderingEngineRenderingPackageCount;
        private PerformanceCounterValueProducer averageSheetExportRenderSetupMs;
        private PerformanceCounterValueProducer averageSheetExportRenderMs;
        private PerformanceCounterValueProducer disposeTrackerFinalizedCount;
        private PerformanceCounterValueProducer disposeTrackerCount;
        /// <summary>
        /// Ten-sample moving averages whose results are written into the two average-ms producers.
        /// They are also created in CreateCounters, right after their producers.
        /// </summary>
        private AverageCounter averageSheetExportRenderSetupMsAverageCounter;
        private AverageCounter averageSheetExportRenderMsAverageCounter;
        private PerformanceCounterValueProducer webSocketReconnectWebControlInvalidateCount;
        private PerformanceCounterValueProducer actionModScriptExecutionCount;
        private PerformanceCounterValueProducer accumulatedActionModScriptExecutionCount;
        private PerformanceCounterValueProducer longestActionModScriptExecutionTime;
        /// <summary>
        /// Built with a one-day span in CreateCounters. The value returned by its Add becomes the
        /// raw value of longestActionModScriptExecutionTime.
        /// </summary>
        private WorstCaseSinceCounter longestActionModScriptExecutionTimeCounter;
        private PerformanceCounterValueProducer accumulatedActionModScriptFailures;
        private PerformanceCounterValueProducer actionModHeapUsage;

        /// <summary>
        /// Passes the definitions for AvailabilityLevel.All to the base. Producers are not created
        /// here, so CreateCounters has to be called afterwards.
        /// </summary>
        [DoNotUseOutsideAssembly]
        public ApplicationPerformance(string categoryName) : base(categoryName,
            GetCounterCreationData(AvailabilityLevel.All))
        { }

        /// <summary>
        /// Adds definitions cumulatively by level. The dispose tracker finalization counter needs
        /// at least ServerOnly, and the rest need at least Detailed. A level below both yields an
        /// empty collection, and the checks depend on the enum's numeric order.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
        {
            CounterCreationDataCollectionWrapper data = new CounterCreationDataCollectionWrapper();

            if (availability >= AvailabilityLevel.ServerOnly)
            {
                // This definition alone supplies a description string, and it spells out the
                // counter type instead of using the Count alias.
                data.Add(new EltenoCounterCreationData("# dispose tracker finalizations", DisposeTrackerFinalizedDesc,
                    EltenoPerformanceCounterType.Count));
            }

            if (availability >= AvailabilityLevel.Detailed)
            {
                data.Add(new EltenoCounterCreationData("# active dispose trackers", Count));
                data.Add(new EltenoCounterCreationData("# bookmark applications", Count));
                data.Add(new EltenoCounterCreationData(BookmarkValidityChecks, Count));
                data.Add(new EltenoCounterCreationData(BookmarkSyncs, Count));
                data.Add(new EltenoCounterCreationData(BookmarkCacheCount, Count));
                data.Add(new EltenoCounterCreationData(ScriptExecutions, Count));
                data.Add(new EltenoCounterCreationData(AccumulatedScriptExecutions, Count));
                data.Add(new EltenoCounterCreationData(ActionModScriptExecutions, Count));
                data.Add(new EltenoCounterCreationData(AccumulatedActionModScriptExecutions, Count));
                data.Add(new EltenoCounterCreationData(AccumulatedActionModScriptFailures, Count));
                data.Add(new EltenoCounterCreationData(ActionModHeapUsage, Count));
                data.Add(new EltenoCounterCreationData(ExportRenderingEngineRegisteredPackageCount, Count));
                data.Add(new EltenoCounterCreationData(ExportRenderingEngineRenderingPackageCount, Count));
                data.Add(new EltenoCounterCreationData(AverageSheetExportRenderSetupMs, Count));
                data.Add(new EltenoCounterCreationData(AverageSheetExportRenderMs, Count));
                data.Add(new EltenoCounterCreationData("# WebSocket reconnect web control tree invalidate", Count));
            }

            return data;
        }

        /// <summary>
        /// Creates every producer, and must be called before the update methods have any effect.
        /// The first counter is created without an existence flag. Its CategoryExists result is
        /// stored and passed to each later CreatePerformanceCounter call, so the remaining counters
        /// reuse that answer.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void CreateCounters()
        {
            bookmarkApplications = CreatePerformanceCounter("# bookmark applications");
            this.CategoryExists = bookmarkApplications.CategoryExists;

            bookmarkValidityCheck = CreatePerformanceCounter(BookmarkValidityChecks, this.CategoryExists);
            bookmarkSyncs = CreatePerformanceCounter(BookmarkSyncs, this.CategoryExists);
            bookmarkCacheCount = CreatePerformanceCounter(BookmarkCacheCount, this.CategoryExists);
            scriptExecutionsCount = CreatePerformanceCounter(ScriptExecutions, this.CategoryExists);
            accumulatedScriptExecutionsCount = CreatePerformanceCounter(AccumulatedScriptExecutions,
                this.CategoryExists);
            actionModScriptExecutionCount = CreatePerformanceCounter(ActionModScriptExecutions, this.CategoryExists);
            accumulatedActionModScriptExecutionCount = CreatePerformanceCounter(
                AccumulatedActionModScriptExecutions, this.CategoryExists);
            longestActionModScriptExecutionTime = CreatePerformanceCounter(LongestModExecutionTime,
                this.CategoryExists);
            // This helper is not a performance counter itself; it only computes the value written
            // to longestActionModScriptExecutionTime.
            longestActionModScriptExecutionTimeCounter = new WorstCaseSinceCounter(TimeSpan.FromDays(1));
            accumulatedActionModScriptFailures = CreatePerformanceCounter(
                AccumulatedActionModScriptFailures, this.CategoryExists);
            actionModHeapUsage = CreatePerformanceCounter(ActionModHeapUsage, this.CategoryExists);
            exportRenderingEngineRegisteredPackageCount =
                CreatePerformanceCounter(ExportRenderingEngineRegisteredPackageCount, this.CategoryExists);
            exportRenderingEngineRenderingPackageCount =
                CreatePerformanceCounter(ExportRenderingEngineRenderingPackageCount, this.CategoryExists);
            averageSheetExportRenderSetupMs =
                CreatePerformanceCounter(AverageSheetExportRenderSetupMs, this.CategoryExists);

            // The window holds 10 samples, so the reported value is the sum of the last ten
            // durations divided by 10.
            averageSheetExportRenderSetupMsAverageCounter = new AverageCounter(10);

            averageSheetExportRenderMs = CreatePerformanceCounter(AverageSheetExportRenderMs, this.CategoryExists);

            averageSheetExportRenderMsAverageCounter = new AverageCounter(10);
            disposeTrackerFinalizedCount =
                CreatePerformanceCounter("# dispose tracker finalizations", this.CategoryExists);
            disposeTrackerCount = CreatePerformanceCounter("# active dispose trackers", this.CategoryExists);

            webSocketReconnectWebControlInvalidateCount = CreatePerformanceCounter(
                "# WebSocket reconnect web control tree invalidate", this.CategoryExists);
        }

        public void IncrementBookmarkCacheCount()
        {
            bookmarkCacheCount?.Increment();
        }

        public void DecrementBookmarkCacheCount()
        {
            bookmarkCacheCount?.Decrement();
        }

        /// <summary>
        /// The active tracker count moves both ways through this pair, while the finalization count
        /// below is only ever increased.
        /// </summary>
        public void IncreaseDisposeTrackers()
        {
            disposeTrackerCount?.Increment();
        }

        public void DecreaseDisposeTrackers()
        {
            disposeTrackerCount?.Decrement();
        }

        public void IncreaseDisposeTrackerFinalized()
        {
            disposeTrackerFinalizedCount?.Increment();
        }

        public void IncrementBookmarkApplications()
        {
            bookmarkApplications?.Increment();
        }

        public void IncrementBookmarkValidityChecks()
        {
            bookmarkValidityCheck?.Increment();
        }

        public void IncrementBookmarkSyncs()
        {
            bookmarkSyncs?.Increment();
        }

        /// <summary>
        /// Raises both the live and the accumulated script counters. DecrementScriptExecutions
        /// lowers only the live one, so the accumulated counter keeps a running total. The live
        /// counter returns to zero only when every increment is paired with a decrement.
        /// </summary>
        public void IncrementScriptExecutions()
        {
            scriptExecutionsCount?.Increment();
            accumulatedScriptExecutionsCount?.Increment();
        }

        public void DecrementScriptExecutions()
        {
            scriptExecutionsCount?.Decrement();
        }

        /// <summary>
        /// Uses the same live-plus-accumulated pairing as IncrementScriptExecutions, applied to the
        /// action mod counters.
        /// </summary>
        public void IncrementActionModScriptExecutions()
        {
            actionModScriptExecutionCount?.Increment();
            accumulatedActionModScriptExecutionCount?.Increment();
        }

        public void DecrementActionModScriptExecutions()
        {
            actionModScriptExecutionCount?.Decrement();
        }

        /// <summary>
        /// Needs both the producer and the helper. The helper's Add result overwrites the counter's
        /// raw value rather than being added to it.
        /// </summary>
        public void ActionModScriptDuration(long duration)
        {
            if (longestActionModScriptExecutionTime != null && longestActionModScriptExecutionTimeCounter != null)
            {
                longestActionModScriptExecutionTime.RawValue =
                    longestActionModScriptExecutionTimeCounter.Add(duration);
            }
        }

        /// <summary>
        /// Failures are only ever incremented, so this counter accumulates for the life of the
        /// producer.
        /// </summary>
        public void IncrementActionModScriptFailures()
        {
            accumulatedActionModScriptFailures?.Increment();
        }

        /// <summary>
        /// Keeps a running heap total by adding the change between two readings. In the default
        /// unchecked context, the ulong subtraction wraps and the cast restores a signed delta. For
        /// example, current 100 and previous 150 give 2^64 - 50, which casts to -50, so the counter
        /// drops by 50. A zero delta skips the write.
        /// </summary>
        public void ReportActionModHeapUsage(ulong current, ulong previous)
        {
            long diff = (long)(current - previous);
            if (actionModHeapUsage != null && diff != 0)
                actionModHeapUsage.RawValue += diff;
        }

        /// <summary>
        /// Registered and rendering package counts each have an increment and decrement pair. Each
        /// reads as a current count only if the calls are balanced.
        /// </summary>
        public void IncrementExportRenderingEngineRegisteredPackages()
        {
            exportRenderingEngineRegisteredPackageCount?.Increment();
        }

        public void DecrementExportRenderingEngineRegisteredPackages()
        {
            exportRenderingEngineRegisteredPackageCount?.Decrement();
        }

        public void IncrementExportRenderingEngineRenderingPackages()
        {
            exportRenderingEngineRenderingPackageCount?.Increment();
        }

        public void DecrementExportRenderingEngineRenderingPackages()
        {
            exportRenderingEngineRenderingPackageCount?.Decrement();
        }

        /// <summary>
        /// Writes the moving average, not the single duration. With ten earlier samples of 40 ms, a
        /// new 140 ms sample gives (400 + 140 - 40) / 10 = 50.
        /// </summary>
        public void ExportRenderingSetupSheetRender(long duration)
        {
            if (averageSheetExportRenderSetupMs != null)
            {
                averageSheetExportRenderSetupMs.RawValue =
                    averageSheetExportRenderSetupMsAverageCounter.Add(duration);
            }
        }

        /// <summary>
        /// Works the same way as ExportRenderingSetupSheetRender, but over a separate ten-sample
        /// window for whole-sheet render times.
        /// </summary>
        public void ExportRenderingFullSheetRender(long duration)
        {
            if (averageSheetExportRenderMs != null)
            {
                averageSheetExportRenderMs.RawValue = averageSheetExportRenderMsAverageCounter.Add(duration);
            }
        }

        public void WebSocketReconnectWebControlInvalidated()
        {
            webSocketReconnectWebControlInvalidateCount?.Increment();
        }

        /// <summary>
        /// A fixed-size ring of samples with a running sum, giving a moving average at constant
        /// cost per sample.
        /// </summary>
        private class AverageCounter
        {
            int i;
            /// <summary>
            /// Slots start at zero, so until the ring has filled once the average is diluted. With
            /// size 10, a first sample of 50 returns 5.
            /// </summary>
            readonly long[] samples;
            long sum;

            public AverageCounter(int size)
            {
                i = 0;
                samples = new long[size];
            }

            /// <summary>
            /// Subtracts the sample being overwritten from the running sum, stores the new one, and
            /// advances the index with wrap-around. It then returns the integer mean over the full
            /// ring size. The lock keeps sum, slot and index consistent under concurrent callers. A
            /// size of zero would make the first samples[i] access throw.
            /// </summary>
            public long Add(long value)
            {
                lock (this)
                {
                    // With size 10 and ten samples of 50 (sum 500), adding 150 gives 500 + 150 -
                    // 50 = 600, and the method returns 60.
                    sum = sum + value - samples[i];
                    samples[i] = value;
                    i++;
                    if (i == samples.Length)
                    {
                        i = 0;
                    }

                    // Integer division truncates, so a sum of 599 over 10 returns 59.
                    return sum / samples.Length;
                }
            }
        }
    }
}
