using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PreparedExportReport;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export
{
	/// <summary>
	/// Class with static methods that build the report pages for prepared report.
	/// </summary>
	internal static class PreparedExportReportBuilder
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PreparedExportReportBuilder)); 

		/// <summary>
		/// Builds the report which is ready to be exported.
		/// </summary>
		/// <param name="preparedExportReport">The prepared report.</param>
		/// <returns>The report, ready to export.</returns>
		public static ExportReport BuildForExport(PreparedExportReport preparedExportReport)
		{
			// The accumulated chart item limit of 1000 applies only when the client type is not
			// the default value; otherwise no limit is passed.
			int? chartMaxAccumulatedItems= ProductConstants.ClientType != default(ClientType) ? 1000 : default(int?);
			using (PreparedExportReportRepeaterResultCache cache = preparedExportReport.BuildResultCache( chartMaxAccumulatedItems))
			{
				ExportReport report = null;
				using (var reportSnapshot = Snapshot<PreparedExportReport>.Create(preparedExportReport))
				{
					reportSnapshot.Read(snapshotNode =>
					{
						report = Build(snapshotNode, cache, ExportSettings.GetRasterDpi(snapshotNode.RasterQuality));
					});
				}

				// Log errors
				bool errorsLogged = false;
				// The summary line naming the report is written once, before the first page error,
				// and only if there is at least one error.
				foreach (Tuple<int, string> pageError in report.GetPagesWithError())
				{
					if (!errorsLogged)
					{
						Log.ErrorFormat("There were errors while exporting prepared report {0}", preparedExportReport.Title);
						errorsLogged = true;
					}
					Log.ErrorFormat("Page {0}: {1}", pageError.Item1, pageError.Item2);
				}
				return report;
			}
		}

		/// <summary>
		/// Builds the report which is ready to be exported.
		/// </summary>
		/// <param name="preparedExportReport">The prepared report.</param>
		/// <param name="cache">Cache containing results of repeater album pages or visuals (for prepared report) or repeater visuals using visuals (for prepared visualizations.)</param>
		/// <param name="rasterDpi">The raster dpi</param>
		/// <returns>The report, ready to export.</returns>
		public static ExportReport Build(PreparedExportReport preparedExportReport, PreparedExportReportRepeaterResultCache cache, int rasterDpi)
		{
			Document doc = preparedExportReport.Context.GetAncestor<Document>();
			var sheetCounter = new ExportSheetCounter();
			var dummySheetCounterForLayout = new ExportSheetCounter();
			var exportSheets = new List<ExportSheet>();
			ExportSettings settings =
				new ExportSettings(
					preparedExportReport.Paper,
					preparedExportReport.IsLandscape,
					preparedExportReport.VisualizationAreaScale,
					preparedExportReport.VisualizationAreaAspectRatio,
					new Size(1000, 600),
					VisualizationExportSettings.CreateDefault(), VisualizationExportSettings.CreateDefault())
					.WithProportions(preparedExportReport.Proportion)
					.WithRasterQuality(preparedExportReport.RasterQuality)
					.WithShowAnnotationsThreeState(preparedExportReport.ShowAnnotations);

			// For original size the visualization area is taken from the document: the available
			// layout area when fit-to-window is on, otherwise the fixed configured size.
			if (preparedExportReport.Proportion == Proportions.AsOnScreen)
			{
				if (doc.PageManager.Pages.VisualizationAreaSize.FitToWindow)
				{
					var vizAreaLayoutService = preparedExportReport.Context.GetService<VisualizationAreaLayoutService>();
					settings = settings.Resize(vizAreaLayoutService.AvailableVisualizationAreaSize);
				}
				else
				{
					settings = settings.Resize(doc.PageManager.Pages.VisualizationAreaSize.Size);
				}
			}

			string cssJson = doc.StyleSheetHtmlCssJSon;

			var viewSettings = new ViewSettings(rasterDpi, SfTextRenderingHint.AntiAlias, false, RenderPurpose.Export);
			var boxDocument = Box.CreatePath(ContainmentModel.Document, doc);
			boxDocument.ViewSettings = viewSettings;
			var boxPage = new Box(ContainmentModel.Page, boxDocument,null);
			var boxSheet = new Box(ContainmentModel.ExportSheet, boxPage, null);
			var sheetContentBox = new Box(ContainmentModel.ExportSheetContent, boxSheet, null);
			// The shared sheet content box is locked before the per-sheet layouts create their
			// child boxes from it.
			sheetContentBox.Lock();

			var sheetSettings = new ExportSheetSettings(preparedExportReport.Paper, preparedExportReport.IsLandscape,
				new Margins(ExportSettings.GetMarginWidthInPixels(preparedExportReport.SheetMargin)));

			try
			{
				using (Snapshot<PreparedExportReport> reportSnapshot = Snapshot<PreparedExportReport>.CreateFromSnapshotNode(preparedExportReport))
				{
					foreach (PreparedExportReportSheetResult result in preparedExportReport.GetExportResultSheets(cache))
					{
						// Each result is disposed once its sheet or sheets are created, including
						// when cancellation throws.
						using (result)
						{
							// Checked per result so cancellation takes effect between sheets; a
							// cancel throws ProgressCanceledException, handled below.
							ProgressService.CurrentProgress.CheckCancel();
							var resultPage = result as PreparedExportReportSheetPageResult;
							var resultVisual = result as PreparedExportReportSheetVisualResult;
							if (resultPage != null)
							{
								resultPage.Snapshot.Read(page =>
								 {
									 using (ExportSheetContextStack contexts = resultPage.CreateContextsForSheet(sheetCounter, resultPage.Snapshot, reportSnapshot))
									 {
										 var exportElements = new ExportElementsLayout(preparedExportReport, sheetSettings, sheetContentBox, contexts, page);
										 Box sheetTopLevelBox = AdHocExportReportBuilder.CreateElementBox(sheetContentBox, settings, exportElements.ContentBounds);
										 var exportElement = new ExportSheetVisualizationAreaElement(resultPage.Snapshot.Clone(), sheetTopLevelBox, settings);
										 exportSheets.Add(CreateSheetForPage(sheetSettings, cssJson, contexts, exportElement, exportElements, resultPage.Snapshot));

										 ProgressService.CurrentProgress.TryReportProgress();
									 }
								 });
							}
							else if (resultVisual != null)
							{
								resultVisual.Snapshot.Read(visual =>
								 {
									 Page page = visual.Context.GetAncestor<Page>();

									 using (Snapshot<Page> pageSnapshot = Snapshot<Page>.CreateFromSnapshotNode(page))
									 {
										 ExportElementsLayout exportElements;
										 // This layout pass uses a separate counter so creating
										 // contexts only to measure the header and footer does not
										 // advance the real sheet numbering.
										 using (ExportSheetContextStack contexts = resultVisual.CreateContextsForSheet(dummySheetCounterForLayout, pageSnapshot, reportSnapshot))
										 {
											 exportElements = new ExportElementsLayout(preparedExportReport, sheetSettings, sheetContentBox, contexts, page);
										 }

										 Box sheetTopLevelBox = AdHocExportReportBuilder.CreateElementBox(sheetContentBox, settings, exportElements.ContentBounds);
										 VisualizationExportSettings vizSettings = resultVisual.VisualNode.ExportSettings;
										 ExportSettings adhocSettings = settings.WithVisualizationSettings(vizSettings).WithWhatToExport(ExportSettings.WhatToExport.ActiveVisualization);
										 if (vizSettings.Unfold)
										 {
											 foreach (ExportSheetElement element in visual.InternalContent.GetExportContext().UnfoldVisual(adhocSettings, sheetTopLevelBox, cssJson, sheetSettings))
											 {
												 // Each unfolded part gets its own contexts from the
												 // real counter, so every resulting sheet receives
												 // its own sheet number.
												 using (ExportSheetContextStack contexts = resultVisual.CreateContextsForSheet(sheetCounter, pageSnapshot, reportSnapshot))
												 {
													 exportSheets.Add(CreateSheetForPage(sheetSettings, cssJson, contexts, element, exportElements, pageSnapshot));
												 }
											 }
										 }
										 else
										 {
											 using (ExportSheetContextStack contexts = resultVisual.CreateContextsForSheet(sheetCounter, pageSnapshot, reportSnapshot))
											 {
												 var exportElement = new ExportSheetSingleVisualElement(resultVisual.Snapshot.Clone(), sheetTopLevelBox, adhocSettings, -1);
												 exportSheets.Add(CreateSheetForPage(sheetSettings, cssJson, contexts, exportElement, exportElements, pageSnapshot));
												 ProgressService.CurrentProgress.TryReportProgress();
											 }
										 }
									 }
								 });
							}
						}
					}
				}
			}
			catch (ProgressCanceledException)
			{
				// Sheets built before a cancel are disposed here because the caller never receives
				// them; the exception is then rethrown unchanged.
				foreach (ExportSheet exportSheet in exportSheets)
				{
					exportSheet.Dispose();
				}
				throw;
			}

			return new ExportReport(exportSheets);
		}

		private static ExportSheet CreateSheetForPage(ExportSheetSettings sheetSettings, string cssJson,
			ExportSheetContextStack contexts, ExportSheetElement exportSheetElement,
			ExportElementsLayout exportElementsBounds, Snapshot<Page> pageSnapshot)
		{
			var elements = new List<ExportSheetElement> { exportSheetElement };

			foreach (Tuple<Box, string, int> box in exportElementsBounds.GetVisibleBoxes())
			{
				// A value of 1 in the third tuple item marks a single-line text box; each text
				// element gets its own clones of the page snapshot and contexts.
				elements.Add(new ExportSheetTextElement(pageSnapshot.Clone(), box.Item1, box.Item2, box.Item3 == 1, contexts.Clone()));
			}

			// The sheet receives a separate clone of the contexts, apart from the clones handed to
			// its text elements.
			var sheet = new ExportSheet(cssJson, sheetSettings, contexts.Clone(), elements.ToArray());
			return sheet;
		}

		/// <summary>
		/// Calculates the layout, e.g. what space should be reserved for the text, and what can be used for the actual visual or visualizations.
		/// Also creates the <see cref="Box"/> instances containing the text and style for a certain element.
		/// </summary>
		private class ExportElementsLayout
		{
			public ExportElementsLayout(PreparedExportReport preparedExportReport, ExportSheetSettings sheetSettings, Box sheetContentBox, ExportSheetContextStack contextStack, Page page)
			{
				Size sheetContentSizeInMillimeters = sheetSettings.SheetContentSizeInPixels;
				Size sheetOuterMarginSizeInMillimeters = sheetSettings.SheetOuterMarginSizeInPixels;

				// Initialize contentBounds
				Point contentBoundsPoint = new Point(sheetSettings.InnerMargins.Left, sheetSettings.InnerMargins.Top);
				int contentBoundsHeight = sheetContentSizeInMillimeters.Height;

				// Height of the header text decoration.
				int headerHeight = 0;
				int footerHeight = 0;
				// The outer-margin width is split into three header/footer columns; e.g. a width
				// of 1000 gives left 333, center 334 and right 333, with the center column taking
				// the remainder of the division by 3. Footers reuse the same columns.
				int headerWidth = sheetOuterMarginSizeInMillimeters.Width/3;
				int headerLeftX = sheetSettings.OuterMargins.Left;
				int headerCenterX = headerLeftX + headerWidth;
				int headerCenterWidth = headerWidth + sheetOuterMarginSizeInMillimeters.Width%3; // center text gets any remainder
				int headerRightX = headerCenterX + headerCenterWidth;

				// Outer margins settings
				PageMarginTextDecorations pageMarginTextDecorations = preparedExportReport.PageMarginTextDecorations;

				Func<string, string> processText = text => contextStack.Process(text, page);

				// Count lines. Used to get height for box.
				Func<MarginTextDecorationArea, int> getTextHeightInLines = (area) =>
				{
					string text = processText(area.Text);
					// The line count is the number of '\n' in the processed text plus one, so an
					// empty text still counts as one line and "a\nb" counts as two. Text is
					// processed through the context stack first, so expanded fields that add line
					// breaks are included.
					return 1 + text.Count(c => c == '\n');
				};

				// Height is font height times line count plus padding, border and margin, rounded
				// up so text is never clipped by truncation.
				Func<Box, int, int> getHeight = (box, textLinesCont) => (int)Math.Ceiling(
					(box.CreateCachedFont().GetHeight() * textLinesCont) + box.GetPaddingBorderMargin().Height);

				Func<MarginTextDecorationPosition, MarginTextDecorationArea, int, int, Tuple<Box, string, int>> createHeader =
					(position, area, x, w) =>
					{
						// Empty areas yield null; GetVisibleBoxes filters these out so no text
						// element is created for them.
						if (area.IsEmpty) return null;

						Box box = area.CreateBox(position, sheetContentBox);
						// Calculate height text box (indipendent on bounds)
						int textLinesCount = getTextHeightInLines(area);
						int height = getHeight(box, textLinesCount);

						// headerHeight keeps the tallest of the three header areas so
						// enlargeHeader can give every header box the same height.
						headerHeight = Math.Max(headerHeight, height);
						box.SetBounds(new Rectangle(x, sheetSettings.OuterMargins.Top, w, height));
						return new Tuple<Box, string, int>(box, area.Text, textLinesCount);
					};

				Func<MarginTextDecorationPosition, MarginTextDecorationArea, int, int, Tuple<Box, string, int>> createFooter =
					(position, area, x, w) =>
					{
						if (area.IsEmpty) return null;
						Box box = area.CreateBox(position, sheetContentBox);
						// Calculate height text box (indipendent on bounds)
						int textLinesCount = getTextHeightInLines(area);
						int height = getHeight(box, textLinesCount);

						footerHeight = Math.Max(footerHeight, height);
						// The footer's Y position and height are left at zero here because the
						// final footer height is known only after all three areas are measured;
						// enlargeFooter sets both afterwards.
						box.SetBounds(new Rectangle(x, 0, w, 0));
						return new Tuple<Box, string, int>(box, area.Text, textLinesCount);
					};

				// Header fields
				if (pageMarginTextDecorations.IsHeaderVisible())
				{
					OuterMarginTextDecoration header = pageMarginTextDecorations.Header.Content;

					HeaderLeftBox = createHeader(MarginTextDecorationPosition.HeaderLeft, header.Left, headerLeftX, headerWidth);
					HeaderCenterBox = createHeader(MarginTextDecorationPosition.HeaderCenter, header.Center, headerCenterX, headerCenterWidth);
					HeaderRightBox = createHeader(MarginTextDecorationPosition.HeaderRight, header.Right, headerRightX,
						headerWidth);
					
					// Enlarge all header boxes to make them the same height
					Action<Tuple<Box, string, int>> enlargeHeader = tuple =>
					{
						if (tuple == null) return;
						Box box = tuple.Item1;
						Rectangle rect = box.GetBounds();
						box.SetBounds(new Rectangle(rect.X, rect.Y, rect.Width, headerHeight));
					};

					enlargeHeader(HeaderLeftBox);
					enlargeHeader(HeaderCenterBox);
					enlargeHeader(HeaderRightBox);

					// Adjust content position and size according to header
					int headerContentDelta = headerHeight - (sheetSettings.InnerMargins.Top - sheetSettings.OuterMargins.Top);
					headerContentDelta = Math.Max(0, headerContentDelta);
					contentBoundsPoint.Offset(0, headerContentDelta);
					contentBoundsHeight -= headerContentDelta;
				}

				if (pageMarginTextDecorations.IsTitleVisible())
				{
					// Title field
					DecorationSection<MarginTextDecorationArea> innerMarginTextDecoration = pageMarginTextDecorations.Title;
					MarginTextDecorationArea title = innerMarginTextDecoration.Content;
					Box box = title.CreateBox(MarginTextDecorationPosition.Title, sheetContentBox);
					int textLinesCount = getTextHeightInLines(title);
					int height = getHeight(box, textLinesCount);

					// The title starts at the current content top, which is already below any
					// header overflow; this is why the header is laid out before the title.
					box.SetBounds(new Rectangle(sheetSettings.InnerMargins.Left, contentBoundsPoint.Y, sheetContentSizeInMillimeters.Width, height));
					TitleBox = new Tuple<Box, string, int>(box, title.Text, textLinesCount);

					// Adjust content position and size according to title
					contentBoundsPoint.Offset(0, height);
					contentBoundsHeight -= height;
				}

				int contentBoundsBottom = sheetSettings.SheetSizeInPixels.Height - sheetSettings.InnerMargins.Bottom;
				// Footer fields
				if (pageMarginTextDecorations.IsFooterVisible())
				{
					OuterMarginTextDecoration footer = pageMarginTextDecorations.Footer.Content;
					FooterLeftBox = createFooter(MarginTextDecorationPosition.FooterLeft, footer.Left, headerLeftX, headerWidth);
					FooterCenterBox = createFooter(MarginTextDecorationPosition.FooterCenter, footer.Center, headerCenterX, headerCenterWidth);
					FooterRightBox = createFooter(MarginTextDecorationPosition.FooterRight, footer.Right, headerRightX, headerWidth);

					// Enlarge all footer boxes to make them the same height
					int posY = sheetSettings.SheetSizeInPixels.Height - (sheetSettings.OuterMargins.Bottom + footerHeight);
					Action<Tuple<Box, string, int>> enlargeFooter = tuple =>
					{
						if (tuple == null) return;
						Box box = tuple.Item1;
						Rectangle rect = box.GetBounds();
						box.SetBounds(new Rectangle(rect.X, posY, rect.Width, footerHeight));
					};

					enlargeFooter(FooterLeftBox);
					enlargeFooter(FooterCenterBox);
					enlargeFooter(FooterRightBox);

					// Adjust content position and size according to footer
					int contentMarginsBottomDelta = footerHeight - (sheetSettings.InnerMargins.Bottom - sheetSettings.OuterMargins.Bottom);
					contentMarginsBottomDelta = Math.Max(0, contentMarginsBottomDelta);
					contentBoundsHeight -= contentMarginsBottomDelta;
					contentBoundsBottom -= contentMarginsBottomDelta;
				}

				if (pageMarginTextDecorations.IsInfoAreaVisible())
				{
					MarginTextDecorationArea infoArea = pageMarginTextDecorations.InfoArea.Content;
					Box box = infoArea.CreateBox(MarginTextDecorationPosition.InfoArea, sheetContentBox);
					int textLinesCount = getTextHeightInLines(infoArea);
					int height = getHeight(box, textLinesCount);
					// The info area sits directly above the content bottom, which already excludes
					// any footer overflow, so it must be placed after the footer is laid out.
					int positionY = contentBoundsBottom - height;
					box.SetBounds(new Rectangle(sheetSettings.InnerMargins.Left, positionY, sheetContentSizeInMillimeters.Width, height));
					InfoAreaBox = new Tuple<Box, string, int>(box, pageMarginTextDecorations.InfoArea.Content.Text, textLinesCount);
					// Adjust content size according to info area
					contentBoundsHeight -= height;
				}

				ContentBounds = new Rectangle(contentBoundsPoint, new Size(sheetContentSizeInMillimeters.Width, contentBoundsHeight));
			}

			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> HeaderLeftBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> HeaderCenterBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> HeaderRightBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> TitleBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> InfoAreaBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> FooterLeftBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> FooterCenterBox { get; set; }
			/// <summary>
			/// Tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			private Tuple<Box, string, int> FooterRightBox { get; set; }

			/// <summary>
			/// Gets the bounds to use for visualization and rich text items.
			/// </summary>
			public Rectangle ContentBounds { get; private set; }

			/// <summary>
			/// Gets the boxes used for the text decorations. null if the box for the corresponding position should not be visible.
			/// The box is a tuple containing a <see cref="Box"/> item, the text used in the box, and the number of text lines as third item.
			/// </summary>
			public IEnumerable<Tuple<Box, string, int>> GetBoxes()
			{
				yield return this.HeaderLeftBox;
				yield return this.HeaderCenterBox;
				yield return this.HeaderRightBox;
				yield return this.TitleBox;
				yield return this.InfoAreaBox;
				yield return this.FooterLeftBox;
				yield return this.FooterCenterBox;
				yield return this.FooterRightBox;
			}

			/// <summary>
			/// Gets the non-null boxes used for text decorations
			/// </summary>
			public IEnumerable<Tuple<Box, string, int>> GetVisibleBoxes()
			{
				// Keeps the fixed order header, title, info area, footer while dropping hidden or
				// empty areas.
				return GetBoxes().Where(t => t != null);
			}
		}
	}
}
