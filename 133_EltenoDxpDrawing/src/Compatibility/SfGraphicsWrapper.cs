/*
 * Gives System.Drawing code a Graphics to draw on for an SfGraphics target. If the target's
 * implementation is a SystemDrawingGraphics, its own Graphics is handed out directly. Otherwise,
 * on Windows, drawing goes into a private bitmap, and Dispose draws that bitmap back into the
 * target at the bounds. In that case Dispose is what makes the drawing appear.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.SystemDrawing;

namespace Elteno.Dxp.Drawing.Compatibility
{
	internal sealed class SfGraphicsWrapper : IDisposable
	{
		private readonly Bitmap bitmap;
		private readonly Rectangle bounds;
		private readonly Graphics temporaryGraphics;
		private readonly SfGraphics wrappedGraphics;

		public SfGraphicsWrapper(SfGraphics graphics, Rectangle bounds)
		{
			this.bounds = bounds;
			this.wrappedGraphics = graphics;

			if (Internal.Internals.Get<IGraphicsImpl>(graphics) is SystemDrawingGraphics)
			{
				this.temporaryGraphics =
					Internal.Internals.Get<IGraphicsImpl, SystemDrawingGraphics, Graphics>(graphics);
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The first transform element is used as the scale for both axes: scale 2 with
				// 100x50 bounds gives a 200x100 bitmap.
				float scaleX = graphics.Transform.Elements[0];
				int width = (int)Math.Round(scaleX * bounds.Width);
				int height = (int)Math.Round(scaleX * bounds.Height);

				this.bitmap = new Bitmap(width, height);
				this.temporaryGraphics = Graphics.FromImage(this.bitmap);
				this.temporaryGraphics.ApplyPropertiesFrom(graphics);
				// Callers keep drawing in target coordinates, and the bitmap's origin sits at the
				// bounds' top-left.
				this.temporaryGraphics.TranslateTransform(-bounds.X, -bounds.Y);
			}
		}

		public Graphics Graphics
		{
			get
			{
				GraphicsFactory.ValidateSystemDrawingSupported();
				return this.temporaryGraphics;
			}
		}

		public void Dispose()
		{
			// Only the bitmap path has anything to copy back; a borrowed Graphics belongs to the
			// target and is left open.
			if (this.bitmap != null)
			{
				using (SfImage image = this.bitmap.ConvertToSfImage(true))
				{
					this.wrappedGraphics.DrawImage(image, this.bounds);
					this.temporaryGraphics.Dispose();
				}
			}
		}
	}
}
