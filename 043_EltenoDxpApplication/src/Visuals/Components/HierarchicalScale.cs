namespace Elteno.Dxp.Application.Visuals.Components;

using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using System;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Collections;
using System.Linq;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data.Expressions;
using RangeF = Elteno.Dxp.Data.RangeF;
using Elteno.Dxp.Framework.Utilities;

/// <summary>
/// Contains functions that operates on a wrapped hierarchical
/// <see cref="Scale"/>.
/// </summary>
[DoNotUseOutsideAssembly]
internal static class HierarchicalScale
{
	/// <summary>
	/// The padding between an image renderer and the scale labels
	/// in pixels.
	/// </summary>
	internal const int ImagePaddingInPixels = 5;

	/// <summary>
	/// Contains information about how the rendering of one of the axis is transformed.
	/// </summary>
	private enum TransformState
	{
		/// <summary>
		/// No transform.
		/// </summary>
		NoTransform,

		/// <summary>
		/// Applying a transform that produces a virtual category base column.
		/// </summary>
		WorkingTransform,

		/// <summary>
		/// Broken transform error. Should not use that for rendering.
		/// </summary>
		BrokenTransform
	}

	private static readonly ILog Log = LogManager.GetLogger(typeof(HierarchicalScale));

	/// <summary>
	/// Gets the preferred height of this scale.
	/// </summary>
	/// <param name="ctx">The render context.Holds rendering utilities.</param>
	/// <param name="rowMapper">The hierarchical mapper.</param>
	/// <param name="scale">The scale.</param>
	/// <param name="scaleAxis">The scale axis.</param>
	/// <returns>The width or height of one level in the hierarchical scale.</returns>
	internal static float GetPreferredSpan(RenderContext ctx, CategoryMapper rowMapper, IScale scale, ScaleAxis scaleAxis)
	{
		// Empty scale should have zero height; return zero
		// This is introduced for preserving the plot's width/height ratio.
		if (rowMapper.IsEmpty || rowMapper.LevelCount == 0)
		{
			return 0;
		}

		if (!scale.ShowLabels)
		{
			return scale.TickMarkSize;
		}

		// Non-parallel labels are assumed to be about as wide as the text "50000.00".
		// We'll add tick size later.
		var ws = ctx.FontHeight;
		// Non-parallel labels run across the axis, so their depth is taken as the measured width
		// of a sample number string rather than the font height.
		var hs = ctx.MeasureString("50000.00", 0f).Width;

		var categoricalRowMapper = rowMapper as CategoricalRowMapper;

		// Currently empty node has height of two pixels: 1 pixel for line and 1 pixel for space
		float span = 2;
		// Levels are indexed from the leaf upward here, while the mapper's gap level is counted
		// from the root; actualLevel converts between the two.
		for (var level = 0; level < rowMapper.LevelCount; level++)
		{
			float levelHeight;

			TransformState transformState;
			// Text levels get a fixed depth; image levels take the size configured in the scale
			// label settings for that hierarchy level.
			if (ThisHierarchyLevelIsRenderedAsText(rowMapper, scaleAxis, level, out transformState))
			{
				// The hierarchical level is rendered as text
				levelHeight = (scale.ParallelLabels ? ws : hs) + scale.TickMarkSize;
			}
			else
			{
				var scaleLabelKey = rowMapper.Hierarchy.GetLevelName(level);
				levelHeight = scaleAxis.ScaleLabels[scaleLabelKey].Size;
			}

			// Converts the leaf-up index to a root-down level, so with 3 levels, level 0 maps to
			// actual level 2.
			var actualLevel = rowMapper.Hierarchy.LevelCount - 1 - level;

			// A collapsed gap level draws two hierarchy levels in one band, so the band takes the
			// larger of the two depths and the next level is skipped.
			if (categoricalRowMapper != null && categoricalRowMapper.IncludesGaps &&
				categoricalRowMapper.GapLevel == actualLevel)
			{
				float gapLevelHeight;
				TransformState gaplevelTransformState;
				// level == 0 is handled like other levels, since > 0 is not able to find "isSimpleHierarchicalColumn" on scaleAxis
				if (actualLevel != 0 &&
					!ThisHierarchyLevelIsRenderedAsText(rowMapper, scaleAxis, level + 1, out gaplevelTransformState))
				{
					var scaleLabelKey = rowMapper.Hierarchy.GetLevelName(level + 1);
					gapLevelHeight = scaleAxis.ScaleLabels[scaleLabelKey].Size;
				}
				else
				{
					gapLevelHeight = (scale.ParallelLabels ? ws : hs) + scale.TickMarkSize;
				}
				levelHeight = Math.Max(levelHeight, gapLevelHeight);
				// Skips the merged level so its depth is not counted a second time.
				level += 1;
			}

			span += levelHeight;
		}

		return span;
	}

	/// <summary>
	/// Renders this scale.
	/// </summary>
	/// <param name="ctx">The render context.</param>
	/// <param name="bounds">The bounds.</param>
	/// <param name="scaleBox">The scale box.</param>
	/// <param name="rangeDeviceMapper">Mapper from rows to device.</param>
	/// <param name="scaleAxis">The scale axis.</param>
	/// <param name="scaleBase">The scale base.</param>
	/// <param name="viewContext">The view context.</param>
	/// <returns>A list of rendered labels.</returns>
	internal static IList<RenderedLabel> RenderScale(RenderContext ctx, RectangleF bounds, Box scaleBox,
		CategoricalRangeDeviceMapper rangeDeviceMapper, ScaleAxis scaleAxis, ScaleBase scaleBase, Plot2dViewContext viewContext)
	{
		if (rangeDeviceMapper.CategoricalRowMapper.IsEmpty || !scaleBase.ShowLabels)
		{
			return new List<RenderedLabel>();
		}
		return RenderScale(ctx, bounds, scaleBox, rangeDeviceMapper, scaleAxis, scaleBase, viewContext, scaleBase.IsHorizontal);
	}

	/// <summary>
	/// Renders horizontal gridlines.
	/// </summary>
	/// <param name="ctx">The render context.</param>
	/// <param name="bounds">The bounds.</param>
	/// <param name="rangeDeviceMapper">Mapper from rows to device.</param>
	/// <param name="scaleBase">The scale base.</param>
	internal static void RenderGridlines(RenderContext ctx, RectangleF bounds, CategoricalRangeDeviceMapper rangeDeviceMapper, ScaleBase scaleBase)
	{
		if (rangeDeviceMapper.CategoricalRowMapper.IsEmpty || !rangeDeviceMapper.CategoricalRowMapper.ActiveCategoryRange.IsValidRange)
		{
			return;
		}

		var nodesToPaint = GetLeafNodes(ctx, rangeDeviceMapper, scaleBase);

		using (var tickPen = new SfPen(GlobalColors.DarkBackground.ToColor())
		{ DashStyle = SfDashStyle.Dot })
		{
			foreach (var node in nodesToPaint)
			{
				// Gridlines should only show on data bits, not on gap bits, so use GetRangeForGapNode for those
				var nodePosition = rangeDeviceMapper.CategoricalRowMapper.IsLeafNode(node.Node)
									   ? rangeDeviceMapper.MapNodeToDeviceRange(node.Node).Midpoint
									   : GetRangeForGapNode(rangeDeviceMapper, rangeDeviceMapper.CategoricalRowMapper as CategoricalRowMapper, node.Node).Midpoint;

				if (scaleBase.IsHorizontal)
				{
					ctx.DrawLine(tickPen, nodePosition, bounds.Top, nodePosition, bounds.Bottom);
				}
				else
				{
					ctx.DrawLine(tickPen, bounds.Left, nodePosition, bounds.Right, nodePosition);
				}
			}
		}
	}

	/// <summary>
	/// Gets leaf nodes to be rendered. Note that group bit nodes aren't counted by this function.
	/// </summary>
	/// <param name="ctx">The render context.</param>
	/// <param name="rangeDeviceMapper">The range mapper.</param>
	/// <param name="scaleBase">The scale base.</param>
	/// <returns>List of leaf nodes.</returns>
	[DoNotUseOutsideAssembly]
	internal static IList<RenderableNode> GetLeafNodes(RenderContext ctx, CategoricalRangeDeviceMapper rangeDeviceMapper, ScaleBase scaleBase)
	{
		int step;
		var mapper = rangeDeviceMapper.CategoricalRowMapper;

		var activeCategoryRangeInGround = mapper.NumericRange;
		// A span of 9 categories covers 10 tick positions, hence the +1.
		var maxNumberOfTicks = (int)Math.Abs(activeCategoryRangeInGround.Span) + 1; // +1 to get all ticks

		var deviceRange = Math.Abs(rangeDeviceMapper.DeviceMapper.DeviceRange.Span);

		int maxNumberOfLabels;
		if (scaleBase.ParallelLabels)
		{
			// In parallel mode each label is allowed roughly the width of one "W", so this is the
			// largest number of labels that could fit end to end.
			maxNumberOfLabels = (int)Math.Floor(deviceRange / ctx.MeasureString("W", 0f).Width);
		}
		else
		{
			maxNumberOfLabels = (int)Math.Floor(deviceRange / ctx.FontHeight);
		}

		// MaximumNumberOfTicks can cap the count below what fits; Automatic leaves it unchanged.
		var numberOfLabels = ApplyMaxNumberOfLabels(maxNumberOfLabels, scaleBase);
		if (numberOfLabels >= maxNumberOfTicks)
		{
			step = 1;
		}
		else
		{
			double quotient;
			if (scaleBase.ParallelLabels)
			{
				quotient = (double)maxNumberOfTicks / numberOfLabels;
			}
			else
			{
				// Rotated labels are packed by the font height above the baseline, which is
				// smaller than the full font height, so more of them fit than the FontHeight
				// estimate above suggests.
				var maxNumberOfFontHeightTicksAboveBaseLine = (int)Math.Floor(deviceRange / GetFontHeightAboveBaseLine(ctx));
				maxNumberOfFontHeightTicksAboveBaseLine = ApplyMaxNumberOfLabels(maxNumberOfFontHeightTicksAboveBaseLine, scaleBase);
				quotient = (double)maxNumberOfTicks / maxNumberOfFontHeightTicksAboveBaseLine;
			}
			// The step is every how many ticks one label is placed. If the count was capped by the
			// setting and the quotient exceeds that cap, it rounds down; otherwise it rounds up so
			// labels never crowd. For example, 100 ticks and 30 labels that fit gives 3.33, so the
			// step is 4. With the cap at 5, the quotient is 20, which is greater than 5, so the
			// step is 20.
			step = maxNumberOfLabels != numberOfLabels && quotient > numberOfLabels
					   ? (int)Math.Floor(quotient)
					   : (int)Math.Ceiling(quotient);
		}

		var endPointPairs = new List<RenderableNode>(maxNumberOfTicks / step + 2);
		// With a step above 1, drawing starts half a step in so the labelled ticks sit centred
		// within their group. With step 4, the first tick is index 2 and the last is
		// maxNumberOfTicks - 2.
		var firstTick = step > 1 ? (int)Math.Floor(step / 2d) : 0;
		var lastTick = step > 1 ? maxNumberOfTicks - (int)Math.Floor(step / 2d) : maxNumberOfTicks;

		for (var i = firstTick; i <= lastTick; i++)
		{
			var tickPosition = (int)activeCategoryRangeInGround.Low + i;
			// Only every step-th tick from firstTick is kept, and positions past the last category
			// are dropped.
			if ((i - firstTick) % step == 0 && tickPosition < mapper.CategoryCount)
			{
				var range = rangeDeviceMapper.MapCategoryToDeviceRange(tickPosition);

				if (range.IsValidRange)
				{
					// Maps to -1 if this is a gap position
					var nodeIndex = mapper.MapCategoryToLeaf(tickPosition);
					endPointPairs.Add(new RenderableNode(nodeIndex, range.Low, range.High));
				}
			}
		}

		// Neighbouring nodes are widened to meet halfway, so each label owns the space up to the
		// midpoint of the gap. If one node ends at 10 and the next starts at 14, both edges move
		// to 12.
		for (var i = 0; i < endPointPairs.Count - 1; i++)
		{
			var distanceFromCurrentNode = endPointPairs[i].HighDeviceValue;
			var distanceFromNextNode = endPointPairs[i + 1].LowDeviceValue;
			var mid = (distanceFromCurrentNode + distanceFromNextNode) / 2;

			var movementCurrentNode = mid - endPointPairs[i].HighDeviceValue;
			var movementNextNode = mid - endPointPairs[i + 1].LowDeviceValue;

			endPointPairs[i].HighDeviceValue += movementCurrentNode;
			endPointPairs[i + 1].LowDeviceValue += movementNextNode;

			if (i == 0)
			{
				// The outer edge of the first node is pushed outward by the same amount its inner
				// edge moved, keeping it symmetric about its tick.
				endPointPairs[i].LowDeviceValue -= movementCurrentNode;
			}

			// Last endpoint
			if (i == endPointPairs.Count - 2)
			{
				// Likewise the outer edge of the last node is pushed outward by the mirror of its
				// inner shift.
				endPointPairs[i + 1].HighDeviceValue -= movementNextNode;
			}
		}

		// Special case where the leaf nodes were filtered, leaving just one leaf node visible in the categories
		if (endPointPairs.Count == 1)
		{
			endPointPairs[0].LowDeviceValue = rangeDeviceMapper.DeviceMapper.DeviceRange.Low;
			endPointPairs[0].HighDeviceValue = rangeDeviceMapper.DeviceMapper.DeviceRange.High;
		}

		// Make sure the outermost levels stay within the current plot bounds.
		if (endPointPairs.Count > 2)
		{
			// The device range can run either way; this branch handles Low below High, and the
			// else branch handles inverted axes. The end nodes are checked against the matching
			// device edges in each case.
			if (endPointPairs[0].LowDeviceValue < endPointPairs[0].HighDeviceValue)
			{
				// An end node sticking more than 4 pixels past the device edge is dropped so that
				// its label is not drawn outside the plot. The tolerance avoids dropping nodes
				// over small rounding overhangs.
				if (endPointPairs[0].LowDeviceValue - rangeDeviceMapper.DeviceMapper.DeviceRange.Low < -4)
				{
					endPointPairs.Remove(endPointPairs[0]);
				}
				// The last index is read again because the first removal may have shifted it.
				var last = endPointPairs.Count - 1;
				if (rangeDeviceMapper.DeviceMapper.DeviceRange.High - endPointPairs[last].HighDeviceValue < -4)
				{
					endPointPairs.Remove(endPointPairs[last]);
				}
			}
			else
			{
				if (rangeDeviceMapper.DeviceMapper.DeviceRange.Low - endPointPairs[0].LowDeviceValue < -4)
				{
					endPointPairs.Remove(endPointPairs[0]);
				}
				var last = endPointPairs.Count - 1;

				if (endPointPairs[last].HighDeviceValue - rangeDeviceMapper.DeviceMapper.DeviceRange.High < -4)
				{
					endPointPairs.Remove(endPointPairs[last]);
				}
			}
		}

		return endPointPairs;
	}

	/// <summary>
	/// Prepares rendering for the current level: decide whether it should be rendered as image or text, create
	/// ImageFactory if necessary, and format the labels in appropriate way.
	/// </summary>
	/// <param name="ctx">Instance of RenderContext.</param>
	/// <param name="viewContext">The view context.</param>
	/// <param name="rowMapper">Instance on CategoryMapper being rendered.</param>
	/// <param name="scaleAxis">ScaleAxis being rendered.</param>
	/// <param name="level">The level of hierarchy being rendered.</param>
	/// <param name="levelNodes">List of nodes on current level.</param>
	/// <param name="thisHierarchyLevelIsRenderedAsText">Whether the nodes should be rendered as text.</param>
	/// <param name="imageFactory">Optional image factory to use if images are rendered instead.</param>
	/// <param name="imageFactoryCreated">Whether the image factory is created by current scale.</param>
	/// <param name="levelNodesFormattedValues">Node labels formatted appropriately.</param>
	private static void PrepareRenderingForThisLevel(RenderContext ctx, Plot2dViewContext viewContext, CategoryMapper rowMapper, ScaleAxis scaleAxis, int level, IList<RenderableNode> levelNodes,
		out bool thisHierarchyLevelIsRenderedAsText, out ImageFactory imageFactory, out bool imageFactoryCreated, out IList<string> levelNodesFormattedValues)
	{
		TransformState transformState;
		// A level one past the deepest hierarchy level is the category itself, which has no scale
		// label settings and is always text.
		if (level == rowMapper.Hierarchy.LevelCount)
		{
			// Category is rendered as text
			thisHierarchyLevelIsRenderedAsText = true;
			transformState = TransformState.NoTransform;
		}
		else
		{
			thisHierarchyLevelIsRenderedAsText = ThisHierarchyLevelIsRenderedAsText(rowMapper, scaleAxis, level, out transformState);
		}
		imageFactory = null;
		imageFactoryCreated = false;
		// An image factory is needed both for image levels and for working transforms, because a
		// transform produces its label text through the factory.
		if (transformState == TransformState.WorkingTransform || !thisHierarchyLevelIsRenderedAsText)
		{
			GetOrCreateImageFactory(viewContext, rowMapper, level, scaleAxis, out imageFactory, out imageFactoryCreated);
		}
		// The non-short-circuit & evaluates both sides; with bools the result is the same as &&.
		if (transformState == TransformState.WorkingTransform & thisHierarchyLevelIsRenderedAsText)
		{
			levelNodesFormattedValues = GetFormattedNodeValuesViaTransform(ctx, viewContext, rowMapper.Hierarchy, levelNodes, imageFactory, level, imageFactoryCreated);
		}
		else
		{
			// Invalid values are formatted only for the deepest hierarchy level.
			levelNodesFormattedValues = GetFormattedNodeValues(rowMapper, levelNodes, level == rowMapper.Hierarchy.LevelCount - 1);
		}
	}

	/// <summary>
	/// Returns the expected height of the current level. It is either the sum of all scale labels sizes, or the
	/// height of sample text greater than any hierarchical column label we're likely to see.
	/// </summary>
	/// <param name="ctx">The render context.</param>
	/// <param name="scaleBase">The scale base.</param>
	/// <param name="basicLevelHeight">The basic level height.</param>
	/// <returns>The expected level height.</returns>
	private static float ExpectedLevelHeight(RenderContext ctx, ScaleBase scaleBase, float basicLevelHeight)
	{
		// Non-parallel labels are expected to need about the width of "50000.00", the same
		// estimate that GetPreferredSpan uses.
		return scaleBase.ParallelLabels ? basicLevelHeight : ctx.MeasureString("50000.00", 0f).Width;
	}

	/// <summary>
	/// Gets the image draw area draw size (net size of the text area).
	/// </summary>
	/// <param name="rowMapper">Row mapper to use.</param>
	/// <param name="maximumAllowableLabelSize">Maximum allowed label size for the current level.</param>
	/// <param name="level">The level we're rendering.</param>
	/// <param name="scaleAxis">The scale axis with all the information required.</param>
	/// <returns>Net size of the cource-level hierarchical column image.</returns>
	private static SizeF GetImageDrawAreaSize(CategoryMapper rowMapper, SizeF maximumAllowableLabelSize, int level, ScaleAxis scaleAxis)
	{
		var acutalSize = new SizeF();
		// With one hierarchy level, the image fills the allowed label area less the padding, and
		// each dimension is clamped at zero.
		if (rowMapper.Hierarchy.LevelCount == 1)
		{
			acutalSize.Height = maximumAllowableLabelSize.Height - ImagePaddingInPixels > 0
				? maximumAllowableLabelSize.Height - ImagePaddingInPixels
				: 0;
			acutalSize.Width = maximumAllowableLabelSize.Width - ImagePaddingInPixels > 0
				? maximumAllowableLabelSize.Width - ImagePaddingInPixels
				: 0;
		}
		else
		{
			// Otherwise the image is a square, sized from the level's configured label size unless
			// that does not fit the allowed area in both directions.
			var actualLevel = rowMapper.Hierarchy.LevelCount - 1 - level;
			var hierarchy = rowMapper.Hierarchy;
			var scaleLabelKey = hierarchy.GetLevelName(actualLevel);

			var levelHeight = scaleAxis.ScaleLabels[scaleLabelKey].Size;
			// For example, a level size of 40 inside a 100 by 60 area gives a 35 by 35 image; a
			// level size of 80 falls back to min(100, 60) - 5, which is 55.
			if (levelHeight < maximumAllowableLabelSize.Width && levelHeight < maximumAllowableLabelSize.Height)
			{
				var imageSize = levelHeight - ImagePaddingInPixels > 0
					? levelHeight - ImagePaddingInPixels
					: 0;
				acutalSize = new SizeF(imageSize, imageSize);
			}
			else
			{
				var imageMaximum = Math.Min(maximumAllowableLabelSize.Width, maximumAllowableLabelSize.Height);
				var imageSize = imageMaximum - ImagePaddingInPixels > 0
					? imageMaximum - ImagePaddingInPixels
					: 0;
				acutalSize = new SizeF(imageSize, imageSize);
			}
		}
		return acutalSize;
	}

	/// <summary>
	/// Determines whether the given hierarchy level is rendered as text.
	/// </summary>
	/// <param name="rowMapper">Category mapper to use for level index calculation.</param>
	/// <param name="scaleAxis">The scaleAxis.</param>
	/// <param name="level">The level we're rendering.</param>
	/// <param name="transformState">Tells whether there are broken or working transforms.</param>
	/// <returns>Whether the level should be rendered as text.</returns>
	private static bool ThisHierarchyLevelIsRenderedAsText(CategoryMapper rowMapper, ScaleAxis scaleAxis, int level, out TransformState transformState)
	{
		// Text is the fallback whenever a level cannot be matched to a configured renderer, so an
		// axis without settings still gets labels.
		transformState = TransformState.NoTransform;

		var axisExpressions = scaleAxis.PlotExpression.AxisExpressions;
		if (axisExpressions.Count == 0 || rowMapper.Hierarchy == null)
		{
			return true;
		}

		var dataTable = scaleAxis.Context.GetService<VisualizationData>().DataTableReference;
		var actualLevel = rowMapper.Hierarchy.LevelCount - 1 - level;

		int axisExpressionIndex;
		if (!scaleAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(dataTable, actualLevel, out axisExpressionIndex))
		{
			return true;
		}

		// Pruned simple hierarchy levels and date-time bins are always drawn as text, whatever
		// renderer is configured.
		if (axisExpressions[axisExpressionIndex].IsSimplePrunedHierarchyLevel || axisExpressions[axisExpressionIndex].IsBinByDateTime)
		{
			return true;
		}

		var scaleLabelKey = scaleAxis.PlotExpression.AxisExpressions[axisExpressionIndex].GetDisplayName();
		if (!scaleAxis.ScaleLabels.ContainsLevelSettings(scaleLabelKey))
		{
			return true;
		}
		var scaleLabelSettings = scaleAxis.ScaleLabels[scaleLabelKey];

		if (scaleLabelSettings.RendererSettings is VirtualValueRendererSettings)
		{
			// A virtual renderer without a producer is reported as BrokenTransform and drawn as
			// plain text instead of being transformed.
			if (((VirtualValueRendererSettings)scaleLabelSettings.RendererSettings).VirtualColumnProducer == null)
			{
				// That means there is some different virtual column producer and we do not know how the source
				// looks like.
				Log.Debug("The virtual column producer of the virtual value renderer was null.");
				transformState = TransformState.BrokenTransform;
				return true;
			}
			transformState = TransformState.WorkingTransform;

			// Check for cases like the default renderer but with different unit settings - they also count
			return ((VirtualValueRendererSettings)scaleLabelSettings.RendererSettings).ValueRenderer is DefaultValueRendererSettings;
		}
		return scaleLabelSettings.RendererSettings is DefaultValueRendererSettings;
	}

	/// <summary>
	/// Gets the or creates an image factory if needed.
	/// </summary>
	/// <param name="viewContext">View context to use.</param>
	/// <param name="rowMapper">Category mapper to use for level index calculation.</param>
	/// <param name="level">Level to use.</param>
	/// <param name="scaleAxis">Scale axis with required information.</param>
	/// <param name="imageFactory">(out) Image factory.</param>
	/// <param name="imageFactoryCreated">Was the image factory created?</param>
	private static void GetOrCreateImageFactory(Plot2dViewContext viewContext, CategoryMapper rowMapper, int level, ScaleAxis scaleAxis,
		out ImageFactory imageFactory, out bool imageFactoryCreated)
	{
		var dataTable = scaleAxis.Context.GetService<VisualizationData>().DataTableReference;
		var actualLevel = rowMapper.Hierarchy.LevelCount - 1 - level;
		// The return value is not checked; this is only reached for levels that
		// ThisHierarchyLevelIsRenderedAsText resolved to an axis expression.
		scaleAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(dataTable, actualLevel, out int axisExpressionIndex);
		var scaleLabelKey = scaleAxis.PlotExpression.AxisExpressions[axisExpressionIndex].GetDisplayName();

		imageFactoryCreated = false;
		var valueRendererSettings = scaleAxis.ScaleLabels[scaleLabelKey].RendererSettings;
		// Shared factories from the manager are reused. A locally created one is flagged so that
		// the caller disposes it after the level is drawn.
		if (viewContext.ScaleLabelImageFactoryManager == null ||
			!viewContext.ScaleLabelImageFactoryManager.TryGetImageFactory(valueRendererSettings, out imageFactory))
		{
			imageFactoryCreated = true;
			imageFactory = new ImageFactory(valueRendererSettings, 10000);
		}
	}

	/// <summary>
	/// Draws image to the screen.
	/// </summary>
	/// <param name="ctx">Render context to use for rendering.</param>
	/// <param name="box">Box to use.</param>
	/// <param name="imageFactory">Image factory to use.</param>
	/// <param name="imageDrawAreaSize">Net text size to use.</param>
	/// <param name="tickEndPoint">End point of the tick to use.</param>
	/// <param name="scaleBase">Scale base to use.</param>
	/// <param name="rowMapper">Row mapper to use.</param>
	/// <param name="level">Hierarchy level.</param>
	/// <param name="nodeIndex">The node index.</param>
	/// <param name="imageFactoryCreated">Was the image factory created here?</param>
	/// <param name="renderedLabels">Rendered labels to add to here.</param>
	private static void DrawImage(RenderContext ctx,
		Box box,
		ImageFactory imageFactory,
		SizeF imageDrawAreaSize,
		PointF tickEndPoint,
		ScaleBase scaleBase,
		CategoryMapper rowMapper,
		int level,
		int nodeIndex,
		bool imageFactoryCreated,
		List<RenderedLabel> renderedLabels)
	{
		var hierarchy = rowMapper.Hierarchy;
		if (hierarchy == null)
		{
			return;
		}
		var actualLevel = rowMapper.Hierarchy.LevelCount - 1 - level;
		// Areas under one pixel in either direction are skipped so that no zero-sized image is
		// requested.
		if (imageDrawAreaSize.Width < 1 || imageDrawAreaSize.Height < 1)
		{
			return;
		}

		var dataValue = hierarchy.GetNodeDataValue_POOR_PERFORMANCE(nodeIndex);
		var formattedValue = hierarchy.GetFormattedNodeValue_POOR_PERFORMANCE(nodeIndex);
		var dataValueProperties = new DataValueProperties(hierarchy.GetHierarchyLevelColumnProperties(actualLevel));
		var width = Convert.ToInt32(imageDrawAreaSize.Width);
		var height = Convert.ToInt32(imageDrawAreaSize.Height);

		var rendererResult = imageFactory.CreateRendererResult(width, height, dataValueProperties, dataValue,
			formattedValue, box.GetImageScaleFactor());
		// A factory created here, or an export, cannot rely on a later asynchronous repaint, so
		// rendering waits for the images to finish.
		if (imageFactoryCreated || ctx.RenderPurpose == RenderPurpose.Export)
		{
			// Render image synchronously in this case
			imageFactory.WaitAllCaution();
		}

		using (var image = rendererResult.GetResultImage(box))
		{
			// Images are rotated when labels run across a horizontal axis or along a vertical one,
			// and the draw area's width and height are swapped to match.
			if (((scaleBase.Alignment == Alignment.Top || scaleBase.Alignment == Alignment.Bottom) && !scaleBase.ParallelLabels)
				|| ((scaleBase.Alignment == Alignment.Left || scaleBase.Alignment == Alignment.Right) && scaleBase.ParallelLabels)
			)
			{
				// If label is not parallel, the source should be rotated
				image.RotateCounterClockwise();
				var tempWidth = imageDrawAreaSize.Width;
				imageDrawAreaSize.Width = imageDrawAreaSize.Height;
				imageDrawAreaSize.Height = tempWidth;
			}

			// Finally, figure out image sizes and calculate sizes
			var sourceRectange = new RectangleF(0, 0, image.Width, image.Height);
			var imageRatio = (double)image.Width / image.Height;
			var drawRatio = imageDrawAreaSize.Width / imageDrawAreaSize.Height;
			int targetWidth, targetHeight;
			float xMoveCenter, yMoveCenter;
			// The image keeps its aspect ratio and is fitted to the limiting side. A 200 by 100
			// image in a 50 by 50 area is drawn 50 by 25, moved down by 12.5 to centre it.
			if (imageRatio > drawRatio)
			{
				// Source image is wider than target area
				targetWidth = Convert.ToInt32(imageDrawAreaSize.Width);
				targetHeight = Convert.ToInt32(imageDrawAreaSize.Width / imageRatio);
				xMoveCenter = 0;
				yMoveCenter = (imageDrawAreaSize.Height - targetHeight) / 2;
			}
			else
			{
				// Source image is higher than target area
				targetWidth = Convert.ToInt32(imageDrawAreaSize.Height * imageRatio);
				targetHeight = Convert.ToInt32(imageDrawAreaSize.Height);
				xMoveCenter = -(imageDrawAreaSize.Width - targetWidth) / 2;
				yMoveCenter = 0;
			}

			// Draw target rectangle according to the alignment
			float xLocation;
			float yLocation;
			// Each alignment puts the image on the outer side of the tick end and centres it
			// across the tick.
			switch (scaleBase.Alignment)
			{
				case Alignment.Bottom:
					xLocation = tickEndPoint.X - targetWidth / 2f;
					yLocation = tickEndPoint.Y + yMoveCenter;
					break;
				case Alignment.Left:
					xLocation = tickEndPoint.X - targetWidth + xMoveCenter;
					yLocation = tickEndPoint.Y - targetHeight / 2f;
					break;
				case Alignment.Right:
					xLocation = tickEndPoint.X - xMoveCenter;
					yLocation = tickEndPoint.Y - targetHeight / 2f;
					break;
				case Alignment.Top:
					xLocation = tickEndPoint.X - targetWidth / 2f;
					yLocation = tickEndPoint.Y - targetHeight - yMoveCenter;
					break;
				default:
					xLocation = tickEndPoint.X;
					yLocation = tickEndPoint.Y;
					break;
			}

			var targetRectangle = new RectangleF(xLocation, yLocation, targetWidth, targetHeight);
			ctx.DrawImage(image, targetRectangle, sourceRectange);

			var tooltipText = rendererResult.GetTooltipText(true);
			if (!string.IsNullOrEmpty(tooltipText))
			{
				// Only images that come with tooltip text are registered as rendered labels.
				renderedLabels.Add(RenderedLabel.CreateWithLongTooltip(targetRectangle, tooltipText));
			}
		}
	}

	/// <summary>
	/// Renders a hierarchical scale.
	/// </summary>
	/// <param name="ctx">The render context.</param>
	/// <param name="bounds">The bounds.</param>
	/// <param name="scaleBox">The scalebox.</param>
	/// <param name="rangeDeviceMapper">The range mapper.</param>
	/// <param name="scaleAxis">The scale axis.</param>
	/// <param name="scaleBase">The scale.</param>
	/// <param name="viewContext">The view context.</param>
	/// <param name="isHorizontal">Indicates the scale has horizontal orientation.</param>
	/// <returns>A list of rendered labels.</returns>
	private static IList<RenderedLabel> RenderScale(RenderContext ctx,
		RectangleF bounds,
		Box scaleBox,
		CategoricalRangeDeviceMapper rangeDeviceMapper,
		ScaleAxis scaleAxis,
		ScaleBase scaleBase,
		Plot2dViewContext viewContext,
		bool isHorizontal)
	{
		var renderedLabels = new List<RenderedLabel>();

		// Bands thinner than 2 pixels have no room for any level, so nothing is drawn.
		if ((isHorizontal ? bounds.Height : bounds.Width) < 2)
		{
			return renderedLabels;
		}

		// The clip is inflated by 10 pixels so that labels and ticks at the edges are not cut off.
		using (ctx.UseClip(RectangleF.Inflate(bounds, 10, 10)))
		using (ctx.UseNewStringFormat(false))
		using (SfPen tickPen = Styles.DrawingStyleExtensions.CreateStrokePen(new Styles.Shape(ContainmentModel.ScaleTick, scaleBox, (StyleSheet)null)))
		{
			ctx.StringFormat.Trimming = SfStringTrimming.Word;
			// Vertical scales use NoClip so label text may extend past its measured rectangle.
			ctx.StringFormat.FormatFlags = isHorizontal ? SfStringFormatFlags.LineLimit : SfStringFormatFlags.LineLimit | SfStringFormatFlags.NoClip;
			ctx.StringFormat.LineAlignment = (isHorizontal ? SfStringAlignment.Near : SfStringAlignment.Center);

			// Space between ticks is hardcoded to 4 pixels
			var horizontalSpacing = 2 * 2.0f;
			var halfHorizontalSpacing = horizontalSpacing / 2;

			// Where the labels will look like;
			// <-tick[2p]-><-distance-><-tickend[4 pixels]*->
			// tick and tickend could be considered a line with space around. The space is just for decoration.
			var levelStart = isHorizontal ? bounds.Top + halfHorizontalSpacing : bounds.Right - halfHorizontalSpacing;

			// Tough reverse level height... Idea is to add all the labels together and then go through
			// them in regular order reducing pixels needed. We'll expect all the labels to have the
			// maximum value of current space to avoid texts in this level changing size when the filter
			// applies.
			var basicLevelHeight = scaleBase.ShowLabels ? ctx.FontHeight + horizontalSpacing : horizontalSpacing;
			var rowMapper = rangeDeviceMapper.CategoricalRowMapper;
			var categoricalRowMapper = rowMapper as CategoricalRowMapper;

			var hasGaps = categoricalRowMapper != null && categoricalRowMapper.IncludesGaps;
			// When the gap level is above the root, two hierarchy levels share one band, so one
			// fewer band is reserved below.
			var lastLevelWasCollapsed = hasGaps && categoricalRowMapper.GapLevel > 0;

			var maxZone = 0.0f;
			for (var levelIndex = 0; levelIndex < (lastLevelWasCollapsed ? rowMapper.LevelCount - 1 : rowMapper.LevelCount); levelIndex++)
			{
				maxZone += ExpectedLevelHeight(ctx, scaleBase, basicLevelHeight);
			}

			// This is the slack beyond the expected depth of all levels; each level may borrow
			// from it, and what is used is subtracted again after the level is drawn.
			var amountOfSpacePreferred = Math.Max((isHorizontal ? bounds.Height : bounds.Width) - maxZone, 0);
			var amountOfSpaceAvailable = isHorizontal ? bounds.Height : bounds.Width;

			// Check if the scale is aligned to the top or to the left
			if (scaleBase.Alignment == (isHorizontal ? Alignment.Top : Alignment.Left))
			{
				// Move the row across the rendering
				if (isHorizontal)
				{
					var scaleRenderOffsetY = levelStart - bounds.Top;
					levelStart = bounds.Bottom - scaleRenderOffsetY;
				}
				else
				{
					var scaleRenderOffsetX = bounds.Right - levelStart;
					levelStart = bounds.Left + scaleRenderOffsetX;
				}
				horizontalSpacing = -horizontalSpacing;
				halfHorizontalSpacing = -halfHorizontalSpacing;
			}

			var range = rangeDeviceMapper.DeviceMapper.DeviceRange;
			var nodeIsAnEmptyGroup = false;

			var nodes = GetLeafNodes(ctx, rangeDeviceMapper, scaleBase);

			IList<string> levelNodesFormattedValues;
			ImageFactory imageFactory;
			ImageFactory imageFactoryForNextLevel = null;
			bool thisHierarchyLevelIsRenderedAsText;
			bool nextHierarchyLevelIsRenderedAsText = false;
			bool imageFactoryCreated;
			bool imageFactoryCreatedForNextLevel = false;
			IList<string> nextLevelNodesFormattedValues = null;

			var level = 0;
			// Each pass draws one band and then replaces the nodes with their parents; the loop
			// ends when no parents remain or no space is left.
			while (nodes.Count > 0)
			{
				// Calculate the maximum size of this level
				var amountOfSpaceGiven = 0.0f;
				// A level may take its expected depth plus any remaining slack, but never more
				// than the space actually left in the bounds.
				var maximumCurrentLevelHeight = Math.Min(amountOfSpacePreferred + ExpectedLevelHeight(ctx, scaleBase, basicLevelHeight),
					amountOfSpaceAvailable);

				var actualLevelInHierarchy = rowMapper.Hierarchy.LevelCount - level - 1;

				// Handle collapsed level
				var currentLevelIsCollapsedGapLevel = hasGaps && categoricalRowMapper.GapLevel
														  == actualLevelInHierarchy;

				// Figure out just how high this need to be; stop if the maximum height of the current
				// level is zero
				if (level == 0 && scaleBase.ParallelLabels)
				{
					maximumCurrentLevelHeight = Math.Max(maximumCurrentLevelHeight, basicLevelHeight);
				}
				if (maximumCurrentLevelHeight == 0)
				{
					break;
				}

				// With gaps, the nodes list mixes levels, so only nodes at this hierarchy level
				// are formatted here. Other nodes are formatted below as the next level.
				var nodesForThisLevel = hasGaps ? nodes.Where(node => rowMapper.Hierarchy.GetLevel(node.Node) == actualLevelInHierarchy).ToList() : nodes;
				PrepareRenderingForThisLevel(ctx, viewContext, rowMapper, scaleAxis, level, nodesForThisLevel, out thisHierarchyLevelIsRenderedAsText,
					out imageFactory, out imageFactoryCreated, out levelNodesFormattedValues);

				// The next-level state is reset every pass, so values from a previous collapsed
				// level are never reused.
				nextHierarchyLevelIsRenderedAsText = false;
				imageFactoryCreatedForNextLevel = false;
				imageFactoryForNextLevel = null;
				nextLevelNodesFormattedValues = null;
				if (currentLevelIsCollapsedGapLevel)
				{
					PrepareRenderingForThisLevel(ctx, viewContext, rowMapper, scaleAxis, level + 1, nodes.Where(node => rowMapper.Hierarchy.GetLevel(node.Node) != actualLevelInHierarchy).ToList(),
						out nextHierarchyLevelIsRenderedAsText, out imageFactoryForNextLevel, out imageFactoryCreatedForNextLevel, out nextLevelNodesFormattedValues);
				}

				// Initialize midpoints of the empty nodes
				var midPointsOfEmptyNodes = new List<float>();

				var idxCurrentLevelNode = 0;
				var idxNextLevelNode = 0;
				foreach (var node in nodes)
				{
					var currentLevelMatchesNodeLevel = rowMapper.Hierarchy.GetLevel(node.Node) == actualLevelInHierarchy;
					// The label index counters advance only for the node kinds they were formatted
					// for, so the order of nodes must match the order of the formatting calls
					// above.
					var nodeLabel = currentLevelMatchesNodeLevel ?
						levelNodesFormattedValues[idxCurrentLevelNode++] : currentLevelIsCollapsedGapLevel &&
							!currentLevelMatchesNodeLevel && (lastLevelWasCollapsed || actualLevelInHierarchy == 0) ?
							nextLevelNodesFormattedValues[idxNextLevelNode++] :
							null;

					// Gap nodes have no data element of their own, so their range is taken from
					// the categories around them.
					var deviceRange = currentLevelMatchesNodeLevel ?
						rangeDeviceMapper.MapNodeToDeviceRange(node.Node) :
						// If gaps setting is on, we'll need to handle the difference between data rows and group bit rows differently
						GetRangeForGapNode(rangeDeviceMapper, categoricalRowMapper, node.Node);
					var midPoint = deviceRange.Midpoint;

					// For category x variable plots, the active category range can be sorted
					if (rowMapper.IsSorted)
					{
						midPoint = (node.LowDeviceValue + node.HighDeviceValue) / 2;
					}

					// DrawTicks returns true only when a group node would need labels but labels
					// are hidden; the label is then skipped.
					if (!DrawTicks(!isHorizontal, ctx, scaleBase, rangeDeviceMapper, tickPen, level, rowMapper,
						categoricalRowMapper, levelStart, horizontalSpacing, halfHorizontalSpacing, node, deviceRange, midPoint,
						currentLevelMatchesNodeLevel, nodeIsAnEmptyGroup))
					{
						// Returns the largest width of any label rendered in the current level.
						amountOfSpaceGiven = DrawLabel(isHorizontal, ctx, scaleBase, scaleAxis, scaleBox, nodeLabel, rowMapper, level, node
													   , range, midPoint, midPointsOfEmptyNodes, levelStart, halfHorizontalSpacing,
							renderedLabels, thisHierarchyLevelIsRenderedAsText, nextHierarchyLevelIsRenderedAsText, imageFactory, imageFactoryCreated, imageFactoryForNextLevel, imageFactoryCreatedForNextLevel, currentLevelMatchesNodeLevel,
							maximumCurrentLevelHeight, amountOfSpaceGiven);
					}
				}

				// The band moves outward by the depth the labels actually used. The XOR works out
				// the sign from the alignment and the orientation together.
				var targetLevelStart = levelStart + ((scaleBase.Alignment == (isHorizontal ? Alignment.Top : Alignment.Left)) ^ !isHorizontal
														? -amountOfSpaceGiven
														: amountOfSpaceGiven);

				// Draw the level line
				if (tickPen != null)
				{
					// Nodes that are empty and have no siblings get a plain line across the band
					// in place of a label.
					foreach (var nodePosition in midPointsOfEmptyNodes)
					{
						if (isHorizontal)
						{
							ctx.DrawLine(tickPen, nodePosition, levelStart + 1, nodePosition, targetLevelStart - 1);
						}
						else
						{
							ctx.DrawLine(tickPen, levelStart - 1, nodePosition, targetLevelStart + 1, nodePosition);
						}
					}
				}

				// Any depth a level used beyond its expected share is taken out of the slack, and
				// any depth it did not use is given back to the slack.
				amountOfSpacePreferred = Math.Max(amountOfSpacePreferred - (amountOfSpaceGiven - ExpectedLevelHeight(ctx, scaleBase, basicLevelHeight)), 0);
				amountOfSpaceAvailable = Math.Max(amountOfSpaceAvailable - amountOfSpaceGiven, 0);
				levelStart = targetLevelStart;
				level++;

				// Go upwards one level.
				nodes = GetParentNodes(level, rangeDeviceMapper, nodes);

				// Render one more level if we're at a level that is collapsed
				nodeIsAnEmptyGroup = false;

				// A collapsed gap level has already drawn the level above it, so one more parent
				// step is taken. The flag passed to DrawTicks tells the next pass that this
				// happened.
				if (currentLevelIsCollapsedGapLevel && lastLevelWasCollapsed)
				{
					level++;
					nodes = GetParentNodes(level, rangeDeviceMapper, nodes);
					nodeIsAnEmptyGroup = true;
				}

				// Factories are disposed only when this method created them; shared ones belong to
				// the manager.
				if (imageFactoryCreated)
				{
					imageFactory.Dispose();
				}
				if (imageFactoryCreatedForNextLevel)
				{
					imageFactoryForNextLevel.Dispose();
				}
			}
		}
		return renderedLabels;
	}

	/// <summary>
	/// Renders a level label at the specified position.
	/// </summary>
	/// <param name="isHorizontal">A value indicating if the scale is horizontal.</param>
	/// <param name="ctx">The render context.</param>
	/// <param name="scaleBase">The scale.</param>
	/// <param name="scaleAxis">The scale axis.</param>
	/// <param name="scaleBox">The scale box.</param>
	/// <param name="nodeLabel">The label to render. if empty, get sibling labels.</param>
	/// <param name="rowMapper">The hierarchical row mapper.</param>
	/// <param name="level">The current level.</param>
	/// <param name="node">The node to retrieve labels from.</param>
	/// <param name="deviceRange">The device range of the currently rendered nodes.</param>
	/// <param name="midPoint">The tick label midpoint along the main axis.</param>
	/// <param name="midPointsOfEmptyNodes">Start/end points of empty nodes.</param>
	/// <param name="levelStart">The row from which to draw the label.</param>
	/// <param name="halfTickSize">Half the size of a tick.</param>
	/// <param name="renderedLabels">List of rendered labels.</param>
	/// <param name="thisHierarchyLevelIsRenderedAsText">Handling of text/image rendering.</param>
	/// <param name="nextHierarchyLevelIsRenderedAsText">Need to know whether next level is rendered as text for rendering gap nodes.</param>
	/// <param name="imageFactory">Image factory.</param>
	/// <param name="imageFactoryCreated">Whether image factory was created.</param>
	/// <param name="imageFactoryForNextLevel">Optional image factory for gap nodes to render images.</param>
	/// <param name="imageFactoryCreatedForNextLevel">Whether image factory was created.</param>
	/// <param name="currentLevelMatchesNodeLevel">Whether the current level matches node level.</param>
	/// <param name="maximumCurrentLevelHeight">The maximum current level height.</param>
	/// <param name="currentLevelHeight">Height of the current level.</param>
	/// <returns>Maximum horizontal size of labels rendered.</returns>
	private static float DrawLabel(bool isHorizontal, RenderContext ctx, ScaleBase scaleBase, ScaleAxis scaleAxis, Box scaleBox, string nodeLabel, CategoryMapper rowMapper, int level,
		RenderableNode node, RangeF deviceRange, float midPoint, List<float> midPointsOfEmptyNodes, float levelStart, float halfTickSize,
		List<RenderedLabel> renderedLabels, bool thisHierarchyLevelIsRenderedAsText, bool nextHierarchyLevelIsRenderedAsText, ImageFactory imageFactory, bool imageFactoryCreated, ImageFactory imageFactoryForNextLevel,
		bool imageFactoryCreatedForNextLevel, bool currentLevelMatchesNodeLevel,
		float maximumCurrentLevelHeight,
		float currentLevelHeight)
	{
		// The text is rotated when label direction and axis direction differ; left-aligned scales
		// rotate the other way so the text faces the plot.
		var angle = (isHorizontal ^ scaleBase.ParallelLabels) ? (scaleBase.Alignment == Alignment.Left ? -90 : 90) : 0;

		// Empty nodes should show the name of their siblings
		// Also, gap nodes (group nodes) should show the name of their parents (note that this is the only time where
		// a GetFormattedNodeValues call is made to a node that is not the node that is being rendered; it is needed since
		// group bits don't have names, but the siblings beside them have)
		if (string.IsNullOrEmpty(nodeLabel) & currentLevelMatchesNodeLevel)
		{
			if (rowMapper.Hierarchy.Siblings(node.Node).IsEmpty)
			{
				midPointsOfEmptyNodes.Add(midPoint);
				return currentLevelHeight;
			}

			// It is a leaf that is rendered as text here; in this case the labels are formatted using GetFormattedNodeValues
			// in the PrepareRenderingForThisLevel function
			nodeLabel = GetFormattedNodeValues(rowMapper, new[] { node }, true).First();
		}

		// If a node contains a string longer than one character and is in vertical or parallel mode, attempt to render
		// The other conditions mean that nodeLabel shouldn't be null (if it is null, we got to this function because it
		// is a leaf node that is rendered as text, and that means that we generated a label for it in the PrepareRenderingForThisLevel function)
		if (scaleBase.ShowLabels &&
			!string.IsNullOrWhiteSpace(nodeLabel))
		{
			var formattedVal = nodeLabel.Trim();
			// actualHighValue holds the smaller endpoint and actualLowValue the larger, so that
			// both comparisons below work on either axis direction.
			var actualHighValue = Math.Min(node.HighDeviceValue, node.LowDeviceValue);
			var actualLowValue = Math.Max(node.HighDeviceValue, node.LowDeviceValue);

			var lowDeviceValue = Math.Min(deviceRange.Low, deviceRange.High);
			var highDeviceValue = Math.Max(deviceRange.Low, deviceRange.High);

			// A node lying wholly outside the device range is not drawn, and the level depth is
			// left unchanged.
			if (FloatingPoint.GreaterOrEqual(actualHighValue, highDeviceValue) || FloatingPoint.LessOrEqual(actualLowValue, lowDeviceValue))
			{
				// Out of visible bounds, will be missed by the axis handling
				return currentLevelHeight;
			}

			if (scaleBase.ParallelLabels)
			{
				// A parallel label is attempted only if the node is wider than the label's first
				// character.
				if (actualLowValue - actualHighValue > ctx.MeasureString(formattedVal[0].ToString(), angle).Width)
				{
					var labelPositionRange = GetAvailableNodeRange(node, deviceRange);

					var availableMultipleLineArea = new SizeF(labelPositionRange.Width,
						(maximumCurrentLevelHeight - Math.Abs(halfTickSize)));
					var measuredSizeUnconstrained = ctx.MeasureString(formattedVal, availableMultipleLineArea,
						angle);

					// Text exceeds the label text area
					var labelRectangle2 = GetOptimalLabelPlacementForNode(node, deviceRange, midPoint,
						measuredSizeUnconstrained.Width,
						0);

					RectangleF labelTargetRectangle;
					if (isHorizontal)
					{
						// On a bottom axis the label hangs below the tick end. On a top axis it is
						// shifted up by its own height, and the 1 pixel offset keeps a bottom
						// label off the tick line.
						labelTargetRectangle = new RectangleF(labelRectangle2.Low, levelStart + halfTickSize,
							labelRectangle2.Width, measuredSizeUnconstrained.Height);
						if (scaleBase.Alignment == Alignment.Top)
						{
							labelTargetRectangle.Offset(0,
								-measuredSizeUnconstrained.Height);
						}

						else if (scaleBase.Alignment == Alignment.Bottom)
						{
							labelTargetRectangle.Offset(0, 1);
						}
					}
					else
					{
						labelTargetRectangle = new RectangleF(
							levelStart - halfTickSize - measuredSizeUnconstrained.Height,
							labelRectangle2.Low, measuredSizeUnconstrained.Height, labelRectangle2.Width);

						if (scaleBase.Alignment == Alignment.Right)
						{
							labelTargetRectangle.Offset(measuredSizeUnconstrained.Height, 0);
						}
					}

					var scaleHeight = labelTargetRectangle.Height;
					var scaleWidth = labelTargetRectangle.Width;

					// Render label.
					if ((currentLevelMatchesNodeLevel && thisHierarchyLevelIsRenderedAsText) || (!currentLevelMatchesNodeLevel && nextHierarchyLevelIsRenderedAsText))
					{
						var color = scaleBox.Color;

						if (isHorizontal)
						{
							ctx.DrawString(color, formattedVal, labelTargetRectangle);
						}
						else
						{
							var rtl = scaleBase.Alignment == Alignment.Left;
							ctx.DrawVerticalString(color, formattedVal, labelTargetRectangle, rtl);
						}
						renderedLabels.Add(RenderedLabel.CreateWithLongTooltip(labelTargetRectangle, nodeLabel));
					}
					else
					{
						var actualImageSize = GetImageDrawAreaSize(rowMapper, availableMultipleLineArea, level, scaleAxis);
						var textCenterPoint = isHorizontal ? new PointF((labelRectangle2.Low + labelRectangle2.High) / 2, levelStart + halfTickSize) : new PointF(levelStart - halfTickSize,
							(labelRectangle2.Low + labelRectangle2.High) / 2);

						DrawImage(ctx, scaleBox, currentLevelMatchesNodeLevel ? imageFactory : imageFactoryForNextLevel, actualImageSize, textCenterPoint, scaleBase, rowMapper,
							level,
							node.Node, currentLevelMatchesNodeLevel ? imageFactoryCreated : imageFactoryCreatedForNextLevel,
							renderedLabels);
						scaleHeight = actualImageSize.Height + Math.Abs(halfTickSize);
						scaleWidth = actualImageSize.Width + Math.Abs(halfTickSize);
					}
					// The returned depth is the largest over all labels in this level, including
					// the tick half-size, so the next level starts beyond the deepest label.
					if (isHorizontal && scaleHeight + Math.Abs(halfTickSize) > currentLevelHeight)
					{
						// Save the highest level for handling of the next level.
						currentLevelHeight = scaleHeight + Math.Abs(halfTickSize);
					}
					if (!isHorizontal && scaleWidth + Math.Abs(halfTickSize) > currentLevelHeight)
					{
						// Save the highest level for handling of the next level.
						currentLevelHeight = scaleWidth + Math.Abs(halfTickSize);
					}
				}
			}
			else
			{
				var labelPositionRange = GetAvailableNodeRange(node, deviceRange);

				// In the non-parallel case, the font height above the base line should always fit
				var availableMultipleLineArea = new SizeF((maximumCurrentLevelHeight - Math.Abs(halfTickSize)),
					Math.Max(labelPositionRange.Span, ctx.FontHeight));
				var nonParallelMeasuredSizeUnconstrained = ctx.MeasureString(formattedVal, availableMultipleLineArea,
					angle);

				// Text exceeds the label text area
				var labelRectangle2 = GetOptimalLabelPlacementForNode(node, deviceRange, midPoint, nonParallelMeasuredSizeUnconstrained.Height, ctx.FontHeight);

				RectangleF labelTargetRectangle;
				if (isHorizontal)
				{
					labelTargetRectangle = new RectangleF(labelRectangle2.Low, levelStart + halfTickSize, labelRectangle2.Width, nonParallelMeasuredSizeUnconstrained.Width);
					if (scaleBase.Alignment == Alignment.Top)
					{
						labelTargetRectangle.Offset(0, -nonParallelMeasuredSizeUnconstrained.Width);
					}
				}
				else
				{
					labelTargetRectangle = new RectangleF(levelStart - halfTickSize - nonParallelMeasuredSizeUnconstrained.Width, labelRectangle2.Low, nonParallelMeasuredSizeUnconstrained.Width, labelRectangle2.Width);
					if (scaleBase.Alignment == Alignment.Right)
					{
						labelTargetRectangle.Offset(nonParallelMeasuredSizeUnconstrained.Width, 0);
					}
				}

				// Far alignment puts rotated text against the tick side of its rectangle.
				ctx.StringFormat.Alignment = SfStringAlignment.Far;

				var scaleHeight = labelTargetRectangle.Height;
				var scaleWidth = labelTargetRectangle.Width;

				// Render label.
				if ((currentLevelMatchesNodeLevel && thisHierarchyLevelIsRenderedAsText) || (!currentLevelMatchesNodeLevel && nextHierarchyLevelIsRenderedAsText))
				{
					var color = scaleBox.Color;

					if (isHorizontal)
					{
						ctx.DrawVerticalString(color, formattedVal, labelTargetRectangle, true);
					}
					else
					{
						ctx.DrawString(color, formattedVal, labelTargetRectangle);
					}
					renderedLabels.Add(RenderedLabel.CreateWithLongTooltip(labelTargetRectangle, nodeLabel));
				}
				else
				{
					// Render image
					var actualImageSize = GetImageDrawAreaSize(rowMapper, availableMultipleLineArea, level, scaleAxis);
					var imageCenterPoint = isHorizontal
											   ? new PointF((labelRectangle2.Low + labelRectangle2.High) / 2, levelStart + halfTickSize)
											   : new PointF(levelStart - halfTickSize, (labelRectangle2.Low + labelRectangle2.High) / 2);
					DrawImage(ctx, scaleBox, currentLevelMatchesNodeLevel ? imageFactory : imageFactoryForNextLevel, actualImageSize, imageCenterPoint, scaleBase, rowMapper, level, node.Node,
						currentLevelMatchesNodeLevel ? imageFactoryCreated : imageFactoryCreatedForNextLevel, renderedLabels);
					scaleHeight = actualImageSize.Height + Math.Abs(halfTickSize);
					scaleWidth = actualImageSize.Width + Math.Abs(halfTickSize);
				}
				if (isHorizontal && scaleHeight + Math.Abs(halfTickSize) > currentLevelHeight)
				{
					// Save the highest level for handling of the next level.
					currentLevelHeight = scaleHeight + Math.Abs(halfTickSize);
				}
				if (!isHorizontal && scaleWidth + Math.Abs(halfTickSize) > currentLevelHeight)
				{
					// Save the highest level for handling of the next level.
					currentLevelHeight = scaleWidth + Math.Abs(halfTickSize);
				}
			}
		}
		return currentLevelHeight;
	}

	/// <summary>
	/// Gets device range for gap nodes.
	/// </summary>
	/// <param name="rangeDeviceMapper">The range device mapper to use for the expected ordering of the nodes.</param>
	/// <param name="categoricalRowMapper">The categorical row mapper to use for the expected ordering of the nodes.</param>
	/// <param name="node">Node to get ranges for.</param>
	/// <returns>Device range for the gap node.</returns>
	private static RangeF GetRangeForGapNode(CategoricalRangeDeviceMapper rangeDeviceMapper, CategoricalRowMapper categoricalRowMapper, int node)
	{
		// Maps to category if the nodeIndex exists, but if it is a gap bit it will map to NullCategory
		var categoryForMiddleOfGapNode = categoricalRowMapper.MapLeafToCategory(node);
		var deviceRange = rangeDeviceMapper.DeviceMapper.DeviceRange;
		// An inverted axis has High below Low, so the edges facing the gap swap sides.
		var invertedRendering = deviceRange.High < deviceRange.Low;

		// A gap sits between the category before it and the one after it; its range runs from the
		// inner edge of the previous category to the inner edge of the next one.
		var rangeForPreviousCategory = rangeDeviceMapper.MapCategoryToDeviceRange(categoryForMiddleOfGapNode - 1);

		var rangeForNextCategory = deviceRange.High;
		// Near the end of the categories, the gap extends to the end of the device range.
		if (categoryForMiddleOfGapNode < categoricalRowMapper.CategoryCount - 2)
		{
			var nextRange = rangeDeviceMapper.MapCategoryToDeviceRange(categoryForMiddleOfGapNode + 1);
			rangeForNextCategory = invertedRendering ? nextRange.High : nextRange.Low;
		}

		return new RangeF(invertedRendering ? rangeForPreviousCategory.Low : rangeForPreviousCategory.High, rangeForNextCategory);
	}

	/// <summary>
	/// Draws tick marks of the node.
	/// </summary>
	/// <param name="isVertical">A value of true indicated vertical rendering mode.</param>
	/// <param name="ctx">The render context.</param>
	/// <param name="scaleBase">The scale.</param>
	/// <param name="rangeDeviceMapper">Device range mapper to use for gap nodes rendering.</param>
	/// <param name="tickPen">The pen to draw with.</param>
	/// <param name="level">The level.</param>
	/// <param name="rowMapper">The hierarchical row mapper.</param>
	/// <param name="categoricalRowMapper">The categorical row mapper (if rowMapper is one)</param>
	/// <param name="levelStart">The row to place the tick marks.</param>
	/// <param name="tickSize">The size of a tick.</param>
	/// <param name="halfTickSize">Half the size of a tick.</param>
	/// <param name="node">The last node.</param>
	/// <param name="range">The range the node is drawn to.</param>
	/// <param name="midPoint">The midpoint of the node.</param>
	/// <param name="currentLevelMatchesNodeLevel">Whether the current level matches node level.</param>
	/// <param name="lastLevelWasCollapsed">Whether the last hierarchy level was collapsed.</param>
	/// <returns>A value indicating whether ticks have been rendered.</returns>
	private static bool DrawTicks(bool isVertical, RenderContext ctx, ScaleBase scaleBase, CategoricalRangeDeviceMapper rangeDeviceMapper, SfPen tickPen, int level, CategoryMapper rowMapper,
		CategoricalRowMapper categoricalRowMapper, float levelStart, float tickSize, float halfTickSize, RenderableNode node, RangeF range, float midPoint, bool currentLevelMatchesNodeLevel, bool lastLevelWasCollapsed)
	{
		if (tickPen != null)
		{
			// Above the leaf level, sorted categories get a simple tick at each node instead of
			// group brackets.
			if (level > 0 && rowMapper.IsSorted)
			{
				if (isVertical)
				{
					ctx.DrawLine(tickPen, levelStart - halfTickSize, midPoint, levelStart + halfTickSize, midPoint);
				}
				else
				{
					ctx.DrawLine(tickPen, midPoint, levelStart - halfTickSize, midPoint, levelStart + halfTickSize);
				}
			}
			else if (rowMapper.IsLeafNode(node.Node) || (!currentLevelMatchesNodeLevel))
			{
				// Ticks are only drawn for level 0 of the hierarchy, and the rest only show lines
				// Ticks for a leaf are drawn only if we're at the last level
				if (level == 0)
				{
					// Leaves get one tick at the midpoint, or two ticks at the node edges when
					// ticks are not on midpoints.
					if (scaleBase.TicksOnMidpoint)
					{
						if (isVertical)
						{
							ctx.DrawLine(tickPen, levelStart - halfTickSize, midPoint, levelStart + halfTickSize, midPoint);
						}
						else
						{
							ctx.DrawLine(tickPen, midPoint, levelStart - halfTickSize, midPoint, levelStart + halfTickSize);
						}
					}
					else
					{
						if (isVertical)
						{
							ctx.DrawLine(tickPen, levelStart - halfTickSize, range.Low, levelStart + halfTickSize, range.Low);
							ctx.DrawLine(tickPen, levelStart - halfTickSize, range.High, levelStart + halfTickSize, range.High);
						}
						else
						{
							ctx.DrawLine(tickPen, range.Low, levelStart - halfTickSize, range.Low, levelStart + tickSize);
							ctx.DrawLine(tickPen, range.High, levelStart - halfTickSize, range.High, levelStart + tickSize);
						}
					}
				}
			}
			else
			{
				if (!scaleBase.ShowLabels)
				{
					return true;
				}

				var childNodes = rowMapper.GetCategoryNodeChildren(node.Node);

				// Group nodes currently render the exact same way if the last hierarchy level was collapsed or not
				if (lastLevelWasCollapsed || childNodes.Count > 1)
				{
					// Just getting points for drawing. To smooth the appearance on the display, for parallel labels the points are snapped to an
					// integer coordinate for horisontal layout, and vertical layout for vertical layout
					float startPointTop, endPointTop;
					if (lastLevelWasCollapsed)
					{
						// If the last level is collapsed, GetRangeForGapNode must be used instead of MapNodeToDeviceRange for the gap node,
						// because the gap node has no element in the column that the data bits do not have (and will result in Invalid DataValue)
						startPointTop = (float)Math.Floor(rangeDeviceMapper.MapNodeToDeviceRange(rowMapper.GetCategoryNodeChildren(childNodes.First).First).Midpoint);
						endPointTop = (float)Math.Floor(GetRangeForGapNode(rangeDeviceMapper, categoricalRowMapper, childNodes.Last).Midpoint);
					}
					else
					{
						startPointTop = (float)Math.Floor(rangeDeviceMapper.MapNodeToDeviceRange(childNodes.First).Midpoint);
						endPointTop = (float)Math.Floor(rangeDeviceMapper.MapNodeToDeviceRange(childNodes.Last).Midpoint);
					}

					if (isVertical)
					{
						// Vertical rendering swaps the axes when drawing lines
						ctx.DrawLine(tickPen, levelStart + halfTickSize, startPointTop, levelStart, startPointTop);
						ctx.DrawLine(tickPen, levelStart + halfTickSize, endPointTop, levelStart, endPointTop);
						ctx.DrawLine(tickPen, levelStart, startPointTop, levelStart, endPointTop);
						ctx.DrawLine(tickPen, levelStart, midPoint, levelStart - halfTickSize, midPoint);
					}
					else
					{
						ctx.DrawLine(tickPen, startPointTop, levelStart - halfTickSize, startPointTop, levelStart);
						ctx.DrawLine(tickPen, endPointTop, levelStart - halfTickSize, endPointTop, levelStart);
						ctx.DrawLine(tickPen, startPointTop, levelStart, endPointTop, levelStart);
						ctx.DrawLine(tickPen, midPoint, levelStart, midPoint, levelStart + halfTickSize);
					}
				}
				else
				{
					// Group only has one child; give that a bit more space
					if (isVertical)
					{
						ctx.DrawLine(tickPen, levelStart - halfTickSize, midPoint, levelStart + halfTickSize, midPoint);
					}
					else
					{
						ctx.DrawLine(tickPen, midPoint, levelStart - halfTickSize, midPoint, levelStart + halfTickSize);
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Applies maximum number of labels setting to given number of labels.
	/// </summary>
	/// <param name="numberOfLabels">The initial number of labels.</param>
	/// <param name="scaleBase">Scale (might contain maximum number of labels) to use.</param>
	/// <returns>If maximum number of labels setting is in use, returns the minimum of the number of labels and maximum number of labels. Otherwise returns the number of labels.</returns>
	private static int ApplyMaxNumberOfLabels(int numberOfLabels, ScaleBase scaleBase)
	{
		var scale = scaleBase as Scale;
		if (scale == null)
		{
			// For row axis the max number of labels is always used, as the height of the labels are not adjusted
			return numberOfLabels;
		}
		switch (scale.LabelLayout)
		{
			case ScaleLabelLayout.MaximumNumberOfTicks:
				return Math.Min(numberOfLabels, scale.MaximumNumberOfTicks);
			case ScaleLabelLayout.Automatic:
				return numberOfLabels;
			// Any layout other than the two handled ones throws, so a new layout value must be
			// added here.
			default:
				throw new EnumNotImplementedException<ScaleLabelLayout>(scale.LabelLayout);
		}
	}

	/// <summary>
	/// Gets the font height above the base line. Above that is rotated.
	/// </summary>
	/// <param name="renderContext">The render context.</param>
	/// <returns>The font height above the base line.</returns>
	private static float GetFontHeightAboveBaseLine(RenderContext renderContext)
	{
		var fontFamily = renderContext.Font.FontFamily;
		var fontStyle = renderContext.Font.Style;
		// Font metrics are in design units, and dividing by this converts them to pixels. The
		// result is ascent plus leading plus one pixel.
		var emSize = fontFamily.GetEmHeight(fontStyle) / renderContext.Font.GetHeight(renderContext.Graphics);
		var declaredLineSpacing = fontFamily.GetLineSpacing(fontStyle);
		var declaredAscent = fontFamily.GetCellAscent(fontStyle);
		var declaredDescent = fontFamily.GetCellDescent(fontStyle);
		var extraSpacing = declaredLineSpacing - declaredAscent - declaredDescent;
		return ((declaredLineSpacing - declaredDescent) + extraSpacing) / emSize + 1;
	}

	/// <summary>
	/// Calculates the node's available range. If the node is completely off the device range,
	/// the returned Range is invalid.
	/// </summary>
	/// <param name="node">The node.</param>
	/// <param name="deviceRange">The device's range.</param>
	/// <returns>The calculated available range.</returns>
	private static RangeF GetAvailableNodeRange(RenderableNode node, RangeF deviceRange)
	{
		var normalizedDr = Math.Min(deviceRange.Low, deviceRange.High);
		var normalizedDr2 = Math.Max(deviceRange.Low, deviceRange.High);

		var normalizedNr = Math.Min(node.LowDeviceValue, node.HighDeviceValue);
		var normalizedNr2 = Math.Max(node.LowDeviceValue, node.HighDeviceValue);

		// The node range is intersected with the device range after both are normalised to run low
		// to high; no overlap gives Low greater than High.
		var labelRangeLow = Math.Max(normalizedNr, normalizedDr);
		normalizedNr2 = Math.Min(normalizedNr2, normalizedDr2);

		return new RangeF(labelRangeLow, normalizedNr2);
	}

	/// <summary>
	/// Calculates an optimal label placement within the node's available range.
	/// </summary>
	/// <param name="node">The node.</param>
	/// <param name="deviceRange">The device's range.</param>
	/// <param name="wantedPosition">Want position for the middle of the label.</param>
	/// <param name="wantedWidth">Wanted width for the label.</param>
	/// <param name="minWidth">Minimum width for the label.</param>
	/// <returns>Optimal range for the label when padding with the node's area.</returns>
	private static RangeF GetOptimalLabelPlacementForNode(RenderableNode node, RangeF deviceRange, float wantedPosition, float wantedWidth, float minWidth)
	{
		var availableRange = GetAvailableNodeRange(node, deviceRange);

		// Text wider than the node gets the whole node range, which is widened evenly to minWidth
		// if needed. An 8 pixel node with a 12 pixel minimum gives 2 extra on each side.
		if (FloatingPoint.Greater(wantedWidth, availableRange.Width))
		{
			// Text width is over the allotted area. Just return the exact boundaries of the node
			if (availableRange.Width < minWidth)
			{
				var extraWidth = minWidth - availableRange.Width;
				return new RangeF(availableRange.Low - (extraWidth / 2), availableRange.High + (extraWidth / 2));
			}
			return availableRange;
		}
		// Otherwise the label is centred on the wanted position and shifted just enough to stay
		// inside the node.
		if (FloatingPoint.Less(wantedPosition - wantedWidth / 2, availableRange.Low))
		{
			// Text is too far to the left. Move it to the right
			return new RangeF(availableRange.Low, availableRange.Low + wantedWidth);
		}

		if (FloatingPoint.Greater(wantedPosition + (wantedWidth / 2), availableRange.High))
		{
			// Text is too far to the right. Move it to the left
			return new RangeF(availableRange.High - wantedWidth, availableRange.High);
		}
		return new RangeF(wantedPosition - wantedWidth / 2, wantedPosition + (wantedWidth / 2));
	}

	/// <summary>
	/// Gets the sorted parent nodes.
	/// </summary>
	/// <param name="rangeDeviceMapper">The device range mapper.</param>
	/// <param name="childNodes">The child nodes.</param>
	/// <returns>A list of parent nodes.</returns>
	private static IList<RenderableNode> GetSortedParentNodes(CategoricalRangeDeviceMapper rangeDeviceMapper, IList<RenderableNode> childNodes)
	{
		var parents = new List<RenderableNode>();
		foreach (var child in childNodes)
		{
			var parentNode = rangeDeviceMapper.CategoricalRowMapper.Hierarchy.GetParent(child.Node);
			// Roots have parent -1 and are dropped, so the list empties after the top level.
			if (parentNode != -1)
			{
				parents.Add(new RenderableNode(parentNode, child.LowDeviceValue, child.HighDeviceValue));
			}
		}
		return parents;
	}

	/// <summary>
	/// Gets the parent nodes of the supplied nodes at the supplied level.
	/// </summary>
	/// <param name="level">The level of the rendered nodes.</param>
	/// <param name="rangeDeviceMapper">The row to device mapper.</param>
	/// <param name="childNodes">The child nodes.</param>
	/// <returns>A list of parent nodes.</returns>
	private static IList<RenderableNode> GetParentNodes(int level, CategoricalRangeDeviceMapper rangeDeviceMapper, IList<RenderableNode> childNodes)
	{
		if (rangeDeviceMapper.CategoricalRowMapper.IsSorted)
		{
			return GetSortedParentNodes(rangeDeviceMapper, childNodes);
		}

		var parents = new List<RenderableNode>();
		var oldParentNode = -1;

		// Parent ranges are built along the axis; each new parent splits the space halfway between
		// its tick and the previous parent's tick.
		var oldEndPoint = rangeDeviceMapper.DeviceMapper.DeviceRange.Low;

		foreach (var child in childNodes)
		{
			int parentNode;
			var isGapNode = false;
			float parentTick;
			if (child.Node == -1)
			{
				// Empty group has no parent
				parentNode = -1;
				isGapNode = true;
			}
			else
			{
				var numberOfLevels = rangeDeviceMapper.CategoricalRowMapper.LevelCount;

				// Is this node in a higher hierarchy level or already lowest level
				if (rangeDeviceMapper.CategoricalRowMapper.Hierarchy.GetLevel(child.Node) >= numberOfLevels - level)
				{
					parentNode = rangeDeviceMapper.CategoricalRowMapper.Hierarchy.GetParent(child.Node);
				}
				else
				{
					// This is a leaf node that should be in any case written with the gap bit parent;
					// all the way back to level zero
					parentNode = child.Node;
					isGapNode = true;
				}
			}

			// Consecutive children with the same parent collapse into one parent node. Gap nodes
			// with -1 repeat, so only the first of a run is kept.
			if (parentNode != oldParentNode)
			{
				if (isGapNode)
				{
					// Parents exists only as long as there are children to prove
					// existence. Figure out a good spot to put the tick.
					parentTick = new RangeF(child.LowDeviceValue, child.HighDeviceValue).Midpoint;
				}
				else
				{
					parentTick = rangeDeviceMapper.MapNodeToDeviceRange(parentNode).Midpoint;
				}

				if (parents.Count > 0)
				{
					// With previous tick 20 and this tick 60, the boundary is 40: the previous
					// parent ends there and this one starts there.
					var newEndPoint = (oldEndPoint + parentTick) / 2;
					// Ajust last category's high end point + set the low end
					// point of this category to that of the previous.
					parents[parents.Count - 1].HighDeviceValue = newEndPoint;
					// The high end is set to the device end for now and is narrowed when the next
					// parent is added.
					parents.Add(new RenderableNode(parentNode, newEndPoint,
												   rangeDeviceMapper.DeviceMapper.DeviceRange.High));
				}
				else
				{
					parents.Add(new RenderableNode(parentNode, oldEndPoint,
												   rangeDeviceMapper.DeviceMapper.DeviceRange.High));
				}
				oldEndPoint = parentTick;
				oldParentNode = parentNode;
			}
		}

		return parents;
	}

	/// <summary>
	/// Gets the formatted node values from the category mapper.
	/// </summary>
	/// <param name="categoryMapper">Category mapper to get values from.</param>
	/// <param name="nodes">Nodes to get values from.</param>
	/// <param name="formatInvalidValues">Whether invalid values should be formatted.</param>
	/// <returns>Formatted node values.</returns>
	private static IList<string> GetFormattedNodeValues(CategoryMapper categoryMapper, IList<RenderableNode> nodes, bool formatInvalidValues)
	{
		IList<int> nodeIndices = new ChunkedList<int>(nodes.Count);
		foreach (var node in nodes)
		{
			nodeIndices.Add(node.Node);
		}

		return categoryMapper.GetFormattedNodeValues(nodeIndices, formatInvalidValues);
	}

	/// <summary>
	/// Gets the formatted node values after transformation from the image factory.
	/// </summary>
	/// <param name="ctx">Render context to use.</param>
	/// <param name="viewContext">View context to use.</param>
	/// <param name="hierarchy">Hierarchy to use.</param>
	/// <param name="nodes">Nodes to get values from.</param>
	/// <param name="imageFactory">Image factory to use.</param>
	/// <param name="level">Level to use.</param>
	/// <param name="imageFactoryCreated">Whether image factory was created.</param>
	/// <returns>Values after transformation.</returns>
	private static IList<string> GetFormattedNodeValuesViaTransform(RenderContext ctx,
		Plot2dViewContext viewContext,
		CxxDataHierarchy hierarchy, IEnumerable<RenderableNode> nodes,
		ImageFactory imageFactory, int level, bool imageFactoryCreated)
	{
		var nodeValues = new List<string>();
		var actualLevel = hierarchy.LevelCount - 1 - level;

		foreach (var node in nodes)
		{
			var dataValue = hierarchy.GetNodeDataValue_POOR_PERFORMANCE(node.Node);
			var formattedValue = hierarchy.GetFormattedNodeValue_POOR_PERFORMANCE(node.Node);
			var dataValueProperties = new DataValueProperties(hierarchy.GetHierarchyLevelColumnProperties(actualLevel));

			// A zero-sized result is requested because only the transformed text is used, not an
			// image.
			const int width = 0;
			const int height = 0;

			var rendererResult = imageFactory.CreateRendererResult(width, height, dataValueProperties, dataValue,
				formattedValue, viewContext.ContainerBox.GetImageScaleFactor());
			if (imageFactoryCreated || ctx.RenderPurpose == RenderPurpose.Export)
			{
				// Render image synchronously in this case
				imageFactory.WaitAllCaution();
			}

			var result = rendererResult.GetResultText();
			nodeValues.Add(result);
		}
		return nodeValues;
	}

	/// <summary>
	/// A helper class used to represent nodes to render.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RenderableNode
	{
		private readonly int node;
		private float lowDeviceValue;
		private float highDeviceValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenderableNode"/> class.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="low">One end of this node's range.</param>
		/// <param name="high">The other end of this node's device range.</param>
		internal RenderableNode(int node, float low, float high)
		{
			this.node = node;
			this.lowDeviceValue = low;
			this.highDeviceValue = high;
		}

		/// <summary>
		/// Gets the node.
		/// </summary>
		public int Node
		{
			get { return this.node; }
		}

		/// <summary>
		/// Gets or sets the low device value.
		/// </summary>
		/// <value>The low device value.</value>
		public float LowDeviceValue
		{
			get { return this.lowDeviceValue; }
			set { this.lowDeviceValue = value; }
		}

		/// <summary>
		/// Gets or sets the high device value.
		/// </summary>
		/// <value>The high device value.</value>
		public float HighDeviceValue
		{
			get { return this.highDeviceValue; }
			set { this.highDeviceValue = value; }
		}
	}
}
