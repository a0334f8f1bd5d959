/*
 * Recommendation output that writes the added data into a column property of one data column. The
 * constructor snapshots the column's table name, column name, position and the table's column
 * count. GetActionConfiguration reports these with the property name and whether that property
 * already exists. Execute requires a null target, has the input set the property on the column,
 * and returns the column's table.
 */
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class SetDataColumnPropertyAction : PropertyAction
    {
        /// <summary>
        /// The column object is kept for Execute. The table name, column name, index and count
        /// below are copied at construction and do not change afterwards.
        /// </summary>
        private readonly DataColumn dataColumn;
        private readonly string tableName;
        private readonly string columnName;
        private readonly int indexOfColumn;
        private readonly int numberOfColumns;

        public SetDataColumnPropertyAction(DataManager dataManager, string propertyName, DataColumn dataColumn)
            : base(AddDataOutputType.DataColumnProperty, dataManager, DataPropertyClass.Column, propertyName, GetProgressName(propertyName, dataColumn))
        {
            this.dataColumn = dataColumn;
            DataTable parentTable = this.dataColumn.Context.GetAncestor<DataTable>();
            this.tableName = parentTable.Name;
            this.columnName = dataColumn.Name;
            // Position of the column among its table's columns at construction time.
            this.indexOfColumn = parentTable.Columns.IndexOf(dataColumn);
            this.numberOfColumns = parentTable.Columns.Count;
        }

        /// <summary>
        /// Localized progress text built from the property name and the column's current name.
        /// </summary>
        private static string GetProgressName(string propertyName, DataColumn dataColumn)
        {
            return Localization.Format(Properties.Resources.SummaryView_DataColumnPropertyProgressName,
                propertyName, dataColumn.Name);
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have a target");

            input.SetDataColumnProperty(this.DataManager, this.PropertyName, this.dataColumn, inputResult, dataFunctionContextProvider);
            // The table is looked up again from the column at execution time, not taken from the
            // stored name.
            return new AddDataOutputExecutionResult(dataColumn.Context.GetAncestor<DataTable>(), null, false);
        }

        /// <summary>
        /// Answers only for the Column class; any other class returns false with a null name.
        /// </summary>
        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
        {
            if (propertyClass == DataPropertyClass.Column)
            {
                propertyName = this.PropertyName;
                return true;
            }

            propertyName = null;
            return false;
        }

        public override bool OutputCanHaveTransformations
        {
            get { return false; }
        }

        /// <summary>
        /// For a column "Sales" at index 2 of 5, this reports index 2, name Sales and count 5.
        /// isExistingProperty is evaluated now, not at construction.
        /// </summary>
        public override JsonBundle GetActionConfiguration()
        {
            return new JsonBundle
            {
                {"selectedDataTable", this.tableName },
                {"selectedDataColumnIndex", this.indexOfColumn },
                {"selectedDataColumnName", this.columnName },
                {"numberOfDataColumns", this.numberOfColumns },
                {"propertyName", this.PropertyName },
                {"isExistingProperty", IsExistingProperty()}
            };
        }
    }
}
