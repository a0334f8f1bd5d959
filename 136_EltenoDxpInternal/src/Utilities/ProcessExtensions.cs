/*
 * Adds Process extensions: one lists child processes through a WMI query on the parent id, the
 * other builds a name-and-id label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace Elteno.Dxp.Internal.Utilities
{
	[FriendVisible(true)]
	static class ProcessExtensions
	{
		[DebuggerStepThrough]
		public static IEnumerable<Process> GetChildProcesses(this Process process)
		{
			string queryString = Localization.FormatInvariant("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId={0}", process.Id);
			using (var searcher = new ManagementObjectSearcher(queryString))
			using (var results = searcher.Get())
			{
				foreach (var result in results)
				{
					var childId = Convert.ToInt32(result["ProcessId"]);
					Process childProcess = null;
					try
					{
						childProcess = Process.GetProcessById(childId);
					}
					catch (ArgumentException) { } // Child process has probably finished by now
					if (childProcess != null)
						yield return childProcess;

					// Runs after the yield, so each result is disposed only once the caller asks
					// for the next item.
					result.Dispose();
				}
			}
		}

		public static string GetDisplayName(this Process process)
		{
			// A process named foo with id 42 gives "foo #42".
			return Localization.FormatInvariant("{0} #{1}", process.ProcessName, process.Id);
		}
	}
}
