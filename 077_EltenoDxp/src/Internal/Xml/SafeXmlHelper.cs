using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Elteno.Dxp.Internal.Xml
{
    /// <summary>
    /// Loading XML in a safer way.
    /// </summary>
    /// <remarks>
    /// Helps prevent resource exhaustion (e.g. denial of service) by limiting resources when loading or deserializing XML.
    /// Use this rather than XmlDocument.Load() and XPathDocument().
    /// Also helps prevent XML External Entity (XXE) Processing.
    /// https://www.owasp.org/index.php/Testing_for_XML_Injection_%28OTG-INPVAL-008%29#XML_External_Entity_.28XXE.29_Processing
    /// </remarks>
    internal static class SafeXmlHelper
    {
        /// <summary>
        /// Loads an XML document from the specified Stream object.
        /// </summary>
        /// <param name="stream">The input file stream.</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument LoadXmlDocument(Stream stream)
        {
            // Disposing the reader here also closes the caller's stream, since XmlTextReader owns
            // it.
            using (var reader = CreateTextReader(stream))
            {
                var document = new XmlDocument();
                document.Load(reader);
                return document;
            }
        }

        /// <summary>
        /// Loads an XML document from the specified file.
        /// </summary>
        /// <param name="filePath">The path of the file containing the XML document to load.</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument LoadXmlDocument(string filePath)
        {
            // The file is opened for reading and closed once the document is loaded or loading
            // throws.
            using (var file = File.OpenRead(filePath))
            {
                return LoadXmlDocument(file);
            }
        }

        /// <summary>
        /// Loads an XML document from the specified TextReader object.
        /// </summary>
        /// <param name="textReader">The XML file.</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument LoadXmlDocument(TextReader textReader)
        {
            // This overload goes through XmlReaderSettings with CheckCharacters off, so characters
            // invalid in XML are accepted rather than rejected.
            using (var reader = CreateTextReader(textReader))
            {
                var document = new XmlDocument();
                document.Load(reader);
                return document;
            }
        }

        /// <summary>
        /// Loads an XML document from an explicit XML string.
        /// </summary>
        /// <param name="xml">The input xml.</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument LoadXmlDocumentFromExplicitXml(string xml)
        {
            // The StringReader is closed by the reader created in the TextReader overload.
            return LoadXmlDocument(new StringReader(xml));
        }

        /// <summary>
        /// Loads an XML document from an explicit XML string.
        /// </summary>
        /// <param name="document">The document to load.</param>
        /// <param name="xml">The input xml string.</param>
        public static void LoadXmlDocumentFromExplicitXml(XmlDocument document, string xml)
        {
            using (var reader = CreateTextReader(new StringReader(xml)))
            {
                // Loading replaces any content the passed document already held.
                document.Load(reader);
            }
        }

        /// <summary>
        /// The XPathDocument provides a fast, cache-based model for XSLT processing.
        /// </summary>
        /// <param name="path">The path to the XML file.</param>
        /// <returns>An XPath cache.</returns>
        public static XPathDocument GetXPathDocument(string path)
        {
            // The reader is disposed after the XPathDocument has read everything, since
            // XPathDocument keeps its own copy of the data.
            using (XmlTextReader reader = CreateTextReader(path))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// The XPathDocument provides a fast, cache-based model for XSLT processing.
        /// </summary>
        /// <param name="stream">The stream containing the XML.</param>
        /// <returns>An XPath cache.</returns>
        public static XPathDocument GetXPathDocument(Stream stream)
        {
            using (XmlTextReader reader = CreateTextReader(stream))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// The XPathDocument provides a fast, cache-based model for XSLT processing.
        /// </summary>
        /// <param name="reader">The reader containing the XML.</param>
        /// <returns>An XPath cache.</returns>
        public static XPathDocument GetXPathDocument(TextReader reader)
        {
            // Uses the TextReader overload, so character checking is off here as well.
            using (XmlReader textReader = CreateTextReader(reader))
            {
                return new XPathDocument(textReader);
            }
        }
        
        /// <summary>
        /// Creates a new XmlTextReader instance using the specified Stream
        /// </summary>
        /// <param name="stream">The Stream containing the XML</param>
        /// <returns>An XmlTextReader to be used as a reader in document.Load() and the like.</returns>
        public static XmlTextReader CreateTextReader(Stream stream)
        {
            // Ignore skips the DOCTYPE instead of throwing, so files carrying a DTD still load but
            // their entities are not expanded.
            return new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Ignore };
        }

        /// <summary>
        /// Creates a new XmlTextReader instance with the specified file path
        /// </summary>
        /// <param name="path">The file path containing the XML</param>
        /// <returns>An XmlTextReader to be used as a reader in document.Load() and the like.</returns>
        public static XmlTextReader CreateTextReader(string path)
        {
            return new XmlTextReader(path) { DtdProcessing = DtdProcessing.Ignore };
        }

        /// <summary>
        /// Creates a new XmlReader instance with the specified TextReader
        /// </summary>
        /// <param name="reader">The reader containing the XML</param>
        /// <returns>An XmlReader to be used as a reader in document.Load() and the like.</returns>
        public static XmlReader CreateTextReader(TextReader reader)
        {
            // CheckCharacters false lets text with control characters load; DTDs are still
            // skipped.
            var settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore, CheckCharacters = false };
            return XmlReader.Create(reader, settings);
        }

        /// <summary>
        /// Creates an XmlReader instance with the specified TextReader and settings. Safe even when settings are null.
        /// </summary>
        /// <param name="reader">The TextReader to read from. Can not be null.</param>
        /// <param name="settings">Settings for the XmlReader. If this is null, default settings (but DTD processing is disabled) will be used.</param>
        public static XmlReader CreateReader(TextReader reader, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }

            // Set after the null check so a caller-supplied settings object is overridden too;
            // note this changes the caller's object.
            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(reader, settings);
        }

        /// <summary>
        /// Creates an XmlReader instance with the specified Stream and settings. Safe even when settings are null.
        /// </summary>
        /// <param name="stream">The Stream to read from. Can not be null.</param>
        /// <param name="settings">Settings for the XmlReader. If this is null, default settings (but DTD processing is disabled) will be used.</param>
        public static XmlReader CreateReader(Stream stream, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }

            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Creates an XmlReader instance with the specified file path and settings. Safe even when settings are null.
        /// </summary>
        /// <param name="path">The path to the xml document to read from. Can not be null.</param>
        /// <param name="settings">Settings for the XmlReader. If this is null, default settings (but DTD processing is disabled) will be used.</param>
        public static XmlReader CreateReader(string path, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }

            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(path, settings);
        }

        /// <summary>
        /// Reads an XML schema from the specified stream and validation handler.
        /// </summary>
        /// <param name="stream">The Stream containing the XML schema. The Stream must be opened for reading.</param>
        /// <param name="handler">The ValidationEventHandler that receives information about XML schema syntax errors.</param>
        /// <returns>An XmlSchema object that represents the XML schema.</returns>
        public static XmlSchema LoadSchema(Stream stream, ValidationEventHandler handler)
        {
            // XmlSchema.Read is given a reader with DTD processing turned off, as for documents.
            using (var reader = new XmlTextReader(stream))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return XmlSchema.Read(reader, handler);
            }
        }

        /// <summary>
        /// Deserializes the XML document contained by the specified Stream.
        /// </summary>
        /// <param name="stream">The Stream that contains the XML document to deserialize.</param>
        /// <param name="serializer">The XmlSerializer</param>
        /// <returns>The deserialized object.</returns>
        public static object Deserialize(Stream stream, XmlSerializer serializer)
        {
            // XmlSerializer reads through this reader so any DOCTYPE in the payload is skipped,
            // not processed.
            using (var reader = new XmlTextReader(stream))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Deserializes the XML document contained by the specified TextReader.
        /// </summary>
        /// <param name="textReader">The TextReader that contains the XML document to deserialize.</param>
        /// <param name="serializer">The XmlSerializer</param>
        /// <returns>The deserialized object.</returns>
        public static object Deserialize(TextReader textReader, XmlSerializer serializer)
        {
            using (var reader = new XmlTextReader(textReader))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return serializer.Deserialize(reader);
            }
        }
    }
}
