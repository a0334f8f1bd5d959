/*
 * Draws a right-aligned area beside each box plot panel that shows comparison circles for the
 * panel's boxes, and handles picking on the circles or the info text, row highlighting and drag
 * resizing. Render builds a TukeyKramerCircles object the first time it runs for a panel and
 * caches it in panel.CustomProperties under "TukeyKramerCircles". Pick and RenderHighlight only
 * read that cached object, so they do nothing for a panel that Render has not yet handled.
 * Visible, Span and AlphaLevel are undoable properties, written and read back in the same order by
 * GetObjectData and the deserializing constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a Plot 2D Area showing the Tukey-Kramer circles.
	/// </summary>
	[Serializable]
	[PersistenceVersion(3)]
	[DoNotUseOutsideAssembly]
	[Elteno.Dxp.Internal.ApiVersion("2.1.0")]
	public sealed class BoxPlotComparisonCircles : DocumentNode, IPlot2dPanelArea, IPlot2dResizeableArea
	{
		/// <summary>
		/// Names used to create, serialize and look up the three undoable properties declared on
		/// this class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
#pragma warning disable 419, 1574 // Ambiguous reference in cref attribute
			/// <summary>
			/// References properties in the <see cref="BoxPlotComparisonCircles"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The property name for <see cref="AlphaLevel"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName AlphaLevel = DocumentNode.PropertyNames.CreatePropertyName("AlphaLevel");

			/// <summary>
			/// The property name for <see cref="Span"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Span = DocumentNode.PropertyNames.CreatePropertyName("Span");

			/// <summary>
			/// The property name for <see cref="Visible"/> property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Visible = DocumentNode.PropertyNames.CreatePropertyName("Visible");
#pragma warning restore 419, 1574
		}

		/// <summary>
		/// Significance level handed to TukeyKramerCircles when a panel's circles are first built;
		/// the public setter keeps it within 0.0001 to 0.999.
		/// </summary>
		private readonly UndoableProperty<double> alphaLevel;
		/// <summary>
		/// Width of the area in pixels, where -1 means automatic; OnResize writes it from a drag.
		/// </summary>
		private readonly UndoableProperty<float> span;
		/// <summary>
		/// Off by default; Render, Pick and RenderHighlight all return early while it is false.
		/// </summary>
		private readonly UndoableProperty<bool> visible;

		/// <summary>
		/// New nodes start hidden, with automatic span (-1) and a significance level of 0.01.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal BoxPlotComparisonCircles()
		{
			CreateProperty(PropertyNames.Visible, out this.visible, false);
			CreateProperty(PropertyNames.Span, out this.span, -1);
			CreateProperty(PropertyNames.AlphaLevel, out this.alphaLevel, 0.01);
		}

		/// <summary>
		/// Reads the properties in the same order that GetObjectData writes them.
		/// </summary>
		private BoxPlotComparisonCircles(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);
			DeserializeProperty(info, context, PropertyNames.Span, out this.span);
			DeserializeProperty(info, context, PropertyNames.AlphaLevel, out this.alphaLevel);
		}

		#region IPlot2dResizeableArea Members
		string IPlot2dResizeableArea.Id => "ComparisonCircles";
		#endregion

		#region IPlot2dArea Members
		/// <summary>
		/// The area sits on the right of the panel, which is why OnResize negates the drag width.
		/// </summary>
		Alignment IPlot2dArea.Alignment => Alignment.Right;

		float IPlot2dArea.AutoHidePriority => 150.0f;

		/// <summary>
		/// Resolved from the node's ancestors on every access rather than stored.
		/// </summary>
		private BoxPlot Plot => base.Context.GetAncestor<BoxPlot>();

		/// <summary>
		/// Must exist to implement IPlot2dArea.  
		/// </summary>
		void IPlot2dArea.Activate(RenderContext ctx, PointF point)
		{
		}

		/// <summary>
		/// Gives each category a fifth of the render width: a width of 1000 with 4 categories
		/// returns 1000 / 4 * 0.2 = 50. With no context or no categories it falls back to 150. Plot
		/// is read before the null check on ctx.
		/// </summary>
		float IPlot2dArea.GetPreferredSpan(RenderContext ctx)
		{
			int numCategories = Plot.Trellis.GetColumnMapper().CategoryCount;
			if (ctx != null && numCategories > 0)
			{
				return ctx.Bounds.Width / numCategories * .2f;
			}

			return 150;
		}

		/// <summary>
		/// Must exist to implement IPlot2dArea.  
		/// </summary>
		void IPlot2dArea.Mark(Plot2dMarkInfo markInfo, Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext)
		{
		}

		/// <summary>
		/// Finds the circle nearest the pick position in each panel and, if one is close enough,
		/// reports its box as the pick result with tooltip details; otherwise it checks whether the
		/// info text was hit.
		/// </summary>
		void IPlot2dArea.Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Elteno.Dxp.Application.Visuals.Components.Plot2dViewContext viewContext)
		{
			if (!Visible) return;
			ContinuousRowMapper yMapper = ((IContinuousAxis)Plot.YAxis.Continuous).RowMapper;
			foreach (Plot2dPanel panel in layout.Panels)
			{
				BoxPlot.PanelLayout panelLayout = (BoxPlot.PanelLayout)panel.CustomData;
				// Skips panels that have no boxes or that Render has not yet given circles.
				if (panelLayout == null || !panelLayout.Boxes.Any()) continue;
				object o;
				panel.CustomProperties.TryGetValue("TukeyKramerCircles", out o);
				TukeyKramerCircles tukeyKramerCircles = o as TukeyKramerCircles;
				if (tukeyKramerCircles == null) continue;

				//In some cases, 2 circles might overlap, and the user might not be able to pick the right circle.
				
				TukeyKramerCircles.ComparisonCircle hitCircle = null;
				// Starting from the pick tolerance means only circles closer than that distance
				// count, and among overlapping circles the nearest one wins.
				float minDistance = pickInfo.Distance;
				foreach (TukeyKramerCircles.ComparisonCircle cc in tukeyKramerCircles.Circles.Values)
				{
					float distance = cc.DistanceToPoint(pickInfo.Position);
					if (distance < minDistance)
					{
						minDistance = distance;
						hitCircle = cc;
					}
				}


				if (hitCircle != null)
				{
					// Ties the circle back to its box through the shared aggregated-view row
					// index; SingleOrDefault throws if two boxes share that index.
					BoxPlot.BoxElement hitBoxElement = 
						panelLayout.Boxes.SingleOrDefault(boxElementCandidate => boxElementCandidate.AggregatedViewRowIndex == hitCircle.AggregatedViewRowIndex);
					if (hitBoxElement != null)
					{
						var marker = hitBoxElement.GetBoxAreaPickMarker(Plot, BoxPlot.BoxAreaDefinition.Full, Plot.PlotDataModel.View, Plot.BaseSelectionsOnScatterPlotView);
						// The statistical-measures detail adds the circle's average, formatted
						// with the Y axis mapper. Other axis details, except the Y one, generate
						// their values from the circle's single row in the aggregated view.
						foreach (DetailItem detailItem in Plot.GetDetails().Items)
						{
							if (detailItem.Visible == false) continue;
							AxisDetailItem axisDetailItem = detailItem as AxisDetailItem;
							if (detailItem is BoxPlotStatisticalMeasuresDetailItem)
							{
								marker.Details.Add(new TextPlotDetail("Avg", yMapper.GetFormattedValue(hitCircle.Avg)));
							}
							else if (detailItem is AxisDetailItem && detailItem.DisplayName != Properties.Resources.DisplayName_Y)
							{
								DataRowCursorBuilder dataCursorBuilder = new DataRowCursorBuilder(hitCircle.AggregatedView);
								dataCursorBuilder.WhereRow(hitCircle.AggregatedViewRowIndex);
								DetailsCursor details =
									 new DetailsCursor(axisDetailItem.GetDetailGenerators(dataCursorBuilder, hitCircle.AggregatedView));
								details.ForAll(dataCursorBuilder, delegate(IPlotDetail detail) { marker.Details.Add(detail); });
							}
						}
						// The first panel with a matching box ends the whole pick, so panels after
						// it are not checked.
						pickInfo.SetResult(marker);
						return;
					}
				}

				//the text needs to be picked, pick it
				if (tukeyKramerCircles.InfoTextAreaBounds.Contains(pickInfo.Position))
				{
					// InfoTextAreaBounds is the inset rectangle stored by Render. A hit on blank
					// text still returns, which ends the pick without setting a result.
					if (!String.IsNullOrWhiteSpace(tukeyKramerCircles.InfoText))
					{
						var marker = new RenderedLabel(tukeyKramerCircles.InfoTextAreaBounds, tukeyKramerCircles.InfoText, tukeyKramerCircles.InfoText);
						pickInfo.SetResult(marker);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Must exist to implement IPlot2dArea.  
		/// </summary>
		void IPlot2dArea.ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor)
		{
		}

		/// <summary>
		/// Must exist to implement IPlot2dPanelArea.
		/// </summary>
		void IPlot2dPanelArea.BeginRender(int pageIndex, Plot2dViewContext viewContext)
		{
		}

		/// <summary>
		/// Places the area's box in the scale-area containment model.
		/// </summary>
		Box IPlot2dArea.CreateBox(Box parent)
		{
			return new Box(ContainmentModel.ScaleArea, parent);
		}

		bool IPlot2dArea.SupportsPlotInteraction
		{
			get { return false; }
		}

		bool IPlot2dArea.SupportsAxisMarking
		{
			get { return false; }
		}

		void IPlot2dArea.EndRender()
		{
		}

		/// <summary>
		/// Returns 0 because the BoxPlotArea isn't rendered outside the panel.
		/// </summary>
		float IPlot2dPanelArea.GetPreferredOutsideExtensionSpan(RenderContext ctx, Alignment alignment)
		{
			// Adds no extra room outside the panel on any side.
			return 0;
		}

		/// <summary>
		/// Renders the comparison circles area.
		/// </summary>
		/// <param name="ctx">The render context.</param>
		/// <param name="panel">The panel to render.</param>
		/// <param name="drawArea">The panel draw area.</param>
		/// <param name="plotView">The plot data view.</param>
		/// <param name="viewContext">The view context.</param>
		void IPlot2dPanelArea.Render(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea drawArea, DataView2 plotView, Plot2dViewContext viewContext)
		{
			// Nothing is drawn until the area is visible and the plot has an aggregated view.
			if (visible.Value == false || Plot.BoxPlotAggregatedView == null) return;
			BoxPlot.PanelLayout panelLayout = (BoxPlot.PanelLayout)panel.CustomData;
			if (panelLayout == null || !panelLayout.Boxes.Any()) return;
			// Circles are only drawn when the X axis is categorical.
			if ((panelLayout.XDeviceMapper.RowMapper is CategoryMapper) == false) return;

			RectangleF outerBounds = drawArea.DrawArea.OuterBounds, infoTextBounds = drawArea.Corners[Alignment.Bottom].Area;
			// All circles share this horizontal center: the middle of the area.
			float centerXCoordinate = (outerBounds.Left + outerBounds.Right) / 2;

			IndexSet markedRows = Plot.PlotDataModel.GetMarkedRows_DoNotUseForNewCode();
			bool allBoxPlotsAreSelected = true;

			//Data in the aggregated view can't span multiple areas, so we need to figure out if our selections are on the start part 
			//of teh areafram alias. Do this by checking if the count changes after anding the selections with the start of the area
			IndexSet borderMarkedRows = IndexSet.And(panel.GetRowsAsSelection(Plot.PlotDataModel.View), markedRows);
			// The flag stays true only when some rows are marked and every one of them lies in
			// this panel. For example, 10 marked rows with 6 of them in this panel gives an
			// intersection of 6, which is not 10, so the flag is cleared.
			if (borderMarkedRows.Count < 1 || borderMarkedRows.Count != markedRows.Count)
				allBoxPlotsAreSelected = false;

			DeviceMapper yMapper = panel.YDeviceMapper;
			
			
			object o;
			TukeyKramerCircles tukeyKramerCircles;

			//reuse the current tukeyKramerCircles if it exists
			if (panel.CustomProperties.TryGetValue("TukeyKramerCircles", out o))
				tukeyKramerCircles = o as TukeyKramerCircles;
			else
			{
				// Built only once per panel. Later renders reuse the cached object, so AlphaLevel,
				// the selection flag and the bounds passed here only matter when it is first
				// built.
				tukeyKramerCircles = new TukeyKramerCircles(panelLayout.Boxes, yMapper, AlphaLevel,
					allBoxPlotsAreSelected, centerXCoordinate, panelLayout.Panel.OuterBounds, Plot.UseRelativeScale,
					outerBounds.Width);
				panel.CustomProperties["TukeyKramerCircles"] = tukeyKramerCircles;
			}

			List<TukeyKramerCircles.ComparisonCircle> selectedComparisonCircles =
				new List<TukeyKramerCircles.ComparisonCircle>();

			//Update X coordinates before rendering
			foreach (TukeyKramerCircles.ComparisonCircle circle in tukeyKramerCircles.Circles.Values.Where(circle => circle != null))
			{
				// X is reset on every render because the cached circles can outlive a change in
				// the area's position.
				circle.X = centerXCoordinate;
				if (circle.DrawMode == TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.Selected)
					selectedComparisonCircles.Add(circle);
			}

			StyleSheet styleSheet = base.Context.GetService<StyleManager>().StyleSheet;
			// The three path styles share the same classes and differ only by pseudo class: none
			// for significant, "active" for not significant and "selected" for selected circles.
			Box significantColor =
				Box.CreatePath(ContainmentModel.VisualContent, styleSheet); //draw default
			significantColor.AddClasses(new[] { "box-plot", "comparison-circle" });

			Box notSignificantColor =
				Box.CreatePath(ContainmentModel.VisualContent, styleSheet); //draw default
			notSignificantColor.AddClasses(new[] { "box-plot", "comparison-circle" });
			notSignificantColor.AddPseudoClass("active");

			Box selectedColor =
				Box.CreatePath(ContainmentModel.VisualContent, styleSheet); //draw default
			selectedColor.AddClasses(new[] { "box-plot", "comparison-circle" });
			selectedColor.AddPseudoClass("selected");

			// This cell style supplies both the background color for the area and the color of the
			// info text.
			FontOverrideBox infoTextStyle = new FontOverrideBox(ContainmentModel.TableCell[ContainmentModel.VisualContent], panel.ViewContext.ContainerBox, fontInfo: default(FontInfo?));
			infoTextStyle.AddClass("value-cell");

			// Drawing order matters. The area is filled first, then the fills of selected circles,
			// then outlines of unselected circles, and last the selected outlines, so selected
			// circles stay on top.
			using (ctx.UseClip(outerBounds))
			{
				//set AntiAliasing
				ctx.AntiAlias = true;

				// if there exists a selected circle, we need to fill in the whole area with white FIRST else
				// when 2 similarly colored circles overlap, they will appear unique to each other
				ctx.DrawRectangle(infoTextStyle.BorderTopColor, outerBounds);

				//next, draw the selected circles' fill
				foreach (TukeyKramerCircles.ComparisonCircle comparisonCircle in selectedComparisonCircles.Where(selectedCircle => selectedCircle.Visible))
					comparisonCircle.DrawBackground(ctx, Box.CreatePath(ContainmentModel.Visual, styleSheet).BackgroundColor);

				//draw the circles now
				foreach (TukeyKramerCircles.ComparisonCircle comparisonCircle in tukeyKramerCircles.Circles.Values.Where(circle => circle.Visible))
				{
					// Selected circles are skipped here and drawn after this loop; any draw mode
					// not listed throws.
					switch (comparisonCircle.DrawMode)
					{
						case TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.SignificantlyDifferent:
							// Significantly different circles are drawn with the value 1 and
							// not-significant ones with 2.
							comparisonCircle.Draw(ctx, significantColor.Color.ToColor(), 1);
							break;

						case TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.NotSignificantlyDifferent:
							comparisonCircle.Draw(ctx, notSignificantColor.Color.ToColor(), 2);
							break;

						case TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode.Selected:
							break;

						default:
							throw new EnumNotImplementedException<TukeyKramerCircles.ComparisonCircle.ComparisonCircleDrawMode>(comparisonCircle.DrawMode);
					}
				}

				//draw any selected circles now
				foreach (TukeyKramerCircles.ComparisonCircle comparisonCircle in selectedComparisonCircles.Where(selectedCircle => selectedCircle.Visible))
					comparisonCircle.Draw(ctx, selectedColor.Color.ToColor(), 2);
			}

			// The info text sits in the bottom corner of the panel, inset by 10 pixels
			// horizontally and 3 vertically. The inset rectangle is stored so Pick can test hits
			// against it.
			using (ctx.UseClip(infoTextBounds))
			using (ctx.UseFont(Plot.Table.FontInternal))
			{
				infoTextBounds.Inflate(-10, -3);
				tukeyKramerCircles.InfoTextAreaBounds = infoTextBounds;
				// NoWrap keeps each line of the info text on a single rendered line, which is
				// clipped to the bounds.
				ctx.StringFormat.FormatFlags |= SfStringFormatFlags.NoWrap;

				ctx.RenderMultilineStringAsLines(tukeyKramerCircles.InfoText, infoTextBounds, 
					infoTextStyle.Color, Plot.Table.FontInternal.Height, ctx.DrawString);
			}
		}

		/// <summary>
		/// Draws a highlight on every cached circle whose aggregated-view row is among the
		/// currently highlighted rows.
		/// </summary>
		void IPlot2dPanelArea.RenderHighlight(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea panelDrawArea, DeviceMapper deviceMapper)
		{
			if (visible.Value == false) return;
			object o;
			panel.CustomProperties.TryGetValue("TukeyKramerCircles", out o);
			TukeyKramerCircles tukeyKramerCircles = o as TukeyKramerCircles;
			if (tukeyKramerCircles == null) return;

			Selection highlightedRows = Plot.PlotDataModel.GetHighlightedRows();
			DataView2WithHierarchies boxPlotAggregatedView = (DataView2WithHierarchies)Plot.BoxPlotAggregatedView;

			// Single throws unless exactly one extra data configuration has this view name.
			PlotDataConfiguration boxPlotAggregatedViewPlotDataConfiguration =
				Plot.DataConfiguration.AdditionalDataConfigurations.Single(
					configuration => configuration.ViewName == "BoxPlotAggregatedViewa84c0756-8401-4caf-bf2d-d13bd3d1b3a5");


			// Converts the highlighted rows into row indexes of the aggregated view, limited to
			// the plot's filtered rows, so they can be matched against AggregatedViewRowIndex.
			IndexSet highlightedRowsInBoxPlotAggregatedView =
				 highlightedRows.GetIndexSet(boxPlotAggregatedView, boxPlotAggregatedViewPlotDataConfiguration,
				Plot.Data.GetFilteredRows());

			using (ctx.UseClip(panelDrawArea.DrawArea.OuterBounds))
			{
				//Visual highlight
				foreach (TukeyKramerCircles.ComparisonCircle comparisonCircle in tukeyKramerCircles.Circles.Values)
				{
					if (highlightedRowsInBoxPlotAggregatedView.Contains(comparisonCircle.AggregatedViewRowIndex))
						comparisonCircle.DrawHighlight(ctx, panel.ViewContext.ContainerBox);
				}
			}
		}

		/// <summary>
		/// Must exist to implement IPlot2dPanelArea.
		/// </summary>
		void IPlot2dPanelArea.RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
		{
		}
		#endregion

		#region IPlot2dResizeableArea members
		/// <summary>
		/// Lets the area grow until the panel and the area together leave two minimum panel widths.
		/// For example, a panel width of 400 and a span of 100 give a total of 500, so with a
		/// minimum width of 100 the limit is 300. The limit is floored at 0, and the range starts
		/// at 1.
		/// </summary>
		ResizeHandle IPlot2dResizeableArea.CreateResizeHandle(Plot2dLayout layout, RenderContext ctx, RectangleF area)
		{
			int width = layout.Sizes.PanelSize.Width;
			int span = layout.Sizes.GetPanelAreaSpan(this);
			int totalWidth = width + span;
			float max = Math.Max(0, totalWidth - Plot2dLayout.PageLayout.MinimumPanelSize.Width * 2);
			// The handle is built on the node obtained through DocumentNodeHandle's LiveNode, and
			// drags call that node's OnResize.
			BoxPlotComparisonCircles liveNode = new DocumentNodeHandle<BoxPlotComparisonCircles>(this).LiveNode;
			return new ResizeHandle(liveNode, area.Width, Alignment.Right, liveNode.OnResize, new RangeF(1, max));
		}
		#endregion

		#region ISerializable Members
		/// <summary>
		/// Writes the properties in the order that the deserializing constructor reads them.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.visible);
			SerializeProperty(info, context, this.span);
			SerializeProperty(info, context, this.alphaLevel);
		}
		#endregion

		/// <summary>
		/// Because the area is right-aligned, a positive drag width shrinks it. An original width
		/// of 100 dragged by 20 becomes 80, which is then clamped to the handle's range.
		/// </summary>
		private void OnResize(ResizeHandle resizeHandle, Size size)
		{
			int delta = size.Width;
			delta = -delta;
			this.span.Value = resizeHandle.AvailableSpanRange.Clamp(resizeHandle.OriginalWidth + delta);
		}

		[ApiVersionAttribute("2.1.0")]
		public double AlphaLevel
		{
			get { return this.alphaLevel.Value; }
			[ApiVersionAttribute("2.1.0")]
			set
			{
				// Values outside 0.0001 to 0.999 are rejected before the stored value changes.
				Robustness.ValidateArgumentRange("AlphaLevel", 0.0001, 0.999, value);
				this.alphaLevel.Value = value;
			}
		}
		
		/// <summary>
		/// The span in pixels. You can reset to automatic mode by setting it to -1.0f.
		/// </summary>
		[ApiVersionAttribute("2.1.0")]
		public float Span
		{
			get 
			{
				// -1 is passed through to mean automatic. Any other value is at least 5, so a
				// stored 2 or -3 reads as 5.
				return span.Value != -1 ? Math.Max(span.Value, 5f) : span.Value;
			}
			// The setter does not check the value; the getter's minimum of 5 applies only when the
			// value is read.
			set { this.span.Value = value; }
		}

		[ApiVersionAttribute("2.1.0")]
		public bool Visible
		{
			// Reads and writes the undoable flag that gates rendering, picking and highlighting.
			get { return this.visible.Value; }
			set { this.visible.Value = value; }
		}

	}
}
