/*
 * Presents the filters of each data table as table groups bound to one filtering scheme, and keeps
 * those groups in step with that scheme through internal event handlers registered in
 * DeclareInternalEventHandlers. The scheme reference, search pattern and table groups are
 * persisted. A runtime search result (ids of columns whose filters match the search pattern) is
 * not persisted and is recomputed by a static computer whenever its trigger fires. Operations act
 * on groups and handles, or across every filtering scheme: creating and removing filters for
 * columns, resetting visible filters, copying another panel's organization, and turning modified
 * column filters into a single row-filtering transformation on their data table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Represents a filter panel in the analysis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(15, 0)]
	[ApiVersion("2.0")]
	public sealed class FilterPanel : Panel
	{
		/// <summary>
		/// Defines names of properties in this class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : Panel.PropertyNames
		{
			/// <summary>
			/// Defines a name of a <see cref="FilteringSchemeReference" /> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FilteringSchemeReference = CreatePropertyName(@"FilteringScheme");

			/// <summary>
			/// Defines a name of a <see cref="InteractiveSearchPattern" /> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName InteractiveSearchPattern = CreatePropertyName(@"InteractiveSearchPattern");

			/// <summary>
			/// Defines a name of a <see cref="TableGroups" /> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName TableGroups = CreatePropertyName(@"TableGroups");

			/// <summary>
			/// Names the runtime property that holds the ids of matching columns; it is internal,
			/// so it is not part of the versioned API above.
			/// </summary>
			internal static readonly PropertyName SearchResult = CreatePropertyName(@"SearchResult");
		}

		/// <summary>
		/// Shared by all instances: ComputeSearchResult runs for a panel whenever the trigger built
		/// by GetSearchResultTrigger fires for that panel.
		/// </summary>
		private static readonly StatelessPropertyComputer<ImmutableSet<Guid>> SearchResultCompute = new StatelessPropertyComputer<ImmutableSet<Guid>>(ComputeSearchResult);
		private static readonly StatelessDependencyDeclarer SearchResultTrigger = new StatelessDependencyDeclarer(GetSearchResultTrigger);
		/// <summary>
		/// Used with a mutable trigger on FilteringSchemeReference, so the watched Items list
		/// follows whichever scheme is currently referenced.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<FilteringScheme> SynchronizeTableGroupsReferenceTrigger = new ReferenceTriggerDeclarer<FilteringScheme>(GetSynchronizeTableGroupsReferenceTrigger);

		/// <summary>
		/// Starts as null in the default constructor; the event handlers replace a null value with
		/// the default scheme when one exists.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<FilteringScheme> filteringScheme;
		private readonly UndoableProperty<string> interactiveSearchPattern;

		/// <summary>
		/// Exposed read-only: the collection instance is never replaced, only its contents are
		/// changed.
		/// </summary>
		private readonly TableGroupCollection tableGroups;

		/// <summary>
		/// Not serialized, so both constructors must register it again through
		/// InitRuntimeProperties.
		/// </summary>
		[NonSerialized] private readonly RuntimeProperty<ImmutableSet<Guid>> searchResult;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterPanel" /> class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FilterPanel()
		{
			// A new panel starts with no scheme, an empty search pattern and no table groups.
			CreateProperty<FilteringScheme>(PropertyNames.FilteringSchemeReference, out filteringScheme, null);
			CreateProperty(PropertyNames.InteractiveSearchPattern, out interactiveSearchPattern, String.Empty);
			CreateReadOnlyProperty(PropertyNames.TableGroups, new TableGroupCollection(), out tableGroups);

			InitRuntimeProperties(out searchResult);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterPanel" /> class.
		/// </summary>
		/// <param name="info">
		/// The serialization info.
		/// </param>
		/// <param name="context">
		/// The serialization context.
		/// </param>
		[DoNotUseOutsideAssembly]
		internal FilterPanel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads back the three values that GetObjectData writes, by property name.
			DeserializeProperty(info, context, PropertyNames.FilteringSchemeReference, out filteringScheme);
			DeserializeReadOnlyProperty(info, context, PropertyNames.TableGroups, out tableGroups);
			DeserializeProperty(info, context, PropertyNames.InteractiveSearchPattern, out interactiveSearchPattern);

			InitRuntimeProperties(out searchResult);
		}

		/// <summary>
		/// Gets or sets the <see cref="FilteringScheme" /> that this filter panel belongs to.
		/// </summary>
		public FilteringScheme FilteringSchemeReference
		{
			[ApiVersion("2.0")]
			get { return filteringScheme.Value; }

			[ApiVersion("2.0")]
			set { filteringScheme.Value = value; }
		}

		/// <summary>
		/// Gets the filter handles that match the search pattern. If the
		/// <see cref="InteractiveSearchPattern" /> is empty, all filter handles are returned.
		/// </summary>
		public IEnumerable<FilterHandle> FiltersMatchingSearchPattern
		{
			[ApiVersion("2.0")]
			get
			{
				// Yields a table group's own handles before those of its sub groups, and walks
				// only one level of sub groups. MatchesSearchCriteria decides for each handle
				// whether it is included.
				foreach (TableGroup tableGroup in TableGroups)
				{
					foreach (FilterHandle filterHandle in tableGroup.FilterHandles)
					{
						if (filterHandle.MatchesSearchCriteria)
						{
							yield return filterHandle;
						}
					}

					foreach (FilterSubGroup filterSubGroup in tableGroup.SubGroups)
					{
						foreach (FilterHandle filterHandle in filterSubGroup.FilterHandles)
						{
							if (filterHandle.MatchesSearchCriteria)
							{
								yield return filterHandle;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the search pattern applied in the filter panel.
		/// </summary>
		[ApiVersion("2.0")]
		public string InteractiveSearchPattern
		{
			[ApiVersion("2.0")]
			get { return interactiveSearchPattern.Value; }

			[ApiVersion("2.0")]
			set
			{
				// Null is rejected; the empty string is the value that stands for no pattern.
				Robustness.ValidateArgumentNotNull("value", value);

				interactiveSearchPattern.Value = value;
			}
		}

		/// <summary>
		/// Gets the table groups contained in this filter panel.
		/// </summary>
		public TableGroupCollection TableGroups
		{
			[ApiVersion("2.0")]
			get { return tableGroups; }
		}

		internal FilteringSchemeCollection FilteringSchemes
		{
			// Resolved through the ancestor Document on every call, so the panel must be attached
			// to a document.
			get { return Context.GetAncestor<Document>().FilteringSchemes; }
		}

		internal DataFilteringSelectionCollection Filterings
		{
			get { return Context.GetService<Elteno.Dxp.Data.DataManager>().Filterings; }
		}

		internal ImmutableSet<Guid> MatchingColumnIdentifiers
		{
			// Holds column ids, not filter ids: ComputeSearchResult stores the id of each matching
			// filter's column.
			get { return searchResult.Value; }
		}

		internal override bool SupportPopover => true;

		/// <summary>
		/// Applies the filter organization of another instance to this instance.
		/// </summary>
		/// <param name="sourcePanel">the source panel.</param>
		[ApiVersion("2.0")]
		public void ApplyOrganizationFrom(FilterPanel sourcePanel)
		{
			// Self is rejected because ApplyFilterOrganizationFrom first clears this panel's
			// groups, which would also empty the source before it is read.
			Robustness.ValidateArgumentNotNull("sourcePanel", sourcePanel);

			if (sourcePanel == this)
				throw new ArgumentException("Cannot apply organization to the same instance.");

			Transactions.ExecuteTransaction(() => { ApplyFilterOrganizationFrom(sourcePanel); });
		}

		/// <summary>
		/// Configures this panel with default values.
		/// </summary>
		[ApiVersion("2.0")]
		public void AutoConfigure()
		{
			// A null source makes AutoConfigureCore take visibility from preferences and use the
			// default filtering scheme.
			AutoConfigureCore(null);
		}

		/// <summary>
		/// Configures this panel using another panel as the source using its preferences and properties (e.g. layout).
		/// </summary>
		/// <param name="sourcePanel">The panel to use as source for configuration.</param>
		[ApiVersion("2.0")]
		public void AutoConfigure(FilterPanel sourcePanel)
		{
			AutoConfigureCore(sourcePanel);
		}

		/// <summary>
		/// Returns true at the first modified filter, and false for an empty sequence. A list box
		/// also counts as modified when it has search text. A hierarchy filter counts as modified
		/// when it has search text, is not searching all levels, or has a search level other than
		/// 0.
		/// </summary>
		internal static bool IsAnyFilterModified(IEnumerable<Filter> filters)
		{
			foreach (var filter in filters)
			{
				var modified = filter.ModifiedSymbols;
				var listBox = filter.As<ListBoxFilter>();

				if (listBox != null)
				{
					modified |= !string.IsNullOrEmpty(listBox.SearchExpression);
				}

				var checkBoxHierarchyFilter = filter.As<CheckBoxHierarchyFilter>();
				if (checkBoxHierarchyFilter != null)
				{
					modified |= !string.IsNullOrEmpty(checkBoxHierarchyFilter.SearchExpression) || !checkBoxHierarchyFilter.SearchAllLevels ||
								checkBoxHierarchyFilter.SearchLevel != 0;
				}

				if (modified)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Shown when a reset skipped filters that report CanBeReset as false.
		/// </summary>
		internal static void NotifyResetIgnored(INodeContext context)
		{
			context.GetService<NotificationService>()
				.AddInformationNotification(Resources.FilterNotifyResetIgnored_Title, Resources.FilterNotifyResetIgnored_Description);
		}

		/// <summary>
		/// Runs its checks in order and returns false with the first failing reason. At least one
		/// filter must be modified, yet every filter in the list, modified or not, must be a column
		/// filter on a plain source column of the same non-external table.
		/// </summary>
		internal static bool CanCreateFilterTransformation(IEnumerable<Filter> filters, out string disabledReason)
		{
			// Copied into a list because the filters are enumerated more than once.
			var list = new List<Filter>(filters);
			if (list.Count == 0)
			{
				disabledReason = Resources.CreateFilterTransformation_NoFilterSelected;
				return false;
			}

			if (!list.Any(f => f.ModifiedSymbols))
			{
				disabledReason = Resources.CreateFilterTransformation_NoFilterModified;
				return false;
			}

			// Uses reference equality, so the check compares table instances, not tables that
			// merely compare as equal.
			var dataTables = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);

			foreach (var filter in list)
			{
				var columnFilter = filter.FilterBase as ColumnFilter;
				if (columnFilter == null)
				{
					disabledReason = Resources.CreateFilterTransformation_HierarchyFiltersNotSupported;
					return false;
				}

				DataColumn column = columnFilter.DataColumnReference;
				if (column == null)
				{
					// A filter without a column fails with an empty reason.
					disabledReason = String.Empty;
					return false;
				}

				if (!column.Source.IsSourceColumn)
				{
					disabledReason = Localization.Format(Resources.CreateFilterTransformation_NotSourceColumn, column.Name, column.Properties.ColumnType);
					return false;
				}

				// Any conversion expression on the column blocks the transformation: the two known
				// types give a reason, and any other type throws.
				foreach (var columnConversion in column.ConversionExpressions)
				{
					switch (columnConversion.ExpressionType)
					{
						case ConversionExpressionType.ChangeDataType:
							disabledReason = Localization.Format(Resources.CreateFilterTransformation_DataTypeChanged, column.Name);
							return false;
						case ConversionExpressionType.ReplaceNullValues:
							disabledReason = Localization.Format(Resources.CreateFilterTransformation_EmptyValuesReplaced, column.Name);
							return false;
						default:
							throw new EnumNotImplementedException<ConversionExpressionType>(columnConversion.ExpressionType);
					}
				}

				DataTable columnTable = column.Context.GetAncestor<DataTable>();

				// Only the first table is tested for being external. After that, Add returns true
				// only for a new table. For example, with filters on A, A and B, adding B succeeds
				// on the third filter, which reports multiple tables.
				if (dataTables.Count == 0)
				{
					if (columnTable.IsExternal)
					{
						disabledReason = Resources.CreateFilterTransformation_ExternalDataTablesNotSupported;
						return false;
					}

					dataTables.Add(columnTable);
				}
				else if (dataTables.Add(columnTable))
				{
					disabledReason = Resources.CreateFilterTransformation_MultipleDataTablesSelected;
					return false;
				}

				if (filter.FilterBase is TextFilter)
				{
					disabledReason = Localization.Format(Resources.CreateFilterTransformation_TextFilterNotAllowed, column.Name);
					return false;
				}

				var listBoxFilter = filter.FilterBase as ListBoxFilter;

				// Counts reaching the limit fail. For example, with a MarkingInQueryLimit of 100,
				// 100 selected values are already too many.
				if (listBoxFilter != null && listBoxFilter.SelectedValuesCount >= columnTable.Capabilites.MarkingInQueryLimit)
				{
					disabledReason = Localization.Format(Resources.CreateFilterTransformation_ListBoxFilterTooComplex, column.Name);
					return false;
				}
			}

			disabledReason = string.Empty;
			return true;
		}

		/// <summary>
		/// Uses only the modified filters and ANDs their selections onto a full selection. The
		/// result is parsed into a where query against the table, unqualified, and its column names
		/// are mapped back to producer names. Adding the FilterRowsTransformation and resetting the
		/// filters then happen in one table transaction. Cancellation ends silently.
		/// </summary>
		internal static void CreateFilterTransformation(ProgressService progressService, IEnumerable<Filter> filters)
		{
			var selectedFilters = filters.Where(f => f.ModifiedSymbols).ToList();
			try
			{
				progressService.ExecuteWithProgress(Resources.CreateFilterTransformation_ProgressTitle,
					Resources.CreateFilterTransformation_ProgressDescription, () =>
					{
						var selectionExpression = Data.Selections.Selection.CreateFull();
						DataTable dataTable = null;

						foreach (Filter filter in selectedFilters)
						{
							// Ends up as the last filter's table; a single shared table is what
							// CanCreateFilterTransformation requires.
							dataTable = filter.FilterCollection.DataTableReference;
							var listBoxFilter = filter.FilterBase as ListBoxFilter;
							if (listBoxFilter != null)
							{
								DataColumn column = listBoxFilter.DataColumnReference;

								// A list box filter becomes an explicit value list; when
								// IncludeEmpty is set, null values are ORed in as well.
								Data.Selections.Selection filterExpression = Data.Selections.Selection.CreateFromColumnValues(column, listBoxFilter.SelectedValues);
								if (listBoxFilter.IncludeEmpty)
									filterExpression = filterExpression.Or(Data.Selections.Selection.CreateIsNull(column));
								if (!filterExpression.IsValid)
									throw new InvalidOperationException("Unexpected where query generated");

								selectionExpression = selectionExpression.And(filterExpression);
							}
							else
							{
								selectionExpression = selectionExpression.And(filter.FilterSelection);
							}
						}

						// A selection that is still full would filter out nothing, so it is
						// treated as an error, as is an empty filter list that leaves dataTable
						// null.
						if (selectionExpression.IsFull() || dataTable == null)
							throw new InvalidOperationException("Unexpected where query generated");

						string parsedExpression;
						var impossible = false;
						using (var tempCollection = new DisposableCollection())
						{
							var columnExpression = selectionExpression.GetParsedWhereQuery(dataTable, tempCollection,
								(_, __, ___, ____) => impossible = true);
							columnExpression = columnExpression.Unqualify();

							var renameMap = new Dictionary<string, string>();
							// The cast assumes that every selected filter is a column filter,
							// which CanCreateFilterTransformation checks.
							foreach (ColumnFilter columnFilter in selectedFilters.Select(f => f.FilterBase).Cast<ColumnFilter>())
							{
								DataColumn column = columnFilter.DataColumnReference;
								// Only columns whose current name differs from
								// Source.ColumnProducerColumnName get an entry, so renameMap stays
								// empty when no column was renamed.
								if (column.Name != column.Source.ColumnProducerColumnName)
								{
									// Each column is set once per selected filter. The indexer
									// keeps a single entry when two selected filters share the
									// same column name.
									renameMap[column.Name] = column.Source.ColumnProducerColumnName;
								}
							}
							if (renameMap.Count > 0)
							{
								columnExpression = columnExpression.RenameColumns(renameMap);
							}

							parsedExpression = columnExpression.Expression;
						}
						if (impossible)
							throw new InvalidOperationException("Unexpected where query generated");

						// Last point where cancelling leaves the document untouched; after this,
						// the transformation and the resets are applied together.
						ProgressService.CurrentProgress.CheckCancel();

						dataTable.Transactions.ExecuteTransaction(() =>
						{
							var transformation = new Data.Transformations.FilterRowsTransformation(parsedExpression);
							dataTable.AddTransformation(transformation);

							foreach (var filter in selectedFilters)
							{
								filter.Reset();
							}
						});
					});
			}
			catch (CanceledException)
			{
			}
		}

		/// <summary>
		/// For each column that can receive a filter, adds one new filter in every filtering
		/// scheme, in the collection for the column's table. Only the first such column's filters
		/// get ScrollIntoView set; columns that are skipped do not use up that flag.
		/// </summary>
		internal void CreateFilters(IEnumerable<DataColumn> dataColumns)
		{
			Transactions.ExecuteTransaction(() =>
			{
				FilteringSchemeCollection root = Context.GetService<FilteringSchemeCollection>();
				var first = true;
				foreach (DataColumn column in dataColumns)
				{
					DataTable owner = column.Context.GetAncestor<DataTable>();
					if (FilterCollection.CanCreateFilterForColumns(new[] { column }).ValidColumnCount != 0)
					{
						foreach (FilteringScheme scheme in root)
						{
							scheme[owner].AddNewFilter(column).ScrollIntoView = first;
						}

						first = false;
					}
				}
			});
		}

		/// <summary>
		/// Runs CreateFilters under a progress dialog; a ProgressCanceledException is swallowed.
		/// </summary>
		internal void CreateFiltersWithProgress(IEnumerable<DataColumn> columns)
		{
			try
			{
				ProgressService progressService = Context.GetService<ProgressService>();
				progressService.ExecuteWithProgress(Resources.CreateFiltersProgressTitle,
					Resources.CreateFiltersProgressDescription, () => CreateFilters(columns));
			}
			catch (ProgressCanceledException)
			{
			}
		}

		/// <summary>
		/// Returns the first item found in the table groups, in order, or null.
		/// </summary>
		internal FilterGroupItem GetFilterGroupItemById(Guid id)
		{
			foreach (TableGroup tableGroup in TableGroups)
			{
				FilterGroupItem item = GetFilterGroupItemById(tableGroup, id);
				if (item != null)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Scans handles at every depth and returns the first whose filter's column compares equal
		/// with ==, or null.
		/// </summary>
		internal FilterHandle GetFilterHandle(DataColumn column)
		{
			foreach (FilterHandle filterHandle in GetAllFilterHandles())
			{
				if (filterHandle.FilterReference.DataColumnReference == column)
					return filterHandle;
			}
			return null;
		}

		/// <summary>
		/// Table group names are searched across all groups before any sub group names, so a table
		/// group wins over a sub group with the same name. Names are compared ordinally, which
		/// makes the match case sensitive.
		/// </summary>
		internal FilterGroup GetGroup(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			foreach (TableGroup last in TableGroups)
			{
				if (name.EqualsOrdinal(last.Name))
					return last;
			}

			foreach (TableGroup tableGroup in TableGroups)
			{
				foreach (FilterSubGroup filterSubGroup in tableGroup.SubGroups)
				{
					if (name.EqualsOrdinal(filterSubGroup.Name))
						return filterSubGroup;
				}
			}

			return null;
		}

		/// <summary>
		/// Looks only at table group names, ordinally; sub groups are ignored.
		/// </summary>
		internal TableGroup GetTableGroup(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			foreach (TableGroup last in TableGroups)
			{
				if (name.EqualsOrdinal(last.Name))
					return last;
			}

			return null;
		}

		/// <summary>
		/// Acts only on columns whose table has AutoCreateFilters off. For each such column it
		/// removes the handle from the matching table group in every page's filter panel, then
		/// removes the filter from that table's collection in every scheme.
		/// </summary>
		internal void RemoveFiltersForColumns(IEnumerable<DataColumn> dataColumns)
		{
			InternalTransaction(() =>
			{
				FilteringSchemeCollection root = Context.GetService<FilteringSchemeCollection>();
				PageCollection pages = Context.GetAncestor<PageCollection>();
				foreach (DataColumn column in dataColumns)
				{
					DataTable dataTable = column.Context.GetAncestor<DataTable>();
					if (!dataTable.AutoCreateFilters)
					{
						foreach (FilterPanel filterPanel in pages.Select(page => page.FilterPanel))
						{
							TableGroup group;
							filterPanel.TableGroups.TryGet(dataTable, out group);
							FilterHandle filterHandle = filterPanel.GetFilterHandle(column);
							if (group != null && filterHandle != null)
								group.Items.Remove(filterHandle);
						}

						foreach (FilterCollection collection in root.Select(scheme => scheme[dataTable]))
						{
							Filter filter;
							if (collection.TryGetFilter(column, out filter))
								collection.Remove(filter);
						}
					}
				}
			});
		}

		/// <summary>
		/// Resets every visible filter in the given group, or in all visible table groups when the
		/// group is null. Returns false if any of them reported CanBeReset as false, though Reset
		/// is still called on each of them. For example, with three visible handles and one that
		/// cannot be reset, all three get Reset and the result is false. An invisible group
		/// argument leaves the result true.
		/// </summary>
		internal bool ResetAllVisibleFilters(TableGroup group = null)
		{
			var allResettable = true;
			Transactions.ExecuteTransaction(() =>
			{
				// Note that filters in an invisible table group are not supposed to be reset
				if (group != null)
				{
					if (group.Visible)
					{
						allResettable = ResetVisibleFiltersInFilterGroup(group);
					}
				}
				else
				{
					foreach (TableGroup tableGroup in TableGroups)
					{
						if (tableGroup.Visible)
						{
							allResettable &= ResetVisibleFiltersInFilterGroup(tableGroup);
						}
					}
				}
			});
			return allResettable;
		}

		internal void ResetAllVisibleFiltersWithNotifyNonResettable(TableGroup group = null)
		{
			if (!ResetAllVisibleFilters(group))
			{
				NotifyResetIgnored(Context);
			}
		}

		/// <summary>
		/// Collects each column of a selected handle only once, in the order first met. Hierarchy
		/// columns are added only for handles directly in a table group, not for those in sub
		/// groups.
		/// </summary>
		internal IList<DataColumn> SelectedColumns(bool includeHierarchies)
		{
			var result = new List<DataColumn>();
			foreach (TableGroup tableGroup in TableGroups)
			{
				foreach (FilterHandle filterHandle in tableGroup.FilterHandles)
				{
					if (filterHandle.Selected)
					{
						var filter = filterHandle.FilterReference.As<ColumnFilter>();
						if (filter != null && !result.Contains(filter.DataColumnReference))
						{
							result.Add(filter.DataColumnReference);
						}

						if (includeHierarchies)
						{
							var hfilter = filterHandle.FilterReference.As<HierarchyFilter>();
							if (hfilter != null && !result.Contains(hfilter.DataColumnReference))
							{
								result.Add(hfilter.DataColumnReference);
							}
						}
					}
				}

				foreach (FilterSubGroup subGroup in tableGroup.SubGroups)
				{
					foreach (FilterHandle filterHandle in subGroup.FilterHandles)
					{
						if (filterHandle.Selected)
						{
							var filter = filterHandle.FilterReference.As<ColumnFilter>();
							if (filter != null && !result.Contains(filter.DataColumnReference))
							{
								result.Add(filter.DataColumnReference);
							}
						}
					}
				}
			}
			return result.AsReadOnly();
		}

		/// <summary>
		/// The panel is visible when the source is visible or the preference asks for it. The
		/// scheme is copied from a FilterPanel source; any other source, or none, takes the default
		/// scheme when the collection service exists.
		/// </summary>
		protected override void AutoConfigureCore(Panel source)
		{
			base.AutoConfigureCore(source);

			VisualizationPreferences preferences = Context.GetService<PreferenceManager>().GetPreference<VisualizationPreferences>();
			Visible = (source != null && source.Visible) || preferences.FilterPanelVisible;

			var sourcePanel = source as FilterPanel;
			if (sourcePanel == null)
			{
				FilteringSchemeCollection root = Context.GetService<FilteringSchemeCollection>();
				if (root != null)
					FilteringSchemeReference = root.DefaultFilteringSchemeReference;
			}
			else
			{
				FilteringSchemeReference = sourcePanel.FilteringSchemeReference;
			}
		}

		/// <summary>
		/// Registers three handlers. A change of the default scheme fills in a missing reference. A
		/// change of this panel's reference rebinds the existing groups. A change in the Items list
		/// of the currently referenced scheme adds or removes table groups.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Ensure that there is always a valid filtering scheme
			var defaultFilteringSchemeTrigger = Trigger.CreatePropertyTrigger(Context.GetService<FilteringSchemeCollection>(),
				FilteringSchemeCollection.PropertyNames.DefaultFilteringSchemeReference);
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, DefaultFilteringSchemeChanged, defaultFilteringSchemeTrigger);

			// Synchronize the table groups with current filtering scheme
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, SynchronizeTableGroupsWithFilteringScheme,
				Trigger.CreatePropertyTrigger(this, PropertyNames.FilteringSchemeReference));

			// Listen for when filter collections are added or removed
			Trigger syncTableGroupsTrigger = Trigger.CreateMutablePropertyTrigger(this, PropertyNames.FilteringSchemeReference, SynchronizeTableGroupsReferenceTrigger);

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, SynchronizeTableGroups, syncTableGroupsTrigger);
		}

		/// <summary>
		/// Writes the persisted properties only; the search result is rebuilt at runtime.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, filteringScheme);
			SerializeProperty(info, context, interactiveSearchPattern);
			SerializeReadOnlyProperty(info, context, PropertyNames.TableGroups, tableGroups);
		}

		/// <summary>
		/// Answers requests for the FilterPanel type with this instance; every other type goes to
		/// the base.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(FilterPanel))
				return this;

			return base.GetService(serviceType);
		}

		/// <summary>
		/// A pattern that fails to parse leaves search as null. Only handles with a filter take
		/// part, and each match contributes its column's id. An ArgumentException from the search
		/// is swallowed, so the set returned may be empty.
		/// </summary>
		private static ImmutableSet<Guid> ComputeSearchResult(DocumentNode node)
		{
			var filterPanel = (FilterPanel)node;
			SearchExpression search;
			try
			{
				search = ExpressionParser.ParseColumnSearchExpression(ExpressionParser.FixColumnSearchExpression(filterPanel.InteractiveSearchPattern));
			}
			catch (ExpressionParseException)
			{
				search = null;
			}
			var filters = new List<Filter>();

			foreach (FilterHandle filterHandle in filterPanel.GetAllFilterHandles())
			{
				if (filterHandle.FilterReference != null)
					filters.Add(filterHandle.FilterReference);
			}

			var filtersWithMatchingColumns = new Set<Guid>();

			try
			{
				foreach (Filter filter in SearchableCollection.FindAll(search, filters))
				{
					DataColumn column = filter.DataColumnReference;
					if (column != null)
						filtersWithMatchingColumns.Add(column.Id);
				}
			}
			catch (ArgumentException)
			{
			}

			return new ImmutableSet<Guid>(filtersWithMatchingColumns);
		}

		/// <summary>
		/// Matches the group itself, then each item by its own id. A handle also matches by the id
		/// of its filter's FilterBase, and nested groups are searched recursively, depth first.
		/// </summary>
		private static FilterGroupItem GetFilterGroupItemById(FilterGroup group, Guid id)
		{
			if (group.DocumentNodeId.Equals(id))
				return group;

			foreach (FilterGroupItem item in group.Items)
			{
				if (item.DocumentNodeId.Equals(id))
					return item;

				var handle = item as FilterHandle;

				if (handle != null)
				{
					if (handle.FilterReference.FilterBase.DocumentNodeId.Equals(id))
						return item;
				}
				var subGroup = item as FilterGroup;
				if (subGroup != null)
				{
					FilterGroupItem subItem = GetFilterGroupItemById(subGroup, id);
					if (subItem != null)
						return subItem;
				}
			}

			return null;
		}

		/// <summary>
		/// Recomputes when the pattern changes, or when any filter's Name or IsAttached changes
		/// anywhere under the currently referenced scheme.
		/// </summary>
		private static Trigger GetSearchResultTrigger(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PropertyNames.InteractiveSearchPattern),
				Trigger.CreateMutablePropertyTrigger<FilteringScheme>(node, PropertyNames.FilteringSchemeReference, fs =>
					Trigger.CreateSubTreeTrigger(fs, typeof(Filter), Filter.PropertyNames.Name, DocumentNode.PropertyNames.IsAttached)));
		}

		private static Trigger GetSynchronizeTableGroupsReferenceTrigger(FilteringScheme filteringScheme)
		{
			return Trigger.CreatePropertyTrigger(filteringScheme, DocumentNodeListBase<FilterCollection>.PropertyNames.Items);
		}

		/// <summary>
		/// Recurses into visible nested groups and combines CanBeReset from every visible handle,
		/// while still resetting each of them.
		/// </summary>
		private static bool ResetVisibleFiltersInFilterGroup(FilterGroup filterGroup)
		{
			var result = true;
			// Not sufficient to call Reset with TableGroup as argument since it might contain a Filter and not just handles
			foreach (FilterGroupItem item in filterGroup.Items)
			{
				if (item.Visible)
				{
					var handle = item as FilterHandle;
					if (handle != null)
					{
						result &= handle.FilterReference.CanBeReset;
						handle.FilterReference.Reset();
					}
					else
					{
						var group = item as FilterGroup;
						if (group != null)
						{
							result &= ResetVisibleFiltersInFilterGroup(group);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Empties every target table group first, then rebuilds the groups whose table also
		/// appears in the source. Filters are matched by name, so source handles without a
		/// same-named filter in the target are dropped, while sub groups are always recreated.
		/// Finally the groups are sorted into the source's table order.
		/// </summary>
		private void ApplyFilterOrganizationFrom(FilterPanel sourcePanel)
		{
			//Clear all table groups
			foreach (TableGroup tableGroup in TableGroups)
			{
				tableGroup.Items.Clear();
			}

			//Create list of table groups in sorted order as they come from the source panel
			var sourceOrder = new Dictionary<DataTable, int>();
			var count = 0;
			foreach (TableGroup stg in sourcePanel.TableGroups)
			{
				TableGroup targetTableGroup;
				// Source groups whose table has no group in this panel are skipped entirely.
				if (TableGroups.TryGet(stg.FilterCollectionReference.DataTableReference, out targetTableGroup))
				{
					// If a table appears more than once in the source, only its first position is
					// recorded.
					if (!sourceOrder.ContainsKey(stg.FilterCollectionReference.DataTableReference))
						sourceOrder.Add(stg.FilterCollectionReference.DataTableReference, count++);

					targetTableGroup.Visible = stg.Visible;
					targetTableGroup.Expanded = stg.Expanded;

					FilterCollection targetFilterCollection = targetTableGroup.FilterCollectionReference;

					foreach (FilterGroupItem item in stg.Items)
					{
						var fh = item as FilterHandle;

						if (fh != null)
						{
							Filter targetFilter;
							if (targetFilterCollection.TryGetFilter(fh.FilterReference.Name, out targetFilter))
							{
								FilterHandle handle = targetTableGroup.Add(targetFilter);
								handle.Visible = fh.Visible;
								handle.Selected = fh.Selected;
							}
						}
						else
						{
							var subgroup = item as FilterSubGroup;
							if (subgroup != null)
							{
								FilterSubGroup newSubGroup = targetTableGroup.AddNewSubGroup(subgroup.Name);
								newSubGroup.Visible = subgroup.Visible;
								newSubGroup.Selected = subgroup.Selected;
								newSubGroup.Expanded = subgroup.Expanded;
								foreach (FilterHandle filterHandle in subgroup.FilterHandles)
								{
									Filter targetFilter;
									if (targetFilterCollection.TryGetFilter(filterHandle.FilterReference.Name, out targetFilter))
									{
										FilterHandle handle = newSubGroup.Add(targetFilter);
										handle.Visible = filterHandle.Visible;
										handle.Selected = filterHandle.Selected;
									}
								}
							}
						}
					}
				}
			}

			// Tables missing from sourceOrder get 0 from TryGetValue, the same key as the first
			// source table. For example, with source order B=0, A=1, a target group for C also
			// gets 0 and sorts alongside B.
			TableGroups.Sort((tg1, tg2) =>
			{
				Int32 value1;
				Int32 value2;
				sourceOrder.TryGetValue(tg1.FilterCollectionReference.DataTableReference, out value1);
				sourceOrder.TryGetValue(tg2.FilterCollectionReference.DataTableReference, out value2);
				return value1 - value2;
			});
		}

		private void DefaultFilteringSchemeChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			SetFilteringSchemeToDefault();
		}

		/// <summary>
		/// Walks the whole subtree, so handles in sub groups at any depth are included.
		/// </summary>
		private IEnumerable<FilterHandle> GetAllFilterHandles()
		{
			var result = new List<FilterHandle>();
			TableGroups.ForEachNodeInSubTree(node =>
			{
				var filterHandle = node as FilterHandle;
				if (filterHandle != null)
					result.Add(filterHandle);
			});
			return result;
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableSet<Guid>> searchResultRtp)
		{
			CreateRuntimeProperty(PropertyNames.SearchResult, out searchResultRtp, SearchResultTrigger, SearchResultCompute);
		}

		/// <summary>
		/// Only fills a missing reference; a scheme that is already chosen is kept when the default
		/// changes.
		/// </summary>
		private void SetFilteringSchemeToDefault()
		{
			if (FilteringSchemeReference == null)
				FilteringSchemeReference = Context.GetService<FilteringSchemeCollection>().DefaultFilteringSchemeReference;
		}

		/// <summary>
		/// Does nothing without a scheme. Otherwise it removes groups whose collection reference
		/// became null, in a second pass so the collection is not changed while being enumerated.
		/// It then adds a group for each collection in the scheme that has none yet.
		/// </summary>
		private void SynchronizeTableGroups(DocumentNode changedNode, PropertyName propertyName)
		{
			if (FilteringSchemeReference != null)
			{
				var toBeRemoved = new List<TableGroup>();
				foreach (TableGroup tableGroup in TableGroups)
				{
					if (tableGroup.FilterCollectionReference == null)
						toBeRemoved.Add(tableGroup);
				}

				foreach (TableGroup group in toBeRemoved)
				{
					TableGroups.Remove(group);
				}

				foreach (FilterCollection filterCollection in FilteringSchemeReference)
				{
					var create = true;
					foreach (TableGroup tableGroup in TableGroups)
					{
						if (tableGroup.FilterCollectionReference == filterCollection)
							create = false;
					}
					if (create)
					{
						// Handles are synchronized once before AutoSynchronizeFilters is turned
						// on.
						var tableGroup = new TableGroup(filterCollection);
						TableGroups.Add(tableGroup);
						tableGroup.SynchronizeFilterHandles();
						tableGroup.AutoSynchronizeFilters = true;
					}
				}
			}
		}

		/// <summary>
		/// With no scheme, assigns the default and returns at once; that assignment is itself a
		/// change of the property this handler is registered on. Without a default, all groups are
		/// cleared.
		/// </summary>
		private void SynchronizeTableGroupsWithFilteringScheme(DocumentNode changedNode, PropertyName propertyName)
		{
			// Ensure that there always is a valid filtering scheme
			if (FilteringSchemeReference == null)
			{
				FilteringScheme defaultFilteringSchemeReference = Context.GetService<FilteringSchemeCollection>().DefaultFilteringSchemeReference;
				if (defaultFilteringSchemeReference != null)
				{
					FilteringSchemeReference = defaultFilteringSchemeReference;
					return;
				}

				TableGroups.Clear();
				return;
			}

			foreach (TableGroup tableGroup in TableGroups)
			{
				// Rebinds each existing group to the new scheme's collection for the same data
				// table, keeping the group and its organization.
				FilterCollection replacement = FilteringSchemeReference[tableGroup.DataTableReference];
				tableGroup.FilterCollectionReference = replacement;
				tableGroup.SynchronizeFilterHandles();
			}
		}
	}
}
