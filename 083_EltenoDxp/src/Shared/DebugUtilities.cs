/*
 * Pauses the calling thread until a debugger attaches, checking once a second for up to five
 * minutes. On attach it breaks into the debugger; on timeout, execution simply carries on.
 */
namespace Elteno.Dxp.Shared
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    internal class DebugUtilities
    {
        [Obsolete("Do not commit a call to this method")]
        public static void WaitForDebuggerLaunch()
        {
            Process process = Process.GetCurrentProcess();
            Console.WriteLine($"Waiting for debugger to attach to process {process.Id}, pausing execution");

            DateTime end = DateTime.Now.AddMinutes(5);
            while (DateTime.Now < end)
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine("Debugger is attached. resuming execution!");
                    Debugger.Break();
                    break;
                }

                // Sleeping one second between checks means an attach is noticed within about a
                // second.
                Thread.Sleep(1000);
            }
        }
    }
}
