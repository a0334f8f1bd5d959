using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.WebView.Plots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.WebView.Plots {
	/// <summary>
	/// A 'web plot' control that can overlay another control and provide means to draw directly onto it.
	/// </summary>
	/// <remarks>This class is internal to DAPI and its interface may change at any time, without pre-notification.
	/// Please do not use this class directly since that may lead to instability.</remarks>
	[DoNotUseOutsideAssembly]
	internal class OverlayControl : UserControl {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Initializes an instance of <see cref="Elteno.Dxp.Forms.WebView.Plots.OverlayControl"/>.
		/// </summary>
		public OverlayControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the background of the control should be highlighted or not, mostly to aid debugging. Default is false.
		/// </summary>
		public bool DrawDebugBackground { get; set; }

		/// <summary>
		/// Gets the creation parameters.
		/// </summary>
		protected override CreateParams CreateParams {
			get {
				// Needed to support (correct) WM_PRINT handling when the control has focus/WM_PRINTCLIENT.
				const int WS_EX_TRANSPARENT = 0x20;
				// The base parameters are copied and extended rather than replaced so that styles
				// set by UserControl are kept.
				CreateParams result = base.CreateParams;
				// WS_EX_TRANSPARENT makes siblings underneath paint first, so whatever this
				// control draws lands on top of them instead of over an opaque fill.
				result.ExStyle |= WS_EX_TRANSPARENT;
				return result;
			}
		}
		
		/// <summary>
		/// Handles the painting of the background, primarily to draw a debug-highlight if the <see cref="DrawDebugBackground"/>
		/// property is true. Otherwise it prevents the background from being painted. A painted background in a transparent control means that 
		/// the parent is drawn, and it won't be possible to draw onto this control (i.e. its parent will be drawn instead).
		/// </summary>
		/// <param name="pevent">A <see cref="PaintEventArgs"/> that contains information related to the <see cref="E:System.Windows.Forms.Control.PaintBackground"/> event.</param>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
			// Nothing, not even the debug outline, is drawn when the document model cannot be
			// painted.
			if (!this.CanPaintDocumentModel()) {
				return;
			}

			// base.OnPaintBackground is never called, so no background is ever filled; only the
			// optional debug outline is drawn.
			if (DrawDebugBackground) {
				var g = pevent.Graphics;
				var rect = pevent.ClipRectangle;
				// Shrinking by one pixel on each side keeps the rectangle's right and bottom edges
				// inside the clip area, since DrawRectangle draws one pixel past Width and Height.
				rect.Inflate(-1, -1);
				var p = Pens.HotPink;
				g.DrawRectangle(p, rect);
				// The two diagonals form a cross over the clip rectangle, making each repainted
				// region visible while debugging.
				g.DrawLine(p, new Point(rect.Left, rect.Top), new Point(rect.Right, rect.Bottom));
				g.DrawLine(p, new Point(rect.Right, rect.Top), new Point(rect.Left, rect.Bottom));
			}
		}
		
		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.UserControl"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			// The designer container is the only managed resource owned here; it is disposed only
			// on an explicit Dispose, not from a finalizer.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Required designer method.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
	}
}
