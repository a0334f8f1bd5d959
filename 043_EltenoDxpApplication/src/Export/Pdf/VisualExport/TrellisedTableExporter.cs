/*
 * Exports a trellised table by handing work to the exporter that PrintAndExportHelper creates for
 * the visual. The constructor builds such an exporter on a 1x1 scratch bitmap only to read its
 * page count at the given size. Render then builds a new exporter on the real graphics for each
 * page.
 */
using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal class TrellisedTableExporter : VisualExporterBase
	{
		private readonly int numberOfPages;

		public TrellisedTableExporter(IEltenoVisual visual, Size visualSize) : base(visual)
		{
			// The scratch bitmap and graphics exist only to satisfy the export context; the using
			// blocks dispose them as soon as the count has been read.
			using (var dummy = new SfBitmap(1, 1))
			using (var dummyg = SfGraphics.FromImage(dummy))
			{
				using (var exporter = PrintAndExportHelper.GetVisualExporter(new PrintAndExportHelper.GraphicsExportContext(dummyg), Visual.Visual, true, visualSize))
					numberOfPages = exporter.NumberOfPages;
			}
		}

		public override int NumberOfPages
		{
			get { return numberOfPages; }
		}

		/// <summary>
		/// The page count was taken at the constructor's size, so pageIndex should stay below
		/// NumberOfPages.
		/// </summary>
		public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
		{
			using (var exporter = PrintAndExportHelper.GetVisualExporter(new PrintAndExportHelper.GraphicsExportContext(graphics), Visual.Visual, true, bounds.Size))
				exporter.Render(graphics, bounds, pageIndex, drawTitle);
		}
	
		/// <summary>
		/// Holds no disposable state, since each helper exporter is disposed inside its own using
		/// block.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//Do nothing
		}
	}
}
