/*
 * Snapshots a range filter's selected value range, data range, empty-value inclusion and visual
 * scale, from a live IRangeFilter or a "RangeFilter" XML element. Each range is stored as a child
 * element whose Low and High attributes hold formatted endpoint values or the opposite endpoint
 * marker. A full range writes no element at all and reads back as ValueRange.FullValueRange.
 */
using System;
using System.Xml;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class RangeFilterAnalyticItem : FilterSettingAnalyticItem<IRangeFilter>
	{

		private readonly bool includeEmpty;
		private readonly ValueRange valueDataRange;
		private readonly ValueRange valueRange;
		private readonly VisualScale visualScale;


		public RangeFilterAnalyticItem(IRangeFilter filter) : base(filter.DataColumnReference)
		{
			this.valueRange = filter.ValueRange;
			this.valueDataRange = filter.ValueDataRange;
			this.includeEmpty = filter.IncludeEmpty;
			this.visualScale = filter.VisualScale;
		}


		/// <summary>
		/// An unknown visual scale name falls back to Linear instead of letting the
		/// ArgumentException escape, so an old or altered document still loads.
		/// </summary>
		public RangeFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement, dataTable)
		{
			this.includeEmpty = XmlExtensions.ReadAttribute(xmlElement, "IncludeEmpty", true);
			string visualScale = XmlExtensions.ReadAttribute(xmlElement, "VisualScale", VisualScale.Linear.ToString());
			try
			{
				this.visualScale = (VisualScale)Enum.Parse(typeof(VisualScale), visualScale);
			}
			catch (ArgumentException)
			{
				this.visualScale = VisualScale.Linear;
			}

			this.valueRange = ReadValueRange(xmlElement, "ValueRange");
			this.valueDataRange = ReadValueRange(xmlElement, "ValueDataRange");
		}
		
		protected override TypeIdentifier TypeId
		{
			get { return Elteno.Dxp.Application.Filters.FilterTypeIdentifiers.RangeFilter; }
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			return otherAnalyticItem is RangeFilterAnalyticItem && EqualsExcludingUiName((RangeFilterAnalyticItem)otherAnalyticItem);
		}


		protected override void ApplyToCore(IRangeFilter filter)
		{
			filter.ValueRange = this.valueRange;
			filter.ValueDataRange = this.valueDataRange;
			filter.IncludeEmpty = this.includeEmpty;
			filter.VisualScale = this.visualScale;
		}


		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("RangeFilter");
			writer.WriteAttributeIfNotDefault("IncludeEmpty", this.includeEmpty, true);
			writer.WriteAttributeIfNotDefault("VisualScale", this.visualScale.ToString(), VisualScale.Linear.ToString());
			this.WriteContextElement(writer);
			WriteValueRangeElement(writer, "ValueRange", this.valueRange);
			WriteValueRangeElement(writer, "ValueDataRange", this.valueDataRange);
			writer.WriteEndElement();
		}

		/// <summary>
		/// ValueRange.Equals decides range equality. The UI name is not compared.
		/// </summary>
		private bool EqualsExcludingUiName(RangeFilterAnalyticItem other)
		{
			return (this.includeEmpty.Equals(other.includeEmpty) && this.valueDataRange.Equals(other.valueDataRange) && this.visualScale == other.visualScale && this.valueRange.Equals(other.valueRange));
		}

		/// <summary>
		/// A missing element means the full range. Each endpoint starts as its own marker: Low on
		/// the left, High on the right. The literal opposite word, compared case-insensitively,
		/// swaps in the other marker, and text the parser rejects keeps the starting marker. For
		/// example, Low="High" with no High attribute gives the range (High, High).
		/// </summary>
		private ValueRange ReadValueRange(XmlElement filterXmlElement, string localName)
		{
			XmlElement valueRangeXmlElement = filterXmlElement.SelectSingleNode(localName) as XmlElement;
			if (valueRangeXmlElement != null)
			{
				object leftEndpoint = ValueRange.Endpoint.Low;
				object rightEndpoint = ValueRange.Endpoint.High;
				XmlExtensions.ParsingDelegate parse = GetValueParser();
				if (valueRangeXmlElement.HasAttribute("Low"))
				{
					string serializedLeftEndpoint = valueRangeXmlElement.GetAttribute("Low");
					if ("High".Equals(serializedLeftEndpoint, StringComparison.OrdinalIgnoreCase))
					{
						leftEndpoint = ValueRange.Endpoint.High;
					}
					else if (!parse(serializedLeftEndpoint, out leftEndpoint))
					{
						leftEndpoint = ValueRange.Endpoint.Low;
					}
				}

				if (valueRangeXmlElement.HasAttribute("High"))
				{
					string serializedRightEndpoint = valueRangeXmlElement.GetAttribute("High");
					if ("Low".Equals(serializedRightEndpoint, StringComparison.OrdinalIgnoreCase))
					{
						rightEndpoint = ValueRange.Endpoint.Low;
					}
					else if (!parse(serializedRightEndpoint, out rightEndpoint))
					{
						rightEndpoint = ValueRange.Endpoint.High;
					}
				}

				return new ValueRange(leftEndpoint, rightEndpoint);
			}

			return ValueRange.FullValueRange;
		}


		/// <summary>
		/// A full range writes nothing, which pairs with ReadValueRange returning the full range
		/// when the element is missing.
		/// </summary>
		private void WriteValueRangeElement(XmlWriter writer, string elementName, ValueRange range)
		{
			if (range.IsFullRange)
			{
				return;
			}

			XmlExtensions.FormattingDelegate format = GetValueFormatter();

			writer.WriteStartElement(elementName);
			// An endpoint equal to its default marker is omitted. The opposite marker is written
			// as the literal word, and real values go through the column formatter. For example,
			// the range (Low marker, 10) writes only High="10" when the formatter renders it that
			// way.
			if (ValueRange.Endpoint.High.Equals(range.Low))
			{
				writer.WriteAttributeString("Low", "High");
			}
			else if (!ValueRange.Endpoint.Low.Equals(range.Low))
			{
				writer.WriteAttributeString("Low", format(range.Low));
			}

			if (ValueRange.Endpoint.Low.Equals(range.High))
			{
				writer.WriteAttributeString("High", "Low");
			}
			else if (!ValueRange.Endpoint.High.Equals(range.High))
			{
				writer.WriteAttributeString("High", format(range.High));
			}
			writer.WriteEndElement();
		}

	}
}
