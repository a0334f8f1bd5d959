using System;
#if !NETCOREAPP || !SF_CEFGLUE_MANAGED
using Xilium.CefGlue;
#endif
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Cef.Loader;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Cef
{
	internal class Program
	{
		#pragma warning disable IDE1006, RCS1213, SA1516, SA1201, SA1600
		[StructLayout(LayoutKind.Sequential)]
		public struct ProcessInformation
		{
			internal IntPtr Reserved1;
			internal IntPtr PebBaseAddress;
			internal IntPtr Reserved2_0;
			internal IntPtr Reserved2_1;
			internal IntPtr UniqueProcessId;
			internal IntPtr InheritedFromUniqueProcessId;
		}

		[DllImport("ntdll.dll")]
		private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessInformation processInformation, int processInformationLength, out int returnLength);
		#pragma warning restore

		private static volatile bool cefProcessExited = false;

		private static int Main(string[] args)
		{
			DebugConsole.WriteLine($"Elteno.Dxp.Cef.SubProcess.exe {string.Join(" ", args)}", DebugConsole.GetColor(SubProcessUtility.GetProcessType(args)));

			var hookedAssemblyResolver = TryInstallAssemblyResolver();
			var argsList = args.ToList();

			#if !NETCOREAPP || !SF_CEFGLUE_MANAGED
			if (CefRuntime.Platform == CefRuntimePlatform.Windows)
			{
				if (argsList.Contains("--type=crashpad-handler"))
				{
					NativeMethods.SetProcessShutdownParameters(0x100, 1);
				}
				else
				{
					NativeMethods.SetProcessShutdownParameters(0x27F, 1);
				}
			}
			#endif

			if (argsList.Remove("--sf-test-runtime-start"))
			{
				string applicationDataFolder;
				if (argsList.Remove("--sf-app-data-folder"))
				{
					applicationDataFolder = Path.GetFullPath(string.Join(" ", argsList));
					Console.WriteLine($"CEF data folder given as: '{applicationDataFolder}'");
					RuntimeOptions.AppDataPath = applicationDataFolder;
				}
				else
				{
					applicationDataFolder = Path.Combine(Path.GetTempPath(), "elteno_cef_tmp_teststart");
					Console.WriteLine($"No CEF data folder given. Defaulting to '{applicationDataFolder}'");
					RuntimeOptions.AppDataPath = applicationDataFolder;
				}

				var startProcessSuccess = Runtime.TestRuntimeStart();
				if (!startProcessSuccess)
				{
					Console.WriteLine("CEF runtime startup test failed");
				}

				return startProcessSuccess ? 0 : 1;
			}

			HighDpiSupport.ForceDpiUnaware = argsList.Remove("--sf-force-dpi-unaware");

			try
			{
				Runtime.Load();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to load CefRuntime: {0}", ex.Message);
				return 1;
			}

			try
			{
				if (Runtime.UseProcessWatchdog)
				{
					StartWatchdog();
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine("Failed to start CEF process watchdog: {0}", exception.Message);
			}

			var processId = Process.GetCurrentProcess().Id;
			var exitCode = 1;

			try
			{
				DebugConsole.WriteLine($"CEF sub process #{processId}: ForceDpiUnaware={HighDpiSupport.ForceDpiUnaware}, AssemblyResolver={hookedAssemblyResolver}");
				exitCode = Runtime.ExecuteSubProcess(argsList.ToArray());
			}
			finally
			{
				DebugConsole.WriteLine($"CEF sub process #{processId} exiting with code {exitCode}");
				cefProcessExited = true;
			}

			return exitCode;
		}

		private static void StartWatchdog()
		{
			var parent = GetParentProcess();
			var current = Process.GetCurrentProcess();

			Console.WriteLine("Starting CEF process watch dog: Parent process {0}", parent.Id);
			var watchdogThread = new Thread(() =>
			{
				while (!cefProcessExited)
				{
					if (parent.WaitForExit(1000))
					{
						if (!cefProcessExited)
						{
							Console.WriteLine($"CEF sub process #{current.Id} about to be killed by watchdog");
							current.Kill();
						}
					}
				}
			})
			{ Name = "CEF Process Watchdog", IsBackground = true };

			watchdogThread.Start();
		}

		private static Process GetParentProcess()
		{
			var handle = Process.GetCurrentProcess().Handle;
			var info = default(ProcessInformation);
			var result = NtQueryInformationProcess(handle, 0, ref info, Marshal.SizeOf(info), out var _);
			if (result == 0)
			{
				var id = ((IntPtr)info.InheritedFromUniqueProcessId).ToInt32();
				return Process.GetProcessById(id);
			}

			throw new InvalidOperationException("Could not determine parent process");
		}

		/// <returns>True if an assembly resolver was installed, false otherwise.</returns>
		private static bool TryInstallAssemblyResolver()
		{
			return false;
		}
	}
}
