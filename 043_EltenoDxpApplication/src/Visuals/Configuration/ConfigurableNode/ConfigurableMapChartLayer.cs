/*
 * Configuration node for a single map chart layer, nested under its chart's node. It supplies
 * rename, delete and duplicate menu actions and hides some layer and chart properties. Create
 * chooses a subclass for data layers, which also exposes the layer's visualization through
 * IConfigurableVisualization.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
	using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

	internal class ConfigurableMapChartLayer : ConfigurableNestedNode<MapChartLayer, MapChart>
	{
		/// <summary>
		/// Protected so that nodes are built through Create, which picks the right class for the
		/// layer.
		/// </summary>
		protected ConfigurableMapChartLayer(MapChartLayer layer, MapChart parent) : base(layer, parent)
		{
		}

		/// <summary>
		/// The layer title serves as both the node's display texts. The node is placed under the
		/// parent chart's id.
		/// </summary>
		public override ConfigurableNodeMetadata Metadata =>
			new ConfigurableNodeMetadata(Nested.DocumentNodeId, Nested.Title, Nested.Title, Nested.GetIconIdentifier(), Parent.DocumentNodeId, true);

		/// <summary>
		/// Properties that do not apply per layer are left out of the layer's node.
		/// </summary>
		protected override PropertyInvariantName[] ExcludedProperties => new[] { PropertyInvariantName.Description, PropertyInvariantName.TrellisBy, PropertyInvariantName.Legend, PropertyInvariantName.ActionControl };

		/// <summary>
		/// The chart's Data property is left out of the parent properties shown with this layer.
		/// </summary>
		protected override PropertyInvariantName[] ExcludedParentProperties => new[] { PropertyInvariantName.Data };

		/// <summary>
		/// Data layers get the subclass so callers can treat them as a configurable visualization.
		/// Every other layer gets the plain node.
		/// </summary>
		public static ConfigurableMapChartLayer Create(MapChartLayer layer, MapChart parent)
		{
			if (layer is MapChartDataLayer dataLayer)
			{
				return new ConfigurableMapChartDataLayer(dataLayer, parent);
			}
			else
			{
				return new ConfigurableMapChartLayer(layer, parent);
			}
		}

		/// <summary>
		/// Only a Title change refreshes this node's metadata, which matches the title used in
		/// Metadata.
		/// </summary>
		public override Trigger GetMetadataTrigger() => Trigger.CreatePropertyTrigger(Nested, MapChartLayer.PropertyNames.Title);

		public override Trigger GetPropertiesTrigger() => Nested.GetPropertiesTrigger();

		protected override IEnumerable<ConfigurableNodeAction> GetContextMenuItemsCore()
		{
			return new ConfigurableNodeAction[] {
				ConfigurableNodeAction.Rename(newName => Nested.Title = newName, Resources.ConfigurableMapChartLayer_GetContextMenuItemsCore___Rename_layer),
				ConfigurableNodeAction.Delete(() => Parent.Layers.Remove(Nested), Resources.ConfigurableMapChartLayer_GetContextMenuItemsCore___Delete_layer),
				ConfigurableNodeAction.Duplicate(context =>
				{
					// The duplicate is made active, under the same parent chart.
					var newLayer = Nested.AddDuplicate();
					context.SetActiveConfigurableNode(newLayer.DocumentNodeId, Parent.DocumentNodeId);
				}, Resources.ConfigurableMapChartLayer_GetContextMenuItemsCore___Duplicate_layer)
			};
		}

		protected override IEnumerable<IConfigurableProperty> GetNodeProperties() => Nested.GetConfigurableProperties();

		protected override IEnumerable<IConfigurableProperty> GetParentNodeProperties() => Parent.GetConfigurableProperties();

		/// <summary>
		/// Node for a data layer that also exposes that layer's visualization.
		/// </summary>
		private class ConfigurableMapChartDataLayer : ConfigurableMapChartLayer, IConfigurableVisualization
		{
			private readonly MapChartDataLayer dataLayer;

			public ConfigurableMapChartDataLayer(MapChartDataLayer dataLayer, MapChart parent) : base(dataLayer, parent)
			{
				this.dataLayer = dataLayer;
			}

			public Visualization Visualization => this.dataLayer.Visualization;
		}
	}
}
