/*
 * Base for bookmark snapshots of a single filter's settings, each tied to the data column it
 * filters. Create picks the concrete item from the live filter's runtime type, and ReadFromXml
 * picks it from the element's local name, so the same seven kinds appear in both lists. ApplyTo
 * first forces the target filter's type id to the item's own and then hands the filter's inner
 * object to the subclass. The generic layer casts that object to its own filter type. Value
 * parsing and formatting follow the column's data type through the Stdf value type.
 */
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary/>
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class FilterSettingAnalyticItem : AnalyticItem
	{
		readonly DataColumnContextItem dataColumnContextItem;

		/// <summary/>
		protected abstract TypeIdentifier TypeId { get; }

		/// <summary/>
		protected FilterSettingAnalyticItem(IDataColumn dataColumn)
		{
			this.dataColumnContextItem = new DataColumnContextItem(dataColumn);
		}

		/// <summary/>
		protected FilterSettingAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
		{
			// The column is read from a child of this element and resolved against the table that
			// owns the filter settings.
			this.dataColumnContextItem = DataColumnContextItem.ReadFromParent(xmlElement, dataTable);
		}

		/// <summary/>
		public DataColumnContextItem DataColumnContextItem
		{
			get { return this.dataColumnContextItem; }
		}

		/// <summary/>
		public static FilterSettingAnalyticItem Create(FilterBase filter)
		{
			// The type tests run in order and the first match wins, which only matters if one
			// filter class derives from another.
			var rangeFilter = filter as RangeFilter;

			if (rangeFilter != null)
				return new RangeFilterAnalyticItem(rangeFilter);

			var radioButtonFilter = filter as RadioButtonFilter;

			if (radioButtonFilter != null)
				return new RadioButtonFilterAnalyticItem(radioButtonFilter);

			var itemFilter = filter as ItemFilter;

			if (itemFilter != null)
				return new ItemFilterAnalyticItem(itemFilter);

			var checkBoxFilter = filter as CheckBoxFilter;

			if (checkBoxFilter != null)
				return new CheckBoxFilterAnalyticItem(checkBoxFilter);

			var checkBoxHierarchyFilter = filter as CheckBoxHierarchyFilter;

			if (checkBoxHierarchyFilter != null)
				return new CheckBoxHierarchyFilterAnalyticItem(checkBoxHierarchyFilter);

			var listBoxFilter = filter as ListBoxFilter;

			if (listBoxFilter != null)
				return new ListBoxFilterAnalyticItem(listBoxFilter);

			var textFilter = filter as TextFilter;

			if (textFilter != null)
				return new TextFilterAnalyticItem(textFilter);

			// A filter of any other type raises a not-supported exception that names its runtime
			// type.
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported("Creating analytic items for filters of type '{0}' is not supported.", filter.GetType().Name);
		}

		/// <summary/>
		public static FilterSettingAnalyticItem ReadFromXml(XmlElement xmlElement, DataTableContextItem dataTable)
		{
			switch (xmlElement.LocalName)
			{
				case "RangeFilter":
					return new RangeFilterAnalyticItem(xmlElement, dataTable);
				case "RadioButtonFilter":
					return new RadioButtonFilterAnalyticItem(xmlElement, dataTable);
				case "ItemFilter":
					return new ItemFilterAnalyticItem(xmlElement, dataTable);
				case "CheckBoxFilter":
					return new CheckBoxFilterAnalyticItem(xmlElement, dataTable);
				case "CheckBoxHierarchyFilter":
					return new CheckBoxHierarchyFilterAnalyticItem(xmlElement, dataTable);
				case "ListBoxFilter":
					return new ListBoxFilterAnalyticItem(xmlElement, dataTable);
				case "TextFilter":
					return new TextFilterAnalyticItem(xmlElement, dataTable);
			}

			// Unknown element names give null instead of throwing. FilterSettingsAnalyticItem
			// relies on this to skip sibling elements that are not filter settings.
			return null;
		}

		/// <summary/>
		public static bool TryReadValueFromAttribute(XmlElement xmlElement, string localName, XmlExtensions.ParsingDelegate parser, out object value)
		{
			// The attribute text is stored encoded, so it is decoded before parsing. A missing
			// attribute and a parser failure both return false with value set to null, which
			// discards anything the parser wrote.
			if (xmlElement.HasAttribute(localName))
			{
				string encodedValueString = xmlElement.GetAttribute(localName);
				string valueString = XmlStringConvert.Decode(encodedValueString);

				if (parser(valueString, out value))
					return true;
			}

			value = null;
			return false;
		}

		/// <summary/>
		public void ApplyTo(Filter filter)
		{
			// The type id is reset only when it differs. The FilterBase handed on is read after
			// that change.
			if (!filter.TypeId.Equals(this.TypeId))
				filter.TypeId = this.TypeId;

			this.ApplyTo(filter.FilterBase);
		}

		/// <summary/>
		public abstract void ApplyTo(IFilterBase filter);

		/// <summary/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			this.dataColumnContextItem.Accept(visitor);
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			// The exact runtime types must match, so two different filter kinds on the same column
			// are unequal.
			if (otherAnalyticItem.GetType() != this.GetType())
				return false;

			return EqualsExcludingUiName((FilterSettingAnalyticItem)otherAnalyticItem);
		}

		/// <summary/>
		protected XmlExtensions.FormattingDelegate GetValueFormatter()
		{
			// The formatter and the parser come from the same representation type of the column,
			// so a value written with one is read back with the matching parser.
			return StdfValueType.FromRuntimeType(this.DataColumnContextItem.DataType.RepresentationType).FormatValue;
		}

		/// <summary/>
		protected XmlExtensions.ParsingDelegate GetValueParser()
		{
			return StdfValueType.FromRuntimeType(this.DataColumnContextItem.DataType.RepresentationType).TryParseValue;
		}

		/// <summary/>
		protected void WriteContextElement(XmlWriter writer)
		{
			this.DataColumnContextItem.WriteToXml(writer, false);
		}

		private bool EqualsExcludingUiName(FilterSettingAnalyticItem other)
		{
			// Only the column is compared at this level. The settings that subclasses hold take no
			// part here.
			if (!((AnalyticContextItem<DataColumn>)this.dataColumnContextItem).EqualsExcludingUiName(other.dataColumnContextItem))
				return false;

			return true;
		}
	}

	/// <summary/>
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class FilterSettingAnalyticItem<T> : FilterSettingAnalyticItem
		where T : class, IFilterBase
	{
		/// <summary/>
		protected FilterSettingAnalyticItem(IDataColumn dataColumn)
			: base(dataColumn)
		{
		}

		/// <summary/>
		protected FilterSettingAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
			: base(xmlElement, dataTable)
		{
		}

		/// <summary/>
		public override void ApplyTo(IFilterBase filter)
		{
			// If the filter object is not a T, this cast throws InvalidCastException. A null
			// filter passes through as null.
			ApplyToCore((T)filter);
		}

		/// <summary/>
		protected abstract void ApplyToCore(T filter);
	}
}
