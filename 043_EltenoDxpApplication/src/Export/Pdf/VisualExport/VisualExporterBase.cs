/*
 * Base for all visual exporters: it holds the visual, defaults to one page, and requires
 * subclasses to render a page and to dispose. It also offers a text measuring helper.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal abstract class VisualExporterBase : IDisposable
	{
		private readonly IEltenoVisual eltenoVisual;

		/// <summary>
		/// pageIndex is expected to lie between 0 and NumberOfPages - 1.
		/// </summary>
		public abstract void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle);
		protected abstract void Dispose(bool disposing);

		protected VisualExporterBase(IEltenoVisual visual)
		{
			eltenoVisual = visual;
		}

		public virtual int NumberOfPages
		{
			get { return 1; }
		}

		public IEltenoVisual Visual { get { return eltenoVisual; } }

		/// <summary>
		/// Empty text returns Size.Empty without creating any graphics. Otherwise the text is
		/// measured on a 1x1 scratch bitmap and each dimension is rounded up, so 10.2 by 14.7
		/// becomes 11 by 15.
		/// </summary>
		public static Size GetSize(string text, SfFont font)
		{
			if (text.Length == 0)
				return Size.Empty;

			using (var dummy = new SfBitmap(1, 1))
			using (var dummyg = SfGraphics.FromImage(dummy))
				return Size.Ceiling(dummyg.MeasureString(text, font, Point.Empty, SfStringFormat.GenericDefault));
		}

		/// <summary>
		/// Standard dispose pattern: subclasses release their state in Dispose(bool), and
		/// finalization is suppressed afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
