/*
 * Makes new polynomial fitting models with default settings. The base is given the model's type
 * identifier and the PolynomialCurve licensed feature, and this class supplies the instance and
 * its context menu title.
 */
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Factory for <see cref="Elteno.Dxp.Application.Visuals.FittingModels.PolynomialFittingModel"/>.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class PolynomialFittingModelFactory : FittingModelFactory<PolynomialFittingModel>
    {
        [DoNotUseOutsideAssemblyAttribute]
        internal PolynomialFittingModelFactory() : base(FittingModelTypeIdentifiers.PolynomialFittingModel, LicensedFeatures.PolynomialCurve)
        {
        }

        /// <summary>
        /// Uses the parameterless constructor, so each new model starts at degree 2.
        /// </summary>
        protected override PolynomialFittingModel CreateCore()
        {
            return new PolynomialFittingModel();
        }

        /// <summary>
        /// The title comes from localized resources.
        /// </summary>
        protected override string GetContextMenuName() 
        {
            return Elteno.Dxp.Application.Properties.Resources.PolynomialFittingModelContextMenuTitle; 
        }
    }
}
