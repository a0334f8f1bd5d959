/*
 * A 23 by 16 button that hides or shows a custom visualization's legend by flipping the owner's
 * LegendVisible flag on each click.
 */
using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using static Elteno.Dxp.Web.Styles;

namespace Elteno.Dxp.Web.Forms.Framework.Buttons
{
    [DoNotUseOutsideAssembly]
    internal class CustomVisualizationLegendButtonWebControl : ButtonWebControl
    {
        private readonly ILegendOwner legendOwner;

        public CustomVisualizationLegendButtonWebControl(ILegendOwner legendOwner)
            : base(new System.Drawing.Size(23, 16))
        {
            this.legendOwner = legendOwner;
            this.Click += this.OnClick;
        }

        /// <summary>
        /// Images and tooltip are assigned here, after the base class has handled service
        /// availability, rather than in the constructor.
        /// </summary>
        protected override void ServicesAvailable()
        {
            base.ServicesAvailable();
            this.ImageUrl = Visualization.ToggleLegendButton;
            this.ImageUrlOnMouseOver = Visualization.ToggleLegendButtonMouseOver;
            this.Tooltip = WebControlResources.ToggleLegendView;
        }

        private void OnClick(object sender, EventArgs e)
        {
            // A pure toggle: two clicks return the legend to its earlier state.
            legendOwner.LegendVisible = !legendOwner.LegendVisible;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handler attached in the constructor so the button no longer calls
                // into the legend owner.
                this.Click -= this.OnClick;
            }
            base.Dispose(disposing);
        }
    }
}
