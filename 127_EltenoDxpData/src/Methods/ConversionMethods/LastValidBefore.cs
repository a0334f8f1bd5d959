/*
 * Fills gaps in a column by repeating the most recent valid value before each invalid row.
 * CalculateColumnCore walks the first argument with a temporary cursor and writes one output item
 * per input row as it goes, so no rows are buffered. Invalid rows before the first valid value
 * stay invalid. FirstValidBefore reports "LastValidBefore" as its query operator name and defers
 * to this method.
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
    internal sealed class LastValidBefore<T> : ColumnMethod<T> {
        /// <param name="resultType">The result type of the method.</param>
        public LastValidBefore(Elteno.Dxp.Data.DataType resultType) : base("LastValidBefore", "Elteno", resultType, false, new ImmutableList<CalculationType>(CalculationType.CreateColumnTypeInternal(resultType))) {
        }
        public override string Description {
            get {
                return Resources.LastValidBefore_Description;
            }
        }
        public override string Section {
            get {
                return Sections.ConversionFunctions;
            }
        }
        public override string DisplayName {
            get { return Resources.LastValidBefore_DisplayName; }
        }
        internal override string QueryOperatorName {
            get { return Name; }
        }
        protected override void CalculateColumnCore(ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments) {
            CxxDataColumn col = DataColumn.GetImplementationColumn(arguments[0]);
            DataRowCursorBuilderContext context = col.CursorContext;
            IDataPropertyRegistry reg = context.TypeCheckContext.PropertyRegistry;
            GlobalMethodRegistry registry = context.TypeCheckContext.GlobalMethodRegistry;
            // As in FirstValidAfter, the context uses the column's own registries with an invented
            // table name. The expression cursor is created before Build so that the built cursor
            // advances it.
            DataRowCursorBuilder temporaryBuilder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(reg, registry, col));
            ExpressionCursor<T> argCursor = temporaryBuilder.Create<T>(col);
            T lastValidValue = default(T);
            // default(T) may itself be a real value such as zero, so this flag, not
            // lastValidValue, shows whether any valid row has been seen.
            bool foundValidValue = false;
            using (DataRowCursor2 cursor = temporaryBuilder.Build()) {
                while (cursor.MoveNext()) {
                    if (argCursor.IsCurrentValueValid) {
                        T currentValue = argCursor.CurrentValue;
                        lastValidValue = currentValue;
                        foundValidValue = true;
                        columnBuilder.AddItem(currentValue);
                    } else if (foundValidValue) {
                        // For input [invalid, 3, invalid, invalid, 8, invalid] the output is
                        // invalid, 3, 3, 3, 8, 8.
                        columnBuilder.AddItem(lastValidValue);
                    } else {
                        columnBuilder.AddInvalidItem();
                    }
                }
            }
        }
    }
}
