/*
 * Collects callbacks during service setup and runs them, in enqueue order, on a new named
 * background thread once the service is closed for modification.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal.Threading;
using System.Threading;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.Services
{
    internal class InitializationService : ReadOnlyService
    {
        private readonly Queue<BackgroundInitilizationCallback> callbacks;

        public InitializationService()
        {
            callbacks = new Queue<BackgroundInitilizationCallback>();
        }

        public delegate void BackgroundInitilizationCallback();

        public void RegisterBackgroundInitializationCallback(
            BackgroundInitilizationCallback callback)
        {
            // Throws once the service is closed or when called off the creating thread, so the
            // queue only grows before the background thread starts.
            ValidateModificationAllowed();
            callbacks.Enqueue(callback);
        }

        internal override void OnClosedForModification()
        {
            base.OnClosedForModification();
            // A new thread is started on each close, and the callbacks run off the creating thread
            // without blocking setup.
            Thread thread = new Thread(PerformBackgroundInitialization);
            BackgroundThread.SetName("Background Initialization Thread", thread);
            thread.Start();
        }

        private void PerformBackgroundInitialization()
        {
            // Callbacks run one after another; an exception from one ends the loop and leaves the
            // rest queued.
            while (callbacks.Count > 0)
            {
                callbacks.Dequeue().Invoke();
            }
        }
    }
}
