/*
 * Describes the filter panel to the panel framework. It gives the panel type identifier and
 * resource-backed title and menu text. It sets a default docked state in the right region at
 * position 0. It also supplies a delegate that builds a new FilterPanel whenever the framework
 * invokes it.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    [DoNotUseOutsideAssembly]
    internal sealed class FilterPanelFactory : PanelFactory<FilterPanel>
    {
        /// <summary>
        /// The title and menu text are passed as lambdas, so the resource strings are read each
        /// time the base class calls them rather than once at construction.
        /// </summary>
        internal FilterPanelFactory()
            :
                base(PanelTypeIdentifiers.FilterPanel,
                     () => Properties.Resources.FilterPanelTitle,
                     () => Properties.Resources.FilterPanelMenuText,
                     null,
                     new DockingPlacement(PanelRegion.Right, 0),
                     PanelState.Docked,
                     null,
                     null,
                     sp => new FilterPanel())
        {
        }
    }
}
