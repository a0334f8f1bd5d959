using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Do not use directly, subject to non-backward compatible change without notice.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class PieChartRenderer
	{
		#region Constants

		private const double degreesToRads = Math.PI / 180.0;
		private const double radsToDegrees = 180.0 / Math.PI;
		private static readonly double sqrt2 = Math.Sqrt(2);

		private const int highlightMargin = 3;
		private const int negativeMargin = 2;

		private const float startingArc = -90;	// Pies begin at the top of the circle
		private const int minEdgeWidth = 5;		// smallest outline thickness in pixels (times 2*pi) for which we use an arc rather than a pie edge

		#endregion

		#region Rendering

		/// <summary>
		/// Internal render routine for pie chart visualization.
		/// </summary>
		/// <param name="outerPanel">Panel used to calculate layouts.</param>
		/// <param name="viewContext">View context used to calculate layouts.</param>
		/// <param name="dataAttributes">Attributes from data binding.</param>
		/// <param name="visualAttributes">Attributes from visual tables.</param>
		/// <param name="renderedPieLabels">Out parameter that receives rendered labels so they can be checked for prerendering overlaps.</param>
		/// <param name="markedOutlineEffect">The effect used to indicate marking, or null if no marking indication is desired.</param>
		internal static void Render(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, IList<RenderedLabel> renderedPieLabels, ColorEffect markedOutlineEffect)
		{
            DataView2 innerView = dataAttributes.Plot.PlotDataModel.InnerView;
            if (innerView == null)
            {
                return;
            }

            dataAttributes.RenderContext.AntiAlias = true;

            PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);
            RectangleF pieBounds = pieChartLayout.PieBounds;
            RectangleF labelBounds = pieChartLayout.LabelBounds;
            bool pieConsistsOfJustASingleSector = pieChartLayout.PieConsistsOfJustASingleSector;

			//  render the items
			foreach (PieChartSectorInformation cursor in pieChartLayout)
			{
				if (cursor == null || double.IsNaN(cursor.Value))
				{
					continue;
				}

				// Marked sectors skip the default outline because the marked effect outline will
				// be drawn over them.
				bool drawDefaultOutline = (markedOutlineEffect == null || !cursor.IsMarked);
                Elteno.Dxp.Framework.Styles.ColorInfo backgroundColor = viewContext.ContainerBox.GetBackgroundColorInHierarchy();
                PieChartRenderer.DrawSector(dataAttributes.RenderContext, pieConsistsOfJustASingleSector, cursor.SectorColor, pieBounds, cursor.ArcStart, cursor.GetArc(pieBounds), pieChartLayout.Radius, drawDefaultOutline, backgroundColor);
			}

			//	render edge effects after everything has been filled to ensure correctness
			if (markedOutlineEffect != null)
			{
				foreach (PieChartSectorInformation cursor in pieChartLayout)
				{
					if (cursor == null || !cursor.IsMarked || double.IsNaN(cursor.Value))
					{
						continue;
					}

					ColorInfo color = markedOutlineEffect.ApplyEffect(cursor.SectorColor);
					//  draw arc if it makes more sense than drawing a full pie
					//  (both at degenerate cases of 1 and of 359/360)
					if (pieConsistsOfJustASingleSector)
					{
						dataAttributes.RenderContext.DrawArc(color, pieBounds, cursor.ArcStart, Math.Abs(cursor.GetArc(pieBounds)));
					}
					else
					{
						dataAttributes.RenderContext.DrawPie(color, pieBounds, cursor.ArcStart, Math.Abs(cursor.GetArc(pieBounds)));
					}
				}
			}

			int sectorsLabeled = 0;

			if (visualAttributes.LabelVisibility != LabelVisibility.None)
			{
				using (dataAttributes.RenderContext.UseFont(visualAttributes.LabelFontInternal))
				{
					foreach (PieChartSectorInformation cursor in pieChartLayout)
					{
						if (cursor == null || double.IsNaN(cursor.Value))
						{
							continue;
						}

						float arc = Math.Abs(cursor.GetArc(pieBounds));

						// && binds tighter than ||, so with Marked visibility a marked sector is
						// labelled even when its label is empty.
						if (!string.IsNullOrEmpty(cursor.Label) && visualAttributes.LabelVisibility == LabelVisibility.All
							|| visualAttributes.LabelVisibility == LabelVisibility.Marked && cursor.IsMarked)
						{
							// (int)(arc / 3.6) is the sector's whole percentage; a 10.8 degree arc
							// is 3 percent and is labelled only if the limit is 3 or less.
							// MaxNumberOfLabels caps the count in sector order.
							if (sectorsLabeled < visualAttributes.MaxNumberOfLabels &&
								(int)(arc / 3.6f) >= visualAttributes.LabelPercentageLimit)
							{
								GenerateLabel(dataAttributes.RenderContext, pieConsistsOfJustASingleSector, cursor.Label, labelBounds, cursor.ArcStart, arc, visualAttributes, renderedPieLabels, dataAttributes.Panel, cursor.Index);
								++sectorsLabeled;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Renders highlights on the PieChart.
		/// </summary>
		/// <param name="outerPanel">Panel used to calculate layouts.</param>
		/// <param name="viewContext">View context used to calculate layouts.</param>
		/// <param name="dataAttributes">Attributes from data binding.</param>
		/// <param name="visualAttributes">Attributes from visual tables.</param>
		/// <param name="highlightedRows">Rows to highlight.</param>
		internal static void RenderPanelHighlight(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, IndexSet highlightedRows)
		{
            dataAttributes.RenderContext.AntiAlias = true;

            DataView2 innerView = dataAttributes.Plot.PlotDataModel.InnerView;
            if (innerView == null)
            {
                return;
            }

            PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);

            float[] adjustedArcStarts = new float[pieChartLayout.Sectors];
            float[] adjustedArcEnds = new float[pieChartLayout.Sectors];
            int countAdjustedArcs = 0;
            RectangleF pieBounds = pieChartLayout.PieBounds;

			//  render the items
			foreach (PieChartSectorInformation cursor in pieChartLayout)
			{
				if (cursor == null || double.IsNaN(cursor.Value) || !highlightedRows[cursor.RowIndex])
				{
					continue;
				}

				adjustedArcStarts[countAdjustedArcs] = cursor.ArcStart;
				adjustedArcEnds[countAdjustedArcs] = cursor.ArcStart + Math.Abs(cursor.GetArc(pieBounds));
				++countAdjustedArcs;
			}

			// Adjacent highlighted sectors are merged so a run of sectors gets one frame instead
			// of a frame around each.
			int sectorsToDraw = CombineAdjacentArcs(adjustedArcStarts, adjustedArcEnds, countAdjustedArcs);
			for (int s = 0; s < sectorsToDraw; ++s)
			{
                Elteno.Dxp.Framework.Styles.ColorInfo color = viewContext.ContainerBox.Color;
				DrawSectorFrame(dataAttributes.RenderContext, pieBounds, color, adjustedArcStarts[s], adjustedArcEnds[s] - adjustedArcStarts[s]);
			}
		}

		/// <summary>
		/// Renders detail picking.
		/// </summary>
		/// <param name="outerPanel">Panel used to calculate layouts.</param>
		/// <param name="viewContext">View context used to calculate layouts.</param>
		/// <param name="dataAttributes">Attributes from data binding.</param>
		/// <param name="visualAttributes">Attributes from visual tables.</param>
		/// <param name="pickInfo">Data structure to be filled with picking information.</param>
		internal static void PickPanel(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, Plot2dPickInfo pickInfo)
		{
            // A 2x2 pixel probe around the pointer, so a point exactly on an edge still meets a
            // region.
            RectangleF pickBounds = new RectangleF(pickInfo.Position.X - 1, pickInfo.Position.Y - 1, 2, 2);

            // Set up the cursors
            DataView2 innerView = dataAttributes.Plot.PlotDataModel.InnerView;

            if (innerView == null)
            {
                return;
            }

            PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);
			SfGraphics graphics = dataAttributes.RenderContext.GetService<SfGraphics>();

			foreach (PieChartSectorInformation cursor in pieChartLayout)
			{
				if (double.IsNaN(cursor.Value))
				{
					continue;
				}

				int selectedIndex = cursor.RowIndex;
				// The first sector in layout order that meets the probe wins, and the method
				// returns right after setting the result.
				using (SfRegion relevantPieSector = cursor.GetPieSector(dataAttributes, visualAttributes))
				{
					relevantPieSector.Intersect(pickBounds);

					if (!relevantPieSector.IsEmpty(graphics))
					{
						string tupleId = dataAttributes.Plot.PlotDataModel.GetTupleId(selectedIndex, true);
						Marker result;
						RectangleF bounds = relevantPieSector.GetBounds(graphics);
						// Sectors that aren't interactive still give a tooltip target, but the
						// marker is empty with no row.
						if (cursor.Interactive)
						{
							result = new Marker(innerView, selectedIndex, bounds, tupleId);
						}
						else
						{
							result = Marker.CreateEmpty(innerView, bounds, tupleId);
						}

						DataRowCursorBuilder whereCursor = new DataRowCursorBuilder(innerView);
						whereCursor.WhereRow(selectedIndex);
						DetailsCursor detailsCursor = new DetailsCursor(dataAttributes.Details.GetDetailGenerators(whereCursor));
						detailsCursor.ViewContext = viewContext;
						detailsCursor.PieChartSectorInformation = cursor;
						detailsCursor.ForAll(whereCursor, result.Details.Add);
						pickInfo.SetResult(result);
						return;
					}
				}
			}
		}

		internal static PieChartSectorInformation ActivatePanel(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, PointF point)
		{
            RectangleF pickBounds = new RectangleF(point.X - 1, point.Y - 1, 2, 2);

			PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);
			SfGraphics graphics = dataAttributes.RenderContext.GetService<SfGraphics>();

			foreach (PieChartSectorInformation cursor in pieChartLayout)
			{
				if (double.IsNaN(cursor.Value))
				{
					continue;
				}

				using (SfRegion relevantPieSector = cursor.GetPieSector(dataAttributes, visualAttributes))
				{
					relevantPieSector.Intersect(pickBounds);
					if (!relevantPieSector.IsEmpty(graphics))
					{
						return cursor;
					}
				}
			}

			return null;
		}

		internal static PieChartSectorInformation PickNextPanel(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, Plot2dPickNextInfo pickInfo)
		{
			PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);

			if (dataAttributes.CurrentSector != null)
			{
				int toSelect = dataAttributes.CurrentSector.Index;
				if (pickInfo.Direction == PickDirection.Right || pickInfo.Direction == PickDirection.Down)
				{
					++toSelect;
				}
				else
				{
					--toSelect;
				}

                // Adding Sectors before taking the remainder wraps -1 round to the last sector, so
                // keyboard moves go all the way round the pie. A pie with zero sectors would
                // divide by zero here.
                toSelect = (toSelect + pieChartLayout.Sectors) % pieChartLayout.Sectors;

                int innerRowCount = ((DataView2)dataAttributes.Plot.PlotDataModel.InnerView).GetRowCount();
                IndexSet hitSet = new IndexSet(innerRowCount, false);
				hitSet.AddIndex(pieChartLayout[toSelect].RowIndex);
				pickInfo.Result = new PickResult(hitSet);
					
				return pieChartLayout[toSelect];
			}

			return null;
		}

		internal static PieChartSectorInformation MarkPanel(Plot2dPanel outerPanel, Plot2dViewContext viewContext, PieChartDataAttributes dataAttributes,
			PieChartVisualAttributes visualAttributes, Plot2dMarkInfo markInfo)
		{
			RectangleF bounds = markInfo.BoundingBox;
			PieChartLayout pieChartLayout = PieChartRenderer.GetPieChartLayout(outerPanel, viewContext, dataAttributes, visualAttributes);
            PieChartSectorInformation lastMarked = null;

			SfGraphics graphics = dataAttributes.RenderContext.GetService<SfGraphics>();

			foreach (PieChartSectorInformation cursor in pieChartLayout)
			{
				if (!cursor.Interactive || double.IsNaN(cursor.Value))
				{
					continue;
				}

				using (SfRegion region = cursor.GetPieSector(dataAttributes, visualAttributes))
				{
					// Regions of tiny pies can be empty; the centre and the point where the sector
					// starts on the rim are then tested against the marking bounds instead.
					if (region.IsEmpty(graphics))
					{
						//	for tiny pies, we instead use the center of the pie as a marking probe
						RectangleF pieBounds = pieChartLayout.PieBounds;
						double radius = pieBounds.Height / 2;
						double xCenter = pieBounds.X + pieBounds.Width / 2;
						double yCenter = pieBounds.Y + pieBounds.Height / 2;

						double xRadius = xCenter + radius * Math.Cos(degreesToRads * cursor.ArcStart);
						double yRadius = yCenter + radius * Math.Sin(degreesToRads * cursor.ArcStart);

						PointF center = new PointF((float)xCenter, (float)yCenter);
						PointF atRadius = new PointF((float)xRadius, (float)yRadius);

						if ((bounds.Contains(center) || bounds.Contains(atRadius)) &&
							(markInfo.IsRectangleMarking || PolygonCalculations.Contains(center, markInfo.Bounds) || PolygonCalculations.Contains(atRadius, markInfo.Bounds)))
						{
							markInfo.MarkIndex(cursor.RowIndex);
							lastMarked = cursor;
						}
					}
					else
					{
						if (markInfo.IsRectangleMarking)
						{
							region.Intersect(bounds);
						}
						else
						{
							PointF[] points = markInfo.Bounds.ToArray();
							// A lasso needs at least three points to make a polygon; with fewer,
							// nothing is marked.
							if (points.Length >= 3)
							{
								using (SfGraphicsPath path = new SfGraphicsPath())
								{
									path.AddPolygon(points);
									using (SfRegion polyRegion = new SfRegion(path))
									{
										region.Intersect(polyRegion);
									}
								}
							}
							else
							{
								// not enough points to make a polygon, just mark nothing.
								region.MakeEmpty();
							}
						}

						if (!region.IsEmpty(graphics))
						{
							markInfo.MarkIndex(cursor.RowIndex);
							lastMarked = cursor;
						}
					}
				}
			}
            // The last sector marked in layout order is returned; null if none was marked.
            return lastMarked;
		}

		private static float GetPieRadius(PieChartVisualAttributes visualAttributes)
		{
			if (visualAttributes.LabelPosition == LabelPosition.Outside)
			{
				// Only run on the piesize setting
                return (visualAttributes.PieSize * .85f) / 100f;
			}
			else
			{
				return (visualAttributes.PieSize * 1f) / 100f;
			}
		}

		private static float GetLabelRadius(PieChartVisualAttributes visualAttributes)
		{
			if (visualAttributes.LabelPosition == LabelPosition.Outside)
			{
				// Only run on the piesize setting
				return (visualAttributes.PieSize * .85f) / 100f;
			}
			else
			{
				// Inside labels sit on a circle at 80 percent of the pie radius, within the
				// slices; outside labels use the same radius as the pie and are pushed out by
				// their anchor.
				return (visualAttributes.PieSize * .8f) / 100f;
			}
		}

		private static RectangleF GetLabelBounds(PieChartDataAttributes dataAttributes, PieChartVisualAttributes visualAttributes)
		{
			RectangleF renderBounds = new RectangleF();
			float panelCenterX = (dataAttributes.Panel.InnerBounds.Right + dataAttributes.Panel.InnerBounds.Left) / 2f;
			float panelCenterY = (dataAttributes.Panel.InnerBounds.Bottom + dataAttributes.Panel.InnerBounds.Top) / 2f;

			// The smaller panel side is used so the pie stays round and fits in the panel.
			float panelRadius = Math.Min(dataAttributes.Panel.InnerBounds.Height, dataAttributes.Panel.InnerBounds.Width) / 2f;
			panelRadius *= GetLabelRadius(visualAttributes);

			renderBounds.X = panelCenterX - panelRadius;
			renderBounds.Y = panelCenterY - panelRadius;
			renderBounds.Width = 2 * panelRadius;
			renderBounds.Height = 2 * panelRadius;
			return renderBounds;
		}

		/// <summary>
		/// Do not use directly, subject to non-backward compatible change without notice.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static RectangleF GetPieBounds(PieChartDataAttributes dataAttributes, PieChartVisualAttributes visualAttributes)
		{
			RectangleF renderBounds = new RectangleF();
			float panelCenterX = (dataAttributes.Panel.InnerBounds.Right + dataAttributes.Panel.InnerBounds.Left) / 2f;
			float panelCenterY = (dataAttributes.Panel.InnerBounds.Bottom + dataAttributes.Panel.InnerBounds.Top) / 2f;

			float panelRadius = Math.Min(dataAttributes.Panel.InnerBounds.Height, dataAttributes.Panel.InnerBounds.Width) / 2f;
            panelRadius *= GetPieRadius(visualAttributes);

			renderBounds.X = panelCenterX - panelRadius;
			renderBounds.Y = panelCenterY - panelRadius;
			renderBounds.Width = 2 * panelRadius;
			renderBounds.Height = 2 * panelRadius;
			return renderBounds;
		}

		private static float ArcDegreesForMeasureValue(int sectorCount, double measure, double measuresTotal)
		{
			if (double.IsNaN(measure))
			{
				return float.NaN;
			}

			double ratio;

			// When every value in a pie is zero the sectors split the circle evenly; with 4
			// sectors each gets 90 degrees. This also avoids dividing by zero.
			if (FloatingPoint.AlmostEqual(0, measuresTotal))
			{
				ratio = 1.0 / sectorCount;
			}
			else
			{
				//	to find the central angle A enclosing arc s of a pie of radius r c		e circle which has measure m, 
				//  we have A = 2 pi * m / c * r.  A in degrees is 360 * m / c * r.

				ratio = measure / measuresTotal;
			}

			return (float)(360 * ratio);
		}

		private static string LabelForRowIndex(IDataFormatter percentFormatter, IDataFormatter valueFormatter, string formattedCategory, int sectorCount, double measure, double measuresTotal, object dataValue, PieChartVisualAttributes visualAttributes)
		{
			// Percent comes from the arc divided by 360, so an equal split of an all-zero pie
			// shows an even percentage; a 90 degree sector shows 25 percent.
			string percentLabel = percentFormatter.Format(Math.Abs(ArcDegreesForMeasureValue(sectorCount, measure, measuresTotal) / 360.0));
			string valueLabel;
			if (valueFormatter != null)
			{
				valueLabel = valueFormatter.Format(dataValue);

			}
			else
			{
				// With no size column the value object is the boxed 1, so the label shows 1.
				valueLabel = dataValue.ToString();
			}

			//	Percentage only, Value only, Category only, Percentage and value, or Value and Category are all valid combinations
			if (visualAttributes.LabelPercentage)
			{
				if (visualAttributes.LabelValue)
				{
					if (visualAttributes.LabelCategory && formattedCategory.Length > 0)
					{
						return formattedCategory + ", " + valueLabel + " (" + percentLabel + ")";
					}
					else
					{
						return valueLabel + " (" + percentLabel + ")";
					}
				}
				else
				{
					if (visualAttributes.LabelCategory && formattedCategory.Length > 0)
					{
						return formattedCategory + " (" + percentLabel + ")";
					}
					else
					{
						return percentLabel;
					}
				}
			}
			else
			{
				if (visualAttributes.LabelValue)
				{
					if (visualAttributes.LabelCategory && formattedCategory.Length > 0)
					{
						return formattedCategory + ", " + valueLabel;
					}
					else
					{
						return valueLabel;
					}
				}
				else
				{
					if (visualAttributes.LabelCategory && formattedCategory.Length > 0)
					{
						return formattedCategory;
					}
				}
			}

			return string.Empty;
		}

		private static void DrawSector(RenderContext ctx, bool pieConsistsOfJustASingleSector, ColorInfo sectorColor, RectangleF bounds, float arcStart, float arc, float radius, bool drawDefaultOutline, ColorInfo defaultOutlineColor)
		{
            ctx.FillPie(sectorColor, bounds, arcStart, Math.Abs(arc));

            if (drawDefaultOutline)
			{
				//  draw arc if it makes more sense than drawing a full pie
				//  (both at degenerate cases of 1 and of 359/360,
				//	and when the graphic size is small enough that the pie edges
				//	are very close together (smaller than a few pixels in size))
				if (pieConsistsOfJustASingleSector)
				{
                    ctx.DrawArc(defaultOutlineColor, bounds, arcStart, Math.Abs(arc));
                }
                else if (Math.Abs(arc) * degreesToRads * radius > minEdgeWidth)
				{
                    ctx.DrawPie(defaultOutlineColor, bounds, arcStart, Math.Abs(arc));
                }
				else
				{
                    ctx.DrawArc(defaultOutlineColor, bounds, arcStart, Math.Abs(arc));
                }
			}

			// Negative values get a second reddish arc 2 pixels outside the pie so they can be
			// told apart from positive ones of the same size.
			if (arc < 0)
			{
				bounds.Inflate(negativeMargin, negativeMargin);
				ctx.DrawArc(Elteno.Dxp.Framework.Styles.ColorInfo.FromColor(Color.FromArgb(240, 80, 80)), bounds, arcStart, Math.Abs(arc));
			}
		}

		private static void DrawSectorFrame(RenderContext ctx, RectangleF bounds, ColorInfo frameColor, float arcStart, float arc)
		{
			// A full circle is framed by a single ring 3 pixels outside the pie; the sector path
			// below can't build a closed ring.
			if (Math.Abs(arc - 360) < 0.01)
			{
                ctx.DrawArc(frameColor, new RectangleF(bounds.X - highlightMargin, bounds.Y - highlightMargin, bounds.Width + 2 * highlightMargin, bounds.Height + 2 * highlightMargin), arcStart, arc);
				return;
			}

			//	to draw a spreadsheet-like rectangle around a pie sector,
			//	we need three extra computations.

			//	the first is the point where the line (arcStart - arcStart + arc)
			//	extended comes to an intersection with a circle of radius r + 3 sqrt 2.

			double radius, xArcLine, yArcLine, xCenter, yCenter;
			double xExtra = 0;
			double yExtra = 0;

			//	get the center of the bounding box of the pie, and its radius
			float pieMargin = highlightMargin;
			radius = bounds.Height / 2;
			xCenter = bounds.X + bounds.Width / 2;
			yCenter = bounds.Y + bounds.Height / 2;

			//  extend the arc vector, to provide beginning edge extensions
			double xArcStart = radius * Math.Cos(degreesToRads * arcStart) + pieMargin * sqrt2 * Math.Cos(degreesToRads * (45 - arcStart));
			double yArcStart = radius * Math.Sin(degreesToRads * arcStart) - pieMargin * sqrt2 * Math.Sin(degreesToRads * (45 - arcStart));

			//  cut off the extended arc vector at the high side, to provider for ending edge extensions
			double xArcEnd = radius * Math.Cos(degreesToRads * (arcStart + arc)) + pieMargin * sqrt2 * Math.Cos(degreesToRads * (arcStart + arc + 45));
			double yArcEnd = radius * Math.Sin(degreesToRads * (arcStart + arc)) + pieMargin * sqrt2 * Math.Sin(degreesToRads * (arcStart + arc + 45));

			//  get the vectors from the starting and ending points to the appropriate corner of the frame
			double xArcStartCorner = pieMargin * Math.Cos(degreesToRads * (arcStart - 90));
			double yArcStartCorner = pieMargin * Math.Sin(degreesToRads * (arcStart - 90));
			double xArcEndCorner = pieMargin * Math.Cos(degreesToRads * (arcStart + arc + 90));
			double yArcEndCorner = pieMargin * Math.Sin(degreesToRads * (arcStart + arc + 90));

			//  now compute the maximal extent of the sector from the center,
			//  so that the frame is correctly drawn at the limits

			//  determine the angles of the extended arc vectors
			double angleArcStart = radsToDegrees * Math.Atan2(yArcStart, xArcStart);
			double angleArcEnd = radsToDegrees * Math.Atan2(yArcEnd, xArcEnd);
			// Atan2 gives angles in -180..180, so the end is moved forward by a full turn when
			// needed, keeping the swept angle positive.
			if (angleArcEnd < angleArcStart)
			{
				angleArcEnd += 360;
			}

			//  now add a right angle to that value, to get the angle of the other arc vector.
			//	If the initial angle was some arcStart, then the arc vector has angle arcStart + 90
			//  and therefore the normal has angle arcStart + 180.  We translate that arc so that
			//  the origin is at the start of the arc (the center of the normal), so that
			//	the unit vector at the angle becomes the normal of length radius, ending exactly where
			//	we need it to.  Since the arc is polar, this happens to preserve the angle but
			//	not the radius, so we don't need to compensate for the offset of the circle.
			double angleArcEndSpoke = arcStart + arc + 90;
			double angleArcStartSpoke = arcStart - 90;
			// The spoke arc at the centre goes from the end spoke back round to the start spoke,
			// so its sweep must be positive.
			if (angleArcStartSpoke < angleArcEndSpoke)
			{
				angleArcStartSpoke += 360;
			}

			//  if the arc is a major arc, we need to fill in the side of the frame
			//  that is two corners, a hypotenuse, and a new, smaller arc.
			if (arc > 180)
			{
				if (arc < 358)
				{
					//  in the region between 180 and 360, the max extent
					//  of an extended arc is not achieved at the endpoints,
					//  so it must be computed.

					//  given an angle and an side, we can compute the hypotenuse.  The angle
					//  in the isosceles triangle is arc / 2.  Replacing the corner value with a
					//  length drawn along the hypotenuse will exactly form a right triangle,
					//  whose hypotenuse is the extended arc that we are trying to find.
					radius = pieMargin / Math.Sin(degreesToRads * (arc / 2));

					//  limit the extent of the arc to outside the bounds of the pie
					if (radius > bounds.Height / 2 + pieMargin)
					{
						radius = bounds.Height / 2 + pieMargin;
					}
				}
				else
				{
					//  the limiting arc also becomes the hypotenuse when the arc is 360
					radius = bounds.Height / 2 + pieMargin;
				}

				//	compute the intersection of the extended arc vector with the
				//	circle of radius defined by the hypotenuse, along angle
				//	arcStart + 180.
				xExtra = radius * Math.Cos(degreesToRads * (arcStart + arc / 2 - 180));
				yExtra = radius * Math.Sin(degreesToRads * (arcStart + arc / 2 - 180));
			}

			//	we now have all the information we need to start building the path
			using (SfGraphicsPath path = new SfGraphicsPath())
			{
				if (arc > 180)
				{
					//  move to the high fill corner
					path.AddLine((float)(xCenter + xExtra), (float)(yCenter + yExtra),
					//  draw the low arc vector
					(float)(xCenter + xArcStart), (float)(yCenter + yArcStart));
					double angleMeasure = angleArcEnd - angleArcStart;
					// For a major arc the swept angle must be over 180; a shorter measured value
					// means the angles wrapped, so the other way round the circle is used.
					if (angleMeasure < 180)
					{
						angleMeasure = 360 - angleMeasure;
					}
					//  draw an arc from the low arc boundary to the high arc boundary
					path.AddArc(bounds.X - pieMargin, bounds.Y - pieMargin, bounds.Width + 2 * pieMargin, bounds.Height + 2 * pieMargin, (float)angleArcStart, (float)angleMeasure);
					//  draw the high arc vector
					path.AddLine((float)(xCenter + xArcEnd), (float)(yCenter + yArcEnd),
					//  move to the high fill corner
					(float)(xCenter + xExtra), (float)(yCenter + yExtra));

				}
				else
				{
					//  move to the low arc corner
					path.AddLine((float)(xCenter + xArcStartCorner), (float)(yCenter + yArcStartCorner),
					//  draw the low arc vector
						(float)(xCenter + xArcStart), (float)(yCenter + yArcStart));
					//  draw an arc from the low arc boundary to the high arc boundary
					path.AddArc(bounds.X - pieMargin, bounds.Y - pieMargin, bounds.Width + 2 * pieMargin, bounds.Height + 2 * pieMargin, (float)angleArcStart, (float)(angleArcEnd - angleArcStart));
					//  draw the high arc vector
					path.AddLine((float)(xCenter + xArcEnd), (float)(yCenter + yArcEnd),
					//  draw the high spoke vector
						(float)(xCenter + xArcEndCorner), (float)(yCenter + yArcEndCorner));
					//  draw an arc from the high spoke to the low spoke
					path.AddArc((float)(xCenter - pieMargin), (float)(yCenter - pieMargin), 2 * pieMargin, 2 * pieMargin, (float)(angleArcEndSpoke), (float)(angleArcStartSpoke - angleArcEndSpoke));
				}

				using (SfPen pen = new SfPen(frameColor.ToColor()))
				{
					ctx.DrawPath(pen, path);
				}
			}
		}

		private static void GenerateLabel(RenderContext ctx, bool pieConsistsOfJustASingleSector, string label, RectangleF bounds, float arcStart, float arc, PieChartVisualAttributes visualAttributes, IList<RenderedLabel> renderedPieLabels, Plot2dPanel panel, int index)
		{
			SizeF labelSize = ctx.MeasureString(label, 0);

			float centralArc = arcStart + arc / 2;
			double xCenter = bounds.X + bounds.Width / 2;
			double yCenter = bounds.Y + bounds.Height / 2;
			if (pieConsistsOfJustASingleSector)
			{
				xCenter -= labelSize.Width / 2;
				yCenter -= labelSize.Height / 2;
			}
			else
			{
				if (visualAttributes.LabelPosition == LabelPosition.Inside)
				{
					xCenter -= labelSize.Width / 2;
					yCenter -= labelSize.Height / 2;
				}
				else
				{
					// For outside labels the label's corner is chosen by where the middle of the
					// sector points, so the text grows away from the pie. Angles start at -90 and
					// run clockwise, and the last case covers 210 to 270.
					if (startingArc <= centralArc && centralArc < -30)
					{
						yCenter -= labelSize.Height;
					}
					else if (-30 <= centralArc && centralArc < 30)
					{
						yCenter -= labelSize.Height / 2;
					}
					else if (30 <= centralArc && centralArc < 90)
					{
						// y remains same
					}
					else if (90 <= centralArc && centralArc < 150)
					{
						xCenter -= labelSize.Width;
					}
					else if (150 <= centralArc && centralArc < 210)
					{
						xCenter -= labelSize.Width;
						yCenter -= labelSize.Height / 2;
					}
					else
					{
						xCenter -= labelSize.Width;
						yCenter -= labelSize.Height;
					}
				}

				// The anchor is moved out along the middle of the sector to the label circle. A
				// single sector pie keeps its label in the middle of the pie instead.
				xCenter += bounds.Height / 2 * Math.Cos(degreesToRads * centralArc);
				yCenter += bounds.Height / 2 * Math.Sin(degreesToRads * centralArc);
			}

			RectangleF renderBounds = new RectangleF();

			renderBounds.Width = labelSize.Width;
			renderBounds.Height = ctx.FontHeight; // all labels get the same height since overlap is annoying
			renderBounds.X = (float)xCenter;
			renderBounds.Y = (float)yCenter;

            RectangleF panelBounds = panel.OuterBounds;

            // Labels are clipped to the panel's outer bounds on whichever side they cross; the
            // text is not moved back inside.
            if (renderBounds.Left < panelBounds.Left)
            {
                float diff = panelBounds.Left - renderBounds.Left;
                renderBounds.X += diff;
                renderBounds.Width -= diff;
            }
            else if (renderBounds.Right > panelBounds.Right)
            {
                float diff = renderBounds.Right - panelBounds.Right;
                renderBounds.Width -= diff;
            }

            RenderedLabel labels = new RenderedLabel(renderBounds, label);
            labels.Tag = index;
            
            renderedPieLabels.Add(labels);
		}

		/// <summary>
		/// Combines arcs that adjoin to minimize redraws.  For instance, when several sectors are marked, drawing
		/// the highlight for each separately has a much higher chance of 'blinking'.  Instead, we can collect the
		/// count into a group, then draw them all at once, reducing the highlights each to a single frame.
		/// </summary>
		/// <param name="arcStarts">List of arcs, arranged as sorted-by-index-in-arc Min&gt;Max</param>
		/// <param name="arcEnds">List of arcs, arranged as sorted-by-index-in-arc Min&gt;Max</param>		
		/// <param name="sects">Number of indices already collected inot the list</param>
		/// <returns>The number of combined arcs collected</returns>
		private static int CombineAdjacentArcs(float[] arcStarts, float[] arcEnds, int sects)
		{
			int countTwoArcs = sects;
			bool further = true;

			while (countTwoArcs > 1 & further)
			{
				further = false;
				for (int i = 0; i < countTwoArcs - 1; ++i)
				{
					// combine overlapping inner spanning arc pairs
					if (FloatingPoint.AlmostEqual(arcEnds[i], arcStarts[i + 1]))
					{
						// Merging takes over the next arc's end and shifts the rest down one
						// place. The scan then restarts, since the arrays have changed.
						arcEnds[i] = arcEnds[i + 1];
						for (int j = i + 2; j < countTwoArcs; ++j)
						{
							arcStarts[j - 1] = arcStarts[j];
							arcEnds[j - 1] = arcEnds[j];
						}
						--countTwoArcs;
						further = true;
						break;
					}
				}

				//  Deal with the end case where the two only touch on a mod 360 basis
				if (!further
					&& Math.Abs(arcEnds[countTwoArcs - 1] - 270) < 0.01
					&& FloatingPoint.AlmostEqual(arcStarts[0], startingArc))
				{
					arcStarts[0] = arcStarts[countTwoArcs - 1] - 360;
					--countTwoArcs;
					further = true;
					continue;
				}
			}

			return countTwoArcs;
		}

		internal static PieChartLayout GetPieChartLayout(Plot2dPanel outerPanel, Plot2dViewContext viewContext,
			PieChartDataAttributes dataAttributes, PieChartVisualAttributes visualAttributes)
		{
			Dictionary<int, PieChartLayout> allCursors = GetAllPieChartLayouts(outerPanel, viewContext, dataAttributes, visualAttributes);

			//  There is only supposed to be one.
			if (dataAttributes.Panel.Rows.IsEmpty)
			{
				return new PieChartLayout(0);
			}
			else
			{
				int firstRowIndex = dataAttributes.Panel.Rows.First;

				PieChartLayout result;

				// A panel whose first row has no stored layout gets an empty layout keyed by that
				// row, so callers can loop over it without checking for null.
				if (!allCursors.ContainsKey(firstRowIndex))
				{
					return new PieChartLayout(firstRowIndex);
				}
				else
				{
					result = allCursors[firstRowIndex];
				}

				RectangleF pieBounds = GetPieBounds(dataAttributes, visualAttributes);
				RectangleF labelBounds = GetLabelBounds(dataAttributes, visualAttributes);

				result.PieBounds = pieBounds;
				result.LabelBounds = labelBounds;
				// Radius is in pixels and is used by DrawSector to decide whether a thin sector's
				// edges are far enough apart to draw as a pie.
				result.Radius = pieBounds.Width / 2;

				return result;
			}
		}

		private static Dictionary<int, PieChartLayout> GetAllPieChartLayouts(Plot2dPanel outerPanel, Plot2dViewContext viewContext,
			PieChartDataAttributes dataAttributes, PieChartVisualAttributes visualAttributes)
		{
			Dictionary<int, PieChartLayout> result;

			using (DisposeHandle<VisualViewContextLayoutItems> layoutHandle = viewContext.LayoutItemsHandle)
			{
				if (layoutHandle == null)
				{
					return new Dictionary<int, PieChartLayout>();
				}

				if (layoutHandle.Value.GetPieChartLayouts(dataAttributes.Plot) == null)
				{
					layoutHandle.Value.SetPieChartLayouts(new Dictionary<Plot2dPanel, Dictionary<int, PieChartLayout>>(), dataAttributes.Plot);
				}
				else
				{
					// A cached entry is returned as it is; the bounds are set on it afterwards by
					// GetPieChartLayout for each call.
					if (layoutHandle.Value.GetPieChartLayouts(dataAttributes.Plot).TryGetValue(outerPanel, out result))
					{
						return result;
					}
				}

				if (dataAttributes.Plot.PlotDataModel.InnerView == null)
				{
					return new Dictionary<int, PieChartLayout>();
				}

				// row cursor for the inner view
				DataView2WithHierarchies innerView = dataAttributes.Plot.PlotDataModel.InnerView;

                Dictionary<int, int> rowCount = new Dictionary<int, int>();
				Dictionary<int, double> total = new Dictionary<int, double>();

				// First, iterate over all the cursors to get the total sums and counts for each bin representing
				// one Pie.
				DataRowCursorBuilder cursorBuilder1 = new DataRowCursorBuilder(innerView);
				IDataColumn outerRowIdColumn1 = innerView.GetColumn(PlotDataModel.OuterRowIdColumnName);
				ExpressionCursor<int> outerRowIndex1 = cursorBuilder1.Create<int>(outerRowIdColumn1);
				ExpressionCursor<double> useExpression = null;
				IDataColumn sectorSizeColumn;
                innerView.TryGetColumn(dataAttributes.SectorSizeAxis.Name, out sectorSizeColumn);
				if (sectorSizeColumn != null)
				{
					useExpression = cursorBuilder1.CreateNumeric(sectorSizeColumn);
				}

				ColumnOrigin panelColumnOrigin;
				ColumnExpressionParsed panelWhereExpression = ColumnExpressionParsed.Create(outerPanel.GetPanelWhereClause(innerView, out panelColumnOrigin));
				cursorBuilder1.Where(panelWhereExpression);

				using (DataRowCursor2 cursor = cursorBuilder1.Build())
				{
					while (cursor.MoveNext())
					{
						// In this first pass an invalid size counts as 0 so it adds nothing to the
						// total; the second pass turns the same row into NaN, which is skipped
						// when drawing, labelling and picking.
						double sectorSizeValue = useExpression != null ? (useExpression.IsCurrentValueValid ? useExpression.CurrentValue : 0) : 1;
						if (!total.ContainsKey(outerRowIndex1.CurrentValue))
						{
							total.Add(outerRowIndex1.CurrentValue, 0);
							rowCount.Add(outerRowIndex1.CurrentValue, 0);
						}
						// Totals sum absolute values so negative sectors take up space in
						// proportion to their magnitude; with values 30 and -10 the total is 40,
						// giving arcs of 270 and -90 degrees.
						total[outerRowIndex1.CurrentValue] += Math.Abs(sectorSizeValue);
						++rowCount[outerRowIndex1.CurrentValue];
					}
				}

				result = new Dictionary<int, PieChartLayout>();

				// Then traverse the inner view, trusting that the total sums
				// and row counts were retrieved correctly.  We can then fill in the
				// PieChartRectCursor objects one at a time (separated by that
				// OuterRowId key).
				DataRowCursorBuilder cursorBuilder2 = new DataRowCursorBuilder(innerView);
				IDataColumn markingColumn = innerView.GetColumn("__Marking__");
				ExpressionCursor<bool> isMarked = cursorBuilder2.Create<bool>(markingColumn);
				ExpressionCursor<bool> isInteractive = VisualizationData.CreateInteractiveCursor(cursorBuilder2, innerView, false);

				IDataColumn outerRowIdColumn = innerView.GetColumn(PlotDataModel.OuterRowIdColumnName);
				ExpressionCursor<int> outerRowIndex2 = cursorBuilder2.Create<int>(outerRowIdColumn);

				IDataRowCompatibleCursor sizeCursor = null;
				IDataColumn sectorSizeColumn2;
				innerView.TryGetColumn(dataAttributes.SectorSizeAxis.Name, out sectorSizeColumn2);
				if (sectorSizeColumn2 != null)
				{
					useExpression = cursorBuilder2.CreateNumeric(sectorSizeColumn2);
					sizeCursor = cursorBuilder2.Create(sectorSizeColumn2);
				}

				IDataRowCompatibleCursor<ColorInfo> colorCursor = dataAttributes.ColorAxis.CreateColorCursor(outerPanel.IsTrellising, outerPanel.TrellisFeatureIndex, cursorBuilder2);

				LabelVisibility visibility = visualAttributes.LabelVisibility;
				bool includeLabels = visibility != LabelVisibility.None;
				FormattedHierarchyCursor hierarchyCursor = null;

				if (includeLabels && dataAttributes.ColorAxis.Column != null)
				{
					hierarchyCursor = new FormattedHierarchyCursor(cursorBuilder2, dataAttributes.ColorAxis, innerView);
				}

				NumberFormatter formatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
				formatter.Category = NumberFormatCategory.Percentage;
				formatter.DecimalDigits = visualAttributes.LabelPercentageDecimalDigits;

				//  get a formatter for the real numbers
				IDataFormatter likelyFormatter = null;
				if (sectorSizeColumn2 != null)
				{
					likelyFormatter = sectorSizeColumn2.Properties.Formatter;
				}

				ExpressionCursor<int> rowIndexCursor = cursorBuilder2.CreateRowIndex();

				ColumnExpressionParsed panelWhereExpression2 = ColumnExpressionParsed.Create(outerPanel.GetPanelWhereClause(innerView, out panelColumnOrigin));
				cursorBuilder2.Where(panelWhereExpression2);

				using (DataRowCursor2 cursor = cursorBuilder2.Build())
				{
					PieChartLayout currentCursor = new PieChartLayout(0);
					int currentOuterRowIndex = 0;

					// The first pie is assumed to have outer row id 0; if the cursor starts on
					// another id, the switch in the loop replaces this empty layout without adding
					// it.
					currentCursor.Sectors = rowCount.ContainsKey(0) ? rowCount[0] : 0;
					int currentSect = 0;

                    ColorEffect unmarkedEffect = dataAttributes.Plot.GetUnmarkedColorEffect(viewContext.ContainerBox);
                    ColorEffect markedEffect = dataAttributes.Plot.MarkedColorEffect;

					while (cursor.MoveNext())
					{
						// It's a new pie. Commit the previous Pie and switch to the next.
						if (outerRowIndex2.CurrentValue != currentOuterRowIndex)
						{
							// Pies with no counted rows are never stored, so lookups by first
							// inner row index only find pies that have sectors.
							if (currentCursor.Sectors > 0)
							{
								result.Add(currentCursor.FirstInnerRowIndex, currentCursor);
							}
							currentOuterRowIndex = outerRowIndex2.CurrentValue;
							currentSect = 0;
							// A pie is keyed by the inner row index of its first row.
							// GetPieChartLayout uses this key to match a panel's first row, so the
							// cursor must return each pie's rows together.
							currentCursor = new PieChartLayout(rowIndexCursor.CurrentValue)
							{
								Sectors = rowCount.ContainsKey(currentOuterRowIndex) ? rowCount[currentOuterRowIndex] : 0
							};
						}

						// An invalid size becomes NaN here rather than 0 so the sector is skipped
						// everywhere and adds nothing to later arc starts. With no size column
						// every row counts as 1, so all sectors come out equal.
						double sectorSizeValue = useExpression != null ? (useExpression.IsCurrentValueValid ? useExpression.CurrentValue : double.NaN) : 1;
						// Get column from current cursor:
						PieChartSectorInformation info = new PieChartSectorInformation(rowIndexCursor.CurrentValue, isMarked.CurrentValue, isInteractive == null || isInteractive.CurrentValue, sectorSizeValue);

						currentCursor[currentSect++] = info;

                        ColorInfo sliceColor = colorCursor.CurrentValue;

                        info.SectorColor = isMarked.CurrentValue ? markedEffect.ApplyEffect(sliceColor) : unmarkedEffect.ApplyEffect(sliceColor);

                        // Sector angle in degrees is 360 times value over the pie's total of
                        // absolute values; a value of 25 in a pie totalling 100 gives 90. Negative
                        // values keep their sign here so DrawSector can outline them in red, while
                        // layout and hit tests use the absolute angle.
                        info.ArcRaw = info.Arc = ArcDegreesForMeasureValue(currentCursor.Sectors, info.Value, total[outerRowIndex2.CurrentValue]);

						if (includeLabels && !double.IsNaN(info.Value))
						{
							if (visibility == LabelVisibility.All || (visibility == LabelVisibility.Marked && info.IsMarked))
							{
								info.Label = LabelForRowIndex(formatter, likelyFormatter, hierarchyCursor == null ? string.Empty : hierarchyCursor.NodePath(), currentCursor.Sectors, info.Value, total[outerRowIndex2.CurrentValue], sizeCursor == null ? (object)1 : (object)sizeCursor.CurrentValueAsObject, visualAttributes);
							}
						}
					}

					if (currentCursor.Sectors > 0)
					{
						result.Add(currentCursor.FirstInnerRowIndex, currentCursor);
					}
				}


				// Arc starts are given only after all rows are read, so sorting by size can
				// reorder sectors first. Each pie starts at -90 (the top) and moves clockwise by
				// the absolute arc; NaN sectors keep their place in the order but add no angle.
				foreach (PieChartLayout currentCursor in result.Values)
				{
					if (visualAttributes.SortSectorsBySize)
					{
						currentCursor.Sort();
					}

					float currentArc = startingArc;
					for (int i = 0; i < currentCursor.Sectors; ++i)
					{
						PieChartSectorInformation info = currentCursor[i];
						info.ArcStart = currentArc;
						info.Index = i;
						// NaN arcs must not be added, or every later ArcStart would become NaN
						// too.
						if (!double.IsNaN(info.ArcRaw))
						{
							currentArc += Math.Abs(info.ArcRaw);
						}
					}
				}

				// The layouts are cached per plot and outer panel, so later render, pick and mark
				// calls for the same view context reuse them instead of going over the data again.
				layoutHandle.Value.GetPieChartLayouts(dataAttributes.Plot)[outerPanel] = result;

			}

			return result;
		}

		#endregion
	}
}
