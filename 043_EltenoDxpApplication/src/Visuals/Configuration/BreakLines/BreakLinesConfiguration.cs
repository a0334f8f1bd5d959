/*
 * Maps a chart's break-on-empty flag to a two-option BreakLineEmptyValSettings. The abstract base
 * supplies the invariant name, the search terms and a Set that delegates to SetBreakLineValue. The
 * combination chart and line chart subclasses implement Get, the trigger and the write against
 * their own storage. Both directions are a plain boolean translation: true reads as BreakOnEmpty
 * and false as Continuous, and only BreakOnEmpty writes true.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.BreakLines
{
	/// <summary>
	/// Model used to display and set breaklines property in the properties panel.
	/// </summary>
	internal abstract class BreakLinesConfiguration<TVisualization> : ConfigurableProperty<TVisualization, BreakLineEmptyValSettings> where TVisualization : Visualization
	{
		protected BreakLinesConfiguration(TVisualization visualization) : base(visualization) { }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.BreakLineEmptyVal;

		public abstract override BreakLineEmptyValSettings Get(TVisualization visualizationSnapshot);

		public abstract override Trigger GetOnChangeTrigger();

		public abstract void SetBreakLineValue(BreakLineEmptyValSettings setting);

		/// <summary>
		/// Search terms: the appearance tab, the empty-values option text and the break line label.
		/// </summary>
		public override IEnumerable<string> GetSearchStrings(TVisualization modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Break_Line_On_Empty_Values;
			yield return Resources.VisualizationPropertiesPanel_Break_Line_Label;
		}

		/// <summary>
		/// The subclass performs the write. The result is the incoming settings paired with false.
		/// </summary>
		public override (BreakLineEmptyValSettings, bool) Set(BreakLineEmptyValSettings settings)
		{
			SetBreakLineValue(settings);
			return (settings, false);
		}
	}

	/// <summary>
	/// Combination charts keep the flag on their Lines sub-object, so Get, the trigger and the
	/// write all go through Lines.
	/// </summary>
	internal class CombinationChartBreakLinesConfiguration : BreakLinesConfiguration<CombinationChart>
	{
		private CombinationChartBreakLinesConfiguration(CombinationChart visualization) : base(visualization) { }

		private CombinationChart CombinationChart => Node;

		public static CombinationChartBreakLinesConfiguration Create(CombinationChart visualization)
		{
			return new CombinationChartBreakLinesConfiguration(visualization);
		}

		public override BreakLineEmptyValSettings Get(CombinationChart visualizationSnapshot)
		{
			return new BreakLineEmptyValSettings(visualizationSnapshot.Lines.BreakOnEmpty ? BreakLineOption.BreakOnEmpty : BreakLineOption.Continuous);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(CombinationChart.Lines, CombinationChartLineProperties.PropertyNames.BreakOnEmpty);
		}

		/// <summary>
		/// Any option other than BreakOnEmpty, including Continuous, stores false.
		/// </summary>
		public override void SetBreakLineValue(BreakLineEmptyValSettings setting)
		{
			CombinationChart.Lines.BreakOnEmpty = setting.BreakLineOption == BreakLineOption.BreakOnEmpty;
		}
	}

	/// <summary>
	/// Line charts hold BreakOnEmpty directly on the chart, so the trigger watches the chart node
	/// itself.
	/// </summary>
	internal class LineChartBreakLinesConfiguration : BreakLinesConfiguration<LineChart>
	{
		private LineChartBreakLinesConfiguration(LineChart visualization) : base(visualization) { }

		private LineChart LineChart => Node;

		public static LineChartBreakLinesConfiguration Create(LineChart visualization)
		{
			return new LineChartBreakLinesConfiguration(visualization);
		}

		public override BreakLineEmptyValSettings Get(LineChart visualizationSnapshot)
		{
			return new BreakLineEmptyValSettings(visualizationSnapshot.BreakOnEmpty ? BreakLineOption.BreakOnEmpty : BreakLineOption.Continuous);
		}

		public override Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(LineChart, LineChart.PropertyNames.BreakOnEmpty);
		}

		public override void SetBreakLineValue(BreakLineEmptyValSettings setting)
		{
			// As in the combination chart version, only BreakOnEmpty stores true.
			LineChart.BreakOnEmpty = setting.BreakLineOption == BreakLineOption.BreakOnEmpty;
		}
	}
}
