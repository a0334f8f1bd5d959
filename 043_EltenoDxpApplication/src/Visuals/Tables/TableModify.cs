/*
 * Defines the operations a table accepts from user input: marking by pixel rectangle or cell
 * range, clicks, highlight, column widths, row height and column moves. A generic base ties these
 * to a live visualization, a layout factory and its own clone of a snapshot. Subclasses hit-test
 * through TrySetHighlight and build layouts with CreateLayout, while ClearHighlight, SetRowHeight
 * and SetContextMenuOption do nothing unless overridden. Dispose releases only the cloned
 * snapshot.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Visuals.Tables;

#pragma warning disable CA1001 // dispose(plot) dispose(TableModify) inheritance interplay complicates things
[DoNotUseOutsideAssembly]
internal abstract class TableModify : System.IDisposable
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
{
    public abstract void Dispose();

    public abstract void Mark(PixelRectangle rectangle, DataSelectionOperation markMode);

    public abstract void MarkCellRange(CellRange cellRange, bool toggleSelection);

    public abstract void ClearHighlight();

    public abstract void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey);

    internal abstract void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns);

    internal abstract void SetColumnWidths(int[] columnIndeces, int[] deltaWidths);

    internal abstract void SetRowHeight(long y, int deltaHeight);

    internal abstract void MoveColumn(int fromIndex, int toIndex);
}

[DoNotUseOutsideAssembly]
internal abstract class TableModify<TVisualization> : TableModify
    where TVisualization : TableBase
{
    public TableModify(TVisualization liveVisualization, System.Func<TVisualization, TableLayoutInternalFromVisualization<TVisualization>> createLayout, Snapshot<TVisualization> snapshot)
    {
        this.liveVisualization = liveVisualization;
        this.createLayout = createLayout;
        // The clone is what Dispose later releases, so the snapshot passed in is not the one this
        // instance disposes.
        this.snapshot = snapshot.Clone();
    }

    protected TVisualization LiveVisualization => liveVisualization;

    protected Snapshot<TVisualization> Snapshot => snapshot;

    /// <summary>
    /// Implementations map a pixel position to a cell and report it through cellId, returning
    /// whether a cell was found.
    /// </summary>
    public abstract bool TrySetHighlight(PixelPoint position, out CellId<TVisualization> cellId);

    internal virtual void SetContextMenuOption(CellId<TVisualization> cellId, JsonBundle args)
    {
    }

    public override void ClearHighlight()
    {
    }

    internal override void SetRowHeight(long y, int deltaHeight)
    {
    }

    public override void Dispose()
    {
        // Only the snapshot is disposed here. The live visualization and the layout factory are
        // left alone.
        if (Snapshot is not null)
        {
            Snapshot.Dispose();
        }
    }

    protected TableLayoutInternalFromVisualization<TVisualization> CreateLayout(TVisualization visualization) => createLayout(visualization);

    /// <summary>
    /// Clamps a line count to the inclusive range 1..100. For example, 0 becomes 1, 250 becomes 100
    /// and 7 stays 7.
    /// </summary>
    protected static int ForceRange(int lines)
    {
        lines = lines < 1 ? 1 : lines;
        lines = lines > 100 ? 100 : lines;
        return lines;
    }

    protected static int ConvertToLines(int lineHeight, int deltaHeight)
    {
        // Convert.ToInt32 rounds halves to even. With a line height of 20, a delta of 30 (1.5)
        // gives 2 and a delta of 50 (2.5) also gives 2.
        var lineCount = System.Convert.ToInt32(((float)deltaHeight) / (float)lineHeight);
        // A drag shorter than half a line rounds to 0 and is forced to one line in the drag's
        // direction. With a line height of 20, a delta of 5 gives 1 and a delta of -5 gives -1.
        if (lineCount == 0)
        {
            lineCount = deltaHeight > 0 ? 1 : -1;
        }

        return lineCount;
    }

    private readonly TVisualization liveVisualization;
    private readonly System.Func<TVisualization, TableLayoutInternalFromVisualization<TVisualization>> createLayout;
    private readonly Snapshot<TVisualization> snapshot;
}
