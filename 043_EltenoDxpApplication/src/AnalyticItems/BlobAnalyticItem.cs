/*
 * Holds a binary large object as an embedded resource that is identified by its hash. It is
 * written as an element named after the original local name, with only a HashCode attribute. When
 * read back, the XML constructor resolves that hash through the serialization context. Accept
 * visits the item and then its resource, and equality that ignores the UI name compares only the
 * resources.
 */
using System;
using System.IO;
using System.Xml;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class BlobAnalyticItem : AnalyticItem
	{
		private readonly ImmutableEmbeddedResource embeddedResource;
		private readonly string localName;

		public BlobAnalyticItem(BookmarkManager manager, string localName, BinaryLargeObject binaryLargeObject)
		{
			this.localName = localName;
			this.embeddedResource = manager.Resources.Create(binaryLargeObject.WriteBytes);
		}

		public BlobAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			this.localName = xmlElement.LocalName;
			string hashCode = xmlElement.GetAttribute("HashCode");
			this.embeddedResource = context.GetResource(hashCode);
		}

		/// <summary>
		/// Each read opens the resource and builds a new BinaryLargeObject from it, then disposes
		/// the stream.
		/// </summary>
		public BinaryLargeObject Value
		{
			get
			{
				using (Stream stream = this.embeddedResource.OpenRead())
				{
					return BinaryLargeObject.Create(stream);
				}
			}
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			visitor.Visit(this.embeddedResource);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(this.localName);
			writer.WriteAttributeString("HashCode", this.embeddedResource.Hash);
			writer.WriteEndElement();
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
			{
				return false;
			}

			if ((object) this == otherAnalyticItem)
			{
				return true;
			}

			// Any other type of item counts as unequal. Two blobs are equal when their embedded
			// resources are equal, whatever their local names.
			return (otherAnalyticItem is BlobAnalyticItem) && EqualsExcludingUiName((BlobAnalyticItem) otherAnalyticItem);
		}

		private bool EqualsExcludingUiName(BlobAnalyticItem other)
		{
			return Equals(this.embeddedResource, other.embeddedResource);
		}
	}
}
