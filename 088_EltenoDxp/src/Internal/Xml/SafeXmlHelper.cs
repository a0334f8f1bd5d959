using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Elteno.Dxp.Internal.Xml
{
    /// <summary>
    /// Helper methods to create safe XML parser readers and documents.
    /// </summary>
    /// <remarks>
    /// We want to make sure we are not exposed to one of the following vulnerabilites:
    ///   - External Entity injection
    ///   - DoS attack with extensively nested XML elements within an xml file (10,000+ nested XML elements)
    /// </remarks>
    internal static class SafeXmlHelper
    {
        #region Load XmlDocument Functions

        /// <summary>
        /// Loads an xml file from the disc creating a local instance of XmlDocument.
        /// </summary>
        /// <param name="stream">The stream to load the XML data from.</param>
        /// <returns>The created XmlDocument.</returns>
        public static XmlDocument LoadXmlDocument(Stream stream)
        {
            // Every reader built here has DTD processing set to Ignore, so DOCTYPE declarations
            // and external entities are not expanded.
            using (XmlTextReader reader = CreateTextReader(stream))
            {
                var doc = new XmlDocument();
                doc.Load(reader);
                return doc;
            }
        }

        /// <summary>
        /// Loads an xml file from the disc creating a local instance of XmlDocument.
        /// </summary>
        /// <param name="filePath">The path to the data.</param>
        /// <returns>The created XmlDocument.</returns>
        public static XmlDocument LoadXmlDocument(string filePath)
        {
            // The file stream is owned and disposed here; the caller gets a fully loaded document
            // with no open handle.
            using (var stream = File.OpenRead(filePath))
            {
                return LoadXmlDocument(stream);
            }
        }

        /// <summary>
        /// Loads an xml file from a TextReader creating a local instance of XmlDocument.
        /// </summary>
        /// <param name="textReader">The text reader to load the XML file from.</param>
        /// <returns>The created XmlDocument.</returns>
        public static XmlDocument LoadXmlDocument(TextReader textReader)
        {
            // Disposing the XmlReader created by XmlReader.Create also closes the text reader
            // passed in.
            using (XmlReader reader = CreateTextReader(textReader))
            {
                var doc = new XmlDocument();
                doc.Load(reader);
                return doc;
            }
        }

        /// <summary>
        /// Loads an xml file from a regular string storing the XML description.
        /// </summary>
        /// <param name="xml">The XML content.</param>
        /// <returns>The created XmlDocument.</returns>
        public static XmlDocument LoadXmlDocumentFromExplicitXml(string xml)
        {
            // The StringReader is disposed with the reader inside LoadXmlDocument.
            return LoadXmlDocument(new StringReader(xml));
        }

        /// <summary>
        /// Loads an xml file from a regular string storing the XML description.
        /// </summary>
        /// <param name="document">The document to be loaded.</param>
        /// <param name="xml">The document as XML.</param>
        public static void LoadXmlDocumentFromExplicitXml(XmlDocument document, string xml)
        {
            // Loads into an existing document, replacing its current content.
            using (XmlReader reader = CreateTextReader(new StringReader(xml)))
            {
                document.Load(reader);
            }
        }
        #endregion

        #region Create XPathDocument Functions

        /// <summary>
        /// Creates a XPath document based on a file path.
        /// </summary>
        /// <param name="path">The path to the document on disc.</param>
        /// <returns>The created document.</returns>
        public static XPathDocument GetXPathDocument(string path)
        {
            // XPathDocument reads the whole input in its constructor, so disposing the reader
            // afterwards is fine.
            using (XmlTextReader reader = CreateTextReader(path))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Creates a XPath document based on a stream.
        /// </summary>
        /// <param name="stream">The stream with the data.</param>
        /// <returns>The created document.</returns>
        public static XPathDocument GetXPathDocument(Stream stream)
        {
            using (XmlTextReader reader = CreateTextReader(stream))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Creates a XPath document based on a reader.
        /// </summary>
        /// <param name="reader">The reader with the data.</param>
        /// <returns>The created document.</returns>
        public static XPathDocument GetXPathDocument(TextReader reader)
        {
            using (XmlReader safeReader = CreateTextReader(reader))
            {
                return new XPathDocument(safeReader);
            }
        }
        #endregion

        #region Safe XmlTextReader

        /// <summary>
        /// Creates an xml text reader
        /// </summary>
        /// <param name="stream">The stream to read the data from.</param>
        /// <returns>The created instance.</returns>
        public static XmlTextReader CreateTextReader(Stream stream)
        {
            // XmlTextReader defaults to processing DTDs, so Ignore must be set on every instance
            // created here.
            return new XmlTextReader(stream)
            {
                DtdProcessing = DtdProcessing.Ignore,
            };
        }

        /// <summary>
        /// Creates an xml text reader
        /// </summary>
        /// <param name="path">Path name on disc to read the data from.</param>
        /// <returns>The created instance.</returns>
        public static XmlTextReader CreateTextReader(string path)
        {
            // Same rule as the stream overload; the path is opened by the reader itself.
            return new XmlTextReader(path)
            {
                DtdProcessing = DtdProcessing.Ignore,
            };
        }

        /// <summary>
        /// Creates an xml text reader
        /// </summary>
        /// <param name="reader">The text reader to create the instance from.</param>
        /// <returns>The created instance.</returns>
        public static XmlReader CreateTextReader(TextReader reader)
        {
            // Console tests (Automation API tests) initially did not check characters by default.
            // That should not be changed so setting this to false by default.
            var settings = new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Ignore, 
                    CheckCharacters = false,
                };

            // Unlike the XmlTextReader overloads, this one uses XmlReaderSettings, so character
            // checking can be switched off.
            return XmlReader.Create(reader, settings);
        }

        /// <summary>
        /// Creates an xml reader.
        /// </summary>
        /// <param name="reader">The text reader to read the data from.</param>
        /// <param name="settings">the settings.</param>
        /// <returns>The xml reader.</returns>
        public static XmlReader CreateReader(TextReader reader, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }
            // DtdProcessing is forced to Ignore even when the caller passes settings, overwriting
            // their value; the caller's settings object is changed too.
            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(reader, settings);
        }

        /// <summary>
        /// Creates an xml reader.
        /// </summary>
        /// <param name="stream">The stream to read the data from.</param>
        /// <param name="settings">the settings.</param>
        /// <returns>The xml reader.</returns>
        public static XmlReader CreateReader(Stream stream, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }
            // Same override as the TextReader overload: caller settings cannot re-enable DTD
            // processing.
            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Creates an xml reader.
        /// </summary>
        /// <param name="path">The path to the file to read the data from.</param>
        /// <param name="settings">the settings.</param>
        /// <returns>The xml reader.</returns>        
        public static XmlReader CreateReader(string path, XmlReaderSettings settings = null)
        {
            if (settings == null)
            {
                settings = new XmlReaderSettings();
            }
            // Same override as the other CreateReader overloads.
            settings.DtdProcessing = DtdProcessing.Ignore;
            return XmlReader.Create(path, settings);
        }
        #endregion

        #region Load XSD Schemas
        /// <summary>
        /// Loads an XSD schema from a stream. 
        /// </summary>
        /// <param name="stream">The stream with the schema.</param>
        /// <param name="handler">Handler to receive validation events.</param>
        /// <returns>The loaded schema.</returns>
        public static XmlSchema LoadSchema(Stream stream, ValidationEventHandler handler)
        {
            // Schema files get the same DTD handling as other documents; validation problems go to
            // the handler.
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return XmlSchema.Read(reader, handler);
            }
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Deserializes a seralized XML stream.
        /// </summary>
        /// <param name="stream">The stream of data to deserialize.</param>
        /// <param name="serializer">The serializer to use.</param>
        /// <returns>The deserialized object graph.</returns>
        public static object Deserialize(Stream stream, XmlSerializer serializer)
        {
            // XmlSerializer reads through a reader with DTD processing ignored instead of taking
            // the raw stream.
            using (XmlTextReader reader = new XmlTextReader(stream))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Deserializes a seralized XML stream.
        /// </summary>
        /// <param name="textReader">The text reader of the data to deserialize.</param>
        /// <param name="serializer">The serializer to use</param>
        /// <returns>The deserialized object graph.</returns>
        public static object Deserialize(TextReader textReader, XmlSerializer serializer)
        {
            // Disposing this XmlTextReader also closes the text reader passed in.
            using (XmlTextReader reader = new XmlTextReader(textReader))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                return serializer.Deserialize(reader);
            }
        }
        #endregion
    }
}
