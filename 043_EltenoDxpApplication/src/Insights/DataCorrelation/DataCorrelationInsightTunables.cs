/*
 * Holds the settings of the data correlation insight as static properties, grouped into sampling,
 * pre-analysis column limits, character column combining, binning and preprocessing. Every
 * property has a setter, so any code in the assembly can change a value at run time, and all later
 * readers in the process see the change. The values named Pct all lie between 0 and 1 here.
 */
namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
    internal static class DataCorrelationInsightTunables
    {
        //Data sampling parameters
        internal static int SamplingNumRows { get; set; } = 99804;
        internal static int RowThresholdForNoSampling { get; set; } = 100000;
        internal static int MinSampleRowCount { get; set; } = 1000;
        internal static int MaxSampleCellCount { get; set; } = 50000000;

        //Pre-analysis evaluation criteria for potential target and predictors
        internal static double TargetMaxNullPct { get; set; } = 0.4;
        internal static double PredictorMaxNullPct { get; set; } = 0.4;
        internal static double TargetMaxDistinctPct { get; set; } = 0.9;
        internal static double PredictorMaxDistinctPct { get; set; } = 0.9;

        //Combining character columns parameters 
        internal static double CharacterColumnCombiningMaxThresholdPct { get; set; } = 0.05;
        internal static int CharacterColumnCombiningMinThreshold { get; set; } = 30;
        internal static double CharacterColumnCombiningMaxDistinctPct { get; set; } = 0.5;

        //Binning parameters
        internal static int MinDistinctThresholdForBinning { get; set; } = 30;
        /// <summary>
        /// Binning methods and bin counts are comma-separated strings rather than arrays, so
        /// readers must split them. Each holds two entries at its default.
        /// </summary>
        internal static string BinningMethods { get; set; } = "BinByEvenIntervals,BinByEvenDistribution";
        internal static string NumBinsForEachBinningMethod { get; set; } = "10,10";

        //Preprocessing parameters
        internal static double MinFrequencyForCharacterColumns { get; set; } = 0.05;
        internal static bool DeleteTempFiles { get; set; } = true;
        internal static bool UseColumnNames { get; set; } = false;
        internal static bool AddNoiseVariable { get; set; } = false;
        internal static double CharacterColumnGroupingFactor { get; set; } = 0.4;
    }
}
