using System.Xml;


namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// Represents data adapter specific information for a <see cref="DataAdapter"/>.
	/// </summary>
	///
	/// <remarks>An <see cref="AdapterSchemaInfo"/> object is immutable and serializable.</remarks>
	///
	[DataAccessApi]
	[System.ComponentModel.ImmutableObject(true)]
	public abstract class AdapterSchemaInfo : IXmlSerializableObject {

		internal const string XmlLocalName = "AdapterSchemaInfo";

		/// <summary>
		/// Serializes the specific implementation excluding XML element start and end tag.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
        public abstract void WriteToXmlCore(XmlWriter writer);

		/// <summary>
		/// Serializes the object to XML.
		/// </summary>
		///
		/// <param name="writer">The XML writer.</param>
		///
		public void WriteToXml(XmlWriter writer) {
			var standIn = this as IXmlStandIn;
			if (standIn != null) {
				standIn.WriteStandInXml(writer);
				return;
			}
			// Subclasses write only their own content; the wrapper element is always written here
			// so the reader can find it by XmlLocalName.
			writer.WriteStartElement(XmlLocalName);
			this.WriteToXmlCore(writer);
			writer.WriteEndElement();
		}
	}
}
