/*
 * Forces managed garbage collections and, on Linux, asks the C runtime to return freed native heap
 * memory, logging memory figures before and after. RunTwoGcAndCompact builds on RunTheActualGc,
 * while RunMallocTrim calls libc through NativeMethods only after the Linux check.
 */
using System;
using System.Runtime;
using log4net;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal.Diagnostics
{
	internal static class MemoryInternals
	{
		#region Fields (2)

		private static readonly ILog Log = LogManager.GetLogger(typeof(MemoryInternals));

		private static readonly bool isLinux = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux);

		#endregion

		#region Methods (3)

		/// <summary>
		/// CompactOnce makes the next blocking full collection also compact the large object heap,
		/// after which the runtime resets the setting. When blockingGc is false, the collection may
		/// run in the background and is not compacting.
		/// </summary>
		internal static void RunTheActualGc(bool blockingGc, bool compactOnce)
		{
			if (compactOnce)
			{
				GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
			}
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Default, blockingGc, blockingGc);
		}

		internal static void RunTwoGcAndCompact(string reason, bool blockingGc)
		{
			Log.Info(string.Format("RunTwoGcAndCompact was started (blocking={0}): {1}", blockingGc, reason));

			long memoryBeforeGc = GC.GetTotalMemory(false);
			RunTheActualGc(blockingGc, true);

			long memoryAfterFirstGc = GC.GetTotalMemory(false);

			// Only the blocking path waits for finalizers and collects again, so objects released
			// by finalizers are reclaimed before the final measurement.
			if (blockingGc)
			{
				Log.Debug("First call to GC finished, waiting for pending finalizers.");
				GC.WaitForPendingFinalizers();

				Log.Debug("Run one more GC to collect finalized objects.");
				RunTheActualGc(true, false);

				long memoryAfterSecondGc = GC.GetTotalMemory(false);
				// Example: 200,000,000 bytes before and 150,000,000 after gives 25.0%. Growth
				// gives a negative value, and a starting figure of 0 yields NaN or infinity rather
				// than an exception.
				double percentageChange = 100 * ((double) memoryBeforeGc - memoryAfterSecondGc) / memoryBeforeGc;
				Log.Info(string.Format("RunTwoGcAndCompact finished. LOH was compacted. TotalMemory (.NET allocated bytes) went down {0:0.0}% from {1} to {2} ({3} after first call to GC).", percentageChange, memoryBeforeGc, memoryAfterSecondGc, memoryAfterFirstGc));
			}
			else
			{
				double percentageChange = 100 * ((double) memoryBeforeGc - memoryAfterFirstGc) / memoryBeforeGc;
				Log.Info(string.Format("RunTwoGcAndCompact finished. TotalMemory (.NET allocated bytes) went down {0:0.0}% from {1} to {2}.", percentageChange, memoryBeforeGc, memoryAfterFirstGc));
			}
		}

		internal static void RunMallocTrim(string reason)
		{
			// On non-Linux platforms the method returns without logging.
			if (!isLinux)
			{
				return;
			}
			Log.Info(Localization.FormatInvariant("RunMallocTrim was started: {0}", reason));
			// A pad of 0 asks the trim to keep no extra free space at the top of the heap; the
			// return value is ignored.
			NativeMethods.malloc_trim(0);
			long memoryAfterMallocTrim = GC.GetTotalMemory(false);

			// Only the managed heap size is logged; the native memory released by the trim is not
			// measured.
			Log.Info(string.Format("RunMallocTrim finished. .NET allocated bytes is {0}.", memoryAfterMallocTrim));
		}
		#endregion
		#region Nested classes
		internal static class NativeMethods
		{
#pragma warning disable CA1401 // P/Invokes should not be visible
			[System.Runtime.InteropServices.DllImport("libc", EntryPoint = "malloc_trim")]
			internal static extern int malloc_trim(int pad);
#pragma warning restore CA1401 // P/Invokes should not be visible
		}
		#endregion
	}
}
