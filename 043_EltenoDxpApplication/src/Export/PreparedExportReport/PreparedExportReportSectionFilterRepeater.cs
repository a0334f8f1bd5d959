/*
 * Drives a report section that repeats once per value of a chosen filter column. The column,
 * filtering scheme, a private values filter built for that column, a skip flag and a hierarchy
 * unfold level are all kept as undoable document properties. When the column changes, an event
 * handler replaces the values filter with a list box or checkbox hierarchy filter.
 * GetRepeaterFuncs turns the selected values, or the checked hierarchy nodes at the unfold level,
 * into delegates. Each delegate adds a one-value filter to the scheme in a transaction and returns
 * a context labelled with that value. Description, ComputeIssues and AutoConfigure summarize,
 * check and prefill the same settings.
 */
using Issue = Elteno.Dxp.Application.Export.PreparedExportReport.PreparedExportReport.Issue;
namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	using Filters;
	using Framework.DocumentModel;
	using Framework.ImmutableCollections;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Data.Cursors;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Every setting lives in an undoable property, so the creating constructor, the serialization
	/// constructor and GetObjectData must all cover the same five properties under the same names.
	/// </summary>
	[Serializable]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	internal sealed class PreparedExportReportSectionFilterRepeater : PreparedExportReportSectionRepeaterBase
	{
		/// <summary>
		/// Cross-reference properties that point at a column and a scheme held elsewhere in the
		/// document; both start as null, and ComputeIssues reports each one while it stays null.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataColumn> dataColumn;
		private readonly UndoableCrossReferenceProperty<FilteringScheme> filteringScheme;

		/// <summary>
		/// The values filter holds the user's choice of values to repeat over and is rebuilt
		/// whenever DataColumn changes; the skip flag defaults to true and the unfold level to 0,
		/// the root level.
		/// </summary>
		private readonly UndoableProperty<Filter> valuesFilter;
		private readonly UndoableProperty<bool> skipValuesFilteredOutByOther;
		private readonly UndoableProperty<int> hierarchyUnfoldLevel;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreparedExportReportSectionFilterRepeater"/> class.
		/// </summary>
		internal PreparedExportReportSectionFilterRepeater()
		{
			CreateProperty(PropertyNames.DataColumn, out this.dataColumn, null);
			CreateProperty(PropertyNames.FilteringScheme, out this.filteringScheme, null);

			CreateProperty(PrivatePropertyNames.ValuesFilter, out this.valuesFilter, null);
			CreateProperty(PropertyNames.SkipValuesFilteredOutByOther, out this.skipValuesFilteredOutByOther, true);
			CreateProperty(PropertyNames.HierarchyUnfoldLevel, out this.hierarchyUnfoldLevel, 0);
		}

		internal PreparedExportReportSectionFilterRepeater(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DataColumn, out this.dataColumn);
			DeserializeProperty(info, context, PropertyNames.FilteringScheme, out this.filteringScheme);

			DeserializeProperty(info, context, PrivatePropertyNames.ValuesFilter, out this.valuesFilter);
			DeserializeProperty(info, context, PropertyNames.SkipValuesFilteredOutByOther, out this.skipValuesFilteredOutByOther);
			DeserializeProperty(info, context, PropertyNames.HierarchyUnfoldLevel, out this.hierarchyUnfoldLevel);
		}

		/// <summary>
		/// DataColumn that is used as list repeater.
		/// </summary>
		internal DataColumn DataColumn
		{
			get { return this.dataColumn.Value; }
			set { this.dataColumn.Value = value; }
		}

		internal override FilteringScheme FilteringScheme
		{
			get { return this.filteringScheme.Value; }
			set { this.filteringScheme.Value = value; }
		}

		/// <summary>
		/// Sections are skipped for empty data exactly when values filtered out by the scheme's
		/// other filters are skipped, so both settings share one flag.
		/// </summary>
		internal override bool SkipSectionsWithEmptyData
		{
			get { return this.SkipValuesFilteredOutByOther; }
		}

		internal bool SkipValuesFilteredOutByOther
		{
			get { return this.skipValuesFilteredOutByOther.Value; }
			set { this.skipValuesFilteredOutByOther.Value = value; }
		}

		/// <summary>
		/// This determines the level to unfold when using a hierarchy column, 
		/// where 0 is just the root node, 1 is its children etc.
		/// </summary>
		internal int HierarchyUnfoldLevel
		{
			get { return this.hierarchyUnfoldLevel.Value; }
			set { this.hierarchyUnfoldLevel.Value = value; }
		}

		/// <summary>
		/// The filter that's used to filter and get distinct values
		/// </summary>
		internal Filter ValuesFilter => this.valuesFilter.Value;

		/// <summary>
		/// Builds "ColumnName (summary)", or null when no column is set. If the values filter is
		/// neither a list box nor a hierarchy filter, description stays null and the interpolation
		/// yields an empty pair of parentheses.
		/// </summary>
		internal override string Description
		{
			get
			{
				string description = null;

				if (DataColumn != null)
				{
					var filter = this.valuesFilter.Value.As<ListBoxFilter>();
					if (filter != null)
					{
						Selection filterSelection = this.ValuesFilter.FilterSelection;
						if (filterSelection.IsFull())
						{
							description = Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterAllValues;
						}
						else if (filterSelection.IsEmpty())
						{
							description = Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterNoValues;
						}
						else if (filter.SelectedValues.Count < 3)
						{
							// The column's own formatter wins; the original formatter is the
							// fallback. With one or two selected values the formatted values are
							// joined with ", ", so two values give "first, second".
							var dataFormatter = DataColumn.Properties.Formatter ?? DataColumn.OriginalFormatter;
							var list = new List<string>();
							foreach (object value in filter.SelectedValues)
							{
								list.Add(dataFormatter.Format(value));
							}
							description = string.Join(", ", list);
						}
						else
						{
							// Three or more selected values are summarized by their count rather
							// than listed.
							description = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterNumberOfValues, filter.SelectedValues.Count);
						}
					}

					var treeFilter = valuesFilter.Value.As<CheckBoxHierarchyFilter>();
					if (treeFilter != null)
					{
						Selection filterSelection = ValuesFilter.FilterSelection;
						string valueDescription;
						if (filterSelection.IsFull())
						{
							valueDescription = Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterAllValues;
						}
						else if (filterSelection.IsEmpty())
						{
							valueDescription = Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterNoValues;
						}
						else
						{
							// Passing false counts every checked node at the unfold level, without
							// checking the scheme's other filters.
							var uniqueValuesForHierarchyFilter = GetUniqueValuesForHierarchyFilter(false);
							if (uniqueValuesForHierarchyFilter.Count == 1)
							{
								valueDescription = uniqueValuesForHierarchyFilter[0].Item2;
							}
							else
							{
								valueDescription = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.PreparedReportFilterRepeaterNumberOfValues, uniqueValuesForHierarchyFilter.Count);
							}
						}
						string format = Elteno.Dxp.Application.Properties.Resources.PreparedExportReportSectionFilterRepeaterHieararchyDescription;
						// The level name is appended only when the unfold level names an existing
						// level: with 3 levels, level 1 gets its level name, while level 3 shows
						// only the value summary.
						if (this.HierarchyUnfoldLevel < treeFilter.HierarchyColumnImpl.MetaData.LevelCount)
						{
							var levelName = treeFilter.HierarchyColumnImpl.MetaData.GetLevelName(this.HierarchyUnfoldLevel);
							description = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(format, valueDescription, levelName);
						}
						else
							description = valueDescription;

					}

					return $"{DataColumn.Name} ({description})";
				}

				return null;
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Runs when the DataColumn property changes. It replaces the values filter with a
			// fresh one for the new column, or with null when the column is cleared, so any
			// earlier value selection is discarded.
			eventManager.AddEventHandler((node, name) =>
			{
				this.valuesFilter.Value = CreateFilterForColumn(this.DataColumn);
				var filter = ValuesFilter?.As<ListBoxFilter>();
				if (filter != null)
				{
					// The new filter gets a height of 12, and list box filters are switched to
					// checkbox mode.
					filter.Height = 12;
					filter.CheckBoxModeEnabled = true;
				}
				var hierarchyFilter = ValuesFilter?.As<CheckBoxHierarchyFilter>();
				if (hierarchyFilter != null)
				{
					hierarchyFilter.Height = 12;
					hierarchyFilter.HasFixedHeight = true;
				}

				if (DataColumn != null)
				{
					// Properties of filters referring to columns in other tables are used for calculating e.g. charts. In this case, it is not relevant to calculate bar sizes etc on the filtered data (values in other tables).
					DataTable dataTable = DataColumn.Context.GetAncestor<DataTable>();
					if (dataTable != null && dataTable.IsExternal)
					{
						// This overrides a true value the user may have set before the column
						// changed.
						this.SkipValuesFilteredOutByOther = false;
					}
				}
			}, Trigger.CreatePropertyTrigger(this, PropertyNames.DataColumn));
		}

		internal override string GetNodeIcon()
		{
			return "Images/ExportPreview/filter14x14.svg";
		}

		/// <summary>
		/// Every check runs independently, so one configuration can yield several issues; each
		/// issue is attached to the enclosing section node.
		/// </summary>
		protected override ImmutableList<Issue> ComputeIssues()
		{
			var issues = new List<Issue>();

			var ancestor = Context.GetAncestor<PreparedExportReportSectionNode>();

			if (DataColumn == null)
			{
				issues.Add(new Issue(ancestor, Properties.Resources.PreparedExportReportIssueNoDataColumnInRepeater));
			}

			if (this.FilteringScheme == null)
			{
				issues.Add(new Issue(ancestor, Properties.Resources.PreparedExportReportIssueNoFilteringSchemeInRepeater));
			}

			if (ValuesFilter != null)
			{
				if (ValuesFilter.FilterSelection.IsEmpty())
				{
					issues.Add(new Issue(ancestor, Properties.Resources.PreparedExportReportIssueEmptyFilterSelectionInRepeater));
				}
			}

			if (DataColumn != null && FilteringScheme != null)
			{
				DataTable dataTable = DataColumn.Context.GetAncestor<DataTable>();
				// Looks up the scheme's filter for the same column in the column's own table;
				// GetRepeaterFuncs performs the same lookup and produces nothing when it finds
				// none.
				Filter filter = FilteringScheme[dataTable].FirstOrDefault(f => f.DataColumnReference == this.DataColumn);

				if (filter == null)
				{
					issues.Add(new Issue(ancestor, Properties.Resources.PreparedExportReportIssueNoFilterForDataColumn));
				}
				else
				{
					var treeFilter = filter.As<CheckBoxHierarchyFilter>();
					// Partial hierarchy filters are flagged here because GetRepeaterFuncs returns
					// no delegates for them.
					if (treeFilter != null && treeFilter.IsPartialHierarchy)
					{
						issues.Add(new Issue(ancestor, Properties.Resources.PreparedExportReportIssueLazyHierarchiesNotSupportedInRepeater));
					}
				}
			}

			return new ImmutableList<Issue>(issues);
		}

		/// <summary>
		/// Lists the columns a filter repeater can use: columns of the table's filters in the
		/// document's first filtering scheme. The result is empty when the table, document or
		/// scheme is missing. The Where clause runs lazily, each time the result is enumerated.
		/// </summary>
		internal static IEnumerable<DataColumn> GetSupportedColumns(DataTable dataTable)
		{
			var filters = (dataTable?.Context.GetAncestor<Document>()?.FilteringSchemes.FirstOrDefault())?[dataTable];
			if (filters is null)
			{
				return Array.Empty<DataColumn>();
			}

			return filters
				.Where(f =>
					   {
						   // A column must be visible and must not be a partial hierarchy; beyond
						   // that, categorical and time columns pass, and other categories fail
						   // unless handled below.
						   var column = f.DataColumnReference;
						   if (column is null || !column.Visible)
						   {
							   return false;
						   }

						   if (column.AsHierarchyColumnImpl() is SourcePartialHierarchyImpl)
						   {
							   return false;
						   }

						   var columnCategory = ColumnCategories.GetCategory(column);
						   if (columnCategory == ColumnCategory.Categories || columnCategory == ColumnCategory.Time)
						   {
							   return true;
						   }

						   if (columnCategory == ColumnCategory.Numbers)
						   {
							   // Exclude exactly map x-center and y-center
							   bool isMapColumnTypeXCenter = false;
							   // Both checks read the same map column type id, compared
							   // case-insensitively, so a numeric column is excluded if it matches
							   // either the x-center or the y-center name.
							   if (column.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
							   {
								   string columnTypeId = (string)column.Properties.GetProperty("MapChart.ColumnTypeId");
								   isMapColumnTypeXCenter = string.Equals(MapDataSourceColumn.XCenter.Name, columnTypeId, StringComparison.OrdinalIgnoreCase);
							   }

							   bool isMapColumnTypeYCenter = false;
							   if (column.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
							   {
								   string columnTypeId = (string)column.Properties.GetProperty("MapChart.ColumnTypeId");
								   isMapColumnTypeYCenter = string.Equals(MapDataSourceColumn.YCenter.Name, columnTypeId, StringComparison.OrdinalIgnoreCase);
							   }

							   return !isMapColumnTypeYCenter && !isMapColumnTypeXCenter;
						   }

						   return false;
					   })
				.Select(f => f.DataColumnReference);
		}

		/// <summary>
		/// Returns null for a null column, a checkbox hierarchy filter when the column suggests
		/// one, and a list box filter for any other column.
		/// </summary>
		private static Filter CreateFilterForColumn(DataColumn dataColumn)
		{
			if(dataColumn is null)
			{
				return null;
			}

			if (dataColumn.GetSuggestedFilterType() == FilterType.CheckBoxHierarchyFilter)
				return new Filter(FilterTypeIdentifiers.CheckBoxHierarchyFilter, dataColumn);
			return new Filter(FilterTypeIdentifiers.ListBoxFilter, dataColumn);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base properties are written first; the names used here must match the ones read in
			// the serialization constructor.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.filteringScheme);
			SerializeProperty(info, context, this.dataColumn);

			SerializeProperty(info, context, this.valuesFilter);
			SerializeProperty(info, context, this.skipValuesFilteredOutByOther);
			SerializeProperty(info, context, this.hierarchyUnfoldLevel);
		}

		internal override void AutoConfigure()
		{
			// Without an owning document nothing is configured.
			var document = Context.GetAncestor<Document>();
			if (document == null)
			{
				return;
			}

			FilteringScheme = document.FilteringSchemes.DefaultFilteringSchemeReference;
			
			// Setting DataColumn fires the property handler, which also rebuilds the values filter
			// for the chosen column.
			DataColumn = GetSupportedColumns(document.Data.Tables.DefaultTableReference).FirstOrDefault();
			if (DataColumn == null)
			{
				// Should be rare, but will happen if the default table is external and has no filtering.
				foreach (var dataTable in document.Data.Tables)
				{
					var firstColumn = GetSupportedColumns(dataTable).FirstOrDefault();
					// For this reference type, default is null, so the loop stops at the first
					// table that has a supported column.
					if (firstColumn != default)
					{
						DataColumn = firstColumn;
						break;
					}
				}
			}
		}

		protected override Trigger GetRepeaterUpdatedTrigger(DocumentNode documentNode)
		{
			var repeater = (PreparedExportReportSectionFilterRepeater)documentNode;

			// The repeater output is recomputed when any of its settings change, or when
			// FilteredRows changes on any filter in its subtree, such as the values filter.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(repeater, PropertyNames.DataColumn, // when repeater is added or configured
					PropertyNames.FilteringScheme,
					PropertyNames.SkipValuesFilteredOutByOther,
					PropertyNames.HierarchyUnfoldLevel,
					PrivatePropertyNames.ValuesFilter),
				Trigger.CreateSubTreeTrigger(repeater, typeof(FilterBase), FilterBase.PropertyNames.FilteredRows)
			);
		}

		internal override Func<ExportSheetContext>[] GetRepeaterFuncs()
		{
			// No column or no scheme means nothing to repeat.
			if (DataColumn is null || FilteringScheme is null)
			{
				return Array.Empty<Func<ExportSheetContext>>();
			}
			DataTable dataTable = DataColumn.Context.GetAncestor<DataTable>();
			Filter filter = this.FilteringScheme[dataTable].FirstOrDefault(f => f.DataColumnReference == this.DataColumn);
			if (filter is null)
			{
				return Array.Empty<Func<ExportSheetContext>>();
			}
			var selection = this.ValuesFilter.FilterBase.FilteredRows;
			var treeFilter = filter.As<CheckBoxHierarchyFilter>();
			// Partial hierarchy filters on the scheme are not supported and yield no delegates.
			if (treeFilter != null && treeFilter.IsPartialHierarchy)
			{
				return Array.Empty<Func<ExportSheetContext>>();	
			}

			var funcs = new List<Func<ExportSheetContext>>();
			var listFilter = this.valuesFilter.Value.As<ListBoxFilter>();
			var hierarchyFilter = this.valuesFilter.Value.As<CheckBoxHierarchyFilter>();
			if (listFilter != null)
			{
				HashSet<object> uniqueFilteredOutValues = null;
				// With the flag set, only values that still occur under the scheme's current
				// filtering are kept. For example, if the column holds A, B and C but the other
				// filters leave only rows with A and C, B gets no delegate. When the column has no
				// implementation, the set stays null and nothing is skipped.
				if (SkipValuesFilteredOutByOther)
				{
					var column = DataColumn.ImplementationColumn;
					var otherFilterSelection = this.FilteringScheme.FilteringSelectionReference.GetSelection2(dataTable);
					if (column != null)
					{
						IEnumerable uniqueValuesInOtherSelection = column.FindDistinctValues(otherFilterSelection, dataTable);
						uniqueFilteredOutValues = new HashSet<object>();
						uniqueFilteredOutValues.AddRange(uniqueValuesInOtherSelection.OfType<object>());
					}
				}

				// Iterate over unique values in the column and fetch
				object[] distinctRepeaterValues;
				// With IncludeAllValues, every distinct key of the column is used, or none if it
				// has no distinct keys; otherwise only the explicitly selected values are copied.
				if (listFilter.IncludeAllValues)
				{
					var distinctKeys = listFilter.DataColumnReference.Values.DistinctKeys2;
					distinctRepeaterValues = distinctKeys != null ?
						distinctKeys.GetKeys(null).ToArray() : Array.Empty<object>();
				}
				else
				{
					var arr = new object[listFilter.SelectedValues.Count];
					listFilter.SelectedValues.CopyTo(arr, 0);
					distinctRepeaterValues = arr;
				}

				// The sheet labels are formatted with the formatter of the scheme filter's column,
				// falling back to its original formatter.
				Elteno.Dxp.Data.Formatters.IDataFormatter dataFormatter = filter.DataColumnReference.Properties.Formatter ?? filter.DataColumnReference.OriginalFormatter;

				// The iteration is over the distinct repeater values
				foreach (var distinctRepeaterValue in distinctRepeaterValues)
				{
					if (uniqueFilteredOutValues == null || uniqueFilteredOutValues.Contains(distinctRepeaterValue))
					{
						// The delegates are deferred: each one captures its own value and runs
						// only when the caller invokes it. It then adds a new list filter
						// selecting just that value, with empty values excluded, to the table's
						// additional filters, and returns the formatted value as the sheet
						// context.
						funcs.Add(() =>
						{
							this.FilteringScheme.Transactions.ExecuteTransaction(delegate
							{
								Filter filter = CreateFilterForColumn(this.DataColumn);
								ListBoxFilter listFilter = filter.As<ListBoxFilter>();
								listFilter.IncludeAllValues = false;
								listFilter.IncludeEmpty = false;
								listFilter.SetSelection(distinctRepeaterValue);
								this.FilteringScheme[dataTable].AdditionalFilters.InternalAdd(filter);
							});
							return new ExportSheetFilterContext(dataFormatter.Format(distinctRepeaterValue));	// Filter context
						});
					}
				}

				// When empty values are included, one more delegate is appended after the value
				// delegates. It filters on empty values only and is labelled with the formatter's
				// empty string, or with a resource string when the formatter does not provide one.
				if (listFilter.IncludeEmpty)
				{
					funcs.Add(() =>
					{
						this.FilteringScheme.Transactions.ExecuteTransaction(delegate
						{
							Filter filter = CreateFilterForColumn(this.DataColumn);
							ListBoxFilter listFilter = filter.As<ListBoxFilter>();
							listFilter.IncludeAllValues = false;
							listFilter.IncludeEmpty = true;

							this.FilteringScheme[dataTable].AdditionalFilters.InternalAdd(filter);
						});
						string empty; 
						if (dataFormatter is Elteno.Dxp.Data.Formatters.DataFormatterBase dataFormatterBase)
						{
							empty = dataFormatterBase.EmptyString; 
						}
						else
						{
							empty = Elteno.Dxp.Data.Properties.Resources.Formatter_EmptyString;
						}
						return new ExportSheetFilterContext(empty);	// Empty filter context
					});
				}
			}
			else if (hierarchyFilter != null)
			{
				// Iterate over unique values in the column and fetch
				var filterOnRepeater = GetUniqueValuesForHierarchyFilter(SkipValuesFilteredOutByOther);
				foreach (var repeaterValue in filterOnRepeater)
				{
					funcs.Add(() =>
					{
						this.FilteringScheme.Transactions.ExecuteTransaction(delegate
						{
							Filter filter = CreateFilterForColumn(this.DataColumn);
							CheckBoxHierarchyFilter filterImpl = filter.As<CheckBoxHierarchyFilter>();
							// Unchecking everything first leaves exactly the one node path checked
							// in the new filter.
							filterImpl.UncheckAllNodes();
							filterImpl.Check(repeaterValue.Item1.ToList());
							this.FilteringScheme[dataTable].AdditionalFilters.InternalAdd(filter);
						});
						return new ExportSheetFilterContext(repeaterValue.Item2);   // Filter context
					});
				}
			}

			return funcs.ToArray();
		}

		/// <summary>
		/// Collects the checked hierarchy nodes at HierarchyUnfoldLevel. The loop makes one pass
		/// per level from 0 up to the unfold level, and each pass builds a view from the nodes
		/// expanded so far. Every checked node is recorded in expandedNodesMap, so the next pass
		/// also shows its children. For example, at level 1, pass 0 sees a checked root R and
		/// expands it; pass 1 then shows R's children, and each checked child is added with the
		/// path [R, child].
		/// </summary>
		private List<Tuple<Framework.ImmutableCollections.ImmutableList<DistinctDataValue>, string>> GetUniqueValuesForHierarchyFilter(bool skipEmpty)
		{
			CheckBoxHierarchyFilter otherFilter = null;
			if (skipEmpty)
			{
				// With skipEmpty, the scheme's own hierarchy filter on the same column decides,
				// through NodeIndexesFilteredByOthers, whether a node survives the other filters.
				otherFilter = this.FilteringScheme[DataColumn.Context.GetAncestor<DataTable>()][this.DataColumn].As<CheckBoxHierarchyFilter>();
			}
			var filter = this.ValuesFilter.As<CheckBoxHierarchyFilter>();

			var result = new List<Tuple<Framework.ImmutableCollections.ImmutableList<DistinctDataValue>, string>>();
			var hierarchyCursorBuilder = filter.HierarchyColumnImpl.CreateHierarchyCursorBuilder();
			var formattedCursor = hierarchyCursorBuilder.CreateFormatted();
			var emptyCursor = hierarchyCursorBuilder.CreateKeys();

			var expandedNodesMap = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>();
			for (int i = 0; i <= this.HierarchyUnfoldLevel; i++)
			{
				HierarchyFilterView filterView;
				using (IHierarchyCursor cursor = hierarchyCursorBuilder.Build())
				{
					filterView = Filters.ExpandedHierarchyNodeCollection.CreateView(cursor, formattedCursor, emptyCursor, true, false, expandedNodesMap);
				}

				var allViewNodes = filterView.ViewNodes;
				foreach (HierarchyFilterViewNode node in allViewNodes)
				{
					bool includeItem = filter.IsChecked(node.NodePath.ToArray());
					if (includeItem)
					{
						if (node.Level == HierarchyUnfoldLevel)
						{
							// at this point, the nodePath is a unique selection that can be used in a filter
							if (otherFilter == null || otherFilter.NodeIndexesFilteredByOthers[node.NodeIndex])
							{
								result.Add(new Tuple<Framework.ImmutableCollections.ImmutableList<DistinctDataValue>, string>(node.NodePath, node.FormattedValue));
							}
						}

						// update the tracking container of expanded hierarchy nodes
						ExpandedHierarchyNode parent;
						// The map is keyed by root value, and the deeper path values are nested
						// through ExpandedChildren, one level per path element.
						if (!expandedNodesMap.TryGetValue(node.NodePath.First(), out parent))
						{
							parent = new ExpandedHierarchyNode(true);
							expandedNodesMap.Add(node.NodePath.First(), parent);
						}

						// the nodePath is sorted by distance to root;
						// we assume that's the order that is given to us, as we have no direct access to the hierarchy column metadata
						foreach (DistinctDataValue v in node.NodePath.Skip(1)) // skip the root
						{
							ExpandedHierarchyNode next;
							if (parent.ExpandedChildren.TryGetValue(v, out next))
							{
								parent = next;
								continue;
							}

							next = new ExpandedHierarchyNode(true);
							parent.ExpandedChildren.Add(v, next);
							parent = next;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Public names serve as property triggers and serialization keys for the repeater's
		/// settings.
		/// </summary>
		public abstract class PropertyNames : PreparedExportReportSectionRepeaterBase.PropertyNames
		{
			protected PropertyNames()
			{ }

			public static readonly PropertyName DataColumn = DocumentNode.PropertyNames.CreatePropertyName("DataColumn");
			public static readonly PropertyName FilteringScheme = DocumentNode.PropertyNames.CreatePropertyName("FilteringScheme");

			public static readonly PropertyName SkipValuesFilteredOutByOther = DocumentNode.PropertyNames.CreatePropertyName("SkipValuesFilteredOutByOther");
			public static readonly PropertyName HierarchyUnfoldLevel = DocumentNode.PropertyNames.CreatePropertyName("HierarchyUnfoldLevel");
		}

		/// <summary>
		/// ValuesFilter's name is kept private but is still used for its trigger and serialization.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{ }

			public static readonly PropertyName ValuesFilter = DocumentNode.PropertyNames.CreatePropertyName("ValuesFilter");
		}
	}
}
