using System.Security.Principal;

namespace Elteno.Dxp.Internal.Diagnostics
{
    /// <summary>
    /// Contains options related to what should be traced.
    /// </summary>
    internal struct WhatToLog
    {
        /// <summary>
        /// If true the application should log thread stats, such as IO wait, High memory allocation, etc.
        /// </summary>
        internal bool LogThreadStats
        {
            // Left false by a default WhatToLog value, so thread stats are logged only when this
            // is set.
            get;
            set;
        }

        /// <summary>
        /// If true the application should log how large the finalizer queue is at the beginning of a session.
        /// </summary>
        internal bool LogFinalizerQueueWait
        {
            // Left false by default, so the finalizer queue size is not logged unless this is
            // enabled.
            get;
            set;
        }

        /// <summary>
        /// If true the application should log statistics about Garbage collector pauses.
        /// </summary>
        internal bool LogGcPauses
        {
            // Left false by default, so GC pause stats are logged only on request.
            get;
            set;
        }
    }
}
