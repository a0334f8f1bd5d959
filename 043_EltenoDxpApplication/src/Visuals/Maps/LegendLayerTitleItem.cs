/*
 * Shows the title of the nearest enclosing map layer as legend text, read from the layer on each
 * access instead of being stored. The item always opens a new legend section. Its has-content
 * trigger depends on the kind of layer: for a data layer it fires on title changes and on changes
 * to the chart's layer collection, for a WMS layer only on title changes, and otherwise never.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps {
	/// <summary>
	/// An item in the Legend that display the title of the layer.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class LegendLayerTitleItem : LegendTextItem {

		/// <summary>
		/// The default constructor
		/// </summary>
		internal LegendLayerTitleItem(bool visible)
			: base(visible) {
		}

		private LegendLayerTitleItem(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <inheritdoc/>
		[ApiVersion("6.5.0")]
		public override string Text {
			get {
				// No title is cached here, so a renamed layer appears in the legend on the next
				// read.
				return Context.GetAncestor<MapChartLayer>().Title;
			}
		}

		/// <inheritdoc/>
		[ApiVersion("6.5.0")]
		public override string Title {
			get { return Properties.Resources.LegendLayerTitleItemTitle; }
		}

		internal override bool IsNewSection {
			get {
				return true;
			}
		}

		/// <summary>
		/// Data layers are checked before WMS layers. A data layer that has no MapChart ancestor
		/// still gets its title trigger, combined with NeverTrigger in place of the collection
		/// trigger.
		/// </summary>
		internal override Trigger GetHasContentTriggerCore() {
			MapChartDataLayer layer = Context.GetAncestor<MapChartDataLayer>();
			if (layer != null) {
				Trigger mapChartLayersTrigger = Trigger.NeverTrigger;
				MapChart chart = Context.GetAncestor<MapChart>();
				if (chart != null) {
					mapChartLayersTrigger = Trigger.CreatePropertyTrigger(chart.Layers, MapChartLayerCollection.PropertyNames.Items);
				}
				Trigger titleChangedTrigger = Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Title);
				return Trigger.CreateCompositeTrigger(mapChartLayersTrigger, titleChangedTrigger);
			}
			WmsLayer wmsLayer = Context.GetAncestor<WmsLayer>();
			if (wmsLayer != null) {
				return Trigger.CreatePropertyTrigger(wmsLayer, MapChartLayer.PropertyNames.Title);
			}
			return Trigger.NeverTrigger;
		}
	}
}
