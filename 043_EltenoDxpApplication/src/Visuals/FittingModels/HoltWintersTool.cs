/*
 * Menu tool that switches Holt-Winters forecasting on a visualization. On first use it adds one
 * forecast model in a single transaction and seeds its horizon and seasonality from the automatic
 * frequency. After that it switches all existing forecast models together. The checkbox is checked
 * when any of them is enabled.
 */
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal class HoltWintersTool : Tool<Visualization>
    {
        public HoltWintersTool()
            : base(Metrics.Functions.PredictiveModeling)
        {
        }

        internal override string MenuText
        {
            get { return Elteno.Dxp.Application.Properties.Resources.HoltWintersTool_MenuText; }
        }

        internal override bool IsCheckboxChecked(object context)
        {
            return ((IFittingModelHost)context).FittingModels.OfType<ForecastHoltWintersFittingModel>().Any(hw => hw.Enabled);
        }

        protected override void ExecuteCore(Visualization context)
        {
            var fittingModels = ((IFittingModelHost)context).FittingModels;
            var forecastHolts = fittingModels.OfType<ForecastHoltWintersFittingModel>().ToList();

            // No forecast model exists yet, so one is added, and its settings are adjusted inside
            // the same transaction.
            if (forecastHolts.Count == 0)
            {
                fittingModels.Transactions.ExecuteTransaction(delegate
                {
                    ForecastHoltWintersFittingModel fittingModel = fittingModels.AddForecastHoltWinters();
                    
                    // A detected frequency becomes the forecast horizon. For example, a frequency
                    // of 12 forecasts 12 points and turns on seasonality, while a frequency of 1
                    // forecasts 1 point without it.
                    int? autoFrequency = fittingModel.GetAutomaticFrequency();
                    if (autoFrequency != null)
                    {
                        fittingModel.TimePointsAhead = autoFrequency.Value;
                        if (autoFrequency.Value > 1)
                        {
                            fittingModel.UseSeasonal = true;
                        }
                    }
                    if (context is CombinationChart) {
                        // A combination chart only supports fitting in what the main axes look like
                        fittingModel.IndividualFittingModes = fittingModel.IndividualFittingModes & (IndividualFittingModes.Color | 
                            IndividualFittingModes.Trellis | IndividualFittingModes.Shape);
                    }
                });
            }
            else
            {
                // If any model is enabled, all are disabled; otherwise all are enabled. A mixed
                // state therefore ends with all models off.
                var hasEnabled = forecastHolts.Any(m => m.Enabled);
                forecastHolts.ForEach(delegate (ForecastHoltWintersFittingModel hwModel)
                {
                    hwModel.Enabled = !hasEnabled;
                });
            }
        }

        protected override bool IsVisibleCore(Visualization context)
        {
            string incompatibleMessage;
            if (ForecastHoltWintersFittingModel.SupportsVisual(context, out incompatibleMessage) == false)
            {
                return false;
            }
            var xAxis = ((IFittingModelHost)context).XAxis;
            // A continuous X axis is enough; any other axis mode needs a detectable frequency.
            if (xAxis.AxisMode == AxisMode.Continuous)
                return true;
            return ForecastHoltWintersFittingModel.GetAutomaticFrequency(context, xAxis.Name) != null;
        }
    }
}
