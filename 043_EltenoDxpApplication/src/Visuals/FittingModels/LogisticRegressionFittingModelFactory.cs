/*
 * Makes new logistic regression fitting models with default settings. The base is given the
 * model's type identifier and the LogisticRegressionCurve licensed feature, and this class
 * supplies the instance and its context menu title.
 */
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class LogisticRegressionFittingModelFactory : FittingModelFactory<LogisticRegressionFittingModel>
    {
        [DoNotUseOutsideAssemblyAttribute]
        internal LogisticRegressionFittingModelFactory() : base(FittingModelTypeIdentifiers.LogisticRegressionFittingModel, LicensedFeatures.LogisticRegressionCurve)
        {
        }

        /// <summary>
        /// Uses the parameterless constructor, so each new model starts with a Log10 transform and
        /// no fixed bounds.
        /// </summary>
        protected override LogisticRegressionFittingModel CreateCore()
        {
            return new LogisticRegressionFittingModel();
        }

        /// <summary>
        /// The title comes from localized resources.
        /// </summary>
        protected override string GetContextMenuName() 
        {
            return Elteno.Dxp.Application.Properties.Resources.LogisticRegressionFittingModelContextMenuTitle; 
        }
    }
}
