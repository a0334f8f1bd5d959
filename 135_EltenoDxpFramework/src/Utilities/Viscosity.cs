/*
 * Provides named, switchable artificial delays that can be injected at points in processing such
 * as plot rendering or data-view computation. Each named Delay lives in a shared static map, and
 * code at those points calls that Delay's Wait. Wait does nothing until the delay is enabled; once
 * enabled, it sleeps a random time in its range while polling for cancellation. Delays can be
 * looked up, replaced or reset by key, and the typed properties re-read the map on every access so
 * they see replacements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Utilities
{
    internal static class Viscosity
    {
        /// <summary>
        /// Simple class for storing values for when a delay should be added. 
        /// Allow for randomization (between min and max) or 'fixed' delays (min = max)
        /// </summary>
        internal class Delay
        {
            #region Private fields

            private bool enabled;
            private int max;
            private int min;
            #endregion

            #region Constructors

            /// <summary>
            /// New delays start disabled unless enabled is passed. The bounds are stored as given
            /// here, whereas SetDelay rejects a max below min.
            /// </summary>
            public Delay(int min, int max, bool enabled = false)
            {
                this.min = min;
                this.max = max;
                this.enabled = enabled;
            }

            #endregion

            #region Public properties

            public bool Enabled
            {
                get { return enabled; }

                set { enabled = value; }
            }

            public int Max
            {
                get { return max; }
            }

            public int Min
            {
                get { return min; }
            }

            #endregion

            /// <summary>
            /// A fixed delay: min and max are both set to ms.
            /// </summary>
            public void SetDelay(int ms)
            {
                SetDelay(ms, ms);
            }

            public void SetDelay(int min, int max)
            {
                Robustness.ValidateArgumentSatisfiesCondition(min <= max, "max",
                    "max must be greater than or equal to min");
                this.min = min;
                this.max = max;
            }

            public void Wait()
            {
                if (!Enabled)
                {
                    return;
                }

                // Random.Next excludes its upper bound, so the default 3000..6000 range waits 3000
                // to 5999 ms; when Min equals Max it returns Min exactly.
                int waitTime = Randomizer.Next(Min, Max);
                var startTime = DateTime.Now;
                var waitUntil = startTime.AddMilliseconds(waitTime);

                // Sleep until wait time has been expired. Make sure we can be interrupted
                while (DateTime.Now < waitUntil)
                {
                    // Runs the current progress's cancellation check between short 10 ms sleeps
                    // instead of blocking for the whole wait in one sleep.
                    ProgressService.CurrentProgress.CheckCancel();
                    Thread.Sleep(10);
                }
            }
        }

        // Registered viscosity types
        private const string ColumnValuesMaterializationKey = "Column values materialization in filters";
        private const string ExportSheetRenderingKey = "Export sheet rendering";
        private const string PlotCanvasRenderingKey = "Plot Canvas: Rendering";
        private const string PlotDataEvaluationKey = "Plot data evaluation";
        private const string DataViewComputationKey = "Data view computation";
        private const string MruListItemEvaluation = "Mru list item evaulation";

        /// <summary>
        /// Keys are the descriptive strings above. Every registered delay starts from
        /// CreateDefault, so all stay disabled until enabled through the returned Delay or replaced
        /// with SetValue.
        /// </summary>
        private static readonly Dictionary<string, Delay> Map = new Dictionary<string, Delay>
            {
                {ColumnValuesMaterializationKey, CreateDefault()},
                {ExportSheetRenderingKey, CreateDefault()},
                {PlotCanvasRenderingKey, CreateDefault()},
                {PlotDataEvaluationKey, CreateDefault()},
                {DataViewComputationKey, CreateDefault()},
                {MruListItemEvaluation, CreateDefault()}
            };
        private static readonly Random Randomizer = new Random();

        /// <summary>
        /// Each read looks up the map, so after SetValue or Reset callers get the new object; a
        /// Delay reference held from before keeps its old settings.
        /// </summary>
        public static Delay ColumnValuesMaterialization { get { return Map[ColumnValuesMaterializationKey]; } }
        public static Delay ExportSheetRendering { get { return Map[ExportSheetRenderingKey]; } }
        public static Delay PlotCanvasRendering { get { return Map[PlotCanvasRenderingKey]; } }
        public static Delay PlotDataEvaluation { get { return Map[PlotDataEvaluationKey]; } }
        public static Delay DataViewComputation { get { return Map[DataViewComputationKey]; } }

        /// <summary>
        /// This uses the Dictionary indexer, so an unregistered key throws KeyNotFoundException.
        /// </summary>
        internal static Delay GetValue(string key)
        {
            return Map[key];
        }

        /// <summary>
        /// Returns the live map itself, not a copy.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, Delay>> GetValues()
        {
            return Map;
        }
        
        /// <summary>
        /// Resets every registered delay back to its default, disabled value.
        /// </summary>
        internal static void Reset()
        {
            // Enumerates a snapshot so that writing into Map inside the loop does not disturb the
            // enumeration.
            foreach (var item in GetValues().ToArray())
            {
                Map[item.Key] = CreateDefault();
            }
        }

        /// <summary>
        /// Adds a new key or replaces the Delay for an existing one.
        /// </summary>
        internal static void SetValue(string key, Delay value)
        {
            Map[key] = value;
        }

        private static Delay CreateDefault()
        {
            // 3000 to 6000 ms, disabled.
            return new Delay(3000, 6000);
        }

        // viscosity methods expected to exist in production code
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnColumnValuesMaterialization()
        {
            // Returns at once unless this delay is enabled.
            Map[ColumnValuesMaterializationKey].Wait();
        }
        
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnExportSheetRendering()
        {
            Map[ExportSheetRenderingKey].Wait();
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnPlotDataEvaluation()
        {
            Map[PlotDataEvaluationKey].Wait();
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnPlotRendering()
        {
            Map[PlotCanvasRenderingKey].Wait();
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnDataViewComputation()
        {
            Map[DataViewComputationKey].Wait();
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification = "Called using reflection by test code")]
        private static void OnMruListItemEvaluation()
        {
            // Same pattern for the MRU key, which has no typed property and is reachable only by
            // key through GetValue, SetValue or GetValues.
            Map[MruListItemEvaluation].Wait();
        }

    }
}
