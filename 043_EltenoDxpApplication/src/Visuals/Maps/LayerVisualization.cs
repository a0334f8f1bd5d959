/*
 * Serves as the shared base for the layers of a map chart. It keeps each layer's geocoding state:
 * the geocoding table references, the preferred geocoding and the active geocoding table. From
 * these it derives a geocoding configuration through runtime properties, whose triggers recompute
 * them when tables, columns, relations or hierarchies change. Invariant keepers feed that
 * configuration back into the active table reference, which fires handlers that pass the table to
 * subclasses and may adopt its projection. A layer can also follow the chart's main trellis layer:
 * main-layer trellis expressions are mapped through column relations into this layer's table,
 * stored per axis index, and turned into per-panel row filters by GetTrellisRows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Trigger = Elteno.Dxp.Framework.DocumentModel.Trigger;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    /// <summary>
    ///	Base class for map layers.
    /// </summary>
    [Serializable]
    [PersistenceVersion(51, 0)]
    [PersistenceCompatibilityFieldAdded(51, 0, "TrellisingFollowsMainLayer", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(51, 0, "TrellisMapping", typeof(int))]
    [PersistenceCompatibilityFieldAdded(51, 0, "TrellisMatches", typeof(int))]
    [ApiVersion("6.5.0")]
    public abstract class LayerVisualization : TrellisVisualization
    {
        /// <summary>
        /// Logger that reports when the active geocoding table's metadata sets the layer
        /// projection, or names a projection that is not supported.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LayerVisualization));

        /// <summary>
        /// Cache behind DefaultAutomaticColumnClassificationRules. It stays null until that getter
        /// first loads the rules through the Geocoder.
        /// </summary>
        private static ColumnClassificationRuleCollection defaultAutomaticColumnClassificationRules;

        /// <summary>
        /// The preferred geocoding, maintained by an invariant keeper and read through the private
        /// PreferredGeocoding property, which first makes sure that keeper has run. It is stored
        /// only for non-persistence serialization; a persisted layer starts with null and the
        /// keeper recomputes it.
        /// </summary>
        private readonly UndoableProperty<PreferredGeocoding> preferredGeocoding;

        /// <summary>
        /// When true, this layer copies trellis mode and mapped axis expressions from the chart's
        /// main trellis layer. It is persisted only from version 51 on and defaults to false for
        /// older documents.
        /// </summary>
        private readonly UndoableProperty<bool> trellisingFollowsMainLayer;

        /// <summary>
        /// Main-layer trellis expressions matched into this layer's table, keyed by axis index: 0
        /// for the panel or column axis, 1 for the row axis, 2 for the page axis.
        /// MapTrellisPropertiesFromMainLayer rebuilds it and GetTrellisRows reads it.
        /// </summary>
        private readonly UndoableDictionary<int, MatchedExpressionList> trellisMatches;

        /// <summary>
        /// The geocoding table in use, kept equal to GeocodingConfiguration.UsedGeocodingTable by
        /// an invariant keeper.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> activeGeocodingTableReference;

        /// <summary>
        /// Runtime flag computed by CanApplyAutomaticGeocodingCompute. It is never serialized.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> canApplyAutomaticGeocoding;

        /// <summary>
        /// Geocoding tables this layer may geocode against. Adding or removing items, or changing
        /// their properties, columns or column properties, retriggers the geocoding configuration.
        /// </summary>
        private readonly GeocodingTableReferenceCollection geocodingTableReferences;

        /// <summary>
        /// Runtime value from GeocodingConfigurationCompute. It is recreated after deserialization
        /// rather than stored.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<GeocodingConfiguration> geocodingConfiguration;

        /// <summary>
        /// Runtime flag from ComputeCanBeSecondaryTrellisLayer. Its trigger is the trellis mapping
        /// trigger without this layer's own trellis.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> canBeSecondaryTrellisLayer;

        /// <summary>
        /// Legend title item for the layer, handed out by GetDefaultLegendItemsForLayer.
        /// </summary>
        private readonly LegendLayerTitleItem legendItem;

        #region Nested Types: PropertyNames

        /// <summary>
        /// Defines the property names for this class.
        /// </summary>
        [ApiVersion("6.5.0")]
        public new abstract class PropertyNames : TrellisVisualization.PropertyNames
        {
            /// <summary>
            /// The name of the <see cref="ActiveGeocodingTableReference"/> property.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName ActiveGeocodingTableReference = CreatePropertyName("ActiveGeocodingTableReference");

            /// <summary>
            /// The name of the <see cref="TrellisingFollowsMainLayer"/> property.
            /// </summary>
            [ApiVersion("11.4.0")]
            public static readonly PropertyName TrellisingFollowsMainLayer = CreatePropertyName("TrellisingFollowsMainLayer");

            /// <summary>
            /// The name of the <see cref="CanApplyAutomaticGeocoding"/> property.
            /// </summary>
            internal static readonly PropertyName CanApplyAutomaticGeocoding = CreatePropertyName("CanApplyAutomaticGeocoding");

            /// <summary>
            /// The name of the event relay that signals that the data table needs to be refreshed.
            /// </summary>
            internal static readonly PropertyName DataTableNeedsRefresh = CreatePropertyName("DataTableNeedsRefresh");

            /// <summary>
            /// The name of the <see cref="GeocodingConfiguration"/> property.
            /// </summary>
            internal static readonly PropertyName GeocodingConfiguration = CreatePropertyName("GeocodingConfiguration");

            /// <summary>
            /// Names the event relay that pushes the subclass's GetResetViewExtentTrigger into
            /// affected views; Extent below does the same for GetExtentTrigger.
            /// </summary>
            internal static readonly PropertyName ResetViewExtent = CreatePropertyName("ResetViewExtent");

            internal static readonly PropertyName Extent = CreatePropertyName("Extent");

            /// <summary>
            /// Names the trellisMatches dictionary. GetMultipleTableMatchesTrigger listens to it so
            /// MultipleTableMatches is reevaluated when the matches change.
            /// </summary>
            internal static readonly PropertyName TrellisMatches = CreatePropertyName("TrellisMatches");

            /// <summary>
            /// Names the runtime property behind CanBeSecondaryTrellisLayer.
            /// </summary>
            internal static readonly PropertyName CanBeSecondaryTrellisLayer = CreatePropertyName("CanBeSecondaryTrellisLayer");
        }

        /// <summary>
        /// Names of the non-public properties. No property is created under TrellisMapping in this
        /// class; it only labels the invariant keeper that runs MapTrellisPropertiesFromMainLayer.
        /// </summary>
        private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            internal static readonly PropertyName PreferredGeocoding = CreatePropertyName("PreferredGeocoding");
            internal static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
            internal static readonly PropertyName GeocodingTableReferences = CreatePropertyName("GeocodingTableReferences");
            internal static readonly PropertyName TrellisMapping = CreatePropertyName("TrellisMapping");
        }

        #endregion

        #region Static Property Declarations

        /// <summary>
        /// True only when the layer has no valid geocoding configuration yet and the chart's
        /// automatic geocoding hierarchies contain a best match for this layer. An already valid
        /// configuration gives false, so automatic geocoding is offered only while none is in
        /// place.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> CanApplyAutomaticGeocodingCompute = node =>
        {
            var layerVisualization = (LayerVisualization)node;
            if (layerVisualization.GeocodingConfiguration.IsValid)
            {
                return false;
            }
            var mapChart = layerVisualization.Context.GetAncestor<MapChart>();
            var hierarchyCollection = mapChart.AutomaticGeocodingHierarchies;
            // TryApplyAutomaticGeocoding passes !allowChangeAxisExpression in this last position;
            // here it is fixed to false.
            var preferredGeocodingHierarchyChoice = Geocoder.GetBestMatchingHierarchy(new GeocodingHierarchyRankingContext(layerVisualization), hierarchyCollection, false);
            if (preferredGeocodingHierarchyChoice == null)
            {
                return false;
            }
            return true;
        };

        /// <summary>
        /// Dependencies of CanApplyAutomaticGeocoding; see CanApplyAutomaticGeocodingTrigger_.
        /// </summary>
        private static readonly StatelessDependencyDeclarer CanApplyAutomaticGeocodingTrigger = CanApplyAutomaticGeocodingTrigger_;

        /// <summary>
        /// Dependencies of the DataTableNeedsRefresh event relay.
        /// </summary>
        private static readonly StatelessDependencyDeclarer DataTableNeedsRefreshTrigger = GetDataTableNeedsRefreshTrigger;

        /// <summary>
        /// Builds the configuration from the layer's data table, its geocoding table references,
        /// the geocoding axis, the column types the subclass expects and the preferred geocoding. A
        /// layer not configured for geocoding gets GeocodingConfiguration.Invalid.
        /// </summary>
        private static readonly StatelessPropertyComputer<GeocodingConfiguration> GeocodingConfigurationCompute = node =>
        {
            var layerVisualization = (LayerVisualization)node;
            var dataManager = layerVisualization.Context.GetService<DataManager>();
            if (layerVisualization.IsConfiguredForGeocoding)
            {
                IEnumerable<MapDataSourceColumn> expectedMapDataSourceColumns = layerVisualization.GetGeocodingTableExpectedMapColumnTypes();
                // Reading PreferredGeocoding here runs EnsureInvariantHolds, so the
                // preferred-geocoding keeper is brought up to date before the configuration is
                // built.
                return Geocoder.GenerateGeocodingConfiguration(dataManager, layerVisualization.Data.DataTableReference, layerVisualization.GeocodingTableReferences, layerVisualization.GeocodingAxis, expectedMapDataSourceColumns, layerVisualization.PreferredGeocoding);
            }
            else
            {
                return GeocodingConfiguration.Invalid;
            }
        };

        /// <summary>
        /// Dependencies of GeocodingConfiguration: the partial geocoding trigger plus the
        /// PreferredGeocoding property itself.
        /// </summary>
        private static readonly StatelessDependencyDeclarer GeocodingConfigurationTrigger = GeocodingConfigurationTrigger_;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a fresh layer with empty geocoding references, no active table or preferred
        /// geocoding, no following of the main layer, and no trellis matches.
        /// </summary>
        [Protected]
        internal LayerVisualization()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendLayerTitleItem(true), out this.legendItem);
            CreateProperty(PropertyNames.ActiveGeocodingTableReference, out this.activeGeocodingTableReference, null);
            CreateReadOnlyProperty(PrivatePropertyNames.GeocodingTableReferences, new GeocodingTableReferenceCollection(), out this.geocodingTableReferences);
            CreateProperty(PrivatePropertyNames.PreferredGeocoding, out this.preferredGeocoding, null);
            CreateProperty(PropertyNames.TrellisingFollowsMainLayer, out this.trellisingFollowsMainLayer, false);
            CreateProperty(PropertyNames.TrellisMatches, out this.trellisMatches);
            // Runtime properties and event relays are set up last, after every stored property
            // their computers read has been created.
            InitRuntimePropertiesAndEventRelays(out this.geocodingConfiguration, out this.canApplyAutomaticGeocoding, out this.canBeSecondaryTrellisLayer);
        }

        /// <summary>
        /// Restores a layer and fills in defaults for every field the persisted version predates.
        /// </summary>
        [Protected]
        internal LayerVisualization(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out this.legendItem);

            var persistedVersion = GetPersistedVersion(info, context, typeof(LayerVisualization));

            // Documents written before version 14 carry no geocoding table references, so both the
            // active reference and the collection start empty.
            if (persistedVersion.IsLessThan(14, 0))
            {
                CreateProperty(PropertyNames.ActiveGeocodingTableReference, out this.activeGeocodingTableReference, null);
                CreateReadOnlyProperty(PrivatePropertyNames.GeocodingTableReferences, new GeocodingTableReferenceCollection(), out this.geocodingTableReferences);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ActiveGeocodingTableReference, out this.activeGeocodingTableReference);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingTableReferences, out this.geocodingTableReferences);
            }

            // GetObjectData writes the preferred geocoding only outside persistence serialization.
            // Persisted documents therefore start with null and let the invariant keeper recompute
            // it.
            if (!context.IsPersistenceSerialization())
            {
                DeserializeProperty(info, context, PrivatePropertyNames.PreferredGeocoding, out this.preferredGeocoding);
            }
            else
            {
                CreateProperty(PrivatePropertyNames.PreferredGeocoding, out this.preferredGeocoding, null);
            }
            // Registers this layer so that ResolveCompatibility later schedules
            // AddManualGeocodingColumnRelation for it.
            AddCompatibilityItem(context, "AddManualGeocodingColumnRelation", this);

            // Before version 51 the follow flag did not exist, so such layers do not follow the
            // main layer.
            if (persistedVersion.IsLessThan(51, 0))
            {
                CreateProperty(PropertyNames.TrellisingFollowsMainLayer, out this.trellisingFollowsMainLayer, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.TrellisingFollowsMainLayer, out this.trellisingFollowsMainLayer);
            }

            // Trellis matches, like the preferred geocoding, travel only in non-persistence
            // serialization. A persisted layer starts with none, and
            // MapTrellisPropertiesFromMainLayer rebuilds them.
            if (!context.IsPersistenceSerialization())
            {
                DeserializeProperty(info, context, PropertyNames.TrellisMatches, out this.trellisMatches);
            }
            else
            {
                CreateProperty(PropertyNames.TrellisMatches, out this.trellisMatches);
            }

            // Runtime properties are never serialized, so they are recreated here exactly as in
            // the parameterless constructor.
            InitRuntimePropertiesAndEventRelays(out this.geocodingConfiguration, out this.canApplyAutomaticGeocoding, out this.canBeSecondaryTrellisLayer);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="GeocodingTableReferenceCollection"/>.
        /// </summary>
        public GeocodingTableReferenceCollection GeocodingTableReferences
        {
            [ApiVersion("6.5.0")]
            get { return this.geocodingTableReferences; }
        }

        /// <summary>
        /// The geocoding table the configuration currently uses. Its private setter is called only
        /// by the invariant keeper that copies GeocodingConfiguration.UsedGeocodingTable.
        /// </summary>
        public DataTable ActiveGeocodingTableReference
        {
            [ApiVersion("6.5.0")]
            get { return this.activeGeocodingTableReference.Value; }
            private set { this.activeGeocodingTableReference.Value = value; }
        }

        /// <summary>
        /// Gets the format settings that are used when formatting legend labels.
        /// </summary>
        public LegendLayerTitleItem LegendItem
        {
            [ApiVersion("6.5.0")]
            get { return this.legendItem; }
        }

        /// <summary>
        /// Whether this layer's trellis is driven by the chart's main trellis layer. Changing it
        /// retriggers the TrellisMapping keeper through GetTrellisMappingTrigger.
        /// </summary>
        public bool TrellisingFollowsMainLayer
        {
            [ApiVersion("11.4.0")]
            get => trellisingFollowsMainLayer.Value;

            [ApiVersion("11.4.0")]
            set
            {
                // Both steps run in one transaction, so clearing the axes and changing the flag
                // are undone together.
                Transactions.ExecuteTransaction(() =>
                {
                    // Only a switch from true to false clears the axes, because once the flag is
                    // off MapTrellisPropertiesFromMainLayer clears just the matches and would
                    // leave the mapped expressions on the axes. Setting the same value, or turning
                    // the flag on, leaves the axes untouched.
                    if (value == false && trellisingFollowsMainLayer.Value == true)
                    {
                        ClearTrellisExpressions();
                    }

                    trellisingFollowsMainLayer.Value = value;
                });
            }
        }

        /// <summary>
        /// True when this layer could follow the main trellis layer because each main-layer trellis
        /// expression can be used in, or matched into, its table; see
        /// ComputeCanBeSecondaryTrellisLayer.
        /// </summary>
        internal bool CanBeSecondaryTrellisLayer => canBeSecondaryTrellisLayer.Value;


        #endregion

        #region Selected Internal Properties

        internal abstract GeographicExtent LimitingExtent { get; }

        internal abstract GeographicExtent Extent { get; }

        /// <summary>
        /// Cached result of CanApplyAutomaticGeocodingCompute.
        /// </summary>
        internal bool CanApplyAutomaticGeocoding => this.canApplyAutomaticGeocoding.Value;

        /// <summary>
        /// The projection belongs to the enclosing map chart layer; reading or writing it here goes
        /// straight to that ancestor.
        /// </summary>
        internal Projection Projection
        {
            get { return Context.GetAncestor<MapChartLayer>().Projection; }
            set { Context.GetAncestor<MapChartLayer>().Projection = value; }
        }

        internal MapChartDataLayer DataLayer => Context.GetAncestor<MapChartDataLayer>();

        internal abstract GroupByAxis GeocodingAxis { get; }

        [Protected]
        internal abstract bool IsConfiguredForGeocoding { get; }

        internal override bool DrawPlotBorder => false;

        /// <summary>
        /// Cached result of GeocodingConfigurationCompute.
        /// </summary>
        internal GeocodingConfiguration GeocodingConfiguration => this.geocodingConfiguration.Value;

        /// <summary>
        /// False when the plot data view is missing or has no rows.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                var dataView = PlotDataModel.View;
                return dataView != null && dataView.GetRowCount() > 0;
            }
        }

        /// <summary>
        /// Layers other than the chart's interactive layer get no marked color effect; see
        /// SkipMarkedAppearance.
        /// </summary>
        [Protected]
        internal sealed override ColorEffect MarkedColorEffect
        {
            get
            {
                if (SkipMarkedAppearance)
                {
                    return ColorEffect.None;
                }
                return base.MarkedColorEffect;
            }
        }

        internal override float PlotMargin => 0.001f;

        /// <summary>
        /// Yields the base matches first, then each stored trellis match of each axis entry in
        /// trellisMatches.
        /// </summary>
        internal override IEnumerable<MatchedExpression> MultipleTableMatches
        {
            get
            {
                foreach (var m in base.MultipleTableMatches)
                {
                    yield return m;
                }
                foreach (var items in trellisMatches.Values)
                {
                    foreach(var item in items)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the TrellisMatches property so that consumers of MultipleTableMatches are notified
        /// when the trellis matches change.
        /// </summary>
        internal override Trigger GetMultipleTableMatchesTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                base.GetMultipleTableMatchesTrigger(),
                Trigger.CreatePropertyTrigger(this, PropertyNames.TrellisMatches)
                );
        }

        internal virtual Trigger GetPropertiesTrigger()
        {
            return Trigger.NeverTrigger;
        }

        /// <summary>
        /// True when some stored trellis match found nothing in this layer's table, that is, a
        /// non-null match whose SecondaryExpression is null. Null entries are ignored.
        /// </summary>
        internal bool HasTrellisMismatches
        {
            get
            {
                foreach (var items in trellisMatches.Values)
                {
                    if (items.Where(m => m != null).Any(m => m.SecondaryExpression == null))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only when this exact visualization instance is the chart's
        /// InteractiveLayerVisualization.
        /// </summary>
        internal bool Interactive => this == Context.GetAncestor<MapChart>().InteractiveLayerVisualization;

        /// <summary>
        /// True when this layer's data layer is not the chart's interactive layer reference. The
        /// color-effect overrides then give no effect, so only the interactive layer shows marking.
        /// </summary>
        private bool SkipMarkedAppearance
        {
            get
            {
                var mapChart = Context.GetAncestor<MapChart>();
                var dataLayer = Context.GetAncestor<MapChartDataLayer>();
                return mapChart.InteractiveLayerReference != dataLayer;
            }
        }

        /// <summary>
        /// The rules are loaded through the Geocoder on the first read, and the cached collection
        /// is returned afterwards.
        /// </summary>
        internal static ColumnClassificationRuleCollection DefaultAutomaticColumnClassificationRules
        {
            get
            {
                if (defaultAutomaticColumnClassificationRules == null)
                {
                    defaultAutomaticColumnClassificationRules = Geocoder.GetColumnClassificationRulesFromFile();
                }
                return defaultAutomaticColumnClassificationRules;
            }
        }

        #endregion

        #region Abstract Methods

        [Protected]
        internal abstract void ActiveGeocodingTableChangedCore(DataTable geocodingTable);

        internal abstract void GeneratePlotDetails(Plot2dViewContext viewContext, IList<IList<IPlotDetail>> toolTips);

        [Protected]
        internal abstract Trigger GetGeocodingConfigurationTriggerCore();

        [Protected]
        internal abstract IEnumerable<MapDataSourceColumn> GetGeocodingTableExpectedMapColumnTypes();

        internal abstract Trigger GetExtentTrigger();

        internal abstract Trigger GetResetViewExtentTrigger();

        internal abstract void InitLayerVisualizationViewContext(Plot2dViewContext viewContext);

        internal abstract void LayoutLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo);

        internal abstract void ActivateLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point);

        internal abstract void MarkLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo);

        internal abstract void PickNextLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo);

        internal abstract void PickLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo);

        internal abstract void RenderLayerVisualizationPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows);

        internal abstract void RenderLayerVisualizationPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);

        internal abstract void RenderLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);

        #endregion

        #region Selected Internal Static Methods

        private PreferredGeocoding PreferredGeocoding
        {
            get
            {
                this.EnsureInvariantHolds(PrivatePropertyNames.PreferredGeocoding);
                return this.preferredGeocoding.Value;
            }
        }

        /// <summary>
        /// Initializes geocoding on the map chart, optionally classifies columns, then applies
        /// automatic geocoding. Returns false when classifying the axis columns fails or no
        /// hierarchy can be applied.
        /// </summary>
        [ApiVersion("6.5.0")]
        public bool AutoConfigureGeocoding(bool forceAutoload, bool allowChangeAxisExpression, bool applyColumnClassification)
        {
            var succeeded = true;
            var mapChart = this.GetAncestor<MapChart>();
            mapChart.InitGeoCoding();
            // With axis changes allowed, every column of the data table is classified and the
            // result is ignored. Otherwise only the columns used on the geocoding axis are
            // classified, and a failure stops the method.
            if (applyColumnClassification)
            {
                if (allowChangeAxisExpression)
                {
                    TryApplyAutomaticColumnClassification();
                }
                else
                {
                    succeeded = TryColumnClassification(GeocodingAxis);
                }
            }
            // The && short-circuits, so geocoding is not attempted after a failed classification.
            return succeeded && TryApplyAutomaticGeocoding(forceAutoload, allowChangeAxisExpression);
        }

        /// <summary>
        /// Decides whether this layer can become a follower of the main trellis layer. The answer
        /// is no when it already follows, when it is the main layer itself, or when the main layer
        /// is missing or not validly configured.
        /// </summary>
        private bool ComputeCanBeSecondaryTrellisLayer()
        {
            if (TrellisingFollowsMainLayer)
            {
                return false;
            }

            var mapChart = this.GetAncestor<MapChart>();
            if (mapChart.TrellisLayerReference == DataLayer)
            {
                return false;
            }

            var trellisLayerVisualization = mapChart.TrellisLayerReference?.Visualization;
            if (trellisLayerVisualization == null || !trellisLayerVisualization.IsConfigurationValid())
            {
                return false;
            }

            // When both layers share a data table, no relations are needed, so only the main
            // layer's own expressions are checked with IsValidSecondaryLayerExpression.
            if (trellisLayerVisualization.Data.DataTableReference == Data.DataTableReference)
            {
                return HasValidTrellisExpressions();
            }

            // Panels mode uses only the panel axis. The mapped expression string is discarded;
            // only the matches are checked.
            if (trellisLayerVisualization.Trellis.TrellisMode == TrellisMode.Panels)
            {
                MapTrellisExpressions(mapChart, trellisLayerVisualization.Trellis.PanelAxis, out MatchedExpressionList panelMatches);

                // At least one match is needed and every match must have found a secondary
                // expression. For example, two matches where one has a null SecondaryExpression
                // give false.
                return panelMatches.Count > 0 &&
                    panelMatches.All(m => m?.SecondaryExpression != null);
            }

            // For the column, row and page axes, any unmatched expression rejects the layer at
            // once.
            MapTrellisExpressions(mapChart, trellisLayerVisualization.Trellis.ColumnAxis, out MatchedExpressionList columnMatches);
            if (columnMatches.Any(m => m?.SecondaryExpression == null))
            {
                return false;
            }

            MapTrellisExpressions(mapChart, trellisLayerVisualization.Trellis.RowAxis, out MatchedExpressionList rowMatches);
            if (rowMatches.Any(m => m?.SecondaryExpression == null))
            {
                return false;
            }

            MapTrellisExpressions(mapChart, trellisLayerVisualization.Trellis.PageAxis, out MatchedExpressionList pageMatches);
            if (pageMatches.Any(m => m?.SecondaryExpression == null))
            {
                return false;
            }

            // Local helpers used only by the same-table branch above.
            bool HasValidTrellisExpressions()
            {
                if (trellisLayerVisualization.Trellis.TrellisMode == TrellisMode.Panels)
                {
                    return HasValidAxisExpressions(trellisLayerVisualization.Trellis.PanelAxis);
                }

                if (!HasValidAxisExpressions(trellisLayerVisualization.Trellis.ColumnAxis) ||
                    !HasValidAxisExpressions(trellisLayerVisualization.Trellis.RowAxis) ||
                    !HasValidAxisExpressions(trellisLayerVisualization.Trellis.PageAxis))
                {
                    return false;
                }

                return true;
            }

            // An axis without expressions or without an axis configuration counts as valid.
            // Otherwise every expression must reference columns and must not be a column names or
            // subsets expression.
            bool HasValidAxisExpressions(Axis trellisAxis)
            {
                if (HasTrellisAxisExpressions(trellisAxis, out var axisExpressions))
                {
                    if (axisExpressions.Select(h => h.AsValidatedColumnExpression)
                        .Any(h => !IsValidSecondaryLayerExpression(h)))
                    {
                        return false;
                    }
                }
                return true;
            }

            // Reached only when no axis had an unmatched expression. At least one axis must have
            // produced a match, so three empty axes give false.
            return columnMatches.Count > 0 || rowMatches.Count > 0 || pageMatches.Count > 0;
        }


        #endregion

        #region Internal Static Methods

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetGeometryColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.Geometry);
        }

        /// <summary>
        /// Returns the first column of the table that the given map data source column matches. A
        /// null table returns null; the GetXxxColumn helpers around this method are shortcuts for
        /// fixed column kinds.
        /// </summary>
        internal static DataColumn GetMapChartColumn(DataTable dataTable, MapDataSourceColumn mapDataSourceColumn)
        {
            if (dataTable == null)
            {
                return null;
            }
            return dataTable.Columns.FirstOrDefault(mapDataSourceColumn.Matches);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetXCenterColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.XCenter);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetXMaxColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.XMax);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetXMinColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.XMin);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetYCenterColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.YCenter);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetYMaxColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.YMax);
        }

        [DoNotUseOutsideAssembly]
        internal static DataColumn GetYMinColumn(DataTable dataTable)
        {
            return GetMapChartColumn(dataTable, MapDataSourceColumn.YMin);
        }

        #endregion

        #region Internal Instance Methods

        /// <summary>
        /// Runs AutoConfigureGeocoding under a progress display inside one aggregated transaction,
        /// then resets the chart's view extent when it succeeded.
        /// </summary>
        internal void AutoConfigureGeocodingWithProgress(bool forceAutoload, bool allowChangeAxisExpression, bool applyColumnClassification)
        {
            // Nothing to do if we should not  change the axis expression and the geocoding axis is empty
            if (!allowChangeAxisExpression && this.GeocodingAxis.PlotExpression.IsEmpty)
            {
                return;
            }

            // The aggregated transaction is committed only when the work finishes without an
            // exception. Cancellation, or any other exception, rolls it back in the finally block,
            // and exceptions other than cancellation still propagate.
            var tx = BeginAggregatedTransaction("Geocoding");
            var commit = false;
            try
            {
                // The geocoding itself runs in its own transaction, and the view extent is reset
                // after that transaction ends.
                void Exec()
                {
                    bool succeeded = false;
                    Transactions.ExecuteTransaction(() => succeeded = AutoConfigureGeocoding(forceAutoload, allowChangeAxisExpression, applyColumnClassification));

                    //Do not zoom to extent if invalid configuration or table
                    if (succeeded)
                    {
                        Context.GetAncestor<MapChart>().ResetViewExtent();
                    }
                }

                // Execute outside the transaction since the progress service must run between
                // transactions otherwise it's visibly very slow.
                var progressService = Context.GetService<ProgressService>();
                // When another progress operation is already running, the work runs as a subtask
                // of it instead of starting a new progress.
                if (!progressService.InProgress)
                {
                    progressService.ExecuteWithProgress(
                        Resources.WebMapChartDataLayer_AutoConfigureGeocoding_ProgressTitle,
                        Resources.WebMapChartDataLayer_AutoConfigureGeocoding_ProgressDescription,
                        Exec);
                }
                else
                {
                    ProgressService.CurrentProgress.ExecuteSubtask(Resources.WebMapChartDataLayer_AutoConfigureGeocoding_ProgressTitle,
                        Resources.WebMapChartDataLayer_AutoConfigureGeocoding_ProgressDescription, Exec);
                }
                commit = true;
            }
            catch(ProgressCanceledException )
            {
                // Cancelling the progress is not treated as an error: the method returns quietly,
                // and the finally block rolls everything back.
                return;
            }
            finally
            {
                if (commit)
                {
                    tx.Commit();
                }
                else
                {
                    tx.Rollback();
                }
            }
        }

        /// <summary>
        /// Base layers add no margin; subclasses may return one for the given size and extent.
        /// </summary>
        internal virtual double CalculateMarginToExtent(float width, float height, GeographicExtent currentExtent)
        {
            return 0d;
        }

        /// <summary>
        /// For one panel row of the plot view, reads the integer in the trellis feature column used
        /// for per-trellis coloring. Returns -1 when the view or column is missing, when coloring
        /// is not evaluated per trellis, or when the row yields nothing.
        /// </summary>
        internal int GetTrellisFeatureIndexForColoring(int panelRow, ColorAxis colorAxis)
        {
            var dataView = PlotDataModel.View;
            if( dataView == null || !dataView.TryGetColumn("Feature_TRELLIS_FEATURE_MAP", out IDataColumn trellisFeatureColumn) || !colorAxis.Coloring.EvaluatePerTrellis)
            {
                return -1;
            }
            var cursorBuilder = new DataRowCursorBuilder(dataView);
            var cursor = cursorBuilder.Create<int>(trellisFeatureColumn);
            // An index set over all view rows that contains only panelRow restricts the cursor to
            // that single row.
            var indexSet = new IndexSet(dataView.GetRowCount(), new int[] {panelRow});

            // This is not an ideal solution, iterating with a cursor over a whole column - order of magnitude of millions of rows for each panel.
            cursorBuilder.Where(indexSet);
            using (DataRowCursor2 wc = cursorBuilder.Build())
            {
                if (wc.MoveNext())
                {
                    return cursor.CurrentValue;
                }
            }
            return -1; // We did not find result for featured geocode.
        }

        /// <summary>
        /// Finds the plot view rows belonging to one trellis panel: it builds one where clause per
        /// trellis axis and collects the indices of the rows that pass all of them.
        /// </summary>
        internal IndexSet GetTrellisRows(Plot2dPanel panel)
        {
            DataRowCursorBuilder builder = new DataRowCursorBuilder(PlotDataModel.View);
            // When this layer and the main trellis layer share a table, panel values are compared
            // directly and no stored matches are used.
            var primaryAndSecondaryTrellisTablesAreTheSame = this.Data.DataTableReference == Context.GetAncestor<MapChart>()?.TrellisLayerReference?.Visualization.Data.DataTableReference;
            void AppendAxisWhereClause(Axis axis, int axisIndex)
            {
                // An axis with no panel values or no expression adds no filter.
                if (panel.TrellisValues[axisIndex] == null)
                {
                    return;
                }

                if(axis.PlotExpression.IsEmpty)
                {
                    return;
                }

                var valueCount = panel.TrellisValues[axisIndex].Length;
                var whereStringBuilder = new StringBuilder();

                // For a different table, the stored matches for this axis index must line up one
                // to one with the panel's values on that axis; a count mismatch throws.
                var secondaryMatchedExpressions = primaryAndSecondaryTrellisTablesAreTheSame ? null : this.trellisMatches[axisIndex].ToList();
                if (secondaryMatchedExpressions != null && secondaryMatchedExpressions.Count != valueCount)
                {
                    throw new InvalidOperationException($"Unexpected number of trellis expressions. Expected {valueCount} but was {secondaryMatchedExpressions.Count}");
                }
                var axisName = axis.Name;
                var levelCount = 0;
                // Each kept level adds one term comparing a level column with a panel value, and
                // the terms are joined with AND. For axis name A and three values where the middle
                // match has no secondary expression, the terms compare A_Level0 with the first
                // value and A_Level1 with the third.
                for (var expressionIndex = 0; expressionIndex < valueCount; expressionIndex++)
                {
                    var matchedExpression = primaryAndSecondaryTrellisTablesAreTheSame ? null : secondaryMatchedExpressions[expressionIndex];
                    if (matchedExpression != null && matchedExpression.SecondaryExpression == null)
                    {
                        continue;
                    }
                    if (whereStringBuilder.Length > 0)
                    {
                        whereStringBuilder.Append(" AND ");
                    }
                    var secondaryColumnName = $"{axisName}_Level{levelCount}";
                    
                    // A secondary transform other than [Value] is applied by substituting the
                    // level column for the Value column inside the transform expression.
                    if (matchedExpression?.SecondaryTransform != null && matchedExpression.SecondaryTransform != "[Value]")
                    {
                        var valueDummyExp = ColumnExpressionParsed.Create(secondaryColumnName);
                        secondaryColumnName = ColumnExpressionParsed.Create(matchedExpression.SecondaryTransform)
                            .ReplaceColumn("Value", valueDummyExp)
                            .PrettyPrint();
                    }

                    // With UseKeyOf set, the panel's key for that level is compared instead of its
                    // value.
                    var primaryDataValue = matchedExpression != null && matchedExpression.UseKeyOf
                        ? panel.TrellisKeys[axisIndex][expressionIndex]
                        : panel.TrellisValues[axisIndex][expressionIndex];

                    // A null panel value becomes the literal null; any other value is formatted as
                    // an expression literal.
                    var primaryValue = primaryDataValue.IsNullValue ? "null" : ExpressionUtilities.FormatObjectValue(primaryDataValue.ValidValue);
                    if (matchedExpression != null && matchedExpression.MainTransform != "[Value]")
                    {
                        // Inside a main transform, a bare null is replaced by a cast to the
                        // value's data type name, so the transform is given a typed null.
                        if (primaryDataValue.IsNullValue)
                        {
                            primaryValue = "cast(null as " + primaryDataValue.DataType.Name + ")";
                        }
                        var valueDummyExp = ColumnExpressionParsed.Create(primaryValue);
                        primaryValue = ColumnExpressionParsed.Create(matchedExpression.MainTransform)
                            .ReplaceColumn("Value", valueDummyExp)
                            .PrettyPrint();
                    }

                    whereStringBuilder.Append("(" + secondaryColumnName + ") <=> (" + primaryValue + ")");
                    // levelCount advances only for kept levels, so the secondary column names stay
                    // consecutive.
                    levelCount++;
                }

                var whereClause = ColumnExpressionParsed.Create(whereStringBuilder.ToString());
                builder.Where(whereClause);
            }

            // These axis indices match those of trellisMatches and panel.TrellisValues: 0 for the
            // panel or column axis, 1 for row, 2 for page.
            if (this.Trellis.TrellisMode == TrellisMode.Panels)
            {
                AppendAxisWhereClause(this.Trellis.PanelAxis, 0);
            }
            else
            {
                AppendAxisWhereClause(this.Trellis.ColumnAxis, 0);
                AppendAxisWhereClause(this.Trellis.RowAxis, 1);
                AppendAxisWhereClause(this.Trellis.PageAxis, 2);
            }

            // Every row that passes all axis filters is added to an index set sized to the whole
            // view.
            var rowIndexCursor = builder.CreateRowIndex();
            var indexSetBuilder = new IndexSetBuilder(PlotDataModel.View.GetRowCount());
            using (var wc = builder.Build())
            {
                while (wc.MoveNext())
                {
                    indexSetBuilder.AddIndex(rowIndexCursor.CurrentValue);
                }
            }
            return indexSetBuilder.Build();
        }

        /// <summary>
        /// After the base messages are added, and only if there are none, the chart trellises
        /// across several layers, and this layer is the main one, reports the first main-layer
        /// trellis expression that followers could not use.
        /// </summary>
        internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
        {
            base.GeneratePlotMessagesCore(messages);
            if (messages.Count == 0 && Trellis.IsTrellising)
            {
                var mapChart = Context.GetAncestor<MapChart>();
                if (mapChart.HasMultiLayerTrellising && DataLayer == mapChart.TrellisLayerReference)
                {
                    ColumnExpressionParsed invalidColumnExpression;
                    bool foundInvalidExpression;
                    if (Trellis.TrellisMode == TrellisMode.Panels)
                    {
                        foundInvalidExpression = HasInvalidSecondaryLayerExpression(Trellis.PanelAxis, out invalidColumnExpression);
                    }
                    else
                    {
                        // The || stops at the first axis with an invalid expression, so
                        // invalidColumnExpression holds that axis's offending expression.
                        foundInvalidExpression = 
                            HasInvalidSecondaryLayerExpression(Trellis.ColumnAxis, out invalidColumnExpression) ||
                            HasInvalidSecondaryLayerExpression(Trellis.RowAxis, out invalidColumnExpression) ||
                            HasInvalidSecondaryLayerExpression(Trellis.PageAxis, out invalidColumnExpression);
                    }
                    if (foundInvalidExpression)
                    {
                        // Column names or subsets get their own message; any other invalid
                        // expression is reported with its pretty-printed text.
                        var errorMessage = invalidColumnExpression.IsColumnNamesOrSubsets
                            ? Localization.Format(Resources.MapChartTrellisMultipleLayersConfigurationError_SubsetsOrColumnNames)
                            : Localization.Format(Resources.MapChartTrellisMultipleLayersConfigurationError_InvalidExpression, invalidColumnExpression.PrettyPrint());

                        messages.Add(PlotMessage.Error(errorMessage));
                    }
                }
            }
        }

        /// <summary>
        /// Base layers produce no label bundle; subclasses may override this.
        /// </summary>
        internal virtual JsonBundle GenerateLayerVisualizationPanelLabels(Plot2dViewContext viewContext, Plot2dPanel panel, IndexSet limitingSet = null)
        {
            return null;
        }

        /// <summary>
        /// For layers other than the interactive one, returns null instead of the base outline
        /// effect.
        /// </summary>
        [Protected]
        internal sealed override ColorEffect GetMarkedOutlineColorEffect(Styles.Box box)
        {
            if (SkipMarkedAppearance)
            {
                return null;
            }
            return base.GetMarkedOutlineColorEffect(box);
        }

        /// <summary>
        /// Unmarked rows of non-interactive layers get ColorEffect.None as well.
        /// </summary>
        [Protected]
        internal sealed override ColorEffect GetUnmarkedColorEffect(Styles.Box box)
        {
            if (SkipMarkedAppearance)
            {
                return ColorEffect.None;
            }
            return base.GetUnmarkedColorEffect(box);
        }

        /// <summary>
        /// Adds a warning linked to the data relations when multiple-table mismatch warnings are
        /// enabled and some trellis expression found no match in this layer's table.
        /// </summary>
        internal virtual void GenerateLayerVisualizationIssues(VisualizationIssueCollection layerIssues)
        {
            if (ShowMultipleTablesMismatchWarnings && HasTrellisMismatches)
            {
                layerIssues.ReportWithHelp(Localization.Format(Resources.MapChartTrellisMismatchWarningTitle, DataLayer.Title), Resources.MapChartTrellisMismatchWarningMessage, SeverityRank.Warning,
                    Resources.ConfigurationWarning_MultipleTables_PropertyPageLinkMessage, new DocumentNodeHandle(Data.Relations), string.Empty);
            }
        }

        /// <summary>
        /// Sealed, so every layer goes through GetDefaultLegendItemsForLayer, which subclasses may
        /// override.
        /// </summary>
        internal sealed override void GetDefaultLegendItems(IList<LegendItem> items)
        {
            this.GetDefaultLegendItemsForLayer(items);
        }

        /// <summary>
        /// Schedules AddManualGeocodingColumnRelation for layers that the deserialization
        /// constructor registered under that key.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            if (compatibilityItems.Get(this, "AddManualGeocodingColumnRelation") is LayerVisualization)
            {
                // Concatenate with the column relations
                compatibilityCallbacks.AddCompatibilityConfigureCallback(this, AddManualGeocodingColumnRelation, false);
            }
        }

        [Protected]
        internal virtual void GetDefaultLegendItemsForLayer(IList<LegendItem> items)
        {
            items.Add(this.legendItem);
        }

        /// <summary>
        /// Runs the Geocoder's many-to-one relationship check on the current configuration and
        /// geocoding axis.
        /// </summary>
        internal GeocodingConfiguration GetGeocodingConfigurationWithCheckForManyToOneRelationship()
        {
            return Geocoder.CheckManyToOneRelationship(GeocodingConfiguration, GeocodingAxis);
        }

        /// <summary>
        /// Layers are not drawn on their own. The map chart renders them through the abstract panel
        /// methods, so the inherited drawing entry points throw.
        /// </summary>
        internal sealed override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            throw new InvalidOperationException("Use MapChart instead.");
        }

        internal sealed override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
        {
            throw new InvalidOperationException("Use MapChart instead.");
        }

        internal sealed override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            throw new InvalidOperationException("Use MapChart instead.");
        }

        /// <summary>
        /// Returns false without classifying when there is no data table or it is continuously
        /// streaming. Otherwise it classifies all of the table's columns.
        /// </summary>
        internal bool TryApplyAutomaticColumnClassification()
        {
            if (Data.DataTableReference == null || Data.DataTableReference.IsContinuousStreaming)
            {
                return false;
            }
            return Geocoder.TryApplyAutomaticColumnClassification(Data.DataTableReference.Columns);
        }

        /// <summary>
        /// Applies the best matching automatic geocoding hierarchy. When none matches at first, it
        /// makes one retry after clearing geocoding settings and reclassifying the axis columns.
        /// </summary>
        internal bool TryApplyAutomaticGeocoding(bool forceAutoLoad, bool allowChangeAxisExpression)
        {
            var hierarchyCollection = Context.GetAncestor<MapChart>().AutomaticGeocodingHierarchies;
            var rankingContext = new GeocodingHierarchyRankingContext(this);
            var bestHierarchy = Geocoder.GetBestMatchingHierarchy(rankingContext, hierarchyCollection, !allowChangeAxisExpression);
            if (bestHierarchy == null)
            {
                // The retry happens only when the ranked candidates name at least two different
                // hierarchies. If all candidates share one name, or there are none, control goes
                // straight to the null check below.
                var rankedHierarchies = Geocoder.RankMatchingHierarchies(rankingContext, hierarchyCollection, true, false).ToList();
                if (rankedHierarchies.Count > 0)
                {
                    var hierarchyName = rankedHierarchies.First().Hierarchy.Name;
                    if (rankedHierarchies.Any(mh => mh.Hierarchy.Name != hierarchyName))
                    {
                        // Existing geocoding settings on the table and axis are cleared before the
                        // axis columns are classified again and the match is retried.
                        Geocoder.ClearAllGeocodingSettings(Data.DataTableReference, GeocodingAxis);
                        if (TryColumnClassification(GeocodingAxis))
                        {
                            bestHierarchy = Geocoder.GetBestMatchingHierarchy(rankingContext, hierarchyCollection, !allowChangeAxisExpression);
                        }
                    }
                }

                // If there is still no hierarchy after the retry, or no retry was made, nothing is
                // applied and false is returned.
                if (bestHierarchy == null)
                {
                    return false;
                }
            }

            Geocoder.ApplyAutomaticGeocoding(this, bestHierarchy, forceAutoLoad, allowChangeAxisExpression);
            return true;
        }

        /// <summary>
        /// Classifies the columns referenced by the axis expressions. Unqualified column names
        /// resolve against this layer's table and qualified ones against the data manager's tables;
        /// unknown tables or columns are skipped.
        /// </summary>
        internal bool TryColumnClassification(Axis axis)
        {
            var dataManager = Context.GetService<DataManager>();
            var columnsToClassify = new List<DataColumn>();
            var geocodeAwareColumns = new List<DataColumn>();
            var dataTable = Data.DataTableReference;
            Geocoder.ForEachAxisExpression(dataTable, axis, expression =>
            {
                foreach (var columnName in expression.ColumnNamesQualified)
                {
                    DataTable table;
                    if (!columnName.HasTableName)
                    {
                        table = dataTable;
                    }
                    else if (!dataManager.Tables.TryGetValue(columnName.TableName, out table))
                    {
                        continue;
                    }

                    if (table != null && table.Columns.TryGetValue(columnName.Name, out DataColumn column))
                    {
                        if (Geocoder.GetColumnGeocodingAwareness(column))
                        {
                            geocodeAwareColumns.Add(column);
                        }
                        else
                        {
                            columnsToClassify.Add(column);
                        }
                    }
                }
            });

            // If any referenced column is already geocoding aware, the method returns true and the
            // remaining columns are left unclassified.
            if (geocodeAwareColumns.Count > 0)
            {
                return true;
            }
            return Geocoder.TryClassifyColumnsForValues(columnsToClassify);
        }

        /// <summary>
        /// Assigns the active geocoding table reference directly. The invariant keeper reassigns it
        /// from GeocodingConfiguration whenever its trigger fires.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void InitializeFromPre65(DataTable activeGeocodingTableReference)
        {
            this.activeGeocodingTableReference.Value = activeGeocodingTableReference;
        }

        #endregion

        /// <summary>
        /// Wires the change handlers and invariant keepers in a chain. When geocoding inputs
        /// change, the preferred geocoding is recomputed and GeocodingConfiguration follows. Its
        /// keeper then updates ActiveGeocodingTableReference, and the two handlers react to that
        /// table.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Tells the subclass each time the active geocoding table reference changes.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                ActiveGeocodingTableChanged,
                new Trigger[] { Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveGeocodingTableReference) });

            // Also fires when the data properties of the current active table change. The trigger
            // follows whichever table is active, so new projection metadata is picked up.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                ActiveGeocodingTableMetaDataChanged,
                new Trigger[]
                {
                    Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveGeocodingTableReference),
                    Trigger.CreateMutablePropertyTrigger<DataTable>(this, PropertyNames.ActiveGeocodingTableReference,
                        datatable => Trigger.CreateSubTreeTrigger(datatable, typeof(DataPropertyContainer), DataPropertyContainer.PropertyNames.Properties))
                });

            // Keeps ActiveGeocodingTableReference equal to the table the current configuration
            // uses.
            eventManager.AddInvariantKeeper(
                () =>
                {
                    var usedGeocodingTable = GeocodingConfiguration.UsedGeocodingTable;
                    ActiveGeocodingTableReference = usedGeocodingTable;
                },
                PropertyNames.GeocodingConfiguration,
                new Trigger[] { GetGeocodingConfigurationTrigger() });

            // Recomputes the preferred geocoding table from the data table, the geocoding
            // references, the axis and the data's preferred relations. It stays null when the
            // layer is not configured for geocoding or has no data table.
            eventManager.AddInvariantKeeper(
                () =>
                {
                    PreferredGeocoding newPreferredGeocoding = null;
                    if (IsConfiguredForGeocoding && Data.DataTableReference != null)
                    {
                        newPreferredGeocoding = Geocoder.FindPreferredGeocodingTable(Context.GetService<DataManager>(), Data.DataTableReference, GeocodingTableReferences, GeocodingAxis, Data.Relations.PreferredRelations);
                    }

                    var currentPreferredGeocoding = this.preferredGeocoding.Value;
                    // Assigning only on inequality means no change notification, and so no
                    // GeocodingConfiguration recompute, when the result is equal.
                    if (!Elteno.Dxp.Application.Visuals.Maps.PreferredGeocoding.IsEqual(newPreferredGeocoding, currentPreferredGeocoding))
                    {
                        this.preferredGeocoding.Value = newPreferredGeocoding;
                    }
                },
                PrivatePropertyNames.PreferredGeocoding,
                new Trigger[] { PreferredGeocodingTrigger(this) });

            // Keeps this layer's trellis mapped from the main trellis layer. This trigger includes
            // the layer's own trellis, unlike the one used for CanBeSecondaryTrellisLayer.
            eventManager.AddInvariantKeeper(
                MapTrellisPropertiesFromMainLayer,
                PrivatePropertyNames.TrellisMapping,
                new Trigger[] { GetTrellisMappingTrigger(true) });
        }

        /// <summary>
        /// Writes the fields that the deserialization constructor reads, under the same version and
        /// persistence conditions.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, this.legendItem);
            SerializeProperty(info, context, this.activeGeocodingTableReference);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingTableReferences, this.geocodingTableReferences);
            // The follow flag is written only for persisting version 51 or later, matching the
            // constructor, which reads it only from version 51.
            if (context.GetPersistingVersion().MajorVersion >= 51)
            {
                SerializeProperty(info, context, this.trellisingFollowsMainLayer);
            }

            // Preferred geocoding and trellis matches are left out of persistence; the invariant
            // keepers recompute them after loading.
            if (!context.IsPersistenceSerialization())
            {
                SerializeProperty(info, context, this.preferredGeocoding);
                SerializeProperty(info, context, this.trellisMatches);
            }
        }

        /// <summary>
        /// Names the data layer after its data table, when there is one.
        /// </summary>
        protected virtual void AutoConfigureLayerVisualization()
        {
            if (Data.DataTableReference != null)
            {
                DataLayer.Title = Data.DataTableReference.Name;
            }
        }

        private static bool IsGeographicColumnOfInterest(DataColumn column)
        {
            return column.DataType == DataType.String ||
                   column.DataType == DataType.Integer ||
                   column.DataType == DataType.Real ||
                   column.DataType == DataType.LongInteger ||
                   column.DataType == DataType.SingleReal;
        }

        private List<ColumnClassificationRequest> PrepareColumnClassificationSampleData(IEnumerable<DataColumn> dataColumns)
        {
            if (Data.DataTableReference == null)
            {
                return null;
            }

            var columns = dataColumns as IList<DataColumn>;

            if (!(dataColumns is IList<DataColumn>))
            {
                columns = dataColumns.ToList();
            }

            var requests = new Dictionary<string, List<string>>();

            var dataValueCursors = columns.Select(DataValueCursor.CreateFormatted).ToList();

            var indices = new List<int>();
            var rowCount = Data.DataTableReference.RowCount;
            if (rowCount <= 20)
            {
                indices = Enumerable.Range(0, rowCount).ToList();
            }
            else
            {
                var random = new Random(Data.DataTableReference.Name.GetHashCodeOrdinal());
                while (indices.Count < 20)
                {
                    var index = random.Next(0, rowCount);
                    if (!indices.Contains(index))
                    {
                        indices.Add(index);
                    }
                }
            }

            foreach (var dataRow in Data.DataTableReference.GetRows(indices, dataValueCursors.ToArray()))
            {
                if (dataRow == null)
                {
                    break;
                }
                for (var j = 0; j < dataValueCursors.Count; j++)
                {
                    if (dataValueCursors[j].CurrentValue == "(Empty)")
                    {
                        continue;
                    }

                    // columns[j] is read by the same index as the cursors, since the cursors were
                    // created from columns in the same order.
                    if (!IsGeographicColumnOfInterest(columns[j]))
                    {
                        continue;
                    }

                    if (requests.ContainsKey(columns[j].Name))
                    {
                        if (!requests[columns[j].Name].Contains(dataValueCursors[j].CurrentValue.Trim()))
                        {
                            requests[columns[j].Name].Add(dataValueCursors[j].CurrentValue.Trim());
                        }
                    }
                    else
                    {
                        requests.Add(columns[j].Name, new List<string> { dataValueCursors[j].CurrentValue.Trim() });
                    }
                }
            }

            return requests.Select(entry => new ColumnClassificationRequest { Column = entry.Key, Values = entry.Value.ToArray() }).ToList();
        }

        /// <summary>
        /// Triggered if: 
        ///     the geocode table has loaded in
        ///     the list of hierarchies for the map layer changes
        /// </summary>
        private static Trigger CanApplyAutomaticGeocodingTrigger_(DocumentNode node)
        {
            var layerVisualization = (LayerVisualization)node;
            // Fires on property changes of any column of the current data table, and follows the
            // data table reference when it changes.
            var dataTableReferenceTrigger = Trigger.CreateMutablePropertyTrigger<Elteno.Dxp.Data.DataTable>(layerVisualization.Data, VisualizationData.PropertyNames.DataTableReference,
                dataTableReference => Trigger.CreateSubTreeTrigger(dataTableReference.Columns, typeof(DataColumn), DataColumn.PropertyNames.Properties));

            // Also fires when the chart's list of automatic geocoding hierarchies changes, or when
            // the geocoding configuration's inputs change.
            var autoLoadHierarchiesTrigger = Trigger.CreatePropertyTrigger(layerVisualization.Context.GetAncestor<MapChart>(), MapChart.PropertyNames.AutomaticGeocodingHierarchies);
            var geocodingConfigurationTrigger = layerVisualization.GetGeocodingConfigurationTrigger();

            return Trigger.CreateCompositeTrigger(dataTableReferenceTrigger, geocodingConfigurationTrigger, autoLoadHierarchiesTrigger);
        }

        /// <summary>
        /// Adapter that lets GetGeocodingConfigurationTrigger serve as a stateless declarer.
        /// </summary>
        private static Trigger GeocodingConfigurationTrigger_(DocumentNode node)
        {
            var layerVisualization = (LayerVisualization)node;
            return layerVisualization.GetGeocodingConfigurationTrigger();
        }

        /// <summary>
        /// Uses the partial trigger rather than GetGeocodingConfigurationTrigger, so the
        /// PreferredGeocoding property this keeper maintains is not one of its own triggers. It
        /// adds the data manager's column relations.
        /// </summary>
        private static Trigger PreferredGeocodingTrigger(DocumentNode node)
        {
            var layerVisualization = (LayerVisualization)node;
            var dataManager = layerVisualization.Context.GetService<DataManager>();
            return Trigger.CreateCompositeTrigger(
                GetPartialGeocodingConfigurationTrigger(layerVisualization),
                dataManager.ColumnRelations.ColumnRelationsTrigger);
        }

        /// <summary>
        /// Follows the current data table and fires when its NeedsRefresh or IsRefreshableByNeed
        /// property changes.
        /// </summary>
        private static Trigger GetDataTableNeedsRefreshTrigger(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger<Elteno.Dxp.Data.DataTable>(((LayerVisualization)node).Data, VisualizationData.PropertyNames.DataTableReference, Elteno.Dxp.Data.DataTable.PropertyNames.NeedsRefresh, Elteno.Dxp.Data.DataTable.PropertyNames.IsRefreshableByNeed);
        }

        /// <summary>
        /// Concatenate with the other column relations stored in the data manager.
        /// </summary>
        private static void AddManualGeocodingColumnRelation(CompatibilityItemCollection compatibilityItems, DocumentNode node)
        {
            var layerVisualization = (LayerVisualization)node;
            // Acts only when the configuration is invalid, both tables exist, and the active
            // geocoding table differs from the data table. Then every manual relation between the
            // two tables is added to the document's column relations unless it is already there.
            if (!layerVisualization.GeocodingConfiguration.IsValid && layerVisualization.ActiveGeocodingTableReference != null && layerVisualization.Data.DataTableReference != null && !layerVisualization.ActiveGeocodingTableReference.Equals(layerVisualization.Data.DataTableReference))
            {
                var dataManager = layerVisualization.Context.GetAncestor<Document>().Data;
                foreach (var columnRelation in ColumnRelationCollection.FindTableRelations(layerVisualization.Data.DataTableReference, layerVisualization.ActiveGeocodingTableReference, RelationType.Manual))
                {
                    if (!dataManager.ColumnRelations.Contains(columnRelation))
                    {
                        dataManager.ColumnRelations.Add(columnRelation);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the active geocoding table's MapChart.GeographicCrs property as the layer
        /// projection when it is non-empty, differs from the current projection and is supported.
        /// An unsupported identifier is only logged.
        /// </summary>
        private void ActiveGeocodingTableMetaDataChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            // Nothing happens without an active table, or when the table lacks the property.
            if (ActiveGeocodingTableReference == null || !ActiveGeocodingTableReference.Properties.HasPropertyValue("MapChart.GeographicCrs"))
            {
                return;
            }

            // A value that is not a string becomes null here and is ignored by the check below.
            var meta = ActiveGeocodingTableReference.Properties["MapChart.GeographicCrs"] as string;

            if (!string.IsNullOrEmpty(meta) && Projection.Identifier != meta)
            {
                if (ProjectionService.IsSupportedIdentifier(meta))
                {
                    Log.Info($"Using meta data from {ActiveGeocodingTableReference.Name}: Setting layer '{DataLayer.Title}' projection to {meta}.");
                    Projection = new Projection(meta);
                }
                else
                {
                    Log.Warn($"Using meta data from {ActiveGeocodingTableReference.Name}: NOT setting layer '{DataLayer.Title}' projection to {meta}: unsupported projection.");
                }
            }
        }

        /// <summary>
        /// Forwards the new active geocoding table, which may be null, to the subclass.
        /// </summary>
        private void ActiveGeocodingTableChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            ActiveGeocodingTableChangedCore(ActiveGeocodingTableReference);
        }

        /// <summary>
        /// Full geocoding configuration dependencies: the partial trigger plus the
        /// PreferredGeocoding property.
        /// </summary>
        private Trigger GetGeocodingConfigurationTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                GetPartialGeocodingConfigurationTrigger(this),
                Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.PreferredGeocoding)
                );
        }

        /// <summary>
        /// Fires when geocoding table references are added or removed, or their properties, columns
        /// or column properties change. It also fires when the data table reference changes, and on
        /// whatever the subclass adds.
        /// </summary>
        private static Trigger GetPartialGeocodingConfigurationTrigger(LayerVisualization layerVisualization)
        {
            var geocodingTableReferencesTrigger = Trigger.CreateCompositeTrigger(
                                                                                Trigger.CreatePropertyTrigger(layerVisualization.GeocodingTableReferences, GeocodingTableReferenceCollection.PropertyNames.Items),
                                                                                Trigger.CreateSubTreeTrigger(layerVisualization.GeocodingTableReferences, typeof(GeocodingTableReference), GeocodingTableReference.PropertyNames.Properties)
                                                                                );
            var columnFlagsTrigger = Trigger.CreateCompositeTrigger(
                                                                    Trigger.CreateSubTreeTrigger(layerVisualization.GeocodingTableReferences, typeof(GeocodingTableReference), GeocodingTableReference.PropertyNames.Columns),
                                                                    Trigger.CreateSubTreeTrigger(layerVisualization.GeocodingTableReferences, typeof(GeocodingTableReference), GeocodingTableReference.PropertyNames.ColumnProperties));

            Trigger dataTableReferenceTrigger = Trigger.CreatePropertyTrigger(layerVisualization.Data,
                                                                              VisualizationData.PropertyNames.DataTableReference);

            Trigger customGeocodingConfigurationTrigger = layerVisualization.GetGeocodingConfigurationTriggerCore();
            return Trigger.CreateCompositeTrigger(geocodingTableReferencesTrigger, columnFlagsTrigger, dataTableReferenceTrigger, customGeocodingConfigurationTrigger);
        }

        /// <summary>
        /// Returns a new dictionary built from the current entries, so keys added to or removed
        /// from trellisMatches later do not appear in it.
        /// </summary>
        internal IDictionary<int, MatchedExpressionList> GetTrellisMatches()
        {
            return trellisMatches.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Fires when the follow flag, the chart trellis, the main-layer choice or its data
        /// configuration, this layer's table, or the column relations change. includeSelf adds this
        /// layer's own trellis.
        /// </summary>
        private Trigger GetTrellisMappingTrigger(bool includeSelf)
        {
            var followsTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.TrellisingFollowsMainLayer);
            var mapChart = Context.GetAncestor<MapChart>();
            var outsideTriggers = Trigger.CreatePropertyTrigger(mapChart.Trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.FullTrigger);
            // Follows the chart's main trellis layer as it changes, and never fires while there is
            // none.
            var mainTrellisLayerReferenceTrigger = Trigger.CreateMutablePropertyTrigger<MapChartDataLayer>(mapChart, MapChart.PropertyNames.TrellisLayerReference,
                    mainTrellisLayer => mainTrellisLayer != null
                        ? Trigger.CreatePropertyTrigger(mainTrellisLayer.Visualization, Visualization.PropertyNames.DataConfiguration)
                        : Trigger.NeverTrigger
                );

            Trigger ourTrellisTrigger = includeSelf ? Trigger.CreatePropertyTrigger(Trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.FullTrigger) : Trigger.NeverTrigger;
            var dataManager = Context.GetService<DataManager>();
            var relationsTrigger = Trigger.CreateCompositeTrigger(
                    dataManager.ColumnRelations.ColumnRelationsTrigger,
                    Trigger.CreatePropertyTrigger(Data.Relations, VisualizationRelations.PropertyNames.Items)
                );
            var ourTableReferenceTrigger = Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference);
            return Trigger.CreateCompositeTrigger(
                followsTrigger,
                outsideTriggers,
                mainTrellisLayerReferenceTrigger,
                ourTrellisTrigger,
                ourTableReferenceTrigger,
                relationsTrigger
                );
        }

        /// <summary>
        /// Sets all four trellis axes to the empty categorical expression.
        /// </summary>
        private void ClearTrellisExpressions()
        {
            var noneString = "<>";
            Trellis.ColumnAxis.Expression = noneString;
            Trellis.RowAxis.Expression = noneString;
            Trellis.PageAxis.Expression = noneString;
            Trellis.PanelAxis.Expression = noneString;
        }

        /// <summary>
        /// Invariant keeper body: rebuilds trellisMatches, and for a follower copies the trellis
        /// mode and maps each main-layer axis expression onto the matching axis of this layer.
        /// </summary>
        private void MapTrellisPropertiesFromMainLayer()
        {
            // Matches are cleared first, so a layer that stops following, or whose main layer
            // changes, keeps no stale matches.
            trellisMatches.Clear();
            if (!TrellisingFollowsMainLayer)
            {
                return;
            }

            MapChart mapChart = Context.GetAncestor<MapChart>();

            // Sets the target axis to the mapped expression, and stores the matches under the
            // given index only when there are any; same-table mapping yields none.
            void MapExpressions(Axis fromAxis, Axis toAxis, int index)
            {
                toAxis.Expression = MapTrellisExpressions(mapChart, fromAxis, out MatchedExpressionList mappedExpressions);
                if (mappedExpressions.Count > 0)
                {
                    this.trellisMatches[index] = mappedExpressions;
                }
            }

            // The main layer itself is never remapped; it only loses its matches above.
            if (DataLayer == mapChart.TrellisLayerReference)
            {
                return;
            }

            MapChartDataLayer mainLayer = mapChart.TrellisLayerReference;
            // Without a main layer, a following layer's axes are emptied.
            if (mainLayer == null)
            {
                ClearTrellisExpressions();
                return;
            }

            LayerVisualization mainLayerVisualization = mainLayer.Visualization;
            TrellisMode matchingTrellisMode = mainLayerVisualization.Trellis.TrellisMode;
            // The mode is copied before the axes, so the axes mapped below are the ones the mode
            // uses.
            Trellis.TrellisMode = matchingTrellisMode;

            if (matchingTrellisMode == TrellisMode.Panels)
            {
                MapExpressions(mainLayerVisualization.Trellis.PanelAxis, Trellis.PanelAxis, 0);
            }
            else
            {
                MapExpressions(mainLayerVisualization.Trellis.ColumnAxis, Trellis.ColumnAxis, 0);
                MapExpressions(mainLayerVisualization.Trellis.RowAxis, Trellis.RowAxis, 1);
                MapExpressions(mainLayerVisualization.Trellis.PageAxis, Trellis.PageAxis, 2);
            }
        }

        /// <summary>
        /// Valid when the expression references at least one column and is not a column names or
        /// subsets expression. For example, an expression naming no columns is rejected.
        /// </summary>
        private static bool IsValidSecondaryLayerExpression(ColumnExpressionParsed columnExpression)
        {
            return !columnExpression.IsColumnNamesOrSubsets &&
                columnExpression.ColumnNamesQualified.Count != 0;
        }

        /// <summary>
        /// Returns the axis expressions from the axis hierarchy configured on the axis's owning
        /// visualization. Gives false with null output when the axis plot expression is empty or
        /// there is no configuration for the axis.
        /// </summary>
        private static bool HasTrellisAxisExpressions(Axis trellisAxis, out IEnumerable<AxisExpressionParsed> axisExpressions)
        {
            axisExpressions = null;
            if (trellisAxis.PlotExpression.IsEmpty)
            {
                return false;
            }
            var trellisAxisConfiguration = trellisAxis.Context.GetAncestor<Visualization>().DataConfiguration.GetAxisConfiguration(trellisAxis.Name);
            if (trellisAxisConfiguration == null)
            {
                return false;
            }
            axisExpressions = trellisAxisConfiguration.HierarchyExpression.AsPlotExpression(true).AxisExpressions;
            return true;
        }

        /// <returns><code>&lt;&gt;</code> if axis <code>fromAxis</code> has no columns</returns>
        private string MapTrellisExpressions(MapChart mapChart, Axis fromAxis, out MatchedExpressionList matches)
        {
            // Joins the parts into a categorical expression: parts P1 and P2 give <P1 NEST P2>,
            // each part unqualified and pretty-printed, and no parts give <>.
            string CreateCategoricalExpression(IList<ColumnExpressionParsed> parts)
            {
                var sb = new StringBuilder();
                sb.Append('<');
                for (int i = 0; i < parts.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(" NEST ");
                    }
                    sb.Append(parts[i].Unqualify().PrettyPrint());
                }
                sb.Append('>');
                return sb.ToString();
            }

            // Matches start empty, so each early return below leaves no matches.
            matches = new MatchedExpressionList();

            // Expressions are mapped from the map chart's data table into this layer's table;
            // either one missing gives the empty expression.
            DataTable fromTable = mapChart.Data.DataTableReference;
            DataTable toTable = Data.DataTableReference;
            if (fromTable == null || toTable == null)
            {
                return "<>";
            }

            if (!HasTrellisAxisExpressions(fromAxis, out var axisExpressions))
            {
                return "<>";
            }

            // With a shared table, the main expressions are reused as they are after validation,
            // and no matches are produced.
            if (this.Data.DataTableReference == mapChart.Data.DataTableReference)
            {
                // No geocoding, does not need to take relations into account
                List<ColumnExpressionParsed> plainColumnExpressions = axisExpressions
                    .Select(a => a.AsValidatedColumnExpression)
                    .ToList();
                // A single invalid expression makes the whole axis map to the empty expression.
                if (plainColumnExpressions.Any(e => !IsValidSecondaryLayerExpression(e)))
                {
                    return "<>";
                }

                return CreateCategoricalExpression(plainColumnExpressions);
            }

            var matchedExpressions = new ImmutableListBuilder<MatchedExpression>(Array.Empty<MatchedExpression>());
            var categoricalMatchExpressions = new List<ColumnExpressionParsed>();

            var dataManager = Context.GetService<DataManager>();

            // Returns the first relation that maps the expression from the source table into this
            // layer's table, taking the data's preferred relations into account, or null when
            // there is none.
            MatchedColumnRelation GetMatchingRelation(ColumnExpressionParsed expression)
            {
                foreach (var match in dataManager.ColumnRelations.GetMatches(fromTable, expression, toTable, Data.Relations.PreferredRelations))
                {
                    return match.First;
                }
                return null;
            }

            foreach (var axisExpression in axisExpressions)
            {
                // Each main expression is qualified with the source table name before it is
                // validated and looked up in the relations.
                var stickToOurCountrySilly = axisExpression.AsValidatedColumnExpression.QualifyNames(fromTable.Name);
                if (!IsValidSecondaryLayerExpression(stickToOurCountrySilly))
                {
                    return "<>";
                }

                var mappingRelation = GetMatchingRelation(stickToOurCountrySilly);

                // An unmatched expression adds no part to the categorical expression. It still
                // gets a match with a null secondary expression, which HasTrellisMismatches and
                // ComputeCanBeSecondaryTrellisLayer treat as a mismatch.
                if (mappingRelation != null)
                {
                    categoricalMatchExpressions.Add(mappingRelation.MatchedExpression);
                }

                // Without a relation, the main transform falls back to
                // ColumnRelation.ValueColumnName and UseKeyOf is false.
                var matchedExpression = new MatchedExpression(
                    fromTable.Name, stickToOurCountrySilly.Unqualify().Expression, mappingRelation?.SourceTransform?.Expression ?? ColumnRelation.ValueColumnName,
                    toTable.Name, mappingRelation?.MatchedExpression?.Expression, mappingRelation?.MatchedTransform?.Expression, mappingRelation != null && mappingRelation.UseKeyOf);
                matchedExpressions.Add(matchedExpression);
            }

            // For example, main expressions X and Y, where only X has a relation to X2, yield two
            // matches and the expression <X2> with X2 unqualified.
            matches = new MatchedExpressionList(matchedExpressions.Build());
            return CreateCategoricalExpression(categoricalMatchExpressions);
        }

        /// <summary>
        /// Creates the three runtime properties and the three event relays; it is called at the end
        /// of both constructors.
        /// </summary>
        private void InitRuntimePropertiesAndEventRelays(out RuntimeProperty<GeocodingConfiguration> geocodingConfiguration, out RuntimeProperty<bool> canApplyAutomaticGeocoding, out RuntimeProperty<bool> canBeSecondaryTrellisLayer)
        {
            CreateRuntimeProperty(PropertyNames.GeocodingConfiguration, out geocodingConfiguration, GeocodingConfigurationTrigger, GeocodingConfigurationCompute);
            CreateRuntimeProperty(PropertyNames.CanApplyAutomaticGeocoding, out canApplyAutomaticGeocoding, CanApplyAutomaticGeocodingTrigger, CanApplyAutomaticGeocodingCompute);
            CreateRuntimeProperty(PropertyNames.CanBeSecondaryTrellisLayer, out canBeSecondaryTrellisLayer, CanBeSecondaryTrellisLayerTrigger, CanBeSecondaryTrellisLayerComputer);

            // The event relays forward the data table refresh, extent and reset-extent triggers to
            // affected views.
            CreateEventRelay(PropertyNames.DataTableNeedsRefresh, DataTableNeedsRefreshTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Extent, node => GetExtentTrigger(), EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.ResetViewExtent, node => GetResetViewExtentTrigger(), EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Uses the trellis mapping trigger without this layer's own trellis.
        /// </summary>
        private static readonly StatelessDependencyDeclarer CanBeSecondaryTrellisLayerTrigger = node => ((LayerVisualization)node).GetTrellisMappingTrigger(false);

        private static readonly StatelessPropertyComputer<bool> CanBeSecondaryTrellisLayerComputer = node => ((LayerVisualization)node).ComputeCanBeSecondaryTrellisLayer();

        /// <summary>
        /// returns <code>true</code> if the axis Expression is not valid to be used for secondary layer
        /// </summary>
        private bool HasInvalidSecondaryLayerExpression(Axis trellisAxis, out ColumnExpressionParsed invalidColumnExpression)
        {
            // Gives false with null output when there is no data table or the axis has no
            // expressions. Otherwise returns the first expression, qualified with this layer's
            // table name, that fails IsValidSecondaryLayerExpression.
            DataTable dataTable = Data.DataTableReference;
            if (dataTable == null || !HasTrellisAxisExpressions(trellisAxis, out var axisExpressions))
            {
                invalidColumnExpression = null;
                return false;
            }

            foreach (var axisExpression in axisExpressions)
            {
                var expression = axisExpression.AsValidatedColumnExpression.QualifyNames(dataTable.Name);
                if (!IsValidSecondaryLayerExpression(expression))
                {
                    invalidColumnExpression = expression;
                    return true;
                }
            }

            invalidColumnExpression = null;
            return false;
        }
    }
}
