/*
 * Renders one page of the document into the PDF, as one PDF page or as one PDF page per filter
 * value. The constructor copies the export settings into fields. ExecuteCore applies the bookmark,
 * works out how large the page image is and where it goes on the PDF page, then calls RenderPage.
 * RenderPage picks the filter-based or single-page path and calls RenderPageCore for each PDF
 * page. RenderPageCore draws the title, the page content as vector or bitmap, the annotations and
 * the filter settings text. Applying filter values, switching the filter type and resetting
 * transparency all change the live page, so every later step sees those changes.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using Elteno.Dxp.Application.Export.Pdf.FilterExport;
using Elteno.Dxp.Application.Export.Pdf.VisualExport;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Syncfusion.Pdf.Graphics;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
	/// <summary>
	/// The export page operation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExportPageOperation : Operation
	{
		private readonly IEltenoPage eltenoPage;
		private readonly IPdfDocument pdfDocument;
		/// <summary>
		/// Keyed by page Id. A page with no entry here is rendered as vector graphics in
		/// RenderPageCore.
		/// </summary>
		private readonly Dictionary<Guid, GraphicsMode> graphicsModes;
		private readonly FilterBasedExportSettings filterBasedExportSettings;
		private readonly PaperSize paperSize;
		private readonly PageOrientation pageOrientation;
		private readonly bool useEntirePage;
		private readonly bool includeFilterSettings;
		private readonly bool includePageTitle;
		private readonly bool includeAnnotations;
		private readonly int headerHeight;
		private readonly int footerHeight;
		/// <summary>
		/// Scales the bitmap in raster mode only. For example, 2 turns an 800x600 area into a
		/// 1600x1200 bitmap.
		/// </summary>
		private readonly decimal resolutionMultiplier;
		private readonly Settings.ExportableBookmark actualBookmark;
		private readonly Visuals.Components.Margins margins;
		private readonly Size visualizationAreaSize;

		/// <summary>
		/// The log used to log diagnostics messages.
		/// </summary>
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ExportPageOperation));

		// Additional space between Elteno page and the filter settings / page title.
		private const int SpaceBetweenAreas = 10;

		private readonly TextStyleDescriptor filterSettingsBodyStyle = new TextStyleDescriptor(FontGlobals.Arial, 7, SfFontStyle.Regular);

		private readonly TextStyleDescriptor pageTitleStyle = new TextStyleDescriptor(FontGlobals.Arial, 16, SfFontStyle.Bold);

		private readonly TextStyleDescriptor filterSettingsHeaderStyle = new TextStyleDescriptor(FontGlobals.Arial, 7, SfFontStyle.Bold);

		/// <summary>
		/// Creates a new instance of the <see cref="ExportPageOperation"/> class.
		/// </summary>
		/// <param name="eltenoPage">The page that should be exported.</param>
		/// <param name="pdfDocument">The pdf document to render to.</param>
		/// <param name="bookmark">The bookmark used when rendering the visual.</param>
		/// <param name="exportSettings">The pdf export settings.</param>
		/// <param name="visualizationAreaSize">The size of the areas used for visualization</param>
		public ExportPageOperation(IEltenoPage eltenoPage, IPdfDocument pdfDocument, Settings.ExportableBookmark bookmark, PdfExportSettings2 exportSettings, Size visualizationAreaSize)
		{
			this.eltenoPage = eltenoPage;
			this.pdfDocument = pdfDocument;
			this.visualizationAreaSize = visualizationAreaSize;

			this.actualBookmark = bookmark;

			this.graphicsModes = exportSettings.GraphicsModes;
			this.filterBasedExportSettings = exportSettings.FilterBasedExportSettings;
			this.paperSize = exportSettings.PaperSize;
			this.pageOrientation = exportSettings.PageOrientation;
			this.useEntirePage = exportSettings.UseEntirePage;
			this.includeFilterSettings = exportSettings.IncludeFilterSettings;
			this.includePageTitle = exportSettings.IncludePageTitle;
			// A missing header or footer counts as height 0, so no vertical space is reserved for
			// it.
			this.headerHeight = exportSettings.Header == null ? 0 : exportSettings.Header.Height;
			this.footerHeight = exportSettings.Footer == null ? 0 : exportSettings.Footer.Height;
			this.resolutionMultiplier = exportSettings.ResolutionMultiplier;
			this.includeAnnotations = exportSettings.IncludeAnnotations;
			this.margins = exportSettings.Margins;
		}

		#region Operation overrides

		/// <summary>
		/// Gets the operation description.
		/// </summary>
		public override string OperationDescription => $"Exporting page: {this.eltenoPage.Title}";

		/// <summary>
		/// Gets the number of pages this operation might add to the pdf document.
		/// </summary>
		public override int PdfPageCount
		{
			get
			{
				if (this.filterBasedExportSettings != null)
				{
					// RenderPage creates one PDF page per filter value on the filter-based path,
					// so the count follows the number of values.
					return this.filterBasedExportSettings.FilterValues.ValueCount;
				}

				return 1;
			}
		}

		/// <summary>
		/// Performs the actual work of the operation.
		/// </summary>
		protected override void ExecuteCore()
		{
			Logger.Debug("Entered ExecuteCore().");

			// Apply bookmark
			if (this.actualBookmark != null)
			{
				// The bookmark is applied before any size is measured, so the page state it sets
				// is what gets measured and drawn.
				Logger.Debug("Applying bookmarks.");
				IEltenoBookmarkManager bookmarkManager = this.eltenoPage.Context.GetService<IEltenoBookmarkManager>();
				bookmarkManager.Apply(this.actualBookmark.Id);
			}

			// This is the page area inside the margins. GetSpaceForEltenoPage then takes the
			// header, footer, title and filter settings out of it.
			Size pdfPageSize = this.pdfDocument.GetPdfPageSize(this.paperSize, this.pageOrientation, this.margins);

			// Make sure the page uses the entire page in the correct orientation and respecting the margins.
			Size actualVisualizationAreaSize = this.visualizationAreaSize;
			Size visualsAreaSize;
			Point eltenoPageLocation;

			// With the entire page, the fitted size in points is turned back into pixels, so the
			// page is laid out at the PDF size. Otherwise the on-screen pixel size is turned into
			// points and OperationHelper places it within the free space.
			if (this.useEntirePage)
			{
				Logger.Debug("Using entire page.");
				OperationHelper.GetVisualSizeAndLocationWithFitting(this.GetSpaceForEltenoPage(pdfPageSize.Width, pdfPageSize.Height), out visualsAreaSize, out eltenoPageLocation);
				actualVisualizationAreaSize = new PdfUnitConvertor().ConvertToPixels(new SizeF(visualsAreaSize.Width, visualsAreaSize.Height), PdfGraphicsUnit.Point).ToSize();
			}
			else
			{
				Logger.Debug("Not using entire page.");
				Size visualizationAreaSizeInPdfPixels = new PdfUnitConvertor().ConvertFromPixels(actualVisualizationAreaSize, PdfGraphicsUnit.Point).ToSize();
				OperationHelper.GetVisualSizeAndLocation(this.GetSpaceForEltenoPage(pdfPageSize.Width, pdfPageSize.Height), visualizationAreaSizeInPdfPixels, out visualsAreaSize, out eltenoPageLocation);
			}

			// Moves the content below the header and the title. For example, header 40 plus title
			// height 25 moves it down by 65. RenderPageCore later draws the title at Y minus 25,
			// directly above the content.
			eltenoPageLocation.Y += this.GetVerticalOffset();

			// The pixel drawing size becomes RenderPage's visualsAreaSize. The placement size in
			// points becomes its eltenoPageSize.
			this.RenderPage(actualVisualizationAreaSize, visualsAreaSize, eltenoPageLocation);

			Logger.Debug("Exiting ExecuteCore().");
		}

		#endregion

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The caller is responsible for disposing the graphics object.")]
		private void RenderPage(Size visualsAreaSize, Size eltenoPageSize, Point eltenoPageLocation)
		{
			Logger.Debug("Entered RenderPage().");

			// When page per filter value is enabled:
			// We ensure all filtering descriptions are valid before the foreach loop 
			// since the filter values rendered will change every iteration, this saves quite a lot time.
			if (this.includeFilterSettings)
			{
				// Called once before the loop. Only the values change between iterations, not the
				// descriptions.
				this.eltenoPage.EnsureValidFilteringDescriptions();
			}

			IEltenoFilterPanel filterPanel = this.eltenoPage.FilterPanel;

			if (this.filterBasedExportSettings != null)
			{
				Logger.Debug("Rendering page filter-based.");

				// Find the filter
				IEltenoFilter filter;
				// If the filter is not found, filter stays null and the else branch renders one
				// page with no filter applied.
				filterPanel.FilteringSchemeReference[this.filterBasedExportSettings.DataTableIndex].TryGetFilter(this.filterBasedExportSettings.FilterName, out filter);

				if (filter != null)
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Found filter object: '" + filter + "'.");
					}

					IEltenoApplicableFilter applicableFilter;
					// Any filter other than a checkbox hierarchy has its type changed in place to
					// an item filter. It is then used as a single-value column filter, so each
					// value can be applied on its own.
					if (filter.TypeId.TypeIdentifier != EltenoFilterTypeIdentifiersWrapper.CheckBoxHierarchyFilter.TypeIdentifier)
					{
						// convert to item filter
						filter.TypeId = EltenoFilterTypeIdentifiersWrapper.ItemFilter;
						applicableFilter = filter.As<IEltenoSingleValueColumnFilter>();
					}
					else
					{
						applicableFilter = filter.As<IEltenoCheckBoxHierarchyFilter>();
					}

					Size standardPageSize = this.pdfDocument.GetPdfPageSize(this.paperSize, this.pageOrientation, this.margins);

					foreach (object filterValue in applicableFilter.GetValues(this.filterBasedExportSettings.FilterValues))
					{
						Logger.Debug("Applying filter value.");
						applicableFilter.ApplyFilterValue(filterValue);

						IPdfPage pdfPage = this.pdfDocument.CreateNewPage(this.paperSize, this.pageOrientation, this.margins);

						// Measured again for each value, because the filter settings description
						// changes with each applied value.
						int filterSettingsHeight = this.GetFilterSettingsHeight(standardPageSize.Width, standardPageSize.Height);

						Size actualEltenoPageSize;
						Point actualEltenoPageLocation;
                        // With the entire page, only the height shrinks. Otherwise the width is
                        // scaled by the same ratio and the content is centred. For example,
                        // 500x400 with 100 for the filter settings gives 375x300, moved right by
                        // (500-375)/2 = 62.
                        if (this.useEntirePage)
						{
							actualEltenoPageSize = new Size(eltenoPageSize.Width, eltenoPageSize.Height - filterSettingsHeight);
							actualEltenoPageLocation = eltenoPageLocation;
						}
						else
						{
							// Fit it inside the whole page area.
							int newHeight = eltenoPageSize.Height - filterSettingsHeight;
							double ratio = (double)newHeight / eltenoPageSize.Height;
							int newWidth = (int)(eltenoPageSize.Width * ratio);
							actualEltenoPageSize = new Size(newWidth, newHeight);
							actualEltenoPageLocation = new Point(eltenoPageLocation.X + (eltenoPageSize.Width - newWidth) / 2, eltenoPageLocation.Y);
						}
						Logger.Debug("Rendering page per filter.");
						this.RenderPageCore(pdfPage, visualsAreaSize, actualEltenoPageSize, actualEltenoPageLocation);
					}
				}
				else
				{
					Logger.Debug("Did not find the filter object.");
					// Fallback when the filter is not found: a single page with the sizes
					// unchanged.
					IPdfPage pdfPage = this.pdfDocument.CreateNewPage(this.paperSize, this.pageOrientation, this.margins);
					this.RenderPageCore(pdfPage, visualsAreaSize, eltenoPageSize, eltenoPageLocation);
				}
			}
			else
			{
				Logger.Debug("Rendering page not filter-based.");

				// Create a page..
				IPdfPage pdfPage = this.pdfDocument.CreateNewPage(this.paperSize, this.pageOrientation, this.margins);

				// ..then render it.
				this.RenderPageCore(pdfPage, visualsAreaSize, eltenoPageSize, eltenoPageLocation);
			}
			Logger.Debug("Exiting RenderPage().");
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The caller is responsible for disposing the graphics object.")]
		private void RenderPageCore(IPdfPage pdfPage, Size visualsAreaSize, Size eltenoPageSize, Point eltenoPageLocation)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Entering RenderPageCore({0}) with parameters visualsAreaSize={1} eltenoPageSize={2} eltenoPageLocation={3}.", this.eltenoPage != null ? this.eltenoPage.Title : "(null)", visualsAreaSize, eltenoPageSize, eltenoPageLocation);
			}
			// Progress is reported before each PDF page and cancellation is checked after it, so a
			// cancel stops between pages, not partway through one.
			TryReportProgress();

			if (this.includePageTitle)
			{
				Logger.Debug("Rendering page title.");

				// The title sits in the strip just above the content and is as wide as the
				// content.
				Point pageTitleLocation = new Point(eltenoPageLocation.X, eltenoPageLocation.Y - this.pageTitleStyle.Height);
				Size pageTitleSize = new Size(eltenoPageSize.Width, this.pageTitleStyle.Height);
				this.DrawTitle(pdfPage, pageTitleLocation, pageTitleSize);
			}

			// Vector is the default: it is used when the page has no entry in graphicsModes or its
			// entry is Vector.
			if (!this.graphicsModes.ContainsKey(this.eltenoPage.Id) ||
				this.graphicsModes[this.eltenoPage.Id] == Settings.GraphicsMode.Vector)
			{
				// Create a vector graphics object then draw the visual on it.
				Logger.Debug("Rendering page vector-based.");
				// Changes the page's visualizations themselves. Nothing in this class restores
				// their transparency afterwards.
				this.DisablePageTransparency();
				using (VectorGraphics vectorGraphicsObject = VectorGraphics.CreateVectorGraphics(visualsAreaSize, SfEmfType.EmfPlusOnly))
				{
					using (vectorGraphicsObject.SynchronizeRendering())
					{
						// A white background is filled first, so uncovered areas are not
						// transparent in the vector image.
						vectorGraphicsObject.Graphics.FillRectangle(SfBrushes.White, new Rectangle(0, 0, visualsAreaSize.Width, visualsAreaSize.Height));
						this.eltenoPage.Draw(vectorGraphicsObject.Graphics, new RectangleF(0, 0, visualsAreaSize.Width, visualsAreaSize.Height));
					}

					// The vector image, drawn at visualsAreaSize, is scaled into eltenoPageSize at
					// eltenoPageLocation on the PDF page.
					pdfPage.AddVectorGraphics(vectorGraphicsObject, eltenoPageLocation, eltenoPageSize);
				}
			}
			else
			{
				// Render the visual to a bitmap and draw that one on the Pdf page
				Logger.Debug("Rendering page raster-based.");
				// The bitmap is the pixel area multiplied by resolutionMultiplier. ScaleTransform
				// below lets Draw keep using the unscaled rectangle while filling the larger
				// bitmap.
				Size imageSize = new Size((int)(visualsAreaSize.Width * this.resolutionMultiplier), (int)(visualsAreaSize.Height * this.resolutionMultiplier));
				using (SfBitmap bitmap = new SfBitmap(imageSize.Width, imageSize.Height))
				{
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					{
						graphics.ScaleTransform((float)this.resolutionMultiplier, (float)this.resolutionMultiplier);
						graphics.Clear(Color.White);
						this.eltenoPage.Draw(graphics, new RectangleF(0, 0, visualsAreaSize.Width, visualsAreaSize.Height));
					}

					pdfPage.AddBitmap(bitmap, eltenoPageLocation, eltenoPageSize);
				}
			}

			if (this.includeAnnotations)
			{
				// Annotations form a second vector layer with the same location and size. It is
				// added after the content so it lies on top.
				using (VectorGraphics vectorGraphicsObject = VectorGraphics.CreateVectorGraphics(visualsAreaSize, SfEmfType.EmfPlusOnly))
				{
					using (vectorGraphicsObject.SynchronizeRendering())
					{
						this.eltenoPage.RenderAnnotations(vectorGraphicsObject.Graphics, new RectangleF(0, 0, visualsAreaSize.Width, visualsAreaSize.Height));
					}

					pdfPage.AddVectorGraphics(vectorGraphicsObject, eltenoPageLocation, eltenoPageSize);
				}
			}

			Logger.Debug("Rendering page filter settings.");
			// The filter settings go directly below the content. DrawFilterSettings draws nothing
			// when they are off or their description is empty.
			this.DrawFilterSettings(pdfPage, new Point(eltenoPageLocation.X, eltenoPageLocation.Y + eltenoPageSize.Height), new Size(eltenoPageSize.Width, this.GetFilterSettingsHeight(pdfPage.PageWidth, pdfPage.PageHeight)));
			CheckCancel();

			Logger.Debug("Exiting RenderPageCore().");
		}
		
		private void DisablePageTransparency()
		{
			foreach (IEltenoVisual eltenoVisual in this.eltenoPage.Visuals)
			{
				IEltenoVisualization visualization = eltenoVisual.As<IEltenoVisualization>();
				if (visualization != null && visualization.SupportsTransparency && visualization.HasTransparency())
				{
					visualization.ResetTransparency();
				}
			}
		}

		/// <summary>
		/// Free height for the page content. For example, a 500x700 page with header 30, footer 20,
		/// title 25 and filter settings 60 gives 500x565.
		/// </summary>
		private Size GetSpaceForEltenoPage(int pageWidth, int pageHeight)
		{
			int pageTitleHeight = this.includePageTitle ? this.pageTitleStyle.Height : 0;
			int filterSettingsHeight = this.includeFilterSettings ? (this.GetFilterSettingsHeight(pageWidth, pageHeight)) : 0;
			return new Size(pageWidth, pageHeight - this.headerHeight - this.footerHeight - pageTitleHeight - filterSettingsHeight);
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "The bitmap is disposed via the graphics object.")]
		private int GetFilterSettingsHeight(int width, int height)
		{
			string filterSettingsDescription = FilterExportHelper.GetFilterSettingsDescription(this.eltenoPage);
			if (this.includeFilterSettings && !string.IsNullOrEmpty(filterSettingsDescription))
			{
				// A 1x1 bitmap only provides a graphics object that can measure text at the given
				// wrapping width.
				using (SfBitmap bitmap = new SfBitmap(1, 1))
				{
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					{
						int totalFilterSettingsHeight = SpaceBetweenAreas + this.filterSettingsHeaderStyle.Height + (int)graphics.MeasureString(filterSettingsDescription, this.filterSettingsHeaderStyle.Font, width).Height;
						return Math.Min((int)Math.Ceiling(height * 0.3), totalFilterSettingsHeight);
					}
				}
			}

			return 0;
		}

		private int GetVerticalOffset()
		{
			return this.headerHeight + (this.includePageTitle ? this.pageTitleStyle.Height : 0);
		}

		private void DrawTitle(IPdfPage pdfPage, Point location, Size size)
		{
			Rectangle titleArea = new Rectangle(location.X, location.Y, size.Width, size.Height);
			// With a bookmark, the title is prefixed with its display name in brackets, e.g. "[Q1]
			// Sales".
			pdfPage.AddText(this.actualBookmark == null ? this.eltenoPage.Title : String.Format(Thread.CurrentThread.CurrentCulture, "[{0}] {1}", this.actualBookmark.DisplayName, this.eltenoPage.Title), this.pageTitleStyle.Font, titleArea);
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposing the IFont results in SPOT-5832 error.")]
		private void DrawFilterSettings(IPdfPage pdfPage, Point location, Size size)
		{
			string filterSettingsDescription = FilterExportHelper.GetFilterSettingsDescription(this.eltenoPage);
			if (this.includeFilterSettings && !string.IsNullOrEmpty(filterSettingsDescription))
			{
				// The header line starts SpaceBetweenAreas below the content. The body text
				// follows directly below it and gets the rest of the reserved height.
				pdfPage.AddText(Resources.PdfExportFilterSettingsHeader, this.filterSettingsHeaderStyle.Font, new Rectangle(location.X, location.Y + SpaceBetweenAreas, size.Width, this.filterSettingsHeaderStyle.Height));
				pdfPage.AddText(filterSettingsDescription, this.filterSettingsBodyStyle.Font, new Rectangle(location.X, location.Y + SpaceBetweenAreas + this.filterSettingsHeaderStyle.Height, size.Width, size.Height - this.filterSettingsHeaderStyle.Height));
			}
		}
	}
}
