/*
 * Gives Sf drawing code an SfGraphics over a System.Drawing Graphics. When the System.Drawing
 * backend is running, the caller's Graphics is wrapped directly. Otherwise drawing goes into an
 * SfBitmap of the bounds' size, which carries the caller's graphics properties and is shifted so
 * callers use target coordinates. Dispose then converts that bitmap and draws it into the caller's
 * Graphics at the bounds.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.SystemDrawing;

namespace Elteno.Dxp.Drawing.Compatibility
{
    internal sealed class SystemDrawingGraphicsWrapper : IDisposable
    {
        private readonly SfBitmap bitmap;
        private readonly Rectangle bounds;
        private readonly SfGraphics temporaryGraphics;
        private readonly Graphics wrappedGraphics;

        public SystemDrawingGraphicsWrapper(Graphics graphics, Rectangle bounds)
        {
            this.bounds = bounds;
            this.wrappedGraphics = graphics;

            if (GraphicsFactory.IsRunning(GraphicsBackend.SystemDrawing))
            {
                this.temporaryGraphics = new SfGraphics(new SystemDrawingGraphics(graphics, false));
            }
            else
            {
                // No transform scale is applied here, so the bitmap is exactly bounds.Width by
                // bounds.Height pixels.
                this.bitmap = new SfBitmap(bounds.Width, bounds.Height);
                this.temporaryGraphics = SfGraphics.FromImage(this.bitmap);
                this.temporaryGraphics.ApplyPropertiesFrom(graphics);
                this.temporaryGraphics.TranslateTransform(-bounds.X, -bounds.Y);
            }
        }

        public SfGraphics Graphics => this.temporaryGraphics;

        public void Dispose()
        {
            // The temporary graphics is disposed before the bitmap is converted, so drawing into
            // the bitmap has ended before it is read.
            this.temporaryGraphics.Dispose();

            if (this.bitmap != null)
            {
                using (Image image = this.bitmap.ConvertToSystemDrawing(true))
                {
                    this.wrappedGraphics.DrawImage(image, this.bounds);
                }
            }
        }
    }
}
