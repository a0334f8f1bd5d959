/*
 * Maintains the map layers of a map chart and draws its background. The computed XRange and YRange
 * are taken from the first layer and recomputed when the layers change. Event handlers keep XZoom
 * and YZoom inside those ranges and keep the identifier axis expression up to date. Layout calls
 * UpdateView and UpdateViewPadding to choose the visible extent, then stores a MapLayout in
 * viewContext.Items. Render, RenderHighlight, RenderLabels, TryMapPoint and TryMapValues read that
 * layout, and every one except TryMapValues returns early when no layout is stored, so Layout has
 * to run before them. Init stores a MapChartRenderContext, which TryGetInputCursors later reads to
 * build the x and y row cursors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

using Point = Elteno.Dxp.Application.Visuals.MapComponents.Geometries.Point;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Node that represents map background of MapChart.
	/// </summary>
	[Serializable]
	[PersistenceVersion(5, 20)]
	internal sealed class MapBackground : DocumentNode, IMapLayer, IZoomBackground
	{
		/// <summary>
		/// The range computation, rendering, picking and marking all act only through element 0 of
		/// this collection. Any further layers are passed to MapRenderer as a whole collection.
		/// </summary>
		private readonly MapLayerCollection layers;
		/// <summary>
		/// Chooses where marker positions come from. LongitudeLatitude uses the scatter layer's
		/// axis columns, and Identifier uses the MapX and MapY columns of the plot view. New nodes
		/// start with LongitudeLatitude.
		/// </summary>
		private readonly UndoableProperty<PositioningMethod> positioningMethod;
		/// <summary>
		/// A categorical axis whose expression is rewritten by UpdateIdentifierAxis whenever the
		/// background type, the positioning method, the layers or the data relation change.
		/// </summary>
		private readonly CategoricalAxis identifierAxis;
		/// <summary>
		/// User zoom ranges, which start as Range.InvalidRange. RangesChanged and
		/// InternalLayersChanged overwrite them, so a stored zoom is always reset or clipped when
		/// the computed ranges move.
		/// </summary>
		private readonly UndoableProperty<Range> xZoom;
		private readonly UndoableProperty<Range> yZoom;

		/// <summary>
		/// The computed ranges are not serialized. Both constructors rebuild them through
		/// InitRuntimeProperties, so they are always derived fresh from the layers.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Range> xRange;

		[NonSerialized]
		private readonly RuntimeProperty<Range> yRange;

		/// <summary>
		/// The deserialization constructor reads each value under the same property name that
		/// GetObjectData writes. The runtime ranges are recreated after that, not read.
		/// </summary>
		private MapBackground(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, out layers);
			DeserializeProperty(info, context, PropertyNames.PositioningMethod, out positioningMethod);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, out identifierAxis);
			DeserializeProperty(info, context, PropertyNames.XZoom, out xZoom);
			DeserializeProperty(info, context, PropertyNames.YZoom, out yZoom);

			InitRuntimeProperties(out xRange, out yRange);
		}

		/// <summary>
		/// Called when the node is serialized.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The order and the names here must match the deserialization constructor. Layers and
			// Identifier use the private names, and the other properties carry their own names.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Layers, layers);
			SerializeProperty(info, context, positioningMethod);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, identifierAxis);
			SerializeProperty(info, context, xZoom);
			SerializeProperty(info, context, yZoom);
		}

		/// <summary>
		/// Initializes an instance of <see cref="MapBackground"/>.
		/// </summary>
		internal MapBackground()
		{
			// Creates the same set of properties as the deserialization constructor. The zoom
			// ranges start invalid, which UpdateView treats as "no zoom set".
			CreateReadOnlyProperty(PrivatePropertyNames.Layers, new MapLayerCollection(), out layers);
			CreateProperty(PropertyNames.PositioningMethod, out positioningMethod, PositioningMethod.LongitudeLatitude);
			CreateReadOnlyProperty(PrivatePropertyNames.Identifier, new CategoricalAxis("Identifier"), out identifierAxis);
			CreateProperty(PropertyNames.XZoom, out xZoom, Range.InvalidRange);
			CreateProperty(PropertyNames.YZoom, out yZoom, Range.InvalidRange);

			InitRuntimeProperties(out xRange, out yRange);
		}

		/// <summary>
		/// Both ranges share one trigger, so any change that invalidates one also invalidates the
		/// other.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<Range> xRange, out RuntimeProperty<Range> yRange)
		{
			CreateRuntimeProperty(PropertyNames.XRange, out xRange, RangeTrigger, XRangeCompute);
			CreateRuntimeProperty(PropertyNames.YRange, out yRange, RangeTrigger, YRangeCompute);
		}

		private static readonly StatelessDependencyDeclarer RangeTrigger = new StatelessDependencyDeclarer(RangeTrigger_);
		/// <summary>
		/// Recomputes the ranges when the layer list changes, or when any layer's Name, XRange or
		/// YRange changes.
		/// </summary>
		private static Trigger RangeTrigger_(DocumentNode node)
		{
			MapBackground mapBackground = (MapBackground)node;

			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(mapBackground.layers, DocumentNodeListBase<MapLayer>.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(mapBackground.layers, typeof(MapLayer), MapLayer.PropertyNames.Name, MapLayer.PropertyNames.XRange, MapLayer.PropertyNames.YRange)
				);
		}

		private static readonly StatelessPropertyComputer<Range> XRangeCompute = new StatelessPropertyComputer<Range>(XRangeCompute_);

		/// <summary>
		/// Returns the first layer's XRange. With no layers it returns Range.InvalidRange, and any
		/// later layers are ignored.
		/// </summary>
		private static Range XRangeCompute_(DocumentNode node)
		{
			MapBackground map = (MapBackground)node;

			if (map.Layers.Count > 0)
				return map.Layers[0].XRange;

			return Range.InvalidRange;
		}

		private static readonly StatelessPropertyComputer<Range> YRangeCompute = new StatelessPropertyComputer<Range>(YRangeCompute_);

		/// <summary>
		/// Mirrors XRangeCompute_ for the y axis. An empty layer list gives Range.InvalidRange.
		/// </summary>
		private static Range YRangeCompute_(DocumentNode node)
		{
			MapBackground map = (MapBackground)node;

			if (map.Layers.Count > 0)
				return map.Layers[0].YRange;

			return Range.InvalidRange;
		}

		/// <summary>
		/// Gets the x-axis range of the MapChart.
		/// </summary>
		public Range XRange { get { return xRange.Value; } }

		/// <summary>
		/// Gets the y-axis range of the MapChart.
		/// </summary>
		public Range YRange { get { return yRange.Value; } }

		/// <summary>
		/// Gets the map layers of the MapChart.
		/// </summary>
		public MapLayerCollection Layers { get { return layers; } }

		/// <summary>
		/// Not to be used. Gets the Identifier axis of the MapChart.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal CategoricalAxisBase IdentifierAxis { get { return identifierAxis; } }

		/// <summary>
		/// Gets or sets the x-zoom range of the MapChart visualization. It resides between the range XRange and InvalidRange.
		/// </summary>
		public Range XZoom { get { return xZoom.Value; } set { xZoom.Value = value; } }

		/// <summary>
		/// Gets or sets the y-zoom range of the MapChart visualization. It resides between the range YRange and InvalidRange.
		/// </summary>
		public Range YZoom { get { return yZoom.Value; } set { yZoom.Value = value; } }

		/// <summary>
		/// Gets or sets the method used to position the map. 
		/// </summary>
		public PositioningMethod PositioningMethod { get { return positioningMethod.Value; } set { positioningMethod.Value = value; } }

		/// <summary>
		/// Computes the extent to draw. Both outputs start invalid, and if they stay invalid,
		/// Layout builds no MapLayout. With auto zoom on, the extent comes from the data. Otherwise
		/// it comes from XZoom and YZoom, and either way UpdateViewPadding clips and pads the
		/// result.
		/// </summary>
		private void UpdateView(MapChart.MapChartViewContext mapChartViewContext, out Range mapXRange, out Range mapYRange)
		{
			mapXRange = Range.InvalidRange;
			mapYRange = Range.InvalidRange;

			var autoZoomService = Context.GetService<IAutoZoomService>();

			// Auto zoom applies only when the context provides an IAutoZoomService and its
			// AutoZoom flag is set. A missing service falls through to the stored zoom.
			if (autoZoomService != null && autoZoomService.AutoZoom)
			{
				Range newXRange = Range.InvalidRange, newYRange = Range.InvalidRange;

				var mapChart = Context.GetAncestor<MapChart>();

				if (mapChart != null && mapChart.BackgroundType == BackgroundType.Map)
				{
					if (PositioningMethod == PositioningMethod.LongitudeLatitude)
					{
						// If reading the continuous row mappers throws InvalidCastException, the
						// new ranges stay invalid and no auto zoom extent is produced.
						try
						{
							newXRange = XAxis.Continuous.RowMapper.NumericRange;
							newYRange = YAxis.Continuous.RowMapper.NumericRange;
						}
						catch (InvalidCastException) { }
					}
					else
					{
						if (layers.Count > 0)
						{
							var view = Context.GetService<PlotDataModel>().View;

							int rowCount = view.GetRowCount();

							// The sentinels make the first bounding box found replace all four
							// values.
							double minX = double.MaxValue;
							double minY = double.MaxValue;
							double maxX = double.MinValue;
							double maxY = double.MinValue;

							// Takes the union of the bounding boxes of the first layer's
							// geometries for every view row that yields one. For example, boxes
							// X[1,3]Y[2,4] and X[0,2]Y[5,6] give X[0,3] and Y[2,6].
							for (int i = 0; i < rowCount; i++)
							{
								BoundingBox boundingBox = new BoundingBox();
								if (PlotViewRowIndexToGeometryBoundingBox(mapChartViewContext, i, out boundingBox))
								{
									if (boundingBox.X.High >= maxX)
										maxX = boundingBox.X.High;
									if (boundingBox.X.Low <= minX)
										minX = boundingBox.X.Low;
									if (boundingBox.Y.High >= maxY)
										maxY = boundingBox.Y.High;
									if (boundingBox.Y.Low <= minY)
										minY = boundingBox.Y.Low;
								}
							}

							// This test fails only when no row produced a bounding box. In that
							// case the sentinels are untouched and the ranges stay invalid.
							if (minX < double.MaxValue && maxX > double.MinValue && minY < double.MaxValue && maxY > double.MinValue)
							{
								newXRange = new Range(minX, maxX);
								newYRange = new Range(minY, maxY);
							}
						}
					}
				}
				else if (mapChart != null && mapChart.BackgroundType == BackgroundType.CoordinateSystem)
				{
					//only support the first layer
					if (layers.Count > 0)
					{
						// With a coordinate system background, the extent is the filtered bounding
						// box reported by the first layer.
						BoundingBox b = new BoundingBox();
						if (layers[0].GetFilteredBoundingBox(out b))
						{
							newXRange = b.X;
							newYRange = b.Y;
						}
					}
				}

				// Both axes must have a valid range before padding. If only one is valid, nothing
				// is drawn.
				if (newXRange.IsValidRange && newYRange.IsValidRange)
				{
					UpdateViewPadding(newXRange, newYRange, out mapXRange, out mapYRange);
				}
			}
			else //not auto zoom, use x and y zoom
			{
				// Without auto zoom, the stored zoom is used only when both axes are valid.
				// RangesChanged normally keeps the zoom equal to the computed ranges.
				if (XZoom.IsValidRange && YZoom.IsValidRange)
				{
					UpdateViewPadding(XZoom, YZoom, out mapXRange, out mapYRange);
				}
			}
		}

		/// <summary>
		/// Does nothing when there are no layers. Otherwise it forces LongitudeLatitude positioning
		/// and, when the visualization has a data table, binds the scatter axes to the best x and y
		/// columns. With a coordinate system background it also gives the feature layer's color
		/// axis an aggregating expression.
		/// </summary>
		internal void AutoConfigure()
		{
			if (layers.Count == 0)
				return;

			PositioningMethod = PositioningMethod.LongitudeLatitude;

			var table = Context.GetService<VisualizationData>().DataTableReference;
			if (table == null)
				return;

			// The set compares columns by reference. Each chosen column is added to it so the y
			// search cannot pick the column already used for x.
			var columnsFoundSoFar = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			// The map x center column is preferred. The strict longitude search is only a
			// fallback, and the same pattern applies to y with latitude.
			DataColumn xCenterColumn = table.Columns.FindMapXCenterColumn(columnsFoundSoFar);

			if (xCenterColumn == null)
			{
				xCenterColumn = MarkerLayerVisualization.FindLongitudeColumnStrict(table.Columns, columnsFoundSoFar);
			}

			if (xCenterColumn != null)
			{
				columnsFoundSoFar.Add(xCenterColumn);
				XAxis.AxisMode = AxisMode.Continuous;
				XAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(xCenterColumn.QualifiedName);
			}

			DataColumn yCenterColumn = table.Columns.FindMapYCenterColumn(columnsFoundSoFar);

			if (yCenterColumn == null)
			{
				yCenterColumn = MarkerLayerVisualization.FindLatitudeColumnStrict(table.Columns, columnsFoundSoFar);
			}

			if (yCenterColumn != null)
			{
				columnsFoundSoFar.Add(yCenterColumn);
				YAxis.AxisMode = AxisMode.Continuous;
				YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(yCenterColumn.QualifiedName);
			}

			var mapChart = Context.GetAncestor<MapChart>();

			if (mapChart != null && mapChart.BackgroundType == BackgroundType.CoordinateSystem)
			{
				// A new, empty exclusion set is passed here, so the columns chosen for x and y are
				// not excluded from the numeric column search.
				DataColumn numericColumn = ColumnCategories.FindNumericColumn(table, new HashSet<DataColumn>());
				FeatureLayer featureLayer = FindFeatureLayer();

				if (numericColumn != null && featureLayer != null)
				{
					featureLayer.ColorAxis.PlotExpression = Visualization.GetAutoConfigureAggregatingExpression(numericColumn, table, featureLayer.ColorAxis);
				}
			}
		}

		/// <summary>
		/// Try to map the screen point of the layout to a MapX/MapY point in the geocoding coordinate system.
		/// </summary>
		/// <param name="viewContext">The container for the view state associated with the scatter chart.</param>
		/// <param name="screenPoint">The screen point.</param>
		/// <param name="geoPoint">The geocoding point.</param>
		/// <returns>The status.</returns>
		public bool TryMapPoint(Plot2dViewContext viewContext, PointF screenPoint, out Point geoPoint)
		{
			// geoPoint is assigned before the early return so the out parameter is always set,
			// even when the method returns false.
			geoPoint = new Point(0.0, 0.0);

			var layout = viewContext.Items.MapLayout;

			if (layout == null)
				return false;

			// screenPoint is expected relative to the panel's inner area. OnPickPanel and
			// OnMarkPanel subtract InnerBounds.Location before calling.
			geoPoint = layout.PixelPointToGeoPoint(screenPoint);

			return true;
		}

		/// <summary>
		/// Declares internal event handlers.
		/// </summary>
		/// <param name="eventManager">The event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			MapChart mapChart = Context.GetAncestor<MapChart>();

			// The chart-level triggers (color axis expression, data table reference, background
			// type) are registered only when a MapChart ancestor exists.
			if (mapChart != null)
            {
				//changing plot expression on the color axis, or changing the data table or his back, or change of background type
                eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ColorAxisChanged,
                    Trigger.CreateSubTreeTrigger(mapChart, typeof(ColorAxis), Axis.PropertyNames.Expression),
					Trigger.CreatePropertyTrigger(mapChart.Data, VisualizationData.PropertyNames.DataTableReference),
					Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.BackgroundType)
					);
            }

			//changing layer expression, changing layer data table or his back, changing the amount of layers
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ColorAxisChanged,
					Trigger.CreateSubTreeTrigger(Layers, typeof(MapLayer), MapLayer.PropertyNames.DataTable),
					Trigger.CreatePropertyTrigger(Layers, DocumentNodeListBase<MapLayer>.PropertyNames.Items)
					);

			//changing PositioningMethod
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, PositioningMethodChanged,
				Trigger.CreatePropertyTrigger(this, PropertyNames.PositioningMethod)
			);

			//changing layer data table relation
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, RelationChanged,
				Trigger.CreateSubTreeTrigger(this, typeof(MapLayer), MapLayer.PropertyNames.DataRelation));

			//Changing x, y range, x rezoom, y rezoom
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, RangesChanged,
				Trigger.CreatePropertyTrigger(this, PropertyNames.XRange, PropertyNames.YRange, PropertyNames.XZoom, PropertyNames.YZoom)
			);

			// A change to the layer list or to a layer name clips the zoom against the recomputed
			// ranges.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, InternalLayersChanged,
				Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(Layers, DocumentNodeListBase<MapLayer>.PropertyNames.Items), Trigger.CreateSubTreeTrigger(Layers, typeof(MapLayer), MapLayer.PropertyNames.Name))
			);
		}

		/// <summary>
		/// When a computed range changes, the matching zoom is reset to the full range. Changes to
		/// XZoom or YZoom also reach this handler, but they match neither branch and are ignored.
		/// </summary>
		private void RangesChanged(DocumentNode node, PropertyName changedProperty)
		{
			if (changedProperty == PropertyNames.XRange)
			{
				xZoom.Value = XRange;
			}
			else if (changedProperty == PropertyNames.YRange)
			{
				yZoom.Value = YRange;
			}
		}

		/// <summary>
		/// This handler, PositioningMethodChanged and RelationChanged all do the same work: they
		/// rebuild the identifier axis expression.
		/// </summary>
		private void ColorAxisChanged(DocumentNode node, PropertyName changedProperty)
		{
			UpdateIdentifierAxis();
		}

		private void PositioningMethodChanged(DocumentNode node, PropertyName changedProperty)
		{
			UpdateIdentifierAxis();
		}

		private void RelationChanged(DocumentNode node, PropertyName changedProperty)
		{
			UpdateIdentifierAxis();
		}

		/// <summary>
		/// Zoom range is not to be wider than the x, y range.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="changedProperty">The property changed.</param>
		private void InternalLayersChanged(DocumentNode node, PropertyName changedProperty)
		{
			// Keeps the zoom inside the map range. For example, XZoom [2,8] with XRange [5,20]
			// becomes [5,8]. An invalid zoom or range falls back to XRange.
			Range newXZoom = XZoom.IsValidRange && XRange.IsValidRange
				? Range.Intersection(XZoom, XRange)
				: XRange;

			// If the intersection is valid but empty, as when XZoom [30,40] meets XRange [5,20],
			// the zoom is reset to the whole range.
			if (newXZoom.IsValidRange && newXZoom.IsEmptyRange) //if zoom range is beside the map, no zoom
				xZoom.Value = XRange;
			else
				xZoom.Value = newXZoom;

			Range newYZoom = YZoom.IsValidRange && YRange.IsValidRange
				? Range.Intersection(YZoom, YRange)
				: YRange;

			if (newYZoom.IsValidRange && newYZoom.IsEmptyRange) //if zoom range is beside the map, no zoom
				yZoom.Value = YRange;
			else
				yZoom.Value = newYZoom;
		}

		/// <summary>
		/// Returns the x axis of the ancestor MapChart's scatter layer, or null when there is no
		/// MapChart ancestor. The AutoConfigure, Init and validation code reads properties of this
		/// axis.
		/// </summary>
		public ScaleAxis XAxis
		{
			get
			{
				MapChart mapChart = Context.GetAncestor<MapChart>();

				if (mapChart != null)
					return mapChart.ScatterLayer.XAxis;

				return null;
			}
		}

		/// <summary>
		/// Returns the y counterpart of XAxis, taken from the same scatter layer, and is null under
		/// the same condition.
		/// </summary>
		public ScaleAxis YAxis
		{
			get
			{
				MapChart mapChart = Context.GetAncestor<MapChart>();

				if (mapChart != null)
					return mapChart.ScatterLayer.YAxis;

				return null;
			}
		}

		/// <summary>
		/// Clips the requested range to the computed range, then widens it by two steps in total.
		/// For example, with XRange [0,10]: a request of [2,5] becomes [2-step, 5+step], [0,5]
		/// becomes [0, 5+2·step], and [5,10] becomes [5-2·step, 10].
		/// </summary>
		private void UpdateViewPadding(Range newXRange, Range newYRange, out Range viewXRange, out Range viewYRange)
		{
			const double smallStep = 0.0001388888888888889; // 500 milli arc second to ensure we can zoom in closely and still display both map and markers

			Range intersectedXRange = Range.Intersection(newXRange, XRange);
			Range intersectedYRange = Range.Intersection(newYRange, YRange);

			// The low edge is tested first. When the clipped range touches both ends of XRange,
			// only the high side is extended.
			if (intersectedXRange.Low == XRange.Low)
				intersectedXRange = new Range(intersectedXRange.Low, intersectedXRange.High + 2 * smallStep);
			else if (intersectedXRange.High == XRange.High)
				intersectedXRange = new Range(intersectedXRange.Low - 2 * smallStep, intersectedXRange.High);
			else
				intersectedXRange = new Range(intersectedXRange.Low - smallStep, intersectedXRange.High + smallStep);

			if (intersectedYRange.Low == YRange.Low)
				intersectedYRange = new Range(intersectedYRange.Low, intersectedYRange.High + 2 * smallStep);
			else if (intersectedYRange.High == YRange.High)
				intersectedYRange = new Range(intersectedYRange.Low - 2 * smallStep, intersectedYRange.High);
			else
				intersectedYRange = new Range(intersectedYRange.Low - smallStep, intersectedYRange.High + smallStep);

			viewXRange = intersectedXRange;
			viewYRange = intersectedYRange;
		}

		/// <summary>
		/// An identifier is needed for a coordinate system background or for Identifier
		/// positioning. If the first layer shares the chart's data table, rows match by RowId().
		/// Otherwise the layer supplies a column relation expression. In every other case the axis
		/// gets the empty categorical expression.
		/// </summary>
		private void UpdateIdentifierAxis()
		{
			MapChart mapChart = Context.GetAncestor<MapChart>();

			if ((mapChart != null && mapChart.BackgroundType == BackgroundType.CoordinateSystem) || PositioningMethod == PositioningMethod.Identifier)
			{
				if (layers.Count > 0)
				{
					if (mapChart != null && layers[0].DataTable == mapChart.Data.DataTableReference)
					{
						// This branch sets the textual Expression, while the other branches assign
						// a parsed PlotExpression.
						identifierAxis.Expression = "<RowId()>";
					}
					else
					{
						identifierAxis.PlotExpression = layers[0].GetColumnRelationExpression();
					}
				}
				else
				{
					identifierAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
				}
			}
			else
				identifierAxis.PlotExpression = PlotExpressionParsed.EmptyCategorical;
		}

		#region Implementation of ILayer

		/// <summary>
		/// Builds the render context for this pass and stores it in viewContext.Items, where
		/// TryGetInputCursors reads the columns and the SkipRowMapping flag.
		/// </summary>
		void IMapLayer.Init(Plot2dViewContext viewContext)
		{
			var renderConfiguration = new MapChartRenderContext();

			// Don't need to map rows to markers (layers[0].DataTable == mapChart.Data.DataTableReference) in this case, markers are positioned based on an identifier
			// Will also avoid missing rows warning.
			var mapChart = Context.GetAncestor<MapChart>();
			// With SkipRowMapping set, TryGetInputCursors returns false, so no per-row x and y
			// cursors are built for an interactive map.
			renderConfiguration.SkipRowMapping = mapChart != null && mapChart.BackgroundType == BackgroundType.InteractiveMap;

			switch (PositioningMethod)
			{
				case PositioningMethod.LongitudeLatitude:
					// For longitude and latitude positioning, markers read the same columns that
					// are bound to the scatter layer's x and y axes.
					renderConfiguration.XColumn = XAxis.Column;
					renderConfiguration.YColumn = YAxis.Column;
					break;

				case PositioningMethod.Identifier:
					// For identifier positioning, the columns named MapX and MapY are looked up in
					// the chart's plot view. If there is no view, the columns are not set here.
					if (mapChart != null && mapChart.PlotDataModel.View != null)
					{
						IDataColumn dataColumn;
						mapChart.PlotDataModel.View.TryGetColumn("MapX", out dataColumn);
						renderConfiguration.XColumn = dataColumn;

						IDataColumn dataColumn1;
						mapChart.PlotDataModel.View.TryGetColumn("MapY", out dataColumn1);
						renderConfiguration.YColumn = dataColumn1;
					}
					break;
			}

			viewContext.Items.MapRenderContext = renderConfiguration;
		}

		/// <summary>
		/// Grows the rectangle by one unit on every side. For example, (0,0,100,50) becomes
		/// (-1,-1,102,52), so points on the border edge are still accepted.
		/// </summary>
		internal static RectangleF GetExtendedBounds(RectangleF bounds)
		{
			// Extending the affecting bounds to automatically accept partial draws.
			RectangleF extendedBounds = bounds;
			extendedBounds.Inflate(1, 1);
			return extendedBounds;
		}

		/// <summary>
		/// Delegates to the first layer. UpdateView calls this only after checking that layers is
		/// not empty.
		/// </summary>
		private bool PlotViewRowIndexToGeometryBoundingBox(MapChart.MapChartViewContext mapChartViewContext, int rowIndex, out BoundingBox boundingBox)
		{
			return Layers[0].PlotViewRowIndexToGeometryBoundingBox(mapChartViewContext, rowIndex, out boundingBox);
		}

		/// <summary>
		/// Builds the subset of this panel's rows, converted to map rows, that are also in the
		/// first layer's current selection. The subset is null when there is no layer or data
		/// table. The pick position is then converted to a geo point and passed to the first layer.
		/// </summary>
		internal void OnPickPanel(Plot2dViewContext viewContext, Plot2dPanel panel, Plot2dPickInfo pickInfo, bool editLabelPositionsMode)
		{
			MapLayer layer = Layers.Count > 0 ? Layers[0] : null;
			IndexSet intersection = null;
			PointF pixelPoint;
			Point geoPoint;

			if (layer != null && layer.DataTable != null)
			{
				// Markers to merge (geoSelectionOfMapRows)
				IndexSet viewRows = panel.Rows;
				IndexSet mapRows = MapDataModel.ConvertViewRowsToMapRows(viewRows, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List).AsWritable().AsWritable();
				// Current selection (geoSelectionOfMapRows)
				DataSelection dataSelection = MapRenderer.GetSelection(layer);
				mapRows.And(dataSelection.GetSelection(layer.DataTable).AsIndexSet()); // Intersection isn't necessary, but don't mind
				intersection = mapRows;
			}

			// Makes the position relative to the panel's inner area. For example, a pick at
			// (120,80) with InnerBounds at (20,30) gives (100,50).
			pixelPoint = new PointF(pickInfo.Position.X - panel.InnerBounds.Location.X, pickInfo.Position.Y - panel.InnerBounds.Location.Y);

			if (TryMapPoint(viewContext, pixelPoint, out geoPoint))
			{
				MapLayout layout = viewContext.Items.MapLayout;

				Layers[0].OnPickPanel(viewContext, panel, pickInfo, intersection, geoPoint, layout, editLabelPositionsMode);
			}
		}

		/// <summary>
		/// Converts the mark outline and the corners of its bounding box into geo coordinates.
		/// Outline points that cannot be mapped are dropped, and the first layer is called only
		/// when both corners map.
		/// </summary>
		internal void OnMarkPanel(Plot2dViewContext viewContext, Plot2dPanel panel, Plot2dMarkInfo markInfo)
		{
			MapLayer layer = Layers.Count > 0 ? Layers[0] : null;
			IndexSet intersection = null;
			ChunkedList<Point> geoMarkPath;
			Point geoMarkStart, geoMarkEnd;
			bool startResult, endResult;

			if (layer != null && layer.DataTable != null)
			{
				IndexSet viewRows = panel.Rows;
				IndexSet mapRows = MapDataModel.ConvertViewRowsToMapRows(viewRows, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List).AsWritable();
				DataSelection dataSelection = MapRenderer.GetSelection(layer);
				mapRows.And(dataSelection.GetSelection(layer.DataTable).AsIndexSet()); // Intersection isn't necessary, but don't mind
				intersection = mapRows;
			}

			geoMarkPath = new ChunkedList<Point>();

			// Each outline point is made relative to the panel's inner area, the same way as the
			// pick position.
			foreach (PointF point in markInfo.Bounds)
			{
				Point geoPoint;

				if (TryMapPoint(viewContext, new PointF(point.X - panel.InnerBounds.Location.X, point.Y - panel.InnerBounds.Location.Y), out geoPoint))
					geoMarkPath.Add(geoPoint);
			}

			startResult = TryMapPoint(viewContext, new PointF(markInfo.BoundingBox.Left - panel.InnerBounds.Location.X, markInfo.BoundingBox.Top - panel.InnerBounds.Location.Y), out geoMarkStart);
			endResult = TryMapPoint(viewContext, new PointF(markInfo.BoundingBox.Right - panel.InnerBounds.Location.X, markInfo.BoundingBox.Bottom - panel.InnerBounds.Location.Y), out geoMarkEnd);

			if (startResult && endResult)
			{
				// Min and Max put the two mapped corners in order, whatever direction the
				// pixel-to-geo mapping gives each axis.
				Layers[0].OnMarkPanel(panel, markInfo, intersection, geoMarkPath, new BoundingBox(Math.Min(geoMarkEnd.X, geoMarkStart.X), Math.Min(geoMarkEnd.Y, geoMarkStart.Y), Math.Max(geoMarkEnd.X, geoMarkStart.X), Math.Max(geoMarkEnd.Y, geoMarkStart.Y)));
			}
		}

		/// <summary>
		/// Clears the labels rendered so far, then builds and stores a MapLayout only when there is
		/// a layer, a feature layer and a valid extent. Otherwise nothing is assigned to
		/// viewContext.Items.MapLayout here.
		/// </summary>
		void ILayer.Layout(Plot2dViewContext viewContext, RenderContext ctx, SizeF size)
		{
			// The cast requires the view context to be a MapChartViewContext. Any other type
			// throws InvalidCastException.
			var mapChartViewContext = (MapChart.MapChartViewContext)viewContext;
			mapChartViewContext.RenderedLabels.Clear();

			var featureLayer = FindFeatureLayer();

			if (Layers.Count > 0 && featureLayer != null)
			{
				// The fill color, border color and line width of the layout all come from the
				// feature layer's generic styling.
				Color backgroundColor = featureLayer.Color;
				Color borderColor = featureLayer.GetGenericBorderColor();
				float baseLineWidth = featureLayer.GetGenericWidth();

				Range mapXRange, mapYRange;
				UpdateView(mapChartViewContext, out mapXRange, out mapYRange);

				if (mapXRange.IsValidRange && mapYRange.IsValidRange)
				{
					var layout = new MapLayout(new BoundingBox(mapXRange, mapYRange), size, backgroundColor, borderColor, baseLineWidth);

					MapChart mapChart = Context.GetAncestor<MapChart>();
					MapLayer layer = Layers.Count > 0 ? Layers[0] : null;

					// With a coordinate system background, the empty color of the feature layer color axis is what represents the background of the map.
					// It can be no color so the background plate is used (the back layer), or it can be a color for areas that don't have any data.
					if (mapChart != null && mapChart.BackgroundType == BackgroundType.CoordinateSystem && layer != null)
					{
						layout.FeatureLayer = featureLayer;
						layout.EmptyColor = featureLayer.ColorAxis.Coloring.EmptyColor;
					}
					else
						layout.EmptyColor = backgroundColor;

					viewContext.Items.MapLayout = layout;
				}
			}
		}

		private FeatureLayer FindFeatureLayer()
		{
			MapChart mapChart = Context.GetAncestor<MapChart>();
			if (mapChart != null)
				return mapChart.FindFeatureLayer();

			return null;
		}

		/// <summary>
		/// Draws the map rows of the panel through MapRenderer. It first checks for a stored layout
		/// and a first layer with data, and warns about one-to-many mapping with a coordinate
		/// system background.
		/// </summary>
		void ILayer.Render(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
        {
            MapLayout layout = viewContext.Items.MapLayout;

            if (layout == null)
				return;

			var mapChart = Context.GetAncestor<MapChart>();
			MapLayer layer = Layers.Count > 0 ? Layers[0] : null;
			
			if (layer == null || layer.DataTable == null)
				return;

			if (mapChart.BackgroundType == BackgroundType.CoordinateSystem && layer.IsOneToManyMapping(panel))
			{
				viewContext.PlotIssues.Report(Elteno.Dxp.Application.Properties.Resources.MapChartOneToOneMissingWarningTitle, Elteno.Dxp.Application.Properties.Resources.MapChartOneToOneMissingWarningMessage, SeverityRank.Warning);
			}

			// The graphics transform is saved and restored in finally, so the translation to the
			// panel origin never leaks into later layers, even when rendering throws.
			var transform = ctx.Graphics.Transform;

			try
			{
				// Panel rows are view rows. They are converted to the first layer's map rows
				// through its paired map and view index lists.
				IndexSet mapRows = MapDataModel.ConvertViewRowsToMapRows(panel.Rows, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List);
				ctx.Graphics.TranslateTransform(panel.InnerBounds.X, panel.InnerBounds.Y);

				MapRenderer mapRenderer = new MapRenderer(layout, Layers, panel, mapChart.GetUnmarkedColorEffect(viewContext.ContainerBox), mapChart.MarkedColorEffect, mapChart.GetMarkedOutlineColorEffect(viewContext.ContainerBox));
				// The false argument marks this as the normal pass. RenderHighlight passes true
				// for the same renderer call.
				mapRenderer.Render(viewContext, ctx, mapRows, false, mapChart.BackgroundType == BackgroundType.InteractiveMap, mapChart.EditLabelPositionsMode);
			}
			finally
			{
				ctx.Graphics.Transform = transform;
			}
		}

		/// <summary>
		/// Restricts the highlight to rows that belong to this panel, and draws nothing when that
		/// leaves no map rows or the highlight itself is empty.
		/// </summary>
		void ILayer.RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlight)
		{
			MapLayout layout = viewContext.Items.MapLayout;

            if (layout == null)
				return;

			MapLayer layer = Layers.Count > 0 ? Layers[0] : null;

			MapChart mapChart = Context.GetAncestor<MapChart>();
			if (layer != null && layer.DataTable != null)
			{
				IndexSet mapRows = MapDataModel.ConvertViewRowsToMapRows(IndexSet.And(highlight, panel.Rows), layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List);

				if (mapRows.Count > 0 && highlight.Count > 0)
				{
					MapRenderer mapRenderer = new MapRenderer(layout, Layers, panel, mapChart.GetUnmarkedColorEffect(viewContext.ContainerBox), mapChart.MarkedColorEffect, mapChart.GetMarkedOutlineColorEffect(viewContext.ContainerBox));					

					var transform = ctx.Graphics.Transform;

					try
					{
						ctx.Graphics.TranslateTransform(panel.InnerBounds.X, panel.InnerBounds.Y);
						// The rows are drawn first, then the highlight, then the labels, so later
						// passes paint over earlier ones.
						mapRenderer.Render(viewContext, ctx, mapRows, true, mapChart.BackgroundType == BackgroundType.InteractiveMap, mapChart.EditLabelPositionsMode);
						mapRenderer.RenderHighlight(ctx, mapRows);
						mapRenderer.RenderLabels(viewContext, ctx, mapRows);
					}
					finally
					{
						ctx.Graphics.Transform = transform;
					}
				}
			}
		}

		/// <summary>
		/// Labels are drawn in this pass only for a coordinate system background, with the same
		/// panel translation used by Render.
		/// </summary>
		void ILayer.RenderLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel)
		{
			MapLayer layer = Layers[0];
			MapLayout layout = viewContext.Items.MapLayout;

			if (layout == null)
				return;

			MapChart mapChart = Context.GetAncestor<MapChart>();
			if (mapChart.BackgroundType != BackgroundType.CoordinateSystem || layer == null || layer.DataTable == null)
				return;

			IndexSet mapRows = MapDataModel.ConvertViewRowsToMapRows(panel.Rows, layer, layer.MapAndViewIndexes.MapRows.List, layer.MapAndViewIndexes.ViewRows.List);
			var renderer = new MapRenderer(layout, Layers, panel, mapChart.GetUnmarkedColorEffect(viewContext.ContainerBox), mapChart.MarkedColorEffect, mapChart.GetMarkedOutlineColorEffect(viewContext.ContainerBox));

			var transform = ctx.Graphics.Transform;

			try
			{
				ctx.Graphics.TranslateTransform(panel.InnerBounds.X, panel.InnerBounds.Y);
				renderer.RenderLabels(viewContext, ctx, mapRows);
			}
			finally
			{
				ctx.Graphics.Transform = transform;
			}
		}

		/// <summary>
		/// The layer takes part in drawing only while IsConfigurationValid holds.
		/// </summary>
		bool ILayer.IsActive
		{
			get
			{
				return IsConfigurationValid();
			}
		}

		/// <summary>
		/// Requires at least one layer and a MapChart ancestor. With a map background, longitude
		/// and latitude positioning needs a data table and two single continuous axes, while
		/// identifier positioning defers to the first layer's column check. A coordinate system
		/// background also defers to that check.
		/// </summary>
		private bool IsConfigurationValid()
		{
			if (Layers.Count == 0)
				return false;

			MapChart mapChart = Context.GetAncestor<MapChart>();
			
			if (mapChart == null)
				return false;

			if (mapChart.BackgroundType == BackgroundType.Map)
			{
				if (PositioningMethod == PositioningMethod.LongitudeLatitude)
				{
					return Layers[0].DataTable != null && XAxis.AxisMode == AxisMode.Continuous && XAxis.PlotExpression.IsSingle && YAxis.AxisMode == AxisMode.Continuous && YAxis.PlotExpression.IsSingle;
				}
				else if (PositioningMethod == PositioningMethod.Identifier)
				{
					return Layers[0].ValidateColumns();
				}
			}
			else if (mapChart.BackgroundType == BackgroundType.CoordinateSystem)
			{
				return Layers[0].ValidateColumns();
			}

			// Any other background type, or a positioning method other than the two handled, makes
			// the configuration invalid.
			return false;
		}

		/// <summary>
		/// Returns false when there is no layout or render context, or when row mapping is skipped.
		/// It creates numeric cursors only when both the x and y columns are known.
		/// </summary>
		bool IMapLayer.TryGetInputCursors(Plot2dViewContext viewContext, DataRowCursorBuilder cursorBuilder, out ExpressionCursor<double> x, out ExpressionCursor<double> y)
		{
			x = null;
			y = null;

			MapChartRenderContext mapChartRenderContext = viewContext.Items.MapRenderContext;
			if (viewContext.Items.MapLayout == null || mapChartRenderContext == null || mapChartRenderContext.SkipRowMapping)
				return false;

			if (mapChartRenderContext.XColumn != null && mapChartRenderContext.YColumn != null)
			{
				x = cursorBuilder.CreateNumeric(mapChartRenderContext.XColumn);
				y = cursorBuilder.CreateNumeric(mapChartRenderContext.YColumn);

				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Converts a geo value to panel pixels, offset by the bounds origin, and rejects points
		/// outside the bounds grown by one unit. For example, a mapped point (10.4,20.6) with
		/// bounds at (5,5) becomes (15.4,25.6), which rounds to (15,26) unless keepPrecision is
		/// set.
		/// </summary>
		bool IMapLayer.TryMapValues(RectangleF bounds, MapLayout mapLayout, Plot2dViewContext viewContext, bool keepPrecision, double xVal, double yVal, out float x, out float y)
		{
			// Transform the map point to screen coordinates.
			PointF mappedPoint = mapLayout.GeoPointToPixelPoint(new Point(xVal, yVal));
			mappedPoint.X += bounds.X;
			mappedPoint.Y += bounds.Y;

			// Discard point that is outside the visible plot bounds.
			if (!GetExtendedBounds(bounds).Contains(mappedPoint))
			{
				// The out values are zeroed on rejection so callers always receive assigned
				// coordinates.
				x = 0;
				y = 0;

				return false;
			}

			if (keepPrecision)
			{
				x = mappedPoint.X;
				y = mappedPoint.Y;
			}
			else
			{
				x = (float)Math.Round(mappedPoint.X);
				y = (float)Math.Round(mappedPoint.Y);
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Property names of the MapBackground class.
		/// </summary>
		new public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Positioning method.
			/// </summary>
			public static readonly PropertyName PositioningMethod = CreatePropertyName("PositioningMethod");
			/// <summary>
			/// X range name which is read only.
			/// </summary>
			public static readonly PropertyName XRange = CreatePropertyName("XRange");
			/// <summary>
			/// Y range name which is read only.
			/// </summary>
			public static readonly PropertyName YRange = CreatePropertyName("YRange");

			/// <summary>
			/// X zoom range.
			/// </summary>
			public static readonly PropertyName XZoom = CreatePropertyName("XZoom");
			/// <summary>
			/// Y zoom range.
			/// </summary>
			public static readonly PropertyName YZoom = CreatePropertyName("YZoom");
		}

		/// <summary>
		/// These names are used only to create and serialize the read-only Layers and Identifier
		/// properties, and are not exposed outside the class.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Layers = CreatePropertyName("Layers");
			public static readonly PropertyName Identifier = CreatePropertyName("Identifier");
		}
	}
}
