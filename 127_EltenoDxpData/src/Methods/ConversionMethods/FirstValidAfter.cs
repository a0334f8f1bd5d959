/*
 * Fills gaps in a column by giving each invalid row the next valid value that follows it.
 * CalculateColumnCore reads the first argument row by row through a temporary cursor and appends
 * to the column builder in row order. Invalid rows are only counted until a valid row arrives, and
 * any still pending at the end are written as invalid.
 */
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Methods.ConversionMethods {
    /// <summary>
    /// Data method for fixing missing values
    /// </summary>
    /// <typeparam name="T">The value type of the columns for which the method should apply.</typeparam>
    internal sealed class FirstValidAfter<T> : ColumnMethod<T> {
        /// <param name="resultType">The result type of the method.</param>
        public FirstValidAfter(Elteno.Dxp.Data.DataType resultType) : base("FirstValidAfter", "Elteno", resultType, false, new ImmutableList<CalculationType>(CalculationType.CreateColumnTypeInternal(resultType))) {
        }
        public override string Description {
            get {
                return Resources.FirstValidAfter_Description;
            }
        }
        public override string Section {
            get {
                return Sections.ConversionFunctions;
            }
        }
        public override string DisplayName {
            get { return Resources.FirstValidAfter_DisplayName; }
        }
        internal override string QueryOperatorName {
            get { return Name; }
        }
        protected override void CalculateColumnCore(ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments) {
            CxxDataColumn col = DataColumn.GetImplementationColumn(arguments[0]);
            DataRowCursorBuilderContext context = col.CursorContext;
            IDataPropertyRegistry reg = context.TypeCheckContext.PropertyRegistry;
            GlobalMethodRegistry registry = context.TypeCheckContext.GlobalMethodRegistry;
            // The cursor context is made from the column's own property and method registries with
            // an invented table name, so the cursor reads just this column.
            DataRowCursorBuilder temporaryBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(reg, registry, col));
            // The expression cursor is created from the builder before Build, and each MoveNext of
            // the built row cursor then sets it to the current row.
            ExpressionCursor<T> argCursor = temporaryBuilder.Create<T>(col);
            // Counts the invalid rows seen since the last valid one; they are held back because
            // their fill value is not known yet.
            int invalidItems = 0;
            using (DataRowCursor2 cursor = temporaryBuilder.Build()) {
                while (cursor.MoveNext()) {
                    if (argCursor.IsCurrentValueValid) {
                        T currentValue = argCursor.CurrentValue;
                        // Writes the held rows before the current one, which keeps output in row
                        // order. For input [invalid, invalid, 5, invalid, 7] the output is 5, 5,
                        // 5, 7, 7.
                        for (; invalidItems > 0; invalidItems--) {
                            columnBuilder.AddItem(currentValue);
                        }
                        columnBuilder.AddItem(currentValue);
                    } else {
                        invalidItems++;
                    }
                }
            }
            // All trailing items are invalid
            for (; invalidItems > 0; invalidItems--) {
                // For input [4, invalid, invalid] the loop ends with invalidItems at 2, so the
                // output is 4 followed by two invalid rows.
                columnBuilder.AddInvalidItem();
            }
        }
    }
}
