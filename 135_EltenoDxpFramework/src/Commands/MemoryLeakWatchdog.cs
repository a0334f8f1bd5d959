/*
 * Records objects through weak references, together with the local time they were recorded and a
 * seconds count, so a later check can see whether each one has been garbage collected. An optional
 * strong Reference slot can keep such an object alive. A static logger and a static list of these
 * records sit beside three static entry points.
 */
using System;
using System.Collections.Generic;

using log4net;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class DeadObject
    {
        /// <summary>
        /// The weak reference lets the object be collected, while Reference is a separate strong
        /// slot that keeps it alive whenever it is set.
        /// </summary>
        private WeakReference weakReference;
        private object reference;
        private DateTime time;
        private int secondsUncollected;

        /// <summary>
        /// Defaults the seconds count to 1.
        /// </summary>
        public DeadObject(object obj) : this(obj, 1)
        {
        }

        public DeadObject(object obj, int secondsUncollected)
        {
            this.weakReference = new WeakReference(obj);
            // Local time at which the record was made.
            this.time = DateTime.Now;
            this.secondsUncollected = secondsUncollected;
        }

        public DateTime Time
        {
            get
            {
                return this.time;
            }
        }

        public WeakReference WeakReference
        {
            get
            {
                return this.weakReference;
            }
        }

        public object Reference
        {
            get
            {
                return this.reference;
            }
            set
            {
                this.reference = value;
            }
        }

        public int SecondsUncollected
        {
            get
            {
                return this.secondsUncollected;
            }
        }
    }

    internal class MemoryLeakWatchdog
    {
        [DoNotUseOutsideAssemblyAttribute]
        internal static ILog log = LogManager.GetLogger(typeof(MemoryLeakWatchdog));

        private static List<DeadObject> deadObjects = new List<DeadObject>();

        public static void Add(object obj)
        {
            return;
        }

        public static void Add(object obj, int seconds)
        {
            return;
        }

        public static void Check()
        {
            return;
        }
    }
}
