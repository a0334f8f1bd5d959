using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// Extensions to <see cref="IXmlSerializableObject"/> to quickly serialize an object to a string.
    /// </summary>
    internal static class XmlSerializableExtensions
    {
        /// <summary>
        /// Writes the serializable object to text.
        /// </summary>
        /// <param name="xml">The object to write to a string.</param>
        /// <returns>A string containing the serialized object.</returns>
        public static string WriteToString(this IXmlSerializableObject xml)
        {
            // The invariant culture keeps any culture-sensitive formatting through the writer
            // independent of the machine settings.
            using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            {
                // The Encoding setting does not apply to a StringWriter target, and the
                // declaration is omitted anyway, so the result carries no encoding claim.
                XmlWriterSettings settings = new XmlWriterSettings()
                                        {
                                            Encoding = Encoding.UTF8,
                                            Indent = true,
                                            OmitXmlDeclaration = true
                                        };

                // The XmlWriter has to be disposed before ToString, because disposing flushes the
                // buffered output into the StringWriter.
                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    xml.WriteToXml(xmlWriter);
                }

                return writer.ToString();
            }
        }
    }
}
