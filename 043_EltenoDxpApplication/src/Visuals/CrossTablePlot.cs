/*
 * Holds the stored settings of a cross table: row, column and measure axes, cell and header sizes,
 * sorting, top-N limits, totals, subtotals, fonts, coloring and formatting. The deserialization
 * constructor reads the persisted fields by persistence version and fills defaults for fields a
 * document lacks. Several values are not stored but computed lazily as runtime properties: the
 * cell map, the row and column sort maps, the top-N global sort map and the header properties.
 * Each is rebuilt when its trigger fires, and the sort and header properties also depend on the
 * cell map. Export, marking and highlighting all go through the cell map. ConfigurePlotData and
 * ConfigureRuleDefinitions turn the settings into plot data, totals and coloring rule definitions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using static Elteno.Dxp.Application.Export.PrintAndExportHelper;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.CellValue;
using Elteno.Dxp.Application.Visuals.Configuration.CrossTableScroll;
using Elteno.Dxp.Application.Visuals.Configuration.ShowCellBorders;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Drawing;
using CompatibilityItemCollection = Elteno.Dxp.Framework.Persistence.CompatibilityItemCollection;
using CompatibilityCallbackCollection = Elteno.Dxp.Framework.Persistence.CompatibilityCallbackCollection;
using FontInfo = Elteno.Dxp.Framework.Styles.FontInfo;
using Point = System.Drawing.Point;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This class represents the visualization type CrossTablePlot.
	/// </summary>
	[ApiVersion("2.0")]
	[Serializable]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityFieldAdded(36, 0, "FormattingAxisIsSet", typeof (bool))]
	[PersistenceCompatibilityFieldAdded(36, 0, "FormattingAxis", typeof (string))]
	[PersistenceCompatibilityFieldAdded(36, 0, "FormattingAxisLevel", typeof (string))]
	[PersistenceCompatibilityFieldAdded(24, 0, "ColumnWidths", typeof (CategoryKey))]
	[PersistenceCompatibilityFieldAdded(24, 0, "ColumnHeaderStyle", typeof (CategoryKey))]
	[PersistenceCompatibilityFieldAdded(24, 0, "RowHeaderStyle", typeof (CategoryKey))]
	[PersistenceCompatibilityFieldAdded(26, 0, "EmptyCellText", typeof(string))]
	[PersistenceCompatibilityFieldAdded(26, 0, "SortRowsMode", typeof(CrossTablePlot.SortMode))]
	[PersistenceCompatibilityFieldAdded(31, 0, "RowHeaderScroll", typeof(TableHeaderScrollBehavior))]
	[PersistenceCompatibilityFieldAdded(32, 0, "Totals", typeof(CrossTableTotals))]
	[ToolContext]
	public sealed class CrossTablePlot : TableBase, IColorValueFormatter_OBSOLETE, IFormattingHost, IExportableTabularVisualization, IColorRuleVisualization, IRuleHost, IColoringHost, ITabularColoringPlot
	{
		/// <summary>
		/// Defines the names of the properties for <see cref="CrossTablePlot"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : Visualization.PropertyNames
		{
			/// <summary>
			/// The property name for the height of the cells in the CrossTable.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName CellHeight = CreatePropertyName("CellHeight");

			/// <summary>
			/// The property name for the width of the cells in the CrossTable.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName CellWidth = CreatePropertyName("CellWidth");

			/// <summary>
			/// Controls the cells to use for the presentation of column subtotals in the CrossTable visualization.
			/// </summary>
			[ApiVersion("3.3.0", Description = "Name of the CrossTablePlot.ColumnSubtotalsLayout property")]
			public static readonly PropertyName ColumnSubtotalsLayout = CreatePropertyName("ColumnSubtotalsLayout");

			/// <summary>
			/// Whether exporting data from the CrossTable is allowed.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ExportDataEnabled = CreatePropertyName("ExportDataEnabled");

			/// <summary>
			/// The property name defining the state of the "IndicateHiddenColumns" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName IndicateHiddenColumns = CreatePropertyName("IndicateHiddenColumns");

			/// <summary>
			/// The property name defining the state of the "IndicateHiddenRows" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName IndicateHiddenRows = CreatePropertyName("IndicateHiddenRows");

			/// <summary>
			/// The property name defining the state of the "ShowAxisSelectors" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowAxisSelectors = CreatePropertyName("ShowAxisSelectors");

			/// <summary>
			/// Denotes if column grand totals should be shown in a Cross Table plot.
			/// Grand totals defines the aggregation of all rows in a column.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowColumnGrandTotal = CreatePropertyName("ShowColumnGrandTotal");

			/// <summary>
			/// The property name defining the state of the "ShowColumnSubtotals" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.2.0")]
			public static readonly PropertyName ShowColumnSubtotals = CreatePropertyName("ShowColumnSubtotals");

			/// <summary>
			/// The property name defining the state of the "ShowContinuousColor" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowContinuousColor = CreatePropertyName("ShowContinuousColor");

			/// <summary>
			/// The property name defining the state of the "ShowGridlines" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowGridlines = CreatePropertyName("ShowGridlines");

			/// <summary>
			/// Denotes if row grand totals should be shown in a Cross Table plot.
			/// Grand totals defines the aggregation of all columns in a row.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ShowRowGrandTotal = CreatePropertyName("ShowRowGrandTotal");

			/// <summary>
			/// The property name defining the state of the "ShowTopNColumns" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName ShowTopNColumns = CreatePropertyName("ShowTopNColumns");

			/// <summary>
			/// The property name defining the state of the "ShowTopNRows" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName ShowTopNRows = CreatePropertyName("ShowTopNRows");

			/// <summary>
			/// The property name defining the state of the "TopNColumnCount" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName TopNColumnCount = CreatePropertyName("TopNColumnCount");

			/// <summary>
			/// The property name defining the state of the "TopNRowCount" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName TopNRowCount = CreatePropertyName("TopNRowCount");

			/// <summary>
			/// The text to display for value cells that are empty.
			/// </summary>
			[ApiVersion("7.7.0")]
			public static readonly PropertyName EmptyCellText = CreatePropertyName("EmptyCellText");

			/// <summary>
			/// Controls the behavior of the header width when scrolling the table.
			/// </summary>
			[ApiVersion("7.10.0")]
			public static readonly PropertyName RowHeaderScroll = CreatePropertyName("RowHeaderScroll");

			/// <summary>
			/// Controls how the rows are sorted.
			/// </summary>
			[ApiVersion("7.7.0")]
			public static readonly PropertyName SortRowsMode = CreatePropertyName("SortRowsMode");

			/// <summary>
			/// The property name defining the state of the "SortColumnsCategory" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName SortColumnsCategory = CreatePropertyName("SortColumnsCategory");

			/// <summary>
			/// The property name defining the state of the "SortColumnsOrder" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName SortColumnsOrder = CreatePropertyName("SortColumnsOrder");

			/// <summary>
			/// The property name defining the state of the "SortRowsCategory" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName SortRowsCategory = CreatePropertyName("SortRowsCategory");

			/// <summary>
			/// The property name defining the state of the "SortRowsOrder" property of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName SortRowsOrder = CreatePropertyName("SortRowsOrder");

			/// <summary>
			/// The property name defining the font value of the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TableFont = new FontPropertyName("TableFont", FontCategory.CrossTableText);

			/// <summary>
			/// The property name defining the font value of the headers in the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableHeaderFont = new FontPropertyName("TableHeaderFont", FontCategory.CrossTableHeader);

			/// <summary>
			/// The property name defining the font value of the totals in the <see cref="CrossTablePlot"/>.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableTotalsFont = new FontPropertyName("TableTotalsFont", FontCategory.CrossTableHeader);

			/// <summary>
			/// These internal names key runtime properties and internal stored fields; triggers
			/// such as SortRowsMapTrigger list CellMap, so a rebuilt cell map also invalidates the
			/// maps keyed by these names.
			/// </summary>
			internal static readonly PropertyName CellMap = CreatePropertyName("CellMap");
			internal static readonly PropertyName ColorCategory = CreatePropertyName("ColorCategory");
			internal static readonly PropertyName ScrollbarPosition = CreatePropertyName("ScrollbarPosition");
			internal static readonly PropertyName ShowRenderStatistics = CreatePropertyName("ShowRenderStatistics");
			internal static readonly PropertyName SortColumnsMap = CreatePropertyName("SortColumnsMap");
			internal static readonly PropertyName SortRowsMap = CreatePropertyName("SortRowsMap");
			/// <summary>
			/// Built with nameof so the stored name equals the member name, which is the string the
			/// PersistenceCompatibilityFieldAdded attributes on the class use.
			/// </summary>
			internal static readonly PropertyName ColumnWidths = CreatePropertyName(nameof(ColumnWidths));
			internal static readonly PropertyName ColumnHeaderRuntimeProperty = CreatePropertyName(nameof(ColumnHeaderRuntimeProperty));
			internal static readonly PropertyName RowHeaderRuntimeProperty = CreatePropertyName(nameof(RowHeaderRuntimeProperty));
			internal static readonly PropertyName ColumnHeaderStyle = CreatePropertyName(nameof(ColumnHeaderStyle));
			internal static readonly PropertyName RowHeaderStyle = CreatePropertyName(nameof(RowHeaderStyle));
			/// <summary>
			/// The three formatting-axis names are written only when the persisting version is at
			/// least 36 and read only from documents at 36 or later; older documents get defaults
			/// in the deserialization constructor.
			/// </summary>
			internal static readonly PropertyName FormattingAxisIsSet = CreatePropertyName(nameof(FormattingAxisIsSet));
			internal static readonly PropertyName FormattingAxis = CreatePropertyName(nameof(FormattingAxis));
			internal static readonly PropertyName FormattingAxisLevel = CreatePropertyName(nameof(FormattingAxisLevel));
		}

		/// <summary>
		/// Names for child nodes and the top-N runtime property that stay outside the public name
		/// set; it derives from DocumentNode.PropertyNames rather than Visualization.PropertyNames.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Coloring = CreatePropertyName("Coloring");
			public static readonly PropertyName ColumnAxis = CreatePropertyName("ColumnAxis");
			public static readonly PropertyName ColumnHeaderHeights = CreatePropertyName("ColumnHeaderHeights");
			public static readonly PropertyName ColumnSubtotals = CreatePropertyName("ColumnSubtotals");
			public static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");
			public static readonly PropertyName Formatting = CreatePropertyName("Formatting");
			public static readonly PropertyName MeasureAxis = CreatePropertyName("MeasureAxis");
			public static readonly PropertyName RowAxis = CreatePropertyName("RowAxis");
			public static readonly PropertyName RowHeaderWidths = CreatePropertyName("RowHeaderWidths");
			/// <summary>
			/// Used only as the key of the TopNGlobalSortMap runtime property created in
			/// InitRuntimeProperties.
			/// </summary>
			public static readonly PropertyName TopNGlobalSortMap = CreatePropertyName("TopNGlobalSortMap");
			internal static readonly PropertyName Totals = CreatePropertyName(nameof(Totals));
		}

		/// <summary>
		/// Contains a collection of sizes for a number(defined by the collection count) of headers in a cross table. The collection is a list of integers where each value defines the size (either width or height) of the respecitve header in the collection.
		/// Headers are counted from left to right and top to bottom in the cross table.
		/// This class can not be instansiated outside of the DXP library.
		/// </summary>
		[Serializable]
		[ApiVersion("2.0")]
		[PersistenceVersion(2, 10)]
        public sealed class HeaderSizeCollection : DocumentNodeListBase<int>
        {
			/// <summary>
			/// Internal, so only this assembly creates instances; the plot builds one for column
			/// header heights and one for row header widths.
			/// </summary>
			internal HeaderSizeCollection()
			{
			}

			/// <summary>
			/// Deserialization constructor; the base restores the stored integers.
			/// </summary>
			private HeaderSizeCollection(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// The header sizes. To get the header size for a column at index n, use the value at index n of the collection. To get the header size for a row at index n, use the value at index n+ColumnHeaderCount of the collection.
			/// </summary>
			/// <param name="index">The index.</param>
			/// <value>The size.</value>
			[ApiVersion("2.0")]
			public new int this[int index]
			{
				// Reads come straight from the base list, while writes are routed through the base
				// InternalSet.
				get { return base[index]; }
				set { InternalSet(index, value); }
			}

			/// <summary>
			/// Kept inside the assembly; SetHeadersCount uses it to drop trailing entries when an
			/// axis has fewer levels.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal new void RemoveRange(int index, int count)
			{
				InternalRemoveRange(index, count);
			}
		}

		/// <summary>
		/// Defines in what way the rows should be sorted.
		/// </summary>
		[ApiVersion("7.7.0")]
		[PersistenceVersion(26, 0)]
		[PersistenceCompatibilityTypeAdded(26, 0)]
		public enum SortMode
		{
			/// <summary>
			/// Sort only when the rows are leaf level.
			/// </summary>
			[ApiVersion("7.7.0")]
			Leaf,

			/// <summary>
			/// Sort globally when the rows are leaf or non leaf.
			/// </summary>
			[ApiVersion("7.7.0")]
			Global
		}

        #region Private constants

        /// <summary>
        /// Default CellWidth for a new plot.
        /// </summary>
        [NonSerialized]
		private const int ColumnDefaultWidth = 100;
		/// <summary>
		/// Size given to each row header width entry that the row-expression handler in
		/// DeclareInternalEventHandlers adds when the row expression gains levels.
		/// </summary>
		[NonSerialized]
		private const int ColumnHeaderDefaultWidth = 80;
		/// <summary>
		/// Text for empty value cells in new plots and in documents stored below persistence
		/// version 26, which had no EmptyCellText field.
		/// </summary>
		[NonSerialized]
		internal const string DefaultEmptyCellText = "-";

		#endregion

		#region Private fields

		/// <summary>
		/// Cell height starts at 13 in new plots; ResolveCompatibility also forces 13 when the
		/// IsPre65 compatibility item is present.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		private readonly UndoableProperty<int> cellHeight;
		/// <summary>
		/// Holds the lazily computed cell structure; it is NonSerialized and rebuilt by
		/// CellMapCompute whenever CellMapTrigger reports a change.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		[NonSerialized]
		private readonly RuntimeProperty<CrossTableCellMapRtp> cellMapRtp;
		private readonly UndoableProperty<int> cellWidth;
		/// <summary>
		/// Empty means the coloring is chosen per measure; otherwise it names an axis level whose
		/// values choose the coloring, as AvailableColorCategories shows.
		/// </summary>
		private readonly UndoableProperty<CategoryKey> colorCategory;
		private readonly ColoringCollection coloring;
		private readonly CategoricalAxis columnAxis;
		/// <summary>
		/// One entry per column header level, kept equal in count to the column expression's levels
		/// by SetColumnHeaderHeights.
		/// </summary>
		private readonly HeaderSizeCollection columnHeaderHeights;
		private readonly CrossTableSubtotalCollection columnSubtotals;
		private readonly UndoableProperty<CrossTableSubtotalsLayout> columnSubtotalsLayout;
		private readonly Formatting defaultFormatting;
		private readonly UndoableProperty<bool> exportDataEnabled;
		private readonly Formatting formatting;
		private readonly UndoableProperty<bool> formattingAxisIsSet;
		/// <summary>
		/// Cross reference to columnAxis, rowAxis or null, as picked by GuessFormattingAxis;
		/// formattingAxisLevel holds an expression index on that axis, not a hierarchy level.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<CategoricalAxis> formattingAxis;
		private readonly UndoableProperty<int> formattingAxisLevel;
		private readonly UndoableProperty<bool> indicateHiddenColumns;
		private readonly UndoableProperty<bool> indicateHiddenRows;
		private readonly ColorAxis measureAxis;
		private readonly CategoricalAxis rowAxis;
		/// <summary>
		/// One entry per row header level; resized by the row-expression handler in
		/// DeclareInternalEventHandlers.
		/// </summary>
		private readonly HeaderSizeCollection rowHeaderWidths;
		/// <summary>
		/// Stored as an int Point; InternalScrollPosition maps int.MaxValue to long.MaxValue on
		/// read and back on write.
		/// </summary>
		private readonly UndoableProperty<Point> scrollbarPosition;
		private readonly UndoableProperty<bool> showAxisSelectors;
		private readonly UndoableProperty<bool> showColumnGrandTotal;
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		private readonly UndoableProperty<bool> showGridlines;
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		private readonly UndoableProperty<bool> showRenderStatistics;
		private readonly UndoableProperty<bool> showRowGrandTotal;
		private readonly UndoableProperty<bool> showTopNColumns;
		private readonly UndoableProperty<bool> showTopNRows;
		private readonly UndoableProperty<CategoryKey> sortColumnsCategory;
		/// <summary>
		/// The runtime sort maps are never persisted; SortColumnsMapCompute and SortRowsMapCompute
		/// rebuild them from the current cell structure.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		[NonSerialized]
		private readonly RuntimeProperty<CrossTableSortMap> sortColumnsMap;
		private readonly UndoableProperty<SortOrder> sortColumnsOrder;
		private readonly UndoableProperty<CategoryKey> sortRowsCategory;
		[SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Standard initialization of NonSerialized fields.")]
		[NonSerialized]
		private readonly RuntimeProperty<CrossTableSortMap> sortRowsMap;
		private readonly UndoableProperty<SortOrder> sortRowsOrder;
		private readonly UndoableProperty<SortMode> sortRowsMode;
		private readonly UndoableProperty<int> topNColumnCount;
		private readonly UndoableProperty<int> topNRowCount;
		private readonly UndoableProperty<string> emptyCellText;
		/// <summary>
		/// Per-column widths keyed by column category; cleared whenever the column expression
		/// changes.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, int> columnWidths;
		/// <summary>
		/// Per-header style strings keyed by category; GetObjectData writes them as full
		/// dictionaries or as filtered JSON arrays depending on the persisting version.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, string> columnHeaderStyle;
		private readonly UndoableDictionary<CategoryKey, string> rowHeaderStyle;
		[NonSerialized]
		private readonly RuntimeProperty<ColumnHeaderRuntimeProperty> columHeaderRuntimeProperty;
		[NonSerialized]
		private readonly RuntimeProperty<RowHeaderRuntimeProperty> rowHeaderRuntimeProperty;
		/// <summary>
		/// Non-null only when top-N rows and global row sorting are both active, as decided in
		/// TopNGlobalSortMapCompute.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<CrossTableSortMap> topNGlobalSortMap;
		private readonly UndoableProperty<TableHeaderScrollBehavior> rowHeaderScroll;
		private readonly CrossTableTotals totals;

        #endregion

        #region Constructors
        /// <summary>
		/// The default constructor.
		/// </summary>
		private CrossTablePlot()
		{
			// Defaults for a new plot; the deserialization constructor sets the same fields, some
			// to other values when the stored document predates them.
			CreateProperty(PropertyNames.ShowGridlines, out showGridlines, true);
			CreateProperty(PropertyNames.ShowRenderStatistics, out showRenderStatistics, false);
			CreateProperty(PropertyNames.CellWidth, out cellWidth, ColumnDefaultWidth);
			CreateProperty(PropertyNames.CellHeight, out cellHeight, 13);
			CreateProperty(PropertyNames.ShowColumnGrandTotal, out showColumnGrandTotal, true);
			CreateProperty(PropertyNames.ShowRowGrandTotal, out showRowGrandTotal, true);
			CreateProperty(PropertyNames.ColumnSubtotalsLayout, out columnSubtotalsLayout, CrossTableSubtotalsLayout.After);
			// Read-only child nodes are created once and stay the same objects for the plot's
			// lifetime; only their contents change.
			CreateReadOnlyProperty(PrivatePropertyNames.ColumnHeaderHeights, new HeaderSizeCollection(), out columnHeaderHeights);
			CreateReadOnlyProperty(PrivatePropertyNames.RowHeaderWidths, new HeaderSizeCollection(), out rowHeaderWidths);
			CreateReadOnlyProperty(PrivatePropertyNames.ColumnSubtotals, new CrossTableSubtotalCollection(), out columnSubtotals);
			// Top-N counts start at 5 in new plots, while documents stored below version 8 get 0;
			// top-N is off in both cases.
			CreateProperty(PropertyNames.TopNRowCount, out topNRowCount, 5);
			CreateProperty(PropertyNames.TopNColumnCount, out topNColumnCount, 5);
			CreateProperty(PropertyNames.ShowTopNRows, out showTopNRows, false);
			CreateProperty(PropertyNames.ShowTopNColumns, out showTopNColumns, false);
			CreateProperty(PropertyNames.IndicateHiddenRows, out indicateHiddenRows, true);
			CreateProperty(PropertyNames.IndicateHiddenColumns, out indicateHiddenColumns, true);
			CreateProperty(PropertyNames.SortRowsCategory, out sortRowsCategory, null);
			CreateProperty(PropertyNames.SortRowsOrder, out sortRowsOrder, SortOrder.Ascending);
			CreateProperty(PropertyNames.SortColumnsCategory, out sortColumnsCategory, null);
			CreateProperty(PropertyNames.SortColumnsOrder, out sortColumnsOrder, SortOrder.Ascending);
			// The axis names Columns and Rows are the same strings ConfigurePlotData passes to
			// AddGrandTotalDefinition, and GetAxisConfiguration looks axes up by these names.
			CreateReadOnlyProperty(PrivatePropertyNames.ColumnAxis, new CategoricalAxis("Columns", AxisConfiguration.CategoricalAxis(true)), out columnAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.RowAxis, new CategoricalAxis("Rows", AxisConfiguration.CategoricalAxis(true)), out rowAxis);
			CreateProperty(PropertyNames.ColumnWidths, out columnWidths);
			CreateProperty(PropertyNames.ColumnHeaderStyle, out columnHeaderStyle);
			CreateProperty(PropertyNames.RowHeaderStyle, out rowHeaderStyle);
			CreateProperty(PropertyNames.EmptyCellText, out emptyCellText, DefaultEmptyCellText);
			CreateProperty(PropertyNames.SortRowsMode, out sortRowsMode, SortMode.Leaf);
			CreateProperty(PropertyNames.RowHeaderScroll, out rowHeaderScroll, TableHeaderScrollBehavior.Automatic);
			CreateReadOnlyProperty(PrivatePropertyNames.Totals, new CrossTableTotals(), out totals);
			// True here, so UpdateFormattingAxisWithGuess never guesses for a plot built from
			// scratch; documents below version 36 start false and get exactly one guess.
			CreateProperty(PropertyNames.FormattingAxisIsSet, out formattingAxisIsSet, true);
			CreateProperty(PropertyNames.FormattingAxis, out formattingAxis, null);
			CreateProperty(PropertyNames.FormattingAxisLevel, out formattingAxisLevel, 0);
			// Measures are continuous, may hold several expressions, and accept every data type
			// except complex ones.
			var measures = AxisConfiguration.ContinuousAxis();
			measures.SupportsMultipleExpressions = true;
			measures.SetSupportsAllDataTypesExceptComplex();
			CreateReadOnlyProperty(PrivatePropertyNames.MeasureAxis, new ColorAxis("Measures", measures), out measureAxis);
			CreateProperty(PropertyNames.ShowAxisSelectors, out showAxisSelectors, true);
			CreateProperty(PropertyNames.ExportDataEnabled, out exportDataEnabled, true);
			CreateReadOnlyProperty(PrivatePropertyNames.Formatting, new Formatting(), out formatting);
			CreateReadOnlyProperty(PrivatePropertyNames.DefaultFormatting, new Formatting(), out defaultFormatting);
			CreateProperty(PropertyNames.ScrollbarPosition, out scrollbarPosition, Point.Empty);
			CreateReadOnlyProperty(PrivatePropertyNames.Coloring, new ColoringCollection(), out coloring);
			CreateProperty(PropertyNames.ColorCategory, out colorCategory, CategoryKey.Empty);
			InitLegendItems();

			// Runtime properties and event relays are NonSerialized, so both constructors build
			// them here, after every property their triggers name already exists.
			InitRuntimeProperties(out cellMapRtp, out sortColumnsMap, out sortRowsMap, out columHeaderRuntimeProperty, out rowHeaderRuntimeProperty, out topNGlobalSortMap);

			// the default MeasureAxis legenditem is turned off
			MeasureAxis.LegendItem.Visible = false;
			
			// Gives a new plot one column header height entry even though the column expression is
			// still empty.
			SetColumnHeaderHeights();
		}
		
		private CrossTablePlot(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// version may be null; every check below is written as version != null &&
			// IsLessThan(n), so a null version takes the branches that read stored values, as for
			// a current document.
			var version = GetPersistedVersion(info, context, typeof(CrossTablePlot));

			// The table font is read first because the branch for documents below version 9
			// derives the header and totals fonts from it.
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableFont);

			DeserializeProperty(info, context, PropertyNames.ShowGridlines, out showGridlines);
			DeserializeProperty(info, context, PropertyNames.ShowRenderStatistics, out showRenderStatistics);
			DeserializeProperty(info, context, PropertyNames.CellWidth, out cellWidth);
			DeserializeProperty(info, context, PropertyNames.CellHeight, out cellHeight);
			DeserializeProperty(info, context, PropertyNames.ShowRowGrandTotal, out showRowGrandTotal);
			DeserializeProperty(info, context, PropertyNames.ShowColumnGrandTotal, out showColumnGrandTotal);
			DeserializeProperty(info, context, PropertyNames.ShowAxisSelectors, out showAxisSelectors);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnAxis, out columnAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, out rowAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.MeasureAxis, out measureAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnHeaderHeights, out columnHeaderHeights);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowHeaderWidths, out rowHeaderWidths);
			DeserializeProperty(info, context, PropertyNames.SortRowsCategory, out sortRowsCategory);
			DeserializeProperty(info, context, PropertyNames.SortRowsOrder, out sortRowsOrder);
			DeserializeProperty(info, context, PropertyNames.SortColumnsCategory, out sortColumnsCategory);
			DeserializeProperty(info, context, PropertyNames.SortColumnsOrder, out sortColumnsOrder);
			
			DeserializeProperty(info, context, PropertyNames.ExportDataEnabled, out exportDataEnabled);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, out formatting);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, out defaultFormatting);
			DeserializeProperty(info, context, PropertyNames.ScrollbarPosition, out scrollbarPosition);

			// Below version 6 no coloring collection was stored: an empty one is created and the
			// stored ShowContinuousColor flag is kept as a compatibility item under that
			// property's name.
			if (version != null && version.IsLessThan(6))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.Coloring, new ColoringCollection(), out coloring);
				CreateProperty(PropertyNames.ColorCategory, out colorCategory, CategoryKey.Empty);
				AddCompatibilityItem(
					context,
					PropertyNames.ShowContinuousColor.Internals.Name,
					info.GetBoolean(PropertyNames.ShowContinuousColor.Internals.Name));
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, out coloring);
				DeserializeProperty(info, context, PropertyNames.ColorCategory, out colorCategory);
			}

			// Below version 8 subtotals, subtotal layout, top-N and hidden-level indicators get
			// defaults; TopN counts are 0 here against 5 in the default constructor.
			if (version != null && version.IsLessThan(8))
			{
				CreateReadOnlyProperty(PrivatePropertyNames.ColumnSubtotals, new CrossTableSubtotalCollection(), out columnSubtotals);
				CreateProperty(PropertyNames.ColumnSubtotalsLayout, out columnSubtotalsLayout, CrossTableSubtotalsLayout.After);
				CreateProperty(PropertyNames.TopNRowCount, out topNRowCount, 0);
				CreateProperty(PropertyNames.TopNColumnCount, out topNColumnCount, 0);
				CreateProperty(PropertyNames.ShowTopNRows, out showTopNRows, false);
				CreateProperty(PropertyNames.ShowTopNColumns, out showTopNColumns, false);
 				CreateProperty(PropertyNames.IndicateHiddenColumns, out indicateHiddenColumns, true);
 				CreateProperty(PropertyNames.IndicateHiddenRows, out indicateHiddenRows, true);

				// Reached only with a non-null version below 8; documents at version 7 stored
				// ShowColumnSubtotals, and ResolveCompatibility turns a true value into a callback
				// that shows all subtotals.
				if (!version.IsLessThan(7))
				{
					var name = PropertyNames.ShowColumnSubtotals.Internals.Name;
					var value = info.GetBoolean(name);
					AddCompatibilityItem(context, name, value);
				}
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnSubtotals, out columnSubtotals);
				DeserializeProperty(info, context, PropertyNames.ColumnSubtotalsLayout, out columnSubtotalsLayout);
				DeserializeProperty(info, context, PropertyNames.TopNRowCount, out topNRowCount);
				DeserializeProperty(info, context, PropertyNames.TopNColumnCount, out topNColumnCount);
				DeserializeProperty(info, context, PropertyNames.ShowTopNRows, out showTopNRows);
				DeserializeProperty(info, context, PropertyNames.ShowTopNColumns, out showTopNColumns);
 				DeserializeProperty(info, context, PropertyNames.IndicateHiddenColumns, out indicateHiddenColumns);
 				DeserializeProperty(info, context, PropertyNames.IndicateHiddenRows, out indicateHiddenRows);
 			}

			if (version != null && version.IsLessThan(9))
			{
				// With no stored table font the default FontInfo is used; header and totals fonts
				// both become its bold variant.
				var tableFont = GetNullableProperty((FontPropertyName)PropertyNames.TableFont) ?? default(FontInfo);
				var headerFont = tableFont.SetBold(true);
				// The discard takes the property holder because these fonts are reached through
				// their property names rather than fields.
				CreateProperty(PropertyNames.TableHeaderFont, out UndoableProperty<FontInfo> _, headerFont);
				CreateProperty(PropertyNames.TableTotalsFont, out UndoableProperty<FontInfo> _, headerFont);
			}
			else
			{
				DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableHeaderFont);
				DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableTotalsFont);
			}

			if (version != null && version.IsLessThan(14))
			{
				// Marks documents below version 14; ResolveCompatibility then resets the cell
				// height to 13 and enables complex values on the row and column axes.
				AddCompatibilityItem(context, "IsPre65", true);
            }

			if (version != null && version.IsLessThan(24))
			{
				// Documents below version 24 get empty width and header style dictionaries.
				CreateProperty(PropertyNames.ColumnWidths, out columnWidths);
				CreateProperty(PropertyNames.ColumnHeaderStyle, out columnHeaderStyle);
				CreateProperty(PropertyNames.RowHeaderStyle, out rowHeaderStyle);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ColumnWidths, out columnWidths);
				DeserializeProperty(info, context, PropertyNames.ColumnHeaderStyle, out columnHeaderStyle);
				DeserializeProperty(info, context, PropertyNames.RowHeaderStyle, out rowHeaderStyle);
			}

			if (version != null && version.IsLessThan(26))
			{
				// Below version 26 the empty-cell text is the dash constant and rows sort per
				// leaf.
				CreateProperty(PropertyNames.EmptyCellText, out emptyCellText, DefaultEmptyCellText);
				CreateProperty(PropertyNames.SortRowsMode, out sortRowsMode, SortMode.Leaf);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.EmptyCellText, out emptyCellText);
				DeserializeProperty(info, context, PropertyNames.SortRowsMode, out sortRowsMode);
			}

			if (version != null && version.IsLessThan(31))
			{
				// Below version 31 row header scrolling is Automatic.
				CreateProperty(PropertyNames.RowHeaderScroll, out rowHeaderScroll, TableHeaderScrollBehavior.Automatic);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.RowHeaderScroll, out rowHeaderScroll);
			}

			if (version != null && version.IsLessThan(32))
			{
				// Below version 32 a fresh totals node is created.
				CreateReadOnlyProperty(PrivatePropertyNames.Totals, new CrossTableTotals(), out totals);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Totals, out totals);
			}

			if (version != null && version.IsLessThan(36))
			{
				// new formatting hosts are added the first time this is plot is opened
				CreateProperty(PropertyNames.FormattingAxisIsSet, out formattingAxisIsSet, false);
				CreateProperty(PropertyNames.FormattingAxis, out formattingAxis, null);
				CreateProperty(PropertyNames.FormattingAxisLevel, out formattingAxisLevel, 0);
            }
			else
			{
				// Documents at version 36 or later keep their stored guess state, so no new guess
				// is made for them.
				DeserializeProperty(info, context, PropertyNames.FormattingAxisIsSet, out formattingAxisIsSet);
				DeserializeProperty(info, context, PropertyNames.FormattingAxis, out formattingAxis);
				DeserializeProperty(info, context, PropertyNames.FormattingAxisLevel, out formattingAxisLevel);
            }

			// Same runtime-property setup as the default constructor, since none of these are read
			// from the stream.
			InitRuntimeProperties(out cellMapRtp, out sortColumnsMap, out sortRowsMap, out columHeaderRuntimeProperty, out rowHeaderRuntimeProperty, out topNGlobalSortMap);
		}

		#endregion
		#region Public properties

		/// <summary>
		/// Invariant keeper for columnHeaderHeights: resizes it to the number of column header
		/// levels, adding entries of -1. Example: one plain column and one hierarchy pruned at
		/// level 1 count 1 + 2 = 3 levels, so the list becomes three long; an empty expression
		/// counts 0, raised to 1.
		/// </summary>
		private void SetColumnHeaderHeights()
		{
			var count = ExpressionLevelCount(columnAxis.PlotExpression, Data.DataTableReference);
			count = count == 0 ? 1 : count; // There should always be at least one header.
			SetHeadersCount(columnHeaderHeights, count, -1);
		}

		/// <summary>
		/// Converts between the int Point store and 64-bit pixel coordinates; int.MaxValue is a
		/// sentinel both ways, so a stored X of int.MaxValue reads as long.MaxValue and setting
		/// long.MaxValue stores int.MaxValue.
		/// </summary>
		internal override PixelPoint InternalScrollPosition
		{
			get
			{
				var position = scrollbarPosition.Value;
				long x = position.X == int.MaxValue ? long.MaxValue : position.X;
				long y = position.Y == int.MaxValue ? long.MaxValue : position.Y;
				return new PixelPoint(x, y);
			}
			set
			{
				// Negative coordinates throw before anything is stored.
				if (value.X < 0L || value.Y < 0L)
				{
					throw new ArgumentOutOfRangeException("value", Resources.CrossTablePlotArgumentOutOfRangeExceptionScrollbarPosition);
				}
				// Any value other than the sentinel is cast straight to int.
				int x = value.X == long.MaxValue ? int.MaxValue : (int)value.X;
				int y = value.Y == long.MaxValue ? int.MaxValue : (int)value.Y;
				scrollbarPosition.Value = new Point(x, y);
			}
		}

		/// <summary>
		/// Gets or sets the height of a cell in the CrossTable that is not part of a row header or column header.
		/// </summary>
		/// <value>The height of the cell.</value>
		[ApiVersion("2.0")]
		public int CellHeight
		{
			[ApiVersion("2.0")]
			get { return cellHeight.Value; }
			[ApiVersion("2.0")]
			set { cellHeight.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets the width of a cell in the CrossTable that is not part of a row header or column header.
		/// </summary>
		/// <value>The width of the cell.</value>
		[ApiVersion("2.0")]
		public int CellWidth
		{
			[ApiVersion("2.0")]
			get { return cellWidth.Value; }
			[ApiVersion("2.0")]
			set { cellWidth.Value = value; }
		}

		/// <summary>
		/// Gets the CrossTable column and row total calculation information.
		/// </summary>
		[ApiVersion("7.11.0")]
		public CrossTableTotals Totals
		{
			[ApiVersion("7.11.0")]
			get { return totals; }
		}

		/// <summary>
		/// Gets or sets the string displayed in empty cells in the CrossTable.
		/// </summary>
		[ApiVersion("7.7.0")]
		public string EmptyCellText
		{
			[ApiVersion("7.7.0")]
			get { return emptyCellText.Value; }
			[ApiVersion("7.7.0")]
			set { emptyCellText.Value = value; }
		}

		/// <summary>
		/// Gets or sets which property category the colors are computed from.
		/// <para>
		/// From a <see cref="CrossTablePlot"/> one colorvalue is per default mapped against
		/// every column that is selected in the <see cref="CategoricalAxis.PlotExpression">row category axis</see>,
		/// thus one color for every column for every measurement in the <see cref="MeasureAxis">measure axis</see>.
		/// By setting this property one color can be mapped against every measure that is picked on the axis instead.
		/// </para><para>
		/// By selecting correct property to split the rows by, you define how the rows are aggregated.
		/// For example, if having columns with a few categories, and having a lot of rows you
		/// now have a large amount of colorscales that needs to be defined. By splitting the rows
		/// based on a category column, only the categories will be used to color the cells.
		/// </para>
		/// <para>
		/// The split category should come from the axis expression.</para>
		/// <seealso cref="CrossTableExpressionColumn"/>
		/// <para><see cref="PropertyNames.ColorCategory"/> is the property name for this property.</para>
		/// </summary>
		/// <value>The color category.</value>
		/// <seealso cref="Elteno.Dxp.Application.Visuals.Components"/>
		[ApiVersion("3.1.0")]
		public CategoryKey ColorCategory
		{
			// Setting stores the key as given; UpdateColorCategory later resets it to Empty when
			// the data configuration changes and the key matches neither axis, or the measure axis
			// stops having exactly one expression.
			[ApiVersion("3.1.0")]
			get { return colorCategory.Value; }
			[ApiVersion("3.1.0")]
			set { colorCategory.Value = value; }
		}

		/// <summary>
		/// Gets the coloring based on the <see cref="MeasureAxis"/>.
		/// </summary>
		/// <value>The ColorRules.</value>
		[ApiVersion("3.1.0")]
		public ColoringCollection Colorings
		{
			[ApiVersion("3.1.0")]
			get { return coloring; }
		}

		/// <summary>
		/// Gets the column axis.
		/// </summary>
		/// <value>The column axis.</value>
		[ApiVersion("2.0")]
		public CategoricalAxisBase ColumnAxis
		{
			[ApiVersion("2.0")]
			get { return columnAxis; }
		}

		/// <summary>
		/// Returns the concrete axis type for callers inside the assembly, while the public
		/// ColumnAxis exposes only CategoricalAxisBase.
		/// </summary>
		internal CategoricalAxis GetColumnAxis()
		{
			return columnAxis;
		}

		internal CategoricalAxis GetRowAxis()
		{
			return rowAxis;
		}

		/// <summary>
		/// Contains the height of the different levels of the column header.
		/// This can be controlled by CrossTableLayout.FitColumnHeaders.
		/// </summary>
		/// <value>The height of the header.</value>
		[ApiVersion("2.0")]
		public HeaderSizeCollection ColumnHeaderHeights
		{
			[ApiVersion("2.0")]
			get
			{
				// Forces the SetColumnHeaderHeights invariant keeper to be up to date first, so
				// callers never see a list whose length lags behind a changed column expression.
				EnsureInvariantHolds(PrivatePropertyNames.ColumnHeaderHeights);
				return columnHeaderHeights;
			}
		}

		/// <summary>
		/// Configuration of the labels on the column axis. 
		/// </summary>
		[ApiVersion("6.5.0")]
		public ScaleLabels ColumnLabels
		{
			[ApiVersion("6.5.0")]
			get { return columnAxis.Labels; }
		}

		/// <summary>
		/// Collection of subtotal information for the column axis.
		/// </summary>
		[ApiVersion("3.3.0")]
		public CrossTableSubtotalCollection ColumnSubtotals
		{
			[ApiVersion("3.3.0")]
			get { return columnSubtotals; }
		}

		/// <summary>
		/// Gets or sets the layout for column subtotals.
		/// </summary>
		[ApiVersion("3.3.0")]
		public CrossTableSubtotalsLayout ColumnSubtotalsLayout
		{
			[ApiVersion("3.3.0")]
			get { return columnSubtotalsLayout.Value; }
			[ApiVersion("3.3.0")]
			set { columnSubtotalsLayout.Value = value; }
		}

		/// <summary>
		/// Enables or disables possibility to export data from the CrossTable visualization.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool ExportDataEnabled
		{
			[ApiVersion("2.2.0")]
			get { return exportDataEnabled.Value; }
			[ApiVersion("2.2.0")]
			set { exportDataEnabled.Value = value; }
		}

		/// <summary>
		/// Gets the object containing visualization formatting.
		/// </summary>
		[ApiVersion("2.2.0")]
		public Formatting Formatting
		{
			// Routes through the explicit IFormattingHost implementation, which returns the
			// formatting child node.
			[ApiVersion("2.2.0")]
			get { return ((IFormattingHost) this).Formatting; }
		}

		/// <summary>
		/// Gets or sets whether hidden column levels in collapsed columns can be identified with a triangle next to the column header cell.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool IndicateHiddenColumns
		{
			[ApiVersion("3.3.0")]
			get { return indicateHiddenColumns.Value; }
			[ApiVersion("3.3.0")]
			set { indicateHiddenColumns.Value = value; }
		}

		/// <summary>
		/// Gets or sets whether hidden row levels in collapsed rows can be identified with a triangle next to the row header cell.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool IndicateHiddenRows
		{
			[ApiVersion("3.3.0")]
			get { return indicateHiddenRows.Value; }
			[ApiVersion("3.3.0")]
			set { indicateHiddenRows.Value = value; }
		}

		internal bool ShowHiddenRows
		{
			// Hidden-row indicators show only when requested and rows are not globally sorted:
			// IndicateHiddenRows true with SortRowsCategory set and mode Global gives false, and
			// the same with mode Leaf gives true.
			get { return IndicateHiddenRows && (SortRowsCategory == null || SortRowsMode != SortMode.Global); } 
		}

		/// <summary>
		/// Gets or sets how the rows should be sorted.
		/// </summary>
		[ApiVersion("7.7.0")]
		public SortMode SortRowsMode
		{
			[ApiVersion("7.7.0")]
			get { return sortRowsMode.Value; }
			[ApiVersion("7.7.0")]
			set { sortRowsMode.Value = value; }
		}

		/// <summary>
		/// Gets the measure axis.
		/// </summary>
		/// <value>The measure axis.</value>
		[ApiVersion("2.0")]
		public ColorAxis MeasureAxis
		{
			[ApiVersion("2.0")]
			get { return measureAxis; }
		}

		/// <summary>
		/// Gets the row axis.
		/// </summary>
		/// <value>The row axis.</value>
		[ApiVersion("2.0")]
		public CategoricalAxisBase RowAxis
		{
			[ApiVersion("2.0")]
			get { return rowAxis; }
		}

		/// <summary>
		/// Contains the width of the different levels of the row header.
		/// This can be controlled by CrossTableLayout.FitRowHeaders.
		/// </summary>
		/// <value>The width of the header.</value>
		[ApiVersion("2.0")]
		public HeaderSizeCollection RowHeaderWidths
		{
			[ApiVersion("2.0")]
			get { return rowHeaderWidths; }
		}

		/// <summary>
		/// Configuration of the labels on the row axis. 
		/// </summary>
		[ApiVersion("6.5.0")]
		public ScaleLabels RowLabels
		{
			[ApiVersion("6.5.0")]
			get { return rowAxis.Labels; }
		}

		/// <summary>
		/// Determines whether the axis selectors for the axes are visible (<value>true</value>)
		/// or not (<value>false</value>). Only applicable for axes expanded in the legend.
		/// </summary>
		/// <value><value>true</value> if the axis selectors is shown; otherwise, <value>false</value>.</value>
		[ApiVersion("2.0")]
		public bool ShowAxisSelectors
		{
			[ApiVersion("2.0")]
			get { return showAxisSelectors.Value; }
			[ApiVersion("2.0")]
			set { showAxisSelectors.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show or hide the totals for columns in a CrossTable.
		/// </summary>
		/// <value><value>true</value> if column grand totals shold be shown otherwise, <value>false</value>.</value>
		[ApiVersion("2.0")]
		public bool ShowColumnGrandTotal
		{
			[ApiVersion("2.0")]
			get { return showColumnGrandTotal.Value; }
			[ApiVersion("2.0")]
			set { showColumnGrandTotal.Value = value; }
		}

		/// <summary>
		/// Determines whether the column subtotal headers are visible (<value>true</value>)
		/// or not (<value>false</value>).
		/// </summary>
		[ApiVersion("3.2.0")]
		[Obsolete("Use the property ColumnSubtotals to handle column subtotals.")]
		public bool ShowColumnSubtotals
		{
			// True only when every subtotal is visible; setting true or false shows or hides all
			// of them at once.
			[ApiVersion("3.2.0")]
			get { return ColumnSubtotals.IsAllVisible(); }
			[ApiVersion("3.2.0")]
			set
			{
				if (value)
				{
					ColumnSubtotals.ShowAll();
				}
				else
				{
					ColumnSubtotals.HideAll();
				}
			}
		}

		/// <summary>
		/// Determines whether continuous colors are used (<value>true</value>) or not (<value>false</value>).
		/// </summary>
		/// <value><value>true</value> if continuous colors are used; otherwise, <value>false</value>.</value>
		[ApiVersion("2.0")]
		public bool ShowContinuousColor
		{
			// True only when a default numeric coloring exists and has a continuous color rule.
			[ApiVersion("2.0")]
			get { return Colorings.DefaultNumericReference != null && Colorings.DefaultNumericReference.GetContinuousColorRule() != null; }
			[ApiVersion("2.0")]
			set
			{
				// An unchanged value returns without opening a transaction.
				if (ShowContinuousColor == value)
				{
					return;
				}
				Transactions.ExecuteTransaction(() =>
					{
						if (value)
						{
							// SetDefaultColoring creates the default numeric coloring if needed
							// and adds a gradient only when it has no continuous rule yet.
							SetDefaultColoring();
						}
						// It should be OK to remove the ContinuousColorRule of DefaultNumericReference
						// even if the node reference is owned by another coloring as a default reference.
						// The internal logic in the Coloring is well aware of this.
						else if (Colorings.DefaultNumericReference != null)
						{
							var continuousColor = Colorings.DefaultNumericReference.GetContinuousColorRule();
							if (continuousColor != null)
							{
								Colorings.DefaultNumericReference.Remove(continuousColor);
							}
						}
						// The legend item follows the value; the handlers in
						// DeclareInternalEventHandlers then copy it onto the measure axis legend
						// item.
						Colorings.LegendItem.Visible = value;
					});
			}
		}

		/// <summary>
		/// Determines whether gridlines is shown for column headers in a CrossTable visualization.
		/// </summary>
		/// <value><value>true</value> if gridlines are shown; otherwise, <value>false</value>.</value>
		[ApiVersion("2.0")]
		public bool ShowGridlines
		{
			[ApiVersion("2.0")]
			get { return showGridlines.Value; }
			[ApiVersion("2.0")]
			set { showGridlines.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show or hide the totals for rows in a CrossTable.
		/// </summary>
		/// <value><value>true</value> if row grand totals shold be shown otherwise, <value>false</value>.</value>
		[ApiVersion("2.0")]
		public bool ShowRowGrandTotal
		{
			[ApiVersion("2.0")]
			get { return showRowGrandTotal.Value; }
			[ApiVersion("2.0")]
			set { showRowGrandTotal.Value = value; }
		}

		/// <summary>
		/// Determines whether or not limitation of the number of columns that are displayed is
		/// active. The maximum number of columns that are displayed is determined by the <see
		/// cref="TopNColumnCount"/> property.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool ShowTopNColumns
		{
			[ApiVersion("3.3.0")]
			get { return showTopNColumns.Value; }
			[ApiVersion("3.3.0")]
			set { showTopNColumns.Value = value; }
		}

		/// <summary>
		/// Determines whether or not limitation of the number of rows that are displayed is active.
		/// The maximum number of rows that are displayed is determined by the
		/// <see cref="TopNRowCount"/> property.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool ShowTopNRows
		{
			[ApiVersion("3.3.0")]
			get { return showTopNRows.Value; }
			[ApiVersion("3.3.0")]
			set { showTopNRows.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets the category which the columns should be sorted by.
		/// The category should be based on a measure column or expression used in the <see cref="MeasureAxis"/>>.
		/// </summary>
		/// <value>The category to sort the columns by.</value>
		[ApiVersion("2.1.0")]
		public CategoryKey SortColumnsCategory
		{
			[ApiVersion("2.1.0")]
			get { return sortColumnsCategory.Value; }
			[ApiVersion("2.1.0")]
			set { sortColumnsCategory.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets if the columns should be sorted in ascending or descending order.
		/// </summary>
		/// <value>The order to sort the columns by.</value>
		[ApiVersion("2.1.0")]
		public SortOrder SortColumnsOrder
		{
			[ApiVersion("2.1.0")]
			get { return sortColumnsOrder.Value; }
			[ApiVersion("2.1.0")]
			set { sortColumnsOrder.Value = value; }
		}

        /// <summary>
        /// Gets or sets the category which the rows should be sorted by.
        /// The category should be based on a measure column or expression used in the
        /// <see cref="MeasureAxis"/>>.
        /// </summary>
        /// <value>The category to sort the rows by.</value>
        [ApiVersion("2.1.0")]
		public CategoryKey SortRowsCategory
		{
			[ApiVersion("2.1.0")]
			get { return sortRowsCategory.Value; }
			[ApiVersion("2.1.0")]
			set { sortRowsCategory.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets if the rows should be sorted in ascending or descending order.
		/// </summary>
		/// <value>The order type.</value>
		[ApiVersion("2.1.0")]
		public SortOrder SortRowsOrder
		{
			[ApiVersion("2.1.0")]
			get { return sortRowsOrder.Value; }
			[ApiVersion("2.1.0")]
			set { sortRowsOrder.Value = value; }
		}

		/// <summary>
		/// Gets or sets the font used for the cells inside the cross table.
		/// </summary>
		/// <value>The cross table font.</value>
		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use TableFontMetadata instead.")]
		public Font TableFont
		{
			// Goes through the SfFont property, which reads the resolved TableFontMetadata rather
			// than the raw stored value.
			[ApiVersion("2.0")]
			get { return TableFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("2.0")]
			set { TableFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the font used for the cells inside the cross table.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata TableFontMetadata
		{
			// Resolves the font with GetFontInfo for the TableFont property at the tabular-content
			// table-cell path, then converts it to metadata.
			[ApiVersion("12.5.0")]
			get { return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.TableFont, ContainmentModel.TabularContent, ContainmentModel.TableCell).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set
			{
				// Null throws; otherwise a FontInfo is stored in the nullable TableFont property.
				Robustness.ValidateArgumentNotNull("value", value);
				TableFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableFontInternal
		{
			// Round-trips through the resolved metadata and returns a cached font for it.
			get { return TableFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				TableFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Gets or sets the font used for the headers in the cross table.
		/// </summary>
		/// <value>The cross table header font.</value>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use TableHeaderFontMetadata instead.")]
		public Font TableHeaderFont
		{
			[ApiVersion("4.0.0")]
			get { return TableHeaderFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("4.0.0")]
			set { TableHeaderFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the font used for the headers in the cross table.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata TableHeaderFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				// The path gets the column-header class, so rules for column header cells, such as
				// those GetFontOverrideRules writes for table-cell.column-header, take part in the
				// lookup.
				var box = Box.CreatePath(ContainmentModel.TableCell[ContainmentModel.TabularContent], this);
				box.AddClass("column-header");
				return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.TableHeaderFont, box).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				TableHeaderFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableHeaderFontInternal
		{
			get { return TableHeaderFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				TableHeaderFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Gets or sets the font used for the totals in the cross table.
		/// </summary>
		/// <value>The cross table totals font.</value>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use TableTotalsFontMetadata instead.")]
		public Font TableTotalsFont
		{
			[ApiVersion("4.0.0")]
			get { return TableTotalsFontInternal.ConvertToSystemDrawing(); }
			[ApiVersion("4.0.0")]
			set { TableTotalsFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Gets or sets the font used for the totals in the cross table.
		/// </summary>
		[ApiVersion("12.5.0")]
		public FontMetadata TableTotalsFontMetadata
		{
			// Resolved at the same table-cell path as the table font, with no extra class.
			[ApiVersion("12.5.0")]
			get { return FontPropertyNameExtensions.GetFontInfo(this, PropertyNames.TableTotalsFont, ContainmentModel.TabularContent, ContainmentModel.TableCell).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				TableTotalsFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableTotalsFontInternal
		{
			get { return TableTotalsFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				TableTotalsFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Gets or sets how many columns to display at maximum. The measurement axis
		/// determines the order in which columns are included.
		/// </summary>
		/// <value>The column count.</value>
		[ApiVersion("3.3.0")]
		public int TopNColumnCount
		{
			[ApiVersion("3.3.0")]
			get { return topNColumnCount.Value; }
			[ApiVersion("3.3.0")]
			set
			{
				// Zero is accepted; a negative count throws before the value is stored.
				Robustness.ValidateArgumentNotNegative("value", value);
				topNColumnCount.Value = value;
			}
		}
		
		/// <summary>
		/// Gets or sets how many rows to display at maximum. The measurement axis
		/// determines the order in which rows are included per default, but if a sorting category
		/// <see cref="SortRowsCategory">has been set</see> the sort order is used instead.
		/// </summary>
		/// <value>The row count.</value>
		[ApiVersion("3.3.0")]
		public int TopNRowCount
		{
			[ApiVersion("3.3.0")]
			get { return topNRowCount.Value; }
			[ApiVersion("3.3.0")]
			set
			{
				// Same non-negative check as TopNColumnCount.
				Robustness.ValidateArgumentNotNegative("value", value);
				topNRowCount.Value = value;
			}
		}

		/// <summary>
		/// Controls the behavior of the header width when scrolling the table. The automatic mode means that tables smaller than 1000 rows and 50 columns will be scrolled at the same time, otherwise the header is frozen.
		/// </summary>
		[ApiVersion("7.10.0")]
		public TableHeaderScrollBehavior RowHeaderScroll
		{
			[ApiVersion("7.10.0")]
			get { return rowHeaderScroll.Value; }
			[ApiVersion("7.10.0")]
			set { rowHeaderScroll.Value = value; }
		}

		#endregion
		#region Public methods

		[ApiVersion("3.0.0")]
		public TableLayout CreateLayout()
		{
			return new CrossTableLayout(this);
		}
		
		/// <summary>
		/// Writes the current contents of the Cross Table into an output stream. This is similar to how tables are exported into Excel.
		/// </summary>
		/// <param name="writer">The <see cref="TextWriter"/> to write the contents into.</param>
		[ApiVersion("2.0.3")]
		public void ExportText(TextWriter writer)
		{
			Robustness.ValidateArgumentNotNull("writer", writer);

			// colCount decides where delimiters go: a cell gets a trailing tab unless it sits in
			// the last column, whether or not another cell follows on that row.
			int colCount = CellMap.ColCount;
			const char delimiter = '\t';
			// ExcelFormatter wraps the invariant string formatter with the tab delimiter, so each
			// cell text is formatted for tab-separated output.
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, delimiter);
			// row starts at 0, so the first row gets no leading line break and each later change
			// of row writes one CRLF. Example: a 2 by 3 map gives a TAB b TAB c CRLF d TAB e TAB f
			// CRLF.
			int row = 0;
			var rowHasCell = false;
			foreach (var cellStruct in GetCells())
			{
				if (cellStruct.Row != row)
				{
					row = cellStruct.Row;
					writer.Write("\r\n");
				}
				var cr = cellStruct.CrossTableCell;
				rowHasCell = true;
				writer.Write(formatter.Format(cr.Value));
				if (cellStruct.Column + 1 < colCount)
				{
					writer.Write(delimiter);
				}
			}
			// The final CRLF is written only when some cell was seen, so an empty cell map writes
			// nothing.
			if (rowHasCell)
			{
				writer.Write("\r\n");
			}
			// Flushes without closing the writer, which belongs to the caller.
			writer.Flush();
		}

		void IExportableTabularVisualization.ExportDataByTypeIdentifier(Elteno.Dxp.Framework.DocumentModel.TypeIdentifier typeIdentifier, Stream outputStream, bool useInvariantFormatter, bool onlyMarked)
		{
			// Only the spreadsheet data writer is accepted; any other type identifier throws a
			// not-supported exception before the stream is checked.
			if (typeIdentifier != DataWriterTypeIdentifiers.SpreadsheetDataWriter)
			{
				throw ExceptionHelper.NotSupported("The DataWriter TypeIdentifier {0} is not implemented ", typeIdentifier.DisplayName);
			}
			Robustness.ValidateArgumentNotNull("outputStream", outputStream);

			int colCount = CellMap.ColCount;
			const char delimiter = '\t';
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, delimiter);
			// Text is encoded as UTF-16; the writer is flushed at the end but not disposed, so
			// outputStream stays open afterwards.
			StreamWriter writer = new StreamWriter(outputStream, Encoding.Unicode);
			int row = 0;
			var rowHasCell = false;
			foreach (var cellStruct in GetCells())
			{
				if (cellStruct.Row != row)
				{
					row = cellStruct.Row;
					writer.Write("\r\n");
				}
				var cr = cellStruct.CrossTableCell;

				rowHasCell = true;
				// With the invariant option a cell with a valid data value writes that value's
				// ToString, a cell without a data value falls back to its displayed text, and a
				// cell whose data value is not valid writes nothing but still gets its delimiter.
				if (useInvariantFormatter)
				{
					var dataValue = cr.DataValue;
					if (dataValue == null)
					{
						writer.Write(formatter.Format(cr.Value));
					}
					else if (dataValue.HasValidValue)
					{
						writer.Write(formatter.Format(dataValue.ValidValue.ToString()));
					}
				}
				else
				{
					writer.Write(formatter.Format(cr.Value));
				}
				if (cellStruct.Column + 1 < colCount)
				{
					writer.Write(delimiter);
				}
			}
			if (rowHasCell)
			{
				writer.Write("\r\n");
			}
			writer.Flush();
		}
		
		#endregion
		
		#region IFormattingHost Members

		/// <summary>
		/// Looks for a formatter shared by every measure that uses this coloring: the first match
		/// sets the formatter and its list of lossless cast types, later matches keep the formatter
		/// only if equal and intersect the type lists. Example: two matches with different
		/// formatters leave the formatter null, so the first common type's formatter is returned,
		/// or null if no type is common.
		/// </summary>
		IDataFormatter IColoringHost.GetFormatterForColoring(Coloring coloring)
		{
			if (PlotDataModel.HasEmptyView)
			{
				return null;
			}
			if (MeasureAxis.PlotExpression.IsEmpty)
			{
				return null;
			}

			IDataFormatter formatter = null;
			IList<DataType> dataTypes = null;
			var first = true;
			foreach (var expression in MeasureAxis.PlotExpression.AxisExpressions)
			{
				var name = expression.GetDisplayName(null);
				var ck = new CategoryKey(name);
				// Measures whose category maps to another coloring, or to none, are skipped.
				if (Colorings.GetColoringForCategory(ck)?.Equals(coloring) ?? false)
				{
					// A coloring with a color-by expression is formatted from that expression's
					// view column rather than the measure column.
					var columName = coloring.HasColorByOtherExpression
						                ? coloring.ColorByOther.PlotViewColumnName
						                : PlotDataModel.GetPlotViewColumnNameFromDisplayName(name);

					DataView2WithHierarchies dataView = PlotDataModel.View;
					// Without a view nothing is recorded for this measure, and with no recorded
					// match at all the method returns null.
					if(dataView != null)
                    {
						var col = ((DataView2)dataView).GetColumn(columName);

						if (first)
						{
							formatter = col.Properties.Formatter;
							dataTypes = col.Properties.DataType.CastsWithoutLossOfRange;
							first = false;
						}
						else
						{
							formatter = formatter != null && formatter.Equals(col.Properties.Formatter) ? formatter : null;
							var otherTypes = col.Properties.DataType.CastsWithoutLossOfRange;
							dataTypes = dataTypes.Where(type => otherTypes.Contains(type)).ToList();
						}
					}
				}
			}
			if (formatter != null)
			{
				return formatter;
			}
			if (dataTypes != null && dataTypes.Count > 0)
			{
				return dataTypes[0].Formatter;
			}
			return null;
		}

		Formatting IFormattingHost.DefaultFormatting
		{
			get { return defaultFormatting; }
		}

		bool IExportableTabularVisualization.EnableDataExport
		{
			get { return ExportDataEnabled; }
		}

		Formatting IFormattingHost.Formatting
		{
			get { return formatting; }
		}

		#endregion

		#region IColorValueFormatter_OBSOLETE Members

		/// <summary>
		/// Range of color values over all numeric measures; both ends must exist and convert to
		/// double, otherwise the range is 0 to 0.
		/// </summary>
		Range IColorValueFormatter_OBSOLETE.NumericRange
		{
			get
			{
				object colormin = ColorMinValue;
				object colormax = ColorMaxValue;
				double min;
				double max;
				if (colormin != null && colormax != null
					&& DataType.TryConvertToNumeric(colormin, out min) && DataType.TryConvertToNumeric(colormax, out max))
				{
					return new Range(min, max);
				}
				else
				{
					return new Range(0, 0);
				}
			}
		}
		
		System.Type IColorValueFormatter_OBSOLETE.GetRepresentationType()
		{
			// Representation type of the shared formatting column, or Real's when measures have no
			// numeric column or their numeric columns disagree on formatters.
			IDataColumn valuesColumn = GetColorValueFormattingColumn();
			if (valuesColumn != null)
			{
				return valuesColumn.RowValues.DataType.RepresentationType;
			}
			else
			{
				return DataType.Real.RepresentationType;
			}
		}
		
		/// <summary>
		/// Returns the first numeric measure column, but only if every numeric measure column uses
		/// an equal formatter; an empty view, no measure columns, no numeric ones or differing
		/// formatters give null. Example: Integer A, Text B and Real C with equal formatters on A
		/// and C give A, and B is ignored.
		/// </summary>
		private IDataColumn GetColorValueFormattingColumn()
		{
			IDataColumn col = null;
			if (PlotDataModel.HasEmptyView)
			{
				return null;
			}
			var columns = GetMeasureColumns();
			if (columns.Count > 0)
			{
				if (columns.Any(c => c.Properties.DataType.IsNumeric))
				{
					col = columns.FirstOrDefault(c => c.Properties.DataType.IsNumeric);
				}
				if (col == null)
				{
					return null;
				}
				// Non-numeric columns always pass this check; only numeric ones must share the
				// chosen column's formatter.
				if (!columns.All(other => !other.Properties.DataType.IsNumeric || col.RowValues.Formatter.Equals(other.RowValues.Formatter)))
				{
					return null;
				}
			}
			
			return col;
		}
		
		private object ColorMinValue
		{
			get
			{
				object colorMin = null;
				// The minimum comes from the numeric column with the smallest valid minimum; null
				// when no column has one.
				IDataColumn column = MinNumericColumn;
				if (column != null)
				{
					var dataValue = column.RowValues.GetMinValue();
					if (dataValue.HasValidValue)
					{
						colorMin = dataValue.ValidValue;
					}
				}
				return colorMin;
			}
		}
		
		private object ColorMaxValue
		{
			get
			{
				object colorMax = null;
				IDataColumn column = MaxNumericColumn;
				if (column != null)
				{
					var dataValue = column.RowValues.GetMaxValue();
					if (dataValue.HasValidValue)
					{
						colorMax = dataValue.ValidValue;
					}
				}
				return colorMax;
			}
		}
		
		/// <summary>
		/// Returns the numeric measure column whose valid maximum is largest; ties keep the earlier
		/// column because the comparison is strict, and a column without a valid maximum is skipped
		/// since a null does not convert.
		/// </summary>
		private IDataColumn MaxNumericColumn
		{
			get
			{
				double max = double.MinValue;
				IDataColumn result = null;
				if (PlotDataModel.HasEmptyView)
				{
					return null;
				}
				var columns = GetMeasureColumns();
				foreach (var col in columns)
				{
					if (col.Properties.DataType.IsNumeric)
					{
						double tmp;
						object maxObj = null;
						var dataValue = col.RowValues.GetMaxValue();
						if (dataValue.HasValidValue)
						{
							maxObj = dataValue.ValidValue;
						}
						if (DataType.TryConvertToNumeric(maxObj, out tmp) && tmp > max)
						{
							max = tmp;
							result = col;
						}
					}
				}
				return result;
			}
		}
		
		private IDataColumn MinNumericColumn
		{
			get
			{
				// Mirror of MaxNumericColumn, comparing minimums and starting from
				// double.MaxValue.
				double min = double.MaxValue;
				IDataColumn result = null;
				if (PlotDataModel.HasEmptyView)
				{
					return null;
				}
				var columns = GetMeasureColumns();
				foreach (var col in columns)
				{
					if (col.Properties.DataType.IsNumeric)
					{
						double tmp;
						object minObj = null;
						var dataValue = col.RowValues.GetMinValue();
						if (dataValue.HasValidValue)
						{
							minObj = dataValue.ValidValue;
						}
						if (DataType.TryConvertToNumeric(minObj, out tmp) && tmp < min)
						{
							min = tmp;
							result = col;
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Capability flags for the coloring and export code: rules are evaluated per column but
		/// not per trellis, may color text, and several color scales may coexist.
		/// </summary>
		bool IExportableTabularVisualization.SupportInvariantFormattedExport => true;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn => true;

		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis => false;

		bool IColorRuleVisualization.SupportsSetColorOnText => true;

		bool IColorRuleVisualization.SupportsMultipleColorScales => true;

		PlaceHolderColumn IRuleHost.PlaceHolderColumn => Coloring.ColoringPlaceHolderColumn;

		/// <summary>
		/// Both default colors are transparent; ResetColoring copies them into a coloring's
		/// DefaultColor and EmptyColor.
		/// </summary>
		Color IColoringHost.DefaultColor => Color.Transparent;

		Color IColoringHost.DefaultEmptyColor => Color.Transparent;

		#endregion

		#region Internal caching utilities
		
		internal IDictionary<CategoryKey, int> ColumnWidths
		{
			get { return columnWidths; }
		}

		[DoNotUseOutsideAssembly]
		internal IDictionary<CategoryKey, string> ColumnHeaderStyle
		{
			get { return columnHeaderStyle; }
		}

		/// <summary>
		/// FormattingAxisIsSet, FormattingAxis and FormattingAxisLevel are written together by
		/// UpdateFormattingAxisWithGuess and read together by TryGetFormattingLevelColumn.
		/// </summary>
		internal bool FormattingAxisIsSet
		{
			get { return formattingAxisIsSet.Value; }
			set { formattingAxisIsSet.Value = value; }
		}

		internal CategoricalAxis FormattingAxis
		{
			get { return formattingAxis.Value; }
			set { formattingAxis.Value = value; }
		}

		internal int FormattingAxisLevel
		{
			get { return formattingAxisLevel.Value; }
			set { formattingAxisLevel.Value = value; }
		}

		[DoNotUseOutsideAssembly]
		internal IDictionary<CategoryKey, string> RowHeaderStyle
		{
			get { return rowHeaderStyle; }
		}

		/// <summary>
		/// Categories a coloring can be bound to: with an empty ColorCategory, one key per measure
		/// display name; otherwise one key per distinct value of the axis-level column the category
		/// resolves to in the plot view. An unresolved level or a missing view gives an empty set.
		/// </summary>
		internal Set<CategoryKey> AvailableColorCategories
		{
			get
			{
				var columnConfig = DataConfiguration.GetAxisConfiguration(columnAxis.Name);
				var rowConfig = DataConfiguration.GetAxisConfiguration(rowAxis.Name);
                DataView2WithHierarchies dataView = PlotDataModel.View;

				PlotDataAxisConfiguration dac;
				int pruneLevel;
				string levelColumnName = null;
				// Resolves which axis configuration and prune level the color category refers to,
				// if any.
				ColoringCollection.GetColorCategoryInfo(ColorCategory, columnConfig, rowConfig, out dac, out pruneLevel);
				if (dac != null && !dac.IsEmpty)
				{
					levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(dac.Name, pruneLevel);
				}
				// The empty-category case needs no view, so it returns before the view is checked.
				if (CategoryKey.Empty.Equals(ColorCategory))
				{
					var keys = new Set<CategoryKey>();
					foreach (var expression in measureAxis.PlotExpression.AxisExpressions)
					{
						var name = expression.GetDisplayName();
						keys.Add(new CategoryKey(name));
					}
					return keys;
				}

				if (dataView == null)
				{
					return new Set<CategoryKey>();
				}

				var result = new Set<CategoryKey>();
				if (levelColumnName != null)
				{
					var discreteColumn = DataColumn.GetImplementationColumn(((DataView2)dataView).GetColumn(levelColumnName));
					foreach (var value in discreteColumn.DistinctValues)
					{
						result.Add(new CategoryKey(value));
					}
				}

				return result;
			}
		}

		internal CrossTableCellMap CellMap
		{
			get
			{
				// Ensure config is valid.
				_ = DataConfiguration;

				// Each read wraps the cached runtime structure in a new CrossTableCellMap, so
				// callers that use it several times, such as MarkHeader, keep it in a local.
				CrossTableCellMapRtp cellStructure = cellMapRtp.Value;
				return new CrossTableCellMap(this, cellStructure);
			}
		}

		internal override bool IncludeColumnNamesExpression(IDataAxis axis)
		{
			// Only categorical axes take part in the column names expression.
			return axis.Categorical != null;
		}

		#endregion
		
		#region Internal properties

		internal string ColumnAxisTextForExport
		{
			get { return GetAxisTextForExport(ColumnAxis); }
		}

		internal IDataAxis ColumnDataAxis
		{
			get { return columnAxis; }
		}

		[DoNotUseOutsideAssembly]
		internal Formatting DefaultFormatting
		{
			get { return ((IFormattingHost)this).DefaultFormatting; }
		}

		internal IList<PlotMessage> ErrorMessages
		{
			get { return GetPlotMessages(); }
		}

		internal string MeasureAxisTextForExport
		{
			get
			{
				// Empty when there are no measures; otherwise the measure expression as a
				// truncated display string.
				string returnString = string.Empty;
				if (!measureAxis.PlotExpression.IsEmpty)
				{
					var table = Data.DataTableReference;
					returnString = MeasureAxis.PlotExpression.GetTruncatedDisplayString(table, 0, false);
				}
				return returnString;
			}
		}

		internal string RowAxisTextForExport
		{
			get { return GetAxisTextForExport(RowAxis); }
		}

		internal IDataAxis RowDataAxis
		{
			get { return rowAxis; }
		}

		[DoNotUseOutsideAssembly]
		internal CrossTableSortMap SortColumnsMap
		{
			get { return sortColumnsMap.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal CrossTableSortMap SortRowsMap
		{
			get { return sortRowsMap.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal CrossTableSortMap TopNGlobalSortMap
		{
			get { return topNGlobalSortMap.Value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal ColumnHeaderRuntimeProperty ColumnHeader
		{
			get { return columHeaderRuntimeProperty.Value; }
		}
		
		[DoNotUseOutsideAssembly]
		internal RowHeaderRuntimeProperty RowHeader
		{
			get { return rowHeaderRuntimeProperty.Value; }
		}

		internal FontInfo? TableFontInfo
		{
			// Null means no explicit font is set; GetFontOverrideRules then passes FontInfo.Null
			// for that selector.
			get { return GetNullableProperty((FontPropertyName)PropertyNames.TableFont); }
			set { SetNullableProperty((FontPropertyName)PropertyNames.TableFont, value); }
		}

		internal FontInfo? TableHeaderFontInfo
		{
			get { return GetNullableProperty((FontPropertyName)PropertyNames.TableHeaderFont); }
			set { SetNullableProperty((FontPropertyName)PropertyNames.TableHeaderFont, value); }
		}

		internal FontInfo? TableTotalsFontInfo
		{
			get { return GetNullableProperty((FontPropertyName)PropertyNames.TableTotalsFont); }
			set { SetNullableProperty((FontPropertyName)PropertyNames.TableTotalsFont, value); }
		}

		#endregion
		
		#region Private methods
		
		/// <summary>
		/// Relays change events for the ShowColumnSubtotals property, which has no stored value,
		/// whenever subtotal visibility changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ShowColumnSubtotalsTrigger = ShowColumnSubtotalsTrigger_;
		private static Trigger ShowColumnSubtotalsTrigger_(DocumentNode node)
		{
			var plot = (CrossTablePlot)node;
			return Trigger.CreatePropertyTrigger(plot.ColumnSubtotals, CrossTableSubtotalCollection.PropertyNames.ItemsVisibility);
		}

		/// <summary>
		/// Follows whichever coloring DefaultNumericReference points to and watches its Items, so
		/// adding or removing its continuous rule raises a ShowContinuousColor change.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ShowContiuousColorTrigger = ShowContiuousColorTrigger_;
		private static Trigger ShowContiuousColorTrigger_(DocumentNode node)
		{
			var ct = (CrossTablePlot)node;
			return Trigger.CreateMutablePropertyTrigger(ct.Colorings, ColoringCollection.PropertyNames.DefaultNumericReference, DefaultNumericReferenceTrigger);
		}

		private static readonly ReferenceTriggerDeclarer<Coloring> DefaultNumericReferenceTrigger = DefaultNumericReferenceTrigger_;
		private static Trigger DefaultNumericReferenceTrigger_(Coloring coloring)
		{
			return Trigger.CreatePropertyTrigger(coloring, Coloring.PropertyNames.Items);
		}

		/// <summary>
		/// Everything that changes the cell layout or cell values invalidates the cell map. Marking
		/// is not part of it: the plot data trigger used is ValuesWithoutMarkingTrigger, and
		/// marking changes reach rendering through GetRenderTriggerCore.
		/// </summary>
		private static readonly StatelessDependencyDeclarer CellMapTrigger = CellMapTrigger_;
		private static Trigger CellMapTrigger_(DocumentNode node)
		{
			var plot = (CrossTablePlot)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(
					plot,
					PropertyNames.TopNRowCount,
					PropertyNames.TopNColumnCount,
					PropertyNames.SortRowsMode,
					PropertyNames.ShowTopNRows,
					PropertyNames.ShowTopNColumns,
					PropertyNames.IndicateHiddenRows,
					PropertyNames.IndicateHiddenColumns,
					Visualization.PropertyNames.DataConfiguration,
					PropertyNames.ShowRowGrandTotal,
					PropertyNames.ShowColumnGrandTotal),
				Trigger.CreatePropertyTrigger(plot.ColumnSubtotals, CrossTableSubtotalCollection.PropertyNames.ItemsVisibility),
				plot.Formatting.CreateFormattingTrigger(),
				plot.Colorings.AppearanceTrigger,
				plot.PlotDataModel.ValuesWithoutMarkingTrigger,
				Trigger.CreatePropertyTrigger(plot, PropertyNames.ColorCategory));
		}

		/// <summary>
		/// Adds a coloring named from the default-numeric resource, makes it the default numeric
		/// reference and resets it with enforce true, which clears it and applies transparent
		/// defaults with per-column evaluation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Coloring CreateDefaultNumericColoring()
		{
			// Create a numeric coloring for the axis category
			var defaultColoring = Colorings.AddNew(Resources.ColorRuleCollectionsDefaultNumeric);
			Colorings.DefaultNumericReference = defaultColoring;

			((IColoringHost)this).ResetColoring(defaultColoring, true);

			return defaultColoring;
		}
		
		/// <summary>
		/// Builds the cell structure when CellMapTrigger has fired; the performance counter counts
		/// every rebuild.
		/// </summary>
		private static readonly StatelessPropertyComputer<CrossTableCellMapRtp> CellMapCompute =
			node =>
			{
				CrossTablePlot plot = (CrossTablePlot)node;

				CorePerformanceCounters.Visualization.IncreaseCrossTableCellMapCountCount();

				return CrossTableCellMap.CrossTableCellMapBuilder.Build(plot);
			};

		/// <summary>
		/// Creates the six runtime properties, each with its trigger and compute delegate, plus two
		/// event relays for properties with no stored value. The sort maps and header properties
		/// list CellMap in their triggers, so a rebuilt cell map invalidates them as well.
		/// </summary>
		private void InitRuntimeProperties(
			out RuntimeProperty<CrossTableCellMapRtp> cellMap,
			out RuntimeProperty<CrossTableSortMap> sortColumnsMap,
			out RuntimeProperty<CrossTableSortMap> sortRowsMap,
			out RuntimeProperty<ColumnHeaderRuntimeProperty> columnHeaderRuntimeProperty,
			out RuntimeProperty<RowHeaderRuntimeProperty> rowHeaderRuntimeProperty,
			out RuntimeProperty<CrossTableSortMap> topNGlobalSortMap)
		{
			CreateRuntimeProperty(PropertyNames.CellMap, out cellMap, CellMapTrigger, CellMapCompute);
			CreateRuntimeProperty(PropertyNames.SortColumnsMap, out sortColumnsMap, SortColumnsMapTrigger, SortColumnsMapCompute);
			CreateRuntimeProperty(PropertyNames.SortRowsMap, out sortRowsMap, SortRowsMapTrigger, SortRowsMapCompute);
			CreateRuntimeProperty(PropertyNames.ColumnHeaderRuntimeProperty, out columnHeaderRuntimeProperty, ColumnHeaderTrigger, ColumnHeaderCompute);
			CreateRuntimeProperty(PropertyNames.RowHeaderRuntimeProperty, out rowHeaderRuntimeProperty, RowHeaderTrigger, RowHeaderCompute);
			CreateRuntimeProperty(PrivatePropertyNames.TopNGlobalSortMap, out topNGlobalSortMap, TopNGlobalSortMapTrigger, TopNGlobalSortMapCompute);
			CreateEventRelay(PropertyNames.ShowContinuousColor, ShowContiuousColorTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.ShowColumnSubtotals, ShowColumnSubtotalsTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		internal CrossTableLayoutInternal CreateLayoutInternal(TableLayoutOptions layoutOptions = null)
		{
			// Builds the internal layout on a root box styled by the plot's stylesheet override
			// and tagged with every class from EnumerateClassesCore; default layout options are
			// created from this plot when none are given.
			var sheet = Context.GetService<StyleManager>().StyleSheet.AddOverride(StyleSheet);

			// Create and decorate the root box.
			var root = Box.CreatePath(ContainmentModel.VisualContent, sheet);
			foreach (var cssclass in EnumerateClassesCore())
			{
				root.AddClass(cssclass);
			}

			layoutOptions = layoutOptions ?? CrossTableLayoutInternal.CreateDefaultLayoutOptions(this, true, true, 10000);

			return new CrossTableLayoutInternal(this, root, layoutOptions, new TableBoxCache());
		}

		#endregion
		#region Internal methods

		internal override Trigger GetContextMenuTriggerCore()
		{
			// Header style changes refresh the context menu in addition to the base triggers.
			var headerTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.ColumnHeaderStyle, PropertyNames.RowHeaderStyle);

			return Trigger.CreateCompositeTrigger(base.GetContextMenuTriggerCore(), headerTrigger);
		}

		[DoNotUseOutsideAssembly]
		internal void EnsureSubtotalsUpdated()
		{
			// Brings the column-subtotals invariant keeper registered in
			// DeclareInternalEventHandlers up to date before callers read ColumnSubtotals.
			EnsureInvariantHolds(PrivatePropertyNames.ColumnSubtotals);
		}

		private void UpdateColumnSubtotals()
		{
			ColumnSubtotals.Update(this);
		}

		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			RowAxis.ClearDataReferences();
			ColumnAxis.ClearDataReferences();
			MeasureAxis.ClearDataReferences();
		}

		[DoNotUseOutsideAssembly]
		internal void ClearMarkedRows()
		{
			// Does nothing with an empty view, no table or no marking.
			if (PlotDataModel.HasEmptyView)
			{
				return;
			}
			DataMarkingSelection marking = Data.MarkingReference;
			DataTable table = Data.DataTableReference;
			if (table == null || marking == null)
			{
				return;
			}

			marking.ClearMarking(table);
		}
		
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			// Fills the plot data configuration: a unique view name, checks of every axis and
			// color-by expression, grand total and subtotal definitions, and totals computed from
			// plot values. The first problem found sets conf.Error and ends the method, except the
			// streaming check, which is the last step anyway.
			base.ConfigurePlotData(conf);

			// A new Guid per call gives each configuration its own view name.
			conf.ViewName = "CrossTable" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = Resources.CrossTableConfigurationError_ColumnNamesNotUsed;
			conf.IncludeHierarchyIndexColumns = false;
			// Column names are ignored when the configuration already has expression columns.
			conf.IgnoreColumnNames = conf.HasExpressionColumns;

			// Axes are checked in the order measure, row, column; only the first invalid one is
			// reported.
			if (!MeasureAxis.PlotExpression.IsValid)
			{
				conf.Error = Localization.FormatInvariant(Resources.ConfigurationErrorInvalidPlotExpression, MeasureAxis.Name, MeasureAxis.PlotExpression.ErrorDisplayMessage);
				return;
			}
			if (!RowAxis.PlotExpression.IsValid)
			{
				conf.Error = Localization.FormatInvariant(Resources.ConfigurationErrorInvalidPlotExpression, RowAxis.Name, RowAxis.PlotExpression.ErrorDisplayMessage);
				return;
			}
			if (!ColumnAxis.PlotExpression.IsValid)
			{
				conf.Error = Localization.FormatInvariant(Resources.ConfigurationErrorInvalidPlotExpression, ColumnAxis.Name, ColumnAxis.PlotExpression.ErrorDisplayMessage);
				return;
			}

			foreach (var coloring in Colorings)
			{
				if (coloring.HasColorByOtherExpression && !coloring.ColorByOther.PlotExpressionParsed.IsValid)
				{
					conf.Error = Localization.FormatInvariant(
						Resources.InvalidColorByExpression,
						coloring.ColorByOther.PlotExpressionParsed.ErrorDisplayMessage);
					return;
				}
			}

			// Grand totals need at least one measure. Columns aggregates over Rows, Rows over
			// Columns, and Grand over both, which is added only when both totals are on.
			var hasColumnGrandTotals = ShowColumnGrandTotal && !MeasureAxis.PlotExpression.IsEmpty;
			var hasRowGrandTotals = ShowRowGrandTotal && !MeasureAxis.PlotExpression.IsEmpty;

			if (hasColumnGrandTotals)
			{
				conf.AddGrandTotalDefinition("Columns", new[] { "Rows" });
			}
			if (hasRowGrandTotals)
			{
				conf.AddGrandTotalDefinition("Rows", new[] { "Columns" });
			}
			if (hasColumnGrandTotals && hasRowGrandTotals)
			{
				conf.AddGrandTotalDefinition("Grand", new[] { "Rows", "Columns" });
			}

			// Post-aggregate expressions of the measures are scanned for column references a total
			// cannot evaluate: the column grand total rejects CategoryIndex.Rows and any Rows.
			// level column, and the row grand total rejects the Columns counterparts.
			if(ShowColumnGrandTotal || ShowRowGrandTotal)
            {
				var columnCollector = new AllColumnsFinder();
				foreach (var axisExpresssionParsed in MeasureAxis.PlotExpression.AxisExpressions.Where(e => e.HasPostAggregateExpression))
				{
					foreach (var columnExpressionParsed in axisExpresssionParsed.PostAggregateExpressions)
					{
						columnExpressionParsed.SyntaxTree.Accept(columnCollector);
					}
				}

				var columnReferences = columnCollector.QualifiedColumnNames;

				if (ShowColumnGrandTotal)
				{
					if (columnReferences.Any(qn => "CategoryIndex.Rows".Equals(qn.Name, StringComparison.OrdinalIgnoreCase)))
					{
						conf.Error = Localization.Format(Resources.CrossTableGrandTotalForColumnsDoesNotAllowCategoryIndexRows, "CategoryIndex.Rows");
						return;
					}
					if (columnReferences.Any(qn => qn.Name.StartsWith("Rows.", StringComparison.OrdinalIgnoreCase)))
					{
						conf.Error = Resources.CrossTableGrandTotalForColumnsDoesNotAllowRowsLevelColumns;
						return;
					}
				}
				
				if (ShowRowGrandTotal) 
				{
					if (columnReferences.Any(qn => "CategoryIndex.Columns".Equals(qn.Name, StringComparison.OrdinalIgnoreCase)))
					{
						conf.Error = Localization.Format(Resources.CrossTableGrandTotalForRowsDoesNotAllowCategoryIndexColumns, "CategoryIndex.Columns");
						return;
					}
					if (columnReferences.Any(qn => qn.Name.StartsWith("Columns.", StringComparison.OrdinalIgnoreCase)))
					{
						conf.Error = Resources.CrossTableGrandTotalForRowsDoesNotAllowColumnsLevelColumns;
						return;
					}
				}
			}

			// The list of totals computed from plot values is rebuilt from scratch each time.
			conf.TotalsDefinition.CalculateUsingPlotValues.Clear();

			var dataTable = Data.DataTableReference;

			if (dataTable != null)
			{
				var underlyingCalcCount = 0;
				PlotExpressionTypeChecked measure;
				// Each measure whose totals mode is SumOfCellValues needs a Sum aggregation for
				// its data type and then gets Sum([Value]) over its plot column; every other mode
				// is counted as computed from underlying rows.
				if (MeasureAxis.PlotExpressionTypeChecked.TryGetExpression(out measure))
				{
					var registry = Context.GetService<GlobalMethodRegistry>();
						
					var count = MeasureAxis.PlotExpression.AxisExpressions.Count;
					for (var i = 0; i < count; i++)
					{
						var dataType = measure.AxisExpressions[i].DataType;
						var displayName = MeasureAxis.PlotExpression.AxisExpressions[i].GetDisplayName();
						var categoryKey = new CategoryKey(displayName);
						if (Totals.IndexedTotalsCalculationMode[categoryKey] == CrossTableTotals.CalculationMode.SumOfCellValues)
						{
							var method = registry.FindMethod("Sum", CalculationType.Columns(dataType), DataMethodCategory.AggregationMethod);

							// No Sum exists for this type: the error names the type and the
							// measure, and configuration stops.
							if (method == null)
							{
								conf.Error = Localization.FormatInvariant(
									Resources.ConfigurationErrorInvalidTotalsCalculation,
									dataType.Name,
									displayName);
								return;
							}
							conf.TotalsDefinition.CalculateUsingPlotValues.Add(PlotDataModel.GenerateColumnName(MeasureAxis.Name, i), "Sum([Value])");
						}
						else
						{
							underlyingCalcCount++;
						}
					}
				}
				
				// Subtotal definitions must match the current row hierarchy before visible indexes
				// are read.
				EnsureInvariantHolds(PrivatePropertyNames.ColumnSubtotals);
				var definitionCount = ColumnSubtotals.Count;
				var visibleSubtotalsIndexSet = ColumnSubtotals.GetVisibleSubtotalsIndexSet(RowAxis.PlotExpression, Data.DataTableReference, definitionCount);
				if (visibleSubtotalsIndexSet.Capacity > 0)
				{
					// Each visible subtotal index i adds Level_i with a Rows subtotal definition
					// at i + 1 and no other axis, plus GrandLevel_i over Columns when row grand
					// totals are on. Example: visible indexes 0 and 2 add Level_0 at 1 and Level_2
					// at 3.
					foreach (var i in visibleSubtotalsIndexSet)
					{
						var plotdataSubTotalDefinitions = new List<PlotDataSubTotalDefinition> { new PlotDataSubTotalDefinition("Rows", i + 1) };
						conf.AddGrandTotalDefinition("Level_" + i, plotdataSubTotalDefinitions, new string[] { });
						if (ShowRowGrandTotal)
						{
							conf.AddGrandTotalDefinition("GrandLevel_" + i, plotdataSubTotalDefinitions, new[] { "Columns" });
						}
					}
				}

				// Totals from underlying rows are refused on continuously streaming tables unless
				// the feature toggle allows streaming everywhere.
				if (conf.TotalsDefinition.GrandTotalDefinitions.Count > 0 && underlyingCalcCount > 0 && dataTable.IsContinuousStreaming && !FeatureToggles.AllowStreamingEverywhere)
				{
					conf.Error = Resources.ConfigurationError_Streaming_TotalsOnUnderlyingRowValues;
				}
			}
		}
		
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			// Any change listed here reconfigures plot data: axis data configurations, grand
			// totals and subtotal layout, totals calculation modes, subtotal visibility and
			// enabling of color-by expressions.
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.ShowRowGrandTotal, PropertyNames.ShowColumnGrandTotal, PropertyNames.ColumnSubtotalsLayout));
			triggers.Add(Trigger.CreatePropertyTrigger(Totals, CrossTableTotals.PropertyNames.IndexedTotalsCalculationMode));
			triggers.Add(Trigger.CreatePropertyTrigger(ColumnSubtotals, CrossTableSubtotalCollection.PropertyNames.ItemsVisibility));
			triggers.Add(Trigger.CreateSubTreeTrigger(Colorings, typeof(ColorByOtherExpression), ColorByOtherExpression.PropertyNames.Enabled));
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			// Builds rule definitions per coloring. When ColorCategory resolves to an axis level,
			// colorings that get a condition are bound to that level's column; otherwise colorings
			// are bound to the measure columns they color.
			base.ConfigureRuleDefinitions(configurationBuilder);

			var columnConfig = configurationBuilder.DataConfiguration.GetAxisConfiguration(ColumnDataAxis.Name);
			var rowConfig = configurationBuilder.DataConfiguration.GetAxisConfiguration(RowDataAxis.Name);

			PlotDataAxisConfiguration dac;
			int pruneLevel;
			string levelName = null;
			ColoringCollection.GetColorCategoryInfo(ColorCategory, columnConfig, rowConfig, out dac, out pruneLevel);
			var useCategory = dac != null && !dac.IsEmpty;
			if (useCategory)
			{
				levelName = PlotDataModelNames.GetAxisLevelColumnName(dac.Name, pruneLevel);
			}

			var levelNameToRuleDefinition = new Dictionary<Coloring, string>();
			var rulesToExport = new Set<Coloring>(ReferenceEqualityComparer<Coloring>.Default);
			if (useCategory)
			{
				// The measure type comes from the first measure expression when the type-checked
				// expression is valid, else it stays Undefined.
				Elteno.Dxp.Data.DataType measureDataType = Elteno.Dxp.Data.DataType.Undefined;
				if (MeasureAxis.PlotExpressionTypeChecked.IsValid)
				{
					var measure = MeasureAxis.PlotExpressionTypeChecked.Expression;
					if (measure != null)
                    {
						measureDataType = measure.AxisExpressions[0].DataType;
					}
				}

				var dataType = dac.LevelTypes[pruneLevel];
				// Registers the level column as a fake column so rule expressions that use it can
				// be type checked.
				configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(new QualifiedName(levelName, configurationBuilder.DataConfiguration.ViewName), dataType.DefaultProperties, dac.LevelColumnOrigins[pruneLevel]);

				Dictionary<Coloring, List<CategoryKey>> rules;
				Coloring emptyRule;
				// coloring is the ColoringCollection field; it yields the categories mapped to
				// each coloring and the coloring for values no category claims.
				coloring.GetIndexedPropertyInformationForColoring(measureDataType, dataType, out rules, out emptyRule);
				var coloringSb = new StringBuilder();
				var emptySb = string.Empty;
                var coloringCount = 0;
				// For each coloring the condition lists one equality per category, wrapped in
				// _InternalBigOr when there are two or more. Example: categories a and b on level
				// L give _InternalBigOr(a = L, b = L), with a and b as formatted constants and L
				// the escaped level name; one category gives just a = L.
				foreach (var rule in rules)
				{
					var names = new StringBuilder();
					var sep = String.Empty;
                    var inColoringCount = 0;
                    foreach (var category in rule.Value)
					{
						names.Append(sep);
						sep = ", ";
						var visitor = new FormatConstantVisitor(category.GetPart(0));
						names.Append(dataType.Accept(visitor));
                        names.Append(" = ");
                        names.Append(ExpressionUtilities.EscapeIdentifier(levelName));
                        inColoringCount++;

                        // Every category of every coloring also adds (L IS NULL) OR a <> L to one
                        // shared list, so the empty rule matches values no coloring claims; two or
                        // more terms are wrapped in _InternalBigAnd.
                        coloringSb.Append(emptySb);
						emptySb = ", ";
						coloringSb.Append("((");
						coloringSb.Append(ExpressionUtilities.EscapeIdentifier(levelName));
						coloringSb.Append(" IS NULL) OR ");
						coloringSb.Append(dataType.Accept(visitor));
						coloringSb.Append(" <> ");
						coloringSb.Append(ExpressionUtilities.EscapeIdentifier(levelName));
						coloringSb.Append(")");
                        coloringCount++;
					}
                    var inColoringName = names.ToString();
                    if (inColoringCount >= 2)
                    {
                        inColoringName = $"_InternalBigOr({inColoringName})";
                    }
                    levelNameToRuleDefinition[rule.Key] = inColoringName;
				}
                if (emptyRule != null)
                {
                    var coloringName = coloringSb.ToString();
                    if (coloringCount >= 2)
                    {
                        coloringName = $"_InternalBigAnd({coloringName})";
                    }
                    levelNameToRuleDefinition[emptyRule] = coloringName;
                }
				// In this branch only colorings that received a condition are exported.
				rulesToExport.AddRange(levelNameToRuleDefinition.Keys);
			}
			else
			{
				// Without a color category the colorings for the measure categories are exported;
				// the reference-equality set keeps distinct coloring objects apart even if they
				// compare equal.
				var set = ColoringCollection.GetAvailableCategories(measureAxis.PlotExpression);
				rulesToExport.AddRange(coloring.GetColoringsForCategories(set));
			}

			// Every valid expression column is also registered as a fake column for type checking.
			foreach (var colById in configurationBuilder.DataConfiguration.ValidExpressionColumns)
			{
				var dataType = colById.DataType;
				configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(colById.ColumnName, dataType.DefaultProperties, colById.Origin);
			}

			// Note that QualifiedName instances created in GetColoringCalculationColumnNames below are TableNames by default, and thus not valid for rule columns
			// They are used to store and re-create the calculation name, not actually to be elteno formated column names.
			foreach (var col in rulesToExport)
			{
				IList<ICategoryKey> displayNames;
				var categories = GetColoringCalculationColumnNames(col, useCategory, out displayNames).Select(name => (ICategoryKey) new CategoryKey(name)).ToList();
				// The category branch indexes levelNameToRuleDefinition, which is filled only when a
				// category was resolved. It relies on rulesToExport having come from that
				// dictionary's keys in the same case.
				if (useCategory)
				{
					var rightDefinitionContextBuilder = RuleDefinitionContextBuilder.CreateForCategories(col.DocumentNodeId, categories, displayNames, Coloring.ColoringPlaceHolderColumn, levelName, levelNameToRuleDefinition[col]);
					col.ConfigureRuleDefinitions(configurationBuilder, rightDefinitionContextBuilder);
				}
				else
				{
					var rightDefinitionContextBuilder = RuleDefinitionContextBuilder.CreateForMultipleColumns(col.DocumentNodeId, categories, displayNames, Coloring.ColoringPlaceHolderColumn);
					col.ConfigureRuleDefinitions(configurationBuilder, rightDefinitionContextBuilder);
				}
			}
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			// Rule definitions are rebuilt when the colorings or the color category change.
			base.ConfigureRuleDefinitionTriggers(triggers);

			coloring.ConfigureRuleDefinitionTriggers(triggers);
			triggers.Add(Trigger.CreatePropertyTrigger(this, CrossTablePlot.PropertyNames.ColorCategory));
		}

		/// <summary>
		/// Creates column names without double quotes.
		/// </summary>
		/// <param name="rules">The coloring rules.</param>
		/// <param name="hasAxisToSplitColoringBy">if set to <c>true</c> [has axis to split coloring by].</param>
		/// <param name="displayNames">Outputs teh display names of the columns with the appropriate name</param>
		private IList<string> GetColoringCalculationColumnNames(Coloring rules, bool hasAxisToSplitColoringBy, out IList<ICategoryKey> displayNames)
		{
			// Returns the plot view column names a coloring is computed from, with matching
			// display names; both lists stay empty without a table.
			var names = new List<string>();
			displayNames = new List<ICategoryKey>();
			var table = Data.DataTableReference;
			if (table == null)
			{
				return names; // Just return an empty list.
			}
			// When split by an axis level only one column is used: the color-by column if there is
			// one, else the first measure column.
			if (hasAxisToSplitColoringBy)
			{
				if (rules.HasColorByOtherExpression)
				{
					names.Add(rules.ColorByOther.PlotViewColumnName);
					displayNames.Add(new CategoryKey(rules.ColorByOther.DisplayName));
				}
				else
				{
					var columnName = PlotDataModel.GenerateColumnName(MeasureAxis.Name, 0);
					names.Add(columnName);
					displayNames.Add(new CategoryKey(measureAxis.PlotExpression.AxisExpressions[0].GetDisplayName()));
				}
			}
			else
			{
				var count = 0;
				var coloringIndex = 0;
				// Otherwise one entry per measure whose category maps to this coloring. Color-by
				// columns are numbered by a running count of matches, measure columns by measure
				// position. Example: measures 0, 1, 2 with 0 and 2 matching give color-by indexes
				// 0 and 1, or measure columns 0 and 2; GetExpressionColumns numbers color-by
				// columns the same way.
				foreach (var expression in MeasureAxis.PlotExpression.AxisExpressions)
				{
					var name = expression.GetDisplayName();
					var ck = new CategoryKey(name);
					// coloring is the ColoringCollection field here, and rules is the coloring
					// being resolved, compared by reference.
					if (ReferenceEquals(coloring.GetColoringForCategory(ck), rules))
					{
						if (rules.HasColorByOtherExpression)
						{
							names.Add(ColorByOtherExpression.GetPlotViewColumnName(rules, coloringIndex));
							++coloringIndex;
						}
						else
						{
							var columnName = PlotDataModel.GenerateColumnName(MeasureAxis.Name, count);
							names.Add(columnName);
						}
						displayNames.Add(ck);
					}
					++count;
				}
			}
			return names;
		}
		
		private void GuessFormattingAxis(out CategoricalAxis axis, out int level)
        {
			// Picks the axis level whose values carry the most category-specific formatting for
			// the only measure. It leaves null and -1 unless there is exactly one measure
			// expression and column, its type has some formatting, and none is set for the
			// measure's own name.
			axis = null;
			level = -1;
			var measureExpressions = MeasureAxis.PlotExpression.AxisExpressions;
			if (measureExpressions.Count != 1)
			{
				return;
			}
			var measureColumns = GetMeasureColumns();
			if (measureColumns.Count != 1)
			{
				return;
			}
			var measureDataType = measureColumns[0].Properties.DataType;
			if (Formatting.IsEmpty(measureDataType))
			{
				return;
			}

			var measureName = measureExpressions[0].GetDisplayName();
			if (!Formatting.IsEmpty(measureDataType, new CategoryKey(measureName)))
			{
				return;
			}

			int colLevel, rowLevel;
			var colLen = MatchAxisLevelsWithFormatterSettings(columnAxis, measureDataType, out colLevel);
			var rowLen = MatchAxisLevelsWithFormatterSettings(rowAxis, measureDataType, out rowLevel);

			// Neither axis has a level whose values match formatting settings.
			if (colLen == 0 && rowLen == 0)
			{
				return;
			}
			// Ties go to the column axis: three formatted values on each axis pick the column
			// level.
			if (rowLen <= colLen)
			{
				level = colLevel;
				axis = columnAxis;
			}
			else
			{
				level = rowLevel;
				axis = rowAxis;
			}
		}

		internal void UpdateFormattingAxisWithGuess()
		{
			// don't guess when not needed
			if (FormattingAxisIsSet)
			{
				return;
			}
			CategoricalAxis axis;
			int level;
			GuessFormattingAxis(out axis, out level);
			Transactions.ExecuteInvisibleTransaction(() =>
			{
				FormattingAxisIsSet = true;
				FormattingAxis = axis;
				FormattingAxisLevel = level;
            });
		}

		private int MatchAxisLevelsWithFormatterSettings(CategoricalAxis axis, DataType measureDataType, out int level)
		{
			// Returns the largest count of distinct level values that have formatting for the
			// measure type, over the supported levels of the axis, and outputs the expression
			// index that reached it, or -1. Ties keep the earlier level because the comparison is
			// strict.
			level = -1;
			var maxLen = 0;
			var hierarchy = axis.Categorical.RowMapper.Hierarchy;
			if (hierarchy == null)
			{
				return maxLen;
			}
			var i = 0;
			var resolvedLevel = 0;
			foreach (var expression in axis.PlotExpression.AxisExpressions)
			{
				if (IsSupportedFormattingAxisLevel(expression))
				{
					// Level values are read distinct and formatted, and each text is looked up as
					// a category key in Formatting.
					var levelColumn = hierarchy.GetHierarchyLevelColumn(resolvedLevel);
					var builder = new DataRowCursorBuilder(levelColumn.CursorContext) { Distinct = true };
					var formattedCursor = builder.CreateFormatted(new CachedDataColumn(levelColumn));
					var len = 0;
					using (var dataRowCursor = builder.Build())
					{
						while (dataRowCursor.MoveNext())
						{
							var text = formattedCursor.CurrentValue;
							var key = new CategoryKey(text);
							if (!Formatting.IsEmpty(measureDataType, key))
							{
								len++;
							}
						}
					}

					if (len > maxLen)
					{
						maxLen = len;
						level = i;
					}
				}
				// A column names level has no hierarchy level, so only other expressions advance
				// the hierarchy index. Example: expressions [column names, Region] give Region
				// expression index 1 but hierarchy level 0.
				if (!expression.IsColumnNamesLevel)
				{
					resolvedLevel += expression.LevelCount;
				}
				i++;
            }
			return maxLen;
        }

		internal static bool IsSupportedFormattingAxisLevel(AxisExpressionParsed expression)
        {
			// Pass if unsupported formatting types
			return !expression.IsColumnNamesLevel && expression.DataTableAndAxisHierarchyNames.Count == 0 && !expression.IsBinByDateTime;
        }

		internal bool TryGetFormattingLevelColumn(out CxxDataColumn levelColumn)
        {
			// Turns the stored expression index FormattingAxisLevel into a hierarchy level column,
			// walking expressions as MatchAxisLevelsWithFormatterSettings does. It returns false
			// when nothing is set, no axis or hierarchy exists, the chosen expression is
			// unsupported, or the index is out of range, which includes the -1 left by a failed
			// guess.
			if (!FormattingAxisIsSet)
            {
				levelColumn = null;
				return false;
            }
			var axis = FormattingAxis;
			if (axis == null)
            {
				levelColumn = null;
				return false;
            }
			var hierarchy = axis.Categorical.RowMapper.Hierarchy;
			if (hierarchy == null)
			{
				levelColumn = null;
				return false;
			}

			var userInputLevel = FormattingAxisLevel;
			var i = 0;
			var resolvedLevel = 0;
			foreach (var expression in axis.PlotExpression.AxisExpressions)
			{
                if (i == userInputLevel)
				{
					if (IsSupportedFormattingAxisLevel(expression))
                    {
						levelColumn = hierarchy.GetHierarchyLevelColumn(resolvedLevel);
						return true;
					}
					else
					{
						levelColumn = null;
						return false;
					}
				}

				if (!expression.IsColumnNamesLevel)
				{
					resolvedLevel += expression.LevelCount;
				}
				i++;
			}
			levelColumn = null;
			return false;
		}

		/// <summary>
		/// Marks the selected range of cells in the CrossTable.
		/// The way of selecting rows depends on the mark mode selected. If mark mode equals <see cref="DataSelectionOperation.Replace"/>, rows
		/// previously marked will be unmarked.
		/// </summary>
		/// <param name="cells">The cells to mark.</param>
		/// <param name="markMode">The mode for selecting rows.</param>
		/// <param name="snapshot">The snapshot to use when marking. Null to use the current state.</param>
		internal void MarkCellRange(CellRange cells, DataSelectionOperation markMode, Snapshot<CrossTablePlot> snapshot)
		{
			// The cell map turns the rectangle of cells into plot view rows before marking.
			IndexSet indexSet = CellMap.CellRangeToIndexSet(cells);
			MarkIndexSet(indexSet, markMode, snapshot);
		}

		/// <summary>
		///  Marks the value cells that belong to the header at the given position.
		/// </summary>
		/// <param name="rowIndex">The row index, 0 being the top of the CrossTable.</param>
		/// <param name="colIndex">The column index, 0 being the left edge of the CrossTable.</param>
		/// <param name="plotMarkMode">The mode to be used for marking.</param>
		/// <param name="snapshot">The snapshot to use when marking. Null to use the current state.</param>
		internal void MarkHeader(int rowIndex, int colIndex, DataSelectionOperation plotMarkMode, Snapshot<CrossTablePlot> snapshot)
		{
			// One cell map serves both steps: header position to the value-cell rectangle it
			// spans, then rectangle to rows.
			CrossTableCellMap cm = CellMap;

			Rectangle range = cm.HeaderToValueCellRange(rowIndex, colIndex);

			IndexSet indexSet = cm.CellRangeToIndexSet(range);

			MarkIndexSet(indexSet, plotMarkMode, snapshot);
		}

		/// <summary>
		/// Marks the rows described in the mask parameter.
		/// </summary>
		/// <param name="indexSet">The rows to be included in the marking.</param>
		/// <param name="markMode">The mode to be used for marking.</param>
		/// <param name="snapshot">The snapshot to use when marking. Null to use the current state.</param>
		internal void MarkIndexSet(IndexSet indexSet, DataSelectionOperation markMode, Snapshot<CrossTablePlot> snapshot)
		{
			MarkingOperation operation = null;
			// The operation is built while reading either the snapshot or the live plot and
			// applied afterwards in the returned context; using accepts a null operation, and then
			// nothing is applied.
			var context = ReadSnapshotOrLive(snapshot, plot => operation = CreateMarkingOperation((CrossTablePlot)plot, indexSet, markMode, snapshot));
			using (operation)
			{
				if (operation != null)
				{
					operation.Apply(context);
				}
			}
		}

		private static MarkingOperation CreateMarkingOperation(CrossTablePlot plot, IndexSet mask, DataSelectionOperation operation, Snapshot<CrossTablePlot> snapshot)
		{
			DataTable table = plot.Data.DataTableReference;
			// No mask, no table or no editable marking gives no operation.
			if (mask == null || table == null)
			{
				return null;
			}

			DataMarkingSelection markingSelection = plot.GetEditableMarking(false);
			if (markingSelection == null)
			{
				return null;
			}

			DataView2WithHierarchies dataView = plot.PlotDataModel.View;
			// Toggle is resolved against the current marking: Subtract if every masked row is
			// already marked, otherwise Add.
			if (operation == DataSelectionOperation.Toggle)
			{
				operation = dataView != null && ((DataView2)dataView).IsAllMarked(mask) ? DataSelectionOperation.Subtract : DataSelectionOperation.Add;
			}
			Selection selection = null;
			string tooltip = null;
            // Each interactive selection configuration adds a symbolic selection, joined with Or;
            // if any one cannot be built, the symbolic selection is dropped entirely.
            foreach (var selectionConfiguration in plot.DataConfiguration.SelectionConfigurations)
            {
                if (selectionConfiguration.Interactive)
                {
                    var selectionRows = selectionConfiguration.GetSelectionRows((DataView2)dataView, mask);
                    var conf = plot.DataConfiguration;
                    var selectionPart = plot.CreateSymbolicSelection(dataView, selectionRows, conf, out tooltip);
                    selectionPart = selectionPart != null ? plot.AddFiltering(selectionPart, selectionConfiguration, out tooltip) : null;
                    if (selectionPart == null)
					{
						selection = null;
						break;
					}
                    selection = selection != null ? selection.Or(selectionPart) : selectionPart;
				}
			}
			// With a symbolic selection, or for an external table, the operation carries that
			// selection together with the plot view index set marking; otherwise a lazy index-set
			// selection over the snapshot is used.
			if (selection != null || table.IsExternal)
			{
				var indexSetSelection = plot.ComputePlotViewIndexSetMarking(mask, dataView, operation);
				return new MarkingOperation(table, markingSelection, selection, operation, indexSetSelection, tooltip);
			}
			var indexSetMarking = plot.ComputePlotViewIndexSetMarking(mask, dataView, operation);

			var selectionComputer = new LazyIndexSetSelectionComputer<CrossTablePlot>(snapshot, mask);
			return new MarkingOperation(table, markingSelection, selectionComputer, operation, indexSetMarking, null);
		}

		/// <summary>
		/// Sets the highlight selection according to the cell defined by the coordinates.
		/// </summary>
		/// <param name="row">The row of the cell to highlight.</param>
		/// <param name="col">The column of the cell to highlight.</param>
		/// <param name="snapshot">The snapshot to use when highlighting. Null to use the current state.</param>
		internal void SetHighlight(int row, int col, Snapshot<CrossTablePlot> snapshot)
		{
			HighlightOperation operation = null;
			var context = ReadSnapshotOrLive(snapshot, vis => operation = CreateHighlightOperation((CrossTablePlot)vis, row, col));
			// Highlights the data row behind one value cell, or clears the highlight when the cell
			// yields no operation.
			if (operation != null)
			{
				operation.Apply(this, context);
			}
			else
			{
				ClearHighlight();
			}
		}

		private static HighlightOperation CreateHighlightOperation(CrossTablePlot plot, int row, int col)
		{
			DataView2WithHierarchies view = plot.PlotDataModel.View;
			DataTable table = plot.Data.DataTableReference;
			if (view == null || table == null)
			{
				return null;
			}
			// Header cells, cells outside the value range and cells with no data row give no
			// highlight.
			if (plot.CellMap.IsHeader(row, col))
			{
				return null;
			}
			int dataRowIndex;
			bool isValueCell;
			plot.CellMap.GetValueCellInfo(row, col, out dataRowIndex, out isValueCell);

		    if (!isValueCell)
		    {
		        return null; // If not in the valuecell range return.
		    }

		    IndexSet indexSetToMark = new IndexSet(((DataView2)view).GetRowCount(), false);
			if (dataRowIndex < 0)
			{
				return null;
			}
			indexSetToMark[dataRowIndex] = true;

			Selection selection = plot.CreateSymbolicSelectionForHighlight(view, indexSetToMark, plot.DataConfiguration);

			return new HighlightOperation(plot.Data.DataTableReference, selection);
		}

		/// <summary>
		/// Clears current highlight selection.
		/// </summary>
		internal void ClearHighlight()
		{
			DataTable table = Data.DataTableReference;
			if (table == null)
			{
				return;
			}
			Data.Highlighting.ClearHighlight(table);
		}

		#endregion

		#region Coloring help methods

		internal void SetDefaultColoring()
		{
			// After CreateDefaultNumericColoring, DefaultNumericReference points to the new
			// coloring, so the gradient goes onto the same object held in colorRuleCollection.
			var colorRuleCollection = Colorings.DefaultNumericReference ?? CreateDefaultNumericColoring();
			if (colorRuleCollection.GetContinuousColorRule() == null)
			{
				((IColoringHost) this).SetDefaultGradient(Colorings.DefaultNumericReference, IntervalMode.Gradient);
			}
		}

		DataType IColoringHost.GetTypeForCategory(ICategoryKey category)
		{
			// A coloring with a color-by expression is typed by that expression; otherwise the
			// measure expression type for the category is used.
			if (category != null)
			{
				var rule = Colorings.GetColoringForCategory(new CategoryKey(category.Parts.ToArray()));
				if (rule != null && rule.HasColorByOtherExpression)
                {
					return rule.ColorByOther.DataType;
                }
			}
			return ((ITabularColoringPlot)this).GetExpressionDataType(category);
		}

		void IColoringHost.ImportColoring(Coloring coloring, bool applyCategoricalAsPalette)
		{
			// Adds a copy of the coloring; categorical rules are also applied as a palette when
			// asked.
			var col = Colorings.AddCopy(coloring);
			if (applyCategoricalAsPalette && coloring.GetCategoricalColorRule() != null)
			{
				col.SetColoring(coloring, true);
			}
		}

		void IColoringHost.ResetBackgroundColoring(Coloring rules, RuleMode ruleMode)
		{
			// Removes background rules and tries the default scheme from the color scheme
			// preferences in one transaction; only when no default scheme was applied does the
			// coloring reset its own background rules.
			var preferenceManager = rules.Context.GetService<PreferenceManager>();
			var colorSchemePreferences = preferenceManager.GetPreference<ColorSchemePreferences>();
			var defaultColoring = false;
			rules.Transactions.ExecuteTransaction(() =>
				{
					rules.RemoveAllBackgroundRules();
					defaultColoring = Coloring.SetDefaultScheme(rules, ruleMode, colorSchemePreferences);
				});
			if (!defaultColoring)
			{
				rules.ResetBackgroundColoring(this, ruleMode);
			}
		}

		void IColoringHost.ResetColoring(Coloring rules, bool enforce)
		{
			// Does nothing unless enforce is true.
			if (rules == null || !enforce)
			{
				return;
			}
			rules.Transactions.ExecuteTransaction(() =>
				{
					rules.Clear();
					rules.DefaultColor = ((IColoringHost) this).DefaultColor;
					rules.EmptyColor = ((IColoringHost) this).DefaultEmptyColor;
					rules.EvaluatePerColumn = true;
					rules.EvaluatePerTrellis = false;
				});
		}

		void IColoringHost.ResetColoring()
		{
			// The parameterless reset discards every coloring and recreates the default numeric
			// one.
			AutoConfigureColoring();
		}

		List<Pair<Coloring, RuleResultKey>> IColoringHost.GetColoringsAndKeys()
		{
			return Coloring.GenerateColoringKeyPairs(AvailableColorCategories, Colorings);
		}

		string IFormattingHost.GetName(CategoryKey key)
		{
			return key != null ? key.ToString() : string.Empty;
		}

		void IColoringHost.SetDefaultGradient(Coloring rules, IntervalMode intervalMode)
		{
			var cc = rules.AddDefaultContinuousColorRule();
			cc.IntervalMode = intervalMode;
		}

        #endregion

        #region IColorRuleVisualization Members

		IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
		{
			return Colorings;
		}

		#endregion

		#region ITabularColorRulePlot Members

		bool ITabularColoringPlot.SupportColorByOther => true;

		DataType ITabularColoringPlot.GetExpressionDataType(ICategoryKey category)
		{
			// With one measure its type is returned whatever the category; with several, the
			// category text is looked up among measure display names, and no measures or no match
			// give Undefined.
			if (!MeasureAxis.PlotExpression.IsEmpty)
			{
				if (MeasureAxis.PlotExpression.IsSingle)
				{
					var types = new DataType[1];
					MeasureAxis.AxisExpressionDisplayNameToDataType.Values.ToArray().CopyTo(types, 0);
					return types[0];
				}
				DataType type;
				if (MeasureAxis.AxisExpressionDisplayNameToDataType.TryGetValue(category.ToString(), out type))
				{
					return type;
				}
			}
			return DataType.Undefined;
		}

		bool ITabularColoringPlot.TryGetTypeForCategory(CategoryKey category, out ColorRuleType type)
		{
			return Coloring.TryConvertDataTypeToColorRuleCategory(((IColoringHost)this).GetTypeForCategory(category), out type);
		}

		#endregion
		
		#region IColorValueFormatter_OBSOLETE Members

		bool IColorValueFormatter_OBSOLETE.TryParseValue(string text, out object value)
		{
			// Parses with the shared formatting column's formatter, or Real's when there is none;
			// value is null on failure.
			IDataColumn col = GetColorValueFormattingColumn();
			IDataFormatter df = col != null ? col.RowValues.Formatter : DataType.Real.Formatter;
			if(df.TryParse(text, out value)) 
			{
				return true;
			}
			value = null;
			return false;
		}
		
		bool IColorValueFormatter_OBSOLETE.TryFormatValue(ColorSchemeMethod method, object value, out string text)
		{
			// Min and Max format the extreme value with the formatter of the column it came from;
			// Value uses the shared formatting column's formatter or Real's. A FormatException
			// leaves text empty and returns false, as do other methods and null values.
			bool formatted = false;
			text = String.Empty;
			switch (method) {
							case ColorSchemeMethod.Min:
								object minobj = ColorMinValue;
								if (minobj != null)
								{
									var min = MinNumericColumn;
									text = min.RowValues.Formatter.Format(minobj);
									formatted = true;
								}
								break;
							case ColorSchemeMethod.Max:
								object maxobj = ColorMaxValue;
								if (maxobj != null)
								{
									var max = MaxNumericColumn;
									text = max.RowValues.Formatter.Format(maxobj);
									formatted = true;
								}
								break;
							case ColorSchemeMethod.Value:
								if (value != null)
								{
									IDataFormatter df = DataType.Real.Formatter;
									IDataColumn col = GetColorValueFormattingColumn();
									if (col != null)
									{
										df = col.RowValues.Formatter;
									}
									try
									{
										formatted = true;
										text = df.Format(value);

									}catch(FormatException) 
									{
										formatted = false;
									}
								}
								break;
						}
						return formatted;
		}


		#endregion

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		[DoNotUseOutsideAssembly]
		internal override void AutoConfigureCore()
		{
			// Fills an empty plot: a numeric column as measure, an unused categorical column on
			// rows and, only for tables that are not external, another unused one on columns;
			// usedColumns stops one column being picked twice.
			base.AutoConfigureCore();
			var data = Data.DataTableReference;
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			var measure = ColumnCategories.FindNumericColumn(data, usedColumns);
			Visualization.AutoConfigureAggregatingAxis(MeasureAxis, measure, data, usedColumns);

			var row = ColumnCategories.FindCategoricalColumn(data, usedColumns);
			if (row != null)
			{
                usedColumns.Add(row);
                RowDataAxis.PlotExpressionParsed = PlotExpressionParsed.ColumnCategoricalUnqualified(row);
			}

			if (data != null && !data.IsExternal)
			{
				var column = ColumnCategories.FindCategoricalColumn(data, usedColumns);
				if (column != null)
				{
                    usedColumns.Add(column);
                    ColumnDataAxis.PlotExpressionParsed = PlotExpressionParsed.ColumnCategoricalUnqualified(column);
				}
			}
			// Colorings are reset and their legend item shown with its axis selector once the axes
			// are set.
			AutoConfigureColoring();
			coloring.LegendItem.Visible = true;
			coloring.LegendItem.ShowAxisSelector = true;
		}
		
		internal void AutoConfigureColoring()
		{
			// Clears every coloring and recreates the default numeric one.
			Colorings.Clear();
			CreateDefaultNumericColoring();
		}
		
		[DoNotUseOutsideAssembly]
		internal static int GetExpressionPruneLevel(AxisExpressionParsed expression, DataTable dataTable)
		{
			// Clamps the prune level to the table's hierarchy depth: three levels and a prune
			// level of 5 give 2. A table column without hierarchy metadata gives 0, and a name not
			// in the table keeps the expression's own prune level.
			if (dataTable != null && dataTable.Columns.Contains(expression.FirstHierarchyName))
			{
				var hierarchy = dataTable.Columns[expression.FirstHierarchyName].GetMetadataHierarchy();
				if (hierarchy != null)
				{
					return Math.Min(hierarchy.LevelCount - 1, expression.PruneLevel);
				}
				return 0;
			}
			return expression.PruneLevel;
		}
		
		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
		{
			// Previews get a white background first; the table itself is rendered by a
			// CrossTableExporter sized to the truncated layout rectangle.
			var size = Rectangle.Truncate(layoutRectangle);

			if (renderPurpose == RenderPurpose.Preview)
			{
				graphics.FillRectangle(SfBrushes.White, size);
			}

			using (var exporter = new CrossTableExporter(new GraphicsExportContext(graphics), this, size.Size, false))
			{
				exporter.Render(graphics, size, 0, false);
			}
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			// The cross-table class comes before the base classes.
			yield return "cross-table";
			foreach (var cssclass in base.EnumerateClassesCore())
			{
				yield return cssclass;
			}
		}

		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			if (PlotDataModel.View == null)
			{
				return;
			}
			CellMap.GeneratePlotDetailsCore(toolTips);
		}

		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);
			// Several measures need a column names level on the row or column axis; without one an
			// error message is added.
			if (MeasureAxis.PlotExpression.IsValid && MeasureAxis.PlotExpression.AxisExpressions.Count > 1)
			{
				if (!RowAxis.PlotExpression.IsValid || !RowAxis.PlotExpression.ContainsColumnNamesLevel())
				{
					if (!ColumnAxis.PlotExpression.IsValid || !ColumnAxis.PlotExpression.ContainsColumnNamesLevel())
					{
						messages.Add(PlotMessage.Error(Resources.CrossTableConfigurationError_ColumnNamesNotUsed));
					}
				}
			}
		}

		internal override IList<IDataAxis> GetAxes()
		{
			var axes = base.GetAxes();
			axes.Add(ColumnAxis.DataConfiguration);
			axes.Add(RowAxis.DataConfiguration);
			return axes;
		}

		internal IEnumerable<CrossTableCellStruct> GetCells(CellRange range)
		{
			return CellMap.GetCells(range);
		}

		internal IEnumerable<CrossTableCellStruct> GetCells()
		{
			return CellMap.GetCells();
		}

		internal override void GetDefaultLegendItems(IList<LegendItem> items)
		{
			base.GetDefaultLegendItems(items);
			items.Add(coloring.LegendItem);
		}

		internal override DimensionDescriptionCollection GetDimensions()
		{
			var collection = new DimensionDescriptionCollection(Title);

			DimensionDescription rowDimension = new DimensionDescription(string.Empty, RowAxis);
			collection.AddDimension(rowDimension);
			DimensionDescription columnDimension = new DimensionDescription(string.Empty, ColumnAxis);
			collection.AddDimension(columnDimension);
			// The measure dimension is named Y for zero or one measure and Measures for more;
			// InitFrom looks for the Measures name when copying from another plot.
			if (MeasureAxis.PlotExpression.AxisExpressions.Count <= 1)
			{
				DimensionDescription measureDimension = new DimensionDescription("Y", MeasureAxis);
				collection.AddDimension(measureDimension);
			}
			else
			{
				DimensionDescription measureDimension = new DimensionDescription("Measures", MeasureAxis);
				collection.AddDimension(measureDimension);
			}

			return collection;
		}

		internal override IList<IExpressionColumn> GetExpressionColumns()
		{
			// Adds one expression column per measure and, for each coloring with a color-by
			// expression, one column per matching measure when no color category is set, or a
			// single one at index 0 when it is.
			IList<IExpressionColumn> expressions = base.GetExpressionColumns();
			var name = MeasureAxis.Name;
			var axes = MeasureAxis.PlotExpression;
			for (var i = 0; i < axes.AxisExpressions.Count; i++)
			{
                expressions.Add(new CrossTableExpressionColumn(name, i, MeasureAxis));
			}
			foreach (var rule in coloring)
			{
				if (!rule.HasColorByOtherExpression)
				{
					continue;
				}
				if (ColorCategory.IsEmpty)
				{
					var i = 0;
					foreach (var expression in axes.AxisExpressions)
					{
						var s = expression.GetDisplayName();
						var c = new CategoryKey(s);
						if (ReferenceEquals(coloring.GetColoringForCategory(c), rule))
						{
							expressions.Add(rule.ColorByOther.CreateForMeasure(rule, i));
							++i;
						}
					}
				}
				else
				{
					expressions.Add(rule.ColorByOther.CreateForMeasure(rule, 0));
				}
			}
			return expressions;
		}

		internal override Trigger GetLegendAxisTraysChangedTrigger()
		{
			var collection = Trigger.CreatePropertyTrigger(Colorings, ColoringCollection.PropertyNames.Items);
			var trigger = Trigger.CreateSubTreeTrigger(this, typeof(ColorByOtherExpression), ColorByOtherExpression.PropertyNames.Enabled);
			return Trigger.CreateCompositeTrigger(base.GetLegendAxisTraysChangedTrigger(), collection, trigger);
		}

		internal IList<IDataColumn> GetMeasureColumns()
		{
			var view = (DataView2)PlotDataModel.View;
			return GetMeasureColumns(view);
		}

		private IList<IDataColumn> GetMeasureColumns(DataView2 dataView)
		{
			// Measure columns are looked up in the plot view by their generated names, one per
			// measure expression; a null view gives an empty list.
			var dataColumns = new List<IDataColumn>();

			if (dataView == null)
			{
				return dataColumns;
			}

			for (var i = 0; i < this.MeasureAxis.PlotExpression.AxisExpressions.Count; ++i)
			{
				var columnId = PlotDataModel.GenerateColumnName(this.MeasureAxis.Name, i);
				dataColumns.Add(dataView.GetColumn(columnId));
			}
			return dataColumns;
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<CrossTablePreferences>();
		}

		internal override void HandleMultipleSelectionsCore()
		{
			// Selections go to the column axis unless it is parameterized, then to the row axis,
			// else nowhere.
			if (!ColumnAxis.IsParameterized)
			{
				Visualization.ApplySelectionsOnAxis(ColumnAxis);
			}
			else if (!RowAxis.IsParameterized)
			{
				Visualization.ApplySelectionsOnAxis(RowAxis);
			}
		}

		internal override bool InitFrom(Visualization sourceVisualization)
		{
			// Copies axes from another visualization's dimensions: a Measures dimension fills the
			// measure axis and puts column names on the column axis; otherwise one categorical
			// dimension goes to rows, the next to columns and a continuous one to measures. It
			// returns false for a source without dimensions, after colorings were already reset.
			base.InitFrom(sourceVisualization);

			AutoConfigureColoring();

			var dimensionCollection = sourceVisualization.GetDimensions();

			if (dimensionCollection.Count == 0)
			{
				return false;
			}
			var dims = new List<DimensionDescription>();
			var visualDimension = dimensionCollection.GetCategoricalDimension(string.Empty, dims);
			InitAxisFromDimension(RowAxis, visualDimension, false, dims);
			var measureDimension = dimensionCollection.GetContinuousDimension("Measures", dims);
			if (measureDimension != null && measureDimension.Name == "Measures")
			{
				InitAxisFromDimension(MeasureAxis, measureDimension, true, dims);
                ColumnAxis.PlotExpression = PlotExpressionParsed.ColumnNamesCategorical;
			}
			else
			{
				var columnDimension = dimensionCollection.GetCategoricalDimension(string.Empty, dims);
				InitAxisFromDimension(ColumnAxis, columnDimension, false, dims);
				var measureDimension2 = dimensionCollection.GetContinuousDimension(string.Empty, dims);
				InitAxisFromDimension(MeasureAxis, measureDimension2, true, dims);
			}
			return true;
		}

		internal bool IsCellMapEvaluated()
		{
			return cellMapRtp.IsEvaluated;
		}

		internal bool IsCellMapEvaluatedAndValidInLive()
		{
			return cellMapRtp.IsEvaluatedAndValidInLive;
		}

		internal override Trigger GetStyleSheetTrigger()
		{
			// gets triggered when one of the three predefined modifiable styles change 
			var fontsTrigger = Trigger.CreatePropertyTrigger(
				this,
				PropertyNames.TableFont,
				PropertyNames.TableHeaderFont,
				PropertyNames.TableTotalsFont);

			return Trigger.CreateCompositeTrigger(fontsTrigger, base.GetStyleSheetTrigger());
		}

		internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
		{
			if (!ColumnAxis.IsParameterized)
			{
				Visualization.ApplyColumnNamesOnAxis(ColumnAxis);
			}
			else if (!RowAxis.IsParameterized)
			{
				Visualization.ApplyColumnNamesOnAxis(RowAxis);
			}
		}

		internal override bool OnConfigurePlot(PlotHeuristics heuristics)
		{
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, Data, ColumnAxis);
			ValueRendererSettingsAdapter.ConfigureScaleLabelRendererFromHeuristics(heuristics, Data, RowAxis);

			return base.OnConfigurePlot(heuristics);
		}

		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, ChangedProperty changedProperty, bool isUndoableProperty)
		{
			// Scroll position changes do not fire invalidation triggers in the subtree, so
			// scrolling alone invalidates nothing else.
			if (ReferenceEquals(changedProperty.Node, this) && ReferenceEquals(changedProperty.PropertyName, PropertyNames.ScrollbarPosition))
			{
				return false;
			}
			return base.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(invalidationLevel, invalidationReason, changedProperty, isUndoableProperty);
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// Applies compatibility items recorded while deserializing and lets each coloring
			// support color-by expressions.
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

			var showColumnSubtotalsName = PropertyNames.ShowColumnSubtotals.Internals.Name;
			// A stored ShowColumnSubtotals of true schedules CompatibilityCallback, which shows
			// every subtotal.
			if (compatibilityItems.Get(this, showColumnSubtotalsName) != null && (bool)compatibilityItems.Get(this, showColumnSubtotalsName))
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, CompatibilityCallback, false);
			}

			if (compatibilityItems.Get(this, "IsPre65") != null)
			{
				cellHeight.Value = 13;
				ColumnAxis.Configuration.SupportsComplex = true;
				RowAxis.Configuration.SupportsComplex = true;
			}

			foreach (var rule in Colorings)
			{
				rule.SupportColorByOther();
			}
		}

		private static void CompatibilityCallback(CompatibilityItemCollection items, DocumentNode node)
		{
			var plot = (CrossTablePlot)node;
			// Subtotals are first updated to match the row levels, so ShowAll covers every level
			// present.
			plot.UpdateColumnSubtotals();
			plot.ColumnSubtotals.ShowAll();
		}

		/// <summary>
		/// Empty override: this plot applies no default formatting here.
		/// </summary>
		internal override void SetDefaultFormatting(params IFormattingHost[] formattingHosts)
		{
		}

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		internal override string GetFontOverrideRules()
		{
			// Writes font rules for headers, value cells and totals; unset fonts pass
			// FontInfo.Null, and both header selectors use the header font.
			var rules = new StringBuilder();
			TableBase.BuildFontAss(TableHeaderFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.column-header", rules);
			TableBase.BuildFontAss(TableHeaderFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.row-header", rules);
			TableBase.BuildFontAss(TableFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.value-cell:value-cell", rules);
			TableBase.BuildFontAss(TableTotalsFontInfo.GetValueOrDefault(FontInfo.Null), "visual-content table-cell.value-cell:total-value", rules);
			return rules.ToString();
		}

		internal override bool SupportsSelections()
		{
			return true;
		}

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var property in base.GetConfigurableProperties())
			{
				yield return property;
			}
			yield return CellValueConfiguration.Create(this);
			yield return CrossTableCellBordersConfiguration.Create(this);
			yield return CrossTableScrollConfiguration.Create(this);
		}

		internal static Rectangle ConvertPositionToRectangle(CellPosition pos1, CellPosition pos2)
		{
			// Width and height are the absolute index differences, not inclusive counts. Example:
			// (row 1, column 2) and (row 4, column 0) give x 0, y 1, width 2, height 3.
			var width = Math.Abs(pos1.ColIndex - pos2.ColIndex);
			var height = Math.Abs(pos1.RowIndex - pos2.RowIndex);
			var y = Math.Min(pos1.RowIndex, pos2.RowIndex);
			return new Rectangle(Math.Min(pos1.ColIndex, pos2.ColIndex), y, width, height);
		}

		private static readonly StatelessPropertyComputer<CrossTableSortMap> SortColumnsMapCompute =
			node =>
			{
				// Sort maps read the current cell structure; their triggers list CellMap so they
				// rebuild after it.
				CrossTablePlot plot = (CrossTablePlot) node;
				return CrossTableCellMap.BuildSortColumnsMap(plot, plot.cellMapRtp.Value);
			};
		
		private static readonly StatelessDependencyDeclarer SortColumnsMapTrigger = SortColumnsMapTrigger_;
		private static Trigger SortColumnsMapTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.SortColumnsCategory, PropertyNames.SortColumnsOrder, PropertyNames.CellMap);
		}
		
		private static readonly StatelessPropertyComputer<CrossTableSortMap> SortRowsMapCompute =
			node =>
			{
				CrossTablePlot plot = (CrossTablePlot)node;
				// A structure without a cell matrix maps over an empty range.
				var cellRangeMapping = plot.cellMapRtp.Value.CellMatrix != null ? plot.cellMapRtp.Value.CellMatrix.ValueCellRange : CellRange.Empty;
				// Global sorting applies only with a sort category, Global mode and top-N rows
				// off; otherwise rows sort per leaf, and the global map used with top-N comes from
				// TopNGlobalSortMapCompute.
				var mode = plot.SortRowsCategory != null && plot.SortRowsMode == SortMode.Global && !plot.ShowTopNRows ? SortMode.Global : SortMode.Leaf;

				return CrossTableCellMap.BuildSortRowsMap(plot, plot.cellMapRtp.Value, CrossTableIndexMapper.CreateDummyMapper(cellRangeMapping), mode);
			};

		
		private static readonly StatelessDependencyDeclarer SortRowsMapTrigger = SortRowsMapTrigger_;
		private static Trigger SortRowsMapTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.SortRowsCategory, PropertyNames.SortRowsOrder, PropertyNames.SortRowsMode, PropertyNames.CellMap);
		}

		private static readonly StatelessPropertyComputer<CrossTableSortMap> TopNGlobalSortMapCompute =
			node =>
			{
				CrossTablePlot plot = (CrossTablePlot) node;
				// Null unless top-N rows and Global mode are on and SortRowsMap exists; the top-N
				// index mapper is used when one can be built, otherwise a dummy mapper over the
				// value range.
				var useTopNMapping = plot.ShowTopNRows && plot.SortRowsMap != null && plot.SortRowsMode == SortMode.Global;
				var cellMapping = plot.cellMapRtp.Value;
				CrossTableSortMap map = null;

				if (useTopNMapping)
				{
					var indexMapper = CrossTableIndexMapper.CreateTopNRowIndexMapper(plot, cellMapping) ?? CrossTableIndexMapper.CreateDummyMapper(cellMapping.ValueCellRange);
					map = CrossTableCellMap.BuildSortRowsMap(plot, cellMapping, indexMapper, SortMode.Global);
				}

				return map;
			};

		private static readonly StatelessDependencyDeclarer TopNGlobalSortMapTrigger = TopNGlobalSortMapTrigger_;
		private static Trigger TopNGlobalSortMapTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.SortRowsCategory, PropertyNames.SortRowsOrder, PropertyNames.SortRowsMode, PropertyNames.SortRowsMap, PropertyNames.ShowTopNRows, PropertyNames.CellMap);
		}

		private static readonly StatelessDependencyDeclarer ColumnHeaderTrigger = ColumnHeaderTrigger_;
		private static Trigger ColumnHeaderTrigger_(DocumentNode node)
		{
			// Header runtime properties rebuild when header styles, column widths for the column
			// header, or the cell map change.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.ColumnHeaderStyle, PropertyNames.ColumnWidths, PropertyNames.CellMap);
		}

		private static readonly StatelessPropertyComputer<ColumnHeaderRuntimeProperty> ColumnHeaderCompute =
			node =>
			{
				CrossTablePlot temp = (CrossTablePlot)node;

				return ColumnHeaderRuntimeProperty.Compute(temp);
			};

		private static readonly StatelessDependencyDeclarer RowHeaderTrigger = RowHeaderTrigger_;
		private static Trigger RowHeaderTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.RowHeaderStyle, PropertyNames.CellMap);
		}

		private static readonly StatelessPropertyComputer<RowHeaderRuntimeProperty> RowHeaderCompute =
			node =>
			{
				CrossTablePlot temp = (CrossTablePlot)node;

				return RowHeaderRuntimeProperty.Compute(temp);
			};

		private static int ExpressionLevelCount(PlotExpressionParsed expressions, DataTable dataTable)
		{
			// Counts header levels: a pruned hierarchy adds its clamped prune level + 1, date-time
			// binning its prune level + 1, anything else 1. Example: a hierarchy pruned at 1 plus
			// one plain column gives 3.
			var count = 0;
			foreach (var expression in expressions.AxisExpressions)
			{
				if (expression.IsSimplePrunedHierarchyLevel)
				{
					count += GetExpressionPruneLevel(expression, dataTable) + 1;
				}
				else if (expression.IsBinByDateTime)
				{
					count += expression.BinByDateTimeParameters.PruneLevel + 1;
				}
				else
				{
					++count;
				}
			}
			return count;
		}
		
		private static void SetHeadersCount(HeaderSizeCollection list, int count, int size)
		{
			// Resizes the list to count while keeping existing values: equal is left alone, 0
			// clears, longer is cut from the end, shorter is padded with size. Example: [20, 30,
			// 40] with count 1 gives [20]; [20] with count 3 and size 80 gives [20, 80, 80].
			if (list.Count == count)
			{
				// Already the correct length.
			}
			else if (count == 0)
			{
				list.InternalClear();
			}
			else if (list.Count > count)
			{
				list.RemoveRange(count, list.Count - count);
			}
			else if (list.Count < count)
			{
				for (var i = list.Count; i < count; ++i)
				{
					list.InternalAdd(size);
				}
			}
		}

		#region Serialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Serialization info is keyed by name, so this order need not match the
			// deserialization constructor's; the persisting version decides the style dictionary
			// format and whether the formatting-axis fields are written.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableFont);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableHeaderFont);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableTotalsFont);
			SerializeProperty(info, context, showGridlines);
			SerializeProperty(info, context, showRenderStatistics);
			SerializeProperty(info, context, cellWidth);
			SerializeProperty(info, context, cellHeight);
			SerializeProperty(info, context, showRowGrandTotal);
			SerializeProperty(info, context, showColumnGrandTotal);
			SerializeProperty(info, context, showAxisSelectors);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnAxis, columnAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, rowAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.MeasureAxis, measureAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnHeaderHeights, columnHeaderHeights);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowHeaderWidths, rowHeaderWidths);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, formatting);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, defaultFormatting);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Coloring, coloring);
			SerializeProperty(info, context, colorCategory);
			SerializeProperty(info, context, sortRowsCategory);
			SerializeProperty(info, context, sortRowsOrder);
			SerializeProperty(info, context, sortColumnsCategory);
			SerializeProperty(info, context, sortColumnsOrder);
			SerializeProperty(info, context, exportDataEnabled);
			SerializeProperty(info, context, scrollbarPosition);
			SerializeProperty(info, context, columnSubtotalsLayout);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnSubtotals, columnSubtotals);
			SerializeProperty(info, context, topNRowCount);
			SerializeProperty(info, context, topNColumnCount);
			SerializeProperty(info, context, showTopNRows);
			SerializeProperty(info, context, showTopNColumns);
			SerializeProperty(info, context, indicateHiddenColumns);
			SerializeProperty(info, context, indicateHiddenRows);

			var version = StreamingContextExtensions.GetPersistingVersion(context);
			SerializeProperty(info, context, columnWidths);
			// From version 46 the style dictionaries are stored as they are; below it they are
			// written as arrays with table styling properties removed and empty styles dropped.
			if (version.IsGreaterThanOrEqual(46, 0))
			{
				SerializeProperty(info, context, columnHeaderStyle);
				SerializeProperty(info, context, rowHeaderStyle);
			}
			else
			{
				info.AddValue(((UndoableNodeBase)columnHeaderStyle).Name, FilterProperties(columnHeaderStyle), typeof(KeyValuePair<CategoryKey, string>[]));
				info.AddValue(((UndoableNodeBase)rowHeaderStyle).Name, FilterProperties(rowHeaderStyle), typeof(KeyValuePair<CategoryKey, string>[]));
			}
			SerializeProperty(info, context, emptyCellText);
			SerializeProperty(info, context, sortRowsMode);
			SerializeProperty(info, context, rowHeaderScroll);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Totals, totals);
			if (version.IsGreaterThanOrEqual(36, 0))
			{
				SerializeProperty(info, context, formattingAxisIsSet);
				SerializeProperty(info, context, formattingAxis);
				SerializeProperty(info, context, formattingAxisLevel);
			}
		}

		private static KeyValuePair<CategoryKey, string>[] FilterProperties(IEnumerable<KeyValuePair<CategoryKey, string>> source)
		{
			// Strips the added table styling properties from each style's JSON and keeps only
			// pairs whose remaining JSON is not empty.
			var result = new List<KeyValuePair<CategoryKey, string>>();
			foreach (var pair in source)
			{
				var bundle = new StyleBundle(pair.Value);
				bundle.RemoveProperties(TableBase.AddedTableStylingProperties);
				var json = bundle.ToJson();
				if (!string.IsNullOrEmpty(json))
				{
					result.Add(new KeyValuePair<CategoryKey, string>(pair.Key, json));
				}
			}
			return result.ToArray();
		}

		#endregion

		protected override Trigger GetRenderTriggerCore()
		{
			// Rendering follows appearance, marking, plot values and the cell map.
			return Trigger.CreateCompositeTrigger(
				AppearanceTrigger,
				PlotDataModel.MarkingTrigger,
				PlotDataModel.ValuesTrigger,
				Trigger.CreatePropertyTrigger(this, PropertyNames.CellMap));
		}

		protected override object GetService(Type serviceType)
		{
			// The plot itself provides each coloring-related service interface; any other type
			// goes to the base.
			if (serviceType == typeof(IColorValueFormatter_OBSOLETE))
			{
				return this;
			}
			if (serviceType == typeof(IColorRuleVisualization))
			{
				return this;
			}
			if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
			{
				return this;
			}
			if (serviceType == typeof(ITabularColoringPlot))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		protected override string GenerateAutoTitleCore()
		{
			// Each present part sets one decimal digit: measures 100, rows 10, columns 1. Example:
			// measures and rows with only the default column names level on columns give 110, the
			// rows title; any sum below 100 means no measures and gives the default dynamic title.
			var measurePart = MeasureAxis.PlotExpression.IsEmpty ? 0 : 100;
			var rowPart = RowAxis.PlotExpression.IsEmpty || RowAxis.PlotExpression.IsSingleDefaultColumnNamesLevel ? 0 : 10;
			var columnPart = ColumnAxis.PlotExpression.IsEmpty || ColumnAxis.PlotExpression.IsSingleDefaultColumnNamesLevel ? 0 : 1;
			switch (measurePart + rowPart + columnPart)
			{
				case 111:
					return Resources.CrossTablePlotAutoTitleRowsColumns;
				case 110:
					return Resources.CrossTablePlotAutoTitleRows;
				case 101:
					return Resources.CrossTablePlotAutoTitleColumns;
				case 100:
					return Resources.CrossTablePlotAutoTitleOnlyMeasure;
				default:
					return Resources.CrossTableDefaultDynamicTitle;
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			// Registers handlers that keep dependent state in line with axis and legend changes;
			// the invariant keepers can also be run on demand through EnsureInvariantHolds.
			base.DeclareInternalEventHandlers(eventManager);

			// Reset the row header widths and styles when the row expression changes
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
				(changedNode, propertyName) =>
				{
					// A new row expression resizes the row header widths, drops row header styles
					// and clears the column sort category.
					SetHeadersCount(rowHeaderWidths, ExpressionLevelCount(rowAxis.PlotExpression, Data.DataTableReference), ColumnHeaderDefaultWidth);
					RowHeaderStyle.Clear();
					
					SortColumnsCategory = null;
				},
				Trigger.CreatePropertyTrigger(rowAxis, Axis.PropertyNames.PlotExpression));
			
			// Update the color category according to axis settings
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, UpdateColorCategory, Trigger.CreatePropertyTrigger(this, Visualization.PropertyNames.DataConfiguration));

			// Keep the number of column header heights in line with the column expression
			eventManager.AddInvariantKeeper(SetColumnHeaderHeights, PrivatePropertyNames.ColumnHeaderHeights, Trigger.CreatePropertyTrigger(columnAxis, Axis.PropertyNames.PlotExpression));
			
			// Clear column header styles and column widths when the expression changes
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
										 (node, property) => 
										 {
											 // A new column expression drops column header styles
											 // and widths and clears the row sort category.
											 ColumnHeaderStyle.Clear();
											 ColumnWidths.Clear();
											 SortRowsCategory = null;
										 },
										 Trigger.CreatePropertyTrigger(columnAxis, Axis.PropertyNames.PlotExpression));
			
			// Keep the visibility of the measure axis legend item and the coloring legend item in sync.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, 
				(node, property) =>
				{
					// The two legend handlers copy visibility in both directions; each writes only
					// when the values differ, so a change does not bounce between them.
					if (MeasureAxis.LegendItem.Visible != Colorings.LegendItem.Visible)
					{
						MeasureAxis.LegendItem.Visible = Colorings.LegendItem.Visible;
					}
				},
				Trigger.CreatePropertyTrigger(Colorings.LegendItem, LegendItem.PropertyNames.Visible));
			
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, 
				(node, property) =>
				{
					if (!Colorings.LegendItem.Visible.Equals(MeasureAxis.LegendItem.Visible))
					{
						Colorings.LegendItem.Visible = MeasureAxis.LegendItem.Visible;
					}
				},
				Trigger.CreatePropertyTrigger(MeasureAxis.LegendItem, LegendItem.PropertyNames.Visible));

			// Subtotal definitions follow the row hierarchy: they are updated when the data table,
			// the row expression or the row mapper values change.
			var triggerTableChanged = Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference);
			var triggerRowAxisChanged = Trigger.CreatePropertyTrigger(RowAxis, Axis.PropertyNames.Expression);
			var triggerRowHierarchyChanged = Trigger.CreateSubTreeTrigger(RowAxis, typeof(MapperReference), MapperReference.PropertyNames.Values);
			eventManager.AddInvariantKeeper(UpdateColumnSubtotals, PrivatePropertyNames.ColumnSubtotals, Trigger.CreateCompositeTrigger(triggerTableChanged, triggerRowAxisChanged, triggerRowHierarchyChanged));
		}

		private void UpdateColorCategory(DocumentNode changedNode, PropertyName propertyName)
		{
			// Drops the color category when the measure axis no longer has exactly one expression,
			// or when no row or column expression has the category's display name. Example:
			// ColorCategory Region with rows [Region] stays; removing Region from rows resets it
			// to Empty.
			if (!MeasureAxis.PlotExpression.IsSingle)
			{
				colorCategory.Value = CategoryKey.Empty;
				return;
			}
			var rowContainsColorKey = rowAxis.PlotExpression.AxisExpressions.Any(rowPart => Equals(ColorCategory, new CategoryKey(rowPart.GetDisplayName())));
			var columnContainsColorKey = false;
			if(!rowContainsColorKey)
            {
				foreach(var columnPart in columnAxis.PlotExpression.AxisExpressions)
                {
					if (Equals(ColorCategory, new CategoryKey(columnPart.GetDisplayName())))
					{
						columnContainsColorKey = true;
						break;
					}
				}
            }

			var anyAxisContainsColorKey = rowContainsColorKey || columnContainsColorKey;

			if (!anyAxisContainsColorKey)
			{
				colorCategory.Value = CategoryKey.Empty;
			}
		}
	}
}
