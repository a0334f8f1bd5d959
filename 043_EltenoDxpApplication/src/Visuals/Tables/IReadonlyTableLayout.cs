using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// A collection of information used for determining the layout of a table (aka. cross table, summary table, image table).
    /// </summary>
    /// <remarks>Text Orientation is parsed to a <see cref="TableCell"/>'s flags</remarks>
    internal interface IReadonlyTableLayout
    {
        /// <summary>
        /// <para>Gets the total number of columns in this table. Included columns are headers, table content, totals and subtotals for
        /// both columns and rows.
        /// There's no way to specify the total number of visible table columns. 
        /// One way is to combine the values returned by
        /// <see cref="M:GetColumnWidth(System.Int32)"/> and <see cref="Width"/> in some way.
        /// </para>
        /// </summary>
        int ColumnCount { get; }

        /// <summary>
        /// Gets the font used in this table. The font must be of drawn by recommended font renderer <see cref="FontRenderer.MeasureString(string, FontInfo, out int)"/>
        /// if measured using C# code otherwise the measurements may be inaccurate.
        /// </summary>
        /// <remarks>If no font is specified the client should use browser default font.</remarks>
        FontInfo? Font { get; }

        /// <summary>
        /// Gets the number of columns which are frozen to the left.
        /// </summary>
        int FrozenColumnCount { get; }

        /// <summary>
        /// Gets the total width of the frozen columns.
        /// </summary>
        int FrozenColumnsWidth { get; }

        /// <summary>
        /// Gets the number of rows which are frozen to the top.
        /// </summary>
        int FrozenRowCount { get; }

        /// <summary>
        /// Gets the total height of the frozen rows.
        /// </summary>
        int FrozenRowsHeight { get; }

        /// <summary>
        /// Gets the number of columns used for row headers.
        /// </summary>
        int HeaderColumnCount { get; }

        /// <summary>
        /// Gets the number of rows used for column headers.
        /// </summary>
        int HeaderRowCount { get; }

        /// <summary>
        /// Gets the total height of this table.
        /// </summary>
        long Height { get; }

        /// <summary>
        /// Gets whether the client should indicate that columns are frozen with a border or some other adornment.
        /// </summary>
        bool IndicateFrozenColumns { get; }

        /// <summary>
        /// Gets whether the client should indicate that rows are frozen with a border or some other adornment.
        /// </summary>
        bool IndicateFrozenRows { get; }

        /// <summary>
        /// Gets the total number of rows in this table. Included rows are headers, table content, totals and subtotals for both
        /// columns and rows.
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// Gets the distance from the origin (the top left of this table) and the part of this table which is visible.
        /// </summary>
        /// <remarks>This property is readonly in order to avoid confusing behavior. A pending changed client need to send the
        /// new position to the server via an asynchronous operation.
        /// </remarks>
        PixelPoint ScrollPosition { get; }

        /// <summary>
        /// Gets the text which should be displayed instead of the image if an image source is set to the cell, but no image is returned.
        /// An empty text string should result in no text.
        /// </summary>
        string TextForMissingImage { get; }

        /// <summary>
        /// Gets the total width of this table.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets a collection of cells with specified rectangle bounds.
        /// </summary>
        /// <param name="cellRange">The range of cells to fetch.</param>
        /// <returns>Returns a collection of table cells.</returns>
        IEnumerable<TableCell> GetCells(CellRange cellRange);

        /// <summary>
        /// Gets a bounding rectangle for the specified cell range.
        /// </summary>
        /// <param name="cellRange">The cell range to get bounds for.</param>
        /// <returns>Returns a bounding rectangle.</returns>
        PixelRectangle GetCellsBounds(CellRange cellRange);

        /// <summary>
        /// Gets a range of cells which can be collapsed (assuming the defined bounds represents what's visible of this table).
        /// It can be a column header, row header or an image table.
        /// </summary>
        /// <param name="viewPort">The bounds of the visible part of this table.</param>
        /// <returns>A range of cells which can can be collapsed within the specified bounds.</returns>
        CellRange GetCollapsableCellRange(PixelRectangle viewPort);

        /// <summary>
        /// Gets the width of the specified column.
        /// </summary>
        /// <param name="columnIndex">The column to retrieve the width for.</param>
        int GetColumnWidth(int columnIndex);

        /// <summary>
        /// Gets the height of the specified row.
        /// </summary>
        /// <param name="rowIndex">The row to retrieve the height for.</param>
        int GetRowHeight(int rowIndex);

        /// <summary>
        /// Returns the background color the client should use for this table.
        /// </summary>
        /// <returns>A <see cref="ColorInfo"/> value representing the background color.</returns>
        ColorInfo GetBackgroundColor();

        /// <summary>
        /// Returns the foreground color the client should use for this table.
        /// </summary>
        /// <returns>A <see cref="ColorInfo"/> value representing the foreground color.</returns>
        ColorInfo GetForegroundColor();
    }
}
