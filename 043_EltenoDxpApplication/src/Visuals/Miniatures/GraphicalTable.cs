/*
 * Defines a graphical table visualization: rows come from one categorical row axis, and each
 * column hosts a miniature visualization such as a sparkline, calculated value, icon or bullet
 * graph. Settings are kept as undoable document properties. The deserialization constructor and
 * GetObjectData must read and write the same property names, with the column header line count
 * gated on persistence version 38. The table serves itself to its columns as
 * IMiniatureVisualizationHost, which supplies data table, marking and row axis triggers.
 * EnumeratePlotDetails walks the visible leaf rows through per-column cell producers and feeds
 * both tooltips and tab-separated text export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.GraphicalTableHeader;
using Elteno.Dxp.Application.Visuals.Configuration.RowSpacing;
using Elteno.Dxp.Application.Visuals.Configuration.ShowCellBorders;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Provides the functionality of a graphical table.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[ToolContext]
	[PersistenceVersion(38, 0)]
	[PersistenceCompatibilityFieldAdded(38, 0, "ColumnHeaderLineCount", typeof(bool))]
	public sealed class GraphicalTable : TableBase, IMiniatureVisualizationHost, IExportableTabularVisualization
	{
		/// <summary>
		/// Upper bound for AdditionalValueRowHeight. The setter accepts 0 through this value
		/// inclusive, so 200 is valid and 201 is rejected.
		/// </summary>
		internal const int AdditionalRowHeightMax = 200;

		/// <summary>
		/// Gets and sets the property names for this visualization.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : Visualization.PropertyNames
		{
			/// <summary>
			/// The name of the additional value row height property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName AdditionalValueRowHeight = CreatePropertyName("AdditionalValueRowHeight");
			/// <summary>
			/// The name of the header column width property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName HeaderColumnWidth = CreatePropertyName("HeaderColumnWidth");
			/// <summary>
			/// The name of the indicate hidden rows property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName IndicateHiddenRows = CreatePropertyName("IndicateHiddenRows");
			/// <summary>
			/// The name of the show cell borders property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowCellBorders = CreatePropertyName("ShowCellBorders");
			/// <summary>
			/// The name of the show headers columns property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowHeaderColumnHeader = CreatePropertyName("ShowHeaderColumnHeader");
			/// <summary>
			/// The name of the show header row property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowHeaderRow = CreatePropertyName("ShowHeaderRow");
			/// <summary>
			/// The name of the show top N rows property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowTopNRows = CreatePropertyName("ShowTopNRows");
			/// <summary>
			/// The name of the top N rows count property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TopNRowCount = CreatePropertyName("TopNRowCount");
			/// <summary>
			/// The name of the show row axis selector property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowRowAxisSelector = CreatePropertyName("ShowRowAxisSelector");
			/// <summary>
			/// The name of the table font property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableFont = new FontPropertyName("TableFont", FontCategory.GraphicalTableText);
			/// <summary>
			/// The name of the table header font property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableHeaderFont = new FontPropertyName("TableHeaderFont", FontCategory.GraphicalTableHeader);
			/// <summary>
			/// The name of the table section header font property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName TableSectionHeaderFont = new FontPropertyName("TableSectionHeaderFont", FontCategory.GraphicalTableSectionHeader);
			/// <summary>
			/// Internal name for the persisted scroll position.
			/// OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE compares against it to
			/// handle scrolling separately from other property changes.
			/// </summary>
			internal static readonly PropertyName ScrollbarPosition = CreatePropertyName("ScrollbarPosition");
			/// <summary>
			/// The name of the column header line count property.
			/// </summary>
			[ApiVersion("10.2.0")]
			public static readonly PropertyName ColumnHeaderLineCount = CreatePropertyName("ColumnHeaderLineCount");
		}

		/// <summary>
		/// Names for the three child nodes created as read-only properties. Both constructors and
		/// GetObjectData use them, so renaming one changes the persisted key.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Key under which the column collection is stored and restored.
			/// </summary>
			public static readonly PropertyName Columns = CreatePropertyName("Columns");
			/// <summary>
			/// Key for the row axis node, which is created with the name "Rows" in the default
			/// constructor.
			/// </summary>
			public static readonly PropertyName RowAxis = CreatePropertyName("RowAxis");
			/// <summary>
			/// Key for the sort info collection that SetSortByColumn edits.
			/// </summary>
			public static readonly PropertyName SortInfos = CreatePropertyName("SortInfos");
		}

		/// <summary>
		/// Extra pixel height for value rows. It is validated against 0..AdditionalRowHeightMax in
		/// its setter and defaults to 6.
		/// </summary>
		readonly UndoableProperty<int> additionalValueRowHeight;
		/// <summary>
		/// Column collection, created once and never replaced. Triggers in
		/// GetInitializationTrigger, GetNodeTrigger and SubscribeToStreamingData all watch its
		/// Items property.
		/// </summary>
		readonly GraphicalTableColumnCollection columns;
		readonly UndoableProperty<int> headerColumnWidth;
		readonly UndoableProperty<bool> indicateHiddenRows;
		/// <summary>
		/// Row axis; its plot expression decides whether a header column exists at all (see
		/// HeaderColumnCount).
		/// </summary>
		readonly CategoricalAxis rowAxis;
		/// <summary>
		/// Stored as an int Point. InternalScrollPosition converts it to and from the long-based
		/// PixelPoint.
		/// </summary>
		readonly UndoableProperty<Point> scrollbarPosition;
		readonly UndoableProperty<bool> showCellBorders;
		readonly UndoableProperty<bool> showHeaderColumnHeader;
		readonly UndoableProperty<bool> showHeaderRow;
		readonly UndoableProperty<bool> showTopNRows;
		readonly UndoableProperty<int> topNRowCount;
		readonly UndoableProperty<bool> showRowAxisSelector;
		/// <summary>
		/// Ordered sort state for columns, edited only through SetSortByColumn inside an internal
		/// transaction.
		/// </summary>
		readonly GraphicalTableColumnSortInfoCollection sortInfos;
		/// <summary>
		/// Number of column header lines, limited to 1..100 by its setter. It defaults to 1 and is
		/// absent from documents persisted before version 38.
		/// </summary>
		readonly UndoableProperty<int> columnHeaderLineCount;

		/// <summary>
		/// Initializes a new instance of <see cref="GraphicalTable"/>.
		/// </summary>
		GraphicalTable()
		{
			// The three child nodes are created before the plain properties, matching the order in
			// which the deserialization constructor restores them.
			CreateReadOnlyProperty(PrivatePropertyNames.RowAxis, new CategoricalAxis("Rows"), out rowAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Columns, new GraphicalTableColumnCollection(), out columns);
			CreateReadOnlyProperty(PrivatePropertyNames.SortInfos, new GraphicalTableColumnSortInfoCollection(), out sortInfos);

			// Defaults for a new table: header column 150 wide, headers, borders and row selector
			// shown, extra row height 6, top-N indicator off with a count of 5, and scrolled to
			// the origin.
			CreateProperty(PropertyNames.HeaderColumnWidth, out headerColumnWidth, 150);
			CreateProperty(PropertyNames.ShowHeaderColumnHeader, out showHeaderColumnHeader, true);
			CreateProperty(PropertyNames.ShowCellBorders, out showCellBorders, true);
			CreateProperty(PropertyNames.AdditionalValueRowHeight, out additionalValueRowHeight, 6);
			CreateProperty(PropertyNames.ShowRowAxisSelector, out showRowAxisSelector, true);
			CreateProperty(PropertyNames.ShowHeaderRow, out showHeaderRow, true);
			CreateProperty(PropertyNames.ShowTopNRows, out showTopNRows, false);
			CreateProperty(PropertyNames.IndicateHiddenRows, out indicateHiddenRows, true);
			CreateProperty(PropertyNames.TopNRowCount, out topNRowCount, 5);
			CreateProperty(PropertyNames.ScrollbarPosition, out scrollbarPosition, Point.Empty);

			// Default of one header line. The deserialization constructor uses the same default
			// for documents older than version 38.
			CreateProperty(PropertyNames.ColumnHeaderLineCount, out columnHeaderLineCount, 1);

			// Called after every property exists, because it sets up the legend items from the
			// finished node.
			InitLegendItems();
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		GraphicalTable(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the child nodes under the same keys that GetObjectData writes, so a
			// document round-trips to the same row axis, columns and sort infos.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, out rowAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, out columns);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SortInfos, out sortInfos);

			// The three fonts are nullable properties with no backing field. They are restored by
			// name, and an absent value leaves the font to be resolved from styles by GetFontInfo.
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableFont);
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableHeaderFont);
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.TableSectionHeaderFont);

			DeserializeProperty(info, context, PropertyNames.HeaderColumnWidth, out headerColumnWidth);
			DeserializeProperty(info, context, PropertyNames.ShowHeaderColumnHeader, out showHeaderColumnHeader);
			DeserializeProperty(info, context, PropertyNames.ShowCellBorders, out showCellBorders);
			DeserializeProperty(info, context, PropertyNames.AdditionalValueRowHeight, out additionalValueRowHeight);
			DeserializeProperty(info, context, PropertyNames.ShowRowAxisSelector, out showRowAxisSelector);
			DeserializeProperty(info, context, PropertyNames.ShowHeaderRow, out showHeaderRow);
			DeserializeProperty(info, context, PropertyNames.ShowTopNRows, out showTopNRows);
			DeserializeProperty(info, context, PropertyNames.IndicateHiddenRows, out indicateHiddenRows);
			DeserializeProperty(info, context, PropertyNames.TopNRowCount, out topNRowCount);
			DeserializeProperty(info, context, PropertyNames.ScrollbarPosition, out scrollbarPosition);
			// Documents persisted before version 38 carry no ColumnHeaderLineCount entry. Reading
			// it would fail, so a fresh property with the default of 1 is created instead; this
			// matches the PersistenceCompatibilityFieldAdded attribute on the class.
			if (GetPersistedVersion(info, context, typeof(GraphicalTable)).IsLessThan(38, 0))
			{
				CreateProperty(PropertyNames.ColumnHeaderLineCount, out columnHeaderLineCount, 1);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ColumnHeaderLineCount, out columnHeaderLineCount);
			}
		}

		/// <summary>
		/// Gets or sets the number of lines used for the display of the column headers
		/// </summary>
		[ApiVersion("10.2.0")]
		public int ColumnHeaderLineCount
		{
			get
			{
				return this.columnHeaderLineCount.Value;
			}

			set
			{
				// Rejects values outside 1..100 before storing. For example, 0 or 101 throws,
				// while 3 is stored and undoable.
				Robustness.ValidateArgumentRange(nameof(ColumnHeaderLineCount), 1, 100, value);
				this.columnHeaderLineCount.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of pixels to be used as additional height for rows connected to a value axis (i.e. not category rows).
		/// </summary>
		[ApiVersion("4.0.0")]
		public int AdditionalValueRowHeight
		{
			get { return additionalValueRowHeight.Value; }
			set
			{
				// The range check runs before the undoable assignment, so an out-of-range value
				// never enters the undo history.
				Robustness.ValidateArgumentRange(nameof(AdditionalValueRowHeight), 0, AdditionalRowHeightMax, value);
				additionalValueRowHeight.Value = value;
			}
		}

		/// <summary>
		/// Gets the graphical table columns.
		/// </summary>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumnCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the hidden rows should be indicated when zooming.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool IndicateHiddenRows
		{
			get { return indicateHiddenRows.Value; }
			set
			{
				// Only stores the flag; how hidden rows are shown during zooming is decided by the
				// rendering code that reads it.
				indicateHiddenRows.Value = value;
			}
		}

		/// <summary>
		/// Gets categorical axis for this visualization.
		/// Rows in this table is controlled by this axis.
		/// </summary>
		[ApiVersion("4.0.0")]
		public CategoricalAxis RowAxis
		{
			get
			{
				return rowAxis;
			}
		}

		/// <summary>
		/// Gets or sets the width of the header column.
		/// </summary>
		[ApiVersion("4.0.0")]
		public int HeaderColumnWidth
		{
			get { return headerColumnWidth.Value; }
			// No range check is applied here, unlike the row height and header line count setters.
			set { headerColumnWidth.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if borders should be drawn for each cell or only for column groups and corners.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowCellBorders
		{
			get { return showCellBorders.Value; }
			set { showCellBorders.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the header column should display its column name.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowHeaderColumnHeader
		{
			get { return showHeaderColumnHeader.Value; }
			set { showHeaderColumnHeader.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the header row is visible.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowHeaderRow
		{
			get { return showHeaderRow.Value; }
			set { showHeaderRow.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the top N rows count indicator is visible.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowTopNRows
		{
			get { return showTopNRows.Value; }
			set { showTopNRows.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating the number of rows the top N rows indicator indicates.
		/// </summary>
		[ApiVersion("4.0.0")]
		public int TopNRowCount
		{
			get { return topNRowCount.Value; }
			set { topNRowCount.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value indicating if the row axis selector is visible in the visualization.
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowRowAxisSelector
		{
			get { return showRowAxisSelector.Value; }
			set { showRowAxisSelector.Value = value; }
		}

		/// <summary>
		/// Gets the sort information for the graphical table.
		/// </summary>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumnSortInfoCollection SortInfos
		{
			get { return sortInfos; }
		}

		/// <summary>
		/// Gets or sets the font used for the contents of the miniature visualization cells.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use TableFontMetadata instead.")]
		[ApiVersion("4.0.0")]
		public Font TableFont
		{
			// Wraps the platform-neutral font getter and converts the result to a System.Drawing
			// font.
			get { return TableFontInternal.ConvertToSystemDrawing(); }
			set { TableFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Resolves the effective cell font through GetFontInfo using the tabular content and table
		/// cell containment, so a value comes back even when no explicit font is stored.
		/// </summary>
		internal FontMetadata TableFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				return this.GetFontInfo(PropertyNames.TableFont, ContainmentModel.TabularContent, ContainmentModel.TableCell).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set
			{
				// Null is rejected. Clearing the explicit font is only possible through
				// TableFontInfo, which accepts a null FontInfo.
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.TableFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont TableFontInternal
		{
			// Converts the resolved metadata back to a FontInfo and returns a cached SfFont built
			// from it.
			get { return TableFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Wraps the SfFont in a FontInfo and stores it as the explicit table font,
				// replacing any style-derived value.
				this.TableFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Gets or sets the font used for the row axis header.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use TableHeaderFontMetadata instead.")]
		[ApiVersion("4.0.0")]
		public Font TableHeaderFont
		{
			get { return TableHeaderFontInternal.ConvertToSystemDrawing(); }
			set { TableHeaderFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Unlike TableFontMetadata, the lookup path is built explicitly from the table cell under
		/// tabular content and tagged with the "column-header" class before the font is resolved.
		/// </summary>
		public FontMetadata TableHeaderFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				// The path is rooted at this visualization, so class-based styles that match it
				// can affect the resolved header font.
				Box path = Box.CreatePath(ContainmentModel.TableCell[ContainmentModel.TabularContent], this);
				path.AddClass("column-header");
				return this.GetFontInfo(PropertyNames.TableHeaderFont, path).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.TableHeaderFontInfo = value.ToFontInfo();
			}
		}

		/// <summary>
		/// Same Font, SfFont and FontInfo chain as TableFontInternal, but for the header font
		/// property.
		/// </summary>
		internal SfFont TableHeaderFontInternal
		{
			get { return TableHeaderFontMetadata.ToFontInfo().ToCachedFont(); }
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.TableHeaderFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Gets or sets the font used for the section headers.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use TableSectionHeaderFontMetadata instead.")]
		[ApiVersion("4.0.0")]
		public Font TableSectionHeaderFont
		{
			get { return TableSectionHeaderFontInternal.ConvertToSystemDrawing(); }
			set { TableSectionHeaderFontInternal = value.ConvertToSfFont(); }
		}

		/// <summary>
		/// Resolves the section header font from its own property name, using the same
		/// "column-header" tagged cell path as TableHeaderFontMetadata.
		/// </summary>
		public FontMetadata TableSectionHeaderFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				Box path = Box.CreatePath(ContainmentModel.TableCell[ContainmentModel.TabularContent], this);
				path.AddClass("column-header");
				return this.GetFontInfo(PropertyNames.TableSectionHeaderFont, path).ToMetadata();
			}
			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.TableSectionHeaderFontInfo = value.ToFontInfo();
			}
		}

		/// <summary>
		/// Cached SfFont form of the section header font, derived on every get from the resolved
		/// metadata.
		/// </summary>
		internal SfFont TableSectionHeaderFontInternal
		{
			get
			{
				return this.TableSectionHeaderFontMetadata.ToFontInfo().ToCachedFont();
			}
			set
			{
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				this.TableSectionHeaderFontInfo = new FontInfo(value);
			}
		}

		#region Font Handling

		/// <summary>
		/// Raw explicit table font. Null means no explicit value is stored, and readers go through
		/// GetFontInfo for the effective font.
		/// </summary>
		internal FontInfo? TableFontInfo
		{
			get
			{
				return this.GetNullableProperty((FontPropertyName)PropertyNames.TableFont);
			}
			set
			{
				this.SetNullableProperty((FontPropertyName)PropertyNames.TableFont, value);
			}
		}

		/// <summary>
		/// Raw explicit header font, stored as a nullable property rather than a field.
		/// </summary>
		internal FontInfo? TableHeaderFontInfo
		{
			get
			{
				return this.GetNullableProperty((FontPropertyName)PropertyNames.TableHeaderFont);
			}
			set
			{
				this.SetNullableProperty((FontPropertyName)PropertyNames.TableHeaderFont, value);
			}
		}

		/// <summary>
		/// Raw explicit section header font, also written by TableSectionHeaderFontMetadata and
		/// TableSectionHeaderFontInternal.
		/// </summary>
		internal FontInfo? TableSectionHeaderFontInfo
		{
			get
			{
				return this.GetNullableProperty((FontPropertyName)PropertyNames.TableSectionHeaderFont);
			}
			set
			{
				this.SetNullableProperty((FontPropertyName)PropertyNames.TableSectionHeaderFont, value);
			}
		}

		#endregion

		/// <summary>
		/// A graphical table always draws from a single data table.
		/// </summary>
		internal override bool SupportsMultipleTables
		{
			get { return false; }
		}

		/// <summary>
		/// True only when every column's miniature visualization inherits the table's filtering.
		/// With no columns it is true, since All on an empty sequence returns true.
		/// </summary>
		internal bool UseRowMarking
		{
			get
			{
				return Columns.All(column => column.Visualization.InheritFiltering);
			}
		}

		/// <summary>
		/// Text used for the row axis in exports, produced by the shared axis text helper.
		/// </summary>
		internal string RowAxisTextForExport
		{
			get { return GetAxisTextForExport(RowAxis); }
		}

		/// <summary>
		/// Either 0 or 1: the header column exists only when the row axis has a plot expression.
		/// </summary>
		internal int HeaderColumnCount
		{
			get
			{
				if (RowAxis.PlotExpression.IsEmpty)
				{
					return 0;
				}
				return 1;
			}
		}

		/// <summary>
		/// Int32.MaxValue in the stored Point is a sentinel that maps to long.MaxValue. For
		/// example, Point(120, Int32.MaxValue) reads back as PixelPoint(120, long.MaxValue).
		/// </summary>
		internal override PixelPoint InternalScrollPosition
		{
			get
			{
				var point = scrollbarPosition.Value;
				long x = point.X == Int32.MaxValue ? long.MaxValue : point.X;
				long y = point.Y == Int32.MaxValue ? long.MaxValue : point.Y;
				return new PixelPoint(x, y);
			}
			set
			{
				// Negative positions throw before anything is stored.
				if (value.X < 0L || value.Y < 0L)
				{
					throw new ArgumentOutOfRangeException("value", "The scrollbar position cannot be negative.");
				}
				// The reverse mapping turns long.MaxValue into Int32.MaxValue, so the sentinel
				// survives a set and get round trip. Other values are cast to int.
				int x = value.X == long.MaxValue ? Int32.MaxValue : (int) value.X;
				int y = value.Y == long.MaxValue ? Int32.MaxValue : (int) value.Y;
				scrollbarPosition.Value = new Point(x, y);
			}
		}

		/// <summary>
		/// Lets hosted miniature visualizations react when the table's data table reference
		/// changes.
		/// </summary>
		Trigger IMiniatureVisualizationHost.GetDataTableReferenceTrigger()
		{
			return Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.DataTableReference);
		}

		string IMiniatureVisualizationHost.GetId()
		{
			// The host id is the string form of this node's document id, which identifies the
			// owner to the columns.
			return DocumentNodeId.ToString();
		}

		/// <summary>
		/// Fires when the marking reference of the table's data changes.
		/// </summary>
		Trigger IMiniatureVisualizationHost.GetMarkingReferenceTrigger()
		{
			return Trigger.CreatePropertyTrigger(Data, VisualizationData.PropertyNames.MarkingReference);
		}

		/// <summary>
		/// Combines changes to the row axis expression or evaluation mode with the
		/// separate-marked-color setting; these are the host properties a column depends on.
		/// </summary>
		Trigger IMiniatureVisualizationHost.GetPropertiesTrigger()
		{
			return Trigger.CreateCompositeTrigger(new[]
			                                      {
				                                      Trigger.CreatePropertyTrigger(rowAxis, Axis.PropertyNames.Expression, Axis.PropertyNames.EvaluationMode),
				                                      Trigger.CreatePropertyTrigger(this, PropertyNames.UseSeparateColorForMarkedItems)
			                                      }
			);
		}

		internal override void Accept(IVisualizationVisitor visitor)
		{
			visitor.Visit(this);
		}

		internal override bool SupportsFilterRulesCore()
		{
			return true;
		}

		internal override bool SupportsSelections()
		{
			return true;
		}

		/// <summary>
		/// Selections are applied to the row axis only when it is not parameterized.
		/// </summary>
		internal override void HandleMultipleSelectionsCore()
		{
			if (!RowAxis.IsParameterized)
			{
				ApplySelectionsOnAxis(RowAxis);
			}
		}

		/// <summary>
		/// Clears references on the base, on the row axis and on each column's miniature
		/// visualization, so no child keeps pointing at a removed data table.
		/// </summary>
		internal override void ClearDataReferencesCore()
		{
			base.ClearDataReferencesCore();
			RowAxis.ClearDataReferences();
			foreach (var column in Columns)
			{
				column.Visualization.ClearDataReferences();
			}
		}

		/// <summary>
		/// Passes false, so tooltips get the header row plus only the marked rows.
		/// </summary>
		internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
		{
			foreach (var item in EnumeratePlotDetails(false))
			{
				toolTips.Add(item);
			}
		}

		/// <summary>
		/// Auto-configuration runs in three steps: pick a categorical row column when the data
		/// table is not external, make sure at least one column exists and is configured, then set
		/// legend visibility.
		/// </summary>
		internal override void AutoConfigureCore()
		{
			base.AutoConfigureCore();

			var dataTable = Data.DataTableReference;

			// Reference equality keeps column lookup by identity rather than by any overridden
			// Equals on DataColumn.
			var usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			if (!dataTable.IsExternal)
			{
				// When no categorical column is found, the row axis keeps its current expression
				// and mode.
				var categoryColumn = ColumnCategories.FindCategoricalColumn(dataTable, usedColumns, false);
				if (categoryColumn != null)
				{
					RowAxis.AxisMode = AxisMode.Categorical;
					RowAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(categoryColumn);
				}
			}

			// An empty table receives exactly one new column, of the type chosen in
			// GraphicalTablePreferences. Sparkline is used when no preference is available.
			if (Columns.Count == 0)
			{
				MiniatureVisualizationType startupColumnType = MiniatureVisualizationType.Sparkline;
				var preference = Context.GetService<PreferenceManager>().GetPreference<GraphicalTablePreferences>();
				if (preference != null)
				{
					startupColumnType = preference.InitialColumn;
				}

				MiniatureVisualization visualization = null;
				switch (startupColumnType)
				{
					case MiniatureVisualizationType.Sparkline:
						Columns.AddNew<SparklineMiniatureVisualization>(out var sparklineMiniatureVisualization);
						visualization = sparklineMiniatureVisualization;
						break;
					case MiniatureVisualizationType.CalculatedValue:
						Columns.AddNew<CalculatedValueMiniatureVisualization>(out var calculatedValueMiniatureVisualization);
						visualization = calculatedValueMiniatureVisualization;
						break;
					case MiniatureVisualizationType.Icon:
						Columns.AddNew<IconMiniatureVisualization>(out var iconMiniatureVisualization);
						visualization = iconMiniatureVisualization;
						break;
					case MiniatureVisualizationType.BulletGraph:
						Columns.AddNew<BulletGraphMiniatureVisualization>(out var bulletGraphMiniatureVisualization);
						visualization = bulletGraphMiniatureVisualization;
						break;
				}

				// A preference value that matches no case leaves visualization null, so no column
				// is added.
				if (visualization != null)
				{
					visualization.AutoConfigure();
				}
			}
			else
			{
				// Existing columns are kept and each is auto-configured again rather than
				// replaced.
				foreach (var column in Columns)
				{
					column.Visualization.AutoConfigure();
				}
			}

			SetAutoConfigureLegendVisibility();
		}

		/// <summary>
		/// The legend is hidden when the cross table legend preference is off, or when every legend
		/// item is empty or invisible. With zero legend items the second test is true, so the
		/// legend is hidden.
		/// </summary>
		internal void SetAutoConfigureLegendVisibility()
		{
			bool hideLegend =
				!Context.GetService<PreferenceManager>().GetPreference<CrossTablePreferences>().LegendVisible ||
				Legend.Items.All(legendItem => !legendItem.HasContent || !legendItem.Visible);

			Legend.Visible = !hideLegend;
		}

		/// <summary>
		/// Clears marking in this table's data table. It does nothing when either the marking or
		/// the data table reference is null.
		/// </summary>
		internal void ClearMarkedRows()
		{
			DataMarkingSelection markingSelection = Data.MarkingReference;
			if (markingSelection == null)
			{
				return;
			}

			DataTable table = Data.DataTableReference;
			if (table == null)
			{
				return;
			}

			markingSelection.ClearMarking(table);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
		{
			base.ConfigurePlotData(conf);
			// A new Guid is appended on every call, so each configuration gets a distinct view
			// name.
			conf.ViewName = "MiniVizTable" + Guid.NewGuid();
			// Streaming support follows the global feature toggle rather than any per-table
			// setting.
			conf.SupportsStreaming = Elteno.Dxp.Internal.FeatureToggles.AllowStreamingEverywhere;
		}

		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
		{
			base.ConfigurePlotDataTriggers(triggers);
			// Plot data is rebuilt when the row axis data configuration changes, in addition to
			// the base triggers.
			triggers.Add(Trigger.CreatePropertyTrigger(RowAxis, Axis.PropertyNames.DataConfiguration));
		}

		internal override IList<IDataAxis> GetAxes()
		{
			var result = base.GetAxes();
			// Appends the row axis to the axes from the base, so the row categories take part in
			// the plot data.
			result.Add(this.rowAxis.DataConfiguration);
			return result;
		}

		internal override void GeneratePlotIssues(VisualizationIssueCollection issues)
		{
			base.GeneratePlotIssues(issues);

			// Issues are gathered column by column, and each is labelled with the column title so
			// the user can tell which column is at fault.
			foreach (var column in columns)
			{
				var innerIssues = new VisualizationIssueCollection();
				var miniViz = column.Visualization;
				// Data model errors take precedence: every error string is reported as a separate
				// Error under the prefix message, and the column's own issues are not generated.
				if (miniViz.PlotDataModel.HasErrors)
				{
					string preMessage = Localization.Format(Resources.GraphicalTableInvalidConfigurationOfColumn, column.Title);
					List<string> errors = new List<string>();
					miniViz.PlotDataModel.GetErrors(errors);
					foreach (string error in errors)
					{
						issues.Report(preMessage, error, SeverityRank.Error);
					}
				}
				else
				{
					miniViz.GeneratePlotIssues(innerIssues);
					foreach (VisualizationIssue nextIssue in innerIssues)
					{
						// Re-titles each inner issue with the column appended. For example, an
						// issue titled "Missing value" from column "Sales" is reported as "Missing
						// value (Sales)" with its original message and rank.
						var title = Localization.Format("{0} ({1})", nextIssue.Title, column.Title);
						issues.Report(title, nextIssue.Message, nextIssue.Rank);
					}
				}
			}
		}

		internal override void GeneratePlotMessagesCore(IList<PlotMessage> messages)
		{
			base.GeneratePlotMessagesCore(messages);

			// The check only applies when streaming is not allowed everywhere. In that case a
			// column that filters independently of the table and whose filterings depend on
			// streaming data gets one error message.
			if (!Elteno.Dxp.Internal.FeatureToggles.AllowStreamingEverywhere)
			{
				foreach (GraphicalTableColumn col in this.Columns)
				{
					if (col.Visualization != null && !col.Visualization.InheritFiltering && col.Visualization.Data.Filterings.Any(selection => selection?.DependsOnStreamingData(col.Visualization.Data.DataTableReference) == true))
					{
						string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.StreamingError_GraphicalTableColumnLimitedByStreamingMarking, col.Title);
						messages.Add(PlotMessage.Error(message));
					}
				}
			}
		}

		internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle,
		                                             RenderPurpose renderPurpose)
		{
			// The layout rectangle is truncated to whole pixels. Drawing to screen goes through
			// the same exporter helper used for print and export, which is disposed once rendering
			// ends.
			Rectangle tableLayoutRect = Rectangle.Truncate(layoutRectangle);
			using (PrintAndExportHelper.GraphicalTableExporter helper = new PrintAndExportHelper.GraphicalTableExporter(
				new PrintAndExportHelper.GraphicsExportContext(graphics), this, tableLayoutRect.Size, false))
			{
				helper.Render(graphics, tableLayoutRect, 0, false);
			}
		}

		internal override DimensionDescriptionCollection GetDimensions()
		{
			// The first dimension is always the row axis, with an empty name.
			var descr = new DimensionDescriptionCollection(Title);

			var rowDescr = new DimensionDescription(string.Empty, RowAxis);
			descr.AddDimension(rowDescr);

			// A single column contributes its own dimension. Any other count, including zero,
			// yields one "Measures" dimension whose expression joins the column expressions with
			// ", ", for example "X, Y" for two columns.
			if (Columns.Count == 1)
			{
				descr.AddDimension(Columns[0].Visualization.GetDimension());
			}
			else
			{
				var list = new List<string>();
				foreach (GraphicalTableColumn col in Columns)
				{
					list.Add(col.Visualization.GetExpression());
				}

				string expression = string.Join(", ", list.ToArray());
				var descrMulti = new DimensionDescription("Measures", expression, false,
				                                          Columns);
				descr.AddDimension(descrMulti);
			}

			return descr;
		}

		/// <summary>
		/// Builds this table from another visualization's dimensions. It returns false only when
		/// the source reports no dimensions.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization)
		{
			base.InitFrom(sourceVisualization);

			DimensionDescriptionCollection dimensionDescrCollection = sourceVisualization.GetDimensions();

			if (dimensionDescrCollection.Count == 0)
			{
				return false;
			}

			var usedDimensions = new List<DimensionDescription>();

			// The first unused categorical dimension becomes the row axis and is recorded in
			// usedDimensions.
			DimensionDescription descr = dimensionDescrCollection.GetCategoricalDimension(string.Empty, usedDimensions);
			InitAxisFromDimension(RowAxis, descr, false, usedDimensions);

			// Add up to 10 numeric columns
			int maxNumberOfColumnsToAdd = 10;
			DimensionDescription nextDimension = dimensionDescrCollection.GetContinuousDimension(string.Empty, usedDimensions);
			// Each continuous dimension is split into its single axis expressions, and each
			// non-binned part becomes a calculated value column, up to 10 columns in total. The
			// inner break only leaves the for loop; the while condition then stops the outer loop.
			// For example, twelve parts yield ten columns.
			while (nextDimension != null && maxNumberOfColumnsToAdd > 0)
			{
				// nextDimension also contains operators and constants. Split them into realy expressions and create a converters for each part.
				var parsed = PlotExpressionParsed.Create(nextDimension.Expression, this);
				if (parsed.IsValid)
				{
					for (int i = 0; i < parsed.AxisExpressions.Count; i++)
					{
						var singlePartExpr = parsed.GetPartAsPlotExpression(i);
						if (!singlePartExpr.AxisExpressions.First().IsBinning)
						{
							// Each new column takes its type's display name as title and the
							// single part expression on its value axis.
							Columns.AddNew(out CalculatedValueMiniatureVisualization calcValueViz);
							calcValueViz.Title = calcValueViz.TypeId.DisplayName;
							PlotHeuristics.ChangeAxisExpressions(calcValueViz.ValueAxis, singlePartExpr, -1, -1);
							maxNumberOfColumnsToAdd--;
							if (maxNumberOfColumnsToAdd < 1)
							{
								break;
							}
						}
					}
				}

				// Marking the dimension as used makes GetContinuousDimension return the next one,
				// so the loop ends when none remain.
				usedDimensions.Add(nextDimension);
				nextDimension = dimensionDescrCollection.GetContinuousDimension(string.Empty, usedDimensions);
			}

			return true;
		}

		/// <summary>
		/// Fires when the row axis expression, the column list, the sort list, any sort mode, or
		/// any column's data configuration changes, which covers everything that changes the row
		/// layout.
		/// </summary>
		internal Trigger GetInitializationTrigger()
		{
			Trigger rowAxisTrigger = Trigger.CreatePropertyTrigger(rowAxis, Axis.PropertyNames.Expression);
			Trigger colTrigger = Trigger.CreatePropertyTrigger(this.columns, GraphicalTableColumnCollection.PropertyNames.Items);
			Trigger sortColTrigger = Trigger.CreatePropertyTrigger(this.sortInfos, GraphicalTableColumnSortInfoCollection.PropertyNames.Items);
			Trigger sortColSubtreeTrigger = Trigger.CreateSubTreeTrigger(this, typeof(GraphicalTableColumnSortInfo), GraphicalTableColumnSortInfo.PropertyNames.SortMode);
			Trigger colSubtreeTrigger = Trigger.CreateSubTreeTrigger(this, typeof(MiniatureVisualization), Visualization.PropertyNames.DataConfiguration);

			return Trigger.CreateCompositeTrigger(new[]
			{
				rowAxisTrigger, colTrigger, sortColTrigger, sortColSubtreeTrigger, colSubtreeTrigger
			});
		}

		/// <summary>
		/// Does nothing for columns that cannot be sorted. Otherwise it updates SortInfos inside
		/// one transaction, so the change undoes as a single step.
		/// </summary>
		internal void SetSortByColumn(GraphicalTableColumn gridColumn, bool addSortColumn)
		{
			if (!gridColumn.Visualization.SupportsSorting)
			{
				return;
			}

			using (var handle = BeginInternalTransaction())
			{
				GraphicalTableColumnSortInfo colInfo;
				// Clicking an already sorted column: with addSortColumn a descending column is
				// removed and any other mode becomes descending. Without it a descending column
				// clears all sorting and any other mode becomes descending. So repeated plain
				// clicks on one column move it to descending and then to unsorted.
				if (SortInfos.TryGetSortInfo(gridColumn, out colInfo))
				{
					if (addSortColumn)
					{
						if (colInfo.SortMode == TablePlotColumnSortMode.Descending)
						{
							SortInfos.Remove(colInfo);
						}
						else
						{
							colInfo.SortMode = TablePlotColumnSortMode.Descending;
						}
					}
					else if (colInfo.SortMode == TablePlotColumnSortMode.Descending)
					{
						SortInfos.Clear();
					}
					else
					{
						colInfo.SortMode = TablePlotColumnSortMode.Descending;
					}
				}
				else
				{
					// An unsorted column is appended to the sort list when adding. Otherwise it
					// replaces the whole list and becomes the only sort column.
					if (addSortColumn)
					{
						SortInfos.Add(gridColumn);
					}
					else
					{
						SortInfos.Clear();
						SortInfos.Add(gridColumn);
					}
				}

				// Only flagged commits are kept. The early return above opens no transaction at
				// all.
				handle.FlagForCommit();
			}
		}

		internal override bool OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(InvalidationLevel invalidationLevel, InvalidationReason invalidationReason, Framework.Commands.ChangedProperty changedProperty, bool isUndoableProperty)
		{
			// Changes to the scroll position on this node return false here and are not passed to
			// the base invalidation handling.
			if (changedProperty.Node == this && changedProperty.PropertyName == PropertyNames.ScrollbarPosition)
			{
				return false;
			}
			return base.OnFiringInvalidationTriggersInSubTree_OBSOLETE_DO_NOT_USE(invalidationLevel, invalidationReason, changedProperty, isUndoableProperty);
		}

		/// <summary>
		/// Yields the table's own configurable node first, then one per column in collection order.
		/// </summary>
		internal override IEnumerable<IConfigurableNode> GetConfigurableNodes()
		{
			yield return new ConfigurableGraphicalTable(this);
			foreach (var column in columns.Select(c => new ConfigurableGraphicalTableColumn(c, this)))
			{
				yield return column;
			}
		}

		internal override Trigger GetNodeTrigger()
		{
			// Only additions and removals in the column list count as a node change here.
			return Trigger.CreateCompositeTrigger(new[]
				{
					// A node change for a miniature visualization is something we want to react to
					Trigger.CreatePropertyTrigger(columns, GraphicalTableColumnCollection.PropertyNames.Items)
				}
				);
		}

		internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<GraphicalTablePreferences>();
		}

		internal override IEnumerable<string> EnumerateClassesCore()
		{
			// The "graphical-table" style class comes first, then the classes from the base.
			yield return "graphical-table";
			foreach (var className in base.EnumerateClassesCore())
			{
				yield return className;
			}
		}

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
		{
			foreach (var property in base.GetConfigurableProperties())
			{
				yield return property;
			}
			// Adds row spacing, cell border and header settings after the base properties.
			yield return new RowSpacingConfiguration(this);
			yield return GraphicalTableCellBordersConfiguration.Create(this);
			yield return new GraphicalTableHeaderConfiguration(this);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Writes the same keys in the same order that the deserialization constructor reads.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RowAxis, rowAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Columns, columns);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SortInfos, sortInfos);

			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableFont);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableHeaderFont);
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.TableSectionHeaderFont);

			SerializeProperty(info, context, headerColumnWidth);
			SerializeProperty(info, context, showHeaderColumnHeader);
			SerializeProperty(info, context, showCellBorders);
			SerializeProperty(info, context, additionalValueRowHeight);
			SerializeProperty(info, context, showRowAxisSelector);
			SerializeProperty(info, context, showHeaderRow);
			SerializeProperty(info, context, showTopNRows);
			SerializeProperty(info, context, indicateHiddenRows);
			SerializeProperty(info, context, topNRowCount);
			SerializeProperty(info, context, scrollbarPosition);
			// ColumnHeaderLineCount is written only when persisting at version 38 or later, so
			// older targets get no entry; on reading, the constructor then falls back to the
			// default of 1.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(38, 0))
			{
				SerializeProperty(info, context, columnHeaderLineCount);
			}
		}

		protected override Trigger GetRenderTriggerCore()
		{
			// We're only interested in changes in column configurations or properties in the graphical table itself
			Trigger configuration = Trigger.CreateSubTreeTrigger(this, typeof(MiniatureVisualization), MiniatureVisualization.PropertyNames.Values);

			return Trigger.CreateCompositeTrigger(new[] { AppearanceTrigger, configuration, Data.FilteringTrigger, Data.MarkingTrigger });
		}

		protected override object GetService(Type serviceType)
		{
			// Hosted miniature visualizations ask for this service to find their owning table.
			// Every other request goes to the base.
			if (serviceType == typeof(IMiniatureVisualizationHost))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		protected override string GenerateAutoTitleCore()
		{
			return Resources.GraphicalTableDefaultDynamicTitle;
		}

		/// <summary>
		/// Returns a header row first, then one row per visible leaf that is marked, or every
		/// visible leaf when includeAllRows is true. Nothing at all is yielded when the row axis
		/// has no row mapper or the view is null.
		/// </summary>
		IEnumerable<IList<IPlotDetail>> EnumeratePlotDetails(bool includeAllRows)
		{
			DataView2WithHierarchies view = PlotDataModel.View;

			// The leaf mapper converts cursor rows into leaf indices and supplies the hierarchy
			// and the formatted leaf values.
			var leafMapper = RowAxis.Categorical.RowMapper;
			if (leafMapper != null)
			{
				if (view == null)
				{
					yield break;
				}

				var cursorBuilder = new DataRowCursorBuilder(view);
				ExpressionCursor<int> leafIndicesCursor;
				leafIndicesCursor = leafMapper.CreateLeafIndicesCursor(cursorBuilder);

				// The marking column of the view is read as a bool, one value per data row.
				IDataColumn dataMarkingColumn = view.GetColumn("__Marking__");
				var markingCursor = cursorBuilder.Create<bool>(dataMarkingColumn);

				// Bit set indexed by leaf number. Several data rows can map to one leaf, and one
				// marked row is enough to mark that leaf.
				IndexSet markedLeafs = new IndexSet(leafMapper.LeafNodes.Capacity, false);

				// Without includeAllRows the cursor is run once to collect the marked leaves,
				// because the rows are later visited in layout order, not in cursor order.
				if(!includeAllRows)
				{
					// Collect the marked leafs into a set, so that leafs can be accessed by index later
					foreach (CursorRow row in cursorBuilder.Build())
					{
						if (markingCursor.CurrentValue)
						{
							markedLeafs[leafIndicesCursor.CurrentValue] = true;
						}
					}
				}
				// Create cell producers for each column
				List<MiniatureVisualizationCellProducer> cellProducerList = new List<MiniatureVisualizationCellProducer>();
				Dictionary<GraphicalTableColumn, MiniatureVisualizationCellProducer> cellProducerTable = new Dictionary<GraphicalTableColumn, MiniatureVisualizationCellProducer>();

				// Because this is an iterator, the producers stay alive across the yields and are
				// disposed only when enumeration finishes or the enumerator is disposed. Callers
				// must not keep a partly read enumerator.
				using (MiniatureVisualizationCellProducerCollection cellProducers = new MiniatureVisualizationCellProducerCollection(Columns))
				{
					foreach (GraphicalTableColumn column in Columns)
					{
						// Each producer starts a job sized to the column width and a fixed height
						// of 20, with a margin of 2.
						var context = new MiniatureVisualizationRenderingContext(new Size(column.Width, 20), new Margins(2));
						MiniatureVisualizationCellProducer vizCellProducer;
						// The producer is looked up by the column visualization's document id. The
						// same instance goes into both the ordered list and the per-column
						// dictionary.
						cellProducers.TryGetProvider(column.Visualization.DocumentNodeId, out vizCellProducer);
						cellProducerList.Add(vizCellProducer);
						cellProducerTable.Add(column, vizCellProducer);
						vizCellProducer.StartJob(context);
					}

					// Get the headers of the rows, and the column headers
					List<IPlotDetail> headerValues = new List<IPlotDetail>();

					CxxDataHierarchy hierarchy = leafMapper.Hierarchy;

					// Header cells are the hierarchy level names, when a hierarchy exists,
					// followed by the column titles. For example, levels Region and City with
					// columns A and B give Region, City, A, B.
					if (hierarchy != null)
					{
						for (int i = 0; i < hierarchy.LevelCount; i++)
						{
							string title = hierarchy.GetLevelDisplayName(i);
							headerValues.Add(new TextPlotDetail(title, 100));
						}
					}

					foreach (GraphicalTableColumn column in columns)
					{
						headerValues.Add(new TextPlotDetail(column.Title, 100));
					}
					yield return headerValues;

					// Rows follow the layout's visible leaf order. Each row holds the formatted
					// leaf values followed by one detail text per column.
					foreach (HierarchyNodeIndex node in GraphicalTableLayout.GetLeafIndicesOfAllVisibleRows(this, cellProducerTable))
					{
						if (includeAllRows || markedLeafs[node.Value])
						{
							headerValues = new List<IPlotDetail>();

							var nodeValues = leafMapper.GetFormattedLeafValues(node.Value);
							foreach (var item in nodeValues)
							{
								headerValues.Add(new TextPlotDetail(item, 100));
							}
							foreach (var item in cellProducerList)
							{
								headerValues.Add(new TextPlotDetail(item.GetDetails(node), 100));
							}
							yield return headerValues;
						}
					}
				} // cellProducers is disposed here
			}
		}

		internal override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			var list = new List<StreamingSubscriptionHandle>();

			list.Add(base.SubscribeToStreamingData());

			// The column part is built from the column list, a per-column subscription, and a
			// trigger on the Items property of the column list.
			var columnItemsSel = new DynamicStreamingSubscriptionHandle<GraphicalTable, GraphicalTableColumn>(this, table => table.Columns, column => column.Visualization.SubscribeToStreamingData(), Trigger.CreatePropertyTrigger(Columns, GraphicalTableColumnCollection.PropertyNames.Items));
			list.Add(columnItemsSel);

			// The base handle and the column handle are combined into one, so the caller holds a
			// single subscription.
			return new AggregatedStreamingSubscriptionHandle(list);
		}

		#region IMiniatureVisualizationHost Members

		DataTable IMiniatureVisualizationHost.DataTableReference
		{
			get { return Data.DataTableReference; }
		}

		DataMarkingSelection IMiniatureVisualizationHost.MarkingReference
		{
			get { return Data.MarkingReference; }
		}

		string IMiniatureVisualizationHost.RowAxisExpression
		{
			get { return rowAxis.Expression; }
		}

		bool IMiniatureVisualizationHost.UseSeparateColorForMarkedItems
		{
			get { return UseSeparateColorForMarkedItems; }
		}

		VisualizationData IMiniatureVisualizationHost.VisualizationData
		{
			get { return Data; }
		}

		/// <summary>
		/// True only when the row axis is evaluated on filtered data.
		/// </summary>
		bool IMiniatureVisualizationHost.HasRowAxisEvaluatedAfterFiltering
		{
			get { return rowAxis.EvaluationMode == AxisEvaluationMode.FilteredData; }
		}

		#endregion

		#region IExportableTabularVisualization Members

		bool IExportableTabularVisualization.EnableDataExport
		{
			get { return true; }
		}

		bool IExportableTabularVisualization.SupportInvariantFormattedExport
		{
			get { return false; }
		}

		void IExportableTabularVisualization.ExportDataByTypeIdentifier(TypeIdentifier typeIdentifier, System.IO.Stream outputStream, bool useInvariantFormatter, bool onlyMarked)
		{
			// Only the spreadsheet data writer type is handled; any other identifier throws
			// NotSupported.
			if (typeIdentifier != DataWriterTypeIdentifiers.SpreadsheetDataWriter)
			{
				throw ExceptionHelper.NotSupported("The DataWriter TypeIdentifier {0} is not implemented ", typeIdentifier.DisplayName);
			}

			Robustness.ValidateArgumentNotNull(nameof(outputStream), outputStream);

			// Text is written as Unicode to the caller's stream. onlyMarked is inverted into
			// includeAllRows.
			var writer = new System.IO.StreamWriter(outputStream, System.Text.Encoding.Unicode);
			ExportText(writer, !onlyMarked);
		}

		void IExportableTabularVisualization.ExportText(System.IO.TextWriter writer)
		{
			// The plain text export always includes every visible row.
			ExportText(writer, true);
		}

		private void ExportText(System.IO.TextWriter writer, bool includeAllRows)
		{
			Robustness.ValidateArgumentNotNull(nameof(writer), writer);

			// Values are formatted with the invariant string formatter through an Excel-style
			// formatter that uses tab as its separator.
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, '\t');

			// With includeAllRows false only marked rows are exported.
			foreach (IList<IPlotDetail> row in EnumeratePlotDetails(includeAllRows))
			{
				// A tab goes between cells but not after the last one, and an item that is not a
				// TextPlotDetail leaves an empty cell. For example, three text items a, b and c
				// give "a\tb\tc" followed by CRLF.
				for (int i = 0, count = row.Count; i < count; i++)
				{
					var item = row[i] as TextPlotDetail;
					if (item != null)
					{
						writer.Write(formatter.Format(item.Value));
					}

					if (i + 1 < count)
					{
						writer.Write('\t');
					}
				}
				writer.Write("\r\n");
			}
			// Flushes at the end so that buffered text reaches the stream when the writer is not
			// disposed here.
			writer.Flush();
		}
		#endregion
	}
}
