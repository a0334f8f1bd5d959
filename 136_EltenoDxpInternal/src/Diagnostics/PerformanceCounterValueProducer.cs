/*
 * Holds one counter value that code updates with atomic sets and adds. When the category exists
 * and the Windows counter could be created, each new value is also written to that
 * PerformanceCounter. Every instance adds itself to a static list at construction, and the shown
 * code never removes it. Counters returns a copy of that list, and PerformanceCounterReader
 * samples RawValue from such producers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal sealed class PerformanceCounterValueProducer
    {
        private readonly PerformanceCounter counter;
        private bool initialized;
        /// <summary>
        /// Guarded by locking the list itself; both the constructor and Counters take that lock.
        /// </summary>
        private static readonly List<PerformanceCounterValueProducer> Instances = 
            new List<PerformanceCounterValueProducer>();

        private long value;
        private readonly bool categoryExists;

        public PerformanceCounterValueProducer(string categoryName, string counterName, 
            EltenoPerformanceCounterType performanceCounterType,
            bool? categoryExists = null)
        {
            CategoryName = categoryName;
            // A null argument makes PerformanceCounterUtils check whether the category exists; a
            // passed value skips that check.
            this.categoryExists = 
                categoryExists ?? PerformanceCounterUtils.TryExistsCategory(categoryName);
            Name = counterName;
            Type = performanceCounterType;
            if (this.categoryExists)
            {
                try
                {
                    // If creation throws, counter stays null and the value lives only in memory
                    // from then on.
                    counter = PerformanceCounterUtils.GetPerformanceCounter(categoryName, counterName);
                }
                catch (Exception ex)
                {
                    PerformanceCounterUtils.HandleException(ex, "setting up the performance counters",
                        categoryName, counterName);
                }
            }

            // Registration happens even when no Windows counter exists, so Counters also lists
            // producers that are memory-only.
            lock (Instances)
                Instances.Add(this);
        }

        public bool CategoryExists
        {
            get { return categoryExists; }
        }

        public long RawValue
        {
            get { return Interlocked.Read(ref value); }
            set { 
                // The field is stored atomically first, and the same value is then pushed to the
                // Windows counter.
                Interlocked.Exchange(ref this.value, value);
                RawCounterValueWindows = value;
            }
        }

        private long RawCounterValueWindows
        {
            set
            {
                if (counter != null &&
                    RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    try
                    {
                        // The first write runs under a lock on the counter and then sets
                        // initialized; later writes skip the lock.
                        if (initialized)
                        {
                            counter.RawValue = value;
                        }
                        else
                        {
                            lock (counter)
                            {
                                counter.RawValue = value;
                                initialized = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PerformanceCounterUtils.HandleException(ex, "setting performance counter value",
                            counter.CategoryName, counter.CounterName);
                    }
                }
            }
        }

        public void IncrementBy(long delta)
        {
            // Interlocked.Add returns the new total, and that total is what gets written to
            // Windows. For example, a value of 5 followed by IncrementBy(3) stores and writes 8.
            RawCounterValueWindows = Interlocked.Add(ref value, delta);
        }

        public void Increment()
        {
            IncrementBy(1);
        }

        public void DecrementBy(long delta)
        {
            // Adds the negated delta, so DecrementBy(2) from 8 gives 6. The shown code has no
            // lower bound, so the value can drop below zero.
            RawCounterValueWindows = Interlocked.Add(ref value, -delta);
        }

        public void Decrement()
        {
            DecrementBy(1);
        }

        public string CategoryName { get; }

        public string Name { get; }

        public EltenoPerformanceCounterType Type { get; }

        public static IList<PerformanceCounterValueProducer> Counters
        {
            get
            {
                // The copy is taken under the lock, so callers can iterate it while new producers
                // are being added.
                var list = new List<PerformanceCounterValueProducer>();
                lock (Instances)
                {
                    list.AddRange(Instances);
                }

                return list;
            }
        }

    }
}
