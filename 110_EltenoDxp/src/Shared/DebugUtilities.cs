/*
 * Pauses the current process for up to five minutes. It polls once a second for a debugger to
 * attach, then breaks into it.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Elteno.Dxp.Shared
{
    public class DebugUtilities
    {
        [Obsolete("Do not commit a call to this method")]
        public static void WaitForDebuggerLaunch()
        {
            Process currentProcess = Process.GetCurrentProcess();

            Console.WriteLine(string.Format("Waiting for debugger to attach to process {0}, pausing execution", currentProcess.Id));

            // If no debugger attaches before this deadline, the loop ends and execution resumes
            // without breaking.
            DateTime exitTime = DateTime.Now.AddMinutes(5);
            while (DateTime.Now < exitTime)
            {
                if (Debugger.IsAttached)
                {
                    Console.WriteLine("Debugger is attached. resuming execution!");
                    Debugger.Break();
                    break;
                }

                Thread.Sleep(1000);
            }
        }
    }
}
