/*
 * Handles hit-testing, keyboard pick navigation, highlight drawing and mark-selection building for
 * a single box element of a box plot. Pick tests a device point against outliers first, then
 * against areas without markers, then against the whole box, and returns a PickedItem. PickNext
 * moves that item to a neighbouring element, area or outlier. SetPickNextInfo and
 * GetBoxAreaPickMarker turn a picked item into a PickResult whose selections come from
 * MarkContext, which gathers area ranges and outliers into a filter expression or a base-table
 * selection. All of these read the element's rowCountInfo to skip empty areas, its measures for
 * data ranges and its device mappers for geometry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;

/// <summary>
/// Contains the BoxPlot visual and its members.
/// </summary>
namespace Elteno.Dxp.Application.Visuals {

	/// <summary>
	/// Shows a box plot.
	/// </summary>
	/// <remarks>
	/// A box plot -- also referrered to as a Box-and-Whisker plot -- shows the range of values across a set of categories, and provides statistical
	/// information about those values. Immediately, a box plot shows the ranges of values such that outliers and potential grouping are made clear.
	/// It incorporates the mean, median, quartiles, and maximimum/minimum values on a single chart that makes it easy to compare one box plot against another.
	/// </remarks>
	public sealed partial class BoxPlot : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IColorAxis, IXyAxes {
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal sealed partial class BoxAreaDefinition {
			private readonly string representation;
			/// <summary>
			/// Names of the statistical measures at the bottom and top of the area; GetRectangle
			/// and AreaRange look them up in the element's measures to get its y range.
			/// </summary>
			private readonly string lowerMeasure;
			private readonly Operator lowerOperator;
			private readonly string upperMeasure;
			private readonly Operator upperOperator;
			/// <summary>
			/// True for areas whose values are drawn as individual outlier markers; picking and
			/// navigation then target single outliers in the element's outliers map instead of the
			/// whole area.
			/// </summary>
			private readonly bool containsMarkers;
			/// <summary>
			/// Separates unions of other areas from base areas; GetClosestArea only iterates
			/// NonCompositeAreas, so composite areas never compete when matching a y value.
			/// </summary>
			private readonly bool isCompositeArea;
		}

		#region BoxElement
		/// <summary>
		/// Internal class for use in the BoxPlot class.
		/// </summary>
		internal partial class BoxElement {
			#region Public Methods
			/// <summary>
			/// Returns a value indicating whether this box element intersects the given rectangle.
			/// </summary>
			/// <param name="bounds">The device bounds to check for intersection with this element's device bounds.</param>
			/// <returns>Returns true if the given bounds intersects this box element; otherwise false.</returns>
			public bool IntersectsBox(RectangleF bounds) {
				// Only the x extent is compared, so any rectangle that overlaps the box
				// horizontally counts, whatever its vertical position. For example, a box spanning
				// x 40 to 60 intersects bounds with Left 55 and Right 90.
				return
					this.xDeviceRangeBox.Low <= bounds.Right &&
					this.xDeviceRangeBox.High >= bounds.Left;
			}

			/// <summary>
			/// Returns a value indicating whether this box element intersects the given rectangle.
			/// </summary>
			/// <param name="bounds">The device bounds to check for intersection with this element's device bounds.</param>
			/// <returns>Returns true if the given bounds intersects this box element; otherwise false.</returns>
			public bool IntersectsCategory(RectangleF bounds) {
				// MakePositive puts Low at or below High; without it a reversed category axis
				// would yield an inverted range and the overlap test below would fail.
				RangeF xCategoryRange = this.boxPlotPanelLayout.XDeviceMapper.MapCategoryToDeviceRange(this.XCategoryIndex).MakePositive();

				// Compares against the full category slot rather than the narrower box, so a
				// rectangle in the gap beside a box still matches its category.
				return
					xCategoryRange.Low <= bounds.Right &&
					xCategoryRange.High >= bounds.Left;
			}

			/// <summary>
			/// Sets the provided array with elements to use for picking.
			/// </summary>
			/// <param name="boxPlot">Reference to a BoxPlot.</param>
			/// <param name="item">Reference to a picked item.</param>
			/// <param name="info">The details about where to go next.</param>
			/// <param name="scatterView">The scatter plot view or null to include all rows.</param>
			/// <param name="baseSelectionsOnScatterPlotView">A flag indicating whether selections should be based on the <paramref name="scatterView"/> or not.
			/// If this is true but <paramref name="scatterView"/> is null the box plot's scatter plot view will be used instead.</param>
			public void SetPickNextInfo(BoxPlot boxPlot, PickedItem item, Plot2dPickNextInfo info, DataView2WithHierarchies scatterView, bool baseSelectionsOnScatterPlotView) {
				// An outlier becomes a one-row result in scatter-view row space; a box area
				// becomes a pick marker with selections. If neither is set, info.Result is left
				// untouched.
				if (item.Outlier != null) {
					IndexSet indexSet = new IndexSet(scatterView.GetRowCount(), false);
					int rowIndex;
					// A row index at or beyond the scatter view's row count is replaced by -1, so
					// it is skipped by the check below instead of being added to the index set.
					if(item.Outlier.ScatterViewRowIndex >= indexSet.Capacity) {
						rowIndex = -1;
					} else {
						rowIndex = item.Outlier.ScatterViewRowIndex;
					}
					// When no valid row is found, no result is set, and the caller keeps whatever
					// info.Result already held.
					if(rowIndex >= 0) {
						indexSet.AddIndex(rowIndex);
						info.Result = new PickResult(indexSet);
					}
				} else if(item.BoxAreaDefinition != null) {
					BoxAreaPickMarker pickMarker = this.GetBoxAreaPickMarker(boxPlot, item.BoxAreaDefinition, scatterView, baseSelectionsOnScatterPlotView);
					info.Result = new PickResult(pickMarker);
				}
			}

			public BoxAreaPickMarker GetBoxAreaPickMarker(BoxPlot boxPlot, BoxAreaDefinition boxAreaDefinition, DataView2WithHierarchies scatterView, bool baseSelectionOnScatterPlotView) {
				// Computed before the interactivity check because a non-interactive element still
				// needs a visible highlight.
				RectangleF highlightRectangle = this.GetHighlightRectangle(boxAreaDefinition);

				// Non-interactive elements return empty base and marking selections and a false
				// all-marked flag, so clicking them can outline the area but marks nothing.
				if(!this.interactive) {
					Selection emptySelection = Selection.CreateEmpty();
					return new BoxAreaPickMarker(this, emptySelection, emptySelection, false, highlightRectangle);
				}

				DataTable rootTable = scatterView.GetRootTable();

				MarkContext markContext = new MarkContext(baseSelectionOnScatterPlotView, scatterView, this);
				// Adding the area updates the context's all-marked flag, which is passed to the
				// marker at the end.
				markContext.AddAreaToMarking(boxAreaDefinition);

				Selection baseTableSelection, markingSelection;

				// In scatter-view mode one selection serves as both the base and the marking
				// selection. It is built by evaluating the filter over the scatter view and
				// mapping the rows back to the root table.
				if(baseSelectionOnScatterPlotView) {
					string statement = markContext.GetScatterPlotViewExpression();

					IndexSet baseTableIndexSet = BoxPlot.GetBaseTableIndexSetFromViewStatement(rootTable.Context, scatterView, statement);

					baseTableSelection = Selection.CreateFromIndexSet(baseTableIndexSet, rootTable);
					markingSelection = baseTableSelection;
				} else {
					// In the other mode the area query over the root table is narrowed twice. The
					// base selection also uses the marking category selection when there is one,
					// and the marking selection uses the highlighting category selection.
					Selection areaSelection = markContext.GetBaseTableSelection(boxPlot);
					Selection markingCategorySelection = this.MarkingCategorySelection(boxPlot);

					baseTableSelection = markingCategorySelection != null ? areaSelection.And(markingCategorySelection) : areaSelection;
					Selection highlightingCategorySelection = this.HighlightingCategorySelection(boxPlot);

					markingSelection = areaSelection.And(highlightingCategorySelection);
				}

				var aggregatedView = boxPlot.BoxPlotAggregatedView;
				// A one-element index set over the aggregated view's rows, holding only this
				// element's aggregated row, so the marking selection is tied to this box's
				// category.
				var aggIndexSet = new IndexSet(aggregatedView.GetRowCount(), new[] { aggregatedViewRowIndex });
				markingSelection = Selection.CreateWithIndexSet(
					markingSelection,
					aggIndexSet,
					aggregatedView.GetLowLevelId());

				return new BoxAreaPickMarker(this, baseTableSelection, markingSelection, markContext.AllItemsInSelectionAreMarked, highlightRectangle);
			}

			internal PickedItem Pick(BoxPlot boxplot, Plot2dViewContext viewContext, Plot2dPickInfo pickInfo, DataView2WithHierarchies scatterView, bool baseSelectionsOnScatterPlotView) {
				// Outliers are checked first, so a marker drawn over a box area wins over that
				// area.
				var yRowMapper = this.boxPlotPanelLayout.Plot.yAxis.Continuous.RowMapper;
				PointF devicePosition = pickInfo.Position;

				// Check if the device position intersects any outlier.
				foreach(var area in BoxAreaDefinition.MarkerAreas) {
					// The outlier area's highlight rectangle includes half a marker of vertical
					// padding. It serves as a cheap pre-test before each outlier's HitBounds is
					// checked.
					RectangleF outlierBox = this.GetHighlightRectangle(area);
					if(outlierBox.Contains(devicePosition)) {
						foreach(Outlier outlier in this.outliers[area]) {
							if(outlier.HitBounds.Contains(devicePosition)) {
								return new PickedItem(this, area, outlier);
							}
						}
					}
				}

				// Check if the device position intersects any area without markers.
				foreach(BoxAreaDefinition area in BoxAreaDefinition.AllAreas.Where((area) => (!area.ContainsMarkers))) {
					// Empty areas are skipped even when the point lies inside their rectangle,
					// because there is nothing to pick.
					if(!rowCountInfo.IsEmpty(area)) {
						if(this.GetRectangle(area).Contains(pickInfo.Position)) {
							return new PickedItem(this, area);
						}
					}
				}

				// Check if the device position intersects pick area
				RectangleF pickArea = GetRectangle(BoxAreaDefinition.Full);
				// Only this fallback path stores a marker in pickInfo; the earlier returns give
				// just the PickedItem.
				pickArea.Inflate(3, 3);		// make it a little thicker to increase click sensitivity
				if(pickArea.Contains(devicePosition)) {
					if(!rowCountInfo.IsEmpty(BoxAreaDefinition.Full)) {
						BoxAreaPickMarker marker = this.GeneratePickMarker(
							boxplot,
							viewContext,
							BoxAreaDefinition.Full,
							baseSelectionsOnScatterPlotView,
							scatterView);

						pickInfo.SetResult(marker);
						return new PickedItem(this, BoxAreaDefinition.Full);
					}
				}
				return null;
			}

			internal void RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx, BoxAreaDefinition boxAreaDefinition) {
				// Outlines the padded highlight rectangle in the container box colour instead of
				// filling it, so the box underneath stays visible.
				RectangleF rect = this.GetHighlightRectangle(boxAreaDefinition);
				ctx.DrawRectangle(viewContext.ContainerBox.Color, rect);
			}

			internal void RenderLocalHighlight(Plot2dViewContext viewContext, RenderContext ctx, RectangleF bounds) {
				var panel = this.boxPlotPanelLayout.Panel;
				// The clip keeps the outline from spilling outside the panel when the rectangle
				// reaches its edge.
				using(ctx.UseClip(panel.OuterBounds)) {
					ctx.DrawRectangle(viewContext.ContainerBox.Color, bounds);
				}
				// handle coloring for any comparison comparisonCircle
				if(this.comparisonCircle == null) {
					return;
				}
				// Only the first panel area keyed by a BoxPlotComparisonCircles is used as the
				// clip for the circle highlight; with none, no circle highlight is drawn.
				var comparisonCircleAreaAndDraw = panel.PanelAreas.Where((panelArea) => panelArea.Key is BoxPlotComparisonCircles).ToList();
				if(comparisonCircleAreaAndDraw.Count == 0) {
					return;
				}
				RectangleF comparisonClip = comparisonCircleAreaAndDraw[0].Value.DrawArea.OuterBounds;
				using(ctx.UseClip(comparisonClip)) {
					this.comparisonCircle.DrawHighlight(ctx, viewContext.ContainerBox);
				}
			}

			internal PickedItem PickNext(PickedItem current, Plot2dPickNextInfo info) {
				// For None and Down the Y axis's reversal decides the direction; for any other
				// direction the X axis's reversal does.
				bool yFlipped =
					info.Direction == PickDirection.None || info.Direction == PickDirection.Down
					? this.boxPlotPanelLayout.Plot.YAxis.Reversed
					: this.boxPlotPanelLayout.Plot.XAxis.Reversed;

				if(info.Direction == PickDirection.Left || info.Direction == PickDirection.Right) {
					// Right on a normal axis, or Left on a reversed one, asks the layout for the
					// neighbour in the device-left sense.
					bool deviceLeft = (info.Direction == PickDirection.Right && !yFlipped)
						|| (info.Direction == PickDirection.Left && yFlipped);
					
					BoxElement boxElement = this.boxPlotPanelLayout.GetNextBoxElementHorizontally(this, deviceLeft);
					// The layout returns this same element when there is no neighbour, and the
					// current pick is then kept.
					if(boxElement == this) {
						return current;
					}
					return boxElement.PickNextHorizontal(current);
				}

				// Only None with an unreversed axis, or Down with a reversed one, moves to higher
				// values; every other vertical case moves lower.
				bool higher = (info.Direction == PickDirection.None && !yFlipped)
					|| (info.Direction == PickDirection.Down && yFlipped);

				return this.PickNextVertical(current, higher);
			}

			private Selection MarkingCategorySelection(BoxPlot boxPlot) {
				DataView2WithHierarchies aggregatedView = (DataView2WithHierarchies)boxPlot.BoxPlotAggregatedView;
				PlotDataConfiguration aggregatedConfiguration = boxPlot.AggregatedViewConfiguration;

				// A one-row index set in aggregated-view space, holding this element's aggregated
				// row, which is turned into a selection of the element's category.
				var indexSet = new IndexSet(aggregatedView.GetRowCount(), false);
				indexSet.AddIndex(this.AggregatedViewRowIndex);

				string ignoredMessage;
				// The fallback message is discarded. The result can be null, and callers check for
				// that before intersecting with it.
				return boxPlot.CreateSymbolicSelectionWithIndexSetFallback(
					aggregatedView,
					indexSet,
					aggregatedConfiguration,
					out ignoredMessage);
			}

			private Selection HighlightingCategorySelection(BoxPlot boxPlot) {
				DataView2WithHierarchies aggregatedView = (DataView2WithHierarchies)boxPlot.BoxPlotAggregatedView;
				PlotDataConfiguration aggregatedConfiguration = boxPlot.AggregatedViewConfiguration;

				var indexSet = new IndexSet(aggregatedView.GetRowCount(), false);
				indexSet.AddIndex(this.AggregatedViewRowIndex);

				// Same single-row input as MarkingCategorySelection, but converted with the
				// highlight variant, which is used to narrow the marking selection in
				// GetBoxAreaPickMarker.
				return boxPlot.CreateSymbolicSelectionForHighlight(
					aggregatedView,
					indexSet,
					aggregatedConfiguration);
			}
			#endregion

			#region Private Helpers
			private void AddDetail(IPlotDetails marker, string measure, Formatting statisticalMeasureFormatting, DataView2 statisticalMeasuresView) {
				// The measure name is the detail's label and its formatted value is the text; the
				// value is read from the statistics view for this element.
				string formattedValue = BoxPlotStatisticsTable.GetFormattedMeasureValue(statisticalMeasuresView, statisticalMeasureFormatting, measure, this);
				marker.Details.Add(new TextPlotDetail(measure, formattedValue, 100));
			}

			private void DrawBoxArea(RenderContext renderContext, bool showHistogram, BoxAreaDefinition boxAreaDefinition) {
				ColorInfo color = this.color;

				// A marked area gets the layout's marked effect, and any other area gets the
				// unmarked effect, so both states take their look from the layout.
				if(this.IsAreaMarked(boxAreaDefinition)) {
					color = this.boxPlotPanelLayout.MarkedEffect.ApplyEffect(color);
				} else {
					color = this.boxPlotPanelLayout.UnmarkedEffect.ApplyEffect(color);
				}

				if(showHistogram) {
					// With a histogram shown, the fill is lightened further by a factor of 1.6 so
					// the histogram stays readable on top of it.
					color = color.MakeLightColor(1.6f);
				}

				RectangleF rect = this.GetRectangle(boxAreaDefinition);
				renderContext.FillRectangle(color, rect);
			}

			private ColorInfo GetColorAdjustedForTransparency(ColorInfo color) {
				// Scales the colour's transparency by the plot-wide Transparency setting.
				return color.MultiplyTransparency(this.boxPlotPanelLayout.Plot.Transparency);
			}

			private RectangleF GetHighlightRectangle(BoxAreaDefinition boxAreaDefinition) {
				RectangleF boxRectangle = this.GetRectangle(boxAreaDefinition);

				// Two pixels of padding on every side so the outline sits just outside the filled
				// shape.
				Margins margins = new Margins(2);
				if(boxAreaDefinition == BoxAreaDefinition.UpperOutliers || boxAreaDefinition == BoxAreaDefinition.LowerOutliers) {
					float markerSize = this.boxPlotPanelLayout.MarkerSize;
					// Outlier areas are padded vertically by half the marker size, rounded up, so
					// markers centred on the area's ends fall inside. For example, a marker size
					// of 7 gives a top and bottom margin of 4, while the sides keep 2.
					margins.Top = (int) Math.Ceiling(markerSize / 2);
					margins.Bottom = margins.Top;
				}

				boxRectangle.Location = new PointF(boxRectangle.Left - margins.Left, boxRectangle.Top - margins.Top);
				boxRectangle.Size = new SizeF(boxRectangle.Size.Width + margins.Horizontal, boxRectangle.Size.Height + margins.Vertical);
				return boxRectangle;
			}

			private RectangleF GetRectangle(BoxAreaDefinition boxAreaDefinition) {
				// A null definition gives an empty rectangle, which contains no point and adds
				// nothing to a union.
				if(boxAreaDefinition == null) {
					return RectangleF.Empty;
				}

				if(
					boxAreaDefinition == BoxAreaDefinition.UpperFarOutValues || 
					boxAreaDefinition == BoxAreaDefinition.UpperOutsideValues ||
					boxAreaDefinition == BoxAreaDefinition.Q3 || boxAreaDefinition == BoxAreaDefinition.Q2 ||
					boxAreaDefinition == BoxAreaDefinition.LowerOutsideValues || boxAreaDefinition == BoxAreaDefinition.LowerFarOutValues
				) {
					string lowerMeasure = boxAreaDefinition.LowerMeasure;
					double low = this.Measures.GetMeasureValue(lowerMeasure);

					string upperMeasure = boxAreaDefinition.UpperMeasure;
					double high = this.Measures.GetMeasureValue(upperMeasure);

					// A missing measure (NaN) or a bottom above the top yields an empty rectangle,
					// so the area is neither drawn nor hit.
					if(double.IsNaN(low) || double.IsNaN(high) || low > high) {
						return RectangleF.Empty;
					}

					// The upper outside band is capped at the upper measure of the far-out band,
					// and the lower band below is raised to that band's lower measure. This stops
					// the two bands from overlapping.
					if(boxAreaDefinition == BoxAreaDefinition.UpperOutsideValues) {
						string upperLowerMeasure = BoxAreaDefinition.UpperFarOutValues.UpperMeasure;
						high = Math.Min(high, this.Measures.GetMeasureValue(upperLowerMeasure));
					}
					if(boxAreaDefinition == BoxAreaDefinition.LowerOutsideValues) {
						string lowerUpperMeasure = BoxAreaDefinition.LowerFarOutValues.LowerMeasure;
						low = Math.Max(low, this.Measures.GetMeasureValue(lowerUpperMeasure));
					}

					// Spans the box's full x range; CreateValidRectangle receives the two mapped y
					// values in data order, and a reversed axis can flip them in device space.
					return CreateValidRectangle(this.xDeviceRangeBox.Low, this.xDeviceRangeBox.High, this.yDeviceMapper.MapToDevice(low), this.yDeviceMapper.MapToDevice(high));
				} else if(boxAreaDefinition == BoxAreaDefinition.UpperWhisker || boxAreaDefinition == BoxAreaDefinition.LowerWhisker) {
					// Whiskers are a narrow rectangle of WhiskerWidth centred on the box's x
					// midpoint, running between the area's two measures.
					float xMiddle = this.xDeviceRangeBox.Midpoint;
					float whiskerWidth = this.WhiskerWidth;

					return CreateValidRectangle(xMiddle - whiskerWidth/2, xMiddle + whiskerWidth/2, this.MapToDevice(boxAreaDefinition.LowerMeasure), this.MapToDevice(boxAreaDefinition.UpperMeasure));
				} else if(boxAreaDefinition == BoxAreaDefinition.Box) {
					RectangleF rect = CreateUnionRectangle(
						this.GetRectangle(BoxAreaDefinition.Q3), 
						this.GetRectangle(BoxAreaDefinition.Q2));

					// When the quartiles coincide, the box has zero height; it is given a height
					// of 1 so it stays visible and hittable, unless the element is empty.
					if(rect.Height <= 0.0f && !IsEmpty) {
						rect.Size = new SizeF(rect.Width, 1);
					}

					return rect;
				} else if(boxAreaDefinition == BoxAreaDefinition.BoxAndWhiskers) {
					// The composite areas below are built recursively as unions of base areas, so
					// each one covers every part it is made of.
					return CreateUnionRectangle(
						this.GetRectangle(BoxAreaDefinition.Box),
						CreateUnionRectangle(
							this.GetRectangle(BoxAreaDefinition.LowerWhisker),
							this.GetRectangle(BoxAreaDefinition.UpperWhisker)));
				} else if(boxAreaDefinition == BoxAreaDefinition.UpperOutliers) {
					return CreateUnionRectangle(
						this.GetRectangle(BoxAreaDefinition.UpperFarOutValues),
						this.GetRectangle(BoxAreaDefinition.UpperOutsideValues));
				} else if(boxAreaDefinition == BoxAreaDefinition.LowerOutliers) {
					return CreateUnionRectangle(
						this.GetRectangle(BoxAreaDefinition.LowerFarOutValues),
						this.GetRectangle(BoxAreaDefinition.LowerOutsideValues));
				} else if(boxAreaDefinition == BoxAreaDefinition.Full) {
					return CreateUnionRectangle(
						this.GetRectangle(BoxAreaDefinition.BoxAndWhiskers),
						CreateUnionRectangle(
							this.GetRectangle(BoxAreaDefinition.LowerOutliers),
							this.GetRectangle(BoxAreaDefinition.UpperOutliers)));
				} else {
					// Any definition not listed above throws, so a new area must be handled here
					// before it is drawn or picked.
					throw new NotImplementedException(Localization.FormatInvariant("Unknown box area definition {0}.", boxAreaDefinition));
				}
			}

			private bool IsAreaMarked(BoxAreaDefinition boxAreaDefinition) {
				// An area counts as marked as soon as any one of its rows is marked.
				return this.rowCountInfo.HasAnyMarkedRow(boxAreaDefinition);
			}

			private float MapToDevice(string measure) {
				double value = this.Measures.GetMeasureValue(measure);
				return this.yDeviceMapper.MapToDevice(value);
			}

			private PickedItem PickNextHorizontal(PickedItem previousPicked) {
				BoxAreaDefinition area = previousPicked.BoxAreaDefinition;
				Outlier outlier = previousPicked.Outlier;

				// Moving sideways from a plain area keeps that same area when it has rows here.
				// Otherwise the midpoint of the area's range on the previous element is matched to
				// the closest area on this one.
				if(outlier == null && area != null) {
					// We picked an area on this element, but no outlier is available.

					// Moving horizontally, we pick the area if the area is not empty
					if(!rowCountInfo.IsEmpty(area)) {
						return new PickedItem(this, area);
					}

					double y = new AreaRange(previousPicked.Element.measures, area).DataRange.Midpoint;
					BoxAreaDefinition closestArea = this.GetClosestArea(y);
					return new PickedItem(this, closestArea);
				}

				// Try to pick an outlier if there is any.
				if(outlier != null) {
					// An outlier maps to whichever area on this element holds its y value; in a
					// marker area the nearest outlier at any other value is chosen, and that
					// outlier can be null.
					BoxAreaDefinition outlierArea = this.GetClosestArea(outlier.YValue);
					if(outlierArea != null) {
						if(!outlierArea.ContainsMarkers) {
							return new PickedItem(this, outlierArea);
						}

						Outlier closestOutlier = this.GetClosestOutlier(outlierArea, outlier.YValue, (d) => true);
						return new PickedItem(this, outlierArea, closestOutlier);						
					}
				}

				// Reached when no area or outlier could be matched, so the pick stays where it
				// was.
				return previousPicked;
			}

			private Outlier GetClosestOutlier(BoxAreaDefinition boxAreaDefinition, double y, Func<double, bool> valueIsValidForConsideration) {
				IList<Outlier> outliersInArea = this.outliers[boxAreaDefinition];

				// An area without outliers returns null at once.
				if(outliersInArea.Count == 0) {
					return null;
				}

				Outlier closestOutlier = null;
				double bestYDiff = double.MaxValue;
				foreach(Outlier outlier in outliersInArea) {
					if(valueIsValidForConsideration(outlier.YValue)) {
						double yDiff = Math.Abs(outlier.YValue - y);
						// A distance of zero is skipped, so an outlier at exactly y, including the
						// current one, is never picked again; on a tie the earlier outlier wins.
						// For example, with y 10 and outliers 8, 10 and 13, the 10 is skipped and
						// 8 (distance 2) beats 13 (distance 3).
						if(yDiff < bestYDiff && yDiff > 0) {
							closestOutlier = outlier;
							bestYDiff = yDiff;
						}
					}
				}

				return closestOutlier;
			}
			private Outlier GetClosestOutlierOnlyLowerValues(BoxAreaDefinition boxAreaDefinition, double y) {
				// Keeps only outliers strictly below y, so the scan moves down.
				return GetClosestOutlier(boxAreaDefinition, y, (d) => d < y);
			}

			private Outlier GetClosestOutlierOnlyHigherValues(BoxAreaDefinition boxAreaDefinition, double y) {
				// Keeps only outliers strictly above y, so the scan moves up.
				return GetClosestOutlier(boxAreaDefinition, y, (d) => d > y);
			}

			private BoxAreaDefinition GetClosestArea(double y) {
				// Only one match should be possible because area ranges should not overlap
				AreaRange highestArea = null;
				AreaRange lowestArea = null;

				// Only non-empty base areas count; the first one whose range holds y is returned,
				// while the highest and lowest ranges are tracked as fallbacks.
				foreach(BoxAreaDefinition area in BoxAreaDefinition.NonCompositeAreas) {
					if(!rowCountInfo.IsEmpty(area)) {
						AreaRange areaRange = new AreaRange(measures, area);
						if(areaRange.Contains(y)) {
							return area;
						}
						if(highestArea == null || highestArea.DataRange.High < areaRange.DataRange.High) {
							highestArea = areaRange;
						}
						if(lowestArea == null || lowestArea.DataRange.Low > areaRange.DataRange.Low) {
							lowestArea = areaRange;
						}
					}
				}
				// A y above the Max measure falls back to the highest area, and any other miss
				// falls back to the lowest. For example, y 120 with Max 100 gives the top area,
				// and y −5 gives the bottom one.
				if(y > measures.GetMeasureValue("Max")) {
					if(highestArea != null) {
						return highestArea.Definition;
					}
					return null;
				}
				if(lowestArea != null) {
					return lowestArea.Definition;
				}
				return null;
			}

			private PickedItem PickNextVertical(PickedItem previous, bool higher) {
				// If we are picking an outlier we can pick within the same box area.
				if (previous.Outlier != null) {
					Outlier outlier;
					if (higher) {
						outlier = this.GetClosestOutlierOnlyHigherValues(previous.BoxAreaDefinition, previous.Outlier.YValue);
					} else {
						outlier = this.GetClosestOutlierOnlyLowerValues(previous.BoxAreaDefinition, previous.Outlier.YValue);
					}

					if(outlier != null) {
						return new PickedItem(this, previous.BoxAreaDefinition, outlier);
					}
				}

				// We could not pick an outlier (or we might not be on an outlier).
				// Pick the next area.
				BoxAreaDefinition nextArea = this.GetNextVerticalBoxAreaDefinition(previous.BoxAreaDefinition, higher);
				// With no non-empty area further in that direction, the previous pick is kept, so
				// navigation stops at the end.
				if(nextArea == null) {
					return previous;
				}
				
				// If the next area can contain outliers, try to pick it.
				if(nextArea.ContainsMarkers) {
					// Entering a marker area picks the outlier nearest its entry edge: its low
					// bound when moving up, its high bound when moving down. If no outlier
					// qualifies, the item is built with a null outlier.
					AreaRange nextAreaRange = new AreaRange(measures, nextArea);
					Outlier closestOutlier;

					if(higher) {
						closestOutlier = this.GetClosestOutlierOnlyHigherValues(nextArea, nextAreaRange.DataRange.Low);
					} else {
						closestOutlier = this.GetClosestOutlierOnlyLowerValues(nextArea, nextAreaRange.DataRange.High);
					}

					return new PickedItem(this, nextArea, closestOutlier);
				}

				return new PickedItem(this, nextArea);
			}

			private BoxAreaDefinition GetNextVerticalBoxAreaDefinition(BoxAreaDefinition boxAreaDefinition, bool higher) {
				// VerticalPickOrder is walked forwards for lower values and in reverse for higher
				// ones.
				IEnumerable<BoxAreaDefinition> pickOrder = BoxAreaDefinition.VerticalPickOrder;

				if(higher) {
					pickOrder = pickOrder.Reverse();
				}

				List<BoxAreaDefinition> pickOrderList = pickOrder.ToList();				
				// IndexOf returns -1 for an area not in the order, so the search then starts at
				// index 0 and returns the first non-empty area.
				int indexStartingFirstNonEmptyAreaAfterCurrent = pickOrderList.IndexOf(boxAreaDefinition) + 1;
				for(int i = indexStartingFirstNonEmptyAreaAfterCurrent; i < pickOrderList.Count; i++) {
					BoxAreaDefinition candidateArea = pickOrderList[i];
					if(!rowCountInfo.IsEmpty(candidateArea)) {
						return candidateArea;
					}
				}

				return null;
			}
			#endregion

			#region MarkContext helper class
			/// <summary>
			/// Gathers the areas and outliers of one marking operation. In scatter-view mode it
			/// builds filter expressions over the scatter view, and otherwise it builds a query
			/// selection over the root table.
			/// </summary>
			internal class MarkContext {
				private readonly bool markingOnScatterView;
				private readonly DataTable rootDataTable;
				private readonly BoxElement boxElement;

				private readonly List<string> scatterViewExpressions;
				private readonly List<AreaRange> markedAreas;
				/// <summary>
				/// Sized to the scatter view's row count; it collects outlier row indices for
				/// GetOutlierIndexSet.
				/// </summary>
				private readonly IndexSetBuilder indexSetBuilder;

				private Selection baseTableSelection;
				private bool allItemsInSelectionAreMarked;
				private bool hasOutliers;

				public MarkContext(bool markingOnScatterView, DataView2WithHierarchies scatterView, BoxElement boxElement) {
					this.markingOnScatterView = markingOnScatterView;
					this.rootDataTable = scatterView.GetRootTable();
					this.boxElement = boxElement;

					this.scatterViewExpressions = new List<string>();
					this.baseTableSelection = Selection.CreateEmpty();
					// Starts as true and is only ANDed afterwards, so it stays true until an added
					// area or outlier has unmarked rows.
					this.allItemsInSelectionAreMarked = true;
					this.indexSetBuilder = new IndexSetBuilder(scatterView.GetRowCount());
					this.markedAreas = new List<AreaRange>();
				}

				public bool AllItemsInSelectionAreMarked { get { return this.allItemsInSelectionAreMarked; } }
				public BoxElement BoxElement { get { return this.boxElement; } }
				public List<AreaRange> MarkedAreas { get { return this.markedAreas; } }
				public bool IsEmpty {
					get {
						// Any added outlier makes the context non-empty in either mode; otherwise
						// emptiness depends on what the current mode has collected.
						if(this.hasOutliers) {
							return false;
						}
						if(this.markingOnScatterView) {
							return this.scatterViewExpressions.Count == 0;
						}
						return this.baseTableSelection.IsEmpty();
					}
				}

				public void AddAreaToMarking(BoxAreaDefinition boxAreaDefinition) {
					this.allItemsInSelectionAreMarked = this.allItemsInSelectionAreMarked && this.boxElement.rowCountInfo.HasOnlyMarkedRows(boxAreaDefinition);

					AreaRange area = new AreaRange(this.boxElement.measures, boxAreaDefinition);
					this.markedAreas.Add(area);

					if(this.markingOnScatterView) {
						// Scatter-view expressions refer to the view's [Y] column, while the
						// root-table query uses the element's own Y expression, pretty-printed.
						this.scatterViewExpressions.Add(area.GetSelectionExpression("[Y]"));
					} else {
						string expression = area.GetSelectionExpression(this.boxElement.YExpression.AsValidatedColumnExpression.PrettyPrint());
						// Each added area is ORed into the running selection, so the result covers
						// the union of all areas added.
						this.baseTableSelection = this.baseTableSelection.Or(Selection.CreateFromQuery(expression, this.rootDataTable));
					}
				}

				public void AddOutlierToMarking(Outlier outlier) {
					this.indexSetBuilder.AddIndex(outlier.ScatterViewRowIndex);
					this.allItemsInSelectionAreMarked = this.allItemsInSelectionAreMarked && outlier.Marked;
					this.hasOutliers = true;
				}

				public string GetScatterPlotViewExpression() {
					// With no area expressions the filter is the constant FALSE, which matches no
					// rows.
					string scatterViewExpression = "FALSE";

					if(this.scatterViewExpressions.Count > 0) {
						string balancedScatterViewExpression = Selection.BuildBalancedExpression(this.scatterViewExpressions, " OR ");
						StringBuilder sb = new StringBuilder();
						int trellisFeatureIndex = this.boxElement.boxPlotPanelLayout.Panel.TrellisFeatureIndex;
						// Holds the opening parenthesis until a first condition is written, then
						// becomes the AND joiner. For example, trellis index 2 and category 5 give
						// ((Feature_TRELLIS_FEATURE_MAP = 2) AND (X_Category = 5)) AND (expr), and
						// category 5 alone gives ((X_Category = 5)) AND (expr).
						string willNeedParensToJoinIfXCat = "(";
						if(trellisFeatureIndex != -1) {
							sb.Append(willNeedParensToJoinIfXCat);
							sb.AppendFormat("({0} = {1})", "Feature_TRELLIS_FEATURE_MAP", trellisFeatureIndex);
							willNeedParensToJoinIfXCat = " AND ";
						}
						if(this.boxElement.HasXCategories) {
							sb.Append(willNeedParensToJoinIfXCat);
							sb.AppendFormat("({0} = {1})", "X_Category", this.boxElement.XCategoryIndex);
						}
						if(sb.Length > 0) {
							sb.Append(") AND (");
							sb.Append(balancedScatterViewExpression);
							sb.Append(')');
							scatterViewExpression = sb.ToString();
						} else {
							// Without trellis or category conditions the balanced area expression
							// is used on its own.
							scatterViewExpression = balancedScatterViewExpression;
						}
					}

					return scatterViewExpression;
				}

				public Selection GetBaseTableSelection(BoxPlot boxplot) {
					Selection selection = this.baseTableSelection;
					// An empty area selection is returned as is; otherwise it is narrowed to this
					// element's category whenever a category selection exists.
					if(!selection.IsEmpty()) {
						Selection categorySelection = this.boxElement.MarkingCategorySelection(boxplot);
						if(categorySelection != null) {
							selection = categorySelection.And(selection);
						}
					}
					return selection;
				}

				public IndexSet GetOutlierIndexSet() {
					// Builds the index set of all outlier rows added so far, in scatter-view row
					// space.
					return this.indexSetBuilder.Build();
				}
			}
			#endregion
		}
		#endregion
	}
}
