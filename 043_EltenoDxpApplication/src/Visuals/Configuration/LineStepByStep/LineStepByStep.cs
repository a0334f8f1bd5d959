/*
 * Each class here exposes one chart's stepped-line flag as a LineStepByStepSettings value,
 * translating between a bool on the chart and the LineByOption enum. The abstract generic base at
 * the end of the file supplies the invariant name, the search strings and Set, which hands the
 * settings to the subclass's SetLineOption. The combination chart and line chart subclasses differ
 * only in where the flag lives. Get reads from the snapshot passed in, while GetOnChangeTrigger
 * and SetLineOption work on Node.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.LineStepByStep
{
	internal class CombinationChartLineStepByStepConfiguration : LineStepByStepConfiguration<CombinationChart>
	{
		private CombinationChartLineStepByStepConfiguration(CombinationChart visualization)
			: base(visualization)
		{
		}

		private CombinationChart CombinationChart => Node;

		public static CombinationChartLineStepByStepConfiguration Create(CombinationChart visualization)
			=> new CombinationChartLineStepByStepConfiguration(visualization);

		/// <summary>
		/// A true flag maps to StepLines and false to StraightLines; SetLineOption applies the
		/// reverse mapping.
		/// </summary>
		public override LineStepByStepSettings Get(CombinationChart visualizationSnapshot)
			=> new LineStepByStepSettings(visualizationSnapshot.Lines.SteppedLines
				? LineByOption.StepLines
				: LineByOption.StraightLines);

		/// <summary>
		/// The flag lives on the Lines child object, so the trigger watches that object rather than
		/// the chart itself.
		/// </summary>
		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				CombinationChart.Lines,
				CombinationChartLineProperties.PropertyNames.SteppedLines);

		public override void SetLineOption(LineStepByStepSettings setting)
		{
			// Any option other than StepLines, StraightLines included, stores false.
			CombinationChart.Lines
				.SteppedLines = setting.LineByOption == LineByOption.StepLines;
		}
	}

	internal class LineChartLineStepByStepConfiguration : LineStepByStepConfiguration<LineChart>
	{
		private LineChartLineStepByStepConfiguration(LineChart visualization)
			: base(visualization)
		{
		}

		private LineChart LineChart => Node;

		public static LineChartLineStepByStepConfiguration Create(LineChart visualization)
			=> new LineChartLineStepByStepConfiguration(visualization);

		public override LineStepByStepSettings Get(LineChart visualizationSnapshot)
			=> new LineStepByStepSettings(visualizationSnapshot.SteppedLines
				? LineByOption.StepLines
				: LineByOption.StraightLines);

		/// <summary>
		/// Unlike the combination chart, the flag sits directly on the line chart, so Node itself
		/// is watched.
		/// </summary>
		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreatePropertyTrigger(
				Node,
				LineChart.PropertyNames.SteppedLines);

		public override void SetLineOption(LineStepByStepSettings setting)
		{
			LineChart.SteppedLines
				= setting.LineByOption == LineByOption.StepLines;
		}
	}

	internal abstract class LineStepByStepConfiguration<TVisualization> : ConfigurableProperty<TVisualization, LineStepByStepSettings> where TVisualization : Visualization
	{
		public abstract override LineStepByStepSettings Get(TVisualization visualizationSnapshot);
		public abstract override Trigger GetOnChangeTrigger();
		public abstract void SetLineOption(LineStepByStepSettings setting);

		protected LineStepByStepConfiguration(TVisualization visualization)
			: base(visualization)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.LineStepByStep;

		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Properties.Resources.VisualizationPropertiesPanel_Line_Step_By_Step_Step_Lines;
			yield return Properties.Resources.VisualizationPropertiesPanel_Line_Step_By_Step_Straight_Lines;
			yield return Properties.Resources.VisualizationPropertiesPanel_Line_Step_By_Step_Line_Style;
		}

		/// <summary>
		/// Writes through the subclass's SetLineOption and hands back the same settings, always
		/// paired with false.
		/// </summary>
		public override (LineStepByStepSettings, bool) Set(LineStepByStepSettings settings)
		{
			SetLineOption(settings);
			return (settings, false);
		}
	}
}
