/*
 * Exposes a cross table's measure axis expression as the Cell value property. Get reads the
 * expression, Set replaces it, and GetAxes hands the measure axis to the card header tray. The
 * change trigger never fires. The current expression is included among the search terms, so
 * searching for text in the expression matches this property.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.CellValue
{
	/// <summary>
	/// Model for the Visualization Property Panel "Cell value" property
	/// </summary>
	internal class CellValueConfiguration : ConfigurableProperty<CrossTablePlot, CellValueSettings>
	{
		private CellValueConfiguration( CrossTablePlot crossTablePlot) : base(crossTablePlot) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.CellValue;

		public static CellValueConfiguration Create(CrossTablePlot table)
		{
			return new CellValueConfiguration(table);
		}

		public override CellValueSettings Get(CrossTablePlot crossTablePlot)
		{
			return new CellValueSettings(crossTablePlot.MeasureAxis.Expression);
		}

		/// <summary>
		/// Returns a single tray entry: AxisTrayKey.CardHeader mapped to the live node's
		/// MeasureAxis, not a snapshot's.
		/// </summary>
		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			return new Dictionary<AxisTrayKey, Axis>
			{
				{ AxisTrayKey.CardHeader, Node.MeasureAxis }
			};
		}

		/// <summary>
		/// A null expression means no change; any other value replaces the measure axis expression.
		/// The second element of the result is false.
		/// </summary>
		public override (CellValueSettings, bool) Set(CellValueSettings settings)
		{
			if (settings.Expression != null)
			{
				Node.MeasureAxis.Expression = settings.Expression;
			}
			return (settings, false);
		}

		/// <summary>
		/// NeverTrigger means no model change prompts this property to be re-read.
		/// </summary>
		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.NeverTrigger;
		}

		public override IEnumerable<string> GetSearchStrings(CrossTablePlot modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_CellValue_Header;
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			// The live expression text from the snapshot is yielded as a search term alongside the
			// fixed resource strings.
			yield return modelSnapshot.MeasureAxis.Expression;
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
		}
	}
}
