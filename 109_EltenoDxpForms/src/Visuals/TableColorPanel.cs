/*
 * Narrow panel painted as a colored vertical stripe inside a light gray border, with a darker line
 * on its right edge. SkipHeader and SkipFooter let the stripe run to the top or bottom edge
 * instead of stopping one pixel short, and each setter repaints. The stripe brush is created
 * lazily during painting and disposed whenever StripeColor changes or the panel is disposed.
 */
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class TableColorPanel : Panel
	{
		private const int mainBorderWidth = 1;
		private const int rightLineWidth = 1;
		private const int stripeWidth = 4;
		/// <summary>
		/// 1 + 4 + 1 + 1 = 7 pixels, the fixed width set in the constructor.
		/// </summary>
		private const int totalWidth = mainBorderWidth + stripeWidth + mainBorderWidth + rightLineWidth;
		private readonly ColorInfo mainBorderColor = ColorInfo.Gray(243);
		private readonly ColorInfo rightLineColor = ColorInfo.Gray(204);
		private Color stripeColor;
		private SolidBrush stripeBrush;
		private Pen rightLinePen;
		private bool skipHeader;
		private bool skipFooter;

		public TableColorPanel()
		{
			Width = totalWidth;

			stripeColor = Color.Pink;
			rightLinePen = new Pen(rightLineColor.ToColor());

			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		protected override void Dispose(bool disposing)
		{
			DiposeBrush();
			if (rightLinePen != null)
			{
				rightLinePen.Dispose();
				rightLinePen = null;
			}

			base.Dispose(disposing);
		}

		public Color StripeColor
		{
			get
			{
				return stripeColor;
			}

			set
			{
				stripeColor = value;
				DiposeBrush();
				Invalidate();
			}
		}

		public bool SkipHeader
		{
			get { return skipHeader; }
			set
			{
				skipHeader = value;
				Invalidate();
			}
		}

		public bool SkipFooter
		{
			get { return skipFooter; }
			set
			{
				skipFooter = value;
				Invalidate();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (! this.CanPaintDocumentModel())
			{
				return;
			}

			if (stripeBrush == null)
			{
				stripeBrush = new SolidBrush(stripeColor);
			}

			var r = ClientRectangle;

			e.Graphics.Clear(mainBorderColor.ToColor());
			// At the default 7-pixel width with X at 0, the stripe starts at x 1 and is 7 - 1 - 1
			// - 1 = 4 pixels wide, leaving one border pixel on its left and one before the right
			// line.
			e.Graphics.FillRectangle(stripeBrush, r.X + 1, skipHeader ? r.Y : r.Y + mainBorderWidth, r.Right - 1 - rightLineWidth - (r.X + 1), r.Bottom - (skipFooter ? 0 : mainBorderWidth) - (skipHeader ? r.Y : r.Y + mainBorderWidth));
			e.Graphics.DrawLine(rightLinePen, r.Right - 1, r.Y, r.Right - 1, r.Bottom);
		}

		private void DiposeBrush()
		{
			if (stripeBrush != null)
			{
				stripeBrush.Dispose();
				stripeBrush = null;
			}
		}
	}
}
