/*
 * Exports trellised tables and trellis visualizations to PDF, one new PDF page for each page the
 * exporter reports. The abstract base provides ExportChunk, which draws the page and title,
 * renders one exporter page as vector graphics or a scaled bitmap, places it on the PDF page, and
 * then stacks the description and filter settings below it. The table operation loops over
 * TrellisedTableExporter pages from a vertical offset, and the details-on-demand variant sizes its
 * visual to the whole printable page. The visual operation loops only when its exporter has more
 * than one page and otherwise defers to the base rendering.
 */
using System.Drawing;
using log4net;
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Application.Export.Pdf.VisualExport;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
	[DoNotUseOutsideAssembly]
	internal abstract class ExportTrellisedContentOperation : ExportVisualOperation
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ExportTrellisedContentOperation));

		internal ExportTrellisedContentOperation (IEltenoVisual elteNoVisual, IPdfDocument pdfDocument, ExportableBookmark bookmark, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
			: base(elteNoVisual, pdfDocument, bookmark, exportSettings, visualizationAreaSize)
		{
		}

		/// <summary>
		/// Renders one exporter page into the box given by visualPdfLocation and visualPdfPageSize,
		/// where visualSize is the drawing area the exporter renders into. Progress is reported
		/// before drawing and cancellation is checked after the whole chunk, including its
		/// description and filter settings, is on the page.
		/// </summary>
		protected void ExportChunk (IPdfPage pdfPage, VisualExporterBase exporter, GraphicsMode graphicalExportMode, int pageIndex, Size visualSize, Size visualPdfPageSize, Point visualPdfLocation)
		{
			log.Debug("Entering ExportChunk() for page " + (pageIndex + 1) + " with parameters graphicalExportMode="
				+ graphicalExportMode + " visualSize=" + visualSize + " visualPdfPageSize=" + visualPdfPageSize + " visualPdfLocation=" + visualPdfLocation + ".");
			TryReportProgress();

			log.Debug("Rendering page and title.");
			DrawPageAndVisualTitle(pdfPage, visualPdfLocation, visualPdfPageSize);

			if (graphicalExportMode == GraphicsMode.Vector)
			{
				log.Debug("Rendering vector-based.");
				using (var virtualGraphics = VectorGraphics.CreateVectorGraphics(visualSize, SfEmfType.EmfPlusDual))
				{
					// The PDF page receives the vector graphics only after this rendering scope
					// has been disposed.
					using (virtualGraphics.SynchronizeRendering())
					{
						// The white fill is drawn before the exporter, so the content sits on an
						// opaque background over the full visualSize rectangle.
						virtualGraphics.Graphics.FillRectangle(SfBrushes.White, new Rectangle(0, 0, visualSize.Width, visualSize.Height));
						exporter.Render(virtualGraphics.Graphics, new Rectangle(0, 0, visualSize.Width, visualSize.Height), pageIndex, true);
					}

					pdfPage.AddVectorGraphics(virtualGraphics, visualPdfLocation, visualPdfPageSize);
				}
			}
			else
			{
				log.Debug("Rendering raster-based.");
				// The bitmap is visualSize scaled by ResolutionMultiplier, truncated to whole
				// pixels; for example, 400x300 with a multiplier of 2.5 gives a 1000x750 bitmap.
				var imageSize = new Size((int)((decimal)visualSize.Width * ResolutionMultiplier), (int)((decimal)visualSize.Height * ResolutionMultiplier));
				using (var bitmap = new SfBitmap(imageSize.Width, imageSize.Height))
				{
					using (var rasterGraphics = SfGraphics.FromImage(bitmap))
					{
						// The scale transform lets the exporter draw in unscaled visualSize
						// coordinates while filling the larger bitmap.
						rasterGraphics.ScaleTransform((float)ResolutionMultiplier, (float)ResolutionMultiplier);
						rasterGraphics.Clear(Color.White);
						exporter.Render(rasterGraphics, new Rectangle(0, 0, visualSize.Width, visualSize.Height), pageIndex, true);
					}

					// The high-resolution bitmap is then fitted into the same PDF box that the
					// vector path uses.
					pdfPage.AddBitmap(bitmap, visualPdfLocation, visualPdfPageSize);
				}
			}

			log.Debug("Rendering description.");
			// The description starts at the bottom edge of the visual box and matches its width;
			// its height depends only on the page width.
			DrawDescription(pdfPage, new Point(visualPdfLocation.X, visualPdfLocation.Y + visualPdfPageSize.Height), new Size(visualPdfPageSize.Width, GetDescriptionHeight(pdfPage.PageWidth)));

			log.Debug("Rendering filter settings.");
			// The filter settings sit below the description, so their Y position adds the visual
			// box height and the description height.
			DrawFilterSettings(pdfPage, new Point(visualPdfLocation.X, visualPdfLocation.Y + visualPdfPageSize.Height + GetDescriptionHeight(pdfPage.PageWidth)),
				new Size(visualPdfPageSize.Width, GetFilterSettingsHeight(pdfPage.PageWidth, pdfPage.PageHeight)));

			CheckCancel();
			log.Debug("Exiting ExportChunk()");
		}
	}

	/// <summary>
	/// Exports the details-on-demand visual of a page and records that page as OwnerPage.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportTrellisedDetailsOnDemandOperation : ExportTrellisedTableOperation
	{
		internal ExportTrellisedDetailsOnDemandOperation (IEltenoPage elteNoPage, IPdfDocument pdfDocument, ExportableBookmark bookmark, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
			: base(elteNoPage.DetailsOnDemandVisual, pdfDocument, bookmark, exportSettings, visualizationAreaSize)
		{
			OwnerPage = elteNoPage;
		}

		/// <summary>
		/// Sizes the visual to the full PDF page area for the paper size, orientation and margins.
		/// </summary>
		protected override Size GetVisualSize ()
		{
			return PdfDocument.GetPdfPageSize(PaperSize, PageOrientation, Margins);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ExportTrellisedTableOperation : ExportTrellisedContentOperation
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ExportTrellisedTableOperation));
		/// <summary>
		/// A value of -1 means the page count has not been computed yet; after the first read the
		/// value is cached.
		/// </summary>
		private int numberOfPages = -1;

		public ExportTrellisedTableOperation (IEltenoVisual eltenoVisual, IPdfDocument pdfDocument, ExportableBookmark bookmarkToApply, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
			: base(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize)
		{
		}

		public override int PdfPageCount
		{
			get
			{
				if (numberOfPages == -1)
				{
					var visualSize = GetVisualSize();

					// A 1x1 bitmap supplies a graphics context only for building the exporter that
					// reports the page count. With filter-based settings, every filter value
					// repeats all pages, so 3 pages and 4 values give 12.
					using (var helperBitmap = new SfBitmap(1, 1))
						using (var helperGraphics = SfGraphics.FromImage(helperBitmap))
							using (var exporter = PrintAndExportHelper.GetVisualExporter(new PrintAndExportHelper.GraphicsExportContext(helperGraphics), EltenoVisual.Visual, true, visualSize))
								if (FilterBasedExportSettings == null)
									numberOfPages = exporter.NumberOfPages;
								else
									numberOfPages = exporter.NumberOfPages * FilterBasedExportSettings.FilterValues.ValueCount;
				}
				return numberOfPages;
			}
		}

		protected override void RenderVisualCore (Size visualSize, Size visualPdfPageSize, Point visualPdfLocation)
		{
			log.Debug("Entering RenderVisualCore() with parameters visualSize=" + visualSize + " visualPdfPageSize=" + visualPdfPageSize + " visualPdfLocation=" + visualPdfLocation + ".");
			// The incoming location is replaced, so table pages start at the left edge at
			// GetVerticalOffset.
			visualPdfLocation = new Point(0, GetVerticalOffset());

			using (var trellisedTableExporter = new TrellisedTableExporter(EltenoVisual, visualSize))
			{
				for (int pageIndex = 0; pageIndex < trellisedTableExporter.NumberOfPages; pageIndex++)
				{
					log.Debug("Rending table page " + (pageIndex + 1) + " out of " + trellisedTableExporter.NumberOfPages + ".");

					IPdfPage pdfPage = PdfDocument.CreateNewPage(PaperSize, PageOrientation, Margins);
					// The graphics mode is looked up by visual id and defaults to vector when the
					// id has no entry.
					GraphicsMode graphicalExportMode = GraphicsModes.ContainsKey(EltenoVisual.Id) ? GraphicsModes[EltenoVisual.Id] : GraphicsMode.Vector;

					ExportChunk(pdfPage, trellisedTableExporter, graphicalExportMode, pageIndex, visualSize, visualPdfPageSize, visualPdfLocation);
				}

				log.Debug("Exiting RenderVisualCore()");
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ExportTrellisedVisualOperation : ExportTrellisedContentOperation
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(ExportTrellisedVisualOperation));

		internal ExportTrellisedVisualOperation (IEltenoVisual elteNoVisual, IPdfDocument pdfDocument, ExportableBookmark bookmark, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
			: base(elteNoVisual, pdfDocument, bookmark, exportSettings, visualizationAreaSize)
		{
		}

		/// <summary>
		/// Unlike the table operation, this count is not cached, and a new exporter is built on
		/// every read.
		/// </summary>
		public override int PdfPageCount
		{
			get
			{
				using (var exporter = new TrellisedVisualExporter<IEltenoTrellisVisualization>(EltenoVisual.As<IEltenoTrellisVisualization>()))
				{
					if (FilterBasedExportSettings == null)
						return exporter.NumberOfPages;
					else
						return exporter.NumberOfPages * FilterBasedExportSettings.FilterValues.ValueCount;
				}
			}
		}

		protected override void RenderVisualCore (Size visualSize, Size visualPdfPageSize, Point visualPdfLocation)
		{
			log.Debug("Entering RenderVisualCore() with parameters visualSize=" + visualSize + " visualPdfPageSize=" + visualPdfPageSize + " visualPdfLocation=" + visualPdfLocation + ".");

			using (var trellisedVisualExporter = new TrellisedVisualExporter<IEltenoTrellisVisualization>(EltenoVisual.As<IEltenoTrellisVisualization>()))
			{
				// A visual with only one page is rendered by the base operation instead of through
				// ExportChunk.
				if (trellisedVisualExporter.NumberOfPages > 1)
				{
					for (int pageIndex = 0; pageIndex < trellisedVisualExporter.NumberOfPages; pageIndex++)
					{
						log.Debug("Rending table page " + (pageIndex + 1) + " out of " + trellisedVisualExporter.NumberOfPages + ".");

						IPdfPage pdfPage = PdfDocument.CreateNewPage(PaperSize, PageOrientation, Margins);
						// Each page uses the same per-visual graphics mode lookup, with vector as
						// the default.
						GraphicsMode graphicalExportMode = GraphicsModes.ContainsKey(EltenoVisual.Id) ? GraphicsModes[EltenoVisual.Id] : GraphicsMode.Vector;

						ExportChunk(pdfPage, trellisedVisualExporter, graphicalExportMode, pageIndex, visualSize, visualPdfPageSize, visualPdfLocation);
					}
				}
				else
				{
					base.RenderVisualCore(visualSize, visualPdfPageSize, visualPdfLocation);
				}
			}

			log.Debug("Exiting RenderVisualCore()");
		}
	}
}
