/*
 * Base for insight modules bound to one data table. It restarts when the table's columns change
 * and accepts only inputs whose columns all belong to that table.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Insights
{
    internal abstract class SingleTableInsightModule : InsightModule<DataTable>
    {
        protected SingleTableInsightModule(DataTable dataTable) : base(dataTable) { }

        protected SingleTableInsightModule(SingleTableInsightModule original) : base(original) { }

        /// <summary>
        /// Fires when columns are added or removed, or when any column's core column changes in the
        /// table.
        /// </summary>
        internal override Trigger GetAbsoluteRestartTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Model.Columns, DataColumnCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(Model, typeof(DataColumnImpl), DataColumnImpl.PropertyNames.CoreColumn)
                );
        }

        protected override bool AcceptsInputCore(InsightInput input)
        {
            // An input with no columns is accepted. A column with no node, or one in another table
            // compared by Id, rejects the whole input.
            foreach (DocumentNodeHandle<DataColumn> column in input.Columns)
            {
                if (column.Node == null || column.Node.Context.GetAncestor<DataTable>()?.Id != Model.Id)
                {
                    return false;
                }
            }

            return true;
        }

    }
}
