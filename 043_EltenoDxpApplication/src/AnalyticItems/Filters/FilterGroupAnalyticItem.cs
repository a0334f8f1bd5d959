using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{ /// <summary>
	/// Class for the filter group type.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterGroupAnalyticItem : FilterGroupItemAnalyticItem
	{
		/// <summary>
		/// Name of local part in the xml element for filter group items.
		/// </summary>
		public const string LocalName = "Group";

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="group">Existing node.</param>
		public FilterGroupAnalyticItem(FilterSubGroup group) : base(group)
		{
			name = group.Name;
			expanded = group.Expanded;
			List<FilterHandleAnalyticItem> itemList = new List<FilterHandleAnalyticItem>(group.Items.Count);
			foreach (FilterGroupItem item in group.Items)
			{
				FilterHandle fItem = item as FilterHandle;
				if (fItem != null)
				{
					itemList.Add(new FilterHandleAnalyticItem(fItem));
				}
				else
				{
					// Sub-groups can only contain filter handles. Any other item type makes
					// capturing the whole organization fail.
					throw ExceptionHelper.NotSupported("Filter organizations including '{0}' items in sub groups are not supported.", item.GetType().Name);
				}
			}
			this.items = itemList.ToArray();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterGroupAnalyticItem"/> class from an xml element.
		/// </summary>
		/// <param name="xmlElement">The xml element to base this instance on.</param>
		/// <param name="dataTable">The data table this item should use.</param>
		public FilterGroupAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement)
		{
			// A missing Name reads as null. The writer omits both null and empty names, so an
			// empty name reads back as null.
			this.name = xmlElement.ReadAttribute("Name", null);
			expanded = xmlElement.ReadAttribute("Expanded", true);
			var tempItems = new List<FilterHandleAnalyticItem>();
			// Only child elements named Filter become items. Attributes and other elements, such
			// as those written by WriteXmlAttributes, are ignored.
			foreach (var tmp in xmlElement.ChildNodes)
			{
				var child = tmp as XmlElement;
				if (child != null && child.LocalName == "Filter")
				{
					tempItems.Add(new FilterHandleAnalyticItem(child, dataTable));
				}
			}
			this.items = tempItems.ToArray();
		}

		/// <summary>
		/// Name of the group.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Apply this analytic item to a filter group.
		/// </summary>
		/// <param name="subGroup">The filter group to apply to.</param>
		/// <param name="filterBindings">A bindings map from analytic item to filter.</param>
		/// <param name="context">Context containing apply information.</param>
		public void Apply(FilterSubGroup subGroup, Dictionary<FilterHandleAnalyticItem, Filter> filterBindings, BookmarkApplyContext context)
		{
			// The group's own state is restored only when the bookmark is to be applied. Unbound
			// filters are still reported in both cases.
			bool bookmarkShouldBeApplied = context.BookmarkShouldBeApplied;
			if (bookmarkShouldBeApplied)
			{
				Apply(subGroup);
				subGroup.Expanded = expanded;
			}

			foreach (FilterHandleAnalyticItem i in items)
			{
				Filter filter;
				if (filterBindings.TryGetValue(i, out filter))
				{
					if (bookmarkShouldBeApplied)
					{
						// Handles are added in stored item order, so the group's order follows the
						// saved order.
						FilterHandle handle = subGroup.Add(filter);
						i.Apply(handle);
					}
				}
				else
				{
					context.ReportIssue(Properties.Resources.BookmarkApplyIssueTheFilterOrganizationForFilterCannotBeApplied,
					                    i.DataColumn.Name);
				}
			}
		}

		/// <summary>
		/// Gets the filter handle analytic item children.
		/// </summary>
		/// <returns>Child filter handle items.</returns>
		public IEnumerable<FilterHandleAnalyticItem> GetAllFilterHandles()
		{
			foreach (FilterHandleAnalyticItem item in items)
			{
				yield return item;
			}
		}

		/// <summary>
		/// Accept a visitor
		/// </summary>
		/// <param name="visitor">The visitor that wants to visit this item.</param>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			foreach (FilterHandleAnalyticItem i in items)
			{
				i.Accept(visitor);
			}
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
			{
				return false;
			}

			if (ReferenceEquals(this, otherAnalyticItem))
			{
				return true;
			}

			return otherAnalyticItem is FilterGroupAnalyticItem &&
				EqualsExcludingUiName((FilterGroupAnalyticItem)otherAnalyticItem);
		}

		/// <summary>
		/// Contains the actual implementation of this abstract class's WriteToXml
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(LocalName);

			writer.WriteAttributeIfNotNullOrEmpty("Name", name);
			writer.WriteAttributeIfNotDefault("Expanded", expanded, true);

			WriteXmlAttributes(writer);

			foreach (FilterHandleAnalyticItem i in items)
			{
				i.WriteToXml(writer);
			}

			writer.WriteEndElement();
		}

		private bool EqualsExcludingUiName(FilterGroupAnalyticItem other)
		{
			// This checks that both groups hold equal items in the same order. The name does not
			// affect the result.
			if (items.Length != other.items.Length)
			{
				return false;
			}

			for (int i = 0; i < items.Length; i++)
			{
				if (!items[i].EqualsExcludingUiName(other.items[i]))
				{
					return false;
				}
			}

			return expanded.Equals(other.expanded);
		}

		private readonly bool expanded;
		private readonly FilterHandleAnalyticItem[] items;
		private readonly string name;
	}
}
