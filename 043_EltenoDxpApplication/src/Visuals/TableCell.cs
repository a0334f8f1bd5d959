namespace Elteno.Dxp.Application.Visuals {
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.Miniatures;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Application.Visuals.Tables;
	using Elteno.Dxp.Application.Visuals.ValueRenderers;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.VirtualColumns;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Drawing.Enums;
	using Elteno.Dxp.Drawing.SystemDrawing;
	using Elteno.Dxp.Framework.Styles;
	using static Elteno.Dxp.Framework.Styles.Textorientation;
	using Elteno.Dxp.Framework.Threading;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Drawing;
	using TextAlign = Elteno.Dxp.Framework.Styles.TextAlign;
	
	/// <summary>
	/// Represents a cell.
	/// </summary>
	[ApiVersion("3.0.0")]
	public sealed class TableCell {
		/// <summary>
		/// Default color of the background if not styled otherwise.
		/// </summary>
		internal static readonly ColorInfo DefaultBackgroundColor = new ColorInfo(255, 255, 255, 0f);
		
		/// <summary>
		/// Extra text padding added on top of the box's own padding, border and margin.
		/// CreateCellMargins drops it when the box declares no padding on any side.
		/// </summary>
		private static readonly Margins CellTextPadding = new Margins(2, 1, 1, 8);
		
		/// <summary>
		/// Creates the cell margins using the cell <paramref name="box"/> and a correction to the padding.
		/// </summary>
		internal static Margins CreateCellMargins(Box box) {
			Margins correctedPadding = CellTextPadding;
			// All four paddings must be zero to drop the text padding. A single non-zero side
			// keeps the full CellTextPadding on every side.
			if (box.PaddingLeft == 0 && box.PaddingRight == 0 && box.PaddingTop == 0 && box.PaddingBottom == 0) {
				correctedPadding = new Margins(0, 0, 0, 0);
			}
			// Each edge is the box's padding, border and margin on that side plus the corrected
			// text padding on the same side.
			return new Margins(
				box.GetPaddingBorderMarginTop() + correctedPadding.Top,
				box.GetPaddingBorderMarginBottom() + correctedPadding.Bottom,
				box.GetPaddingBorderMarginLeft() + correctedPadding.Left,
				box.GetPaddingBorderMarginRight() + correctedPadding.Right);
		}
		
		internal static readonly ColorInfo LinkColor = new ColorInfo(38, 162, 237);
		
		/// <summary>
		/// Gives the drawable image size as the cell size minus the margins. It is used by
		/// ImageSize only when no explicit size was set through SetImageSize.
		/// </summary>
		internal static readonly TableCellImageSizeProvider DefaultImageSizeProvider =
			tableCell => {
				var isTextDirectionVertical = tableCell.TextOrientation == OrientationEnum.Vertical;
	
				int width, height;
				
				// with the textOrientation as VERTICAL we switch the dimensions
				if (!isTextDirectionVertical) {
					// Clamped at zero so that margins larger than the cell never give a negative
					// bitmap dimension.
					width = Math.Max(0, tableCell.Size.Width - tableCell.Margin.Horizontal);
					height = Math.Max(0, tableCell.Size.Height - tableCell.Margin.Vertical);
				} else {
					// For vertical text the image is drawn rotated, so width comes from the cell
					// height and height from the cell width. For example, a 100x20 cell with no
					// margins gives a 20x100 image.
					width = Math.Max(0, tableCell.Size.Height - tableCell.Margin.Vertical);
					height = Math.Max(0, tableCell.Size.Width - tableCell.Margin.Horizontal);
				}
				
				// If both dimensions clamp to zero, the whole cell size is used instead. A
				// zero-by-zero image would be useless. A single zero dimension is still returned
				// as is.
				var provided = width == 0 && height == 0 ? tableCell.Size : new Size(width, height);
				return provided;
			};
		
		private readonly Box containerBox;
		private OrientationEnum textOrientation;
		private readonly Margins margin;
		private readonly ColorEffect markedColorEffect;
		private readonly CellRange range;
		
		private readonly ColorInfo themeTextColorPrimary;
		private readonly ColorInfo themeTextColorSecondary;
		private readonly ColorEffect unmarkedColorEffect;
		private readonly Box styleBox;
		private ColorInfo backgroundColor = DefaultBackgroundColor;
		private bool actionEnabled;
		private PixelRectangle bounds;
		private TableCellBorderStyle cellBorderStyle;
		private TableCellType cellType;
		private CellClassFlag cellClassFlag;
		private int columnIndex;
		private CrossTableHeaderImageProducer crossTableHeaderImageProducer;
		private DataValue dataValue;
		private DataValueProperties dataValueProperties;
		private ColorInfo? explicitTextColor;
		private ColorInfo? explicitTextColorSecondary;
		/// <summary>
		/// -1 means unset. The same applies to sortedDataRowIndex and viewRowIndex.
		/// </summary>
		private int graphicalTableColumnIndex = -1;
		private bool? fontBold;
		private bool? fontItalic;
		private SfStringAlignment horizontalAlignment;
		private VerticalTextAlign? verticalAlignment;
		private ColumnSortMode horizontalSortMode;
		private Size imageSize;
		private bool isMarked;
		private string link;
		private MiniatureVisualizationCellProducer miniatureVisualizationCellProducer;
		private string pendingValueKey;
		private int rowIndex;
		/// <summary>
		/// Stays -1 until SetSortedDataRowIndex is called. EnsureVirtualValueRequest skips fetching
		/// while it is -1.
		/// </summary>
		private int sortedDataRowIndex = -1;
		private ColumnSortMode sortMode;
		private TableColumn tableColumn;
		private string text;
		private string tooltip;
		private int viewRowIndex = -1;
		private WorkDispatcher<ValueRendererWorkItem> valueRendererWorkDispatcher;
		private WorkDispatcher<VirtualValueRequest> virtualValueRequestDispatcher;
		private bool useSeparateColorForMarkedItems;
		private bool wordWrap = true;

		// Data type, column property and formatter for fast cell formatting. These fields are
		// not set if the data value field directly contain all formatting info, in which case
		// the fields are null and the formatter is retrieved from the value using the old slow
		// API instead.
		private DataType dataType;
		private IDataFormatter formatter;

		[DoNotUseOutsideAssembly]
		internal TableCell(TableCellType cellType, string defaultFormattedValue, SfStringAlignment horizontalAlignment, PixelRectangle bounds, Margins margins, int rowIndex, int columnIndex, CellRange range, bool isMarked, ColorEffect unmarkedColorEffect, ColorEffect markedColorEffect, ColorInfo themeTextColorPrimary, ColorInfo themeTextColorSecondary, Box styleBox, Box containerBox, bool useSeparateColorForMarkedItems) {
			Robustness.ValidateArgumentNotNull("styleBox", styleBox);

			this.bounds = bounds;
			this.cellType = cellType;
			this.text = defaultFormattedValue;
			this.horizontalAlignment = horizontalAlignment;
			this.rowIndex = rowIndex;
			this.columnIndex = columnIndex;
			this.range = range;
			this.margin = margins;
			
			this.isMarked = isMarked;
			this.unmarkedColorEffect = unmarkedColorEffect;
			this.markedColorEffect = markedColorEffect;
			this.themeTextColorPrimary = themeTextColorPrimary;
			this.themeTextColorSecondary = themeTextColorSecondary;
			this.styleBox = styleBox;
			this.useSeparateColorForMarkedItems = useSeparateColorForMarkedItems;
			this.containerBox = containerBox;
		}

		internal OrientationEnum TextOrientation {
			get {
				return textOrientation;
			}
			set {
				textOrientation = value;
			}
		}
		
		/// <summary>
		/// Gets the background color.
		/// </summary>
		public Color BackgroundColor {
			[ApiVersion("3.0.0")]
			get { return this.BackgroundColorInfo.ToColor(); }
		}
		
		/// <summary>
		/// Gets the border color.
		/// </summary>
		public Color BorderColor {
			[ApiVersion("3.0.0")]
			get { return this.BorderColorInfo.ToColor(); }
		}
		
		/// <summary>
		/// Gets the border style for the cell.
		/// </summary>
		public TableCellBorderStyle BorderStyle {
			[ApiVersion("3.0.0")]
			get { return this.cellBorderStyle; }
		}
		
		/// <summary>
		/// Gets the bounds of the cell, relative to the upper left corner of the table.
		/// </summary>
		public Rectangle Bounds {
			[ApiVersion("3.0.0")]
			get { return this.bounds.ToRectanglePossibleOverflow; }
		}
		
		/// <summary>
		/// Determines if the cell can contain an image. If this value returns <c>true</c>,
		/// you can call the GetImage() method to obtain an image.
		/// </summary>
		public bool CanHaveImage {
			// Producers are checked in a fixed order: the cross table header producer wins over
			// the miniature producer, which wins over the value renderer. GetImage follows a
			// matching order.
			[ApiVersion("3.0.0")]
			get {
				// if we are in a cross table then this property has another conditions
				if (CrossTableHeaderImageProducer != null) {
					return CrossTableHeaderImageProducer.CanHaveImage;
				}

				if (this.MiniatureVisualizationCellProducer != null) {
					// A miniature cell can only give an image once no value key is pending. While
					// a key is pending, the producer holds no value for it.
					return pendingValueKey == null;
				}

				// Plain cells need to be value cells and need a value renderer dispatcher, because
				// GetImage renders through that dispatcher.
				return CellType.Equals(TableCellType.Value) && valueRendererWorkDispatcher != null;
			}
		}
		
		/// <summary>
		/// Gets the type of the cell.
		/// </summary>
		public TableCellType CellType {
			[ApiVersion("3.0.0")]
			get { return this.cellType; }
		}
		
		/// <summary>
		/// Gets the index of the column that the cell is in.
		/// </summary>
		public int ColumnIndex {
			[ApiVersion("3.0.0")]
			get { return columnIndex; }
		}
		
		/// <summary>
		/// Gets the data value.
		/// </summary>
		public DataValue DataValue {
			[ApiVersion("3.0.0")]
			get {
				// Reading the value may run a synchronous virtual value request on the calling
				// thread when the value is not loaded yet.
				EnsureVirtualValueRequest();
				return dataValue;
			}
		}
		
		/// <summary>
		/// Gets the data value properties.
		/// </summary>
		public DataValueProperties DataValueProperties {
			[ApiVersion("3.0.0")]
			get { return this.dataValueProperties; }
		}
		
		/// <summary>
		/// Gets the font used to draw the text.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
		public Font Font {
			[ApiVersion("3.0.0")]
			get { return FontInternal.ConvertToSystemDrawing(); }
		}

		/// <summary>
		/// Gets the font used to draw the text.
		/// </summary>
		public FontMetadata FontMetadata {
			[ApiVersion("12.5.0")]
			get { return styleBox.GetFontInfo().ToMetadata(); }
		}
		
		internal SfFont FontInternal {
			get { return this.FontMetadata.ToFontInfo().ToCachedFont(); }
		}

		/// <summary>
		/// The horizontal alignment of the text within the cell.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use HorizontalTextAlignment instead.")]
		public StringAlignment HorizontalAlignment {
			[ApiVersion("3.0.0")]
			get { return SystemDrawingEnumConverter.ToStringAlignment(HorizontalAlignmentInternal); }
		}

		/// <summary>
		/// The horizontal alignment of the text within the cell.
		/// </summary>
		public TextAlign HorizontalTextAlignment {
			[ApiVersion("12.5.0")]
			get { return Elteno.Dxp.Framework.Styles.DrawingStyleExtensions.ToTextAlign(HorizontalAlignmentInternal); }
		}

		internal SfStringAlignment HorizontalAlignmentInternal {
			get { return this.horizontalAlignment; }
		}

		internal VerticalTextAlign VerticalTextAlignmentInternal {
			get {
				if (this.verticalAlignment.HasValue) {
					return this.verticalAlignment.Value;
				}
				return styleBox.VerticalTextAlign;
			}
			set { this.verticalAlignment = value; }
		}

		/// <summary>
		/// Gets whether the cell is the cell in the upperleft corner in a range of cells that spans multiple cells.
		/// This is always true if the cell is not part of a range of cells, in which case <see cref="SpansMultipleCells"/> returns false.
		/// </summary>
		public bool IsUpperLeftInRange {
			[ApiVersion("3.0.0")]
			get {
				if (!SpansMultipleCells) {
					return true;
				}
				return (Range.FirstColumnIndex == this.ColumnIndex) && (Range.FirstRowIndex == this.RowIndex);
			}
		}
		
		/// <summary>
		/// Gets the link associated with the cell.
		/// </summary>
		public string Link {
			[ApiVersion("3.0.0")]
			get { return this.link; }
		}
		
		/// <summary>
		/// Gets the range of cells that the cell is a part of.
		/// </summary>
		public CellRange Range {
			[ApiVersion("3.0.0")]
			get { return this.range; }
		}
		
		/// <summary>
		/// Gets the index of the row that the cell is in.
		/// </summary>
		public int RowIndex {
			[ApiVersion("3.0.0")]
			get { return this.rowIndex; }
		}
		
		/// <summary>
		/// Gets the contents of the cell.
		/// </summary>
		public string Text {
			[ApiVersion("3.0.0")]
			get {
				// The value is ensured first because loading it also replaces text with the
				// formatted value.
				this.EnsureVirtualValueRequest();
				// A cross table header that transforms text overrides the stored text.
				if (CrossTableHeaderImageProducer != null && CrossTableHeaderImageProducer.CanHaveTextTransform) {
					return CrossTableHeaderImageProducer.GetTextSynchronously();
				}
				return this.text;
			}
		}
		
		/// <summary>
		/// Gets the text color.
		/// </summary>
		public Color TextColor {
			[ApiVersion("3.0.0")]
			get { return this.TextColorInfo.ToColor(); }
		}

		/// <summary>
		/// Gets the tooltip associated with the cell.
		/// </summary>
		public string Tooltip {
			[ApiVersion("3.0.0")]
			get { return this.tooltip; }
		}
		
		/// <summary>
		/// Gets if the text of the cell can be broken into two or more lines when the text does not fit within the
		/// visible area of one line in the cell.
		/// </summary>
		public bool WordWrap {
			[ApiVersion("3.0.0")]
			get { return this.wordWrap; }
		}
		
		internal bool ActionEnabled {
			get { return actionEnabled; }
			set { this.actionEnabled = value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal ColorInfo BackgroundColorInfo {
			get {
				// The cell's own background wins. The style box background is used only when the
				// cell's own color is transparent and the style's color is not.
				var color = this.backgroundColor;

				if (color.IsTransparent) {
					var styleColor = this.styleBox.BackgroundColor;
					if (!styleColor.IsTransparent) {
						color = this.styleBox.BackgroundColor;
					}
				}

				// Both effects are computed, but only the one matching the marked state is
				// returned.
				var markedBackgroundColor = markedColorEffect.ApplyEffect(color);
				var unmarkedBackgroundColor = unmarkedColorEffect.ApplyEffect(color);
				if (!isMarked) {
					return unmarkedBackgroundColor;
				}
				return markedBackgroundColor;
			}
		}
		
		[DoNotUseOutsideAssembly]
		internal ColorInfo BorderColorInfo {
			get { return this.styleBox.BorderLeftColor; }
		}
		
		internal CellClassFlag CellClassFlag {
			get { return cellClassFlag; }
			set { this.cellClassFlag = value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal CrossTableHeaderImageProducer CrossTableHeaderImageProducer {
			get { return crossTableHeaderImageProducer; }
		}
		
		internal DataType DataType {
			get { return dataType; }
		}
		
		internal bool FontBold {
			get {
				if (this.fontBold != null) {
					return this.fontBold.Value;
				}
				return this.styleBox.FontWeight == Framework.Styles.FontWeight.Bold;
			}
			set { this.fontBold = value; }
		}
		
		internal bool FontItalic {
			get {
				if (this.fontItalic != null) {
					return this.fontItalic.Value;
				}
				return this.styleBox.FontStyle == Framework.Styles.FontStyle.Italic;
			}
			set { this.fontItalic = value; }
		}

		internal IDataFormatter Formatter {
			get { return formatter; }
		}

		internal int GraphicalTableColumnIndex {
			get { return graphicalTableColumnIndex; }
			set { this.graphicalTableColumnIndex = value; }
		}
		
		internal HierarchyNodeIndex HierarchyNodeIndex {
			// Built from the sorted data row index, which is -1 until set. Callers check IsValid
			// before use.
			get { return new HierarchyNodeIndex(this.SortedDataRowIndex); }
		}
		
		internal bool SpansMultipleCells {
			get { return (Range.RowCount > 1) || (Range.ColumnCount > 1); }
		}
		
		internal Box StyleBox {
			get { return styleBox; }
		}

		internal ColumnSortMode HorizontalSortMode {
			get { return horizontalSortMode; }
			set { this.horizontalSortMode = value; }
		}
		
		internal Size ImageSize {
			get {
				// Size.Empty means no explicit size was set.
				if (imageSize != Size.Empty) {
					return imageSize;
				}

				// no size was provided, so we check for the TableCellImageSizeProvider
				return DefaultImageSizeProvider(this);
			}
		}
		
		[DoNotUseOutsideAssembly]
		internal bool IsMarked {
			get { return this.isMarked; }
			set { this.isMarked = value; }
		}
		
		internal Margins Margin {
			get { return this.margin; }
		}
		
		/// <summary>
		/// Associated data when this cell contais a mini-thumbnail.
		/// </summary>
		internal MiniatureVisualization MiniatureVisualization { get; set; }
		
		/// <summary>
		/// Associated data when this cell contais a mini-thumbnail.
		/// </summary>
		internal MiniatureVisualizationCell MiniatureVisualizationCell {
			get {
				// First check if the cell is allowed to have a miniature
				var miniatureIndex = this.HierarchyNodeIndex;
				MiniatureVisualizationCell miniatureVisualizationCell;
				if (this.MiniatureVisualizationCellProducer != null
					&& miniatureIndex.IsValid
					&& this
						.MiniatureVisualizationCellProducer
						.TryGetCurrentCell(miniatureIndex, out miniatureVisualizationCell)) {
					return miniatureVisualizationCell;
				}
				return null;
			}
		}
		
		[DoNotUseOutsideAssembly]
		internal MiniatureVisualizationCellProducer MiniatureVisualizationCellProducer {
			get { return miniatureVisualizationCellProducer; }
		}
		
		internal string PendingValueKey {
			get { return this.pendingValueKey; }
			set { this.pendingValueKey = value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal PixelRectangle PixelBounds {
			get { return bounds; }
		}
		
		internal Size Size {
			get { return this.bounds.ToRectanglePossibleOverflow.Size; }
		}
		
		internal int SortedDataRowIndex {
			get { return this.sortedDataRowIndex; }
		}
		
		internal ColumnSortMode SortMode {
			get { return this.sortMode; }
			set { this.sortMode = value; }
		}
		
		internal TableColumn TableColumn {
			get {
				// Throws instead of returning null. Code that may run before a column is assigned
				// must read the tableColumn field instead, as EnsureVirtualValueRequest does.
				Robustness.Validate(tableColumn != null, "The cell has no associated TableColumn.");
				return this.tableColumn;
			}
			[DoNotUseOutsideAssembly]
			set { this.tableColumn = value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal ColorInfo ThemeTextColorPrimary {
			get { return themeTextColorPrimary; }
		}
		
		[DoNotUseOutsideAssembly]
		internal ColorInfo ThemeTextColorSecondary {
			get { return themeTextColorSecondary; }
		}

		[DoNotUseOutsideAssembly]
		internal WorkDispatcher<ValueRendererWorkItem> ValueRendererWorkDispatcher {
			get { return valueRendererWorkDispatcher; }
		}

		[DoNotUseOutsideAssembly]
		internal int ViewRowIndex {
			get {
				return viewRowIndex;
			}
			set {
				viewRowIndex = value;
			}
		}
		
		internal ColorInfo TextColorInfo {
			get {
				ColorInfo? textColor = this.explicitTextColor;
				ColorInfo? textColorSecondary = this.explicitTextColorSecondary;
				// The style color differs from the container color when a cell-specific style
				// recolored the text. That color is used unless an explicit text color was set.
				bool isDirtySearchResult = !this.StyleBox.Color.Equals(containerBox.Color);
				if (this.explicitTextColor == null && isDirtySearchResult) {
					textColor = this.StyleBox.Color;
					textColorSecondary = this.StyleBox.Color;
				}
				// Marked cells with a separate marked color drop any explicit or style color.
				// ApplyColorEffect then falls back to the theme colors.
				if (this.IsMarked && this.useSeparateColorForMarkedItems) {
					textColor = null;
					textColorSecondary = null;
				}
				return ApplyColorEffect(textColor, textColorSecondary);
			}
		}

		internal ColorInfo TextColorInfoLinks {
			get {
				// Links get LinkColor when marked cells keep the normal colors, or when unmarked
				// cells are not dimmed by an effect. Otherwise links use the normal text color.
				if (!string.IsNullOrEmpty(this.link)) {
					if (this.isMarked) {
						if (!this.useSeparateColorForMarkedItems) {
							return LinkColor;
						}
						return this.TextColorInfo;
					}
					else if (this.useSeparateColorForMarkedItems || this.unmarkedColorEffect is NoneColorEffect) {
						return LinkColor;
					}
				}
				return this.TextColorInfo;
			}
		}
		
		/// <summary>
		/// Returns the primary color, or, on an opaque background, whichever of the two colors
		/// reads best against it.
		/// </summary>
		private ColorInfo ApplyColorEffect(ColorInfo? explicitTextColor, ColorInfo? explicitTextColorSecondary) {
			ColorInfo textColor;
			ColorInfo textColorSecondary;
			// Both explicit colors are needed. If only one is present, both theme colors are used.
			if (explicitTextColor.HasValue && explicitTextColorSecondary.HasValue) {
				textColor = explicitTextColor.Value;
				textColorSecondary = explicitTextColorSecondary.Value;
			}
			else {
				textColor = this.themeTextColorPrimary;
				textColorSecondary = this.themeTextColorSecondary;
			}
			
			// Only the unmarked effect is applied to text. Marked text keeps its base colors.
			if (!isMarked) {
				textColor = this.unmarkedColorEffect.ApplyEffect(textColor);
				textColorSecondary = this.unmarkedColorEffect.ApplyEffect(textColorSecondary);
			}
			
			var returnColor = textColor;
			var background = this.BackgroundColorInfo;
			// On a transparent background there is nothing to contrast with, so the primary color
			// is returned as is.
			if (!background.IsTransparent) {
				returnColor = ColorInfo.GetBestReadabilityColor(background, textColor, textColorSecondary);
			}

			return returnColor;
		}

		/// <summary>
		/// Gets the image to draw on the cell, or null if the cell has no image.
		/// </summary>
		[ApiVersion("3.0.0")]
		[Obsolete("This API will not work on Linux. Please use TryGetImageData instead.")]
		public Image GetImage() {
			return GetImageInternal().ConvertToSystemDrawing(true);
		}

		/// <summary>
		/// Get the image data for this cell.
		/// </summary>
		/// <exception cref="ArgumentNullException">If the outputStream is null.</exception>
		/// <param name="outputStream">The image data as PNG formatted encoding.</param>
		/// <returns>True if image data could be gotten; otherwise false.</returns>
		[ApiVersion("12.5.0")]
		public bool TryGetImageData(System.IO.Stream outputStream) {
			Robustness.ValidateArgumentNotNull("outputStream", outputStream);

			// Checked before GetImageInternal, whose validation would throw when the cell cannot
			// have an image.
			if (!this.CanHaveImage) {
				return false;
			}
			// The image is disposed after it is written to the stream. A null image means nothing
			// is ready yet, for example a pending miniature.
			using (SfImage sfImage = GetImageInternal()) {
				if (sfImage == null) {
					return false;
				}
				sfImage.Save(outputStream, SfImageFormat.Png);
				return true;
			}
		}

		/// <summary>
		/// Gets the horizontal alignment of a cell from the table text alignment, where the
		/// automatic alignment depends on the data type.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static SfStringAlignment GetTextAlign(DataType dataType, TableTextAlign tableTextAlign) {
			// Auto picks the alignment by data type: binary is centered, numeric types and
			// TimeSpan are right aligned, and everything else is left aligned.
			switch (tableTextAlign) {
				case TableTextAlign.Left:
					return SfStringAlignment.Near;
				case TableTextAlign.Center:
					return SfStringAlignment.Center;
				case TableTextAlign.Right:
					return SfStringAlignment.Far;
				case TableTextAlign.DataType:
					if (dataType == DataType.Binary) {
						return SfStringAlignment.Center;
					}
					if (!dataType.IsNumeric && dataType != DataType.TimeSpan) {
						return SfStringAlignment.Near;
					}
					return SfStringAlignment.Far;
				default:
					throw new ArgumentOutOfRangeException("tableTextAlign", tableTextAlign, "Invalid value.");
			}
		}

		/// <summary>
		/// Gets a readable text color for a cell with the given background color.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static ColorInfo GetTextColor(bool enabled, ColorInfo backgroundColor) {
			// A default ColorInfo is treated as a white background when picking the text color.
			if (backgroundColor == default(ColorInfo)) {
				backgroundColor = ColorInfo.White;
			}
			if (!ColorInfo.UseDarkTextColor(backgroundColor, TableColors.LightCellTextColor, TableColors.DarkCellTextColor)) {
				return TableColors.LightCellTextColor;
			}
			// Dark text is used on light backgrounds, and disabled cells get the not-supported
			// color instead.
			if (enabled) {
				return TableColors.DarkCellTextColor;
			}
			return TableColors.NotSupportedTextColor;
		}
		
		internal SfImage GetImageInternal() {
			string error;
			return GetImage(out error);
		}
		
		/// <summary>
		/// error receives the text drawn in place of a rendered image. It stays empty when a real
		/// image or no image is returned.
		/// </summary>
		internal SfImage GetImage(out string error) {
			// First check if the cell is allowed to have an image
			Robustness.Validate(this.CanHaveImage, "This cell can never return an image.");
			error = string.Empty;
			// PendingValueKey could with a small time window be non null when we get here, but if that is the
			// case we don't want to try to get a value from the miniatureVisualizationCellProducer since it
			// will not contain a value with the pending key, and we don't want to draw a stale value.
			// We will draw the default image size since that is what we passed into the value renderer when we
			// have the pending key.
			var miniatureVisualizationCellProducer = this.MiniatureVisualizationCellProducer;
			// Miniatures are read only when no key is pending, so a stale miniature is never
			// drawn.
			if (miniatureVisualizationCellProducer != null && pendingValueKey == null) {
				var generation = miniatureVisualizationCellProducer.GetCurrentGeneration();
				var index = this.HierarchyNodeIndex;
				var image = miniatureVisualizationCellProducer.GetImageBytes(generation, index, null);
				// If the miniature is not ready yet we return null until miniature is ready. If it failed, the miniature visualization should
				// contain an error message that we display in the shared part of DrawOriginalTextOrValueRendererImage.
				if (image == null) {
					// Null here means the miniature is not ready yet. Callers must expect null and
					// ask again later.
					return null;
				}
				return image.ToImage(false);
			}
			// If we have a crossTableProducer we use it
			if (CrossTableHeaderImageProducer != null) {
				return CrossTableHeaderImageProducer.GetImageSynchronously();
			}
			SfImage errorToTextImage = null;
			// We need to ask the get image logic first and then use it as the error string
			if (!this.DataValue.HasValidValue) {
				error = this.Text;
				errorToTextImage = GetImageFromText(error);
			} else {
				var args = new ValueRendererArgs(ImageSize.Width, ImageSize.Height, DataValueProperties, DataValue, Text, styleBox.GetImageScaleFactor());
				var workItem = new ValueRendererWorkItem(args, rowIndex, columnIndex);
				ValueRendererResult generatedValue = null;
				// The work item runs synchronously, so generatedValue is set by the time the call
				// returns. The callback always returns the item, whether or not a result was
				// produced.
				valueRendererWorkDispatcher.ExecuteSynchronously(workItem,
					finishedWorkItem => 
					{
						if (workItem.HasImmutableResult) {
							generatedValue = (ValueRendererResult)workItem.ImmutableResult;
						}
						
						finishedWorkItem.ReturnItem();
					});
				// A result may hold an image or only text. Text is drawn as an image and also
				// reported through error. With neither, null is returned.
				if (generatedValue != null) {
					if (generatedValue.HasImage) {
						errorToTextImage = generatedValue.GetImage();
					} else if (generatedValue.HasText) {
						error = generatedValue.Text;
						errorToTextImage = GetImageFromText(generatedValue.Text);
					}
				}

			}
			return errorToTextImage;
		}

		[DoNotUseOutsideAssembly]
		internal string GetValueRendererTooltip() {
			// if it is a cross table, we return the value from the CrossTableHeaderImageProducer
			if (CrossTableHeaderImageProducer != null && CrossTableHeaderImageProducer.CanHaveImage) {
				return CrossTableHeaderImageProducer.GetTooltipSynchronously();
			}

			// Without a dispatcher, value properties or a valid value there is nothing to render,
			// so the tooltip is empty.
			if (valueRendererWorkDispatcher == null
				|| DataValueProperties == null
				|| !DataValue.HasValidValue) {
				return string.Empty;
			}
			var args = new ValueRendererArgs(ImageSize.Width, ImageSize.Height, DataValueProperties, DataValue, Text, styleBox.GetImageScaleFactor());
			var workItem = new ValueRendererWorkItem(args, rowIndex, columnIndex);
			ValueRendererResult generatedValue = null;
			valueRendererWorkDispatcher.ExecuteSynchronously(workItem,
				finishedWorkItem =>
				{
					if (workItem.HasImmutableResult)
					{
						generatedValue = (ValueRendererResult)workItem.ImmutableResult;
					}
					
					finishedWorkItem.ReturnItem();
				});
			if (generatedValue != null && generatedValue.HasToolTip) {
				return generatedValue.ToolTip;
			}
			return string.Empty;
		}

		internal void PostDataValueRequestIfNeeded() {
			if (!IsVirtualValueRequestNeeded()) {
				return;
			}

			// AddFirst places value requests ahead of queued work, while image requests are added
			// last. This lets values be loaded before images that depend on them.
			this.virtualValueRequestDispatcher.AddFirst(CreateVirtualValueRequest());
		}

		internal void PostDataValueRequestIfNeeded(VirtualValueProducer virtualValueProducer) {
			// A cell that already holds a value is never fetched again through the producer.
			if (this.dataValue != null) {
				return;
			}
			if (!IsVirtualValueRequestNeeded()) {
				return;
			}
			// The completion callback only returns the item. It never sets the value on this cell.
			this.TableColumn.VirtualColumn.BeginGetValue(
				this.SortedDataRowIndex,
				ignore => ignore.ReturnItem(),
				virtualValueProducer);
		}
		
		internal void PostImageRequestIfPossible() {
			// Image requests are queued only when a valid value is loaded. Otherwise the renderer
			// would get nothing to draw.
			if (this.dataValue != null && this.dataValue.HasValidValue
				&& valueRendererWorkDispatcher != null) {
				var args = new ValueRendererArgs(ImageSize.Width, ImageSize.Height, DataValueProperties, DataValue, Text, styleBox.GetImageScaleFactor());
				var workItem = new ValueRendererWorkItem(args, rowIndex, columnIndex);
				valueRendererWorkDispatcher.AddLast(workItem);
			}
		}

		internal void SetBackgroundColor(ColorInfo color) {
			this.backgroundColor = color;
		}
		
		internal void SetBorderStyle(TableCellBorderStyle style) {
			this.cellBorderStyle = style;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetCellType(TableCellType cellType) {
			this.cellType = cellType;
		}
		
		internal void SetColIndex(int columnIndex) {
			this.columnIndex = columnIndex;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetCrossTableHeaderImageProducer(CrossTableHeaderImageProducer crossTableHeaderImageProducer) {
			this.crossTableHeaderImageProducer = crossTableHeaderImageProducer;
		}
		
		internal void SetDataValue(DataValue dataValue) {
			this.dataValue = dataValue;
		}


		/// <summary>
		/// When dataType and formatter are set, Format can use them without looking up the
		/// formatter from the value.
		/// </summary>
		internal void SetDataValue(DataValue dataValue, DataType dataType, IDataFormatter formatter) {
			this.dataValue = dataValue;
			this.dataType = dataType;
			this.formatter = formatter;
		}
		
		internal void SetDataValue(DataValue dataValue, DataValueProperties properties) {
			this.dataValue = dataValue;
			this.dataValueProperties = properties;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetDataValueProperties(DataValueProperties dataValueProperties) {
			this.dataValueProperties = dataValueProperties;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetHorizontalAlignment(SfStringAlignment horizontalAlignment) {
			this.horizontalAlignment = horizontalAlignment;
		}
		
		internal void SetImageSize(Size size) {
			this.imageSize = size;
		}
		
		internal void SetLink(string url) {
			link = url;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetMiniatureVisualizationCellProducer(MiniatureVisualizationCellProducer miniatureVisualizationCellProducer) {
			this.miniatureVisualizationCellProducer = miniatureVisualizationCellProducer;
		}
		
		internal void SetRowIndex(int row) {
			this.rowIndex = row;
		}
		
		internal void SetSortedDataRowIndex(int sortedDataRowIndex) {
			this.sortedDataRowIndex = sortedDataRowIndex;
		}
		
		internal void SetText(string text) {
			this.text = text;
		}
		
		internal void SetTextColor(Color textColor, Color textColorSecondary) {
			explicitTextColor = ColorInfo.FromColor(textColor);
			explicitTextColorSecondary = ColorInfo.FromColor(textColorSecondary);
		}
		
		internal void SetTextColor(ColorInfo textColor, ColorInfo textColorSecondary) {
			explicitTextColor = textColor;
			explicitTextColorSecondary = textColorSecondary;
		}
		
		internal void SetTooltip(string tooltip) {
			this.tooltip = tooltip;
		}
		
		[DoNotUseOutsideAssembly]
		internal void SetValueRendererWorkDispatcher(WorkDispatcher<ValueRendererWorkItem> valueRendererWorkDispatcher) {
			this.valueRendererWorkDispatcher = valueRendererWorkDispatcher;
		}

		internal void SetVirtualValueRequestDispatcher(WorkDispatcher<VirtualValueRequest> workDispatcher) {
			this.virtualValueRequestDispatcher = workDispatcher;
		}
		
		internal void SetWordWrap(bool wrap) {
			wordWrap = wrap;
		}


		/// <summary>
		/// Preprocesses a virtual value request.
		/// </summary>
		private static void PreprocessVirtualValueRequest(VirtualColumnProducer virtualColumnProducer, VirtualValueRequest virtualValueRequest)
		{
			virtualValueRequest.PreProcessVirtualValueRequest(virtualColumnProducer);
		}

		private VirtualValueRequest CreateVirtualValueRequest() {
			VirtualColumn virtualColumn = this.TableColumn.VirtualColumn;
			VirtualColumnProducer producer = virtualColumn.Context.GetAncestor<VirtualColumnProducer>();

			VirtualValueRequest request = CreateVirtualValueRequest(producer, virtualColumn);
			// The handler stores the result on this cell and returns the item in finally, so the
			// item goes back even if storing throws.
			request.PushResultHandler<VirtualValueRequest>(
				finishedItem =>
					{
							try {
								SetDataValue(finishedItem.ResultValue);
							}
							finally {
								finishedItem.ReturnItem();
							}
					});
			
			// The request is preprocessed after the handler is attached, and before it is queued
			// or executed.
			PreprocessVirtualValueRequest(producer, request);

			return request;
		}

		private VirtualValueRequest CreateVirtualValueRequest(VirtualColumnProducer virtualColumnProducer, VirtualColumn virtualColumn)
		{
			// The request's own callback only returns the item. The value is taken in the handler
			// pushed by the caller.
			return new VirtualValueRequest(
				virtualColumn,
				virtualColumnProducer.GetInputValues(virtualColumn, SortedDataRowIndex),
				ignoredSinceWePickTheDataValueInHandlerBelow => ignoredSinceWePickTheDataValueInHandlerBelow.ReturnItem());
		}

		private void ExecuteVirtualValueRequest() {
			if (!IsVirtualValueRequestNeeded()) {
				return;
			}
			VirtualValueRequest request = CreateVirtualValueRequest();
			virtualValueRequestDispatcher.ExecuteSynchronously(request, finishedItem => finishedItem.ReturnItem());
			// If the request produced no value, the text is left as it was.
			if (dataValue == null) {
				return;
			}

			// The text is reformatted with the formatter of the value properties' data type.
			IDataFormatter dataFormatter = this.DataValueProperties.DataType.Formatter;
			SetText(Format(dataValue, dataFormatter));
		}

		internal void EnsureVirtualValueRequest() {
			// The value is fetched only when none is loaded and the sorted row index and the
			// column are both set. The field is read directly so that TableColumn does not throw.
			if (dataValue == null && sortedDataRowIndex != -1 && tableColumn != null) {
				ExecuteVirtualValueRequest();
			}
		}

		[DoNotUseOutsideAssembly]
		internal static string Format(DataValue resultValue, IDataFormatter formatter) {
			IDataFormatter columnFormatter = resultValue.DataType.Formatter;
			// An explicit formatter wins. Without one, the value's own type formatter is used.
			formatter = formatter ?? columnFormatter;

			var value = string.Empty;
			
			// Invalid values format as an empty string.
			if (resultValue.HasValidValue) {
				value = formatter.Format(resultValue.ValidValue);
			}
			return value;
		}

		private SfImage GetImageFromText(string text) {
			var width = ImageSize.Width;
			var height = ImageSize.Height;
			// The bitmap is ImageSize, so it follows the same rules for vertical text and zero
			// size.
			var image = new SfBitmap(width, height);
			using (var graphics = SfGraphics.FromImage(image)) {
				// Error text always uses the cell's font family at 8 points, regular style, drawn
				// in black. The cell's size, weight and colors are not used.
				var font = FontCache.GetFont(FontInternal.FontFamily, 8F, SfFontStyle.Regular, SfGraphicsUnit.Point);
				graphics.TextRenderingHint = SfTextRenderingHint.AntiAlias;
				graphics.DrawString(text, font, SfBrushes.Black, new RectangleF(0, 0, width, height));
			}
			return image;
		}

		private bool IsVirtualValueRequestNeeded()
		{
			// We don't want to get value for a header, it's added explicit in code by column factory
			// Virtual columns have this as default
			if (CellType.Equals(TableCellType.Header)) {
				return false;
			}
			// TableColumn throws when no column is set, so callers must have a column before
			// calling this.
			if (this.TableColumn.VirtualColumn == null) {
				return false;
			}
			if (virtualValueRequestDispatcher == null) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Possible modes for sorting a column, either none, ascending or descending.
		/// </summary>
		internal enum ColumnSortMode {
			/// <summary>
			/// Not sorted certain way.
			/// </summary>
			None,
			/// <summary>
			/// Sorted in ascending order.
			/// </summary>
			Ascending,
			/// <summary>
			/// Sorted in descending order.
			/// </summary>
			Descending,
		}
	}
}
