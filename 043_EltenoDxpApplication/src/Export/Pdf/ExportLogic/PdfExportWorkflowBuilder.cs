/*
 * Builds an ordered list of export operations that all draw into one newly created PDF document.
 * For each selected bookmark, or one pass with no bookmark, operations are added according to the
 * export scope. Header and footer operations are appended after all content operations. For the
 * active-page, active-visualization and details-on-demand scopes, the bookmark is applied while
 * building. The active references read in the switch therefore reflect it.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Application.Export.Pdf.EltenoWrappers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic
{
	/// <summary>
	/// Pdf export workflow builder.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class PdfExportWorkflowBuilder
	{
		/// <summary>
		/// Creates an export workflow for the given <paramref name="eltenoDocument"/> and
		/// <paramref name="exportSettings"/>.
		/// </summary>
		/// <param name="eltenoDocument">The Elteno document.</param>
		/// <param name="exportSettings">The settings of the export.</param>
		/// <returns>The export workflow.</returns>
		public static PdfExportWorkflow CreatePdfExportWorkflow(IEltenoDocument eltenoDocument, PdfExportSettings2 exportSettings)
		{
			var pdfDocument = PdfEngineManager.CreatePdfDocument();
			var pdfExportWorkflow = new PdfExportWorkflow(pdfDocument);
			Size visualizationAreaSize = eltenoDocument.ActivePageReference.VisualizationAreaSize;
			// A zero width or height falls back to 800x600.
			if (visualizationAreaSize.Height == 0 || visualizationAreaSize.Width == 0)
			{
				visualizationAreaSize = new Size(800, 600);
			}

			// Ensure that the list has an entry for export with no bookmark applied if the list is empty.
			List<System.Guid> bookmarksToApply = exportSettings.BookmarkSettings;
			// An empty selection becomes a single Guid.Empty entry. That entry means no bookmark,
			// so bookmarkToApply stays null for it.
			if (bookmarksToApply.Count == 0)
			{
				bookmarksToApply = new List<System.Guid> { System.Guid.Empty };
			}

			IEltenoBookmarkManager bookmarkManager = eltenoDocument.Context.GetService<IEltenoBookmarkManager>();
			foreach (System.Guid bookmarkId in bookmarksToApply)
			{
				ExportableBookmark bookmarkToApply = null;
				// Apply the bookmark

				if (bookmarkId != System.Guid.Empty)
				{
					IEltenoBookmark bookmark;
					// Unknown or non-applicable bookmarks add no operations. If every bookmark is
					// skipped, only header and footer operations remain.
					if (!bookmarkManager.TryGetBookmark(bookmarkId, out bookmark) || !bookmarkManager.CanApply(bookmark.BookmarkObject))
					{
						// Skip bookmarks that are no longer valid or valid for export.
						continue;
					}

					bookmarkToApply = new ExportableBookmark
					{
						Id = bookmarkId,
						DisplayName = bookmark.Name
					};

					// These scopes read ActivePageReference or ActiveVisualReference below, so the
					// bookmark is applied before they are read. For the all-pages scopes it is
					// only passed on to the operations.
					if (exportSettings.ExportScope == ExportScope.ActivePage
					    || exportSettings.ExportScope == ExportScope.ActiveVisualization
					    || exportSettings.ExportScope == ExportScope.ActivePageOnePagePerVisualization
					    || exportSettings.ExportScope == ExportScope.DetailsOnDemand)
					{
						bookmarkManager.Apply(bookmarkToApply.Id);
					}
				}
				

				switch (exportSettings.ExportScope)
				{
					case ExportScope.ActivePage:
						pdfExportWorkflow.Operations.Add(new ExportPageOperation(
							eltenoDocument.ActivePageReference, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize));
						break;

					case ExportScope.ActivePageOnePagePerVisualization:
						foreach (IEltenoVisual eltenoVisual in GetSortedVisualList(eltenoDocument.ActivePageReference.Visuals))
						{
							pdfExportWorkflow.Operations.Add(CreateVisualExportOperation(
															eltenoVisual, pdfDocument, exportSettings, bookmarkToApply, visualizationAreaSize));
						}
						break;

					case ExportScope.ActiveVisualization:
						pdfExportWorkflow.Operations.Add(CreateVisualExportOperation(eltenoDocument.ActiveVisualReference,
							pdfDocument, exportSettings, bookmarkToApply, visualizationAreaSize));
						break;

					case ExportScope.AllPages:
						foreach (IEltenoPage eltenoPage in eltenoDocument.Pages)
						{
							// Each page gets its own area size, computed with 800x600 passed in as
							// the argument.
							Size pageVisualizationAreaSize = eltenoPage.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
							pdfExportWorkflow.Operations.Add(new ExportPageOperation(eltenoPage, pdfDocument, bookmarkToApply, exportSettings, pageVisualizationAreaSize));
						}
						break;

					case ExportScope.AllPagesOnePagePerVisualization:
						foreach (IEltenoPage eltenoPage in eltenoDocument.Pages)
						{
							Size pageVisualizationAreaSize = eltenoPage.ComputeVisualizationAreaSizeForExport(new Size(800, 600));
							foreach (IEltenoVisual eltenoVisual in GetSortedVisualList(eltenoPage.Visuals))
							{
								pdfExportWorkflow.Operations.Add(CreateVisualExportOperation(eltenoVisual, pdfDocument, exportSettings, bookmarkToApply, pageVisualizationAreaSize));
							}
						}
						break;

					case ExportScope.DetailsOnDemand:
						pdfExportWorkflow.Operations.Add(CreateDetailsOnDemandExportOperation(eltenoDocument.ActivePageReference,
						                                            pdfDocument, exportSettings, bookmarkToApply, visualizationAreaSize));
						break;

					default:
						// Any scope value not handled above throws.
						throw new EnumNotImplementedException<ExportScope>(exportSettings.ExportScope);
				}
			}

			// Both the flag and a non-null header are required. Each of these operations is added
			// once, after every content operation.
			if (exportSettings.UseHeader && exportSettings.Header != null)
			{
				pdfExportWorkflow.Operations.Add(new SetDocumentHeaderOperation(pdfDocument, exportSettings.Header));
			}

			if (exportSettings.UseFooter && exportSettings.Footer != null)
			{
				pdfExportWorkflow.Operations.Add(new SetDocumentFooterOperation(pdfDocument, exportSettings.Footer));
			}

			return pdfExportWorkflow;
		}

		private static ExportVisualOperation CreateVisualExportOperation(IEltenoVisual eltenoVisual, Pdf.IPdfDocument pdfDocument, PdfExportSettings2 exportSettings, ExportableBookmark bookmarkToApply, Size visualizationAreaSize)
		{
			// Only when non-visible content is included do the four table types get a trellised
			// table operation and other trellis visualizations a trellised visual operation. Every
			// other case gets a plain visual operation.
			if (exportSettings.IncludeNonVisibleContent)
			{
				if (eltenoVisual.TypeId != null && eltenoVisual.TypeId.TypeIdentifier == EltenoVisualTypeIdentifiersWrapper.Table.TypeIdentifier)
				{
					return new ExportTrellisedTableOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
				}
				if (eltenoVisual.TypeId != null && eltenoVisual.TypeId.TypeIdentifier == EltenoVisualTypeIdentifiersWrapper.CrossTable.TypeIdentifier)
				{
					return new ExportTrellisedTableOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
				}
				if (eltenoVisual.TypeId != null && eltenoVisual.TypeId.TypeIdentifier == EltenoVisualTypeIdentifiersWrapper.GraphicalTable.TypeIdentifier)
				{
					return new ExportTrellisedTableOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
				}
				if (eltenoVisual.TypeId != null && eltenoVisual.TypeId.TypeIdentifier == EltenoVisualTypeIdentifiersWrapper.SummaryTable.TypeIdentifier)
				{
					return new ExportTrellisedTableOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
				}
				if (eltenoVisual.As<IEltenoTrellisVisualization>() != null)
				{
					return new ExportTrellisedVisualOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
				}
			}

			return new ExportVisualOperation(eltenoVisual, pdfDocument, bookmarkToApply, exportSettings, visualizationAreaSize);
		}


		/// <summary>
		/// Chooses the trellised details-on-demand operation when non-visible content is included,
		/// and the plain one otherwise.
		/// </summary>
		private static ExportVisualOperation CreateDetailsOnDemandExportOperation(IEltenoPage eltenoPage, Pdf.IPdfDocument pdfDocument, PdfExportSettings2 exportSettings, ExportableBookmark bookMarkToApply, Size visualizationAreaSize)
		{
			if (exportSettings.IncludeNonVisibleContent)
			{
				return new ExportTrellisedDetailsOnDemandOperation(eltenoPage, pdfDocument, bookMarkToApply, exportSettings, visualizationAreaSize);
			}
			else
			{
				return new ExportDetailsOnDemandOperation(eltenoPage, pdfDocument, bookMarkToApply, exportSettings, visualizationAreaSize);
			}
		}

		/// <summary>
		/// Orders visuals top to bottom, then left to right within a row. For example, (10,50)
		/// comes before (200,50), which comes before (0,80). List.Sort is not stable, so visuals at
		/// the same location may come out in either order.
		/// </summary>
		private static IEnumerable<IEltenoVisual> GetSortedVisualList(IEnumerable<IEltenoVisual> visuals)
		{
			var sortedVisuals = new List<IEltenoVisual>(visuals);
			sortedVisuals.Sort(
				(firstVisual, secondVisual) =>
					{
						System.Drawing.Point firstLocation = firstVisual.Location;
						System.Drawing.Point secondLocation = secondVisual.Location;
						if (firstLocation == secondLocation)
						{
							return 0;
						}
						
						if (firstLocation.Y == secondLocation.Y)
						{
							if (firstLocation.X < secondLocation.X)
							{
								return -1;
							}

							return 1;
						}

						if (firstLocation.Y < secondLocation.Y)
						{
							return -1;
						}

						return 1;
					});

			return sortedVisuals;
		}
	}
}
