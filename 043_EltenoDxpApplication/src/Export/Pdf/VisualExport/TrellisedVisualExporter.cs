/*
 * Exports a trellis visualization page by page, taking the page count from the trellis and drawing
 * through the visualization itself.
 */
using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal class TrellisedVisualExporter<T> : VisualContentExporterBase<IEltenoTrellisVisualization> where T : IEltenoTrellisVisualization
	{
		public TrellisedVisualExporter(IEltenoTrellisVisualization trellisVisualization) : base(trellisVisualization)
		{

		}

		public override int NumberOfPages
		{
			get { return VisualContent.Trellis.PageCount; }
		}

		/// <summary>
		/// The title flag is not passed on; the bounds become a RectangleF with the same location
		/// and size.
		/// </summary>
		public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
		{
			VisualContent.DrawVisualization(graphics, new RectangleF(bounds.Location, bounds.Size), pageIndex);
		}

		/// <summary>
		/// Nothing to release; the visualization belongs to its caller.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Do nothing.
		}
	}
}
