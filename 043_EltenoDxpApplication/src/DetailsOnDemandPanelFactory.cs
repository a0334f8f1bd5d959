/*
 * Registers the details-on-demand panel as a panel type docked on the right and available only
 * under the ShowDoD license.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Factory for the details on demand panel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DetailsOnDemandPanelFactory : PanelFactory<DetailsOnDemandPanel>
    {
        /// <summary>
        /// Title and menu text are passed as lambdas so resources resolve when shown, and each
        /// creation builds a new panel.
        /// </summary>
        internal DetailsOnDemandPanelFactory()
            : base(
            PanelTypeIdentifiers.DetailsOnDemandPanel,
            () => Resources.DetailsOnDemandTitle,
            () => Resources.DetailsOnDemandMenuText,
            null,
            new DockingPlacement(PanelRegion.Right, 1),
            PanelState.Docked,
            LicensedFeatures.ShowDoD, null,
            serviceProvider => new DetailsOnDemandPanel())
        {
        }
    }
}
