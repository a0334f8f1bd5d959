using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components;

/// <summary>
/// Struct that contains a table cell and maps it to a row and a column.
/// </summary>
internal struct CrossTableCellStruct
{
    /// <summary>
    /// The row and column are only a position; the cell itself holds none, so one cell instance can
    /// be placed at any coordinate.
    /// </summary>
    private readonly int col;
    private readonly CrossTableCell crossTableCell;
    private readonly int row;

    /// <summary>
    /// Constructor for the table cell struct.
    /// </summary>
    /// <param name="row">The row number.</param>
    /// <param name="col">The column number.</param>
    /// <param name="crossTableCell">The cell.</param>
    public CrossTableCellStruct(int row, int col, CrossTableCell crossTableCell)
    {
        this.row = row;
        this.col = col;
        this.crossTableCell = crossTableCell;
    }

    /// <summary>
    /// Gets the column number.
    /// </summary>
    public int Column { get { return col; } }

    /// <summary>
    /// Gets the table cell.
    /// </summary>
    public CrossTableCell CrossTableCell { get { return crossTableCell; } }

    /// <summary>
    /// Gets the row number.
    /// </summary>
    public int Row { get { return row; } }
}

/// <summary>
/// The CrossTableCell class defines a table cell in a crossTable of a table. 
/// </summary>
internal abstract class CrossTableCell
{
    /// <summary>
    /// Shared with TableCell so a cross table and a plain table paint the same default background.
    /// </summary>
    internal static readonly ColorInfo DefaultBackgroundColor = TableCell.DefaultBackgroundColor;
    /// <summary>
    /// Is -1 for every cell type except value cells, which get the row index passed to
    /// CreateValueCell.
    /// </summary>
    private readonly int dataRowIndex;
    private readonly bool isOddRow;
    private SortMode horizontalSort;
    private SortMode sort;

    /// <summary>
    /// Private, so the nested subclasses below are the only kinds of cell; new cells come from the
    /// Create* factory methods.
    /// </summary>
    private CrossTableCell(int dataRowIndex, bool isOddRow)
    {
        this.dataRowIndex = dataRowIndex;
        this.isOddRow = isOddRow;
    }

    /// <summary>
    /// The sort mode of the cell.
    /// </summary>
    internal enum SortMode : byte
    {
        /// <summary>
        /// The cell is not sorted.
        /// </summary>
        None = 0,
        /// <summary>
        /// The cell is sorted ascending.
        /// </summary>
        Ascending,
        /// <summary>
        /// The cell is sorted descending.
        /// </summary>
        Descending
    }

    /// <summary>
    /// The type of the cell.
    /// </summary>
    internal enum Type : byte
    {
        /// <summary>
        /// Indicates that no type is set.
        /// </summary>
        None = 0,
        /// <summary>
        /// This is a cell with values for the intersection of a detail rows and detail columns.
        /// </summary>
        ValueCell,
        /// <summary>
        /// A cell containing the value of the row detail.
        /// </summary>
        RowHeader,
        /// <summary>
        /// A cell containing the value of the column detail.
        /// </summary>
        ColumnHeader,
        /// <summary>
        /// This is a cell giving information about the configuration of a CrossTable.
        /// </summary>
        TopLeftCorner,
        /// <summary>
        /// A cell containing the totals title of the column header.
        /// </summary>
        TotalsColumnHeader,
        /// <summary>
        /// A cell containing the totals title of the row header.
        /// </summary>
        TotalsRowHeader,
        /// <summary>
        /// A cell containing the value aggregated from the current data.
        /// </summary>
        TotalsValue,
        /// <summary>
        /// Internal use.
        /// </summary>
        HiddenRowValue,
        /// <summary>
        /// Internal use.
        /// </summary>
        HiddenColumnValue,
        /// <summary>
        /// Internal use.
        /// </summary>
        HiddenHeader
    }

    /// <summary>
    /// Indicates that this row is an odd row. The odd rows are used for zebra striped tables
    /// </summary>
    public bool IsOddRow { get { return isOddRow; } }

    /// <summary>
    /// Gets the background color for this cell.
    /// </summary>
    /// <returns>The background color.</returns>
    public virtual ColorInfo BackgroundColor
    {
        // Only value cells override this; every other cell paints with the shared default.
        get { return DefaultBackgroundColor; }
    }

    /// <summary>
    /// Gets the text color for this cell, if specified.
    /// </summary>
    /// <returns>The text color or null.</returns>
    public virtual ColorInfo? TextColor
    {
        // Null means no text colour of its own; only value cells can return one.
        get { return null; }
    }


    /// <summary>
    /// Gets or sets the horizontal sort state.
    /// </summary>
    public SortMode HorizontalSort
    {
        // Stored apart from Sort, so a cell can hold a horizontal and a forward sort state at
        // once.
        set { horizontalSort = value; }
        get { return horizontalSort; }
    }

    /// <summary>
    /// This method checks if the cell is interactive.
    /// </summary>
    /// <returns>True if the cell is interactive, false otherwise.</returns>
    public virtual bool Interactive
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates if the cell is marked.
    /// </summary>
    /// <returns>True if the cell is marked, false otherwise.</returns>
    public virtual bool IsMarked
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates if this cell is marked numeric.
    /// </summary>
    public virtual bool IsNumeric
    {
        get { return false; }
    }

    /// <summary>
    /// Indicates if this cell is a subtotal value cell.
    /// </summary>
    public virtual bool IsSubTotalValue
    {
        get { return false; }
    }

    /// <summary>
    /// Gets or sets the forward sort state.
    /// </summary>
    public SortMode Sort
    {
        set { sort = value; }
        get { return sort; }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal int DataRowIndex
    {
        get { return dataRowIndex; }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal virtual DataValue DataValue
    {
        // The setter ignores the value on the base class; only row and column header cells store
        // what is assigned.
        set { }
        get { return null; }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal virtual DataType DataType { get { return DataValue?.DataType; } }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal bool IsRowHeader
    {
        get
        {
            // Matches only plain row headers; a totals row header reports TotalsRowHeader and
            // gives false here.
            if (CellType == Type.RowHeader)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal bool IsHeader
    {
        get { return IsHeaderType(CellType); }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal static bool IsHeaderType(Type cellType)
    {
        // The top-left corner counts as a header, but totals headers and hidden headers do not.
        switch (cellType)
        {
            case Type.RowHeader:
            case Type.ColumnHeader:
            case Type.TopLeftCorner:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal bool IsColumnHeader
    {
        get
        {
            if (CellType == Type.ColumnHeader)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal bool IsValueCell { get { return CellType == Type.ValueCell; } }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal bool IsValueCellHeader
    {
        // Accepts the same three types as IsHeaderType.
        get { return CellType is Type.RowHeader or Type.ColumnHeader or Type.TopLeftCorner; }
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal virtual bool Void { get { return false; } }

    /// <summary>
    /// Internal use only.
    /// </summary>
    [Flags]
    private enum CellMode : byte
    {
        /// <summary>
        /// Bit flags, so one byte holds any mix of marked, interactive and numeric; for example a
        /// numeric marked cell stores 1 | 4 = 5.
        /// </summary>
        NothingSpecial = 0,
        IsMarked = 1,
        IsInteractive = 2,
        IsNumeric = 4
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public abstract IDataFormatter Formatter { get; set; }

    //Returns the value of the cell

    /// <summary>
    /// Internal use only.
    /// </summary>
    public abstract string Value { get; }

    //Different kind of cell

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal abstract Type CellType { get; }

    /// <summary>
    /// Internal use only.
    /// </summary>
    internal abstract int HierarchyNodeIndex { get; }

    //Different sub-classes of the specific cell types

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateTotalsRowHeaderCell(string value, int hierarchyNodeIndex, bool isOddRow)
    {
        return new CrossTableTotalsRowHeaderCell(value, hierarchyNodeIndex, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateTotalsColumnHeaderCell(string value, int hierarchyNodeIndex)
    {
        return new CrossTableTotalsColumnHeaderCell(value, hierarchyNodeIndex);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateTotalsValueCell(bool isNumeric, DataValue dataValue, DataType dataType,
        IDataFormatter formatter, bool isSubtotal, bool isOddRow)
    {
        // The last false is isEmpty, so cells from here always report Void as false, even if the
        // value is null.
        return new CrossTableTotalsValueCell(isNumeric, dataValue, dataType, formatter, isSubtotal, false, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateEmptyTotalsValueCell(bool isSubtotal, bool isOddRow)
    {
        // Passes a null value, no data type and no formatter, so Value is always an empty string
        // and Void is true.
        return new CrossTableTotalsValueCell(false, DataValue.CreateNullValue(), null, null, isSubtotal,
            true, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateEmptyValueCell(bool isOddRow)
    {
        return new CrossTableEmptyValueCell(isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateRowHeaderCell(string value, int hierarchyNodeIndex, bool isOddRow)
    {
        return new CrossTableRowHeaderCell(value, hierarchyNodeIndex, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateColumnHeaderCell(string value, int hierarchyNodeIndex)
    {
        // Column header cells never mark odd rows, so zebra striping does not reach the column
        // header band.
        return new CrossTableColumnHeaderCell(value, hierarchyNodeIndex, false);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateHiddenColumnValueCell(string value)
    {
        return new CrossTableHiddenColumnValueCell(value);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateHiddenHeaderCell(string value, bool isOddRow)
    {
        return new CrossTableHiddenHeaderCell(value, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateHiddenRowValueCell(string value, bool isOddRow)
    {
        return new CrossTableHiddenRowValueCell(value, isOddRow);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateNoneCell()
    {
        return new CrossTableNoneCell();
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateTopLeftCornerCell(string value)
    {
        return new CrossTableTopLeftCornerCell(value);
    }

    /// <summary>
    /// Internal use only.
    /// </summary>
    public static CrossTableCell CreateValueCell(int rowIndex, bool isNumeric, ColorInfo backgroundColor,
        DataValue dataValue, DataType dataType, bool isMarked, bool interactive,
        IDataFormatter formatter, bool isOddRow, ColorInfo? textColor)
    {
        return new CrossTableValueCell(rowIndex, isNumeric, backgroundColor,
            dataValue, dataType,
            isMarked, interactive, formatter, isOddRow, textColor);
    }

    /// <summary>
    /// Stands in for an intersection with no data: it reports ValueCell as its type but has no row
    /// index, value or formatter, and Void is true.
    /// </summary>
    private class CrossTableEmptyValueCell : CrossTableCell
    {
        [SuppressMessage("ReSharper", "RedundantBaseConstructorCall")]
        public CrossTableEmptyValueCell(bool isOddRow) : base(-1, isOddRow)
        {
        }

        public override IDataFormatter Formatter
        {
            // Assignments are dropped on purpose; this cell has nothing to format.
            set { }
            get { return null; }
        }

        public override string Value
        {
            // Returns null, not an empty string as the totals and value cells do, so callers must
            // handle null text.
            get { return null; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.ValueCell; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }

        internal override bool Void
        {
            get { return true; }
        }
    }

    private class CrossTableValueCell : CrossTableCell
    {
        private readonly ColorInfo backGroundColor;
        private readonly CellMode cellMode;
        private readonly DataValue dataValue;
        private readonly DataType dataType;
        private IDataFormatter formatter;
        private readonly ColorInfo? textColor;

        public CrossTableValueCell(int rowIndex, bool isNumeric, ColorInfo backgroundColor, DataValue dataValue,
            DataType dataType, bool isMarked, bool interactive, IDataFormatter formatter, bool isOddRow,
            ColorInfo? textColor) : base(rowIndex, isOddRow)
        {
            //Create mode from input
            this.formatter = formatter;
            // Cloned so later changes to the caller's DataValue do not change what this cell
            // shows. A null dataValue throws here.
            this.dataValue = dataValue.Clone();
            this.dataType = dataType;
            backGroundColor = backgroundColor;
            this.textColor = textColor;
            // The three booleans are folded into one CellMode byte instead of three fields.
            if (isNumeric)
                cellMode |= CellMode.IsNumeric;
            if (isMarked)
                cellMode |= CellMode.IsMarked;
            if (interactive)
                cellMode |= CellMode.IsInteractive;
        }

        public override ColorInfo BackgroundColor
        {
            get { return backGroundColor; }
        }

        public override IDataFormatter Formatter
        {
            set { formatter = value; }
            get { return formatter; }
        }

        public override ColorInfo? TextColor
        {
            get { return textColor; }
        }

        public override bool Interactive
        {
            get { return (cellMode & CellMode.IsInteractive) != 0; }
        }

        public override bool IsMarked
        {
            get { return (cellMode & CellMode.IsMarked) != 0; }
        }

        public override bool IsNumeric
        {
            get { return (cellMode & CellMode.IsNumeric) != 0; }
        }

        public override string Value
        {
            get
            {
                // An invalid value or a missing formatter gives an empty string rather than an
                // exception or null.
                if (!dataValue.HasValidValue || formatter == null)
                    return string.Empty;

                // Formatting runs on every read; the text is not cached.
                return formatter.Format(dataValue.ValidValue);
            }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.ValueCell; }
        }

        internal override DataValue DataValue
        {
            get { return dataValue; }
        }

        internal override DataType DataType { get { return dataType; } }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }
    }

    /// <summary>
    /// Holds a total or subtotal. Marking, interactivity and colours are not stored, so those
    /// members keep the base results.
    /// </summary>
    private class CrossTableTotalsValueCell : CrossTableCell
    {
        private readonly CellMode cellMode;
        private readonly DataValue dataValue;
        private readonly DataType dataType;
        private IDataFormatter formatter;
        private readonly bool isSubtotal;
        private readonly bool isEmpty;

        public CrossTableTotalsValueCell(bool isNumeric, DataValue dataValue, DataType dataType,
            IDataFormatter formatter, bool isSubtotal, bool isEmpty, bool isOddRow) : base(-1, isOddRow)
        {
            // Cloned for the same reason as in value cells; the empty factory passes a fresh null
            // value, so this holds there too.
            this.dataValue = dataValue.Clone();
            this.dataType = dataType;
            this.formatter = formatter;
            this.isSubtotal = isSubtotal;
            // Only the empty-cell factory sets this; it is what Void reports.
            this.isEmpty = isEmpty;
            if (isNumeric)
                cellMode |= CellMode.IsNumeric;
        }

        public override IDataFormatter Formatter
        {
            set { formatter = value; }
            get { return formatter; }
        }

        public override bool IsNumeric
        {
            get { return (cellMode & CellMode.IsNumeric) != 0; }
        }

        public override string Value
        {
            get
            {
                // Same rule as value cells: an invalid value or no formatter gives an empty
                // string.
                if (!dataValue.HasValidValue || formatter == null)
                    return string.Empty;

                return formatter.Format(dataValue.ValidValue);
            }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.TotalsValue; }
        }

        public override bool IsSubTotalValue
        {
            get { return isSubtotal; }
        }

        internal override DataValue DataValue
        {
            get { return dataValue; }
        }

        internal override DataType DataType { get { return dataType; } }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }

        internal override bool Void
        {
            get { return isEmpty; }
        }
    }

    /// <summary>
    /// Header text is fixed when the cell is built; the formatter is ignored, so the text is shown
    /// as given.
    /// </summary>
    private class CrossTableTotalsRowHeaderCell : CrossTableCell
    {
        private readonly int hierarchyNodeIndex;
        private readonly string value;

        /// <summary>
        /// Row index is -1 because a totals header is not tied to a data row.
        /// </summary>
        public CrossTableTotalsRowHeaderCell(string value, int hierarchyNodeIndex, bool isOddRow) : base(-1, isOddRow)
        {
            this.value = value;
            this.hierarchyNodeIndex = hierarchyNodeIndex;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.TotalsRowHeader; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return hierarchyNodeIndex; }
        }
    }

    private class CrossTableTotalsColumnHeaderCell : CrossTableCell
    {
        private readonly int nodeIndex;
        private readonly string value;

        /// <summary>
        /// Always built as an even row, so it never takes zebra striping.
        /// </summary>
        public CrossTableTotalsColumnHeaderCell(string value, int nodeIndex) : base(-1, false)
        {
            this.value = value;
            this.nodeIndex = nodeIndex;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.TotalsColumnHeader; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return nodeIndex; }
        }
    }

    /// <summary>
    /// Takes no hierarchy node and is always an even row; HierarchyNodeIndex is always -1.
    /// </summary>
    private class CrossTableTopLeftCornerCell : CrossTableCell
    {
        private readonly string value;

        public CrossTableTopLeftCornerCell(string value) : base(-1, false)
        {
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.TopLeftCorner; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }
    }

    private class CrossTableColumnHeaderCell : CrossTableCell
    {
        private readonly int hierarchyNodeIndex;
        private readonly string value;
        /// <summary>
        /// Not set by the constructor; stays null until the DataValue setter is used, so DataType
        /// is also null until then.
        /// </summary>
        private DataValue dataValue;

        public CrossTableColumnHeaderCell(string value, int hierarchyNodeIndex, bool isOddRow) : base(-1, isOddRow)
        {
            this.hierarchyNodeIndex = hierarchyNodeIndex;
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.ColumnHeader; }
        }

        internal override DataValue DataValue
        {
            // Unlike the fixed header text, this can be replaced after the cell is built.
            set { dataValue = value; }
            get { return dataValue; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return hierarchyNodeIndex; }
        }
    }

    private class CrossTableRowHeaderCell : CrossTableCell
    {
        private readonly int hierarchyNodeIndex;
        private readonly string value;
        /// <summary>
        /// Null until assigned through DataValue, as in column header cells.
        /// </summary>
        private DataValue dataValue;

        public CrossTableRowHeaderCell(string value, int hierarchyNodeIndex, bool isOddRow) : base(-1, isOddRow)
        {
            this.hierarchyNodeIndex = hierarchyNodeIndex;
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.RowHeader; }
        }

        internal override DataValue DataValue
        {
            set { dataValue = value; }
            get { return dataValue; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return hierarchyNodeIndex; }
        }
    }

    /// <summary>
    /// Text-only cell for a hidden header; no hierarchy node, no data value.
    /// </summary>
    private class CrossTableHiddenHeaderCell : CrossTableCell
    {
        private readonly string value;

        public CrossTableHiddenHeaderCell(string value, bool isOddRow) : base(-1, isOddRow)
        {
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.HiddenHeader; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }
    }

    /// <summary>
    /// Text-only cell; it keeps odd-row state so striping stays in step with the visible rows.
    /// </summary>
    private class CrossTableHiddenRowValueCell : CrossTableCell
    {
        private readonly string value;

        public CrossTableHiddenRowValueCell(string value, bool isOddRow) : base(-1, isOddRow)
        {
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.HiddenRowValue; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }
    }

    /// <summary>
    /// Always an even row, matching the other column-side cells.
    /// </summary>
    private class CrossTableHiddenColumnValueCell : CrossTableCell
    {
        private readonly string value;

        public CrossTableHiddenColumnValueCell(string value) : base(-1, false)
        {
            this.value = value;
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return value; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.HiddenColumnValue; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }
    }

    /// <summary>
    /// Marks a position with no content: Value is an empty string, CellType is None and Void is
    /// true.
    /// </summary>
    private class CrossTableNoneCell : CrossTableCell
    {
        public CrossTableNoneCell() : base(-1, false)
        {
        }

        public override IDataFormatter Formatter
        {
            set { }
            get { return null; }
        }

        public override string Value
        {
            get { return string.Empty; }
        }

        internal override CrossTableCell.Type CellType
        {
            get { return CrossTableCell.Type.None; }
        }

        internal override int HierarchyNodeIndex
        {
            get { return -1; }
        }

        internal override bool Void
        {
            get { return true; }
        }
    }
}
