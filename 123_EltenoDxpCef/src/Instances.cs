using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// A helper for tracking CEF browsers and their owners to make sure they are
    /// properly disposed.
    /// </summary>
    internal static class Instances
    {
        // The browser id has not been assigned yet.
        private const int NotInitialized = -1;

        // Browser instances created in multi-process mode on Windows shares the same
        // life span. This means that the EventHandler passed to CefWindowInfo would
        // recieve OnBeforeClose notification for all closed browsers if one instance
        // is closed. To keep multi-process support compatible with single process,
        // use a single dictionary with instance states.
        private static readonly Dictionary<ICefDisposable, int> instances = new Dictionary<ICefDisposable, int>();

        // WPF controls seemingly does not have a way to track this, but needs the information
        // so they know when the control has been properly detached.
        private static readonly List<ICefDisposable> waitingForDisposal = new List<ICefDisposable>();

        // Once the runtime is shutdown, any OnAfterCreated callbacks should result in an exception.
        private static bool shutdown;

        /// <summary>
        /// Records the browser id for a control registered by OnControlCreated; a repeat call with
        /// the same id is ignored, a different id throws.
        /// </summary>
        public static void OnAfterCreated(ICefDisposable owner, CefBrowser browser)
        {
            lock (instances)
            {
                // Rejects new browsers once Shutdown has started, so the shutdown wait cannot be
                // extended by late arrivals.
                VerifyNotShutdown();

                int id;
                if (!instances.TryGetValue(owner, out id))
                    throw new InvalidOperationException("OnControlCreated not called for the control.");

                if (id != NotInitialized)
                {
                    if (id == browser.Identifier)
                        return;

                    throw new InvalidOperationException("OnAfterCreated already called for the control.");
                }

                RuntimeOptions.DebugLog(() => $"{owner.GetType().FullName} OnAfterCreated #{browser.Identifier}");
                instances[owner] = browser.Identifier;
                // Wakes Shutdown, which waits on this same monitor for the dictionary to change.
                System.Threading.Monitor.PulseAll(instances);
            }
        }

        /// <summary>
        /// Removes the control from tracking; a second call for the same owner throws because the
        /// entry is already gone.
        /// </summary>
        public static void OnBeforeClose(ICefDisposable owner, CefBrowser browser)
        {
            lock (instances)
            {
                if (!instances.Remove(owner))
                    throw new InvalidOperationException("Browser not tracked or already removed.");

                RuntimeOptions.DebugLog(() => $"{owner.GetType().FullName} OnBeforeClose #{browser.Identifier}");

                // A close not preceded by OnDispose is only logged, not rejected.
                if (!waitingForDisposal.Remove(owner))
                    RuntimeOptions.DebugLog(() => $"OnBeforeClose #{browser.Identifier} was not triggered by Dispose");

                if (instances.Count == 0)
                    RuntimeOptions.DebugLog(() => "No instances active");

                // Shutdown polls the count under this lock, so every removal pulses to let it
                // recheck early.
                Monitor.PulseAll(instances);
            }
        }

        /// <summary>
        /// Called when the native control part (EltenoCefControl) is created.
        /// </summary>
        public static void OnControlCreated(ICefDisposable control)
        {
            lock (instances)
            {
                VerifyNotShutdown();
                RuntimeOptions.DebugLog(() => control.GetType().FullName + " OnControlCreated");
                // Dictionary.Add throws if the same control is registered twice.
                instances.Add(control, NotInitialized);
                Monitor.PulseAll(instances);
            }
        }

        /// <summary>
        /// Called when the control is about to be disposed.
        /// </summary>
        public static void OnDispose(ICefDisposable control)
        {
            lock (instances)
            {
                int id;
                if (instances.TryGetValue(control, out id))
                {
                    RuntimeOptions.DebugLog(
                        () => $"OnDispose - Instance #{id} about to be disposed");
                }
                else
                {
                    RuntimeOptions.DebugLog(
                        () => $"OnDispose - The control {control.GetType().FullName} is not tracked");
                }

                // OnDispose may run for an untracked control, but only once per control.
                if (waitingForDisposal.Contains(control))
                    throw new InvalidOperationException("OnDispose already called for the control.");

                waitingForDisposal.Add(control);
            }
        }

        /// <summary>
        /// Waits for browser instances to be properly disposed by their owners.
        /// </summary>
        public static void Shutdown()
        {
            RuntimeOptions.DebugLog(() => "Shutdown - initiated");
            var trash = new List<IDisposable>();

            lock (instances)
            {
                // Set inside the lock so no OnControlCreated or OnAfterCreated can slip in between
                // this and the snapshot below.
                shutdown = true;

                // Remove all instances that are not initialized yet.
                var uninitialized = instances.Where(kvp => kvp.Value == NotInitialized).ToArray();
                foreach (var kvp in uninitialized)
                {
                    // The logged value is always NotInitialized here, so the message shows -1
                    // rather than a real id.
                    RuntimeOptions.DebugLog(() => $"Shutdown - Instance #{kvp.Value} has not been initialized. Ignoring");
                    instances.Remove(kvp.Key);
                }

                if (instances.Count == 0)
                {
                    RuntimeOptions.DebugLog(() => "Shutdown - all instances have been disposed");
                    return;
                }

                // Need to copy the instances to dispose them outside this lock since
                // disposal will also lock the dictionary. The set will be modified during disposal,
                // but the copy will also prevent the enumeration from throwing.
                foreach (var kvp in instances)
                {
                    // Controls already disposing are left alone; disposing them again would make
                    // OnDispose throw.
                    if (waitingForDisposal.Contains(kvp.Key))
                    {
                        RuntimeOptions.DebugLog(() => $"Shutdown - Instance #{kvp.Value} is already waiting for disposal");
                    }
                    else
                    {
                        RuntimeOptions.DebugLog(
                            () => $"Shutdown - Instance #{kvp.Value} has not been disposed. Forcing disposal");

                        trash.Add(kvp.Key);
                    }
                }
            }

            // Dispose runs outside the lock because it calls OnDispose, which takes the same lock.
            RuntimeOptions.DebugLog(() => $"Shutdown - disposing {trash.Count} control(s)");

            foreach (var ct in trash)
                ct.Dispose();

            // Wait for the controls to remove themselves from the collection.
            var deadline = DateTime.Now.AddMilliseconds(30000);
            // Each pass waits at most 100 ms, so the 30 second deadline is checked even if no
            // pulse arrives.
            while (true)
            {
                lock (instances)
                {
                    if (instances.Count == 0)
                    {
                        RuntimeOptions.DebugLog(() => "Shutdown - all instances has been disposed");
                        return;
                    }

                    if (DateTime.Now > deadline)
                        break;

                    System.Threading.Monitor.Wait(instances, 100);
                }
            }

            // Reached only when controls are still tracked after the deadline.
            throw new InvalidOperationException("Disposal of browser controls timed out.");
        }

        private static void VerifyNotShutdown()
        {
            if (shutdown)
                throw new InvalidOperationException("Browser created after runtime shutdown.");
        }
    }
}
