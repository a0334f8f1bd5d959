/*
 * Draws one draggable dashed cut line across a dendrogram and turns its position into a pruning
 * level. The line's place is kept as a normalized value from 0 to 1 along the height axis. The
 * constructor first builds two parallel lists, the allowed positions and their level numbers, and
 * then places the line between two allowed positions. SetLinePosition turns a pointer point into
 * that value by undoing the Box-Cox scaling, flip and zoom, then snaps originalLevel to an allowed
 * level. Both UpdatePruneLine and DrawMovingPruneLine render through DrawPruneLine, which counts
 * the subtrees the cut crosses for the label. Only UpdatePruneLine refreshes the five-pixel hit
 * band in Bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Module representing the draggable lines of a dendrogram
	/// </summary>
	internal class PruneLine
	{
		/// <summary>
		/// Lower bound handed to DendrogramLayout.GetDeviceXY; PerformInverseBoxCoxTransform
		/// multiplies it by 100 to get the low end of its 0 to 100 scale.
		/// </summary>
		private readonly double fakedMinVForLog;
		private readonly bool horizontal;
		/// <summary>
		/// Zoom along the height axis; SetLinePosition divides the distance from the far end (1 -
		/// r) by it.
		/// </summary>
		private readonly double zoomFactorVDirection;
		private readonly bool flip;
		private readonly bool logScale;
		private readonly IList<ReadOnlyDendrogramNode> nodeLayout;
		private readonly int dendrogramLeafCount;
		private readonly DeviceMapper deviceMapper;
		private readonly SfFont font;
		private readonly SfStringFormat stringFormat;
		private readonly double boxCoxLambda;

		/// <summary>
		/// Normalized position along the height axis, which SetLinePosition clamps to 0..1;
		/// SetInitialPosition may set -1 or 1.1, which DrawPruneLine pins to an edge and labels as
		/// an invalid level.
		/// </summary>
		private double linePosition;
		private RectangleF dendrogramBounds;
		/// <summary>
		/// Hit band for the drawn line, five pixels thick, set only by UpdatePruneLine.
		/// </summary>
		private Rectangle lineBounds;

		/// <summary>
		/// Parallel lists filled by CreateValidLevels: the position of each allowed level, and the
		/// original level number it stands for.
		/// </summary>
		private IList<double> validLevelPositions;
		private IList<int> validLevelToLevel;
		/// <summary>
		/// Starts as the constructor's level and is replaced by each snap in SetLinePosition;
		/// exposed as Level.
		/// </summary>
		private int originalLevel;
		/// <summary>
		/// CreatePruneLabel maps a position of 0..1 onto Low..Low+Width of this range for the label
		/// value.
		/// </summary>
		private readonly Range pruningDisplayRange;
		private readonly ColorInfo pruneLineColor;

		internal PruneLine(RectangleF bounds, bool horizontal, bool logScale, double fakedMinVForLog, double zoomFactorVDirection, bool flip, IList<double> originalLevelPositions,
		                   IList<ReadOnlyDendrogramNode> nodeLayout, IndexSet validLevels, Range pruningDisplayRange, int level, DeviceMapper deviceMapper, int dendrogramLeafCount, SfFont font,
		                   SfStringFormat stringFormat, double boxCoxLambda, ColorInfo color)
		{
			this.dendrogramBounds = bounds;
			this.horizontal = horizontal;
			this.flip = flip;
			this.zoomFactorVDirection = zoomFactorVDirection;
			this.logScale = logScale;
			this.deviceMapper = deviceMapper;
			this.originalLevel = level;
			this.dendrogramLeafCount = dendrogramLeafCount;
			this.font = font;
			this.stringFormat = new SfStringFormat(stringFormat);
			this.stringFormat.SuppressDisposeTracking();
			this.pruningDisplayRange = pruningDisplayRange;
			this.boxCoxLambda = boxCoxLambda;
			this.nodeLayout = nodeLayout;
			this.pruneLineColor = color;
			this.fakedMinVForLog = fakedMinVForLog;
			// Must run before SetInitialPosition, which reads the two lists it builds.
			this.CreateValidLevels(originalLevelPositions, validLevels);
			this.SetInitialPosition(level);
		}

		internal bool IsHorizontal
		{
			get { return horizontal; }
		}

		internal int Level
		{
			get { return originalLevel; }
		}

		internal Rectangle Bounds
		{
			get { return lineBounds; }
		}

		internal RectangleF DendrogramBounds
		{
			get { return dendrogramBounds; }
		}

		/// <summary>
		/// Maps a device coordinate back through a Box-Cox curve. The offset within minY..maxY is
		/// stretched over the transformed span from fakedMinVForLog*100 to 100, inverted with (1 +
		/// lambda*x)^(1/lambda), and scaled back into minY..maxY. With lambda 1 and fakedMinVForLog
		/// 0.01 the curve becomes res = 99*rel + 1, so rel 0.5 with flip gives 50.5, a result 50.5%
		/// of the way from minY.
		/// </summary>
		internal static double PerformInverseBoxCoxTransform(double y, double minY, double maxY, bool flip, double lambda, double fakedMinVForLog)
		{
			double yRange = maxY - minY;
			double valueRelativeToRange = (y - minY) / yRange;
			double maxYValue = fakedMinVForLog * 100;
			// Without flip the offset is measured from maxY, and the 100 - res step below mirrors
			// the result back.
			valueRelativeToRange = flip ? valueRelativeToRange : 1 - valueRelativeToRange;

			// == 0 can rarely happen, but also <= 0 in ranges closed to 0
			// Without handling this special case, the result will be NaN
			if (valueRelativeToRange <= 0)
			{
				return flip ? minY : maxY;
			}

			// c1 is the Box-Cox value (x^lambda - 1)/lambda of the low end, and diff is the
			// transformed span from there up to 100.
			double c1 = (Math.Pow(maxYValue, lambda) - 1) / lambda;
			double diff = (Math.Pow(100, lambda) - 1) / lambda - c1;
			double multiplied = valueRelativeToRange * diff + c1;
			double transformedInt = lambda * multiplied;
			double res = Math.Pow(1.0 + (transformedInt), 1.0 / lambda);
			res = flip ? res : (100 - res);

			double r = res / 100;
			double resRelToRange = r * yRange;
			return resRelToRange + minY;
		}

		internal void UpdatePruneLine(SfGraphics g, Box box = null)
		{
			// DrawPruneLine returns the line's device coordinate across the height axis, and the
			// hit band is centered on it, running from dd - 2 to dd + 2.
			double dd = DrawPruneLine(g, box, false);

			if (horizontal)
			{
				this.lineBounds = new Rectangle((int)dendrogramBounds.X, (int)dd - 2, (int)dendrogramBounds.Width, 5);
			}
			else
			{
				this.lineBounds = new Rectangle((int)dd - 2, (int)dendrogramBounds.Y, 5, (int)dendrogramBounds.Height);
			}
		}

		internal void DrawMovingPruneLine(SfGraphics g)
		{
			// Drawn at alpha 70 with the node circles; lineBounds is left unchanged.
			DrawPruneLine(g, null, true);
		}

		internal void SetLinePosition(Point p)
		{
			// shift it with the translation (location)
			int pos = horizontal ? p.Y : p.X;
			double start = horizontal ? dendrogramBounds.Y : dendrogramBounds.X;
			double end = horizontal ? dendrogramBounds.Y + dendrogramBounds.Height : dendrogramBounds.X + dendrogramBounds.Width;
			double length = horizontal ? dendrogramBounds.Height : dendrogramBounds.Width;
			// On a log scale the pointer coordinate first goes back through the Box-Cox curve over
			// the same device span.
			double res = logScale ? PerformInverseBoxCoxTransform(pos, start, end, this.flip, boxCoxLambda, this.fakedMinVForLog) : pos;
			res = (this.flip) ? (length - (res - start)) : res - start;

			// A zero-length span keeps the previous position instead of dividing by zero.
			double r = length == 0 ? linePosition : (res / length);
			// Undoes the zoom measured from the far end: with zoom 2, r 0.4 becomes 1 - 0.6/2 =
			// 0.7; the clamps then keep the value in 0..1.
			r = 1 - (1 - r) / this.zoomFactorVDirection;
			r = Math.Min(r, 1);
			r = Math.Max(r, 0);
			this.linePosition = r;
			this.originalLevel = this.SnapToLevel(r);
		}

		/// <summary>
		/// If the specified level is valid, then its representative as a linePosition is disregarding any pruning minimum due to the dendrogram being cropped due to zoom.
		/// If it is invalid, -1 is used and if there are no valid levels 1.1 is returned.
		/// </summary>
		/// <param name="level"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal double SetInitialPosition(int level)
		{
			// If no pruning level has been set then use start level
			if (level < 0)
			{
				this.linePosition = -1.0;
				return this.linePosition;
			}

			// Finds the first allowed level at or above the requested one; if none is found, the
			// index stays equal to level.
			int validLevelIndex = level;

			for (int j = 0; j < validLevelToLevel.Count; j++)
			{
				if (validLevelToLevel[j] >= level)
				{
					validLevelIndex = j;
					break;
				}
			}

			// If the level is above the minimum group representative
			if (validLevelIndex > validLevelPositions.Count - 1)
			{
				// Past the last allowed level, including when there are no allowed levels, 1.1
				// makes DrawPruneLine pin the line to the end and label it invalid.
				this.linePosition = 1.1;
				return this.linePosition;
			}

			// Position an initial linePosition between the pruning group representatives that is in between (likely tied)
			double part = validLevelPositions[validLevelIndex];
			double b = validLevelIndex == 0 ? 0 : validLevelPositions[validLevelIndex - 1];
			double c = validLevelPositions[validLevelPositions.Count - 1];

			// If no other levels exist besides the top most case
			if (level != 0 && c == 0.0)
			{
				this.linePosition = 1;
				return this.linePosition;
			}
			// Takes the midpoint between the matched position and the one before it, or 0. With
			// positions 0.2, 0.5 and 0.9 and a match at index 1, the line starts at 0.35, which
			// SnapToValidLevel maps back to index 1.
			linePosition = (part + b) / 2.0;

			return this.linePosition;
		}

		[DoNotUseOutsideAssembly]
		internal string CreatePruneLabel(double linePosition, int clusterCount, bool existingLevel)
		{
			if (!existingLevel)
			{
				return Resources.InvalidPruningLevel;
			}
			linePosition = Math.Max(0, Math.Min(1, linePosition));
			// Example: Low 2, Width 8 and position 0.25 give 4, which with three significant
			// digits reads "#3  4" for three clusters.
			var value = pruningDisplayRange.Low + linePosition * pruningDisplayRange.Width;

			NumberFormatter formatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
			formatter.FormatString = "G3";

			string valueString = formatter.Format(value);
			return Localization.Format("#{0}  {1}", clusterCount, valueString);
		}

		/// <summary>
		/// Returns the original level of the closest valid level
		/// </summary>
		/// <param name="linePosition"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal int SnapToLevel(double linePosition)
		{
			// Maps an index in the allowed lists back to its original level number.
			int index = SnapToValidLevel(linePosition);

			return this.validLevelToLevel[index];
		}

		/// <summary>
		/// Take the original drag values and convert into valid levels
		/// </summary>
		/// <param name="linePosition"></param>
		/// <returns></returns>
		private int SnapToValidLevel(double linePosition)
		{
			if (linePosition <= 0.0)
			{
				return 0;
			}
			else if (linePosition >= 1.0)
			{
				return this.validLevelPositions.Count - 1;
			}

			// The first guess scales the position by the list length, and the searches then treat
			// the positions as ascending. With positions 0.2, 0.5 and 0.9 and a value of 0.3, the
			// guess is index 0; since 0.2 is below 0.3, the upward search stops at index 1 (0.5).
			int index = (int)(this.validLevelPositions.Count * linePosition);

			// need to find the index in validLevels
			double validLevel = this.validLevelPositions[index];
			// Walking down stops on the first position at or below linePosition, and the step back
			// up then gives the lowest index whose position exceeds it.
			if (validLevel >= linePosition)
			{
				// search down to find the right one
				while (validLevel > linePosition && index > 0)
				{
					index--;
					validLevel = this.validLevelPositions[index];
				}
				//then add one, since we've gone to far
				if (validLevel <= linePosition)
				{
					index++;
				}
			}
			else
			{
				// search up to find the right one
				while (validLevel < linePosition && index < this.validLevelPositions.Count - 1)
				{
					index++;
					validLevel = this.validLevelPositions[index];
				}
			}
			// These clamps keep the index inside the list after the ++ step.
			index = Math.Max(index, 0);
			index = Math.Min(index, this.validLevelPositions.Count - 1);
			return index;
		}

		private void CreateValidLevels(IList<double> originalLevelPositions, IndexSet validLevels)
		{
			this.validLevelPositions = new List<double>();
			this.validLevelToLevel = new List<int>();

			// Keeps only indices set in validLevels: with validLevels {0, 2} over three positions,
			// the lists become [p0, p2] and [0, 2].
			for (int i = 0; i < originalLevelPositions.Count; i++)
			{
				if (validLevels[i])
				{
					validLevelPositions.Add(originalLevelPositions[i]);
					validLevelToLevel.Add(i);
				}
			}
		}

		/// <summary>
		/// Collects the nodes that a cut at this level crosses: each node whose level is at least
		/// the given one while its parent's level is lower. The root has no parent and is never
		/// included, so DrawPruneLine counts level 0 as one cluster on its own.
		/// </summary>
		private IndexSet GetLevelNodes(int level)
		{
			var nodes = new IndexSet(nodeLayout.Count, false);
			foreach (var n in nodeLayout)
			{
				if (n.Level >= level && n.ParentIndex != -1)
				{
					if (nodeLayout[n.ParentIndex].Level < level)
					{
						nodes.AddIndex(n.NodeIndex);
					}
				}
			}
			return nodes;
		}

		private double DrawPruneLine(SfGraphics g, Box box, bool isMoving)
		{
			// The out-of-range values -1 and 1.1 are drawn at the nearest end and flagged, so the
			// label reads as invalid.
			double pos = this.linePosition;
			bool levelExists = true;
			if (pos > 1)
			{
				pos = 1;
				levelExists = false;
			}
			else if (pos < 0)
			{
				pos = 0;
				levelExists = false;
			}

			// Only the height coordinate of these two points is kept; the other coordinate is
			// replaced below by the dendrogram edges, so the line spans the full bounds.
			PointF a = GetDeviceXY(0, pos);
			PointF b = GetDeviceXY(1, pos);

			//flip coordinates for horizontal settings
			if (this.IsHorizontal)
			{
				b.X = dendrogramBounds.Left;
				a.X = dendrogramBounds.Right;
			}
			else
			{
				//don't include bar chart
				b.Y = dendrogramBounds.Top;
				a.Y = dendrogramBounds.Bottom;
			}

			int level = SnapToLevel(pos);
			IndexSet levelNodes = GetLevelNodes(level);
			if (isMoving)
			{
				DrawPruneCircles(levelNodes, g);
			}
			// A moving line is drawn at alpha 70 and a settled one is opaque; an OverflowException
			// from DrawLine skips the line, but the label is still drawn.
			using (var pen = new SfPen(Color.FromArgb(isMoving ? 70 : 255, pruneLineColor.R, pruneLineColor.G, pruneLineColor.B), 3))
			{
				pen.DashStyle = SfDashStyle.Dash;
				try
				{
					g.DrawLine(pen, a, b);
				}
				catch (OverflowException)
				{
				}
			}

			int clusterCount = level == 0 ? 1 : levelNodes.Count;
			string labelText = CreatePruneLabel(pos, clusterCount, levelExists);

			//mitte
			PointF mid = new PointF((float)((b.X + a.X) / 2.0), (float)((b.Y + a.Y) / 2.0));

			//upper left
			PointF labelCenter = mid;
			// The label is padded by 2 pixels, centered on the line's midpoint and set one pixel
			// past it.
			SizeF labelSize = g.MeasureString(labelText, this.font, new PointF(0, 0), this.stringFormat);
			labelSize = new SizeF(labelSize.Width + 2, labelSize.Height + 2);
			labelCenter.X -= (float)(labelSize.Width / 2.0);
			labelCenter.Y += 1;

			// By default the label is moved one label height toward smaller Y in its unrotated
			// frame; this is skipped when the line lies within one label height of the dendrogram
			// edge on that side.
			bool placeLabelBelowLine = true;
			if (this.IsHorizontal)
			{
				if (mid.Y < dendrogramBounds.Top + labelSize.Height)
				{
					placeLabelBelowLine = false;
				}
			}
			else
			{
				if (flip)
				{
					if (mid.X > dendrogramBounds.Right - labelSize.Height)
					{
						placeLabelBelowLine = false;
					}
				}
				else if (mid.X < dendrogramBounds.Left + labelSize.Height)
				{
					placeLabelBelowLine = false;
				}
			}

			// put the label on the side of the line with most room
			if (placeLabelBelowLine)
			{
				labelCenter.Y -= labelSize.Height;
			}

			if (!IsHorizontal)
			{
				labelSize = new SizeF(labelSize.Height, labelSize.Width);
			}

			// For vertical lines the label is rotated 90 degrees about the midpoint, in a
			// direction chosen by flip; the saved transform is restored after drawing.
			SfMatrix save = g.Transform;
			if (!IsHorizontal)
			{
				using (SfMatrix matrix = new SfMatrix())
				{
					matrix.RotateAt(flip ? 90 : -90, mid);
					g.MultiplyTransform(matrix);
				}
			}

			using (SfBrush backColorBrush = new SfSolidBrush(box == null ? Color.White : box.GetBackgroundColorInHierarchy().ToColor()))
			{
				// Drawing the text in the background color at all nine offsets of a 3x3 pixel
				// grid, before the foreground text, leaves a halo that keeps the label readable
				// over the dendrogram.
				for (int j = -1; j <= 1; j++)
				{
					for (int k = -1; k <= 1; k++)
					{
						PointF p = labelCenter;
						p.X += k;
						p.Y += j;
						g.DrawString(labelText, this.font, backColorBrush, p);
					}
				}
			}

			using (
				SfBrush foreColorBrush = new SfSolidBrush(box == null
				                                              ? GlobalColors.DefaultTextColor.ToColor()
				                                              : box.Color.ToColor()))
			{
				g.DrawString(labelText, this.font, foreColorBrush, labelCenter);
			}
			g.Transform = save;

			// Returns the line's across-axis coordinate, which UpdatePruneLine uses for the hit
			// band.
			return horizontal ? b.Y : b.X;
		}

		private void DrawPruneCircles(IndexSet levelNodes, SfGraphics g)
		{
			// Only nodes with ValidChildren whose device point lies inside the bounds get a
			// circle, 6x6 pixels and centered half a pixel left of that point.
			foreach (int i in levelNodes)
			{
				ReadOnlyDendrogramNode node = nodeLayout[i];
				if (node.ValidChildren != null)
				{
					DendrogramLayout.GetDeviceXY(dendrogramBounds, deviceMapper, node.UVBounds, node.U, node.V, this.fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount,
					                             this.zoomFactorVDirection, out double x, out double y);

					if (this.dendrogramBounds.Contains((float)x, (float)y))
					{
						var r = new RectangleF((float)x - 0.5f, (float)y, 0, 0);
						r.Inflate(3, 3);
						using (var pen = new SfPen(Color.FromArgb(70, pruneLineColor.R, pruneLineColor.G, pruneLineColor.B), 2))
						{
							g.DrawEllipse(pen, r);
						}
					}
				}
			}
		}

		private PointF GetDeviceXY(double u, double v)
		{
			// Maps (u, v) inside the unit rectangle to device coordinates, using the same layout
			// settings as the nodes.
			DendrogramLayout.GetDeviceXY(dendrogramBounds, deviceMapper, new RectangleUV(0, 0, 1, 1), u, v, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount,
			                             this.zoomFactorVDirection, out double x, out double y);

			return new PointF((float)x, (float)y);
		}
	}
}
