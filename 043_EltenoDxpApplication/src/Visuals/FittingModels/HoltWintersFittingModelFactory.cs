/*
 * Supplies Holt-Winters forecast fitting models to the factory base, keyed by their type
 * identifier and gated by the predictive modeling function. The model type is offered only for
 * visuals that the model itself reports as supported.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal sealed class HoltWintersFittingModelFactory : FittingModelFactory<ForecastHoltWintersFittingModel>
    {
        public HoltWintersFittingModelFactory()
            : base(FittingModelTypeIdentifiers.ForecastHoltWintersFittingModel, Metrics.Functions.PredictiveModeling)
        {
        }

        internal override bool SupportsVisualTypeCore(VisualContent visualContent)
        {
            // The explanation text is discarded; only the yes/no answer from SupportsVisual
            // decides whether the model type is offered.
            string reasonForNotSupporting;
            return ForecastHoltWintersFittingModel.SupportsVisual(visualContent, out reasonForNotSupporting);
        }

        protected override ForecastHoltWintersFittingModel CreateCore()
        {
            return new ForecastHoltWintersFittingModel();
        }

        protected override string GetContextMenuName()
        {
            return Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModelContextMenuTitle;
        }
    }
}
