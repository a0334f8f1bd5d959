/*
 * Presents a plot's internal layout through the TableLayout API. Row and column counts, frozen
 * counts, offsets, heights and widths all come straight from LayoutInternal, and the font is
 * chosen from it too. The constructor does not use its plot argument, so every member depends on
 * LayoutInternal being available when it is read.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Tables;

#pragma warning disable CA1001 // dispose(plot) dispose(TableLayout) inheritance interplay complicates things
[DoNotUseOutsideAssembly]
internal abstract class TablePlotBaseLayout : TableLayout
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
{
    public TablePlotBaseLayout(TablePlotBase plot)
    {
    }

    internal override SfFont FontInternal
    {
        get
        {
            // When the layout has no font set, the global default font is used. Otherwise the font
            // info is turned into a cached font.
            FontInfo? font = this.LayoutInternal.Font;
            return !font.HasValue
                ? FontGlobals.DefaultFont
                : font.Value.ToCachedFont();
        }
    }

    public override int RowCount => this.LayoutInternal.RowCount;

    public override int ColumnCount => this.LayoutInternal.ColumnCount;

    public override int FrozenColumnCount => this.LayoutInternal.FrozenColumnCount;

    public override int FrozenRowCount => this.LayoutInternal.FrozenRowCount;

    public override int GetColumnOffset(int columnIndex) => this.LayoutInternal.GetColumnOffset(columnIndex);

    /// <summary>
    /// The internal row offset is not an int, so it is narrowed with an explicit cast to fit this
    /// API.
    /// </summary>
    public override int GetRowOffset(int rowIndex) => (int)this.LayoutInternal.GetRowOffset(rowIndex);

    public override int GetRowHeight(int rowIndex) => this.LayoutInternal.GetRowHeight(rowIndex);

    public override int GetColumnWidth(int columnIndex) => this.LayoutInternal.GetColumnWidth(columnIndex);
}
