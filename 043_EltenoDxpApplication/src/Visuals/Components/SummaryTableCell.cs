using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Cell in a summary table. Value cells are computed on demand, while header and empty cells
    /// are fixed.
    /// </summary>
    internal abstract class SummaryTableCell
    {
        internal enum Type
        {
            None,
            ValueCell,
            HeaderCol,
            HeaderRow
        }

        public abstract Type CellType { get; }

        /// <summary>
        /// The nullable rectangle gives the area a header spans. Value and empty cells report an
        /// empty rectangle.
        /// </summary>
        public abstract Rectangle? CoveredRange { get; set; }

        public abstract DataType DataType { get; }

        public abstract string FormattedValue { get; }

        public virtual IDataFormatter Formatter
        {
            get
            {
                return null;
            }
        }

        public abstract int Index { get; }

        public abstract bool IsEvaluated { get; }

        public abstract bool IsHeader { get; }

        public abstract bool IsNumeric { get; }

        /// <summary>
        /// The setter is internal to this assembly, so only the table builder assigns tooltips.
        /// </summary>
        public abstract string Tooltip { get; [DoNotUseOutsideAssembly] internal set; }

        public abstract bool UndefinedValue { get; }

        public abstract object Value { get; }

        /// <summary>
        /// Sets the value recently calculated by the worker thread. All the tooltip and coordinates
        /// of the cell must be set before the value, which signals to the UI thread that it
        /// is ok to start reading those values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dataType">The data type. This is passed along and used by the UI thread
        /// when reading the value.</param>
        public abstract void SetEvaluatedValue(object value, DataType dataType, IDataFormatter formatter);

        protected SummaryTableCell() { }
    }

    /// <summary>
    /// Row header cell that holds a fixed string and is always evaluated.
    /// </summary>
    internal class SummaryTableHeaderRowCell : SummaryTableCell
    {
        private readonly int index;
        private readonly string value;
        private Rectangle? coveredRange;
        private string tooltip;

        internal SummaryTableHeaderRowCell(string value, int index)
        {
            this.index = index;
            this.value = value;
        }

        public override Type CellType
        {
            get { return Type.HeaderRow; }
        }

        public override Rectangle? CoveredRange
        {
            get { return this.coveredRange; }
            set { this.coveredRange = value; }
        }

        public override DataType DataType
        {
            get { return DataType.String; }
        }

        public override string FormattedValue
        {
            get { return this.value; }
        }

        public override int Index
        {
            get { return this.index; }
        }

        public override bool IsEvaluated
        {
            get { return true; }
        }

        public override bool IsHeader
        {
            get { return true; }
        }

        public override bool IsNumeric
        {
            get { return false; }
        }

        public override string Tooltip
        {
            get { return this.tooltip; }
            [DoNotUseOutsideAssembly]
            internal set { this.tooltip = value; }
        }

        public override bool UndefinedValue
        {
            get { return false; }
        }

        public override object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Sets the value recently calculated by the worker thread. All the tooltip and coordinates
        /// of the cell must be set before the value, which signals to the UI thread that it
        /// is ok to start reading those values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dataType">The type of the data.</param>
        public override void SetEvaluatedValue(object value, DataType dataType, IDataFormatter formatter)
        {
            // Header values are fixed at construction, so evaluated values cannot be set.
            throw ExceptionHelper.InvalidOperation("Not supported for header cells.");
        }
    }

    /// <summary>
    /// Column header cell that holds a fixed string and is always evaluated.
    /// </summary>
    internal class SummaryTableHeaderColumnCell : SummaryTableCell
    {
        private readonly int index;
        private readonly string value;
        private Rectangle? coveredRange;
        private string tooltip;

        internal SummaryTableHeaderColumnCell(string value, int index)
        {
            this.index = index;
            this.value = value;
        }

        public override Type CellType
        {
            get { return Type.HeaderCol; }
        }

        public override Rectangle? CoveredRange
        {
            get { return this.coveredRange; }
            set { this.coveredRange = value; }
        }

        public override DataType DataType
        {
            get { return DataType.String; }
        }

        public override string FormattedValue
        {
            get { return this.value; }
        }

        public override int Index
        {
            get { return this.index; }
        }

        public override bool IsEvaluated
        {
            get { return true; }
        }

        public override bool IsHeader
        {
            get { return true; }
        }

        public override bool IsNumeric
        {
            get { return false; }
        }

        public override string Tooltip
        {
            get { return this.tooltip; }
            [DoNotUseOutsideAssembly]
            internal set { this.tooltip = value; }
        }

        public override bool UndefinedValue
        {
            get { return false; }
        }

        public override object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Sets the value recently calculated by the worker thread. All the tooltip and coordinates
        /// of the cell must be set before the value, which signals to the UI thread that it
        /// is ok to start reading those values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dataType">The type of the data.</param>
        public override void SetEvaluatedValue(object value, DataType dataType, IDataFormatter formatter)
        {
            throw ExceptionHelper.InvalidOperation("Not supported for header cells.");
        }
    }

    /// <summary>
    /// Placeholder cell with no value. Its covered range cannot be set.
    /// </summary>
    internal class SummaryTableNoneCell : SummaryTableCell
    {
        private string tooltip;

        public override Type CellType
        {
            get { return Type.None; }
        }

        public override Rectangle? CoveredRange
        {
            get { return Rectangle.Empty; }
            // Always throws, because this cell has no range of its own.
            set { throw ExceptionHelper.InvalidOperation("Not supported"); }
        }

        public override DataType DataType
        {
            get { return DataType.String; }
        }

        public override string FormattedValue
        {
            get { return null; }
        }

        public override int Index
        {
            get { return 0; }
        }

        public override bool IsEvaluated
        {
            get { return true; }
        }

        public override bool IsHeader
        {
            get { return false; }
        }

        public override bool IsNumeric
        {
            get { return false; }
        }

        public override string Tooltip
        {
            get { return this.tooltip; }
            [DoNotUseOutsideAssembly]
            internal set { this.tooltip = value; }
        }

        public override bool UndefinedValue
        {
            get { return false; }
        }

        public override object Value
        {
            get { return null; }
        }

        /// <summary>
        /// Sets the value recently calculated by the worker thread. All the tooltip and coordinates
        /// of the cell must be set before the value, which signals to the UI thread that it
        /// is ok to start reading those values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dataType">The type of the data.</param>
        public override void SetEvaluatedValue(object value, DataType dataType, IDataFormatter formatter)
        {
            // Empty cells never take evaluated values.
            throw ExceptionHelper.InvalidOperation("Not supported for header cells.");
        }
    }

    /// <summary>
    /// Value cell whose value is computed on first read, or supplied by a worker thread through
    /// SetEvaluatedValue.
    /// </summary>
    internal class SummaryTableValueCell : SummaryTableCell
    {
        /// <summary>
        /// A private value that is used to keep track of that the value has not been calculated yet.
        /// Gets around the problem where calculatedValue is null until the cell has been evaluated.
        /// </summary>
        private static readonly object undefinedValue = new object();
        private readonly int columnIndex;
        /// <summary>
        /// Held through a document node handle, so reads go through Node, which may be null;
        /// evaluation is then skipped.
        /// </summary>
        private readonly DocumentNodeHandle<SummaryTable> data;
        private readonly int methodIndex;

        private DataType dataType;
        private object value;
        private IDataFormatter formatter;

        internal SummaryTableValueCell(SummaryTable summaryTable, int methodIndex, int columnIndex)
        {
            this.data = new DocumentNodeHandle<SummaryTable>(summaryTable);
            // The sentinel marks the value as not computed yet, so a computed null still counts as
            // evaluated.
            this.value = undefinedValue;
            this.methodIndex = methodIndex;
            this.columnIndex = columnIndex;
        }

        public override Type CellType
        {
            get { return Type.ValueCell; }
        }

        public override Rectangle? CoveredRange
        {
            get { return Rectangle.Empty; }
            set { throw ExceptionHelper.InvalidOperation("Not supported"); }
        }

        public override DataType DataType
        {
            get
            {
                Evaluate(false);

                // A null value or a missing type reports Undefined instead of a stale type.
                if (value == null || dataType == null)
                {
                    return DataType.Undefined;
                }

                return dataType;
            }
        }

        public override string FormattedValue
        {
            get
            {
                object value = Value;
                // Without a formatter, even an evaluated value shows as empty text.
                if(value == null || formatter == null)
                {
                    return string.Empty;
                }
                return this.formatter.Format(value);
            }
        }

        public override IDataFormatter Formatter
        {
            get
            {
                return formatter;
            }
        }

        public override int Index
        {
            get { return this.columnIndex; }
        }

        public override bool IsEvaluated
        {
            // Reference comparison against the private sentinel object.
            get { return this.value != undefinedValue; }
        }

        public override bool IsHeader
        {
            get { return false; }
        }

        public override bool IsNumeric
        {
            get { return DataType.IsNumeric; }
        }

        /// <summary>
        /// Value cells never have a tooltip, and assignments are ignored.
        /// </summary>
        public override string Tooltip
        {
            get { return null; }
            [DoNotUseOutsideAssembly]
            internal set { }
        }

        public override bool UndefinedValue
        {
            // True when evaluation gave null, including after a failed calculation.
            get { return Invalid; }
        }

        public override object Value
        {
            get
            {
                Evaluate(false);
                return this.value;
            }
        }

        [DoNotUseOutsideAssembly]
        internal bool Invalid
        {
            get { return Value == null; }
        }

        /// <summary>
        /// Forces evaluation in sorting mode before reading the value for sort keys.
        /// </summary>
        public DataValueItem GetDataValueItemForSorting(int index)
        {
            Evaluate(true);
            return new DataValueItem(this.Value, this.DataType, index, false, 0);
        }

        /// <summary>
        /// Sets the evaluated value.
        /// </summary>
        /// <param name="newValue">The value.</param>
        /// <param name="newDataType">The type of the data.</param>
        public override void SetEvaluatedValue(object newValue, DataType newDataType, IDataFormatter formatter)
        {
            this.dataType = newDataType;
            this.formatter = formatter;
            // The barrier makes the type and formatter visible before the value. Another thread
            // sees the value change from the sentinel only after those are set.
            System.Threading.Thread.MemoryBarrier();
            this.value = newValue;
        }

        /// <summary>
        /// Asks the table to compute this cell. If the value is still unset afterwards, it is fixed
        /// to null so later reads do not compute it again.
        /// </summary>
        private void Evaluate(bool isSorting)
        {
            if (this.IsEvaluated == false && this.data != null && this.data.Node != null)
            {
                this.data.Node.CalculateValue(this.methodIndex, this.columnIndex, isSorting);

                // If the value is still not calculated, set the value to null. This value will not be
                // cached.
                if (!this.IsEvaluated)
                {
                    // Marks the cell as evaluated with a null value, keeping whatever data type
                    // was there before.
                    SetEvaluatedValue(null, this.dataType, null);
                }
            }
        }
    }
}
