/*
 * Tracks Automation Services job activity in performance counters and raises an event when no jobs
 * remain active. GetCounterCreationData lists the eight counter definitions to install,
 * CreateCounters opens a producer for each, and JobStarted, JobFinished, JobsActive and
 * SetCapacity keep them updated. Every update path checks its producer for null, so calls made
 * before CreateCounters change nothing. Changes to the active count and to capacity both go
 * through OnActiveOrCapacityChanged, which keeps available slots equal to capacity minus active
 * jobs.
 */
using System;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class AutomationServicesPerformance : PerformanceObject
    {
        private const EltenoPerformanceCounterType Count = EltenoPerformanceCounterType.Count;
        private PerformanceCounterValueProducer totalJobsStarted;
        private PerformanceCounterValueProducer totalJobsFinished;
        private PerformanceCounterValueProducer successfulJobs;
        private PerformanceCounterValueProducer failedJobs;
        private PerformanceCounterValueProducer canceledJobs;
        private PerformanceCounterValueProducer activeJobs;
        private PerformanceCounterValueProducer availableSlots;
        private PerformanceCounterValueProducer capacitySlots;

        /// <summary>
        /// Raised on every active-count or capacity update that leaves the active counter at 0, not
        /// only when it first drops to 0, so handlers can run several times in a row.
        /// </summary>
        internal event EventHandler<EventArgs> NoMoreActiveJobs;

        /// <summary>
        /// Returns -1 until CreateCounters has run, so callers can tell "no counter" apart from a
        /// real count of 0.
        /// </summary>
        internal int ActiveJobCount => activeJobs == null ? -1 : (int)activeJobs.RawValue;

        [DoNotUseOutsideAssembly]
        internal AutomationServicesPerformance(string categoryName)
            : base(categoryName, GetCounterCreationData(AvailabilityLevel.Uninstall))
        {
        }

        [DoNotUseOutsideAssembly]
        internal static CounterCreationDataCollectionWrapper GetCounterCreationData(AvailabilityLevel availability)
        {
            CounterCreationDataCollectionWrapper counters = new CounterCreationDataCollectionWrapper();

            // Below Full availability the collection stays empty, and no counters are installed
            // for this category.
            if (availability >= AvailabilityLevel.Full)
            {
                counters.Add(new EltenoCounterCreationData("Acc total jobs started", Count));
                counters.Add(new EltenoCounterCreationData("Acc total jobs finished", Count));
                counters.Add(new EltenoCounterCreationData("Acc # successful jobs", Count));
                counters.Add(new EltenoCounterCreationData("Acc # failed jobs", Count));
                counters.Add(new EltenoCounterCreationData("Acc # canceled jobs", Count));
                counters.Add(new EltenoCounterCreationData("# active jobs", Count));
                counters.Add(new EltenoCounterCreationData("# available automation services slots", Count));
                counters.Add(new EltenoCounterCreationData("Automation services slots capacity", Count));
            }

            return counters;
        }

        [DoNotUseOutsideAssembly]
        internal void CreateCounters()
        {
            totalJobsStarted = CreatePerformanceCounter("Acc total jobs started");
            // The first producer's category check is stored and handed to the other seven, so the
            // lookup is done only once.
            CategoryExists = totalJobsStarted.CategoryExists;
            totalJobsFinished = CreatePerformanceCounter("Acc total jobs finished", CategoryExists);
            successfulJobs = CreatePerformanceCounter("Acc # successful jobs", CategoryExists);
            failedJobs = CreatePerformanceCounter("Acc # failed jobs", CategoryExists);
            canceledJobs = CreatePerformanceCounter("Acc # canceled jobs", CategoryExists);
            activeJobs = CreatePerformanceCounter("# active jobs", CategoryExists);
            // These two names are also among the counters that GetCounterCreationData installs.
            availableSlots = CreatePerformanceCounter("# available automation services slots", CategoryExists);
            capacitySlots = CreatePerformanceCounter("Automation services slots capacity", CategoryExists);
        }

        /// <summary>
        /// The active counter is overwritten with the caller's count rather than incremented, so it
        /// always shows whatever the caller last reported.
        /// </summary>
        internal void JobStarted(int noOfExecutingJobs)
        {
            totalJobsStarted?.Increment();
            JobsActive(noOfExecutingJobs);
        }

        /// <summary>
        /// Changing capacity also refreshes available slots, and it can raise NoMoreActiveJobs when
        /// the active count is 0.
        /// </summary>
        internal void SetCapacity(int capacity)
        {
            if (capacitySlots != null)
            {
                capacitySlots.RawValue = capacity;
                OnActiveOrCapacityChanged();
            }
        }

        internal void JobFinished(Status status, int noOfExecutingJobs)
        {
            // A status other than these three updates only the active and finished counters.
            switch (status)
            {
                case Status.Canceled:
                    canceledJobs?.Increment();
                    break;
                case Status.Failed:
                    failedJobs?.Increment();
                    break;
                case Status.Success:
                    successfulJobs?.Increment();
                    break;
            }

            // The active count is updated before the finished total, so a NoMoreActiveJobs handler
            // still sees a finished total that does not include this job.
            JobsActive(noOfExecutingJobs);
            totalJobsFinished?.Increment();
        }

        internal void JobsActive(int noOfExecutingJobs)
        {
            if (activeJobs == null)
                return;

            activeJobs.RawValue = noOfExecutingJobs;

            OnActiveOrCapacityChanged();
        }

        private void OnActiveOrCapacityChanged()
        {
            if (activeJobs != null && activeJobs.RawValue == 0)
            {
                NoMoreActiveJobs?.Invoke(this, EventArgs.Empty);
            }

            if (availableSlots != null)
            {
                // Example: with capacity 4 and 3 active jobs, available slots is 1. When the last
                // job finishes, active becomes 0 and available slots becomes 4.
                availableSlots.RawValue = (capacitySlots.RawValue) - activeJobs.RawValue;
            }
        }
    }
}
