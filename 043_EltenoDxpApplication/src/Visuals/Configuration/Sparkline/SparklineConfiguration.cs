/*
 * Maps a KPI visualization's sparkline options onto one SparklineSettings object. Get reads four
 * values from the visualization and its Y axis, and adds a flag that is true when either axis has
 * an empty plot expression. Set writes back each of the four editable values that is non-null,
 * independently of the others. GetOnChangeTrigger combines property triggers on the visualization
 * and both axes, covering every value Get reads.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Sparkline
{
	internal class SparklineConfiguration : ConfigurableProperty<KpiVisualization, SparklineSettings>
	{
		public SparklineConfiguration(KpiVisualization kpiVisualization) : base(kpiVisualization)
		{
		}

		public override PropertyInvariantName InvariantName
		{
			get { return PropertyInvariantName.Sparkline; }
		}
		public static SparklineConfiguration Create(KpiVisualization kpiVisualization)
		{
			return new SparklineConfiguration(kpiVisualization);
		}
		public override SparklineSettings Get(KpiVisualization visualizationSnapshot)
		{
			// The flag is true if either expression is empty. For example, an empty X expression
			// with a set Y expression still gives true.
			bool hasEmptyAxis = visualizationSnapshot.XAxis.PlotExpression.IsEmpty || visualizationSnapshot.YAxis.PlotExpression.IsEmpty;
			return new SparklineSettings(
				visualizationSnapshot.ShowSparkline,
				visualizationSnapshot.ShowSparklineScale,
				visualizationSnapshot.IncludeOrigin,
				visualizationSnapshot.YAxis.IndividualScaling ? ScaleOption.EachTile : ScaleOption.AllSparklines,
				hasEmptyAxis);
		}
		public override Trigger GetOnChangeTrigger()
		{
			// Six property triggers are combined: three on the visualization, one on each axis's
			// PlotExpression, and IndividualScaling on the Y axis.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(
					Node,
					KpiVisualization.PropertyNames.ShowSparkline),
				Trigger.CreatePropertyTrigger(
					Node.XAxis,
					Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(
					Node.YAxis,
					Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(
					Node,
					KpiVisualization.PropertyNames.ShowSparklineScale),
				Trigger.CreatePropertyTrigger(
					Node,
					KpiVisualization.PropertyNames.IncludeOrigin),
				Trigger.CreatePropertyTrigger(
					Node.YAxis,
					Miniatures.SparklineYAxisBase.PropertyNames.IndividualScaling));
		}
		public override IEnumerable<string> GetSearchStrings(KpiVisualization modelSnapshot)
		{
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_Header_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_Help_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_Show_Scale_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_Include_Origin_Label;
			// Both scale option labels are searchable, so either wording finds this property.
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_All_Sparklines_Label;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Sparkline_Each_Tile_Label;
		}
		public override (SparklineSettings, bool) Set(SparklineSettings settings)
		{
			// Each nullable field is applied on its own. For example, settings with only ShowScale
			// = true change ShowSparklineScale and leave the other three properties as they are.
			if (settings.IsVisible != null)
			{
				Node.ShowSparkline = settings.IsVisible.Value;
			}

			if (settings.ShowScale != null)
			{
				Node.ShowSparklineScale = settings.ShowScale.Value;
			}
			if (settings.IncludeOrgin != null)
			{
				Node.IncludeOrigin = settings.IncludeOrgin.Value;
			}
			// The empty-axis flag from Get is not written back. Only these four fields change the
			// model.
			if (settings.ScaleOption != null)
			{
				// EachTile sets IndividualScaling to true, and any other non-null option sets it
				// to false.
				Node.YAxis.IndividualScaling = settings.ScaleOption == ScaleOption.EachTile;
			}
			return (settings, false);
		}
	}
}
