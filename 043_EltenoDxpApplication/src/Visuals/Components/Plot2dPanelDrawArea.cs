/*
 * Pairs a DrawArea with extension rectangles keyed by alignment (corners) and a list of extensions
 * placed outside the panel. CombineDrawAreaWithCorners grows the draw area's outer bounds to
 * include the corner extensions.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components {
	[DoNotUseOutsideAssembly]
	internal class Plot2dPanelDrawArea {
		private DrawArea drawArea;
		private Dictionary<Alignment, Extension> panelCorners;
		private List<Extension> outsideExtensions;

		public Plot2dPanelDrawArea(DrawArea drawArea) {
			this.drawArea = drawArea;
			this.panelCorners = new Dictionary<Alignment, Extension>();
			this.outsideExtensions = new List<Extension>();
		}

		public DrawArea DrawArea {
			get { return drawArea; }
		}

		/// <summary>
		/// The Left and Top extensions supply the new left and top edges. Width adds the Left and
		/// Right extension widths, and height adds the Top and Bottom heights. Example: outer X 10,
		/// width 100, a Left extension at 0 with width 10, and a Right width of 5 give X 0 and
		/// width 115.
		/// </summary>
		public RectangleF CombineDrawAreaWithCorners() {
			return new RectangleF(panelCorners.ContainsKey(Alignment.Left) ? panelCorners[Alignment.Left].Area.Left : drawArea.OuterBounds.Left,
                                  panelCorners.ContainsKey(Alignment.Top) ? panelCorners[Alignment.Top].Area.Top : drawArea.OuterBounds.Top,
                                  drawArea.OuterBounds.Width + (panelCorners.ContainsKey(Alignment.Left) ? panelCorners[Alignment.Left].Area.Width : 0) +
                                      (panelCorners.ContainsKey(Alignment.Right) ? panelCorners[Alignment.Right].Area.Width : 0),
                                  drawArea.OuterBounds.Height + (panelCorners.ContainsKey(Alignment.Top) ? panelCorners[Alignment.Top].Area.Height : 0) +
                                      (panelCorners.ContainsKey(Alignment.Bottom) ? panelCorners[Alignment.Bottom].Area.Height : 0));
		}

        /// <summary>
        /// Returns the live dictionary, so callers add corners through it.
        /// </summary>
        public IDictionary<Alignment, Extension> Corners {
			get { return panelCorners; }
		}

		/// <summary>
		/// Builds a new array on every call, so later additions do not appear in an array already
		/// returned.
		/// </summary>
		public Extension[] OutpanelExtensions {
			get { return outsideExtensions.ToArray(); }
		}

		public void AddOutsideExtension(Extension extension) {
			outsideExtensions.Add(extension);
		}

		internal class Extension {
			private Alignment alignment;
			private RectangleF area;

			public Extension (Alignment alignment, RectangleF area) {
				this.alignment = alignment;
				this.area = area;
			}

			public Alignment Alignment {
				get {
					return alignment;
				}
			}

			public RectangleF Area {
				get {
					return area;
				}
			}
		}
	}
}
