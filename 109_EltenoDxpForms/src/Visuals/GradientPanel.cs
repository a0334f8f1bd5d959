/*
 * Fills a panel's background with a linear gradient from StartColor to EndColor in the chosen
 * direction, by default Wheat to White from top to bottom. Each property setter invalidates the
 * panel, and ResizeRedraw with double buffering repaints the whole gradient on resize.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// A custom <see cref="Panel"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class GradientPanel : Panel
	{
		public GradientPanel()
		{
			startColor = Color.Wheat;
			endColor = Color.White;
			linearGradientMode = LinearGradientMode.Vertical;
			DoubleBuffered = true;
			ResizeRedraw = true;
		}


		#region Properties 

		public Color EndColor
		{
			get { return endColor; }
			set
			{
				endColor = value;
				Invalidate();
			}
		}
		
		public bool GradientBypass
		{
			get { return gradientBypass; }
			set
			{
				gradientBypass = value;
				Invalidate();
			}
		}


		public LinearGradientMode GradientMode
		{
			get { return linearGradientMode; }
			set
			{
				linearGradientMode = value;
				Invalidate();
			}
		}


		public Color StartColor
		{
			get { return startColor; }
			set
			{
				startColor = value;
				Invalidate();
			}
		}
		#endregion


		#region Methods

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// When the document model cannot be painted, no background is drawn at all, not even
			// the plain one.
			if (!this.CanPaintDocumentModel())
			{
				return;
			}
			// Bypass, or a client area with zero width or height, falls back to the normal
			// background, since LinearGradientBrush needs a non-empty rectangle.
			if (gradientBypass || ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0)
			{
				base.OnPaintBackground(e);
				return;
			}
			using (LinearGradientBrush linGrBrush = new LinearGradientBrush(ClientRectangle, startColor, endColor, linearGradientMode))
			{
				linGrBrush.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
				// The brush spans the whole client rectangle while only the clip rectangle is
				// filled, so partial repaints line up with the full gradient.
				e.Graphics.FillRectangle(linGrBrush, e.ClipRectangle);
			}
		}
		#endregion

		#region Fields

		private bool gradientBypass;
		private LinearGradientMode linearGradientMode;
		private Color startColor, endColor;
		#endregion
	}
}
