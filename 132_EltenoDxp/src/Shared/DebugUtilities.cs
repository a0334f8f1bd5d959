using System;
using System.Diagnostics;
using System.Threading;

namespace Elteno.Dxp.Shared
{
    /// <summary>
    /// Helper class for utility methods that are useful while debugging 
    /// </summary>
    internal class DebugUtilities
    {
        /// <summary>
        /// This step can be used as a breakpoint trap.
        /// 
        /// 
        /// After the calling place has been hit, launch the debugger and attach it to this process.
        /// After attaching the debugger call continue to execution again.
        /// </summary>
        /// <remarks>
        /// This code should not be committed into the source tree or left in the code.
        /// It can be used while debugging
        /// </remarks>
        [Obsolete("Do not commit a call to this method", false)]
        public static void WaitForDebuggerLaunch()
        {
            // Polls once a second for up to five minutes, then resumes even if no debugger has
            // attached.
            Process currentProcess = Process.GetCurrentProcess();
            Console.WriteLine($"Waiting for debugger to attach to process {currentProcess.Id}, pausing execution");
            // Uses local wall-clock time, so a clock change during the wait shortens or lengthens
            // it.
            DateTime shouldBeDone = DateTime.Now.AddMinutes(5);
            while (DateTime.Now < shouldBeDone)
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine("Debugger is attached. resuming execution!");
                    // Breaks immediately after attach so execution stops at a known point instead
                    // of running on past the caller.
                    Debugger.Break();
                    break;
                }
                Thread.Sleep(1000);
            }
        }
    }

}
