/*
 * Holds a panel size and margins derived from it.
 */
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components {
	[DoNotUseOutsideAssembly]
	internal sealed class Plot2dPanelLayoutInfo {
		private SizeF panelSize;
		private MarginsF margins;

		public Plot2dPanelLayoutInfo(SizeF panelSize, float marginFraction) {
			this.panelSize = panelSize;
			// The first MarginsF argument comes from the height and the second from the width, and
			// both are truncated to whole numbers. Example: height 205 × 0.1 = 20.5 gives 20.
			this.margins = new MarginsF((int)(panelSize.Height * marginFraction), (int)(panelSize.Width * marginFraction));
		}

		/// <summary>
		/// The margins are copied through the MarginsF(MarginsF) constructor.
		/// </summary>
		public Plot2dPanelLayoutInfo(Plot2dPanelLayoutInfo other) {
			this.panelSize = other.panelSize;
			this.margins = new MarginsF(other.Margins);
		}

		public SizeF PanelSize {
			get { return panelSize; }
		}

		public MarginsF Margins {
			get { return margins; }
		}
	}
}
