/*
 * Groups the performance objects for Elteno's core, threading, visualization, data, application
 * and filtering counter categories behind static properties and manages those categories. On
 * Windows, InstallCounters deletes all six categories and, unless uninstalling, recreates each
 * with its counter list and description. GetCounterCreationData builds the same
 * category-to-counters map without touching the system. CreateCounters opens counter producers on
 * all eight objects, and callers then reach those objects through the properties.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Internal.Diagnostics
{
    internal static class CorePerformanceCounters
    {
        /// <summary>
        /// Each description is registered together with its category name when that category is
        /// installed.
        /// </summary>
        private const string CategoryDesc = "Runtime statistics on the core functionality in Elteno.";
        private const string VisualizationCategoryDesc = "Runtime statistics on visualization events in Elteno.";
        private const string DataCategoryDesc = "Runtime statistics on data events in Elteno.";
        private const string ApplicationCategoryDesc = "Runtime statistics on application events in Elteno.";
        private const string ThreadingCategoryDesc = "Runtime statistics on the threading functionality in Elteno.";
        private const string FilteringCategoryDesc = "Runtime statistics on the filtering functionality in Elteno.";

        /// <summary>
        /// Three of these objects share the "Elteno Core" category, which is why the install
        /// merges their counter lists under that single name.
        /// </summary>
        private static readonly DocumentModelFrameworkPerformance DocumentModelFrameworkPerformance = new DocumentModelFrameworkPerformance("Elteno Core");
        /// <summary>
        /// Each object is built with the name of the category its counters live in, and its counter
        /// list feeds both InstallCounters and GetCounterCreationData.
        /// </summary>
        private static readonly VisualizationPerformance VisualizationPerformance = new VisualizationPerformance("Elteno Visualization");
        private static readonly ThreadingFrameworkPerformance ThreadingFrameworkPerformance = new ThreadingFrameworkPerformance("Elteno Threading");
        private static readonly DataPoolPerformance DataPoolPerformance = new DataPoolPerformance("Elteno Core");
        private static readonly FilterPerformance FilterPerformance = new FilterPerformance("Elteno Filtering");
        private static readonly ApplicationPerformance ApplicationPerformance = new ApplicationPerformance("Elteno Application");
        private static readonly DataPerformance DataPerformance = new DataPerformance("Elteno Data");
        private static readonly StreamPerformance StreamPerformance = new StreamPerformance("Elteno Core");

        /// <summary>
        /// The properties return the same static instances that InstallCounters and CreateCounters
        /// use, so the counters opened there are the ones callers update.
        /// </summary>
        internal static DocumentModelFrameworkPerformance DocumentModelFramework => DocumentModelFrameworkPerformance;
        internal static ThreadingFrameworkPerformance ThreadingFramework => ThreadingFrameworkPerformance;
        internal static VisualizationPerformance Visualization => VisualizationPerformance;
        internal static ApplicationPerformance Application => ApplicationPerformance;
        internal static DataPerformance Data => DataPerformance;
        internal static FilterPerformance Filter => FilterPerformance;
        internal static DataPoolPerformance DataPool => DataPoolPerformance;
        internal static StreamPerformance Stream => StreamPerformance;

        /// <summary>
        /// Removes any existing performance counter categories and installs them again unless uninstalling.
        /// </summary>
        internal static Dictionary<string, CounterCreationDataCollectionWrapper> InstallCounters(AvailabilityLevel availability)
        {
            // On non-Windows platforms no category is deleted or created, and the map is empty.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new Dictionary<string, CounterCreationDataCollectionWrapper>();
            }

            // All six categories are deleted first, even for Uninstall, so each install starts
            // without old counter definitions. "Elteno Core" is deleted only once, although three
            // objects use it.
            PerformanceCounterUtils.DeleteCategory("Elteno Core");
            PerformanceCounterUtils.DeleteCategory("Elteno Threading");
            PerformanceCounterUtils.DeleteCategory("Elteno Visualization");
            PerformanceCounterUtils.DeleteCategory("Elteno Data");
            PerformanceCounterUtils.DeleteCategory("Elteno Application");
            PerformanceCounterUtils.DeleteCategory("Elteno Filtering");

            var counterCreationDataCollections = new Dictionary<string, CounterCreationDataCollectionWrapper>();

            // For Uninstall, the returned map stays empty once the deletions are done.
            if (availability != AvailabilityLevel.Uninstall)
            {
                // The Core list starts as the DocumentModelFramework list, and the DataPool and
                // Stream counters are appended to it. As a result, the Core category is created
                // once and holds all three sets.
                CounterCreationDataCollectionWrapper counterData = DocumentModelFrameworkPerformance.GetCounterCreationData(availability);
                counterData.AddRange(DataPoolPerformance.GetCounterCreationData(availability));
                counterData.AddRange(StreamPerformance.GetCounterCreationData(availability));
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Core", CategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Core", counterData);

                // The variable is reused for each remaining category, and each list is registered
                // and recorded before the next one is fetched.
                counterData = ThreadingFrameworkPerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Threading", ThreadingCategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Threading", counterData);

                counterData = VisualizationPerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Visualization", VisualizationCategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Visualization", counterData);

                counterData = DataPerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Data", DataCategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Data", counterData);

                counterData = ApplicationPerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Application", ApplicationCategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Application", counterData);

                counterData = FilterPerformance.GetCounterCreationData(availability);
                PerformanceCounterUtils.CreateCountersToInstall("Elteno Filtering", FilteringCategoryDesc, counterData);
                counterCreationDataCollections.Add("Elteno Filtering", counterData);
            }
            return counterCreationDataCollections;
        }

        /// <summary>
        /// Builds the same category-to-counters map as InstallCounters, but it does not check the
        /// platform, delete anything or install anything. It also does not special-case Uninstall;
        /// availability is passed straight to each object.
        /// </summary>
        internal static Dictionary<string, CounterCreationDataCollectionWrapper> GetCounterCreationData(AvailabilityLevel availability)
        {
            Dictionary<string, CounterCreationDataCollectionWrapper> counterCreationDataCollections = new Dictionary<string, CounterCreationDataCollectionWrapper>();
            var counterData = DocumentModelFrameworkPerformance.GetCounterCreationData(availability);
            counterData.AddRange(DataPoolPerformance.GetCounterCreationData(availability));
            counterData.AddRange(StreamPerformance.GetCounterCreationData(availability));
            counterCreationDataCollections.Add("Elteno Core", counterData);

            counterData = ThreadingFrameworkPerformance.GetCounterCreationData(availability);
            counterCreationDataCollections.Add("Elteno Threading", counterData);

            counterData = VisualizationPerformance.GetCounterCreationData(availability);
            counterCreationDataCollections.Add("Elteno Visualization", counterData);

            counterData = DataPerformance.GetCounterCreationData(availability);
            counterCreationDataCollections.Add("Elteno Data", counterData);

            counterData = ApplicationPerformance.GetCounterCreationData(availability);
            counterCreationDataCollections.Add("Elteno Application", counterData);

            counterData = FilterPerformance.GetCounterCreationData(availability);
            counterCreationDataCollections.Add("Elteno Filtering", counterData);

            return counterCreationDataCollections;
        }

        /// <summary>
        /// Opens counter producers on all eight objects, and only the threading object takes
        /// whatToLog. The calls mix properties and fields, but both refer to the same static
        /// instances.
        /// </summary>
        internal static void CreateCounters(WhatToLog whatToLog)
        {
            DocumentModelFramework.CreateCounters();
            DataPerformance.CreateCounters();
            DataPool.CreateCounters();
            ThreadingFramework.CreateCounters(whatToLog);
            VisualizationPerformance.CreateCounters();
            ApplicationPerformance.CreateCounters();
            FilterPerformance.CreateCounters();
            StreamPerformance.CreateCounters();
        }
    }
}
