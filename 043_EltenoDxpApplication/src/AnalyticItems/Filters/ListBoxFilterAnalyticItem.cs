/*
 * Records a list box filter's selected values, search text, height and display flags, either from
 * a live IListBoxFilter or from a "ListBoxFilter" XML element. ApplyToCore copies them back onto a
 * filter, and WriteToXmlCore writes them out. Attributes equal to the reading defaults are omitted
 * on write, so a round trip keeps every value. Equality ignores the UI name and the order of the
 * selected values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class ListBoxFilterAnalyticItem : FilterSettingAnalyticItem<IListBoxFilter>
	{
		private readonly int height;
		private readonly bool includeAllValues;
		private readonly bool includeEmpty;
		private readonly bool multiSelectMode;
		private readonly string searchExpression;
		private readonly bool searchFieldVisible;
		/// <summary>
		/// Both constructors copy into a new array, so later changes to the source enumeration do
		/// not alter the snapshot.
		/// </summary>
		private readonly object[] selectedValues;
        /// <summary>
        /// Holds the filter's ShowAll property and is stored under the XML attribute "ShowAll".
        /// </summary>
        private readonly bool allowAll;

		public ListBoxFilterAnalyticItem(IListBoxFilter filter)
			: base(filter.DataColumnReference)
		{
			this.includeEmpty = filter.IncludeEmpty;
			this.includeAllValues = filter.IncludeAllValues;
			this.searchExpression = filter.SearchExpression;
			this.height = filter.Height;
			this.searchFieldVisible = filter.SearchFieldVisible;
			this.multiSelectMode = filter.MultiSelectMode;
			this.selectedValues = new List<object>(filter.SelectedValues).ToArray();
		    this.allowAll = filter.ShowAll;
		}

		/// <summary>
		/// When attributes are missing, the flags default to true, except MultiSelectMode, which
		/// defaults to false. Height defaults to 7 and the search expression to an empty string.
		/// </summary>
		public ListBoxFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
			: base(xmlElement, dataTable)
		{
			this.includeEmpty = XmlExtensions.ReadAttribute(xmlElement, "IncludeEmpty", true);
		    this.allowAll = XmlExtensions.ReadAttribute(xmlElement, "ShowAll", true);
			this.includeAllValues = XmlExtensions.ReadAttribute(xmlElement, "IncludeAllValues", true);
			this.height = XmlExtensions.ReadAttribute(xmlElement, "Height", 7);
			this.searchFieldVisible = XmlExtensions.ReadAttribute(xmlElement, "SearchFieldVisible", true);
			this.searchExpression = XmlExtensions.ReadAttribute(xmlElement, "SearchExpression", string.Empty);
			this.multiSelectMode = XmlExtensions.ReadAttribute(xmlElement, "MultiSelectMode", false);
			// Selected values are parsed with the column-specific parser from the base class,
			// which keeps them comparable with values taken from a live filter.
			var selectedValues = xmlElement.ReadArrayElement("SelectedValues", GetValueParser());
			this.selectedValues = new List<object>(selectedValues).ToArray();
		}

		protected override TypeIdentifier TypeId
		{
			get { return Elteno.Dxp.Application.Filters.FilterTypeIdentifiers.ListBoxFilter; }
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			return otherAnalyticItem is ListBoxFilterAnalyticItem && EqualsExcludingUiName((ListBoxFilterAnalyticItem)otherAnalyticItem);
		}

		protected override void ApplyToCore(IListBoxFilter filter)
		{
			filter.IncludeEmpty = this.includeEmpty;
		    filter.ShowAll = this.allowAll;
			filter.IncludeAllValues = this.includeAllValues;
			filter.Height = this.height;
			filter.SearchFieldVisible = this.searchFieldVisible;
			filter.SearchExpression = this.searchExpression;
			filter.MultiSelectMode = this.multiSelectMode;
			// The selection goes through SetSelectionIgnoreNonPresent rather than plain
			// assignment, and it is set after the other settings.
			filter.SetSelectionIgnoreNonPresent(this.selectedValues);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("ListBoxFilter");
			writer.WriteAttributeIfNotDefault("IncludeEmpty", this.includeEmpty, true);
			writer.WriteAttributeIfNotDefault("IncludeAllValues", this.includeAllValues, true);
			writer.WriteAttributeIfNotDefault("Height", this.height, 7);
			writer.WriteAttributeIfNotDefault("SearchFieldVisible", this.searchFieldVisible, true);
			// A null or empty expression is omitted, so either one reads back as string.Empty.
			writer.WriteAttributeIfNotNullOrEmpty("SearchExpression", this.searchExpression);
			writer.WriteAttributeIfNotDefault("MultiSelectMode", this.multiSelectMode, false);
		    writer.WriteAttributeIfNotDefault("ShowAll", this.allowAll, true);
			this.WriteContextElement(writer);
			// The array uses the formatter that pairs with the parser the XML constructor uses.
			writer.WriteArrayElement("SelectedValues", this.selectedValues, GetValueFormatter());
			writer.WriteEndElement();
		}

		/// <summary>
		/// The scalar settings are compared first, with the search text compared ordinally and
		/// case-sensitively. The selections must then have the same length, and every value here
		/// must occur somewhere in the other selection. For example, {a, b} equals {b, a}, and {a,
		/// a, b} also equals {a, b, b}, because only membership and length are checked.
		/// </summary>
		private bool EqualsExcludingUiName(ListBoxFilterAnalyticItem other)
		{
			if (this.height == other.height && this.includeAllValues.Equals(other.includeAllValues) && this.includeEmpty.Equals(other.includeEmpty) && this.multiSelectMode.Equals(other.multiSelectMode) && this.searchFieldVisible.Equals(other.searchFieldVisible) && string.Equals(this.searchExpression, other.searchExpression, StringComparison.Ordinal) && this.allowAll == other.allowAll)
			{
				if (this.selectedValues.Length != other.selectedValues.Length)
				{
					return false;
				}

				foreach (object thisSelectedValue in this.selectedValues)
				{
					if (!other.selectedValues.Any(otherSelectedValue => otherSelectedValue.Equals(thisSelectedValue)))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}
	}
}
