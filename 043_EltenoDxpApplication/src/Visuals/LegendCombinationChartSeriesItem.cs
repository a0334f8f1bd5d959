using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Represents a legend section for a combination chart series.
	/// </summary>
	/// <remarks>
	/// To access this type, import the Elteno.Dxp.Application.Visuals namespace.
	/// </remarks>
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	[Serializable]
	public sealed class LegendCombinationChartSeriesItem : LegendAxisItem, IClientRenderedLegendItem
	{
		#region private fields

		internal LegendCombinationChartSeriesItem(bool visible)
			: base(visible)
		{
		}

		LegendCombinationChartSeriesItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region public properties

		/// <summary>
		/// Gets the title of this legend item.
		/// </summary>
		public override string Title
		{
			[ApiVersion("3.1.0")]
			get
			{
				return Resources.DisplayName_Series;
			}
		}

		IEnumerable<Box> IClientRenderedLegendItem.GetSubItemGroups(Box subItemSectionBox,
													   Func<CategoryKey, long> categoryKeyMapper,
													   bool renderValues,
													   bool renderAxisTrays,
													   Action<DocumentNode,
													   SequenceContainerBox> createAxisTray,
													   LegendViewContext viewContext)
		{
			// Without values nothing is built, so callers that pass false always get an empty
			// sequence.
			if (!renderValues)
			{
				yield break;
			}

			var chartAxis = Axis;

			// This cast throws if the axis is not a ColorAxis, so the null check on colorAxis
			// further down never sees null here.
			ColorAxis colorAxis = (ColorAxis)chartAxis;
			var key1 = new Data.Rules.RuleResultKey(colorAxis.ColorRuleCalculationColumn);

			Visualization visualization = Context.GetAncestor<Visualization>();

			IndexSet markedRowsIndexSet = null;
			if (colorAxis != null && visualization.PlotDataModel.View != null)
				markedRowsIndexSet = visualization.PlotDataModel.View.GetMarkedRows_DoNotUseForNewCode();

			var seriesBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemGroup, subItemSectionBox);
			var seriesBoxes = new List<Box>();
			int maxValuesPerGroup = visualization.Legend.MaxValuesPerLegendItem;

			var coloring = colorAxis.Coloring;
			// Taking one entry beyond the limit lets TruncateSubItems see that the list overflows,
			// so it can trim to the limit and mark the cut; entries with a null key are skipped
			// because they name no series.
			var series = coloring.GetLegendColors(key1).Where(e => e.Key != null).Take(maxValuesPerGroup + 1).ToList();

			var indexedSeriesType = ((DocumentNode)Axis).Context.GetService<IndexedCombinationChartSeriesType>();
			var result = GetInteractiveSubsetsAndSubsetLevel();

			foreach (var se in series)
			{
				var rgba = ColorInfo.FromColor(se.Color);
				// Captures the loop variable in a local for the delegates, which may run after the
				// loop has moved on.
				var entry = se;

				var icon = new IconTextBox(ContainmentModel.SubItem, seriesBox, delegate(Box parent) { return new IconBox(ContainmentModel.Icon, parent, indexedSeriesType[entry.Key], rgba); },
								delegate(Box parent) { return new TextValueBox(ContainmentModel.TextBox, parent, entry.Text); },
								IconTextBox.Layout.Icon);
				icon.SizeIconByText = true;
				icon.Data = se;

				// The two delegates defer computing the view index set and the subset name until
				// the bundle needs them; both read the captured entry.
				var bundle = CreateBaseTagJsonBundle(visualization, "Series", se.Key,
					delegate {return LegendAxisItem.GetViewIndexSetForCategoryKey(entry.Key, colorAxis.Name, visualization, entry.RuleIndex); },
					delegate {return GetSubsetNameForColoring(null, entry, result.Item2);},
					result.Item1, markedRowsIndexSet, categoryKeyMapper);
				bundle["currentvalue"] = rgba.ToCssColor();
				bundle["coloringid"] = coloring.Id;
				// Empty rule and detail ids are left out of the bundle rather than sent as
				// all-zero values.
				if (se.RuleId != Guid.Empty)
					bundle["ruleid"] = se.RuleId;
				if (se.DetailId != Guid.Empty)
					bundle["detailId"] = se.DetailId;

				bundle["index"] = se.RuleIndex;
				icon.Tag = bundle;

				seriesBoxes.Add(icon);
			}

			// Must run before AddChildren so that only the kept entries are attached to the series
			// box.
			TruncateSubItems(seriesBox, seriesBoxes, maxValuesPerGroup);

			seriesBox.AddChildren(seriesBoxes);

			// An empty group is never yielded, so CreateSubItemSection can report no rows by
			// returning null.
			if (seriesBox.HasChildren)
				yield return seriesBox;
		}

		#endregion

		#region private methods

		class IconBox : Elteno.Dxp.Application.Visuals.Styles.Box
		{
			public IconBox(ContainmentModel.IIndexedNode styleNode, Box parent, CombinationChartSeriesType seriesType, ColorInfo iconColor)
					: base(styleNode, parent, null)
			{
				SeriesType = seriesType;
				IconColor = iconColor;
			}

			public ColorInfo IconColor { get; private set; }
			public CombinationChartSeriesType SeriesType { get; private set; }

			public override Size GetPreferredInnerSize(Size proposedInnerSize)
			{
				// We don't want the bars to be too long - we just render them using the height of the
				// tallest text. They will have the same height as letters in, say, upper case. This gives
				// a nice and balanced look. It also puts their height consistent between the title, the
				// label texts and the constant texts.
				int height = this.GetFontHeight();
				return new Size(height, height);
			}

			protected override void AppendToBundle(Json.JsonBundle bundle, bool includeClasses)
			{
				base.AppendToBundle(bundle, includeClasses);
				// The series type name picks the icon file, e.g. a bar series maps to
				// Images/Legend/Bar.svg.
				bundle["svg"] = string.Format("Images/Legend/{0}.svg", SeriesType);
				bundle["currentColor"] = IconColor.ToCssColor();
			}
		}

		/// <summary>
		/// Renders the series element for this legend item.
		/// </summary>
		internal static void RenderSeriesIcon(
			SfGraphics graphics,
			Rectangle bounds,
			CombinationChartSeriesType seriesType,
			Color color)
		{
			// Render the series type icon.
			if (seriesType == CombinationChartSeriesType.Bar)
				RenderBarIcon(graphics, bounds, color);
			else
				RenderLineIcon(graphics, bounds, color);
		}

		/// <summary>
		/// Creates the specialized render context for this LegendItem.
		/// </summary>
		/// <param name="markerSizeState">
		/// The current size of a marker.
		/// </param>
		/// <returns>
		/// The render context for this LegendItem instance.
		/// </returns>
		internal override LegendViewContext OnCreateLegendViewContext(MarkerSizeState markerSizeState)
		{
			return new LegendViewContext<RenderedLabel>(markerSizeState);
		}

		/// <summary>
		/// Renders a legend item at the specified position using the specified graphics instance.
		/// </summary>
		/// <param name="viewContext">
		/// The render context for this legend item.
		/// </param>
		/// <param name="graphics">
		/// The graphics instance with which the rendering is done.
		/// </param>
		/// <param name="bounds">
		/// The area within which the rendering should be done.
		/// </param>
		/// <param name="purpose">
		/// The rendering purpose.
		/// </param>
		/// <param name="itemBox">
		/// The Box that represents this item in the size layout.
		/// </param>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				// Only exports draw the axis and title here; the returned bounds are what remains
				// for the details.
				bounds = RenderAxis(graphics, bounds, itemBox);
			}

			RenderDetails(viewContext, graphics, bounds, itemBox);
		}

		/// <summary>
		/// Gets the minimum size needed to render this legend item.
		/// </summary>
		/// <param name="viewContext">
		/// The render context for this legend item.
		/// </param>
		/// <param name="graphics">
		/// The graphics instance with which the rendering is done.
		/// </param>
		/// <param name="proposedSize">
		/// The size available to render this legend item.
		/// </param>
		/// <param name="purpose">
		/// The rendering purpose.
		/// </param>
		/// <param name="itemBox">
		/// The Box that represents this item in the size layout.
		/// </param>
		/// <returns>
		/// The minimum size required to draw this legend item.
		/// </returns>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			int height = 0;
			if (purpose == RenderPurpose.Export)
			{
				// Keeps the height in step with OnRender, which draws the axis and title only for
				// exports.
				height += GetAxisAndTitleHeightForExports(graphics);
			}

			VerticalSequenceContainerBox rowsBox = CreateSubItemSection(itemBox);
			if (rowsBox != null)
				height += rowsBox.GetPreferredOuterSize(proposedSize).Height;

			return new Size(proposedSize.Width, height);
		}

		/// <summary>
		/// Gets a value stating if this axis as a legend stacking method can be set to
		/// use horizontal layout when docked in the left or right legend panels.
		/// </summary>
		public override bool CanBeHorizontal
		{
			[ApiVersion("12.0.0")]
			get
			{
				return true;
			}
		}

		internal VerticalSequenceContainerBox CreateSubItemSection(Box itemBox)
		{
			// No plot expression means no series, so the section is left out entirely.
			if (Axis.PlotExpressionParsed.IsEmpty)
				return null;

			var subItemSectionBox = new VerticalSequenceContainerBox(ContainmentModel.SubItemSection, itemBox);
			// Passes null for the mapper, tray callback and view context; only the boxes are
			// needed for layout and drawing.
			var groupBoxes = ((IClientRenderedLegendItem)this).GetSubItemGroups(subItemSectionBox, null, true, true, null, null).ToList();

			if (groupBoxes.Count == 0)
				return null;

			subItemSectionBox.AddChildren(groupBoxes);
			subItemSectionBox.AssignPseudoClassesInSubtree();

			return subItemSectionBox;
		}

		internal List<Pair<Coloring, Data.Rules.RuleResultKey>> GetColorings()
		{
			if (HasAxisSelector)
			{
				ColorAxis colorAxis = this.Axis as ColorAxis;
				if (colorAxis == null)
					return new List<Pair<Coloring, Data.Rules.RuleResultKey>>();

				return ((IColoringHost)colorAxis).GetColoringsAndKeys();
			}

			return new List<Pair<Coloring, Data.Rules.RuleResultKey>>();
		}

		#region private static methods

		private static Color DarkenColor(Color color)
		{
			// Scales each channel to three quarters and keeps alpha, e.g. (200, 100, 40) becomes
			// (150, 75, 30); integer division rounds down.
			return Color.FromArgb(color.A, color.R * 3 / 4, color.G * 3 / 4, color.B * 3 / 4);
		}

		private static void RenderLineIcon(SfGraphics graphics, Rectangle bounds, Color color)
		{
			var originalSmoothing = graphics.SmoothingMode;
			graphics.SmoothingMode = SfSmoothingMode.AntiAlias;

			// Four points zig-zag across the box, e.g. in a 12 by 12 box the y values are 10, 4, 8
			// and 3 below the top.
			var points = new Point[] {
				new Point(bounds.X, bounds.Top + bounds.Height * 5 / 6),
				new Point(bounds.X + bounds.Width / 3, bounds.Top + bounds.Height / 3),
				new Point(bounds.X + bounds.Width * 2 / 3, bounds.Top + bounds.Height * 2 / 3),
				new Point(bounds.Right, bounds.Top + bounds.Height / 4)
			};

			// A 2-pixel dark stroke is drawn first and a 1-pixel stroke in the series colour over
			// it, giving the line an outline.
			using (var pen = new SfPen(DarkenColor(color), 2))
			{
				graphics.DrawLines(pen, points);
			}
			using (var pen = new SfPen(color))
			{
				graphics.DrawLines(pen, points);
			}

			// The smoothing mode is restored so later drawing on the shared graphics is not
			// anti-aliased by this icon.
			graphics.SmoothingMode = originalSmoothing;
		}

		private static void RenderBarIcon(SfGraphics graphics, Rectangle bounds, Color color)
		{
			bounds.Height -= 1; // leave some space, the pen outline would otherwise be clipped

			using (SfBrush brush = new SfSolidBrush(color))
			using (SfPen pen = new SfPen(DarkenColor(color)))
			{
				for (int i = 0; i < 3; i++)
				{
					// Three bars of rising height, a third, two thirds and the full height; each
					// is a third of the width less one pixel, e.g. width 12 gives bars 3 wide
					// spaced 5 apart.
					Rectangle r = new Rectangle(0, 0, bounds.Width / 3 - 1, bounds.Height * (i + 1) / 3);
					r.Location = new Point(bounds.X + i * (r.Width + 2), bounds.Bottom - r.Height);
					graphics.FillRectangle(brush, r);
					graphics.DrawRectangle(pen, r);
				}
			}
		}

		#endregion

		private void RenderDetails(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, Box itemBox)
		{
			List<RenderedLabel> labels = ((LegendViewContext<RenderedLabel>)viewContext).Details;
			// Labels are rebuilt from scratch on every render so hit-testing never sees entries
			// from a previous pass.
			labels.Clear();

			VerticalSequenceContainerBox subItemSectionBox = CreateSubItemSection(itemBox);
			if (subItemSectionBox == null)
				return;

			Rectangle clipRect = bounds;
			subItemSectionBox.Position = new Point(bounds.Left, bounds.Top);
			subItemSectionBox.PositioningMethod = BoxPositioningMethod.Global;
			// Height is given a large fixed bound so the layout is limited only by the width.
			subItemSectionBox.PerformLayout(clipRect.Width, 10000);
			subItemSectionBox.DrawSubTree(graphics, (box, g) =>
				{
					box.DrawBox(g);

					IconTextBox itb = box as IconTextBox;
					if (itb != null)
					{
						// Data is set to the ColorLegendEntry for every IconTextBox built in
						// GetSubItemGroups, so this cast holds for boxes made there.
						ColorLegendEntry colorLegendEntry = (ColorLegendEntry)itb.Data;
						labels.Add(new RenderedLabel<ColorLegendEntry>(itb.TextBox.GetGlobalBounds(), itb.IconBox.GetGlobalBounds(), colorLegendEntry.Text, colorLegendEntry));
					}

					IconBox iconBox = box as IconBox;
					if (iconBox != null)
					{
						Rectangle iconBounds = iconBox.GetGlobalInnerBounds();

						RenderSeriesIcon(
							 g,
							 iconBounds,
							 iconBox.SeriesType,
							 iconBox.IconColor.ToColor());
					}
				});
		}

		#endregion
	}
}
