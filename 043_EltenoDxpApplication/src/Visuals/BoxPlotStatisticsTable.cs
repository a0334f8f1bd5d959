/*
 * Holds the settings of a statistics table placed under a box plot and draws it. The table has one
 * row per measure with one cell per visible box, and header rows of category values above. Measure
 * names are drawn as labels in the left outside extension. Settings are undoable properties,
 * written by GetObjectData and read back by the serialization constructor under the same property
 * names. BeginRender clears the rendered-label list in the view context, Render fills it, and Pick
 * hit-tests it. A measure label hit by Pick becomes a button whose click runs SetTableSorting to
 * cycle the sort. Layout data comes from the panel's CustomData (BoxPlot.PanelLayout) and from the
 * ancestor BoxPlot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using RectangleF = System.Drawing.RectangleF;

using Properties = Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals {
	
	/// <summary>
	/// A table of boxplot statistics, shown below the boxplot.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(17, 0)]
	public sealed class BoxPlotStatisticsTable : DocumentNode, IPlot2dPanelMapperProvider, IPlot2dPanelArea, IPlot2dArea, IFormattingHost {

		/// <summary>
		/// The set of property names for the <see cref="BoxPlotStatisticsTable"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// The name for <see cref="Font"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Font = new FontPropertyName("Font", FontCategory.BoxPlotTableText);

			/// <summary>
			/// The name for <see cref="ShowGridlines"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowGridlines = CreatePropertyName("ShowGridlines");

			/// <summary>
			/// The name for <see cref="SortMeasure"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName SortMeasure = CreatePropertyName("SortMeasure");

			/// <summary>
			/// The name for <see cref="SortMode"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName SortMode = CreatePropertyName("SortMode");

			/// <summary>
			/// The name for <see cref="Visible"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");

			/// <summary>
			/// Names for state that is not public API: the two formattings, the measure list and
			/// the span.
			/// </summary>
			internal static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");
			internal static readonly PropertyName Formatting = CreatePropertyName("Formatting");
			internal static readonly PropertyName Measures = CreatePropertyName("Measures");
			internal static readonly PropertyName Span = CreatePropertyName("Span");
		}

		/// <summary>
		/// Both formattings start as separate objects from separate CreateDefaultFormatting calls,
		/// so editing the active formatting leaves the reference defaults untouched.
		/// </summary>
		private readonly Formatting defaultFormatting;
		private readonly Formatting formatting;
		private readonly UndoableProperty<bool> gridlines;
		private readonly MeasureCollection measures;
		private readonly UndoableProperty<string> sortMeasure;
		private readonly UndoableProperty<BoxPlotSortMode> sortMode;
		/// <summary>
		/// Starts at -1, and the IPlot2dArea.Span setter only ever writes -1, so a dragged size is
		/// never kept.
		/// </summary>
		private readonly UndoableProperty<float> span;
		private readonly UndoableProperty<bool> visible;

		[DoNotUseOutsideAssembly]
		internal BoxPlotStatisticsTable() {
			// New tables start visible, with gridlines, an empty sort measure and ascending mode;
			// Render draws a sort arrow only beside a measure whose name equals SortMeasure.
			CreateReadOnlyProperty(PropertyNames.Measures, new MeasureCollection(), out measures);
			CreateProperty(PropertyNames.Visible, out visible, true);
			CreateProperty(PropertyNames.Span, out span, -1f);
			CreateProperty(PropertyNames.ShowGridlines, out gridlines, true);
			CreateProperty(PropertyNames.SortMeasure, out sortMeasure, string.Empty);
			CreateProperty(PropertyNames.SortMode, out sortMode, BoxPlotSortMode.Ascending);
			CreateReadOnlyProperty(PropertyNames.Formatting, CreateDefaultFormatting(), out formatting);
			CreateReadOnlyProperty(PropertyNames.DefaultFormatting, CreateDefaultFormatting(), out defaultFormatting);
		}

		private BoxPlotStatisticsTable(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeReadOnlyProperty(info, context, PropertyNames.Measures, out measures);
			// Documents persisted before version 12.0 carry no formatting entries, so both
			// formattings are rebuilt from defaults instead of being read.
			if (GetPersistedVersion(info, context, typeof(BoxPlotStatisticsTable)).IsLessThan(12, 0)) {
				CreateReadOnlyProperty(PropertyNames.Formatting, CreateDefaultFormatting(), out formatting);
				CreateReadOnlyProperty(PropertyNames.DefaultFormatting, CreateDefaultFormatting(), out defaultFormatting);
			} else {
				DeserializeReadOnlyProperty(info, context, PropertyNames.Formatting, out formatting);
				DeserializeReadOnlyProperty(info, context, PropertyNames.DefaultFormatting, out defaultFormatting);
			}
			DeserializeProperty(info, context, PropertyNames.Visible, out visible);
			DeserializeProperty(info, context, PropertyNames.Span, out span);
			// The font has no backing field; it is read and written as a nullable property under
			// its property name.
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.Font);
			DeserializeProperty(info, context, PropertyNames.ShowGridlines, out gridlines);
			DeserializeProperty(info, context, PropertyNames.SortMeasure, out sortMeasure);
			DeserializeProperty(info, context, PropertyNames.SortMode, out sortMode);
		}

		/// <summary>
		/// The font that is used to display boxplot statistics values.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
		public Font Font {
			[ApiVersion("2.0")]
			get { return FontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("2.0")]
			set { FontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// The font that is used to display boxplot statistics values.
		/// </summary>
		public FontMetadata FontMetadata {
			[ApiVersion("12.5.0")]
			get { return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.Font, ContainmentModel.TrellisPanelContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Stores the value in the nullable FontInfo property, so a set font becomes an
				// explicit override.
				FontInfo = value.ToFontInfo();

			}
		}

		internal SfFont FontInternal {
			// Round-trips through FontMetadata in both directions, so reads and writes follow the
			// same path as the public property.
			get { return FontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				FontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// Collection containing the measures visible in the statistics table. The collection can be manipulated directly.
		/// </summary>
		public MeasureCollection Measures {
			[ApiVersion("2.0")]
			get { return measures; }
		}

		/// <summary>
		/// Gets or sets if gridlines should be visible or not.
		/// </summary>
		public bool ShowGridlines {
			[ApiVersion("2.0")]
			get { return gridlines.Value; }
			[ApiVersion("2.0")]
			set { gridlines.Value = value; }
		}

		/// <summary>
		/// Gets or sets the name of the measure by which the rows in the table are sorted.
		/// </summary>
		public string SortMeasure {
			[ApiVersion("2.0")]
			get { return sortMeasure.Value; }
			[ApiVersion("2.0")]
			set { sortMeasure.Value = value; }
		}

		/// <summary>
		/// Gets or sets the direction in which the rows are sorted.
		/// </summary>
		public BoxPlotSortMode SortMode {
			[ApiVersion("2.0")]
			get { return sortMode.Value; }
			[ApiVersion("2.0")]
			set { sortMode.Value = value; }
		}

		/// <summary>
		/// Gets or sets if the panel should be visible or not. Hiding panels without hiding axes is a good way to clean up the visualization if the panel is used for labels only.
		/// </summary>
		public bool Visible {
			[ApiVersion("2.0")]
			get { return visible.Value; }
			[ApiVersion("2.0")]
			set { visible.Value = value; }
		}

		/// <summary>
		/// Exposes both formattings to the formatting host; per-measure formatters are looked up in
		/// the active one by GetFormattedMeasureValue.
		/// </summary>
		Formatting IFormattingHost.DefaultFormatting { get { return defaultFormatting; } }

		Formatting IFormattingHost.Formatting { get { return formatting; } }

		internal FontInfo? FontInfo {
			// Null means no font is stored on this node; Render passes this value to each
			// FontOverrideBox it builds.
			get { return GetNullableProperty((FontPropertyName)PropertyNames.Font); }
			set { SetNullableProperty((FontPropertyName)PropertyNames.Font, value); }
		}

		Box IPlot2dArea.CreateBox(Box parent) {
			return new Box(ContainmentModel.ScaleArea, parent, null);
		}

		string IFormattingHost.GetName(CategoryKey key) {
			// A null key gives an empty name; otherwise the localized resource text is formatted
			// with the key.
			return key != null ? Localization.Format(Properties.Resources.BoxPlotStatisticsTableFormattingMeasureName, key) : string.Empty;
		}

		[DoNotUseOutsideAssembly]
		internal static void DrawArrow(RenderContext ctx, RectangleF bounds, PickDirection direction, ColorInfo color) {
			using (ctx.UseAntiAlias(true)) {
				using (SfGraphicsPath arrow = CreateArrow(bounds.Height / 2)) {
					using (SfMatrix matrix = new SfMatrix()) {
						RectangleF arrowBounds = arrow.GetBounds();
						matrix.Translate(bounds.Right - arrowBounds.Width, bounds.Y + bounds.Height / 2);
						matrix.Rotate(direction == PickDirection.Up ? 180 : direction == PickDirection.Right ? -90 : direction == PickDirection.Left ? 90 : 0);
						arrow.Transform(matrix);
						ctx.FillPath(color, arrow);
					}
				}
			}
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Each property written here must be read back under the same name in the
			// serialization constructor; adding a property needs both sides and a version check
			// for older files.
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PropertyNames.Measures, measures);
			SerializeReadOnlyProperty(info, context, PropertyNames.Formatting, formatting);
			SerializeReadOnlyProperty(info, context, PropertyNames.DefaultFormatting, defaultFormatting);
			SerializeProperty(info, context, visible);
			SerializeProperty(info, context, span);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.Font);
			SerializeProperty(info, context, gridlines);
			SerializeProperty(info, context, sortMeasure);
			SerializeProperty(info, context, sortMode);
		}

		private static SfGraphicsPath CreateArrow(float height) {
			// With x = height / 3, the base runs from -1.5x to 1.5x at y = -x and the apex sits at
			// y = 2x, so unrotated it points toward positive y.
			SfGraphicsPath path = new SfGraphicsPath();
			float x = height / 3;
			path.AddLines(new PointF[] {
				new PointF(-1.5f * x, -x),
				new PointF(1.5f * x, -x),
				new PointF(0, 2 * x)
			});
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Create a default formatting that is used for both the default formatting and the initial state of the actual formatting.
		/// </summary>
		private static Formatting CreateDefaultFormatting() {
			// Real, single real and currency values use the scientific category with "g6";
			// integer, long integer, date-time, boolean and time span keep their localized
			// defaults.
			Formatting formatting = new Formatting();
			NumberFormatter formatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
			formatter.Category = NumberFormatCategory.Scientific;
			formatter.FormatString = "g6";
			formatting.RealFormatter = formatter;
			NumberFormatter singleFormatter = (NumberFormatter)DataType.SingleReal.CreateLocalizedFormatter();
			singleFormatter.Category = NumberFormatCategory.Scientific;
			singleFormatter.FormatString = "g6";
			formatting.SingleRealFormatter = singleFormatter;

			NumberFormatter formatterInt = (NumberFormatter)DataType.Integer.CreateLocalizedFormatter();
			formatting.IntegerFormatter = formatterInt;

			NumberFormatter formatterLong = (NumberFormatter)DataType.LongInteger.CreateLocalizedFormatter();
			formatting.LongIntegerFormatter = formatterLong;

			NumberFormatter formatterCurrency = (NumberFormatter)DataType.Currency.CreateLocalizedFormatter();
			formatterCurrency.Category = NumberFormatCategory.Scientific;
			formatterCurrency.FormatString = "g6";
			formatting.CurrencyFormatter = formatterCurrency;

			DateTimeFormatter formatterDateTime = (DateTimeFormatter)DataType.DateTime.CreateLocalizedFormatter();
			formatting.DateTimeFormatter = formatterDateTime;

			BooleanFormatter formatterBoolean = (BooleanFormatter)DataType.Boolean.CreateLocalizedFormatter();
			formatting.BooleanFormatter = formatterBoolean;

			TimeSpanFormatter formatterTimeSpan = (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
			formatting.TimeSpanFormatter = formatterTimeSpan;

			return formatting;
		}

		/// <summary>
		/// Draws the table header.
		/// </summary>
		private void DrawTableHeader(RenderContext ctx, Box box, RectangleF bounds, string label, string tooltip, bool active, Plot2dViewContext viewContext) {
			// Skips empty or inverted rectangles. The snapped rectangle is only given to
			// CreateFillBrush; fill, border and text use the unsnapped bounds. For X 10.4 and
			// width 20.3 it becomes X 10 and width 21, since Ceiling(30.7) is 31.
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;
			float x = (float)Math.Floor(bounds.X);
			float y = (float)Math.Floor(bounds.Y);
			float width = (float)Math.Ceiling(bounds.Right) - x;
			float height = (float)Math.Ceiling(bounds.Bottom) - y;
			RectangleF updated = new RectangleF(x, y, width, height);

			using (SfBrush fillBrush = box.CreateFillBrush(updated)) {
				if (fillBrush != null) {
					ctx.FillRectangle(fillBrush, bounds);
				}
				ctx.DrawRectangle(box.BorderTopColor, bounds);
				ctx.DrawString(box.Color, label, bounds);
				// Active headers carry the label as their tag, which Pick turns into a clickable
				// button; inactive ones get a null tag.
				viewContext.Items.GetRenderedLabels(this).Add(new RenderedLabel(bounds, label, tooltip, null, active ? label : null));
			}
		}

		/// <summary>
		/// Draws a table value without an event handler.
		/// </summary>
		private void DrawTableValue(RenderContext ctx, Box box, RectangleF bounds, string formattedValue, Plot2dViewContext viewContext) {
			// Registered with no tag, so Pick reports it as a plain label, not a button.
			ctx.DrawString(box.Color, formattedValue, bounds);
			viewContext.Items.GetRenderedLabels(this).Add(new RenderedLabel(bounds, formattedValue));
		}

		private void OnTableHeaderClick(Object sender, EventArgs e) {
			// The tag was copied from the rendered label in Pick, and for active headers it is the
			// measure name.
			String measure = (String)((Plot2dButton)sender).Tag;
			SetTableSorting(measure);
		}

		/// <summary>
		/// Cycles the sort: a different measure gets ascending, the same ascending measure flips to
		/// descending, and the same descending measure resets to no sort measure. The two-property
		/// changes run inside one transaction so they go together.
		/// </summary>
		private void SetTableSorting(string measure) {
			if (sortMeasure.Value == measure) {
				switch (sortMode.Value) {
					case BoxPlotSortMode.Descending:
						Transactions.ExecuteTransaction(() => {
							// Reset
							sortMode.Value = BoxPlotSortMode.Ascending;
							sortMeasure.Value = string.Empty;
						});
						return;
					case BoxPlotSortMode.Ascending:
						// A single property changes here, so no transaction wrapper is used.
						SortMode = BoxPlotSortMode.Descending;
						return;
					default:
						// Any mode other than the two handled ones throws.
						throw new EnumNotImplementedException<BoxPlotSortMode>(SortMode);
				}
			} else { //Set the new measure and ascending mode
				Transactions.ExecuteTransaction(() => {
					sortMode.Value = BoxPlotSortMode.Ascending;
					sortMeasure.Value = measure;
				});
				return;
			}
		}

		bool IPlot2dArea.SupportsPlotInteraction {
			// The table takes no plot interaction or axis marking, which matches the empty
			// Activate, Mark and ZoomAroundPoint bodies.
			get { return false; }
		}

		bool IPlot2dArea.SupportsAxisMarking {
			get { return false; }
		}

		Alignment IPlot2dArea.Alignment {
			get { return Alignment.Bottom; }
		}

		float IPlot2dArea.AutoHidePriority {
			get { return 200.0f; }
		}

		float IPlot2dArea.Span {
			get {
				return span.Value;
			}
			set {
				// For now, do not save drag changes to span.
				span.Value = -1.0f;
			}
		}

		void IPlot2dArea.Activate(RenderContext ctx, PointF point) { }

		float IPlot2dArea.GetPreferredSpan(RenderContext ctx) {
			// Gives one font line when there is no CategoryMapper or no aggregated view. Otherwise
			// it gives one line per header level plus one per measure of the ancestor plot's
			// table: 2 levels, 3 measures and a 15 px font give 75.
			using (ctx.UseFont(FontInternal)) {
				float preferredSpan = ctx.FontHeight;

				CategoryMapper mapper = ((IPlot2dPanelMapperProvider)this).RowMapper as CategoryMapper;
				if (mapper == null) {
					return preferredSpan;
				}

				BoxPlot plot = Context.GetAncestor<BoxPlot>();
				if (plot.BoxPlotAggregatedView == null) {
					return preferredSpan;
				}
				
				preferredSpan = ctx.FontHeight * (mapper.LevelCount + plot.Table.Measures.Count);
				return preferredSpan;
			}
		}

		void IPlot2dArea.Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext) { }

		void IPlot2dArea.Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext) {
			// The click handler is attached to the node returned by LiveNode rather than to this
			// instance.
			BoxPlotStatisticsTable table = new DocumentNodeHandle<BoxPlotStatisticsTable>(this).LiveNode;
			foreach (RenderedLabel rl in viewContext.Items.GetRenderedLabels(this)) {
				// The first rendered label that contains the pick position wins, and the loop
				// stops there.
				if (rl.Bounds.Contains(pickInfo.Position)) {
					if (rl.Tag == null) {
						pickInfo.SetResult(rl);
					} else {
						Plot2dButton button = new Plot2dButton(rl);
						button.Click += table.OnTableHeaderClick;
						button.Tag = rl.Tag;
						pickInfo.SetResult(button);
					}
					break;
				}
			}
		}

		void IPlot2dArea.ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor) { }

		void IPlot2dPanelArea.BeginRender(int pageIndex, Plot2dViewContext viewContext) {
			// Replaces the label list at the start of each render, so Pick only sees labels from
			// the latest pass.
			viewContext.Items.SetRenderedLabels(this, new List<RenderedLabel>());
		}

		void IPlot2dArea.EndRender() { }

		float IPlot2dPanelArea.GetPreferredOutsideExtensionSpan(RenderContext ctx, Alignment alignment) {
			// Only the left extension gets space. That space is the widest measure name plus 1.5
			// times its height, room beyond the text for the arrow DrawArrow puts at the right
			// edge. A widest name of 60 by 14 gives 81.
			if (alignment != Alignment.Left) {
				return 0;
			}
			using (ctx.UseFont(FontInternal)) {
				SizeF barSize = SizeF.Empty;
				foreach (var measure in Context.GetAncestor<BoxPlot>().Table.Measures) {
					var size = ctx.MeasureString(measure, 0);
					if (size.Width > barSize.Width)
						barSize = size;
				}
				return barSize.Width + 1.5f * barSize.Height;
			}
		}

		void IPlot2dPanelArea.Render(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea drawArea, DataView2 plotView, Plot2dViewContext viewContext) {
			// Nothing is drawn when the table is hidden, the layout has no boxes, a mapper is
			// missing or the plot has no aggregated view.
			if (!visible.Value)
				return;

			BoxPlot.PanelLayout layout = (BoxPlot.PanelLayout)panel.CustomData;
			if (layout == null || !layout.Boxes.Any())
				return;
			CategoricalRangeDeviceMapper mapper = layout.XDeviceMapper;
			if (mapper == null)
				return;
			CategoricalRowMapper rowMapper = layout.XMapper;
			if (rowMapper == null)
				return;
			BoxPlot plot = Context.GetAncestor<BoxPlot>();
			if (plot.BoxPlotAggregatedView == null)
				return;
			// The three cell boxes differ only by style class; each applies the same FontInfo
			// override.
			FontOverrideBox defaultCell = new FontOverrideBox(ContainmentModel.TableCell[ContainmentModel.VisualContent], panel.ViewContext.ContainerBox, null, FontInfo);
			defaultCell.AddClass("value-cell");
			FontOverrideBox columnCell = new FontOverrideBox(ContainmentModel.TableCell[ContainmentModel.VisualContent], panel.ViewContext.ContainerBox, null, FontInfo);
			columnCell.AddClass("column-header");
			FontOverrideBox rowHeaderCell = new FontOverrideBox(ContainmentModel.TableCell[ContainmentModel.VisualContent], panel.ViewContext.ContainerBox, null, FontInfo);
			rowHeaderCell.AddClass("row-header");
			SfFont defaultFont = defaultCell.CreateCachedFont();
			SfFont columnTitleFont = columnCell.CreateCachedFont();
			SfFont rowTitleFont = rowHeaderCell.CreateCachedFont();
			// The string format changes are scoped to this using block, so centering, no-clip and
			// ellipsis trimming are undone afterwards.
			using (ctx.UseNewStringFormat(true)) {
				ctx.StringFormat.Alignment = SfStringAlignment.Center;
				ctx.StringFormat.LineAlignment = SfStringAlignment.Center;
				ctx.StringFormat.FormatFlags |= SfStringFormatFlags.NoClip;
				ctx.StringFormat.Trimming = SfStringTrimming.EllipsisCharacter;

				float cellHeight;
				// One height, taken from the value-cell font, is used for every row, including
				// header rows drawn in the column font.
				using (ctx.UseFont(defaultFont))
					cellHeight = ctx.FontHeight;

				RectangleF drawAreaIncludingCorners = drawArea.CombineDrawAreaWithCorners();
				// The table runs from the draw area's left edge to the panel's outer right edge,
				// so it can go past the plotting area.
				RectangleF tableArea = new RectangleF(drawAreaIncludingCorners.X, drawAreaIncludingCorners.Y, panel.OuterBounds.Right - drawAreaIncludingCorners.Left, drawAreaIncludingCorners.Height);
				using (ctx.UseClip(tableArea, false, true)) {
					var boxes = layout.VisibleBoxes;
					var categoryCount = rowMapper.CategoryCount;
					List<RangeF> outerBounds = new List<RangeF>(categoryCount);
					// Each category's column is its device range made positive, so Low is always
					// the left edge.
					for (int i = 0; i < categoryCount; i++) {
						RangeF deviceRange = mapper.MapCategoryToDeviceRange(i);
						outerBounds.Add(deviceRange.MakePositive());
					}
					// The leftmost and rightmost columns are stretched to the table edges; a
					// reversed X axis swaps which index sits at each end.
					if (categoryCount > 0) {
						int firstIndex = plot.XAxis.Reversed ? categoryCount - 1 : 0;
						int lastIndex = plot.XAxis.Reversed ? 0 : categoryCount - 1;
						outerBounds[firstIndex] = new RangeF(tableArea.Left, outerBounds[firstIndex].High);
						outerBounds[lastIndex] = new RangeF(outerBounds[lastIndex].Low, tableArea.Right);
					}

					var rowHeaders = new ChunkedList<int>(categoryCount);
					for (int i = 0; i < categoryCount; i++) {
						int leafId = rowMapper.MapCategoryToLeaf((int)i);
						rowHeaders.Add(leafId);
					}
					float top = tableArea.Top;
					if (gridlines.Value) {
						ctx.DrawLine(defaultCell.BorderTopColor, tableArea.Left, top, tableArea.Right, top);
					}
					//Draw the column headers
					using (ctx.UseFont(columnTitleFont)) {
						// Consecutive categories with equal text at a level merge into one header
						// cell spanning their union. With values [A,x], [A,y], [B,x], level 0
						// draws "A" over the first two columns and "B" over the third, while level
						// 1 draws three cells.
						IList<string[]> rowHeaderValues = rowMapper.GetFormattedLeafValues(rowHeaders);
						for (int b = 0; b < rowMapper.LevelCount; b++) {
							for (int i = 0; i < rowHeaderValues.Count; i++) {
								RangeF firstRange = outerBounds[i];
								while (i + 1 < rowHeaderValues.Count && rowHeaderValues[i + 1][b] == rowHeaderValues[i][b]) {
									i++;
								}
								RangeF lastRange = outerBounds[i];
								RangeF deviceRange = RangeF.Union(firstRange, lastRange).MakePositive();
								RectangleF headerRect = new RectangleF(deviceRange.Low, top, deviceRange.Width, cellHeight);
								// Header cells are clipped to the draw area's outer bounds, not to
								// the wider table area.
								RectangleF intersect = RectangleF.Intersect(headerRect, drawArea.DrawArea.OuterBounds);
								string text = rowHeaderValues[i][b];
								// Column headers are drawn inactive, so they are not clickable.
								DrawTableHeader(ctx, columnCell, intersect, text, text, false, viewContext);
								if (gridlines.Value) {
									ctx.DrawLine(defaultCell.BorderTopColor, intersect.Left, intersect.Top, intersect.Left, intersect.Bottom);
									ctx.DrawLine(defaultCell.BorderTopColor, intersect.Right, intersect.Top, intersect.Right, intersect.Bottom);
								}
							}
							top += cellHeight;
						}
					}
					using (ctx.UseFont(defaultFont)) {
						var heightBeforeHeader = top;
						// Values are formatted against the plot data model's first additional
						// view, which supplies each measure's column type.
						var dataModel = plot.PlotDataModel.GetAdditionalView(0);
						foreach (String measure in plot.Table.Measures) {
							foreach (var box in boxes) {
								// Each box's cell uses the column of its X category, so boxes in
								// the same category share one column.
								var deviceRange = outerBounds[box.XCategoryIndex];
								RectangleF cell = new RectangleF(deviceRange.Low, top, deviceRange.Width, cellHeight);
								string formattedValue = GetFormattedMeasureValue(dataModel, formatting, measure, box);
								DrawTableValue(ctx, defaultCell, cell, formattedValue, viewContext);
							}
							// Draws the line on top of each measure row; the closing bottom line
							// comes after the loop.
							if (gridlines.Value) {
								ctx.DrawLine(defaultCell.BorderTopColor, tableArea.Left, top, tableArea.Right, top);
							}
							top += cellHeight;
						}
						if (gridlines.Value) {
							// Vertical separators at each column's left edge cover only the value
							// rows; header columns get their own lines above.
							foreach (var range in outerBounds) {
								ctx.DrawLine(defaultCell.BorderTopColor, range.Low, heightBeforeHeader, range.Low, top);
							}
						}
						// Bottom and right borders are drawn whether or not gridlines are on.
						ctx.DrawLine(defaultCell.BorderTopColor, tableArea.Left, top, tableArea.Right,top); // Bottom line
						ctx.DrawLine(defaultCell.BorderTopColor, tableArea.Right, tableArea.Top, tableArea.Right, top); // Right line
					}
				}

				// Measure names go only in left outside extensions, each clipped to its own area.
				foreach (Plot2dPanelDrawArea.Extension extension in drawArea.OutpanelExtensions) {
					if (extension.Alignment != Alignment.Left) {
						continue;
					}
					using (ctx.UseClip(extension.Area, false, true)) {
						using (ctx.UseFont(rowTitleFont)) {
							LicensedMethodRegistry methodRegistry = Context.GetService<LicensedMethodRegistry>();
							//Measure names
							ctx.StringFormat.Alignment = SfStringAlignment.Near;
							// Starts below the header rows so each name lines up with its value
							// row.
							float rowTop = extension.Area.Top + rowMapper.LevelCount * cellHeight;
							foreach (var measure in plot.Table.Measures) {
								RectangleF labelArea = new RectangleF(extension.Area.Left, rowTop, extension.Area.Width, cellHeight);
								String tooltipText = measure;
								// The tooltip shows the registry's display name when the measure
								// is known there, else the raw name.
								IPublicMethod publicMethod = methodRegistry.GetMethod(measure);
								if (publicMethod != null) {
									tooltipText = publicMethod.DisplayName;
								}
								// Measure labels are drawn active, which makes them clickable sort
								// buttons through Pick.
								DrawTableHeader(ctx, rowHeaderCell, labelArea, measure, tooltipText, true, viewContext);
								rowTop += cellHeight;
								if (plot.Table.SortMeasure == measure) {
									// Ascending is shown with a Down arrow and descending with a
									// Right arrow.
									PickDirection direction = plot.Table.SortMode == BoxPlotSortMode.Ascending ? PickDirection.Down : PickDirection.Right;
									DrawArrow(ctx, labelArea, direction, rowHeaderCell.Color);
								}
							}
						}
					}
				}
			}
		}

		void IPlot2dPanelArea.RenderHighlight(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea panelDrawArea, DeviceMapper deviceMapper) { }

		void IPlot2dPanelArea.RenderPanelBackground(RenderContext ctx, Plot2dPanel panel) { }

		internal static string GetFormattedMeasureValue(DataView2 statisticalMeasuresView, Formatting statisticalMeasureFormatting, string measure, BoxPlot.BoxElement boxElement) {
			// The value type comes from the measure's column in the view. The formatter is looked
			// up by that type and a CategoryKey of the measure name, so each measure can have its
			// own format.
			DataType measureType = statisticalMeasuresView.GetColumn(measure).RowValues.DataType;
			IDataFormatter format = statisticalMeasureFormatting.GetFormatter(measureType, new CategoryKey(measure));
			return boxElement.Measures.GetFormattedMeasureValue(measure, format, measureType);
		}

		[Serializable]
		[ApiVersion("2.0")]
		[PersistenceVersion(2, 10)]
		public sealed class MeasureCollection: DocumentNodeList<string> {
			/// <summary>
			/// An ordered list of measure names; Render draws one row per entry of the ancestor
			/// plot's table.
			/// </summary>
			internal MeasureCollection() : base() { }

			private MeasureCollection(SerializationInfo info, StreamingContext context) : base(info, context) {}
		}

		INumericRowMapper IPlot2dPanelMapperProvider.RowMapper {
			get {
				// Returns null when the X axis context has no row mapper provider.
				IRowMapperProvider rowMapperProvider = Context.GetAncestor<BoxPlot>().XAxis.Context.GetService<IRowMapperProvider>();
				if (rowMapperProvider == null) {
					return null;
				}
				return rowMapperProvider.GetRowMapper(this);
			}
		}

		/// <inheritdoc />
		DeviceMapper IPlot2dPanelMapperProvider.CreateDeviceMapper(RenderContext ctx, RangeF deviceRange) {
			Robustness.ValidateArgumentNotNull(nameof(ctx), ctx);
			BoxPlot boxPlot = Context.GetAncestor<BoxPlot>();
			// Delegates to the X axis scale so table columns use the same device mapping as the
			// boxes above.
			return ((IPlot2dPanelMapperProvider)boxPlot.XAxis.Scale).CreateDeviceMapper(ctx, deviceRange);
		}

		void IPlot2dPanelMapperProvider.RenderGridlines(RenderContext ctx, DeviceMapper deviceMapper, DrawArea drawArea, Plot2dViewContext viewContext) { }
	}
}
