/*
 * Deliberately triggers one of several process-level failures on demand, but only when the
 * CrashIfLoadingCrashwpnowanalysis setting is on. CrashWithConfiguredType is the single entry
 * point. It checks the setting, claims the shared crashing flag under crashingLock, maps the
 * requested number to a case, and starts a background worker thread. That worker waits five
 * seconds and then runs one helper. Some helpers drive the process to fail through stack overflow,
 * memory exhaustion or an unhandled thread exception. Others tie up resources with hung finalizers
 * and Dispose calls, endless threads or endless pool work items. When a helper returns, CrashDone
 * clears the flag so a new call can start.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// A class that allows ways to simulate crashes without intrusion into other code.
    /// All methods are written with CrashIfLoadingCrashwpnowanalysis settings property in mind.
    /// </summary>
    internal static class CrashNow
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CrashNow));

        /// <summary>
        /// Shared by the random choice of crash type and by the managed allocation loop.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Set while a crash type is running, and read or written only under crashingLock, so that
        /// concurrent calls start at most one crash.
        /// </summary>
        private static bool crashing = false;

        /// <summary>
        /// A class that can be used to leave some waste in the garbage collector. 
        /// The finalizer and dispose run in endless loops. Used by crash type 5.
        /// </summary>
        internal class BadDispose : IDisposable
        {
            private readonly int v;

            internal BadDispose(int a)
            {
                v = a;
            }

            /// <summary>
            /// Runs on the finalizer thread and never returns, so once the GC finalizes one
            /// instance, no later finalizer in the process gets to run.
            /// </summary>
            ~BadDispose()
            {
                // This is a bad finalizer....
                var j = v;
                for(;;)
                {
                    j++;
                    Thread.Sleep(1000);
                }
            }

            public void Dispose()
            {
                // This is a bad dispose....
                var j = v;
                // Suppressed before the loop so this instance is never also queued for the hanging
                // finalizer; the calling thread itself then blocks forever.
                GC.SuppressFinalize(this);
                for (;;)
                {
                    j++;
                    Thread.Sleep(1000);
                }
            }
        }

        private static readonly object crashingLock = new object();

        /// <summary>
        /// Returns -1 if the setting is off or a crash is already running, 0 for any number the
        /// switch does not handle, and otherwise the crash type used. The work runs later on its
        /// own thread, so this returns before any failure starts.
        /// </summary>
        internal static int CrashWithConfiguredType(int suggestedType = 0)
        {
            if (!Properties.Settings.Default.CrashIfLoadingCrashwpnowanalysis)
            {
                Log.Info("CrashWithConfiguredType will not crash since CrashIfLoadingCrashwpnowanalysis is not enabled.");
                return -1;
            }

            // Checking and setting the flag in one lock keeps two concurrent callers from both
            // passing; the flag stays set until CrashDone.
            lock(crashingLock)
            {
                if (crashing)
                {
                    Log.Info("CrashWithConfiguredType is in progress.");
                    return -1;
                }
                crashing = true;
            }

            Thread t;
            var type = suggestedType;
            // 10 means pick at random: Next(1, 7) excludes its upper bound, giving 1 to 6.
            // Negative numbers become 0 and reach the default case, as do 8, 9 and anything above
            // 10.
            if(type == 10) {
                type = random.Next(1, 7);
                Log.Info($"CrashWithConfiguredType will use a random crash type {type}.");
            } else if (type < 0)
            {
                type = 0;
            }

            switch (type)
            {
                case 1:
                    Log.Error($"CrashWithConfiguredType called to cause stack overflow (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        // Each worker waits five seconds first, so the caller has returned and
                        // logged before the failure begins.
                        Thread.Sleep(5000);
                        // The argument starts positive and only grows, so the recursion has no
                        // base case and ends in a StackOverflowException, which .NET cannot catch
                        // and which ends the process.
                        CallYourself(1);
                        CrashDone(1);
                    });
                    break;
                case 2:
                    Log.Error($"CrashWithConfiguredType called to cause out of memory by allocating lots of native memory (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        AllocateTooMuch(true);
                        CrashDone(2);
                    });
                    break;
                case 3:
                    Log.Error($"CrashWithConfiguredType called to cause exception on background thread (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        ThrowOnBackgroundThread();
                        CrashDone(3);
                    });
                    break;
                case 4:
                    Log.Error($"CrashWithConfiguredType called to cause out of memory by allocating lots of managed memory (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        AllocateTooMuch(false);
                        CrashDone(4);
                    });
                    break;
                case 5:
                    Log.Error($"CrashWithConfiguredType called to create lots objects with non-terminating finalizers and dispose. This will not crash the application (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        HangFinalizerThreadAndDisposeThreads();
                        CrashDone(5);
                    });
                    break;
                case 6:
                    Log.Error($"CrashWithConfiguredType called to create lots of infinite background threads. This will not crash the application (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        CreateLotsOfInfiniteBackgroundThreads();
                        CrashDone(6);
                    });
                    break;
                case 7:
                    Log.Error($"CrashWithConfiguredType called to create lots of non-terminating jobs and add them to the threadpool. This will not crash the application (crash type {type}).");
                    t = new Thread((state) =>
                    {
                        Thread.Sleep(5000);
                        CreateLotsOfInfiniteThreadPoolThreads();
                        CrashDone(7);
                    });
                    break;
                default:
                    Log.Error($"CrashWithConfiguredType called but with an argument that will not do anything (crash type {type}).");
                    // No thread is started here, so the flag is released directly; without this,
                    // every later call would return -1.
                    CrashDone(0);
                    return 0;
            }

            // A background thread never keeps the process alive at shutdown.
            t.IsBackground = true;
            t.Start();

            return type;
        }

        private static void CreateLotsOfInfiniteThreadPoolThreads()
        {
            // Queues 20,000 work items that each sleep in a loop forever; none completes, so each
            // pool thread that picks one up stays busy.
            for (var j = 0; j < 20000; j++)
            {
                ThreadPool.QueueUserWorkItem((a) =>
                {
                    // This is an infinite loop
                    for (;;)
                    {
                        Thread.Sleep(100);
                    }
                });
            }
        }

        /// <summary>
        /// Runs when a helper returns and clears the flag so a later CrashWithConfiguredType can
        /// start.
        /// </summary>
        private static void CrashDone(int type)
        {
            Log.Info($"CrashWithConfiguredType {type} is done.");
            lock(crashingLock)
            {
                crashing = false;
            }
        }

        private static void CreateLotsOfInfiniteBackgroundThreads()
        {
            // Starts 20,000 threads that each sleep forever; because they are background threads,
            // they do not block process exit.
            for (var j = 0; j < 20000; j++)
            {
                var thread = new Thread((state) =>
                {
                    var ticks = 0;
                    // This is an endless loop
                    for (;;)
                    {
                        ticks++;
                        Thread.Sleep(1000);
                    }
                })
                {
                    IsBackground = true
                };
                thread.Start();
            }
        }

        private static void HangFinalizerThreadAndDisposeThreads()
        {
            var j = 0;

            // The list keeps all 5,000,000 instances alive until the method returns; after that
            // they become collectable, and the first one finalized blocks the finalizer thread.
            var l = new List<BadDispose>(5000000);
            var t = new List<Thread>();

            // Create lots of objects with stupid finalizers
            for (j = 0; j < 5000000; j++)
            {
                l.Add(new BadDispose(j));
            }

            // Create lots of background threads that call stupid dispose methods
            for (j = 0; j < 500; j++)
            {
                // j is declared outside the loop, so this per-iteration copy gives each lambda its
                // own index instead of the shared variable.
                var instanceIndex = j;
                var thread = new Thread((state) =>
                {
                    var badDispose = new BadDispose(instanceIndex);
                    // This call will hang
                    badDispose.Dispose();
                })
                {
                    IsBackground = true
                };
                thread.Start();
                t.Add(thread);
            }
            // Gives the threads a moment to start before CrashDone runs; the threads themselves
            // never finish.
            Thread.Sleep(1000);
        }

        private static int CallYourself(int arg)
        {
            if(arg > 0)
            {
                return CallYourself(arg + 1);
            }
            return 42;
        }

        private static void AllocateTooMuch(bool native)
        {
            // Keeps every allocation referenced so none is freed or collected; the loop has no
            // exit, so only an exception ends it.
            var l = new List<object>();

            for(;;)
            {
                if (native)
                {
                    // Allocates 5,000,000 bytes of unmanaged memory per round, and stores the
                    // pointer without ever releasing it.
                    var i = Marshal.AllocHGlobal(5000000);
                    l.Add(i);
                }
                else
                {
                    var size = l.Count;
                    // Allocates 1,000,000 doubles, 8,000,000 bytes, per round.
                    var d = new double[1000000];
                    l.Add(d);
                    // make sure the jit doesn't optimize away the memory usage
                    for (var j = 0; j < 100; j++)
                    {
                        // Next(0, 999999) yields indices 0 to 999998, and the 100 writes per array
                        // touch its memory.
                        d[random.Next(0, 1000000 - 1)] = random.NextDouble() + size;
                    }
                }
            }
        }

        private static void ThrowOnBackgroundThread()
        {
            var t = new Thread((state) =>
            {
                // This exception is unhandled on its own thread, and by default the runtime
                // terminates the process for that. Start returns at once, so CrashDone(3) follows
                // immediately.
                throw new InvalidOperationException("Oops! Crashed on a background thread!");
            })
            {
                IsBackground = true
            };
            t.Start();
        }
    }
}
