using System;
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="DataSelection">data selection</see> within the bookmark persistence mechanism
	/// of a Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class DataSelectionContextItem<T> : AnalyticContextItem<T> where T : DataSelection
	{
		/// <summary>
		/// The node id is the identity; the name is kept for display and hashing only.
		/// </summary>
		readonly Guid id;
		readonly string name;

		/// <summary>
		/// Constructor taking a data value. Used when serializing a bookmark.
		/// </summary>
		/// <param name="dataSelection"></param>
		protected DataSelectionContextItem(DataSelection dataSelection)
		{
			id = dataSelection.DocumentNodeId;
			name = dataSelection.Name;
		}
		/// <summary>
		/// Constructor reading from an XML element. Used when deserializing a bookmark.
		/// </summary>
		/// <param name="xmlElement"></param>
		protected DataSelectionContextItem(XmlElement xmlElement)
		{
			// XmlConvert.ToGuid throws on a missing or malformed Id attribute.
			id = XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
			name = xmlElement.ReadAttribute("Name");
		}

		/// <summary>
		/// The name of the data selection.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the DocumentNodeId Guid.
		/// </summary>
		protected Guid Id
		{
			get { return id; }
		}

		/// <summary>
		/// Returns the xml element name of the data selection context item.
		/// </summary>
		protected abstract string LocalName { get; }

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(LocalName);
			writer.WriteAttributeString("Id", XmlConvert.ToString(id));
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(Name));
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		public override bool EqualsExcludingUiName(AnalyticContextItem otherAnalyticContextItem)
		{
			if (otherAnalyticContextItem == null)
			{
				return false;
			}

			if (this == otherAnalyticContextItem)
			{
				return true;
			}
			// Exact runtime type is compared so different selection subclasses with the same id
			// never count as equal.
			if (otherAnalyticContextItem.GetType() != GetType())
			{
				return false;
			}
			return EqualsExcludingUiName((DataSelectionContextItem<T>)otherAnalyticContextItem);
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(id);
			builder.Add(name);
		}

		private bool EqualsExcludingUiName(DataSelectionContextItem<T> other)
		{
			// Only the id is compared, so a renamed selection still equals its saved reference.
			return id.Equals(other.id);
		}
	}
}
