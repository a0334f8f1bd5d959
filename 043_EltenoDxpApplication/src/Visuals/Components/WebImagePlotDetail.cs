/*
 * Renders one data value as an image for a plot detail, with the text "name: " as its caption. The
 * constructor stores the value, its properties, its formatted text and the target size, and
 * creates an ImageFactory from the renderer settings. GenerateImage asks the factory for a result
 * and waits for it. It uses the rendered image if there is one. Otherwise it draws the result's
 * text, or a "could not be rendered" resource string, onto a white bitmap sized to fit that text.
 * The factory is disposed after that single call, so GenerateImage works only once. Dispose
 * releases the factory if the image was never generated.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class WebImagePlotDetail : IPlotDetail, IDisposable
	{
		private readonly Guid id;
		private readonly string name;
		private readonly Size imageSize;
        private readonly DataValue dataValue;
        private readonly DataValueProperties properties;
        private readonly string formattedValue;
        /// <summary>
        /// Non-null only until GenerateImage or Dispose runs; once it is null, the single rendering
        /// has been used up or released.
        /// </summary>
        private ImageFactory imageFactory;
        
		public WebImagePlotDetail(string name, Guid id, int width, int height, DataValueProperties properties, DataValue dataValue, string formattedValue, ValueRendererSettings rendererSettings)
		{
			this.id = id;
			imageSize = new Size(width, height);
            this.properties = properties;
            this.dataValue = dataValue;
            this.formattedValue = formattedValue;
			this.name = name;
			this.imageFactory = new ImageFactory(rendererSettings, 1);
		}

        public Guid Id => this.id;

        public string Name => this.name;

        public SfImage GenerateImage()
        {
            // A null factory means an earlier call already consumed it, so a second call throws
            // instead of rendering again.
            if (this.imageFactory == null)
            {
                throw ExceptionHelper.InvalidOperation("GenerateImage should not be called more than once.");
            }

            var promise = this.imageFactory.CreateRendererResult(
                this.imageSize.Width,
                this.imageSize.Height,
                this.properties,
                this.dataValue,
                this.formattedValue,
                1f);
            // Waits on the factory's pending work before promise.Result is read below.
            this.imageFactory.WaitAllCaution();
            SfImage image;
            ValueRendererResult result = promise.Result;
            if (result.HasImage)
            {
                image = result.GetImage();
            }
            else
            {
                string innerText;
                if (result.HasText)
                {
                    innerText = result.Text;
                }
                else
                {
                    innerText = Resources.ValueCouldNotBeRendered;
                }
                // Both the rendered text and the fallback message pass through
                // TextPlotDetail.TruncateString with a limit of 100 before they are measured.
                innerText = TextPlotDetail.TruncateString(innerText, 100);
                SizeF sizeF;
                // The 1x1 bitmap exists only to obtain a graphics object for measuring the string;
                // the real bitmap is sized afterwards from the measurement.
                using (SfBitmap bitmap = new SfBitmap(1, 1))
                {
                    using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
                    {
                        sizeF = graphics.MeasureString(innerText, FontGlobals.DefaultFont);
                    }
                }
                // The measured size is rounded up so the text is not clipped, e.g. 37.2 x 14.6
                // becomes a 38 x 15 bitmap.
                int width = (int)Math.Ceiling(sizeF.Width);
                int height = (int)Math.Ceiling(sizeF.Height);
                SfBitmap result2 = new SfBitmap(width, height);
                using (SfGraphics graphics2 = SfGraphics.FromImage(result2))
                {
                    SfSolidBrush sfSolidBrush = new SfSolidBrush(GlobalColors.DefaultTextColor.ToColor());
                    try
                    {
                        graphics2.Clear(Color.White);
                        graphics2.DrawString(innerText, FontGlobals.DefaultFont, sfSolidBrush, new RectangleF(0f, 0f, width, height), SfStringFormat.GenericDefault);
                    }
                    finally
                    {
                        if (sfSolidBrush != null)
                        {
                            ((IDisposable)sfSolidBrush).Dispose();
                        }
                    }
                }
                image = result2;
            }
            // The factory is released right after use, which is what makes a later call hit the
            // guard above.
            this.imageFactory.Dispose();
            this.imageFactory = null;
            return image;
        }

        public string FormatForDisplay()
        {
            // With no name, no "name: " prefix is produced at all.
            if (string.IsNullOrEmpty(this.name))
            {
                return string.Empty;
            }
            return Localization.Format("{0}: ", TextPlotDetail.TruncateString(this.name, 100));
        }

		public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing when GenerateImage has already released the factory, because the field is
        /// null by then.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.imageFactory != null)
                {
                    this.imageFactory.Dispose();
                    this.imageFactory = null;
                }
            }
        }
	}
}
