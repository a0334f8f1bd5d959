namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System.Globalization;
    using System.Xml;

    /// <summary>
    /// Class to hold Hana specific metadata about a stored procedure out parameter.
    /// </summary>
    internal class HanaProcedureOutParameterMetadata
    {
        /// <summary>
        /// The name of the the XML element representing a <see cref="HanaProcedureOutParameterMetadata"/>.
        /// </summary>
        internal const string XmlLocalName = "OutParameter";

        /// <summary>
        /// Name of the XML attribute for the name of the out parameter.
        /// </summary>
        private const string NameAttributeName = "Name";

        /// <summary>
        /// Name of the XML attribute for the position of the out parameter.
        /// </summary>
        private const string PositionAttributeName = "Position";

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaProcedureOutParameterMetadata"/> class.
        /// </summary>
        /// <param name="name">The name of the out parameter.</param>
        /// <param name="position">The position of the out parameter.</param>
        internal HanaProcedureOutParameterMetadata(
            string name,
            int position)
        {
            this.Name = name;
            this.Position = position;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaProcedureOutParameterMetadata"/>
        /// class from the supplied <paramref name="element"/>.
        /// </summary>
        /// <param name="element">The xml element which represents the instance.</param>
        internal HanaProcedureOutParameterMetadata(XmlElement element)
        {
            // GetAttribute returns an empty string, not null, when the attribute is absent.
            this.Name = element.GetAttribute(NameAttributeName);
            // The position is read with the invariant culture to match WriteToXml. It throws if
            // the attribute is missing or not a whole number.
            this.Position = int.Parse(
                element.GetAttribute(PositionAttributeName),
                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the name of the out parameter.
        /// </summary>
        internal string Name { get; }

        /// <summary>
        /// Gets position of the out parameter.
        /// </summary>
        internal int Position { get; }

        /// <summary>
        /// Serialize this object to XML.
        /// </summary>
        /// <param name="writer">Where to put the serialized fragment of the XML.</param>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeString(NameAttributeName, this.Name);
            // Written with the invariant culture so that the XML constructor can read it back
            // whatever the current culture.
            writer.WriteAttributeString(PositionAttributeName, this.Position.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
