// Part of the stand-in for Syncfusion.Pdf: writes a PdfDocument as a PDF 1.4 file (catalog, page
// tree, one content stream a page, shared image and font objects, cross-reference table).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
	internal sealed class PdfFileWriter
	{
		private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
		private readonly SortedDictionary<int, byte[]> objects = new SortedDictionary<int, byte[]>();
		private readonly Dictionary<PdfImageData, int> imageObjects = new Dictionary<PdfImageData, int>();
		private readonly Dictionary<string, int> fontObjects = new Dictionary<string, int>();
		private int nextObject = 3;

		public void Write(PdfDocument document, Stream stream, Action<int, int> progress)
		{
			var pages = document.Sections.SelectMany(s => s.Pages.Select(p => Tuple.Create(s, p))).ToList();
			var kids = new List<int>();
			for (int i = 0; i < pages.Count; i++)
			{
				kids.Add(WritePage(pages[i].Item1, pages[i].Item2, i + 1));
				progress(i + 1, pages.Count);
			}
			objects[1] = Text("<< /Type /Catalog /Pages 2 0 R >>");
			objects[2] = Text("<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>");

			var output = new MemoryStream();
			WriteBytes(output, Text("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n"));
			var offsets = new List<long>();
			foreach (var entry in objects)
			{
				offsets.Add(output.Position);
				WriteBytes(output, Text(entry.Key + " 0 obj\n"));
				WriteBytes(output, entry.Value);
				WriteBytes(output, Text("\nendobj\n"));
			}
			long xref = output.Position;
			var table = new StringBuilder();
			table.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (var offset in offsets)
			{
				table.Append(offset.ToString("D10")).Append(" 00000 n \n");
			}
			table.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
			WriteBytes(output, Text(table.ToString()));
			output.Position = 0;
			output.CopyTo(stream);
			stream.Flush();
		}

		private int WritePage(PdfSection section, PdfPage page, int pageNumber)
		{
			var settings = section.PageSettings;
			float width = settings.Width, height = settings.Height;
			var margins = settings.Margins ?? new PdfMargins();
			var images = new SortedDictionary<string, int>();
			var fonts = new SortedDictionary<string, int>();
			var context = new PdfContentContext(height, pageNumber,
				data => { var name = "Im" + ImageObject(data); images[name] = ImageObject(data); return name; },
				font => { var name = "F" + FontObject(font.BaseFont); fonts[name] = FontObject(font.BaseFont); return name; });

			var top = section.Template.Top;
			if (top != null)
			{
				context.Origin = new PointF(margins.Left, Math.Max(0, margins.Top - top.Height));
				Replay(top.Graphics, context);
			}
			context.Origin = new PointF(margins.Left, margins.Top);
			Replay(page.Graphics, context);
			var bottom = section.Template.Bottom;
			if (bottom != null)
			{
				context.Origin = new PointF(margins.Left, Math.Min(height - bottom.Height, height - margins.Bottom));
				Replay(bottom.Graphics, context);
			}

			int contents = Add(Stream("", Zlib.Compress(Text(context.Content)), "/Filter /FlateDecode"));
			var resources = new StringBuilder("<< /ProcSet [/PDF /Text /ImageC]");
			if (fonts.Count > 0) resources.Append(" /Font << ").Append(string.Join(" ", fonts.Select(f => "/" + f.Key + " " + f.Value + " 0 R"))).Append(" >>");
			if (images.Count > 0) resources.Append(" /XObject << ").Append(string.Join(" ", images.Select(i => "/" + i.Key + " " + i.Value + " 0 R"))).Append(" >>");
			resources.Append(" >>");
			return Add(Text("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + PdfContentContext.Number(width) + " " + PdfContentContext.Number(height)
				+ "] /Resources " + resources + " /Contents " + contents + " 0 R >>"));
		}

		private static void Replay(PdfGraphics graphics, PdfContentContext context)
		{
			foreach (var operation in graphics.Operations)
			{
				operation(context);
			}
		}

		private int ImageObject(PdfImageData data)
		{
			if (imageObjects.TryGetValue(data, out var number)) return number;
			string mask = "";
			if (data.CompressedAlpha != null)
			{
				int maskObject = Add(Stream("/Type /XObject /Subtype /Image /Width " + data.PixelWidth + " /Height " + data.PixelHeight
					+ " /ColorSpace /DeviceGray /BitsPerComponent 8", data.CompressedAlpha, "/Filter /FlateDecode"));
				mask = " /SMask " + maskObject + " 0 R";
			}
			number = Add(Stream("/Type /XObject /Subtype /Image /Width " + data.PixelWidth + " /Height " + data.PixelHeight
				+ " /ColorSpace /DeviceRGB /BitsPerComponent 8" + mask, data.CompressedRgb, "/Filter /FlateDecode"));
			imageObjects[data] = number;
			return number;
		}

		private int FontObject(string baseFont)
		{
			if (fontObjects.TryGetValue(baseFont, out var number)) return number;
			number = Add(Text("<< /Type /Font /Subtype /Type1 /BaseFont /" + baseFont + " /Encoding /WinAnsiEncoding >>"));
			fontObjects[baseFont] = number;
			return number;
		}

		private int Add(byte[] body)
		{
			int number = nextObject++;
			objects[number] = body;
			return number;
		}

		private static byte[] Stream(string dictionary, byte[] data, string filter)
		{
			var head = Text("<< " + dictionary + " " + filter + " /Length " + data.Length + " >>\nstream\n");
			var tail = Text("\nendstream");
			return head.Concat(data).Concat(tail).ToArray();
		}

		private static byte[] Text(string text) => Latin1.GetBytes(text);

		private static void WriteBytes(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);
	}
}
