using System;
using System.Diagnostics;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// Helpers for attaching a debugger to the running process.
    /// </summary>
    internal class DebugUtilities
    {
        /// <summary>
        /// Blocks for up to five minutes waiting for a debugger, then returns without breaking if
        /// none attached.
        /// </summary>
        [Obsolete("Do not commit a call to this method")]
        public static void WaitForDebuggerLaunch()
        {
            var process = Process.GetCurrentProcess();
            //Do not commit a call to this method
            Console.WriteLine($"Waiting for debugger to attach to process {process.Id}, pausing execution");
            var stopTime = DateTime.Now.AddMinutes(5);
            // Polls once per second, so attaching is noticed within about a second.
            while (DateTime.Now < stopTime)
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine($"Debugger is attached. resuming execution!");
                    // Breaks once right after attach so the debugger stops here before the caller
                    // continues.
                    Debugger.Break();
                    return;
                }

                System.Threading.Thread.Sleep(1000);
            }
        }
    }
}
