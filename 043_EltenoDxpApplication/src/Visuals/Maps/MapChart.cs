/*
 * Displays an ordered stack of map layers (tile, WMS, image and data layers) under one projection
 * and one view extent, and sends marking, picking, highlighting, tooltip and coloring-service
 * requests to a single interactive data layer. Layout computes the actual view extent, its scale
 * step and a geographic-to-GDI transform, and stores them as a MapChartViewContext in the plot
 * view context; the render, highlight, zoom-rectangle and set-of-layers paths read that context
 * back. Event handlers copy the chart's Data and Trellis nodes to and from the trellis layer's
 * visualization, using one shared reentrancy flag. Every document property is undoable and is
 * persisted with version checks, so files written at older persistence versions load with defaults
 * and older formats can still be written.
 */
namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using Range = Elteno.Dxp.Data.Range;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Application.Compatibility;
    using Elteno.Dxp.Application.Tools;
    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.ConditionalColoring;
    using Elteno.Dxp.Application.Visuals.Configuration;
    using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
    using Elteno.Dxp.Application.Visuals.Configuration.InteractionMode;
    using Elteno.Dxp.Application.Visuals.Configuration.LayersControl;
    using Elteno.Dxp.Application.Visuals.Configuration.ShowScale;
    using Elteno.Dxp.Application.Visuals.Configuration.ShowSearchField;
    using Elteno.Dxp.Application.Visuals.Configuration.Zoom;
    using Elteno.Dxp.Application.Visuals.MapComponents;
    using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
    using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Application.Visuals.ValueRenderers;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Drawing;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Library;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Framework.Styles;
    using Elteno.Dxp.Framework.Utilities;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Json;
    using ScaleStepCollection = Elteno.Dxp.Application.Visuals.MapComponents.ScaleStepCollection;
    using AppResources = Elteno.Dxp.Application.Properties.Resources;

    /// <summary>
    /// A chart that displays different map layers.
    /// </summary>
    [Serializable]
    [ApiVersion("6.5.0")]
    [ToolContext]
    [PersistenceVersion(52, 0)]
    [PersistenceCompatibilityFieldAdded(25, 0, "MarkingMode", typeof(MarkingMode))]
    [PersistenceCompatibilityFieldAdded(31, 0, "ShowSearchField", typeof(Boolean))]
    [PersistenceCompatibilityFieldAdded(36, 0, "InitialExtent", typeof(InitialExtent))]
    [PersistenceCompatibilityFieldAdded(43, 0, "RememberedAutoZoomExtent", typeof(RememberedAutoZoomExtent))]
    [PersistenceCompatibilityFieldAdded(43, 0, "ShowExtentLimit", typeof(Boolean))]
    [PersistenceCompatibilityFieldAdded(44, 0, "SavedProjections", typeof(IList<ProjectionItem>))]
    [PersistenceCompatibilityFieldAdded(51, 0, "ShowTrellisLayerNotifications", typeof(Boolean))]
    [PersistenceCompatibilityFieldAdded(52, 0, "ShowInteractionOverlay", typeof(Boolean))]
    public sealed class MapChart : TrellisVisualization, ILayeredVisualization
    {
        /// <summary>
        /// Key of a data table property that holds a coordinate reference system identifier.
        /// TryAutoConfigureFromFeatureTable gives a new feature layer this projection when the key
        /// is present and the projection service supports the identifier.
        /// </summary>
        private const string GeographicCrsPropertyKey = "MapChart.GeographicCrs";
        /// <summary>
        /// Aggregation method name that GetDefaultAggregationMethodCore returns for Binary columns
        /// in place of the base class default.
        /// </summary>
        private const string DefaultAggregatedValueRenderer = "MostCommon";
        /// <summary>
        /// Upper bound on how many layers may contribute items in GetLegendItems. Counting runs
        /// from the topmost layer down, so once 30 layers have been counted, the lower layers add
        /// nothing.
        /// </summary>
        private const Int32 MaxDisplayedLayersInTooltip = 30;
        /// <summary>
        /// One sixtieth of a degree, which is one arc-minute. ExtendExtentToMinimum uses it as the
        /// smallest span allowed on each axis: it builds a square of this size in WGS84 and
        /// projects it into the map's projection.
        /// </summary>
        private const Double MinExtentSpanDegrees = 1.0 / 60;

        #region Values

        private readonly UndoableProperty<bool> autoZoom;
        private readonly UndoableProperty<GeocodingHierarchiesCollection> automaticGeocodingHierarchies;
        private readonly UndoableProperty<Projection> projection;
        private readonly UndoableProperty<InteractionMode> interactionMode;
        private readonly UndoableProperty<MarkingMode> markingMode;
        private readonly UndoableCrossReferenceProperty<MapChartDataLayer> interactiveLayer;
        private readonly MapChartLayerCollection layers;
        private readonly UndoableProperty<ScaleStepCollection> scaleSteps;
        private readonly UndoableProperty<bool> showInteractionMode;
        private readonly UndoableProperty<bool> showSearchField;
        private readonly UndoableProperty<bool> showLayerHandler;
        private readonly UndoableProperty<bool> showNavigationControls;
        private readonly UndoableProperty<bool> showScale;
        private readonly UndoableProperty<MapChartTransform> transform;
        private readonly UndoableCrossReferenceProperty<MapChartDataLayer> trellisLayer;
        /// <summary>
        /// Null means that no explicit extent is set. In that case GetViewExtent derives one from
        /// auto-zoom, from the remembered auto-zoom extent or from the initial extent, in that
        /// order.
        /// </summary>
        private readonly UndoableProperty<GeographicExtent> viewExtent;
        private readonly UndoableProperty<Boolean> showDatumShiftWarnings;
        private readonly UndoableProperty<Boolean> showInteractionOverlay;
        private readonly UndoableProperty<Boolean> showGeocodingWarnings;
        private readonly UndoableProperty<InitialExtent> initialExtent;
        private readonly UndoableProperty<LayerHandlerState> layerHandlerState;
        private readonly UndoableProperty<Boolean> showExtentLimit;
        /// <summary>
        /// Written when auto-zoom is turned off and cleared by HandleResetViewExtent. While no
        /// explicit view extent exists, GetViewExtent uses it ahead of the initial extent.
        /// </summary>
        private readonly UndoableProperty<RememberedAutoZoomExtent> rememberedAutoZoomExtent;

        /// <summary>
        /// Reentrancy guard shared by DataChangedInLayer and DataChangedInMapChart. It is true
        /// while one of them is copying Data and Trellis, so the trigger raised by that copy does
        /// not start the copy in the opposite direction. It is not serialized, so a deserialized
        /// instance starts with it false.
        /// </summary>
        [NonSerialized]
        private Boolean isSynchronizingDataNodes;

        /// <summary>
        /// Projection choices stored with the chart. InitializeSavedProjections rebuilds the list
        /// from preferences, and UpdateSavedProjections appends the current projection whenever
        /// Projection changes.
        /// </summary>
        private readonly UndoableList<ProjectionItem> savedProjections;
        private readonly UndoableProperty<Boolean> showTrellisLayerNotifications;

        #endregion

        #region Constructors

        // Marked as private to not be possible to construct outside of the library.
        private MapChart()
        {
            // Defaults for a chart created new. The deserialization constructor uses other
            // defaults for some of the same properties when it reads older files: ShowSearchField
            // and ShowTrellisLayerNotifications start false there. Layers is a read-only property,
            // so its collection instance is kept for the chart's lifetime and only its items
            // change.
            CreateReadOnlyProperty(PrivatePropertyNames.Layers, new MapChartLayerCollection(), out layers);
            CreateProperty(PropertyNames.AutoZoom, out autoZoom, false);
            CreateProperty(PropertyNames.ShowSearchField, out showSearchField, true);
            CreateProperty(PropertyNames.ShowNavigationControls, out showNavigationControls, true);
            CreateProperty(PropertyNames.ShowInteractionMode, out showInteractionMode, true);
            CreateProperty(PropertyNames.ShowLayerHandler, out showLayerHandler, true);
            CreateProperty(PropertyNames.ShowScale, out showScale, true);
            CreateProperty(PropertyNames.InteractionMode, out interactionMode, InteractionMode.Default);
            CreateProperty(PropertyNames.MarkingMode, out markingMode, MarkingMode.Rectangle);
            CreateProperty(PropertyNames.InteractiveLayerReference, out interactiveLayer, null);
            CreateProperty(PropertyNames.TrellisLayerReference, out trellisLayer, null);
            CreateProperty(PropertyNames.Projection, out projection, Projection.WebMercator);
            CreateProperty(PropertyNames.ViewExtent, out viewExtent, null);
            CreateProperty(PrivatePropertyNames.ScaleSteps, out scaleSteps, ScaleStepCollection.Default);
            CreateProperty(PropertyNames.AutomaticGeocodingHierarchies, out automaticGeocodingHierarchies, null);
            CreateProperty(PropertyNames.Transform, out transform, MapChartTransform.Identity);
            CreateProperty(PropertyNames.ShowDatumShiftWarnings, out showDatumShiftWarnings, true);
            CreateProperty(PropertyNames.ShowInteractionOverlay, out showInteractionOverlay, false);
            CreateProperty(PropertyNames.ShowGeocodingWarnings, out showGeocodingWarnings, true);
            CreateProperty(PrivatePropertyNames.InitialExtent, out initialExtent, new InitialExtent());
            CreateProperty(PrivatePropertyNames.RememberedAutoZoomExtent, out rememberedAutoZoomExtent, null);
            CreateProperty(PropertyNames.LayerHandlerState, out layerHandlerState, LayerHandlerState.Collapsed);
            CreateProperty(PrivatePropertyNames.ShowExtentLimit, out showExtentLimit, false);
            CreateProperty(PropertyNames.SavedProjections, out savedProjections);
            CreateProperty(PrivatePropertyNames.ShowTrellisLayerNotifications, out showTrellisLayerNotifications, true);

            // Must run after Projection is created. The current projection's identifier is added
            // to the list when it is missing and not custom, and the matching item is the only one
            // given a proj4 definition.
            InitializeSavedProjections();

            InitLegendItems();
        }

        // Called by the document persistence framework when an instance is to be created from file.
        // Marked as private to not be possible to construct outside of the library.
        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", MessageId = "context", Justification = "Object serialization constructor.")]
        private MapChart(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These properties are read with no version check, so every file this constructor
            // accepts must contain them.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, out layers);
            DeserializeProperty(info, context, PropertyNames.AutoZoom, out autoZoom);
            DeserializeProperty(info, context, PropertyNames.ShowNavigationControls, out showNavigationControls);
            DeserializeProperty(info, context, PropertyNames.ShowInteractionMode, out showInteractionMode);
            DeserializeProperty(info, context, PropertyNames.ShowLayerHandler, out showLayerHandler);
            DeserializeProperty(info, context, PropertyNames.ShowScale, out showScale);
            DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.ScaleFont);
            DeserializeProperty(info, context, PropertyNames.ViewExtent, out viewExtent);
            DeserializeProperty(info, context, PrivatePropertyNames.ScaleSteps, out scaleSteps);
            DeserializeProperty(info, context, PropertyNames.AutomaticGeocodingHierarchies, out automaticGeocodingHierarchies);
            DeserializeProperty(info, context, PropertyNames.Transform, out transform);

            // Each block below either reads a property or creates it with a default. A property
            // added at some persistence version is created when the file is older than that
            // version. Several blocks also create it when the entry is missing even though the
            // version is high enough.
            var persistedVersion = GetPersistedVersion(info, context, typeof(MapChart));
            
            if (persistedVersion.IsLessThan(43, 0) || !HasSerializedProperty(info, PrivatePropertyNames.RememberedAutoZoomExtent))
            {
                CreateProperty(PrivatePropertyNames.RememberedAutoZoomExtent, out rememberedAutoZoomExtent, null);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.RememberedAutoZoomExtent, out rememberedAutoZoomExtent);
            }

            if (persistedVersion.IsLessThan(43, 0) || !HasSerializedProperty(info, PrivatePropertyNames.ShowExtentLimit))
            {
                CreateProperty(PrivatePropertyNames.ShowExtentLimit, out showExtentLimit, false);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.ShowExtentLimit, out showExtentLimit);
            }

            if (persistedVersion.IsLessThan(36, 0) || !HasSerializedProperty(info, PropertyNames.ShowGeocodingWarnings))
            {
                CreateProperty(PropertyNames.ShowGeocodingWarnings, out showGeocodingWarnings, true);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ShowGeocodingWarnings, out showGeocodingWarnings);
            }

            if (persistedVersion.IsLessThan(36, 0) || !HasSerializedProperty(info, PropertyNames.LayerHandlerState))
            {
                CreateProperty(PropertyNames.LayerHandlerState, out layerHandlerState, LayerHandlerState.Collapsed);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.LayerHandlerState, out layerHandlerState);
            }

            if (persistedVersion.IsLessThan(36, 0) || !HasSerializedProperty(info, PrivatePropertyNames.InitialExtent))
            {
                CreateProperty(PrivatePropertyNames.InitialExtent, out initialExtent, new InitialExtent());
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.InitialExtent, out initialExtent);
            }

            // MarkingMode checks only the version and not whether the entry is present, so any
            // file at version 25 or later must carry it.
            if (persistedVersion.IsLessThan(25, 0))
            {
                CreateProperty(PropertyNames.MarkingMode, out markingMode, Visuals.Maps.MarkingMode.Rectangle);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.MarkingMode, out markingMode);
            }

            // Files older than version 31 get the search field hidden, while new charts show it by
            // default.
            if (persistedVersion.IsLessThan(31, 0))
            {
                CreateProperty(PropertyNames.ShowSearchField, out showSearchField, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ShowSearchField, out showSearchField);
            }

            // Files older than version 14 store a legacy CRS value and direct layer references
            // under older entry names, and they are converted here. Their boolean navigation flag
            // becomes InteractionMode.Panning when true and Default when false. Newer files read
            // all five properties directly.
            if (persistedVersion.IsLessThan(14, 0))
            {
                var uploadedCrs = (Pre65MapChartCrs)info.GetValue("Crs", typeof(Pre65MapChartCrs));
                var pre65Projection = Pre65MapChartCrs.CreateProjection(uploadedCrs);
                
                CreateProperty(PropertyNames.Projection, out projection, pre65Projection);

                CreateProperty(PropertyNames.InteractiveLayerReference, out interactiveLayer, (MapChartDataLayer)info.GetValue("InteractiveLayer", typeof(MapChartDataLayer)));

                CreateProperty(PropertyNames.TrellisLayerReference, out trellisLayer, (MapChartDataLayer)info.GetValue("TrellisLayer", typeof(MapChartDataLayer)));

                CreateProperty(PropertyNames.ShowDatumShiftWarnings, out showDatumShiftWarnings, true);

                // The old boolean navigation flag is mapped to the interaction mode enum.
                CreateProperty(PropertyNames.InteractionMode, out interactionMode, info.GetBoolean("InteractionModeIsNavigation") ? InteractionMode.Panning : InteractionMode.Default);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.Projection, out projection);
                DeserializeProperty(info, context, PropertyNames.InteractiveLayerReference, out interactiveLayer);
                DeserializeProperty(info, context, PropertyNames.TrellisLayerReference, out trellisLayer);
                DeserializeProperty(info, context, PropertyNames.ShowDatumShiftWarnings, out showDatumShiftWarnings);
                DeserializeProperty(info, context, PropertyNames.InteractionMode, out interactionMode);
            }

            // When the file has no saved list, it is rebuilt from the current preferences and from
            // the projection read above. That is why this block comes after the projection block.
            if (persistedVersion.IsLessThan(44, 0) || !HasSerializedProperty(info, PropertyNames.SavedProjections))
            {
                CreateProperty(PropertyNames.SavedProjections, out savedProjections);
                InitializeSavedProjections();
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.SavedProjections, out savedProjections);
            }
            
            // Files older than version 51 keep trellis-layer notifications switched off, while new
            // charts default to on.
            if (persistedVersion.IsLessThan(51, 0))
            {
                CreateProperty(PrivatePropertyNames.ShowTrellisLayerNotifications, out showTrellisLayerNotifications, false);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.ShowTrellisLayerNotifications, out showTrellisLayerNotifications);
            }

            // Both paths leave the overlay off unless a file at version 52 or later stored it as
            // on.
            if (persistedVersion.IsLessThan(52, 0))
            {
                CreateProperty(PropertyNames.ShowInteractionOverlay, out showInteractionOverlay, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.ShowInteractionOverlay, out showInteractionOverlay);
            }
        }

        #endregion

        #region Marker Layer Own Properties

        /// <summary>
        /// Gets or sets whether automatic zooming will be enabled or disabled for map chart visualization.
        /// In case it is enabled, only the map chart will be zoomed and panned to fit all data items.
        /// In case autozoom is enabled, resetting the view will always reset the map so that all data is visible.
        /// </summary>
        /// <remarks>
        /// <para>Changes will turn on/off local zooming. Setting this property to true will also reset the current zoom and pan level to fit all items.</para>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool AutoZoom
        {
            [ApiVersion("6.5.0")]
            get { return autoZoom.Value; }
            [ApiVersion("6.5.0")]
            set
            {
                // Both the extent change and the flag change run inside one transaction. The
                // extents are touched only when the value actually changes; assigning the current
                // value only rewrites the flag.
                Transactions.ExecuteTransaction(() =>
                {
                    if (autoZoom.Value != value)
                    {
                        if (value)
                        {
                            // Turning auto-zoom on drops any explicit extent, so GetViewExtent
                            // returns AutoZoomExtent from then on.
                            ViewExtent = null;
                        }
                        else
                        {
                            // Turning auto-zoom off stores a new RememberedAutoZoomExtent. While
                            // no explicit extent is set, GetViewExtent uses it ahead of the
                            // initial extent.
                            rememberedAutoZoomExtent.Value = new RememberedAutoZoomExtent();
                        }
                    }

                    autoZoom.Value = value;
                });
            }
        }

        /// <summary>
        /// Gets and sets the interaction mode for the visualization.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public InteractionMode InteractionMode
        {
            [ApiVersion("6.5.0")]
            get { return interactionMode.Value; }
            [ApiVersion("6.5.0")]
            set { interactionMode.Value = value; }
        }

        /// <summary>
        /// Gets and sets the marking mode for the visualization.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public MarkingMode MarkingMode
        {
            [ApiVersion("7.6.0")]
            get { return markingMode.Value; }
            [ApiVersion("7.6.0")]
            set { markingMode.Value = value; }
        }

        /// <summary>
        /// Gets or sets the map chart data layer that determines the current interaction (e.g., marking), if any.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public MapChartDataLayer InteractiveLayerReference
        {
            [ApiVersion("6.5.0")]
            get { return interactiveLayer.Value; }
            [ApiVersion("6.5.0")]
            set { interactiveLayer.Value = value; }
        }

        /// <summary>
        /// Gets the layer collection in the map chart.
        /// </summary>
        public MapChartLayerCollection Layers
        {
            [ApiVersion("6.5.0")]
            get { return layers; }
        }

        /// <summary>
        /// The font used for rendering the scale. It is obsolete. Use ScaleFontMetadata.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use ScaleFontMetadata instead.")]
        public Font ScaleFont
        {
            // Both accessors go through ScaleFontInternal, so the only value stored is the
            // FontInfo under the ScaleFont property name.
            [ApiVersion("6.5.0")]
            get { return ScaleFontInternal.ConvertToSystemDrawing(); }
            [ApiVersion("6.5.0")]
            set { ScaleFontInternal = value.ConvertToSfFont(); }
        }

        /// <summary>
        /// The font metadata used for the scale.
        /// </summary>
#pragma warning disable 618
        public FontMetadata ScaleFontMetadata
        {
            [ApiVersion("12.5.0")]
            get
            {
                // Reads the font stored under ScaleFont in the VisualContent containment model.
                // ScaleFontInternal and the obsolete ScaleFont property both read and write
                // through this property, so all three show the same font.
                return this.GetFontInfo(PropertyNames.ScaleFont, ContainmentModel.VisualContent).ToMetadata();
            }

            [ApiVersion("12.5.0")]
            set
            {
                // A null value throws here, before anything is stored.
                Robustness.ValidateArgumentNotNull("value", value);
                this.SetFont(PropertyNames.ScaleFont, value.ToFontInfo());
            }
        }

        /// <summary>
        /// Font that RenderScale draws with. Each get rebuilds a cached font from
        /// ScaleFontMetadata, and the setter writes back through ScaleFontMetadata.
        /// </summary>
        internal SfFont ScaleFontInternal
        {
            get
            {
                var fontInfoMetaData = ScaleFontMetadata;
                return fontInfoMetaData.ToFontInfo().ToCachedFont();
            }

            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                ScaleFontMetadata = new FontInfo(value).ToMetadata();
            }
        }
#pragma warning restore 618

        /// <summary>
        /// Gets and sets whether interaction mode handler is shown.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool ShowInteractionMode
        {
            [ApiVersion("6.5.0")]
            get { return showInteractionMode.Value; }
            [ApiVersion("6.5.0")]
            set { showInteractionMode.Value = value; }
        }

        /// <summary>
        /// Gets and sets whether the search field is displayed.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool ShowSearchField
        {
            [ApiVersion("7.11.0")]
            get { return showSearchField.Value; }
            [ApiVersion("7.11.0")]
            set { showSearchField.Value = value; }
        }

        /// <summary>
        /// Gets and sets whether the layer handler overlay is shown.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool ShowLayerHandler
        {
            [ApiVersion("6.5.0")]
            get { return showLayerHandler.Value; }
            [ApiVersion("6.5.0")]
            set { showLayerHandler.Value = value; }
        }

        /// <summary>
        /// Gets and sets whether the map navigation controls are shown. (These are the zoom in, zoom out, and reset controls.)
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool ShowNavigationControls
        {
            [ApiVersion("6.5.0")]
            get { return showNavigationControls.Value; }
            [ApiVersion("6.5.0")]
            set { showNavigationControls.Value = value; }
        }

        /// <summary>
        /// Gets and sets whether the scale is shown in the bottom left corner of the visualization.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public bool ShowScale
        {
            [ApiVersion("6.5.0")]
            get { return showScale.Value; }
            [ApiVersion("6.5.0")]
            set { showScale.Value = value; }
        }

        /// <summary>
        /// Gets or sets the background image transform if the background is set to an image.
        /// </summary>
        public MapChartTransform Transform
        {
            [ApiVersion("6.5.0")]
            get { return transform.Value; }
            [ApiVersion("6.5.0")]
            set { transform.Value = value; }
        }

        /// <summary>
        /// Gets or sets the map chart data layer that determines the trellis plots this map chart will appear in.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public MapChartDataLayer TrellisLayerReference
        {
            [ApiVersion("6.5.0")]
            get { return trellisLayer.Value; }
            [ApiVersion("6.5.0")]
            set { trellisLayer.Value = value; }
        }

        /// <summary>
        /// Gets or sets the projection used to transform the map data. If the projection is None, no transformation will be done.
        /// </summary>
        /// <remarks>
        /// <para>The projection property must be one of the values of the <see cref="Projection"/> enum, or an EPSG code from
        /// <see href="http://spatialreference.org/ref/epsg/">spatialreference.org</see>.</para>
        /// </remarks>
        public Projection Projection
        {
            [ApiVersion("6.5.0")]
            get { return projection.Value; }
            [ApiVersion("6.5.0")]
            set { projection.Value = value; }
        }

        /// <summary>
        /// Returns true only when an explicit view extent is stored, and then gives that extent.
        /// Otherwise it fills extent with a derived one and returns false. With auto-zoom on, the
        /// derived extent is AutoZoomExtent; with it off, the order is the remembered auto-zoom
        /// extent, then the initial extent, then an invalid extent in the current projection.
        /// CalculateActualViewExtent treats the false result as a sign that layer margins must be
        /// added.
        /// </summary>
        private bool GetViewExtent(out GeographicExtent extent)
        {
            extent = viewExtent.Value;
            if (extent != null)
            {
                return true;
            }

            if (AutoZoom)
            {
                extent = AutoZoomExtent;
            }
            else
            {
                extent = RememberedAutoZoomExtent ?? InitialExtent ?? GeographicExtent.CreateInvalid(Projection);
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the extent of the view.
        /// </summary>
        /// <remarks>
        /// <para>This property is synchronized with the web player.</para>
        /// </remarks>
        public GeographicExtent ViewExtent
        {
            // A null stored value is replaced by the derived extent from GetViewExtent. Assigning
            // null therefore clears the explicit extent, and reading the property afterwards
            // returns the derived extent rather than null.
            [ApiVersion("6.5.0")]
            get
            {
                GeographicExtent extent;
                GetViewExtent(out extent);
                return extent;
            }
            [ApiVersion("6.5.0")]
            set { viewExtent.Value = value; }
        }

        /// <summary>
        /// Gets or sets the layer handler state.
        /// </summary>
        public LayerHandlerState LayerHandlerState
        {
            [ApiVersion("10.3.0")]
            get { return layerHandlerState.Value; }
            [ApiVersion("10.3.0")]
            set { layerHandlerState.Value = value; }
        }

        #endregion

        #region Marker Layer Internal Properties

        internal bool HasMultiLayerTrellising
        {
            get
            {
                // Without trellising there are no panels to split, so the answer is false. With
                // trellising, it is true when some data layer other than the trellis layer has
                // TrellisingFollowsMainLayer set.
                if (!Trellis.IsTrellising)
                {
                    return false;
                }
                return Layers.OfType<MapChartDataLayer>().Any(l => l.Visualization.TrellisingFollowsMainLayer && !ReferenceEquals(TrellisLayerReference, l));
            }
        }

        internal bool ShowTrellisLayerNotifications
        {
            get { return showTrellisLayerNotifications.Value; }
            set { showTrellisLayerNotifications.Value = value; }
        }

        #endregion

        #region ILayeredVisualization Implementation

        /// <summary>
        /// The table and the marking both come from the interactive layer's visualization. Both are
        /// null when no interactive layer is set.
        /// </summary>
        DataTable ILayeredVisualization.ActiveDataTableReference => InteractiveLayerVisualization?.Data.DataTableReference;

        DataMarkingSelection ILayeredVisualization.ActiveMarkingReference => InteractiveLayerVisualization?.Data.MarkingReference;

        Visualization ILayeredVisualization.GetInteractiveVisualization()
        {
            return InteractiveLayerVisualization;
        }

        /// <summary>
        /// A visualization is returned only when there is exactly one data layer; zero or several
        /// data layers give null.
        /// </summary>
        Visualization ILayeredVisualization.GetSingleVisualizationForWebPropertyPage()
        {
            if (DataLayers.Count() == 1)
            {
                return DataLayers.First().Visualization;
            }

            return null;
        }

        TrellisVisualization ILayeredVisualization.GetTrellisVisualization()
        {
            return TrellisLayerReference?.Visualization;
        }

        /// <summary>
        /// Fires whenever TrellisLayerReference changes, and hands the newly referenced layer's
        /// visualization to the declarer.
        /// </summary>
        Trigger ILayeredVisualization.CreateTrellisVisualizationChangedTrigger(ReferenceTriggerDeclarer<TrellisVisualization> declarer)
        {
            return Trigger.CreateMutablePropertyTrigger<MapChartDataLayer>(
                this,
                PropertyNames.TrellisLayerReference,
                dataLayer => declarer(dataLayer.Visualization));
        }

        IEnumerable<Visualization> ILayeredVisualization.GetVisualizations()
        {
            return DataLayers.Select(layer => layer.Visualization);
        }

        void ILayeredVisualization.HighlightObject(PickResult markable)
        {
            InteractiveLayerReference?.Visualization.HighlightObject(markable);
        }

        /// <summary>
        /// Marks against a snapshot of the interactive layer's visualization; the snapshot is
        /// disposed when the call returns. Without an interactive layer the call does nothing.
        /// </summary>
        void ILayeredVisualization.MarkObject(Plot2dMarkInfo markable, DataSelectionOperation markMode)
        {
            var dataLayer = InteractiveLayerReference;
            if (dataLayer == null)
            {
                return;
            }

            using (var snapshot = Snapshot<LayerVisualization>.Create(dataLayer.Visualization))
            {
                dataLayer.Visualization.MarkObject(markable, markMode, snapshot);
            }
        }

        void ILayeredVisualization.MarkObject(PickResult markable, DataSelectionOperation operation)
        {
            InteractiveLayerReference?.Visualization.MarkObject(markable, operation);
        }

        #endregion

        #region Marker Layer Internalish Properties

        /// <summary>
        /// Null when no interactive layer is set. The delegating members below use null propagation
        /// on this value, so they do nothing or return null in that case.
        /// </summary>
        internal LayerVisualization InteractiveLayerVisualization => InteractiveLayerReference?.Visualization;

        #endregion

        #region Marker Layer Internal Properties

        internal bool ShowDatumShiftWarnings
        {
            get { return showDatumShiftWarnings.Value; }
            set { showDatumShiftWarnings.Value = value; }
        }

        internal bool ShowInteractionOverlay
        {
            get { return showInteractionOverlay.Value; }
            set { showInteractionOverlay.Value = value; }
        }

        internal bool ShowGeocodingWarnings
        {
            get { return showGeocodingWarnings.Value; }
            set { showGeocodingWarnings.Value = value; }
        }

        internal bool ShowExtentLimit
        {
            get { return showExtentLimit.Value; }
            set { showExtentLimit.Value = value; }
        }

        [DoNotUseOutsideAssembly]
        internal GeocodingHierarchiesCollection AutomaticGeocodingHierarchies
        {
            get { return automaticGeocodingHierarchies.Value; }
            set { automaticGeocodingHierarchies.Value = value; }
        }

        /// <summary>
        /// Zooming needs at least one enabled layer and auto-zoom switched off.
        /// </summary>
        internal override bool CanZoom
        {
            get { return IsActive && !AutoZoom; }
        }

        [DoNotUseOutsideAssembly]
        internal GeographicExtent DataExtent
        {
            get
            {
                // Starts from an invalid extent and adds, by union, each enabled data layer whose
                // extent is valid and can be projected into the map projection. With no such layer
                // the result stays invalid. Unlike GetExtent, projection here uses the false flag,
                // and the result is added without checking whether it is valid.
                var extent = GeographicExtent.CreateInvalid(Projection);
                foreach (var layer in DataLayers.Where(layer => layer.Enabled && layer.Extent.IsValid && layer.Extent.Projection.CanProjectTo(Projection)))
                {
                    var n = layer.Extent.ProjectTo(Projection, false);
                    extent = extent.Union(n);
                }

                return extent;
            }
        }

        /// <summary>
        /// Only the layers that are MapChartDataLayer instances, in layer order; every other kind
        /// of layer is skipped.
        /// </summary>
        internal IEnumerable<MapChartDataLayer> DataLayers
        {
            get { return layers.OfType<MapChartDataLayer>(); }
        }

        internal IEnumerable<FeatureLayerVisualization> FeatureLayerVisualizations
        {
            get { return DataLayers.Where(l => l.Visualization is FeatureLayerVisualization).Select(featureLayer => (FeatureLayerVisualization)featureLayer.Visualization); }
        }

        internal IEnumerable<MarkerLayerVisualization> MarkerLayerVisualizations
        {
            get { return DataLayers.Where(l => l.Visualization is MarkerLayerVisualization).Select(markerLayer => (MarkerLayerVisualization)markerLayer.Visualization); }
        }

        internal override bool DrawPlotBorder
        {
            get { return false; }
        }

        /// <summary>
        /// Takes the union over the image layers and data layers that IncludeInExtent accepts. With
        /// auto-zoom on, only those marked IncludeInAutoZoom count; with it off, all of them count.
        /// </summary>
        internal GeographicExtent Extent
        {
            get { return GetExtent(layer => IncludeInExtent(layer, AutoZoom)); }
        }

        internal GeographicExtent ExtentForResetViewExtent
        {
            get
            {
                // While any data layer is still waiting for streaming data, the result is null
                // rather than an extent built from incomplete data.
                if (IsAwaitingStreamingData())
                {
                    return null;
                }
                // Only layers flagged IncludeInResetViewExtent count here. An invalid result falls
                // back to the projection's world extent, except under Projection.None, where it
                // stays invalid. The result is then widened to the minimum span.
                var extent = GetExtent(layer => layer.IncludeInResetViewExtent);

                if (!extent.IsValid && (Projection != Projection.None))
                {
                    extent = Projection.WorldExtent;
                }

                return ExtendExtentToMinimum(extent);
            }
        }

        /// <summary>
        /// True when any layer is enabled, whatever its type. The render, highlight, zoom and
        /// zoom-rectangle paths return early when it is false.
        /// </summary>
        internal bool IsActive
        {
            get { return Layers.Any(layer => layer.Enabled); }
        }

        internal GeographicExtent LimitingExtent
        {
            get
            {
                GeographicExtent extent;
                // WebMercator uses the extended lon/lat world projected into WebMercator.
                // Projection.None uses the union of the enabled layers' valid, projectable
                // limiting extents. Any other projection uses its world extent when it has one,
                // and otherwise the chart's own Extent.
                if (Projection == Projection.WebMercator)
                {
                    extent = GeographicExtent.ExtendedWorldLoLa.ProjectTo(Projection.WebMercator, false);
                }
                else if (Projection == Projection.None)
                {
                    extent = GeographicExtent.CreateInvalid(Projection.None);
                    foreach (var layer in Layers.Where(layer => layer.Enabled && layer.LimitingExtent.IsValid && layer.LimitingExtent.Projection.CanProjectTo(Projection)))
                    {
                        var projectedLayerExtent = layer.LimitingExtent.ProjectTo(Projection.None, false);
                        extent = extent.Union(projectedLayerExtent);
                    }
                }
                else if (Projection.WorldExtent != null)
                {
                    extent = Projection.WorldExtent;
                }
                else
                {
                    extent = Extent;
                }

                return extent;
            }
        }

        /// <summary>
        /// Throws on every call: each layer applies its own marked color effect, so callers must
        /// ask the layers.
        /// </summary>
        internal override ColorEffect MarkedColorEffect
        {
            get { throw ExceptionHelper.NotSupported("MarkedColorEffect is handled by each map chart layer."); }
        }

        /// <summary>
        /// A fixed, very small plot margin, whatever the panel size.
        /// </summary>
        internal override float PlotMargin
        {
            get { return 0.001f; }
        }

        internal override Set<DataTable> ReferencedDataTables
        {
            get
            {
                // Starts from the base class's tables and adds each data layer's referenced
                // tables.
                var dataTables = base.ReferencedDataTables;
                foreach (var l in DataLayers)
                {
                    dataTables.AddRange(l.Visualization.ReferencedDataTables);
                }

                return dataTables;
            }
        }

        internal ScaleStepCollection ScaleSteps
        {
            get { return scaleSteps.Value; }
        }

        /// <summary>
        /// Lowest visible-zoom-level start across all layers. A null start is ordered as if it were
        /// 0, and with no layers the result is null. Example: starts 3, null and 5 give ordering
        /// keys 3, 0 and 5, so null comes first and is returned.
        /// </summary>
        internal int? MinScaleIndex
        {
            get { return Layers.Select(l => l.VisibleZoomLevelRange.Start).OrderBy(i => i ?? 0).FirstOrDefault(); }
        }

        /// <summary>
        /// Ordering by HasValue puts null ends first, so any layer without an end makes the result
        /// null, meaning no upper bound. Otherwise the largest end wins. Example: ends 8 and 12
        /// give 12; ends 8 and null give null.
        /// </summary>
        internal int? MaxScaleIndex
        {
            get { return Layers.Select(l => l.VisibleZoomLevelRange.End).OrderBy(i => i.HasValue).ThenByDescending(i => i ?? 0).FirstOrDefault(); }
        }

        /// <summary>
        /// Custom projections used by layers, one per identifier. When several layers share an
        /// identifier, the first layer's Projection instance is kept.
        /// </summary>
        internal List<Projection> UniqueFileGeneratedCustomProjections
        {
            get
            {
                return Layers
                    .Where(plotLayer => ProjectionItem.IsCustomProjection(plotLayer.Projection.Identifier))
                    .Select(plotLayer => plotLayer.Projection).ToList()
                    .GroupBy(p => p.Identifier)
                    .Select(p => p.First())
                    .ToList();
            }
        }

        #endregion

        #region Private Types and Properties

        /// <summary>
        /// Unwraps the stored InitialExtent. When this yields null, GetViewExtent falls through to
        /// an invalid extent.
        /// </summary>
        private GeographicExtent InitialExtent
        {
            get { return initialExtent.Value.Value; }
        }

        /// <summary>
        /// Null when nothing has been remembered, which is the case for new charts and after
        /// HandleResetViewExtent.
        /// </summary>
        private GeographicExtent RememberedAutoZoomExtent
        {
            get { return rememberedAutoZoomExtent.Value?.Value; }
        }

        internal IList<ProjectionItem> SavedProjections => savedProjections;

        #endregion

        #region Protected Methods

        /// <summary>
        /// The chart's own configurable node comes first, followed by one node per layer in layer
        /// order.
        /// </summary>
        internal override IEnumerable<IConfigurableNode> GetConfigurableNodes()
        {
            return Layers
                .Select(layer => ConfigurableMapChartLayer.Create(layer, this))
                .Prepend<IConfigurableNode>(new ConfigurableMapChart(this));
        }

        internal override Trigger GetNodeTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items));
        }

        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (var p in base.GetConfigurableProperties())
            {
                yield return p;
            }

            // These five are appended after all of the base class's configurable properties.
            yield return ShowScaleConfiguration.Create(this);
            yield return ShowLayersControlConfiguration.Create(this);
            yield return InteractionModeConfiguration.Create(this);
            yield return ZoomConfiguration.Create(this);
            yield return ShowSearchFieldConfiguration.Create(this);
        }

        internal override IEnumerable<Axis> GetLegendAxes()
        {
            // The base legend axes are followed by every data layer's legend axes, in layer order.
            return base.GetLegendAxes().Concat(DataLayers.SelectMany(d => d.Visualization.GetLegendAxes()));
        }

        internal override Trigger GetLegendAxisTraysChangedTrigger()
        {
            // Legend trays are rebuilt when the base trigger fires, when the marker class of any
            // scatter layer under Layers changes, or when layers are added or removed.
            var baseTrigger = base.GetLegendAxisTraysChangedTrigger();
            var scatterLayerTrigger = Trigger.CreateSubTreeTrigger(Layers, typeof(ScatterLayer), ScatterLayer.PropertyNames.MarkerClass);
            var layerItemsTrigger = Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items);
            return Trigger.CreateCompositeTrigger(baseTrigger, scatterLayerTrigger, layerItemsTrigger);
        }

        internal override IEnumerable<LegendItem> GetLegendItems(MarkerSizeState markerSizeState)
        {
            foreach (var item in base.GetLegendItems(markerSizeState))
            {
                yield return item;
            }

            // Walks the eligible layers from last to first and counts the layers that contribute
            // against MaxDisplayedLayersInTooltip. A layer is eligible when it is enabled, can be
            // projected, and is either visible at the current scale step or included in auto-zoom
            // while auto-zoom is on.
            int layersShown = 0;
            var scaleStepIndex = markerSizeState.ScaleStepIndex;

            var validLayers = Layers
                .Where(layer => layer.Enabled && (layer.IsVisibleAt(scaleStepIndex) || (AutoZoom && layer.IncludeInAutoZoom)) && layer.Projection.CanProjectTo(Projection));

            foreach (var layer in validLayers.Reverse())
            {
                if (layersShown >= MaxDisplayedLayersInTooltip)
                {
                    break;
                }

                // A data layer is counted as soon as its legend is visible, even when that legend
                // has no items.
                if (layer is MapChartDataLayer dataLayer && dataLayer.Visualization.Legend.Visible)
                {
                    layersShown++;
                    foreach (var item in dataLayer.Visualization.Legend.Items)
                    {
                        yield return item;
                    }
                }

                if (layer is WmsLayer wmsLayer && wmsLayer.Legend.Visible)
                {
                    // A WMS layer is counted only when its title item or its style-images item
                    // will actually be yielded.
                    if (wmsLayer.LegendTitleItem.Visible || wmsLayer.LegendStyleImagesItem.Visible)
                    {
                        layersShown++;
                    }
                    if (wmsLayer.LegendTitleItem.Visible)
                    {
                        yield return wmsLayer.LegendTitleItem;
                    }
                    if (wmsLayer.LegendStyleImagesItem.Visible)
                    {
                        yield return wmsLayer.LegendStyleImagesItem;
                    }
                }
            }
        }

        internal override StreamingSubscriptionHandle SubscribeToStreamingData()
        {
            // Combines the base subscription with a dynamic handle. That handle subscribes each
            // data layer's visualization and is re-evaluated when the Layers items change, so it
            // follows layers that are added or removed.
            var handles = new List<StreamingSubscriptionHandle>();
            handles.Add(base.SubscribeToStreamingData());
            var layerTrigger = Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items);

            var mapChartLayerHandle = new DynamicStreamingSubscriptionHandle<MapChart, MapChartDataLayer>(this,
                mapChart => mapChart.Layers.Where(layer => layer is MapChartDataLayer).Cast<MapChartDataLayer>(),
                dataLayer => dataLayer.Visualization.SubscribeToStreamingData(), layerTrigger);

            handles.Add(mapChartLayerHandle);

            return new AggregatedStreamingSubscriptionHandle(handles);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the view extent of the map chart.
        /// </summary>
        [ApiVersion("6.5.0")]
        public void ResetViewExtent()
        {
            // Uses the same handler that reacts to a layer's reset request: it clears the initial,
            // remembered and explicit extents.
            HandleResetViewExtent(this, null);
        }

        /// <summary>
        /// Adds the default layers from the user preferences to the map chart.
        /// </summary>
        [ApiVersion("10.0.0")]
        public void AutoConfigureLayers()
        {
            var preferences = Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>();
            // Each preference that yields a layer inserts it at the next position from the front.
            // Default layers therefore end up ahead of any existing layers, in preference order,
            // and a preference that yields null leaves no gap. Each layer is auto-configured
            // before its layer-specific preferences are applied, so the preferences overwrite
            // values set by auto-configuration.
            int index = 0;
            foreach (MapChartLayerPreference layerPreference in preferences.DefaultLayers)
            {
                var layer = layerPreference.CreateLayer(this);
                if (layer != null)
                {
                    Layers.Insert(index, layer, true);
                    layer.AutoConfigure();
                    layerPreference.ApplyLayerSpecificPreferences(layer, preferences);
                    index++;
                }
            }
        }

        #endregion

        #region Visualization Implementation

        [DoNotUseOutsideAssembly]
        internal static Matrix2D CreateRawDeviceToGdiTransform(float devicePixelHeight)
        {
            // Flips the y axis and shifts by the panel height. This turns device coordinates that
            // grow upward into GDI coordinates that grow downward over the same panel.
            var matrix = new Matrix2D();
            matrix.Scale(1d, -1d);
            matrix.Translate(0d, -devicePixelHeight);
            return matrix;
        }

        [DoNotUseOutsideAssembly]
        internal static Matrix2D CreateRawDeviceTransformation(GeographicExtent viewExtent, float devicePixelWidth, float devicePixelHeight)
        {
            // The scale factors are pixels per map unit on each axis; for example, 400 pixels
            // across a 200-unit West–East span gives 2. The translation is by the negated low
            // edges of the two ranges.
            var xRange = Range.CreatePositive(viewExtent.West, viewExtent.East);
            var yRange = Range.CreatePositive(viewExtent.South, viewExtent.North);
            var matrix = new Matrix2D();
            matrix.Scale(devicePixelWidth / xRange.Span, devicePixelHeight / yRange.Span);
            matrix.Translate(-xRange.Low, -yRange.Low);
            return matrix;
        }

        internal static void RenderCopyright(RenderContext renderContext, HashSet<string> copyrightMessages)
        {
            if (renderContext.RenderPurpose.Equals(RenderPurpose.Preview))
            {
                return;
            }

            var font = Elteno.Dxp.Drawing.FontCache.GetFont(FontGlobals.Arial, 7f, SfFontStyle.Regular, SfGraphicsUnit.Point);
            using (renderContext.UseFont(font))
            {
                using (renderContext.UseNewStringFormat(false))
                {
                    // Each line is right-aligned 9 pixels inside the right clip edge. The first
                    // line's top sits one line height plus 10 pixels above the clip bottom, and
                    // each further message is drawn one line higher. Example: clip bottom 500 and
                    // line height 12 put the first line at 478 and the next at 466.
                    int lineHeight = FontHeightCache.GetHeight(font);
                    var graphics = renderContext.Graphics;
                    int right = Convert.ToInt32(graphics.ClipBounds.Right) - 9;
                    int top = Convert.ToInt32(graphics.ClipBounds.Bottom) - lineHeight - 10;
                    foreach (var message in copyrightMessages)
                    {
                        // Null or empty messages are skipped without using up a line.
                        if (string.IsNullOrEmpty(message))
                        {
                            continue;
                        }

                        var text = message.Trim();
                        // Each message is measured on its own so that its right edge lines up with
                        // the others.
                        var size = renderContext.MeasureString(text, 0f);
                        int width = Convert.ToInt32(size.Width);
                        renderContext.DrawStringWithSimpleGlow(ColorInfo.Black, ColorInfo.White, text, new Rectangle(right - width, top, width, lineHeight));
                        top = top - lineHeight;
                    }
                }
            }
        }

        internal override Trigger CreateTooltipTrigger()
        {
            // Tooltips are rebuilt when the interactive layer changes, or when a value renderer, a
            // detail item list or a virtual value renderer setting changes anywhere under the
            // chart.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this, PropertyNames.InteractiveLayerReference),
                Trigger.CreateSubTreeTrigger(this, typeof(ExpressionDetailItem), ExpressionDetailItem.PropertyNames.ValueRenderer),
                Trigger.CreateSubTreeTrigger(this, typeof(DetailItemCollection), DetailItemCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(this, typeof(VirtualValueRendererSettings), VirtualValueRendererSettings.PropertyNames.ValueRenderer, VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer));
        }

        internal override IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
        {
            // Only the expression detail items from the interactive layer's details contribute.
            // Without an interactive layer, or when it has no details, nothing is yielded.
            if (GetInteractiveVisualization() is LayerVisualization layerVisualization)
            {
                var details = layerVisualization.GetDetails();
                if (details != null)
                {
                    foreach (DetailItem detailItem in details.Items)
                    {
                        if (detailItem is ExpressionDetailItem expressionDetailItem)
                        {
                            yield return expressionDetailItem.ValueRenderer;
                        }
                    }
                }
            }
        }

        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        [DoNotUseOutsideAssembly]
        internal override void AutoConfigureCore()
        {
            // The layers are cleared and a world view is set, inflated by 0.5, before the early
            // returns. A chart without a data table therefore still ends up with no layers and the
            // world view.
            base.AutoConfigureCore();
            Layers.Clear();
            ViewExtent = Projection.WorldExtent.Inflate(0.5);

            var dataTable = Data.DataTableReference;
            if (dataTable == null)
            {
                return;
            }

            // Null when there is no ancestor page, or when the page has no inner visualization
            // type configured.
            var pageVisType = Context.GetAncestor<Page>()?.InnerVisualizationType;

            // If there are no page configured and a geometry column is found, try to configure a feature layer from the table
            if (pageVisType == null && TryAutoConfigureFromFeatureTable(dataTable))
            {
                return;
            }

            // With no page type, the default layer type from preferences decides between marker
            // and feature layer. A web feature layer page gives a feature layer, and any other
            // page type gives a marker layer.
            MapChartLayerTypeIdentifier layerType;
            if (pageVisType == null)
            {
                layerType = Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>().DefaultLayerType == UserPreferences.LayerType.MarkerLayer ?
                    MapChartLayerTypeIdentifiers.MarkerLayer : MapChartLayerTypeIdentifiers.FeatureLayer;
            }
            else if (pageVisType == VisualTypeIdentifiers.WebFeatureLayerVisualization)
            {
                layerType = MapChartLayerTypeIdentifiers.FeatureLayer;
            }
            else
            {
                layerType = MapChartLayerTypeIdentifiers.MarkerLayer;
            }

            Layers.AddLayerWithHeuristics(layerType, dataTable, false);
        }

        internal void AutoConfigureDataLayerWithProgress()
        {
            // Without a chart data table, no data layer is configured.
            if (Data.DataTableReference == null)
            {
                return;
            }

            foreach (var layer in DataLayers)
            {
                layer.Visualization.AutoConfigureWithProgress();
            }
        }

        internal override void AutoConfigureWithProgress()
        {
            // The order is the base configuration, then the default layers from preferences under
            // progress, then each data layer's own configuration. The cancellation result of
            // LoadDefaultLayersWithProgress is not checked, so data layers are configured even
            // after a cancel.
            base.AutoConfigureWithProgress();

            LoadDefaultLayersWithProgress();
            AutoConfigureDataLayerWithProgress();
        }

        internal override bool IsAwaitingStreamingData()
        {
            // True while any data layer's visualization is still waiting for streaming data.
            return Layers.OfType<MapChartDataLayer>().Any(layer => layer.Visualization.IsAwaitingStreamingData());
        }

        internal Tuple<GeographicExtent, int> CalculateActualViewExtent(float devicePixelWidth, float devicePixelHeight)
        {
            // -1 is the step index returned when no scale step applies: on an early return and
            // under Projection.None.
            const int stepIndex = -1;
            var aspect = devicePixelWidth / devicePixelHeight;

            // wasKeptInBounds is true when the extent was derived rather than set explicitly.
            // Derived extents get layer margins added further down; explicit extents do not.
            var wasKeptInBounds = !GetViewExtent(out var viewExtent);

            // An invalid extent falls back to the layers' Extent and is then treated as derived.
            // If that is invalid too, it is returned as is with step -1.
            if (!viewExtent.IsValid)
            {
                wasKeptInBounds = true;
                viewExtent = Extent;

                if (!viewExtent.IsValid)
                {
                    return new Tuple<GeographicExtent, int>(viewExtent, stepIndex);
                }
            }

            var userSetExtent = viewExtent;

            // When the projection is not None and is compatible with the limiting extent, the
            // extent is clipped to it. If clipping leaves nothing valid, the whole limiting extent
            // is used instead.
            if (!Projection.Equals(Projection.None) && LimitingExtent.IsValid && Projection.CanProjectTo(LimitingExtent.Projection))
            {
                userSetExtent = userSetExtent.ProjectTo(Projection, true).Limit(LimitingExtent);
                if (!userSetExtent.IsValid)
                {
                    userSetExtent = LimitingExtent;
                }
            }

            // With auto-zoom on, an invalid extent does not return here and continues through the
            // steps below.
            if (!userSetExtent.IsValid && !AutoZoom)
            {
                return new Tuple<GeographicExtent, int>(userSetExtent, stepIndex);
            }

            if (wasKeptInBounds)
            {
                // The largest margin that any valid, enabled data layer asks for at this panel
                // size is added to both axes: the same value is passed for x and y.
                var widthMargin = 0d;
                foreach (var l in DataLayers)
                {
                    if (l.IsValid && l.Enabled)
                    {
                        widthMargin = Math.Max(widthMargin, l.Visualization.CalculateMarginToExtent(devicePixelWidth, devicePixelHeight, userSetExtent));
                    }
                }

                userSetExtent = userSetExtent.Extend(widthMargin, widthMargin);
            }

            if (Projection == Projection.None)
            {
                // Under Projection.None, an extent with zero width or zero height is padded by 0.5
                // on each side. A single point at (3, 4) becomes x 2.5 to 3.5 and y 3.5 to 4.5. It
                // is then fitted to the panel's aspect ratio without any scale-step snapping.
                if (userSetExtent.XRange.Span <= 0 || userSetExtent.YRange.Span <= 0)
                {
                    userSetExtent = GeographicExtent.Create(userSetExtent.Projection,
                        new PointD(userSetExtent.East + 0.5, userSetExtent.North + 0.5),
                        new PointD(userSetExtent.West - 0.5, userSetExtent.South - 0.5));
                }

                return new Tuple<GeographicExtent, int>(userSetExtent.WithAspectRatio(aspect), stepIndex);
            }

            var extentToProject = userSetExtent;

            var currentStepIndex = stepIndex;
            if (Projection != Projection.None)
            {
                // Extends the extent to a scale step allowed by MinScaleIndex and MaxScaleIndex at
                // this panel size. The returned step index later decides which layers count as
                // visible.
                var actualExtentScaleStepIndex = ScaleSteps.ExtendExtentToStep(new SizeF(devicePixelWidth, devicePixelHeight), userSetExtent, MinScaleIndex, MaxScaleIndex);
                extentToProject = actualExtentScaleStepIndex.Item1;
                currentStepIndex = actualExtentScaleStepIndex.Item2;
            }

            // The result is projected and then fitted to the panel's aspect ratio; an 800 by 400
            // panel gives an aspect of 2.
            var actualViewExtent = extentToProject.ProjectTo(Projection, true).WithAspectRatio(aspect);
            return new Tuple<GeographicExtent, int>(actualViewExtent, currentStepIndex);
        }

        internal GeographicExtent AutoZoomExtent
        {
            get
            {
                // Always uses the layers included in auto-zoom, even when the AutoZoom flag is
                // off.
                var extent = GetExtent(layer => IncludeInExtent(layer, true));
                if (!extent.IsValid)
                {
                    // There is nothing to show due to missing data or bad data or no active layers. Instead show the world.
                    if (Projection == Projection.WebMercator)
                    {
                        // WebMercator and Wgs84 both fall back to the extended lon/lat world here.
                        // The unprojected extent is projected later in CalculateActualViewExtent.
                        extent = GeographicExtent.ExtendedWorldLoLa;
                    }
                    else if (Projection == Projection.Wgs84)
                    {
                        extent = GeographicExtent.ExtendedWorldLoLa;
                    }
                    else
                    {
                        // Any other projection is expected to be None here, and the result is
                        // invalid.
                        ConsistencyChecker.Validate(Projection == Projection.None, "Unhandled CRS.");
                        return GeographicExtent.CreateInvalid(Projection);
                    }
                }

                return ExtendExtentToMinimum(extent);
            }
        }

        internal override void ClearDataReferencesCore()
        {
            // Clears the chart's own data references first, then each data layer's.
            base.ClearDataReferencesCore();

            foreach (var l in DataLayers)
            {
                l.Visualization.ClearDataReferences();
            }
        }

        internal Dictionary<int, List<MapChartLayer>> CollapsableDataLayers(List<MapChartLayer> filteredLayers)
        {
            // Groups runs of consecutive layers in filteredLayers that can share one bitmap, keyed
            // by the position where each run starts. A run stops before a tile or WMS layer, the
            // interactive layer, the trellis layer, a data layer whose trellising follows the main
            // layer, or an image layer in edit mode, and such layers are never part of a run.
            // Example with every layer visible: [Tile, A, B, Wms, C] with A, B and C plain data
            // layers gives {1: [A, B], 4: [C]}.
            var dataSets = new Dictionary<int, List<MapChartLayer>>();
            for (var i = 0; i < filteredLayers.Count; i++)
            {
                var set = filteredLayers.Skip(i).TakeWhile(layer => !(layer is TileLayer || layer is WmsLayer || layer.Equals(InteractiveLayerReference) || layer.Equals(TrellisLayerReference) || (layer is MapChartDataLayer layerWithTrellisingFollowsMainLayer && layerWithTrellisingFollowsMainLayer.Visualization.TrellisingFollowsMainLayer)) && !(layer is ImageLayer layer2 && layer2.EditMode)).ToList();
                if (set.Any())
                {
                    var end = Layers.IndexOf(set.Last());
                    dataSets.Add(i, set);
                    i = end;
                }
            }
            return dataSets;
        }

        internal List<MapChartLayer> VisibleMapLayers(int scaleStepIndex)
        {
            // Applies the same eligibility test as GetLegendItems and also requires IsValid. Layer
            // order is kept.
            return Layers.Where(layer => layer.Enabled && layer.IsValid && (layer.IsVisibleAt(scaleStepIndex) || (AutoZoom && layer.IncludeInAutoZoom)) && layer.Projection.CanProjectTo(Projection)).ToList();
        }

        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            // Plot data is configured at chart level only when there is no data layer. The view
            // name gets a new GUID on every call.
            if (Layers.Reverse().FirstOrDefault(l => l is MapChartDataLayer) == null)
            {
                base.ConfigurePlotData(conf);
                conf.ViewName = $"WebMapChart{Guid.NewGuid().ToString()}";
            }
        }

        internal MapChartViewContext CreateMapChartViewContext(RectangleF panelInnerBounds)
        {
            // Computes the same extent and transform as OnLayoutPanel, but for the given bounds.
            // Instead of storing the result, it returns it, or null when the extent is invalid.
            var devicePanelSize = new SizeF(panelInnerBounds.Size.Width, panelInnerBounds.Size.Height);

            var tuple = CalculateActualViewExtent(devicePanelSize.Width, devicePanelSize.Height);
            var actualViewExtent = tuple.Item1;
            var scaleStepIndex = tuple.Item2;

            if (!actualViewExtent.IsValid)
            {
                return null;
            }

            var rawView = CreateRawDeviceTransformation(actualViewExtent, devicePanelSize.Width, devicePanelSize.Height);
            var gdiBounds = CreateRawDeviceToGdiTransform(devicePanelSize.Height);

            // Transforms from geographic-extent space to device space, and then from device space to gdi space
            rawView.PostMultiply(gdiBounds);
            var rawDeviceToGdiTransform = rawView;

            return new MapChartViewContext(actualViewExtent,
                scaleStepIndex,
                rawDeviceToGdiTransform,
                panelInnerBounds);
        }

        internal void EnsureNotInEditLabelPositionsMode()
        {
            // Turns off label editing on every feature layer inside one internal transaction.
            // OnInteractiveLayerChanged calls it whenever the interactive layer changes.
            InternalTransaction(() =>
            {
                foreach (var markerLayerVisualization in FeatureLayerVisualizations)
                {
                    markerLayerVisualization.EditLabelPositionsMode = false;
                }
            });
        }

        internal override ColorEffect GetUnmarkedColorEffect(Box box)
        {
            // Throws on every call: each layer applies its own unmarked color effect.
            throw ExceptionHelper.NotSupported("UnmarkedColorEffect is handled by each map chart layer.");
        }

        // The resulting list is sent to the client. Only feature layer visualizations in edit label positions mode contribute.
        internal IEnumerable<JsonBundle> GeneratePanelLayerLabelsForEditMode(Plot2dViewContext viewContext, Plot2dPanel panel)
        {
            IList<JsonBundle> jsonBundles = new List<JsonBundle>();

            // Only enabled feature layers whose label editing is switched on are considered.
            var filteredLayers = FeatureLayerVisualizations.Where(l => l.DataLayer.Enabled && l.EditLabelPositionsMode).ToList();

            foreach (var featureLayerVisualization in filteredLayers)
            {
                var jsonBundle = featureLayerVisualization.GenerateLayerVisualizationPanelLabels(viewContext, panel, null);
                // Layers that produce no bundle are skipped. Each bundle is tagged with the edit
                // flag and the layer's document node id.
                if (jsonBundle is null)
                {
                    continue;
                }
                jsonBundle["editLabelPositionsMode"] = featureLayerVisualization.EditLabelPositionsMode;
                jsonBundle["layerId"] = featureLayerVisualization.DataLayer.DocumentNodeId;

                jsonBundles.Add(jsonBundle);
            }
            return jsonBundles;
        }

        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            // Lays out the whole chart against a throwaway 1 by 1 bitmap context, so the view
            // context holds the layers' layouts before the interactive layer generates its
            // details. Without an interactive layer, no details are added.
            var interactiveLayer = InteractiveLayerReference;
            if (interactiveLayer != null)
            {
                var styleSheet = Context.GetService<StyleManager>()
                    .StyleSheet;
                var box = Box.CreatePath(ContainmentModel.VisualContent, styleSheet);
                box.Lock();

                using (var viewContext = CreatePlot2dViewContext(box))
                {
                    using (SfImage image = new SfBitmap(1, 1))
                    {
                        using (var gfx = SfGraphics.FromImage(image))
                        {
                            using (var dummyContext = new RenderContext(gfx, false, new RectangleF(0, 0, image.Width, image.Height), FontGlobals.DefaultFont, RenderPurpose.Export))
                            {
                                // Lays out the runtime's active trellis page.
                                Layout(viewContext, dummyContext, dummyContext.Bounds, Trellis.ActivePageIndexRuntime, true);
                                interactiveLayer.Visualization.GeneratePlotDetails(viewContext, toolTips);
                            }
                        }
                    }
                }
            }
        }

        internal override void GeneratePlotIssues(VisualizationIssueCollection issues)
        {
            // Warns when some, but not all, of the enabled valid layers' projections plus the map
            // projection use the NAD27 datum. Example: a WebMercator map with one NAD27 layer
            // warns, and a map and layers that are all NAD27 do not.
            if (ShowDatumShiftWarnings)
            {
                // Matches "datum=nad27" in the proj4 definition without regard to case. A
                // projection without a proj4 definition never matches.
                Func<Projection, bool> isNad27Projection = p => p.Proj4Definition != null && p.Proj4Definition.ToUpperInvariant().ContainsOrdinal("datum=nad27".ToUpperInvariant());
                var projections = layers.Where(l => l.Enabled && l.IsValid).Select(l => l.Projection).ToList();

                projections.Add(Projection);

                if (projections.Any(isNad27Projection))
                {
                    if (!projections.All(isNad27Projection))
                    {
                        issues.Report(AppResources.MapChartDatumShiftWarningsTitle, AppResources.MapChartDatumShiftWarningsMessage, SeverityRank.Warning);
                    }
                }
            }

            // Hold the first X and Y axis data types seen among marker layers that are not
            // geocoded; later layers are compared against them. Example: Real, then Integer passes
            // because both are numeric, but a later String reports a layout error.
            DataType prevMarkerByAxisDataType = null;
            DataType prevGeocodingSizeAxisDataType = null;

            var mapChartDataLayersWorthCheckingTrellisingFollowsMainLayer = new List<MapChartDataLayer>();
            // Secondary trellis suggestions are gathered only on clients other than the server,
            // and only while trellis-layer notifications are switched on.
            var shouldCheckAndDetermineSecondaryTrellisLayer = ProductConstants.ClientType != ClientType.Server && ShowTrellisLayerNotifications;

            foreach (var layer in Layers.Where(layer => layer.Enabled))
            {
                var layerIssues = new VisualizationIssueCollection();
                if (layer is MapChartDataLayer dataLayer)
                {
                    var visualization = dataLayer.Visualization;
                    // Each data model error is reported with the layer title. The continue then
                    // skips every other check for this layer, including layer.GeneratePlotIssues.
                    if (visualization.PlotDataModel.HasErrors)
                    {
                        var formatted = Localization.Format(AppResources.GraphicalTableInvalidConfigurationOfColumn, layer.Title);
                        var details = new List<string>();
                        visualization.PlotDataModel.GetErrors(details);
                        foreach (var detail in details)
                        {
                            issues.Report(formatted, detail, SeverityRank.Error);
                        }

                        // short-circuit, since from now on we only report on non-data-related issues.
                        continue;
                    }

                    visualization.GeneratePlotIssues(layerIssues);

                    if (visualization is MarkerLayerVisualization markerLayer)
                    {
                        if (!markerLayer.IsConfiguredForGeocoding)
                        {
                            // Returns null when the expression can't be obtained or does not have
                            // exactly one axis expression. A null type skips the comparison for
                            // that axis.
                            Func<ScaleAxis, DataType> getDataType = (axis) =>
                            {
                                if (!axis.PlotExpressionTypeChecked.TryGetExpression(out var expression))
                                {
                                    return null;
                                }

                                if (expression.AxisExpressions.Count != 1)
                                {
                                    return null;
                                }
                                return expression.AxisExpressions[0].DataType;
                            };

                            var scatterLayer = markerLayer.ScatterLayer;
                            var markerXAxisDataType = getDataType(scatterLayer.XAxis);
                            if (markerXAxisDataType != null)
                            {
                                {
                                    prevMarkerByAxisDataType = prevMarkerByAxisDataType ?? markerXAxisDataType;
                                    // Adopts the first type seen, then reports any later type that
                                    // is neither equal to it nor numeric alongside a numeric first
                                    // type.
                                    if (!(prevMarkerByAxisDataType.Equals(markerXAxisDataType) || (prevMarkerByAxisDataType.IsNumeric && markerXAxisDataType.IsNumeric)))
                                    {
                                        layerIssues.ReportLayoutErrror(AppResources.MapChartInconsistentTypesForMarkerLayerVisualizationXaxes);
                                    }
                                }
                            }
                            var markerYAxisDataType = getDataType(scatterLayer.YAxis);
                            if (markerYAxisDataType != null)
                            {
                                {
                                    prevGeocodingSizeAxisDataType = prevGeocodingSizeAxisDataType ?? markerYAxisDataType;
                                    if (!(prevGeocodingSizeAxisDataType.Equals(markerYAxisDataType) || (prevGeocodingSizeAxisDataType.IsNumeric && markerYAxisDataType.IsNumeric)))
                                    {
                                        layerIssues.ReportLayoutErrror(AppResources.MapChartInconsistentTypesForMarkerLayerVisualizationYaxes);
                                    }
                                }
                            }
                        }
                    }

                    // Collects candidate layers here; they are reported together after the loop.
                    if (shouldCheckAndDetermineSecondaryTrellisLayer && Trellis.IsTrellising && dataLayer.CanBeSecondaryTrellisLayer)
                    {
                        mapChartDataLayersWorthCheckingTrellisingFollowsMainLayer.Add(dataLayer);
                    }
                }

                // Layer-level issues go into a collection of their own and are then copied into
                // the chart's issues.
                layer.GeneratePlotIssues(layerIssues, this);
                issues.CopyReportsFrom(layerIssues);
            }

            if (mapChartDataLayersWorthCheckingTrellisingFollowsMainLayer.Count > 0)
            {
                // A single notification lists every candidate layer title, one per line using
                // CRLF, with help that points at the trellis panel axis.
                string newLine = "\r\n";
                string layerNames = string.Join(newLine, mapChartDataLayersWorthCheckingTrellisingFollowsMainLayer.Select(l => l.Title));
                issues.ReportWithHelp(AppResources.MapChartTrellisSuggestSecondaryTrellisingTitle,
                    Localization.Format(AppResources.MapChartTrellisSuggestSecondaryTrellisingMessage, newLine + layerNames),
                    SeverityRank.Notification,
                    AppResources.MapChartTrellisSuggestSecondaryTrellisingLink,
                    new DocumentNodeHandle(Trellis.PanelAxis),
                    string.Empty);
            }
        }

        internal override IZoomable[] GetAxesForZoom()
        {
            // No axes are zoomable. Zooming works on the view extent, through OnZoomRectangle and
            // OnDoZoom.
            return Array.Empty<IZoomable>();
        }

        internal override IDataPropertyRegistry GetDataPropertyRegistry(IDataPropertyRegistry registryInOuterScope)
        {
            // The chart adds no data properties of its own and hands back the outer scope's
            // registry.
            return registryInOuterScope;
        }

        internal override Trigger GetDataTablesNeedsRefreshTrigger()
        {
            // A refresh is needed when the base trigger fires, when any layer visualization's
            // refresh flag changes, or when layers are added or removed.
            var baseTrigger = new List<Trigger>();
            baseTrigger.Add(base.GetDataTablesNeedsRefreshTrigger());
            baseTrigger.Add(Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(this, typeof(LayerVisualization), LayerVisualization.PropertyNames.DataTableNeedsRefresh),
                Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items)));

            return Trigger.CreateCompositeTrigger(baseTrigger.ToArray());
        }

        internal override Trigger GetDataTablesRefreshingTrigger()
        {
            var baseTrigger = base.GetDataTablesRefreshingTrigger();

            // Refreshing is reported on the base trigger, on a table reference change in any
            // layer's data, or on a change to the layer items.
            var dataTableTrigger = Trigger.CreateSubTreeTrigger(Layers, typeof(VisualizationData), VisualizationData.PropertyNames.DataTableReference);
            var itemsTrigger = Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items);

            return Trigger.CreateCompositeTrigger(baseTrigger, dataTableTrigger, itemsTrigger);
        }

        internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
        {
            // Only the exact DataType.Binary instance matches, by reference; every other type goes
            // to the base class.
            if (!ReferenceEquals(null, dataType) && ReferenceEquals(dataType, DataType.Binary))
            {
                return DefaultAggregatedValueRenderer;
            }
            return base.GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);
        }

        internal override void GetDefaultLegendItems(IList<LegendItem> items)
        {
            // The basic legend items are followed by the trellis legend item.
            AddBasicLegendItems(items);
            items.Add(Trellis.LegendItem);
        }

        internal override Details GetDetails()
        {
            return InteractiveLayerReference?.Visualization.GetDetails();
        }

        internal override Visualization GetInteractiveVisualization()
        {
            return InteractiveLayerVisualization;
        }

        internal override Visualization GetVisualizationFromLegend(Guid legendDocumentNodeId)
        {
            // Finds the data layer whose legend has the given document node id. Null when no layer
            // matches.
            foreach (var dataLayer in DataLayers)
            {
                if (dataLayer.Visualization.Legend.DocumentNodeId == legendDocumentNodeId)
                {
                    return dataLayer.Visualization;
                }
            }

            return null;
        }

        internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
        {
            var interactiveLayer = InteractiveLayerReference;
            return interactiveLayer?.Visualization.GetPlotDetailOverride(detailItem, cursorBuilder);
        }

        internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
        {
            return preferenceManager.GetPreference<MapChartPreferences>();
        }

        internal void HandleInteractiveLayer(MapChartLayer layer)
        {
            // Non-data layers are ignored.
            if (!(layer is MapChartDataLayer dataLayer))
            {
                return;
            }

            // Sets the interactive layer only when none is set and this layer is enabled, so an
            // existing choice is kept.
            if (InteractiveLayerReference == null && dataLayer.Enabled)
            {
                InteractiveLayerReference = dataLayer;
            }
        }

        internal void HandleInteractiveLayer()
        {
            // Reassigns the interactive layer when none is set or the current one is disabled. The
            // choice is the last enabled data layer in the list, or null when none is enabled.
            if (InteractiveLayerReference == null || !InteractiveLayerReference.Enabled)
            {
                InteractiveLayerReference = DataLayers.Reverse().FirstOrDefault(dataLayer => dataLayer.Enabled);
            }
        }

        internal override void HandleMultipleSelectionsCore()
        {
            // No-op in map chart!
        }

        internal void HandleTrellisLayer(MapChartLayer layer)
        {
            if (!(layer is MapChartDataLayer dataLayer))
            {
                return;
            }

            // Sets the trellis layer only when none is set.
            if (TrellisLayerReference == null)
            {
                TrellisLayerReference = dataLayer;
            }
        }

        internal void HandleTrellisLayer()
        {
            if (TrellisLayerReference == null)
            {
                // Picks the last data layer, whether enabled or not. When there are no data
                // layers, the chart's own Data is pointed at the default table, auto-configured,
                // and its data references are then cleared.
                TrellisLayerReference = DataLayers.Reverse().FirstOrDefault();

                if (TrellisLayerReference == null)
                {
                    Data.DataTableReference = Context.GetService<DataManager>().Tables.DefaultTableReference;
                    Data.AutoConfigure();
                    ClearDataReferences();
                }
            }
        }

        internal static bool IncludeInExtent(MapChartLayer layer, bool autoZoom)
        {
            // Only image layers and data layers can count. Without auto-zoom all of them count;
            // with auto-zoom only those flagged IncludeInAutoZoom count.
            if (layer is ImageLayer imageLayer)
            {
                return imageLayer.IncludeInAutoZoom || !autoZoom;
            }

            if (!(layer is MapChartDataLayer dataLayer))
            {
                return false;
            }

            return dataLayer.IncludeInAutoZoom || !autoZoom;
        }

        internal override bool InitFrom(Visualization sourceVisualization)
        {
            // Converts a Visuals.MapChart source into layers. It returns true after one of three
            // conversions (image background, interactive map or map) and false when none applies.
            // The result of base.InitFrom is not used.
            base.InitFrom(sourceVisualization);
            var pre60Map = sourceVisualization as Visuals.MapChart;

            if (pre60Map != null)
            {
                AutoZoom = pre60Map.AutoZoom;
                // An active image background becomes an image layer plus a marker layer, both
                // under Projection.None.
                if (pre60Map.BackgroundType == BackgroundType.Image &&
                    ((ILayer)pre60Map.ImageBackground).IsActive)
                {
                    Layers.Clear();
                    Projection = Maps.Projection.None;
                    var imageLayer = (ImageLayer)Layers.AddNew(MapChartLayerTypeIdentifiers.ImageLayer);
                    imageLayer.InitFrom(pre60Map.ImageBackground.ImageLayer);

                    // Normalization applies only when the image layer reports exactly two position
                    // ranges, taken as x and then y.
                    var tilePositionRanges = imageLayer.GetDefaultPositionRanges();
                    if (tilePositionRanges.Count == 2)
                    {
                        var plotXRange = imageLayer.Extent.XRange;
                        var plotYRange = imageLayer.Extent.YRange;
                        // normalizeScale = (plot Y span / plot X span) × (first range span /
                        // second range span). Example: plot X span 200, plot Y span 100 and range
                        // spans 1 and 1 give 0.5, so an x range of 0 to 200 becomes 0 to 100. The
                        // transform then carries that x scale.
                        var normalizeScale = (plotYRange.Span / plotXRange.Span) * tilePositionRanges[0].Span / tilePositionRanges[1].Span;
                        Transform = MapChartTransform.FromScales(normalizeScale, 1);
                        var xRangeInNormalizedSpace = new Range(plotXRange.Low * normalizeScale,
                            plotXRange.High * normalizeScale);
                        imageLayer.SetExtent(GeographicExtent.Create(Maps.Projection.None,
                            xRangeInNormalizedSpace, plotYRange));
                    }
                    imageLayer.Projection = Maps.Projection.None;
                    imageLayer.IncludeInAutoZoom = false;

                    // The source's data, geocoding axis, axis expressions, marker size, shape,
                    // color and marked-color setting are copied into a marker layer positioned by
                    // longitude and latitude.
                    var markerLayer = (MapChartDataLayer)Layers.AddNew(MapChartLayerTypeIdentifiers.MarkerLayer);
                    var markerLayerVisualization = (MarkerLayerVisualization)markerLayer.Visualization;

                    markerLayerVisualization.Data.InitFrom(pre60Map.Data);
                    markerLayerVisualization.PositioningMethod = PositioningMethod.LongitudeLatitude;
                    markerLayer.Visualization.GeocodingAxis.InitFrom(pre60Map.MarkerByAxis);
                    markerLayerVisualization.XAxis.Expression = pre60Map.ScatterLayer.XAxis.Expression;
                    markerLayerVisualization.YAxis.Expression = pre60Map.ScatterLayer.YAxis.Expression;
                    markerLayerVisualization.SizeAxis.Expression = pre60Map.ScatterLayer.SizeAxis.Expression;
                    markerLayerVisualization.MarkerSize = pre60Map.ScatterLayer.MarkerSize;
                    markerLayerVisualization.ShapeAxis.InitFrom(pre60Map.ScatterLayer.ShapeAxis);
                    markerLayerVisualization.ColorAxis.InitFrom(pre60Map.ColorAxis);
                    markerLayer.Visualization.UseSeparateColorForMarkedItems = pre60Map.UseSeparateColorForMarkedItems;
                    markerLayer.Projection = Maps.Projection.None;

                    ResetViewExtent();
                    return true;
                }

                // Reached only when the image branch did not apply. It handles active map
                // backgrounds of the InteractiveMap and Map types.
                if (((ILayer)pre60Map.MapBackground).IsActive)
                {
                    var featureLayer = pre60Map.FindFeatureLayer();
                    var featureTable = featureLayer.FeatureTableReference;
                    // When the source's data table is the feature table itself, geocoding
                    // expressions are not derived from data relations in either branch.
                    bool mysorUsesCustomConnect = ReferenceEquals(pre60Map.Data.DataTableReference, featureTable);

                    if (pre60Map.BackgroundType == BackgroundType.InteractiveMap)
                    {
                        Layers.Clear();
                        Projection = Maps.Projection.WebMercator;
                        var webFeatureLayer = (MapChartDataLayer)Layers.AddNew(MapChartLayerTypeIdentifiers.FeatureLayer);
                        var featureLayerVisualization = (FeatureLayerVisualization)webFeatureLayer.Visualization;
                        featureLayerVisualization.Data.InitFrom(pre60Map.Data);
                        featureLayerVisualization.GeocodingTableReferences.Add(featureTable);
                        featureLayerVisualization.ColorAxis.InitFrom(featureLayer.ColorAxis);
                        SetVisualAttributes(featureLayerVisualization, featureLayer);
                        featureLayerVisualization.UseSeparateColorForMarkedItems = pre60Map.UseSeparateColorForMarkedItems;
                        featureLayerVisualization.LabelColumn.Expression = featureLayer.LabelColumn.Expression;
                        featureLayerVisualization.LabelFontInternal = featureLayer.LabelFontInternal;
                        featureLayerVisualization.LabelVisibility = featureLayer.LabelVisibility;

                        // Each feature layer visualization below gets the categorical row-number
                        // expression as its geometry-by expression.
                        featureLayerVisualization.GeometryByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;

                        if (!mysorUsesCustomConnect)
                        {
                            if (featureTable != null)
                            {
                                SetGeocodingAxisExpressionAndAddColumnMatchesFromDataRelations(webFeatureLayer, featureTable);
                            }
                        }

                        ResetViewExtent();
                        return true;
                    }

                    if (pre60Map.BackgroundType == BackgroundType.Map)
                    {
                        // Map branch: a feature layer over the feature table in Wgs84 with every
                        // filtering removed and excluded from auto-zoom, and above it a marker
                        // layer that carries the source's data.
                        Layers.Clear();
                        Projection = Maps.Projection.WebMercator;
                        var layer = (MapChartDataLayer)Layers.AddNew(MapChartLayerTypeIdentifiers.FeatureLayer);
                        var flv = (FeatureLayerVisualization)layer.Visualization;
                        flv.Data.DataTableReference = featureTable;
                        flv.Data.AutoConfigure();
                        flv.GeocodingTableReferences.Add(featureTable);
                        // Filterings are removed from the end until none are left.
                        while (layer.Visualization.Data.Filterings.Count > 0)
                        {
                            layer.Visualization.Data.Filterings.RemoveAt(layer.Visualization.Data.Filterings.Count - 1);
                        }
                        layer.Projection = Maps.Projection.Wgs84;
                        layer.IncludeInAutoZoom = false;
                        flv.ColorAxis.DefaultColor = featureLayer.Color;
                        SetVisualAttributes(flv, featureLayer);

                        flv.GeometryByAxis.PlotExpression = PlotExpressionParsed.RowNumberCategorical;

                        var mapMarkerLayer = (MapChartDataLayer)Layers.AddNew(MapChartLayerTypeIdentifiers.MarkerLayer);
                        var mapMarkerLayerVisualization = (MarkerLayerVisualization)mapMarkerLayer.Visualization;
                        mapMarkerLayerVisualization.Data.InitFrom(pre60Map.Data);
                        mapMarkerLayer.Projection = Maps.Projection.Wgs84;
                        mapMarkerLayerVisualization.PositioningMethod = pre60Map.MapBackground.PositioningMethod;
                        mapMarkerLayerVisualization.GeocodingAxis.InitFrom(pre60Map.MarkerByAxis);
                        if (!mysorUsesCustomConnect)
                        {
                            if (mapMarkerLayerVisualization.PositioningMethod == PositioningMethod.Identifier && featureTable != null)
                            {
                                mapMarkerLayerVisualization.GeocodingTableReferences.Add(featureTable);
                                SetGeocodingAxisExpressionAndAddColumnMatchesFromDataRelations(mapMarkerLayer, featureTable);
                            }
                        }
                        mapMarkerLayerVisualization.XAxis.Expression = pre60Map.ScatterLayer.XAxis.Expression;
                        mapMarkerLayerVisualization.YAxis.Expression = pre60Map.ScatterLayer.YAxis.Expression;
                        mapMarkerLayerVisualization.SizeAxis.Expression = pre60Map.ScatterLayer.SizeAxis.Expression;
                        mapMarkerLayerVisualization.MarkerSize = pre60Map.ScatterLayer.MarkerSize;
                        mapMarkerLayerVisualization.ShapeAxis.InitFrom(pre60Map.ScatterLayer.ShapeAxis);
                        mapMarkerLayerVisualization.ColorAxis.InitFrom(pre60Map.ColorAxis);
                        mapMarkerLayerVisualization.UseSeparateColorForMarkedItems = pre60Map.UseSeparateColorForMarkedItems;

                        // The marker layer becomes both the interactive layer and the trellis
                        // layer.
                        InteractiveLayerReference = mapMarkerLayer;
                        TrellisLayerReference = mapMarkerLayer;

                        ResetViewExtent();
                        return true;
                    }
                }
            }
            return false;
        }

        internal void InitGeoCoding()
        {
            // Computed only while no hierarchies are stored. A LibraryException stores the empty
            // collection instead of the library's hierarchies.
            if (AutomaticGeocodingHierarchies == null)
            {
                try
                {
                    using (Timing.BeginBlock("MapChart.InitGeocoding"))
                    {
                        var automaticHierarchies =
                            GeocodingHierarchiesCollection.FromHierarchies(
                                    Geocoder.GetLibraryGeocodingHierarchies(
                                        Context.GetService<GeocodingLibraryEntryCacheService>())
                                    .Select(tuple => tuple.Item1), false);

                        AutomaticGeocodingHierarchies = automaticHierarchies;
                    }
                }
                catch (LibraryException)
                {
                    AutomaticGeocodingHierarchies = GeocodingHierarchiesCollection.Empty;
                }
            }
        }

        internal override void InitViewContext(Plot2dViewContext viewContext)
        {
            // Registers each enabled data layer's plot data model under that layer in the plot
            // layout, then lets the layer set up its own view context.
            base.InitViewContext(viewContext);
            foreach (var layer in DataLayers.Where(l => l.Enabled))
            {
                viewContext.PlotLayout.LayerPlotDataModels.Add(layer, layer.Visualization.PlotDataModel);
                layer.Visualization.InitLayerVisualizationViewContext(viewContext);
            }
        }

        internal bool LoadDefaultLayersWithProgress()
        {
            Executor action;
            try
            {
                // Runs AutoConfigureLayers inside a transaction under progress. Returns false when
                // the user cancels and true otherwise.
                action = AutoConfigureLayers;
                var progressService = Context.GetService<ProgressService>();
                progressService.ExecuteWithProgressOrSubtask(
                    AppResources.WebMapChart_LoadDefaultLayers_ProgressTitle,
                    AppResources.WebMapChart_LoadDefaultLayers_ProgressDescription,
                    () => { Transactions.ExecuteTransaction(action); });
                return true;
            }
            catch (ProgressCanceledException)
            {
                return false;
            }
        }

        internal override void LogRendering()
        {
            CorePerformanceCounters.Visualization.IncreaseMapChartRenderCount();
        }

        internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
        {
            // Panel activation goes to the interactive layer only when that layer was laid out for
            // this panel.
            var interactiveLayer = GetRenderedInteractiveLayer(viewContext, panel);

            interactiveLayer?.Visualization.ActivateLayerVisualizationPanel(viewContext, ctx, panel, point);
        }

        internal override bool OnConfigurePlot(PlotHeuristics heuristics)
        {
            return base.OnConfigurePlot(heuristics);
        }

        internal override void OnDoZoom(Plot2dViewContext viewContext, object zoomState)
        {
            // A zoom state of any other type throws.
            if (!(zoomState is ZoomState state))
            {
                throw new InvalidOperationException("The zoom state is not of a valid type.");
            }

            // Without an enabled layer the zoom is ignored. Otherwise both ranges must be valid
            // before they become the new view extent through Navigation.
            if (!IsActive)
            {
                return;
            }

            if (state.XRange.IsValidRange && state.YRange.IsValidRange)
            {
                var extent = GeographicExtent.Create(Projection, state.XRange.Low, state.YRange.Low, state.XRange.High, state.YRange.High);
                MapComponents.Navigation.SetMapChartViewExtent(this, extent);
            }
        }

        internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
        {
            // Layers are laid out with layout info built from the panel size and 0, while the
            // chart's view context keeps the computed extent and transform.
            var layoutUnscaled = new Plot2dPanelLayoutInfo(layoutInfo.PanelSize, 0);

            var devicePanelSize = layoutInfo.PanelSize;

            var actualViewExtentScaleStepIndex = CalculateActualViewExtent(devicePanelSize.Width, devicePanelSize.Height);
            var actualViewExtent = actualViewExtentScaleStepIndex.Item1;
            var scaleStepIndex = actualViewExtentScaleStepIndex.Item2;

            var rawView = CreateRawDeviceTransformation(actualViewExtent, devicePanelSize.Width, devicePanelSize.Height);
            var gdiBounds = CreateRawDeviceToGdiTransform(devicePanelSize.Height);

            // Transforms from geographic-extent space to device space, and then from device space to gdi space
            rawView.PostMultiply(gdiBounds);
            var rawDeviceToGdiTransform = rawView;

            // Stored for the later paths: OnRenderPanelForSetOfLayers, highlight rendering and
            // OnZoomRectangle read it, and the first two return early when it is missing.
            viewContext.Items.MapChartViewContext = new MapChartViewContext(actualViewExtent,
                scaleStepIndex,
                rawDeviceToGdiTransform,
                viewContext.Bounds);

            // Only enabled, valid data layers that can be projected into the map projection are
            // laid out.
            foreach (var layer in DataLayers)
            {
                if (layer.Enabled && layer.IsValid && layer.Projection.CanProjectTo(Projection))
                {
                    layer.Visualization.LayoutLayerVisualizationPanel(viewContext, ctx, layoutUnscaled);
                }
            }
        }

        internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
        {
            var interactiveLayer = GetRenderedInteractiveLayer(viewContext, panel);

            interactiveLayer?.Visualization.MarkLayerVisualizationPanel(viewContext, ctx, panel, markInfo);
        }

        internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
        {
            // Pick-next reaches only a marker layer visualization, and it skips the
            // laid-out-for-this-panel check that the other interaction paths make.
            var interactiveLayer = InteractiveLayerVisualization as MarkerLayerVisualization;
            interactiveLayer?.PickNextLayerVisualizationPanel(viewContext, ctx, panel, pickInfo);
        }

        internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
        {
            var interactiveLayer = GetRenderedInteractiveLayer(viewContext, panel);

            interactiveLayer?.Visualization.PickLayerVisualizationPanel(viewContext, ctx, panel, pickInfo);
        }

        internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            if (!IsActive)
            {
                return;
            }

            // The extent is computed from the panel's outer bounds.
            var devicePanelSize = panel.OuterBounds;
            var actualViewExtentScaleStepIndex = CalculateActualViewExtent(devicePanelSize.Width, devicePanelSize.Height);
            var actualViewExtent = actualViewExtentScaleStepIndex.Item1;
            var scaleStepIndex = actualViewExtentScaleStepIndex.Item2;

            if (!actualViewExtent.IsValid)
            {
                return;
            }

            var copyrightMessages = new HashSet<string>();
            // Layers are drawn into an offscreen bitmap that is sized to the bounds' right and
            // bottom and filled white. Later layers paint over earlier ones, and the bitmap is
            // drawn onto ctx once at the end.
            using (SfBitmap outputBitmap = new SfBitmap((int)ctx.Bounds.Right, (int)ctx.Bounds.Bottom))
            {
                using (var graphics = SfGraphics.FromImage(outputBitmap))
                {
                    graphics.CompositingQuality = ctx.Graphics.CompositingQuality;
                    graphics.FillRectangle(SfBrushes.White, 0, 0, outputBitmap.Width, outputBitmap.Height);
                    foreach (var layer in Layers)
                    {
                        var tileLayer = layer as TileLayer;

                        if (!layer.Enabled || !layer.IsValid)
                        {
                            continue;
                        }

                        // A layer that is not visible at this step is still drawn when auto-zoom
                        // is on and the layer is included in auto-zoom.
                        if (!layer.IsVisibleAt(scaleStepIndex) && !(AutoZoom && layer.IncludeInAutoZoom))
                        {
                            continue;
                        }

                        if (!layer.Projection.CanProjectTo(Projection))
                        {
                            continue;
                        }

                        using (var subContext = Context.GetService<RenderManager>().CreateContext(graphics, ctx.Bounds, ctx.RenderPurpose))
                        {
                            layer.RenderLayerPanel(viewContext, subContext, panel);

                            (layer as MapChartDataLayer)?.Visualization.RenderLayerVisualizationPanelLabels(viewContext, subContext, panel);
                        }

                        if (tileLayer != null)
                        {
                            copyrightMessages.Add(tileLayer.CopyrightForPrinting);
                        }
                    }
                    ctx.Graphics.DrawImage(outputBitmap, 0, 0);

                    if (panel.IsLastTrellisPanel)
                    {
                        RenderCopyright(ctx, copyrightMessages);
                    }

                    // The scale bar is drawn only on the bottom-left panel, only in WebMercator,
                    // and only when ShowScale is on.
                    if (panel.IsLeftmostTrellisPanel && panel.IsBottommostTrellisPanel && Projection == Projection.WebMercator && ShowScale)
                    {
                        RenderScale(panel.InnerBounds.Width, actualViewExtent, ctx);
                    }
                }
            }
        }

        internal void OnRenderPanelForSetOfLayers(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, MapChartLayer startLayer, Box box)
        {
            // Needs the MapChartViewContext that OnLayoutPanel stored; without it nothing is
            // drawn.
            if (!IsActive || viewContext.Items.MapChartViewContext == null)
            {
                return;
            }

            // The draw area is moved to the origin while rendering, and the original location is
            // restored before both returns.
            var originalBounds = panel.OuterBounds.Location;
            panel.MoveDrawArea(new PointF(0, 0));

            // An image layer in edit mode is drawn alone through its own bitmap.
            if (startLayer is ImageLayer imageLayer && imageLayer.EditMode)
            {
                RenderSingleLayerWithLabels(viewContext, ctx, panel, imageLayer, false, box);
                panel.MoveDrawArea(originalBounds);
                return;
            }

            // Visibility is judged at the scale step stored during layout.
            var filteredLayers = VisibleMapLayers(viewContext.Items.MapChartViewContext.ScaleStepIndex);
            var dataSets = CollapsableDataLayers(filteredLayers);

            var index = filteredLayers.IndexOf(startLayer);
            var shouldSuspendPanel = false;
            while (index < filteredLayers.Count)
            {
                var layer = filteredLayers.ElementAt(index);
                if (layer is TileLayer || layer is WmsLayer)
                {
                    break;
                }

                if (layer is ImageLayer imageLayerInEditMode && imageLayerInEditMode.EditMode)
                {
                    break;
                }

                // A position that starts a run draws the whole run as one cached bitmap and jumps
                // past it. After the first run, each later single layer is drawn through a bitmap
                // of its own instead of straight onto ctx.
                if (dataSets.ContainsKey(index))
                {
                    RenderSetOfLayersWithLabels(viewContext, ctx, panel, index, dataSets[index], box);
                    index = index + dataSets[index].Count;
                    shouldSuspendPanel = true;
                }
                else
                {
                    // Tile layers, WMS layers and image layers in edit mode end the loop, so
                    // drawing stops at the next such layer.
                    RenderSingleLayerWithLabels(viewContext, ctx, panel, layer, !shouldSuspendPanel, box);
                    index++;
                }
            }

            panel.MoveDrawArea(originalBounds);
        }

        internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
        {
            if (!IsActive)
            {
                return;
            }

            if (viewContext.Items.MapChartViewContext == null)
            {
                return;
            }

            // Nothing is highlighted over an invalid extent or one with no width or height.
            if (!viewContext.Items.MapChartViewContext.ActualViewExtent.IsValid ||
                viewContext.Items.MapChartViewContext.ActualViewExtent.XRange.Span <= 0 ||
                viewContext.Items.MapChartViewContext.ActualViewExtent.YRange.Span <= 0)
            {
                return;
            }

            var layer = InteractiveLayerReference;
            if (layer == null || !layer.Enabled || !layer.IsValid)
            {
                return;
            }

            // With auto-zoom on, the interactive layer highlights even when it is not visible at
            // this step, whatever its IncludeInAutoZoom setting.
            if (!layer.IsVisibleAt(viewContext.Items.MapChartViewContext.ScaleStepIndex) && !(AutoZoom))
            {
                return;
            }

            if (!layer.Projection.CanProjectTo(Projection))
            {
                return;
            }

            layer.Visualization.RenderLayerVisualizationPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows);
        }

        // Get zoom state given the rectangle to zoom to.
        internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF rectangle)
        {
            // Without an enabled layer, an empty state is returned.
            var state = new ZoomState();
            if (!IsActive)
            {
                return state;
            }
            // Relies on the MapChartViewContext stored during layout.
            var extent = viewContext.Items.MapChartViewContext.ActualViewExtent.ProjectTo(Projection, false);
            var bounds = panel.OuterBounds;
            // Converts pixel edges into fractions of the panel, flipping y because screen y grows
            // downward. Example: bounds left 0, width 200, top 0, height 100 with rectangle x 50
            // to 150 and y 20 to 80 give f1 (0.25, 0.8) and f2 (0.75, 0.2).
            var f1 = new PointD((rectangle.Left - bounds.Left) / bounds.Width, 1 - (rectangle.Top - bounds.Top) / bounds.Height);
            var f2 = new PointD((rectangle.Right - bounds.Left) / bounds.Width, 1 - (rectangle.Bottom - bounds.Top) / bounds.Height);

            var p1 = extent.GetPositionFromFraction(f1);
            var p2 = extent.GetPositionFromFraction(f2);
            state.XRange = Range.CreatePositive(p1.X, p2.X);
            state.YRange = Range.CreatePositive(p1.Y, p2.Y);

            return state;
        }

        internal JsonBundle RenderPanelWebViewDefinition(Func<string, string> plotImageUrlGenerator, int scaleStepIndex, Plot2dViewContext viewContext)
        {
            var jsonBundle = new JsonBundle();

            // Each tile layer, WMS layer and image layer in edit mode gets its own entry. In a run
            // of other layers, only the first is added and the rest are skipped. Example: [Tile,
            // Marker, Feature, Wms, Marker] gives Tile, Marker, Wms, Marker, and Feature is
            // dropped because it follows Marker.
            var batchedLayers = new List<MapChartLayer>(1);

            // Set to true to skip further layers, since a set of adjacent layers
            // that can be rendered to a single image has already been added.
            var skip = false;
            foreach (var x in Layers.Where(x => x.Enabled && x.IsValid && x.Projection.CanProjectTo(Projection) && (x.IsVisibleAt(scaleStepIndex) || (AutoZoom && x.IncludeInAutoZoom))))
            {
                // A tile, WMS or edit-mode image layer ends the current run, so the next ordinary
                // layer is added again.
                if (x is TileLayer)
                {
                    skip = false;
                    batchedLayers.Add(x);
                }
                else if (x is WmsLayer)
                {
                    skip = false;
                    batchedLayers.Add(x);
                }
                else
                {
                    if (x is ImageLayer imageLayer && imageLayer.EditMode)
                    {
                        skip = false;
                        batchedLayers.Add(x);
                    }
                    else
                    {
                        // skip stays true until a tile, WMS or edit-mode image layer resets it.
                        if (!skip)
                        {
                            batchedLayers.Add(x);
                            skip = true;
                        }
                    }
                }
            }

            jsonBundle["layers"] = batchedLayers.Select(x => x.RenderWebViewDefinition(plotImageUrlGenerator, viewContext)).ToList();

            return jsonBundle;
        }

        internal void RenderScale(float totalWidth, GeographicExtent actualViewExtent, RenderContext renderContext)
        {
            // The scale is computed on the extent reprojected to Wgs84 across the given width, and
            // drawn with ScaleFontInternal.
            var scale = new MapScale(actualViewExtent.ProjectTo(Projection.Wgs84, false), totalWidth);

            using (renderContext.UseFont(ScaleFontInternal))
            {
                new ScaleRenderer(renderContext).Render(scale);
            }
        }

        internal override bool SupportsFilterRulesCore()
        {
            return true;
        }

        [Protected]
        [DoNotUseOutsideAssembly]
        internal override bool SupportsTransparencyCore()
        {
            return true;
        }

        internal bool TryAutoConfigureFromFeatureTable(DataTable dataTable)
        {
            // Only a table that FeatureLayerVisualization accepts as a geometry table is used;
            // otherwise nothing changes and false is returned.
            if (!FeatureLayerVisualization.IsGeometryTable(dataTable))
            {
                return false;
            }

            var mapChartLayer = Layers.AddNewFeatureLayerInternal(dataTable);
            mapChartLayer.AutoConfigure();

            // Suppress AsyncDataView evaluations on application thread
            using (new DataViewEvaluationOnApplicationThreadSuppression())
            {
                // In WebMercator the reference world is the extended lon/lat world projected and
                // inflated by 1.1; other projections use their own world extent.
                var currentExtent = Extent;
                var worldExtent = Projection == Projection.WebMercator
                            ? GeographicExtent.ExtendedWorldLoLa.ProjectTo(Projection, false).Inflate(1.1)
                            : Projection.WorldExtent;

                // A supported CRS stored on the table takes precedence. Failing that, a valid
                // extent that goes past the world on any side switches both the map and the layer
                // to Projection.None.
                var geoCrs = string.Empty;
                if (dataTable.Properties.HasPropertyValue(GeographicCrsPropertyKey))
                {
                    geoCrs = dataTable.Properties[GeographicCrsPropertyKey] as string;
                }

                if (!string.IsNullOrEmpty(geoCrs) &&
                    ProjectionService.IsSupportedIdentifier(geoCrs))
                {
                    mapChartLayer.Projection = new Projection(geoCrs);
                }
                else if (currentExtent.IsValid &&
                        (currentExtent.XRange.Low < worldExtent.XRange.Low ||
                            currentExtent.XRange.High > worldExtent.XRange.High ||
                            currentExtent.YRange.Low < worldExtent.YRange.Low ||
                            currentExtent.YRange.High > worldExtent.YRange.High))
                {
                    // Assume projected coordinates, set both map and layer to "none".
                    Projection = Projection.None;
                    mapChartLayer.Projection = Projection.None;
                }
            }

            // Resetting after the layer is configured lets the next view come from the new layer's
            // extent.
            ResetViewExtent();

            return true;
        }

        internal override IEnumerable<string> EnumerateClassesCore()
        {
            // "map-chart" comes first, followed by every class name from the base class.
            yield return "map-chart";
            foreach (var className in base.EnumerateClassesCore())
            {
                yield return className;
            }
        }

        internal override IEnumerable<PlotDataModel> GetAllLayersPlotDataModels()
        {
            return DataLayers.Select(x => x.Visualization.PlotDataModel);
        }

        internal Plot2dMarkInfo MarkComplexArea(Plot2dViewContext viewContext, RenderContext ctx, PointF[][] polygons, bool alternativeMarking, bool alongAxisMarking)
        {
            // Each polygon is marked separately, and the later ones are combined with the first
            // using XOR, so rows inside an even number of polygons end up unmarked. Returns null
            // when there is no view or when nothing is left marked.
            var plotDataModel = GetPlotDataModelForInteractiveLayer();
            var view = plotDataModel.InnerView ?? plotDataModel.View;
            if (view == null)
            {
                return null;
            }

            // The first polygon seeds the mark info that the later polygons are folded into.
            var markInfo = new Plot2dMarkInfo(view, polygons[0], false, false);
            viewContext.PlotLayout.Mark(ctx, markInfo, OnMarkPanel, true);
            for (var i = 1; i < polygons.Length; i++)
            {
                var polygonMarkInfo = new Plot2dMarkInfo(view, polygons[i], false, false);
                viewContext.PlotLayout.Mark(ctx, polygonMarkInfo, OnMarkPanel, true);
                markInfo.Xor(polygonMarkInfo.ImmutableMarkedRows);
            }

            return markInfo.IncludesMarkedItems ? markInfo : null;
        }

        #endregion

        #region Overrides

        protected override void ApplyUserPreferencesCore(PreferenceManager preferenceManager)
        {
            // Copies display, auto-zoom, overlay and extent-limit settings from preferences before
            // the base class applies its own.
            var preferences = preferenceManager.GetPreference<MapChartPreferences>();
            ShowSearchField = preferences.ShowSearchAround;
            ShowNavigationControls = preferences.ShowNavigation;
            ShowInteractionMode = preferences.ShowInteractionMode;
            ShowLayerHandler = preferences.ShowLayerHandler;
            ShowScale = preferences.ShowScale;
            AutoZoom = preferences.AutoZoom;
            ShowInteractionOverlay = preferences.ShowInteractionOverlay;
            ShowExtentLimit = preferences.ShowExtentLimit;
            // The default display projection is applied only when the projection service supports
            // its identifier; otherwise the current projection is kept.
            if (ProjectionService.IsSupportedIdentifier(preferences.SelectedDefaultDisplayCoordinateReferenceSystem))
            {
                Projection = new Projection(preferences.SelectedDefaultDisplayCoordinateReferenceSystem);
            }

            base.ApplyUserPreferencesCore(preferenceManager);
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // Enabling or disabling any data layer re-runs HandleTrellisLayer and then
            // HandleInteractiveLayer.
            var layerEnabledTrigger = Trigger.CreateSubTreeTrigger(this, typeof(MapChartDataLayer), MapChartLayer.PropertyNames.Enabled);
            eventManager.AddEventHandler(default(InternalEventExecutionMode), OnHandleActiveLayer, layerEnabledTrigger);

            // Changing the interactive layer turns off label editing on every feature layer.
            var interactiveLayerTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.InteractiveLayerReference);
            eventManager.AddEventHandler(default(InternalEventExecutionMode), OnInteractiveLayerChanged, interactiveLayerTrigger);

            // The next two handlers keep the chart's Data and Trellis in two-way sync with the
            // trellis layer, using the isSynchronizingDataNodes guard.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                DataChangedInMapChart,
                Trigger.CreatePropertyTrigger(Trellis, Visuals.Trellis.PropertyNames.FullTrigger),
                Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.FullTrigger));

            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                DataChangedInLayer,
                Trigger.CreateSubTreeTrigger(Layers, typeof(Trellis), Visuals.Trellis.PropertyNames.FullTrigger),
                Trigger.CreateSubTreeTrigger(Layers, typeof(VisualizationData), VisualizationData.PropertyNames.FullTrigger),
                Trigger.CreatePropertyTrigger(this, PropertyNames.TrellisLayerReference));

            // A layer asking to reset the view extent clears all of the stored extents.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                HandleResetViewExtent,
                Trigger.CreateSubTreeTrigger(Layers, typeof(LayerVisualization), LayerVisualization.PropertyNames.ResetViewExtent));

            // A projection change rebuilds the scale steps for the new projection.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                RecalculateScaleStepCollection,
                Trigger.CreatePropertyTrigger(this, PropertyNames.Projection));

            // With auto-zoom on, a data view resuming auto-zoom or a plot data model relaying a
            // view rebuild clears the explicit extent. This happens only when the owning layer is
            // enabled and included in auto-zoom.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                new InternalEventHandler((node, propertyName) =>
                {
                    var layer = node.Context.GetAncestor<MapChartLayer>();
                    if (layer != null && layer.Enabled && layer.IncludeInAutoZoom && AutoZoom)
                    {
                        ViewExtent = null;
                    }
                }),
                true,
                Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(Layers, typeof(DataView2Cxx), DataView2Cxx.PropertyNames.ResumeAutoZoom),
                    Trigger.CreateSubTreeTrigger(Layers, typeof(PlotDataModel), Visuals.PlotDataModel.PropertyNames.BuildViewsEventRelay)));

            // With auto-zoom on, toggling a layer's Enabled or IncludeInAutoZoom, or adding or
            // removing layers, clears the explicit extent so that auto-zoom recomputes it.
            eventManager.AddEventHandler(
                default(InternalEventExecutionMode),
                new InternalEventHandler((node, propertyName) =>
                {
                    if (AutoZoom)
                    {
                        ViewExtent = null;
                    }
                }),
                Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(Layers, typeof(MapChartLayer), MapChartLayer.PropertyNames.Enabled, MapChartLayer.PropertyNames.IncludeInAutoZoom),
                    Trigger.CreatePropertyTrigger(Layers, MapChartLayerCollection.PropertyNames.Items)));

            // Keeps SavedProjections containing the current projection whenever Projection
            // changes.
            eventManager.AddInvariantKeeper(
                UpdateSavedProjections,
                PropertyNames.SavedProjections,
                Trigger.CreatePropertyTrigger(this, PropertyNames.Projection));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes an extent under the view extent's entry name, for formats that have no
            // separate entry for it. When the property has no valid value, the projection's world
            // extent is written, or an invalid extent when there is no world extent.
            void AddAsViewExtent(StatefulRuntimeProperty<GeographicExtent> runtimeProperty)
            {
                if (!runtimeProperty.TryGetValidValue(out var extent))
                {
                    extent = Projection.WorldExtent ?? GeographicExtent.CreateInvalid(Projection);
                }

                info.AddValue(((UndoableNodeBase)viewExtent).Name, extent, typeof(GeographicExtent));
            }

            // What gets written depends on the persistence version being written, so that older
            // readers find only entries they know.
            var persistingVersion = context.GetPersistingVersion();
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, layers);
            SerializeProperty(info, context, autoZoom);
            SerializeProperty(info, context, showNavigationControls);
            SerializeProperty(info, context, showInteractionMode);
            SerializeProperty(info, context, showLayerHandler);
            SerializeProperty(info, context, showScale);
            SerializeProperty(info, context, interactionMode);
            SerializeProperty(info, context, markingMode);
            SerializeProperty(info, context, showSearchField);

            // Versions 36 and later have entries for the initial extent and for geocoding
            // warnings.
            var supportsInitialExtent = persistingVersion.IsGreaterThanOrEqual(36, 0);
            if (supportsInitialExtent)
            {
                SerializeProperty(info, context, initialExtent);
                SerializeProperty(info, context, showGeocodingWarnings);
            }

            if (persistingVersion.IsGreaterThanOrEqual(43, 0))
            {
                SerializeProperty(info, context, rememberedAutoZoomExtent);
                SerializeProperty(info, context, viewExtent);
                SerializeProperty(info, context, showExtentLimit);
            }
            else
            {
                // Below version 43 there is no remembered-extent entry. With no explicit extent,
                // the remembered extent is written as the view extent; failing that, below version
                // 36 the initial extent is written; otherwise the view extent is written as it is.
                var hasNoViewExtent = viewExtent.Value == null;
                if (hasNoViewExtent && rememberedAutoZoomExtent.Value != null)
                {
                    AddAsViewExtent(rememberedAutoZoomExtent.Value);
                }
                else if (hasNoViewExtent && !supportsInitialExtent)
                {
                    AddAsViewExtent(initialExtent.Value);
                }
                else
                {
                    SerializeProperty(info, context, viewExtent);
                }
            }

            if (persistingVersion.IsGreaterThanOrEqual(44, 0))
            {
                SerializeProperty(info, context, savedProjections);
            }

            // These entries are written for every persistence version.
            SerializeProperty(info, context, projection);
            SerializeProperty(info, context, scaleSteps);
            SerializeProperty(info, context, interactiveLayer);
            SerializeProperty(info, context, trellisLayer);
            SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.ScaleFont);
            SerializeProperty(info, context, automaticGeocodingHierarchies);
            SerializeProperty(info, context, transform);
            SerializeProperty(info, context, showDatumShiftWarnings);
            SerializeProperty(info, context, layerHandlerState);

            // Compares the major version directly, which matches the version-43 and version-44
            // checks above for whole-number versions.
            if (persistingVersion.MajorVersion >= 51)
            {
                SerializeProperty(info, context, showTrellisLayerNotifications);
            }

            if (persistingVersion.MajorVersion >= 52)
            {
                SerializeProperty(info, context, showInteractionOverlay);
            }
        }

        protected override object GetService(Type serviceType)
        {
            // When the chart is attached and an interactive layer exists, requests for color-rule,
            // coloring-host and rule-host services are answered by that layer's visualization
            // context. Every other request, or any request without an interactive layer, goes to
            // the base class.
            if (IsAttached)
            {
                if (serviceType == typeof(IColorRuleVisualization) || serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
                {
                    var interactiveLayer = InteractiveLayerReference;
                    if (interactiveLayer != null)
                    {
                        if (serviceType == typeof(IColorRuleVisualization))
                        {
                            return interactiveLayer.Visualization.Context.GetService<IColorRuleVisualization>();
                        }

                        if (serviceType == typeof(IColoringHost))
                        {
                            return interactiveLayer.Visualization.Context.GetService<IColoringHost>();
                        }

                        if (serviceType == typeof(IRuleHost))
                        {
                            return interactiveLayer.Visualization.Context.GetService<IRuleHost>();
                        }
                    }
                }
            }

            return base.GetService(serviceType);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Encodes the bitmap as PNG for the per-view render cache.
        /// </summary>
        private static BinaryLargeObject ConvertToBinaryLargeObject(SfBitmap bitmap)
        {
            using (var builder = new BinaryLargeObjectBuilder())
            {
                bitmap.Save(builder, SfImageFormat.Png);
                return builder.Build();
            }
        }

        /// <summary>
        /// Decodes a cached PNG blob back into a bitmap; the caller disposes it.
        /// </summary>
        private static SfBitmap ConvertToBitmap(BinaryLargeObject blob)
        {
            using (var stream = blob.GetByteStream())
            {
                return new SfBitmap(stream);
            }
        }

        /// <summary>
        /// For each data relation between the feature table and the layer's data table, in either
        /// direction, adds its column relations to the data manager, marks them preferred, and
        /// builds the geocoding expression from the data-table side.
        /// </summary>
        private static void SetGeocodingAxisExpressionAndAddColumnMatchesFromDataRelations(MapChartDataLayer dataLayer, DataTable pre60FeatureTable)
        {
            var visualization = dataLayer.Visualization;
            var dataTable = visualization.Data.DataTableReference;
            var dataManager = ((DocumentNode)pre60FeatureTable).Context.GetAncestor<DataManager>();
            foreach (DataRelation relation in dataManager.Relations)
            {
                // Only relations that join exactly these two tables match. When several match, the
                // last one's expression is the one left on the geocoding axis.
                var featureTableIsLeft = ReferenceEquals(relation.LeftTable, pre60FeatureTable) && ReferenceEquals(relation.RightTable, dataTable);
                var featureTableIsRight = ReferenceEquals(relation.RightTable, pre60FeatureTable) && ReferenceEquals(relation.LeftTable, dataTable);
                if (featureTableIsLeft || featureTableIsRight)
                {
                    var expressions = new List<string>();
                    foreach (ColumnRelation columnRelation in relation.AsColumnRelations())
                    {
                        // A column relation that the data manager rejects with an expression type
                        // error is skipped and contributes no expression.
                        if (!dataManager.ColumnRelations.Contains(columnRelation))
                        {
                            try
                            {
                                dataManager.ColumnRelations.Add(columnRelation);
                            }
                            catch (ExpressionTypeException)
                            {
                                continue;
                            }
                        }

                        // Picks the side opposite the feature table, which is the layer data
                        // table's expression.
                        visualization.Data.Relations.SetPreferred(columnRelation);
                        expressions.Add((featureTableIsRight ? columnRelation.GetLeftExpression() : columnRelation.GetRightExpression()).Expression);
                    }

                    // The collected expressions are nested, so expressions A and B become "<A NEST
                    // B>".
                    dataLayer.Visualization.GeocodingAxis.Expression = "<" + string.Join(" NEST ", expressions) + ">";
                }
            }
        }

        private static void SetVisualAttributes(FeatureLayerVisualization featureLayerVisualization, FeatureLayer pre60FeatureLayer)
        {
            // Copies border color and border width for polygon layers, line width for line layers
            // and point size for point layers; the first matching type wins.
            if (pre60FeatureLayer is PolygonLayer)
            {
                featureLayerVisualization.PolygonFeatureVisualAttributes.BorderColor = pre60FeatureLayer.GetGenericBorderColor();
                featureLayerVisualization.PolygonFeatureVisualAttributes.BorderWidth = pre60FeatureLayer.GetGenericWidth();
                return;
            }

            if (pre60FeatureLayer is LineLayer)
            {
                featureLayerVisualization.LineFeatureVisualAttributes.LineWidth = pre60FeatureLayer.GetGenericWidth();
                return;
            }

            if (pre60FeatureLayer is PointLayer)
            {
                featureLayerVisualization.PointFeatureVisualAttributes.PointSize = pre60FeatureLayer.GetGenericWidth();
            }
        }

        private void RecalculateScaleStepCollection(DocumentNode changedNode, PropertyName propertyName)
        {
            // Rebuilt from scratch for the current projection. The event handler calls this
            // whenever Projection changes.
            scaleSteps.Value = new ScaleStepCollection(Projection);
        }

        /// <summary>
        /// Computes in two passes. The first pass takes the union of the enabled layers that the
        /// predicate accepts, whose extents are valid and projectable. The second pass runs only
        /// when the first result is invalid, and takes the union over every enabled non-data layer,
        /// ignoring the predicate.
        /// </summary>
        private GeographicExtent GetExtent(Func<MapChartLayer, bool> layerFilterPredicate)
        {
            var mapProjection = Projection;
            if (Layers.Count == 0)
            {
                return GeographicExtent.CreateInvalid(mapProjection);
            }

            var extent = GeographicExtent.CreateInvalid(mapProjection);
            // A layer that is disabled, that the predicate rejects, or that can't be projected
            // into the map projection is left out.
            foreach (var layer in Layers.Where(layer => layer.Enabled && layerFilterPredicate(layer) && layer.Extent.IsValid && layer.Extent.Projection.CanProjectTo(Projection)))
            {
                // Projected with the true flag. A result that still isn't valid is replaced by the
                // map projection's world extent.
                var layerExtent = layer.Extent.ProjectTo(mapProjection, true);
                if (!layerExtent.IsValid)
                {
                    layerExtent = mapProjection.WorldExtent;
                }

                extent = extent.Union(layerExtent);
            }

            if (extent.IsValid)
            {
                return extent;
            }

            // Fallback pass: for example, a map with only a tile layer still gets the tile layer's
            // extent.
            foreach (var layer in Layers.Where(layer => layer.Enabled && !(layer is MapChartDataLayer) && layer.Extent.IsValid && layer.Extent.Projection.CanProjectTo(Projection)))
            {
                var layerExtent = layer.Extent.ProjectTo(mapProjection, false);
                extent = extent.Union(layerExtent);
            }

            return extent;
        }

        private void DataChangedInLayer(DocumentNode changedNode, PropertyName propertyName)
        {
            // Copies the trellis layer's Data and Trellis into the chart. It does nothing while a
            // sync is already running or when there is no trellis layer.
            if (isSynchronizingDataNodes)
            {
                return;
            }

            if (TrellisLayerReference == null)
            {
                return;
            }

            try
            {
                // The flag is set before the transaction and cleared in finally, so an exception
                // can't leave syncing blocked.
                isSynchronizingDataNodes = true;
                InternalTransaction(() =>
                {
                    Data.InitFrom(TrellisLayerReference.Visualization.Data);
                    Trellis.InitFrom(TrellisLayerReference.Visualization.Trellis, false);
                });
            }
            finally
            {
                isSynchronizingDataNodes = false;
            }
        }

        /// <summary>
        /// Mirror of DataChangedInLayer: copies the chart's Trellis and Data into the trellis
        /// layer's visualization.
        /// </summary>
        private void DataChangedInMapChart(DocumentNode changedNode, PropertyName propertyName)
        {
            if (isSynchronizingDataNodes)
            {
                return;
            }

            if (TrellisLayerReference == null)
            {
                return;
            }

            try
            {
                isSynchronizingDataNodes = true;
                InternalTransaction(() =>
                {
                    TrellisLayerReference.Visualization.Trellis.InitFrom(Trellis, false);
                    TrellisLayerReference.Visualization.Data.InitFrom(Data);
                });
            }
            finally
            {
                isSynchronizingDataNodes = false;
            }
        }

        /// <summary>
        /// Returns the interactive layer only when it has a layer view context for this panel,
        /// meaning it was laid out there.
        /// </summary>
        private MapChartDataLayer GetRenderedInteractiveLayer(Plot2dViewContext viewContext, Plot2dPanel panel)
        {
            var interactiveLayer = InteractiveLayerReference;
            if (interactiveLayer == null)
            {
                return null;
            }

            if (viewContext.Items.GetMapChartLayerViewContext(interactiveLayer, panel) != null)
            {
                return interactiveLayer;
            }

            return null;
        }

        /// <summary>
        /// The trellis layer is resolved before the interactive layer.
        /// </summary>
        private void OnHandleActiveLayer(DocumentNode documentNode, PropertyName propertyName)
        {
            HandleTrellisLayer();
            HandleInteractiveLayer();
        }

        /// <summary>
        /// Event handler wrapper, so that any change of interactive layer ends label editing.
        /// </summary>
        private void OnInteractiveLayerChanged(DocumentNode documentNode, PropertyName propertyName)
        {
            EnsureNotInEditLabelPositionsMode();
        }

        internal void RenderSetOfLayersWithLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, int startIndex, List<MapChartLayer> layerSet, Box box)
        {
            // Saves the graphics state, draws the bitmap at the device origin with no transform,
            // then restores the state.
            Action<SfBitmap> drawBitmap = bitmap =>
            {
                var state = ctx.Graphics.Save();
                ctx.Graphics.ResetTransform();
                ctx.Graphics.DrawImage(bitmap, 0f, 0f);
                ctx.Graphics.Restore(state);
            };

            // Cache entries are keyed by the run's start position and live in the
            // MapChartViewContext, so a later pass with the same context reuses the PNG instead of
            // rendering again.
            if (viewContext.Items.MapChartViewContext.RenderCache.TryGetValue(startIndex, out BinaryLargeObject cachedImage))
            {
                using (var bitmap = ConvertToBitmap(cachedImage))
                {
                    drawBitmap(bitmap);
                }
            }
            else
            {
                using (var bitmap = Context.GetService<RenderManager>().RenderBitmap(
                    (int)ctx.Bounds.Width,
                    (int)ctx.Bounds.Height,
                    box,
                    context =>
                    {
                        // Inside the bitmap, layers are drawn straight onto it until a feature
                        // layer has been drawn; every layer after that goes through a bitmap of
                        // its own.
                        var hasFeatureLayer = false;
                        layerSet.ForEach(layer =>
                        {
                            RenderSingleLayerWithLabels(viewContext, context, panel, layer, !hasFeatureLayer, box);
                            hasFeatureLayer = hasFeatureLayer || (layer as MapChartDataLayer)?.Visualization is FeatureLayerVisualization;
                        });
                    }))
                {
                    viewContext.Items.MapChartViewContext.RenderCache.Set(startIndex, ConvertToBinaryLargeObject(bitmap));
                    drawBitmap(bitmap);
                }
            }
        }

        private void RenderSingleLayerWithLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, MapChartLayer layer, bool canUseCurrentRenderContext, Box box)
        {
            // Skips disabled, invalid or non-projectable layers. With auto-zoom on, a layer is
            // drawn even when it is not visible at the current step.
            if (!layer.Enabled || !layer.IsValid ||
                (!layer.IsVisibleAt(viewContext.Items.MapChartViewContext.ScaleStepIndex) && !AutoZoom) ||
                !layer.Projection.CanProjectTo(Projection))
            {
                return;
            }

            var dataLayer = layer as MapChartDataLayer;
            // Rendering is counted for data layers before the layer is drawn, whichever way it is
            // drawn.
            dataLayer?.Visualization.LogRendering();

            Action<RenderContext> render = context =>
            {
                layer.RenderLayerPanel(viewContext, context, panel);
                dataLayer?.Visualization.RenderLayerVisualizationPanelLabels(viewContext, context, panel);
            };

            // Draws straight into ctx when allowed; otherwise renders to a bitmap the size of ctx
            // and draws that at the device origin.
            if (canUseCurrentRenderContext)
            {
                render(ctx);
                return;
            }

            using (var bitmap = Context.GetService<RenderManager>().RenderBitmap((int)ctx.Bounds.Width, (int)ctx.Bounds.Height, box, render))
            {
                var state = ctx.Graphics.Save();
                ctx.Graphics.ResetTransform();
                ctx.Graphics.DrawImage(bitmap, 0f, 0f);
                ctx.Graphics.Restore(state);
            }
        }

        private void HandleResetViewExtent(DocumentNode changedNode, PropertyName propertyName)
        {
            // Clears all three extent sources. GetViewExtent then derives the view from auto-zoom,
            // or from an invalid extent that makes CalculateActualViewExtent fall back to the
            // layers' Extent.
            initialExtent.Value = new InitialExtent();
            rememberedAutoZoomExtent.Value = null;
            ViewExtent = null;
        }

        private GeographicExtent ExtendExtentToMinimum(GeographicExtent extent)
        {
            // Under Projection.None, the extent is returned unchanged.
            if (Extent.Projection == Projection.None)
            {
                return extent;
            }

            // The minimum is a square one arc-minute on a side in Wgs84, projected into the map's
            // projection. Each axis shorter than that is extended by the shortfall; for example, a
            // single point gains the full projected span.
            var minimumExtent = GeographicExtent.Create(Projection.Wgs84, 0d, 0d, MinExtentSpanDegrees, MinExtentSpanDegrees).ProjectTo(Extent.Projection, false);
            if (extent.XRange.Span < minimumExtent.XRange.Span)
            {
                extent = extent.Extend(minimumExtent.XRange.Span - extent.XRange.Span, 0d);
            }

            if (extent.YRange.Span < minimumExtent.YRange.Span)
            {
                extent = extent.Extend(0d, minimumExtent.YRange.Span - extent.YRange.Span);
            }

            return extent;
        }

        internal void InitializeSavedProjections()
        {
            // Starts with the None item, followed by the coordinate systems selected in
            // preferences.
            var selectedCoordinateSystems = Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>().SelectedCoordinateSystems.ToList();
            var projectionItems = new List<ProjectionItem> { ProjectionItem.CreateNoneItem() };

            // The current projection is appended when it has an identifier, is not already listed
            // and is not custom.
            if (!string.IsNullOrEmpty(Projection.Identifier) &&
                !selectedCoordinateSystems.Contains(Projection.Identifier) &&
                !ProjectionItem.IsCustomProjection(Projection.Identifier))
            {
                selectedCoordinateSystems.Add(Projection.Identifier);
            }

            foreach (var item in ProjectionService.GetIdentifiersWithDisplayNames(selectedCoordinateSystems.ToArray()))
            {
                // Only the item of the current projection gets its proj4 definition.
                if (item.IsEqualTo(Projection))
                {
                    item.Proj4 = Projection.Proj4Definition;
                }
                projectionItems.Add(item);
            }

            // The list is replaced as a whole, so any item not derived from preferences or the
            // current projection is dropped.
            SavedProjections.Clear();
            SavedProjections.AddRange(projectionItems);
        }

        private void UpdateSavedProjections()
        {
            // Returns with no change when the projection has no display name or is already listed.
            // Otherwise the projection is appended with its proj4 definition and the list is
            // replaced.
            var projectionItems = new List<ProjectionItem>(SavedProjections);
            var identifierAndDisplayName = ProjectionService.GetDisplayName(Projection, null);
            if (identifierAndDisplayName == null)
            {
                return;
            }

            // Entries are compared with IsEqualTo, not by reference.
            if (SavedProjections.Any(item => item.IsEqualTo(identifierAndDisplayName)))
            {
                return;
            }

            identifierAndDisplayName.Proj4 = Projection.Proj4Definition;
            projectionItems.Add(identifierAndDisplayName);
            SavedProjections.Clear();
            SavedProjections.AddRange(projectionItems);
        }

        #endregion

        /// <summary>
        /// Defines common property names for this visualization.
        /// </summary>
        [ApiVersion("6.5.0")]
        public abstract new class PropertyNames : TrellisVisualization.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
            { }

            [ApiVersion("6.5.0")]
            public static readonly PropertyName AutoZoom = CreatePropertyName("AutoZoom");
            [ApiVersion("6.5.0")]
            public static readonly PropertyName Projection = CreatePropertyName("Projection");
            [ApiVersion("6.5.0")]
            public static readonly PropertyName InteractionMode = CreatePropertyName("InteractionMode");
            [ApiVersion("7.6.0")]
            public static readonly PropertyName MarkingMode = CreatePropertyName("MarkingMode");
            [ApiVersion("6.5.0")]
            public static readonly PropertyName InteractiveLayerReference = CreatePropertyName("InteractiveLayerReference");
            /// <summary>
            /// ScaleFont is a FontPropertyName in the map chart scale font category, read and
            /// written through the font helpers rather than through CreateProperty.
            /// </summary>
            [ApiVersion("6.5.0")] public static readonly PropertyName ScaleFont = new FontPropertyName("ScaleFont", FontCategory.MapChartScale);
            [ApiVersion("6.5.0")] public static readonly PropertyName ShowInteractionMode = CreatePropertyName("ShowInteractionMode");
            [ApiVersion("7.11.0")] public static readonly PropertyName ShowSearchField = CreatePropertyName("ShowSearchField");
            [ApiVersion("6.5.0")] public static readonly PropertyName ShowLayerHandler = CreatePropertyName("ShowLayerHandler");
            [ApiVersion("6.5.0")] public static readonly PropertyName ShowNavigationControls = CreatePropertyName("ShowNavigationControls");
            [ApiVersion("6.5.0")] public static readonly PropertyName ShowScale = CreatePropertyName("ShowScale");
            [ApiVersion("6.5.0")] public static readonly PropertyName Transform = CreatePropertyName("Transform");
            [ApiVersion("6.5.0")] public static readonly PropertyName TrellisLayerReference = CreatePropertyName("TrellisLayerReference");
            [ApiVersion("6.5.0")] public static readonly PropertyName ViewExtent = CreatePropertyName("ViewExtent");
            [ApiVersion("10.3.0")] public static readonly PropertyName LayerHandlerState = CreatePropertyName("LayerHandlerState");

            /// <summary>
            /// These names are internal: used inside the library and not part of the public list.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName AutomaticGeocodingHierarchies = CreatePropertyName("AutomaticGeocodingHierarchies");
            internal static readonly PropertyName ShowDatumShiftWarnings = CreatePropertyName("ShowDatumShiftWarnings");
            internal static readonly PropertyName ShowInteractionOverlay = CreatePropertyName("ShowInteractionOverlay");
            internal static readonly PropertyName ShowGeocodingWarnings = CreatePropertyName("ShowGeocodingWarnings");
            internal static readonly PropertyName SavedProjections = CreatePropertyName("SavedProjections");
        }

        /// <summary>
        /// Names for properties that are not exposed as public properties.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            { }

            internal static readonly PropertyName Layers = CreatePropertyName("Layers");
            internal static readonly PropertyName ScaleSteps = CreatePropertyName("ScaleSteps");

            /// <summary>
            /// Persistence support. Stores the initial extent so the view extent can be reset.
            /// </summary>
            internal static readonly PropertyName InitialExtent = CreatePropertyName("InitialExtent");
            /// <summary>
            /// Declared public, but it can't be reached from outside MapChart because the enclosing
            /// class is private.
            /// </summary>
            public static readonly PropertyName ShowExtentLimit = CreatePropertyName("ShowExtentLimit");

            internal static readonly PropertyName RememberedAutoZoomExtent = CreatePropertyName("RememberedAutoZoomExtent");
            internal static readonly PropertyName ShowTrellisLayerNotifications = CreatePropertyName("ShowTrellisLayerNotifications");
        }
    }
}
