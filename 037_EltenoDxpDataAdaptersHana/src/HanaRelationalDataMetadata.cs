/*
 * Reads and writes one RelationalData metadata element. The XML constructor takes the Name
 * attribute, the function-call flag, the variables and parameters through the base-class loaders,
 * and an optional OutParameter child. WriteToXml emits an element of the same local name with
 * those parts in the same order.
 */
using System.Xml;
namespace Elteno.Dxp.Data.Adapters.Hana
{
    internal class HanaRelationalDataMetadata : AbstractHanaMetadata
    {
        internal const string XmlLocalName = "RelationalData";

        internal HanaRelationalDataMetadata(string name) : base(name)
        {
        }

        internal HanaRelationalDataMetadata(XmlElement metadataElement) : base(metadataElement.GetAttribute("Name"))
        {
            // Any casing of TRUE sets the flag; an absent attribute reads as an empty string and
            // leaves it false.
            FunctionCallSyntax = "TRUE".Equals(metadataElement.GetAttribute(FunctionCallSyntaxAttributeName).ToUpperInvariant(), System.StringComparison.Ordinal);
            LoadVariablesFromXml(metadataElement);
            LoadParametersFromXml(metadataElement);
            var outParameterElement = metadataElement.SelectSingleNode("OutParameter") as XmlElement;
            // Without an OutParameter child the property stays null, and WriteToXml then writes no
            // out-parameter element.
            ProcedureOutParameter = outParameterElement == null ? null : new HanaProcedureOutParameterMetadata(outParameterElement);
        }

        internal HanaProcedureOutParameterMetadata ProcedureOutParameter { get; set; }

        /// <summary>
        /// Writes the current element <see cref="XmlLocalName"/>, its attributes and sub elements (variables and parameters) to the writer
        ///</summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeString(EltenoNameAttributeName, EltenoName);
            // The attribute is written only when the flag is set, since a missing attribute
            // already reads back as false.
            if (FunctionCallSyntax)
            {
                writer.WriteAttributeString(FunctionCallSyntaxAttributeName, "TRUE");
            }
            WriteVariablesToXml(writer);
            WriteParametersToXml(writer);
            ProcedureOutParameter?.WriteToXml(writer);
            writer.WriteEndElement();
        }
    }
}
