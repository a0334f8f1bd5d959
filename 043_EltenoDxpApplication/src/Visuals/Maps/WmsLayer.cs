/*
 * Implements a map layer backed by a Web Map Service (WMS). The layer keeps the service address,
 * credential settings, rendering flags and an ordered, flat list of chosen sublayers as undoable
 * document properties. Service capabilities come through the map layer description cache service,
 * which receives GetRawServiceData as its loader. Those capabilities feed the layer's validity,
 * extent, available layers, styles and CRS lists, and its plot issues. The same data is used to
 * build GetMap request URLs for desktop rendering and a JSON definition for web views.
 * Serialization writes fields by persisted format version and writes credentials only under stated
 * conditions.
 */
namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Text;

    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Configuration;
    using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
    using Elteno.Dxp.Application.Visuals.ValueRenderers;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Drawing;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Services.Http;


    /// <summary>
    /// Represents a web map chart layer.
    /// <para>
    /// WmsLayer holds a service url. The layer provides a collection of sublayers (<see cref="WmsSublayer"/>) to use
    /// from the service. The sublayer list (<see cref="Sublayers"/>) is a filtered list of all
    /// the layers the service provides. 
    /// </para>
    /// If the WmsLayer is created without using one of the factory methods supplied on <see cref="MapChartLayerFactory"/> 
    /// by calling <see cref="MapChartLayerFactory.CreateWebMapServiceLayer"/> or <see cref="MapChartLayerFactory.CreateWebMapServiceLayerWithoutDatatable"/>  
    /// the collection of sublayers will be empty and must be populated by the user.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "UseCredentials", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(33, 0, "StoreCredentials", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(33, 0, "ServiceUserName", typeof(string))]
    [PersistenceCompatibilityFieldAdded(33, 0, "ServicePassword", typeof(string))]
    [ApiVersion("6.5.0")]
    public sealed class WmsLayer : MapChartLayer
    {
        /// <summary>
        /// Used only for debug messages when a GetMap image or the capabilities document cannot be
        /// loaded.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof (WmsLayer));
        /// <summary>
        /// Holds the raw address string, which may be text that does not parse as a Uri; the public
        /// ServiceBaseUri getter parses it on every read.
        /// </summary>
        private readonly UndoableProperty<string> serviceBaseUri;
        private readonly UndoableProperty<bool> useCredentials;
        private readonly UndoableProperty<bool> storeCredentials;
        private readonly UndoableProperty<string> serviceUserName;
        private readonly UndoableProperty<string> servicePassword;
        private readonly UndoableProperty<bool> updateIsNeeded;
        private readonly UndoableProperty<bool> showWarnings;
        private readonly UndoableProperty<bool> tiledRendering;
        private readonly UndoableProperty<bool> cacheImages;
        /// <summary>
        /// A flat, ordered list; its order sets the order of the LAYERS and STYLES values in GetMap
        /// URLs and in the web view definition.
        /// </summary>
        private readonly WmsSublayerCollection sublayers;
        private readonly Legend legend;
        private readonly LegendLayerTitleItem legendItem;
        private readonly LegendWmsStyleItem legendStyleImagesItem;

        /// <summary>
        /// Constructor for WmsLayer.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal WmsLayer()
            : base(Projection.WebMercator, false)
        {
            // The legend and its two items are read-only child properties, so the instances are
            // never replaced after construction; only their contents change.
            CreateReadOnlyProperty(PrivatePropertyNames.Legend, new Legend(), out this.legend);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendLayerTitleItem(true), out this.legendItem);
            CreateReadOnlyProperty(PrivatePropertyNames.LegendStyleImagesItem, new LegendWmsStyleItem(true), out this.legendStyleImagesItem);
            // Items are added in order: the layer title item first, then the style images item.
            this.legend.Items.AddItem(this.legendItem);
            this.legend.Items.AddItem(this.legendStyleImagesItem);

            CreateReadOnlyProperty(PrivatePropertyNames.Sublayers, new WmsSublayerCollection(), out this.sublayers);

            CreateProperty(PropertyNames.ServiceBaseUri, out this.serviceBaseUri, string.Empty);
            CreateProperty(PropertyNames.UseCredentials, out this.useCredentials, false);
            // New layers default to storing credentials, but layers loaded from a format older
            // than 33.0 get false instead.
            CreateProperty(PropertyNames.StoreCredentials, out this.storeCredentials, true);
            CreateProperty(PropertyNames.ServiceUserName, out this.serviceUserName, string.Empty);
            CreateProperty(PropertyNames.ServicePassword, out this.servicePassword, string.Empty);

            CreateProperty(PropertyNames.UpdateIsNeeded, out this.updateIsNeeded, false);
            // Tiled rendering and image caching both default to on; the web view only enables
            // caching when tiled rendering is also on.
            CreateProperty(PropertyNames.TiledRendering, out this.tiledRendering, true);
            CreateProperty(PropertyNames.CacheImages, out this.cacheImages, true);
            CreateProperty(PropertyNames.ShowWarnings, out this.showWarnings, true);
        }

        /// <summary>
        /// Constructor used when deserializing a WebMapServiceLayer.
        /// </summary>
        private WmsLayer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Sublayers are read unconditionally because GetObjectData writes a Sublayers entry in
            // both of its version branches.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Sublayers, out this.sublayers);
            DeserializeProperty(info, context, PropertyNames.ServiceBaseUri, out this.serviceBaseUri);
            DeserializeProperty(info, context, PropertyNames.TiledRendering, out this.tiledRendering);
            DeserializeProperty(info, context, PropertyNames.CacheImages, out this.cacheImages);            
            DeserializeProperty(info, context, PropertyNames.ShowWarnings, out this.showWarnings);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Legend, out this.legend);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out this.legendItem);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendStyleImagesItem, out this.legendStyleImagesItem);

            // UpdateIsNeeded is written only when the streaming state is not Persistence, so a
            // layer loaded from a saved file always starts with false, while other streaming
            // states carry the current value across.
            if (context.State == StreamingContextStates.Persistence)
            {
                CreateProperty(PropertyNames.UpdateIsNeeded, out this.updateIsNeeded, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.UpdateIsNeeded, out this.updateIsNeeded);
            }

            // Files persisted before 33.0 have no credential fields, so defaults are created here;
            // StoreCredentials is false for these, unlike the true default for new layers.
            if (GetPersistedVersion(info, context, typeof(WmsLayer)).IsLessThan(33, 0))
            {
                CreateProperty(PropertyNames.UseCredentials, out this.useCredentials, false);
                CreateProperty(PropertyNames.StoreCredentials, out this.storeCredentials, false);
                CreateProperty(PropertyNames.ServiceUserName, out this.serviceUserName, string.Empty);
                CreateProperty(PropertyNames.ServicePassword, out this.servicePassword, string.Empty);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.UseCredentials, out this.useCredentials);
                DeserializeProperty(info, context, PropertyNames.StoreCredentials, out this.storeCredentials);
                // Username and password are only written when GetObjectData's storage condition
                // holds, so either entry may be missing; a SerializationException then falls back
                // to empty strings.
                try
                {
                    DeserializeProperty(info, context, PropertyNames.ServiceUserName, out this.serviceUserName);
                    DeserializeProperty(info, context, PropertyNames.ServicePassword, out this.servicePassword);
                }
                catch (SerializationException)
                {
                    // when plug-ins are enabled potential credentials are not processed
                    CreateProperty(PropertyNames.ServiceUserName, out this.serviceUserName, string.Empty);
                    CreateProperty(PropertyNames.ServicePassword, out this.servicePassword, string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the service url where the Capabilities can be retrieved from.
        /// </summary>
        [ApiVersion("6.5.0")]
        public Uri ServiceBaseUri
        {
            // Hide the rawUrl and return null in case the url is not valid.
            // If value is set to null the rawUrl is set as string.Empty
            get { return Uri.TryCreate(this.serviceBaseUri.Value, UriKind.RelativeOrAbsolute, out var result) ? result : null; }
            // A null value is stored as null; Uri.TryCreate then fails on the null string, so the
            // getter returns null.
            [ApiVersion("6.5.0")]
            set { this.serviceBaseUri.Value = (value == null) ? null : value.ToString(); }
        }

        /// <summary>
        /// Gets info indicating whether to use credentials.
        /// </summary>
        [ApiVersion("7.12.0")]
        public bool UseCredentials
        {
            get { return this.useCredentials.Value; }

            [ApiVersion("7.12.0")]
            set { this.useCredentials.Value = value; }
        }

        /// <summary>
        /// Gets info indicating whether credentials should be stored with the analysis.
        /// </summary>
        [ApiVersion("7.12.0")]
        public bool StoreCredentials
        {
            get { return this.storeCredentials.Value; }

            [ApiVersion("7.12.0")]
            set { this.storeCredentials.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether cache the images as they are loaded.
        /// </summary>
        [ApiVersion("6.5.0")]
        public bool CacheImages
        {
            // Only read when building the web view definition, where it is combined with
            // TiledRendering.
            get { return this.cacheImages.Value; }

            [ApiVersion("6.5.0")]
            set { this.cacheImages.Value = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use tiled rendering mode.
        /// </summary>
        [ApiVersion("6.5.0")]
        public bool TiledRendering
        {
            // Besides the web view flag, this also decides whether a failed GetMap is reported as
            // an optional warning (tiled) or an error (not tiled) in ReportGetMapIssues.
            get { return this.tiledRendering.Value; }

            [ApiVersion("6.5.0")]
            set
            {
                this.tiledRendering.Value = value;
            }
        }

        /// <summary>
        /// Sets or gets whether this layer should be included when resetting <see cref="MapChartViewContext.ResetViewExtent"/>.
        /// </summary>
        /// <returns>true if the layer should be included.</returns>
        [ApiVersion("6.5.0")]
        public override bool IncludeInResetViewExtent
        {
            // Always false, and the setter ignores its value, so this layer never contributes to
            // the reset view extent.
            get { return false; }

            [ApiVersion("6.5.0")]
            set
            {
                // You cannot set this property for WebMapService layer.
            }
        }

        /// <summary>
        /// Gets the collection of Sublayers. This is a flat list containing all sublayers and sublayers of sublayers.
        /// </summary>
        [ApiVersion("6.5.0")]
        public WmsSublayerCollection Sublayers
        {
            // The same collection instance lives for the layer's lifetime; callers add, remove and
            // move items in place.
            get { return this.sublayers; }
        }

        /// <summary>
        /// Gets the geographic extent of the sublayers from the service.
        /// </summary>
        [ApiVersion("6.5.0")]
        public override GeographicExtent Extent
        {
            get
            {
                // Requires that the layer is placed under a MapChart, whose projection is used for
                // every extent built here.
                var mapChart = this.Context.GetAncestor<MapChart>();

                // With no capabilities the extent is invalid, which RenderWebViewDefinition
                // replaces with the projection's world extent.
                if (this.Capabilities == null)
                {
                    return GeographicExtent.CreateInvalid(mapChart.Projection);
                }

                // BoundingBoxes returns boxes already expressed in the chart's projection; each is
                // unioned into a result that starts out invalid, so no boxes means an invalid
                // extent.
                var boundingBoxes = this.BoundingBoxes();
                var result = GeographicExtent.CreateInvalid(mapChart.Projection);
                foreach (var boundingBox in boundingBoxes)
                {
                    // MinX/MaxX become the horizontal range and MinY/MaxY the vertical range of
                    // the extent.
                    var box = GeographicExtent.Create(mapChart.Projection, new Elteno.Dxp.Data.Range(boundingBox.MinX, boundingBox.MaxX), new Elteno.Dxp.Data.Range(boundingBox.MinY, boundingBox.MaxY));
                    result = result.Union(box);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the legend title item for the layer.
        /// </summary>
        [ApiVersion("6.5.0")]
        public LegendLayerTitleItem LegendTitleItem
        {
            get { return this.legendItem; }
        }

        /// <summary>
        /// Gets the legend images item for the layer. This item will use the active styles under this layer.
        /// </summary>
        [ApiVersion("6.5.0")]
        public LegendWmsStyleItem LegendStyleImagesItem
        {
            get { return this.legendStyleImagesItem; }
        }

        /// <summary>
        /// Gets the legend for this layer.
        /// </summary>
        [ApiVersion("6.5.0")]
        public Legend Legend
        {
            get { return this.legend; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show warnings for messages sent by the server when try to get GetMap images.
        /// </summary>
        [ApiVersion("6.5.0")]
        public bool ShowWarnings
        {
            get { return this.showWarnings.Value; }

            [ApiVersion("6.5.0")]
            set { this.showWarnings.Value = value; }
        }

        /// <summary>
        /// Gets whether this Layer supports transparency.
        /// </summary>
        [ApiVersion("7.0.0")]
        public override bool SupportsTransparency
        {
            get { return true; }
        }

        /// <summary>
        /// Not written when saving to a file, so a reopened document always starts with false.
        /// </summary>
        internal bool UpdateIsNeeded
        {
            get { return this.updateIsNeeded.Value; }
            set { this.updateIsNeeded.Value = value; }
        }

        /// <summary>
        /// Valid only when capabilities load, every chosen sublayer name is offered by the service,
        /// and at least one sublayer is chosen.
        /// </summary>
        internal override bool IsValid
        {
            get
            {
                if (this.Capabilities == null)
                {
                    return false;
                }

                var availableLayers = this.AvailableLayers();
                // All returns true for an empty list, which is why the count check below is still
                // needed; for example, sublayers "a" and "b" against a service offering only "a"
                // fail here.
                if (!this.sublayers.All(sl => availableLayers.Any(al => al.Item1.EqualsOrdinal(sl.Name))))
                {
                    return false;
                }

                return this.Sublayers.Count > 0;
            }
        }

        /// <summary>
        /// Same value as Extent, so the view is limited to the combined sublayer bounding boxes.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override GeographicExtent LimitingExtent
        {
            get
            {
                return this.Extent;
            }
        }

        /// <summary>
        /// Exposes the unparsed string, which lets error messages show exactly what was entered
        /// even when it is not a valid Uri.
        /// </summary>
        internal string ServiceBaseRawUri
        {
            get { return this.serviceBaseUri.Value; }
            set { this.serviceBaseUri.Value = value; }
        }

        /// <summary>
        /// Read-only here; the value is changed through SetServicePassword.
        /// </summary>
        internal string ServicePassword
        {
            get { return this.servicePassword.Value; }
        }

        internal string ServiceUsername
        {
            get { return this.serviceUserName.Value; }
        }

        /// <summary>
        /// Names are lowercase and their order here is the parameter order produced by
        /// BuildGetMapRequestQueryString.
        /// </summary>
        private static IEnumerable<string> GetMapRequestParameters
        {
            get
            {
                return new List<string>
                {
                    "service",
                    "version",
                    "request",
                    "layers",
                    "styles",
                    "srs",
                    "crs",
                    "bbox",
                    "width",
                    "height",
                    "format",
                    "transparent",
                    "bgcolor",
                    "exceptions",
                    "time",
                    "sld",
                    "sld_body"
                };
            }
        }

        /// <summary>
        /// Every read goes through the cache service with a fresh issue collection that is then
        /// discarded, so fetch errors are silent here and repeated reads repeat the cache lookup.
        /// </summary>
        private WmsCapabilities Capabilities
        {
            get
            {
                return this.GetWmsCapabilities(new VisualizationIssueCollection());
            }
        }

        /// <summary>
        /// Sets the service password used for web authentication.
        /// </summary>
        /// <param name="password">Password.</param>
        [ApiVersion("7.12.0")]
        public void SetServicePassword(string password)
        {
            // Stored as an undoable property; whether it is written to a file depends on
            // StoreCredentials and the user preference checked in GetObjectData.
            this.servicePassword.Value = password;
        }

        /// <summary>
        /// Sets the service username used for web authentication.
        /// </summary>
        /// <param name="username">Username.</param>
        [ApiVersion("7.12.0")]
        public void SetServiceUserName(string username)
        {
            // Stored as an undoable property; it is persisted under the same condition as the
            // password.
            this.serviceUserName.Value = username;
        }

        /// <summary>
        /// AutoConfigured not supported for WMS layers.
        /// </summary>
        [ApiVersion("6.5.0")]
        public override void AutoConfigure()
        {
        }

        /// <summary>
        /// Apply user preferences from specified map chart preferences to this layer.
        /// </summary>
        /// <param name="mapChartPreferences">Source for this layer's default values.</param>
        [DoNotUseOutsideAssembly]
        internal override void ApplyUserPreferences(MapChartPreferences mapChartPreferences)
        {
            Uri uri;
            // A preference value that does not parse leaves the current service address unchanged.
            if (Uri.TryCreate(mapChartPreferences.DefaultWmsUrl, UriKind.RelativeOrAbsolute, out uri))
            {
                this.ServiceBaseUri = uri;
            }
        }

        /// <summary>
        /// Moves a sublayer by a relative offset, ignoring moves that would leave the list; with
        /// three items, moving index 2 by +1 gives 3 and nothing happens, while moving it by -2
        /// gives 0 and the move is done.
        /// </summary>
        internal void MoveSublayer(WmsSublayer layer, int offset)
        {
            int index = this.sublayers.IndexOf(layer);

            int newIndex = index + offset;

            if (newIndex >= 0 && newIndex < this.sublayers.Count)
            {
                this.Sublayers.Move(index, newIndex);
            }
        }

        /// <summary>
        /// Saves the plot issues that should be displayed when viewing the <see cref="MapChart"/> visualization.
        /// </summary>
        /// <param name="layerIssues">The plot issue collection to save to.</param>
        /// <param name="mapChart">The map chart that this layer belongs to.</param>
        internal override void GeneratePlotIssues(VisualizationIssueCollection layerIssues, MapChart mapChart)
        {
            // Base issues are reported first; then a failed capabilities fetch reports its problem
            // into layerIssues through GetWmsCapabilities and stops further checks.
            base.GeneratePlotIssues(layerIssues, mapChart);

            WmsCapabilities serviceData = this.GetWmsCapabilities(layerIssues);
            if (serviceData == null)
            {
                return;
            }

            // Available layers are every named layer in the capability tree; supported layers are
            // the named ones that advertise the chart's current CRS.
            var availableLayers = this.AvailableLayers();
            var supportedLayers = this.SupportedLayers(serviceData, serviceData.Capability.Layer);

            foreach (var layer in this.sublayers)
            {
                // Item1 is the layer name and Item2 its title; the title is used in the CRS
                // warning below.
                var l = availableLayers.FirstOrDefault(al => al.Item1.EqualsOrdinal(layer.Name));
                if (l == null)
                {
                    // A chosen sublayer that the service no longer offers by name is an error.
                    layerIssues.Report(this.Title, Localization.Format(Resources.WebMapServiceLayerLayerIsRemoved, layer.Name), SeverityRank.Error);
                }
                else if (this.ShowWarnings && !supportedLayers.Any(supported => layer.Name.EqualsOrdinal(supported)))
                {
                    // Collects the root CRS codes plus those of sublayers with this name, then
                    // keeps at most five identifiers the projection service supports, to suggest
                    // in the message.
                    var standardAvailableCrs = this.CrsCodes(serviceData.Capability.Layer, layer.Name, true);
                    var validCrss = new List<string>();
                    if (validCrss.Count == 0)
                    {
                        foreach (var crs in standardAvailableCrs)
                        {
                            // Stops once five supported codes are gathered, so the suggestion list
                            // stays short.
                            if (validCrss.Count >= 5)
                            {
                                break;
                            }

                            if (ProjectionService.IsSupportedIdentifier(crs))
                            {
                                validCrss.Add(crs);
                            }
                        }
                    }

                    // Joins the codes with ", "; codes A, B and C become "A, B, C", and no
                    // supported codes give an empty string.
                    var message = validCrss.Count > 0
                        ? validCrss.Aggregate((c1, c2) => Localization.Format("{0}, {1}", c1, c2))
                        : string.Empty;

                    // Reported as a warning with a help link that targets the map chart, where the
                    // projection can be changed.
                    layerIssues.ReportWithHelp(
                        Localization.Format(Resources.WebMapChartIncorrectCrsTitle, this.Title),
                        Localization.Format(
                            Resources.WebMapServiceLayerPlotIssuesSublayerNotSupportedByCrs,
                            l.Item2, 
                            mapChart.Projection.DisplayNameShort,
                            message),
                        SeverityRank.Warning,
                        Resources.WebMapChartPlotIssuesLinkTextChangeProjectionReferenceSystem,
                        new DocumentNodeHandle(mapChart), string.Empty);
                }
            }
        }

        /// <summary>
        /// Fires when the service address, the sublayer items or the chart projection change, which
        /// are the inputs that Extent depends on.
        /// </summary>
        internal override Trigger GetExtentTrigger()
        {
            var chart = this.Context.GetAncestor<MapChart>();

            return Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(this, PropertyNames.ServiceBaseUri),
                    Trigger.CreatePropertyTrigger(this.Sublayers, WmsSublayerCollection.PropertyNames.Items),
                    Trigger.CreatePropertyTrigger(chart, MapChart.PropertyNames.Projection));
        }

        /// <summary>
        /// Walks the root layer and all its descendants and keeps only layers with a name,
        /// returning (name, title) pairs; an empty list means capabilities could not be obtained.
        /// </summary>
        internal IList<Tuple<string, string>> AvailableLayers()
        {
            var availableLayers = new List<Tuple<string, string>>();
            if (this.Capabilities == null)
            {
                return availableLayers;
            }

            availableLayers.AddRange(this.EnumerateAvailableSublayers(this.Capabilities.Capability.Layer).Where(layer => !string.IsNullOrEmpty(layer.Name)).Select(layer => new Tuple<string, string>(layer.Name, layer.Title)));
            return availableLayers;
        }

        /// <summary>
        /// Same result as AvailableLayers, but reads only what is already cached and never triggers
        /// a fetch; returns an empty list when nothing is cached.
        /// </summary>
        internal IList<Tuple<string, string>> AvailableCachedLayers()
        {
            var availableLayers = new List<Tuple<string, string>>();
            WmsCapabilities cachedCapabilities;
            if (!this.TryGetCachedCapabilities(out cachedCapabilities))
            {
                return availableLayers;
            }

            availableLayers.AddRange(this.EnumerateAvailableSublayers(cachedCapabilities.Capability.Layer).Where(layer => !string.IsNullOrEmpty(layer.Name)).Select(layer => new Tuple<string, string>(layer.Name, layer.Title)));
            return availableLayers;
        }

        /// <summary>
        /// Only the root and its direct children are searched; a matching layer deeper in the tree
        /// adds no styles.
        /// </summary>
        internal IList<Tuple<string, string>> GetAvailableStyles(string layerName)
        {
            var availableStyles = new List<Tuple<string, string>>();
            
            WmsCapabilities capabilities = this.GetWmsCapabilities(new VisualizationIssueCollection());
            if (capabilities == null)
            {
                return availableStyles;
            }

            // Some servers return the root layer styles, outside of any sublayer.
            // If we find root layer styles just add them to the available styles.
            if (capabilities.Capability.Layer.Style != null)
            {
                // Root styles are added for any requested layer name; a style with no title uses
                // its name as the display text.
                availableStyles.AddRange(capabilities.Capability.Layer.Style.Select(s =>
                        new Tuple<string, string>(s.Name, string.IsNullOrEmpty(s.Title) ? s.Name : s.Title)));
            }

            // Several direct children with the same name all add their styles, so the result can
            // contain repeats.
            foreach (WebMapServiceLayerDescription layer in capabilities.Capability.Layer.Sublayers)
            {
                if (layerName.EqualsOrdinal(layer.Name))
                {
                    // no style for layer - nothing to do here.
                    if (layer.Style == null)
                    {
                        continue;
                    }

                    availableStyles.AddRange(layer.Style.Select(s => 
                        new Tuple<string, string>(s.Name, string.IsNullOrEmpty(s.Title) ? s.Name : s.Title)));
                }
            }

            return availableStyles;
        }
        
        /// <summary>
        /// Gathers CRS codes from the root and its direct children, but only reports Web Mercator
        /// and WGS 84, in that order, when their identifiers appear (compared ignoring case).
        /// </summary>
        internal Projection[] GetAvailableCrs()
        {
            WmsCapabilities capabilities = this.GetWmsCapabilities(new VisualizationIssueCollection());
            if (capabilities == null)
            {
                return Array.Empty<Projection>();
            }

            // The set itself compares case-sensitively; the case-insensitive check happens in the
            // Contains calls below.
            var list = new HashSet<string>(capabilities.Capability.Layer.SupportedCrsCodes);
            foreach (var layer in capabilities.Capability.Layer.Sublayers)
            {
                foreach (var crs in layer.SupportedCrsCodes)
                {
                    list.Add(crs);
                }
            }

            var crss = new List<Projection>();

            if (list.Contains(Projection.WebMercator.Identifier, StringComparer.OrdinalIgnoreCase))
            {
                crss.Add(Projection.WebMercator);
            }

            if (list.Contains(Projection.Wgs84.Identifier, StringComparer.OrdinalIgnoreCase))
            {
                crss.Add(Projection.Wgs84);
            }

            return crss.ToArray();
        }

        /// <summary>
        /// Hands the cache service this layer, GetRawServiceData as the loader, and the collection
        /// to report problems into; returns null whenever the cache service reports failure.
        /// </summary>
        internal WmsCapabilities GetWmsCapabilities(VisualizationIssueCollection issues)
        {
            var cacheService = this.Context.GetService<MapLayerDescriptionCacheService>();
            WmsCapabilities serviceData;
            if (cacheService.TryGetMapWmsDescriptionForLayer(this, GetRawServiceData, issues, out serviceData))
            {
                return serviceData;
            }

            return null;
        }

        /// <summary>
        /// Loads the image from the WMS server and renders the image to the plot.
        /// </summary>
        /// <param name="viewContext">The ViewContext of the <see cref="MapChart"/>.</param>
        /// <param name="ctx">The Rendering context</param>
        /// <param name="panel">The panel.</param>
        internal override void RenderLayerPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            // Nothing is drawn without a map view context or loaded capabilities.
            if (viewContext.Items.MapChartViewContext == null || this.Capabilities == null)
            {
                return;
            }

            Uri url;
            SfImage image;
            RectangleF bounds = panel.InnerBounds;

            // The panel size is truncated to whole pixels for WIDTH and HEIGHT, and the actual
            // view extent becomes BBOX.
            url = this.GenerateUrlForImage(bounds.Size, viewContext.Items.MapChartViewContext.ActualViewExtent);

            Exception exception;
            // A failed image fetch is only logged here; user-facing reporting of GetMap failures
            // is done by ReportGetMapIssues.
            if (!this.Context.GetService<ImageFromUrlService>().TryGetImageFromUrl(url, out image, out exception))
            {
                if (Logger.IsDebugEnabled)
                {
                    // HttpRequestUrl includes scheme, host, port, path and query but not user
                    // info, so the credentials placed in the URL are left out of the log line.
                    Logger.Debug("Failed to load image from url \"" + url.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped) + "\".");
                }

                return;
            }

            try
            {
                // The image is disposed once drawing finishes or fails.
                using (image)
                {
                    // With Transparency 0.25 the image is drawn with alpha 0.75 and scaled to the
                    // rounded inner bounds; with no transparency it is drawn at its own pixel size
                    // at the bounds' origin.
                    if (this.Transparency > 0)
                    {
                        using (SfImageAttributes attributes = SfImageAttributes.CreateTransparencyAdjustment((float)(1 - this.Transparency)))
                        {
                            ctx.Graphics.DrawImage(image, Rectangle.Round(panel.InnerBounds), 0, 0, image.Width, image.Height, attributes);
                        }
                    }
                    else
                    {
                        ctx.Graphics.DrawImage(image, panel.InnerBounds.X, panel.InnerBounds.Y, image.Width, image.Height);
                    }
                }
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // Ignore the streaming error reported by seldom failing DX-software renderings to GIF images.
            }
        }

        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Granted exception.")]
        internal override JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext)
        {
            // Builds the JSON description a web client uses to request WMS images itself.
            var jsonObject = new JsonBundle();
            jsonObject["type"] = "wms".FormatInvariant();
            jsonObject["id"] = this.DocumentNodeId;
            jsonObject["tiledRendered"] = this.TiledRendering;
            // Caching is sent as on only when tiled rendering is on too.
            jsonObject["useCache"] = this.CacheImages && this.TiledRendering;

            // Layers and styles are parallel arrays in sublayer order, so the style at index i
            // belongs to the layer at index i.
            jsonObject["layers"] = this.Sublayers.Select(s => s.Name).ToArray();
            jsonObject["styles"] = this.Sublayers.Select(s => s.StyleName).ToArray();

            // The server URL comes from the supplied generator keyed by this node's id, not from
            // the stored service address.
            jsonObject["serverUrl"] = plotImageUrlGenerator(this.DocumentNodeId.ToString());
            jsonObject["useCredentials"] = this.UseCredentials;
            jsonObject["storeCredentials"] = this.StoreCredentials;
            jsonObject["authUserName"] = this.ServiceUsername;
            // Username and password are sent as stored, regardless of UseCredentials.
            jsonObject["authPassword"] = this.ServicePassword;

            // With no usable bounding boxes the extent is invalid, so the projection's world
            // extent is used as the maximum bounds.
            GeographicExtent extent = this.Extent;
            if (!extent.IsValid)
            {
                extent = this.Context.GetAncestor<MapChart>().Projection.WorldExtent;
            }

            jsonObject["maxBoundsWest"] = extent.West;
            jsonObject["maxBoundsEast"] = extent.East;
            jsonObject["maxBoundsNorth"] = extent.North;
            jsonObject["maxBoundsSouth"] = extent.South;

            // Query parameters from the service address are passed on with uppercase keys, minus
            // SERVICE, VERSION and REQUEST, which the client sets itself.
            Dictionary<string, string> serviceBaseUrlQueryParams = FilterParamsForKnownWmsParams(QueryParams(this.ServiceBaseUri));
            jsonObject["queryParams"] = serviceBaseUrlQueryParams;

            if (this.Transparency > 0)
            {
                // Opacity is sent only when there is transparency; Transparency 0.3 gives opacity
                // 0.7.
                jsonObject["opacity"] = (1D - this.Transparency);
            }

            // Without capabilities the version defaults to "1.1.1", and reversedAxisOrder is true
            // only for other versions with a reversed-axis projection, the same rule
            // GenerateUrlForImage uses for BBOX order.
            jsonObject["serverVersion"] = (this.Capabilities != null) ? this.Capabilities.Version : "1.1.1";
            jsonObject["reversedAxisOrder"] = (this.Capabilities != null && this.Capabilities.Version != "1.1.1" && this.IsAxisOrderReversed());

            return jsonObject;
        }

        private bool IsAxisOrderReversed()
        {
            // Decided by the chart projection's identifier alone; callers combine it with the WMS
            // version.
            return ProjectionService.HasReversedAxisCoordinates(this.Context.GetAncestor<MapChart>().Projection.Identifier);
        }

        /// <summary>
        /// Keys from QueryParams are already uppercase, so only uppercase names need removing; the
        /// dictionary is changed in place and returned.
        /// </summary>
        private static Dictionary<string, string> FilterParamsForKnownWmsParams(Dictionary<string, string> oldParams)
        {
            if (oldParams.ContainsKey("SERVICE"))
            {
                oldParams.Remove("SERVICE");
            }

            if (oldParams.ContainsKey("VERSION"))
            {
                oldParams.Remove("VERSION");
            }

            if (oldParams.ContainsKey("REQUEST"))
            {
                oldParams.Remove("REQUEST");
            }

            return oldParams;
        }

        /// <summary>
        /// Parses an absolute URL's query into a dictionary keyed by uppercase name; for
        /// "?a=1&amp;b=2&amp;A=3&amp;c" the result is A=1 and B=2, because the first key wins, "c"
        /// has no '=' and is dropped, and a value holding another '=' would split into three parts
        /// and also be dropped.
        /// </summary>
        private static Dictionary<string, string> QueryParams(Uri url)
        {
            var parameters = new Dictionary<string, string>();
            // Null, relative or query-less URLs, and a bare "?", give an empty dictionary.
            if (url != null && url.IsAbsoluteUri && !string.IsNullOrEmpty(url.Query) && !url.Query.EqualsOrdinal("?"))
            {
                // Values are kept in the escaped form Uri.Query returns.
                string[] paramsArray = (url.Query.StartsWith("?", StringComparison.Ordinal) ? url.Query.Substring(1) : url.Query).Split('&');
                foreach (var q in paramsArray)
                {
                    var pair = q.Split('=');
                    if (pair.Length == 2 && !parameters.ContainsKey(pair[0].ToUpper(CultureInfo.InvariantCulture)))
                    {
                        parameters.Add(pair[0].ToUpper(CultureInfo.InvariantCulture), pair[1]);
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Reads the cache only, with no loader, so it never fetches.
        /// </summary>
        internal bool TryGetCachedCapabilities(out WmsCapabilities capabilities)
        {
            var cacheService = this.Context.GetService<MapLayerDescriptionCacheService>();
            return cacheService.TryGetMapWmsDescriptionForLayer(this, out capabilities);
        }

        private static Uri AddQueryParamsToUrl(Uri url, Dictionary<string, string> queryParams)
        {
            // Get current query params from url and add them to the new query params
            var currentQueryParams = QueryParams(url);
            foreach (var query in queryParams)
            { 
                // Keys are uppercased to match QueryParams, so "request" and "REQUEST" land on the
                // same entry.
                var key = query.Key.ToUpper(CultureInfo.InvariantCulture);
                if (currentQueryParams.ContainsKey(key))
                {
                    currentQueryParams[key] = query.Value;
                }
                else
                {
                    currentQueryParams.Add(key, query.Value);
                }
            }

            // Aggregate without a seed needs at least one entry; both callers pass non-empty
            // parameter sets, so this holds.
            var queryString = currentQueryParams.Select(q => "{0}={1}".FormatInvariant(q.Key, q.Value))
                .Aggregate((q1, q2) => "{0}&{1}".FormatInvariant(q1, q2));
            // Resolving "?query" against the URL keeps its scheme, host and path and replaces only
            // the query.
            var newUrl = new Uri(url, "?{0}".FormatInvariant(queryString));
            return newUrl;
        }

        /// <summary>
        /// For each chosen sublayer picks one box through a fallback chain: the layer's box in the
        /// chart CRS, else its lat/lon box projected, else the root's box in the chart CRS, else
        /// the root's lat/lon box projected; sublayers missing from the capabilities add nothing.
        /// </summary>
        private HashSet<WebMapServiceBoundingBox> BoundingBoxes()
        {
            if (this.Capabilities == null)
            {
                return new HashSet<WebMapServiceBoundingBox>();
            }

            var mapChart = this.Context.GetAncestor<MapChart>();
            var boxes = new HashSet<WebMapServiceBoundingBox>();

            foreach (var subLayer in this.Sublayers)
            {
                // Looks the sublayer up anywhere in the tree by exact, case-sensitive name,
                // skipping unnamed layers.
                WebMapServiceLayerDescription layerDescription = this.EnumerateAvailableSublayers(this.Capabilities.Capability.Layer).Where(l => !string.IsNullOrEmpty(l.Name)).FirstOrDefault(l => l.Name.EqualsOrdinal(subLayer.Name));
                if (layerDescription != null)
                {
                    // The CRS string must equal the projection identifier exactly, including case.
                    if (layerDescription.BoundingBox != null && layerDescription.BoundingBox.Any(b => b.Crs == mapChart.Projection.Identifier))
                    {
                        WebMapServiceBoundingBox box = layerDescription.BoundingBox.First(b => b.Crs == mapChart.Projection.Identifier);
                        boxes.Add(box);
                    }
                    else if (layerDescription.LatLonBoundingBox != null 
                        && mapChart.Projection.CanProjectTo(Projection.Wgs84))
                    {
                        // The minimum and maximum corners are projected separately from WGS 84
                        // into the chart projection.
                        var lowPoint = Projection.Wgs84.ProjectTo(mapChart.Projection, new PointD(layerDescription.LatLonBoundingBox.MinX, layerDescription.LatLonBoundingBox.MinY), true);
                        var highPoint = Projection.Wgs84.ProjectTo(mapChart.Projection, new PointD(layerDescription.LatLonBoundingBox.MaxX, layerDescription.LatLonBoundingBox.MaxY), true);

                        var box = new WebMapServiceBoundingBox
                            {
                                Crs = mapChart.Projection.Identifier,
                                MinX = lowPoint.X,
                                MinY = lowPoint.Y,
                                MaxX = highPoint.X,
                                MaxY = highPoint.Y
                            };

                        boxes.Add(box);
                    }
                    else
                    {
                        // Reached when the sublayer itself gives no usable box; the root layer's
                        // bounds stand in for it.
                        if (this.Capabilities.Capability.Layer.BoundingBox != null && this.Capabilities.Capability.Layer.BoundingBox.Any(b => b.Crs == mapChart.Projection.Identifier))
                        {
                                WebMapServiceBoundingBox box = this.Capabilities.Capability.Layer.BoundingBox.First(b => b.Crs == mapChart.Projection.Identifier);
                                boxes.Add(box);
                        }
                        else
                        {
                            if (this.Capabilities.Capability.Layer.LatLonBoundingBox != null
                                && mapChart.Projection.CanProjectTo(Projection.Wgs84))
                            {
                                var lowPoint = Projection.Wgs84.ProjectTo(mapChart.Projection, new PointD(this.Capabilities.Capability.Layer.LatLonBoundingBox.MinX, this.Capabilities.Capability.Layer.LatLonBoundingBox.MinY), true);
                                var highPoint = Projection.Wgs84.ProjectTo(mapChart.Projection, new PointD(this.Capabilities.Capability.Layer.LatLonBoundingBox.MaxX, this.Capabilities.Capability.Layer.LatLonBoundingBox.MaxY), true);

                                var box = new WebMapServiceBoundingBox
                                    {
                                        Crs = mapChart.Projection.Identifier,
                                        MinX = lowPoint.X,
                                        MinY = lowPoint.Y,
                                        MaxX = highPoint.X,
                                        MaxY = highPoint.Y
                                    };

                                boxes.Add(box);
                            }
                        }
                    }
                }
            }

            return boxes;
        }

        /// <summary>
        /// Clears any cached capabilities.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Use the standard.")]
        internal void ClearCapabilitiesCache()
        {
            // Drops this layer's cached description from the cache service.
            var cacheService = this.Context.GetService<MapLayerDescriptionCacheService>();
            cacheService.RemoveMapWmsDescriptionForLayer(this);
        }

        /// <summary>
        /// Enumerates the root layer of the service and all its sublayers.
        /// </summary>
        /// <returns>The available layers.</returns>
        [DoNotUseOutsideAssembly]
        internal IEnumerable<WebMapServiceLayerDescription> EnumerateAvailableSublayers()
        {
            // Requires loaded capabilities: when Capabilities is null, reading Capability throws.
            return this.EnumerateAvailableSublayers(this.Capabilities.Capability.Layer);
        }

        /// <summary>
        /// Gets whether capabilities for this layer are cached.
        /// </summary>
        /// <returns>true if cached capabilities exist.</returns>
        [DoNotUseOutsideAssembly]
        internal bool HasCachedCapabilities()
        {
            // Checks the cache only, without fetching; the out value is discarded.
            var cacheService = this.Context.GetService<MapLayerDescriptionCacheService>();
            WmsCapabilities capabilities;
            return cacheService.TryGetMapWmsDescriptionForLayer(this, out capabilities);
        }

        /// <summary>
        /// Evaluates if the GetMap request for the layer returned an image or not.
        /// If no images returned publishes a consistency error.         
        /// </summary>
        /// <param name="viewContext">The view context.</param>
        /// <param name="temporaryWmsErrors">Collection of consistency errors.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Use the standard.")]
        internal void ReportGetMapIssues(Plot2dViewContext viewContext, VisualizationIssueCollection temporaryWmsErrors)
        {
            // Returns quietly unless there is a map view context, loaded capabilities, at least
            // one panel and at least one sublayer; the sublayer check also meets
            // GenerateUrlForImage's need for a non-empty list.
            if (viewContext.Items.MapChartViewContext == null || this.Capabilities == null || !viewContext.PlotLayout.Panels.Any() || this.Sublayers.Count <= 0)
            {
                return;
            }

            // Only the first panel's size is used to rebuild the request URL.
            var panel = viewContext.PlotLayout.Panels.First();

            Uri url = this.GenerateUrlForImage(panel.InnerBounds.Size, viewContext.Items.MapChartViewContext.ActualViewExtent);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Failed to load image on GetMap request from url \"" + url.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped) + "\".");
            } 
            
            // In tiled mode the problem is a warning shown only when ShowWarnings is on; in
            // single-image mode it is always reported as an error.
            if (this.TiledRendering)
            {
                if (this.ShowWarnings)
                {
                    temporaryWmsErrors.Report(this.Title, Resources.WmsLayerReportGetMapIssues_TilesCouldNotBeLoaded, SeverityRank.Warning);
                }
            }
            else
            {                
                temporaryWmsErrors.Report(this.Title, Resources.MapChartWebMapServiceGetMapIssue, SeverityRank.Error);
            }
        }

        /// <summary>
        /// Methods that generates the urls that is used when rendering and generating images.
        /// </summary>
        /// <param name="size">The size that the url should use.</param>
        /// <param name="extent">The extent that the url should use.</param>
        /// <returns>The url to get the image.</returns>
        private Uri GenerateUrlForImage(SizeF size, GeographicExtent extent)
        {
            // Requires loaded capabilities and at least one sublayer, since Aggregate without a
            // seed throws on an empty sequence.
            var mapChart = this.Context.GetAncestor<MapChart>();

            // Sublayers "a" with style "s1" and "b" with an empty style give LAYERS "a,b" and
            // STYLES "s1,", so the empty style keeps its position.
            var layers = this.Sublayers.Select(s => s.Name).Aggregate((x0, x1) => string.Format(CultureInfo.InvariantCulture, "{0},{1}", x0, x1));
            var styles = this.Sublayers.Select(s => s.StyleName).Aggregate((x0, x1) => string.Format(CultureInfo.InvariantCulture, "{0},{1}", x0, x1));
            var crs = mapChart.Projection.Identifier;
            // Casting truncates, so a width of 300.7 becomes 300.
            var width = (int)size.Width;
            var height = (int)size.Height;

            // For west -10, south 40, east 5, north 50, version 1.1.1 gives "-10,40,5,50", while a
            // later version with a reversed-axis projection gives "40,-10,50,5".
            var extentArray = (this.Capabilities.Version != "1.1.1" && this.IsAxisOrderReversed()) ?
                new[] { extent.South, extent.West, extent.North, extent.East } :
                new[] { extent.West, extent.South, extent.East, extent.North };

            // F10 with the invariant culture writes ten decimals and a dot separator, so -10
            // becomes "-10.0000000000".
            var bbox = "{0},{1},{2},{3}".FormatInvariant(
                                            extentArray[0].ToString("F10", Localization.InvariantCulture),
                                            extentArray[1].ToString("F10", Localization.InvariantCulture),
                                            extentArray[2].ToString("F10", Localization.InvariantCulture),
                                            extentArray[3].ToString("F10", Localization.InvariantCulture));

            // WMS 1.1.1 names the reference system parameter SRS; later versions name it CRS.
            var epsg = (this.Capabilities.Version == "1.1.1") ? "SRS" : "CRS";

            var reqParams = new Dictionary<string, string>();
            reqParams.Add("SERVICE", "WMS");
            reqParams.Add("VERSION", this.Capabilities.Version);
            reqParams.Add("REQUEST", "GetMap");
            reqParams.Add("LAYERS", layers);
            reqParams.Add("STYLES", styles);
            reqParams.Add("BBOX", bbox);
            reqParams.Add("FORMAT", "image/png");
            reqParams.Add(epsg, crs);
            reqParams.Add("WIDTH", width.ToString(CultureInfo.InvariantCulture));
            reqParams.Add("HEIGHT", height.ToString(CultureInfo.InvariantCulture));
            reqParams.Add("TRANSPARENT", "true");

            // These parameters replace any same-named ones already in the service address.
            var url = AddQueryParamsToUrl(this.ServiceBaseUri, reqParams);

            // we should always pass credentials to the image source - the server may be configured to not 
            // request it if a user has access to it
            var builder = new UriBuilder(url);
            builder.Password = this.ServicePassword;
            builder.UserName = this.ServiceUsername;

            return builder.Uri;
        }

        /// <summary>
        /// Keeps only the known GetMap parameter names, in the list's order and lowercase, so
        /// "LAYERS=a&amp;foo=1&amp;BBOX=b" in the collection yields "layers=a&amp;bbox=b"; values
        /// are copied without escaping.
        /// </summary>
        internal static string BuildGetMapRequestQueryString(NameValueCollection query)
        {
            var queryString = string.Empty;
            foreach (var v in GetMapRequestParameters.Where(p => query[p] != null))
            {
                queryString += "&{0}={1}".FormatInvariant(v, query[v]);
            }

            // Removes the leading '&'; at least one known parameter must be present, since
            // Substring(1) throws on an empty string.
            return queryString.Substring(1);
        }

        /// <summary>
        /// Recursively collects named layers below rootLayer that advertise the chart CRS; the
        /// rootLayer itself is never added, only its descendants.
        /// </summary>
        private IList<string> SupportedLayers(WmsCapabilities serviceData, WebMapServiceLayerDescription rootLayer)
        {
            if (serviceData == null)
            {
                return new List<string>();
            }

            var supportedLayers = new List<string>();
            MapChart mapChart = this.Context.GetAncestor<MapChart>();

            // If the WMS server says every sublayer supports the default crs 
            // no need to check each individual layer
            var allLayersSupportDefaultCrs = serviceData.Capability.Layer.SupportedCrsCodes.Contains(mapChart.Projection.Identifier, StringComparer.OrdinalIgnoreCase);

            foreach (WebMapServiceLayerDescription layer in rootLayer.Sublayers)
            {
                if (allLayersSupportDefaultCrs || layer.SupportedCrsCodes.Contains(mapChart.Projection.Identifier, StringComparer.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(layer.Name))
                    {
                        supportedLayers.Add(layer.Name);
                    }
                }

                // Recurses into every child whether or not it matched, so deeper named layers are
                // checked too.
                supportedLayers.AddRange(this.SupportedLayers(serviceData, layer));
            }

            return supportedLayers;
        }

        /// <summary>
        /// Gathers CRS codes for a sublayer name: the root's own codes at the top level, plus the
        /// codes of every sublayer with that exact name anywhere in the tree; codes of intermediate
        /// parent layers are not added.
        /// </summary>
        private HashSet<string> CrsCodes(WebMapServiceLayerDescription layer, string layerName, bool isRootLevel)
        {
            if (this.Capabilities == null)
            {
                return new HashSet<string>();
            }

            var layers = new HashSet<string>();

            if (isRootLevel)
            {
                layers.AddRange(layer.SupportedCrsCodes);
            }

            foreach (var subLayer in layer.Sublayers)
            {
                if (subLayer.Name == layerName)
                {
                    foreach (var crc in subLayer.SupportedCrsCodes)
                    {
                        // Codes from a matching layer are skipped when already present in any
                        // letter case.
                        if (!layers.Contains(crc, StringComparer.OrdinalIgnoreCase))
                        {
                            layers.Add(crc);
                        }
                    }
                }

                layers.AddRange(this.CrsCodes(subLayer, layerName, false));
            }

            return layers;
        }

        /// <summary>
        /// Lazily yields the root, then every descendant depth-first in document order; unnamed
        /// grouping layers are included and filtered by callers.
        /// </summary>
        private IEnumerable<WebMapServiceLayerDescription> EnumerateAvailableSublayers(WebMapServiceLayerDescription rootLayer)
        {
            yield return rootLayer;

            foreach (WebMapServiceLayerDescription child in rootLayer.Sublayers)
            {
                foreach (WebMapServiceLayerDescription availableSublayer in this.EnumerateAvailableSublayers(child))
                {
                    yield return availableSublayer;
                }
            }
        }

        /// <summary>
        /// Fetches the wms description from the service.
        /// </summary>
        /// <param name="useNewerServerVersion">When this flag is true, we will use the WMS 1.3.0 standard to fetch the GetCapabilities result</param>
        /// <returns>The wms description.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Use the standard.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Dont want NPE checked here")]
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "We need to check many things and this is OK.")]
        private WmsRawDataResult GetRawServiceData(bool useNewerServerVersion = false)
        {
            // Fetches and parses the GetCapabilities document, turning every handled failure into
            // an error result rather than an exception.
            var outerUrl = this.ServiceBaseUri;
            // Only absolute http or https addresses are fetched; anything else is reported with
            // the raw string so the user sees what was entered.
            if (outerUrl == null || string.IsNullOrEmpty(outerUrl.ToString()) || !outerUrl.IsAbsoluteUri || (outerUrl.Scheme != Uri.UriSchemeHttp && outerUrl.Scheme != Uri.UriSchemeHttps))
            {
                return new WmsRawDataResult(Resources.WebMapServiceLayerGetServiceDataUrlErrorTitle, Localization.Format(Resources.WebMapServiceLayerGetServiceDataUrlErrorDescription, this.ServiceBaseRawUri), SeverityRank.Error);
            }
            
            if (outerUrl.IsAbsoluteUri && !outerUrl.IsFile)
            {
                var oldQueryParams = new Dictionary<string, string>();
                oldQueryParams.Add("SERVICE", "WMS");
                oldQueryParams.Add("VERSION", useNewerServerVersion ? "1.3.0" : "1.1.1");
                oldQueryParams.Add("REQUEST", "GetCapabilities");
                
                outerUrl = AddQueryParamsToUrl(outerUrl, oldQueryParams);
            }

            try
            {                
                // One attempt with a 15 second timeout; the callback adds an HTTP Basic
                // Authorization header, the Base64 of the ASCII bytes of "username:password", only
                // when UseCredentials is on and both values are non-empty.
                using (System.Net.WebResponse response = EltenoRequest.ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan.FromSeconds(15), outerUrl, request =>
                {
                    if (this.UseCredentials && !string.IsNullOrEmpty(this.ServiceUsername) && !string.IsNullOrEmpty(this.ServicePassword))
                    {
                        string credentials = Convert.ToBase64String(
                               Encoding.ASCII.GetBytes(this.ServiceUsername + ":" + this.ServicePassword));
                        request.Headers.Add("Authorization", "Basic " + credentials);
                    }
                }))
                using (System.IO.Stream stream = response.GetResponseStream())
                {
                    if (stream == null)
                    {
                        // A missing response stream returns null instead of an error result.
                        return null;
                    }

                    using (System.IO.TextReader textReader = new System.IO.StreamReader(stream))
                    {
                        // DTDs are ignored and no resolver is set, so no external DTD or entity is
                        // loaded; comments are skipped.
                        var xmlSettings = new System.Xml.XmlReaderSettings
                        {
                            DtdProcessing = System.Xml.DtdProcessing.Ignore,
                            XmlResolver = null, // turns off the DTD loading
                            IgnoreComments = true
                        };
                        WmsCapabilities capabilities;
                        // The flag picks which deserialization type reads the document; the retry
                        // below switches to the newer type when the older one fails.
                        if (useNewerServerVersion)
                        {
                            capabilities = XmlHelper.DeserializeWithoutValidation<WmsCapabilitiesNewNamespace>(textReader, xmlSettings);
                        }
                        else
                        {
                            capabilities = XmlHelper.DeserializeWithoutValidation<WmsCapabilitiesOldNamespace>(textReader, xmlSettings);
                        }

                        return new WmsRawDataResult(capabilities);
                    }
                }
            }
            catch (NotSupportedException)
            {
                // Argument and format errors, including an unparsable address, become a general
                // service error naming the address.
                return new WmsRawDataResult(this.Title, Localization.Format(Resources.WebMapServiceLayerGetServiceDataError, this.ServiceBaseUri), SeverityRank.Error);
            }
            catch (ArgumentNullException)
            {
                return new WmsRawDataResult(this.Title, Localization.Format(Resources.WebMapServiceLayerGetServiceDataError, this.ServiceBaseUri), SeverityRank.Error);
            }
            catch (ArgumentException)
            {
                return new WmsRawDataResult(this.Title, Localization.Format(Resources.WebMapServiceLayerGetServiceDataError, this.ServiceBaseUri), SeverityRank.Error);
            }
            catch (SecurityException e)
            {
                if (Logger.IsDebugEnabled)
                {
                    // The logged URL is the full request URL including its query.
                    Logger.Debug("Security error when reading GetCapabilities from " + outerUrl + "\r\n" + e);
                }
                
                return new WmsRawDataResult(this.Title, Localization.Format(Resources.WebMapServiceLayerGetServiceDataSecurityError, this.ServiceBaseUri), SeverityRank.Error);
            }
            catch (WebException e)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Error when reading GetCapabilities from " + outerUrl + "\r\n" + e);
                }

                // The error text is the general service message with the exception message
                // appended, then formatted with the service address.
                string message = Localization.Format(Localization.Format("{0} {1}", Resources.WebMapServiceLayerGetServiceDataError, e.Message), this.ServiceBaseUri);
                // A client-side timeout is reported with the dedicated timeout message instead.
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    message = Localization.Format(Resources.WebMapServiceLayerTimeoutError, this.ServiceBaseUri);
                }
                else 
                {
                    var statusCode = HttpClient.GetStatusCode(e);

                    switch (statusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            // A 401 response is explained as missing credentials when credentials
                            // are off or incomplete, and as wrong credentials otherwise.
                            if (!this.UseCredentials || string.IsNullOrEmpty(this.ServiceUsername) || string.IsNullOrEmpty(this.ServicePassword))
                            {
                                message = Resources.WebMapServiceLayerGetServiceDataNoUsernameAndPassword;
                            }
                            else
                            {
                                message = Resources.WebMapServiceLayerGetServiceDataIncorrectUsernameAndPassword;
                            }

                            break;

                        // A server 408 response uses the same timeout message as a client timeout;
                        // other status codes keep the general message.
                        case HttpStatusCode.RequestTimeout:
                            message = Localization.Format(Resources.WebMapServiceLayerTimeoutError, this.ServiceBaseUri);
                            break;
                    }
                }

                return new WmsRawDataResult(this.Title, message, SeverityRank.Error);
            }
            catch (InvalidOperationException iex)
            {
                // When parsing as 1.1.1 fails with an XML document error, the fetch is repeated
                // once with version 1.3.0; the retry runs with the flag set, so it cannot recurse
                // again.
                if (!useNewerServerVersion && iex.Message.ContainsOrdinal("There is an error in XML document"))
                {
                    return this.GetRawServiceData(true);
                }

                return new WmsRawDataResult(this.Title, Localization.Format(Resources.WebMapServiceLayerGetServiceDataError, this.ServiceBaseUri), SeverityRank.Error);
            }
        }

        /// <summary>
        /// Writes the layer's state; the field set and conditions must stay in step with the
        /// deserialization constructor's version and state checks.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.serviceBaseUri);
            SerializeProperty(info, context, this.tiledRendering);
            SerializeProperty(info, context, this.showWarnings);
            SerializeProperty(info, context, this.cacheImages);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Legend, this.legend);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, this.legendItem);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendStyleImagesItem, this.legendStyleImagesItem);

            // Skipped for file saves, so reopened documents always start with UpdateIsNeeded
            // false.
            if (context.State != StreamingContextStates.Persistence)
            {
                // On save we want the layer to check if the sublayers are still ok.
                SerializeProperty(info, context, this.updateIsNeeded);
            }

            // Formats from 33.0 on get the real sublayers and the credential flags; username and
            // password are added when not saving to a file, or when the layer stores credentials
            // and the user preference allows saving WMS credentials.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
            {
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Sublayers, this.sublayers);
                SerializeProperty(info, context, this.useCredentials);
                SerializeProperty(info, context, this.storeCredentials);

                // The preference is read from the global AnalysisServices, not from this node's
                // context.
                var preferenceManager = AnalysisServices.GetService<PreferenceManager>();
                if (context.State != StreamingContextStates.Persistence ||
                    (this.StoreCredentials && preferenceManager.GetPreference<DataImportSettingsPreferences>().AllowSavingCredentialsForWmsLayers))
                {
                    SerializeProperty(info, context, this.serviceUserName);
                    SerializeProperty(info, context, this.servicePassword);
                }
            }
            else
            {
                // For older formats no credential fields are written, and a layer with full
                // credentials in use is saved with an empty sublayer list.
                if (this.UseCredentials && !string.IsNullOrEmpty(this.ServiceUsername) && !string.IsNullOrEmpty(this.ServicePassword))
                {
                    SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Sublayers, new WmsSublayerCollection());
                }
                else
                {
                    SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Sublayers, this.sublayers);
                }
            }
        }

        internal override Configuration.IconIdentifier GetIconIdentifier()
        {
            // Every WMS layer shares one icon, taken from the layer type identifier.
            return MapChartLayerTypeIdentifiers.WebMapServiceLayer.GetIconIdentifier();
        }

        /// <summary>
        /// This class contains properties that are used in relation to <see cref="WmsLayer"/>.
        /// </summary>
        [ApiVersion("6.5.0")]
        public new abstract class PropertyNames : MapChartLayer.PropertyNames
        {
            /// <summary>
            /// Protected constructor to avoid instantiation.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The base url of the service where the Capabilities can be retrieved from. A string version of a Uri.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName ServiceBaseUri = CreatePropertyName("ServiceBaseUri");

            /// <summary>
            /// Gets or sets info indicating whether to use credentials for a WMS layer.
            /// </summary>
            [ApiVersion("7.12.0")]
            public static readonly PropertyName UseCredentials = CreatePropertyName("UseCredentials");

            /// <summary>
            /// Gets or sets info indicating whether credentials for a WMS layer shoud be stored with the document.
            /// </summary>
            [ApiVersion("7.12.0")]
            public static readonly PropertyName StoreCredentials = CreatePropertyName("StoreCredentials");

            /// <summary>
            /// Value for tiledrendering.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName TiledRendering = CreatePropertyName("TiledRendering");

            /// <summary>
            /// Value for cache the images as they are loaded.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName CacheImages = CreatePropertyName("CacheImages");

            /// <summary>
            /// Flag for showing warning for messages sent by the server when trying to find GetMap image.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName ShowWarnings = CreatePropertyName("ShowWarnings");

            /// <summary>
            /// Flag for updating everything in WMS.
            /// </summary>
            internal static readonly PropertyName UpdateIsNeeded = CreatePropertyName("UpdateIsNeeded");

            /// <summary>
            /// Credential property names are internal, so they are not part of the public property
            /// name set.
            /// </summary>
            internal static readonly PropertyName ServiceUserName = CreatePropertyName("ServiceUserName");

            internal static readonly PropertyName ServicePassword = CreatePropertyName("ServicePassword");
        }

        /// <summary>
        /// This class contains property names that are used for internal renaming or movement.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Protected constructor to avoid instantiation.
            /// </summary>
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// The sublayers used from the Wms service.
            /// </summary>
            internal static readonly PropertyName Sublayers = CreatePropertyName("Sublayers");

            /// <summary>
            /// Dedicated property for storing the legend objects.
            /// </summary>
            internal static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");

            /// <summary>
            /// Dedicated property for storing the legend objects.
            /// </summary>
            internal static readonly PropertyName LegendStyleImagesItem = CreatePropertyName("LegendStyleImagesItem");

            /// <summary>
            /// The internal legend for this layer.
            /// </summary>
            internal static readonly PropertyName Legend = CreatePropertyName("Legend");
        }
    }
}
