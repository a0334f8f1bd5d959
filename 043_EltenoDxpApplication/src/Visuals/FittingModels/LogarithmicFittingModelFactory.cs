/*
 * Registers the logarithmic fitting model with the factory base under its type identifier, gated
 * by the logarithmic curve license, and supplies new instances and a localized context-menu title.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal class LogarithmicFittingModelFactory : FittingModelFactory<LogarithmicFittingModel>
    {
        [DoNotUseOutsideAssembly]
        internal LogarithmicFittingModelFactory()
            : base(FittingModelTypeIdentifiers.LogarithmicFittingModel,
            LicensedFeatures.LogarithmicCurve)
        {
        }

        protected override LogarithmicFittingModel CreateCore()
        {
            // Categorical X axes are rejected later by the model's own support check, not by this
            // factory.
            return new LogarithmicFittingModel();
        }

        protected override string GetContextMenuName()
        {
            return Elteno.Dxp.Application.Properties.Resources.LogarithmicFittingModelContextMenuTitle;
        }
    }
}
