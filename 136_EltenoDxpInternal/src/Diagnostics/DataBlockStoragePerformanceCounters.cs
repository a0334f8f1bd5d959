using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Diagnostics;

/// <summary>
/// This is the performance counter wrapper that manages the performance data for the Data Block Storage in the Data Layer
/// </summary>
internal static class DataBlockStoragePerformanceCounters
{
	/// <summary>
	/// One shared instance serves the whole process. Its counters stay null until CreateCounters is
	/// called.
	/// </summary>
	static readonly DataBlockStoragePerformance dataBlockStoragePerformance = new("Elteno Data Block Storage");
	internal static DataBlockStoragePerformance DataBlockStorage{get => dataBlockStoragePerformance; }

	// Initialize and install counters
	private const string CategoryDesc = "Runtime statistics on the data block storage functionality in Elteno.";

	/// <summary>
	/// Outside Windows nothing is deleted and an empty dictionary is returned.
	/// </summary>
	internal static System.Collections.Generic.Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
	{
		System.Collections.Generic.Dictionary<string, CounterCreationDataCollectionWrapper> performanceObjectsToInstall = new();
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			// The category is always deleted first, so an install replaces earlier counters.
			// Uninstall stops after the delete.
			PerformanceCounterUtils.DeleteCategory("Elteno Data Block Storage");

			if (availability != AvailabilityLevel.Uninstall)
			{
				CounterCreationDataCollectionWrapper dataBlockCollection = DataBlockStoragePerformance.GetCounterCreationData(availability);
				PerformanceCounterUtils.CreateCountersToInstall("Elteno Data Block Storage", CategoryDesc, dataBlockCollection);

				// Add them to the dictionary of the performance objects and their counters that have been installed
				performanceObjectsToInstall.Add("Elteno Data Block Storage", dataBlockCollection);
			}
		}
		return performanceObjectsToInstall;
	}

	internal static void CreateCounters()
	{
		DataBlockStorage.CreateCounters();
	}
}
