using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// This is wrapper that manages performance data related to the data access cache.
	/// </summary>
	internal static class DataAccessCachePerformanceCounters
{
		// Initialize and install counters
		private const string CategoryDesc = "Runtime statistics pertaining to the data access cache in Elteno.";

		// Default call to start off our counters.
		private static readonly DataAccessCachePerformanceData PerformanceData = new DataAccessCachePerformanceData("Elteno Data Access Cache");

		static internal DataAccessCachePerformanceData DataAccessCachePerformanceData { get { return PerformanceData; } }

		/// <summary>
		/// Outside Windows nothing is deleted and an empty dictionary is returned.
		/// </summary>
		static internal Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
		{
			Dictionary<string, CounterCreationDataCollectionWrapper> performanceObjectsToInstall = new();
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The category is always deleted first, so an install replaces any earlier
				// counters. Uninstall stops right after the delete.
				PerformanceCounterUtils.DeleteCategory("Elteno Data Access Cache");

				if (availability != AvailabilityLevel.Uninstall)
				{
					CounterCreationDataCollectionWrapper dataAccessCacheCollection = DataAccessCachePerformanceData.GetCounterCreationData(availability);
					PerformanceCounterUtils.CreateCountersToInstall("Elteno Data Access Cache", CategoryDesc, dataAccessCacheCollection);

					// Add them to the dictionary of the performance objects and their counters that have been installed
					performanceObjectsToInstall.Add("Elteno Data Access Cache", dataAccessCacheCollection);
				}
			}
			return performanceObjectsToInstall;
		}

		static internal void CreateCounters()
		{
			DataAccessCachePerformanceData.CreateCounters();
		}
	}
}
