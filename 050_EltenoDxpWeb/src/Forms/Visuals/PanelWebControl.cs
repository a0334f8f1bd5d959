/*
 * Base for controls that display a layout panel: visible only while the panel is visible and
 * docked, and giving subclasses an overlay anchor taken from the docking region.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals {
	abstract class PanelWebControl : WebControlBase {
		readonly Panel panel;

		protected PanelWebControl( Panel panel ) {
			this.panel = panel;
		}

		public override bool Visible {
			get {
				return panel.Visible && panel.PanelState == PanelState.Docked;
			}
		}

		public Panel Panel {
			get {
				return panel;
			}
		}

		/// <summary>
		/// Returns "right" for the right region and "left" for every other region.
		/// </summary>
		protected string GetDockedPanelOverlayAnchor() {
			// Any region other than right falls back to "left".
			string anchor = "left";
			switch ( panel.DockingPlacement.Region ) {
				case PanelRegion.Right:
					anchor = "right";
					break;
				case PanelRegion.Left:
					anchor = "left";
					break;
			}
			return anchor;
		}
		protected override Elteno.Dxp.Application.Visuals.Styles.Box CreateBoxCore( Elteno.Dxp.Application.Visuals.Styles.Box parentBox ) {
			return new WebControlBox( Elteno.Dxp.Framework.Styles.ContainmentModel.Panel, this, parentBox );
		}

    }
}
