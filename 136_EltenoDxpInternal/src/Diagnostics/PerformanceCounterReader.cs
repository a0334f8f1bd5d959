/*
 * Wraps one counter source and returns its current value as a float for periodic sampling. On
 * Windows, a reader built with a system PerformanceCounter reads that counter. Otherwise it reads
 * the raw value of a PerformanceCounterValueProducer and, for rate counters, turns the change
 * since the previous read into a per-second rate. Name, category, counter and instance follow the
 * same Windows-or-producer choice. After DisposeCounter, every read returns
 * PerformanceCounterUtils.ErrorValue.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using log4net;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal class PerformanceCounterReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PerformanceCounterReader));

        private readonly PerformanceCounter performanceCounter;
        private readonly PerformanceCounterValueProducer performanceCounterValueProducer;
        private readonly EltenoPerformanceCounterType performanceCounterType;
        private readonly string processInstance;
        /// <summary>
        /// Once set by DisposeCounter it is never cleared, so a reader cannot be reused after
        /// disposal.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// -1 in these two fields marks that no producer sample has been taken yet. The first rate
        /// read therefore returns 0.
        /// </summary>
        private long previousValue = -1;
        private int previousTicks = -1;
        /// <summary>
        /// Leaves the producer, its counter type and processInstance unset, so this reader's
        /// producer-based members depend on the Windows path.
        /// </summary>
        public PerformanceCounterReader(PerformanceCounter performanceCounter, log4net.Core.Level level, 
            int id)
        {
            this.performanceCounter = performanceCounter;
            Level = level;
            Id = id;
        }

        /// <summary>
        /// The counter type is copied from the producer once here; NextValue uses the copy to
        /// decide between a rate and a plain value.
        /// </summary>
        public PerformanceCounterReader(PerformanceCounterValueProducer performanceCounterValueProducer, 
            string processInstance, log4net.Core.Level level, int id)
        {
            this.performanceCounterValueProducer = performanceCounterValueProducer;
            performanceCounterType = this.performanceCounterValueProducer.Type;
            this.processInstance = processInstance;
            Level = level;
            Id = id;
        }

        public float NextValue
        {
            get
            {
                // Checked before anything else, so a disposed reader never touches its counter or
                // producer again.
                if (disposed)
                    return PerformanceCounterUtils.ErrorValue;
                // The system counter is used only on Windows. Elsewhere the producer path runs
                // even when a PerformanceCounter was supplied.
                if (performanceCounter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    try
                    {
                        return performanceCounter.NextValue();
                    }
                    catch (InvalidOperationException) //Counter not initialized yet.
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Failed to read performance counter value for " +
                                      performanceCounter.CategoryName + ";" + performanceCounter.CounterName + ".");
                        }
                    }
                    catch (Exception ex)
                    {
                        PerformanceCounterUtils.HandleException(ex, "reading performance counter value",
                            performanceCounter.CategoryName, performanceCounter.CounterName);
                    }

                    // Both catch branches reach this line, so any read failure yields ErrorValue
                    // instead of an exception.
                    return PerformanceCounterUtils.ErrorValue;
                }
                else
                {
                    // Milliseconds from Environment.TickCount. The elapsed time below is the
                    // difference of two such readings.
                    var currentTicks = Environment.TickCount;
                    var value = performanceCounterValueProducer.RawValue;
                    float result = 0;
                    
                    if (performanceCounterType == EltenoPerformanceCounterType.RatePerSecond)
                    {
                        if (previousTicks != -1)
                        {
                            // The 1000d makes the division floating point. For example, a raw
                            // value rising from 500 to 800 across 2000 ms gives 1000 * 300 / 2000
                            // = 150 per second.
                            result = (float)(1000d * (value - previousValue) / (currentTicks - previousTicks));
                        }
                    }
                    else
                    {
                        // Count and every other non-rate type return the raw value converted to
                        // float.
                        result = value;
                    }

                    // Saved for every counter type, so a RatePerSecond counter gives a real rate
                    // only from its second read onward.
                    previousValue = value;
                    previousTicks = currentTicks;

                    if (CounterName == CounterStrings.WebPlayerCpuPercentageAverage ||
                        CounterName == CounterStrings.NodeCpuPercentageAverage)
                    {
                        if (CounterCategory == CounterStrings.EltenoWebplayer)
                        {
                            // Both average-processor counters are scaled down by 10000 only when
                            // their category is Elteno Webplayer. For example, 550000 becomes 55.
                            result = result / 10000;
                        }
                    }

                    return result;
                }
            }
        }

        public string Name
        {
            get
            {
                if (performanceCounter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return CounterStrings.Format(performanceCounter.CategoryName,
                        performanceCounter.CounterName, 
                        performanceCounter.InstanceName);
                }
                return CounterStrings.Format(performanceCounterValueProducer.CategoryName, performanceCounterValueProducer.Name);
            }
        }

        public string CounterCategory
        {
            get
            {
                if (performanceCounter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return performanceCounter.CategoryName;
                }
                return performanceCounterValueProducer.CategoryName;
            }
        }

        public string CounterName
        {
            get
            {
                if (performanceCounter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return performanceCounter.CounterName;
                }
                return performanceCounterValueProducer.Name;
            }
        }

        public string CounterInstance
        {
            get
            {
                if (performanceCounter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return performanceCounter.InstanceName;
                }
                // Producer-backed readers report the processInstance they were given, or an empty
                // string when it was null.
                return processInstance ?? string.Empty;
            }
        }

        public log4net.Core.Level Level { get; }

        public string Type
        {
            get
            {
                // With no producer, this returns the name of performanceCounterType, which the
                // Windows constructor never assigns and so stays at the enum's default.
                if (performanceCounterValueProducer == null)
                    return performanceCounterType.ToString();
                return EltenoType(performanceCounterValueProducer.Type);
            }
        }

        public int Id { get; }

        /// <summary>
        /// Maps Count to "Integer" and every other type, RatePerSecond included, to "Real".
        /// </summary>
        private static string EltenoType(EltenoPerformanceCounterType type)
        {
            switch (type)
            {
                case EltenoPerformanceCounterType.Count:
                    return "Integer";
                case EltenoPerformanceCounterType.RatePerSecond:
                    return "Real";
                default:
                    return "Real";
            }
        }

        /// <summary>
        /// Disposes the system counter at most once; calling this again only sets disposed again.
        /// The producer is left untouched.
        /// </summary>
        public void DisposeCounter()
        {
            if (disposed == false)
            {
                performanceCounter?.Dispose();
            }
            disposed = true;
        }
    }
}
