/*
 * Registers the Gaussian fitting model with the factory base under its type identifier, gated by
 * the Gaussian curve license, and supplies new instances and a localized context-menu title.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal class GaussianFittingModelFactory : FittingModelFactory<GaussianFittingModel>
    {
        public GaussianFittingModelFactory()
            : base(FittingModelTypeIdentifiers.GaussianFittingModel, LicensedFeatures.GaussianCurve)
        {
        }

        protected override GaussianFittingModel CreateCore()
        {
            // A new model starts at position 0, width 1 and amplitude 1, with no parameter fixed.
            return new GaussianFittingModel();
        }

        protected override string GetContextMenuName()
        {
            return Elteno.Dxp.Application.Properties.Resources.GaussianFittingModelContextMenuTitle;
        }
    }
}
