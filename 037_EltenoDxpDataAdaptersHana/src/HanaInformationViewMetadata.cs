/*
 * Metadata for an information view that is loaded from and saved to an InformationView XML
 * element. Variable and parameter handling is passed to the base class.
 */
using System;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    internal class HanaInformationViewMetadata : AbstractHanaMetadata
    {
        internal const string XmlLocalName = "InformationView";

        internal HanaInformationViewMetadata(string name)
            : base(name)
        {
        }

        internal HanaInformationViewMetadata(XmlElement metadataElement)
            : base(metadataElement.GetAttribute("Name"))
        {
            // The flag is true only when the attribute reads TRUE in any case. WriteToXml emits
            // the attribute only when the flag is set, so a missing attribute reads back as false.
            FunctionCallSyntax = "TRUE".Equals(metadataElement.GetAttribute(FunctionCallSyntaxAttributeName).ToUpperInvariant(),
                StringComparison.Ordinal);
            LoadVariablesFromXml(metadataElement);
            LoadParametersFromXml(metadataElement);
        }

        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeString(EltenoNameAttributeName, EltenoName);
            if (FunctionCallSyntax)
            {
                writer.WriteAttributeString(FunctionCallSyntaxAttributeName, "TRUE");
            }
            WriteVariablesToXml(writer);
            WriteParametersToXml(writer);
            writer.WriteEndElement();
        }
    }
}
