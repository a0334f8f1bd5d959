/*
 * Base for properties that read and write one grouping axis of a visualization. Get turns the
 * chosen axis's expression into a settings object through GetSettings, and GetAxes exposes that
 * same axis under the card-header tray key. Subclasses pick the axis and the settings type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Aggregation
{
	internal abstract class AggregationConfiguration<TSettings, TVisualization>
		: ConfigurableProperty<TVisualization, TSettings>
		where TVisualization : Visualization
		where TSettings : class, IJsonable
	{
		protected AggregationConfiguration(TVisualization visualization)
			: base(visualization) { }

		public override TSettings Get(TVisualization snapshotNode)
		{
			var axis = GetGroupByAxis(snapshotNode);
			return GetSettings(axis.Expression);
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			return new Dictionary<AxisTrayKey, Axis> { { AxisTrayKey.CardHeader, GetGroupByAxis(Node) } };
		}

		public override Framework.DocumentModel.Trigger GetOnChangeTrigger()
		{
			// Never fires, so this property raises no change notification of its own.
			return Framework.DocumentModel.Trigger.NeverTrigger;
		}

		internal abstract Axis GetGroupByAxis(TVisualization visualization);
		internal abstract TSettings GetSettings(string expression);
	}
}
