using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// Every <see cref="TableCell"/> has a flags property which include zero or more <see cref="CellClassFlag"/>. In addition to that the
    /// cell has a <see cref="TableCell.CellClass"/> property which can be used to determine the role (for value cell a color given to the server) of the cell.
    /// </summary>
    /// <seealso cref="TableCell"/>
    [Flags]
    [DoNotUseOutsideAssembly]
    internal enum CellClassFlag
    {
        /// <summary>
        /// Each value is a single bit, so a cell can combine any of these roles; test them with a
        /// bitwise AND.
        /// </summary>
        None = 0,
        ValueCell = 0x01,
        RowHeader = 0x02,
        ColumnHeader = 0x04,
        TotalCell = 0x08,
        SectionHeader = 0x10,
        TopLeftHeader = 0x20,

        /// <summary>
        /// Grand totals and the subtotal sit beside TotalCell as separate bits, so a cell can be
        /// marked both a total and a grand total row.
        /// </summary>
        GrandTotalRow = 0x040,
        GrandTotalColumn = 0x080,
        /// <summary>
        /// Level bits are not contiguous: Level1 to LevelLast use 0x200 to 0x800, and Level3 to
        /// Level9 continue after PseudoValueCell from 0x200000 to 0x8000000.
        /// </summary>
        Subtotal = 0x0100,

        /// <summary>
        /// 1st level of hierarchy for column headers and row headers
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level1 = 0x0200,
        /// <summary>
        /// 2nd level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level2 = 0x0400,
        /// <summary>
        /// Last level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        LevelLast = 0x0800,

        /// <summary>
        /// Every odd column should have this flag set.
        /// </summary>
        OddColumn = 0x1000,
        /// <summary>
        /// Every even column should have this flag set.
        /// </summary>
        EvenColumn = 0x2000,

        /// <summary>
        /// Every even row should have this flag set.
        /// </summary>
        EvenRow = 0x4000,
        /// <summary>
        /// Every odd row should have this flag set.
        /// </summary>
        OddRow = 0x8000,

        /// <summary>
        /// Any cell containing row/column headers or value cell should have this flag set.
        /// </summary>
        SectionContent = 0x10000,

        /// <summary>
        /// Cells which displays multiline text should have this flag set. This is also used for vertical text if the client do not support
        /// vertical text rendering.
        /// </summary>
        Wrap = 0x20000,

        /// <summary>
        /// If the client supports vertical text rendering this flag should be set for all cells which has this property.
        /// </summary>
        TextOrientationVertical = 0x40000,

        /// <summary>
        /// Server side logic can not select cell and hence this flag has nothing to do with server side logic.
        /// </summary>
        Selected = 0x80000,

        /// <summary>
        /// The cell exists only to provide a gap (in the table axes) to or from another cell. Pseudo cells have no species or domain values.
        /// </summary>
        PseudoValueCell = 0x100000,

        /// <summary>
        /// 3rd level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level3 = 0x200000,
        /// <summary>
        /// 4th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level4 = 0x400000,
        /// <summary>
        /// 5th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level5 = 0x800000,
        /// <summary>
        /// 6th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level6 = 0x1000000,
        /// <summary>
        /// 7th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level7 = 0x2000000,
        /// <summary>
        /// 8th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level8 = 0x4000000,
        /// <summary>
        /// 9th level of hierarchy for column headers and row headers 
        /// <remarks>If this flag is used together with <see cref="CrossTablePlot.DataImageExpression"/> Elteno client code need to fall back to text rendering as no image source
        /// might have been returned for the cell.</remarks>
        /// </summary>
        Level9 = 0x8000000,
    }
}
