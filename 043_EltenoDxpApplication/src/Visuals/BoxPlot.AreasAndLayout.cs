using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A Box Plot of the current analysis and calculations on the rows. 
	/// The Box Plot is often used to show the spread of a measure over a 
	/// sample divided into groups (categories). The Box Plot can also be used to visually compare 
	/// statistical summaries of measures for different groups. A Box Plot must have 
	/// either a numerical X-axis, or a categorical X-axis and a numerical Y-axis, but can optionally have both 
	/// a numerical X-axis and a numerical Y-axis.
	/// </summary>
	public sealed partial class BoxPlot : TrellisVisualization, IColorAxis, IXyAxes, IFittingModelHost, IColorRuleVisualization
	{
		/// <summary>
		/// These are the boxes that might be created by a box plot. Many of these are composite areas, for example the LowerOutliers area is a composite of the LowerOutsideValues and LowerFarOutValues areas.
		/// Note that while many of these are used for ScatterView filters, the compositions are not, since that causes redundant filtering in the ScatterView, due to compositions overlapping.
		/// </summary>
		internal sealed partial class BoxAreaDefinition
		{
			/// <summary>UpperFarOutValues is the area above UpperOutsideValues.</summary>
			public static readonly BoxAreaDefinition UpperFarOutValues = new BoxAreaDefinition("UpperFarOutValues", "UOF", Operator.Exclusive, "Max", Operator.Inclusive, true);
			/// <summary>UpperOutsideValues is the area between LargestNotAFarOut (LAV,UOF] and LargestNonOutlier (UAV,Q3+1.5*IQR] (UAV,Q3+1.5*IQR].</summary>
			public static readonly BoxAreaDefinition UpperOutsideValues = new BoxAreaDefinition("UpperOutsideValues", "UAV", Operator.Exclusive, "UOF", Operator.Inclusive, true);
			/// <summary>UpperWhisker is the area between locations LargestNonOutlier (UAV,Q3+1.5*IQR] and (Q3,UAV].</summary>
			public static readonly BoxAreaDefinition UpperWhisker = new BoxAreaDefinition("UpperWhisker", "Q3", Operator.Exclusive, "UAV", Operator.Inclusive, false);
			/// <summary>Q3 is the area between the Q3 and the largest Q2.</summary>
			public static readonly BoxAreaDefinition Q3 = new BoxAreaDefinition("Q3", "Median", Operator.Inclusive, "Q3", Operator.Inclusive, false);
			/// <summary>Q2 is the area between the Median and Q1.</summary>
			public static readonly BoxAreaDefinition Q2 = new BoxAreaDefinition("Q2", "Q1", Operator.Inclusive, "Median", Operator.Exclusive, false);
			/// <summary>LowerWhisker is the area between locations (Q1,LAV] and SmallestNonOutlier [LAV,Q1-1.5*IQR] = [LAV,Q1-1.5*(Q3-Q1)].</summary>
			public static readonly BoxAreaDefinition LowerWhisker = new BoxAreaDefinition("LowerWhisker", "LAV", Operator.Inclusive, "Q1", Operator.Exclusive, false);
			/// <summary>LowerOutsideValues is the area between SmallestNonOutlier [LAV,Q1-1.5*IQR]=[LAV,Q1-1.5*(Q3-Q1)] and LargestNotAFarOut[LOF,SmallestNonOutlier)].</summary>
			public static readonly BoxAreaDefinition LowerOutsideValues = new BoxAreaDefinition("LowerOutsideValues", "LOF", Operator.Inclusive, "LAV", Operator.Exclusive, true);
			/// <summary>LowerFarOutValues is the area below LowerOutsideValues.</summary>
			public static readonly BoxAreaDefinition LowerFarOutValues = new BoxAreaDefinition("LowerFarOutValues", "Min", Operator.Inclusive, "LOF", Operator.Exclusive, true);

			/// <summary>Box is the combination of Q2 and Q3.</summary>
			public static readonly BoxAreaDefinition Box = new BoxAreaDefinition("Box", Q2, Q3);
			/// <summary>BoxAndWhiskers is the combination of LowerWhisker, Box and UpperWhisker.</summary>
			public static readonly BoxAreaDefinition BoxAndWhiskers = new BoxAreaDefinition("BoxAndWhiskers", LowerWhisker, UpperWhisker);
			/// <summary>UpperOutliers is the combination of UpperOutsideValues and UpperFarOutValues.</summary>
			public static readonly BoxAreaDefinition UpperOutliers = new BoxAreaDefinition("UpperOutliers", UpperOutsideValues, UpperFarOutValues);
			/// <summary>LowerOutliers is the combination of LowerOutsideValues and LowerFarOutValues.</summary>
			public static readonly BoxAreaDefinition LowerOutliers = new BoxAreaDefinition("LowerOutliers", LowerFarOutValues, LowerOutsideValues);
			/// <summary>Full is the combination of LowerOutliers, Box, Whiskers and UpperOutliers.</summary>
			public static readonly BoxAreaDefinition Full = new BoxAreaDefinition("Full", LowerFarOutValues, UpperFarOutValues);

			/// <summary>
			/// An expression that contains code for box area.
			/// </summary>
			/// <param name="representation">Name of box area.</param>
			/// <param name="lowerMeasure">Lower limit.</param>
			/// <param name="lowerOperator">Comparison operator for lowerMeasure.</param>
			/// <param name="upperMeasure">Upper limit.</param>
			/// <param name="upperOperator">Comparison operator for upperMeasure.</param>
			/// <param name="containsMarkers">Value determing marker visiblity.</param>
			private BoxAreaDefinition(string representation, string lowerMeasure, Operator lowerOperator, string upperMeasure, Operator upperOperator, bool containsMarkers)
			{
				this.representation = representation;
				this.lowerMeasure = lowerMeasure;
				this.lowerOperator = lowerOperator;
				this.upperMeasure = upperMeasure;
				this.upperOperator = upperOperator;
				this.containsMarkers = containsMarkers;
				this.isCompositeArea = false;
			}

			/// <summary>
			/// Create box for area between two boxes.
			/// </summary>
			/// <param name="representation"></param>
			/// <param name="lowerDefinition"></param>
			/// <param name="upperDefinition"></param>
			private BoxAreaDefinition(string representation, BoxAreaDefinition lowerDefinition, BoxAreaDefinition upperDefinition)
				: this(representation, lowerDefinition.LowerMeasure, lowerDefinition.LowerOperator, upperDefinition.UpperMeasure, upperDefinition.UpperOperator, false)
			{
				// Composites borrow the lower bound of the first definition and the upper bound of
				// the second, so argument order matters: passing the upper part first would give
				// an area whose lower limit lies above its upper limit. Composites always carry
				// containsMarkers false, even when both parts draw markers, so MarkerAreas yields
				// only the four non-composite outlier areas.
				this.isCompositeArea = true;
			}

			/// <summary>
			/// A list of both normal and composite box areas.
			/// </summary>
			public static IEnumerable<BoxAreaDefinition> AllAreas
			{
				// Non-composite areas come before composites, so drawing a composite cannot hide a
				// smaller part that comes later. RowCountInfo also sizes and seeds its
				// dictionaries from this sequence, so an area left out here makes every count
				// lookup for it throw KeyNotFoundException.
				get
				{
					/* The order here decides the drawing order */
					yield return UpperWhisker;
					yield return Q3;
					yield return Q2;
					yield return LowerWhisker;
					yield return UpperOutsideValues;
					yield return LowerOutsideValues;
					yield return UpperFarOutValues;
					yield return LowerFarOutValues;
					yield return Box;
					yield return BoxAndWhiskers;
					yield return UpperOutliers;
					yield return LowerOutliers;
					yield return Full;
				}
			}

			/// <summary>
			/// Gets a non-composite boxes in the order that they occur (from top to bottom) in a vertical box 
			/// </summary>
			public static IEnumerable<BoxAreaDefinition> VerticalPickOrder
			{
				// Despite the summary, this sequence mixes composite outlier areas in between
				// their parts. Picking goes from top to bottom, so a single part listed before its
				// composite is found first, and the composite is used only when the part does not
				// match.
				get
				{
					/* The order here decides which box that is picked */
					yield return UpperFarOutValues;
					yield return UpperOutsideValues;
					yield return UpperOutliers;
					yield return UpperWhisker;
					yield return Q3;
					yield return Q2;
					yield return LowerWhisker;
					yield return LowerOutliers;
					yield return LowerOutsideValues;
					yield return LowerFarOutValues;
				}
			}

			/// <summary>
			/// Returns all areas that are not composite.
			/// </summary>
			public static IEnumerable<BoxAreaDefinition> NonCompositeAreas
			{
				get
				{
					// The filter runs lazily over AllAreas on every enumeration, so each caller
					// gets a fresh sequence with the drawing order kept.
					return AllAreas.Where(definition => !definition.IsCompositeArea);
				}
			}

			/// <summary>
			/// Returns all areas that contains markers.
			/// </summary>
			public static IEnumerable<BoxAreaDefinition> MarkerAreas
			{
				get
				{
					return AllAreas.Where(definition => definition.ContainsMarkers);
				}
			}
			
			/// <summary>
			/// Returns true of this box area is a composite of other areas.
			/// </summary>
			public bool IsCompositeArea
			{
				get { return isCompositeArea; }
			}

			/// <summary>
			/// True when outliers and markers are drawn in this box area..
			/// </summary>
			public bool ContainsMarkers
			{
				get { return containsMarkers; }
			}

			/// <summary>
			/// Comparison operator for upper limit of box.
			/// </summary>
			public Operator UpperOperator
			{
				get { return upperOperator; }
			}
			
			/// <summary>
			/// Measure for upper limit of box.
			/// </summary>
			public string UpperMeasure
			{
				get { return upperMeasure; }
			}

			/// <summary>
			/// Comparison operator for lower limit of box.
			/// </summary>
			public Operator LowerOperator
			{
				get { return lowerOperator; }
			}

			/// <summary>
			/// Measure for lower limit of box.
			/// </summary>
			public string LowerMeasure
			{
				get { return lowerMeasure; }
			}

			/// <summary>
			/// Sets the row and marked row count for the composite areas (i.e. the areas that consists of more than one one non-composite area).
			/// </summary>
			/// <param name="rowCountInfo">The row count info to update.</param>
			public static void SetRowCountInfoForCompositeAreas(RowCountInfo rowCountInfo)
			{
				// Box
				rowCountInfo.SetRowCountInfo(Box, rowCountInfo.GetRowCount(Q3) + rowCountInfo.GetRowCount(Q2), rowCountInfo.GetMarkedRowCount(Q3) + rowCountInfo.GetMarkedRowCount(Q2));
				
				// BoxAndWhiskers
				rowCountInfo.SetRowCountInfo(BoxAndWhiskers, rowCountInfo.GetRowCount(Box) + rowCountInfo.GetRowCount(LowerWhisker) + rowCountInfo.GetRowCount(UpperWhisker), rowCountInfo.GetMarkedRowCount(Box) + rowCountInfo.GetMarkedRowCount(LowerWhisker) + rowCountInfo.GetMarkedRowCount(UpperWhisker));
				
				// UpperOutliers
				rowCountInfo.SetRowCountInfo(UpperOutliers, rowCountInfo.GetRowCount(UpperFarOutValues) + rowCountInfo.GetRowCount(UpperOutsideValues), rowCountInfo.GetMarkedRowCount(UpperFarOutValues) + rowCountInfo.GetMarkedRowCount(UpperOutsideValues));

				// LowerOutliers
				rowCountInfo.SetRowCountInfo(LowerOutliers, rowCountInfo.GetRowCount(LowerOutsideValues) + rowCountInfo.GetRowCount(LowerFarOutValues), rowCountInfo.GetMarkedRowCount(LowerOutsideValues) + rowCountInfo.GetMarkedRowCount(LowerFarOutValues));

				// Full
				rowCountInfo.SetRowCountInfo(Full, rowCountInfo.GetRowCount(BoxAndWhiskers) + rowCountInfo.GetRowCount(UpperOutliers) + rowCountInfo.GetRowCount(LowerOutliers), rowCountInfo.GetMarkedRowCount(BoxAndWhiskers) + rowCountInfo.GetMarkedRowCount(UpperOutliers) + rowCountInfo.GetMarkedRowCount(LowerOutliers));
			}

			/// <summary>
			/// Used for debugging.
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				if (this.isCompositeArea)
				{
					return representation + " (Composite)";
				}
				else
				{
					return representation;
				}
			}
		}

		/// <summary>
		/// Contains a bunch of device x coordinates and (aggregated) row data mapped to the x coordinates. A device x coordinate is a mapping
		/// of a category to an x coordinate on the screen.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class PanelLayout
		{
			private readonly ColorEffect markedEffect;
			private readonly ColorEffect unmarkedEffect;
			private readonly DataView2 aggregatedView;
			private readonly List<BoxElement> boxes;
			private readonly Plot2dPanel panel;
			private readonly BoxPlot plot;
			private readonly ColorInfo markingColor;
			private JitterTable jitterTable;
			private CategoricalRangeDeviceMapper xDeviceMapper;
			private CategoricalRowMapper xMapper;
			private INumericRowMapper yRowMapper;

			/// <summary>
			/// Constructs a layout of a plot2d panel
			/// </summary>
			/// <param name="plot">The current plot</param>
			/// <param name="panel">The current panel</param>
			/// <param name="aggregatedView">Contains row data for each screen-mapped element</param>
			public PanelLayout(BoxPlot plot, Plot2dPanel panel, DataView2 aggregatedView)
			{
				this.plot = plot;
				this.panel = panel;
				this.aggregatedView = aggregatedView;
				this.boxes = new List<BoxElement>();
				this.markingColor = ColorInfo.Transparent;
				// Without a marking reference, marked rows are drawn with a transparent marking
				// color.
				if (this.plot.Data != null && this.plot.Data.MarkingReference != null)
				{
					this.markingColor = this.plot.MarkedColor;
				}
				this.markedEffect = this.plot.MarkedColorEffect;
				this.unmarkedEffect = this.plot.GetUnmarkedColorEffect(panel.ViewContext.ContainerBox);
			}

			/// <summary>
			/// Row data for aggregation result set.
			/// </summary>
			public DataView2 AggregatedView
			{
				get { return aggregatedView; }
			}

			/// <summary>
			/// All box objects in panel.
			/// </summary>
			public IList<BoxElement> Boxes
			{
				get { return boxes; }
			}

			/// <summary>
			/// Size of markers.
			/// </summary>
			public float MarkerSize
			{
				get { return this.plot.GetMarkerSize(this.xMapper, this.panel.OuterBounds.Size); }
			}

			/// <summary>
			/// Visualization panel.
			/// </summary>
			public Plot2dPanel Panel
			{
				get {
					return panel; 
				}
			}

			/// <summary>
			/// The plot object.
			/// </summary>
			public BoxPlot Plot
			{
				get { return plot; }
			}

			/// <summary>
			/// Gets the visual boxes
			/// </summary>
			public IList<BoxElement> VisibleBoxes
			{
				get
				{
					return boxes.Where(boxElement => boxElement.IntersectsBox(panel.OuterBounds)).ToList();
				}
			}

			/// <summary>
			/// Device mapper for x-axis values.
			/// </summary>
			public CategoricalRangeDeviceMapper XDeviceMapper
			{
				get
				{
					return xDeviceMapper;
				}
			}

			/// <summary>
			/// Mapper for x values.
			/// </summary>
			public CategoricalRowMapper XMapper
			{
				get { return xMapper; }
			}

			/// <summary>
			/// Mapper for y values.
			/// </summary>
			public INumericRowMapper YRowMapper
			{
				get { return yRowMapper; }
			}

			/// <summary>
			/// The marked color.
			/// </summary>
			public ColorInfo MarkingColor
			{
				get { return markingColor; }
			}

			/// <summary>
			/// Color effect for marked rows.
			/// </summary>
			public ColorEffect MarkedEffect
			{
				get { return markedEffect; }
			}

			/// <summary>
			/// Color effect for unmarked rows.
			/// </summary>
			public ColorEffect UnmarkedEffect
			{
				get { return unmarkedEffect; }
			}

			/// <summary>
			/// Initializes the developer mapping that remembers what device coordinates are used with what values. Adds also device mappings
			/// for each box element in the panel.
			/// </summary>
			/// <param name="xJitter">The jitter factor to use</param>
			public void CreateJitterTable(double xJitter)
			{
				jitterTable = null; // clear old jitter table
				double jitterAmount = 0.1; // default value if no coordinates
				// The jitter is split across categories, so more categories give a narrower spread
				// per box. For example, xJitter 0.5 with 5 categories gives 0.1. SetDeviceMappers
				// must already have been called, because xMapper is dereferenced here.
				if (xMapper.CategoryCount > 0)
				{
					jitterAmount = xJitter / xMapper.CategoryCount;
				}

				// A zero or negative jitter leaves jitterTable null, and MapMarkerToDevice then
				// places markers at the unjittered x.
				if (jitterAmount <= 0)
				{
					return; // do not create a jitter table if jitter is not used
				}

				jitterTable = new JitterTable((float)jitterAmount, JitterDirection.X);
				// The jitter is clamped to the inner bounds, so a jittered marker never leaves the
				// plotting area.
				jitterTable.LowerLimit = panel.InnerBounds.Left;
				jitterTable.UpperLimit = panel.InnerBounds.Right;
			}

			/// <summary>
			/// Adds a box element to the layout
			/// </summary>
			internal void AddBox(BoxElement boxElement)
			{
				this.boxes.Add(boxElement);
			}

			/// <summary>
			/// Gets a box element mapped to a device coordinate (on-screen). The order of the elements in the list determines how the box element
			/// is mapped. 
			/// </summary>
			internal BoxElement GetNextBoxElementHorizontally(BoxElement currentElement, bool higherIndex)
			{
				List<BoxElement> realBoxElements = new List<BoxElement>(boxes.Count);

				// filter out non-real elements such as the mapper.PadElement
				realBoxElements.AddRange(boxes.Where<BoxElement>((boxElement) => { return !boxElement.IsEmpty && boxElement.Interactive; }));

				if (!realBoxElements.Contains(currentElement))
				{
					throw new ArgumentException("Specified box element is not part of this panel layout.", "currentElement");
				}
				int elementsIndex = realBoxElements.IndexOf(currentElement);

				// At either end of the list the current element is returned unchanged rather than
				// wrapping around.
				if (elementsIndex == 0 && !higherIndex || elementsIndex == realBoxElements.Count - 1 && higherIndex)
				{
					return currentElement;
				}
				return realBoxElements[elementsIndex + (higherIndex ? 1 : -1)];
			}

			/// <summary>
			/// Sets the devices mappers.
			/// </summary>
			/// <param name="xRowMapper">The categorical row mapper</param>
			/// <param name="xDeviceMapper">The x device mapper</param>
			/// <param name="yRowMapper">The y row mapper</param>
			internal void SetDeviceMappers(CategoricalRowMapper xRowMapper, CategoricalRangeDeviceMapper xDeviceMapper, INumericRowMapper yRowMapper)
			{
				this.xMapper = xRowMapper;
				this.xDeviceMapper = xDeviceMapper;
				this.yRowMapper = yRowMapper;
			}

			/// <summary>
			/// Map from marker to device coordinate
			/// </summary>
			/// <param name="marker">Outlier used for marker</param>
			/// <param name="unjitteredDeviceXValue">Device coordinate before applying jitter</param>
			/// <param name="yDeviceMapper">Mapper for y values</param>
			/// <param name="deviceX">X device coordinate for outlier</param>
			/// <param name="deviceY">Y device coordinate for outlier</param>
			internal void MapMarkerToDevice(Outlier marker, float unjitteredDeviceXValue, DeviceMapper yDeviceMapper, out float deviceX, out float deviceY)
			{
				// The jitter is keyed by the row index, so the same row gets the same offset on
				// every redraw.
				deviceX = this.jitterTable != null ? this.jitterTable.Jitter(marker.ScatterViewRowIndex, unjitteredDeviceXValue) : unjitteredDeviceXValue;
				deviceY = yDeviceMapper.MapToDevice(marker.YValue);
			}
			
		}

		/// <summary>
		/// This class is used to encapsulate a BoxElement and BoxAreaDefinition combination that has been picked. It is possible to also indicate
		/// that an outlier in the area was the actual element that got picked. Such outliers are otherwise not interactive so
		/// we remember it in this object.
		/// </summary>
		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		internal class PickedItem
		{
			private readonly BoxAreaDefinition boxAreaDefinition;
			private readonly BoxElement element;
			private readonly Outlier outlier;

			/// <summary>
			/// Returns a picked item that indicates that the box area in a box element got picked
			/// </summary>
			public PickedItem(BoxElement element, BoxAreaDefinition boxAreaDefinition)
			{
				this.element = element;
				this.boxAreaDefinition = boxAreaDefinition;
			}

			/// <summary>
			/// Returns a picked item that indicates that an outlier in the box area of a box element got picked
			/// </summary>
			public PickedItem(BoxElement element, BoxAreaDefinition boxAreaDefinition, Outlier outlier)
				: this(element, boxAreaDefinition)
			{
				this.outlier = outlier;
			}

			/// <summary>
			/// Gets the picked box area
			/// </summary>
			public BoxAreaDefinition BoxAreaDefinition
			{
				get { return this.boxAreaDefinition; }
			}

			/// <summary>
			/// Gets the box element for the picked area
			/// </summary>
			public BoxElement Element
			{
				get { return this.element; }
			}

			/// <summary>
			/// Get the outlier that was picked. Might be null if a box area was picked instead of an outlier.
			/// </summary>
			public Outlier Outlier
			{
				get { return this.outlier; }
			}
		}

		[DoNotUseOutsideAssembly]
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
		internal class BoxAreaPickMarker : IPlotDetails, IBaseTableSelectionProvider
		{
			private readonly BoxElement element;
			private readonly Selection markingSelection;
			private readonly Selection highlightingSelection;
			private readonly bool allItemsInSelectionAreMarked;
			private readonly RectangleF bounds;
			private readonly List<IPlotDetail> details;
			
			public BoxAreaPickMarker(BoxElement element, Selection markingSelection, Selection highlightingSelection, bool allItemsInSelectionAreMarked, RectangleF highlightBounds)			
			{
				this.markingSelection = markingSelection;
				this.highlightingSelection = highlightingSelection;
				this.allItemsInSelectionAreMarked = allItemsInSelectionAreMarked;
				this.bounds = highlightBounds;
				this.details = new List<IPlotDetail>();
				this.element = element;
			}

			public BoxElement Element
			{
				get { return element; }
			}

			#region IPlotDetails Members

			public RectangleF Bounds
			{
				get { return bounds; }
			}

			public IList<IPlotDetail> Details
			{
				get { return details; }
			}

			public string Id
			{
				get { return "NoID"; }
			}

			public Selection MarkingSelection
			{
				get { return markingSelection; }
			}

			public IndexSet MarkingIndexSet
			{
				get { return null; }
			}

			public Selection HighlightingSelection
			{
				get { return highlightingSelection; }
			}

			public bool AllItemsInSelectionAreMarked
			{
				get { return allItemsInSelectionAreMarked; }
			}

			#endregion
		}

		/// <summary>
		/// Contains box plot measures, such as min, max, Q1, Q2, Q3, interquartile range.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BoxMeasures
		{
			private readonly Dictionary<string, double?> measures;

			/// <summary>
			/// A utility for getting the box plot's measure values from a measure dictionary.
			/// </summary>
			/// <param name="measures">The measure dictionary produced by BoxPlot.CreateMeasureDictionary</param>
			public BoxMeasures(Dictionary<string, double?> measures)
			{
				this.measures = measures;
			}

			/// <summary>
			/// Get the value of the specified Box Plot measure
			/// </summary>
			/// <param name="measure">Name of measure</param>
			/// <returns>Measure value as double</returns>
			public double GetMeasureValue(string measure)
			{
				// Indexing throws KeyNotFoundException for an unknown measure name. A present but
				// null measure is returned as NaN.
				var measureValue = measures[measure];
				if(!measureValue.HasValue)
				{
					return Double.NaN;
				}
				return measureValue.Value;
			}

			/// <summary>
			/// Gets a measure dictionary entry with the data formatted according to the display type of the y-axis.
			/// </summary>
			/// <param name="measure">Name of measure</param>
			/// <param name="formatter">Formatter to use when formatting (the y-axis formatter)</param>
			/// <param name="dataType">The data type to convert the measure value to</param>
			/// <returns>The formatted measure</returns>
			public string GetFormattedMeasureValue(string measure, IDataFormatter formatter, DataType dataType)
			{
				var measureValue = measures[measure];
				if (!measureValue.HasValue)
				{
					// A missing measure is shown with the formatter's invalid text instead of
					// throwing.
					return formatter.FormatInvalid(null);
				}
				object value;
				if (!DataType.TryConvertFromNumeric(measureValue.Value, out value, dataType))
				{
					// this code branch cannot really be hit without incorrect 
					// measure generation, but we do it fore safety
					return formatter.FormatInvalid(null);
				}
				return formatter.Format(value);
			}
		}

		/// <summary>
		/// Stores where what areas are interactive as well as what areas are actually visible
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class RowCountInfo
		{
			private readonly Dictionary<BoxAreaDefinition, int> areaRowCount;
			private readonly Dictionary<BoxAreaDefinition, int> areaMarkedRowCount;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public RowCountInfo()
			{
				IList<BoxAreaDefinition> definitions = new List<BoxAreaDefinition>(BoxAreaDefinition.AllAreas);
				areaRowCount = new Dictionary<BoxAreaDefinition, int>(definitions.Count);
				areaMarkedRowCount = new Dictionary<BoxAreaDefinition, int>(definitions.Count);
				foreach (BoxAreaDefinition definition in definitions)
				{
					areaRowCount.Add(definition, 0); // initialize dictionary
					areaMarkedRowCount.Add(definition, 0);
				}
			}

			/// <summary>
			/// Gives true if there are any marked rows in the given area.
			/// </summary>
			public bool HasAnyMarkedRow(BoxAreaDefinition area)
			{
				return areaMarkedRowCount[area] > 0;
			}

			/// <summary>
			/// Gives true if all rows in the given non-empty area are marked.
			/// </summary>
			public bool HasOnlyMarkedRows(BoxAreaDefinition area)
			{
				// This assertion guards against 0 == 0 reporting an empty area as fully marked.
				ConsistencyChecker.Assert(areaRowCount[area] > 0, "You are not supposed to check if all rows are marked if the area does not contain any rows. Use IsEmpty(area) beforehand.");
				return areaRowCount[area] == areaMarkedRowCount[area];
			}

			/// <summary>
			/// Increment/updates the row counts for the given area
			/// </summary>
			/// <param name="area">The area to increment</param>
			/// <param name="marked">Indicates a potentially marked row</param>
			public void Increment(BoxAreaDefinition area, bool marked)
			{
				// Every area must have been seeded in the constructor; the indexer throws for an
				// unseeded area.
				this.areaRowCount[area]++;
				if (marked)
				{
					this.areaMarkedRowCount[area]++;
				}
			}

			/// <summary>
			/// Directly sets the row count and marked row count for the given area.
			/// </summary>
			/// <param name="area">The area for which to set the values</param>
			/// <param name="rowCount">The row count to set</param>
			/// <param name="markedRowCount">The number of marked rows to set</param>
			public void SetRowCountInfo(BoxAreaDefinition area, int rowCount, int markedRowCount)
			{
				areaRowCount[area] = rowCount;
				areaMarkedRowCount[area] = markedRowCount;
			}

			/// <summary>
			/// Gets the row count for the given area
			/// </summary>
			/// <param name="area">The area for which to get the row count</param>
			public int GetRowCount(BoxAreaDefinition area)
			{
				return areaRowCount[area];
			}

			/// <summary>
			/// Gets the marked rows for the given area
			/// </summary>
			/// <param name="area">The area for which to get the row count</param>
			public int GetMarkedRowCount(BoxAreaDefinition area)
			{
				return areaMarkedRowCount[area];
			}

			/// <summary>
			/// Gives true if there are no rows in the given area.
			/// </summary>
			public bool IsEmpty(BoxAreaDefinition boxAreaDefinition)
			{
				return areaRowCount[boxAreaDefinition] == 0;
			}
		}

		/// <summary>
		/// This class contains a distribution, normally representing one box element
		/// The bins contain counts for a specific range of values for the y-axis. All bins
		/// are equally large. 
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class Histogram
		{
			private const int MaximumNumberOfDistributionBins = 200;
			private readonly Range yValueRange;
			private readonly DeviceMapper yDeviceMapper;
			private readonly RectangleF histogramRectangle;
			private readonly int[] bins;
			private readonly double binValueSize;
			private readonly bool isValid;
			private int largestBinIndex;

			/// <summary>
			/// Initializes a new instance of the class by setting up bins
			/// </summary>
			/// <param name="yValueRange">The range for the y values</param>
			/// <param name="yDeviceMapper">The y device mapper</param>
			/// <param name="xDeviceRange">The range for the x values</param>
			public Histogram(Range yValueRange, DeviceMapper yDeviceMapper, RangeF xDeviceRange)
			{
				this.isValid = true;
				this.yValueRange = yValueRange;
				this.yDeviceMapper = yDeviceMapper;

				if (double.IsNaN(yValueRange.Low) || double.IsNaN(yValueRange.High))
				{
					this.isValid = false;
					return;
				}

				this.histogramRectangle = GetHistogramRectangle(yValueRange, yDeviceMapper, xDeviceRange);
				// The float height is cast to int before the division, so fractional pixels are
				// dropped before the bin count is taken.
				int numberOfBins = Math.Min((int)histogramRectangle.Height / 4, MaximumNumberOfDistributionBins);
				if (numberOfBins == 0 || histogramRectangle.Width < 0)
				{
					this.isValid = false;
					return;
				}

				this.bins = new int[numberOfBins];
				this.largestBinIndex = 0;

				// The bin width is the value span divided evenly among the bins, for example (50 -
				// 10) / 102 ≈ 0.392 per bin. A zero or negative span, which happens when all
				// values are equal, marks the histogram invalid, and then AddValue must not be
				// called.
				this.binValueSize = (YValueRange.High - YValueRange.Low) / numberOfBins;
				if (binValueSize <= 0)
				{
					this.isValid = false;
				}
			}

			/// <summary>
			/// The bins: number of values per bin
			/// </summary>
			public int[] Bins
			{
				get { return this.bins; }
			}

			/// <summary>
			/// Histogram rectangle.
			/// </summary>
			public RectangleF HistogramRectangle
			{
				get { return this.histogramRectangle; }
			}

			/// <summary>
			/// True if the histogram is valid. A histogram may be invalid if e.g. y-axis range is NaN.
			/// </summary>
			public bool IsValid
			{
				get { return this.isValid; }
			}

			/// <summary>
			/// The index of the bin with highest count
			/// </summary>
			public int LargestBinIndex
			{
				get { return this.largestBinIndex; }
			}

			/// <summary>
			/// The range for the y values.
			/// </summary>
			public Range YValueRange
			{
				get { return yValueRange; }
			}

			/// <summary>
			/// Adds a value to the histogram bins
			/// </summary>
			/// <param name="value">The value to add</param>
			public void AddValue(double value)
			{
				// Values are expected to lie within [Low, High]. A value equal to High maps to
				// bins.Length and is moved back into the last bin. Values outside the range, or
				// any call when the histogram is invalid (bins may be null), would index outside
				// the array and throw.
				int binIndex = (int)((value - YValueRange.Low) / binValueSize);
				if (binIndex == bins.Length) // the highest value should be registered in the previous bin
				{
					binIndex--;
				}
				{
					// The count held by the current largest bin is read before the increment. This
					// means that when the largest bin is itself incremented, it compares against
					// its old count and stays the largest. On ties, the earlier bin keeps the
					// index.
					var temp = Bins[largestBinIndex];
					if (temp < ++Bins[binIndex])
						largestBinIndex = binIndex;
				}
			}

			/// <summary>
			/// Draws the histogram
			/// </summary>
			/// <param name="renderContext">The render context to draw to</param>
			/// <param name="color">The color to use when drawing</param>
			public void Draw(RenderContext renderContext, ColorInfo color)
			{
				if (!IsValid)
				{
					return;
				}

				// The tallest bin always spans the full rectangle width, and every other bin is
				// scaled relative to it. For example, counts of 3 and 12 in a 40 px wide rectangle
				// give bars 10 px and 40 px long.
				int maximumBinValue = Bins[LargestBinIndex];

				for (int i = 0; i < Bins.Length; i++)
				{
					int binValue = Bins[i];
					if (binValue > 0)
					{
						float lowY = yDeviceMapper.MapToDevice(YValueRange.Low + binValueSize * i);
						float highY = yDeviceMapper.MapToDevice(YValueRange.Low + binValueSize * (i + 1));

						float right = (float)binValue / (float)maximumBinValue * HistogramRectangle.Width + HistogramRectangle.Left;

						// MapToDevice may invert the y direction, so lowY can be below or above
						// highY. CreateValidRectangle receives both edges and builds the rectangle
						// from them.
						renderContext.FillRectangle(color, CreateValidRectangle(HistogramRectangle.Left, right, lowY, highY));
					}
				}
				renderContext.DrawLine(color, HistogramRectangle.Left, HistogramRectangle.Top, HistogramRectangle.Left, HistogramRectangle.Bottom);
			}

			/// <summary>
			/// Calculate the placement of the histogram
			/// </summary>
			/// <param name="yValueRange">The range for the y values</param>
			/// <param name="deviceMapper">The y device mapper</param>
			/// <param name="xDeviceRange">The range for x device coordinates. Used to get the width of the histogram rectangle.</param>
			/// <returns>The placement of the histogram</returns>
			private static RectangleF GetHistogramRectangle(Range yValueRange, DeviceMapper deviceMapper, RangeF xDeviceRange)
			{
				float minDevice = deviceMapper.MapToDevice(yValueRange.Low);
				float maxDevice = deviceMapper.MapToDevice(yValueRange.High);
				float height = Math.Abs(minDevice - maxDevice);

				RangeF renderingRange = xDeviceRange;

				// Shrinking by one pixel on each side keeps the bars inside the x device range.
				// For example, a range of 100..140 gives left 101 and width 38. A range narrower
				// than 2 px gives a negative width, which the constructor treats as invalid.
				float left = renderingRange.Low + 1;
				float width = renderingRange.High - 1 - left;

                // Taking the smaller of the two device y values makes the rectangle's top correct
                // whichever direction the y mapper runs.
                float upperHandle = Math.Min(minDevice, maxDevice);
                return new RectangleF(left, upperHandle, width, height);
			}
		}

		/// <summary>
		/// IDataAxis wrapper for a categorical axis created from the boxplot. Primarily used for rule drawing context.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal partial class AggregatedYAxisWrapper : IDataAxis, INodeContext
		{
			private readonly string aggregationMethod;
			private readonly ScaleAxis wrapped;

			public AggregatedYAxisWrapper(ScaleAxis wrapped, string aggregationMethod)
			{
				this.wrapped = wrapped;
				this.aggregationMethod = aggregationMethod;
			}

			public string AggregationMethod
			{
				get { return aggregationMethod; }
			}
			
			#region IDataAxis Members

			public string AnnotatesAxis
			{
				get { return string.Empty; }
			}

			public Dictionary<string, AxisExpressionParsed> AnnotationExpressions
			{
				get { return new Dictionary<string, AxisExpressionParsed>(); }
			}

			public AxisMode AxisMode
			{
				get { return Wrapped.AxisMode; }
			}

			public ICategoricalAxis Categorical
			{
				get { return Wrapped.Categorical; }
			}

			public IDataColumn Column
			{
				get { return Wrapped.Column; }
			}

			public AxisConfiguration Configuration
			{
				get
				{
					var wrappedConfig = Wrapped.Configuration;
					// The wrapped axis's transformation, split and scaling support is kept, but
					// the result is always a numeric-only multiple axis.
					return AxisConfiguration.NumericOnlyMultipleAxis(wrappedConfig.SupportsTransformations,
						true, wrappedConfig.SupportsSplit, wrappedConfig.SupportsMultipleScalings);
				}
			}

			public string ConfigurationError
			{
				get { return Wrapped.ConfigurationError; }
			}

			public IContinuousAxis Continuous
			{
				get { return Wrapped.Continuous; }
			}

			public string DisplayName
			{
				get { return Name; }
			}

			public string ErrorMessage
			{
				get { return Wrapped.ErrorMessage; }
			}

			public bool ForceIncludeAsMeasure
			{
				get { return Wrapped.ForceIncludeAsMeasure; }
			}

			public string ForcedMeasureName
			{
				get { return Wrapped.ForcedMeasureName; }
			}

			public PlotExpressionParsed PlotExpressionParsed
			{
				get
				{
					// Aliases are replaced by display names, so the expression reads as the user
					// sees it.
					return Wrapped.PlotExpressionParsed.ReplaceAliases(a => a.GetDisplayName(null, false));
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> PlotExpressionTypeChecked
			{
				get
				{
					var expr = PlotExpressionParsed;
					if (!expr.IsValid)
						return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(expr.ParseException);
					var dt = wrapped.Context.GetService<VisualizationData>().DataTableReference;
					// Names are qualified with the data table only when a table is referenced;
					// otherwise the expression is left unqualified.
					if (dt != null)
						expr = expr.QualifyNames(dt.Name);
					string typeRestrictionError;
					var context = wrapped.CreateTypeCheckContext(out typeRestrictionError);
					try
					{
						return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(
							expr.CreateTypecheckedExpression(context, typeRestrictionError));
					}
					catch (ExpressionTypeException ex)
					{
						return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(ex);
					}
				}
			}

			public bool IsInner
			{
				get { return false; }
			}

			public string Name
			{
				// The name is the aggregation method, and DisplayName repeats it.
				get { return aggregationMethod; }
			}

			public INumericRowMapper RowMapper
			{
				get { throw new NotImplementedException(); }
			}

			public AxisEvaluationMode EvaluationMode
			{
				get { return AxisEvaluationMode.AllData; }
				set { throw new NotSupportedException(); }
			}

			#endregion

			private IDataAxis Wrapped
			{
				get { return this.wrapped; }
			}

			#region INodeContext Members

			public T GetAncestor<T>() where T : DocumentNode
			{
				return wrapped.Context.GetAncestor<T>();
			}

			public T GetService<T>() where T : class
			{
				return wrapped.Context.GetService<T>();
			}

			#endregion
		}
	}
}
