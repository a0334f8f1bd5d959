/*
 * Renders one map chart layer as feature geometries (polygons, lines and points) read from a
 * geometry column, either in the layer's own data table or in a geocoding table matched through
 * the geometry-by axis. Persisted settings live in undoable or read-only document properties,
 * while extent, geometry column id, x/y ranges and a render cache are runtime properties
 * recomputed by static trigger/compute pairs. Each render builds a FeatureLayerViewContext holding
 * the map-CRS-to-screen transformation and registers it per panel, and marking, picking and
 * highlighting look it up to map screen positions back into map coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Marking;
using Elteno.Dxp.Application.Visuals.Configuration.Weight;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using log4net;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Application.Visuals.Maps;
using System.Collections;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    /// <summary>
    /// Visualization for rendering a map chart layer as feature shapes (typically polygons) on a map.
    /// </summary>
    [Serializable]
    [PersistenceVersion(62, 0)]
    [ApiVersion("6.5.0")]
    [PersistenceCompatibilityFieldAdded(51, 0, "GeometrySimplificationThreshold", typeof(int))]
    public sealed class FeatureLayerVisualization : LayerVisualization, IColorRuleVisualization
    {
        /// <summary>
        /// Used for new layers and for documents persisted before version 51, which carry no stored
        /// threshold.
        /// </summary>
        internal const int GeometrySimplificationThresholdDefaultValue = 5;
        /// <summary>
        /// The GeometrySimplificationThreshold setter checks assigned values against these two
        /// bounds, so with the current constants the public setter only accepts values in the
        /// narrow band from 5 to 6.
        /// </summary>
        internal const int GeometrySimplificationThresholdMinValue = 5;
        internal const int GeometrySimplificationThresholdMaxValue = 6;

        /// <summary>
        /// Used only by WarnIfNonMatchingGeocoding, to log validation queries that fail to parse or
        /// execute.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FeatureLayerVisualization));

        /// <summary>
        /// Internal Constructor.
        /// </summary>
        internal FeatureLayerVisualization()
        {
            // Read-only child nodes are created first because later steps in this constructor (the
            // geometry-by title, legend items and detail items) refer to them; each out argument
            // assigns the matching readonly field.
            CreateReadOnlyProperty(PrivatePropertyNames.ColorAxis, new ColorAxis("Color", AxisConfiguration.GeneralSingleAxis()), out colorAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.GeometryByAxis, new GroupByAxis("Geometry"), out geometryByAxis);
            CreateReadOnlyProperty(PrivatePropertyNames.LabelColumn, new LabelColumn(String.Empty), out labelColumn);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new FeatureLayerVisualizationDetails(), out details);
            // The count column starts with an empty expression; ActiveGeocodingTableChangedCore
            // later sets it to Count over the geometry column, and both geocoding checks read it
            // back from the plot data view under this same column name.
            CreateReadOnlyProperty(PrivatePropertyNames.GeocodingCountColumn, new MapExpressionColumn("__GeocodingValidationCount__", string.Empty), out geocodingCountColumn);

            CreateReadOnlyProperty(PrivatePropertyNames.LineFeatureVisualAttributes, new LineFeatureVisualAttributes(), out lineFeatureVisualAttributes);
            CreateReadOnlyProperty(PrivatePropertyNames.PointFeatureVisualAttributes, new PointFeatureVisualAttributes(), out pointFeatureVisualAttributes);
            CreateReadOnlyProperty(PrivatePropertyNames.PolygonFeatureVisualAttributes, new PolygonFeatureVisualAttributes(), out polygonFeatureVisualAttributes);
            // Label position edit mode starts off; the deserializing constructor also forces it
            // off when loading from persisted storage.
            CreateProperty(PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode, false);

            // The label font default comes from the user's visualization preferences at creation
            // time, so layers created under different preferences start with different fonts.
            var preferences = Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
            SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, preferences.OtherLabelFontInfo);
            CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, LabelVisibility.All);
            CreateProperty(PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary, new MovedMapLabelsDictionary());

            // New layers get the default threshold of 5, the same value used when loading
            // documents older than version 51.
            CreateProperty(PropertyNames.GeometrySimplificationThreshold, out geometrySimplificationThreshold, GeometrySimplificationThresholdDefaultValue);

            // The title is a localized resource string, applied in both constructors rather than
            // stored.
            geometryByAxis.SetTitle(Resources.WebFeatureLayerVisualization_FeatureByLegendItemTitle);

            // Both constructors register the five runtime properties through one helper, so their
            // triggers and computers stay identical for new and loaded layers.
            InitRuntimeProperties(out extent, out geometryColumnId, out renderCache, out xRange, out yRange);

            // Legend and detail items are added only for a new layer; a deserialized layer reads
            // its details node, including its items, from the stream.
            InitLegendItems();
            InitDetailsItems();
        }
        /// <summary>
        /// Constructor used when deserializing.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private FeatureLayerVisualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These five child nodes are read for every persisted version; the fields below depend
            // on the stored persistence version.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorAxis, out colorAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeometryByAxis, out geometryByAxis);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, out labelColumn);
            DeserializeReadOnlyProperty(info, context,PrivatePropertyNames.Details, out details);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingCountColumn, out geocodingCountColumn);

            // The stored version decides which fields exist in the stream; each branch below
            // either reads a field or creates its default.
            PersistenceVersionAttribute persistenceVersion = GetPersistedVersion(info, context, typeof(FeatureLayerVisualization));
            // Documents older than version 14 carry no visual attributes, label visibility or
            // moved labels, so defaults are created; the label font is read only in the version 14
            // and later branch.
            if (persistenceVersion.IsLessThan(14, 0))
            {
                CreateReadOnlyProperty(PrivatePropertyNames.LineFeatureVisualAttributes, new LineFeatureVisualAttributes(), out lineFeatureVisualAttributes);
                CreateReadOnlyProperty(PrivatePropertyNames.PointFeatureVisualAttributes, new PointFeatureVisualAttributes(), out pointFeatureVisualAttributes);
                CreateReadOnlyProperty(PrivatePropertyNames.PolygonFeatureVisualAttributes, new PolygonFeatureVisualAttributes(), out polygonFeatureVisualAttributes);
                CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, LabelVisibility.All);
                CreateProperty(PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary, new MovedMapLabelsDictionary());
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LineFeatureVisualAttributes, out lineFeatureVisualAttributes);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PointFeatureVisualAttributes, out pointFeatureVisualAttributes);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PolygonFeatureVisualAttributes, out polygonFeatureVisualAttributes);
                DeserializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
                DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
                DeserializeProperty(info, context, PropertyNames.MovedMapLabelsDictionary, out movedMapLabelsDictionary);
            }

            // GetObjectData writes the threshold only for persisting versions 51 and above, so
            // this check must use the same boundary or the read would look for a missing entry.
            if (persistenceVersion.IsLessThan(51, 0))
            {
                CreateProperty(PropertyNames.GeometrySimplificationThreshold, out geometrySimplificationThreshold, GeometrySimplificationThresholdDefaultValue);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.GeometrySimplificationThreshold, out geometrySimplificationThreshold);
            }

            // When the stream comes from persisted storage, label edit mode is always reset to
            // false; in any other streaming context the stored value is kept.
            if (context.State == StreamingContextStates.Persistence)
            {
                CreateProperty(PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode, false);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode);
            }

            // Documents saved from version 43 up to but not including 62 are tagged with a
            // compatibility item; ResolveCompatibility later turns the tag into a configure
            // callback that runs FixMissingProjectionDefinition.
            if (persistenceVersion.IsGreaterThanOrEqual(43, 0) && persistenceVersion.IsLessThan(62, 0))
            {
                AddCompatibilityItem(context, "FixMissingProjectionDefinition", true);
            }

            // Runtime properties are marked NonSerialized and never written, so they are recreated
            // here with the same triggers and computers as a new layer.
            InitRuntimeProperties(out extent, out geometryColumnId, out renderCache, out xRange, out yRange);
            geometryByAxis.SetTitle(Resources.WebFeatureLayerVisualization_FeatureByLegendItemTitle);
        }

        /// <summary>
        /// Compatibility callback that supplies a missing proj4 definition. It exits early when the
        /// projection is None, already has a definition, or there is no data table; otherwise it
        /// takes the definition from the table property "MapChart.ExternalGeographicProj4Def",
        /// posting a warning when that is empty and an information notification after a successful
        /// repair.
        /// </summary>
        private static void FixMissingProjectionDefinition(CompatibilityItemCollection collection, DocumentNode node)
        {
            FeatureLayerVisualization featureLayerVisualization = (FeatureLayerVisualization)node;
            if (featureLayerVisualization.Projection == Projection.None ||
                !String.IsNullOrEmpty(featureLayerVisualization.Projection.Proj4Definition) ||
                featureLayerVisualization.Data.DataTableReference == null)
            {
                return;
            }

            // The `as string` cast yields null for a missing or non-string property value, which
            // the empty check below treats the same as an empty definition.
            string proj4Def = featureLayerVisualization.Data.DataTableReference.Properties["MapChart.ExternalGeographicProj4Def"] as string;
            NotificationService notificationService = featureLayerVisualization.Context.GetService<NotificationService>();

            if (string.IsNullOrEmpty(proj4Def))
            {
                // A missing NotificationService only suppresses the message; the method still
                // returns without changing the projection.
                if (notificationService != null)
                {
                    notificationService.AddWarningNotification(Resources.MapChartLayer_FixMissingProjectionDefinition_Failed_Title,
                        Localization.FormatInvariant(Resources.MapChartLayer_FixMissingProjectionDefinition_Failed_Summary, featureLayerVisualization.Title, featureLayerVisualization.Context.GetAncestor<MapChart>()?.Title),
                        Localization.FormatInvariant(Resources.MapChart_FeatureLayer_FixMissingProjectionDefinition_Failed_Details, "MapChart.ExternalGeographicProj4Def", featureLayerVisualization.Data.DataTableReference.Name));
                }
                return;
            }

            // The projection service returns a pair whose second item is an existing custom
            // projection for this definition, if there is one; otherwise a new projection is built
            // from the layer's current identifier and the table's definition.
            Projection fixedProjection = ProjectionService.GenerateCustomProjectionIdentifierOrGetExistingCustomProjection(featureLayerVisualization.Context.GetAncestor<MapChart>(), proj4Def).Item2;
            if (fixedProjection == null)
            {
                fixedProjection = new Projection(featureLayerVisualization.Projection.Identifier, proj4Def, Resources.MapChartFileGeneratedCustomProjectionName);
            }
            // Clearing to None first means the final assignment always starts from a different
            // value than the repaired projection.
            featureLayerVisualization.Projection = Projection.None;
            featureLayerVisualization.Projection = fixedProjection;
            if (notificationService != null)
            {
                notificationService.AddInformationNotification(Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Title,
                    Localization.FormatInvariant(Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Summary, featureLayerVisualization.Title, featureLayerVisualization.Context.GetAncestor<MapChart>()?.Title),
                    Resources.MapChartLayer_FixMissingProjectionDefinition_Success_Details);
            }
        }
        /// <summary>
        /// Resolves base compatibility first, then registers the projection fix only for layers the
        /// deserializing constructor tagged.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // Get returns null when this node carries no "FixMissingProjectionDefinition" item, so
            // untagged layers get no callback.
            if (compatibilityItems.Get(this, "FixMissingProjectionDefinition") != null)
            {
                compatibilityCallbacks.AddCompatibilityConfigureCallback(this, FixMissingProjectionDefinition, true);
            }
        }

        #region ColorAxis
        /// <summary>
        /// The layer's only color axis; its Coloring is the single coloring yielded through
        /// IColorRuleVisualization, and GetService returns it for IColoringHost and IRuleHost
        /// requests.
        /// </summary>
        private readonly ColorAxis colorAxis;

        /// <summary>
        /// Color axis. Use to define a feature coloring gradient.
        /// </summary>
        [ApiVersion("6.5.0")]
        public ColorAxis ColorAxis
        {
            get { return colorAxis; }
        }
        #endregion

        #region Details
        /// <summary>
        /// Holds the hover detail items; GetDetails returns it, GeneratePlotDetails and picking
        /// read from it, and its expression columns are added to the plot data.
        /// </summary>
        private readonly FeatureLayerVisualizationDetails details;

        /// <summary>
        /// The details on this visualization. Details are used to configure labels when hovering over the visualization.
        /// </summary>
        [ApiVersion("6.5.0")]
        public FeatureLayerVisualizationDetails Details
        {
            get { return details; }
        }
        #endregion

        #region GeometryByAxis
        /// <summary>
        /// Its values identify each feature; it also serves as the geocoding axis, its data
        /// configuration drives the geocoding configuration trigger, and its name decides which
        /// multiple-table mismatch warnings are shown.
        /// </summary>
        private readonly GroupByAxis geometryByAxis;

        /// <summary>
        /// Group by axis. Use to create multiple (q)geometries per id.
        /// </summary>
        [ApiVersion("6.5.0")]
        public GroupByAxis GeometryByAxis
        {
            get { return geometryByAxis; }
        }
        #endregion
        #region LabelColumn
        /// <summary>
        /// RenderPanelLabels draws nothing while this column resolves to null, whatever the label
        /// visibility setting.
        /// </summary>
        private readonly LabelColumn labelColumn;

        /// <summary>
        /// LabelColumn. Use to set the label for each feature.
        /// </summary>
        [ApiVersion("6.5.0")]
        public LabelColumn LabelColumn
        {
            get { return labelColumn; }
        }
        #endregion
        #region LabelFont
        /// <summary>
        /// The font of the feature labels.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
        [ApiVersion("6.5.0")]
        public Font LabelFont
        {
            // Both accessors go through LabelFontInternal, which goes through LabelFontMetadata,
            // so every font path reads and writes the single LabelFont property.
            get { return LabelFontInternal.ConvertToSystemDrawing(); }
            set { LabelFontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// The font of the feature labels. Unlike the obsolete LabelFont API, this API will work properly on Linux.
        /// </summary>
        [ApiVersion("12.5.0")]
        public FontMetadata LabelFontMetadata
        {
            // Reads the font info stored under LabelFont for the visual content containment model;
            // the setter rejects null before converting.
            get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.VisualContent).ToMetadata(); }
            set { Robustness.ValidateArgumentNotNull("value", value); this.SetFont(PropertyNames.LabelFont, value.ToFontInfo()); }
        }

        /// <summary>
        /// The font used to draw labels; the getter converts the stored metadata back to a cached
        /// font on each access rather than keeping its own copy.
        /// </summary>
        internal SfFont LabelFontInternal
        {
            get { return LabelFontMetadata.ToFontInfo().ToCachedFont(); }
            set { Robustness.ValidateArgumentNotNull("value", value); LabelFontMetadata = new FontInfo(value).ToMetadata(); }
        }
        #endregion
        #region Label visibility
        /// <summary>
        /// None suppresses labels, All draws marked then unmarked labels, and Marked draws marked
        /// labels only on the interactive layer.
        /// </summary>
        private readonly UndoableProperty<LabelVisibility> labelVisibility;

        /// <summary>
        /// The label visibility setting.
        /// </summary>
        [ApiVersion("6.5.0")]
        public LabelVisibility LabelVisibility
        {
            get { return labelVisibility.Value; }
            set { labelVisibility.Value = value; }
        }
        #endregion
        #region LineFeatureVisualAttributes
        /// <summary>
        /// Its line width feeds both the rendering info and the zoom-to-extent margin.
        /// </summary>
        private readonly LineFeatureVisualAttributes lineFeatureVisualAttributes;

        /// <summary>
        /// Information about how line features should be visualized.
        /// </summary>
        [ApiVersion("6.5.0")]
        public LineFeatureVisualAttributes LineFeatureVisualAttributes
        {
            get { return lineFeatureVisualAttributes; }
        }
        #endregion
        #region PointFeatureVisualAttributes
        /// <summary>
        /// Its point size feeds both the rendering info and the zoom-to-extent margin, where it
        /// weighs twice as much as line or border width.
        /// </summary>
        private readonly PointFeatureVisualAttributes pointFeatureVisualAttributes;

        /// <summary>
        /// Information about how point features should be visualized.
        /// </summary>
        [ApiVersion("6.5.0")]
        public PointFeatureVisualAttributes PointFeatureVisualAttributes
        {
            get { return pointFeatureVisualAttributes; }
        }
        #endregion
        #region PolygonBorderColorConfiguration
        /// <summary>
        /// Supplies border width and border color to the rendering info; the border width also
        /// feeds the zoom-to-extent margin.
        /// </summary>
        private readonly PolygonFeatureVisualAttributes polygonFeatureVisualAttributes;

        /// <summary>
        /// Information about how polygon features should be visualized.
        /// </summary>
        [ApiVersion("6.5.0")]
        public PolygonFeatureVisualAttributes PolygonFeatureVisualAttributes
        {
            get { return polygonFeatureVisualAttributes; }
        }
        #endregion
        #region GeometrySimplificationThreshold
        /// <summary>
        /// Any change to this value fires the render cache trigger, which replaces the render cache
        /// with an empty one.
        /// </summary>
        private readonly UndoableProperty<int> geometrySimplificationThreshold;

        /// <summary>
        /// Simplification threshold used when rendering geometries. A lower value results in a less simplified rendering.
        /// </summary>
        [ApiVersion("12.0.0")]
        public int GeometrySimplificationThreshold
        {
            get { return geometrySimplificationThreshold.Value; }
            set
            {
                // Validated before assignment, so an out-of-range value leaves the stored
                // threshold unchanged.
                Robustness.ValidateArgumentRange("GeometrySimplificationThreshold", GeometrySimplificationThresholdMinValue, GeometrySimplificationThresholdMaxValue, value);
                geometrySimplificationThreshold.Value = value;
            }
        }
        /// <summary>
        /// A new settings object is built on each access from the current threshold.
        /// </summary>
        internal GeometrySimplificationSettings GeometrySimplificationSettings
        {
            get { return new GeometrySimplificationSettings(GeometrySimplificationThreshold); }
        }
        #endregion

        #region EditLabelPositionsMode
        /// <summary>
        /// While true, RenderPanelLabels draws no labels; it is internal only and is reset on load
        /// from persisted storage.
        /// </summary>
        private readonly UndoableProperty<bool> editLabelPositionsMode;

        internal bool EditLabelPositionsMode
        {
            get { return editLabelPositionsMode.Value; }
            set { editLabelPositionsMode.Value = value; }
        }
        #endregion
        #region Extent
        /// <summary>
        /// Computed by ExtentCompute in the map chart's transformed space, and recomputed when its
        /// trigger fires.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<GeographicExtent> extent;

        internal override GeographicExtent Extent
        {
            get { return extent.Value; }
        }
        #endregion
        #region GeocodingAxis
        /// <summary>
        /// Geocoding always keys on the geometry-by axis; no separate geocoding axis exists for
        /// this layer.
        /// </summary>
        internal override GroupByAxis GeocodingAxis
        {
            get { return GeometryByAxis; }
        }
        #endregion
        #region GeocodingCountColumn
        /// <summary>
        /// Returned by GetExpressionColumns, so it becomes a column in the plot data view; a change
        /// to its configuration also resets the render cache.
        /// </summary>
        private readonly MapExpressionColumn geocodingCountColumn;
        #endregion
        #region GeometryColumnId
        /// <summary>
        /// Id of the geometry column in the active geocoding table, or Guid.Empty when there is
        /// none; used by GeometryColumn.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Guid> geometryColumnId;
        #endregion
        #region GeometryXMaxColumn
        [DoNotUseOutsideAssembly]
        internal DataColumn GeometryXMaxColumn
        {
            get
            {
                // The lookup matches on the column type id property and data type; when nothing
                // matches the id is Guid.Empty, the table lookup fails and the property returns
                // null, as do the three sibling properties below.
                Guid xMaxColumnId = FindMapColumn(MapDataSourceColumn.XMax.Name, MapDataSourceColumn.XMax.DataType);

                DataColumn returnColumn;
                if (FeatureDataTable != null && FeatureDataTable.Columns.TryGetValue(xMaxColumnId, out returnColumn))
                {
                    return returnColumn;
                }
                return null;
            }
        }
        #endregion
        #region GeometryXMinColumn
        [DoNotUseOutsideAssembly]
        internal DataColumn GeometryXMinColumn
        {
            get
            {
                // Same lookup as GeometryXMaxColumn, for the x minimum column.
                Guid xMinColumnId = FindMapColumn(MapDataSourceColumn.XMin.Name, MapDataSourceColumn.XMin.DataType);

                DataColumn returnColumn;
                if (FeatureDataTable != null && FeatureDataTable.Columns.TryGetValue(xMinColumnId, out returnColumn))
                {
                    return returnColumn;
                }
                return null;
            }
        }
        #endregion
        #region GeometryYMaxColumn
        [DoNotUseOutsideAssembly]
        internal DataColumn GeometryYMaxColumn
        {
            get
            {
                // Same lookup as GeometryXMaxColumn, for the y maximum column.
                Guid yMaxColumnId = FindMapColumn(MapDataSourceColumn.YMax.Name, MapDataSourceColumn.YMax.DataType);

                DataColumn returnColumn;
                if (FeatureDataTable != null && FeatureDataTable.Columns.TryGetValue(yMaxColumnId, out returnColumn))
                {
                    return returnColumn;
                }
                return null;
            }
        }
        #endregion
        #region GeometryYMinColumn
        [DoNotUseOutsideAssembly]
        internal DataColumn GeometryYMinColumn
        {
            get
            {
                // Same lookup as GeometryXMaxColumn, for the y minimum column.
                Guid yMinColumnId = FindMapColumn(MapDataSourceColumn.YMin.Name, MapDataSourceColumn.YMin.DataType);

                DataColumn returnColumn;
                if (FeatureDataTable != null && FeatureDataTable.Columns.TryGetValue(yMinColumnId, out returnColumn))
                {
                    return returnColumn;
                }
                return null;
            }
        }
        #endregion
        #region IsConfiguredForGeocoding
        /// <summary>
        /// Returns true whatever the configuration; code that needs the actual state reads
        /// GeocodingConfiguration.IsConfiguredForGeocoding instead.
        /// </summary>
        internal override bool IsConfiguredForGeocoding
        {
            get { return true; }
        }
        #endregion
        #region LimitingExtent
        /// <summary>
        /// The smallest value of the x minimum column and the largest of the x maximum column, or
        /// an invalid range when either column or value is missing.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Range> xRange;

        [NonSerialized]
        private readonly RuntimeProperty<Range> yRange;

        /// <summary>
        /// Uses the cached x and y ranges when both are valid, in the projection of the
        /// MapChartDataLayer ancestor; for example x minima {-10, 3} and maxima {5, 20} give an x
        /// range of -10 to 20. If either range is invalid it falls back to Extent.
        /// </summary>
        internal override GeographicExtent LimitingExtent
        {
            get
            {
                MapChartDataLayer mapChartDataLayer = Context.GetAncestor<MapChartDataLayer>();

                Range effectiveXRange = xRange.Value;
                Range effectiveYRange = yRange.Value;
                if (!effectiveXRange.IsValidRange || !effectiveYRange.IsValidRange)
                {
                    return Extent;
                }
                return GeographicExtent.Create(mapChartDataLayer.Projection,
                    effectiveXRange.Low, effectiveYRange.Low, effectiveXRange.High, effectiveYRange.High);
            }
        }
        #endregion
        #region MovedMapLabelsDictionary
        /// <summary>
        /// Stores user-moved label positions; its hash value is kept in step with the geometry
        /// column by UpdateMovedLabelsDictHashValue.
        /// </summary>
        private readonly UndoableProperty<MovedMapLabelsDictionary> movedMapLabelsDictionary;

        internal MovedMapLabelsDictionary MovedMapLabelsDictionary
        {
            get { return movedMapLabelsDictionary.Value; }
        }
        #endregion

        #region RenderCache
        /// <summary>
        /// Holds renderable geometries keyed by string; RenderCacheCompute replaces it with a new
        /// empty cache whenever RenderCacheTrigger fires.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableObjectCache<string, WebRenderableGeometry>> renderCache;

        [DoNotUseOutsideAssembly]
        internal DataCache<string, WebRenderableGeometry> RenderCache
        {
            get { return renderCache.Value.ObjectCache; }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Null when geocoding is configured but invalid; otherwise the geocoding table when
        /// geocoding is configured, else the layer's own data table.
        /// </summary>
        private DataTable FeatureDataTable
        {
            get
            {
                bool isConfiguredForGeocoding = GeocodingConfiguration.IsConfiguredForGeocoding;
                bool geocodingConfigurationIsValid = GeocodingConfiguration.IsValid;

                if (isConfiguredForGeocoding && !geocodingConfigurationIsValid)
                {
                    return null;
                }

                return isConfiguredForGeocoding ? GeocodingConfiguration.UsedGeocodingTable : this.Data.DataTableReference;
            }
        }
        /// <summary>
        /// Resolves the cached geometry column id against the active geocoding table; null when
        /// that table is missing or lacks the column.
        /// </summary>
        private DataColumn GeometryColumn
        {
            get
            {
                var activeTable = ActiveGeocodingTableReference;
                DataColumn foundColumn;

                return (activeTable != null && activeTable.Columns.TryGetValue(geometryColumnId.Value, out foundColumn))
                    ? foundColumn : null;
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns the id of the first column accepted by the column type's Matches test, or
        /// Guid.Empty for a null table or no match.
        /// </summary>
        internal static Guid FindMapColumnId(DataTable dataTable, MapDataSourceColumn mapColumnType)
        {
            if (dataTable == null) return Guid.Empty;

            foreach (var dataColumn in dataTable.Columns.Where(mapColumnType.Matches))
            {
                return dataColumn.Id;
            }
            return Guid.Empty;
        }
        /// <summary>
        /// A table counts as a geometry table when the geocoder finds a geometry map column in it.
        /// </summary>
        internal static bool IsGeometryTable(DataTable table)
        {
            return Geocoder.ContainsMapColumnTypes(table, new[] { MapDataSourceColumn.Geometry });
        }
        /// <summary>
        /// Lists up to five distinct feature paths whose geocoding count exceeds one and reports
        /// them as a warning plot issue linked to the geometry-by axis.
        /// </summary>
        internal static void WarnIfMultipleGeocodingMatches(Plot2dViewContext viewContext, DataView2WithHierarchies dataView, GroupByAxis groupByAxis, DataTable geocodingTable)
        {
            IDataColumn validationCountColumn;
            // Returns quietly when the count column is absent from the view or there is no
            // geocoding table.
            if (!dataView.TryGetColumn("__GeocodingValidationCount__", out validationCountColumn)
                || geocodingTable == null)
                return;

            StringBuilder bldr = new StringBuilder();
            int count = 0;
            string delimiter = String.Empty;

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataView);
            FormattedHierarchyCursor hierarchyCursor = new FormattedHierarchyCursor(cursorBuilder, groupByAxis);
            ExpressionCursor<double> validationCountCursor = cursorBuilder.CreateNumeric(validationCountColumn);
            // Tracks paths already listed so the same path, appearing on several view rows, is
            // named only once.
            Set<string> usedNames = new Set<string>();
            using (DataRowCursor2 dataCursor = cursorBuilder.Build())
            {
                while (dataCursor.MoveNext())
                {
                    // The count column holds Count over the geometry column, so a value above one
                    // marks a path that matched more than one geometry row.
                    if (validationCountCursor.IsCurrentValueValid && validationCountCursor.CurrentValue > 1)
                    {
                        string nodePath = hierarchyCursor.NodePath();
                        if (usedNames.Contains(nodePath))
                            continue;

                        // The delimiter is written before the limit check, so six distinct paths A
                        // to F give "A", "B", "C", "D", "E", ... with the sixth replaced by the
                        // ellipsis.
                        bldr.Append(delimiter);
                        delimiter = ", ";
                        if (count >= 5)
                        {
                            bldr.Append("...");
                            break;
                        }
                        count++;
                        bldr.Append("\"" + nodePath + "\"");
                        usedNames.Add(nodePath);
                    }
                }
            }

            string message = bldr.ToString();

            // An empty builder means no path matched more than once, so nothing is reported.
            if (!string.IsNullOrEmpty(message))
            {
                viewContext.PlotIssues.ReportWithHelp(
                    Resources.WebMapChart_PlotIssues_GeocodingTableIssue_Title,
                    Localization.Format(Resources.WebMapChart_PlotIssues_GeocodingTableIssue_MessageFormat,
                        geocodingTable.Name,
                        message),
                    SeverityRank.Warning,
                    Resources.WebMapChart_PlotIssues_ClickHereToConfigureGeocodingLink,
                    new DocumentNodeHandle(groupByAxis), string.Empty);
            }
        }
        /// <summary>
        /// Runs a validation query for view rows whose geocoded columns are null and whose axis
        /// level values are not found in the geocoding table, then reports up to five of them as a
        /// notification linked to the layer's geocoding axis.
        /// </summary>
        internal static void WarnIfNonMatchingGeocoding(LayerVisualization layerVisualization, Plot2dViewContext viewContext, DataView2WithHierarchies dataView, GroupByAxis groupByAxis, DataTable geocodingTable, IEnumerable<string> geocodedColumnNames)
        {
            // Returns without checking when any input is missing or the axis has no expression.
            if (geocodingTable == null || dataView == null || groupByAxis.PlotExpression.IsEmpty)
                return;
            // Geocoding against the view's own main table leaves nothing to cross-check.
            if (geocodingTable.Equals(dataView.GetMainDataTable()))
                return;

            List<IDataColumn> geocodedColumns = new List<IDataColumn>();
            // If any named column is missing from the view, the whole check is abandoned rather
            // than run on a partial set.
            foreach (string colName in geocodedColumnNames)
            {
                IDataColumn column;
                if (!dataView.TryGetColumn(colName, out column) || column == null)
                    return;
                geocodedColumns.Add(column);
            }

            // Find corresponding axis
            PlotDataAxisConfiguration correspondingAxisConfiguration = groupByAxis.Context.GetAncestor<Visualization>().DataConfiguration.AxisConfigurations.FirstOrDefault(axisConfiguration => axisConfiguration.Name == groupByAxis.Name);
            if (correspondingAxisConfiguration == null)
                return; // Should never happen

            // Secondary expressions relate the axis to the geocoding table; a null entry means
            // some level has no relation, so no valid query can be built.
            var relations = correspondingAxisConfiguration.GetSecondaryExpressions(geocodingTable.Name);
            if (relations.Any(expression => expression == null))
                return;

            // With two levels and one geocoded column the query reads: SELECT CACHED TOP(5)
            // level0, level1 FROM view WHERE ( count IS NULL ) AND { level0, level1 } NOT IN(
            // SELECT relation expressions FROM geocoding table), with every name escaped.
            StringBuilder bldr = new StringBuilder();
            bldr.Append("SELECT CACHED TOP(5) ");

            List<string> escapedLevels = new List<string>();
            // One escaped level column per axis level, qualified by the view name; the same list
            // is used in the select list and the NOT IN tuple.
            for (int i = 0; i < correspondingAxisConfiguration.LevelCount; ++i)
            {
                QualifiedName levelColumnQualifiedName = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(groupByAxis.Name, i), dataView.Name);
                escapedLevels.Add(ExpressionUtilities.EscapeQualifiedName(levelColumnQualifiedName));
            }
            bldr.Append(string.Join(", ", escapedLevels));

            bldr.AppendFormat(" FROM {0} ", ExpressionUtilities.EscapeIdentifier(dataView.Name));
            bldr.Append(" WHERE ( ");

            // Null checks on the geocoded columns are joined with OR, so one null is enough for a
            // row to qualify.
            for (int i = 0; i < geocodedColumns.Count; ++i)
            {
                IDataColumn dataColumn = geocodedColumns[i];
                if (i > 0)
                {
                    bldr.Append(" OR ");
                }
                QualifiedName geocodedColumnQualifiedName = new QualifiedName(dataColumn.Properties.Name, dataView.Name);
                bldr.AppendFormat("{0} IS NULL", ExpressionUtilities.EscapeQualifiedName(geocodedColumnQualifiedName));
            }
            bldr.Append(" ) AND ");
            bldr.Append("{ ");
            bldr.Append(String.Join(", ", escapedLevels));
            bldr.Append(" }");
            bldr.Append(" NOT IN( ");
            bldr.Append(" SELECT ");
            // The relation expressions must line up one to one with the level tuple for the NOT IN
            // comparison.
            bldr.Append(String.Join(", ", relations.Select(secondaryExpression => secondaryExpression.MatchedExpression.Expression)));
            bldr.AppendFormat(" FROM {0}", geocodingTable.NameEscapedForExpression);
            bldr.Append(')');

            string validationQuery = bldr.ToString();
            // The query helper is an iterator, so parsing and execution happen only during the
            // foreach below, which keeps both inside this try block.
            try
            {
                GlobalMethodRegistry methodRegistry = dataView.Context.GetService<GlobalMethodRegistry>();
                IDataPropertyRegistry propertyRegistry = dataView.Context.GetService<IDataPropertyRegistry>();
                CxxSession session = dataView.Context.GetService<CxxSession>();

                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
                typeCheckContext.Add(dataView);
                typeCheckContext.Add(geocodingTable);


                // Metadata covers both the view result and the geocoding table, because the query
                // reads from both.
                var metadataBuilder = new MetadataBuilder(propertyRegistry);
                metadataBuilder.Add(session, methodRegistry, dataView.GetViewHandle().ViewResult);
                metadataBuilder.Add(geocodingTable, true);
                IEnumerable<IList<DataValue>> dataValueListEnumerable = CreateAndExecuteQueryForInternalTable(validationQuery, session, typeCheckContext, metadataBuilder.Build(), dataView.Name);

                StringBuilder validationResults = new StringBuilder();
                string delimiter = String.Empty;
                // Each row's level values are joined with the level delimiter resource, and rows
                // are separated by ", ".
                foreach (IList<DataValue> dataValues in dataValueListEnumerable)
                {
                    validationResults.Append(delimiter);
                    delimiter = ", ";
                    validationResults.Append(
                        string.Join(Resources.LevelDelimiterDisplayString, dataValues.Select(dv => dv.ValidValue)));
                }
                var message = validationResults.ToString();
                if (!string.IsNullOrEmpty(message))
                {
                    viewContext.PlotIssues.ReportWithHelp(
                        Resources.WebMapChart_PlotIssues_NullGeocoding_Title,
                        Localization.Format(Resources.WebMapChart_PlotIssues_NullGeocoding_MessageFormat, message),
                        SeverityRank.Notification, Resources.WebMapChart_PlotIssues_ClickHereToConfigureGeocodingLink, new DocumentNodeHandle(layerVisualization.GeocodingAxis), string.Empty);
                }
            }
            catch (ExpressionException)
            {
                // Parse failures are logged and skipped, so a bad query never stops rendering.
                Log.ErrorFormat("Failed to parse validation query {0}", validationQuery);
            }
            catch (QueryExecutionException)
            {
                // Execution failures are likewise only logged.
                Log.ErrorFormat("Failed to execute validation query: {0}", validationQuery);
            }
            catch (CanceledException)
            {
            }
        }

        /// <summary>
        /// Parses, type-checks and runs a query as a lazy sequence of rows; nothing runs until the
        /// caller enumerates.
        /// </summary>
        private static IEnumerable<IList<DataValue>> CreateAndExecuteQueryForInternalTable(string query, CxxSession session, QualifiedTypeCheckContext typeCheckContext, Metadata metadata, string mainTableName)
        {
            var queryExpression = QueryExpressionParsed.Create(query);
            var typecheckedQuery = queryExpression.CreateTypecheckedExpression(typeCheckContext, mainTableName);

            // The execution context and row enumerator are disposed when enumeration completes or
            // the caller stops early.
            using (var context = new CxxQueryExecutionContext(session))
            {
                CxxSelectStatement queryBinding = typecheckedQuery.CreateLowLevelQuery(session, metadata, context);
                using (IEnumerator<DataValue[]> dataValueEnumerator = CxxQueryExecutorUtilities.CalculateMultipleRowsMultipleColumns(session, queryBinding, context).GetEnumerator())
                {
                    while (dataValueEnumerator.MoveNext())
                    {
                        yield return dataValueEnumerator.Current;
                    }
                }
            }
        }

        #endregion

        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }
        /// <summary>
        /// Activation needs no layer-specific handling.
        /// </summary>
        internal override void ActivateLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
        {
        }
        [Protected]
        internal override void ActiveGeocodingTableChangedCore(DataTable geocodingTable)
        {
            // Without a geocoding table or geometry column the count expression is cleared, which
            // makes both geocoding checks skip their work.
            var geometryColumn = geocodingTable != null ? GetGeometryColumn(geocodingTable) : null;
            if (geometryColumn == null)
            {
                geocodingCountColumn.Expression = string.Empty;
                return;
            }

            // The main table's geometry column is referenced by its plain escaped name, any other
            // table's by its qualified name; the result is "Count(" plus that reference plus ")".
            string columnReference = geocodingTable == this.Data.DataTableReference ? geometryColumn.NameEscapedForExpression : geometryColumn.EscapedQualifiedName;
            geocodingCountColumn.Expression = Localization.FormatInvariant("{0}({1})", "Count", columnReference);
        }
        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();
            AutoConfigureLayerVisualization();
        }
        /// <summary>
        /// Auto geocoding starts only when there is a data table that does not itself contain
        /// geometry.
        /// </summary>
        internal override void AutoConfigureWithProgress()
        {
            var table = this.Data.DataTableReference;
            if (table == null)
                return;

            if (IsGeometryTable(table))
                return;

            AutoConfigureGeocodingWithProgress(false, true, true);
        }
        /// <summary>
        /// Converts each pixel-based visual size into map units by dividing by the smaller panel
        /// side and multiplying by the larger extent span, then returns the largest. For 800x600
        /// pixels and a span of 1000: line width 2 gives 8.3, point size 4 gives 33.3, border width
        /// 1 gives 4.2, so the margin is 33.3.
        /// </summary>
        internal override double CalculateMarginToExtent(float width, float height, GeographicExtent currentExtent)
        {
            return Math.Max(
                 Math.Max(
                    LineFeatureVisualAttributes.LineWidth * 2.5 / Math.Min(width, height) * Math.Max(currentExtent.XRange.Span, currentExtent.YRange.Span), //When zooming to extent the maximum sizes of the vizs should be included.
                    PointFeatureVisualAttributes.PointSize * 5 / Math.Min(width, height) * Math.Max(currentExtent.XRange.Span, currentExtent.YRange.Span)),
                PolygonFeatureVisualAttributes.BorderWidth * 2.5 / Math.Min(width, height) * Math.Max(currentExtent.XRange.Span, currentExtent.YRange.Span));
        }
        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();
            // Clears each data-bound child, including the label column expression.
            ColorAxis.ClearDataReferences();
            GeometryByAxis.ClearDataReferences();
            LabelColumn.Expression = string.Empty;
            Details.ClearDataReferences();
        }
        /// <summary>
        /// Sets the color axis to an aggregating expression over a numeric column from the table;
        /// the set passed in is empty, so no columns are excluded.
        /// </summary>
        internal void ConfigureDefaultColorAxis(DataTable dataTable)
        {
            var colorColumns = new HashSet<DataColumn>();
            DataColumn numericColumn = ColumnCategories.FindNumericColumn(dataTable, colorColumns);
            if (numericColumn != null)
            {
                ColorAxis.PlotExpression = GetAutoConfigureAggregatingExpression(numericColumn, dataTable, ColorAxis);
            }
        }
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            // A new Guid makes each configured view name unique.
            conf.ViewName = "FeatureLayerVisualization" + Guid.NewGuid().ToString();
            conf.ColumnNamesNotUsedMessage = Resources.MapChartConfigurationError_ColumnNamesNotUsed;

            DataTable usedGeocodingTable = GeocodingConfiguration.UsedGeocodingTable;
            // Row id columns for non-master tables are generated only when a geocoding table is in
            // use and is not external.
            conf.GenerateRowIdColumnForNonMasterTables = usedGeocodingTable != null && !usedGeocodingTable.IsExternal;
        }
        /// <summary>
        /// Plot data is rebuilt when the geocoding configuration, details, color or geometry-by
        /// axis, trellis settings or any expression column under this layer changes.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);

            triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.GeocodingConfiguration));
            Details.ConfigurePlotDataTriggers(triggers);

            triggers.Add(Trigger.CreatePropertyTrigger(ColorAxis, Axis.PropertyNames.DataConfiguration));

            triggers.Add(Trigger.CreatePropertyTrigger(GeometryByAxis, Axis.PropertyNames.DataConfiguration));
            MapChart mapchart = Context.GetAncestor<MapChart>();
            triggers.Add(Trigger.CreatePropertyTrigger(mapchart, MapChart.PropertyNames.TrellisLayerReference));
            triggers.Add(Trigger.CreatePropertyTrigger(Trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.TrellisMode));
            triggers.Add(Trigger.CreateSubTreeTrigger(Trellis, typeof(Axis), Axis.PropertyNames.DataConfiguration));

            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
         }
        /// <summary>
        /// Color rules are re-evaluated when the color axis's rule triggers fire.
        /// </summary>
        internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
        {
            base.ConfigureRuleDefinitionTriggers(triggers);
            colorAxis.ConfigureRuleDefinitionTriggers(triggers);
        }
        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
        {
            base.ConfigureRuleDefinitions(configurationBuilder);
            ColorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
        }

        /// <summary>
        /// Yields the color axis coloring as the single coloring.
        /// </summary>
        IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
        {
            yield return colorAxis.Coloring;
        }

        /// <summary>
        /// Reports at most one of two warnings: unconfigured geocoding with no automatic fix (only
        /// when the map chart shows geocoding warnings), or invalid geocoding for which automatic
        /// geocoding can be applied.
        /// </summary>
        internal override void GenerateLayerVisualizationIssues(VisualizationIssueCollection layerIssues)
        {
            base.GenerateLayerVisualizationIssues(layerIssues);
            if (!GeocodingConfiguration.IsValid && !this.CanApplyAutomaticGeocoding &&
                Context.GetAncestor<MapChart>().ShowGeocodingWarnings)
            {
                layerIssues.ReportWithHelp(Localization.Format(Resources.WebMarkerLayerIncorrectConfigurationTitle,
                                                              Title),
                                          Localization.Format(Resources.WebFeatureLayerGeocodingHasNotBeenConfigured),
                                          SeverityRank.Warning,
                                          Resources.WebFeatureLayerConfigureGeocoding,
                                          new DocumentNodeHandle(this), string.Empty);
            }
            else if (!GeocodingConfiguration.IsValid && this.CanApplyAutomaticGeocoding)
            {
                // Reported whether or not the map chart shows geocoding warnings.
                layerIssues.ReportWithHelp(
                    Localization.Format(Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_TitleFormat, Title),
                    Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_Message,
                    SeverityRank.Warning,
                    Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_Action,
                    new DocumentNodeHandle(this), string.Empty);
            }
        }
        /// <summary>
        /// Returns null when there is nothing to label: invalid layer, no data table, an empty
        /// limiting set, labels turned off, or configured but invalid geocoding.
        /// </summary>
        internal override JsonBundle GenerateLayerVisualizationPanelLabels(Plot2dViewContext viewContext, Plot2dPanel panel, IndexSet limitingSet = null)
        {
            if (!IsValid || this.Data.DataTableReference == null || (limitingSet != null && limitingSet.IsEmpty) || LabelVisibility == LabelVisibility.None || (GeocodingConfiguration.IsConfiguredForGeocoding && !GeocodingConfiguration.IsValid))
            {
                return null;
            }
            FeatureLayerViewContext featureLayerViewContext = CreateFeatureLayerViewContext(viewContext, panel);
            // Shifts the transformation by the panel's inner origin so labels land in panel
            // coordinates.
            featureLayerViewContext.MapCrsToGdiTransformation.TranslateUnscaled(panel.InnerBounds.Location.X, panel.InnerBounds.Location.Y);

            GeometryRendererContext geometryRendererContext = CreateMapRendererContext(featureLayerViewContext.UsedFeatureTable, featureLayerViewContext, panel);

            return GeometryRenderer.GenerateLabels(this, viewContext, geometryRendererContext, featureLayerViewContext.IsInteractiveLayer, limitingSet);
        }
        /// <summary>
        /// Builds one tooltip list per marked row in the plot data view, checking for cancellation
        /// and reporting progress after each.
        /// </summary>
        internal override void GeneratePlotDetails(Plot2dViewContext viewContext, IList<IList<IPlotDetail>> toolTips)
        {
            DataView2WithHierarchies dataView = PlotDataModel.View;
            if (dataView == null) return;

            DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataView);

            // The view exposes a marking column; only rows where it is true produce details.
            IDataColumn markingDataColumn = dataView.GetColumn("__Marking__");
            ExpressionCursor<bool> markingCursor = cursorBuilder.Create<bool>(markingDataColumn);

            DetailsCursor detailsCursor = new DetailsCursor(GetDetails().GetDetailGenerators(cursorBuilder));
            detailsCursor.ViewContext = viewContext;

            using (DataRowCursor2 cursor = cursorBuilder.Build())
            {
                while (cursor.MoveNext())
                {
                    if (markingCursor.CurrentValue)
                    {
                        List<IPlotDetail> columns = new List<IPlotDetail>();
                        detailsCursor.ForCurrent(columns.Add);
                        toolTips.Add(columns);

                        ProgressService.CurrentProgress.CheckCancel();
                        ProgressService.CurrentProgress.TryReportProgress();
                    }
                }
            }
        }
        /// <summary>
        /// Adds the color and geometry-by axes to the base axes.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            IList<IDataAxis> axes = base.GetAxes();
            axes.Add(ColorAxis.DataConfiguration);
            axes.Add(geometryByAxis.DataConfiguration);
            return axes;
        }
        /// <summary>
        /// Zoom uses no data axes.
        /// </summary>
        internal override IZoomable[] GetAxesForZoom()
        {
            //there are no axes used in the rendering
            return Array.Empty<IZoomable>();
        }
        /// <summary>
        /// Legend order follows the order of these calls, ending with the filter rule item.
        /// </summary>
        [Protected]
        internal override void GetDefaultLegendItemsForLayer(IList<LegendItem> items)
        {
            base.GetDefaultLegendItemsForLayer(items);
            items.Add(Data.FilteringsLegendItem);
            items.Add(Data.DataTableLegendItem);
            items.Add(Data.MarkingLegendItem);
            items.Add(GeometryByAxis.LegendItem);
            items.Add(ColorAxis.LegendItem);

            AddFilterRuleLegendItem(items);
        }
        internal override Details GetDetails()
        {
            return details;
        }
        /// <summary>
        /// The count column and label column are appended to the base expression columns so they
        /// exist in the plot data view.
        /// </summary>
        internal override IList<IExpressionColumn> GetExpressionColumns()
        {
            IList<IExpressionColumn> expressionColumns = base.GetExpressionColumns();
            expressionColumns.Add(geocodingCountColumn);
            expressionColumns.Add(LabelColumn.DataConfiguration);

            var detailList = Details;
            if (detailList != null)
            {
                detailList.AddExpressionColumns(expressionColumns);
            }

            return expressionColumns;
        }
        /// <summary>
        /// Fires when the runtime extent property changes.
        /// </summary>
        internal override Trigger GetExtentTrigger()
        {
            return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ExtentRuntime);
        }
        /// <summary>
        /// The geocoding configuration is re-evaluated when the geometry-by axis's data
        /// configuration changes.
        /// </summary>
        internal override Trigger GetGeocodingConfigurationTriggerCore()
        {
            return Trigger.CreatePropertyTrigger(GeometryByAxis, Axis.PropertyNames.DataConfiguration);
        }
        /// <summary>
        /// Only a geometry column is required of a geocoding table.
        /// </summary>
        internal override IEnumerable<MapDataSourceColumn> GetGeocodingTableExpectedMapColumnTypes()
        {
            return new MapDataSourceColumn[] { MapDataSourceColumn.Geometry};
        }
        /// <summary>
        /// The view extent resets when the layer's data table changes.
        /// </summary>
        internal override Trigger GetResetViewExtentTrigger()
        {
            return Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference);
        }

        /// <summary>
        /// Both x and y ranges recompute when the data table or geocoding configuration changes.
        /// </summary>
        private static Trigger CreateRangeTrigger(DocumentNode node)
        {
            FeatureLayerVisualization testee = (FeatureLayerVisualization)node;
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(testee.Data, VisualizationData.PropertyNames.DataTableReference),
                Trigger.CreatePropertyTrigger(testee, LayerVisualization.PropertyNames.GeocodingConfiguration)
                );
        }
        static readonly StatelessDependencyDeclarer RangeTrigger = CreateRangeTrigger;

        /// <summary>
        /// Uses the smallest value of the x minimum column and the largest of the x maximum column;
        /// invalid when either column is missing or has no valid value.
        /// </summary>
        static readonly StatelessPropertyComputer<Range> XRangeCompute = node =>
        {
            var testee = (FeatureLayerVisualization)node;
            DataColumn xMin = testee.GeometryXMinColumn;
            DataColumn xMax = testee.GeometryXMaxColumn;

            if (xMin != null && xMax != null)
            {
                DataValue xMinValue = xMin.RowValues.GetMinValue();
                DataValue xMaxValue = xMax.RowValues.GetMaxValue();

                if (xMinValue.HasValidValue && xMaxValue.HasValidValue)
                    return new Range((double)xMinValue.ValidValue, (double)xMaxValue.ValidValue);
            }
            return Range.InvalidRange;
        };

        #region Ranges
        /// <summary>
        /// Mirrors XRangeCompute for the y minimum and maximum columns.
        /// </summary>
        private static readonly Elteno.Dxp.Framework.DocumentModel.StatelessPropertyComputer<Elteno.Dxp.Data.Range> YRangeCompute = node =>
        {
            var testee = (FeatureLayerVisualization)node;
            DataColumn yMin = testee.GeometryYMinColumn;
            DataColumn yMax = testee.GeometryYMaxColumn;

            if (yMin != null && yMax != null)
            {
                DataValue yMinValue = yMin.RowValues.GetMinValue();
                DataValue yMaxValue = yMax.RowValues.GetMaxValue();

                if (yMinValue.HasValidValue && yMaxValue.HasValidValue)
                    return new Range((double)yMinValue.ValidValue, (double)yMaxValue.ValidValue);
            }
            return Range.InvalidRange;
        };
        #endregion
        #region Internal properties
        /// <summary>
        /// The extent recomputes when plot values, the geocoding axis, the reset-extent flag, the
        /// map chart transform or the layer projection change.
        /// </summary>
        private static Trigger ExtentTrigger_(DocumentNode node)
        {
            var testee = (FeatureLayerVisualization)node;
            MapChart mapChart = testee.Context.GetAncestor<MapChart>();
            MapChartLayer mapChartLayer = testee.Context.GetAncestor<MapChartLayer>();
            return Trigger.CreateCompositeTrigger(
                testee.PlotDataModel.ValuesTrigger,
                Trigger.CreatePropertyTrigger(testee.GeocodingAxis, Axis.PropertyNames.DataConfiguration),
                Trigger.CreatePropertyTrigger(testee, LayerVisualization.PropertyNames.ResetViewExtent),
                Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.Transform),
                Trigger.CreatePropertyTrigger(mapChartLayer, MapChartLayer.PropertyNames.Projection)
            );
        }
        /// <summary>
        /// The geometry column id recomputes when the active geocoding table's column collection
        /// changes, and the trigger follows whichever table is active.
        /// </summary>
        private static Trigger GeometryColumnTrigger_(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger<DataTable>(node, LayerVisualization.PropertyNames.ActiveGeocodingTableReference,
                table => Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items));
        }
        /// <summary>
        /// Without geocoding, the extent comes from the data table's min/max columns; with
        /// geocoding, it is the union of the bounding boxes of all geometries. Both results are
        /// transformed by the map chart transform.
        /// </summary>
        static readonly StatelessPropertyComputer<GeographicExtent> ExtentCompute = node =>
        {
            var testee = (FeatureLayerVisualization)node;

            MapChart mapChart = testee.Context.GetAncestor<MapChart>();
            if (!testee.GeocodingConfiguration.IsConfiguredForGeocoding)
            {
                var extentFromTable = testee.CalculateExtentFromTable();
                return extentFromTable.Transform(mapChart.Transform);
            }
            else
            {
                var geocodingTable = testee.GeocodingConfiguration.UsedGeocodingTable;
                if (geocodingTable != null)
                {
                    // No geometry column in the geocoding table yields an invalid extent.
                    GeometryRendererContext mapRendererContext = testee.CreateNonVisualGeometryRendererContext(geocodingTable);
                    if (mapRendererContext == null)
                        return GeographicExtent.CreateInvalid(testee.Projection);

                    // Enumerates all geometries at the renderer's LEVELCOUNT level, in any marked
                    // state, without a view context.
                    var gdiBoxes = from geometry in GeometryRenderer.EnumerateGeometries(mapRendererContext, GeometryRenderer.LEVELCOUNT,
                                    testee, null, GeometryRenderer.MarkedState.Any, null, false)
                                   select geometry.RenderableGeometry.BoundingBox;

                    GeographicExtent result = GeographicExtent.CreateInvalid(testee.Projection);
                    bool hasItems = false;
                    foreach (RectangleF rect in gdiBoxes)
                    {
                        result = result.Union(rect);
                        hasItems = true;
                    }

                    // With no geometries the extent stays invalid rather than transforming the
                    // empty union.
                    if (!hasItems) return GeographicExtent.CreateInvalid(testee.Projection);
                    return result.Transform(mapChart.Transform);
                }
                else
                {
                    return GeographicExtent.CreateInvalid(testee.Projection);
                }
            }
        };
        static readonly StatelessDependencyDeclarer ExtentTrigger = ExtentTrigger_;

        static readonly StatelessDependencyDeclarer GeometryColumnTrigger = GeometryColumnTrigger_;
        /// <summary>
        /// Takes the first column matching the geometry type in the active geocoding table.
        /// </summary>
        static readonly StatelessPropertyComputer<Guid> GeometryColumnCompute = node => FindMapColumnId(((FeatureLayerVisualization)node).ActiveGeocodingTableReference, MapDataSourceColumn.Geometry);

        /// <summary>
        /// Resets the render cache when the active table's row count, the count column's
        /// configuration or the simplification threshold changes.
        /// </summary>
        static readonly StatelessDependencyDeclarer RenderCacheTrigger = node =>
        {
            FeatureLayerVisualization testee = (FeatureLayerVisualization)node;

            Trigger mutableTableRowCountTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(testee, PropertyNames.ActiveGeocodingTableReference, DataTable.PropertyNames.RowCount);
            Trigger validationCountChangedTrigger = Trigger.CreatePropertyTrigger(testee.geocodingCountColumn, ExpressionColumn.PropertyNames.DataConfiguration);
            Trigger simplificationThresholdTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.GeometrySimplificationThreshold);

            return Trigger.CreateCompositeTrigger(new Trigger[] {mutableTableRowCountTrigger, validationCountChangedTrigger, simplificationThresholdTrigger});
            };

        /// <summary>
        /// Ignores the node and returns a new empty cache, so each trigger firing discards all
        /// cached geometries.
        /// </summary>
        static readonly StatelessPropertyComputer<ImmutableObjectCache<string, WebRenderableGeometry>> RenderCacheCompute = node => new ImmutableObjectCache<string, WebRenderableGeometry>(false);

        /// <summary>
        /// Adds a detail item for the geometry-by axis and then one for the color axis, in that
        /// order.
        /// </summary>
        private void InitDetailsItems()
        {
            details.Items.AddNamedItem(new AxisDetailItem(geometryByAxis));
            details.Items.AddNamedItem(new AxisDetailItem(ColorAxis));
        }

        /// <summary>
        /// Returns an extent in the layer projection only when all four range columns exist and
        /// each has a valid min or max; otherwise an invalid extent.
        /// </summary>
        private GeographicExtent CalculateExtentFromTable()
        {
            DataColumn xMinColumn, xMaxColumn, yMinColumn, yMaxColumn;
            if (GetRangesColumns(out xMinColumn, out xMaxColumn, out yMinColumn, out yMaxColumn))
            {
                DataValue xMinValue = xMinColumn.RowValues.GetMinValue();
                DataValue yMinValue = yMinColumn.RowValues.GetMinValue();
                DataValue xMaxValue = xMaxColumn.RowValues.GetMaxValue();
                DataValue yMaxValue = yMaxColumn.RowValues.GetMaxValue();

                if (xMinValue.HasValidValue && xMaxValue.HasValidValue && yMinValue.HasValidValue && yMaxValue.HasValidValue)
                {
                    double xMin = (double)xMinValue.ValidValue;
                    double xMax = (double)xMaxValue.ValidValue;
                    double yMin = (double)yMinValue.ValidValue;
                    double yMax = (double)yMaxValue.ValidValue;
                    return GeographicExtent.Create(Projection, xMin, yMin, xMax, yMax);
                }
            }
            return GeographicExtent.CreateInvalid(Projection);
        }

        /// <summary>
        /// Builds the per-panel view context and registers it with the view context items, where
        /// mark, pick and highlight later look it up.
        /// </summary>
        private FeatureLayerViewContext CreateFeatureLayerViewContext(Plot2dViewContext viewContext, Plot2dPanel panel)
        {
            MapChart mapChart = Context.GetAncestor<MapChart>();

            // Converts from the layer projection to the map chart projection, applying the chart
            // transform matrix.
            CrsTransformation crsTrans = new CrsTransformation(Projection, mapChart.Projection, mapChart.Transform.ToMatrix());

            // Use the drawing area, not the whole panel. The drawing area is the relevant area of the UI element.
            float areaWidth = panel.InnerBounds.Width;
            float areaHeight = panel.InnerBounds.Height;
            SizeF drawingSize = new SizeF(areaWidth, areaHeight);
            // The view-to-device transformation covers the visible extent over the inner drawing
            // area; post-multiplying by the device-to-GDI transform gives map CRS to GDI
            // coordinates.
            Matrix2D viewToGdiTransformation = MapChart.CreateRawDeviceTransformation(viewContext.Items.MapChartViewContext.ActualViewExtent,
                areaWidth, areaHeight);

            Matrix2D rawDeviceToGdiTransformation = MapChart.CreateRawDeviceToGdiTransform(areaHeight);
            viewToGdiTransformation.PostMultiply(rawDeviceToGdiTransformation);
            Matrix2D mapCrsToGdiTransformation = viewToGdiTransformation;

            bool isConfiguredForGeocoding = GeocodingConfiguration.IsConfiguredForGeocoding;
            bool geocodingConfigurationIsValid = GeocodingConfiguration.IsValid;
            // Artifacts come from the geocoding table when geocoding is configured, otherwise from
            // the layer's own data table.
            DataTable artifactsTable = isConfiguredForGeocoding ? GeocodingConfiguration.UsedGeocodingTable : Data.DataTableReference;
            bool isInteractiveLayer = (mapChart.InteractiveLayerVisualization == this);
            FeatureLayerViewContext context = new FeatureLayerViewContext(drawingSize, crsTrans, mapCrsToGdiTransformation, 
                isConfiguredForGeocoding, geocodingConfigurationIsValid, artifactsTable, isInteractiveLayer);
            viewContext.Items.AddMapChartLayerViewContext(Context.GetAncestor<MapChartLayer>(), panel, context);
            return context;
        }
        /// <summary>
        /// Collects line width, point size, border width and border color for the renderer.
        /// </summary>
        private FeatureRenderingInfo CreateFeatureRenderingInfo()
        {
            return new FeatureRenderingInfo(LineFeatureVisualAttributes.LineWidth, PointFeatureVisualAttributes.PointSize,
                    PolygonFeatureVisualAttributes.BorderWidth, ColorInfo.FromColor(PolygonFeatureVisualAttributes.BorderColor));
        }
        /// <summary>
        /// Resolves every geometry-related column by name, using an empty name for missing ones,
        /// and builds a renderer context bound to this panel's rows and transformations.
        /// </summary>
        private GeometryRendererContext CreateMapRendererContext(DataTable geometriesTable, FeatureLayerViewContext featureLayerViewContext, Plot2dPanel panel)
        {
            DataColumn geometryColumn = GetGeometryColumn(geometriesTable);
            string geometryColumnName = geometryColumn != null ? geometryColumn.Name : String.Empty;

            DataColumn xCenterColumn = GetXCenterColumn(geometriesTable);
            string xCenterColumnName = xCenterColumn != null ? xCenterColumn.Name : String.Empty;

            DataColumn yCenterColumn = GetYCenterColumn(geometriesTable);
            string yCenterColumnName = yCenterColumn != null ? yCenterColumn.Name : String.Empty;

            DataColumn xMinColumn = GetXMinColumn(geometriesTable);
            string xMinColumnName = xMinColumn != null ? xMinColumn.Name : String.Empty;

            DataColumn xMaxColumn = GetXMaxColumn(geometriesTable);
            string xMaxColumnName = xMaxColumn != null ? xMaxColumn.Name : String.Empty;

            DataColumn yMinColumn = GetYMinColumn(geometriesTable);
            string yMinColumnName = yMinColumn != null ? yMinColumn.Name : String.Empty;

            DataColumn yMaxColumn = GetYMaxColumn(geometriesTable);
            string yMaxColumnName = yMaxColumn != null ? yMaxColumn.Name : String.Empty;

            var box = panel.ViewContext.ContainerBox;
            var dataIsInMainTable = geometriesTable == Data.DataTableReference;

            return new GeometryRendererContext(this.PlotDataModel, panel.GetPanelRows(this),
                featureLayerViewContext.MapCrsToGdiTransformation, featureLayerViewContext.CrsTransformation, panel, this.ColorAxis, GeometryByAxis, 
                geometriesTable, dataIsInMainTable, geometryColumnName, xCenterColumnName, yCenterColumnName, xMinColumnName, xMaxColumnName,
                yMinColumnName, yMaxColumnName, MarkedColorEffect,
                GetUnmarkedColorEffect(box), GetMarkedOutlineColorEffect(box), EditLabelPositionsMode,
                CreateFeatureRenderingInfo());
        }
        /// <summary>
        /// Panel-free variant used for extent computation; returns null without a geometry column
        /// and passes an identity matrix and no panel rows or CRS transformation.
        /// </summary>
        private GeometryRendererContext CreateNonVisualGeometryRendererContext(DataTable geometriesTable)
        {
            DataColumn geometryColumn = GetGeometryColumn(geometriesTable);
            if (geometryColumn == null)
                return null;
            string geometryColumnName = geometryColumn.Name;

            DataColumn xCenterColumn = GetXCenterColumn(geometriesTable);
            string xCenterColumnName = xCenterColumn != null ? xCenterColumn.Name : String.Empty;

            DataColumn yCenterColumn = GetYCenterColumn(geometriesTable);
            string yCenterColumnName = yCenterColumn != null ? yCenterColumn.Name : String.Empty;

            DataColumn xMinColumn = GetXMinColumn(geometriesTable);
            string xMinColumnName = xMinColumn != null ? xMinColumn.Name : String.Empty;

            DataColumn xMaxColumn = GetXMaxColumn(geometriesTable);
            string xMaxColumnName = xMaxColumn != null ? xMaxColumn.Name : String.Empty;

            DataColumn yMinColumn = GetYMinColumn(geometriesTable);
            string yMinColumnName = yMinColumn != null ? yMinColumn.Name : String.Empty;

            DataColumn yMaxColumn = GetYMaxColumn(geometriesTable);
            string yMaxColumnName = yMaxColumn != null ? yMaxColumn.Name : String.Empty;


            // No panel exists here, so the color effects use a box path built from this layer.
            Box box = Box.CreatePath(ContainmentModel.VisualContent, this);
            var dataIsInMainTable = geometriesTable == Data.DataTableReference;
            return new GeometryRendererContext(this.PlotDataModel, null, new Matrix2D(), null, null, this.ColorAxis,
                GeometryByAxis, geometriesTable, dataIsInMainTable, geometryColumnName, xCenterColumnName,
                yCenterColumnName,  xMinColumnName,  xMaxColumnName,  yMinColumnName,  yMaxColumnName, 
                MarkedColorEffect, GetUnmarkedColorEffect(box), GetMarkedOutlineColorEffect(box), EditLabelPositionsMode, CreateFeatureRenderingInfo());
        }
        /// <summary>
        /// Returns the first column of the feature table with the given data type whose column type
        /// id equals the requested name, ignoring case, or Guid.Empty.
        /// </summary>
        private Guid FindMapColumn(string mapColumnType, DataType dataType)
        {
            if (FeatureDataTable == null) return Guid.Empty;

            foreach (var dataColumn in FeatureDataTable.Columns)
            {
                if (dataColumn.DataType == dataType && dataColumn.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
                {
                    string columnTypeName = (string)dataColumn.Properties.GetProperty("MapChart.ColumnTypeId");
                    if (string.Equals(mapColumnType, columnTypeName, StringComparison.OrdinalIgnoreCase))
                    {
                        return dataColumn.Id;
                    }
                }
            }
            return Guid.Empty;
        }
        /// <summary>
        /// Looks up the four bounding columns in the data table or the geocoding table and returns
        /// true only when all four were found.
        /// </summary>
        private bool GetRangesColumns(out DataColumn xMinColumn, out DataColumn xMaxColumn, out DataColumn yMinColumn, out DataColumn yMaxColumn)
        {
            xMinColumn = xMaxColumn = yMinColumn = yMaxColumn = null;
            
            if (!GeocodingConfiguration.IsConfiguredForGeocoding)
            {
                if (this.Data.DataTableReference != null)
                {
                    Guid xMinColId = FindMapColumnId(this.Data.DataTableReference, MapDataSourceColumn.XMin);
                    this.Data.DataTableReference.Columns.TryGetValue(xMinColId, out xMinColumn);

                    Guid xMaxColId = FindMapColumnId(this.Data.DataTableReference, MapDataSourceColumn.XMax);
                    this.Data.DataTableReference.Columns.TryGetValue(xMaxColId, out xMaxColumn);

                    Guid yMinColId = FindMapColumnId(this.Data.DataTableReference, MapDataSourceColumn.YMin);
                    this.Data.DataTableReference.Columns.TryGetValue(yMinColId, out yMinColumn);

                    Guid yMaxColId = FindMapColumnId(this.Data.DataTableReference, MapDataSourceColumn.YMax);
                    this.Data.DataTableReference.Columns.TryGetValue(yMaxColId, out yMaxColumn);
                }
            }
            else
            {
                DataTable geocodingTable = GeocodingConfiguration.UsedGeocodingTable;
                if (geocodingTable != null)
                {
                    Guid xMinColId = FindMapColumnId(geocodingTable, MapDataSourceColumn.XMin);
                    geocodingTable.Columns.TryGetValue(xMinColId, out xMinColumn);

                    Guid xMaxColId = FindMapColumnId(geocodingTable, MapDataSourceColumn.XMax);
                    geocodingTable.Columns.TryGetValue(xMaxColId, out xMaxColumn);

                    Guid yMinColId = FindMapColumnId(geocodingTable, MapDataSourceColumn.YMin);
                    geocodingTable.Columns.TryGetValue(yMinColId, out yMinColumn);

                    Guid yMaxColId = FindMapColumnId(geocodingTable, MapDataSourceColumn.YMax);
                    geocodingTable.Columns.TryGetValue(yMaxColId, out yMaxColumn);
                }
            }

            return xMinColumn != null && xMaxColumn != null && yMinColumn != null && yMaxColumn != null;
        }
        /// <summary>
        /// Registers each runtime property with its trigger and computer; x and y ranges share one
        /// trigger.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<GeographicExtent> extent, out RuntimeProperty<Guid> geometryColumnId, out RuntimeProperty<ImmutableObjectCache<string, WebRenderableGeometry>> renderCache, out RuntimeProperty<Range> xRangeProperty, out RuntimeProperty<Range> yRangeProperty)
        {
            CreateRuntimeProperty(PrivatePropertyNames.ExtentRuntime, out extent, ExtentTrigger, ExtentCompute);
            CreateRuntimeProperty(PrivatePropertyNames.GeometryColumn, out geometryColumnId, GeometryColumnTrigger, GeometryColumnCompute);
            CreateRuntimeProperty(PrivatePropertyNames.RenderCache, out renderCache, RenderCacheTrigger, RenderCacheCompute);

            CreateRuntimeProperty(PrivatePropertyNames.XRange, out xRangeProperty, RangeTrigger, XRangeCompute);
            CreateRuntimeProperty(PrivatePropertyNames.YRange, out yRangeProperty, RangeTrigger, YRangeCompute);
        }
        /// <summary>
        /// Draws labels for the panel's rows, optionally limited to a given set, skipping any label
        /// whose box would overlap one already drawn.
        /// </summary>
        private void RenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet optionalLimitingSet)
        {
            if (LabelVisibility == LabelVisibility.None || EditLabelPositionsMode)
            {
                return; // When in edit mode, we need to hide the labels, otherwise it's not possible to drag around the geometries, since the drag handler gets hijacked by the label behavior
            }
            if (this.LabelColumn.Column == null)
            {
                return;
            }

            FeatureLayerViewContext featureLayerViewContext = CreateFeatureLayerViewContext(viewContext, panel);
            Matrix2D transformToUse = featureLayerViewContext.MapCrsToGdiTransformation;
            transformToUse.TranslateUnscaled(panel.InnerBounds.Location.X, panel.InnerBounds.Location.Y);

            GeometryRendererContext geometryRendererContext = CreateMapRendererContext(featureLayerViewContext.UsedFeatureTable, featureLayerViewContext, panel);

            // With a limiting set only rows in both sets are labelled; an empty result exits
            // early.
            IndexSet usedSet = (optionalLimitingSet == null)?panel.GetPanelRows(this) : IndexSet.And(optionalLimitingSet, panel.GetPanelRows(this));
            if (usedSet.IsEmpty)
                return;

            ChunkedList<GeometryRenderer.GeometryLabel> generatedLabels = new ChunkedList<GeometryRenderer.GeometryLabel>();

            // Marked labels are collected first, so under overlap culling they claim space before
            // unmarked labels.
            if (LabelVisibility == LabelVisibility.All)
            {
                generatedLabels.AddRange(GeometryRenderer.EnumerateLayerLabels(this, geometryRendererContext, GeometryRenderer.MarkedState.OnlyMarked, usedSet, viewContext));
                generatedLabels.AddRange(GeometryRenderer.EnumerateLayerLabels(this, geometryRendererContext, GeometryRenderer.MarkedState.OnlyUnmarked, usedSet, viewContext));
            }
            else if (LabelVisibility == LabelVisibility.Marked)
            {
                // Under Marked visibility only the interactive layer draws labels.
                if (featureLayerViewContext.IsInteractiveLayer)
                {
                    generatedLabels.AddRange(GeometryRenderer.EnumerateLayerLabels(this, geometryRendererContext, GeometryRenderer.MarkedState.OnlyMarked, usedSet, viewContext));
                }
            }

            if (generatedLabels.Count == 0) return;

            // Tracks occupied label areas within the panel's inner bounds.
            QuadTreeCulling quadTreeCulling = new QuadTreeCulling(panel.InnerBounds);

            using (Timing.BeginBlock("WebFeaturLayer.RenderPanelLabels.RenderLoop"))
            {
                using (ctx.GraphicsSettingsSnapshot())
                {
                    using (ctx.UseNewStringFormat(true))
                    {
                        using (ctx.UseFont(LabelFontInternal))
                        {
                            foreach (GeometryRenderer.GeometryLabel geometryLabel in generatedLabels)
                            {
                                string labelToDraw = geometryLabel.Label;
                                var stringSize = ctx.MeasureString(labelToDraw, 0);

                                PointD crsCenterPoint;
                                geometryRendererContext.CrsTransformation.Transform(geometryLabel.CenterPoint, out crsCenterPoint);
                                PointD centerPointToDraw = transformToUse.TransformPointD(crsCenterPoint);

                                // Centres the text box on the transformed point: a 40 by 12 label
                                // at (100, 50) gets the box (80, 44, 40, 12).
                                centerPointToDraw.X -= stringSize.Width / 2f;
                                centerPointToDraw.Y -= stringSize.Height / 2f;

                                Rectangle stringBoundingBox = new Rectangle((int)centerPointToDraw.X, (int)centerPointToDraw.Y, (int)stringSize.Width, (int)stringSize.Height);

                                // Only a box that does not overlap a drawn label is rendered, and
                                // its space is then reserved.
                                if (quadTreeCulling.IsSpaceAvailable(stringBoundingBox))
                                {
                                    quadTreeCulling.RemoveSpace(stringBoundingBox);

                                    ctx.RenderMultilineStringAsLines(labelToDraw, stringBoundingBox, ColorInfo.White, ctx.Font.Height,
                                        (ttfcolor, str, boundingBox) =>
                                        {
                                            Rectangle rounded = new Rectangle((int)boundingBox.X, (int)boundingBox.Y, (int)Math.Ceiling(boundingBox.Width), (int)Math.Ceiling(boundingBox.Height));
                                            ctx.DrawStringWithSimpleGlow(GlobalColors.DefaultTextColor, ColorInfo.White, str, rounded);
                                        }
                                        );
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a picked screen point back to map CRS through the inverted CRS-to-GDI
        /// transformation.
        /// </summary>
        private static PointF ReverseTransformPickedPoint(Plot2dPickInfo pickInfo, Matrix2D crsToGdiTransform)
        {
            Matrix2D gdiToMapCrsTransform = crsToGdiTransform.Clone();
            gdiToMapCrsTransform.Invert();

            PointF gdiPoint = pickInfo.Position;
            PointF mapPoint = gdiToMapCrsTransform.TransformPointF(gdiPoint);
            return mapPoint;
        }
        private static IEnumerable<PointF> ReverseTransformPickedPointWithMargin(Plot2dPickInfo pickInfo, Matrix2D crsToGdiTransform)
        {
            PointF gdiPoint = pickInfo.Position;
            RectangleF gdiPointRect = new RectangleF(gdiPoint, SizeF.Empty);
            // Inflating by 2 on every side gives a 4 by 4 pixel square around the pick point,
            // whose corners are returned in map CRS.
            gdiPointRect.Inflate(2, 2);

            Matrix2D gdiToMapCrsTransform = crsToGdiTransform.Clone();
            gdiToMapCrsTransform.Invert();

            PointF topLeft = gdiToMapCrsTransform.TransformPointF(new PointF(gdiPointRect.Left, gdiPointRect.Top));
            PointF topRight = gdiToMapCrsTransform.TransformPointF(new PointF(gdiPointRect.Right, gdiPointRect.Top));
            PointF bottomRight = gdiToMapCrsTransform.TransformPointF(new PointF(gdiPointRect.Right, gdiPointRect.Bottom));
            PointF bottomLeft = gdiToMapCrsTransform.TransformPointF(new PointF(gdiPointRect.Left, gdiPointRect.Bottom));

            yield return topLeft;
            yield return topRight;
            yield return bottomRight;
            yield return bottomLeft;
        }
        /// <summary>
        /// Maps the marking polygon to map CRS, using the bounding box corners when no polygon
        /// vertices were given.
        /// </summary>
        private static IEnumerable<PointF> ReverseTransformMarkedPolygon(Plot2dMarkInfo markInfo, Matrix2D crsToGdiTransform)
        {
            Matrix2D gdiToMapCrsTransform = crsToGdiTransform.Clone();
            gdiToMapCrsTransform.Invert();

            // Map the polygon or bounding box to the map CRS
            if (markInfo.Bounds == null || markInfo.Bounds.Count == 0)
            {
                yield return gdiToMapCrsTransform.TransformPointF(new PointF(markInfo.BoundingBox.Left, markInfo.BoundingBox.Top));
                yield return gdiToMapCrsTransform.TransformPointF(new PointF(markInfo.BoundingBox.Right, markInfo.BoundingBox.Top));
                yield return gdiToMapCrsTransform.TransformPointF(new PointF(markInfo.BoundingBox.Right, markInfo.BoundingBox.Bottom));
                yield return gdiToMapCrsTransform.TransformPointF(new PointF(markInfo.BoundingBox.Left, markInfo.BoundingBox.Bottom));
            }
            else
            {
                foreach (PointF point in markInfo.Bounds)
                    yield return gdiToMapCrsTransform.TransformPointF(point);
            }
        }
        #endregion
        /// <summary>
        /// For the trellis layer not yet trellising, switches to panels and applies selections on
        /// the panel axis; otherwise applies them to the color axis only when it is empty.
        /// </summary>
        internal override void HandleMultipleSelectionsCore()
        {
            MapChart mapChart = Context.GetAncestor<MapChart>();
            if (mapChart.TrellisLayerReference != null && mapChart.TrellisLayerReference.Visualization == this && !this.Trellis.IsTrellising)
            {
                this.Trellis.TrellisMode = TrellisMode.Panels;
                ApplySelectionsOnAxis(Trellis.PanelAxis);
            }
            else
            {
                if (this.ColorAxis.PlotExpression.IsEmpty)
                {
                    ApplySelectionsOnAxis(ColorAxis);
                }
            }
        }
        internal override void InitLayerVisualizationViewContext(Plot2dViewContext viewContext)
        {
        }
        /// <summary>
        /// Copies pre-6.5 settings into this layer's existing attribute objects and properties
        /// instead of replacing them.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void InitializeFromPre65(LineFeatureVisualAttributes lineFeatureVisualAttributes, PointFeatureVisualAttributes pointFeatureVisualAttributes, 
            PolygonFeatureVisualAttributes polygonFeatureVisualAttributes, SfFont labelFont, LabelVisibility labelVisibility, MovedMapLabelsDictionary movedMapLabelsDictionary)
        {
            this.lineFeatureVisualAttributes.InitializeFromPre65(lineFeatureVisualAttributes);
            this.pointFeatureVisualAttributes.InitializeFromPre65(pointFeatureVisualAttributes);
            this.polygonFeatureVisualAttributes.InitializeFromPre65(polygonFeatureVisualAttributes);
            LabelFontInternal = labelFont;
            this.labelVisibility.Value = labelVisibility;
            this.movedMapLabelsDictionary.Value.InitializeFromPre65(movedMapLabelsDictionary);
        }

        internal override void LayoutLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
        {
            // we don't do any extra layout on MapChart layer visualizations
        }
        internal override void LogRendering()
        {
            CorePerformanceCounters.Visualization.IncreaseMapChartFeatureLayerRenderCount();
        }
        /// <summary>
        /// Marks every row whose geometry intersects the marking polygon, using the view context
        /// registered during rendering; without it nothing is marked.
        /// </summary>
        internal override void MarkLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
        {
            FeatureLayerViewContext context = viewContext.Items.GetMapChartLayerViewContext(Context.GetAncestor<MapChartDataLayer>(), panel) as FeatureLayerViewContext;

            if (context == null)
                return;

            var view = PlotDataModel.View;
            if (view == null) return;

            Plot2dMarkInfo marked = new Plot2dMarkInfo(view, markInfo.Bounds, markInfo.AlternativeMarking, markInfo.AlongAxisMarking);
            marked.BoundingBox = markInfo.BoundingBox;

            // Converted once, before the loop, since every geometry is tested against the same
            // vertices.
            var markedVerticesInMapCrs = ReverseTransformMarkedPolygon(markInfo, context.MapCrsToGdiTransformation).ToArray();


            MapChart mapChart = Context.GetAncestor<MapChart>();
            // The level key selects geometry detail for the current view, projection, panel size,
            // transform and render purpose.
            long levelKey = GeometryRenderer.GenerateLevelKey(viewContext.Items.MapChartViewContext, mapChart.Projection, panel.InnerBounds.Size, mapChart.Transform, ctx.RenderPurpose);

            GeometryRendererContext geometryRendererContext = CreateMapRendererContext(context.UsedFeatureTable, context, panel);

            foreach (GeometryRenderer.Geometry curGeometry in GeometryRenderer.EnumerateGeometries(geometryRendererContext, levelKey, this, viewContext, GeometryRenderer.MarkedState.Any, null))
            {
                if (mapChart.Projection == Projection.WebMercator)
                {
                    // Currently, it's only enough to check the bounding boxes if we are dealing with web mercator (== PseudoMercator),
                    // because the faster bounding box check assumes that the x-coordinate is monotonic.
                    if (!markInfo.BoundingBox.IntersectsWith(curGeometry.ScreenBoundingBox))
                        continue;
                }

                // The exact intersection test runs in map CRS, against the reverse-transformed
                // polygon.
                if (curGeometry.RenderableGeometry.Intersects(markedVerticesInMapCrs))
                {
                    marked.MarkIndex(curGeometry.RowIndex);
                }
            }

            // Copies the newly marked indices back into the caller's mark info.
            markInfo.Update(marked);
        }
        /// <summary>
        /// Finds the geometry under the pointer and sets a marker with its details as the pick
        /// result; without a registered view context nothing is picked.
        /// </summary>
        internal override void PickLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
        {
            FeatureLayerViewContext context = viewContext.Items.GetMapChartLayerViewContext(Context.GetAncestor<MapChartDataLayer>(), panel) as FeatureLayerViewContext;

            if (context == null)
                return;

            MapChart mapChart = Context.GetAncestor<MapChart>();
            long levelKey = GeometryRenderer.GenerateLevelKey(viewContext.Items.MapChartViewContext, mapChart.Projection, panel.InnerBounds.Size, mapChart.Transform, ctx.RenderPurpose);
            List<GeometryRenderer.Geometry> geometries = new List<GeometryRenderer.Geometry>(GeometryRenderer.EnumerateGeometries(CreateMapRendererContext(context.UsedFeatureTable, context, panel), levelKey, this, viewContext, GeometryRenderer.MarkedState.Any, null));

            PointF point = ReverseTransformPickedPoint(pickInfo, context.MapCrsToGdiTransformation);
            PointD pointD = new PointD(point.X, point.Y);

            PointF[] marginPolygonVertices = ReverseTransformPickedPointWithMargin(pickInfo, context.MapCrsToGdiTransformation).ToArray();
            GeometryRenderer.Geometry picked = null;

            // Polygons must contain the exact point, while lines and points need only touch the
            // small square; later geometries in the list overwrite earlier matches.
            foreach (GeometryRenderer.Geometry curGeometry in geometries)
            {
                WebRenderableGeometry renderableGeometry = curGeometry.RenderableGeometry;

                if (renderableGeometry.FeatureType == FeatureType.Polygon)
                {
                    if (renderableGeometry.Contains(pointD))
                    {
                        picked = curGeometry;
                    }
                }
                else if (renderableGeometry.Intersects(marginPolygonVertices))
                {
                    picked = curGeometry;
                }
            }

            if (picked != null)
            {
                DataView2WithHierarchies view = PlotDataModel.View;
                string markingTupleId = PlotDataModel.GetTupleId(picked.RowIndex);
                Marker marker = new Marker(view, picked.RowIndex, picked.ScreenBoundingBox, markingTupleId);

                // collect details

                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view);
                // Restricts the details cursor to the picked row.
                cursorBuilder.WhereRow(picked.RowIndex);
                DetailsCursor detailsCursor = new DetailsCursor(this, cursorBuilder);
                detailsCursor.ViewContext = viewContext;

                detailsCursor.ForAll(cursorBuilder, marker.Details.Add);

                pickInfo.SetResult(marker);
            }
        }
        internal override void PickNextLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
        {
        }
        /// <summary>
        /// Skips rendering for an invalid layer, a missing data table, or configured but invalid
        /// geocoding.
        /// </summary>
        internal override void RenderLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            if (!IsValid)
                return;

            if (this.Data.DataTableReference == null)
                return;

            GeocodingConfiguration effectiveMapChartGeocodingConfiguration = GeocodingConfiguration;
            if (effectiveMapChartGeocodingConfiguration.IsConfiguredForGeocoding && !effectiveMapChartGeocodingConfiguration.IsValid)
                return;

            FeatureLayerViewContext featureLayerViewContext = CreateFeatureLayerViewContext(viewContext, panel);
            // The graphics transform is saved and restored in the finally block, so a failure
            // during rendering cannot leave it changed.
            SfMatrix originalGdiTransform = ctx.Graphics.Transform;
            
            MapChart mapChart = Context.GetAncestor<MapChart>();
            try
            {
                featureLayerViewContext.MapCrsToGdiTransformation.TranslateUnscaled(panel.InnerBounds.Location.X, panel.InnerBounds.Location.Y);

                long levelKey = GeometryRenderer.GenerateLevelKey(viewContext.Items.MapChartViewContext, mapChart.Projection, panel.InnerBounds.Size,
                    mapChart.Transform, ctx.RenderPurpose);

                GeometryRendererContext geometryRendererContext = CreateMapRendererContext(featureLayerViewContext.UsedFeatureTable, featureLayerViewContext, panel);

                GeometryRenderer.Render(ctx, geometryRendererContext, levelKey, this, viewContext);
                // Issues collected by the renderer are copied into the plot's issues.
                viewContext.PlotIssues.CopyReportsFrom(geometryRendererContext.LayerIssues);
            }
            finally
            {
                ctx.Graphics.Transform = originalGdiTransform;
            }

            GroupByAxis geocodingAxis = GeocodingAxis;
            DataView2WithHierarchies dataView = PlotDataModel.View;
            // The geocoding checks run once per render, on the first panel only, and only when
            // geocoding is used and the axis has an expression.
            if (featureLayerViewContext.UseGeocoding && dataView != null && !geocodingAxis.PlotExpression.IsEmpty && panel.IsFirstPanel)
            {
                if (mapChart.ShowGeocodingWarnings)
                {
                    WarnIfMultipleGeocodingMatches(viewContext, dataView, geocodingAxis, effectiveMapChartGeocodingConfiguration.UsedGeocodingTable);
                }

                // Unlike the duplicate-match check, this check runs whether or not the map chart
                // shows geocoding warnings.
                WarnIfNonMatchingGeocoding(this, viewContext, dataView, geocodingAxis, effectiveMapChartGeocodingConfiguration.UsedGeocodingTable, new[] { "__GeocodingValidationCount__" });
            }
        }
        /// <summary>
        /// Redraws the highlighted rows, overlays the highlight, then draws labels limited to those
        /// rows.
        /// </summary>
        internal override void RenderLayerVisualizationPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
        {
            FeatureLayerViewContext context = viewContext.Items.GetMapChartLayerViewContext(Context.GetAncestor<MapChartDataLayer>(), panel) as FeatureLayerViewContext;

            if (context == null)
                return;

            MapChart mapChart = Context.GetAncestor<MapChart>();
            long levelKey = GeometryRenderer.GenerateLevelKey(viewContext.Items.MapChartViewContext, mapChart.Projection, panel.InnerBounds.Size, mapChart.Transform, ctx.RenderPurpose);

            GeometryRendererContext geometryRendererContext = CreateMapRendererContext(context.UsedFeatureTable, context, panel);

            GeometryRenderer.Render(ctx, geometryRendererContext, levelKey, this, viewContext, highlightedPanelRows);
            GeometryRenderer.RenderHighlight(ctx, geometryRendererContext, this, levelKey, viewContext, highlightedPanelRows);

            RenderPanelLabels(viewContext, ctx, panel, highlightedPanelRows);
        }
        internal override void RenderLayerVisualizationPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            RenderPanelLabels(viewContext, ctx, panel, optionalLimitingSet: null);
        }
        /// <summary>
        /// With geocoding, mismatch warnings for the geocoding table are hidden in the web client
        /// and otherwise shown only for the geometry-by axis.
        /// </summary>
        internal override bool ShowMultipleTablesMismatchWarningsForDataTable(DataTable table, string axisName)
        {
            if (!GeocodingConfiguration.IsConfiguredForGeocoding)
            {
                return base.ShowMultipleTablesMismatchWarningsForDataTable(table, axisName);
            }
            if (table.Equals(GeocodingConfiguration.UsedGeocodingTable))
            {
                // BADDESIGN: We might have to find a better way to determine if we are in the web client mode.
                var licenseManager = Context.GetService<LicenseManager>();
                if (licenseManager != null && licenseManager.IsWebClient_BADDESIGN())
                {
                    return false;
                }
                return GeometryByAxis.Name == axisName;
            }
            return base.ShowMultipleTablesMismatchWarningsForDataTable(table, axisName);
        }
        internal override bool SupportsFilterRulesCore()
        {
            return true;
        }
        internal override bool SupportsSelections()
        {
            return true;
        }
        internal override bool SupportsTransparencyCore()
        {
            return true;
        }

        #region Visual analytics
        /// <summary>
        /// Color rules are evaluated per trellis panel and may use multiple color scales, but not
        /// per column or on text.
        /// </summary>
        bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
        {
            get { return false; }
        }
        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
        {
            get { return true; }
        }
        bool IColorRuleVisualization.SupportsSetColorOnText
        {
            get { return false; }
        }
        bool IColorRuleVisualization.SupportsMultipleColorScales
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// The geometry-by axis is the one axis reported as unfit for grouping.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override IEnumerable<string> GetUnfitGroupingAxisNames()
        {
            yield return GeometryByAxis.Name;
        }

        /// <summary>
        /// Yields the base properties, then polygon border color, then weight.
        /// </summary>
        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (IConfigurableProperty configurableProperty in base.GetConfigurableProperties())
            {
                yield return configurableProperty;
            }
            yield return PolygonBorderColorConfiguration.Create(this);

            yield return WeightConfiguration.Create(this);
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Keeps the moved-labels hash current whenever the active table's columns, their row
            // values or its row count change.
            eventManager.AddInvariantKeeper(
                UpdateMovedLabelsDictHashValue,
                LayerVisualization.PropertyNames.ActiveGeocodingTableReference,
                Trigger.CreateMutablePropertyTrigger<DataTable>(this, LayerVisualization.PropertyNames.ActiveGeocodingTableReference,
                    table =>
                        Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items),
                                                       Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.RowValues),
                                                       Trigger.CreatePropertyTrigger(table, DataTable.PropertyNames.RowCount)))
                );
        }
        /// <summary>
        /// Does nothing while no geometry column resolves.
        /// </summary>
        private void UpdateMovedLabelsDictHashValue()
        {
            DataColumn geometryColumn = GeometryColumn;
            if (geometryColumn != null)
            {
                MovedMapLabelsDictionary.UpdateHashValue(geometryColumn.HashValue);
            }
        }
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColorAxis, colorAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeometryByAxis, geometryByAxis);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LabelColumn, labelColumn);
            SerializeReadOnlyProperty(info, context,PrivatePropertyNames.Details, details);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingCountColumn, geocodingCountColumn);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LineFeatureVisualAttributes, lineFeatureVisualAttributes);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PointFeatureVisualAttributes, pointFeatureVisualAttributes);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PolygonFeatureVisualAttributes, polygonFeatureVisualAttributes);

            // Edit mode is always written, though reading it back from persisted storage resets
            // it.
            SerializeProperty(info, context, editLabelPositionsMode);
            SerializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
            SerializeProperty(info, context, labelVisibility);
            SerializeProperty(info, context, movedMapLabelsDictionary);
            // Written only for persisting versions 51 and above, the same boundary the
            // deserializing constructor uses.
            if (context.GetPersistingVersion().GreaterThanOrEqual(51, 0))
            {
                SerializeProperty(info, context, geometrySimplificationThreshold);
            }
        }
        /// <summary>
        /// Returns this layer for IColorRuleVisualization and the color axis for IColoringHost or
        /// IRuleHost; anything else goes to the base.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IColorRuleVisualization))
            {
                return this;
            }
            else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
            {
                return ColorAxis;
            }
            return base.GetService(serviceType);
        }

        /// <summary>
        /// For a geometry table, sets the layer projection from the table's CRS or proj4 properties
        /// and may set row-number grouping; for other tables, configures a default color axis.
        /// </summary>
        protected override void AutoConfigureLayerVisualization()
        {
            base.AutoConfigureLayerVisualization();
            var table = this.Data.DataTableReference;
            if (IsGeometryTable(table))
            {
                IMethodRegistry methodRegistry = table.Capabilites.MethodRegistry;
                // The table's method registry must offer both "RowId" and "BaseRowId" for the
                // row-number grouping below.
                bool isUniversal = methodRegistry.HasMethod("RowId") && methodRegistry.HasMethod("BaseRowId");

                MapChartLayer mapChartLayer = Context.GetAncestor<MapChartLayer>();

                // An authority code takes precedence over a proj4 definition, and is applied only
                // if the projection service supports it.
                if (table.Properties.HasPropertyValue("MapChart.ExternalGeographicCrs"))
                {
                    string authorityCode = String.Empty;
                    authorityCode = table.Properties["MapChart.ExternalGeographicCrs"] as string;
                    if (!String.IsNullOrEmpty(authorityCode) && ProjectionService.IsSupportedIdentifier(authorityCode))
                    {
                        mapChartLayer.Projection = new Projection(authorityCode);
                    }
                }
                else if (table.Properties.HasPropertyValue("MapChart.ExternalGeographicProj4Def"))
                {
                    string proj4Def = table.Properties["MapChart.ExternalGeographicProj4Def"] as string;
                    if (!String.IsNullOrEmpty(proj4Def))
                    {
                        var result = ProjectionService.GenerateCustomProjectionIdentifierOrGetExistingCustomProjection(mapChartLayer.Context.GetAncestor<MapChart>(), proj4Def);
                        // An existing custom projection for the same definition is reused;
                        // otherwise one is created under the generated identifier.
                        mapChartLayer.Projection = result.Item2 ?? new Projection(result.Item1, proj4Def, Resources.MapChartFileGeneratedCustomProjectionName);
                    }
                }

                // If universal rule is in use, it would be better to have a row_number axis on the GeometryByAxis, than having the user select the ID column manually.
                // This simplifies the experience for new users, because they don't have to select the ID column if they don't need to.
                // Advanced and intermediate users are expected to find the (quite) explicit way of selecting which column is automatically used.
                if (isUniversal)
                {
                    GeometryByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;
                }
            }
            else
            {
                ConfigureDefaultColorAxis(table);
            }
        }

        /// <summary>
        /// Contains property names for the <see cref="FeatureLayerVisualization"/>.
        /// </summary>
        [ApiVersion("6.5.0")]
        public new abstract class PropertyNames : LayerVisualization.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The name of the LabelFont property.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);

            /// <summary>
            /// The name of the LabelVisibility property.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");

            /// <summary>
            /// Internal name shared by the threshold property, its serialization and the render
            /// cache trigger.
            /// </summary>
            internal static readonly PropertyName GeometrySimplificationThreshold = CreatePropertyName("GeometrySimplificationThreshold");

            internal static readonly PropertyName MovedMapLabelsDictionary = CreatePropertyName("MovedMapLabelsDictionary");
        }

        /// <summary>
        /// Names of properties that are not part of the public API; they are also used as
        /// serialization keys.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ColorAxis = CreatePropertyName("ColorAxis");
            public static readonly PropertyName Details = CreatePropertyName("Details");
            public static readonly PropertyName EditLabelPositionsMode = CreatePropertyName("EditLabelPositionsMode");
            public static readonly PropertyName ExtentRuntime = CreatePropertyName("ExtentRuntime");
            public static readonly PropertyName GeocodingCountColumn = CreatePropertyName("GeocodingCountColumn");
            public static readonly PropertyName GeometryByAxis = CreatePropertyName("GeometryByAxis");
            public static readonly PropertyName GeometryColumn = CreatePropertyName("GeometryColumn");
            public static readonly PropertyName LabelColumn = CreatePropertyName("LabelColumn");
            public static readonly PropertyName LineFeatureVisualAttributes = CreatePropertyName("LineFeatureVisualAttributes");
            public static readonly PropertyName PointFeatureVisualAttributes = CreatePropertyName("PointFeatureVisualAttributes");
            public static readonly PropertyName PolygonFeatureVisualAttributes = CreatePropertyName("PolygonFeatureVisualAttributes");
            public static readonly PropertyName RenderCache = CreatePropertyName("RenderCache");
            public static readonly PropertyName XRange = CreatePropertyName("XRange");
            public static readonly PropertyName YRange = CreatePropertyName("YRange");
        }

    }
}
