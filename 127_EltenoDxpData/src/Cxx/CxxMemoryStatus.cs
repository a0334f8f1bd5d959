/*
 * Reports physical memory totals read from a native call, shared process-wide as one snapshot
 * refreshed at most every three seconds. Current refreshes the snapshot under a lock when it is
 * older than that, otherwise returns the cached one. Derived values such as load percentage and
 * gigabyte figures are computed from the snapshot's two fields.
 */
using System;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx {
	internal class CxxMemoryStatus : IMemoryStatus {
		private const long Gb = 1L << 30;

		private static DateTime latestMemoryStatusTime = DateTime.MinValue;
		private static readonly object latestMemoryStatusLock = new object();
		private static CxxMemoryStatus latestMemoryStatus;

		private CxxMemoryStatus(ulong totalPhys, ulong availPhys) {
			TotalPhys = totalPhys;
			AvailPhys = availPhys;
		}

		public static CxxMemoryStatus Current {
			get {
				lock (latestMemoryStatusLock) {
					var utcNow = DateTime.UtcNow;
					// The first call always refreshes, because the stored time starts at
					// DateTime.MinValue.
					if ((utcNow - latestMemoryStatusTime) > TimeSpan.FromSeconds(3)) {
						ulong totalPhys;
						ulong availPhys;
						NativeMethods.Instance.GetMemoryStatus(out totalPhys, out availPhys);
						latestMemoryStatus = new CxxMemoryStatus(totalPhys, availPhys);
						latestMemoryStatusTime = utcNow;
					}
				}

				return latestMemoryStatus;
			}
		}

		public ulong TotalPhys { get; }

		public ulong AvailPhys { get; }

		public uint MemoryLoad {
			get {
				// Used memory as a whole percentage, truncated: 16 GB total and 4 GB available
				// give 12 * 100 / 16 = 75.
				return (uint) ((TotalPhys - AvailPhys)*100/TotalPhys);
			}
		}

		public void GetMemoryInGb(out double physicalMemory, out double availableMemory) {
			// Gb is 2^30 bytes, so 8,589,934,592 bytes gives 8.0.
			physicalMemory = TotalPhys / (1.0 * Gb);
			availableMemory = AvailPhys / (1.0 * Gb);
		}
	}
}
