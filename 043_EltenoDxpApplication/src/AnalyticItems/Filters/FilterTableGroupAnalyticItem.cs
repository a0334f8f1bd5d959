/*
 * Captures how a filter panel's table group is laid out as a fixed snapshot: the expanded and
 * visible flags, an organization style, and an ordered tree of filter handles and subgroups. The
 * snapshot comes from a live TableGroup or from a saved XML element, and WriteToXmlCore writes it
 * back as a "TableGroup" element. Apply resolves the table in the current document, clears the
 * live group, and rebuilds it. In Default style it re-adds the scheme's filters in collection
 * order. Otherwise it maps each saved handle to a live filter by column, restores handles and
 * subgroups in saved order, and reports handles it cannot resolve. When the bookmark should not be
 * applied, Apply only reports issues and leaves the group untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class FilterTableGroupAnalyticItem : AnalyticItem
	{

		private readonly DataTableContextItem dataTable;
		private readonly bool expanded;
		/// <summary>
		/// These are the top-level children in display order. The constructor that takes a live
		/// group leaves this empty for Default style, because Apply then rebuilds the group from
		/// the filtering scheme instead of from these items.
		/// </summary>
		private readonly FilterGroupItemAnalyticItem[] items;
		private readonly FilterOrganizationStyle style;
		private readonly bool visible;


		public FilterTableGroupAnalyticItem(TableGroup tableGroup)
		{
			this.dataTable = new DataTableContextItem(tableGroup.DataTableReference);
			this.expanded = tableGroup.Expanded;
			this.visible = tableGroup.Visible;
			// The style must be known before the loop below, because it decides whether the
			// individual items are captured at all.
			this.style = DetermineFilterOrganizationStyle(tableGroup);

			var items = new List<FilterGroupItemAnalyticItem>();
			// Default style means the layout can be rebuilt from column order alone, so there is
			// no per-item layout to store.
			if (this.style != FilterOrganizationStyle.Default)
			{
				foreach (FilterGroupItem item in tableGroup.Items)
				{
					FilterHandle filterHandle = item as FilterHandle;
					if (filterHandle != null)
					{
						items.Add(new FilterHandleAnalyticItem(filterHandle));
					}
					else
					{
						FilterSubGroup filterSubGroup = item as FilterSubGroup;
						if (filterSubGroup != null)
						{
							items.Add(new FilterGroupAnalyticItem(filterSubGroup));
						}
						else
						{
							// An item that is neither a handle nor a subgroup makes the whole
							// snapshot fail instead of being dropped silently.
							throw ExceptionHelper.NotSupported("Filter organizations including '{0}' items are not supported.", item.GetType().Name);
						}
					}
				}
			}
			this.items = items.ToArray();
		}


		/// <summary>
		/// When an attribute is missing, the defaults are Full style, expanded and visible. These
		/// match the values that WriteToXmlCore leaves out. An unrecognized style name makes
		/// Enum.Parse throw ArgumentException.
		/// </summary>
		public FilterTableGroupAnalyticItem(XmlElement xmlElement)
		{
			string style = XmlExtensions.ReadAttribute(xmlElement, "Style", FilterOrganizationStyle.Full.ToString());
			this.style = (FilterOrganizationStyle)Enum.Parse(typeof(FilterOrganizationStyle), style);
			this.expanded = XmlExtensions.ReadAttribute(xmlElement, "Expanded", true);
			this.visible = XmlExtensions.ReadAttribute(xmlElement, "Visible", true);
			this.dataTable = DataTableContextItem.ReadFromParent(xmlElement);

			var items = new List<FilterGroupItemAnalyticItem>();
			foreach (object childNode in xmlElement.ChildNodes)
			{
				XmlElement childElement = childNode as XmlElement;
				if (childElement != null)
				{
					// Only "Filter" and "Group" elements become items, kept in document order.
					// Other elements and non-element nodes are skipped.
					switch (childElement.LocalName)
					{
						case "Filter":
							{
								items.Add(new FilterHandleAnalyticItem(childElement, this.dataTable));
								continue;
							}
						case "Group":
							{
								items.Add(new FilterGroupAnalyticItem(childElement, this.dataTable));
								continue;
							}
					}
				}
			}
			this.items = items.ToArray();
		}


		public void Apply(FilterPanel filterPanel, BookmarkApplyContext context)
		{
			var filteringScheme = filterPanel.FilteringSchemeReference;
			var dataManager = filterPanel.Context.GetService<DataManager>();
			DataTable dataTable;

			// A table that cannot be resolved, or that has no group in this panel, is reported
			// with the same issue text, and nothing is changed.
			if (!this.dataTable.TryGet(dataManager, out dataTable))
			{
				context.ReportIssue(Properties.Resources.BookmarkApplyIssueFilterOrganizationCannotBeAppliedMissingTable, this.dataTable.Name);
				return;
			}

			TableGroup tableGroup;
			if (!filterPanel.TableGroups.TryGet(dataTable, out tableGroup))
			{
				context.ReportIssue(Properties.Resources.BookmarkApplyIssueFilterOrganizationCannotBeAppliedMissingTable, this.dataTable.Name);
				return;
			}

			bool applyChanges = context.BookmarkShouldBeApplied;
			if (applyChanges)
			{
				// Clearing before re-adding means that only what the snapshot restores ends up in
				// the group. Filters that are not restored disappear, except for the hidden ones
				// appended at the end.
				tableGroup.Items.Clear();
				tableGroup.Expanded = this.expanded;
				tableGroup.Visible = this.visible;
			}

			var filterCollection = filteringScheme[dataTable];
			// The Default path is taken only when changes are applied. When they are not, control
			// falls through to the else branch so that missing filters are still reported.
			if (applyChanges && this.style == FilterOrganizationStyle.Default)
			{
				foreach (Filter filter in filterCollection)
				{
					tableGroup.Add(filter);
				}
			}
			else
			{
				// Handles from every nesting level are flattened first, so that subgroups can find
				// their live filters through the shared dictionary built below.
				var allFilterHandles = new List<KeyValuePair<DataColumnContextItem, FilterHandleAnalyticItem>>();
				foreach (FilterHandleAnalyticItem filterHandle in this.GetAllFilterHandles())
				{
					allFilterHandles.Add(new KeyValuePair<DataColumnContextItem, FilterHandleAnalyticItem>(filterHandle.DataColumn, filterHandle));
				}

				// Keys are the snapshot item instances. A handle whose column or filter cannot be
				// resolved has no entry, and is reported when its turn comes.
				var analyticItemToFilter = new Dictionary<FilterHandleAnalyticItem, Filter>();
				foreach (var pair in allFilterHandles)
				{
					FilterHandleAnalyticItem filterHandle = pair.Value;
					DataColumn column;
					Filter filter;
					if (pair.Key.TryGet(dataTable, context, out column) && filterCollection.TryGetFilter(column, out filter))
					{
						analyticItemToFilter.Add(filterHandle, filter);
					}
				}

				// Only top-level items are handled here. Each subgroup resolves its own children
				// through analyticItemToFilter, and it does so only when changes are applied.
				foreach (FilterGroupItemAnalyticItem item in this.items)
				{
					FilterHandleAnalyticItem filterHandle = item as FilterHandleAnalyticItem;
					if (filterHandle != null)
					{
						Filter filter;
						if (analyticItemToFilter.TryGetValue(filterHandle, out filter))
						{
							if (applyChanges)
							{
								FilterHandle tableGroupFilterHandle = tableGroup.Add(filter);
								filterHandle.Apply(tableGroupFilterHandle);
							}
						}
						else
						{
							context.ReportIssue(Properties.Resources.BookmarkApplyIssueTheFilterDoesNotExist, filterHandle.DataColumn.Name);
						}
					}
					else
					{
						FilterGroupAnalyticItem filterGroup = item as FilterGroupAnalyticItem;
						if (filterGroup != null)
						{

							if (applyChanges)
							{
								// The subgroup is created by name in this top-level position, then
								// filled by the subgroup snapshot using the same map and context.
								FilterSubGroup subGroup = tableGroup.AddNewSubGroup(filterGroup.Name);
								filterGroup.Apply(subGroup, analyticItemToFilter, context);
							}
						}
					}
				}

				if (applyChanges)
				{
					// Columns that the matched contexts list as non-matching for this table have
					// their filters appended as hidden handles after the restored layout.
					HashSet<DataColumnSignature> nonMatchingColumns;
					if (context.MatchedContexts.TryGetNonMatchingRightColumns(dataTable, out nonMatchingColumns))
					{
						foreach (DataColumnSignature signature in nonMatchingColumns)
						{
							DataColumn column;
							Filter filter;
							if (dataTable.Columns.TryGetValue(signature.Name, out column) && filterCollection.TryGetFilter(column, out filter))
							{
								var filterHandle = tableGroup.Add(filter);
								filterHandle.Visible = false;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Visits happen in pre-order: this item first, then each child, and each child passes the
		/// visitor on to its own descendants.
		/// </summary>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);

			foreach (FilterGroupItemAnalyticItem item in this.items)
			{
				item.Accept(visitor);
			}
		}


		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("TableGroup");
			// Values equal to the reading defaults are left out, so an element written here reads
			// back with the same style and flags.
			writer.WriteAttributeIfNotDefault("Style", this.style.ToString(), FilterOrganizationStyle.Full.ToString());
			writer.WriteAttributeIfNotDefault("Expanded", this.expanded, true);
			writer.WriteAttributeIfNotDefault("Visible", this.visible, true);
			// The data table context element comes before the item elements. The reading
			// constructor skips it while it looks for "Filter" and "Group" children.
			this.dataTable.WriteToXml(writer);

			foreach (FilterGroupItemAnalyticItem item in this.items)
			{
				item.WriteToXml(writer);
			}

			writer.WriteEndElement();
		}


		/// <summary>
		/// Returns Default only if every handle sits at the same index as its column in the table's
		/// column collection and is visible. Any subgroup, reordered handle, hidden handle, or
		/// handle beyond the column count gives Full. For example, with columns A, B, C, the
		/// handles A, C give Full because index 1 holds C rather than B. The handles A, B still
		/// give Default, and an empty group gives Default.
		/// </summary>
		private static FilterOrganizationStyle DetermineFilterOrganizationStyle(TableGroup tableGroup)
		{
			DataColumnCollection columns = tableGroup.DataTableReference.Columns;
			for (int index = 0; index < tableGroup.Items.Count; index++)
			{
				FilterGroupItem item = tableGroup.Items[index];
				FilterHandle filterHandle = item as FilterHandle;
				if (filterHandle != null)
				{
					bool isInDefaultPosition = index < columns.Count && ReferenceEquals(columns[index], filterHandle.FilterReference.DataColumnReference);

					if (!isInDefaultPosition || !filterHandle.Visible)
					{
						return FilterOrganizationStyle.Full;
					}
				}
				else if (item is FilterSubGroup)
				{
					return FilterOrganizationStyle.Full;
				}
			}
			return FilterOrganizationStyle.Default;
		}


		/// <summary>
		/// Yields handles depth-first in saved order, recursing into each subgroup through its own
		/// GetAllFilterHandles. Items of any other type contribute nothing.
		/// </summary>
		private IEnumerable<FilterHandleAnalyticItem> GetAllFilterHandles()
		{
			foreach (FilterGroupItemAnalyticItem item in this.items)
			{
				FilterHandleAnalyticItem filterHandle = item as FilterHandleAnalyticItem;
				if (filterHandle != null)
				{
					yield return filterHandle;
				}
				else
				{
					FilterGroupAnalyticItem filterGroup = item as FilterGroupAnalyticItem;
					if (filterGroup != null)
					{
						foreach (FilterHandleAnalyticItem filterHandleItem in filterGroup.GetAllFilterHandles())
						{
							yield return filterHandleItem;
						}
					}
				}
			}
		}
	}
}
