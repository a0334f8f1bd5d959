/*
 * Recommendation output that writes the added data into a table property of one data table. The
 * table and its name are stored at construction. Execute requires a null target, has the input set
 * the property on the table, and returns that table. GetActionConfiguration reports the stored
 * table name, the property name and whether the property already exists.
 */
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class SetDataTablePropertyAction : PropertyAction
    {
        private readonly DataTable dataTable;
        /// <summary>
        /// Copied at construction, so the configuration keeps this value even if the table is
        /// renamed later.
        /// </summary>
        private readonly string dataTableName;

        public SetDataTablePropertyAction(DataManager dataManager, string propertyName, DataTable dataTable)
            : base(AddDataOutputType.DataTableProperty, dataManager, DataPropertyClass.Table, propertyName, GetProgressName(propertyName, dataTable))
        {
            this.dataTable = dataTable;
            this.dataTableName = dataTable.Name;
        }

        private static string GetProgressName(string propertyName, DataTable dataTable)
        {
            return Localization.Format(Properties.Resources.SummaryView_DataTablePropertyProgressName,
                propertyName, dataTable.Name);
        }

        /// <summary>
        /// Only the Table class yields the name; other classes get false and null.
        /// </summary>
        public override bool TryGetPropertyName(DataPropertyClass propertyClass, out string propertyName)
        {
            if (propertyClass == DataPropertyClass.Table)
            {
                propertyName = this.PropertyName;
                return true;
            }

            propertyName = null;
            return false;
        }

        public override AddDataOutputExecutionResult Execute(AddDataInput input, CxxViewResult inputResult, CxxViewResult actionResult, DataColumnProducer target, ExecuteSettings settings, DataFunctionContextProvider dataFunctionContextProvider)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(target == null, "Should not have a target");

            input.SetDataTableProperty(this.DataManager, this.PropertyName, this.dataTable, inputResult, dataFunctionContextProvider);
            // Returns the table as the output, with no column producer.
            return new AddDataOutputExecutionResult(this.dataTable, null, false);
        }

        public override bool OutputCanHaveTransformations
        {
            get { return false; }
        }

        public override JsonBundle GetActionConfiguration()
        {
            // isExistingProperty is checked against the manager's properties at call time.
            return new JsonBundle
            {
                {"selectedDataTable", this.dataTableName},
                {"propertyName", this.PropertyName},
                {"isExistingProperty", IsExistingProperty()}
            };
        }
    }
}
