/*
 * Holds one shared AutomationServicesPerformance instance for the "Elteno Automation Services"
 * category and installs or removes that category's counters. InstallCounters deletes the category
 * and, unless uninstalling, registers it again with the list from GetCounterCreationData.
 * CreateCounters opens the producers on the shared instance.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal static class AutomationServicesPerformanceCounters
    {
        internal static AutomationServicesPerformance AutomationServices => Performance;

        private const string CategoryDesc = "Runtime statistics on the Automation Services functionality in Elteno";

        /// <summary>
        /// Created once per process. Every caller of AutomationServices gets this same instance, so
        /// its counter producers and NoMoreActiveJobs event are shared.
        /// </summary>
        private static readonly AutomationServicesPerformance Performance = new AutomationServicesPerformance("Elteno Automation Services");

        /// <summary>
        /// Removes any existing Automation Services performance counters and installs them again unless uninstalling.
        /// </summary>
        internal static Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
        {
            var counterCreationDataCollections = new Dictionary<string, CounterCreationDataCollectionWrapper>();

            // Categories are handled only on Windows; on other platforms an empty dictionary is
            // returned.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Deleting first means a reinstall starts from an empty category, and for
                // Uninstall the delete is all that happens.
                PerformanceCounterUtils.DeleteCategory("Elteno Automation Services");

                if (availability != AvailabilityLevel.Uninstall)
                {
                    CounterCreationDataCollectionWrapper counterData = AutomationServicesPerformance.GetCounterCreationData(availability);
                    PerformanceCounterUtils.CreateCountersToInstall("Elteno Automation Services", CategoryDesc, counterData);
                    // The dictionary maps the installed category name to its counter list, and it
                    // stays empty for Uninstall.
                    counterCreationDataCollections.Add("Elteno Automation Services", counterData);
                }
            }
            return counterCreationDataCollections;
        }

        internal static void CreateCounters()
        {
            AutomationServices.CreateCounters();
        }
    }
}
