/*
 * Holds a read-only snapshot of one process's identity, CPU time and memory figures, and
 * classifies the process by its main module path. The formatted summary reports memory in whole
 * megabytes.
 */
using System;


namespace Elteno.Dxp.Internal.Diagnostics
{
	internal sealed class ProcessInfo
	{
		internal enum ServiceTypes { EltenoCefBrowser, AutomationServices, WebPlayer, Unknown, Any };
		/// <summary>
		/// Bytes per megabyte. ToString divides by this with integer division, so 1.5 MB of working
		/// set prints as 1.
		/// </summary>
		private const long Mb = (1024L * 1024L);

		public ProcessInfo(int id, string name, long totalCpuTimeSec, long privateMemorySize, long workingSet, long workingSetPeak, string mainModuleFileName)
		{
			Id = id;
			Name = name;
			TotalCpuTimeSec = totalCpuTimeSec;
			PrivateMemorySize = privateMemorySize;
			WorkingSet = workingSet;
			WorkingSetPeak = workingSetPeak;

			ServiceType = GetServiceType(mainModuleFileName);
		}

		/// <summary>
		/// Classifies by substring tests in a fixed order. A null path, or a Worker.Host path with
		/// neither worker marker, yields Unknown. This method never returns Any.
		/// </summary>
		static ServiceTypes GetServiceType(string mainModuleFileName)
		{
			if (mainModuleFileName == null)
			{
				return ServiceTypes.Unknown;
			}

			if (mainModuleFileName.Contains("Elteno.Dxp.Cef.SubProcess.exe"))
			{
				return ServiceTypes.EltenoCefBrowser;
			}
			if (mainModuleFileName.Contains("Elteno.Dxp.Worker.Host"))
			{
				if (mainModuleFileName.Contains("automationservicesworker"))
				{
					return ServiceTypes.AutomationServices;
				}
				else if (mainModuleFileName.Contains("webworker"))
				{
					return ServiceTypes.WebPlayer;
				}
			}

			return ServiceTypes.Unknown;
		}

		public int Id { get; }
		/// <summary>
		/// Unlike the other properties this one is settable, so callers can override the
		/// classification made in the constructor.
		/// </summary>
		public ServiceTypes ServiceType { get; set; }
		public string Name { get; }
		public long TotalCpuTimeSec { get; }
		public long PrivateMemorySize { get; }
		public long WorkingSet { get; }
		public long WorkingSetPeak { get; }

		public override string ToString()
		{
			return String.Format("{0}, ServiceType={1}, PrivateMemorySize={2}MB, WorkingSet={3} (Peak {4}), {5}s", Name, ServiceType, PrivateMemorySize / Mb, WorkingSet / Mb, WorkingSetPeak / Mb, TotalCpuTimeSec);
		}
	}
}
