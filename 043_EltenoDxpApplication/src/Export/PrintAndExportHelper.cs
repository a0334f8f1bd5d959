/*
 * Renders visuals and a page's filter state for printing and export, to raster images, EMF
 * metafiles and HTML with PNG parts. GetVisualExporter picks an exporter by the kind of visual:
 * cross table, graphical table, other table, trellis visualization, or a plain fallback. Callers
 * then read NumberOfPages and call Render or RenderToHtml once per page index. The table-based
 * exporters share one TableExporter. At construction it lays out the description and legend and
 * splits the remaining space into cell ranges, one per page; when rendering it draws either those
 * ranges or the plot messages. Each exporter owns the renderers, string formats and helpers it
 * creates and releases them in Dispose, so callers must dispose it after its last page.
 */
namespace Elteno.Dxp.Application.Export
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Tables;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Drawing.Enums;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.IO;
	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Application.Visuals.Miniatures;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Static helper that hosts every exporter type below as a nested class; its helper methods
	/// keep no state between calls.
	/// </summary>
	internal static class PrintAndExportHelper
	{
		/// <summary>
		/// Upper bound on the lines GetFilterSettings returns, counting table headers as well as
		/// filters; when there are more, the twentieth line becomes "...".
		/// </summary>
		private const int MaxFilterCount = 20;

		/// <summary>
		/// Create a metafile in-memory, optionally assigning it to the specified path.
		/// </summary>
		/// <param name="path">File path for the metafile.</param>
		/// <param name="dimensions">Dimensions in device pixels.</param>
		/// <param name="graphics">Graphics for the metafile.</param>
		public static SfMetafile CreateMetafile(string path, SizeF dimensions, out SfGraphics graphics)
		{
			// Fractional sizes are rounded, so 100.6 x 50.4 becomes 101 x 50.
			var sz = new Size((int)Math.Round(dimensions.Width), (int)Math.Round(dimensions.Height));
			// The scratch bitmap only supplies a reference device context for the metafile. It and
			// its graphics are disposed when this method returns, while the metafile outlives
			// them.
			using (var img = new SfBitmap(sz.Width, sz.Height))
			using (var dummy = SfGraphics.FromImage(img))
			{
				// The device context is held only while the metafile is created, and it is
				// released in finally even if the constructor or the white fill throws.
				IntPtr hdc = dummy.GetHdc();
				try
				{
					var rect = new Rectangle(0, 0, sz.Width, sz.Height);
					var mf = new SfMetafile(path, hdc, rect, SfEmfType.EmfPlusDual, "test meta");
					// The caller receives this graphics through the out parameter and owns it
					// together with the returned metafile; ExportVisualizationToImage disposes it
					// before the metafile.
					graphics = SfGraphics.FromImage(mf);
					// Fills the whole frame white so that everything the exporter draws lands on
					// an opaque background.
					graphics.FillRectangle(SfBrushes.White, rect);

					return mf;
				}
				finally
				{
					dummy.ReleaseHdc(hdc);
				}
			}
		}

		/// <summary>
		/// Renders one page of an exporter into a file. The Emf format produces a metafile; any
		/// other format produces a bitmap saved in that format. Annotations are drawn over the
		/// visual when requested. renderManager may be null, in which case the default text
		/// rendering hint is kept.
		/// </summary>
		public static void ExportVisualizationToImage(string filePath, SfImageFormat targetFileFormat, VisualExporter exporter, int pageNumber, SizeF controlSize, bool drawTitle,
			bool includeAnnotations, RenderManager renderManager)
		{
			// Some visualizations has a size of zero and will fail. Return if that's the case.
			if (controlSize.Width == 0.0 || controlSize.Height == 0.0)
				return;

			// These bounds truncate while the bitmap below rounds, so a control 100.6 wide gets a
			// 101-pixel image but 100-pixel render bounds.
			Rectangle exportBounds = new Rectangle(0, 0, (int)controlSize.Width, (int)controlSize.Height);
			if (SfImageFormat.Emf == targetFileFormat)
			{
				SfGraphics graphics;
				// The metafile is disposed at the end of this using block. The graphics is flushed
				// and disposed inside it, so all drawing is recorded before the metafile closes.
				using (CreateMetafile(filePath, controlSize, out graphics))
				{
					if (renderManager != null)
						graphics.TextRenderingHint = renderManager.TextRenderingHint;

					graphics.CompositingMode = SfCompositingMode.SourceOver;
					graphics.CompositingQuality = SfCompositingQuality.HighQuality;
					// The exporter draws first and annotations go on top; pageNumber is passed
					// through as the exporter's page index.
					exporter.Render(graphics, exportBounds, pageNumber, drawTitle);
					if (includeAnnotations)
						AnnotationsExport.RenderAnnotations(exporter.Visual, graphics, exportBounds, RenderPurpose.Export);
					graphics.Flush();
					graphics.Dispose();
				}
			}
			else
			{
				// Raster path: fill white, render, and dispose the graphics before Save so that
				// every draw call has reached the bitmap.
				SfBitmap img = new SfBitmap((int)Math.Round(controlSize.Width), (int)Math.Round(controlSize.Height));
				SfGraphics graphics = SfGraphics.FromImage(img);
				if (renderManager != null)
					graphics.TextRenderingHint = renderManager.TextRenderingHint;

				graphics.FillRectangle(SfBrushes.White, img.GetPixelBounds());
				exporter.Render(graphics, exportBounds, pageNumber, drawTitle);
				if (includeAnnotations)
					AnnotationsExport.RenderAnnotations(exporter.Visual, graphics, exportBounds, RenderPurpose.Export);
				graphics.Dispose();
				img.Save(filePath, targetFileFormat);
				img.Dispose();
			}
		}

		/// <summary>
		/// Returns the part of text that fits bounds in font, ending it with "..." when anything
		/// was cut. Example: for 50 characters of which 20 fit, the result is the first 17
		/// characters plus "...", 20 in all. If 3 or fewer fit, the result is just "...". Empty
		/// text stays empty.
		/// </summary>
		public static string TruncateText(string text, SfFont font, Rectangle bounds)
		{
			int fittedCharacters;
			// fittedCharacters is counted against at most the first 10000 characters, so longer
			// text is always cut and gets "...".
			MeasureString(text, font, bounds, out fittedCharacters);
			string result = text.Substring(0, fittedCharacters);
			if (result.Length < text.Length)
			{
				if (result.Length > 3)
				{
					result = result.Substring(0, fittedCharacters - 3) + "...";
				}
				else
				{
					result = "...";
				}
			}
			return result;
		}

		/// <summary>
		/// Measures on the graphics of a 1x1 scratch bitmap. TruncateText ignores the returned size
		/// and uses only the fitted character count.
		/// </summary>
		private static SizeF MeasureString(string text, SfFont font, Rectangle bounds, out int fittedCharacters)
		{
			// Truncate text here as 500K characters produces a size that is too large for layout
			if (text.Length > 10000)
				text = text.Substring(0, 10000);
			using (var dummy = new SfBitmap(1, 1))
			using (var dummyGraphics = SfGraphics.FromImage(dummy))
			using (var format = new SfStringFormat())
			{
				// Trailing spaces count towards the measured width.
				format.FormatFlags = SfStringFormatFlags.MeasureTrailingSpaces;
				format.Trimming = SfStringTrimming.EllipsisCharacter;
				int lines;
				return dummyGraphics.MeasureString(text, font, bounds.Size, format, out fittedCharacters, out lines);
			}
		}

		/// <summary>
		/// Gets bounds for the image that fits inside the <paramref name="availableSpace"/> without changing its
		/// aspect ratio, meaning that it still looks like the original but leaves margins, either above and below
		/// or along the side of the <paramref name="availableSpace"/>, depending on the image shape.
		/// </summary>
		/// <param name="availableSpace">The available bounds in which to fit the image.</param>
		/// <param name="originalSize">The size of the image to fit into the available space.</param>
		/// <returns>The available space for the image to fit into without changing its aspect ratio.</returns>
		public static Rectangle GetBoundsWithPreservedAspectRatio(Rectangle availableSpace, Size originalSize)
		{
			// Any non-positive dimension yields Rectangle.Empty, which also keeps the ratios below
			// from dividing by zero.
			if (availableSpace.Width <= 0 || availableSpace.Height <= 0 ||
			    originalSize.Width <= 0 || originalSize.Height <= 0)
			{
				return Rectangle.Empty;
			}

			double availableSpaceRatio = (double)availableSpace.Width / availableSpace.Height;
			double originalRatio = (double)originalSize.Width / originalSize.Height;

			Rectangle result;
			// Example of a wider space: available 400 x 100 (ratio 4) and an image of 200 x 100
			// (ratio 2) give a width of floor(2 * 100) = 200. The result is centered with a left
			// offset of (400 - 200) / 2 = 100.
			if (availableSpaceRatio > originalRatio)
			{
				// available space is wider than the image aspect ratio, so it will be limited by height
				int newWidth = (int)Math.Floor(originalRatio * availableSpace.Height);
				int newLeft = availableSpace.Left + ((availableSpace.Width - newWidth) / 2);
				result = new Rectangle(newLeft, availableSpace.Top, newWidth, availableSpace.Height);
			}
			else
			{
				// available space is the same ratio or taller than the image, so it will be limited by width
				int newHeight = (int)Math.Floor(availableSpace.Width / originalRatio);
				// Example of a taller space: available 100 x 400 and an image of 200 x 100 (ratio
				// 2) give a height of floor(100 / 2) = 50. The result keeps the top of the space
				// and is not centered vertically.
				result = new Rectangle(availableSpace.Left, availableSpace.Top, availableSpace.Width, newHeight);
			}

			return result;
		}

		/// <summary>
		/// Builds the filter lines for a page footer. Each table group gets a table-name header,
		/// but only when the panel has more than one group, followed by a description for every
		/// filter whose ModifiedSymbols is set: first the group's own handles, then those of its
		/// subgroups. Returns an empty list for a null page, a missing filter panel or no filtering
		/// scheme.
		/// </summary>
		public static List<FilterPrintSetting> GetFilterSettings(Page page)
		{
			List<FilterPrintSetting> textLines = new List<FilterPrintSetting>();
			if (page == null || page.FilterPanel == null)
				return textLines;

			FilterPanel filterPanel = page.FilterPanel;
			if (filterPanel.FilteringSchemeReference != null)
			{
				var showDataTable = filterPanel.TableGroups.Count > 1;
				foreach (TableGroup grp in filterPanel.TableGroups)
				{
					if (showDataTable)
						textLines.Add(new FilterPrintSetting(grp.FilterCollectionReference.DataTableReference.Name, true));

					foreach (FilterHandle fil in grp.FilterHandles)
					{
						if (fil.FilterReference.ModifiedSymbols)
							textLines.Add(new FilterPrintSetting(fil.FilterReference.GetFilteringDescriptionForPrintAndExport(), false));
					}

					foreach (FilterSubGroup subGrp in grp.SubGroups)
					{
						foreach (FilterHandle fil in subGrp.FilterHandles)
						{
							if (fil.FilterReference.ModifiedSymbols)
								textLines.Add(new FilterPrintSetting(fil.FilterReference.GetFilteringDescriptionForPrintAndExport(), false));
						}
					}

					// get rid of the table name of the last table when there aren't any more filters
					if (textLines.Count > 0 && textLines[textLines.Count - 1].IsTableHeader)
					{
						textLines.RemoveAt(textLines.Count - 1);
					}

					// if we have found all filters possible, break
					if (textLines.Count > MaxFilterCount)
						break;
				}
			}

			// Export only MaxFilterCount (20) filters (lines to print) and make the last one with "...".
			// When adding more the footer might overlap over the adjacent visual in the exported document.
			if (textLines.Count > MaxFilterCount)
			{
				// Example: 23 lines are cut to 20, and the twentieth has its text replaced by
				// "...", whether it is a header or a filter.
				while (textLines.Count > MaxFilterCount)
				{
					textLines.RemoveAt(textLines.Count - 1);
				}
				textLines[textLines.Count - 1].Text = "...";
			}

			// Trim multiple white space characters (including linefeed) into one single space.
			foreach (FilterPrintSetting fps in textLines)
				fps.Text = Regex.Replace(fps.Text, @"\s+", " ");

			return textLines;
		}

		/// <summary>
		/// Returns the same lines as GetFilterSettings. Through filteredVisualsOnPage it also
		/// reports whether the page shows anything filters can affect: a visible details-on-demand
		/// panel, or any visual whose content is a VisualContent other than an HtmlTextArea. Unlike
		/// GetFilterSettings, it reads page members directly, so page must not be null.
		/// </summary>
		public static List<FilterPrintSetting> GetFilterSettingsForPage(Page page, out bool filteredVisualsOnPage)
		{
			List<FilterPrintSetting> textLines = GetFilterSettings(page);

			filteredVisualsOnPage = false;
			if (page.DetailsOnDemandPanel.Visible)
				filteredVisualsOnPage = true;
			else
			{
				// Stops at the first qualifying visual; an empty Visuals collection leaves the
				// flag false.
				foreach (var vis in page.Visuals)
				{
					var cont = vis.As<VisualContent>();
					if (cont != null && !(cont is HtmlTextArea))
					{
						filteredVisualsOnPage = true;
						break;
					}
				}
			}
			return textLines;
		}

		/// <summary>
		/// Chooses the exporter for one visual, and the first matching check wins, so cross tables
		/// and graphical tables are matched before the generic table test. size is the space the
		/// table-based exporters paginate against; the trellis and plain exporters ignore both it
		/// and exportContext.
		/// </summary>
		public static VisualExporter GetVisualExporter(ExportContext exportContext, Visual visual, bool includeNonVisibleContent,
		                                               Size size)
		{
			VisualExporter exporter;
			CrossTablePlot crossTable = visual.As<CrossTablePlot>();
			if (crossTable != null)
			{
				return new CrossTableExporter(exportContext, crossTable, size, includeNonVisibleContent);
			}

			GraphicalTable graphicalTable = visual.As<GraphicalTable>();
			if (graphicalTable != null)
			{
				return new GraphicalTableExporter(exportContext, graphicalTable, size, includeNonVisibleContent);
			}

			if (IsTable(visual))
			{
				Legend legend;
				// The TableExporter created below takes ownership of this helper and disposes it.
				AsyncRenderingHelper renderingHelper = new AsyncRenderingHelper();
				TableLayoutInternal layout = GetLayout(visual, renderingHelper, out legend);
				exporter = new TableExporter(exportContext, visual, layout, size, legend, includeNonVisibleContent, renderingHelper, layout.PlotMessages);
			}
			else if (IsTrellisVisualization(visual))
			{
				// includeNonVisibleContent becomes includeAllPanels, which makes the trellis
				// exporter report the trellis page count.
				exporter = new TrellisedVisualExporter<Elteno.Dxp.Application.Visuals.TrellisVisualization>(visual.As<Elteno.Dxp.Application.Visuals.TrellisVisualization>(), includeNonVisibleContent);
			}
			else
			{
				// Fallback exporter: one page, vector graphics flag off, drawn through the
				// visual's own draw method.
				exporter = new VisualExporter(visual, false);
			}
			return exporter;
		}

		/// <summary>
		/// Returns the visuals for the export scope. That is the active details-on-demand table,
		/// the active visual, or, for any other scope, all page visuals sorted by
		/// VisualAppearanceOrderComparer. The sort works on a new list, so the page's own
		/// collection keeps its order.
		/// </summary>
		public static List<Visual> GetVisualsToExportFromPage(Page page, ExportScope scope)
		{
			List<Visual> visuals = new List<Visual>();

			if (scope == ExportScope.DetailsOnDemand)
				visuals.Add(page.DetailsOnDemandPanel.ActiveTablePlot.Visual);
			else if (scope == ExportScope.ActiveVisualization)
				visuals.Add(page.ActiveVisualReference);
			else
			{
				visuals = new List<Visual>(page.Visuals);
				visuals.Sort(new VisualAppearanceOrderComparer());
			}
			return visuals;
		}

		/// <summary>
		/// Writes one image as a PNG part under baseFilePath and returns the part's Uri for an img
		/// tag. Path.GetRandomFileName returns a name in 8.3 form, so removing index 8 drops its
		/// dot and leaves 11 random characters, as in folder/abcdefghijk.png.
		/// </summary>
		private static Uri ImagePart(string baseFilePath, SfImage image, ExportResult result)
		{
			string imageFileName = baseFilePath + "/" + System.IO.Path.GetRandomFileName().Remove(8, 1) + ".png";
			ExportResultPart part = result.AddPart(imageFileName, new System.Net.Mime.ContentType("image/png"));
			using (System.IO.Stream stream = part.GetStream())
			{
				image.Save(stream, SfImageFormat.Png);
			}
			return part.Uri;
		}

		private static bool IsTrellisVisualization(Visual visual)
		{
			return visual.As<Elteno.Dxp.Application.Visuals.TrellisVisualization>() != null;
		}

		#region TableExporter logic

		/// <summary>
		/// True for TablePlot, SummaryTable and DetailsOnDemandTablePlot content. GetLayout handles
		/// exactly these three kinds and returns null for anything else.
		/// </summary>
		private static bool IsTable(Visual visual)
		{
			if (visual.As<TablePlot>() != null)
				return true;
			if (visual.As<SummaryTable>() != null)
				return true;
			if (visual.As<DetailsOnDemandTablePlot>() != null)
				return true;

			return false;
		}

		/// <summary>
		/// Builds the layout for a visual that IsTable accepted and returns its legend through the
		/// out parameter. Details-on-demand tables supply no legend here, so legend stays null for
		/// them.
		/// </summary>
		private static TableLayoutInternal GetLayout(Visual visual, AsyncRenderingHelper renderingHelper, out Legend legend)
		{
			TableLayoutInternal layout = null;
			legend = null;
			if (visual.As<TablePlot>() is TablePlot tablePlot)
			{
				layout = tablePlot.CreateLayoutInternal(renderingHelper, null);
				legend = tablePlot.Legend;
			}
			else if (visual.As<SummaryTable>() is SummaryTable summaryTable)
			{
				// The summary table's containment box is given the table's classes before the
				// layout is built from it.
				Box box = Box.CreatePath(ContainmentModel.VisualContent, summaryTable);
				foreach (string className in summaryTable.EnumerateClassesCore())
				{
					box.AddClass(className);
				}
				layout = new SummaryTableLayoutInternal(summaryTable, box, SummaryTableLayoutInternal.CreateDefaultLayoutOptions(true, true, 10000));
				legend = summaryTable.Legend;
			}
			else if (visual.As<DetailsOnDemandTablePlot>() is DetailsOnDemandTablePlot dodPlot)
			{
				layout = dodPlot.CreateLayoutInternal(renderingHelper, null);
			}
			return layout;
		}

		/// <summary>
		/// Text measurement abstraction used when laying out table descriptions; LayoutDescription
		/// measures through it with whatever graphics the caller supplies.
		/// </summary>
		public abstract class ExportContext
		{
			public abstract SizeF MeasureString(string value, SfFont font, SizeF maxSize);
		}

		/// <summary>
		/// Measures with a graphics the caller supplies and still owns; it is not disposed here.
		/// </summary>
		internal class GraphicsExportContext : ExportContext
		{
			private readonly SfGraphics graphics;

			public GraphicsExportContext(SfGraphics graphics)
			{
				this.graphics = graphics;
			}

			public override SizeF MeasureString(string value, SfFont font, SizeF maxSize)
			{
				return graphics.MeasureString(value, font, maxSize);
			}
		}

		/// <summary>
		/// Base exporter: a single page drawn through the visual's own draw path, with Render for
		/// graphics targets and RenderToHtml for HTML output. Subclasses override NumberOfPages and
		/// both render methods, and release what they own in Dispose(bool).
		/// </summary>
		public class VisualExporter : IDisposable
		{
			private readonly Visual visual;
			private readonly bool supportVectorGraphics;

			public VisualExporter(Visual visual, bool supportVectorGraphics)
			{
				this.supportVectorGraphics = supportVectorGraphics;
				this.visual = visual;
			}

			/// <summary>
			/// Gets the header of the visual.
			/// </summary>
			/// <value>The header.</value>
			public string Header
			{
				get { return visual.Title; }
			}

			/// <summary>
			/// Gets the number of pages.
			/// </summary>
			/// <value>The number of pages.</value>
			public virtual int NumberOfPages
			{
				get
				{
					return 1;
				}
			}

			/// <summary>
			/// Gets the visual to export.
			/// </summary>
			/// <value>The visual.</value>
			public Visual Visual
			{
				get { return visual; }
			}

			/// <summary>
			/// Gets whether this visual supports vector graphics such as Emf formats.
			/// </summary>
			/// <value>The supports vector graphics.</value>
			public bool SupportVectorGraphics
			{
				get { return supportVectorGraphics; }
			}

			/// <summary>
			/// Call the visual render method.
			/// </summary>
			/// <param name="graphics">The graphics to render onto.</param>
			/// <param name="bounds">The bounds.</param>
			/// <param name="pageIndex">Index of the page.</param>
			/// <param name="drawTitle">if set to <c>true</c> [draw title].</param>
			public virtual void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
			{
				// pageIndex is ignored because the base exporter always reports one page.
				Visual.DrawObsoleteDoNotUse(graphics, bounds, RenderPurpose.Export, drawTitle);
			}

			/// <summary>
			/// Renders the visual into a PNG part named after the visual's Id and appends an img
			/// tag that points to it. A zero-size area writes neither the part nor the tag;
			/// settings and pageIndex are not used here.
			/// </summary>
			public virtual void RenderToHtml(ExportResult result, StringBuilder sb, Rectangle bounds, string filesFolderName, int pageIndex, HtmlExportSettings settings)
			{
				Size size = bounds.Size;
				if (size.Width > 0 && size.Height > 0)
				{
					ExportResultPart part = result.AddPart(filesFolderName + "/" + visual.Id.ToString("N") + ".png", new System.Net.Mime.ContentType("image/png"));
					using (SfBitmap bitmap = new SfBitmap(size.Width, size.Height))
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					using (System.IO.Stream stream = part.GetStream())
					{
						visual.RenderObsoleteDoNotUse(graphics, new Rectangle(Point.Empty, size));
						bitmap.Save(stream, SfImageFormat.Png);
					}

					sb.AppendFormat("<img src=\"{0}\" />", part.Uri);
				}
			}

			/// <summary>
			/// Standard dispose pattern: subclasses release their resources in Dispose(bool) and
			/// call the base first.
			/// </summary>
			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected virtual void Dispose(bool disposing)
			{
			}
		}

		/// <summary>
		/// Typed base that resolves the visual's content as T.
		/// </summary>
		public class VisualExporter<T> : VisualExporter where T : VisualContent
		{
			public VisualExporter(T visualContent, bool supportVectorGraphics)
				: base(visualContent.Visual, supportVectorGraphics)
			{
			}

			/// <summary>
			/// Gets the visual content to export.
			/// </summary>
			/// <value>The visual content.</value>
			protected T VisualContent
			{
				// Resolved anew through As<T> on every access, so subclasses hold only the Visual.
				get { return Visual.As<T>(); }
			}
		}

		/// <summary>
		/// Exports a cross table with its row, column and measure axis titles placed around a
		/// TableExporter, which does the paging and the cell rendering. The axis sizes are measured
		/// once in the constructor and reused for every page, in both graphics and HTML output.
		/// </summary>
		public class CrossTableExporter : VisualExporter<CrossTablePlot>
		{
			/// <summary>
			/// Measured title sizes, left as Size.Empty when ShowAxisSelectors is false or the text
			/// is empty. For the row axis, Height is the thickness of the rotated strip and Width
			/// is its length along the strip.
			/// </summary>
			private readonly Size columnAxisSize;
			private readonly Size measureAxisSize;
			private readonly Size rowAxisSize;
			private readonly SfStringFormat stringFormat;
			private readonly TableExporter tableExporter;

			public CrossTableExporter(ExportContext exportContext, CrossTablePlot crossTable, Size size, bool includeFullTable)
				: base(crossTable, true)
			{
				// The row title is drawn rotated, so its text height is taken off the width, while
				// the column and measure titles each take their height off the height. Example:
				// from 800 x 600, a row title of 120 x 18, a column title of 90 x 16 and a measure
				// title of 70 x 16 leave 782 x 568. Math.Max keeps every result at zero or more.
				if (crossTable.ShowAxisSelectors)
				{
					string text = crossTable.RowAxisTextForExport;
					rowAxisSize = GetSize(text, crossTable.RowAxis.TitleFontInternal);
					size.Width = Math.Max(0, size.Width - rowAxisSize.Height);
					string columnText = crossTable.ColumnAxisTextForExport;
					columnAxisSize = GetSize(columnText, crossTable.ColumnAxis.TitleFontInternal);
					size.Height = Math.Max(0, size.Height - columnAxisSize.Height);
					string measureText = crossTable.MeasureAxisTextForExport;
					measureAxisSize = GetSize(measureText, crossTable.MeasureAxis.TitleFontInternal);
					size.Height = Math.Max(0, size.Height - measureAxisSize.Height);
				}

				TableLayoutInternal layout = crossTable.CreateLayoutInternal(null);

				// The table exporter paginates against the size left after the axis strips, so its
				// page ranges are computed for the inner table area.
				tableExporter = new TableExporter(exportContext, crossTable.Visual, layout, size, crossTable.Legend,
				                                  includeFullTable, null, layout.PlotMessages);

				// One centered, ellipsis-trimmed format is shared by all axis drawing and disposed
				// with the exporter.
				this.stringFormat = new SfStringFormat(SfStringFormat.GenericDefault);
				this.stringFormat.LineAlignment = SfStringAlignment.Center;
				this.stringFormat.Alignment = SfStringAlignment.Center;
				this.stringFormat.Trimming = SfStringTrimming.EllipsisCharacter;
			}

			/// <summary>
			/// The page count comes from the inner table's ranges.
			/// </summary>
			public override int NumberOfPages
			{
				get { return tableExporter.NumberOfPages; }
			}

			/// <summary>
			/// The description and legend take their space first. The rest is split into a row
			/// strip on the left, a column strip on top, a measure strip at the bottom and the
			/// table inside them. The table is drawn before the axis titles.
			/// </summary>
			public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
			{
				bounds = TableExporter.RenderDescription(Visual, graphics, tableExporter.DescriptionSize, bounds);
				bounds = TableExporter.RenderLegend(Visual, graphics, bounds);

				// Mirrors the reduction the constructor applied before pagination, this time to
				// the actual bounds.
				Rectangle innerBounds = new Rectangle(bounds.Left + rowAxisSize.Height, bounds.Top + columnAxisSize.Height,
					Math.Max(0, bounds.Width - rowAxisSize.Height), Math.Max(0, bounds.Height - columnAxisSize.Height - measureAxisSize.Height));
				var box = Box.CreatePath(ContainmentModel.VisualContent, this.Visual);
				tableExporter.RenderTableOnly(graphics, innerBounds, pageIndex, box);

				DrawRowAxisTextVertically(graphics, bounds, innerBounds);

				CrossTablePlot crossTable = VisualContent;
				string columnAxisText;
				string measureAxisText;
				columnAxisText = crossTable.ColumnAxisTextForExport;
				if (!string.IsNullOrEmpty(columnAxisText))
				{
					if (!columnAxisSize.IsEmpty)
					{
						// The column title spans only the table's width, starting to the right of
						// the row strip.
						Rectangle axisBounds = new Rectangle(innerBounds.Left, bounds.Top, innerBounds.Width, columnAxisSize.Height);
						SfFont font = crossTable.ColumnAxis.TitleFontInternal;
						graphics.DrawString(columnAxisText, font, SfBrushes.Black, axisBounds, stringFormat);
					}
				}
				measureAxisText = crossTable.MeasureAxisTextForExport;
				if (!string.IsNullOrEmpty(measureAxisText))
				{
					if (!measureAxisSize.IsEmpty)
					{
						// The measure title sits at the bottom of the outer bounds, below the
						// table.
						Rectangle axisBounds = new Rectangle(innerBounds.Left, bounds.Bottom - measureAxisSize.Height, innerBounds.Width, measureAxisSize.Height);
						SfFont font = crossTable.MeasureAxis.TitleFontInternal;
						graphics.DrawString(measureAxisText, font, SfBrushes.Black, axisBounds, stringFormat);
					}
				}
			}

			/// <summary>
			/// HTML version of Render. The bounds move to the origin, then each axis title with an
			/// area becomes its own PNG inside an absolutely positioned div, and the table's HTML
			/// follows.
			/// </summary>
			public override void RenderToHtml(ExportResult result, StringBuilder sb, Rectangle bounds, string filesFolderName, int pageIndex, HtmlExportSettings settings)
			{
				bounds = new Rectangle(Point.Empty, bounds.Size);

				bounds = TableExporter.RenderDescriptionToHtml(sb, pageIndex, filesFolderName, result, bounds, tableExporter.DescriptionSize, this.Visual);

				bounds = TableExporter.RenderLegendToHtml(sb, pageIndex, filesFolderName, result, bounds, this.Visual);

				Rectangle innerBounds = new Rectangle(bounds.Left + rowAxisSize.Height, bounds.Top + columnAxisSize.Height,
					Math.Max(0, bounds.Width - rowAxisSize.Height), Math.Max(0, bounds.Height - columnAxisSize.Height - measureAxisSize.Height));

				string rowAxisText = this.VisualContent.RowAxisTextForExport;
				SfFont rowAxisFont = this.VisualContent.RowAxis.TitleFontInternal;
				Rectangle rowBounds = new Rectangle(bounds.Left, bounds.Top, rowAxisSize.Height, bounds.Height);
				RenderAxisToHtml(filesFolderName, pageIndex, result, sb, rowBounds, "rowaxis", true, rowAxisFont, rowAxisText);

				string columnAxisText = this.VisualContent.ColumnAxisTextForExport;
				SfFont columnAxisFont = this.VisualContent.ColumnAxis.TitleFontInternal;
				Rectangle columnBounds = new Rectangle(rowBounds.Right, bounds.Top, innerBounds.Width, columnAxisSize.Height);
				RenderAxisToHtml(filesFolderName, pageIndex, result, sb, columnBounds, "columnaxis", false, columnAxisFont, columnAxisText);

				string measureAxisText = this.VisualContent.MeasureAxisTextForExport;
				SfFont measureAxisFont = this.VisualContent.MeasureAxis.TitleFontInternal;
				// Clamps the strip's top to zero when the measure strip is taller than the bounds.
				Rectangle measureBounds = new Rectangle(rowBounds.Right, Math.Max(0, bounds.Bottom - measureAxisSize.Height), innerBounds.Width, measureAxisSize.Height);
				RenderAxisToHtml(filesFolderName, pageIndex, result, sb, measureBounds, "measureaxis", false, measureAxisFont, measureAxisText);

				tableExporter.RenderTableOnlyToHtml(sb, filesFolderName, result, pageIndex, innerBounds);
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					stringFormat.Dispose();
					tableExporter.Dispose();
				}
			}

			/// <summary>
			/// Places the rotated row title by comparing its length (axisSize.Width) with the table
			/// height and the full height. Example: a 120-pixel title beside a 400-pixel table gets
			/// a strip as tall as the table, aligned with its top. A 450-pixel title with a full
			/// height of 500 gets a 450-pixel strip from the top of the full bounds. Anything
			/// longer spans the full height.
			/// </summary>
			private void DrawRowAxisTextVertically(SfGraphics graphics, Rectangle fullBounds, Rectangle tableBounds)
			{
				CrossTablePlot crossTable = VisualContent;
				string rowAxisText = crossTable.RowAxisTextForExport;
				SfFont rowAxisFont = crossTable.RowAxis.TitleFontInternal;
				Size axisSize = rowAxisSize;
				if (string.IsNullOrEmpty(rowAxisText)
					|| axisSize.IsEmpty)
				{
					return;
				}

				Rectangle rowAxisBounds;
				if (axisSize.Width < tableBounds.Height)
				{
					rowAxisBounds = new Rectangle(fullBounds.Left, tableBounds.Top, axisSize.Height, tableBounds.Height);
				}
				else if (axisSize.Width < fullBounds.Height)
				{
					rowAxisBounds = new Rectangle(fullBounds.Left, fullBounds.Top, axisSize.Height, axisSize.Width);
				}
				else
				{
					rowAxisBounds = new Rectangle(fullBounds.Left, fullBounds.Top, axisSize.Height, fullBounds.Height);
				}

				DrawTextVertically(graphics, rowAxisFont, rowAxisText, rowAxisBounds);
			}

			/// <summary>
			/// Draws text reading bottom to top inside bounds. The layout rectangle swaps width and
			/// height and is anchored at the bottom-left corner; rotating it -90 degrees around
			/// that corner lays it back over bounds. Example: bounds at (0, 10) sized 18 x 400 give
			/// a 400 x 18 rectangle at (0, 410), which after rotation covers x 0 to 18 and y 10 to
			/// 410. The previous transform is restored afterwards.
			/// </summary>
			private void DrawTextVertically(SfGraphics graphics, SfFont font, string text, Rectangle bounds)
			{
				RectangleF rect = new RectangleF(bounds.Left, bounds.Bottom, bounds.Height, bounds.Width);
				SfMatrix prevTransform = graphics.Transform;
				using (SfMatrix matrix = new SfMatrix())
				{
					matrix.RotateAt(-90, rect.Location);
					graphics.MultiplyTransform(matrix);
					graphics.DrawString(text, font, SfBrushes.Black, rect, this.stringFormat);
					graphics.Transform = prevTransform;
				}
			}

			/// <summary>
			/// Measures with no width limit and rounds up to whole pixels. Empty text gives
			/// Size.Empty, which later suppresses the strip; text must not be null.
			/// </summary>
			private Size GetSize(string text, SfFont font)
			{
				if (text.Length == 0)
					return Size.Empty;

				using (var dummy = new SfBitmap(1, 1))
				using (var dummyGraphics = SfGraphics.FromImage(dummy))
				{
					return Size.Ceiling(dummyGraphics.MeasureString(text, font, Point.Empty, stringFormat));
				}
			}

			/// <summary>
			/// Writes one axis title as a PNG part named folder/{Id}{pageIndex}_{suffix}.png on a
			/// white background. It then appends a borderless, absolutely positioned div holding
			/// the img tag. Strips with no area are skipped entirely.
			/// </summary>
			private void RenderAxisToHtml(string filesFolderName, int pageIndex, ExportResult result, StringBuilder sb, Rectangle bounds, string fileNameSuffix, bool drawTextVertical, SfFont font, string text)
			{
				if (bounds.Width > 0 && bounds.Height > 0)
				{
					string relativeFileName = Localization.FormatInvariant("{0}/{1}{2}_{3}.png", filesFolderName, Visual.Id.ToString("N"), pageIndex, fileNameSuffix);
					ExportResultPart part = result.AddPart(relativeFileName, new System.Net.Mime.ContentType("image/png"));
					Rectangle targetBounds = new Rectangle(Point.Empty, bounds.Size);
					using (SfBitmap bitmap = new SfBitmap(targetBounds.Width, targetBounds.Height))
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					using (System.IO.Stream stream = part.GetStream())
					{
						graphics.FillRectangle(SfBrushes.White, targetBounds);
						if (drawTextVertical)
						{
							DrawTextVertically(graphics, font, text, targetBounds);
						}
						else
						{
							graphics.DrawString(text, font, SfBrushes.Black, targetBounds, stringFormat);
						}
						bitmap.Save(stream, SfImageFormat.Png);
					}

					HtmlAreaWithBorder htmlArea = new HtmlAreaWithBorder(0, bounds);
					sb.AppendLine(htmlArea.GetAbsolutePositionedDiv(string.Empty));
					sb.AppendFormat("<img src=\"{0}\" />", part.Uri);
					sb.AppendLine("</div>");
				}
			}
		}

		/// <summary>
		/// Exports a graphical table, whose only axis title is the row axis, around a TableExporter
		/// built on a GraphicalTableLayout with miniature cell producers. The exporter owns those
		/// producers and the table exporter and disposes both.
		/// </summary>
		public class GraphicalTableExporter : VisualExporter<GraphicalTable>
		{
			private readonly MiniatureVisualizationCellProducerCollection cellProducers;
			private readonly Size rowAxisSize;
			private readonly SfStringFormat stringFormat;
			private readonly TableExporter tableExporter;

			public GraphicalTableExporter(ExportContext context, GraphicalTable graphicalTable, Size size, bool includeFullTable)
				: base(graphicalTable, true)
			{
				// Created before the GetSize call below, which measures with it.
				this.stringFormat = new SfStringFormat(SfStringFormat.GenericDefault);
				this.stringFormat.LineAlignment = SfStringAlignment.Center;
				this.stringFormat.Alignment = SfStringAlignment.Center;
				this.stringFormat.Trimming = SfStringTrimming.EllipsisCharacter;

				if (graphicalTable.ShowRowAxisSelector)
				{
					string text = graphicalTable.RowAxisTextForExport;
					rowAxisSize = GetSize(text, graphicalTable.RowAxis.TitleFontInternal);
					// Only the rotated row strip is reserved, so only the width shrinks and the
					// full height stays with the table.
					size.Width = Math.Max(0, size.Width - rowAxisSize.Height);
				}
				Box box = Box.CreatePath(ContainmentModel.VisualContent, graphicalTable);
				this.cellProducers = new MiniatureVisualizationCellProducerCollection(graphicalTable.Columns);
				GraphicalTableLayout layout = new GraphicalTableLayout(
					graphicalTable,
					this.cellProducers,
					box,
					GraphicalTableLayout.CreateDefaultLayoutOptions(graphicalTable, true, true, true, 10000));
				// Blocks until the producers' running jobs finish, so the table exporter is built
				// from a layout whose cell work is complete.
				this.cellProducers.WaitForCurrentJobsToFinish();

				this.tableExporter = new TableExporter(context, graphicalTable.Visual, layout, size, graphicalTable.Legend,
				                                       includeFullTable, null, layout.PlotMessages);
			}

			public override int NumberOfPages
			{
				get { return this.tableExporter.NumberOfPages; }
			}

			public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
			{
				bounds = TableExporter.RenderDescription(this.Visual, graphics, this.tableExporter.DescriptionSize, bounds);
				bounds = TableExporter.RenderLegend(this.Visual, graphics, bounds);

				string text = this.VisualContent.RowAxisTextForExport;
				// The full bounds and the table bounds are the same rectangle here, so a non-empty
				// result always spans the full height, with the strip thickness as its width. The
				// table then shifts right by that width.
				Rectangle axisBounds = GetRowAxisTextBounds(text, bounds, bounds);
				bounds = new Rectangle(bounds.Left + axisBounds.Width, bounds.Top,
				                       Math.Max(0, bounds.Width - axisBounds.Width), bounds.Height);
				var box = Box.CreatePath(ContainmentModel.VisualContent, this.Visual);
				// The table is drawn before the rotated title, which lands in the strip freed on
				// its left.
				this.tableExporter.RenderTableOnly(graphics, bounds, pageIndex, box);

				if (!axisBounds.IsEmpty)
				{
					SfFont font = this.VisualContent.RowAxis.TitleFontInternal;
					DrawTextVertically(graphics, font, text, axisBounds);
				}
			}

			/// <summary>
			/// HTML version: the row title becomes its own PNG strip at the left edge, and the
			/// table's HTML fills the area to its right. Without a row title the strip has zero
			/// width and nothing is written for it.
			/// </summary>
			public override void RenderToHtml(ExportResult result, StringBuilder sb, Rectangle bounds, string filesFolderName, int pageIndex, HtmlExportSettings settings)
			{
				bounds = new Rectangle(Point.Empty, bounds.Size);

				bounds = TableExporter.RenderDescriptionToHtml(sb, pageIndex, filesFolderName, result, bounds, this.tableExporter.DescriptionSize, this.Visual);

				bounds = TableExporter.RenderLegendToHtml(sb, pageIndex, filesFolderName, result, bounds, this.Visual);

				string rowAxisText = this.VisualContent.RowAxisTextForExport;
				SfFont rowAxisFont = this.VisualContent.RowAxis.TitleFontInternal;
				Rectangle rowBounds = new Rectangle(bounds.Left, bounds.Top, rowAxisSize.Height, bounds.Height);
				RenderAxisToHtml(filesFolderName, pageIndex, result, sb, rowBounds, "rowaxis", true, rowAxisFont, rowAxisText);

				Rectangle innerBounds = new Rectangle(bounds.Left + rowBounds.Width, bounds.Top,
					Math.Max(0, bounds.Width - rowBounds.Width), bounds.Height);
				this.tableExporter.RenderTableOnlyToHtml(sb, filesFolderName, result, pageIndex, innerBounds);
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					this.stringFormat.Dispose();
					this.tableExporter.Dispose();
					this.cellProducers.Dispose();
				}
			}

			/// <summary>
			/// Uses the same placement rule as the cross table's row title. The strip matches the
			/// table height when the text is shorter, otherwise the text's own length when it fits
			/// the full height, otherwise the full height. Empty text or an empty measured size
			/// gives Rectangle.Empty.
			/// </summary>
			private Rectangle GetRowAxisTextBounds(string text, Rectangle fullBounds, Rectangle tableBounds)
			{
				Size axisSize = rowAxisSize;
				if (string.IsNullOrEmpty(text)
					|| axisSize.IsEmpty)
				{
					return Rectangle.Empty;
				}
				Rectangle axisBounds;
				if (axisSize.Width < tableBounds.Height)
				{
					axisBounds = new Rectangle(fullBounds.Left, tableBounds.Top, axisSize.Height, tableBounds.Height);
				}
				else if (axisSize.Width < fullBounds.Height)
				{
					axisBounds = new Rectangle(fullBounds.Left, fullBounds.Top, axisSize.Height, axisSize.Width);
				}
				else
				{
					axisBounds = new Rectangle(fullBounds.Left, fullBounds.Top, axisSize.Height, fullBounds.Height);
				}
				return axisBounds;
			}

			/// <summary>
			/// Rotates the text -90 degrees about the bottom-left corner of bounds, using a layout
			/// rectangle with width and height swapped, so it reads bottom to top inside bounds.
			/// The previous transform is restored afterwards.
			/// </summary>
			private void DrawTextVertically(SfGraphics graphics, SfFont font, string text, Rectangle bounds)
			{
				RectangleF rect = new RectangleF(bounds.Left, bounds.Bottom, bounds.Height, bounds.Width);
				SfMatrix prevTransform = graphics.Transform;
				using (SfMatrix matrix = new SfMatrix())
				{
					matrix.RotateAt(-90, rect.Location);
					graphics.MultiplyTransform(matrix);
					graphics.DrawString(text, font, SfBrushes.Black, rect, this.stringFormat);
					graphics.Transform = prevTransform;
				}
			}

			/// <summary>
			/// Measures with no width limit and rounds up to whole pixels; empty text gives
			/// Size.Empty.
			/// </summary>
			private Size GetSize(string text, SfFont font)
			{
				if (text.Length == 0)
					return Size.Empty;

				using (var dummy = new SfBitmap(1, 1))
				using (var dummyGraphics = SfGraphics.FromImage(dummy))
				{
					return Size.Ceiling(dummyGraphics.MeasureString(text, font, Point.Empty, stringFormat));
				}
			}

			/// <summary>
			/// Same as the cross table version: a white PNG part named
			/// folder/{Id}{pageIndex}_{suffix}.png plus a borderless, absolutely positioned div,
			/// skipped when the strip has no area.
			/// </summary>
			private void RenderAxisToHtml(string filesFolderName, int pageIndex, ExportResult result, StringBuilder sb, Rectangle bounds, string fileNameSuffix, bool drawTextVertical, SfFont font, string text)
			{
				if (bounds.Width > 0 && bounds.Height > 0)
				{
					string relativeFileName = Localization.FormatInvariant("{0}/{1}{2}_{3}.png", filesFolderName, Visual.Id.ToString("N"), pageIndex, fileNameSuffix);
					ExportResultPart part = result.AddPart(relativeFileName, new System.Net.Mime.ContentType("image/png"));
					Rectangle targetBounds = new Rectangle(Point.Empty, bounds.Size);
					using (SfBitmap img = new SfBitmap(targetBounds.Width, targetBounds.Height))
					using (SfGraphics graphics = SfGraphics.FromImage(img))
					using (Stream stream = part.GetStream())
					{
						graphics.FillRectangle(SfBrushes.White, targetBounds);
						if (drawTextVertical)
						{
							DrawTextVertically(graphics, font, text, targetBounds);
						}
						else
						{
							graphics.DrawString(text, font, SfBrushes.Black, targetBounds, stringFormat);
						}
						img.Save(stream, SfImageFormat.Png);
					}

					HtmlAreaWithBorder htmlArea = new HtmlAreaWithBorder(0, bounds);
					sb.AppendLine(htmlArea.GetAbsolutePositionedDiv(string.Empty));
					sb.AppendFormat("<img src=\"{0}\" />", part.Uri);
					sb.AppendLine("</div>");
				}
			}
		}

		/// <summary>
		/// Exports table-like visuals page by page. The constructor measures the description and
		/// subtracts it, and the width of a visible legend, from the given size. Only when the full
		/// table is wanted does it ask the TableRenderer for the cell range of each page. Render
		/// and RenderToHtml then draw the description, the legend and the chosen range, or the plot
		/// messages in place of the table.
		/// </summary>
		public class TableExporter : VisualExporter
		{
			private readonly bool includeFullTable;
			/// <summary>
			/// Null unless includeFullTable was true; every reader checks for that.
			/// </summary>
			private readonly List<CellRange> ranges;
			private readonly IList<PlotMessage> plotMessages;

			private readonly IReadonlyTableLayout layout;
			private Size descriptionSize;
			private TableRenderer tableRenderer;
			/// <summary>
			/// Owned by this exporter, disposed with it, and may be null.
			/// </summary>
			private AsyncRenderingHelper asyncRenderingHelper;

			public TableExporter(ExportContext exportContext, Visual visual, IReadonlyTableLayout layout, Size size, Legend legend,
				bool includeFullTable, AsyncRenderingHelper asyncRenderingHelper, IList<PlotMessage> plotMessages)
				: base(visual, true)
			{
				this.plotMessages = plotMessages;
				this.includeFullTable = includeFullTable;
				this.layout = layout;
				this.tableRenderer = new TableRenderer(layout);
				DescriptionSize = LayoutDescription(exportContext, visual, size);
				Size innerSize = new Size(size.Width, size.Height - DescriptionSize.Height);
				// A visible legend reduces only the width available for pagination.
				if (legend != null && legend.Visible)
				{
					var legendSize = LayoutLegend(visual, size);
					innerSize = new Size(Math.Max(0, innerSize.Width - legendSize.Width), innerSize.Height);
				}

				if (includeFullTable)
				{
					// The ranges are copied into a list so pages can be indexed; their count is
					// the page count.
					this.ranges = new List<CellRange>(tableRenderer.GetPageRanges(innerSize));
				}
				this.asyncRenderingHelper = asyncRenderingHelper;
			}

			public override int NumberOfPages
			{
				get
				{
					// With no ranges, or an empty range list, the table exports as one page.
					if (this.includeFullTable && this.ranges.Count > 0)
						return this.ranges.Count;

					return 1;
				}
			}

			public Size DescriptionSize
			{
				get { return descriptionSize; }
				set { this.descriptionSize = value; }
			}

			public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
			{
				// The description, the legend and then the table each consume part of bounds, in
				// that order.
				bounds = RenderDescription(Visual, graphics, DescriptionSize, bounds);
				bounds = RenderLegend(Visual, graphics, bounds);
				var box = Box.CreatePath(ContainmentModel.VisualContent, this.Visual);
				RenderTableOnly(graphics, bounds, pageIndex, box);
			}

			public override void RenderToHtml(ExportResult result, StringBuilder sb, Rectangle bounds, string filesFolderName, int pageIndex, HtmlExportSettings settings)
			{
				// HTML positions are relative to the export area, so the bounds move to the
				// origin.
				bounds = new Rectangle(Point.Empty, bounds.Size);

				bounds = RenderDescriptionToHtml(sb, pageIndex, filesFolderName, result, bounds, DescriptionSize, this.Visual);

				bounds = RenderLegendToHtml(sb, pageIndex, filesFolderName, result, bounds, this.Visual);

				RenderTableOnlyToHtml(sb, filesFolderName, result, pageIndex, bounds);
			}

			[DoNotUseOutsideAssembly]
			internal static Rectangle RenderDescriptionToHtml(StringBuilder sb, int pageIndex, string filesFolderName, ExportResult result, Rectangle bounds, Size descriptionSize, Visual visual)
			{
				// Writes the description as a borderless PNG and shifts the bounds down by its
				// height. A visual that is not a Visualization, or whose description size is
				// empty, leaves the bounds unchanged.
				if (visual.As<Visualization>() is Visualization visualization && descriptionSize != Size.Empty)
				{
					Rectangle descriptionBounds = new Rectangle(bounds.Location, descriptionSize);
					RenderImageForExportToHtml(result, visual, sb, pageIndex, descriptionBounds, filesFolderName, 0, "description",
						(graphics, exportBounds) =>
						{
							visualization.DrawDescription(
								graphics,
								new RectangleF(exportBounds.Location, exportBounds.Size));
						});

					bounds = new Rectangle(bounds.X, bounds.Y + descriptionSize.Height,
						bounds.Width, bounds.Height - descriptionSize.Height);
				}
				return bounds;
			}

			[DoNotUseOutsideAssembly]
			internal static Rectangle RenderDescription(Visual visual, SfGraphics graphics, SizeF descriptionSize, Rectangle bounds)
			{
				// Draws the description at the top of bounds and returns what is left. Fractional
				// heights truncate, so 35.9 removes 35 pixels.
				if (visual.As<Visualization>() is Visualization visualization && descriptionSize != SizeF.Empty)
				{
					visualization.DrawDescription(graphics, new RectangleF(bounds.Location, descriptionSize));
					return new Rectangle(bounds.X, bounds.Y + (int)descriptionSize.Height,
						bounds.Width, bounds.Height - (int)descriptionSize.Height);
				}
				return bounds;
			}

			[DoNotUseOutsideAssembly]
			internal static Size LayoutDescription(ExportContext context, Visual visual, Size boundsSize)
			{
				Visualization visualization = visual.As<Visualization>();
				StyleManager styleManager = visual.Context.GetService<StyleManager>();
				if (visualization != null && visualization.ShowDescription && styleManager != null && visualization.Description.Length > 0)
				{
					var maxSize = new Size(boundsSize.Width, (int)Math.Floor(boundsSize.Height / 2f));
					var size = context.MeasureString(visualization.Description, visualization.DescriptionFont, maxSize);
					return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
				}
				return Size.Empty;
			}

			[DoNotUseOutsideAssembly]
			internal static Rectangle RenderLegend(Visual visual, SfGraphics graphics, Rectangle bounds)
			{
				// LayoutLegend receives the area by ref and returns where the legend is drawn. The
				// area it leaves in rect is rounded and returned for the table.
				if (visual.As<Visualization>() is Visualization visualization && visualization.Legend != null && visualization.Legend.Width > 0)
				{
					RectangleF rect = new RectangleF(bounds.Location, bounds.Size);
					RectangleF legendBounds = visualization.LayoutLegend(ref rect);
					visualization.Legend.Render(graphics, legendBounds, RenderPurpose.Export);
					return Rectangle.Round(rect);
				}
				return bounds;
			}

			[DoNotUseOutsideAssembly]
			internal static Size LayoutLegend(Visual visual, Size boundsSize)
			{
				// Lays out against an area at the origin only to learn the legend's size; nothing
				// is drawn.
				if (visual.As<Visualization>() is Visualization visualization && visualization.Legend != null && visualization.Legend.Visible && visualization.Legend.Width > 0)
				{
					RectangleF rect = new RectangleF(new PointF(0, 0), boundsSize);
					return Size.Round(visualization.LayoutLegend(ref rect).Size);
				}
				return Size.Empty;
			}

			[DoNotUseOutsideAssembly]
			internal static Rectangle RenderLegendToHtml(StringBuilder sb, int pageIndex, string filesFolderName, ExportResult result, Rectangle bounds, Visual visual)
			{
				// Wraps the legend image, with border width 3, in its own div and returns the area
				// the layout left over. Bounds 6 or fewer pixels high skip the legend entirely.
				Visualization visualization = visual.As<Visualization>();
				if (visualization.Legend != null
				    && visualization.Legend.Visible
				    && visualization.Legend.Width > 0
				    && bounds.Height > 6)
				{
					sb.AppendLine("<div>");
					RectangleF rect = new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
					RectangleF legendBounds = visualization.LayoutLegend(ref rect);
					RenderImageForExportToHtml(result, visual, sb, pageIndex, Rectangle.Round(legendBounds), filesFolderName, 3, "legend",
					                           (graphics, exportBounds) => { visualization.Legend.Render(graphics, exportBounds, RenderPurpose.Export); });
					sb.AppendLine("</div>");
					return Rectangle.Round(rect);
				}
				return bounds;
			}

			[DoNotUseOutsideAssembly]
			internal void RenderTableOnlyToHtml(StringBuilder sb, string filesFolderName, ExportResult result, int pageIndex, Rectangle bounds)
			{
				// When plot messages are present they replace the table. Each message becomes a
				// centered div in its own font, inside an outer div covering bounds; the outer div
				// is formatted with InvariantCulture, so its sizes use a dot for decimals.
				if (plotMessages.Count > 0)
				{
					FontInfo? fontInfo = layout.Font;
					SfFont font = fontInfo.HasValue ? fontInfo.Value.ToCachedFont() : FontGlobals.DefaultFont;
					sb.AppendFormat(
						Localization.InvariantCulture,
						"<div style='position:absolute; left:{0}px; top:{1}px; width:{2}px; height:{3}px; font-family:{4}; font-size:{5}pt'>",
						bounds.Left,
						bounds.Top,
						bounds.Width,
						bounds.Height,
						font.Name,
						font.SizeInPoints);
					sb.AppendLine("<table style = 'height:100%'><tr><td>");
					foreach (PlotMessage message in plotMessages)
					{
						sb.AppendFormat("<div style='position:relative; text-align:center;  vertical-align:middle; font-family:{0}; font-size:{1}pt'>",
							message.Font.FontFamily.Name, message.Font.SizeInPoints);
						// The message text is appended exactly as it is.
						sb.AppendLine(message.Text);
						sb.AppendLine("</div>");
					}
					sb.AppendLine("</td></tr></table>");
					sb.AppendLine("</div>");
				}
				else
				{
					sb.AppendLine("<div>");
					// Cell images are written through ImagePart as randomly named PNG parts in the
					// files folder.
					TableRenderer.WebCellRenderer renderer = new TableRenderer.WebCellRenderer(sb, image => PrintAndExportHelper.ImagePart(filesFolderName, image, result));
					Point location = bounds.Location;
					// A valid page index draws that page's range. Otherwise, including when ranges
					// is null, the whole table is drawn from the location.
					if (this.ranges != null && pageIndex < this.ranges.Count)
					{
						tableRenderer.Render(renderer, this.ranges[pageIndex], location, bounds.Size);
					}
					else
					{
						tableRenderer.Render(renderer, location, bounds.Size);
					}
					sb.AppendLine("</div>");
				}
			}

			[DoNotUseOutsideAssembly]
			internal void RenderTableOnly(SfGraphics graphics, Rectangle bounds, int pageIndex, Box containerBox)
			{
				// Graphics counterpart of RenderTableOnlyToHtml. Plot messages are drawn centered
				// and ellipsis-trimmed in the layout font, or in the default font when the layout
				// has none; without messages, the cells for this page are drawn.
				if (plotMessages.Count > 0)
				{
					FontInfo? fontInfo = layout.Font;
					SfFont font = fontInfo.HasValue ? fontInfo.Value.ToCachedFont() : FontGlobals.DefaultFont;

					using (RenderContext renderContext = new RenderContext(graphics, false, bounds, font, RenderPurpose.Export))
					using (var format = new SfStringFormat {Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center, Trimming = SfStringTrimming.EllipsisCharacter, FormatFlags = SfStringFormatFlags.MeasureTrailingSpaces})
					using (renderContext.UseStringFormat(format))
					{
						PlotMessage.DrawPlotMessages(this.plotMessages, renderContext, bounds, containerBox);
					}
				}
				else
				{
					// The clip region captured here is handed to the cell renderer and disposed in
					// finally once rendering ends, whether or not it throws.
					var originalRegion = graphics.Clip;
					try
					{
						TableRenderer.GraphicsCellRenderer renderer = new TableRenderer.GraphicsCellRenderer(graphics, originalRegion);
						if (this.ranges != null && pageIndex < this.ranges.Count)
						{
							tableRenderer.Render(renderer, this.ranges[pageIndex], bounds.Location, bounds.Size);
						}
						else
						{
							tableRenderer.Render(renderer, bounds.Location, bounds.Size);
						}
					}
					finally
					{
						originalRegion?.Dispose();
					}
				}
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					// The fields are set to null after disposal, so a second Dispose skips them.
					if (tableRenderer != null)
					{
						((IDisposable)tableRenderer).Dispose();
						tableRenderer = null;
					}

					if (asyncRenderingHelper != null)
					{
						asyncRenderingHelper.Dispose();
						asyncRenderingHelper = null;
					}
				}
			}

			/// <summary>
			/// Helper function to create, draw and save image for export to html.
			/// </summary>
			/// <param name="renderAction">Action to be executed for the image</param>
			private static void RenderImageForExportToHtml(ExportResult result, Visual visual, StringBuilder sb, int pageIndex, Rectangle bounds, string filesFolderName, int borderWidthLegend, string divString, Action<SfGraphics, Rectangle> renderAction)
			{
				// The bitmap takes the area's inner size, and renderAction draws at the origin on
				// a white background. The file is named folder/{Id}{pageIndex}_{divString}.png,
				// and divString is also passed to the positioned div.
				HtmlAreaWithBorder htmlArea = new HtmlAreaWithBorder(borderWidthLegend, bounds);
				string relativeFileName = Localization.FormatInvariant("{0}/{1}{2}_{3}.png", filesFolderName, visual.Id.ToString("N"), pageIndex, divString);
				ExportResultPart part = result.AddPart(relativeFileName, new System.Net.Mime.ContentType("image/png"));
				Size targetSize = htmlArea.InnerSize;
				Rectangle targetBounds = new Rectangle(Point.Empty, targetSize);
				using (SfBitmap bitmap = new SfBitmap(targetBounds.Width, targetBounds.Height))
				using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
				using (System.IO.Stream stream = part.GetStream())
				{
					graphics.FillRectangle(SfBrushes.White, targetBounds);
					renderAction(graphics, targetBounds);
					bitmap.Save(stream, SfImageFormat.Png);
				}

				sb.AppendLine(htmlArea.GetAbsolutePositionedDiv(divString));
				sb.AppendFormat("<img src=\"{0}\" />", part.Uri);
				sb.AppendLine("</div>");
			}
		}

		/// <summary>
		/// Typed variant that only forwards to TrellisedVisualExporter.
		/// </summary>
		public class TrellisedVisualExporter<T> : TrellisedVisualExporter where T : Elteno.Dxp.Application.Visuals.TrellisVisualization
		{
			public TrellisedVisualExporter(T trellisVisualization, bool includeAllPanels)
				: base(trellisVisualization, includeAllPanels)
			{ }
		}

		/// <summary>
		/// Exports a trellis visualization as one image of its current view. With includeAllPanels
		/// it exports one page per trellis page instead, drawn through DrawVisualization with the
		/// page index.
		/// </summary>
		public class TrellisedVisualExporter : VisualExporter<Elteno.Dxp.Application.Visuals.TrellisVisualization>
		{
			private readonly bool includeAllPanels;

			public TrellisedVisualExporter(Elteno.Dxp.Application.Visuals.TrellisVisualization trellisVisualization, bool includeAllPanels)
				: base(trellisVisualization, false)
			{
				this.includeAllPanels = includeAllPanels;
			}

			public override int NumberOfPages
			{
				get
				{
					if (this.includeAllPanels)
					{
						// The page count comes from the trellis itself.
						return this.VisualContent.Trellis.PageCount;
					}

					return 1;
				}
			}

			public override void Render(SfGraphics graphics, Rectangle bounds, int pageIndex, bool drawTitle)
			{
				if (this.includeAllPanels)
				{
					VisualContent.DrawVisualization(graphics, bounds, pageIndex, RenderPurpose.Export);
				}
				else
				{
					VisualContent.DrawObsoleteDoNotUse(graphics, bounds, RenderPurpose.Export);
				}
			}

			public override void RenderToHtml(ExportResult result, StringBuilder sb, Rectangle bounds, string filesFolderName, int pageIndex, HtmlExportSettings settings)
			{
				Size size = bounds.Size;
				if (size.Width > 0 && size.Height > 0)
				{
					// The file name has no suffix, so each page gets folder/{Id}{pageIndex}.png;
					// the bitmap is cleared to white before drawing.
					string relativeFileName = Localization.FormatInvariant("{0}/{1}{2}.png", filesFolderName, this.Visual.Id.ToString("N"), pageIndex);
					ExportResultPart part = result.AddPart(relativeFileName, new System.Net.Mime.ContentType("image/png"));
					using (var bitmap = new SfBitmap(size.Width, size.Height))
					using (var graphics = SfGraphics.FromImage(bitmap))
					{
						graphics.Clear(Color.White);
						using (System.IO.Stream stream = part.GetStream())
						{
							Rectangle targetBounds = new Rectangle(Point.Empty, size);
							if (this.includeAllPanels)
							{
								VisualContent.DrawVisualization(graphics, targetBounds, pageIndex, RenderPurpose.Export);
							}
							else
							{
								VisualContent.DrawObsoleteDoNotUse(graphics, targetBounds, RenderPurpose.Export);
							}
							bitmap.Save(stream, SfImageFormat.Png);
						}
					}

					sb.AppendFormat("<img src=\"{0}\" />", part.Uri);
				}
			}
		}

		#endregion
	}
}
