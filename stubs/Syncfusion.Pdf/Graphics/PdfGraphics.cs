// A stand-in for Syncfusion.Pdf.Graphics' PdfGraphics, written from its callers
// (Elteno.Dxp.Application's SyncfusionPdfPage and SyncfusionHelper). Drawing calls are recorded and
// turned into PDF content when the document is saved, so a template's graphics can be drawn on
// every page (with that page's number). Units are points; the origin is the top left corner.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>Draws images and text on a page or a template.</summary>
	public class PdfGraphics
	{
		private readonly List<Action<PdfContentContext>> operations = new List<Action<PdfContentContext>>();

		internal IReadOnlyList<Action<PdfContentContext>> Operations => operations;

		internal void AddOperation(Action<PdfContentContext> operation) => operations.Add(operation);

		/// <summary>Draws the image at its own size (in points) with its top left corner at the point.</summary>
		public void DrawImage(PdfImage image, PointF point)
		{
			DrawImage(image, point, image.PhysicalDimension);
		}

		/// <summary>Draws the image stretched to the size.</summary>
		public void DrawImage(PdfImage image, PointF point, SizeF size)
		{
			DrawImage(image, point.X, point.Y, size.Width, size.Height);
		}

		/// <summary>Draws the image stretched to the rectangle.</summary>
		public void DrawImage(PdfImage image, float x, float y, float width, float height)
		{
			if (image == null) throw new ArgumentNullException(nameof(image));
			// The encoded pixels are taken now, so the caller may dispose the image right after.
			var data = image.Data;
			operations.Add(context => context.WriteImage(data, x, y, width, height));
		}

		/// <summary>Draws one line of text in the rectangle, aligned by the format.</summary>
		internal void DrawString(string text, PdfFont font, PdfBrush brush, RectangleF bounds, PdfStringFormat format)
		{
			operations.Add(context => context.WriteText(text, font, brush, bounds, format));
		}
	}
}
