/*
 * Base class for filter snapshots that hold one selected value plus AllowAll and ShowNone flags.
 * The value is either an ItemFiltering member or a concrete column value. In XML the first is
 * stored as the "ItemFiltering" attribute and the second as an encoded "Value" attribute.
 * Subclasses supply the element name through WriteToXmlCore(writer, localName) and rely on the
 * shared reading, applying and comparison.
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
	internal abstract class SingleValueColumnFilterAnalyticItem : FilterSettingAnalyticItem<ISingleValueColumnFilter>
	{
		/// <summary>
		/// Holds either a boxed ItemFiltering member or a column value. ApplyToCore and
		/// WriteFilterValueAttribute both branch on which one it is.
		/// </summary>
		private readonly object value;
		private readonly bool showNone;
        private readonly bool allowAll;
		
		protected SingleValueColumnFilterAnalyticItem(ISingleValueColumnFilter filter) : base(filter.DataColumnReference)
		{
			this.value = filter.Value;
		    this.allowAll = filter.AllowAll;
			this.showNone = filter.ShowNone;
		}
		

		protected SingleValueColumnFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement, dataTable)
		{
			// The "ItemFiltering" attribute takes precedence over "Value". An unknown enum name,
			// or a missing or unreadable Value, both fall back to ItemFiltering.All.
			if (xmlElement.HasAttribute("ItemFiltering"))
			{
				string newValue = xmlElement.GetAttribute("ItemFiltering");
				try
				{
					this.value = (ItemFiltering)Enum.Parse(typeof(ItemFiltering), newValue);
				}
				catch (ArgumentException)
				{
					this.value = ItemFiltering.All;
				}
			}
			else
			{
				XmlExtensions.ParsingDelegate parse = GetValueParser();
				if (!FilterSettingAnalyticItem.TryReadValueFromAttribute(xmlElement, "Value", parse, out this.value))
				{
					this.value = ItemFiltering.All;
				}
			}

            // Both flags default to true when absent, which matches the defaults WriteToXmlCore
            // leaves out.
            this.allowAll = XmlExtensions.ReadAttribute(xmlElement, "AllowAll", true);

            this.showNone = XmlExtensions.ReadAttribute(xmlElement, "ShowNone", true);
		}

		
		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;
			
			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			// An exact runtime type match is required, so two different subclasses holding the
			// same value and flags are never equal.
			if (otherAnalyticItem.GetType() != GetType())
				return false;

			return EqualsExcludingUiName((SingleValueColumnFilterAnalyticItem)otherAnalyticItem);
		}
		
		
		protected override void ApplyToCore(ISingleValueColumnFilter filter)
		{
			// AllowAll and ShowNone are assigned whether or not the value is accepted.
			filter.AllowAll = this.allowAll;
			// An ItemFiltering member is always assigned. A column value is assigned only if the
			// target filter lists it in Values.
			if (this.value is ItemFiltering || filter.Values.Contains(this.value))
			{
				// When the filter being applied to doesn't support the value, the filter will be left unchanged.
				filter.Value = this.value;
			}

			filter.ShowNone = this.showNone;
		}


		protected void WriteFilterValueAttribute(XmlWriter writer)
		{
			if (this.value is ItemFiltering)
			{
				writer.WriteAttributeString("ItemFiltering", this.value.ToString());
			}
			else
			{
				XmlExtensions.FormattingDelegate format = GetValueFormatter();
				// The formatted value is run through XmlStringConvert.Encode before it is written
				// as an attribute.
				writer.WriteAttributeString("Value", XmlStringConvert.Encode(format(this.value)));
			}
		}

		
		protected void WriteToXmlCore(XmlWriter writer, string localName)
		{
			writer.WriteStartElement(localName);
            writer.WriteAttributeIfNotDefault("AllowAll", allowAll, true);
            writer.WriteAttributeIfNotDefault("ShowNone", showNone, true);
			WriteFilterValueAttribute(writer);
			WriteContextElement(writer);
			writer.WriteEndElement();
		}
		
		
		protected bool EqualsExcludingUiName(SingleValueColumnFilterAnalyticItem other)
		{
			// object.Equals copes with a null value and with boxed enum or column values on either
			// side.
			return object.Equals(this.value, other.value) && allowAll == other.allowAll && showNone == other.showNone;
		}
	}
}
