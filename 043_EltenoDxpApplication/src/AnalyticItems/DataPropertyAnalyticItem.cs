/*
 * Captures a data property's identity and value so that a bookmark can write them as XML, read
 * them back, and later assign the value to the matching property of a document. Both constructors
 * fill the same fields. WriteToXmlCore emits what the XML constructor reads: an IsListValued
 * attribute, then either a Blob child for binary values or a Value attribute, then the nested
 * context item that locates the property. Apply resolves that context item against a document and
 * assigns the stored value only when the apply context says the bookmark should be applied.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents a <see cref="AnalyticItem"/> for a data property.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataPropertyAnalyticItem : AnalyticItem
	{
		readonly DataPropertyContextItem dataProperty;
		readonly bool isListValued;
		readonly object value;
		/// <summary>
		/// Set only for a binary property whose value is non-null; otherwise it is null, and then
		/// no Blob element is written or visited.
		/// </summary>
		readonly BlobAnalyticItem blob;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="property"></param>
		public DataPropertyAnalyticItem(ManagedDataProperty property)
		{
			dataProperty = new DataPropertyContextItem(property);
			isListValued = property.Metadata.IsListValued;
			value = property.Value;
			if (dataProperty.DataType == DataType.Binary && value != null)
			{
				// We need to "Freeze" it since they BinaryLargeObject gets invalidated when it's removed from the data property.
				BookmarkManager bookmarkManager = ((DocumentNode)property).Context.GetService<BookmarkManager>();
				blob = new BlobAnalyticItem(bookmarkManager, "Blob", ((BinaryLargeObject)value));
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlElement"></param>
		/// <param name="context"></param>
		public DataPropertyAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			dataProperty = DataPropertyContextItem.ReadFromParent(xmlElement);
			// A missing attribute means false, which pairs with WriteAttributeIfNotDefault
			// omitting the attribute when it is false.
			isListValued = xmlElement.ReadAttribute("IsListValued", false);
			if (dataProperty.DataType == DataType.Binary)
			{
				// A binary property with no Blob child leaves both blob and value null, so a null
				// binary value survives a round-trip.
				XmlElement blobElement = xmlElement.SelectSingleNode("Blob") as XmlElement;
				if (blobElement != null)
				{
					blob = new BlobAnalyticItem(blobElement, context);
					value = blob.Value;
				}
			}
			else
			{
				if (xmlElement.HasAttribute("Value"))
				{
					// The parser comes from the STDF value type that matches the property's
					// runtime representation type, the same lookup GetValueFormatter uses, so
					// written text parses back to the same kind of value.
					XmlExtensions.ParsingDelegate parser = GetValueParser();
					if (isListValued)
					{
						value = new List<object>(xmlElement.ReadArrayAttribute("Value", parser));
					}
					else
					{
						string textValue = XmlStringConvert.Decode(xmlElement.GetAttribute("Value"));
						parser(textValue, out value);
					}
				}
			}
		}

		/// <inheritdoc/>
		public void Apply(Document document, BookmarkApplyContext context)
		{
			// TryGet fails if the owner or property cannot be found, if the property would need
			// creating while the bookmark is not to be applied, or if its data type differs; each
			// case is reported as a missing property.
			if (!dataProperty.TryGet(document, context, out ManagedDataProperty managedDataProperty))
			{
				context.ReportIssue(Properties.Resources.BookmarkApplyIssueThePropertyDoesNotExist, dataProperty.Name);
				return;
			}
			// In this case the lookup and issue reporting above still run, but the document's
			// value is left unchanged.
			if (context.BookmarkShouldBeApplied)
			{
				managedDataProperty.Value = value;
			}
		}

		/// <inheritdoc/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			dataProperty.Accept(visitor);
			if (blob != null)
			{
				blob.Accept(visitor);
			}
		}

		/// <inheritdoc/>
		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
			{
				return false;
			}
			if (this == otherAnalyticItem)
			{
				return true;
			}
			return otherAnalyticItem is DataPropertyAnalyticItem && EqualsExcludingUiName((DataPropertyAnalyticItem)otherAnalyticItem);
		}

		/// <inheritdoc/>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("DataProperty");
			writer.WriteAttributeIfNotDefault("IsListValued", isListValued, false);
			if (value != null)
			{
				if (dataProperty.DataType == DataType.Binary)
				{
					blob.WriteToXml(writer);
				}
				else
				{
					XmlExtensions.FormattingDelegate formatter = GetValueFormatter();
					if (isListValued)
					{
						writer.WriteArrayAttribute("Value", (IEnumerable)value, formatter);
					}
					else
					{
						writer.WriteAttributeString("Value", XmlStringConvert.Encode(formatter(value)));
					}
				}
			}
			// The context item writes its own nested DataProperty element, which the XML
			// constructor finds by calling ReadFromParent on this outer element.
			dataProperty.WriteToXml(writer);
			writer.WriteEndElement();
		}
		private XmlExtensions.FormattingDelegate GetValueFormatter()
		{
			return StdfValueType.FromRuntimeType(dataProperty.DataType.RepresentationType).FormatValue;
		}
		private XmlExtensions.ParsingDelegate GetValueParser()
		{
			return StdfValueType.FromRuntimeType(dataProperty.DataType.RepresentationType).TryParseValue;
		}
		private bool EqualsExcludingUiName(DataPropertyAnalyticItem other)
		{
			if (blob == null && other.blob != null)
			{
				return false;
			}
			if (blob != null && other.blob == null)
			{
				return false;
			}
			if (blob != null && other.blob != null && !blob.EqualsExcludingUiName(other.blob))
			{
				return false;
			}
			if (dataProperty.EqualsExcludingUiName(other.dataProperty) && isListValued.Equals(other.isListValued))
			{
				return object.Equals(value, other.value);
			}
			return false;
		}
	}
}
