/*
 * Draws a table layout either as fixed page-sized tiles or as the window currently scrolled into
 * view. Each draw splits the output into up to four regions: the corner where frozen rows and
 * frozen columns meet, the frozen-row band across the top, the frozen-column band down the left,
 * and the data area. Each region's cells pass through RenderCells and RenderCell to an abstract
 * CellRenderer. GraphicsCellRenderer paints onto a graphics surface under clipping, while
 * WebCellRenderer appends absolutely positioned HTML divs to a StringBuilder. GetPageRanges
 * produces the ranges that the range-taking Render overload expects, and the other public Render
 * overload works out its range from the layout's scroll position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using log4net;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// All geometry is read from the layout on every call, so the renderer holds no state apart
	/// from that reference.
	/// </summary>
	internal class TableRenderer : IDisposable
	{
		/// <summary>
		/// Assigned by the constructor and set to null by Dispose; every method dereferences it.
		/// </summary>
		private IReadonlyTableLayout layout;

		public TableRenderer(IReadonlyTableLayout layout)
		{
			this.layout = layout;
		}

		/// <summary>
		/// Yields non-frozen tiles in row-major order. Each row band is sized to fit the page
		/// height minus the frozen rows' height, and is then cut into column chunks that fit the
		/// page width minus the frozen columns' width. Every tile contains at least one row and one
		/// column, so both loops always advance.
		/// </summary>
		public IEnumerable<CellRange> GetPageRanges(Size pageSize)
		{
			for (int firstRow = this.layout.FrozenRowCount; firstRow < this.layout.RowCount;)
			{
				var lastRow = GetLastFullyVisibleRowIndex(
					firstRow,
					pageSize.Height - this.layout.FrozenRowsHeight);

				for (int firstColumn = this.layout.FrozenColumnCount;
					firstColumn < this.layout.ColumnCount;)
				{
					var lastColumn = GetLastFullyVisibleColumnIndex(
						firstColumn,
						pageSize.Width - this.layout.FrozenColumnsWidth);

					yield return new CellRange(firstRow, firstColumn, lastRow, lastColumn);

					// When the point where the unfrozen cells begin already lies past the page
					// width, the frozen columns alone overflow the page, so only the first column
					// tile of each row band is produced.
					if (this.layout.GetCellsBounds(
							new CellRange(
								this.layout.FrozenRowCount,
								this.layout.FrozenColumnCount))
						.Location.X
						> pageSize.Width)
					{
						break;
					}

					firstColumn = lastColumn + 1;
				}

				// The next band starts right after the last row that fitted, so bands never
				// overlap or leave gaps.
				firstRow = lastRow + 1;
			}
		}


		/// <summary>
		/// Keeps the viewport from running past the table's right or bottom edge, without going
		/// below zero. Example: table width 1000, viewport 300, stored X 900 gives X 700. If the
		/// table is narrower than the viewport, X becomes 0. Values already inside the limits are
		/// returned unchanged.
		/// </summary>
		public Point GetScrollPosition(Size viewPortSize)
		{
			var pixelPoint = this.layout.ScrollPosition;

			if (pixelPoint.X > this.layout.Width - viewPortSize.Width)
			{
				pixelPoint.X = Math.Max(0, this.layout.Width - viewPortSize.Width);
			}

			if (pixelPoint.Y > this.layout.Height - viewPortSize.Height)
			{
				pixelPoint.Y = Math.Max(0, this.layout.Height - viewPortSize.Height);
			}

			return pixelPoint.ToPointPossibleOverflow;
		}

		/// <summary>
		/// Used for paged output. The offset is the pixel position of the range's first cell,
		/// measured from where the unfrozen cells begin. Example: the range starts at layout X 520
		/// and unfrozen cells start at X 120, so the offset is 400. Data is then drawn shifted by
		/// targetLocation.X - 400, which places that cell at targetLocation.X + 120, just right of
		/// the frozen columns.
		/// </summary>
		public void Render(
					CellRenderer cellRenderer,
					CellRange cellRange,
					Point targetLocation,
					Size pageSize)
		{
			Size viewPortSize = GetViewPortSize(pageSize);
			Point cellOffset = this.layout.GetCellsBounds(cellRange)
				.ToRectanglePossibleOverflow.Location;

			// Layout position where the unfrozen cells begin; subtracting it makes the offset
			// relative to the data area.
			Point frozenCellOffset = this.layout.GetCellsBounds(
					new CellRange(this.layout.FrozenRowCount, this.layout.FrozenColumnCount))
				.ToRectanglePossibleOverflow.Location;
			cellOffset.Offset(-frozenCellOffset.X, -frozenCellOffset.Y);

			Render(
				cellRenderer,
				cellRange,
				targetLocation,
				pageSize,
				viewPortSize,
				cellOffset);
		}

		/// <summary>
		/// Interactive view: clamps the scroll position, turns it into a layout-space rectangle
		/// over the unfrozen data, and asks the layout which cells intersect it.
		/// </summary>
		public void Render(CellRenderer cellRenderer, Point targetLocation, Size pageSize)
		{
			var viewPortSize = GetViewPortSize(pageSize);

			Point scrollPosition = GetScrollPosition(viewPortSize);

			// Unfrozen cells begin after the frozen area in layout coordinates, so the query
			// rectangle is shifted by the frozen width and height. The private Render still
			// receives the plain scroll position as its offset.
			var cellOffset =
				new PixelPoint(
					scrollPosition.X + this.layout.FrozenColumnsWidth,
					scrollPosition.Y + this.layout.FrozenRowsHeight);

			var viewPortRectangle = new PixelRectangle(
				cellOffset.X,
				cellOffset.Y,
				viewPortSize.Width,
				viewPortSize.Height);

			CellRange cellRange = this.layout.GetCollapsableCellRange(viewPortRectangle);

			// If the viewport query finds no cells and frozen rows or columns exist, the query is
			// repeated with the whole page size at the scroll position, so the frozen bands still
			// get a range to draw.
			if (cellRange.IsEmpty && (this.layout.FrozenColumnCount > 0
									|| this.layout.FrozenRowCount > 0))
			{
				viewPortRectangle = new PixelRectangle(
					scrollPosition.X,
					scrollPosition.Y,
					pageSize.Width,
					pageSize.Height);

				cellRange = this.layout.GetCollapsableCellRange(viewPortRectangle);
			}

			Render(
				cellRenderer,
				cellRange,
				targetLocation,
				pageSize,
				viewPortSize,
				scrollPosition);
		}

		/// <summary>
		/// Only drops the layout reference; the layout itself is not disposed.
		/// </summary>
		void IDisposable.Dispose()
		{
			this.layout = null;
		}

		/// <summary>
		/// Moves the cell's layout bounds into target coordinates by the offset and clips them to
		/// the target rectangle. It then sends the cell to exactly one renderer call: image,
		/// missing-image text, or plain text.
		/// </summary>
		private void RenderCell(
			CellRenderer cellRenderer,
			TableCell cell,
			Point offset,
			Rectangle targetRectangle)
		{
			var bounds = cell.Bounds;
			bounds.Offset(offset);

			var cellBounds = bounds;
			// An empty target rectangle means no clipping is applied.
			if (!targetRectangle.IsEmpty && !targetRectangle.Contains(cellBounds))
			{
				cellBounds.Intersect(targetRectangle);
			}

			// Content starts inside the left and top margins; width and height are clamped at zero
			// so large margins cannot give negative sizes.
			Rectangle contentBounds = new Rectangle(
				bounds.Left + cell.Margin.Left,
				bounds.Top + cell.Margin.Top,
				Math.Max(0, bounds.Width - cell.Margin.Horizontal),
				Math.Max(0, bounds.Height - cell.Margin.Top));

			// Frozen-column cells left-align their images at the margin and are reported to
			// RenderText as header columns.
			var isFrozenColumn = (cell.ColumnIndex < this.layout.FrozenColumnCount);

			if (cell.CanHaveImage)
			{
				// The image is disposed when the block ends. A null image falls through to the
				// layout's missing-image text instead.
				using (var image = cell.GetImageInternal())
					if (image != null)
					{
						// Images are centred within the clipped cell bounds unless the cell is in
						// a frozen column. Example: visible width 100 and image width 60 give left
						// 20. An image larger than the cell gives a negative offset, which the
						// steps below crop.
						int left = isFrozenColumn ? cell.Margin.Left : (cellBounds.Width - image.Width) / 2;
						int top = (cellBounds.Height - image.Height) / 2;

						var imageRectangle = new Rectangle(0, 0, image.Width, image.Height);


						// Cropping example: cell width 80, image width 120, all margins 2.
						// Centring gives left -20, so the source X moves to 22, the width becomes
						// 98 and left becomes 2. The next width check then cuts the width to 80 -
						// 2 - 2 = 76, so source pixels 22 to 98 fill target columns 2 to 78.
						if (left < cell.Margin.Left)
						{
							imageRectangle.X += cell.Margin.Left - left;
							imageRectangle.Width -= cell.Margin.Left - left;
							left = cell.Margin.Left;
						}

						if (top < cell.Margin.Top)
						{
							imageRectangle.Y += cell.Margin.Top - top;
							imageRectangle.Height -= cell.Margin.Top - top;
							top = cell.Margin.Top;
						}

						if (left + imageRectangle.Width > cellBounds.Width - cell.Margin.Right)
						{
							imageRectangle.Width = cellBounds.Width - cell.Margin.Right - left;
						}

						if (top + imageRectangle.Height > cellBounds.Height - cell.Margin.Bottom)
						{
							imageRectangle.Height = cellBounds.Height - cell.Margin.Bottom - top;
						}

						// left and top are relative to the clipped cell bounds, so the placement
						// is shifted by that rectangle's origin.
						var imagePlacement =
							new Rectangle(
								left + cellBounds.Left,
								top + cellBounds.Top,
								imageRectangle.Width,
								imageRectangle.Height);

						cellRenderer.RenderImage(cell, cellBounds, image, imagePlacement, imageRectangle);
					}

					else
					{
						string text = this.layout.TextForMissingImage;

						cellRenderer.RenderDisabledText(cell, cellBounds, contentBounds, text);
					}
			}
			else
			{
				cellRenderer.RenderText(cell, cellBounds, contentBounds, isFrozenColumn);
			}
		}

		/// <summary>
		/// Returns the last column index such that columns from startColumnIndex onward fit in
		/// widthAvailable, never below startColumnIndex and never past the last column. Example:
		/// columns 100 wide and 250 available. Starting at 0, the sum reaches 200 at column 1 and
		/// 300 at column 2, so the result is 1. Starting at 4 in a five-column table, the result is
		/// 4.
		/// </summary>
		private int GetLastFullyVisibleColumnIndex(int startColumnIndex, int widthAvailable)
		{
			int lastColumnIndex = startColumnIndex;

			int widthNeeded = this.layout.GetColumnWidth(startColumnIndex);
			do
			{
				lastColumnIndex++;

				if (lastColumnIndex == this.layout.ColumnCount)
				{
					lastColumnIndex--;

					return lastColumnIndex;
				}

				widthNeeded += this.layout.GetColumnWidth(lastColumnIndex);
			}
			while (widthNeeded <= widthAvailable);

			lastColumnIndex--;

			return lastColumnIndex;
		}

		/// <summary>
		/// Same rule as the column version, applied to row heights: at least startRowIndex is
		/// returned, even when that row alone is taller than heightAvailable.
		/// </summary>
		private int GetLastFullyVisibleRowIndex(int startRowIndex, int heightAvailable)
		{
			int lastRowIndex = startRowIndex;

			var heightNeeded = this.layout.GetRowHeight(startRowIndex);
			do
			{
				lastRowIndex++;

				if (lastRowIndex == this.layout.RowCount)
				{
					lastRowIndex--;

					return lastRowIndex;
				}

				heightNeeded += this.layout.GetRowHeight(lastRowIndex);
			}
			while (heightNeeded <= heightAvailable);

			lastRowIndex--;

			return lastRowIndex;
		}

		/// <summary>
		/// Pixel size of the cells in the range, capped separately in each dimension by
		/// maximumSize.
		/// </summary>
		private Size GetLimitedSize(CellRange cells, Size maximumSize)
		{
			var neededSize = this.layout.GetCellsBounds(cells).ToRectanglePossibleOverflow.Size;

			neededSize.Height = Math.Min(neededSize.Height, maximumSize.Height);
			neededSize.Width = Math.Min(neededSize.Width, maximumSize.Width);

			return neededSize;
		}

		/// <summary>
		/// Page size left over for unfrozen data after the frozen columns' width and frozen rows'
		/// height are removed, clamped at zero when the frozen area fills the page.
		/// </summary>
		private Size GetViewPortSize(Size targetSize)
		{
			return new Size(
				Math.Max(0, targetSize.Width - this.layout.FrozenColumnsWidth),
				Math.Max(0, targetSize.Height - this.layout.FrozenRowsHeight));
		}

		/// <summary>
		/// Draws in a fixed order: corner, frozen rows, frozen columns, data area, and then the
		/// separator lines, which go last so no cell is painted over them. The corner ignores
		/// cellOffset, the frozen rows shift only horizontally by it, the frozen columns only
		/// vertically, and the data area in both directions.
		/// </summary>
		private void Render(
			CellRenderer cellRenderer,
			CellRange cellRange,
			Point targetLocation,
			Size pageSize,
			Size viewPortSize,
			Point cellOffset)
		{
			// Index of the last frozen row, or -1 when there are none; capped so it never points
			// past the table.
			var frozenRows = Math.Min(this.layout.FrozenRowCount, this.layout.RowCount) - 1;
			var frozenColumns = Math.Min(this.layout.FrozenColumnCount, this.layout.ColumnCount) - 1;

			var indicateFrozenColumns = this.layout.IndicateFrozenColumns;
			var indicatorColumnStart = Point.Empty;
			var indicatorColumnEnd = Point.Empty;

			var indicateFrozenRows = this.layout.IndicateFrozenRows;
			var indicatorRowStart = Point.Empty;
			var indicatorRowEnd = Point.Empty;

			// The corner exists only when there are both frozen rows and frozen columns. It is
			// drawn unscrolled and never larger than the page.
			if (frozenRows >= 0 && frozenColumns >= 0)
			{
				var frozenCellsRange = new CellRange(0, 0, frozenRows, frozenColumns);

				var frozenCellsSize = GetLimitedSize(
					frozenCellsRange,
					pageSize);

				var frozenCellsLocation = new Point(targetLocation.X, targetLocation.Y);

				var frozenCellsbounds = new Rectangle(frozenCellsLocation, frozenCellsSize);

				var cellOffset2 = new Point(targetLocation.X, targetLocation.Y);

				 RenderCells(
					cellRenderer,
					frozenCellsbounds,
					cellOffset2,
					frozenCellsRange);
			}

			if (frozenRows >= 0)
			{
				// Rows run from 0 to the last frozen row, but no further than the range reaches.
				// Columns come from the range, excluding frozen columns, which the corner already
				// covers.
				var lastFrozenRow = Math.Min(frozenRows, cellRange.LastRowIndex);
				var firstColumnInRange = Math.Max(cellRange.FirstColumnIndex, frozenColumns + 1);

				// An empty range is passed through unchanged, so nothing is drawn for this band.
				var frozenRowsRange = cellRange.IsEmpty
										  ? cellRange
										  : CellRange.SafeCreate(
											  0,
											  firstColumnInRange,
											  lastFrozenRow,
											  cellRange.LastColumnIndex);

				var viewPortSizeForFrozenRows = GetLimitedSize(
					frozenRowsRange,
					new Size(viewPortSize.Width, pageSize.Height));

				var frozenRowsLocation = new Point(
					targetLocation.X + this.layout.FrozenColumnsWidth,
					targetLocation.Y);

				var frozenRowsBounds = new Rectangle(frozenRowsLocation, viewPortSizeForFrozenRows);

				var totalOffsetFrozenRows =
					new Point(targetLocation.X - cellOffset.X, targetLocation.Y);

				RenderCells(
					cellRenderer,
					frozenRowsBounds,
					totalOffsetFrozenRows,
					frozenRowsRange);

				// The separator is kept only when the bottom of the frozen rows' layout bounds is
				// not below the bottom of the drawn band. Otherwise the flag is cleared so no line
				// is drawn later.
				if (indicateFrozenRows)
				{
					var r = this.layout.GetCellsBounds(frozenRowsRange);
					if (r.Bottom <= frozenRowsBounds.Bottom)
					{
						indicatorRowStart = new Point(frozenRowsBounds.Left, frozenRowsBounds.Bottom);
						indicatorRowEnd = new Point(frozenRowsBounds.Right, frozenRowsBounds.Bottom);
					}
					else
						indicateFrozenRows = false;
				}
			}

			if (frozenColumns >= 0)
			{
				var lastFrozenColumn = Math.Min(frozenColumns, cellRange.LastColumnIndex);
				// Rows start after the frozen rows, which the corner and the frozen-row band
				// already cover.
				var firstRowInRange = Math.Max(cellRange.FirstRowIndex, frozenRows + 1);

				var frozenColumnsRange = cellRange.IsEmpty
											 ? cellRange
											 : CellRange.SafeCreate(
												 firstRowInRange,
												 0,
												 cellRange.LastRowIndex,
												 lastFrozenColumn);

				var viewPortSizeForFrozenColumns = GetLimitedSize(
					frozenColumnsRange,
					new Size(pageSize.Width, viewPortSize.Height));

				var frozenColumnsLocation = new Point(
					targetLocation.X,
					targetLocation.Y + this.layout.FrozenRowsHeight);

				var frozenColumnsBounds = new Rectangle(
					frozenColumnsLocation,
					viewPortSizeForFrozenColumns);

				var totalOffsetFrozenColumns =
					new Point(targetLocation.X, targetLocation.Y - cellOffset.Y);

				RenderCells(
					cellRenderer,
					frozenColumnsBounds,
					totalOffsetFrozenColumns,
					frozenColumnsRange);

				// Same test as for rows, using right edges: the vertical separator is dropped when
				// the frozen columns extend past the drawn band.
				if (indicateFrozenColumns)
				{
					var r = this.layout
						.GetCellsBounds(frozenColumnsRange)
						.ToRectanglePossibleOverflow;
					if (r.Right <= frozenColumnsBounds.Right)
					{
						indicatorColumnStart =
							new Point(frozenColumnsBounds.Right, frozenColumnsBounds.Top);
						indicatorColumnEnd =
							new Point(frozenColumnsBounds.Right, frozenColumnsBounds.Bottom);
					}
					else
						indicateFrozenColumns = false;
				}
			}

			// Skipped when the frozen area takes up the whole page, leaving no viewport for data.
			if (viewPortSize.Width > 0 && viewPortSize.Height > 0)
			{
				var firstRowInRange = Math.Max(cellRange.FirstRowIndex, frozenRows + 1);

				var firstColumnInRange = Math.Max(cellRange.FirstColumnIndex, frozenColumns + 1);

				var r2 = cellRange.IsEmpty
							 ? cellRange
							 : CellRange.SafeCreate(
								 firstRowInRange,
								 firstColumnInRange,
								 cellRange.LastRowIndex,
								 cellRange.LastColumnIndex);

				var viewPortSizeForData = GetLimitedSize(r2, viewPortSize);

				var bottomRightCellsLocation = new Point(
					targetLocation.X + this.layout.FrozenColumnsWidth,
					targetLocation.Y + this.layout.FrozenRowsHeight);

				var bottomRightCellsBounds = new Rectangle(
					bottomRightCellsLocation,
					viewPortSizeForData);

				var totalOffsetRightColumns =
					new Point(targetLocation.X - cellOffset.X, targetLocation.Y - cellOffset.Y);

				RenderCells(
					cellRenderer,
					bottomRightCellsBounds,
					totalOffsetRightColumns,
					r2);
			}

			// Render indicators after content has been rendered.
			if (indicateFrozenColumns)
			{
				cellRenderer.RenderIndicator(indicatorColumnStart, indicatorColumnEnd);
			}

			if (indicateFrozenRows)
			{
				cellRenderer.RenderIndicator(indicatorRowStart, indicatorRowEnd);
			}
		}

		/// <summary>
		/// Cells whose upper-left corner lies in the range are drawn first. The remaining cells
		/// belong to merged cells that start outside the range; they are drawn afterwards, once per
		/// distinct Range, so a merged cell reaching into the range from outside still appears
		/// exactly once.
		/// </summary>
		private void RenderCells(
			CellRenderer cellRenderer,
			Rectangle targetRectangle,
			Point offset,
			CellRange cellRange)
		{
			var renderedCells = new Set<CellRange>();
			var mergedCells = new Set<TableCell>();

			foreach (var tableCell in this.layout.GetCells(cellRange))
			{
				if (tableCell.IsUpperLeftInRange)
				{
					RenderCell(cellRenderer, tableCell, offset, targetRectangle);
					renderedCells.Add(tableCell.Range);
				}
				else
				{
					mergedCells.Add(tableCell);
				}
			}

			// Render merged cells that have no upper left in range
			foreach (var mergedCell in mergedCells)
			{
				if (!renderedCells.Contains(mergedCell.Range))
				{
					RenderCell(cellRenderer, mergedCell, offset, targetRectangle);
					renderedCells.Add(mergedCell.Range);
				}
			}
		}

		/// <summary>
		/// Output target for RenderCell: image cells go to RenderImage or RenderDisabledText, and
		/// all other cells go to RenderText.
		/// </summary>
		internal abstract class CellRenderer
		{
			public abstract void RenderDisabledText(
				TableCell cell,
				Rectangle bounds,
				Rectangle textBounds,
				string text);

			public abstract void RenderImage(
				TableCell cell,
				Rectangle bounds,
				SfImage image,
				Rectangle imagePlacement,
				Rectangle imageRectangle);

			public abstract void RenderText(
				TableCell cell,
				Rectangle bounds,
				Rectangle textBounds,
				bool isHeaderColumn);

			public abstract void RenderIndicator(Point startingLocation, Point endingLocation);
		}

		/// <summary>
		/// Paints on an SfGraphics. Each call runs inside a Clipper built from the renderer's
		/// region and a clip region one pixel larger than the cell.
		/// </summary>
		internal class GraphicsCellRenderer : CellRenderer
		{

			private readonly SfGraphics graphics;
			private readonly SfRegion region;
			private static readonly ILog Log = LogManager.GetLogger(typeof(GraphicsCellRenderer));

			public GraphicsCellRenderer(SfGraphics graphics, SfRegion clip)
			{
				this.graphics = graphics;
				this.region = clip;
			}

			public override void RenderDisabledText(
				TableCell cell,
				Rectangle bounds,
				Rectangle textBounds,
				string text)
			{
				// The background and border are drawn first, then the given text is centred on a
				// single line in the colour GetTextColor returns when passed false.
				using (var extendedClipRegion = CreateExtendedClipRegion(bounds))
				using (new Clipper(this.graphics, this.region, extendedClipRegion, false))
				{
					DrawBackgroundAndBorder(cell, bounds);

					using (
						SfStringFormat stringFormat = new SfStringFormat(
							SfStringFormatFlags.NoWrap
							| SfStringFormatFlags.LineLimit))
					{
						stringFormat.Alignment = SfStringAlignment.Center;

						using (
							SfBrush textBrush =
								new SfSolidBrush(
									TableCell.GetTextColor(false, cell.BackgroundColorInfo).ToColor()))
						{

							DrawString(
								text,
								cell.FontInternal,
								textBrush,
								textBounds,
								stringFormat);
						}
					}
				}
			}

			public override void RenderImage(
				TableCell cell,
				Rectangle bounds,
				SfImage image,
				Rectangle imagePlacement,
				Rectangle imageRectangle)
			{
				using (var extendedClipRegion = CreateExtendedClipRegion(bounds))
				using (new Clipper(this.graphics, this.region, extendedClipRegion, false))
				{
					DrawBackgroundAndBorder(cell, bounds);

					MiniatureVisualizationCell miniatureVisualizationCell = cell.MiniatureVisualizationCell;

					MiniatureVisualization miniatureVisualization = cell.MiniatureVisualization;

					// A cell with a miniature visualization is drawn through that visualization,
					// and the image argument is not used at all. The method returns here even when
					// the miniature has no image, leaving only the background and border.
					if (
						(miniatureVisualizationCell != null)
						&& (miniatureVisualization != null))
					{
						if (miniatureVisualizationCell.HasImage)
						{
							// Translates drawing to the placement's top-left corner for the
							// miniature's own rendering.
							SfMatrix transform = new SfMatrix();
							transform.Translate((float)imagePlacement.Left, (float)imagePlacement.Top);

							miniatureVisualizationCell.Render(
								miniatureVisualization,
								this.graphics,
								imagePlacement,
								transform,
								RenderPurpose.Export);

						}
						return;
					}

					// For a bitmap on a coloured cell, the image is first drawn onto a new bitmap
					// cleared to the background colour, and that composite is drawn instead, so
					// its transparent pixels come out in the cell's background colour.
					if (image is SfBitmap)
					{
						if (!cell.BackgroundColor.IsEmpty)
						{
							using (var backgroundBitmap = new SfBitmap(image.Width, image.Height))
							using (var backgroundBitmapGraphics = SfGraphics.FromImage(backgroundBitmap))
							{
								backgroundBitmapGraphics.Clear(cell.BackgroundColor);
								backgroundBitmapGraphics.DrawImage(image, 0, 0);

								this.graphics.DrawImage(backgroundBitmap, imagePlacement, imageRectangle);
								return;
							}

						}
					}

					this.graphics.DrawImage(image, imagePlacement, imageRectangle);
				}
			}

			public override void RenderText(
				TableCell cell,
				Rectangle bounds,
				Rectangle textBounds,
				bool isHeaderColumn)
			{
				// An ArgumentException raised while clipping or drawing is logged together with
				// the cell bounds and then rethrown unchanged.
				try
				{
					using (var extendedClipRegion = CreateExtendedClipRegion(bounds))
					using (new Clipper(this.graphics, this.region, extendedClipRegion))
					{
						DrawBackgroundAndBorder(cell, bounds);

						if (!string.IsNullOrEmpty(cell.Text))
						{
							var stringFormatFlags = SfStringFormatFlags.NoClip;

							// Without word wrap, NoWrap is used under libgdiplus and LineLimit
							// elsewhere.
							if (!cell.WordWrap)
							{
								if (GraphicsFactory.IsRunningLibGdiPlus)
								{
									stringFormatFlags |= SfStringFormatFlags.NoWrap;
								}
								else
								{
									stringFormatFlags |= SfStringFormatFlags.LineLimit;
								}
							}

							using (var stringFormat = new SfStringFormat(stringFormatFlags))
							{
								stringFormat.Alignment = cell.HorizontalAlignmentInternal;
								stringFormat.Trimming = SfStringTrimming.EllipsisCharacter;

								// Header cells outside frozen columns are centred vertically by
								// default; the switch below overrides this whenever the style sets
								// Top, Middle or Bottom.
								if (cell.CellType == TableCellType.Header && !isHeaderColumn)
								{
									stringFormat.LineAlignment = SfStringAlignment.Center;
								}

								switch (cell.StyleBox.VerticalTextAlign)
								{
									case VerticalTextAlign.Top:
										stringFormat.LineAlignment = SfStringAlignment.Near;
										break;
									case VerticalTextAlign.Middle:
										stringFormat.LineAlignment = SfStringAlignment.Center;
										break;
									case VerticalTextAlign.Bottom:
										stringFormat.LineAlignment = SfStringAlignment.Far;
										break;
								}

								using (SfBrush textBrush = new SfSolidBrush(cell.TextColor))
								{
									var font = cell.FontInternal;

									var text = cell.Text;

									// Cells with a link are drawn with an underlined variant of
									// their font.
									if (!string.IsNullOrEmpty(cell.Link))
									{
										font =
										FontInfo.SafeCreateCachedFont(font.FontFamily, font.Size, font.Style | SfFontStyle.Underline, font.Unit);
									}

									// For vertical text, horizontal and line alignment are swapped
									// and Near and Far are exchanged, because the -90 degree
									// rotation reverses the axis. The saved transform is restored
									// after drawing.
									if (cell.StyleBox.TextOrientation != null &&  cell.StyleBox.TextOrientation.Orientation == Textorientation.OrientationEnum.Vertical)
									{
										var currenttransform = this.graphics.Transform;

										using (var lineStringFormat = new SfStringFormat(stringFormat) { Alignment = stringFormat.LineAlignment, LineAlignment = stringFormat.Alignment })
										{
											if (lineStringFormat.Alignment == SfStringAlignment.Far)
											{
												lineStringFormat.Alignment = SfStringAlignment.Near;
											}
											else if (lineStringFormat.Alignment == SfStringAlignment.Near)
											{
												lineStringFormat.Alignment = SfStringAlignment.Far;
											}

											this.graphics.RotateTransform(-90f);

											var fontDescent = GetFontDescent(FontHeightCache.GetHeight(font));

											// After RotateTransform(-90), a world point (u, v)
											// lands at device (v, -u). This rectangle therefore
											// covers textBounds moved up by the descent, with
											// width and height swapped, and the text reads from
											// bottom to top.
											var position = new RectangleF(new PointF(-textBounds.Y - textBounds.Height + fontDescent, textBounds.X), new Size(textBounds.Height, textBounds.Width));

											DrawString(text, font, textBrush, position, lineStringFormat);

											this.graphics.Transform = currenttransform;
										}
									}
									else
									{
										DrawString(text, font, textBrush, textBounds, stringFormat);
									}
								}
							}
						}
					}
				}
				catch (ArgumentException)
				{
					Log.Error(Localization.FormatInvariant("Unable to set graphics clip with bounds(top: {0} left: {1} width: {2} height: {3})", bounds.Top, bounds.Left, bounds.Width, bounds.Height));
					throw;
				}
			}

			public override void RenderIndicator(Point startingLocation, Point endingLocation)
			{
				using (var indicatorPen = new SfPen(System.Drawing.Color.Black, 2f))
				{
					this.graphics.DrawLine(indicatorPen, startingLocation, endingLocation);
				}
			}

			/// <summary>
			/// Catching ExternalException leaves a cell without text when GDI+ cannot draw the
			/// string, while the remaining cells are still drawn.
			/// </summary>
			private void DrawString(
				string text,
				SfFont font,
				SfBrush brush,
				Rectangle bounds,
				SfStringFormat stringFormat)
			{
				// Very long strings are truncated; this doesn't affect cell rendering.
				if (text.Length > 10000)
				{
					text = text.Substring(0, 10000);
				}

				try
				{
					this.graphics.DrawString(text, font, brush, bounds, stringFormat);
				}
				catch (ExternalException)
				{
					// could not be rendered, do nothing
				}
			}

			/// <summary>
			/// Float-rectangle overload, used for rotated text; it applies the same truncation and
			/// exception handling.
			/// </summary>
			private void DrawString(
				string text,
				SfFont font,
				SfBrush brush,
				RectangleF bounds,
				SfStringFormat stringFormat)
			{
				// Very long strings are truncated; this doesn't affect cell rendering.
				if (text.Length > 10000)
				{
					text = text.Substring(0, 10000);
				}

				try
				{
					this.graphics.DrawString(text, font, brush, bounds, stringFormat);
				}
				catch (ExternalException)
				{
					// could not be rendered, do nothing
				}
			}

			/// <summary>
			/// Fixed descents for small heights, linear above 23. Examples: height 10 gives 1,
			/// height 20 gives 2, height 79 gives 13 - 2.1139, about 10.89.
			/// </summary>
			private static float GetFontDescent(double fontHeight)
			{
				if (fontHeight <= 15)
					return 1f;
				if (fontHeight <= 23)
					return 2f;
				return Convert.ToSingle((fontHeight * (double)13 / (double)79) - 2.1139240506329116);
			}

 			/// <summary>
 			/// Fills the background unless the colour is empty. Solid borders always get a bottom
 			/// line; header cells also get left and right lines.
 			/// </summary>
 			private void DrawBackgroundAndBorder(TableCell cell, Rectangle bounds)
			{
				if (!cell.BackgroundColor.IsEmpty)
				{
					using (SfBrush fillBrush = new SfSolidBrush(cell.BackgroundColor))
					{
						this.graphics.FillRectangle(fillBrush, bounds);
					}
				}

				if (cell.BorderStyle == TableCellBorderStyle.Solid)
				{
					using (SfPen borderPen = new SfPen(cell.BorderColor))
					{
						this.graphics.DrawLine(
							borderPen,
							new Point(bounds.Left, bounds.Bottom),
							new Point(bounds.Right, bounds.Bottom));

						if (cell.CellType == TableCellType.Header)
						{
							this.graphics.DrawLine(
								borderPen,
								new Point(bounds.Left, bounds.Top),
								new Point(bounds.Left, bounds.Bottom));

							this.graphics.DrawLine(
								borderPen,
								new Point(bounds.Right, bounds.Top),
								new Point(bounds.Right, bounds.Bottom));
						}
					}
				}
			}

			/// <summary>
			/// Drawn lines sit on bounds.Right and bounds.Bottom, one pixel outside the Rectangle,
			/// so the clip is widened by one pixel to keep them visible.
			/// </summary>
			private static SfRegion CreateExtendedClipRegion(Rectangle rectangle)
			{
				return new SfRegion(
					new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width + 1, rectangle.Height + 1));
			}
		}

		/// <summary>
		/// Writes each cell as an absolutely positioned div appended to the shared StringBuilder.
		/// Image sources come from the resolver delegate, and RenderIndicator emits nothing.
		/// </summary>
		internal class WebCellRenderer : CellRenderer
		{
			public delegate Uri ImageResolver(SfImage image);

			private readonly ImageResolver imageResolver;

			private readonly StringBuilder sb;

			public WebCellRenderer(StringBuilder sb, ImageResolver imageResolver)
			{
				this.sb = sb;
				this.imageResolver = imageResolver;
			}

			public override void RenderDisabledText(TableCell cell, Rectangle bounds, Rectangle textBounds, string text)
			{
				var color = TableCell.GetTextColor(false, cell.BackgroundColorInfo);
				var alignment = cell.HorizontalAlignmentInternal;
				var content = HttpUtility.HtmlEncode(text);

				Render(cell, color, bounds, alignment, content, isImageCell: false);
			}

			public override void RenderImage(
				TableCell cell,
				Rectangle bounds,
				SfImage image,
				Rectangle imagePlacement,
				Rectangle imageRectangle)
			{
				var color = ColorInfo.FromColor(cell.TextColor);
				var alignment = cell.HorizontalAlignmentInternal;
				// The image tag's src is whatever URI the resolver returns for the image.
				var content = string.Format(CultureInfo.InvariantCulture, "<img src=\"{0}\"/>", imageResolver(image));

				Render(cell, color, bounds, alignment, content, isImageCell: true);
			}

			public override void RenderText(TableCell cell, Rectangle bounds, Rectangle textBounds, bool isHeaderColumn)
			{
				// HTML-encoding happens first, so whatever PreserveNewlines inserts is not encoded
				// itself.
				var textWithPreservedNewlines = HtmlTextFunctions.PreserveNewlines(HttpUtility.HtmlEncode(cell.Text));

				// The inner div is placed relative to the outer cell div, so its left and top are
				// the content offsets from textBounds minus bounds.
				var textDiv = string.Format(CultureInfo.InvariantCulture,
					"<div class=\"cell-text\" style=\"position: absolute; {0}; width:{1}px;height:{2}px;left:{3}px;top:{4}px;\">{5}</div>",
					Alignment(cell.HorizontalAlignmentInternal),
					textBounds.Width,
					textBounds.Height,
					textBounds.Left - bounds.Left,
					textBounds.Top - bounds.Top,
					textWithPreservedNewlines);

				Render(cell, ColorInfo.FromColor(cell.TextColor), bounds, cell.HorizontalAlignmentInternal, textDiv, isImageCell: false);
			}

			public override void RenderIndicator(System.Drawing.Point startingLocation, System.Drawing.Point endingLocation) { }

			/// <summary>
			/// Maps an alignment to CSS text-align; any value not listed falls back to left.
			/// </summary>
			private static string Alignment(SfStringAlignment stringAlignment)
			{
				switch (stringAlignment)
				{
					case SfStringAlignment.Center:
						return "text-align: center";
					case SfStringAlignment.Near:
						return "text-align: left";
					case SfStringAlignment.Far:
						return "text-align: right";
					default:
						return "text-align: left";
				}
			}

			/// <summary>
			/// Flexbox justify-content for the three alignments; any other value yields an empty
			/// string.
			/// </summary>
			private static string GetCssForHorizontalAlignment(SfStringAlignment horizontalAlignment)
			{
				var horizontalAlignmentCss = string.Empty;

				switch (horizontalAlignment)
				{
					case SfStringAlignment.Near:
						horizontalAlignmentCss = "justify-content: flex-start;";
						break;
					case SfStringAlignment.Center:
						horizontalAlignmentCss = "justify-content: center;";
						break;
					case SfStringAlignment.Far:
						horizontalAlignmentCss = "justify-content: flex-end;";
						break;
				}
				return horizontalAlignmentCss;
			}

			/// <summary>
			/// Flexbox align-items from the style's vertical alignment; a null style or an unlisted
			/// value yields an empty string.
			/// </summary>
			private static string GetCssForVerticalAlignment(Box cellStyle)
			{
				if (cellStyle == null)
					return string.Empty;

				var verticalAlignmentCss = string.Empty;

				switch (cellStyle.VerticalTextAlign)
				{
					case VerticalTextAlign.Top:
						verticalAlignmentCss = "align-items: flex-start;";
						break;
					case VerticalTextAlign.Middle:
						verticalAlignmentCss = "align-items: center;";
						break;
					case VerticalTextAlign.Bottom:
						verticalAlignmentCss = "align-items: flex-end;";
						break;
				}
				return verticalAlignmentCss;
			}

			/// <summary>
			/// Builds the outer div. Its size is the bounds minus the margins, its left and top are
			/// the bounds' position, and its line-height is the cached font height. The CSS classes
			/// mark image cells, ordinary cells or column headers, vertical text orientation and
			/// word wrap.
			/// </summary>
			private void Render(TableCell cell, ColorInfo color, Rectangle bounds, SfStringAlignment horizontalAlignment, string content, bool isImageCell)
			{
				var height = bounds.Height;

				var cssStyle = Localization.FormatInvariant(
					"style=\"color:{0};width:{1}px;height:{2}px;left:{3}px;top:{4}px;background-color:{5};{6}; border-color:{7};{8};{9};{10}; line-height:{11}px\"",
					color.ToCssColor(),
					bounds.Width - cell.Margin.Horizontal,
					height - cell.Margin.Vertical,
					bounds.Left,
					bounds.Top,
					cell.BackgroundColorInfo.IsTransparent ? "transparent" : cell.BackgroundColorInfo.ToCssColor(),
					Alignment(horizontalAlignment),
					cell.BorderColorInfo.ToCssColor(),
					new FontInfo(cell.FontInternal).ToCssString(),
					GetCssForHorizontalAlignment(cell.HorizontalAlignmentInternal),
					GetCssForVerticalAlignment(cell.StyleBox),
					FontHeightCache.GetHeight(cell.FontInternal));

				string sbCssClasses;

				if (isImageCell)
				{
					sbCssClasses = "imageCell";
				}
				else
				{
					// Only non-image cells get allCells, and header cells additionally get
					// columnHeader.
					sbCssClasses = cell.CellType != TableCellType.Header ? "allCells" : "allCells columnHeader";
				}

				if (cell.StyleBox.TextOrientation != null && cell.StyleBox.TextOrientation.Orientation ==
			        Textorientation.OrientationEnum.Vertical)
				{
					sbCssClasses += " textOrientationDirection-vertical";
				}

				if (cell.WordWrap)
				{
					sbCssClasses += " sfc-wrap";
				}

				this.sb.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"{0}\" {1}>{2}</div>", sbCssClasses, cssStyle, content);
			}
		}
	}
}
