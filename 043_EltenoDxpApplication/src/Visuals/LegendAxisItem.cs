using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend presentation for axis-based legends.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(9, 0)]
	public abstract partial class LegendAxisItem : LegendItem
	{
		internal const int SliderHeight = 12;

		private readonly UndoableProperty<bool> showAxisSelector;
		private readonly bool hasAxisSelector;

		#region persistence

		/// <summary>The property names used by the <see cref="LegendAxisItem"/> class.</summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : LegendItem.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>Whether or not the axis selector should be shown.</summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowAxisSelector = DocumentNode.PropertyNames.CreatePropertyName("ShowAxisSelector");
		}
		#endregion

		#region enumerations

		/// <summary>
		/// Enumeration of the supported axis item types for legends.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal enum AxisItemType
		{
			/// <summary>
			/// No item type could be matched from data type and axis configuration.
			/// </summary>
			None,

			/// <summary>
			/// Axis item contains hierarchy slider.
			/// </summary>
			HierarchySlider,

			/// <summary>
			/// Axis item contains bin slider.
			/// </summary>
			BinSlider,

			/// <summary>
			/// Axis item contains time slider.
			/// </summary>
			TimeSlider,

			/// <summary>
			/// Axis item contains multi-column selector.
			/// </summary>
			MultiColumn
		}
		#endregion

		/// <summary>
		/// Creates a new instance of the LegendAxisItem class.
		/// </summary>
		/// <param name="visible">True for visible item, false otherwise.</param>
		[DoNotUseOutsideAssembly]
		internal LegendAxisItem(bool visible)
			: this(visible, true)
		{
		}

		/// <summary>
		/// Creates a new instance of the LegendAxisItem class.
		/// </summary>
		/// <param name="visible">True for visible item, false otherwise.</param>
		/// <param name="hasAxisSelector">True to include the axis selector label, false otherwise.</param>
		[DoNotUseOutsideAssembly]
		internal LegendAxisItem(bool visible, bool hasAxisSelector)
			: base(visible)
		{
			// The selector starts shown only when the item itself is visible.
			this.CreateProperty(PropertyNames.ShowAxisSelector, out this.showAxisSelector, visible);
			this.hasAxisSelector = hasAxisSelector;
		}

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		/// <value>The title of the item.</value>
		public override string Title
		{
			get
			{
				return this.Axis.DisplayName;
			}
		}

		/// <summary>
		/// Gets the axis contained in this legend item.
		/// </summary>
		internal IDataAxis Axis
		{
			get
			{
				return this.Context.GetService<IDataAxis>();
			}
		}

		/// <summary>
		/// Gets or sets whether or not the axis selector should be shown.
		/// </summary>
		/// <value>Whether or not the axis selector should be shown.</value>
		public bool ShowAxisSelector
		{
			[ApiVersion("4.0.0")]
			get
			{
				return this.showAxisSelector.Value;
			}
			[ApiVersion("4.0.0")]
			set
			{
				this.showAxisSelector.Value = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this item contains an axis.
		/// </summary>
		/// <value><c>true</c> if the axis selector is visible; otherwise, <c>false</c>.</value>
		internal bool HasAxisSelector
		{
			get
			{
				return this.hasAxisSelector;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this item contains any additional axes that should be rendered
		/// as label and/or slider.
		/// </summary>
		/// <value><c>true</c> if this item contains additional axis labels/sliders; otherwise, <c>false</c>.</value>
		internal virtual bool HasAdditionalAxisSelectors
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Renders the axis and returns the bounds passed into this method but with
		/// the bounds that were used for rendering the axis removed.
		/// </summary>
		/// <param name="graphics">The graphics object to draw with.</param>
		/// <param name="bounds">The bounds within which the content is drawn.</param>
		/// <param name="itemBox">The box for this axis-based legend item.</param>
		/// <returns>The remaining bounds of the provided areas that were given in; that is, the given bounds minus the rendered axis.</returns>
		[Protected]
		internal Rectangle RenderAxis(SfGraphics graphics, Rectangle bounds, Box itemBox)
		{
			if (!this.HasContent)
			{
				return bounds;
			}

			var font = GetFontInternal();
			int y = bounds.Top;
			using (SfBrush brush = new SfSolidBrush(itemBox.Color.ToColor()))
			{
				if (ShowTitle)
				{
					y = RenderTitle(graphics, bounds, font, brush, y);
				}

				if (HasAxisSelector && ShowAxisSelector)
				{
					// A plot expression that is only the default column-names level has no
					// selector text, so nothing is drawn and no height is reserved.
					if (!Axis.PlotExpressionParsed.IsSingleDefaultColumnNamesLevel)
					{
						Visualization visualization = Context.GetAncestor<Visualization>();
						IDictionary<string, string> axisNameMap = null;
						if (visualization != null)
						{
							axisNameMap = visualization.GetAxisNameMap();
						}

						var plotExpression = Axis.PlotExpressionParsed;
						var dataTable = Context.GetService<VisualizationData>().DataTableReference;
						var text = plotExpression.GetTruncatedDisplayString(dataTable, 0, false, axisNameMap);
						var titleHeight = graphics.MeasureString(text, font).Height;
						var rectf = new RectangleF(bounds.Left + 1, y, bounds.Width - 1, titleHeight);
						graphics.DrawString(text, font, brush, rectf);
						// The height is rounded to the nearest pixel so the remaining bounds start
						// below the drawn text.
						y += (int)(titleHeight + 0.5f);
					}
				}
			}

			return new Rectangle(bounds.Left, y, bounds.Width, bounds.Bottom - y);
		}

		/// <summary>
		/// Gets the height that is needed for exports in order to render the title and axis.
		/// </summary>
		/// <param name="graphics">The graphics object to measure with.</param>
		/// <returns>The height of the title and axis.</returns>
		[Protected]
		internal int GetAxisAndTitleHeightForExports(SfGraphics graphics)
		{
			if (!this.HasContent)
			{
				return 0;
			}

			int totalAxisTitleHeight = 0;
			if (ShowTitle)
			{
				totalAxisTitleHeight += GetTitleHeight(graphics);
			}

			// These conditions must stay the same as in RenderAxis so that the export height
			// matches what is drawn.
			if (HasAxisSelector && ShowAxisSelector)
			{
				if (!Axis.PlotExpressionParsed.IsSingleDefaultColumnNamesLevel)
				{
					totalAxisTitleHeight += GetAxisHeight(this.Axis, graphics);
				}
			}

			return totalAxisTitleHeight;
		}

		/// <summary>
		/// Calculates preferred size for this item.
		/// </summary>
		/// <param name="viewContext">The view rendering context.</param>
		/// <param name="graphics">The graphics object to measure with.</param>
		/// <param name="proposedSize">The proposed size for rendering.</param>
		/// <param name="purpose">The context which with the legend is being rendered.</param>
		/// <param name="itemBox">The box for this legend item.</param>
		/// <returns>The preferred size.</returns>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				return new Size(proposedSize.Width, GetAxisAndTitleHeightForExports(graphics));
			}

			return proposedSize;
		}

		/// <summary>
		/// Renders this item.
		/// </summary>
		/// <param name="viewContext">The view rendering context.</param>
		/// <param name="graphics">The graphics object to draw with.</param>
		/// <param name="bounds">The bounds in which to render, in graphics coordinates.</param>
		/// <param name="purpose">The context which with the legend is being rendered.</param>
		/// <param name="itemBox">The box for this legend item.</param>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			this.RenderAxis(graphics, bounds, itemBox);
		}

		/// <summary>
		/// Gets a service instance for the given service type.
		/// </summary>
		/// <param name="serviceType">The service class to get service instance for.</param>
		/// <returns>A service instance, or null.</returns>
		protected override object GetService(Type serviceType)
		{
			return base.GetService(serviceType);
		}

		#region Persistence
		/// <summary>
		/// Restores a LegendAxisItem that has been serialized.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
#pragma warning disable 628
		protected LegendAxisItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
#pragma warning restore 628
		{
			var persistedVersion = this.GetPersistedVersion(info, context, typeof(LegendAxisItem));

			// Files older than 6.0 stored no flag, so the selector is both present and shown.
			// Files from 6.0 up to 9.0 stored a single "ShowAxis" flag, which drives both fields.
			if (persistedVersion == null || persistedVersion.IsLessThan(6, 0))
			{
				this.CreateProperty(PropertyNames.ShowAxisSelector, out this.showAxisSelector, true);
				this.hasAxisSelector = true;
			}
			else if (persistedVersion.IsLessThan(9, 0))
			{
				this.CreateProperty(PropertyNames.ShowAxisSelector, out this.showAxisSelector, info.GetBoolean("ShowAxis"));
				this.hasAxisSelector = info.GetBoolean("ShowAxis");
			}
			else
			{
				this.DeserializeProperty(info, context, PropertyNames.ShowAxisSelector, out this.showAxisSelector);
				this.hasAxisSelector = info.GetBoolean("HasAxisSelector");
			}
		}

		/// <summary>
		/// Stores the data for this LegendAxisItem in the given serialization container.
		/// </summary>
		/// <param name="info">Serialization container.</param>
		/// <param name="context">Current streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty<bool>(info, context, this.showAxisSelector);
			// Writing this field keeps version-9 reads, which expect "HasAxisSelector",
			// consistent.
			info.AddValue("HasAxisSelector", this.hasAxisSelector);
		}
		#endregion

		/// <summary>
		/// Gets whether the axis item has content when the item is set to not contain an axis selector.
		/// </summary>
		/// <returns><c>true</c> if the item has content; otherwise, <c>false</c>.</returns>
		internal virtual bool GetHasContentForNoAxisCore()
		{
			return true;
		}

		internal sealed override bool GetHasContentCore()
		{
			if (HasAxisSelector)
			{
				// An axis service that is not an Axis cannot be checked, so the item is treated as
				// having content.
				var axis = Context.GetService<IDataAxis>() as Axis;
				if (axis == null)
				{
					return true;
				}

				return !axis.PlotExpression.IsEmpty;
			}
			else
			{
				return GetHasContentForNoAxisCore();
			}
		}

		internal sealed override Trigger GetHasContentTriggerCore()
		{
			if (HasAxisSelector)
			{
				var axis = Context.GetService<IDataAxis>() as Axis;
				if (axis == null)
				{
					return Trigger.NeverTrigger;
				}

				return Trigger.CreatePropertyTrigger(axis, Elteno.Dxp.Application.Visuals.Axis.PropertyNames.PlotExpression);
			}
			else
			{
				// Items without a selector recompute their content on every render of the
				// visualization, since their content is not tied to a single property.
				var visualization = Context.GetAncestor<Visualization>();
				if (visualization == null)
				{
					return Trigger.NeverTrigger;
				}

				return visualization.GetRenderTrigger();
			}
		}

		/// <summary>
		/// Computes and returns the axis items subsets and the first level that is part of the subsets.
		/// </summary>
		/// <returns>A collection containing the categorical axis name and the items in its subsets.</returns>
		[Protected]
		internal Tuple<HashSet<string>, int> GetInteractiveSubsetsAndSubsetLevel()
		{
			var visualization = Context.GetAncestor<Visualization>();
			var indexOfFirstSubsetLevel = -1;
			// This assumes the item sits inside a visualization; a null ancestor throws here.
			var interactiveSubsets = new HashSet<string>(visualization.DataConfiguration.SelectionConfigurations.
				Where(s => s.Interactive).Select(s => s.Name));

			var axis = Axis as Axis;
			if (axis != null)
			{
				// Only the first subsets level is recorded; -1 means the axis has none, or the
				// axis is not an Axis.
				for (int j = 0; j < axis.PlotExpression.AxisExpressions.Count; j++)
				{
					if (axis.PlotExpression.AxisExpressions[j].IsSubsetsName)
					{
						indexOfFirstSubsetLevel = j;
						break;
					}
				}
			}

			return new Tuple<HashSet<string>, int>(interactiveSubsets, indexOfFirstSubsetLevel);
		}

		/// <summary>
		/// Gets the subset name of the key if one exists, otherwise null is returned.
		/// </summary>
		/// <param name="key">The plot key containing the subset of the key.</param>
		/// <param name="indexOfFirstSubsetLevel">The level at which the subset might exist.</param>
		/// <returns>Gets the subset name if one exists, otherwise if null is returned.</returns>
		[Protected]
		internal static string GetSubsetNameForKey(CategoryKey key, int indexOfFirstSubsetLevel)
		{
			// Keys shorter than the subset level carry no subset part, so they yield null instead
			// of throwing.
			if (indexOfFirstSubsetLevel != -1 && key != null && key.Length > indexOfFirstSubsetLevel)
			{
				return (string)key.GetPart(indexOfFirstSubsetLevel);
			}

			return null;
		}

		/// <summary>
		/// Gets the subset name of the key for the given coloring if one exists, otherwise null is returned.
		/// </summary>
		/// <param name="coloring">The coloring.</param>
		/// <param name="colorLegendEntry">The color legend entry.</param>
		/// <param name="indexOfFirstSubsetLevel">The index of first subset level.</param>
		/// <returns>The found subset name, if any.</returns>
		[Protected]
		internal string GetSubsetNameForColoring(Coloring coloring, ColorLegendEntry colorLegendEntry, int indexOfFirstSubsetLevel)
		{
			var visualization = Context.GetAncestor<Visualization>();

			// In heat maps and cross tables, the subset comes from the color category when its
			// first level is the selections level. Otherwise this returns null, even if a subset
			// level index is given.
			if (coloring != null
					&& (visualization is HeatMap || visualization is CrossTablePlot))
			{
				var colorCategory = visualization is HeatMap ?
					((HeatMap)visualization).ColorCategory : ((CrossTablePlot)visualization).ColorCategory;

				if (!colorCategory.IsEmpty
					&& colorCategory.GetPart(0).ToString() == Elteno.Dxp.Data.Properties.Resources.AxisExpressionSelectionsDisplayName)
				{
					var keys = (visualization is HeatMap ? ((HeatMap)visualization).Colorings :
					((CrossTablePlot)visualization).Colorings).GetCategoriesForColoring(coloring).ToList();

					if (keys.Count > 0 && !keys[0].IsEmpty)
					{
						return (string)keys[0].GetPart(0);
					}
				}

				return null;
			}

			// This assumes the entry's key is long enough to have the subset level;
			// GetSubsetNameForKey checks the length, but this path does not.
			if (indexOfFirstSubsetLevel != -1 && colorLegendEntry.Key != null)
			{
				return (string)colorLegendEntry.Key.GetPart(indexOfFirstSubsetLevel);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Creates common JSON tag bundles.
		/// </summary>
		[Protected]
		internal JsonBundle CreateBaseTagJsonBundle(Visualization visualization, string type, CategoryKey key, Func<IndexSet> plotViewIndexSetComputer,
			Func<string> subsetNameComputer, HashSet<string> interactiveSubsets, IndexSet markedRows,
			Func<CategoryKey, long> categoryKeyMapper)
		{
			var bundle = new JsonBundle();

			var interactive = true;
			var mapViz = visualization as Elteno.Dxp.Application.Visuals.Maps.LayerVisualization;
			if (mapViz != null)
			{
				interactive = mapViz.Interactive;
			}

			var subsetName = subsetNameComputer();
			// A key outside any subset, where the name is null, counts as interactive; otherwise
			// the subset must be marked interactive, compared ordinally.
			var legendItemIsInteractive = subsetName == null || interactiveSubsets.Contains(subsetName, StringComparer.Ordinal);
			// With nothing marked, the entry is neither reported marked nor dimmed, so it defaults
			// to true and is only tested against the marking when rows are marked.
			bool legendItemIsMarked = true;

			bool anyRowsAreMarked = markedRows != null && !markedRows.IsEmpty;
			if (anyRowsAreMarked)
			{
				var legendItemIndexSet = plotViewIndexSetComputer();

				// A null index set means the entry's rows could not be resolved, and the entry
				// then stays counted as marked instead of dimmed.
				if (legendItemIndexSet != null)
				{
					legendItemIsMarked = markedRows.Intersects(legendItemIndexSet);
				}
			}

			bundle["type"] = type;
			bundle["legenditemid"] = DocumentNodeId.ToString();
			// The value -1 stands for an entry with no mapper or no mapped key.
			bundle["key"] = categoryKeyMapper?.Invoke(key) ?? -1;
			bundle["axisname"] = this.Axis?.Name;
			// A non-interactive map layer always reports its entries as marked and never dimmed,
			// so its legend never fades.
			bundle["marked"] = !interactive || (anyRowsAreMarked && legendItemIsMarked);
			bundle["dimmed"] = interactive && anyRowsAreMarked && !legendItemIsMarked;
			bundle["interactive"] = interactive && legendItemIsInteractive;

			return bundle;
		}

		[Protected]
		internal static IndexSet GetViewIndexSetForSubItem(Visualization visualization, Coloring coloring, ColorAxis colorAxis, ColorLegendEntry colorLegendEntry)
		{
			string colorAxisName = colorAxis is not null ? colorAxis.Name : null;
			return GetViewIndexSetForSubItem(visualization, coloring.Id, colorAxisName, colorLegendEntry.IsOtherItem, colorLegendEntry.RuleIndex, colorLegendEntry.Key, colorLegendEntry.IsEmptyItem);
		}

		internal static IEnumerable<string> GetColumnNamesFromDisplayName(PlotDataModel plotDataModel, IEnumerable<string> displayNames)
		{
			foreach (var displayName in displayNames)
			{
				string columnName;
				if (plotDataModel.TryGetPlotViewColumnNameFromDisplayName(displayName, out columnName))
				{
					yield return columnName;
				}
			}
		}

		/// <summary>
		/// The "other" entry is matched by the index just after the categorical rule, so its rule
		/// index is that rule's position plus one; for example, a categorical rule at position 2
		/// gives 3. If the coloring holds no categorical rule and IndexOf returns -1, the result is
		/// 0.
		/// </summary>
		private static int GetOtherColorIndex(Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring coloring)
		{
			// Other is last because a last in the list is matched a as "catch all".
			var categoricalColorRule = coloring.GetCategoricalColorRule();
			var index = coloring.IndexOf(categoricalColorRule);
			return index + 1;
		}

		private static bool IsFixed(Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring coloring)
		{
			return coloring != null && !coloring.Any(rule => rule is Elteno.Dxp.Application.Visuals.ConditionalColoring.CategoricalColorRule || rule is Elteno.Dxp.Application.Visuals.ConditionalColoring.ContinuousColorRule);
		}

		/// <summary>
		/// Resolves the plot-view rows behind one legend entry, which drive marking and dimming.
		/// Table plots and cross tables/heat maps match by measure columns and rule index; every
		/// other visualization matches by axis name and key. The result is null when the coloring
		/// id is not found, or when no where statement could be built.
		/// </summary>
		internal static IndexSet GetViewIndexSetForSubItem(Visualization visualization, Guid coloringid, string axisname, bool isOtherRole, int ruleIndex, CategoryKey key, bool isEmptyRole)
		{
			// Abuse logic to reuse the weird matching code for the patterns that are legend items.
			if (visualization is TablePlot)
			{
				var tablePlot = visualization as TablePlot;
				var coloring = tablePlot.Colorings.FirstOrDefault(c => c.Id.Equals(coloringid));
				if (coloring == null)
				{
					return null;
				}

				var columnNames = tablePlot.Colorings.GetCategoriesForColoring(coloring).Select(catKey => catKey.GetPart(0)).Cast<string>().ToArray();

				if (isEmptyRole || isOtherRole)
				{
					return GetViewIndexSetForOtherOrEmpty(columnNames, visualization, isOtherRole, isEmptyRole, GetOtherColorIndex(coloring));
				}
				else
				{
					return GetViewIndexSetForCategoryKeyAndRuleIndex(visualization, columnNames, ruleIndex, key);
				}
			}
			else if (visualization is CrossTablePlot
				|| visualization is HeatMap)
			{
				string[] columnNames;
				var crossTablePlot = visualization as CrossTablePlot;
				var heatMap = visualization as HeatMap;

				var colorings = crossTablePlot != null ? crossTablePlot.Colorings : heatMap.Colorings;
				var colorCategory = crossTablePlot != null ? crossTablePlot.ColorCategory : heatMap.ColorCategory;

				var coloring = colorings.FirstOrDefault(c => c.Id.Equals(coloringid));
				if (coloring == null)
				{
					return null;
				}


				if (colorCategory.IsEmpty)
				{
					var keys = colorings.GetCategoriesForColoring(coloring);
					
					if (coloring.HasColorByOtherExpression)
					{
						columnNames = GetColumnNamesFromDisplayName(visualization.PlotDataModel, new[] { coloring.ColorByOther.DisplayName }).ToArray();
					}
					else if (keys.Count > 0)
					{
						var categoryNames = keys.Select(catKey => catKey.GetPart(0)).Cast<string>().ToArray();

						// The columns for the measures
						columnNames = GetColumnNamesFromDisplayName(visualization.PlotDataModel, categoryNames).ToArray();
					}
					else
					{
						// The columns for the measures
						var measureExpression = crossTablePlot != null ? crossTablePlot.MeasureAxis.PlotExpression : heatMap.MeasureAxis.PlotExpression;
						var measures = GetColumnNamesFromDisplayName(visualization.PlotDataModel, measureExpression.AxisExpressions.Select(aep => aep.GetDisplayName(null, false, false)));

						// The columns for the category keys			
						IEnumerable<string> mappedMeasures = GetColumnNamesFromDisplayName(visualization.PlotDataModel,
							colorings.GetCategories().Where(catKey => !catKey.IsEmpty).
								Select(catKey => catKey.GetPart(0))
								.Where(part => part != null)
								.Select(part => part.ToString()).ToList());
						// Keeps only measure columns that no coloring category has claimed, so
						// this coloring's rows exclude measures colored by another coloring.
						columnNames = measures.Where(column => !mappedMeasures.Contains(column)).ToArray();
					}

					if (isEmptyRole || isOtherRole)
					{
						// Without a color category, "other" and "empty" rows are found through the
						// catch-all index that follows the categorical rule.
						ruleIndex = GetOtherColorIndex(coloring);
					}
				}
				else
				{
					if (coloring.HasColorByOtherExpression)
					{
						columnNames = new[] { coloring.ColorByOther.PlotViewColumnName };
						// With a color-by-other expression, "other" and "empty" share the index
						// one past the last rule. For example, with three rules that index is 4.
						ruleIndex = isEmptyRole || isOtherRole ? coloring.Count + 1 : ruleIndex;
					}
					else
					{
						columnNames = new[] { PlotDataModelNames.GetMeasureColumnNameByIndex(0) };
						// A rule index of 1..Count refers to coloring[ruleIndex - 1], so the rule
						// index here is 1-based; anything outside that range falls back to the
						// coloring itself. The result is then replaced by the plot-view index that
						// the colorings assign to that node.
						var ruleForIndexProvider = (ruleIndex > 0 && ruleIndex <= coloring.Count) ? (Framework.DocumentModel.DocumentNode)coloring[ruleIndex - 1] : (Framework.DocumentModel.DocumentNode)coloring;
						ruleIndex = colorings.GetPlotViewIndexFor(ruleForIndexProvider);
					}
				}

				if (isEmptyRole || isOtherRole)
				{
					return GetViewIndexSetForOtherOrEmpty(columnNames, visualization, isOtherRole, isEmptyRole, ruleIndex);
				}
				else
				{
					return GetViewIndexSetForCategoryKeyAndRuleIndex(visualization, columnNames, ruleIndex, key);
				}
			}
			else if (isOtherRole || isEmptyRole)
			{
				return GetViewIndexSetForEmptyOrOtherValues(axisname, visualization, isOtherRole, ruleIndex);
			}
			else
			{
				return GetViewIndexSetForCategoryKey(key, axisname, visualization, ruleIndex);
			}
		}

		/// <summary>
		/// Builds one clause per measure column, as "column = key AND ruleColumn = ruleIndex", then
		/// ORs the clauses together. The key part is added only for a single-part key. When no
		/// column contributes a clause, the result is an empty set sized to the view, not null.
		/// </summary>
		private static IndexSet GetViewIndexSetForCategoryKeyAndRuleIndex(Visualization visualization, string[] columns, int ruleIndex, CategoryKey key)
		{
			// The inner view is preferred when present, so row indices refer to the same view that
			// the where statements are built for.
			var plotDataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;

			string whereStatement;

			{
				var statementList = new List<string>();
				foreach (var columnName in columns)
				{
					var partialStatementBuilder = new System.Text.StringBuilder();
					string ruleColumnName;

					if (plotDataView.ContainsColumn(columnName) && key != null && key.Length == 1)
					{
						try
						{
							var constantFormater = new FormatConstantVisitor(key.GetPart(0));
							var keyString = plotDataView.GetColumn(columnName).Properties.DataType.Accept(constantFormater);
							partialStatementBuilder.Append(ExpressionUtilities.EscapeQualifiedName(columnName, plotDataView.GetName()));
							partialStatementBuilder.Append(" = ").Append(keyString);
						}
						catch (InvalidCastException) { } // Noop -- not a valid constant
					}

					ruleColumnName = PlotDataModelNames.GetRuleIndexColumnName(columnName);
					if (plotDataView.ContainsColumn(ruleColumnName))
					{
						if (partialStatementBuilder.Length > 0)
						{
							partialStatementBuilder.Append(" AND ");
						}
						partialStatementBuilder.Append(ExpressionUtilities.EscapeQualifiedName(ruleColumnName, plotDataView.GetName()));
						partialStatementBuilder.Append("=");
						partialStatementBuilder.Append(ruleIndex);
					}

					if (partialStatementBuilder.Length > 0)
					{
						statementList.Add(partialStatementBuilder.ToString());
					}
				}
				if (statementList.Count == 0)
				{
					// With no clauses, no rows match. Returning here also avoids building a query
					// with no WHERE, which would select every row.
					return new IndexSet(plotDataView.GetRowCount(), false);
				}

				whereStatement = Selection.BuildBalancedExpression(statementList, "OR");
			}
			return CreateViewIndexSetFromWhereStatement(whereStatement, plotDataView);
		}

		/// <summary>
		/// A negative index means the default multi-level category item. It returns MultiColumn
		/// only when there are more than three levels, and throws for one to three levels, so
		/// callers must not pass a negative index in that case. A non-negative index must be within
		/// AxisExpressions or the indexer throws.
		/// </summary>
		internal static AxisItemType DetermineAxisItemType(Axis axis, int index)
		{
			if (index < 0)
			{
				// This means this is the default category axis item, will contain a slider
				// for multiple levels in PlotExpression.
				if (axis.PlotExpression.IsEmpty)
				{
					return AxisItemType.None;
				}

				if (axis.PlotExpression.AxisExpressions.Count > 3)
				{
					// This is the multi-level axis item with drop-down menus, will not contain a slider for the axis.
					return AxisItemType.MultiColumn;
				}

				throw ExceptionHelper.InvalidOperation("Could not determine axis type.");
			}

			var dataTable = axis.Context.GetService<VisualizationData>().DataTableReference;
			var axisExpression = axis.PlotExpression.AxisExpressions[index];
			// A parameterized axis never gets a slider, whatever its level expression is.
			if (axis.IsParameterized)
			{
				return AxisItemType.None;
			}
			else if (axisExpression.IsSimplePrunedHierarchyLevel && (dataTable != null) && dataTable.Columns.Contains(axisExpression.DataTableHierarchyNames.First().Name))
			{
				return AxisItemType.HierarchySlider;
			}
			else if (axisExpression.IsSimpleBinning)
			{
				return AxisItemType.BinSlider;
			}
			else if (axisExpression.IsBinByDateTime && axisExpression.BinByDateTimeParameters.Levels.IsValid && axisExpression.BinByDateTimeParameters.Levels.Levels.Count > 1)
			{
				return AxisItemType.TimeSlider;
			}

			return AxisItemType.None;
		}

		/// <summary>
		/// Builds a where statement for the view based on the category key for a axis which is
		/// of mode Continuous.
		/// </summary>
		/// <param name="key">The category key for which to create the where statement as a filter.</param>
		/// <param name="plotDataView">The view to create the where statement for.</param>
		/// <param name="axis">The axis to build the where statement for.</param>
		/// <param name="ruleIndex">The index of the rule that has been used to color the category.</param>
		/// <returns>The where statement.</returns>
		private static string GetWhereStatementForCategoryKeyForContinuousAxis(CategoryKey key, DataView2WithHierarchies plotDataView, IDataAxis axis, int ruleIndex)
		{
			// A forced measure is stored under its measure name, so both the value column and the
			// rule-index column use that name instead of the axis name.
			var columnName = axis.ForceIncludeAsMeasure ? axis.ForcedMeasureName : axis.Name;
			var partialStatement = new System.Text.StringBuilder();
			var ruleColumnName = PlotDataModelNames.GetRuleIndexColumnName(columnName);
			if (plotDataView.ContainsColumn(columnName) && key != null && key.Length == 1)
			{
				try
				{
					var constantFormater = new FormatConstantVisitor(key.GetPart(0));
					var keyString = plotDataView.GetColumn(columnName).Properties.DataType.Accept(constantFormater);
					partialStatement.Append(ExpressionUtilities.EscapeQualifiedName(columnName, plotDataView.GetName()));
					partialStatement.Append(" = ").Append(keyString);
				}
				catch (InvalidCastException) { } // Noop -- not a valid constant
			}

			if (plotDataView.ContainsColumn(ruleColumnName))
			{
				if (partialStatement.Length > 0)
				{
					partialStatement.Append(" AND ");
				}
				partialStatement.Append(ExpressionUtilities.EscapeQualifiedName(ruleColumnName, plotDataView.GetName()));
				partialStatement.Append("=");
				partialStatement.Append(ruleIndex);
			}

			// This may be empty when neither column exists in the view; the caller then returns
			// null instead of querying.
			return partialStatement.ToString();
		}

		/// <summary>
		/// Builds a where statement for the view based on the category key for a Categorical axis.
		/// </summary>
		/// <param name="key">The category key for which to create the where statement as a filter.</param>
		/// <param name="plotDataView">The view to create the where statement for.</param>
		/// <param name="axis">The axis to build the where statement for.</param>
		/// <param name="ruleIndex">The index of the rule that has been used to color the category.</param>
		/// <returns>The where statement.</returns>
		private static string GetWhereStatementForCategoryKeyForCategoricalAxis(CategoryKey key, DataView2WithHierarchies plotDataView, IDataAxis axis, int ruleIndex)
		{
			var levelIndex = 0;
			var statementList = new List<string>();

			if (key != null)
			{
				foreach (object levelValue in key.Parts)
				{
					var levelName = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, levelIndex++);
					IDataColumn column = null;
					if (!plotDataView.TryGetColumn(levelName, out column))
					{
						return null;
					}

					var type = column.Properties.DataType;
					var partialStatementBuilder = new System.Text.StringBuilder(ExpressionUtilities.EscapeQualifiedName(levelName, plotDataView.GetName()));
					try
					{
						if (levelValue != null)
						{
							var constantFormater = new FormatConstantVisitor(levelValue);
							partialStatementBuilder.Append(" = " + type.Accept(constantFormater));
						}
						else
						{
							partialStatementBuilder.Append(" IS NULL");
						}

						statementList.Add(partialStatementBuilder.ToString());
					}
					catch (InvalidCastException) { } // Noop -- not a valid constant
				}
			}

			string ruleColumnName = PlotDataModelNames.GetRuleIndexColumnName(axis.ForceIncludeAsMeasure ? axis.ForcedMeasureName : axis.Name);
			if (ruleIndex >= 0 && plotDataView.ContainsColumn(ruleColumnName))
			{
				statementList.Add(ExpressionUtilities.EscapeQualifiedName(ruleColumnName, plotDataView.GetName()) + "=" + ruleIndex.ToString());
			}
			return Selection.BuildBalancedExpression(statementList, " AND ");
		}

		/// <summary>
		/// Creates an index set for rows for a given where clause on a view.
		/// </summary>
		/// <param name="whereStatement">The string containing the where clause; example: [columnName] = 2.</param>
		/// <param name="plotDataView">The plot view to calculate the index set on.</param>
		/// <returns>The calculated index set.</returns>
		private static IndexSet CreateViewIndexSetFromWhereStatement(string whereStatement, DataView2WithHierarchies plotDataView)
		{
			var queryString = new System.Text.StringBuilder();
			queryString.Append("SELECT _InternalRowIndex()");
			queryString.Append(" FROM ");
			queryString.Append(ExpressionUtilities.EscapeIdentifier(plotDataView.GetName()));

			if (!string.IsNullOrWhiteSpace(whereStatement))
			{
				queryString.Append(" WHERE ");
				queryString.Append(whereStatement);
			}

			return QueryExecutionUtilities.CalculateIndexSet(queryString.ToString(), plotDataView);
		}

		/// <summary>
		/// Gets the view index set for the filters specified.
		/// </summary>
		/// <param name="key">The category key. May be null.</param>
		/// <param name="axisName">The name of the axis.</param>
		/// <param name="visualization">The visualization.</param>
		/// <param name="ruleIndex">The index of the category rule which the key belongs to.</param>
		/// <returns>The view index set for the axis and key.</returns>
		[Protected]
		internal static IndexSet GetViewIndexSetForCategoryKey(CategoryKey key, string axisName, Visualization visualization, int ruleIndex = -1)
		{
			var plotDataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;

			var axis = visualization.GetAxes().FirstOrDefault(a => a.Name == axisName);
			if (axis != null)
			{
				var whereStatement = axis.AxisMode == AxisMode.Categorical
					? GetWhereStatementForCategoryKeyForCategoricalAxis(key, plotDataView, axis, ruleIndex)
					: GetWhereStatementForCategoryKeyForContinuousAxis(key, plotDataView, axis, ruleIndex);

				if (!string.IsNullOrWhiteSpace(whereStatement))
				{
					return CreateViewIndexSetFromWhereStatement(whereStatement, plotDataView);
				}
			}

			return null;
		}

		/// <summary>
		/// "Other" is the non-null values of the level-0 column (or of the axis column for a
		/// continuous axis), and "empty" is the null values, each narrowed by rule index when a
		/// rule column exists. When the axis is unknown, no rows match. When its column is missing
		/// from the view, "other" gets every row and "empty" gets none.
		/// </summary>
		private static IndexSet GetViewIndexSetForEmptyOrOtherValues(string axisName, Visualization visualization, bool isOther, int ruleIndex)
		{
			var plotDataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
			if (plotDataView == null)
			{
				return null;
			}

			var axis = visualization.GetAxes().FirstOrDefault(itemAxis => itemAxis.Name == axisName);
			if (axis == null)
			{
				return new IndexSet(plotDataView.GetRowCount(), false);
			}

			var columnName = axis.AxisMode == AxisMode.Categorical ? PlotDataModelNames.GetAxisLevelColumnName(axisName, 0)
				: axisName;

			if (!plotDataView.ContainsColumn(columnName))
			{
				return new IndexSet(plotDataView.GetRowCount(), isOther);
			}

			var builder = new System.Text.StringBuilder();

			builder.Append(ExpressionUtilities.EscapeQualifiedName(columnName, plotDataView.GetName()));
			builder.Append(isOther ? " IS NOT NULL" : " IS NULL");

			var ruleColumnName = PlotDataModelNames.GetRuleIndexColumnName(axis.ForceIncludeAsMeasure ? axis.ForcedMeasureName : axisName);
			if (plotDataView.ContainsColumn(ruleColumnName))
			{
				builder.Append(" AND ");
				builder.Append(ExpressionUtilities.EscapeQualifiedName(ruleColumnName, plotDataView.GetName()));
				builder.Append("=");
				builder.Append(ruleIndex);
			}

			return CreateViewIndexSetFromWhereStatement(builder.ToString(), plotDataView);
		}

		/// <summary>
		/// The rows of the other (or empty) entry of a coloring on measure columns: rows where one
		/// of the columns has a value (other) or none (empty) and, where the view holds the rule
		/// index column of that column, the rule index is <paramref name="ruleIndex"/>. The clauses
		/// of the columns are joined with OR; with no clause no row matches.
		/// </summary>
		private static IndexSet GetViewIndexSetForOtherOrEmpty(string[] columns, Visualization visualization, bool isOther, bool isEmpty, int ruleIndex)
		{
			var plotDataView = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
			if (plotDataView == null)
			{
				return null;
			}

			var statementList = new List<string>();
			foreach (var columnName in columns)
			{
				var partialStatementBuilder = new System.Text.StringBuilder();
				if ((isOther || isEmpty) && plotDataView.ContainsColumn(columnName))
				{
					partialStatementBuilder.Append(ExpressionUtilities.EscapeQualifiedName(columnName, plotDataView.GetName()));
					partialStatementBuilder.Append(isOther ? " IS NOT NULL" : " IS NULL");
				}

				var ruleColumnName = PlotDataModelNames.GetRuleIndexColumnName(columnName);
				if (plotDataView.ContainsColumn(ruleColumnName))
				{
					if (partialStatementBuilder.Length > 0)
					{
						partialStatementBuilder.Append(" AND ");
					}
					partialStatementBuilder.Append(ExpressionUtilities.EscapeQualifiedName(ruleColumnName, plotDataView.GetName()));
					partialStatementBuilder.Append("=");
					partialStatementBuilder.Append(ruleIndex);
				}

				if (partialStatementBuilder.Length > 0)
				{
					statementList.Add(partialStatementBuilder.ToString());
				}
			}

			if (statementList.Count == 0)
			{
				return new IndexSet(plotDataView.GetRowCount(), false);
			}

			return CreateViewIndexSetFromWhereStatement(Selection.BuildBalancedExpression(statementList, "OR"), plotDataView);
		}
	}
}
