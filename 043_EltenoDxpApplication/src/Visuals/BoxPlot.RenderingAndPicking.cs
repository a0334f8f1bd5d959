/*
 * Handles the per-panel behaviour of the box plot: layout margins, marking, picking, rendering,
 * highlighting, zooming and X sorting, plus configuration messages, preferences and style classes.
 * Most of these methods work from the panel layout that GetPanelLayout caches in panel.CustomData.
 * OnRenderPanel clears that cache first, so every render rebuilds the layout, and marking, picking
 * and highlighting then read the same boxes. Marking runs in two stages: OnMarkPanel gathers a
 * mark context from each box that was hit, and MarkIndexSet turns those contexts into row indexes
 * by walking a row cursor over the plot view. Tukey-Kramer comparison circles are cached
 * separately in panel.CustomProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;

using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	#region Visualization

	/// <summary>
	/// A rectangular plot with boxplot and support for interactive analysis.
	/// </summary>
	public sealed partial class BoxPlot : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IColorAxis, IXyAxes
	{
		#region X, Y, color axes

		/// <summary>
		/// If X is not parameterized, the column names go onto X. Otherwise they go onto the
		/// trellis panel axis, and the trellis mode is switched to Panels first. If the plot is
		/// already trellising, nothing is changed.
		/// </summary>
		internal override void OnApplyColumnNamesLevel( IDataAxis multipleAxis )
		{
			if ( !XAxis.IsParameterized )
				ApplyColumnNamesOnAxis( XAxis );
			else
			{
				if ( !Trellis.IsTrellising )
				{
					Trellis.TrellisMode = TrellisMode.Panels;
					ApplyColumnNamesOnAxis( Trellis.PanelAxis );
				}
			}
		}

		/// <summary>
		/// Uses the same routing as OnApplyColumnNamesLevel, but applies selections instead of
		/// column names.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if ( !XAxis.IsParameterized )
				ApplySelectionsOnAxis( XAxis );
			else
			{
				if ( !Trellis.IsTrellising )
				{
					Trellis.TrellisMode = TrellisMode.Panels;
					ApplySelectionsOnAxis( Trellis.PanelAxis );
				}
			}
		}

		#endregion

		#region Layout

		internal override void OnLayoutPanel( Plot2dViewContext viewContext, RenderContext ctx,
			Plot2dPanelLayoutInfo layoutInfo )
		{
			base.OnLayoutPanel( viewContext, ctx, layoutInfo );
			CategoryMapper rowMapper = this.XAxis.Categorical.RowMapper;

			// Each margin grows by half the marker size, so a marker centred on the edge of the
			// data area still fits. For example, a marker size of 10 adds 5 to every side.
			float size = GetMarkerSize( rowMapper, layoutInfo.PanelSize ) / 2;
			layoutInfo.Margins.Left += size;
			layoutInfo.Margins.Top += size;
			layoutInfo.Margins.Right += size;
			layoutInfo.Margins.Bottom += size;

			if ( this.comparisonCircles.Visible )
			{
				// With comparison circles shown, the bottom margin grows by a further 20. With a
				// marker size of 10 that makes 25 in total.
				layoutInfo.Margins.Bottom += 20; // extra space for the comparison circles
			}
		}

		#endregion

		#region Mark interval

		internal override void OnMarkPanel( Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel,
			Plot2dMarkInfo markInfo )
		{
			// Nothing can be marked unless both the aggregated box view and the row-level plot
			// view exist.
			if ( this.BoxPlotAggregatedView == null || this.PlotDataModel.View == null )
				return;
			PanelLayout layout = this.GetPanelLayout( panel );

			List<BoxElement.MarkContext> markContexts = new List<BoxElement.MarkContext>();
			foreach ( BoxElement boxElement in layout.VisibleBoxes )
			{
				// Only interactive boxes whose category band crosses the mark rectangle are
				// tested. Empty contexts are left out, so MarkIndexSet returns at once when no box
				// was hit.
				if ( boxElement.Interactive && boxElement.IntersectsCategory( markInfo.BoundingBox ) )
				{
					BoxElement.MarkContext markContext = boxElement.GetMarkedSelection( markInfo, this.PlotDataModel.View );
					if ( !markContext.IsEmpty )
						markContexts.Add( markContext );
				}
			}
			MarkIndexSet( panel, markInfo, markContexts );
		}

		/// <summary>
		/// Compute the index set that is to be marked in RowMarking.
		/// </summary>
		/// <param name="panel">Panel where marking  is performed.</param>
		/// <param name="markInfo">Location of the interval that is to be marked.</param>
		/// <param name="markContexts">Boxes that were hit.</param>
		internal void MarkIndexSet( Plot2dPanel panel, Plot2dMarkInfo markInfo,
			List<BoxElement.MarkContext> markContexts )
		{
			// With no hit boxes, markInfo is left untouched.
			if ( markContexts.Count == 0 )
				return;
			using ( Timing.BeginBlock( "BoxPlot.MarkIndexSet" ) )
			{
				DataView2WithHierarchies boxplotView = this.PlotDataModel.View;
				// IndexSet of the boxplot, built from outliers
				IndexSetBuilder boxedIndexSetBuilder = new IndexSetBuilder( boxplotView.GetRowCount() );
				// Outlier rows are added directly from each context. The cursor loop below adds
				// the rows whose Y value lies inside a marked box or whisker area.
				markContexts.ForEach( ( BoxElement.MarkContext markContext ) => boxedIndexSetBuilder.AddIndexes( markContext.GetOutlierIndexSet() ) );
				// Each context is keyed by the X-hierarchy leaf index of its box. ToDictionary
				// throws ArgumentException if two contexts share a leaf index.
				Dictionary<int, BoxElement.MarkContext> markedHierarchyIndexLookup = markContexts.ToDictionary( ( BoxElement.MarkContext markContext ) => markContext.BoxElement.XHierarchyLeafIndex );
				ExpressionCursor<int> rowIndexCursor;
				ExpressionCursor<int> leafCursor;
				ExpressionCursor<double> yValueCursor;
				ExpressionCursor<bool> pickableCursor;
				// BuildMarkerCursor supplies the row index, X leaf, Y value and pickable cursors
				// over this panel's rows. The leaf cursor may come back null, and the loop handles
				// that case.
				DataRowCursorBuilder cursorBuilder = BuildMarkerCursor( panel,
					out rowIndexCursor, out leafCursor, out yValueCursor, out pickableCursor );

				// Rows without a valid Y value are skipped, so yValueCursor.CurrentValue is always
				// usable inside the loop.
				cursorBuilder.WhereAllValid( yValueCursor );
				using ( DataRowCursor2 cursor = cursorBuilder.Build() )
				{
					while ( cursor.MoveNext() )
					{
						BoxElement.MarkContext markContext = null;
						// With a leaf cursor, rows from categories whose box was not hit are
						// skipped. Without one, every row is checked against the first context
						// only.
						if ( leafCursor != null )
						{
							if ( !markedHierarchyIndexLookup.TryGetValue( leafCursor.CurrentValue, out markContext ) )
								continue;
						}
						else
							markContext = markContexts[0];
						// A row is added when its Y value falls inside any marked area of its box.
						// For example, areas 10–20 and 30–40 take a row with Y = 35 and skip a row
						// with Y = 25.
						foreach ( AreaRange area in markContext.MarkedAreas )
						{
							if ( area.Contains( yValueCursor.CurrentValue ) )
								boxedIndexSetBuilder.AddIndex( rowIndexCursor.CurrentValue );
						}
					}
				}
				// The result is merged into whatever markInfo already holds rather than replacing
				// it.
				markInfo.Union( boxedIndexSetBuilder.Build() );
			}
		}

		#endregion

		#region Pick

		/// <summary>
		/// Steps from the current picked item to the next one through that item's own element.
		/// Nothing happens when no item is picked, or when the element's aggregated view is
		/// detached.
		/// </summary>
		internal override void OnPickNextPanel( Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel,
			Plot2dPickNextInfo pickInfo )
		{
			PickedItem currentPickedItem = viewContext.Items.VisualViewContextPickItems.CurrentPickedItem;
			if ( currentPickedItem == null )
				return;
			// If the currentPickedItem is aggregated - we cannot do a picking
			if ( currentPickedItem.Element.AggregatedView != null
				&& currentPickedItem.Element.AggregatedView.InternalNodeState == InternalNodeState.Detached )
				return;
			PickedItem pickedNext = currentPickedItem.Element.PickNext( currentPickedItem, pickInfo );
			if ( pickedNext != null )
			{
				// The element fills pickInfo for the new item. The new item is then stored as
				// current, so the next call continues from it.
				pickedNext.Element.SetPickNextInfo( this, pickedNext, pickInfo, this.PlotDataModel.View,
						this.BaseSelectionsOnScatterPlotView );
				viewContext.Items.VisualViewContextPickItems.CurrentPickedItem = pickedNext;
			}

			return;
		}
		internal override void OnPickPanel( Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel,
			Plot2dPickInfo pickInfo )
		{
			// Boxes are tried in VisibleBoxes order, and the first box that returns an item wins.
			// Any later box under the same point is not tried.
			if ( this.BoxPlotAggregatedView == null )
				return;

			PanelLayout layout = this.GetPanelLayout( panel );

			DataView2WithHierarchies view = this.PlotDataModel.View;

			foreach ( BoxElement box in layout.VisibleBoxes )
			{
				PickedItem pickedItem = box.Pick( this, viewContext, pickInfo, view, this.BaseSelectionsOnScatterPlotView );
				if ( pickedItem != null )
				{
					this.SetPickResult( viewContext, pickedItem, pickInfo );
					break;
				}
			}
		}

		#endregion

		#region Render

		internal override void LogRendering()
		{
			// Counts renders for performance statistics only.
			CorePerformanceCounters.Visualization.IncreaseBoxPlotRenderCount();
		}

		internal override void OnRenderPanel( Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel )
		{
			using ( Timing.BeginBlock( "BoxPlot.OnRenderPanel" ) )
			{
				panel.CustomData = null; // Discard the cached panel layout so that it is rebuilt.

				PanelLayout layout = this.GetPanelLayout( panel );

				IList<BoxElement> boxes = layout.VisibleBoxes;

				ColorInfo defaultDrawColor = viewContext.ContainerBox.Color;

				// draw reference band and the distribution for each panel
				bool isViewLimited = this.showDistribution.Value;

				foreach ( BoxElement box in boxes )
				{
					box.DrawBoxAndWhiskers( ctx, isViewLimited );

					//Draw a histogram on top of the boxes
					if ( isViewLimited )
						box.DrawHistogram( ctx );

					// The confidence interval is drawn after the box and histogram, so it sits on
					// top of them.
					if ( this.show95ConfidenceInterval.Value )
						box.DrawConfidenceInterval( ctx, defaultDrawColor );
				}

				TukeyKramerCircles tkc = null;
				if ( this.comparisonCircles.Visible )
				{
					object tkcObject;
					// The circles are computed once per panel and kept under this key. Unlike
					// CustomData, this method does not clear the key, so later renders of the same
					// panel reuse the cached circles.
					if ( panel.CustomProperties.TryGetValue( "TukeyKramerCircles", out tkcObject ) )
						tkc = tkcObject as TukeyKramerCircles;
					else
					{
						// calculate the max Y-level that the circles must fit into
						float maxY = 50; // some default value
						Plot2dPanelDrawArea circleArea;
						// The circles must fit within the inner width of the comparison-circles
						// draw area. If the panel has no such area, the default of 50 is used.
						if ( panel.PanelAreas.TryGetValue( this.ComparisonCircles, out circleArea ) )
							maxY = circleArea.DrawArea.InnerBounds.Width;
						// The circles are computed from all of the layout's boxes, not just the
						// visible ones.
						tkc = new TukeyKramerCircles( layout.Boxes, panel.YDeviceMapper, this.comparisonCircles.AlphaLevel,
							true, 0, layout.Panel.OuterBounds, this.UseRelativeScale, maxY );
						panel.CustomProperties["TukeyKramerCircles"] = tkc;
					}
				}

				float size = layout.MarkerSize;
				using ( ctx.UseAntiAlias( true ) )
				{
					// All outlier markers use one circle shape at a fixed size, taken from the
					// layout's marker size.
					using ( MarkerRenderer markerRenderer = ctx.CreateMarkerRenderer( 100,
						new Shape[] { new CircleShape( "OuterValues" ) }, new RangeF( size, size ) ) )
					{
						ColorInfo markerBackgroundColor = viewContext.ContainerBox.GetBackgroundColorInHierarchy();
						ColorEffect markedEffect = layout.MarkedEffect;
						ColorEffect unmarkedEffect = layout.UnmarkedEffect;

						List<float> lineEnds = new List<float>();
						BoxElement selectedBox = null;
						foreach ( BoxElement box in boxes )
						{
							markerRenderer.ShapeIndex = 0;
							markerRenderer.Size = new SizeF( size, size );
							markerRenderer.Color = unmarkedEffect.ApplyEffect( box.Color );
							// Unmarked outliers are drawn first and marked ones second, so marked
							// markers end up on top.
							box.DrawOutValues( markerRenderer, false );
							markerRenderer.Color = markedEffect.ApplyEffect( box.Color );
							box.DrawOutValues( markerRenderer, true );

							TukeyKramerCircles.ComparisonCircle circle;
							// An indicator is drawn only for a box whose circle exists, is not
							// empty and has a draw mode other than None. If several circles are
							// Selected, the last box in the loop is the one remembered.
							if ( tkc != null && tkc.Circles.TryGetValue( box.XCategoryIndex, out circle )
								 && circle != null && !circle.Empty
								 && circle.DrawMode != TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.None )
							{
								bool isSelected = false;
								if ( circle.DrawMode == TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.Selected )
								{
									isSelected = true;
									selectedBox = box;
								}
								// The value each indicator returns is collected so that one
								// connecting line can span all of them.
								float end = box.DrawTukeyKramerIndicator( ctx, 6f, isSelected, defaultDrawColor, markerBackgroundColor );
								lineEnds.Add( end );
							}
						}

						// Draw line
						if ( this.comparisonCircles.Visible && lineEnds.Count > 0 )
						{
							// After sorting, the first and last entries are the extreme ends. For
							// example, ends 120, 40 and 300 give a line from 40 to 300, drawn 6
							// units above the panel's outer bottom.
							lineEnds.Sort();
							float start = lineEnds[0];
							float end = lineEnds[lineEnds.Count - 1];
							float bottom = panel.OuterBounds.Bottom - 6f;
							ctx.DrawLine( defaultDrawColor, start, bottom, end, bottom ); // draw a general line

							// Draw line on selected circle
							if ( selectedBox != null )
								selectedBox.DrawTukeyKramerIndicator( ctx, 6f, true, defaultDrawColor,
									markerBackgroundColor );
						}
					}
				}

				// draw reference points
				foreach ( BoxElement box in boxes )
				{
					// Reference points are drawn last, over the boxes and markers. Only points
					// that are both visible and available are drawn.
					foreach ( BoxPlotReferencePoint referencePoint in this.referencePoints )
					{
						if ( referencePoint.Visible && referencePoint.Available )
							box.DrawReferencePoint( ctx, referencePoint, viewContext.ContainerBox );
					}
				}
			}
		}

		internal override void OnRenderPanelHighlight( Plot2dViewContext viewContext, RenderContext ctx,
			Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows )
		{
			// A highlight is drawn only when the highlighted rows resolve to exactly one
			// aggregated box row.
			if ( this.BoxPlotAggregatedView == null )
				return;

			// Compute the index set, and exit unless it contains exactly one row.
			Selection highlightSelection = this.PlotDataModel.GetHighlightedRows();
			if ( highlightSelection.IsEmpty() )
				return;

			DataView2WithHierarchies boxPlotAggregatedView = (DataView2WithHierarchies) this.BoxPlotAggregatedView;
			PlotDataConfiguration boxPlotConfiguration = this.AggregatedViewConfiguration;
			// The selection is resolved against the aggregated box view and limited to the
			// currently filtered rows.
			IndexSet highlightIndexSet = highlightSelection.GetIndexSet( boxPlotAggregatedView, boxPlotConfiguration, this.Data.GetFilteredRows() );
			if ( highlightIndexSet.Count != 1 )
				return;

			// Find the corresponding BoxElement
			int aggregatedViewHighlightRowIndex = highlightIndexSet.First;
			PanelLayout layout = this.GetPanelLayout( panel );
			// Finds the box built from that aggregated row. SingleOrDefault throws if two boxes
			// share the row index, and returns null if none matches.
			BoxElement boxElement = layout.Boxes.SingleOrDefault( ( BoxElement boxElementCandidate ) => boxElementCandidate.AggregatedViewRowIndex == aggregatedViewHighlightRowIndex );
			if ( boxElement == null )
				return;

			DataManager manager = this.Context.GetService<DataManager>();
			CxxSession session = manager.Context.GetService<CxxSession>();
			DataView2WithHierarchies fullView = this.PlotDataModel.View;

			// Fetch index set from full view
			IndexSet fullIndexSet = highlightSelection.GetIndexSet( fullView, this.DataConfiguration );

			// For an unpivoted box, the highlighted rows are narrowed by a query to those whose
			// __UnpivotId__ equals the box's category.
			if ( boxElement.UnpivotCategory != null )
			{
				// Fetch rows belonging to the whisker

				// Transfer viewResult from cxx to csharp, and add filter from selection
				CxxCreateViewResult fullViewResult = fullView.GetCxxViewResult();
				// The highlighted index set is copied into the session as a column, which the
				// WHERE clause below uses as a row filter.
				CxxColumnId sessionViewResult = CxxDataTransfer.TransferIndexSet( fullViewResult.ViewId, fullIndexSet, session );
				QualifiedName sessionViewResultQualifiedName = new QualifiedName( sessionViewResult.LowLevelRepresentation, fullView.Name );

				// Get cxx name of full view
				string fullViewCxxName = fullView.GetName();

				// Create the expression
				StringBuilder sb = new StringBuilder();
				sb.Append( "SELECT _InternalRowIndex()" );
				sb.Append( " FROM " );
				sb.Append( ExpressionUtilities.EscapeIdentifier( fullViewCxxName ) );
				sb.Append( " WHERE (" );
				sb.Append( ExpressionUtilities.EscapeQualifiedName( sessionViewResultQualifiedName ) );
				sb.Append( ") AND (" );
				sb.Append( ExpressionUtilities.EscapeQualifiedName( new QualifiedName( "__UnpivotId__", fullViewCxxName ) ) );
				sb.Append( " = " );
				// The category is escaped as a string literal, and the identifiers are escaped as
				// names, so any text in them stays inside the query.
				sb.Append( ExpressionUtilities.EscapeStringLiteral( boxElement.UnpivotCategory ) );
				sb.Append( ')' );

				// Calculate the index set
				fullIndexSet = QueryExecutionUtilities.CalculateIndexSet( sb.ToString(), fullView );
			}

			// Calculate the range of the marker
			object minValue = CalculateValueFromView( manager, session, fullView, "Min([Y])", fullIndexSet );
			// The highlighted rows' Y range is computed over the full view. If either bound is
			// null, nothing is drawn.
			object maxValue = CalculateValueFromView( manager, session, fullView, "Max([Y])", fullIndexSet );
			if ( minValue == null || maxValue == null )
				return;
			// Converting with the invariant culture keeps the result independent of the user's
			// locale.
			double marker_min = Convert.ToDouble( minValue, Localization.InvariantCulture );
			double marker_max = Convert.ToDouble( maxValue, Localization.InvariantCulture );

			// Find the area that contains the highlighted range
			foreach ( BoxAreaDefinition area in BoxAreaDefinition.AllAreas )
			{
				// Areas are tried in AllAreas order, and the first one whose range holds both
				// bounds is used. For example, highlighted Y values from 12 to 14 fall in an area
				// spanning 10 to 15, but not in one spanning 13 to 20.
				AreaRange range = new AreaRange( boxElement.Measures, area );
				if ( range.Contains( marker_min ) && range.Contains( marker_max ) )
				{
					// An area without markers is highlighted as a whole. So is a marker area when
					// more than one row is highlighted.
					if ( area.ContainsMarkers == false )
					{
						boxElement.RenderHighlight( viewContext, ctx, area );
						return;
					}
					else if ( fullIndexSet.Count > 1 )
					{
						boxElement.RenderHighlight( viewContext, ctx, area );
						return;
					}
					//Single outlier may be highlighted
					int highlightedRowIndex = fullIndexSet.First;
					// A single highlighted row in a marker area highlights only the outlier with
					// that row-level index, and only if such an outlier exists.
					Outlier outlier = boxElement.Outliers.SingleOrDefault( ( Outlier outlierCandidate ) => outlierCandidate.ScatterViewRowIndex == highlightedRowIndex );
					if ( outlier != null )
						outlier.RenderHighlight( viewContext, ctx, layout.MarkerSize );
					return;
				}
			}
		}

		#endregion

		#region Zoom

		internal override void OnZoomAroundPoint( IPlot2dZoomAroundPointResult zoomResult,
			RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor )
		{
			// Zooming is delegated to ZoomUtilities, using this plot's X and Y axes.
			ZoomUtilities.ZoomAroundPoint( zoomResult, panel, point, zoomFactor, this.XAxis, this.YAxis );
		}

		internal override ZoomState OnZoomRectangle( Plot2dViewContext viewContext, RenderContext ctx,
			Plot2dPanel panel, RectangleF rectangle )
		{
			return ZoomUtilities.ZoomRectangle( rectangle, panel.XDeviceMapper, this.xAxis, panel.YDeviceMapper, this.yAxis );
		}

		#endregion

		#region SetSortOrder

		/// <summary>
		/// Sorting is applied only when the target is the X axis, the aggregated view exists and
		/// the plot is not trellising. The order comes from GetSortedXRowMapper and is applied
		/// ascending. A null mapper leaves the current order unchanged.
		/// </summary>
		internal override void SetSortOrder( DocumentNode target, CategoryMapper rowMapper )
		{
			DataView2 view = BoxPlotAggregatedView;

			// Sorting only valid if non-null view and target is x-axis.
			if ( target != XAxis || view == null )
				return;

			// Trellising not supported.
			if ( this.Trellis.IsTrellising )
				return;

			int[] sortedRowMapper;
			GetSortedXRowMapper( null, out sortedRowMapper );
			if ( sortedRowMapper != null )
				rowMapper.SetSortOrder( sortedRowMapper, null, SortOrder.Ascending, null );
		}

		#endregion
	}

	#endregion

	#region Serialization and tools

	public sealed partial class BoxPlot
	{
		[Protected, DoNotUseOutsideAssembly]
		internal override bool SupportsTransparencyCore()
		{
			// The box plot always reports that it supports transparency.
			return true;
		}

		#region Messages

		internal override void GeneratePlotMessagesCore( IList<PlotMessage> messages )
		{
			base.GeneratePlotMessagesCore( messages );

			// An error is added when the color axis uses expressions that are not on the X axis or
			// the trellis axes.
			if ( !IsColorAxisExpressionsInXAxisOrTrellisAxes() )
				messages.Add( PlotMessage.Error( Application.Properties.Resources.BoxPlotConfigurationError_Color ) );

			// Y expressions are compared by their pretty-printed text. For example, Y = [A], [B],
			// [A] reports one error at the third expression and then stops checking.
			Set<String> set = new Set<string>();
			foreach ( AxisExpressionParsed expr in YAxis.PlotExpression.AxisExpressions )
			{
				string exprToString = expr.PrettyPrint();
				if ( set.Contains( exprToString ) )
				{
					messages.Add( PlotMessage.Error( Application.Properties.Resources.BoxPlotConfigurationError_YAxisSameExpressionTwice ) );
					return;
				}
				set.Add( exprToString );
			}
		}

		#endregion
		#region Preferences

		internal override PreferenceBase GetPreferencesCore( PreferenceManager preferenceManager )
		{
			return preferenceManager.GetPreference<BoxPlotPreferences>();
		}

		#endregion

		#region Classes

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			// "box-plot" is listed first, followed by the inherited classes.
			yield return ("box-plot");
			foreach ( string item in base.EnumerateClassesCore() )
				yield return item;
		}

		#endregion
	}

	#endregion
}
