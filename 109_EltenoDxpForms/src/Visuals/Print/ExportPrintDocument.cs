/*
 * Prints document pages through System.Drawing. The constructor picks the pages, and OnBeginPrint
 * sets a cursor on the first page that has visuals. Each OnPrintPage call draws one sheet, then
 * advances that cursor to set HasMorePages. In WYSIWYG mode one sheet holds a whole document page
 * with all its visuals, headers, footer and annotations. Otherwise each visual gets its own
 * sheets, one per page its exporter reports, and that exporter is kept in a field between calls so
 * its page count can be read. The cursor is the page index, visual index and exporter page index
 * fields, which only OnBeginPrint and the Move methods change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Resources = Elteno.Dxp.Application.Properties.Resources;
using SfGraphics = Elteno.Dxp.Drawing.SfGraphics;
using VisualExporter = Elteno.Dxp.Application.Export.PrintAndExportHelper.VisualExporter;
using GraphicsExportContext = Elteno.Dxp.Application.Export.PrintAndExportHelper.GraphicsExportContext;

namespace Elteno.Dxp.Forms.Visuals.Print
{
	/// <summary>
	/// Specialized implementation of the 'PrintDocument' class responsible for
	/// printing the document, implementing the printers viewport programatically.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportPrintDocument : PrintDocument
	{
		/// <summary>
		/// Static flag read only by PrintDebugRectangles; when true, every sheet is cleared and
		/// overlaid with the printable-area, margin and computed rectangles.
		/// </summary>
		private static readonly bool printDebugRectangles;

		/// <summary>
		/// Document pages chosen once in the constructor from the export scope; the page cursor
		/// indexes into this list.
		/// </summary>
		private readonly List<Page> pagesToPrint;
		private readonly PrintSettings settings;

		/// <summary>
		/// True while rendering into a print preview, which changes how CalculateMarginRectangle
		/// and PrintDebugRectangles treat the printable-area origin.
		/// </summary>
		private bool isPreview;
		/// <summary>
		/// Filter descriptions for the current document page, refreshed together with
		/// filteredVisualsOnCurrentPage whenever the page cursor moves, and passed to each
		/// ExportPageLayout.
		/// </summary>
		private List<FilterPrintSetting> currentFilterSettings;
		/// <summary>
		/// Index into pagesToPrint; it equals its Count once every page has been consumed.
		/// </summary>
		private int currentPageIndex;
		/// <summary>
		/// Exporter for the visual printed on the last sheet in per-visual mode; it outlives
		/// OnPrintPage so MoveToNextPrintPage can compare against its NumberOfPages, and is
		/// disposed before the next one is created.
		/// </summary>
		private VisualExporter currentVisualExporter;
		/// <summary>
		/// Which page of the current visual's exporter the next sheet shows; reset to 0 for each
		/// new visual.
		/// </summary>
		private int currentVisualExporterPageIndex;
		/// <summary>
		/// Index into visualsToPrintOnPage, read by OnPrintPage only in per-visual mode.
		/// </summary>
		private int currentVisualIndex;
		private bool filteredVisualsOnCurrentPage;

		/// <summary>
		/// Visuals of the current document page selected by the export scope; never empty after
		/// MoveToNextDocumentPage returns a page.
		/// </summary>
		private List<Visual> visualsToPrintOnPage;

		/// <summary>
		/// Copies the individual page settings into DefaultPageSettings rather than replacing that
		/// object; the page list is fixed here, and OnBeginPrint cancels the job when it is empty.
		/// </summary>
		public ExportPrintDocument(PrintSettings settings, Document document)
		{
			this.settings = settings;

			PrinterSettings = settings.PrinterSettings;

			DefaultPageSettings.Margins = settings.PageSettings.Margins;
			DefaultPageSettings.PaperSize = settings.PageSettings.PaperSize;
			DefaultPageSettings.PaperSource = settings.PageSettings.PaperSource;
			DefaultPageSettings.Landscape = settings.PageSettings.Landscape;

			pagesToPrint = GetDocumentPagesToPrint(document);

			// Runs only when filter settings go on the printout, and only over the pages chosen
			// above.
			if (settings.IncludeFilterSettings)
			{
				CheckBoxHierarchyFilter.EnsureValidFilteringDescriptionsOfPartialCheckBoxHierarchies(document, pagesToPrint);
			}
		}

		/// <summary>
		/// Besides the base cleanup, releases any exporter still held if printing stopped before
		/// MoveToNextVisual disposed it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				DisposeCurrentExporter();
			}
		}

		/// <summary>
		/// We override the OnBeginPrint to do some initialisation and caching.
		/// You cannot create your own Graphics instance, so you must do what
		/// you need in the PrintPage event.
		/// </summary>
		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);

			// An empty page list, or (below) a list in which no page has a visual to export,
			// cancels the job before any sheet is requested.
			if (pagesToPrint.Count == 0)
			{
				e.Cancel = true;
				return;
			}

			isPreview = e.PrintAction == PrintAction.PrintToPreview;

			// Starting at -1 lets the increment in MoveToNextDocumentPage land on index 0 and then
			// skip past pages without visuals.
			currentPageIndex = -1;
			if (MoveToNextDocumentPage() == null)
			{
				e.Cancel = true;
				return;
			}

			// MoveToNextDocumentPage already set the visual index to 0; resetting it to -1 and
			// calling MoveToNextVisual leaves it at 0 and also zeroes the exporter page index. The
			// first page has at least one visual, so this never crosses to another page.
			currentVisualIndex = -1;
			MoveToNextVisual();
		}

		/// <summary>
		/// This is called once for every printed page.
		/// </summary>
		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			// The cursors were set by OnBeginPrint or by the previous call's MoveToNextPrintPage,
			// so this page and visual are the ones due on this sheet.
			Page page = pagesToPrint[currentPageIndex];

			Graphics g = e.Graphics;
			// Margins are clipped to the printer's printable area and shifted into this Graphics'
			// coordinates before the layout uses them.
			Rectangle margins = CalculateMarginRectangle(g, e.MarginBounds);

			using (SystemDrawingGraphicsWrapper wrapper = g.CreateCompatibilityGraphics(e.PageBounds))
			{
				SfGraphics graphics = wrapper.Graphics;

				using (TextStyle boldTextStyle = new TextStyle(FontGlobals.Arial, 7, SfFontStyle.Bold, Color.Black))
				using (TextStyle regularTextStyle = new TextStyle(FontGlobals.Arial, 7, SfFontStyle.Regular, Color.Black))
				{
					// The layout supplies the bounds and scales used by all the Render methods
					// below; the negated UseEntirePage flag is passed straight through.
					using (ExportPageLayout pageLayout = new ExportPageLayout(page, margins, settings, currentFilterSettings, filteredVisualsOnCurrentPage, !settings.UseEntirePage,
						PrintStyles.GetHeading1TextStyle(graphics), PrintStyles.GetHeading2TextStyle(graphics), boldTextStyle, regularTextStyle))
					{
						Page pageToPrint = pagesToPrint[currentPageIndex];
						GraphicsExportContext context = new GraphicsExportContext(graphics);

						// WYSIWYG: one sheet per document page. Each visual gets a short-lived
						// exporter that renders its page 0, with the title scaled together with
						// the content.
						if (settings.IsWysiwyg)
						{
							RenderPageFiltersAndHeaders(pageToPrint, graphics, pageLayout, currentFilterSettings);

							RenderPageFooter(graphics, pageLayout, settings);

							foreach (Visual visual in pageToPrint.Visuals)
							{
								Rectangle visualBounds = pageLayout.GetVisualBounds(visual);
								Size size = visualBounds.Size;

								using (VisualExporter exporter = PrintAndExportHelper.GetVisualExporter(context, visual, false, size))
								{
									RenderToPage(graphics, pageLayout, exporter, settings, 0, true);
								}
							}

							if (settings.IncludeAnnotations)
							{
								RenderPageAnnotations(page, graphics, pageLayout);
							}
						}
						else
						{
							// Per-visual mode: the previous sheet's exporter is released and a new
							// one is built for the current visual, honouring
							// IncludeNonVisibleContent. It stays in the field after this call.
							DisposeCurrentExporter();

							Visual visual = visualsToPrintOnPage[currentVisualIndex];
							Rectangle visualBounds = pageLayout.GetVisualBounds(visual);
							Size size = visualBounds.Size;
							currentVisualExporter = PrintAndExportHelper.GetVisualExporter(context, visual, settings.IncludeNonVisibleContent, size);

							RenderPageFiltersAndHeaders(pageToPrint, graphics, pageLayout, currentFilterSettings);

							// currentVisualExporterPageIndex picks which of the exporter's pages
							// this sheet shows; passing false draws the title unscaled.
							RenderToPage(graphics, pageLayout, currentVisualExporter, settings, currentVisualExporterPageIndex,
								false);

							RenderDescription(graphics, pageLayout, currentVisualExporter.Visual);

							RenderPageFooter(graphics, pageLayout, settings);

							if (settings.IncludeAnnotations)
							{
								RenderVisualAnnotations(visual, graphics, pageLayout);
							}
						}
					}
				}
				// Advancing after drawing leaves the cursors on the next sheet's content; false
				// ends the job.
				e.HasMorePages = MoveToNextPrintPage();
			}
		}

		private static void RenderPageAnnotations(Page page, SfGraphics graphics, ExportPageLayout pageLayout)
		{
			// Annotations are placed against each visual's bounds including its title, and against
			// the visualization area scaled by the page scale.
			IDictionary<Visual, Rectangle> visualBounds = page.Visuals.ToDictionary(visual => visual, visual => pageLayout.GetVisualBoundsIncludingTitle(visual, false));

			// The scale transform is wrapped in Save/Restore so later drawing on this sheet is
			// unaffected.
			SfGraphicsState state = graphics.Save();
			graphics.ScaleTransform(pageLayout.Scale, pageLayout.Scale);

			AnnotationsExport.RenderAnnotations(page, graphics, ExportPageLayout.GetScaledBounds(pageLayout.Scale, pageLayout.VisualizationAreaBounds), visualBounds,
				RenderPurpose.Export);

			graphics.Restore(state);
		}

		private static void RenderVisualAnnotations(Visual visual, SfGraphics graphics, ExportPageLayout pageLayout)
		{
			// Uses the visual's own scale rather than a page-wide one.
			float scale = pageLayout.GetScale(visual);
			SfGraphicsState state = graphics.Save();
			graphics.ScaleTransform(scale, scale);

			AnnotationsExport.RenderAnnotations(visual, graphics, pageLayout.GetVisualBoundsIncludingTitle(visual, true),
				RenderPurpose.Export);

			graphics.Restore(state);
		}

		private static void RenderDescription(SfGraphics graphics, ExportPageLayout pageLayout, Visual visual)
		{
			// Nothing is drawn unless the layout reserves a description area and the visual's
			// content is a Visualization with a non-empty description; a null visual yields an
			// empty string.
			if (pageLayout.DrawDescription)
			{
				VisualContent visualContent = visual?.InternalContent;

				string description = (visualContent is Visualization visualization) ? visualization.Description : string.Empty;

				if (description.Length > 0)
				{
					Rectangle descriptionHeaderBounds = pageLayout.GetDescriptionHeaderBounds(visual);
					TextStyle descriptionHeadingTextStyle = pageLayout.DescriptionHeadingTextStyle;
					RenderTitleTypeText(graphics, descriptionHeaderBounds, Resources.Description, descriptionHeadingTextStyle);

					Rectangle descriptionBounds = pageLayout.GetDescriptionBounds(visual);
					TextStyle descriptionTextStyle = pageLayout.DescriptionTextStyle;
					RenderTitleTypeText(graphics, descriptionBounds, description, descriptionTextStyle);
				}
			}
		}

		private static void RenderTitleTypeText(SfGraphics graphics, RectangleF bounds, string titleText, TextStyle textStyle)
		{
			RenderTitleTypeText(graphics, bounds, titleText, textStyle.Font, textStyle.Brush);
		}

		public static void RenderTitleTypeText(SfGraphics graphics, RectangleF bounds, string titleText, SfFont titleFont, SfBrush titleBrush)
		{
			using (SfStringFormat format = new SfStringFormat())
			{
				format.Trimming = SfStringTrimming.Word;
				format.FormatFlags = SfStringFormatFlags.LineLimit;
				graphics.DrawString(titleText, titleFont, titleBrush, bounds, format);
			}
		}

		private static void RenderPageFooter(SfGraphics graphics, ExportPageLayout pageLayout, ExportSettings settings)
		{
			// Needs both the flag and non-empty footer text.
			if (settings.IncludePageFooter && settings.PageFooter.Length > 0)
			{
				Rectangle footerBounds = pageLayout.PageFooterBounds;

				TextStyle textStyle = pageLayout.PageFooterTextStyle;
				RenderTitleTypeText(graphics, footerBounds, settings.PageFooter, textStyle);
			}
		}

		private static void RenderFilterSettings(SfGraphics graphics, ExportPageLayout pageLayout, ICollection<FilterPrintSetting> filterSettings)
		{
			// With no filter settings even the heading is left out.
			if (filterSettings.Count > 0)
			{
				RenderTitleTypeText(graphics, pageLayout.FilterHeaderBounds, Resources.FilterSettings, pageLayout.FilterHeadingTextStyle);

				foreach (FilterPrintSetting filterSetting in filterSettings)
				{
					Rectangle filterBounds = pageLayout.GetFilterBounds(filterSetting);

					// The loop returns at the first filter the layout gives no bounds, so that
					// filter and all later ones are left off the sheet.
					if (filterBounds == Rectangle.Empty)
					{
						return;
					}

					string text = "• " + filterSetting.Text;
					TextStyle filterTextStyle = pageLayout.FilterTextStyle;
					RenderBodyTypeText(graphics, text, filterBounds, filterTextStyle.Font, filterTextStyle.Brush);
				}
			}
		}

		private static void RenderBodyTypeText(SfGraphics graphics, string text, RectangleF bounds, SfFont textFont, SfBrush textBrush)
		{
			using (SfStringFormat format = new SfStringFormat())
			{
				format.FormatFlags = SfStringFormatFlags.LineLimit;
				format.Trimming = SfStringTrimming.Word;

				//For performance reasons do not allow excessively long strings to be drawn.
				if (text.Length > 10000)
				{
					// For example, a 25,000-character filter text is cut to its first 10,000
					// characters before layout.
					text = text.Substring(0, 10000);
				}

				graphics.DrawString(text, textFont, textBrush, bounds, format);
			}
		}

		private static void RenderPageFiltersAndHeaders(Page page, SfGraphics graphics, ExportPageLayout pageLayout, ICollection<FilterPrintSetting> filterSettings)
		{
			if (pageLayout.DrawPageHeader)
			{
				RenderTitleTypeText(graphics, pageLayout.PageHeaderBounds, page.Title, pageLayout.PageHeadingTextStyle);
			}

			if (pageLayout.DrawFilterSettings)
			{
				RenderFilterSettings(graphics, pageLayout, filterSettings);
			}
		}

		/// <summary>
		/// scaleHeader decides whether the visual title is drawn inside the scaled coordinate space
		/// (WYSIWYG) or at layout size with only the content scaled (per-visual). The bounds are
		/// taken from the layout before any transform and used under it.
		/// </summary>
		private static void RenderToPage(SfGraphics graphics, ExportPageLayout pageLayout, VisualExporter visualExporter, ExportSettings settings, int pageIndex, bool scaleHeader)
		{
			Rectangle visualBounds = pageLayout.GetVisualBounds(visualExporter.Visual);
			float scale = pageLayout.GetScale(visualExporter.Visual);

			bool isWysiwyg = settings.IsWysiwyg;
			SfGraphicsState state = graphics.Save();

			if (scaleHeader)
			{
				graphics.ScaleTransform(scale, scale);
			}

			// Per-visual mode follows the global IncludeVisualizationTitles setting; WYSIWYG
			// follows each visual's own ShowTitle.
			if ((settings.IncludeVisualizationTitles && (!isWysiwyg)) || (visualExporter.Visual.ShowTitle && isWysiwyg))
			{
				RenderVisualHeader(graphics, visualExporter, pageLayout);
			}

			if (!scaleHeader)
			{
				graphics.ScaleTransform(scale, scale);
			}

			visualExporter.Render(graphics, visualBounds, pageIndex, false);

			graphics.Restore(state);
		}

		private static void RenderVisualHeader(SfGraphics graphics, VisualExporter visualExporter, ExportPageLayout pageLayout)
		{
			Rectangle bounds = pageLayout.GetVisualHeaderBounds();

			// Falls back to the layout's generic header bounds when the exporter has no visual.
			if (visualExporter.Visual != null)
			{
				bounds = pageLayout.GetVisualHeaderBounds(visualExporter.Visual);
			}

			RenderTitleTypeText(graphics, bounds, visualExporter.Header, pageLayout.VisualHeadingTextStyle);
		}

		private void DisposeCurrentExporter()
		{
			// Clearing the field makes repeated calls harmless; both MoveToNextVisual and Dispose
			// call this.
			if (currentVisualExporter != null)
			{
				currentVisualExporter.Dispose();
				currentVisualExporter = null;
			}
		}

		private List<Page> GetDocumentPagesToPrint(Document document)
		{
			List<Page> toPrint = new List<Page>();

			// Both all-pages scopes take every document page in order; any other scope prints only
			// the active page.
			if ((settings.Scope == ExportScope.AllPages) || (settings.Scope == ExportScope.AllPagesOnePagePerVisualization))
			{
				toPrint.AddRange(document.Pages);
			}
			else
			{
				toPrint.Add(document.ActivePageReference);
			}

			return toPrint;
		}

		private Page MoveToNextDocumentPage()
		{
			Page page;
			// Skips pages whose scope-selected visual list is empty. Each page reached reloads the
			// filter settings and visual list and resets the visual index to 0.
			do
			{
				currentPageIndex++;
				// Past the last page the index is left equal to Count and null is returned.
				if (pagesToPrint.Count == currentPageIndex)
				{
					return null;
				}

				page = pagesToPrint[currentPageIndex];

				currentVisualIndex = 0;
				currentFilterSettings = PrintAndExportHelper.GetFilterSettingsForPage(page, out filteredVisualsOnCurrentPage);
				visualsToPrintOnPage = PrintAndExportHelper.GetVisualsToExportFromPage(page, settings.Scope);
			} while (visualsToPrintOnPage.Count == 0);

			return page;
		}

		private bool MoveToNextPrintPage()
		{
			// WYSIWYG advances one document page per sheet without looking at its visual list,
			// reloading only the filter settings.
			if (settings.IsWysiwyg)
			{
				currentPageIndex++;
				bool res = pagesToPrint.Count != currentPageIndex;
				
				if (res)
				{
					currentFilterSettings = PrintAndExportHelper.GetFilterSettingsForPage(pagesToPrint[currentPageIndex], out filteredVisualsOnCurrentPage);
				}

				return res;
			}

			//we move to next page of visual, if visual is fully printed we move to next visual
			currentVisualExporterPageIndex++;
			// For example, with an exporter reporting NumberOfPages 3, after its page index 2
			// prints the index becomes 3 and matches the count, so MoveToNextVisual runs. A null
			// exporter also falls through to it.
			return (currentVisualExporter != null && currentVisualExporter.NumberOfPages != currentVisualExporterPageIndex) || MoveToNextVisual();
		}

		private bool MoveToNextVisual()
		{
			// When the page's visuals are used up, MoveToNextDocumentPage moves on and sets the
			// visual index to 0 for the new page. At the end of the document the exporter is
			// released and false is returned.
			currentVisualIndex++;
			if (visualsToPrintOnPage.Count == currentVisualIndex)
			{
				if (MoveToNextDocumentPage() == null)
				{
					DisposeCurrentExporter();
					return false;
				}
			}

			currentVisualExporterPageIndex = 0;
			return true;
		}

		private Rectangle CalculateMarginRectangle(Graphics g, Rectangle marginBounds)
		{
			// Reads the printable area from the PrinterSettings' default page settings, not from
			// this document's DefaultPageSettings.
			PageSettings pageSettings = PrinterSettings.DefaultPageSettings;
			RectangleF printableArea = pageSettings.PrintableArea;

			// For landscape, the area's X/Y and width/height are swapped to match the rotated
			// page.
			if (pageSettings.Landscape)
			{
				printableArea = new RectangleF(printableArea.Y, printableArea.X, printableArea.Height, printableArea.Width);
			}

			// Intersects the margin rectangle with the printable area.
			RectangleF clipRect = RectangleF.FromLTRB(
					Math.Max(marginBounds.Left, printableArea.Left),
					Math.Max(marginBounds.Top, printableArea.Top),
					Math.Min(marginBounds.Left + marginBounds.Width, printableArea.Right),
					Math.Min(marginBounds.Top + marginBounds.Height, printableArea.Bottom));
			// On a real printer the Graphics origin lies at the printable area's corner, so the
			// rectangle is shifted by that offset; in preview the origin is the paper corner.
			if (!isPreview)
			{
				clipRect.Offset(-printableArea.Left, -printableArea.Top);
			}
			// Rounds inward (ceiling on left/top, floor on right/bottom) so the result never
			// extends past the intersection. For example, margins (100,100)-(750,1000) and
			// printable area (25,20)-(825,1070) intersect to (100,100)-(750,1000), which becomes
			// (75,80)-(725,980) when printing.
			Rectangle rectangleToInvalidate = Rectangle.FromLTRB((int)Math.Ceiling(clipRect.X), (int)Math.Ceiling(clipRect.Y),
				(int)Math.Floor(clipRect.Right), (int)Math.Floor(clipRect.Bottom));

			PrintDebugRectangles(g, printableArea, marginBounds, rectangleToInvalidate);

			return rectangleToInvalidate;
		}

		private void PrintDebugRectangles(Graphics graphics, RectangleF printableArea, RectangleF marginBounds, RectangleF computedBounds)
		{
			// Clears the sheet, prints the three rectangles as text and outlines the computed
			// bounds and the printable area with 5-unit pens. Outside preview the printable area
			// is moved to the origin, matching the shift in CalculateMarginRectangle.
			if (printDebugRectangles)
			{
				graphics.Clear(Color.LightBlue);
				graphics.DrawString(string.Format(System.Globalization.CultureInfo.CurrentCulture, "PrintableArea:{0} MarginBounds {1} ComputedBounds:{2}", printableArea, marginBounds, computedBounds), SystemFonts.DefaultFont, Brushes.Black, new PointF(5, 5));

				using (Pen pen5 = new Pen(Color.Black, 5))
				{
					graphics.DrawRectangle(pen5, Rectangle.Round(computedBounds));
					if (!isPreview)
					{
						printableArea.Offset(-printableArea.Left, -printableArea.Top);
					}
					graphics.DrawRectangle(pen5, Rectangle.Round(printableArea));
				}
			}
		}
	}
}
