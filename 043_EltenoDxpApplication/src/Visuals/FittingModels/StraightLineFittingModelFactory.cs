/*
 * Builds StraightLineFittingModel instances for the framework. The base class is given the model's
 * type identifier and the licensed feature it requires. The menu title comes from resources.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A factory class to create instances of <see cref="StraightLineFittingModel"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class StraightLineFittingModelFactory : FittingModelFactory<StraightLineFittingModel>
    {
        [DoNotUseOutsideAssembly]
        internal StraightLineFittingModelFactory()
            : base(FittingModelTypeIdentifiers.StraightLineFittingModel, LicensedFeatures.StraightLine)
        { }

        /// <exclude/>
        protected override StraightLineFittingModel CreateCore()
        {
            // Each call returns a new model that already has its "line" curve.
            return new StraightLineFittingModel();
        }

        /// <exclude/>
        protected override string GetContextMenuName()
        {
            return Properties.Resources.StraightLineFitModelContextMenuTitle;
        }
    }
}
