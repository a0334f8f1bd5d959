using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.WebView.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals {
	/// <summary>
	/// A pop-up form used to indicate an area that has been hit by the pointer using IndicateArea.
	/// </summary>
	/// <remarks>This class is internal to DAPI and its interface may change at any time, and without pre-notification.
	/// Note that the indicated area is located above the indicatee, and with mouse events passing through.</remarks>
	[DoNotUseOutsideAssembly]
	internal class AreaIndicatorPopup : Form {
		private readonly Control indicatee;
		private Rectangle indicatedArea;
		
		/// <summary>
		/// Creates a new AreaIndicatorPopup with the specified parent and indicatee. The indicator is added as an owned form (but not shown) on its creation.
		/// </summary>
		/// <param name="parent">The parent control (for positioning) - specifically, the form it is contained in. Can be the same as the indicatee.</param>
		/// <param name="indicatee">The actual control the indicator is indicating things for - typically a visualization control.</param>
		public AreaIndicatorPopup(Form parent, Control indicatee) : this() {
			this.indicatee = indicatee;
			// Being owned keeps the pop-up above its parent form and minimizes and closes it
			// together with that form.
			parent.AddOwnedForm(this);
			// Showing once and hiding again forces the window handle to be created up front, so
			// later calls to Show only toggle visibility.
			Show(Owner);
			Hide();
		}

		private AreaIndicatorPopup() {
			// The pop-up must never take focus away from the indicatee it lies over.
			SetStyle(ControlStyles.Selectable, false);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			SizeGripStyle = SizeGripStyle.Hide;
			// Every pixel painted in this colour becomes see-through, which is why OnPaint clears
			// with it before drawing the outline.
			TransparencyKey = Color.HotPink;
		}
		
		/// <summary>
		/// Indicates that a particular part of the UI is hit by pointer (typically mouse) focus. The area is defined in coordinates as seen by the indicatee.
		/// </summary>
		/// <param name="area">The area that is hit.</param>
		public void IndicateArea(Rectangle area) {
			// An empty area hides the pop-up but keeps indicatedArea, so a later call with that
			// same area shows it again without moving it.
			if (area.IsEmpty) {
				Hide();
				return;
			}

			// An unchanged area skips relocation and repainting; it only re-shows the pop-up if it
			// was hidden.
			if (indicatedArea == area) {
				if (!Visible) {
					Show(Owner);
				}
				return;
			}

			indicatedArea = area;
			// The area is in the indicatee's client coordinates, whereas a top-level form is
			// positioned in screen coordinates.
			var rect = indicatee.RectangleToScreen(indicatedArea);
			Location = rect.Location;
			Size = rect.Size;

			Invalidate();

			if (!Visible) {
				Show(Owner);
			} 
		}
		
		/// <summary>
		/// Draws the visual aspect of the indicated area.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			if (!this.CanPaintDocumentModel()) {
				return;
			}

			e.Graphics.Clear(TransparencyKey);
			using (var pen = new Pen(Color.Black, 1)) {
				// Width - 1 and Height - 1 keep the one-pixel frame inside the form, since
				// DrawRectangle covers one pixel beyond its size; a 100x40 form is outlined from
				// (0,0) to (99,39).
				e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
			}
		}
	}
}
