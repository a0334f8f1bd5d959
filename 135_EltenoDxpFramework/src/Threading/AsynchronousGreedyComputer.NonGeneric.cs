using System;

using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.Threading
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// An abstraction for a thread that computes the latest triggered job greedily in a one-shot fashion.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class AsynchronousGreedyComputer : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether a valid result is available.
        /// </summary>
        public abstract bool HasValidResult { get; }

        readonly Action<bool> busyUpdater;

        private bool busy = false;

        protected AsynchronousGreedyComputer(Action<bool> busyUpdater, ISystem systemWindowsForms)
        {
            SystemWindowsForms = systemWindowsForms;
            this.busyUpdater = busyUpdater;
        }

        public bool Busy
        {
            get => busy;
            // The callback runs only when the value changes, and on whatever thread sets it.
            protected set
            {
                if (value == busy)
                    return;

                busyUpdater.Invoke(busy = value);
            }
        }

        protected ISystem SystemWindowsForms { get; set; }

        /// <summary>
        /// Cancels the computer and removes all it's references.
        /// </summary>
        public abstract void Dispose();
    }
}
