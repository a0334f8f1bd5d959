/*
 * Defines a serializable, versioned panel with no behavior of its own, plus a nested factory that
 * creates it docked at position 0 of the left region under the Lists license feature.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Portfolio
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    class PortfolioPanel : Panel
    {
        internal class PortfolioPanelFactory : PanelFactory<PortfolioPanel>
        {
            /// <summary>
            /// Display and menu text are passed as lambdas so the text is read when requested; the
            /// creator ignores its argument.
            /// </summary>
            public PortfolioPanelFactory()
                : base(PanelTypeIdentifiers.ListsPanel,
                       () => PanelTypeIdentifiers.ListsPanel.DisplayName,
                       () => global::Elteno.Dxp.Application.Properties.Resources.ListsMenuText,
                       null,
                       new DockingPlacement(PanelRegion.Left, 0),
                       PanelState.Docked,
                       LicensedFeatures.Lists,
                       null,
                       a => new PortfolioPanel())
            { }
        }

        #region Serialization code.
        /// <summary>
        /// Deserialization constructor; Panel restores all state.
        /// </summary>
        protected PortfolioPanel(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        /// <summary>
        /// Private, so outside code obtains instances through the factory or deserialization.
        /// </summary>
        private PortfolioPanel() { }
    }
}
