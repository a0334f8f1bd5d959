/*
 * Builds the trigger that fires when anything feeding the box data configuration changes: the
 * confidence-interval setting, the color axis, the reference point list, any reference point's
 * visibility, or the table's measure list.
 */
using System.Diagnostics.Contracts;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
	public sealed partial class BoxPlot
	{
		#region Triggers

		private static Trigger BoxDataConfigurationTrigger( DocumentNode thisNode )
		{
			BoxPlot thisView = (BoxPlot) thisNode;
			return
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger( thisView, BoxPlot.PropertyNames.Show95PercentConfidenceInterval ),
					Trigger.CreatePropertyTrigger( thisView, PrivatePropertyNames.Color ),
					Trigger.CreatePropertyTrigger( thisView.referencePoints, DocumentNodeListBase<BoxPlotReferencePoint>.PropertyNames.Items ),
					Trigger.CreateSubTreeTrigger( thisView.referencePoints, typeof( BoxPlotReferencePoint ),  BoxPlotReferencePoint.PropertyNames.Visible ),
					Trigger.CreatePropertyTrigger( thisView.Table.Measures, DocumentNodeListBase<string>.PropertyNames.Items ));
		}

		#endregion

	}
}
