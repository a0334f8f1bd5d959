/*
 * Restarts a module that watches the whole table collection whenever the base restart trigger
 * fires or a relation, table or row value changes. The composite trigger is rebuilt on each call
 * from the model's current context.
 */
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Base class for all insight modules that require monitoring the entire collection of tables.
    /// </summary>
    internal abstract class AllTablesInsightModule : InsightModule<DataTableCollection>
	{
		protected AllTablesInsightModule(DataTableCollection dataTables) : base(dataTables)
        {
        }

		protected AllTablesInsightModule(AllTablesInsightModule original) : base(original) { }

		internal override Trigger GetConditionalRestartTrigger()
		{
			// The relations are looked up through the DataManager ancestor of the model's context.
			// The subtree trigger reacts to a RowValues change on any DataColumn under the
			// collection.
			return Trigger.CreateCompositeTrigger(base.GetConditionalRestartTrigger(),
				Trigger.CreatePropertyTrigger( Model.Context.GetAncestor<DataManager>().Relations, DataRelationCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(Model, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), DataColumn.PropertyNames.RowValues)
				);
		}
	}
}
