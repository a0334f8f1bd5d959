/*
 * Adapts map chart objects to the adapter interfaces that the recommendation heuristics build
 * visuals through. MapChartAdapter exposes the chart's layers, default layer loading and
 * view-extent reset. Its Layers property wraps the layer collection, where adding a layer returns
 * a data-layer adapter. A data-layer adapter hands out its marker or feature visualization through
 * the matching visualization adapter. Each property access creates a new wrapper over the same
 * underlying object, so changes made through a wrapper apply to the chart itself.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal abstract class MapChartLayerAdapter : IMapChartLayerAdapter
	{
		protected MapChartLayerAdapter()
		{
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MapChartDataLayerAdapter : MapChartLayerAdapter, IMapChartDataLayerAdapter<Visualization>, IMapChartLayerAdapter
	{
		private readonly MapChartDataLayer layer;

		public MapChartDataLayerAdapter(MapChartDataLayer layer)
			: base()
		{
			this.layer = layer;
		}

		/// <summary>
		/// Only marker and feature layer visualizations are supported; any other kind throws
		/// InvalidOperationException.
		/// </summary>
		public ILayerVisualizationAdapter<Visualization> Visualization
		{
			get
			{
				var visualization = this.layer.Visualization;

				switch (visualization)
				{
					case MarkerLayerVisualization markerLayerVisualization:
						return new MarkerLayerVisualizationAdapter(markerLayerVisualization);
					case FeatureLayerVisualization featureLayerVisualization:
						return new FeatureLayerVisualizationAdapter(featureLayerVisualization);
					default:
						throw new InvalidOperationException();
				}
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MapChartLayerCollectionAdapter : IMapChartLayerCollectionAdapter, IEnumerable<IMapChartLayerAdapter>, IEnumerable
	{
		private readonly MapChartLayerCollection layers;

		public MapChartLayerCollectionAdapter(MapChartLayerCollection layers)
		{
			this.layers = layers;
		}

		/// <summary>
		/// The underlying collection adds the layer before its type is checked. A layer that is not
		/// a data layer therefore remains added when InvalidOperationException is thrown.
		/// </summary>
		public IMapChartLayerAdapter AddNew(MapChartLayerTypeIdentifier layerType)
		{
			switch (this.layers.AddNew(layerType))
			{
				case MapChartDataLayer mapChartDataLayer:
					return new MapChartDataLayerAdapter(mapChartDataLayer);
				default:
					throw new InvalidOperationException("Adapter currently only supports data layers.");
			}
		}

		public IEnumerator<IMapChartLayerAdapter> GetEnumerator()
		{
			foreach (var layer in this.layers)
			{
				switch (layer)
				{
					case MapChartDataLayer mapChartDataLayer:
						yield return new MapChartDataLayerAdapter(mapChartDataLayer);
						yield break;

					default:
						yield break;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.layers.GetEnumerator();
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MapChartAdapter : TrellisVisualizationAdapter, IMapChartAdapter<Visualization>, ITrellisVisualizationAdapter<Visualization>, IVisualizationAdapter<Visualization>
	{
		/// <summary>
		/// The concrete map chart is kept so that Layers and the two view methods can reach
		/// map-specific members.
		/// </summary>
		private readonly Elteno.Dxp.Application.Visuals.Maps.MapChart visual;
		public MapChartAdapter(Elteno.Dxp.Application.Visuals.Maps.MapChart visual)
			: base(visual)
		{
			this.visual = visual;
		}

		public IMapChartLayerCollectionAdapter Layers
		{
			get
			{
				return new MapChartLayerCollectionAdapter(this.visual.Layers);
			}
		}
		
		/// <summary>
		/// Delegates to the chart's own automatic layer configuration.
		/// </summary>
		public void LoadDefaultLayers()
		{
			this.visual.AutoConfigureLayers();
		}

		public void ResetViewExtent()
		{
			this.visual.ResetViewExtent();
		}
	}

}
