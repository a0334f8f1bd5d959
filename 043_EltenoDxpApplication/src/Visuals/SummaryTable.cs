/*
 * Implements a summary-table visualization. Its persisted settings are held in undoable and
 * read-only document properties: aggregation methods, the data columns to summarize, a category
 * axis, sort columns, fonts, header widths and scroll position. Two runtime properties, a cell map
 * and a group count, are rebuilt through static trigger and compute delegates. CalculateValue
 * fills the value cells for one data column: it builds one aggregation expression per measure,
 * turns them into a query, expands selections into it, and reads the executed result block by
 * block into cells. Rows come in one block per data column, with one row per category group in
 * each block. Event handlers keep the columns and header widths in step with the data table and
 * the category axis.
 */
using static Elteno.Dxp.Application.Export.PrintAndExportHelper;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.StatisticalMeasures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SfFont = Elteno.Dxp.Drawing.SfFont;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// A visualization that displays the intersections of
	/// two sets of categorical values in a grid, and renders numerical
	/// summary statistics for those intersecting cells.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[ToolContext]
	[PersistenceVersion(36)]
	public sealed class SummaryTable : TableBase, IExportableTabularVisualization {
		/// <summary>
		/// Width in pixels used as the starting FirstColumnWidth and as the width of each category
		/// header level that UpdateHeaderSizeList adds.
		/// </summary>
		private const int ColumnHeaderDefaultWidth = 100;
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SummaryTable));
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : Visualization.PropertyNames {
			protected PropertyNames() : base() { }

			[ApiVersion("2.0")]
			public static readonly PropertyName AutoAddNewColumns = CreatePropertyName("AutoAddNewColumns");
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ExportDataEnabled = CreatePropertyName("ExportDataEnabled");
			/// <summary>
			/// The width in pixels of the separator between the row header
			/// area and the result columns.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FirstColumnWidth = CreatePropertyName("FirstColumnWidth");
			/// <summary>
			/// The height in pixels of the separator between the column header
			/// area and the result rows.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FirstRowHeight = CreatePropertyName("FirstRowHeight");
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowGridlines = CreatePropertyName("ShowGridlines");


			/// <summary>
			/// The two font names are not backed by fields. They are created or deserialized by
			/// name and read or written as nullable FontInfo values through GetNullableProperty and
			/// SetNullableProperty.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TableFont = new FontPropertyName("TableFont", FontCategory.SummaryTableText);
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableHeaderFont = new FontPropertyName("TableHeaderFont", FontCategory.SummaryTableHeader);

			/// <summary>
			/// Cells and GroupCount name the runtime properties set up in InitRuntimeProperties.
			/// ScrollbarPosition is also checked by name in
			/// OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE, so that scrolling fires
			/// no invalidation.
			/// </summary>
			internal static readonly PropertyName Cells = CreatePropertyName("Cells");
			internal static readonly PropertyName GroupCount = CreatePropertyName("GroupCount");
			internal static readonly PropertyName ScrollbarPosition = CreatePropertyName("ScrollbarPosition");
		}
		/// <summary>
		/// Names of the child collections and the axis, used by the default constructor, the
		/// deserialization constructor and GetObjectData, so the names must stay identical across
		/// all three.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() : base() { }

			public static readonly PropertyName Aggregations = CreatePropertyName("Aggregations");
			public static readonly PropertyName CategoryAxis = CreatePropertyName("CategoryAxis");
			public static readonly PropertyName CategoryHeaderWidths = CreatePropertyName("CategoryHeaderWidths");
			public static readonly PropertyName ColumnsNode = CreatePropertyName("ColumnsNode");
			public static readonly PropertyName SortColumns = CreatePropertyName("SortColumns");
		}

		private readonly SummaryTableAggregationCollection aggregations;
		private readonly UndoableProperty<bool> autoAddNewColumns;
		private readonly GroupByAxis categoryAxis;
		private readonly HeaderSizeCollection categoryHeaderWidths;
		/// <summary>
		/// Both runtime properties are NonSerialized. Each constructor recreates them through
		/// InitRuntimeProperties, and their values are computed from the current document rather
		/// than read from a saved file.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<SummaryTableCellMap> cells;
		private readonly SummaryTableVisibleColumnsNode columnsNode;
		private readonly UndoableProperty<bool> exportDataEnabled;
		private readonly UndoableProperty<int> firstColumnWidth;
		private readonly UndoableProperty<int> firstRowHeight;
		[NonSerialized]
		private readonly RuntimeProperty<int> groupCount;
		/// <summary>
		/// Stored as an int Point. int.MaxValue in either coordinate stands for long.MaxValue in
		/// the PixelPoint exposed by InternalScrollPosition.
		/// </summary>
		private readonly UndoableProperty<Point> scrollbarPosition;
		private readonly UndoableProperty<bool> showGridlines;
		private readonly SummaryTableSortColumnCollection sortColumns;
		private SummaryTable() {
			CreateProperty(PropertyNames.ShowGridlines, out showGridlines, true);
			// Starts at -1, a value the public FirstRowHeight setter would reject because it
			// requires at least 5, so only this constructor or a deserialized document can hold
			// it.
			CreateProperty(PropertyNames.FirstRowHeight, out firstRowHeight, -1);
			CreateProperty(PropertyNames.FirstColumnWidth, out firstColumnWidth, ColumnHeaderDefaultWidth);
			CreateProperty(PropertyNames.AutoAddNewColumns, out autoAddNewColumns, true);
			CreateReadOnlyProperty(PrivatePropertyNames.CategoryHeaderWidths, new HeaderSizeCollection(), out categoryHeaderWidths);
			CreateReadOnlyProperty(PrivatePropertyNames.Aggregations, new SummaryTableAggregationCollection(), out aggregations);
			CreateReadOnlyProperty(PrivatePropertyNames.ColumnsNode, new SummaryTableVisibleColumnsNode(), out columnsNode);
			CreateReadOnlyProperty(PrivatePropertyNames.CategoryAxis, new GroupByAxis("CategoryAxis"), out categoryAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.SortColumns, new SummaryTableSortColumnCollection(), out sortColumns);
			CreateProperty(PropertyNames.ExportDataEnabled, out exportDataEnabled, true);
			CreateProperty(PropertyNames.ScrollbarPosition, out scrollbarPosition, Point.Empty);
			// Must run after categoryAxis has been assigned, because InitRuntimeProperties sets
			// that axis's title before registering the runtime properties.
			InitRuntimeProperties(out cells, out groupCount);
			InitLegendItems();
		}

		private SummaryTable(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty<Elteno.Dxp.Framework.Styles.FontInfo>(info, context, (FontPropertyName) PropertyNames.TableFont);
			DeserializeProperty(info, context, PropertyNames.ShowGridlines, out showGridlines);
			DeserializeProperty(info, context, PropertyNames.FirstColumnWidth, out firstColumnWidth);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoryHeaderWidths, out categoryHeaderWidths);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Aggregations, out aggregations);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnsNode, out columnsNode);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoryAxis, out categoryAxis);

			// The persisted version is used only below, to decide whether a header font exists in
			// the saved data or must be created.
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(SummaryTable));

			DeserializeProperty(info, context, PropertyNames.ExportDataEnabled, out exportDataEnabled);
			DeserializeProperty(info, context, PropertyNames.FirstRowHeight, out firstRowHeight);
			DeserializeProperty(info, context, PropertyNames.AutoAddNewColumns, out autoAddNewColumns);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SortColumns, out sortColumns);
			DeserializeProperty(info, context, PropertyNames.ScrollbarPosition, out scrollbarPosition);

			// Documents saved before version 9 hold no header font. One is derived from the table
			// font, or from a default FontInfo when no table font was stored, with bold switched
			// on.
			if (version.IsLessThan(9, 0)) {
				var fontInfo = TableFontInfo ?? new Elteno.Dxp.Framework.Styles.FontInfo();
				var font = fontInfo.SetBold(true);
				UndoableProperty<Elteno.Dxp.Framework.Styles.FontInfo> tableHeaderFont;
				CreateProperty(PropertyNames.TableHeaderFont, out tableHeaderFont, font);
			} else {
				DeserializeProperty<Elteno.Dxp.Framework.Styles.FontInfo>(info, context, (FontPropertyName) PropertyNames.TableHeaderFont);
			}

			// Recreates the NonSerialized runtime properties, which the serialized data does not
			// contain.
			InitRuntimeProperties(out cells, out groupCount);
		}

		/// <summary>
		/// The computations that are used to summarize the data
		/// belonging to each intersection.
		/// </summary>
		[ApiVersion("2.0")]
		public SummaryTableAggregationCollection Aggregations {
			get { return aggregations; }
		}
		/// <summary>
		/// If this property is true, columns that are added to the
		/// attached data table after this visualization was created
		/// will automatically be added to the visualization.
		/// </summary>
		[ApiVersion("2.0")]
		public bool AutoAddNewColumns {
			get { return autoAddNewColumns.Value; }
			set { autoAddNewColumns.Value = value; }
		}
		/// <summary>
		/// The expression defining the attributes by which
		/// result rows are grouped.
		/// </summary>
		[ApiVersion("2.0")]
		public CategoricalAxisBase CategoryAxis {
			get { return categoryAxis; }
		}
		/// <summary>
		/// The columns of the result.
		///
		/// Each column will have its own set of aggregations as specified
		/// by the <see cref="Aggregations"/> collection.
		/// </summary>
		[ApiVersion("2.0")]
		public SummaryTableVisibleColumnCollection Columns {
			get { return columnsNode.Columns; }
		}

		/// <summary>
		/// Enables/disables the ability to export the data of this visualization, default value is true.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool ExportDataEnabled {
			get { return exportDataEnabled.Value; }
			set { exportDataEnabled.Value = value; }
		}

		/// <summary>
		/// The width in pixels of the separator at the start of each
		/// result row.
		/// </summary>
		[ApiVersion("2.0")]
		public int FirstColumnWidth {
			get { return firstColumnWidth.Value; }
			set {
				// Values below 5 throw from ValidateArgumentRange before anything is stored; for
				// example, 4 is rejected and 5 is accepted.
				Robustness.ValidateArgumentRange("value", 5, int.MaxValue, value);
				firstColumnWidth.Value = value;
			}
		}
		/// <summary>
		/// The height in pixels of the separator between the column header
		/// area and the result rows.
		/// </summary>
		[ApiVersion("2.0")]
		public int FirstRowHeight {
			get { return firstRowHeight.Value; }
			set {
				Robustness.ValidateArgumentRange("value", 5, int.MaxValue, value);
				firstRowHeight.Value = value;
			}
		}

		/// <summary>
		/// In this visualization this property controls if grid lines also is shown
		/// inside the row and column headers or not.
		/// </summary>
		[ApiVersion("2.0")]
		public bool ShowGridlines {
			get { return showGridlines.Value; }
			set { showGridlines.Value = value; }
		}
		/// <summary>
		/// Controls the sorting behavior of rows within each result set.
		/// </summary>
		[ApiVersion("2.0")]
		public SummaryTableSortColumnCollection SortColumns {
			get { return sortColumns; }
		}
		/// <summary>
		/// The font used when rendering the result texts.
		/// </summary>
		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use TableFontMetadata instead.")]
		public Font TableFont {
			// Obsolete bridge: reads through TableFontInternal and converts to System.Drawing. The
			// setter converts to SfFont first, so both APIs end up in the same stored
			// TableFontInfo.
			get { return TableFontInternal.ConvertToSystemDrawing(); }
			set { TableFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// The font used when rendering the result texts.
		/// </summary>
		[ApiVersion("12.5.0")]
		public Elteno.Dxp.Framework.Styles.FontMetadata TableFontMetadata {
			// The getter resolves the font through FontPropertyNameExtensions.GetFontInfo with
			// tabular-content and table-cell containment instead of reading TableFontInfo
			// directly. The setter, after rejecting null, writes the stored value.
			get { return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.TableFont, ContainmentModel.TabularContent, ContainmentModel.TableCell).ToMetadata(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TableFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableFontInternal
		{
			// Round trip from resolved metadata to FontInfo to a cached SfFont, so rendering code
			// gets the same resolved font that TableFontMetadata reports.
			get { return TableFontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TableFontInfo = new Elteno.Dxp.Framework.Styles.FontInfo(value);
			}
		}

		/// <summary>
		/// The font used when rendering the header texts.
		/// </summary>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use TableHeaderFontMetadata instead.")]
		public Font TableHeaderFont {
			get { return TableHeaderFontInternal.ConvertToSystemDrawing(); }
			set { TableHeaderFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// The font used when rendering the header texts.
		/// </summary>
		[ApiVersion("12.5.0")]
		public Elteno.Dxp.Framework.Styles.FontMetadata TableHeaderFontMetadata {
			get {
				// The lookup path is a table cell inside tabular content carrying the class
				// "column-header", so style rules aimed at that class decide the header font.
				var columnHeaderPath = Box.CreatePath(ContainmentModel.TableCell[ContainmentModel.TabularContent], this);
				columnHeaderPath.AddClass("column-header");
				return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.TableHeaderFont, columnHeaderPath).ToMetadata();
			}
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TableHeaderFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableHeaderFontInternal
		{
			get { return TableHeaderFontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				TableHeaderFontInfo = new Elteno.Dxp.Framework.Styles.FontInfo(value);
			}
		}


		/// <summary>
		/// Raw stored value of the table font property, without style resolution. Setting null
		/// clears the value held on this node.
		/// </summary>
		internal Elteno.Dxp.Framework.Styles.FontInfo? TableFontInfo
		{
			get { return GetNullableProperty<Elteno.Dxp.Framework.Styles.FontInfo>((FontPropertyName) PropertyNames.TableFont); }
			set { SetNullableProperty<Elteno.Dxp.Framework.Styles.FontInfo>((FontPropertyName) PropertyNames.TableFont, value); }
		}

		internal Elteno.Dxp.Framework.Styles.FontInfo? TableHeaderFontInfo
		{
			get { return GetNullableProperty<Elteno.Dxp.Framework.Styles.FontInfo>((FontPropertyName) PropertyNames.TableHeaderFont); }
			set { SetNullableProperty<Elteno.Dxp.Framework.Styles.FontInfo>((FontPropertyName) PropertyNames.TableHeaderFont, value); }
		}

		/// <summary>
		/// Always false: this visualization binds to a single data table.
		/// </summary>
		internal override bool SupportsMultipleTables
		{
			get { return false; }
		}

		/// <summary>
		/// Always false, so a data table change is not decided by checking axes and expression
		/// columns; ChangeDataTableCore does its own name-based column matching.
		/// </summary>
		protected override bool SupportsChangeDataTableByCheckingAxesAndExpressionColumns(DataTable newDataTable) {
			return false;
		}

		/// <summary>
		/// Returns a list of all aggregation methods that haven't been
		/// used, and are allowed by the license and by <see cref="CastIgnoredMethodStatus"/>.
		/// </summary>
		internal IEnumerable<IPublicMethod> AvailableAggregations {
			// Lazily yields aggregation methods not yet in use, recomputing on every enumeration.
			// Used names are compared case-insensitively, so a licensed method "sum" is skipped
			// when an aggregation "Sum" exists.
			get {
				Set<string> usedAggregation = new Set<string>(StringComparer.OrdinalIgnoreCase);
				foreach (SummaryTableAggregationColumn column in aggregations) {
					usedAggregation.Add(column.MethodName);
				}

				LicensedMethodRegistry methods = Context.GetService<LicensedMethodRegistry>();
				// Default string comparison here: a method name that the registry returns for
				// several data types is yielded only the first time it is seen.
				Set<string> allAggregations = new Set<string>();
				// The registry is asked for methods that apply to these types without a cast,
				// which bounds the list the user can choose from.
				IList<DataType> dataTypes = new List<DataType>();
				dataTypes.Add(DataType.Real);
				dataTypes.Add(DataType.Integer);
				dataTypes.Add(DataType.Currency);
				dataTypes.Add(DataType.Date);
				dataTypes.Add(DataType.DateTime);
				dataTypes.Add(DataType.String);
				dataTypes.Add(DataType.Time);
				dataTypes.Add(DataType.Binary);
				IList<IPublicMethod> possibleAggregations = methods.FindLicensedAggregationMethodsWithNoCast(dataTypes);
				foreach (IPublicMethod method in possibleAggregations) {
					if (!allAggregations.Contains(method.Name)) {
						allAggregations.Add(method.Name);
						if (!usedAggregation.Contains(method.Name)) {
							yield return method;
						}
					}
				}
			}
		}

		internal HeaderSizeCollection CategoryHeaderWidths {
			get { return categoryHeaderWidths; }
		}
		internal SummaryTableCellMap Cells {
			get { return cells.Value; }
		}
		/// <summary>
		/// Builds a new list on every access by running GeneratePlotMessages, so callers get a
		/// snapshot rather than a live collection.
		/// </summary>
		internal IList<PlotMessage> ErrorMessages {
			get {
				List<PlotMessage> errorMessages = new List<PlotMessage>();
				GeneratePlotMessages(errorMessages);
				return errorMessages;
			}
		}
		internal int GroupCount {
			get { return groupCount.Value; }
		}
		#region IExportableTabularVisualization Members

		/// <summary>
		/// Export is gated by the ExportDataEnabled property. Invariant-formatted export is not
		/// offered, so callers must not request it through this interface.
		/// </summary>
		bool IExportableTabularVisualization.EnableDataExport {
			get { return ExportDataEnabled; }
		}
		bool IExportableTabularVisualization.SupportInvariantFormattedExport {
			get { return false; }
		}

		#endregion
		/// <summary>
		/// Create a <see cref="TableLayout"/> from this summary table.
		/// </summary>
		[ApiVersion("3.0.0")]
		public TableLayout CreateLayout() {
			// Public layout wrapper; SummaryTableLayout receives this table and builds its own
			// layout.
			return new SummaryTableLayout(this);
		}
		internal SummaryTableLayoutInternal CreateLayoutInternal() {
			// Layers this visualization's own StyleSheet as an override on the global style sheet.
			// DrawVisualizationCore instead builds its root path from the node itself.
			StyleSheet sheet = Context.GetService<StyleManager>().StyleSheet.AddOverride(StyleSheet);
			Box root = Box.CreatePath(ContainmentModel.VisualContent, sheet);
			// Adds "summary-table" first and then the base classes, so style rules for this
			// visualization type apply to the root box.
			foreach (string @class in EnumerateClassesCore()) {
				root.AddClass(@class);
			}
			return new SummaryTableLayoutInternal(this, root, SummaryTableLayoutInternal.CreateDefaultLayoutOptions(true, true, 10000));
		}
		/// <summary>
		/// Method available for legacy reasons. Does the same thing as <see cref="IExportableTabularVisualization.ExportData"/>
		/// </summary>
		/// <param name="writer">The writer to which the table will be exported.</param>
		[ApiVersion("2.0.3")]
		public void ExportText(TextWriter writer) {
			// the null-check should always return a matching the method's contract
			// http://msdn.microsoft.com/en-us/library/system.io.textwriter.writestring.aspx
			Robustness.ValidateArgumentNotNull("writer", writer);

			// Writes every cell of the cell map row by row, separates cells with a tab and ends
			// each row with CRLF. A 2×3 map gives two lines of the form "a\tb\tc\r\n"; an empty
			// map writes nothing and only flushes.
			var width = Cells.ColumnCount;
			var height = Cells.RowCount;
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, '\t');
			for (int i = 0; i < height; i++) {
				for (int j = 0; j < width; j++) {
					// Writes the already formatted text of each cell, so values appear exactly as
					// shown in the table.
					writer.Write(formatter.Format(Cells[i, j].FormattedValue));
					if (j + 1 < width) {
						writer.Write('\t');
					}
				}
				writer.Write("\r\n"); // NOTE: By Excel format, Environment.NewLine cannot be used
			}
			writer.Flush();
		}

		/// <summary>
		/// Yields "summary-table" before the base classes, so this class is always first in the
		/// list.
		/// </summary>
		internal override IEnumerable<string> EnumerateClassesCore() {
			yield return "summary-table";
			foreach (var @class in base.EnumerateClassesCore()) {
				yield return @class;
			}
		}

		#region IExportableTabularVisualization Members

		/// <summary>
		/// Only the spreadsheet writer type is accepted. Any other type identifier throws
		/// NotSupported before the stream is checked for null.
		/// </summary>
		void IExportableTabularVisualization.ExportDataByTypeIdentifier(TypeIdentifier typeIdentifier, Stream outputStream, bool useInvariantFormatter, bool onlyMarked) {
			if (typeIdentifier != DataWriterTypeIdentifiers.SpreadsheetDataWriter) {
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported("The DataWriter TypeIdentifier {0} is not implemented ", typeIdentifier.DisplayName);
			}
			Robustness.ValidateArgumentNotNull("outputStream", outputStream);

			var width = Cells.ColumnCount;
			var height = Cells.RowCount;
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, '\t');
			// UTF-16 output. The writer is flushed at the end but not disposed, so the caller's
			// stream stays open.
			var writer = new StreamWriter(outputStream, Encoding.Unicode);
			for (int i = 0; i < height; i++) {
				for (int j = 0; j < width; j++) {
					SummaryTableCell cell = Cells[i, j];
					// With useInvariantFormatter, value cells write their raw Value object instead
					// of the display text. Header cells and all cells in the other mode write the
					// formatted text.
					if (cell.CellType == SummaryTableCell.Type.ValueCell && useInvariantFormatter) {
						writer.Write(cell.Value);
					} else {
						writer.Write(formatter.Format(cell.FormattedValue));
					}

					if (j + 1 < width) {
						writer.Write('\t');
					}
				}
				writer.Write("\r\n"); // NOTE: By Excel format, Environment.NewLine cannot be used
			}
			writer.Flush();
		}

		#endregion

		/// <summary>
		/// Maps the stored int Point to a long PixelPoint. Only int.MaxValue is widened to
		/// long.MaxValue; every other value is copied as is, for example (int.MaxValue, 40) becomes
		/// (long.MaxValue, 40).
		/// </summary>
		internal override PixelPoint InternalScrollPosition {
			get { 
				Point val = scrollbarPosition.Value;
				long x = val.X == int.MaxValue ? long.MaxValue : val.X;
				long y = val.Y == int.MaxValue ? long.MaxValue : val.Y;
				return new PixelPoint(x, y); 
			}
			set {
				if (value.X < 0 || value.Y < 0) {
					throw new ArgumentOutOfRangeException("value", "The scrollbar position cannot be negative.");
				}
				// Reverse mapping: long.MaxValue is stored as int.MaxValue and any other value is
				// cast to int. Negative coordinates are rejected above with
				// ArgumentOutOfRangeException.
				int x = value.X == long.MaxValue ? int.MaxValue : (int) value.X;
				int y = value.Y == long.MaxValue ? int.MaxValue : (int) value.Y;
				scrollbarPosition.Value = new Point(x, y); 
			}
		}

		internal override void Accept(IVisualizationVisitor visitor) {
			visitor.Visit(this);
		}

		internal override bool SupportsSelections() {
			return true;
		}

		/// <summary>
		/// Selections are applied only on a category axis that is not parameterized; a
		/// parameterized axis is left as it is.
		/// </summary>
		internal override void HandleMultipleSelectionsCore() {
			if (!CategoryAxis.IsParameterized) {
				ApplySelectionsOnAxis(CategoryAxis);
			}
		}

		/// <summary>
		/// Matches each visible column to a column of the new table by name, in order. It returns
		/// false when there are no columns, a column has no data column, or a name is missing.
		/// </summary>
		protected override bool ChangeDataTableCore(DataTable newDataTable) {
			if (Columns.Count == 0) {
				return false;
			}
			for (int i = 0; i < Columns.Count; i++) {
				DataColumn column = Columns[i].DataColumn;
				if (column == null) {
					return false;
				}
				string name = column.Name;
				DataColumn newDataColumn;
				if (!newDataTable.Columns.TryGetValue(name, out newDataColumn)) {
					return false;
				}
				Columns.Replace(i, newDataColumn);
			}

			// The data table reference is switched only after every column has been replaced by
			// its counterpart in the new table.
			Data.DataTableReference = newDataTable;
			return true;
		}

		/// <summary>
		/// Resets the table to a default layout: no columns, the Sum and Avg aggregations, four
		/// more aggregations when the license allows advanced methods, then the first numeric
		/// columns of the table.
		/// </summary>
		internal override void AutoConfigureCore() {
			base.AutoConfigureCore();

			// columns
			Columns.Clear();

			// methods
			Aggregations.Clear();
			aggregations.Add(new SummaryTableAggregationColumn("Sum"));
			aggregations.Add(new SummaryTableAggregationColumn("Avg"));
			if (Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedAggregationMethods)) {
				aggregations.Add(new SummaryTableAggregationColumn("Min"));
				aggregations.Add(new SummaryTableAggregationColumn("Max"));
				aggregations.Add(new SummaryTableAggregationColumn("Median"));
				aggregations.Add(new SummaryTableAggregationColumn("StdDev"));
			}

			// first few aggregatable columns
			foreach (DataColumn column in Data.DataTableReference.Columns) {
				// Only numeric columns qualify. A table with numeric columns Id (row identifiers),
				// Time (timestamps) and Price gets only Price.
				if (column.DataType.IsNumeric) {
					switch (column.Properties.ColumnType) {
						case DataColumnType.Timestamps:
						case DataColumnType.RowIdentifiers:
							// This continue is inside a switch that sits in a foreach, so it skips
							// to the next data column.
							continue;
					}
					Columns.AddNew(column);
					// Stops after ten columns; later numeric columns are not added.
					if (Columns.Count == 10) {
						break;
					}
				}
			}

			SetAutoConfigureLegendVisibility();
		}

		/// <summary>
		/// The legend is shown only when the preference allows it and at least one legend item both
		/// has content and is visible. Items that are all empty or hidden give false.
		/// </summary>
		internal void SetAutoConfigureLegendVisibility() {
			bool visible;
			if (Context.GetService<PreferenceManager>().GetPreference<SummaryTablePreferences>().LegendVisible) {
				visible = !this.Legend.Items.All(legendItem => !legendItem.HasContent || !legendItem.Visible);
			} else {
				visible = false;
			}
			this.Legend.Visible = visible;
		}

		/// <summary>
		/// Cells is recomputed when appearance, filtering or the plot data model's values trigger
		/// fires. Marking is not part of this trigger, although it is part of the render trigger.
		/// </summary>
		private static readonly StatelessDependencyDeclarer CellsTrigger = CellsTrigger_;
		private static SummaryTableCellMap CellsCompute_(DocumentNode node) {
			CorePerformanceCounters.Visualization.IncreaseSummaryTableCellMapCount();
			return new SummaryTableCellMap((SummaryTable) node);
		}
		private static readonly StatelessPropertyComputer<SummaryTableCellMap> CellsCompute = CellsCompute_;
		/// <summary>
		/// Compute step: each evaluation builds a fresh SummaryTableCellMap from the node and
		/// increments a performance counter.
		/// </summary>
		private static Trigger CellsTrigger_(DocumentNode node) {
			SummaryTable summaryTable = (SummaryTable) node;
			var valuesTrigger = summaryTable.Context.GetService<PlotDataModel>().ValuesTrigger;
			return Trigger.CreateCompositeTrigger(summaryTable.AppearanceTrigger,
				summaryTable.Data.FilteringTrigger,
				valuesTrigger);
		}

		/// <summary>
		/// Marks the cells of the given measures as undefined for every group row of one data
		/// column, using the same row arithmetic as CalculateValue.
		/// </summary>
		private void SetInvalidValues(IEnumerable<int> measureIndexes, int columnIndex) {
			// With GroupCount 3 and columnIndex 2 the column block starts 6 rows in; with an empty
			// category axis it starts columnIndex rows in.
			var rowOffset = (CategoryAxis.PlotExpression.IsEmpty ? columnIndex : GroupCount * columnIndex);
			// At least one row is cleared per measure even when there are no groups. With
			// RowHeaderCount 1, GroupCount 3 and columnIndex 2, rows 7, 8 and 9 are cleared.
			int groupCount = GroupCount > 0 ? GroupCount : 1;

			foreach (var measureIndex in measureIndexes) {
				for (int group = 0; group < groupCount; group++) {
					int rowIndex = Cells.RowHeaderCount + rowOffset + group;
					int columnOuterIndex = Cells.ColumnHeaderCount + measureIndex;
					SummaryTableCell cell = Cells.GetCellInternal(rowIndex, columnOuterIndex);
					cell.SetEvaluatedValue(null, DataType.Undefined, null);
				}
			}
		}

		/// <summary>
		/// Fills the value cells for one data column. For each chosen measure it type-checks an
		/// aggregation of the column, collects the results into one query, expands selections,
		/// executes the query, and writes each returned value into its group row and measure
		/// column.
		/// </summary>
		internal void CalculateValue(int requestedMeasureIndex, int columnIndex, bool isSorting) {
			// measureIndexes is reassigned below to the measures that type-checked. The outer
			// catch clears whichever list the variable holds at the time of the exception.
			var measureIndexes = GetMeasureIndexesForCalculation(requestedMeasureIndex, isSorting);
			try {
				using (DisposableCollection objectsToDispose = new DisposableCollection()) {
					GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
					IDataPropertyRegistry dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();
					CxxSession cxxSession = Context.GetService<CxxSession>();
					QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(globalMethodRegistry, dataPropertyRegistry, cxxSession);

					DataColumn dataColumn = Columns[columnIndex].DataColumn;
					// A missing or hierarchy column cannot be aggregated, so all chosen measures
					// are marked undefined and no query runs.
					if (dataColumn == null || dataColumn.IsHierarchyColumn) {
						SetInvalidValues(measureIndexes, columnIndex);
						return;
					}
					// The table group must be in the type-check context before any column
					// expression can be resolved against the data table.
					context.Add(DataConfiguration.DataTable.TableGroup);

					List<DataType> freeColumnDataTypes = new List<DataType>();

					//Construct new configuration list
					List<PlotDataExpressionColumnConfiguration> newColumnConfigurations = new List<PlotDataExpressionColumnConfiguration>();
					List<int> newMeasureIndexes = new List<int>();

					// Builds one expression per measure, such as a single-column call of method
					// Sum on the data column. A measure whose expression fails to type-check is
					// marked undefined on its own and dropped, which keeps newColumnConfigurations
					// and newMeasureIndexes aligned index by index.
					foreach (var measureIndex in measureIndexes) {
						string methodName = this.Aggregations[measureIndex].MethodName;
						try {
							QualifiedName columnName = dataColumn.QualifiedName;
							ColumnExpressionParsed parsedColumnExpression = ColumnExpressionParsed.SingleColumnMethod(methodName, columnName);
							ColumnExpressionTypeChecked parsedColumnExpressionTyped = parsedColumnExpression.CreateTypecheckedExpression(context, DataConfiguration.DataTable.Name);
							DataType dataType = parsedColumnExpressionTyped.ReturnType.DataType;
							freeColumnDataTypes.Add(dataType);
							// The generated id also becomes the select alias that the result loop
							// looks up through aliases[Id] to find this measure's query column.
							string measureId = Guid.NewGuid().ToString();
							newColumnConfigurations.Add(new PlotDataExpressionColumnConfiguration(parsedColumnExpression.AsAxisExpression(), false, measureId,
								new QualifiedName(measureId, Guid.NewGuid().ToString()), dataType, false, parsedColumnExpressionTyped.TypecheckedSyntaxTree.ColumnOrigin));
							newMeasureIndexes.Add(measureIndex);
						} catch (Elteno.Dxp.Data.Exceptions.ExpressionException) {
							SetInvalidValues(new int[] { measureIndex }, columnIndex);
						}
					}
					measureIndexes = newMeasureIndexes;

					MetadataBuilder plots = new MetadataBuilder(dataPropertyRegistry);
					plots.Add(DataConfiguration.DataTable.TableGroup);
					Dictionary<string, DataTable> freeColumnMarkerToTable;
					// GetQuery reports which free-column markers belong to which table.
					// ExpandSelections later uses that map to fill in the needed columns.
					QueryExpressionParsed queryExpression = QueryExpressionParsed.Create(PlotDataModel.GetQuery(newColumnConfigurations, context, plots, out freeColumnMarkerToTable).GetQuery());
					if (!queryExpression.IsValid) {
						SetInvalidValues(measureIndexes, columnIndex);
						return;
					}
					// Selections must be expanded before the select list is scanned, so that the
					// aliases and column positions match the query that will run.
					queryExpression = ExpandSelections(freeColumnMarkerToTable, queryExpression, objectsToDispose);

					// The category column is the select item aliased "<axis name>_Category". When
					// none exists categoryIndex stays -1 and every result row falls in group 0.
					int categoryIndex = -1;
					int queryColumnIndex = 0;
					Dictionary<string, int> aliases = new Dictionary<string, int>();
					foreach (ParsedSelectItem item in queryExpression.SyntaxTree.SelectClause.Columns) {
						if (item.Alias != null) {
							aliases.Add(item.Alias.Name, queryColumnIndex);
							if (item.Alias.Name == categoryAxis.Name + "_Category") {
								categoryIndex = queryColumnIndex;
							}
						}
						queryColumnIndex++;
					}

					// Both the type-check context and the metadata builder are updated with the
					// expanded query before it is type-checked and executed.
					context.HorribleHackForFreeColumnsDoNotUse(queryExpression);
					plots.HorribleHackForFreeColumnsDoNotUse(queryExpression);
					QueryExpressionTypeChecked queryExpressionTypeChecked = queryExpression.CreateTypecheckedExpression(context, DataConfiguration.DataTable.Name);

					// Same block offset as SetInvalidValues: each data column owns GroupCount
					// consecutive rows when a category axis is set, and one row otherwise.
					var summaryColumnOffset = columnIndex;
					if (!CategoryAxis.PlotExpression.IsEmpty) {
						summaryColumnOffset = GroupCount * columnIndex;
					}

					// Each Execute call delivers one block of rows. Finished ends the loop,
					// Cancelled throws ProgressCanceledException, and Failure is logged and thrown
					// as QueryExecutionException.
					using (CxxQueryExecutor queryExecutor = CxxQueryExecutorUtilities.Create(queryExpressionTypeChecked, this, plots.Build())) {
						CxxReader reader = queryExecutor.Reader;
						while (true) {
							CxxQueryExecutionStatus status = queryExecutor.Execute();
							if (status == CxxQueryExecutionStatus.Finished) {
								break;
							} else if (status == CxxQueryExecutionStatus.Cancelled) {
								throw new ProgressCanceledException();
							} else if (status == CxxQueryExecutionStatus.Failure) {
								Logger.ErrorFormat("Failed to execute query: {0}", queryExpressionTypeChecked.TypecheckedSyntaxTree.Parsed);
								throw new QueryExecutionException("Failed to execute query: " + queryExecutor.ErrorCodes.ToString());
							}

							// Both buffers hold one entry per available row of the block. Without
							// a category column the first buffer stays all zeros, so every value
							// maps to group 0.
							int[] validityBuffer = new int[reader.Available];
							bool[] notNullBuffer = new bool[reader.Available];

							if (categoryIndex != -1) {
								// Fills the first buffer with the category index of each row in
								// the block; these indexes select the group row for each value.
								reader.ReadInt((ulong) categoryIndex, validityBuffer, notNullBuffer, reader.Available);
							}

							// One pass per measure query column. All passes read the same block,
							// so the category indexes read above apply to each of them.
							for (int calculationIndex = 0; calculationIndex < newColumnConfigurations.Count; calculationIndex++) {
								PlotDataExpressionColumnConfiguration expressionColumnConfiguration = newColumnConfigurations[calculationIndex];
								int freeColumn = aliases[expressionColumnConfiguration.Id];
								int measureIndex = measureIndexes[calculationIndex];
								DataType dataType = expressionColumnConfiguration.DataType;

								// Uses a Formatter set on the query column when one exists, and
								// otherwise the data type's default formatter.
								IDataFormatter formatter = queryExpressionTypeChecked.TypecheckedSyntaxTree.Select.Columns[freeColumn].Properties.GetProperty("Formatter") as IDataFormatter ?? dataType.Formatter;

								// Walked in step with the enumerated values, one category index
								// per value, so the nth value goes to the nth row's group.
								IEnumerator buffers = validityBuffer.GetEnumerator();

								foreach (DataValue value in CxxReaderUtilities.EnumerateBlock(reader, (ulong) freeColumn, reader.Available)) {
									buffers.MoveNext();
									int bufferIndex = (int) buffers.Current;

									// With RowHeaderCount 1, GroupCount 4, columnIndex 1 and
									// category 2 the row is 1+4+2=7; with ColumnHeaderCount 1 and
									// measure 0 the column is 1.
									int rowIndex = Cells.RowHeaderCount + summaryColumnOffset + bufferIndex;
									int columnOuterIndex = Cells.ColumnHeaderCount + measureIndex;

									SummaryTableCell cell = Cells.GetCellInternal(rowIndex, columnOuterIndex);
									if (value.IsNullValue) {
										cell.SetEvaluatedValue(null, dataType, null);
									} else {
										cell.SetEvaluatedValue(value.ValidValue, dataType, formatter);
									}
								}
							}
							// Consumes the block just read so that the next Execute call delivers
							// new rows.
							reader.Advance(reader.Available);
						}
					}
				}
			} catch (ExpressionException) {
				// Expression errors anywhere in the calculation mark the current measure list
				// undefined instead of propagating.
				SetInvalidValues(measureIndexes, columnIndex);
			}
		}

		/// <summary>
		/// Replaces every selection that the query's where clauses refer to with its concrete
		/// condition or with true. It then fills each free-column marker with the data-table
		/// columns the query needs.
		/// </summary>
		private QueryExpressionParsed ExpandSelections(Dictionary<string, DataTable> freeColumnMarkerToTable, QueryExpressionParsed queryExpression, DisposableCollection objectsToDispose) {
			HashSet<QualifiedName> neededColumns = new HashSet<QualifiedName>();
			DataTable table = DataConfiguration.DataTable;
			bool emptyMarking = HasEmptyMarking(DataConfiguration, out bool combinationMethodIsAnd);
			// Each referenced selection is looked up by name, first among filterings and then
			// among detail markings, stopping at the first configuration that contains it. An
			// unknown name throws InvalidOperationException.
			foreach (TableSelection selection in queryExpression.TableSelectionsInsideWhereClauses) {
				string selectionName = selection.SelectionName;

				DataSelection dataSelection = null;
				foreach (PlotDataSelectionConfiguration selectionConf in DataConfiguration.SelectionConfigurations) {
					dataSelection = selectionConf.Filterings.FirstOrDefault(filtering => filtering.Name == selectionName) ??
						selectionConf.DetailMarkings.FirstOrDefault(marking => marking.Name == selectionName);
					if (dataSelection != null) {
						break;
					}
				}
				if (dataSelection == null) {
					throw new InvalidOperationException("Attenot to expand selections for selectionName \"" + selectionName + "\" which is not in the configuration");
				}
				Selection sel = dataSelection.GetSelection2(table);
				// An empty detail marking is replaced by true when markings combine by
				// intersection or the marking counts as empty overall, and the configuration
				// allows ignoring markings. An empty marking under intersection would otherwise
				// empty the whole result.
				if (dataSelection is DataMarkingSelection && DataConfiguration.SelectionConfigurations.Any(configuration => configuration.DetailMarkings.Contains(dataSelection)) && (combinationMethodIsAnd || emptyMarking) && DataConfiguration.AllowIgnoreMarkingSelections && sel.IsEmpty()) {
					queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(dataSelection.Name, table.Name, new ColumnExpressionParsed(ParsedSelectItem.True), true, false);
				} else {
					// Otherwise the selection becomes a where expression. Names it refers to on
					// this table that are not among the table's columns are recorded as needed
					// columns.
					var expression = sel.GetParsedWhereQuery(table, objectsToDispose, null);
					foreach (QualifiedName name in expression.ColumnNamesQualified) {
						if (table.Name == name.TableName && !table.Columns.Contains(name.Name)) {
							neededColumns.Add(name);
						}
					}
					queryExpression = queryExpression.ReplaceSelection<QueryExpressionParsed>(dataSelection.Name, table.Name, expression);
				}
			}

			// Adds the query's own references to real columns of the data table.
			foreach (QualifiedName name in queryExpression.ColumnNamesQualified) {
				if (name.TableName == table.Name && table.Columns.Contains(name.Name)) {
					neededColumns.Add(name);
				}
			}

			//We need to include at least a single column from the filtered table.
			//Otherwise a count will be done which does include the categorical columns
			//that we've put in the query. This will mean that the result will also be filtered by the
			//marking selection even though that we've disabled it above.
			if (neededColumns.Count == 0 && table.Columns.Count > 0) {
				neededColumns.Add(table.Columns[0].QualifiedName);
			}

			// Each marker gets only the needed names whose table matches the marker's table. Two
			// markers for the same table receive identical lists.
			Dictionary<string, List<string>> freeColumns = new Dictionary<string, List<string>>();
			foreach (var pair in freeColumnMarkerToTable) {
				List<string> columns = new List<string>();
				foreach (var name in neededColumns) {
					if (name.TableName == pair.Value.Name) {
						columns.Add(name.Name);
					}
				}
				freeColumns[pair.Key] = columns;
			}
			return queryExpression.ReplaceFreeColumnMarkers(freeColumns);
		}
		/// <summary>
		/// Counts all detail markings and the empty ones. The first configuration with detail
		/// markings then decides the result.
		/// </summary>
		private bool HasEmptyMarking(PlotDataConfiguration plotDataConfiguration, out bool combinationMethodIsAnd) {
			int selectionCount = 0;
			int emptySelections = 0;

			foreach (PlotDataSelectionConfiguration configuration in DataConfiguration.SelectionConfigurations) {
				foreach (DataMarkingSelection marking in configuration.DetailMarkings) {
					Selection selection = marking.GetSelection2(DataConfiguration.DataTable);
					selectionCount++;
					if (selection.IsEmpty()) {
						emptySelections++;
					}
				}
			}

			bool emptyMarking = false;
			combinationMethodIsAnd = false;
			// With a null configuration, or none that has detail markings, both results stay
			// false.
			if (plotDataConfiguration != null) {
				foreach (PlotDataSelectionConfiguration configuration in plotDataConfiguration.SelectionConfigurations) {
					if (configuration.DetailMarkings.Count > 0) {
						// Intersection: one empty marking makes the result empty and sets
						// combinationMethodIsAnd. Otherwise markings count as empty only when all
						// are empty. With 3 markings and 1 empty this gives true for intersection
						// and false otherwise.
						if (configuration.MarkingCombinationMethod == DataSelectionCombinationMethod.Intersection) {
							emptyMarking = emptySelections > 0;
							combinationMethodIsAnd = true;
						} else {
							emptyMarking = selectionCount > 0 && emptySelections == selectionCount;
						}
						break;
					}
				}
			}
			return emptyMarking;
		}
		/// <summary>
		/// Chooses which measures CalculateValue evaluates. A sorting request evaluates only the
		/// requested measure; otherwise all measures are evaluated except ones sharing the method
		/// name of a single sort column.
		/// </summary>
		private List<int> GetMeasureIndexesForCalculation(int measureIndex, bool isSorting) {
			var measureIndexes = new List<int>();

			if (isSorting) {
				measureIndexes.Add(measureIndex);
			} else {
				string sortedMethodName = null;
				// Only exactly one sort column excludes anything; with zero or several sort
				// columns every measure is included.
				if (SortColumns.Count == 1) {
					sortedMethodName = SortColumns[0].SortColumn.MethodName;
				}

				for (int i = 0; i < Aggregations.Count; i++) {
					var rowSummManager = Aggregations[i];
					// The requested index is always kept. With Sum, Avg and Min sorted on Avg,
					// request 0 gives [0, 2] and request 1 gives [0, 1, 2].
					if (i == measureIndex) {
						measureIndexes.Add(i);
					} else if (string.IsNullOrEmpty(sortedMethodName)) {
						measureIndexes.Add(i);
					} else if (rowSummManager.MethodName != sortedMethodName) {
						measureIndexes.Add(i);
					} else {
						continue;
					}
				}
			}

			return measureIndexes;
		}

		/// <summary>
		/// After the base class clears its references, the visible columns and the category axis
		/// references are dropped as well.
		/// </summary>
		internal override void ClearDataReferencesCore() {
			base.ClearDataReferencesCore();
			Columns.Clear();
			CategoryAxis.ClearDataReferences();
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf) {
			base.ConfigurePlotData(conf);
			// A new GUID makes the view name unique on every configuration call.
			conf.ViewName = "SummaryTable" + Guid.NewGuid().ToString();
			conf.IncludeMarkingColumn = false;
			conf.SupportsStreaming = FeatureToggles.AllowStreamingEverywhere;
			conf.ColumnNamesNotUsedMessage = Resources.CrossTableConfigurationError_ColumnNamesNotUsed;

			// External data tables are reported as a configuration error instead of being queried.
			if (this.Data.DataTableReference != null && this.Data.DataTableReference.IsExternal) {
				conf.Error = Resources.ConfigurationError_ExternalTable;
			}
		}

		/// <summary>
		/// Plot data is rebuilt when any axis data configuration in the subtree changes, the column
		/// list changes, or a visible column's data column reference changes.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreatePropertyTrigger(Columns, SummaryTableVisibleColumnCollection.PropertyNames.Items));
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(SummaryTableVisibleColumn), SummaryTableVisibleColumn.PropertyNames.DataColumnReference));
		}

		/// <summary>
		/// Renders through the same TableExporter that exports tables, laid out in the rounded
		/// integer rectangle. For example, a 100.4×50.6 area becomes 100×51.
		/// </summary>
		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose) {
			using (AsyncRenderingHelper asyncRenderingHelper = new AsyncRenderingHelper()) {
				Box root = Box.CreatePath(ContainmentModel.VisualContent, this);
				foreach (string @class in EnumerateClassesCore()) {
					root.AddClass(@class);
				}
				SummaryTableLayoutInternal layout = new SummaryTableLayoutInternal(this, root, SummaryTableLayoutInternal.CreateDefaultLayoutOptions(true, true, 10000));
				GraphicsExportContext gec = new GraphicsExportContext(graphics);
				Rectangle intLayoutRect = Rectangle.Round(layoutRectangle);
				Visual visual = Context.GetAncestor<Visual>();
				// The exporter is disposed right after rendering, and the async rendering helper
				// is disposed when the outer using ends.
				using (TableExporter te = new TableExporter(gec, visual, layout, intLayoutRect.Size, this.Legend, false, asyncRenderingHelper, layout.PlotMessages)) {
					te.Render(graphics, intLayoutRect, 0, false);
				}
			}
		}

		/// <summary>
		/// Adds no plot details: the toolTips list is left unchanged.
		/// </summary>
		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips) {
		}

		/// <summary>
		/// Appends the category axis's data configuration to the base axes so that it takes part in
		/// plot data configuration.
		/// </summary>
		internal override IList<IDataAxis> GetAxes() {
			IList<IDataAxis> axes = base.GetAxes();
			axes.Add(categoryAxis.DataConfiguration);
			return axes;
		}
		/// <summary>
		/// The marking legend item is removed from the default items.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items) {
			base.GetDefaultLegendItems(items);
			items.Remove(Data.MarkingLegendItem);
		}

		/// <summary>
		/// Changes to this node's scrollbar position return false here and fire no invalidation;
		/// any other change goes to the base handling.
		/// </summary>
		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty) {
			if (ReferenceEquals(changedProperty.Node, this) && ReferenceEquals(changedProperty.PropertyName, PropertyNames.ScrollbarPosition)) {
				return false;
			} else {
				return base.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(invalidationLevel, invalidationReason, changedProperty, isUndoableProperty);
			}
		}

		/// <summary>
		/// Reports the evaluation state without reading Cells, which returns the runtime property's
		/// value.
		/// </summary>
		internal bool IsCellMapEvaluated() {
			return cells.IsEvaluated;
		}
		internal bool IsCellMapEvaluatedAndValidInLive() {
			return cells.IsEvaluatedAndValidInLive;
		}

		/// <summary>
		/// A convenience method to sort by an aggregation based
		/// on name. Used by LiveView.
		///
		/// Resets the sort column collection, and adds the aggregation
		/// by the given name, and with a SortOrder.Ascending.
		///
		/// If the collection only has one column and the column's
		/// method name is <paramref name="methodName"/>, it will reverse
		/// the order.
		///
		/// If the collection has more than one element, or the first
		/// element is not sorting by <paramref name="methodName"/>, the
		/// method name will replace all elements in the collection and
		/// be sorted in <see cref="SortOrder.Ascending"/> direction.
		///
		/// If the collection has only one element and that element is sorting
		/// by <paramref name="methodName"/> and is already sorting in <see cref="SortOrder.Descending"/>
		/// direction, the sorting column will be removed.
		/// </summary>
		/// <param name="methodName">The name of the method to sort by.</param>
		internal void SortByAggregation(string methodName) {
			if (string.IsNullOrEmpty(methodName)) {
				SortColumns.InternalClear();
				return;
			}

			SummaryTableAggregationColumn measure = null;
			foreach (SummaryTableAggregationColumn existingMeasure in this.Aggregations) {
				// Exact, case-sensitive name match, unlike the case-insensitive check in
				// AvailableAggregations.
				if (existingMeasure.MethodName == methodName) {
					measure = existingMeasure;
					break;
				}
			}
			if (measure == null) {
				throw new ArgumentException("No aggregation by that name exist.", "methodName");
			}
			// The first sort column is compared by reference to the found aggregation. Repeated
			// calls with the same name cycle from unsorted to ascending to descending and back to
			// unsorted.
			if (SortColumns.Count == 0 || measure != SortColumns[0].SortColumn) {
				SortColumns.Set(measure, SortOrder.Ascending);
			} else if (SortColumns[0].SortOrder == SortOrder.Ascending) {
				SortColumns.Set(measure, SortOrder.Descending);
			} else {
				SortColumns.InternalClear();
			}
		}

		/// <summary>
		/// Registers three handlers run in the current view: resizing header widths when the
		/// category expression or nesting mode changes, adding newly attached data columns, and
		/// removing columns whose data column reference is lost.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, UpdateHeaderSizeList, Trigger.CreatePropertyTrigger(CategoryAxis, Axis.PropertyNames.PlotExpression, Axis.PropertyNames.NestingMode));
			// A mutable trigger: whenever the data table reference changes,
			// OnDataColumnAddedTableReferenceTrigger builds a new trigger on the new table's
			// columns.
			Trigger tableChangeTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(Data, VisualizationData.PropertyNames.DataTableReference, OnDataColumnAddedTableReferenceTrigger);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, DataColumnAdded, tableChangeTrigger);
			Trigger dataColumnReferenceChanged = Trigger.CreateSubTreeTrigger(this, typeof(SummaryTableVisibleColumn), SummaryTableVisibleColumn.PropertyNames.DataColumnReference);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, DataColumnReferenceChanged, dataColumnReferenceChanged);
		}

		/// <summary>
		/// Watches the IsAttached property of every data column under the given table.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataTable> OnDataColumnAddedTableReferenceTrigger = OnDataColumnAddedTableReferenceTrigger_;
		private static Trigger OnDataColumnAddedTableReferenceTrigger_(DataTable table) {
			return Trigger.CreateSubTreeTrigger(table, typeof(DataColumn), DataColumn.PropertyNames.IsAttached);
		}

		/// <summary>
		/// Handles IsAttached changes when AutoAddNewColumns is on. Unlike AutoConfigureCore, it
		/// adds columns of any data type and has no limit of ten.
		/// </summary>
		private void DataColumnAdded(DocumentNode changedNode, PropertyName propertyName) {
			if (!AutoAddNewColumns) {
				return;
			}
			DataColumn newColumn = changedNode as DataColumn;
			if (newColumn == null) {
				return;
			}

			// Row identifier and timestamp columns are skipped here, as in AutoConfigureCore.
			DataColumnType type = newColumn.Properties.ColumnType;
			if (type == DataColumnType.RowIdentifiers || type == DataColumnType.Timestamps) {
				return;
			}

			// Names that are already present are not added again.
			if (!Columns.Contains(newColumn.Name)) {
				Columns.AddNew(newColumn);
			}
		}
		/// <summary>
		/// A visible column whose data column reference has become null is removed from Columns.
		/// </summary>
		private void DataColumnReferenceChanged(DocumentNode changedNode, PropertyName propertyName) {
			SummaryTableVisibleColumn t = changedNode as SummaryTableVisibleColumn;
			if (t != null && t.DataColumn == null) {
				Columns.Remove(t);
			}
		}

		/// <summary>
		/// Writes every property that the deserialization constructor reads. The header font is
		/// always written, so version 9 and later files contain it.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty<Elteno.Dxp.Framework.Styles.FontInfo>(info, context, (FontPropertyName) PropertyNames.TableFont);
			SerializeProperty(info, context, showGridlines);
			SerializeProperty(info, context, firstRowHeight);
			SerializeProperty(info, context, firstColumnWidth);
			SerializeProperty(info, context, autoAddNewColumns);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoryHeaderWidths, categoryHeaderWidths);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoryAxis, categoryAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnsNode, columnsNode);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Aggregations, aggregations);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SortColumns, sortColumns);
			SerializeProperty(info, context, exportDataEnabled);
			SerializeProperty(info, context, scrollbarPosition);
			SerializeProperty<Elteno.Dxp.Framework.Styles.FontInfo>(info, context, (FontPropertyName) PropertyNames.TableHeaderFont);
		}
		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager) {
			return preferenceManager.GetPreference<SummaryTablePreferences>();
		}

		/// <summary>
		/// Rendering also follows marking changes, which the Cells trigger does not include.
		/// </summary>
		protected override Trigger GetRenderTriggerCore() {
			return Trigger.CreateCompositeTrigger(AppearanceTrigger, this.Data.FilteringTrigger, this.Data.MarkingTrigger);
		}

		/// <summary>
		/// Shared by both constructors. It sets the category axis title from resources and
		/// registers the cell map and group count runtime properties with their trigger and compute
		/// delegates.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<SummaryTableCellMap> cells, out RuntimeProperty<int> groupCount) {
			categoryAxis.SetTitle(Resources.LegendSummaryTableCategoryAxisTitle);
			CreateRuntimeProperty(PropertyNames.Cells, out cells, CellsTrigger, CellsCompute);
			CreateRuntimeProperty(PropertyNames.GroupCount, out groupCount, GroupCountTrigger, GroupCountCompute);
		}

		/// <summary>
		/// Keeps one width entry per category axis level, and returns early while the data
		/// configuration is invalid.
		/// </summary>
		private void UpdateHeaderSizeList(DocumentNode node, PropertyName propertyName) {
			if (!DataConfiguration.IsValid) {
				return;
			}
			int axisLevelCount = DataConfiguration.GetAxisLevelCount(categoryAxis.Name);
			int headerLevelCount = categoryHeaderWidths.Count;
			// 1 entry and 3 levels adds two widths of 100. 3 entries and 1 level removes two
			// entries from index 1. 0 levels clears the list.
			if (headerLevelCount == axisLevelCount) {
				return;
			} else if (axisLevelCount == 0) {
				categoryHeaderWidths.Clear();
			} else if (headerLevelCount > axisLevelCount) {
				categoryHeaderWidths.RemoveRange(axisLevelCount, headerLevelCount - axisLevelCount);
			} else {
				for (int i = headerLevelCount; i < axisLevelCount; i++) {
					categoryHeaderWidths.Add(ColumnHeaderDefaultWidth);
				}
			}
		}

		/// <summary>
		/// The group count is recomputed when the category axis's RowMapper changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer GroupCountTrigger = GroupCountTrigger_;
		private static int GroupCountCompute_(DocumentNode node) {
			// A null RowMapper gives 0. A non-null mapper that does not implement
			// ICategoricalRowMapper makes the explicit cast throw InvalidCastException.
			ICategoricalRowMapper mapper = (ICategoricalRowMapper)((SummaryTable) node).CategoryAxis.RowMapper;
			return mapper == null ? 0 : mapper.CategoryCount;
		}
		private static readonly StatelessPropertyComputer<int> GroupCountCompute = GroupCountCompute_;
		private static Trigger GroupCountTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(((SummaryTable) node).CategoryAxis, Axis.PropertyNames.RowMapper);
		}

		/// <summary>
		/// Yields the base properties first, then the statistical measures configuration for this
		/// table.
		/// </summary>
		internal override IEnumerable<Elteno.Dxp.Application.Visuals.Configuration.IConfigurableProperty> GetConfigurableProperties() {
			foreach (var p in base.GetConfigurableProperties()) {
				yield return p;
			}
			yield return SummaryTableStatisticalMeasuresConfig.Create(this);
		}

		#region HeaderSizeCollection
		/// <summary>
		/// Serializable list of category header widths in pixels, one per axis level. GetObjectData
		/// only delegates to the base list.
		/// </summary>
		[Serializable]
		[PersistenceVersion(2)]
		internal sealed class HeaderSizeCollection : DocumentNodeList<int> {
			internal HeaderSizeCollection() : base() { }
			private HeaderSizeCollection(SerializationInfo info, StreamingContext context)
				: base(info, context) { }
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
			}
		}
		#endregion
	}
}
