/*
 * Picks how long to wait between streaming data refreshes based on the current CPU load. The
 * constructor reads a default delay and a list of "CPU, DELAY" entries from application settings.
 * It keeps only the valid entries and sorts them by CPU load, highest first. UpdateDelay then
 * takes the delay of the first entry whose threshold the load reaches, or the default if none
 * match. DelayMilliseconds reads that value under the same lock that UpdateDelay writes it under.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using log4net;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Object created by Elteno.Container.")]
    internal sealed class StreamingDataRefreshInterval : IStreamingDataRefreshInterval
    {
        private readonly IReadOnlyList<(int CpuLoad, int DelayMilliseconds)> configuredThrottlingIntervals;
        private readonly int defaultDelayMilliseconds;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StreamingDataRefreshInterval));
        private int delayMilliseconds;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public StreamingDataRefreshInterval()
        {
            this.defaultDelayMilliseconds = Elteno.Dxp.Data.Properties.Settings.Default.StreamingDataDefaultRefreshInterval;
            // Sorting descending makes the first match in UpdateDelay the highest threshold
            // reached, e.g. entries (50, 30000) and (80, 60000) become 80 then 50, so a load of 65
            // skips 80 and gets 30000 ms. ToList runs the lazy parser once, so invalid entries are
            // warned about only at construction.
            this.configuredThrottlingIntervals = ParseThrottlingIntervals()
                .OrderByDescending(x => x.CpuLoad)
                .ToList();
            this.delayMilliseconds = this.defaultDelayMilliseconds;
            // True only when at least one configured entry passed validation.
            this.IsDynamic = this.configuredThrottlingIntervals.Any();

            if (Logger.IsInfoEnabled)
            {
                string configuredIntervalsDescription = string.Join(", ", this.configuredThrottlingIntervals.Select(x => string.Format(CultureInfo.CurrentCulture, "{0} ms when CPU >= {1}%", x.DelayMilliseconds, x.CpuLoad)));
                Logger.InfoFormat("Throttling based on CPU loads: {0}", string.IsNullOrEmpty(configuredIntervalsDescription) ? "None" : configuredIntervalsDescription);
                Logger.InfoFormat("Default refresh interval (ms): {0}", this.defaultDelayMilliseconds);
            }
        }

        /// <summary>
        /// Parses the configured throttling intervals.
        /// </summary>
        /// <returns>Throttling intervals; Cpu load and delay milliseconds. </returns>
        private static IEnumerable<(int CpuLoad, int DelayMilliseconds)> ParseThrottlingIntervals()
        {
            var parts = Elteno.Dxp.Data.Properties.Settings.Default.StreamingDataThrottlingRefreshIntervals;

            foreach (string configuredIntervalDefinition in parts)
            {
                if (string.IsNullOrWhiteSpace(configuredIntervalDefinition))
                {
                    continue;
                }

                // NumberStyles.Integer allows surrounding whitespace, so "50, 30000" parses, and
                // RemoveEmptyEntries turns "50,,30000" into two parts.
                var configuredIntervalParts = configuredIntervalDefinition.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                int cpuLoad, delayMilliseconds;
                // An entry needs exactly two parts, a CPU load from 0 to 100 and a positive delay.
                // Anything else is logged and skipped, while duplicate thresholds are kept.
                if (configuredIntervalParts.Length == 2 &&
                    int.TryParse(configuredIntervalParts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out cpuLoad) &&
                    int.TryParse(configuredIntervalParts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out delayMilliseconds) &&
                    cpuLoad >= 0 && cpuLoad <= 100 &&
                    delayMilliseconds > 0)
                {
                    yield return (cpuLoad, delayMilliseconds);
                }
                else
                {
                    Logger.WarnFormat("Invalid value configured for '{0}': '{1}'. The expected format is 'CPU, DELAY', e.g. '50, 30000' for a 30 second delay when the CPU load is above 50%.", nameof(Elteno.Dxp.Data.Properties.Settings.StreamingDataThrottlingRefreshIntervals), configuredIntervalDefinition);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether throttling intervals are configured.
        /// </summary>
        public bool IsDynamic { get; }

        /// <summary>
        /// Gets the configured delay milliseconds.
        /// </summary>
        public int DelayMilliseconds
        {
            get
            {
                // Shares its lock with the write in UpdateDelay, so readers on other threads see
                // the latest chosen delay.
                lock (this)
                {
                    return this.delayMilliseconds;
                }
            }
        }

        /// <summary>
        /// Updates the delay based on the given CPU load.
        /// </summary>
        public void UpdateDelay(double currentCpuLoad)
        {
            // Stays the default when no entries are configured or the load is below every
            // threshold, e.g. a load of 20 with thresholds 80 and 50.
            var newDelayMilliseconds = this.defaultDelayMilliseconds;
            foreach (var (CpuLoad, DelayMilliseconds) in this.configuredThrottlingIntervals)
            {
                if (currentCpuLoad >= CpuLoad)
                {
                    newDelayMilliseconds = DelayMilliseconds;
                    break;
                }
            }

            lock (this)
            {
                // Logs and assigns only when the interval actually changes, so repeated calls at a
                // steady load stay quiet.
                if (this.delayMilliseconds != newDelayMilliseconds)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "New refresh interval: {0} ms (based on the current {1:##.##}% CPU load).", newDelayMilliseconds, currentCpuLoad);
                    this.delayMilliseconds = newDelayMilliseconds;
                }
            }
        }
    }
}
