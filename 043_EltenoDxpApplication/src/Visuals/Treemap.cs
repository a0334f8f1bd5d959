/*
 * Defines a treemap visualization: nested rectangles whose grouping, size and color come from a
 * hierarchy axis, a size axis and a color axis, plus a details panel, label and header settings,
 * and zooming along the hierarchy. The default constructor and the serialization constructor set
 * up the same axes, details and flags under the same property names, and GetObjectData writes them
 * back in that order. Rendering, highlighting, picking and marking all go through UseLayout, which
 * gets a TreemapLayout from CreateLayout. Layout data is cached per panel under a GUID key kept in
 * the panel's custom properties, and InitViewContext empties that cache. Zoom support turns a
 * hierarchy node or data row into a root-first key path, lists the zoom levels along it, and
 * narrows panel rows to the node named by the hierarchy axis ZoomPath.
 */
using Elteno.Dxp.Application.Visuals.Styles;
namespace Elteno.Dxp.Application.Visuals {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.ConditionalColoring;
	using Elteno.Dxp.Application.Visuals.Configuration;
	using Elteno.Dxp.Application.Visuals.TreemapComponents;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Framework.Styles;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// A tree map visualization displays nested rectangles whose sizes and colors may represent different dimensions of data.
	/// </summary>
	[Serializable]
	[ToolContext]
	[PersistenceVersion(17, 0)]
	[ApiVersion("3.0.0")]
	public sealed class Treemap : TrellisVisualization, IColorRuleVisualization, IColorAxis {
		#region Nested Types

		/// <summary>
		/// Defines property names for a treemap visualization.
		/// </summary>
		[ApiVersion("3.0.0")]
		public new abstract class PropertyNames : TrellisVisualization.PropertyNames {
			/// <summary>
			/// Constructor.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the 'ShowHierarchyHeaders' property.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName ShowHierarchyHeaders = DocumentNode.PropertyNames.CreatePropertyName("ShowHierarchyHeaders");

			/// <summary>
			/// The name of the 'ShowLabels' property.
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName ShowLabels = DocumentNode.PropertyNames.CreatePropertyName("ShowLabels");

			/// <summary>
			/// The name of the 'LabelFont' property
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.TreemapLabels);

			/// <summary>
			/// The name of the 'HierarchyHeaderFont' property
			/// </summary>
			[ApiVersion("3.0.0")]
			public static readonly PropertyName HierarchyHeaderFont = new FontPropertyName("HierarchyHeaderFont", FontCategory.TreemapHierarchyHeaders);
		}

		/// <summary>
		/// Property names for the axes and details, kept out of the public PropertyNames; both
		/// constructors and GetObjectData use them as serialization keys, so a stored document only
		/// loads if these strings stay the same.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }
			internal static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("Color");
			internal static readonly PropertyName Size = DocumentNode.PropertyNames.CreatePropertyName("Size");
			internal static readonly PropertyName Hierarchy = DocumentNode.PropertyNames.CreatePropertyName("Hierarchy");
			internal static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
		}

		#endregion

		#region Fields

		/// <summary>
		/// The axes and details are read-only properties assigned once in a constructor; the two
		/// bool flags are undoable properties changed through ShowHierarchyHeaders and ShowLabels.
		/// </summary>
		private readonly ColorAxis colorAxis;
		private readonly TreemapSizeAxis sizeAxis;
		private readonly TreemapHierarchyAxis hierarchyAxis;
		private readonly TreemapDetails details;
		private readonly UndoableProperty<bool> showHierarchyHeaders;
		private readonly UndoableProperty<bool> showLabels;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new instance of the <see cref="Elteno.Dxp.Application.Visuals.Treemap"/> class.
		/// </summary>
		private Treemap() {
			// The color axis starts with a continuous configuration, unlike the other axes, which
			// are built from their own treemap-specific types.
			CreateReadOnlyProperty(PrivatePropertyNames.Color, new ColorAxis("Color", AxisConfiguration.ContinuousAxis()), out colorAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Size, new TreemapSizeAxis("Size"), out sizeAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Hierarchy, new TreemapHierarchyAxis("Hierarchy"), out hierarchyAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Details, new TreemapDetails(), out details);

			// Both display flags default to true for a new treemap; a deserialized one takes its
			// stored values instead.
			CreateProperty(PropertyNames.ShowHierarchyHeaders, out showHierarchyHeaders, true);
			CreateProperty(PropertyNames.ShowLabels, out showLabels, true);
			// Details items are added in the order hierarchy, color, size, each wrapping one of
			// the axis fields set just above, so those fields must be assigned before this point.
			this.details.Items.AddNamedItem(new AxisDetailItem(this.hierarchyAxis));
			this.details.Items.AddNamedItem(new AxisDetailItem(this.colorAxis));
			this.details.Items.AddNamedItem(new AxisDetailItem(this.sizeAxis));
			// Runs last, after every axis and the details object exist.
			InitLegendItems();
		}

		#endregion

		#region Presentation

		/// <summary>
		/// Whenever the view context is initialized, the treemap layout cache is emptied, so the
		/// next CreateLayout for any panel misses the cache and builds a fresh layout even though
		/// the panel still holds its old cache key.
		/// </summary>
		internal override void InitViewContext(Plot2dViewContext viewContext) {
			base.InitViewContext(viewContext);

			// The handle can be null, in which case there is no cache to clear; the using block
			// disposes the handle either way.
			using (DisposeHandle<VisualViewContextLayoutItems> layoutItemsHandle = viewContext.LayoutItemsHandle) {
				if (layoutItemsHandle != null) {
					GetLayoutCache(layoutItemsHandle.Value).Clear();
				}
			}
		}

		#endregion

		#region IVisualization Members

		/// <summary>
		/// The subtree trigger reacts to a DataConfiguration change on any Axis below this
		/// visualization, so editing the color, size or hierarchy axis reruns plot data
		/// configuration; the details object adds its own triggers.
		/// </summary>
		internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers) {
			base.ConfigurePlotDataTriggers(triggers);
			triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
			this.details.ConfigurePlotDataTriggers(triggers);
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf) {
			base.ConfigurePlotData(conf);
			// A fresh GUID is appended on every call, so each configuration gets a view name that
			// no earlier one used.
			conf.ViewName = "Treemap" + Guid.NewGuid();
			conf.ColumnNamesNotUsedMessage = "";
		}

		/// <summary>
		/// Selections are applied on the hierarchy axis only when it is not parameterized;
		/// otherwise nothing happens here.
		/// </summary>
		internal override void HandleMultipleSelectionsCore() {
			if (!this.HierarchyAxis.IsParameterized) {
				ApplySelectionsOnAxis(this.HierarchyAxis);
			}
		}

		/// <summary>
		/// The base columns come first and the details panel appends its expression columns to that
		/// same list.
		/// </summary>
		internal override IList<IExpressionColumn> GetExpressionColumns() {
			var columns = base.GetExpressionColumns();

			Details.AddExpressionColumns(columns);

			return columns;
		}

		/// <summary>
		/// The three treemap axes follow whatever axes the base class returns, in the order color,
		/// size, hierarchy.
		/// </summary>
		internal override IList<IDataAxis> GetAxes() {
			var axes = base.GetAxes();
			axes.Add(this.colorAxis);
			axes.Add(this.sizeAxis);
			axes.Add(this.hierarchyAxis);
			return axes;
		}

		/// <summary>
		/// No axis takes part in zooming through this route; treemap zooming is driven by the
		/// hierarchy axis ZoomPath, as used in GetZoomedPanelRows and GetZoomLevels.
		/// </summary>
		internal override IZoomable[] GetAxesForZoom() {
			return new IZoomable[] { };
		}

		internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers) {
			base.ConfigureRuleDefinitionTriggers(triggers);
			this.colorAxis.ConfigureRuleDefinitionTriggers(triggers);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder) {
			base.ConfigureRuleDefinitions(configurationBuilder);
			// The color axis gets the trellis so its rule definitions are built with the current
			// trellis setup.
			this.colorAxis.ConfigureRuleDefinitions(configurationBuilder, Trellis);
		}

		/// <summary>
		/// Legend items follow the base items in the order color, size, hierarchy.
		/// </summary>
		internal override void GetDefaultLegendItems(IList<LegendItem> items) {
			base.GetDefaultLegendItems(items);
			items.Add(this.colorAxis.LegendItem);
			items.Add(this.sizeAxis.LegendItem);
			items.Add(this.hierarchyAxis.LegendItem);
		}

		/// <summary>
		/// Maps another visualization's dimensions onto this one: categorical X becomes the
		/// hierarchy, continuous Y the size, and continuous Color the color. It returns false,
		/// after base.InitFrom has already run, when the source reports no dimensions at all; the
		/// same dims list is passed to every lookup and InitAxisFromDimension call.
		/// </summary>
		internal override bool InitFrom(Visualization sourceVisualization) {
			base.InitFrom(sourceVisualization);
			DimensionDescriptionCollection descriptions = sourceVisualization.GetDimensions();
			if (descriptions.Count == 0) {
				return false;
			}
			var dims = new List<DimensionDescription>();
			DimensionDescription d = descriptions.GetCategoricalDimension("X", dims);
			// When the categorical X match is the column-names dimension, the lookup is repeated
			// with a new list holding only that dimension in place of the shared dims list.
			if (d != null && d.IsColumnNames) {
				d = descriptions.GetCategoricalDimension("X", new List<DimensionDescription>() { d });
			}
			InitAxisFromDimension(this.HierarchyAxis, d, false, dims);
			DimensionDescription size = descriptions.GetContinuousDimension("Y", dims);
			InitAxisFromDimension(this.SizeAxis, size, true, dims, true);
			DimensionDescription color = descriptions.GetContinuousDimension("Color", dims);
			if (color != null) {
				InitAxisFromDimension(this.ColorAxis, color, true, dims, true);
			} else {
				InitAxisFromDimension(this.ColorAxis, size, true, dims, true);
			}
			return true;
		}

		/// <summary>
		/// Uses the same dimension names that InitFrom reads (X for hierarchy, Y for size, Color),
		/// plus a Labels flag, so another visualization can map its axes back from these.
		/// </summary>
		internal override DimensionDescriptionCollection GetDimensions() {
			DimensionDescriptionCollection descriptions = new DimensionDescriptionCollection(Title);
			DimensionDescription xDimension = new DimensionDescription("X", this.HierarchyAxis);
			descriptions.AddDimension(xDimension);
			DimensionDescription sizeDesc = new DimensionDescription("Y", this.SizeAxis);
			descriptions.AddDimension(sizeDesc);
			DimensionDescription colorDesc = new DimensionDescription("Color", this.ColorAxis);
			descriptions.AddDimension(colorDesc);
			descriptions.AddFlag(new FlagDescription("Labels", this.ShowLabels));
			return descriptions;
		}

		#endregion

		#region IColorAxis Members

		/// <summary>
		/// Returns the color axis for the tree map visualization.
		/// </summary>
		public ColorAxis ColorAxis {
			[ApiVersion("3.0.0")]
			get { return this.colorAxis; }
		}

		#endregion

		#region Public Name Based Properties

		/// <summary>
		/// Returns the sizing axis for the tree map visualization.
		/// </summary>
		public TreemapSizeAxis SizeAxis {
			[ApiVersion("3.0.0")]
			get { return this.sizeAxis; }
		}

		/// <summary>
		/// Returns the hierarchy axis for the tree map visualization.
		/// </summary>
		public TreemapHierarchyAxis HierarchyAxis {
			[ApiVersion("3.0.0")]
			get { return this.hierarchyAxis; }
		}

		/// <summary>
		/// Displays the hierarchy headers if set to <c>true</c>; otherwise hides the headers.
		/// </summary>
		public bool ShowHierarchyHeaders {
			[ApiVersion("3.0.0")]
			get { return this.showHierarchyHeaders.Value; }
			[ApiVersion("3.0.0")]
			set { this.showHierarchyHeaders.Value = value; }
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the hierarchy headers. Obsolete, please use <see cref="HierarchyHeaderFontMetadata"/> instead.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use HierarchyHeaderFontMetadata instead.")]
		public Font HierarchyHeaderFont {
			[
				ApiVersion("3.0.0"),
				SuppressMessage("Dxp.Analysis", "OBS32:ObsoleteInCurrentRelease", Justification = "Obsoleting the getter and setter at once marks all usages of the member as errors.")
			]
			#pragma warning disable 1591
			get { return HierarchyHeaderFontInternal.ConvertToSystemDrawing(); }
			#pragma warning restore 1591
			#pragma warning disable 1591
			[ApiVersion("3.0.0")]
			set { HierarchyHeaderFontInternal = value.ConvertToSfFont(); }
			#pragma warning restore 1591
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the hierarchy headers.
		/// </summary>
		public FontMetadata HierarchyHeaderFontMetadata {
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.HierarchyHeaderFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.SetFont(PropertyNames.HierarchyHeaderFont, value.ToFontInfo());
			}
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the hierarchy headers.
		/// </summary>
		internal SfFont HierarchyHeaderFontInternal {
			// Both accessors go through HierarchyHeaderFontMetadata, so this property, the
			// metadata property and the obsolete Font property all read and write the same stored
			// font.
			get { return this.HierarchyHeaderFontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.HierarchyHeaderFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// Displays the labels if set to <c>true</c>; otherwise hides the labels.
		/// </summary>
		public bool ShowLabels {
			[ApiVersion("3.0.0")]
			get { return this.showLabels.Value; }
			[ApiVersion("3.0.0")]
			set { this.showLabels.Value = value; }
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the labels. Obsolete, please use <see cref="LabelFontMetadata"/> instead.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public Font LabelFont {
			[
			ApiVersion("3.0.0"),
			SuppressMessage("Dxp.Analysis", "OBS32:ObsoleteInCurrentRelease", Justification = "Obsoleting the getter and setter at once marks all usages of the member as errors.")
			]
			#pragma warning disable 1591
			get { return LabelFontInternal.ConvertToSystemDrawing(); }
			#pragma warning restore 1591
			#pragma warning disable 1591
			[ApiVersion("3.0.0")]
			set { LabelFontInternal = value.ConvertToSfFont(); }
			#pragma warning restore 1591
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the labels.
		/// </summary>
		public FontMetadata LabelFontMetadata {
			[ApiVersion("12.5.0")]
			get { return this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent).ToMetadata(); }
			[ApiVersion("12.5.0")]
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.SetFont(PropertyNames.LabelFont, value.ToFontInfo());
			}
		}

		/// <summary>
		/// Gets or sets the font to be used for displaying the labels.
		/// </summary>
		internal SfFont LabelFontInternal {
			// Round-trips through LabelFontMetadata, so LabelFont, LabelFontMetadata and this
			// property share one stored value.
			get { return this.LabelFontMetadata.ToFontInfo().ToCachedFont(); }
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				this.LabelFontMetadata = new FontInfo(value).ToMetadata();
			}
		}

		/// <summary>
		/// The details of the tree map.
		/// </summary>
		public TreemapDetails Details {
			[ApiVersion("3.0.0")]
			get { return this.details; }
		}
		#endregion

		/// <summary>
		/// True only when the hierarchy mapper is a CategoryMapper with at least one level; any
		/// other mapper type, or none, gives false.
		/// </summary>
		internal bool CanZoom {
			get {
				CategoryMapper m = this.HierarchyAxis.RowMapper as CategoryMapper;
				return m != null && m.LevelCount > 0;
			}
		}

		/// <summary>
		/// Builds the root-first key path of a hierarchy node. The first loop marks the node and
		/// each ancestor until GetParent returns a negative index, then fetches all their keys in
		/// one GetNodeKeys call. That call's enumerator is paired with the IndexSet iteration, so
		/// its keys must come back in the set's iteration order. For example, node 7 with parent 3,
		/// whose parent 0 is a root, marks {0, 3, 7} and gives the path [key0, key3, key7].
		/// </summary>
		private static CategoryKey GetNodePath(CxxDataHierarchy hierarchy, int node) {
			IndexSet nodes = new IndexSet(hierarchy.NodeCount, false);

			for (int n = node; n >= 0; n = hierarchy.GetParent(n)) {
				nodes[n] = true;
			}

			Dictionary<int, object> nodeKeys = new Dictionary<int, object>();
			using (IEnumerator<object> eIter = hierarchy.GetNodeKeys(nodes).GetEnumerator()) {
				foreach (int i in nodes) {
					eIter.MoveNext();
					nodeKeys.Add(i, eIter.Current);
				}
			}

			List<object> newPathParts = new List<object>();
			// The second walk collects keys from the node up to the root, and the reverse puts the
			// root key first.
			for (int n = node; n >= 0; n = hierarchy.GetParent(n)) {
				newPathParts.Add(nodeKeys[n]);
			}
			newPathParts.Reverse();

			return new CategoryKey(newPathParts.ToArray());
		}

		/// <summary>
		/// Returns CategoryKey.Empty when the hierarchy mapper is not a CategoryMapper, has no
		/// hierarchy, or the node has a negative HierarchyIndex.
		/// </summary>
		internal CategoryKey GetNodePath(TreemapNode node) {
			CategoryMapper m = this.HierarchyAxis.RowMapper as CategoryMapper;

			if (m != null && m.Hierarchy != null && node.HierarchyIndex >= 0) {
				return GetNodePath(m.Hierarchy, node.HierarchyIndex);
			} else {
				return CategoryKey.Empty;
			}
		}

		/// <summary>
		/// Gets a list of TreemapZoomLevels for the specified node.
		/// </summary>
		/// <returns>A list of Treemap ZoomLevels.</returns>
		[DoNotUseOutsideAssembly]
		internal IList<TreemapZoomLevel> GetZoomLevels(TreemapNode node) {
			return GetZoomLevels(this.GetNodePath(node));
		}

		/// <summary>
		/// Gets a list of TreemapZoomLevels for the specified row.
		/// </summary>
		/// <returns>A list of Treemap ZoomLevels.</returns>
		[DoNotUseOutsideAssembly]
		internal IList<TreemapZoomLevel> GetZoomLevels(int row) {
			// The row is mapped to its leaf node, and that leaf's full path yields one zoom level
			// per hierarchy level. Without a CategoryMapper hierarchy only the "All" level is
			// returned.
			CategoryMapper m = this.HierarchyAxis.RowMapper as CategoryMapper;

			if (m != null && m.Hierarchy != null) {
				int iLeaf = m.MapRowToLeaf(row);
				CategoryKey nodePath = GetNodePath(m.Hierarchy, iLeaf);
				return GetZoomLevels(nodePath);
			} else {
				return GetZoomLevels(CategoryKey.Empty);
			}
		}

		/// <summary>
		/// Gets a list of TreemapZoomLevels for the specified node path.
		/// </summary>
		/// <returns>A list of Treemap ZoomLevels.</returns>
		[DoNotUseOutsideAssembly]
		internal IList<TreemapZoomLevel> GetZoomLevels(CategoryKey key) {
			// The first entry is always the "All" level with an empty key; it is marked current
			// when the hierarchy axis has no zoom path.
			List<TreemapZoomLevel> zoomLevels = new List<TreemapZoomLevel>();
			zoomLevels.Add(new TreemapZoomLevel(Properties.Resources.TreemapZoomLevelAll, String.Empty, CategoryKey.Empty, this.HierarchyAxis.ZoomPath.IsEmpty));
			CxxDataHierarchy hierarchy = null;
			if (this.HierarchyAxis.Categorical.RowMapper != null) {
				hierarchy = this.HierarchyAxis.Categorical.RowMapper.Hierarchy;
			}

			CategoryKey currentKey = this.HierarchyAxis.ZoomPath;

			// Each pass adds one more key part, making a prefix key with one level per prefix. For
			// key [A, B] the result is All, [A] and [A, B], three entries in all, and an entry is
			// marked current when its prefix equals ZoomPath. The column name stays empty when
			// there is no hierarchy or the depth exceeds its level count.
			List<object> sizedPathParts = new List<Object>();
			int i = 0;
			foreach (object pathPart in key.Parts) {
				sizedPathParts.Add(pathPart);
				CategoryKey pathKey = new CategoryKey(sizedPathParts.ToArray());
				String columnName = string.Empty;
				if (hierarchy != null && i < hierarchy.LevelCount) {
					columnName = hierarchy.GetLevelName(i);
				}
				String value = CategoryKey.SafeFormatPart(pathPart, hierarchy, i);

				TreemapZoomLevel zoomLevel = new TreemapZoomLevel(columnName, value, pathKey, pathKey.Equals(currentKey));
				zoomLevels.Add(zoomLevel);
				i++;
			}

			return zoomLevels;
		}

		/// <summary>
		/// Gets a list of ZoomLevels for the current cursor location.
		/// </summary>
		/// <param name="pickInfo">the current location of the cursor.</param>
		/// <returns>A list of Treemap ZoomLevels.</returns>
		internal IList<TreemapZoomLevel> GetZoomLevelsForObject(Plot2dPickInfo pickInfo) {
			// A marker under the cursor gives its first row, or -1 when the marker has no rows; a
			// header button gives its node; anything else gives only the "All" level.
			int row = -1;
			if (pickInfo.HasMarker) {
				IndexSet rows = pickInfo.Marker.Rows;
				if (rows.Count > 0) {
					row = rows.First;
				}
				return GetZoomLevels(row);
			} else if (pickInfo.HasTreemapHeaderButton) {
				TreemapNode node = pickInfo.TreemapHeaderButton.Node;
				return GetZoomLevels(node);
			} else {
				return GetZoomLevels(CategoryKey.Empty);
			}
		}

		#region IVisualization Members

		internal override void Accept(IVisualizationVisitor visitor) {
			visitor.Visit(this);
		}

		internal override bool SupportsFilterRulesCore() {
			return true;
		}

		#endregion

		#region IVisualizationCore Members

		internal override bool DrawPlotBorder {
			get { return false; }
		}

		#endregion Members

		/// <summary>
		/// Picks default columns from the data table: first a size measure, then a hierarchy.
		/// Nothing happens without a data table. The used-columns set compares by reference, so
		/// each column instance is counted once.
		/// </summary>
		internal override void AutoConfigureCore() {
			base.AutoConfigureCore();
			DataTable dataTable = this.Data.DataTableReference;
			if (dataTable == null) {
				return;
			}
			HashSet<DataColumn> usedColumnsSet = new HashSet<DataColumn>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<DataColumn>.Default);

			// The size measure falls back step by step: first an unused positive numeric column;
			// then, for implicitly aggregating tables, any unused numeric column; otherwise an
			// unused categorical column, and finally any categorical column, since the new empty
			// set ignores what is already used.
			DataColumn sizeMeasure = ColumnCategories.FindFirstPositiveNumericColumn(dataTable, usedColumnsSet);
			if (sizeMeasure == null) {
				if (dataTable.Capabilites.PerformsImplicitAggregation) {
					sizeMeasure = ColumnCategories.FindNumericColumn(dataTable, usedColumnsSet, null);
				} else {
					sizeMeasure = ColumnCategories.FindCategoricalColumn(dataTable, usedColumnsSet, false);
					if (sizeMeasure == null) {
						sizeMeasure = ColumnCategories.FindCategoricalColumn(dataTable, new HashSet<DataColumn>(), false);
					}
				}
			}

			AutoConfigureAggregatingAxis(this.SizeAxis, sizeMeasure, dataTable, usedColumnsSet);
			// The color axis copies the size expression, so by default color and size show the
			// same measure.
			this.ColorAxis.PlotExpression = this.SizeAxis.PlotExpression;

			DataColumn hierarchy;
			// Implicitly aggregating tables take an unused categorical column for the hierarchy;
			// other tables take the table's first hierarchy column, which may be null.
			if (dataTable.Capabilites.PerformsImplicitAggregation) {
				hierarchy = ColumnCategories.FindCategoricalColumn(dataTable, usedColumnsSet, false);
			} else {
				hierarchy = dataTable.Columns.FirstHierarchy;
			}

			// If a hierarchy has been returned above, use that as the axis expression
			if (hierarchy != null && hierarchy.IsHierarchyColumn) {
				this.hierarchyAxis.PlotExpression = PlotExpressionParsed.PrunedHierarchyLevelCategorical(hierarchy.Name, 1, null);
			} else {
				// Without a hierarchy column the hierarchy axis falls back to the column found
				// above, then to an unused categorical column, then to any categorical column; if
				// all are null the axis expression is left unchanged.
				DataColumn dim = hierarchy ?? ColumnCategories.FindCategoricalColumn(dataTable, usedColumnsSet, false);
				dim = dim ?? ColumnCategories.FindCategoricalColumn(dataTable, new HashSet<DataColumn>(), false);

				if (dim != null) {
					usedColumnsSet.Add(dim);
					this.hierarchyAxis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(dim);
				}
			}
		}

		/// <summary>
		/// The three axes and the details object each clear their own data references after the
		/// base class does.
		/// </summary>
		internal override void ClearDataReferencesCore() {
			base.ClearDataReferencesCore();
			this.SizeAxis.ClearDataReferences();
			this.ColorAxis.ClearDataReferences();
			this.HierarchyAxis.ClearDataReferences();
			this.details.ClearDataReferences();
		}

		/// <summary>
		/// Each panel margin is capped at 3 while smaller values are kept; for example a left
		/// margin of 10 becomes 3 and a top margin of 1 stays 1.
		/// </summary>
		internal override void OnLayoutPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo) {
			float maxMargin = 3f;
			layoutInfo.Margins.Left = System.Math.Min(layoutInfo.Margins.Left, maxMargin);
			layoutInfo.Margins.Top = System.Math.Min(layoutInfo.Margins.Top, maxMargin);
			layoutInfo.Margins.Right = System.Math.Min(maxMargin, layoutInfo.Margins.Right);
			layoutInfo.Margins.Bottom = System.Math.Min(layoutInfo.Margins.Bottom, maxMargin);
		}

		internal override void LogRendering() {
			CorePerformanceCounters.Visualization.IncreaseTreeMapRenderCount();
		}

		/// <summary>
		/// Runs the action only when CreateLayout returns a layout, and the using block disposes
		/// that layout after the action returns or throws.
		/// </summary>
		private void UseLayout(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Action<TreemapLayout> action) {
			using (TreemapLayout layout = CreateLayout(viewContext, ctx, panel)) {
				if (layout != null) {
					action(layout);
				}
			}
		}

		internal override void OnRenderPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
			using (Timing.BeginBlock("Treemap.OnRenderPanel")) {
				UseLayout(viewContext, ctx, panel, delegate(TreemapLayout layout) {
					layout.Render();
				});
			}
		}

		/// <summary>
		/// Narrows panel rows to the rows under the node named by the hierarchy axis ZoomPath. With
		/// no mapper or an empty zoom path the input set is returned as is. A path deeper than the
		/// hierarchy's level count, or a part with no matching child, gives an empty set of the
		/// same capacity.
		/// </summary>
		internal IndexSet GetZoomedPanelRows(IndexSet panelRows) {
			CategoricalRowMapper categorical = (CategoricalRowMapper)this.HierarchyAxis.RowMapper;

			CategoryKey zoomPath = this.HierarchyAxis.ZoomPath;

			if (categorical == null || zoomPath.IsEmpty) {
				return panelRows;
			} else {
				List<object> zoomKeyElements = new List<object>();
				foreach (object keyElement in zoomPath.Parts) {
					zoomKeyElements.Add(keyElement);
				}

				if (zoomKeyElements.Count > categorical.LevelCount) {
					return new IndexSet(panelRows.Capacity, false);
				}

				using (Timing.BeginBlock("Treemap.GetZoomedPanelRows")) {
					CxxDataHierarchy categoricalH = categorical.Hierarchy;

					IndexSet children = categoricalH.Roots;
					int node = -1;
					// Descends one level per key part, starting at the roots and comparing node
					// keys with Object.Equals. For zoom path [East, Q1] it finds East among the
					// roots, then Q1 among East's children. Keys are paired with nodes by stepping
					// an enumerator alongside the IndexSet, as in GetNodePath.
					for (int i = 0; i < zoomKeyElements.Count; ++i) {
						object keyPart = zoomKeyElements[i];
						bool found = false;

						using (IEnumerator<object> eIter = categoricalH.GetNodeKeys(children).GetEnumerator()) {
							foreach (int n in children) {
								eIter.MoveNext();
								if (Object.Equals(eIter.Current, keyPart)) {
									found = true;
									children = categoricalH.GetChildren(n);
									node = n;
									break;
								}
							}
						}

						if (!found) {
							return new IndexSet(panelRows.Capacity, false);
						}
					}

					// The path is non-empty at this point, so node is a matched node; its rows are
					// intersected with the panel rows so only rows in this panel stay.
					IndexSet set = categoricalH.GetRowsForNode(node);
					set.And(panelRows);
					return set;
				}
			}
		}

		/// <summary>
		/// Creates the cache on first use and stores it on the layout items, so later calls for the
		/// same view context share one cache.
		/// </summary>
		private static DataCache<string, TreemapLayoutData> GetLayoutCache(VisualViewContextLayoutItems visualViewContextLayoutItems) {
			DataCache<string, TreemapLayoutData> treeMapLayoutCache = visualViewContextLayoutItems.TreeMapLayoutCache;
			if (treeMapLayoutCache == null) {
				treeMapLayoutCache = new DataCache<string, TreemapLayoutData>();
				visualViewContextLayoutItems.TreeMapLayoutCache = treeMapLayoutCache;
			}

			return treeMapLayoutCache;
		}

		[DoNotUseOutsideAssembly]
		internal TreemapLayout CreateLayout(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel) {
			// Returns null when the plot data view is empty or the view context has no layout
			// items handle; UseLayout then skips its action.
			if (this.PlotDataModel.HasEmptyView) {
				return null;
			}

			using (var layoutItemsHandle = viewContext.LayoutItemsHandle) {
				if (layoutItemsHandle == null) {
					return null;
				}

				object cacheKeyObject;
				// A panel that already holds a cache key reuses the cached layout data, so
				// rendering, highlighting, picking and marking on one panel share one computed
				// layout until the cache is cleared.
				if (panel.CustomProperties.TryGetValue("TreemapLayoutDataCacheKey", out cacheKeyObject)) {
					TreemapLayoutData cachedData = null;
					if (GetLayoutCache(layoutItemsHandle.Value).TryGetValue((string)cacheKeyObject, out cachedData)) {
						return new TreemapLayout(this, viewContext, ctx, panel, cachedData);
					}
				}

				// On a miss, a new layout is built, a new GUID key is stored on the panel, and its
				// layout data is cached under that key.
				TreemapLayout newLayout = new TreemapLayout(this, viewContext, ctx, panel);
				String treemapCacheKey = Guid.NewGuid().ToString();
				panel.CustomProperties["TreemapLayoutDataCacheKey"] = treemapCacheKey;
				GetLayoutCache(layoutItemsHandle.Value).Set(treemapCacheKey, newLayout.GetLayoutData());
				return newLayout;
			}
		}

		internal override void OnRenderPanelHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows) {
			// We currently don't support multiple row highlights
			if (highlightedPanelRows.Count != 1) {
				return;
			} else {
				// Only a single highlighted row is drawn; with zero or several rows the method
				// returns without drawing.
				int highlightedRow = highlightedPanelRows.First;
				UseLayout(viewContext, ctx, panel, delegate(TreemapLayout layout) {
					layout.RenderHighlight(viewContext, highlightedRow);
				});
			}
		}

		internal override void OnPickPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo) {
			UseLayout(viewContext, ctx, panel, delegate(TreemapLayout layout) {
				layout.Pick(pickInfo);
			});
		}

		internal override void OnActivatePanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, PointF point) {
		}

		internal override void OnPickNextPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo) {
			UseLayout(viewContext, ctx, panel, delegate(TreemapLayout layout) {
				// The pick result is set only when the layout finds rows in the given direction;
				// otherwise pickInfo keeps its previous result.
				IndexSet rows = layout.PickNext(pickInfo.Direction);
				if (rows != null) {
					pickInfo.Result = new PickResult(rows);
				}
			});
		}

		internal override void OnMarkPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo) {
			UseLayout(viewContext, ctx, panel, delegate(TreemapLayout layout) {
				layout.Mark(markInfo);
			});
		}

		internal override Details GetDetails() {
			return this.details;
		}

		internal override IEnumerable<string> EnumerateClassesCore() {
			// The treemap's own class name comes before every class from the base.
			yield return "tree-map";
			foreach (string @class in base.EnumerateClassesCore()) {
				yield return @class;
			}
		}

		#region IColorRuleVisualizationQueries Members

		/// <summary>
		/// Gets information specific to this visualization
		/// </summary>
		/// <param name="serviceType">Type of service to get</param>
		/// <returns>Service implementation</returns>
		protected override object GetService(Type serviceType) {
			// Color rule queries are answered by the treemap itself, while coloring and rule
			// hosting go to the color axis; other service types go to the base.
			if (serviceType == typeof(IColorRuleVisualization)) {
				return this;
			} else if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost)) {
				return this.ColorAxis;
			}
			return base.GetService(serviceType);
		}
		/// <summary>
		/// Gets information about whether the visualization supports evaluation of rules for
		/// one column at a time
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn {
			get { return false; }
		}

		/// <summary>
		/// Gets information about whether the visualization supports evaluation of rules for
		/// one trellis at a time
		/// </summary>
		bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis {
			get { return true; }
		}

		/// <summary>
		/// Gets a visualization's colorings
		/// </summary>
		IEnumerable<Coloring> IColorRuleVisualization.GetColoring() {
			// Yields exactly one coloring, the color axis coloring.
			yield return this.colorAxis.Coloring;
		}

		/// <summary>
		/// Gets information about whether the visualization supports the SetColoringOnText rule operation
		/// </summary>
		bool IColorRuleVisualization.SupportsSetColorOnText {
			get { return false; }
		}

		/// <summary>
		/// Gets information about whether the visualization supports multiple color scales
		/// </summary>
		bool IColorRuleVisualization.SupportsMultipleColorScales {
			get { return true; }
		}

		#endregion

		#region Auto Title

		/// <summary>
		/// Generates the visualization auto title.
		/// </summary>
		protected override string GenerateAutoTitleCore() {
			// Titles are chosen in order: size plus hierarchy, then color plus hierarchy, then
			// hierarchy alone, then the default. For example, an empty size expression with color
			// and hierarchy set gives the color title.
			if (!this.SizeAxis.PlotExpression.IsEmpty && !this.HierarchyAxis.PlotExpression.IsEmpty) {
				return Properties.Resources.TreemapAutoTitleSize;
			} else if (!this.ColorAxis.PlotExpression.IsEmpty && !this.HierarchyAxis.PlotExpression.IsEmpty) {
				return Properties.Resources.TreemapAutoTitleColor;
			} else if (!this.HierarchyAxis.PlotExpression.IsEmpty) {
				return Properties.Resources.TreemapAutoTitleOnlyHierarchy;
			} else {
				return Properties.Resources.TreemapDefaultTitle;
			}
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Reads the same property names that GetObjectData writes; the font values are read under
		/// their font property names and are not kept in fields.
		/// </summary>
		private Treemap(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, out colorAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, out sizeAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Hierarchy, out hierarchyAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);

			DeserializeProperty(info, context, PropertyNames.ShowHierarchyHeaders, out showHierarchyHeaders);
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.HierarchyHeaderFont);
			DeserializeProperty(info, context, PropertyNames.ShowLabels, out showLabels);
			DeserializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
		}

		/// <summary>
		/// Populates a <see cref="System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Writes the axes and details, then the flags and fonts, matching the order the
			// serialization constructor reads them.
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Color, this.colorAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Size, this.sizeAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Hierarchy, this.hierarchyAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, this.details);

			SerializeProperty(info, context, showHierarchyHeaders);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.HierarchyHeaderFont);
			SerializeProperty(info, context, showLabels);
			SerializeProperty<FontInfo>(info, context, (FontPropertyName)PropertyNames.LabelFont);
		}

		#endregion

		#region Configurable Properties

		internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties() {
			foreach (IConfigurableProperty prop in base.GetConfigurableProperties()) {
				yield return prop;
			}

			// The hierarchy configuration follows every configurable property from the base.
			yield return Configuration.Hierarchy.HierarchyConfiguration.Create(this);
		}
		#endregion Treemap specific configurable properties

		internal override PreferenceBase GetPreferencesCore(Framework.Preferences.PreferenceManager preferenceManager) {
			// Returns the treemap preference object from the preference manager.
			return preferenceManager.GetPreference<Elteno.Dxp.Application.UserPreferences.TreemapPreferences>();
		}
	}
}
