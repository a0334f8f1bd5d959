/*
 * Provides a visualization's button that opens the insights-from-marking dialog on the client and
 * keeps the button's toggled state in step with the visualization's marking and data table. The
 * constructor subscribes to two triggers. When either trigger fires, a script is queued that
 * toggles the button using the current predicate result. The same toggle script is also added to
 * the initial content scripts. Clicking queues a script that opens the dialog with the
 * visualization's node id and the click coordinates, then logs the action.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using System;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class AnalyzeCurrentMarkingButtonWebControl : ButtonWebControl
	{
		private readonly Visualization visualization;
		private readonly ApplicationPredicates predicates;

		public AnalyzeCurrentMarkingButtonWebControl(Visualization visualization)
			: base("insights-for-marking-button")
		{
			this.visualization = visualization;

			this.Click += this.OnClick;

			this.Tooltip = Resources.AnalyzeCurrentMarking_Tooltip;
			this.SvgImage = "Images/Visualizations/lightbulb_14x14.svg";

			// The first trigger follows MarkingReference down to the Selection property of the
			// referenced DataMarkingSelection, and the second watches DataTableReference; either
			// one re-runs ToggleInsightButton.
			var markingTrigger = Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(visualization.Data, VisualizationData.PropertyNames.MarkingReference, DataSelection.PropertyNames.Selection);
			var dataTableRefTrigger = Trigger.CreatePropertyTrigger(visualization.Data, VisualizationData.PropertyNames.DataTableReference);
			this.EventManager.AddEventHandler(this.ToggleInsightButton, markingTrigger, dataTableRefTrigger);

			var application = visualization.Context.GetService<AnalysisApplication>();
			this.predicates = application.Predicates();
		}

		private void OnClick(object sender, EventArgs e)
		{
			// The click args are cast to EventArgs<Point>, so any other args type throws
			// InvalidCastException; the point's X and Y are passed to showDialog.
			var args = (EventArgs<Point>)e;
			this.EnqueueScript("ShowInsightsForMarked", builder =>
			{
				builder.AppendFormat("Elteno.Application.InsightFromMarking.showDialog('{0}', {1}, {2});", visualization.DocumentNodeId, args.Value.X, args.Value.Y);
			});

			AnalysisApplication.LogAction(AnalysisAction.CreateVisualizationRecommendations, true, this.visualization.GetType().Name, null, "recommendationButton");
		}

		private void ToggleInsightButton()
		{
			this.EnqueueScript("ToggleLightBulb", ToggleInsightButtonScript);
		}

		protected override void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
			base.GetContentInitializationScripts(scriptBuilder);

			// Emits the toggle state with the initial content so a freshly rendered button
			// reflects the predicate before any trigger fires.
			this.ToggleInsightButtonScript(scriptBuilder);
		}

		private void ToggleInsightButtonScript(StringBuilder scriptBuilder)
		{
			// The predicate's boolean is JSON-serialized, so an enabled state yields
			// "Elteno.Controls.PanelButton.toggleButton('#<id>', true);".
			scriptBuilder.AppendFormat("Elteno.Controls.PanelButton.toggleButton('#{0}', {1});", this.Id, JsonSerializer.Serialize(this.predicates.IsInsightsForMarkingEnabled(visualization)));
		}
	}
}
