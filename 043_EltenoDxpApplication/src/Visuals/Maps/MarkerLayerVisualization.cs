/*
 * Draws a data layer of markers on a map chart. Most marker settings are forwarded to a
 * ScatterLayer child that this node owns, so this class adds the map-specific parts: how markers
 * are positioned, how far the layer reaches on the map, which geocoding expressions to use, and
 * how to set itself up from a table. The layer's extent is a lazily computed runtime property. In
 * LongitudeLatitude mode it comes from the numeric ranges of the X and Y axes. Otherwise it comes
 * from the hidden longitude and latitude columns that the geocoding expression columns add to the
 * plot data. Both constructors create or restore the same child nodes and then rebuild the event
 * relays and the runtime extent, because those are never persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.Aggregation;
using Elteno.Dxp.Application.Visuals.Configuration.Jittering;
using Elteno.Dxp.Application.Visuals.Configuration.MarkerSize;
using Elteno.Dxp.Application.Visuals.Configuration.RotateBy;
using Elteno.Dxp.Application.Visuals.Configuration.Shape;
using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// This class represents a marker layer visualization in a map chart.
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class MarkerLayerVisualization : LayerVisualization, IColorRuleVisualization, IHasScatterLayer
	{
		/// <summary>
		/// An abstract class containing the property names for MarkerLayerVisualization.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : LayerVisualization.PropertyNames
		{
			#pragma warning disable 1591
			/// <summary>
			/// Several of these names describe settings stored on the scatter layer.
			/// InitRuntimeProperties relays changes to those settings under these names, so
			/// listeners on this visualization still see them.
			/// </summary>
			protected PropertyNames() { }
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LabelFont = CreatePropertyName("LabelFont");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LabelImageSize = CreatePropertyName("LabelImageSize");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LabelLayout = CreatePropertyName("LabelLayout");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LabelRenderer = CreatePropertyName("LabelRenderer");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName MarkerClass = CreatePropertyName("MarkerClass");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
            public static readonly PropertyName MarkerSize = CreatePropertyName("MarkerSize");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
            public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName PositioningMethod = CreatePropertyName("PositioningMethod");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName ShowEmptyLabels = CreatePropertyName("ShowEmptyLabels");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName XJitter = CreatePropertyName("XJitter");
			/// <summary>
			/// The type returned is <see cref="PropertyName"/>.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName YJitter = CreatePropertyName("YJitter");
			#pragma warning restore 1591
		}

		/// <summary>
		/// These keys are used only inside this class. They name the persisted child nodes, the
		/// runtime extent and the one-time invariant keeper.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// The same key must be used in GetObjectData and in the deserialization constructor,
			/// or the child node cannot be found when a document is loaded.
			/// </summary>
			public static readonly PropertyName Details = CreatePropertyName("Details");
			public static readonly PropertyName GeocodingCountColumn = CreatePropertyName("GeocodingCountColumn");
			public static readonly PropertyName GeocodingXColumn = CreatePropertyName("GeocodingXColumn");
			public static readonly PropertyName GeocodingYColumn = CreatePropertyName("GeocodingYColumn");
			public static readonly PropertyName ScatterLayer = CreatePropertyName("ScatterLayer");
			/// <summary>
			/// This key names the runtime property and is never serialized. GetExtentTrigger
			/// listens on it so that dependents are notified whenever the computed extent changes.
			/// </summary>
			public static readonly PropertyName ExtentRuntime = CreatePropertyName("ExtentRuntime");

			/// <summary>
			/// Used only as the identity of the invariant keeper registered in
			/// DeclareInternalEventHandlers.
			/// </summary>
			public static readonly PropertyName FixupGeocodingExpressionsBugGeoc49 = CreatePropertyName(nameof(FixupGeocodingExpressionsBugGeoc49));
		}

		/// <summary>
		/// The geocoding X and Y expression columns produce plot data columns under these two
		/// names. ExtentCompute looks for them when markers are positioned by identifier.
		/// </summary>
		internal const string PlotDataModelLatitudeColumnName = "__Latitude__";

		internal const string PlotDataModelLongitudeColumnName = "__Longitude__";

		/// <summary>
		/// Computes the geographic extent of the markers, or an invalid extent when the data cannot
		/// give one. The result is always expressed in this layer's projection and then passed
		/// through the map chart's transform, so it lines up with the other layers.
		/// </summary>
		private static readonly StatelessPropertyComputer<GeographicExtent> ExtentCompute = node =>
		{
			MarkerLayerVisualization visualization = (MarkerLayerVisualization) node;
			var map = visualization.Context.GetAncestor<MapChart>();
			// The plot data is brought up to date first, so the row mappers and the view read
			// below reflect the current configuration rather than an earlier one.
			visualization.PlotDataModel.Update();

			if (visualization.PositioningMethod == PositioningMethod.LongitudeLatitude)
			{
				// In LongitudeLatitude mode the extent is the rectangle spanned by the continuous
				// X axis values, taken as longitude, and the Y axis values, taken as latitude.
				var getAxisValuesRowMapper = visualization.XAxis.Continuous.RowMapper;
				var getAxisValuesRowMapper2 = visualization.YAxis.Continuous.RowMapper;

				// If either axis has no continuous row mapper there is nothing to measure, so the
				// extent is invalid.
				if (getAxisValuesRowMapper == null || getAxisValuesRowMapper2 == null)
				{
					return GeographicExtent.CreateInvalid(visualization.Projection);
				}

				int xValuesCount = getAxisValuesRowMapper.CategoryCount;
				int yValuesCount = getAxisValuesRowMapper2.CategoryCount;

				// A count of zero on either axis means there are no values, and no extent can be
				// built from that.
				if (xValuesCount == 0 || yValuesCount == 0)
				{
					return GeographicExtent.CreateInvalid(visualization.Projection);
				}

				Range xRange = getAxisValuesRowMapper.NumericRange;
				Range yRange = getAxisValuesRowMapper2.NumericRange;

				// Don't even try to create extents if there is no valid range.
				if (!xRange.IsValidRange || !yRange.IsValidRange)
				{
					return GeographicExtent.CreateInvalid(visualization.Projection);
				}

				// Sometimes flawed data sources may cast the dangerous DBNull value to a double. Reject it here.
				if (FloatingPoint.AlmostEqual(xRange.Low, Double.MinValue) ||
				    FloatingPoint.AlmostEqual(xRange.High, Double.MaxValue) ||
				    FloatingPoint.AlmostEqual(yRange.Low, Double.MinValue) ||
				    FloatingPoint.AlmostEqual(yRange.High, Double.MaxValue))
				{
					// A range reaching either double extreme is rejected as a whole. A single such
					// value would otherwise stretch the extent to cover the whole number line.
					return GeographicExtent.CreateInvalid(visualization.Projection);
                }

				// For example, longitudes from 10 to 20 and latitudes from 50 to 60 give a 10 by
				// 10 box in the layer projection, which is then transformed by the map.
				return GeographicExtent.Create(visualization.Projection, xRange, yRange).Transform(map.Transform);
			}
			else
			{
				// In Identifier mode the coordinates come from the geocoding columns in the plot
				// data view. A null view, or a view that lacks either column, ends with the
				// invalid extent below.
				var dataView = visualization.PlotDataModel.View;
				if (dataView?.ContainsColumn(PlotDataModelLongitudeColumnName) == true &&
				    dataView.ContainsColumn(PlotDataModelLatitudeColumnName))
				{
					var lonColumn = dataView.GetColumn(PlotDataModelLongitudeColumnName);
					var latColumn = dataView.GetColumn(PlotDataModelLatitudeColumnName);

					// An IndexSet sized to the row count and filled with true selects every row,
					// so the range covers all longitudes in the view and not just a filtered
					// subset.
					var xRange = lonColumn.RowValues.FindNumericRange(new IndexSet(lonColumn.RowValues.Count, true));
					var yRange = latColumn.RowValues.FindNumericRange(new IndexSet(latColumn.RowValues.Count, true));
					if (xRange.IsValidRange && yRange.IsValidRange)
					{
						return GeographicExtent.Create(visualization.Projection, xRange, yRange).Transform(map.Transform);
					}
				}
			}

			// Reached when Identifier mode found no usable columns or ranges.
			return GeographicExtent.CreateInvalid(visualization.Projection);
		};

		/// <summary>
		/// Holds the detail items shown for ordinary markers. When pie chart markers are used,
		/// GetDetails and GetExpressionColumns use the pie marker's details instead.
		/// </summary>
		private readonly MarkerLayerVisualizationDetails details;

		/// <summary>
		/// Not serialized because InitRuntimeProperties recreates it in both constructors, together
		/// with its trigger and compute function.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<GeographicExtent> extent;

		/// <summary>
		/// These three columns hold aggregate expressions over the active geocoding table.
		/// ActiveGeocodingTableChangedCore sets them, and it sets all three to empty together when
		/// no usable table is found.
		/// </summary>
		private readonly MapExpressionColumn geocodingCountColumn;
		private readonly MapExpressionColumn geocodingXColumn;
		private readonly MapExpressionColumn geocodingYColumn;

		/// <summary>
		/// This is the only marker setting stored directly on this node. Changes to it are
		/// undoable, and several triggers below (plot data, geocoding, reset extent, properties and
		/// extent) react to it.
		/// </summary>
		private readonly UndoableProperty<PositioningMethod> positioningMethod;
		private readonly ScatterLayer scatterLayer;

		/// <summary>
		/// These names are matched ignoring case. The order in the array does not set priority,
		/// because the lookup goes through a HashSet. When two candidate columns get the same
		/// score, the one that comes first in the table wins.
		/// </summary>
		internal static readonly string[] PreferredColumnNamesForLatitude = {"Latitude", "Lat", "La", "Y", "YCenter"};
		internal static readonly string[] PreferredColumnNamesForLongitude = {"Longitude", "Long", "Lon", "Lo", "X", "XCenter"};

		/// <summary>
		/// Order matters here. The scatter layer must exist before InitScatterLayer configures its
		/// axes, and before InitDetailsItems wraps those axes in detail items.
		/// </summary>
		internal MarkerLayerVisualization()
		{
			CreateReadOnlyProperty(PrivatePropertyNames.ScatterLayer, new ScatterLayer(), out scatterLayer);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new MarkerLayerVisualizationDetails(), out details);
			// The X column is named as the longitude column and the Y column as the latitude
			// column. This is what lets ExtentCompute find their values in the plot data view.
			CreateReadOnlyProperty(PrivatePropertyNames.GeocodingXColumn, new MapExpressionColumn(PlotDataModelLongitudeColumnName, string.Empty), out geocodingXColumn);
			CreateReadOnlyProperty(PrivatePropertyNames.GeocodingYColumn, new MapExpressionColumn(PlotDataModelLatitudeColumnName, string.Empty), out geocodingYColumn);
			CreateReadOnlyProperty(PrivatePropertyNames.GeocodingCountColumn, new MapExpressionColumn("__GeocodingValidationCount__", string.Empty), out geocodingCountColumn);

			// New layers start out positioned by longitude and latitude. AutoConfigureWithProgress
			// may later switch them to Identifier.
			CreateProperty(PropertyNames.PositioningMethod, out positioningMethod, PositioningMethod.LongitudeLatitude);

			InitScatterLayer();
			InitRuntimeProperties(out extent);
			InitLegendItems();
			InitDetailsItems();
		}

		/// <summary>
		/// Restores a layer from a document. The keys must match those written by GetObjectData.
		/// </summary>
		private MarkerLayerVisualization(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Documents written before persistence version 14.0 have no stored positioning method,
			// so such layers fall back to LongitudeLatitude.
			if (GetPersistedVersion(info, context, typeof(MarkerLayerVisualization)).IsLessThan(14, 0))
			{
				CreateProperty(PropertyNames.PositioningMethod, out positioningMethod, PositioningMethod.LongitudeLatitude);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.PositioningMethod, out positioningMethod);
			}
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, out scatterLayer);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingXColumn, out geocodingXColumn);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingYColumn, out geocodingYColumn);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingCountColumn, out geocodingCountColumn);

			// Only Init runs here, not InitScatterLayer, so the axis display and aggregation
			// settings it applies to new layers are not set again after loading.
			ScatterLayer.Init();

			// Event relays and the runtime extent are not part of the persisted state, so they
			// have to be created again for every loaded instance.
			InitRuntimeProperties(out extent);
		}

		/// <summary>
		/// Gets the color axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public ColorAxis ColorAxis => ScatterLayer.ColorAxis;

		/// <summary>
		/// Gets the drawing order axis.
		/// </summary>
		[ApiVersion("7.5.0")]
		public OrderByAxis DrawingOrderAxis => ScatterLayer.DrawingOrderAxis;

		/// <summary>
		/// Gets the label column.
		/// </summary>
		[ApiVersion("6.5.0")]
		public LabelColumn LabelColumn => ScatterLayer.LabelColumn;

		/// <summary>
		/// Gets or sets the label font.
		/// </summary>
		[ApiVersion("6.5.0")]
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont
		{
			// Converts between the System.Drawing font and the font type the scatter layer stores,
			// in both directions.
			get { return ScatterLayer.LabelFont.ConvertToSystemDrawing(); }
			set { ScatterLayer.LabelFont = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the label FontMetadata.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata LabelFontMetadata
		{
			get { return ScatterLayer.LabelFontMetadata; }
			set { ScatterLayer.LabelFontMetadata = value; }
		}

		/// <summary>
		/// Gets or sets the size of the label images.
		/// </summary>
		[ApiVersion("6.5.0")]
		public float LabelImageSize
		{
			get { return ScatterLayer.LabelImageSize; }
			set
			{
				// The value is checked against the range 0 to 100 before it reaches the scatter
				// layer. MarkerSize, by contrast, is forwarded without any check here.
				Robustness.ValidateArgumentRange("value", 0d, 100d, value);
				ScatterLayer.LabelImageSize = value;
			}
		}

		/// <summary>
		/// Gets the label renderer.
		/// </summary>
		[ApiVersion("6.5.0")]
		public ValueRendererSettings LabelRenderer => ScatterLayer.LabelRendererSettings;

		/// <summary>
		/// Gets or sets the label visibility.
		/// </summary>
		[ApiVersion("6.5.0")]
		public LabelVisibility LabelVisibility
		{
			get { return ScatterLayer.LabelVisibility; }
			set { ScatterLayer.LabelVisibility = value; }
		}

		/// <summary>
		/// Gets the line connection.
		/// </summary>
		[ApiVersion("6.5.0")]
		public LineConnection LineConnection => ScatterLayer.LineConnection;

		/// <summary>
		/// Gets marker by axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public GroupByAxis MarkerByAxis => ScatterLayer.MarkerByAxis;

		/// <summary>
		/// Gets or sets the class of markers to use.
		/// </summary>
		[ApiVersion("6.5.0")]
		public MarkerClass MarkerClass
		{
			get { return ScatterLayer.MarkerClass; }
			set { ScatterLayer.MarkerClass = value; }
		}

		/// <summary>
		/// Gets the marker rotation axis.
		/// </summary>
		[ApiVersion("7.10.0")]
		public MarkerRotationAxis RotationAxis => ScatterLayer.MarkerRotationAxis;

		/// <summary>
		/// Gets or sets whether markers should adjust their size to match the current zoom level or not.
		/// </summary>
		[ApiVersion("6.5.0")]
		public bool AdjustMarkerSizeToZoomLevel
		{
			get { return ScatterLayer.AdjustMarkerSizeToZoomLevel; }
			set { ScatterLayer.AdjustMarkerSizeToZoomLevel = value; }
		}
        
		/// <summary>
		/// Gets or sets the label layout.
		/// </summary>
		[ApiVersion("6.5.0")]
		public MarkerLabelLayout LabelLayout
		{
			get { return ScatterLayer.MarkerLabelLayout; }
			set { ScatterLayer.MarkerLabelLayout = value; }
		}

		/// <summary>
		/// Gets or sets a value between 1 and 200 that will scale the marker size.
		/// </summary>
		/// <seealso cref="MarkerSizeConfiguration"/>
		[ApiVersion("6.5.0")]
		public float MarkerSize
		{
			get { return ScatterLayer.MarkerSize; }
			set { ScatterLayer.MarkerSize = value; }
		}

		/// <summary>
		/// Gets or sets the max number of labels that are shown.
		/// </summary>
		[ApiVersion("6.5.0")]
		public int MaxNumberOfLabels
		{
			get { return ScatterLayer.MaxNumberOfLabels; }
			set { ScatterLayer.MaxNumberOfLabels = value; }
		}

		/// <summary>
		/// Gets the PieMarker.
		/// </summary>
		[ApiVersion("6.5.0")]
		public PieMarker PieMarker => ScatterLayer.PieMarker;

		/// <summary>
		/// Gets or sets whether the marker longitude and latitude or identifiers should be used for geocoding.
		/// </summary>
		[ApiVersion("6.5.0")]
		public PositioningMethod PositioningMethod
		{
			// Reads and writes go through the undoable property, so setting it takes part in undo
			// and raises the PositioningMethod property change.
			get { return positioningMethod.Value; }
			set { positioningMethod.Value = value; }
		}

		/// <summary>
		/// Gets shape axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public ShapeAxis ShapeAxis => ScatterLayer.ShapeAxis;

		/// <summary>
		/// Gets or sets whether empty labels should be shown or not.
		/// </summary>
		[ApiVersion("6.5.0")]
		public bool ShowEmptyLabels
		{
			get { return ScatterLayer.ShowEmptyLabels; }
			set { ScatterLayer.ShowEmptyLabels = value; }
		}

		/// <summary>
		/// Gets size axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public SizeAxis SizeAxis => ScatterLayer.SizeAxis;

		/// <summary>
		/// Gets the x axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new ScaleAxis XAxis => ScatterLayer.XAxis;

		/// <summary>
		/// Gets or sets the x-jitter value.
		/// </summary>
		[ApiVersion("6.5.0")]
		public double XJitter
		{
			get { return ScatterLayer.XJitter; }
			set { ScatterLayer.XJitter = value; }
		}

		/// <summary>
		/// Gets the y axis.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new ScaleAxis YAxis => ScatterLayer.YAxis;

		/// <summary>
		/// Gets or sets the y-jitter value.
		/// </summary>
		[ApiVersion("6.5.0")]
		public double YJitter
		{
			get { return ScatterLayer.YJitter; }
			set { ScatterLayer.YJitter = value; }
		}

		/// <summary>
		/// Gets the details.
		/// </summary>
		[ApiVersion("6.5.0")]
		public MarkerLayerVisualizationDetails Details => details;

		/// <summary>
		/// Reading this property evaluates ExtentCompute only when one of the inputs in
		/// ExtentTrigger has changed since the last time it was read.
		/// </summary>
		internal override GeographicExtent Extent => extent.Value;

		/// <summary>
		/// The marker-by axis supplies the identifiers that are matched against the geocoding
		/// table.
		/// </summary>
		internal override GroupByAxis GeocodingAxis => MarkerByAxis;

		/// <summary>
		/// A layer counts as configured for geocoding only when markers are positioned by
		/// identifier.
		/// </summary>
		internal override bool IsConfiguredForGeocoding => PositioningMethod == PositioningMethod.Identifier;

		internal ScatterLayer ScatterLayer => scatterLayer;

		ScatterLayer IHasScatterLayer.ScatterLayer => scatterLayer;

		/// <summary>
		/// The layer's limiting extent is simply its data extent, with no extra margin or bounds.
		/// </summary>
		internal override GeographicExtent LimitingExtent => Extent;

		/// <summary>
		/// Set the item label renderer.
		/// </summary>
		[ApiVersion("6.5.0")]
		public ValueRendererSettings SetLabelRenderer(TypeIdentifier typeId)
		{
			return ScatterLayer.SetLabelRenderer(typeId);
		}

		/// <summary>
		/// Searches the table for a longitude column and then for a latitude column. Both must be
		/// found for the method to return true; if one is missing, the other out parameter may
		/// still hold a column. The two name lists have no name in common, so the two searches
		/// cannot choose the same column.
		/// </summary>
		internal static bool TryGetLongLatColumns(DataTable dataTable, out DataColumn longColumn, out DataColumn latColumn)
		{
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			longColumn = FindLongitudeColumnStrict(dataTable.Columns, usedColumns);
			latColumn = FindLatitudeColumnStrict(dataTable.Columns, usedColumns);
			return longColumn != null && latColumn != null;
		}

		/// <summary>
		/// Use when you really need a Latitude column, which is supposed to be recognizably a Latitude column
		/// </summary>
		internal static DataColumn FindLatitudeColumnStrict(IEnumerable<DataColumn> columns, HashSet<DataColumn> usedColumns = null)
		{
			// Latitude candidates are scored against the range -90 to 90.
			return FindLongitudeLatitudeColumn(columns, minValue: -90, maxValue: 90, avoidColumns: usedColumns, names: PreferredColumnNamesForLatitude);
		}

		/// <summary>
		/// Use when you really need a Longitude column, which is supposed to be recognizably a Longitude column
		/// </summary>
		internal static DataColumn FindLongitudeColumnStrict(IEnumerable<DataColumn> columns, HashSet<DataColumn> usedColumns = null)
		{
			// Longitude candidates are scored against the range -180 to 180.
			return FindLongitudeLatitudeColumn(columns, minValue: -180, maxValue: 180, avoidColumns: usedColumns, names: PreferredColumnNamesForLongitude);
		}

		/// <summary>
		/// Searches for X center and Y center columns through a shared set of used columns. It
		/// returns true only if both are found.
		/// </summary>
		internal static bool TryGetXyCenterColumns(DataTable dataTable, out DataColumn xColumn, out DataColumn yColumn)
		{
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			xColumn = dataTable.Columns.FindMapXCenterColumn(usedColumns);
            yColumn = dataTable.Columns.FindMapYCenterColumn(usedColumns);
			return xColumn != null && yColumn != null;
		}
        
		/// <summary>
		/// Picks the numeric column, among those whose name appears in names, whose values fit best
		/// between minValue and maxValue. It returns null if no column gets a positive score. For
		/// latitude, values from -80 to 85 score 10. Values from -95 to 80 score 5 if at least one
		/// row lies inside -90 to 90. Values from -200 to 200 score 1 under the same condition. A
		/// column scoring 0 is never chosen.
		/// </summary>
		internal static DataColumn FindLongitudeLatitudeColumn(IEnumerable<DataColumn> columns, double minValue, double maxValue, HashSet<DataColumn> avoidColumns, params string[] names)
		{
			DataColumn column = null;
			double bestHeuristicsValue = 0;
			// With this comparer, a column named "LAT" or "latitude" matches just as "Lat" or
			// "Latitude" would.
			var preferredColumnNames = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);

			foreach (var col in columns.Where(col => preferredColumnNames.Contains(col.Name)))
			{
				// Columns that the caller has already assigned to another role are skipped.
				if (avoidColumns != null && avoidColumns.Contains(col))
				{
					continue;
				}

				if (!col.Properties.DataType.IsNumeric)
				{
					continue;
				}

				// Columns with no valid minimum or maximum, for example columns with no numeric
				// values at all, fail the HasValidValue check below and are never scored.
				DataValue<double> minRowValue = col.RowValues.GetMinNumericValue();
				DataValue<double> maxRowValue = col.RowValues.GetMaxNumericValue();
				int rowsInRange = col.RowValues.FindRowsInNumericRange(new Range(minValue, maxValue), false).Count;
				if (minRowValue.HasValidValue && maxRowValue.HasValidValue && preferredColumnNames.Contains(col.Name))
				{
					double heuristicValue = 0;
					// The overlap branch needs only one end to be inside the bounds. The last
					// branch is therefore reached only when the values reach past both bounds.
					if (minValue <= minRowValue.ValidValue && maxRowValue.ValidValue <= maxValue) // The value range is legit
						heuristicValue = 10;
					else if (minValue <= minRowValue.ValidValue || maxRowValue.ValidValue <= maxValue) // The value range overlaps the legit one
					{
						if (rowsInRange > 0) // There must be rows within legit bounds
							heuristicValue = 5;
					}
					else // It's completely out of the legit range
					{
						if (rowsInRange > 0) // There must be rows within legit bounds
							heuristicValue = 1;
					}

					// The comparison is strict, so a later column with an equal score does not
					// replace an earlier one.
					if (heuristicValue > bestHeuristicsValue)
					{
						column = col;
						bestHeuristicsValue = heuristicValue;
					}
				}
			}
			return column;
		}

        [ProtectedAttribute]
		internal override void ActiveGeocodingTableChangedCore(DataTable geocodingTable)
		{
			DataColumn xColumn = geocodingTable != null ? GetXCenterColumn(geocodingTable) : null;
			DataColumn yColumn = geocodingTable != null ? GetYCenterColumn(geocodingTable) : null;

			if (xColumn != null && yColumn != null)
			{
				geocodingXColumn.Expression = "First(" + xColumn.EscapedQualifiedName + ")";
				geocodingYColumn.Expression = "First(" + yColumn.EscapedQualifiedName + ")";
				// Formatting uses the invariant culture, so the expression text does not depend on
				// the user's locale.
				geocodingCountColumn.Expression = Localization.FormatInvariant("{0}({1})", "Count", xColumn.EscapedQualifiedName);
			}
			else
			{
				geocodingXColumn.Expression = string.Empty;
				geocodingYColumn.Expression = string.Empty;
				geocodingCountColumn.Expression = string.Empty;
			}
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Base configuration runs first, then line connection, then the map-specific column search
		/// in AutoConfigureLayerVisualization.
		/// </summary>
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			ScatterLayer.LineConnection.AutoConfigure();

			AutoConfigureLayerVisualization();
		}

		/// <summary>
		/// Does something only when there is a data table and the layer is in LongitudeLatitude
		/// mode with either axis expression empty. In that case it configures geocoding, sets the
		/// size axis, and switches to Identifier mode. AutoConfigure receives null columns, so the
		/// X and Y axes themselves are left unchanged.
		/// </summary>
		internal override void AutoConfigureWithProgress()
		{
			if (Data.DataTableReference == null)
			{
				return;
			}
			if (PositioningMethod == PositioningMethod.LongitudeLatitude)
			{
				if (XAxis.PlotExpression.IsEmpty || YAxis.PlotExpression.IsEmpty)
				{
					AutoConfigureGeocodingWithProgress(false, true, true); // force autoconfigure downstreams with settings enabled.
					AutoConfigure(null, null);
					// The mode is switched last, so anything reacting to PositioningMethod already
					// sees the configuration made just above.
					PositioningMethod = PositioningMethod.Identifier;
				}
			}
		}

		/// <summary>
		/// Puts each given column on its axis as a continuous expression and records it as used. It
		/// then picks a numeric column that is not already used and offers it to the size axis. If
		/// both columns are null, only the size axis is configured.
		/// </summary>
		private void AutoConfigure(DataColumn xColumn, DataColumn yColumn)
		{
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			if (xColumn != null)
			{
				usedColumns.Add(xColumn);
				XAxis.AxisMode = AxisMode.Continuous;
				XAxis.Expression = xColumn.NameEscapedForExpression;
			}
			if (yColumn != null)
			{
				usedColumns.Add(yColumn);
				YAxis.AxisMode = AxisMode.Continuous;
				YAxis.Expression = yColumn.NameEscapedForExpression;
			}

			DataTable srcTable = Data.DataTableReference;
			if (srcTable != null)
			{
				DataColumn numeric = ColumnCategories.FindNumericColumn(srcTable, usedColumns, null);
				AutoConfigureAggregatingAxis(SizeAxis, numeric, srcTable, usedColumns);
			}
		}

		/// <summary>
		/// The order of these adds sets the order in which the detail items appear: marker by,
		/// shape, color, size and then rotation.
		/// </summary>
		private void InitDetailsItems()
		{
			details.Items.AddNamedItem(new AxisDetailItem(ScatterLayer.MarkerByAxis));
			details.Items.AddNamedItem(new AxisDetailItem(ScatterLayer.ShapeAxis));
			details.Items.AddNamedItem(new AxisDetailItem(ScatterLayer.ColorAxis));
			details.Items.AddNamedItem(new AxisDetailItem(ScatterLayer.SizeAxis));
            details.Items.AddNamedItem(new AxisDetailItem(ScatterLayer.MarkerRotationAxis));
		}

		/// <summary>
		/// Turns the largest marker size into extent units. That size is divided by the shorter
		/// side of the panel and then multiplied by the longer span of the extent. For example, a
		/// largest size of 20 on a 400 by 300 panel with spans of 10 and 5 gives 20 / 300 × 10,
		/// about 0.67.
		/// </summary>
		internal override double CalculateMarginToExtent(float width, float height,
			GeographicExtent currentExtent)
		{
			return SizeUtilities.CalculateSizeRange(MarkerSize, new SizeF(width, height),
				SizeAxis.ScaleType == ContinuousScaleType.IntervalScale).High/Math.Min(width, height)*
			       Math.Max(currentExtent.XRange.Span, currentExtent.YRange.Span);
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			ScatterLayer.ClearDataReferences();
			Details.ClearDataReferences();
		}

		/// <summary>
		/// A new GUID is appended on every call, so each configuration produces a distinct view
		/// name. The flag tells the scatter layer whether markers are positioned by longitude and
		/// latitude.
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);

			conf.ViewName = "MarkerLayerVisualization" + Guid.NewGuid().ToString();

			conf.ColumnNamesNotUsedMessage = Properties.Resources.ScatterPlotConfigurationError_ColumnNamesNotUsed;
			bool addLongitudeLatitude = PositioningMethod == PositioningMethod.LongitudeLatitude;
			scatterLayer.ConfigurePlotData(this, conf, addLongitudeLatitude);
		}

		/// <summary>
		/// A change to any property registered here makes the plot data be configured again.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);

			// PositioningMethod changed
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.PositioningMethod));

			// ActiveGeocodingTableReference changed
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.GeocodingConfiguration));

			// New feature added to any table
			triggers.Add(Trigger.CreatePropertyTrigger(GeocodingTableReferences, GeocodingTableReferenceCollection.PropertyNames.Items));
			// Detail items can add columns to the plot data, so their changes must also rebuild
			// it.
			Details.ConfigurePlotDataTriggers(triggers);
			MapChart mapChart = Context.GetAncestor<MapChart>();
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof (ExpressionColumn),
				ExpressionColumn.PropertyNames.DataConfiguration));

			// Whether this layer is the one the map trellises by, and how trellising is set up,
			// both change the shape of the plot data.
			triggers.Add(Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.TrellisLayerReference));
			triggers.Add(Trigger.CreatePropertyTrigger(Trellis, Trellis.PropertyNames.TrellisMode));
			triggers.Add(Trigger.CreateSubTreeTrigger(Trellis, typeof (Axis), Axis.PropertyNames.DataConfiguration));

			scatterLayer.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			base.ConfigureRuleDefinitionTriggers(triggers);

			scatterLayer.ConfigureDerivedPlotDataTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			base.ConfigureRuleDefinitions(configurationBuilder);

			scatterLayer.ConfigureDerivedPlotData(configurationBuilder, Trellis);
		}

		/// <summary>
		/// Builds one list of tooltip details for each marked item, in the order in which the items
		/// are found. Without an inner view, every marked row of the view gets its own list. With
		/// an inner view, which is the pie chart marker case, the lists are first reserved per
		/// marked pie sector across all panels and then filled in a second pass over the same rows.
		/// </summary>
		internal override void GeneratePlotDetails(Plot2dViewContext viewContext,
			IList<IList<IPlotDetail>> toolTips)
		{
			if (PlotDataModel.InnerView == null)
			{
				var view = PlotDataModel.View;
				if (view == null)
				{
					return;
				}

				DataRowCursorBuilder viewCursorBuilder = new DataRowCursorBuilder(view);

				IDataColumn markingColumn = view.GetColumn("__Marking__");
				// The "__Marking__" column supplies, for each row, whether the row is marked.
				// Unmarked rows are skipped.
				ExpressionCursor<bool> markingCursor = viewCursorBuilder.Create<bool>(markingColumn);

				var detailsCursor = new DetailsCursor(GetDetails().GetDetailGenerators(viewCursorBuilder));
				detailsCursor.ViewContext = viewContext;

				using (var viewCursor = viewCursorBuilder.Build())
				{
					while (viewCursor.MoveNext())
					{
						if (!markingCursor.CurrentValue)
						{
							continue;
						}
						List<IPlotDetail> rowDetails = new List<IPlotDetail>();
						detailsCursor.ForCurrent(rowDetails.Add);
						toolTips.Add(rowDetails);
						// Cancellation is checked once per row, so a long tooltip request can be
						// stopped partway through.
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
					}
				}
			}
			else
			{
				var dataView = PlotDataModel.InnerView;
				// Create indexset with all marked rows
				var unassignedRows = new IndexSet(dataView.GetRowCount(), false);
				var rowToTooltips = new Dictionary<int, int>();
				var rowToSectorInfo = new Dictionary<int, PieChartSectorInformation>();
				foreach (Plot2dPanel panel in viewContext.PlotLayout.Panels)
				{
					foreach (var panelRow in panel.GetPanelRows(this))
					{
						// A null result means this panel row has no pie rows, so it is skipped.
						var rows = ScatterLayer.FindPieRows(viewContext, panelRow);
						if (rows == null)
						{
							continue;
						}
						PieChartVisualAttributes visAttributes = ScatterLayer.PieMarker.VisualAttributes;
						PieChartDataAttributes dataAttributes = ScatterLayer.PieMarker
							.CreatePieChartDataAttributes(null, 0, 0, 10, panel);
						dataAttributes.Panel.Rows = rows;
						PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(panel, viewContext, dataAttributes, visAttributes);

						foreach (var row in rows)
						{
							// The layout is indexed by the offset from the pie's first row. For
							// rows 40 to 43, the sectors are read at positions 0 to 3.
							var index = row - rows.First;
							PieChartSectorInformation sectorInfo = pieChartLayout[index];
							if (!sectorInfo.IsMarked)
							{
								continue;
							}

							unassignedRows[row] = true;
							// Dictionary.Add throws on a duplicate key, so a row must belong to at
							// most one marked pie sector across all panels.
							rowToSectorInfo.Add(row, sectorInfo);
							rowToTooltips.Add(row, toolTips.Count);
							// The empty list reserves a position in toolTips, which keeps the
							// order of the pie sectors. The second pass fills it in by index.
							toolTips.Add(new List<IPlotDetail>());
						}
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
					}
				}

				var innerViewCursorBuilder = new DataRowCursorBuilder(dataView);
				// The cursor is limited to the reserved rows, so the dictionary lookups below
				// always find an entry for each row that passes the marking check.
				innerViewCursorBuilder.Where(unassignedRows);
				IDataColumn markingColumn = dataView.GetColumn("__Marking__");
				ExpressionCursor<bool> markingCursor = innerViewCursorBuilder.Create<bool>(markingColumn);

				// Add remaining rows
				var detailsCursor = new DetailsCursor(GetDetails().GetDetailGenerators(innerViewCursorBuilder));
				detailsCursor.ViewContext = viewContext;
				ExpressionCursor<int> rowIndexCursor = innerViewCursorBuilder.CreateRowIndex();
				using (var innerViewCursor = innerViewCursorBuilder.Build())
				{
					while (innerViewCursor.MoveNext())
					{
						if (!markingCursor.CurrentValue)
						{
							continue;
						}
						var row = rowIndexCursor.CurrentValue;
						var sectorInfo = rowToSectorInfo[row];
						// Each sector's information is handed to the details cursor before its row
						// is evaluated, so the details can describe that particular slice.
						detailsCursor.PieChartSectorInformation = sectorInfo;
						var tipIndex = rowToTooltips[row];
						var list = toolTips[tipIndex];
						detailsCursor.ForCurrent(list.Add);
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
					}
				}
			}
		}

		/// <summary>
		/// Reports an error when tiled markers are used with any projection other than None. It
		/// then reports a warning about marker position, unless the map has geocoding warnings
		/// turned off.
		/// </summary>
		internal override void GenerateLayerVisualizationIssues(VisualizationIssueCollection layerIssues)
		{
			base.GenerateLayerVisualizationIssues(layerIssues);

			if (!Projection.None.Equals(Projection) && ScatterLayer.MarkerClass == MarkerClass.Tile)
			{
				layerIssues.Report(
					Localization.Format(Properties.Resources.WebMarkerLayerIncorrectConfigurationTitle,
						DataLayer.Title),
					Localization.Format(Properties.Resources.WebMarkerLayerTiledMarkersInIncorrectCrs,
						Projection.DisplayNameShort), SeverityRank.Error);
			}

			if (!Context.GetAncestor<MapChart>()
				.ShowGeocodingWarnings)
			{
				return;
			}
			bool isConfigured = false;
			if (PositioningMethod == PositioningMethod.LongitudeLatitude)
			{
				// In LongitudeLatitude mode the layer counts as configured when both axis
				// expressions are set. In Identifier mode it depends on whether the geocoding
				// configuration is valid.
				isConfigured = !XAxis.PlotExpression.IsEmpty && !YAxis.PlotExpression.IsEmpty;
			}
			else
			{
				isConfigured = GeocodingConfiguration.IsValid;
			}

			// The two warnings are exclusive. When automatic geocoding is available, the user is
			// offered that instead of being asked to set up the position manually.
			if (!isConfigured &&
			    !CanApplyAutomaticGeocoding)
			{
				layerIssues.ReportWithHelp(
					Localization.Format(Properties.Resources.WebMarkerLayerIncorrectConfigurationTitle,
						DataLayer.Title),
					Localization.Format(
						Properties.Resources.WebMarkerLayerMarkerPositionHasNotBeenConfigured, Array.Empty<object>()),
					SeverityRank.Warning,
					Properties.Resources.WebMarkerLayerConfigureMarkerPosition, new DocumentNodeHandle(this), string.Empty);
			}
			else if (!isConfigured && CanApplyAutomaticGeocoding)
			{
				layerIssues.ReportWithHelp(Localization.Format(Properties.Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_TitleFormat, DataLayer.Title),
				Properties.Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_Message,
				SeverityRank.Warning,
				Properties.Resources.WebMapChart_PlotIssues_CanApplyAutoGeocoding_Action, new DocumentNodeHandle(this), string.Empty);
			}
		}

		internal override IList<IDataAxis> GetAxes()
		{
			IList<IDataAxis> axes = base.GetAxes();
			bool addLongitudeLatitude = PositioningMethod == PositioningMethod.LongitudeLatitude;
			ScatterLayer.AddAxes(axes, addLongitudeLatitude);
			return axes;
		}

		internal override IZoomable[] GetAxesForZoom()
		{
			// An empty array means the user cannot zoom on any axis of this layer.
			return Array.Empty<IZoomable>();
		}

		/// <summary>
		/// For numeric X and Y axes with aggregation turned on, the first method the data source
		/// supports is chosen, in the order Avg, First, Median. If none of these is supported, the
		/// check falls through to the rotation test and then to the base class. The rotation axis
		/// always defaults to Avg, whatever its data type.
		/// </summary>
		internal override string GetDefaultAggregationMethodCore(DataType dataType, bool preferFirstToCount, IDataAxis axis)
		{
			if (axis != null)
			{
				if (axis.Name.EqualsOrdinal("X") || axis.Name.EqualsOrdinal("Y"))
				{
					if (dataType != null && dataType.IsNumeric && Data.DataTableReference != null)
					{
						var registry = Data.DataTableReference.Capabilites.MethodRegistry;
						if (ScatterLayer.AggregationEnabled)
						{
							//Pick another aggregation method that is valid when multiple features or groups are used.
							if (registry.HasMethod("Avg"))
								return "Avg";
							if (registry.HasMethod("First"))
								return "First";
							if (registry.HasMethod("Median"))
								return "Median";
						}
					}
				}
				if (ScatterLayer.MarkerRotationAxis.Equals(axis))
				{
					return "Avg";
				}
			}
			return base.GetDefaultAggregationMethodCore(dataType, preferFirstToCount, axis);
		}

		/// <summary>
		/// Pie chart markers show legend items for the pie's own color and sector size axes. Other
		/// marker classes show the shape, size and rotation axes only when tiled markers are off.
		/// </summary>
		[ProtectedAttribute]
		internal override void GetDefaultLegendItemsForLayer(IList<LegendItem> items)
		{
			base.GetDefaultLegendItemsForLayer(items);
			items.Add(Data.FilteringsLegendItem);
			items.Add(Data.DataTableLegendItem);
			items.Add(Data.MarkingLegendItem);

			if (scatterLayer.MarkerClass == MarkerClass.Chart)
			{
				items.Add(scatterLayer.MarkerByAxis.LegendItem);
				items.Add(scatterLayer.PieMarker.ColorAxis.LegendItem);
				items.Add(scatterLayer.SizeAxis.LegendItem);
				items.Add(scatterLayer.PieMarker.SectorSizeAxis.LegendItem);
				items.Add(scatterLayer.LineConnection.LegendItem);
			}
			else
			{
				items.Add(scatterLayer.MarkerByAxis.LegendItem);
				items.Add(scatterLayer.ColorAxis.LegendItem);

				if (!scatterLayer.IsTiledMarkersOn)
				{
					items.Add(scatterLayer.ShapeAxis.LegendItem);
					items.Add(scatterLayer.SizeAxis.LegendItem);
					items.Add(scatterLayer.MarkerRotationAxis.LegendItem);
				}

				items.Add(scatterLayer.LineConnection.LegendItem);
			}
			AddFilterRuleLegendItem(items);
		}

		/// <summary>
		/// Pie chart markers use the pie marker's details. Every other marker class uses this
		/// layer's own details.
		/// </summary>
		internal override Details GetDetails()
		{
			if (ScatterLayer.MarkerClass == MarkerClass.Chart)
			{
				return ScatterLayer.PieMarker.Details;
			}

			return details;
		}

		/// <summary>
		/// The geocoding columns are always added, whatever the positioning mode. The layer's own
		/// detail columns are added only when they are the ones GetDetails returns.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			IList<IExpressionColumn> columns = base.GetExpressionColumns();
			columns.Add(geocodingXColumn);
			columns.Add(geocodingYColumn);
			columns.Add(geocodingCountColumn);
			ScatterLayer.AddExpressionColumns(columns);
			if (ScatterLayer.MarkerClass != MarkerClass.Chart)
			{
				Details.AddExpressionColumns(columns);
			}
			return columns;
		}

		/// <summary>
		/// Geocoding has to be reconsidered when the marker-by axis data changes or when the
		/// positioning mode changes.
		/// </summary>
		internal override Trigger GetGeocodingConfigurationTriggerCore()
		{
			var geocodingConfigurationTrigger = Trigger.CreatePropertyTrigger(ScatterLayer.MarkerByAxis, Axis.PropertyNames.DataConfiguration);
			var positioningMethodTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.PositioningMethod);

			return Trigger.CreateCompositeTrigger(geocodingConfigurationTrigger,
				positioningMethodTrigger);
		}

		internal override IEnumerable<MapDataSourceColumn> GetGeocodingTableExpectedMapColumnTypes()
		{
			// Only X center and Y center columns are expected from a geocoding table, which
			// matches what ActiveGeocodingTableChangedCore reads.
			return new[] {MapDataSourceColumn.XCenter, MapDataSourceColumn.YCenter};
		}

		internal override DetailsRetriever GetPlotDetailOverride(DetailItem detailItem, DataRowCursorBuilder cursorBuilder)
		{
			return ScatterLayer.GetPlotDetailOverride(detailItem);
		}

		internal override Trigger GetExtentTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ExtentRuntime);
		}

		internal override Trigger GetResetViewExtentTrigger()
		{
			// The view is reset to fit the data again when either axis expression changes or when
			// the positioning mode changes.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(XAxis, Axis.PropertyNames.Expression),
				Trigger.CreatePropertyTrigger(YAxis, Axis.PropertyNames.Expression),
				Trigger.CreatePropertyTrigger(this, PropertyNames.PositioningMethod));
		}

		/// <summary>
		/// Places multiple selections on the first free target, in this order. First comes the
		/// trellis panel axis, if this layer is the map's trellis layer and is not yet trellising.
		/// Then the color axis, then the shape axis. If all of them are in use, nothing happens.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			MapChart map = Context.GetAncestor<MapChart>();
			if (map.TrellisLayerReference != null && map.TrellisLayerReference.Visualization == this && !Trellis.IsTrellising)
			{
				Trellis.TrellisMode = TrellisMode.Panels;
				ApplySelectionsOnAxis(Trellis.PanelAxis);
				return;
			}
			if (ScatterLayer.ColorAxis.PlotExpression.IsEmpty)
			{
				ApplySelectionsOnAxis(ScatterLayer.ColorAxis);
				return;
			}
			if (ScatterLayer.ShapeAxis.PlotExpression.IsEmpty)
			{
				ApplySelectionsOnAxis(ScatterLayer.ShapeAxis);
			}
		}

		internal override void InitLayerVisualizationViewContext(Plot2dViewContext viewContext)
		{
			ScatterLayer.InitViewContext(viewContext);
		}

		internal override void LayoutLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo)
		{
			ScatterLayer.OnLayoutPanel(viewContext, ctx, layoutInfo);
		}

		internal override void LogRendering()
		{
			CorePerformanceCounters.Visualization.IncreaseMapChartMarkerLayerRenderCount();
		}

		internal override void ActivateLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point)
		{
			ScatterLayer.OnActivatePanel(viewContext, ctx, panel, point);
		}

		internal override void MarkLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			// Marking needs this layer's own view. Without it nothing can be marked, so the call
			// returns early.
			DataView2WithHierarchies view = PlotDataModel.View;
			if (view == null)
			{
				return;
			}

			// The mark information is rebuilt around this layer's view and keeps the caller's
			// bounds, marking options and bounding box. The results are then copied back into the
			// caller's object.
			Plot2dMarkInfo newMarkInfo = new Plot2dMarkInfo(view, markInfo.Bounds, markInfo.AlternativeMarking, markInfo.AlongAxisMarking)
			{
				BoundingBox = markInfo.BoundingBox
			};
			ScatterLayer.OnMarkPanel(viewContext, ctx, panel, newMarkInfo);
			markInfo.Update(newMarkInfo);
		}

		internal override void PickNextLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo)
		{
			ScatterLayer.OnPickNextPanel(viewContext, ctx, panel, pickInfo);
		}

		internal override void PickLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo)
		{
			ScatterLayer.OnPickPanel(viewContext, ctx, panel, pickInfo);
		}

		internal override void RenderLayerVisualizationPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows,
			IndexSet highlightedInnerViewRows)
		{
			ScatterLayer.OnRenderPanelHighlight(viewContext, ctx, panel, highlightedPanelRows, highlightedInnerViewRows);
		}

		internal override void RenderLayerVisualizationPanelLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			// When label visibility is None, both label passes are skipped. Otherwise the scatter
			// layer renders labels twice, first with the flag false and then with it true.
			if (LabelVisibility == LabelVisibility.None)
			{
				return;
			}
			ScatterLayer.OnRenderPanelLabels(ctx, panel, false);
			ScatterLayer.OnRenderPanelLabels(ctx, panel, true);
		}

		/// <summary>
		/// Builds the transformation from map coordinates to screen coordinates for this panel, and
		/// records it for the panel before the scatter layer lays out and draws its markers and
		/// labels.
		/// </summary>
		internal override void RenderLayerVisualizationPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			MapChart mapChart = Context.GetAncestor<MapChart>();
			MapChartDataLayer mapChartDataLayer = Context.GetAncestor<MapChartDataLayer>();

			float width = panel.InnerBounds.Width;
			float height = panel.InnerBounds.Height;
			SizeF size = new SizeF(width, height);

			// Maps the current view extent onto the panel's inner width and height.
			Matrix2D topLeftViewTransform = MapChart.CreateRawDeviceTransformation(viewContext.Items.MapChartViewContext.ActualViewExtent, panel.InnerBounds.Width, panel.InnerBounds.Height);

			Matrix2D rawDeviceToGdiMatrix = MapChart.CreateRawDeviceToGdiTransform(panel.InnerBounds.Height);

			//Prepend the matrix that accounts for the different axis scales of the Rendering coordinate systems.
			topLeftViewTransform.PostMultiply(rawDeviceToGdiMatrix);

			//Then prepend the actual translation of the plotting area on the screen.
			topLeftViewTransform.TranslateUnscaled(panel.InnerBounds.Location.X, panel.InnerBounds.Location.Y);

			// Converts marker coordinates from the data layer's projection into the map's
			// projection, and then applies the map transform and the view-to-screen matrix built
			// above.
			var markerCoordinateTransform = new CrsTransformation(mapChartDataLayer.Projection, mapChart.Projection, mapChart.Transform.ToMatrix(), topLeftViewTransform);

			if (PositioningMethod == PositioningMethod.Identifier)
			{
				// In Identifier mode the final argument comes from whether the geocoding
				// configuration is valid. In LongitudeLatitude mode both flags are false.
				var filteredOut = GeocodingConfiguration.IsValid;
				viewContext.Items.AddMapChartLayerViewContext(mapChartDataLayer, panel, new MarkerLayerViewContext(size, markerCoordinateTransform, true, filteredOut));
			}
			else
			{
				viewContext.Items.AddMapChartLayerViewContext(mapChartDataLayer, panel, new MarkerLayerViewContext(size, markerCoordinateTransform, false, false));
			}
			// Labels are laid out before the markers are rendered for this panel.
			ScatterLayer.OnLayoutPanelLabels(viewContext, ctx, panel);
			ScatterLayer.OnRenderPanel(viewContext, ctx, panel);
		}

		/// <summary>
		/// Only the geocoding table is treated specially. For it, a web client never warns, and
		/// other clients warn only for the marker-by axis. All other tables use the base rule.
		/// </summary>
		internal override bool ShowMultipleTablesMismatchWarningsForDataTable(DataTable table, string axisName)
		{
			if (!GeocodingConfiguration.IsConfiguredForGeocoding)
			{
				return base.ShowMultipleTablesMismatchWarningsForDataTable(table, axisName);
			}

			if (table.Equals(GeocodingConfiguration.UsedGeocodingTable))
			{
				// Webclient must ALWAYS mismatch geocoding and academic/commercial must NEVER mismatch "local" axis

				var licenseManager = Context.GetService<LicenseManager>();

				if (licenseManager != null && licenseManager.IsWebClient_BADDESIGN())
				{
					return false;
				}
				return ScatterLayer.MarkerByAxis.Name == axisName;
			}
			else
			{
				return base.ShowMultipleTablesMismatchWarningsForDataTable(table, axisName);
			}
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

		[DoNotUseOutsideAssembly]
		internal override IEnumerable<string> GetUnfitGroupingAxisNames()
		{
			// In Identifier mode the geocoding axis cannot be used for grouping. In the other mode
			// no axis is reported.
			if (PositioningMethod == PositioningMethod.Identifier)
				yield return GeocodingAxis.Name;
		}

		#region IColorRuleVisualization

		bool IColorRuleVisualization.SupportsSetColorOnText => false;

		bool IColorRuleVisualization.SupportsMultipleColorScales => true;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn => false;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis => true;

		/// <summary>
		/// A single coloring, the one on the scatter layer's color axis, is exposed to color rules.
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			yield return ScatterLayer.ColorAxis.Coloring;
		}

		#endregion

		protected internal override bool IsAggregationEnabled()
		{
			return this.ScatterLayer.AggregationEnabled;
		}

		#region Internal Event Handlers

		/// <summary>
		/// Registers two handlers: one for changes of marker class, and one invariant keeper that
		/// repairs the geocoding expressions.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			//These triggers need to be executed on idle time, to control invalidation and other events
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView,
				MarkerClassChanged,
				Trigger.CreatePropertyTrigger(scatterLayer, Visuals.ScatterLayer.PropertyNames.MarkerClass));

			//Instead of keeping track of and synchronizing MapExpressionColumns, just set these expressions 
			eventManager.AddInvariantKeeper((Executor) (() =>
			{
				// The invariant keeper checks whether any geocoding expression refers to a column
				// from another table, or to a column the active geocoding table does not contain.
				// If so, it rebuilds all three expressions from the active table.
				if (ActiveGeocodingTableReference == null)
					return;

				bool fixNeeded = false;
				// Need to check if the expressions are wrong, without the table name
				foreach (MapExpressionColumn mapExpressionColumn in new[] {geocodingXColumn, geocodingYColumn, geocodingCountColumn})
					foreach (QualifiedName qualifiedName in mapExpressionColumn.PlotExpressionParsed.ColumnNamesQualified)
					{
						// A single name of this kind is enough to require the rebuild. The break
						// leaves only the inner loop, but the flag already records the result.
						if (qualifiedName.HasTableName && qualifiedName.TableName != ActiveGeocodingTableReference.Name) // from other table, bad
						{
							fixNeeded = true;
							break;
						}

						string columnName = qualifiedName.Name;
						{
							if (!ActiveGeocodingTableReference.ContainsColumn(columnName)) // from geocoding table, but it's not in the model (not X or Y column...), bad
							{
								fixNeeded = true;
								break;
							}
						}
					}

				if (fixNeeded)
					ActiveGeocodingTableChangedCore(ActiveGeocodingTableReference);
			}), PrivatePropertyNames.FixupGeocodingExpressionsBugGeoc49, Trigger.NeverTrigger); // Never will do - this is supposed to be only a one-time thing.
		}

		/// <summary>
		/// When the marker class changes, the legend visibility of the color axis that is leaving
		/// is copied to the one that is taking over. The legend is then rebuilt, because
		/// GetDefaultLegendItemsForLayer picks different items for pie chart markers.
		/// </summary>
		private void MarkerClassChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			if (scatterLayer.MarkerClass == MarkerClass.Chart)
			{
				scatterLayer.PieMarker.ColorAxis.LegendItem.Visible = scatterLayer.RawColorAxis.LegendItem.Visible;
			}
			else
			{
				scatterLayer.RawColorAxis.LegendItem.Visible = scatterLayer.PieMarker.ColorAxis.LegendItem.Visible;
			}

			List<LegendItem> legendItems = new List<LegendItem>();
			GetDefaultLegendItems(legendItems);
			Legend.Items.SetItems(legendItems);
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Writes the child nodes under the same keys that the deserialization constructor reads.
		/// The positioning method is written under its own property name.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ScatterLayer, scatterLayer);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, details);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingXColumn, geocodingXColumn);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingYColumn, geocodingYColumn);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.GeocodingCountColumn, geocodingCountColumn);
			SerializeProperty(info, context, positioningMethod);
		}

		#endregion

		#region Services

		protected override object GetService(Type serviceType)
		{
			// Color rule hosting is provided by this node, while coloring and rule hosting are
			// delegated to the scatter layer's color axis.
			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}
			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return ScatterLayer.ColorAxis;
			}
			return base.GetService(serviceType);
		}

		#endregion

		#region Configuration

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			// Base properties come first, followed by the marker-specific configurations in a
			// fixed order.
			foreach (IConfigurableProperty property in base.GetConfigurableProperties())
			{
				yield return property;
			}

			yield return VisualizationTransparencyConfiguration.Create(this);
			yield return new MarkerLayerJitteringConfig(this);
			yield return MarkerLayerMarkerByConfiguration.Create(this);
			yield return RotateByConfiguration.Create(this);
			yield return new MarkerLayerMarkerSizeConfig(this);
			yield return MarkerLayerShapeConfiguration.Create(this);
		}

		#endregion

		/// <summary>
		/// Prefers X and Y center columns and falls back to longitude and latitude columns. If
		/// neither pair is found, only the size axis is configured. Either way the layer ends up in
		/// LongitudeLatitude mode.
		/// </summary>
		protected override void AutoConfigureLayerVisualization()
		{
			base.AutoConfigureLayerVisualization();
			DataTable dataTable = Data.DataTableReference;
			if (dataTable == null)
			{
				return;
			}
			DataColumn xColumn, yColumn;
			// If only one center column is found, that lookup fails, and the longitude and
			// latitude search then decides both axes.
			if (TryGetXyCenterColumns(dataTable, out xColumn, out yColumn))
			{
				AutoConfigure(xColumn, yColumn);
			}
			else if (TryGetLongLatColumns(dataTable, out xColumn, out yColumn))
			{
				AutoConfigure(xColumn, yColumn);
			}
			else
			{
				AutoConfigure(null, null);
			}

			PositioningMethod = PositioningMethod.LongitudeLatitude;
		}

		internal override Trigger GetPropertiesTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.PositioningMethod);
		}

		#region Trigger functions

		/// <summary>
		/// The extent must be computed again when the map transform changes, when the data layer
		/// projection changes, when plot values change, when the reset-extent or positioning
		/// properties change, or when the active geocoding table changes.
		/// </summary>
		private static Trigger ExtentTrigger_(DocumentNode node)
		{
			var markerLayer = (MarkerLayerVisualization) node;
			var area =
				Trigger.CreatePropertyTrigger(markerLayer.Context.GetAncestor<MapChart>(),
					new PropertyName[] {MapChart.PropertyNames.Transform});
			var projection =
				Trigger.CreatePropertyTrigger(markerLayer.DataLayer,
					new PropertyName[] {MapChartDataLayer.PropertyNames.Projection});
			var dataChanged = Trigger.CreateCompositeTrigger(markerLayer.PlotDataModel.ValuesTrigger,
				Trigger.CreatePropertyTrigger(markerLayer, LayerVisualization.PropertyNames.ResetViewExtent,
					MarkerLayerVisualization.PropertyNames.PositioningMethod));
			var activeTable = Trigger.CreatePropertyTrigger(markerLayer,
				PropertyNames.ActiveGeocodingTableReference);

			return Trigger.CreateCompositeTrigger(area, projection, dataChanged, activeTable);
		}
		
		/// <summary>
		/// Each trigger function is stored once as a static delegate and shared by every instance
		/// when the relays are created.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ExtentTrigger = ExtentTrigger_;

		/// <summary>
		/// Each of these functions returns a trigger on one property of the scatter layer, so the
		/// relay can raise the matching change on this node.
		/// </summary>
		private static Trigger LabelFontTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.LabelFont);
		}
		
		private static readonly StatelessDependencyDeclarer LabelFontTrigger = LabelFontTrigger_;

		private static Trigger LabelImageSizeTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.LabelImageSize);
		}
		
		private static readonly StatelessDependencyDeclarer LabelImageSizeTrigger = LabelImageSizeTrigger_;

		private static Trigger LabelLayoutTrigger_(DocumentNode node)
		{
			return
				Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
					ScatterLayer.PropertyNames.MarkerLabelLayout);
		}
		
		private static readonly StatelessDependencyDeclarer LabelLayoutTrigger = LabelLayoutTrigger_;

		private static Trigger LabelRenderer_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.ValueRendererSettings);
		}
		
		private static readonly StatelessDependencyDeclarer LabelRendererTrigger = LabelRenderer_;

		private static Trigger LabelVisibilityTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.LabelVisibility);
		}
		
		private static readonly StatelessDependencyDeclarer LabelVisibilityTrigger = LabelVisibilityTrigger_;

		private static Trigger MarkerClassTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.MarkerClass);
		}
		
		private static readonly StatelessDependencyDeclarer MarkerClassTrigger = MarkerClassTrigger_;

		private static Trigger MarkerSizeTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.MarkerSize);
		}
		
		private static readonly StatelessDependencyDeclarer MarkerSizeTrigger = MarkerSizeTrigger_;

		private static Trigger MaxNumberOfLabelsTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.MaxNumberOfLabels);
		}
		
		private static readonly StatelessDependencyDeclarer MaxNumberOfLabelsTrigger = MaxNumberOfLabelsTrigger_;

		private static Trigger ShowEmptyLabelsTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.ShowEmptyLabels);
		}
		
		private static readonly StatelessDependencyDeclarer ShowEmptyLabelsTrigger = ShowEmptyLabelsTrigger_;

		private static Trigger XJitterTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.XJitter);
		}
		
		private static readonly StatelessDependencyDeclarer XJitterTrigger = XJitterTrigger_;

		private static Trigger YJitterTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((MarkerLayerVisualization) node).ScatterLayer,
				ScatterLayer.PropertyNames.YJitter);
		}
		
		private static readonly StatelessDependencyDeclarer YJitterTrigger = YJitterTrigger_;

		#endregion

		/// <summary>
		/// Hides the axis selectors, scales and gridlines, since markers sit on the map rather than
		/// on visible axes. It allows aggregation on both axes and limits the Y axis to a single
		/// expression.
		/// </summary>
		private void InitScatterLayer()
		{
			ScatterLayer.Init();
			ScatterLayer.XAxis.ShowAxisSelector = false;
			ScatterLayer.YAxis.ShowAxisSelector = false;
			ScatterLayer.XAxis.Scale.Visible = false;
			ScatterLayer.YAxis.Scale.Visible = false;
			ScatterLayer.XAxis.Scale.ShowGridlines = false;
			ScatterLayer.YAxis.Scale.ShowGridlines = false;

			ScatterLayer.XAxis.Configuration.SupportsAggregation = true;
			ScatterLayer.YAxis.Configuration.SupportsAggregation = true;
			ScatterLayer.YAxis.Configuration.SupportsMultipleExpressions = false;
		}

		/// <summary>
		/// Relays each setting forwarded to the scatter layer under this node's property name, and
		/// creates the extent runtime property with its dependencies and compute function.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<GeographicExtent> extent)
		{
			CreateEventRelay(PropertyNames.LabelFont, LabelFontTrigger);
			CreateEventRelay(PropertyNames.LabelImageSize, LabelImageSizeTrigger);
			CreateEventRelay(PropertyNames.LabelLayout, LabelLayoutTrigger);
			CreateEventRelay(PropertyNames.LabelRenderer, LabelRendererTrigger);
			CreateEventRelay(PropertyNames.LabelVisibility, LabelVisibilityTrigger);
			CreateEventRelay(PropertyNames.MarkerClass, MarkerClassTrigger);
			CreateEventRelay(PropertyNames.MarkerSize, MarkerSizeTrigger);
			CreateEventRelay(PropertyNames.MaxNumberOfLabels, MaxNumberOfLabelsTrigger);
			CreateEventRelay(PropertyNames.ShowEmptyLabels, ShowEmptyLabelsTrigger);
			CreateEventRelay(PropertyNames.XJitter, XJitterTrigger);
			CreateEventRelay(PropertyNames.YJitter, YJitterTrigger);

			CreateRuntimeProperty(PrivatePropertyNames.ExtentRuntime, out extent, ExtentTrigger, ExtentCompute);
		}

		#region DataArea

		/// <summary>
		/// Each range per feature from the base class is widened by the scatter layer's active
		/// range for that feature, using a union that tolerates invalid ranges.
		/// </summary>
		protected override void GetActiveRanges(Axis target, IList<Range> rangePerFeature, bool usingFeatures, IList<bool> forcePositives)
		{
			base.GetActiveRanges(target, rangePerFeature, usingFeatures, forcePositives);
			for (int i = 0; i < rangePerFeature.Count; i++)
			{
				rangePerFeature[i] = Range.SafeUnion(rangePerFeature[i], ScatterLayer.GetActiveRanges(target, rangePerFeature[i], false));
			}
		}

        #endregion
    }
}
