/*
 * Shows data on a geographic map, either as an interactive feature map, as a map background with a
 * symbol (marker or pie) layer on top, or as an image background with a symbol layer. The chart
 * owns one map background, one image background and one scatter layer, and only the background
 * chosen by BackgroundType takes part in layout, zooming, picking and rendering. The public Layers
 * collection holds facade objects (feature, picture, marker, pie) that the Add methods keep in
 * step with those backgrounds inside transactions. Internal event handlers rebuild the legend and
 * reconcile the layers whenever the background type, the marker class or the layer list changes.
 * Plot data, axes, details and tooltips are each routed to the scatter layer or to the feature
 * layer depending on whether the background is InteractiveMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Drawing;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.UserPreferences;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Map charts visualize data on a geographic map, distributing the data according to geographic parameters.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(8, 0)]
	[ToolContext]
	[Serializable()]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.MapChart instead.")]
	sealed public class MapChart : TrellisVisualization, IAutoZoomService, Elteno.Dxp.Application.Visuals.ConditionalColoring.IColorRuleVisualization
	{
		/// <summary>
		/// Contains the property names available for this class.
		/// </summary>
		[ApiVersion("2.0")]
		abstract public new class PropertyNames : TrellisVisualization.PropertyNames
		{
			/// <summary>
			/// Property name for setting automatic zooming of the map based on the underlying data. Read and write.
			/// 
			/// Automatic zooming will automatically set the zoom based on the data being plotted on the map.
			/// It will attempt to show as much of the map as possible while still displaying all of the data.
			/// </summary>
			[ApiVersion("2.0")]
			new public static readonly PropertyName AutoZoom = CreatePropertyName("AutoZoom");

			internal static readonly PropertyName BackgroundType = CreatePropertyName("BackgroundType");

			/// <summary>
			/// Shows or hides the Zoom In, Zoom Out buttons used on interactive maps. Read and write.  default true.
			/// </summary>
			[ApiVersion("3.0.0")]
			new public static readonly PropertyName ShowNavigationControls = CreatePropertyName("ShowNavigationControls");

			/// <summary>
			/// The <see cref="Details"/> property under this <see cref="DocumentNode"/>.
			/// </summary>
			internal static readonly PropertyName ActiveDetails = CreatePropertyName("ActiveDetails");
		}
		/// <summary>
		/// Contains private property names available for this class.
		/// </summary>
		abstract new private class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ImageBackground = CreatePropertyName("ImageBackground");
			public static readonly PropertyName MapBackground = CreatePropertyName("MapBackground");
			public static readonly PropertyName ScatterLayer = CreatePropertyName("ScatterLayer");

			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName Layers = CreatePropertyName("Layers");

			public static readonly PropertyName EditLabelPositionsMode = CreatePropertyName("EditLabelPositionsMode");
		}


		/// <summary>
		/// Matched against the upper-cased file extension as a suffix, so ".PNG" and ".png" both
		/// match "PNG".
		/// </summary>
		private static readonly string[] imageExtensions = new string[] { "WMF", "EMF", "BMP", "GIF", "JPG", "JPEG", "PNG", "TIFF" };
		private static readonly string[] featureExtensions = new string[] { "SHP" };

		/// <summary>
		/// The three background/layer parts below are created once as read-only child properties
		/// and never replaced; only their contents change.
		/// </summary>
		private readonly ImageBackground imageBackground;
		private readonly MapBackground mapBackground;
		private readonly ScatterLayer scatterLayer;

		/// <summary>
		/// Marker details used as the active details whenever the background is not InteractiveMap.
		/// </summary>
		private MarkerLayerDetails details;

		private readonly UndoableProperty<BackgroundType> backgroundType;
		private readonly UndoableProperty<bool> autoZoom;
		private readonly UndoableProperty<bool> showNavigationControls;

		/// <summary>
		/// Facade layers exposed through Layers; the Add methods allow at most one symbol layer and
		/// reject a new picture or feature layer when one of either kind is already present.
		/// </summary>
		private MapChartLayerCollection layers;


		/// <summary>
		/// Edit mode for label positions; it is reset to false on every background type change and
		/// is not read back from persisted documents.
		/// </summary>
		private readonly UndoableProperty<bool> editLabelPositionsMode;

		private MapChart()
		{
			// Child parts are created before Init runs, because Init and the detail items below
			// read the scatter layer and the layer collection.
			CreateReadOnlyProperty(PrivatePropertyNames.MapBackground, new MapBackground(), out this.mapBackground);
			CreateReadOnlyProperty(PrivatePropertyNames.ImageBackground, new ImageBackground(), out this.imageBackground);
			CreateReadOnlyProperty(PrivatePropertyNames.ScatterLayer, new ScatterLayer(), out this.scatterLayer);

			// A new chart starts on the interactive map background with auto zoom off and
			// navigation controls shown.
			CreateProperty(PropertyNames.BackgroundType, out this.backgroundType, BackgroundType.InteractiveMap);
			CreateProperty(PropertyNames.AutoZoom, out this.autoZoom, false);
			CreateReadOnlyProperty(PrivatePropertyNames.Layers, new MapChartLayerCollection(), out this.layers);

			CreateReadOnlyProperty(PrivatePropertyNames.Details, new MarkerLayerDetails(), out this.details);

			CreateProperty(PropertyNames.ShowNavigationControls, out this.showNavigationControls, true);

			CreateProperty(PrivatePropertyNames.EditLabelPositionsMode, out this.editLabelPositionsMode, false);

			// Initialize the scatter layer
			ScatterLayer.XAxis.ShowAxisSelector = false;
			ScatterLayer.YAxis.ShowAxisSelector = false;
			ScatterLayer.XAxis.Scale.Visible = false;
			ScatterLayer.YAxis.Scale.Visible = false;
			ScatterLayer.XAxis.Scale.ShowGridlines = false;
			ScatterLayer.YAxis.Scale.ShowGridlines = false;

			// Map coordinates come straight from the data, so the X and Y axes must not aggregate
			// and Y takes a single expression.
			ScatterLayer.XAxis.Configuration.SupportsAggregation = false;
			ScatterLayer.YAxis.Configuration.SupportsAggregation = false;
			ScatterLayer.YAxis.Configuration.SupportsMultipleExpressions = false;
			// Init comes before the detail items are added because it initializes the scatter
			// layer whose axes those items wrap.
			Init();

			// Each of the four scatter axes is registered as a detail item, so marker-by, shape,
			// color and size show up among the marker details.
			details.Items.AddNamedItem(new AxisDetailItem(this.MarkerByAxis));
			details.Items.AddNamedItem(new AxisDetailItem(this.ShapeAxis));
			details.Items.AddNamedItem(new AxisDetailItem(this.ColorAxis));
			details.Items.AddNamedItem(new AxisDetailItem(this.SizeAxis));

			this.InitLegendItems();
		}

		/// <summary>
		/// Shared by both constructors; it sets up state that is not serialized and therefore has
		/// to be rebuilt after deserialization.
		/// </summary>
		private void Init()
		{
			ScatterLayer.Init();

			// ActiveDetails is computed from the layer list and the background type, so this relay
			// raises a change on it whenever either of those two changes.
			CreateEventRelay(PropertyNames.ActiveDetails, a => Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(layers, DocumentNodeListBase<MapChartLayer>.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(this, PropertyNames.BackgroundType)));
		}

		internal override void GeneratePlotIssues(VisualizationIssueCollection issues)
		{
			base.GeneratePlotIssues(issues);
			// Every plot reports the obsolete-chart warning, in addition to whatever issues the
			// base class found.
			issues.Report(Resources.MapChartObsoleteWarningTitle, Resources.MapChartObsoleteWarningMessage, SeverityRank.Warning);
		}

		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			FeatureLayer fl = this.FindFeatureLayer();
			// The feature layer's own triggers, and the trigger on expression column
			// configuration, are needed only when such a layer exists.
			if (fl != null)
			{
				fl.ConfigurePlotDataTriggers(triggers);
				triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ExpressionColumn), ExpressionColumn.PropertyNames.DataConfiguration));
			}
			this.MarkerLayerDetails.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreatePropertyTrigger(this.MapBackground, MapBackground.PropertyNames.PositioningMethod));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			// BackgroundType and ActiveDetails decide which axes and details feed the plot data,
			// so a change to either must rebuild it.
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.BackgroundType, PropertyNames.ActiveDetails));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Details), Details.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ConditionalColoring.Coloring), ConditionalColoring.Coloring.PropertyNames.IncludeColorColumnInPlotView));

			scatterLayer.ConfigurePlotDataTriggers(triggers);
		}

		/// <summary>
		/// Returns false only for a map background whose feature layer reads the same table as the
		/// visualization; object.Equals also handles a null reference on either side.
		/// </summary>
		internal bool SupportsSubsetsWithCurrentConfiguration()
		{
			if (BackgroundType == BackgroundType.Map || BackgroundType == BackgroundType.InteractiveMap)
			{
				FeatureLayer fl = FindFeatureLayer();
				if (fl != null && object.Equals(Data.DataTableReference, fl.FeatureTableReference))
				{
					return false;
				}
			}
			return true;
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			// A fresh Guid makes every configured view name unique, even across calls for the same
			// chart.
			conf.ViewName = "MapChart" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Resources.MapChartConfigurationError_ColumnNamesNotUsed;

			// Subsets are rejected only if the user has changed them from the default, so an
			// unchanged configuration on a feature-table map still passes.
			if (!SupportsSubsetsWithCurrentConfiguration() && !Data.Subsets.IsDefaultConfiguration)
			{
				conf.Error = Resources.MapChartConfigurationError_SubsetsCannotBeUsed;
				return;
			}

			// A row id column is generated when there is no table or the table is not external.
			conf.GenerateRowIdColumn = conf.DataTable == null || !conf.DataTable.IsExternal;

			// The interactive map plots feature data on its own, so the scatter layer
			// configuration and map relation are set only for Map and Image backgrounds.
			if (BackgroundType != BackgroundType.InteractiveMap)
			{
				bool usingCoordinates = this.MapBackground.PositioningMethod == PositioningMethod.LongitudeLatitude;

				ScatterLayer.ConfigurePlotData(this, conf, usingCoordinates);

				FeatureLayer fl = FindFeatureLayer();

				// With identifier positioning on a map, rows are joined to map shapes through the
				// feature layer's data relation; longitude/latitude positioning needs no relation.
				if (!usingCoordinates && fl != null)
				{
					conf.MapRelation = fl.MapLayer.DataRelation;
				}
			}
		}

		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			// Builds on the base list in place: non-interactive backgrounds add the scatter layer
			// columns, interactive maps add only the feature label column, and the active details
			// are appended in both cases.
			var expressionColumns = base.GetExpressionColumns();

			if (BackgroundType != BackgroundType.InteractiveMap)
			{
				ScatterLayer.AddExpressionColumns(expressionColumns);
			}
			else
			{
				FeatureLayer featureLayer = this.FindFeatureLayer();
				if (featureLayer != null)
				{
					expressionColumns.Add(featureLayer.LabelColumn.DataConfiguration);
				}
			}

			var details = this.ActiveDetails;
			if (details != null)
			{
				details.AddExpressionColumns(expressionColumns);
			}

			return expressionColumns;
		}

		internal override IList<IDataAxis> GetAxes()
		{
			var axes = base.GetAxes();

			// Example: a Map background with identifier positioning adds the identifier axis plus
			// the scatter axes, while longitude/latitude positioning adds only the scatter axes.
			bool usingCoordinates = MapBackground.PositioningMethod == PositioningMethod.LongitudeLatitude;

			if (BackgroundType != BackgroundType.InteractiveMap)
			{
				if (!usingCoordinates)
				{
					axes.Add(MapBackground.IdentifierAxis.DataConfiguration);
				}
				ScatterLayer.AddAxes(axes, usingCoordinates);
			}
			else
			{
				// An interactive map always joins on the identifier axis, whatever the positioning
				// method, and colors by the feature layer's color axis.
				axes.Add(MapBackground.IdentifierAxis.DataConfiguration);

				FeatureLayer featureLayer = this.FindFeatureLayer();
				if (featureLayer != null)
				{
					axes.Add(featureLayer.ColorAxis.DataConfiguration);
				}
			}
			return axes;
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveDetails));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(ColorAxis), ColorAxis.PropertyNames.RuleDefinition));
			// The scatter layer adds its derived plot data triggers here so that rule definitions
			// are recomputed when its derived data changes.
			scatterLayer.ConfigureDerivedPlotDataTriggers(triggers);
		}


		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);
			// BackgroundColorAxis is null on an interactive map with no feature layer, and in that
			// case no rule definitions are added.
			if (BackgroundColorAxis != null)
				BackgroundColorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			// Pie markers on a non-interactive background get the pie color and sector size
			// legends in place of the plain color and shape legends. Example: Chart markers on Map
			// add five items and return.
			if (scatterLayer.MarkerClass == MarkerClass.Chart && this.BackgroundType != BackgroundType.InteractiveMap)
			{
				items.Add(scatterLayer.MarkerByAxis.LegendItem);
				items.Add(scatterLayer.PieMarker.ColorAxis.LegendItem);
				items.Add(scatterLayer.SizeAxis.LegendItem);
				items.Add(scatterLayer.PieMarker.SectorSizeAxis.LegendItem);
				items.Add(scatterLayer.LineConnection.LegendItem);
				return;
			}
			// An interactive map without a feature layer adds no legend item beyond those of the
			// base class.
			if (BackgroundType == BackgroundType.InteractiveMap)
			{
				FeatureLayer featureLayer = this.FindFeatureLayer();
				if (featureLayer != null)
				{
					items.Add(featureLayer.ColorAxis.LegendItem);
					return;
				}
			}
			else
			{
				items.Add(scatterLayer.MarkerByAxis.LegendItem);
				items.Add(scatterLayer.ColorAxis.LegendItem);
				// Tiled markers have no shape or size legend, so those two items are added only
				// for other marker classes.
				if (!scatterLayer.IsTiledMarkersOn)
				{
				items.Add(scatterLayer.ShapeAxis.LegendItem);
				items.Add(scatterLayer.SizeAxis.LegendItem);
				}
				items.Add(scatterLayer.LineConnection.LegendItem);
			}
		}

		internal ScatterLayer ScatterLayer
		{
			get { return this.scatterLayer; }
		}

		[DoNotUseOutsideAssembly]
		internal ColorAxis ColorAxis
		{
			get
			{
				return this.ScatterLayer.ColorAxis;
			}
		}

		/// <summary>
		/// Axis that conditional coloring works on: the feature layer color axis on an interactive
		/// map (null if there is no feature layer), otherwise the scatter layer color axis.
		/// </summary>
		internal ColorAxis BackgroundColorAxis
		{
			get
			{
				if (this.BackgroundType == BackgroundType.InteractiveMap)
				{
					FeatureLayer featureLayer = FindFeatureLayer();
					if (featureLayer == null)
						return null;

					return featureLayer.ColorAxis;
				}
				return ScatterLayer.ColorAxis;
			}
		}

		private SizeAxis SizeAxis
		{
			get
			{
				return this.ScatterLayer.SizeAxis;
			}
		}

		internal GroupByAxis MarkerByAxis
		{
			get
			{
				return this.ScatterLayer.MarkerByAxis;
			}
		}

		private ShapeAxis ShapeAxis
		{
			get
			{
				return this.ScatterLayer.ShapeAxis;
			}
		}

		internal MapBackground MapBackground
		{
			get
			{
				return this.mapBackground;
			}
		}

		internal ImageBackground ImageBackground
		{
			get
			{
				return this.imageBackground;
			}
		}

		internal BackgroundType BackgroundType
		{
			get
			{
				return this.backgroundType.Value;
			}
			set
			{
				this.backgroundType.Value = value;
			}
		}

		/// <inheritdoc />
		internal override Details GetDetails()
		{
			// When the chart is not active, it reports no details at all. Pie markers off the
			// interactive map report the pie's own details, not the shared marker details.
			if (MapChartIsActive)
			{
				if (this.BackgroundType != BackgroundType.InteractiveMap && this.ScatterLayer.MarkerClass == MarkerClass.Chart)
					return this.ScatterLayer.PieMarker.Details;
				else
					return this.ActiveDetails;
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal MarkerLayerDetails MarkerLayerDetails
		{
			get { return this.details; }
		}

		#region Methods

		/// <summary>
		/// Gets or sets the setting for automatic zooming. Read and write.
		/// 
		/// Automatic zooming will automatically set the zoom based on the data being plotted on the map.
		/// It will attempt to show as much of the map as possible while still displaying all of the data.
		/// </summary>
		[ApiVersion("2.0")]
		public bool AutoZoom
		{
			[ApiVersion("2.0")]
			get { return this.autoZoom.Value; }
			[ApiVersion("2.0")]
			set { this.autoZoom.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether the plot should display navigation controls for zooming. Read and write.
		/// 
		/// When <c>true</c> the plot will display the navigation controls. When false the navigation
		/// controls are hidden. This setting applies only if the background type is
		/// <see cref="BackgroundType.InteractiveMap"/>. This
		/// setting does not affect the unzoom buttons, which remain active even if the controls are hidden.
		/// </summary>
		public bool ShowNavigationControls
		{
			[ApiVersion("3.0.0")]
			get { return showNavigationControls.Value; }
			[ApiVersion("3.0.0")]
			set { showNavigationControls.Value = value; }
		}

		/// <summary>
		/// Gets the available range of the zoom.
		/// </summary>
		[ApiVersion("2.0")]
		public Elteno.Dxp.Data.Range XExtent { [ApiVersion("2.0")] get { return this.ZoomBackground.XRange; } }

		/// <summary>
		/// Gets the available range of the zoom.
		/// </summary>
		[ApiVersion("2.0")]
		public Elteno.Dxp.Data.Range YExtent { [ApiVersion("2.0")] get { return this.ZoomBackground.YRange; } }

		/// <summary>
		/// Gets the active zoom range.
		/// </summary>
		[ApiVersion("2.0")]
		public Elteno.Dxp.Data.Range XZoom
		{
			[ApiVersion("2.0")]
			get { return this.ZoomBackground.XZoom; }
			[ApiVersion("2.0")]
			set { this.ZoomBackground.XZoom = value; }
		}

		/// <summary>
		/// Gets the active zoom range.
		/// </summary>
		[ApiVersion("2.0")]
		public Elteno.Dxp.Data.Range YZoom
		{
			[ApiVersion("2.0")]
			get { return this.ZoomBackground.YZoom; }
			[ApiVersion("2.0")]
			set { this.ZoomBackground.YZoom = value; }
		}

		/// <summary>
		/// The collection of layers used to plot on the background.
		/// </summary>
		[ApiVersion("2.0")]
		public IEnumerable<MapChartLayer> Layers
		{
			[ApiVersion("2.0")] get { return this.layers; }
		}

		internal Details ActiveDetails
		{
			// Returns the shared marker details for Map and Image, the feature layer's details on
			// an interactive map, and null on an interactive map with no feature layer.
			get
			{
				if (this.BackgroundType != BackgroundType.InteractiveMap)
				{
					return MarkerLayerDetails;
				}
				else
				{
					FeatureLayer featureLayer = FindFeatureLayer();
					if (featureLayer != null)
					{
						return featureLayer.Details;
					}
				}
				return null;
			}
		}

		internal bool EditLabelPositionsMode
		{
			get
			{
				return this.editLabelPositionsMode.Value;
			}
			set
			{
				this.editLabelPositionsMode.Value = value;
			}
		}

		/// <summary>
		/// Removes all layers and resets to unconfigured state.
		/// </summary>
		[ApiVersion("2.0")]
		public void ClearLayers()
		{
			// All three removals run in one transaction, so the map layers, the image layer and
			// the facades are cleared together as one step.
			this.Transactions.ExecuteTransaction(delegate
			{
				this.MapBackground.Layers.Clear();
				this.ImageBackground.ImageLayer = null;
				layers.Clear();
			});
		}

		/// <summary>
		/// Adds a marker layer to the layer collection; a helper method. A marker layer is used for plotting symbols
		/// on a map.
		/// </summary>
		/// <returns>A new map chart layer for a point marker, with settings synchronized to the map chart.</returns>
		[ApiVersion("2.0")]
		public MarkerLayer AddMarkerLayer()
		{
			return this.AddMarkerLayer(MarkerClass.Simple);
		}

		/// <summary>
		/// Adds a pie indicator layer to the layer collection for plotting symbols on a map.
		/// </summary>
		/// <returns>The added layer</returns>
		[ApiVersion("2.0")]
		public PieLayer AddPieLayer()
		{
			// Only one symbol layer is allowed. The check runs before the transaction, so a
			// rejected call leaves the chart untouched.
			foreach (MapChartLayer layer in layers)
			{
				if (layer is SymbolLayer)
				{
					throw new InvalidOperationException("The list of layers already contain an instance of a SymbolLayer");
				}
			}
			PieLayer pieLayer = null;
			this.Transactions.ExecuteTransaction(delegate
			{
				// The pie marker class is set first, so the scatter layer is in chart mode by the
				// time the new facade appears in the collection.
				this.ScatterLayer.MarkerClass = MarkerClass.Chart;
				pieLayer = new PieLayer();
				layers.Add(pieLayer);
				// The interactive map does not render the scatter layer, so adding symbols moves
				// it to Map. The layer is already in the list at that point, so the Map branch of
				// BackgroundTypeChanged finds a symbol layer and adds no default marker layer.
				if (this.BackgroundType == BackgroundType.InteractiveMap)
					this.BackgroundType = BackgroundType.Map;
			});
			return pieLayer;
		}

		/// <summary>
		/// Adds a tile marker layer to the layer collection; a helper method. A tile marker layer is used for plotting tiles
		/// on a map. Tile marker provides a better visuals and performance when plotting many data points. 
		/// </summary>
		/// <returns>A new map chart layer for a point marker, with settings synchronized to the map chart.</returns>
		[ApiVersion("3.3.0")]
		public MarkerLayer AddTileMarkerLayer()
		{
			return this.AddMarkerLayer(MarkerClass.Tile);
		}

		/// <summary>
		/// Shared by AddMarkerLayer and AddTileMarkerLayer, which differ only in the marker class
		/// they pass in.
		/// </summary>
		private MarkerLayer AddMarkerLayer(MarkerClass markerClass)
		{
			foreach (MapChartLayer layer in layers)
			{
				if (layer is SymbolLayer)
				{
					throw new InvalidOperationException("The list of layers already contain an instance of a SymbolLayer");
				}
			}
			MarkerLayer markerLayer = null;
			this.Transactions.ExecuteTransaction(delegate
			{
				this.ScatterLayer.MarkerClass = markerClass;
				markerLayer = new MarkerLayer();
				layers.Add(markerLayer);
				if (this.BackgroundType == BackgroundType.InteractiveMap)
					this.BackgroundType = BackgroundType.Map;
			});
			return markerLayer;
		}

		/// <summary>
		/// Adds a feature layer to the layer collection; a helper method. A feature layer is used for plotting geographic data 
		/// on the background. This resolves any compatibility issues and adds a relationship to the internal map layer that is added 
		/// based on the format of the imported table (file).
		/// </summary>
		/// <param name="featureTable">The feature data table that contains geographic information.</param>
		/// <returns>The added layer instance</returns>
		[ApiVersion("3.0.0")]
		public FeatureLayer AddFeatureLayer(DataTable featureTable)
		{
			Robustness.ValidateArgumentNotNull("featureTable", featureTable);
			// Throws if a picture or feature layer already exists; an existing symbol layer does
			// not block the call.
			ValidateLayersEmpty();

			FeatureLayer facade = null;
			MapLayer internalLayer = new MapLayer();

			this.Transactions.ExecuteTransaction(delegate
			{
				// A table that fails validation is not assigned, yet the empty internal layer is
				// still added and auto-configured.
				if (MapLayer.ValidateDataTable(featureTable))
				{
					internalLayer.AssignDataTable(featureTable);
				}

				this.MapBackground.Layers.Add(internalLayer);
				this.MapBackground.AutoConfigure();

				// The facade may be null, in which case nothing is added to Layers and the method
				// returns null.
				facade = FeatureLayer.CreateFacadeForMapLayer(internalLayer);
				if (facade != null)
				{
					layers.Add(facade);
				}
			});

			return facade;
		}

		/// <summary>
		/// Adds a layer to the background. The specified file is either a valid image file or a feature file. Automatically 
		/// changes the positioning to coordinates if necessary.
		/// 
		/// Throws an <see cref="ArgumentException"/> if the given image has zero width or height, 
		/// or if the given file extension isn't supported.
		/// </summary>
		/// <param name="fileName">The name of the file (either a valid image file or a feature file) to be added to the layers</param>
		/// <returns>The added layer</returns>
		[ApiVersion("2.0")]
		public MapChartLayer AddFromFile(string fileName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);

			// The collection is checked before the file is inspected, so an occupied chart throws
			// InvalidOperationException even for an unsupported file.
			ValidateLayersEmpty();

			// Image extensions are tested before feature extensions. Example: "world.shp" fails
			// the image check and becomes a feature layer, while "notes.txt" throws with ".txt" in
			// the message.
			if (IsValidImageFile(fileName))
			{
				return AddImageLayer(fileName);
			}
			else if (IsValidFeatureFile(fileName))
			{
				return AddFeatureLayer(fileName);
			}
			throw new ArgumentException("Unrecognized file type: " + Path.GetExtension(fileName));
		}

		private void ValidateLayersEmpty()
		{
			// Despite the name, only PictureLayer and FeatureLayer instances cause a rejection,
			// and picture layers are checked first, so a collection holding both reports the
			// picture layer.
			foreach (MapChartLayer layer in layers)
			{
				if (layer is PictureLayer)
				{
					throw new InvalidOperationException("The list of layers already contain an instance of a PictureLayer");
				}
			}
			foreach (MapChartLayer layer in layers)
			{
				if (layer is FeatureLayer)
				{
					throw new InvalidOperationException("The list of layers already contain an instance of a FeatureLayer");
				}
			}
		}

		internal override IZoomable[] GetAxesForZoom()
		{
			// Zooming on this chart goes through ZoomBackground rather than axes, so no axis is
			// offered for zoom.
			return new IZoomable[] { };
		}

		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();
			
			mapBackground.AutoConfigure();
			imageBackground.AutoConfigure();

			// The marker-by axis is reset to an empty categorical expression before columns are
			// chosen, so any earlier grouping is cleared.
			MarkerByAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
			DataTable table = Data.DataTableReference;
			HashSet<DataColumn> usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			// The numeric column colors markers only for Simple and Tile classes; pie markers keep
			// their own coloring, but the column can still color the feature layer below.
			DataColumn numericColumn = ColumnCategories.FindNumericColumn(table, usedColumns);
			if (numericColumn != null)
				if (this.ScatterLayer.MarkerClass == MarkerClass.Simple || this.ScatterLayer.MarkerClass == MarkerClass.Tile)
				{
					usedColumns.Add(numericColumn);
					this.ScatterLayer.ColorAxis.AxisMode = AxisMode.Continuous;
					AutoConfigureAggregatingAxis(ScatterLayer.ColorAxis, numericColumn, table, usedColumns);
				}

			if (BackgroundType != BackgroundType.Image)
			{
				// A feature layer is added automatically only for map backgrounds that have no
				// internal map layer yet, taking the visualization's table if valid or else the
				// first valid table in the data manager.
				DataTable ft = FindFeatureDataTable();
				if (ft != null && MapBackground.Layers.Count == 0)
				{
					FeatureLayer featureLayer = this.AddFeatureLayer(ft);
					if (numericColumn != null && featureLayer != null)
					{
						// The feature layer color axis is reset first and then colored by the same
						// aggregated numeric column used for the markers.
						featureLayer.ColorAxis.PerformReset();
						featureLayer.ColorAxis.PlotExpression = GetAutoConfigureAggregatingExpression(numericColumn, table, featureLayer.ColorAxis);
					}
				}
			}
			this.ScatterLayer.LineConnection.AutoConfigure();
			// Labels are set to show only for marked rows.
			this.ScatterLayer.LabelVisibility = LabelVisibility.Marked;
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();

			ScatterLayer.ClearDataReferences();

			this.details.ClearDataReferences();

			// Clears feature layer references too: its details, color axis and label expression,
			// so no expression in the chart still refers to the old data.
			FeatureLayer fl = FindFeatureLayer();
			if (fl != null)
			{
				fl.Details.ClearDataReferences();
				fl.ColorAxis.ClearDataReferences();
				fl.LabelColumn.Expression = string.Empty;
			}
		}

		protected override void GetActiveRanges(Elteno.Dxp.Application.Visuals.Axis target, IList<Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives)
		{
			base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);

			// Each per-feature range is widened to include the scatter layer's active range for
			// the same axis, so the range covers both contributions.
			for (int i = 0; i < rangePerFeature.Count; i++)
			{
				rangePerFeature[i] = Range.SafeUnion(rangePerFeature[i], this.ScatterLayer.GetActiveRanges(target, rangePerFeature[i], false));
			}
		}

		protected override void GetActiveRangesTrigger(DocumentNode target, IList<Trigger> triggers)
		{
			base.GetActiveRangesTrigger(target, triggers);
			this.ScatterLayer.GetActiveRangesTriggers(triggers);
		}

		internal override Trigger CreateTooltipTrigger()
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this, PropertyNames.ActiveDetails),
				Trigger.CreateSubTreeTrigger(this, typeof(ExpressionDetailItem), ExpressionDetailItem.PropertyNames.ValueRenderer),
				Trigger.CreateSubTreeTrigger(this, typeof(DetailItemCollection), DetailItemCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(this, typeof(VirtualValueRendererSettings), VirtualValueRendererSettings.PropertyNames.ValueRenderer, VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer));
		}

		internal override IEnumerable<ValueRendererSettings> GetTooltipRendererSettings()
		{
			// Yields lazily, in a fixed order: value renderers of expression detail items from the
			// symbol layer first (marker or pie), then those from the feature layer.
			var symbolLayer = FindSymbolLayer();
			if (symbolLayer is MarkerLayer)
			{
				MarkerLayer markerLayer = symbolLayer as MarkerLayer;
				if (markerLayer.Details != null)
				{
					foreach (var item in markerLayer.Details.Items)
					{
						if (item is ExpressionDetailItem)
						{
							ExpressionDetailItem eitem = (ExpressionDetailItem)item;
							yield return eitem.ValueRenderer;
						}
					}
				}
			}

			if (symbolLayer is PieLayer)
			{
				PieLayer markerLayer = symbolLayer as PieLayer;
				foreach (var item in markerLayer.Details.Items)
				{
					if (item is ExpressionDetailItem)
					{
						ExpressionDetailItem eitem = (ExpressionDetailItem)item;
						yield return eitem.ValueRenderer;
					}
				}
			}

			var featureLayer = FindFeatureLayer();
			if (featureLayer != null)
			{
				foreach (var item in featureLayer.Details.Items)
				{
					if (item is ExpressionDetailItem)
					{
						ExpressionDetailItem eitem = (ExpressionDetailItem)item;
						yield return eitem.ValueRenderer;
					}
				}
			}
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			// Binary columns default to MostCommon; every other type, including a null type, goes
			// to the base rule.
			if (dataType != null && dataType == DataType.Binary)
			{
				return "MostCommon";
			}
			return base.GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);
		}

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		internal override void HandleMultipleSelectionsCore()
		{
			// Multiple selections become trellis panels only when the chart is not already
			// trellised; an existing trellis setup is left alone.
			if (!this.Trellis.IsTrellising)
			{
				this.Trellis.TrellisMode = TrellisMode.Panels;
				ApplySelectionsOnAxis(this.Trellis.PanelAxis);
			}
		}

		internal override Plot2dViewContext CreatePlot2dViewContext(Elteno.Dxp.Application.Visuals.Styles.Box containerBox)
		{
			return new MapChartViewContext(containerBox);
		}

		internal override IDataPropertyRegistry GetDataPropertyRegistry(IDataPropertyRegistry registryInOuterScope)
		{
			// The outer scope registry is passed through unchanged, so this chart adds no data
			// properties of its own.
			return registryInOuterScope;
		}

		internal override Elteno.Dxp.Framework.Preferences.PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<MapChartPreferences>();
		}

		#endregion

		/// <summary>
		/// Whether to draw the default border around the plot area in this visualization
		/// </summary>
		internal override bool DrawPlotBorder
		{
			get { return false; }
		}

		private static bool IsValidImageFile(string fileName)
		{
			// Path.GetExtension keeps the leading dot, so ".JPEG" is tested by suffix: it matches
			// "JPEG" but not "JPG". A name with no extension yields an empty string, which matches
			// nothing.
			string ext = Path.GetExtension(fileName).ToUpperInvariant();
			foreach (string validExt in imageExtensions)
			{
				if (ext.EndsWith(validExt, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		private static bool IsValidFeatureFile(string fileName)
		{
			string ext = Path.GetExtension(fileName).ToUpperInvariant();
			foreach (string validExt in featureExtensions)
			{
				if (ext.EndsWith(validExt, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}

		/// <summary>
		/// Loads a feature file into a new data table, replacing any existing map layers, and hands
		/// the table to the public overload; that overload runs its own layer check and transaction
		/// inside this one.
		/// </summary>
		private MapChartLayer AddFeatureLayer(string fileName)
		{
			FeatureLayer facade = null;
			this.Transactions.ExecuteTransaction(delegate
			{
				this.MapBackground.Layers.Clear();

				DataTable featureTable = MapLayer.CreateMapDataTable(fileName,
					 Context.GetService<DataManager>());
				facade = this.AddFeatureLayer(featureTable);
			});

			return facade;
		}

		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			// Without an inner view the base tooltips are used; with one, the pie chart helper
			// builds per-pie tooltips.
			if (this.PlotDataModel.InnerView == null)
			{
				base.GeneratePlotDetailsCore(toolTips);
				return;
			}
			PieChart.GetToolTipsForPies(toolTips, this);
		}

		private MapChartLayer AddImageLayer(string fileName)
		{
			ImageLayer imageLayer = new ImageLayer();
			// The image is loaded before any transaction starts, so a file that fails to load
			// changes nothing.
			imageLayer.LoadPre60(fileName);
			PictureLayer facade = null;
			// An image is accepted if either dimension is positive; only an image whose width and
			// height are both zero reaches the exception.
			if ((imageLayer.Size.Width > 0) || (imageLayer.Size.Height > 0))
			{
				this.Transactions.ExecuteTransaction(delegate
				{
					// Image backgrounds place markers by longitude/latitude, so the positioning
					// method is switched together with the background type in the same
					// transaction.
					this.MapBackground.PositioningMethod = PositioningMethod.LongitudeLatitude;
					this.BackgroundType = BackgroundType.Image;

					this.ImageBackground.ImageLayer = imageLayer;
					this.ImageBackground.AutoConfigure();

					facade = new PictureLayer();
					layers.Add(facade);
				});
			}
			else
			{
				throw new ArgumentException("Cannot use an image with zero width or height as a layer.");
			}

			return facade;
		}

		[DoNotUseOutsideAssembly]
		internal IZoomBackground ZoomBackground
		{
			get
			{
				if (this.BackgroundType == BackgroundType.Map || this.BackgroundType == BackgroundType.InteractiveMap)
				{
					return this.MapBackground;
				}
				else
				{
					return this.ImageBackground;
				}
			}
		}

		/// <summary>
		/// Every handler runs in the current view and reacts to one kind of change: the map layer
		/// relation, the marker class, the background type, or the facade list.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.RelationChanged, Trigger.CreateSubTreeTrigger(MapBackground, typeof(MapLayer), MapLayer.PropertyNames.DataRelation));
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.MarkerClassChanged, Trigger.CreatePropertyTrigger(scatterLayer, ScatterLayer.PropertyNames.MarkerClass));

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.BackgroundTypeChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.BackgroundType));
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				this.LayersChanged, Trigger.CreatePropertyTrigger(this.layers, DocumentNodeListBase<MapChartLayer>.PropertyNames.Items));

		}

		/// <summary>
		/// Rebuilds the legend from scratch, so adding or removing a layer swaps the legend set
		/// immediately.
		/// </summary>
		private void LayersChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			List<LegendItem> legendItems = new List<LegendItem>();
			this.GetDefaultLegendItems(legendItems);
			this.Legend.Items.SetItems(legendItems);
		}

		private void BackgroundTypeChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			List<LegendItem> legendItems = new List<LegendItem>();
			this.GetDefaultLegendItems(legendItems);
			this.Legend.Items.SetItems(legendItems);

			// Label editing applies only to the interactive map, so any background change leaves
			// edit mode.
			EditLabelPositionsMode = false;

			switch (this.BackgroundType)
			{
				case BackgroundType.InteractiveMap:
					FeatureLayer fl = FindFeatureLayer();
					if (fl != null)
					{
						// Layers other than the feature layer are collected first and removed
						// afterwards, because removing items while enumerating Layers would change
						// the collection being enumerated.
						List<MapChartLayer> toAdd = new List<MapChartLayer>();
						foreach (MapChartLayer layer in Layers)
						{
							if (layer != fl)
							{
								toAdd.Add(layer);
							}
						}
						foreach (MapChartLayer layer in toAdd)
						{
							layers.Remove(layer);
						}
						// The feature layer goes back to its default color once it becomes the
						// only layer.
						fl.Color = fl.DefaultColor;
					}
					else
					{
						//Do a complete Layer cleaning.
						this.ClearLayers();
						// With no feature layer, the chart is emptied and a feature layer is built
						// from the first valid feature table, if there is one.
						DataTable ft = FindFeatureDataTable();
						if (ft != null)
						{
							AddFeatureLayer(ft);
						}
					}

					imageBackground.ImageLayer = null;
					break;

				case BackgroundType.Map:
					PictureLayer pl = FindPictureLayer();
					if (pl != null)
					{
						layers.Remove(pl);
						imageBackground.ImageLayer = null;
					}
					if (FindFeatureLayer() == null)
					{
						DataTable ft = FindFeatureDataTable();
						if (ft != null)
						{
							AddFeatureLayer(ft);
						}
					}
					// The Map background always ends with a symbol layer; a plain MarkerLayer is
					// added when none exists.
					if (FindSymbolLayer() == null)
					{
						MarkerLayer ml = new MarkerLayer();
						layers.Add(ml);
					}
					break;

				case BackgroundType.Image:
					FeatureLayer featureLayer = FindFeatureLayer();
					if (featureLayer != null)
					{
						// The Image background cannot use features, so the feature facade and all
						// internal map layers are removed; the image itself has to be added later
						// through AddFromFile.
						layers.Remove(featureLayer);
						MapBackground.Layers.Clear();
					}
					// There is no default image to add
					break;
			}
		}

		private void MarkerClassChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			// Legend visibility is copied from the color axis being left to the one being entered.
			// Example: a hidden color legend on simple markers stays hidden after switching to pie
			// markers.
			if (scatterLayer.MarkerClass == MarkerClass.Chart)
			{
				scatterLayer.PieMarker.ColorAxis.LegendItem.Visible = scatterLayer.RawColorAxis.LegendItem.Visible;
			}
			else
			{
				scatterLayer.RawColorAxis.LegendItem.Visible = scatterLayer.PieMarker.ColorAxis.LegendItem.Visible;
			}
			if (this.ImageBackground != null)
			{
				// The default image position ranges are recomputed for the new marker class.
				this.ImageBackground.SetDefaultPositionRanges();
			}
			List<LegendItem> legendItems = new List<LegendItem>();
			this.GetDefaultLegendItems(legendItems);
			this.Legend.Items.SetItems(legendItems);
		}


		private void RelationChanged(DocumentNode node, PropertyName changedProperty)
		{
			// The first map layer's plot column, when it has one, becomes a continuous expression
			// on the marker-by axis.
			MapLayer internalLayer = this.MapBackground.Layers[0];
			if (internalLayer != null)
			{
				DataColumn plotColumn = internalLayer.GetPlotColumn();
				if (plotColumn != null)
				{
					PlotHeuristics.ChangeAxisExpressions(MarkerByAxis, PlotExpressionParsed.ColumnContinuous(plotColumn.QualifiedName), -1, -1);
				}
			}
		}

		private DataTable FindFeatureDataTable()
		{
			// The visualization's own table is preferred; otherwise the first table in the data
			// manager that passes map validation is returned, or null when none does.
			DataTable table = this.Data.DataTableReference;
			if (table != null && MapLayer.ValidateDataTable(table))
			{
				return table;
			}
			DataManager manager = Context.GetService<DataManager>();
			if (manager != null)
			{
				foreach (DataTable t in manager.Tables)
				{
					if (MapLayer.ValidateDataTable(t))
					{
						return t;
					}
				}
			}
			return null;
		}

		internal SymbolLayer FindSymbolLayer()
		{
			foreach (MapChartLayer l in Layers)
			{
				SymbolLayer sl = l as SymbolLayer;
				if (sl != null)
				{
					return sl;
				}
			}
			return null;
		}

		internal PictureLayer FindPictureLayer()
		{
			return Layers.OfType<PictureLayer>().FirstOrDefault();
		}

		internal FeatureLayer FindFeatureLayer()
		{
			return Layers.OfType<FeatureLayer>().FirstOrDefault();
		}

		internal override bool OnConfigurePlot(PlotHeuristics heuristics)
		{
			// Renderer settings come from the heuristics only when there is a symbol layer or when
			// the column being plotted is a detail column.
			if (this.FindSymbolLayer() != null || heuristics.GetProperty("PlotColumn") is ExpressionDetailItem.DetailColumn)
			{
				ValueRendererSettingsAdapter.ConfigureRendererFromHeuristics(heuristics, this.Data, scatterLayer);
			}
			return base.OnConfigurePlot(heuristics);
		}

		protected internal override bool IsAggregationEnabled()
		{
			// The interactive map always aggregates; other backgrounds follow the scatter layer
			// setting.
			return this.BackgroundType == BackgroundType.InteractiveMap || ScatterLayer.AggregationEnabled;
		}

		// Map chart view context and renderers -------------------------------------------

		internal override void InitViewContext(Plot2dViewContext viewContext)
		{
			base.InitViewContext(viewContext);

			// The scatter layer takes part in the view only when the background is not
			// InteractiveMap.
			if (BackgroundType != BackgroundType.InteractiveMap)
				this.ScatterLayer.InitViewContext(viewContext);

			if (this.BackgroundType == BackgroundType.Map || this.BackgroundType == BackgroundType.InteractiveMap)
			{
				// The plot layout must hold exactly one background. The inactive one is removed,
				// and the active one is added only if it is missing, so repeated calls do not add
				// it twice.
				if (viewContext.PlotLayout.ContainsLayer(this.imageBackground))
				{
					viewContext.PlotLayout.RemoveLayer(this.imageBackground);
				}
				if (!viewContext.PlotLayout.ContainsLayer(this.mapBackground))
				{
					viewContext.PlotLayout.AddLayer(this.mapBackground);
				}
			}
			else
			{
				if (viewContext.PlotLayout.ContainsLayer(this.mapBackground))
				{
					viewContext.PlotLayout.RemoveLayer(this.mapBackground);
				}
				if (!viewContext.PlotLayout.ContainsLayer(this.imageBackground))
				{
					viewContext.PlotLayout.AddLayer(this.imageBackground);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal class MapChartViewContext : Plot2dViewContext
		{
			/// <summary>
			/// Labels drawn in the current pass, kept by the view context for the layers that
			/// render with it.
			/// </summary>
			private readonly List<RenderedLabel> renderedLabels;
			private readonly IList<BoundingBox> cachedBoundingBoxes;

			public MapChartViewContext(Elteno.Dxp.Application.Visuals.Styles.Box containerBox)
				: base(containerBox)
			{
				this.renderedLabels = new List<RenderedLabel>();
				// Bounding boxes are kept in a ChunkedList.
				this.cachedBoundingBoxes = new ChunkedList<BoundingBox>();
			}

			public IList<RenderedLabel> RenderedLabels
			{
				get
				{
					return this.renderedLabels;
				}
			}

			public IList<BoundingBox> CachedBoundingBoxes
			{
				get { return this.cachedBoundingBoxes; }
			}

			/// <summary>
			/// Immutable record of how a geometry was drawn: optional border and fill colors plus
			/// the marked state.
			/// </summary>
			public struct DrawnGeometry
			{
				private readonly Color? borderColor;
				private readonly Color? color;
				private readonly bool marked;

				public DrawnGeometry(Color? borderColor, Color? color, bool marked)
				{
					this.borderColor = borderColor;
					this.color = color;
					this.marked = marked;
				}

				public Color? BorderColor
				{
					get
					{
						return this.borderColor;
					}
				}

				public Color? Color
				{
					get
					{
						return this.color;
					}
				}

				public bool Marked
				{
					get { return this.marked; }
				}

				public override string ToString()
				{
					// Null colors are left out. Example: fill Red, no border, unmarked gives
					// "Color Color [Red]; Marked=False".
					StringBuilder b = new StringBuilder();
					if (this.color != null)
					{
						b.Append("Color " + this.color.ToString() + "; ");
					}
					if (this.borderColor != null)
					{
						b.Append("BorderColor " + this.borderColor.ToString() + "; ");
					}
					b.Append("Marked=" + this.marked.ToString());
					return b.ToString();
				}

				public override int GetHashCode()
				{
					return this.color.GetHashCode() + 19481443 * this.borderColor.GetHashCode() + this.marked.GetHashCode() * 19;
				}

				public override bool Equals(object obj)
				{
					if (!(obj is DrawnGeometry))
					{
						return false;
					}
					DrawnGeometry other = (DrawnGeometry)obj;
					// Colors are compared by ARGB value only when both sides have one, so a null
					// fill or border on either side counts as equal to any color. Example: (null,
					// Red, false) equals (Blue, Red, false). The marked flags must always match.
					if (this.Color != null)
					{
						if (other.Color != null)
						{
							if (this.Color.Value.ToArgb() != other.Color.Value.ToArgb())
							{
								return false;
							}
						}
					}
					if (this.BorderColor != null)
					{
						if (other.BorderColor != null)
						{
							if (this.BorderColor.Value.ToArgb() != other.BorderColor.Value.ToArgb())
							{
								return false;
							}
						}
					}
					if (this.marked != other.Marked)
					{
						return false;
					}
					return true;
				}
			}
		}

		internal override void LogRendering()
        {
			// Counts renders of this map chart in the visualization performance counters.
			CorePerformanceCounters.Visualization.IncreaseOldMapChartRenderCount();
		}

		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			// An inactive chart draws help text only. An interactive map draws nothing here
			// because the scatter layer is not used there.
			if (this.MapChartIsActive)
			{
				if (this.BackgroundType != BackgroundType.InteractiveMap)
				{
					this.ScatterLayer.OnRenderPanel(viewContext, ctx, panel);
				}
			}
			else
			{
				RenderHelpText(ctx, panel);
			}
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows)
		{
			if (this.MapChartIsActive)
			{
				if (this.BackgroundType == BackgroundType.InteractiveMap)
				{
					var fl = this.FindFeatureLayer();
					// Highlighting on the interactive map needs a feature layer bound to a table;
					// without one, nothing is highlighted.
					if (fl != null && fl.FeatureTableReference != null)
					{
						((ILayer)MapBackground).RenderHighlight(viewContext, ctx, panel, highlightedPanelRows);
					}
				}
				else
				{
					ScatterLayer.OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows);
				}
			}
		}

		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			// Each side gets a margin of one before the scatter layer lays out its part.
			layoutInfo.Margins.Top = 1;
			layoutInfo.Margins.Bottom = 1;
			layoutInfo.Margins.Left = 1;
			layoutInfo.Margins.Right = 1;
			this.ScatterLayer.OnLayoutPanel(viewContext, ctx, layoutInfo);
		}

		internal override void OnLayoutPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			if (MapChartIsActive && this.BackgroundType != BackgroundType.InteractiveMap)
				this.ScatterLayer.OnLayoutPanelLabels(viewContext, ctx, panel);
		}

		internal override void OnRenderPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels)
		{
			if (MapChartIsActive && this.BackgroundType != BackgroundType.InteractiveMap)
				this.ScatterLayer.OnRenderPanelLabels(ctx, panel, movedLabels);
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			if (this.MapChartIsActive)
			{
				if (this.BackgroundType == BackgroundType.InteractiveMap)
				{
					// In label edit mode, marking on the interactive map is suppressed, so
					// dragging labels does not mark rows.
					if (!EditLabelPositionsMode)
					{
						this.MapBackground.OnMarkPanel(viewContext, panel, markInfo);
					}
				}
				else
				{
					this.ScatterLayer.OnMarkPanel(viewContext, ctx, panel, markInfo);
				}
			}
		}

		internal override ZoomState OnZoomRectangle(Plot2dViewContext viewContext, RenderContext ctx,
			Plot2dPanel panel, System.Drawing.RectangleF rectangle)
		{
			ZoomState state = new ZoomState();
			// An inactive chart returns an empty ZoomState.
			if (this.MapChartIsActive)
			{
				MapZoomUtilities.ZoomRectangle(this, viewContext, panel.InnerBounds, rectangle, state);
			}
			return state;
		}

		internal override void OnDoZoom(Plot2dViewContext viewContext, object zoomState)
		{
			// Any state other than a ZoomState throws. A valid state is applied only when both X
			// and Y ranges are valid, so a half-valid rectangle leaves the zoom unchanged.
			ZoomState state = zoomState as ZoomState;
			if (state == null)
			{
				throw new InvalidOperationException("The zoom state is not of a valid type.");
			}
			if (this.MapChartIsActive)
			{
				if (state.XRange.IsValidRange)
				{
					if (state.YRange.IsValidRange)
					{
						ZoomBackground.XZoom = state.XRange;
						ZoomBackground.YZoom = state.YRange;
					}
				}
			}
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			if (this.MapChartIsActive)
			{
				if (this.BackgroundType == BackgroundType.InteractiveMap)
				{
					// The edit mode flag is passed along so that picking on the interactive map
					// can act on labels while editing.
					this.MapBackground.OnPickPanel(viewContext, panel, pickInfo, EditLabelPositionsMode);
				}
				else
				{
					this.ScatterLayer.OnPickPanel(viewContext, ctx, panel, pickInfo);
				}
			}
		}

		internal override void OnPickNextPanel(Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, Elteno.Dxp.Application.Visuals.Components.Plot2dPickNextInfo pickInfo)
		{
			// Pick-next and activation are handled only on the Map background; both Image and
			// InteractiveMap ignore them.
			if (this.MapChartIsActive && this.BackgroundType == BackgroundType.Map)
			{
				this.ScatterLayer.OnPickNextPanel(viewContext, ctx, panel, pickInfo);
			}
		}

		internal override void OnActivatePanel(Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext, Elteno.Dxp.Application.Visuals.Components.RenderContext ctx, Elteno.Dxp.Application.Visuals.Components.Plot2dPanel panel, PointF point)
		{
			if (this.MapChartIsActive && this.BackgroundType == BackgroundType.Map)
			{
				this.ScatterLayer.OnActivatePanel(viewContext, ctx, panel, point);
			}
		}

		internal bool MapChartIsActive
		{
			get
			{
				// The chart is active when the background in use is active; the other background's
				// state does not count.
				if (this.BackgroundType == BackgroundType.Map ||
					this.BackgroundType == BackgroundType.InteractiveMap)
				{
					return ((ILayer)this.MapBackground).IsActive;
				}
				return ((ILayer)this.ImageBackground).IsActive;
			}
		}

		private void RenderHelpText(RenderContext ctx, Plot2dPanel panel)
		{
			// When the first map layer is missing required columns, the message names its table
			// (or a none-selected text) and lists the missing columns; otherwise the generic help
			// text points to the visualization properties.
			if (this.BackgroundType != BackgroundType.Image && MapBackground.Layers.Count > 0 && !MapBackground.Layers[0].ValidateColumns())
			{
				string featureTableName = MapBackground.Layers[0].DataTable != null ?
					MapBackground.Layers[0].DataTable.Name :
					Resources.NoneSelectedOptionText;

				string missingColumnsList = string.Join(Resources.MapChartMissingColumnsSeparator, MapBackground.Layers[0].ListMissingColumns());

				string errorText = Localization.FormatInvariant(
					Resources.MapChartMissingColumnsMessage, featureTableName, missingColumnsList);

				ctx.DrawString(ColorInfo.Black, errorText, panel.InnerBounds);
			}
			else
			{
				ctx.DrawString(ColorInfo.Black, Localization.FormatInvariant(
					Resources.MapPlotHelpText, UIPath.Visualizations.VisualizationProperties.Path),
					panel.InnerBounds);
			}
		}

		protected override object GetService(Type serviceType)
		{
			// Checks run in order. A MapLayer request falls through to the base class when there
			// are no map layers, and the coloring host answer can be null on an interactive map
			// without a feature layer.
			if (serviceType == typeof(IAutoZoomService))
			{
				return this;
			}
			else if (serviceType == typeof(MapLayer) && MapBackground.Layers.Count > 0)
			{
				return MapBackground.Layers[0];
			}
			else if (serviceType == typeof(MapChart))
			{
				return this;
			}
			else if (serviceType == typeof(ImageLayer))
			{
				return ImageBackground.ImageLayer;
			}
			else if (serviceType == typeof(ConditionalColoring.IColorRuleVisualization))
			{
				return this;
			}
			else if (serviceType == typeof(ConditionalColoring.IRuleHost) || serviceType == typeof(ConditionalColoring.IColoringHost))
			{
				return BackgroundColorAxis;
			}
			else if (serviceType == typeof(ScatterLayer))
			{
				return scatterLayer;
			}
			return base.GetService(serviceType);
		}

		internal override bool CanZoom
		{
			get
			{
				// Manual zoom is allowed only on an active chart with auto zoom off.
				return this.MapChartIsActive && !AutoZoom;
			}
		}

		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
			// Only the scatter layer overrides details, and only off the interactive map; null
			// keeps the default behavior.
			if (this.MapChartIsActive && this.BackgroundType != BackgroundType.InteractiveMap)
			{
				return scatterLayer.GetPlotDetailOverride(detailItem);
			}
			return null;
		}

		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);

			if (this.BackgroundType != BackgroundType.InteractiveMap)
				this.ScatterLayer.GeneratePlotMessages(messages);
		}

		protected override Trigger GetRenderTriggerCore()
		{
			Trigger trigger = base.GetRenderTriggerCore();
			// When a feature layer exists, its render trigger is combined with the base one so
			// that feature changes also cause a redraw.
			FeatureLayer featureLayer = FindFeatureLayer();
			if (featureLayer != null)
			{
				Trigger featureTrigger = featureLayer.GetRenderTrigger();
				trigger = Trigger.CreateCompositeTrigger(featureTrigger, trigger);
			}
			return trigger;
		}

		[Protected]
		[DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore()
		{
			return true;
		}

		#region Serialization code
		private MapChart(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The child parts and plain settings are read back under the same names GetObjectData
			// writes them with.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ImageBackground, out this.imageBackground);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.MapBackground, out this.mapBackground);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, out this.scatterLayer);

			DeserializeProperty(info, context, PropertyNames.BackgroundType, out this.backgroundType);
			DeserializeProperty(info, context, PropertyNames.AutoZoom, out this.autoZoom);

			// Documents at version 8 or later carry the edit flag, but in a persistence context it
			// is still reset to false; other contexts restore the saved value. Older documents
			// always start with false.
			if (GetPersistedVersion(info, context, typeof(MapChart)).MajorVersion >= 8)
			{
				if (context.State == StreamingContextStates.Persistence)
				{
					CreateProperty(PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode, false);
				}
				else
				{
					DeserializeProperty(info, context, PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode);
				}
			}
			else
			{
				CreateProperty(PrivatePropertyNames.EditLabelPositionsMode, out editLabelPositionsMode, false);
			}

			DeserializeProperty(info, context, PropertyNames.ShowNavigationControls, out this.showNavigationControls);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, out this.layers);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out this.details);

			// Init rebuilds the scatter layer set-up and the ActiveDetails relay, neither of which
			// is serialized.
			this.Init();
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			
			//Notify users of obsoletion.
			var notificationService = this.Context.GetService<NotificationService>();
			var page = this.Context.GetAncestor<Page>();
			if (page != null)
			{
				// The obsolete warning needs a page with a title or title expression. The page's
				// title is preferred over its expression, and the chart's title over its visual's
				// expression.
				if (page.Title != null || page.TitleExpression != null)
				{
					notificationService.AddWarningNotification(Resources.MapChartObsoleteWarningTitle, (page.Title ?? page.TitleExpression) + ": " + (this.Title ?? this.Visual.TitleExpression), Resources.MapChartObsoleteWarningMessage);
				}
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Every field is written, including the edit flag, which the deserializing constructor
			// restores only outside persistence.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ImageBackground, imageBackground);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.MapBackground, mapBackground);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, scatterLayer);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
			SerializeProperty(info, context, this.backgroundType);
			SerializeProperty(info, context, this.autoZoom);
			SerializeProperty(info, context, this.showNavigationControls);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, layers);
			SerializeProperty(info, context, editLabelPositionsMode);
		}
		#endregion // Serialization code

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
		{
			get { return true; }
		}

		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			// Yields no coloring when there is no background color axis, otherwise exactly one.
			if (BackgroundColorAxis != null)
				yield return BackgroundColorAxis.Coloring;
		}

		bool IColorRuleVisualization.SupportsSetColorOnText
		{
			get { return false; }
		}

		bool IColorRuleVisualization.SupportsMultipleColorScales
		{
			get { return true; }
		}
	}
}
