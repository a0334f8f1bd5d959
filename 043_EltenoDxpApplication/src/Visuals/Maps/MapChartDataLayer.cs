/*
 * A map chart layer that hands almost all of its behaviour to one LayerVisualization: extent,
 * validity, issues, panel rendering, configurable properties and triggers. That visualization is
 * held as a read-only document property and is set exactly once, in whichever constructor runs.
 * Documents persisted before version 14.0 store loose fields instead. The deserialization
 * constructor saves them as string-keyed compatibility items, and ResolveCompatibility later
 * pushes them into the visualization. Saving writes only the base data plus the visualization, so
 * a re-saved document always loads through the newer path.
 */
namespace Elteno.Dxp.Application.Visuals.Maps
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Configuration;
	using Elteno.Dxp.Application.Visuals.MapComponents;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;

	/// <summary>
	/// Represents a data layer within a <see cref="MapChart"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class MapChartDataLayer : MapChartLayer
	{
		/// <summary>
		/// Every member that delegates reads this field, so it must be assigned in both
		/// constructors before any other member is used.
		/// </summary>
		private readonly LayerVisualization layerVisualization;

		internal MapChartDataLayer(LayerVisualization layerVisualization)
			: base(Projection.Wgs84, true)
		{
			// Uses the same property name that GetObjectData writes and the deserialization
			// constructor reads, so these three must stay in sync.
			CreateReadOnlyProperty(PrivatePropertyNames.Visualization, layerVisualization, out this.layerVisualization);
		}

		private MapChartDataLayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Matches the PersistenceVersion(14, 0) attribute. Older streams have no Visualization
			// property, so their pieces are read one by one.
			if (GetPersistedVersion(info, context, typeof(MapChartDataLayer)).IsLessThan(14, 0))
			{
				var featureTableReferences = (GeocodingTableReferenceCollection)info.GetValue("FeatureTableReferences", typeof(GeocodingTableReferenceCollection));
				// The key string must match exactly the one passed to compatibilityItems.Get in
				// ResolveCompatibility, or the value is silently dropped.
				AddCompatibilityItem(context, "Pre65_WebMapChartDataLayer_FeatureTableReferences", featureTableReferences);

				var activeFeatureTableReference = (Elteno.Dxp.Data.DataTable)info.GetValue("ActiveFeatureTableReference", typeof(Elteno.Dxp.Data.DataTable));
				AddCompatibilityItem(context, "Pre65_WebMapChartDataLayer_ActiveFeatureTableReference", activeFeatureTableReference);

				// The stored type name decides which visualization subtype was saved under
				// "LayerVisualization". For example, a name ending in ".WebMarkerLayer" takes the
				// marker branch below.
				var persistedTypeName = GetPersistedTypeName(info, context, typeof(MapChartDataLayer));
				if (persistedTypeName.EndsWith(".WebFeatureLayer", StringComparison.Ordinal))
				{
					var pre65layerVisualization = (FeatureLayerVisualization)info.GetValue("LayerVisualization", typeof(FeatureLayerVisualization));
					CreateReadOnlyProperty(PrivatePropertyNames.Visualization, pre65layerVisualization, out this.layerVisualization);

					var lineFeatureVisualAttributes = (LineFeatureVisualAttributes)info.GetValue("LineFeatureVisualAttributes", typeof(LineFeatureVisualAttributes));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_LineFeatureVisualAttributes", lineFeatureVisualAttributes);

					var pointFeatureVisualAttributes = (PointFeatureVisualAttributes)info.GetValue("PointFeatureVisualAttributes", typeof(PointFeatureVisualAttributes));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_PointFeatureVisualAttributes", pointFeatureVisualAttributes);

					var polygonFeatureVisualAttributes = (PolygonFeatureVisualAttributes)info.GetValue("PolygonFeatureVisualAttributes", typeof(PolygonFeatureVisualAttributes));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_PolygonFeatureVisualAttributes", polygonFeatureVisualAttributes);

					// Stored as an uncast object. ResolveCompatibility later casts it to FontInfo
					// and converts it with ToCachedFont.
					var labelFont = info.GetValue("LabelFont", typeof(Framework.Styles.FontInfo));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_LabelFont", labelFont);

					var labelVisibility = (LabelVisibility)info.GetValue("LabelVisibility", typeof(LabelVisibility));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_LabelVisibility", labelVisibility);

					var movedMapLabelsDictionary = (MovedMapLabelsDictionary)info.GetValue("MovedMapLabelsDictionary", typeof(MovedMapLabelsDictionary));
					AddCompatibilityItem(context, "Pre65_WebFeatureLayer_MovedMapLabelsDictionary", movedMapLabelsDictionary);
				}

				if (persistedTypeName.EndsWith(".WebMarkerLayer", StringComparison.Ordinal))
				{
					// In the marker form, only the positioning method is kept apart for later
					// resolution.
					var pre65layerVisualization = (MarkerLayerVisualization)info.GetValue("LayerVisualization", typeof(MarkerLayerVisualization));
					CreateReadOnlyProperty(PrivatePropertyNames.Visualization, pre65layerVisualization, out this.layerVisualization);

					var positioningMethod = (PositioningMethod)info.GetValue("PositioningMethod", typeof(PositioningMethod));
					AddCompatibilityItem(context, "Pre65_WebMarkerLayer_PositioningMethod", positioningMethod);
				}

				// In the old format, the auto-zoom flag is read here on both branches, after the
				// type-specific fields.
				this.IncludeInAutoZoom = info.GetBoolean("IncludeInAutoZoom");
			}
			else
			{
				// Streams at version 14.0 or newer carry the whole visualization under the
				// Visualization property name.
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Visualization, out this.layerVisualization);
			}
		}

		#region Public Members

		/// <summary>
		/// Gets the visualization used for this layer.
		/// </summary>
		public LayerVisualization Visualization
		{
			[ApiVersion("6.5.0")]
			get { return this.layerVisualization; }
		}

		/// <inheritdoc/>
		public override GeographicExtent Extent
		{
			[ApiVersion("6.5.0")]
			get { return this.Visualization.Extent; }
		}

		#endregion

		#region Private Members
		internal override bool IsValid
		{
			// A layer is valid exactly when its visualization reports valid.
			get { return this.Visualization.IsValid; }
		}

		[DoNotUseOutsideAssembly]
		internal override GeographicExtent LimitingExtent
		{
			get { return this.Visualization.LimitingExtent; }
		}

		/// <inheritdoc />
		protected override Trigger CheckAutoZoomTrigger
		{
			get
			{
				// The base trigger is combined with the plot data values trigger, so auto zoom is
				// rechecked when the data values change as well as when the base conditions
				// change.
				var baseTrigger = base.CheckAutoZoomTrigger;
				return Trigger.CreateCompositeTrigger(new[]
				{
					baseTrigger,
					this.Visualization.PlotDataModel.ValuesTriggerDirect
				});
			}
		}

		internal override bool CanChangeProjection
		{
			get { return true; }
		}

		internal bool CanBeSecondaryTrellisLayer
		{
			get { return this.layerVisualization.CanBeSecondaryTrellisLayer; }
		}

		/// <summary>
		/// Casts the layer visualization to one of its subtypes, or returns null if it isn't of that type.
		/// </summary>
		[ApiVersion("6.5.0")]
		public T As<T>() where T : LayerVisualization
		{
			// Returns null on a type mismatch. For example, As<MarkerLayerVisualization>() on a
			// layer with a feature visualization gives null rather than throwing.
			return this.layerVisualization as T;
		}

		[ApiVersion("6.5.0")]
		public override void AutoConfigure()
		{
			this.Visualization.AutoConfigure();
		}

		internal override void GeneratePlotIssues(VisualizationIssueCollection layerIssues, MapChart mapChart)
		{
			// Both conditions must hold: the layer is enabled and its projection cannot be
			// converted to the chart's. The issue's handle targets the visualization node.
			if (!this.Projection.CanProjectTo(mapChart.Projection) && this.Enabled)
			{
				layerIssues.ReportWithHelp(
					Localization.Format(Properties.Resources.WebMapChartIncorrectCrsTitle, this.Title),
					Localization.Format(Properties.Resources.WebMapChartCouldNotProjectCrsDescription, this.Projection.DisplayNameShort, mapChart.Projection.DisplayNameShort),
					SeverityRank.Error,
					Properties.Resources.WebMapChartPlotIssuesLinkTextChangeCrs,
					new DocumentNodeHandle(this.Visualization),
					string.Empty);
			}

			// The visualization's own issues are added whether or not the projection error was
			// reported.
			this.Visualization.GenerateLayerVisualizationIssues(layerIssues);
		}

		internal override Trigger GetExtentTrigger()
		{
			// Fires when the visualization's Extent property changes, which is the value the
			// Extent getter returns.
			return Trigger.CreatePropertyTrigger(this.layerVisualization, LayerVisualization.PropertyNames.Extent);
		}

		internal override void RenderLayerPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			this.Visualization.RenderLayerVisualizationPanel(viewContext, ctx, panel);
		}

		internal override JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext)
		{
			// The layer is described to the web view as an image. Its URL is built from the node
			// id, and the "url" entry is left out when no generator is supplied.
			JsonBundle definition = new JsonBundle();
			definition["type"] = Localization.FormatInvariant("image");
			if (plotImageUrlGenerator != null)
			{
				definition["url"] = plotImageUrlGenerator(DocumentNodeId.ToString());
			}

			return definition;
		}

		[DoNotUseOutsideAssembly]
		internal override void ApplyUserPreferences(Application.UserPreferences.MapChartPreferences mapChartPreferences)
		{
			// An unsupported identifier leaves the current projection unchanged.
			if (ProjectionService.IsSupportedIdentifier(mapChartPreferences.SelectedDefaultDataCoordinateReferenceSystem))
			{
				this.Projection = new Projection(mapChartPreferences.SelectedDefaultDataCoordinateReferenceSystem);
			}
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// The base class resolves its own items first, before the visualization-specific items
			// below.
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			object pre65FeatureTableReferences = compatibilityItems.Get(this, "Pre65_WebMapChartDataLayer_FeatureTableReferences");
			if (pre65FeatureTableReferences != null)
			{
				// Each old item is applied only when Get returns a non-null value for its key.
				this.layerVisualization.GeocodingTableReferences.InitializeFromPre65((GeocodingTableReferenceCollection)pre65FeatureTableReferences);
			}

			object pre65ActiveFeatureTableReference = compatibilityItems.Get(this, "Pre65_WebMapChartDataLayer_ActiveFeatureTableReference");
			if (pre65ActiveFeatureTableReference != null)
			{
				this.layerVisualization.InitializeFromPre65((Elteno.Dxp.Data.DataTable)pre65ActiveFeatureTableReference);
			}

			object webFeatureLayerLineFeatureVisualAttributes = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_LineFeatureVisualAttributes");
			object webFeatureLayerPointFeatureVisualAttributes = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_PointFeatureVisualAttributes");
			object webFeatureLayerPolygonFeatureVisualAttributes = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_PolygonFeatureVisualAttributes");
			object webFeatureLayerLabelFont = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_LabelFont");
			object webFeatureLayerLabelVisibility = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_LabelVisibility");
			object webFeatureLayerMovedMapLabelsDictionary = compatibilityItems.Get(this, "Pre65_WebFeatureLayer_MovedMapLabelsDictionary");

			// Only the line-attributes item gates this call. The other five values are cast as
			// they are, because the constructor's feature branch adds all six together. The cast
			// to FeatureLayerVisualization relies on that branch having created the visualization.
			if (webFeatureLayerLineFeatureVisualAttributes != null)
			{
				((FeatureLayerVisualization)this.layerVisualization).InitializeFromPre65(
					(LineFeatureVisualAttributes)webFeatureLayerLineFeatureVisualAttributes,
					(PointFeatureVisualAttributes)webFeatureLayerPointFeatureVisualAttributes,
					(PolygonFeatureVisualAttributes)webFeatureLayerPolygonFeatureVisualAttributes,
					((Framework.Styles.FontInfo)webFeatureLayerLabelFont).ToCachedFont(),
					(LabelVisibility)webFeatureLayerLabelVisibility,
					(MovedMapLabelsDictionary)webFeatureLayerMovedMapLabelsDictionary);
			}

			object webMarkerLayerPositioningMethod = compatibilityItems.Get(this, "Pre65_WebMarkerLayer_PositioningMethod");
			// Set only for layers that came through the constructor's ".WebMarkerLayer" branch,
			// which is what makes the cast to MarkerLayerVisualization hold.
			if (webMarkerLayerPositioningMethod != null)
			{
				((MarkerLayerVisualization)this.layerVisualization).PositioningMethod = (PositioningMethod)webMarkerLayerPositioningMethod;
			}
		}

		/// <summary>
		/// Called when serializing the object.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Only the visualization is written here, in the newer format, so old loose fields are
			// never persisted again.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Visualization, this.layerVisualization);
		}

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			return this.Visualization.GetConfigurableProperties();
		}

		internal override Trigger GetPropertiesTrigger()
		{
			return this.Visualization.GetPropertiesTrigger();
		}

		internal override IconIdentifier GetIconIdentifier()
		{
			// Marker is checked before feature. Any other visualization subtype throws
			// InvalidOperation naming its type id.
			if (this.Visualization is MarkerLayerVisualization)
			{
				return MapChartLayerTypeIdentifiers.MarkerLayer.GetIconIdentifier();
			}

			if (this.Visualization is FeatureLayerVisualization)
			{
				return MapChartLayerTypeIdentifiers.FeatureLayer.GetIconIdentifier();
			}

			throw ExceptionHelper.InvalidOperation("Unknown icon type '" + this.Visualization.TypeId.Name + "'");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The single property name shared by construction, serialization and deserialization
			/// of the visualization.
			/// </summary>
			internal static readonly PropertyName Visualization = CreatePropertyName("Visualization");
		}
		#endregion

	}
}
