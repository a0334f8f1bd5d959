/*
 * Snapshots a text filter's value string. The value is read from and written to the "Value"
 * attribute of a "TextFilter" element, and ApplyToCore assigns it back to a live ITextFilter.
 */
using System;
using System.Xml;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class TextFilterAnalyticItem : FilterSettingAnalyticItem<ITextFilter>
	{
		private readonly string value;
		
		public TextFilterAnalyticItem(ITextFilter filter) : base(filter.DataColumnReference)
		{
			this.value = filter.Value;
		}


		public TextFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement, dataTable)
		{
			this.value = XmlExtensions.ReadAttribute(xmlElement, "Value");
		}


		protected override TypeIdentifier TypeId
		{
			get { return Elteno.Dxp.Application.Filters.FilterTypeIdentifiers.TextFilter; }
		}

		
		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;
			
			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			return otherAnalyticItem is TextFilterAnalyticItem && EqualsExcludingUiName((TextFilterAnalyticItem)otherAnalyticItem);
		}
		
		
		protected override void ApplyToCore(ITextFilter filter)
		{
			filter.Value = this.value;
		}


		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("TextFilter");
			// Unlike the other filter attributes, Value is written even when it is empty, and it
			// is encoded with XmlStringConvert.
			writer.WriteAttributeString("Value", XmlStringConvert.Encode(this.value));
			WriteContextElement(writer);
			writer.WriteEndElement();
		}
		
		
		/// <summary>
		/// The comparison is ordinal and case-sensitive, so "Abc" and "abc" differ, and two null
		/// values count as equal.
		/// </summary>
		private bool EqualsExcludingUiName(TextFilterAnalyticItem other)
		{
			return string.Equals(this.value, other.value, StringComparison.Ordinal);
		}
	}
}
