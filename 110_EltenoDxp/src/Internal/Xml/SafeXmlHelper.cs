using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Elteno.Dxp.Internal.Xml
{
	/// <summary>
	/// Provides methods for safely creating xmldocuments that have protection against DoS attacks.
	/// </summary>
	public static class SafeXmlHelper
	{
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlDocument LoadXmlDocument(Stream stream)
		{
			// The reader is disposed after Load, which also closes the caller's stream; callers
			// must not reuse it.
			using (XmlTextReader reader = CreateTextReader(stream))
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(reader);
				return xmlDoc;
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlDocument LoadXmlDocument(string filePath)
		{
			// The file is opened for reading only and closed once the document is built, so no
			// handle outlives the call.
			using (Stream stream = File.OpenRead(filePath))
			{
				return LoadXmlDocument(stream);
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static System.Xml.XmlDocument LoadXmlDocument(System.IO.TextReader textReader)
		{
			// Goes through the TextReader overload, so invalid characters are tolerated here
			// unlike in the stream overload.
			using (XmlReader reader = CreateTextReader(textReader))
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(reader);
				return xmlDoc;
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static System.Xml.XmlDocument LoadXmlDocumentFromExplicitXml(string xml)
		{
			// A null xml string makes StringReader throw before any parsing starts.
			return LoadXmlDocument(new StringReader(xml));
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static void LoadXmlDocumentFromExplicitXml(System.Xml.XmlDocument document, string xml)
		{
			// Loads into the caller's document, replacing its existing content; the same
			// non-checking reader settings apply.
			using (XmlReader reader = SafeXmlHelper.CreateTextReader(new StringReader(xml)))
			{
				document.Load(reader);
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static System.Xml.XPath.XPathDocument GetXPathDocument(string path)
		{
			using (XmlTextReader reader = CreateTextReader(path))
			{
				// XPathDocument reads the whole input in its constructor, so disposing the reader
				// right after is fine.
				return new XPathDocument(reader);
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static System.Xml.XPath.XPathDocument GetXPathDocument(Stream stream)
		{
			using (XmlTextReader reader = CreateTextReader(stream))
			{
				return new XPathDocument(reader);
			}
		}

		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static System.Xml.XPath.XPathDocument GetXPathDocument(TextReader reader)
		{
			// Disposing the wrapping reader closes the caller's TextReader as well.
			using (XmlReader safeReader = CreateTextReader(reader))
			{
				return new XPathDocument(safeReader);
			}
		}

		public static XmlTextReader CreateTextReader(Stream stream)
		{
			// DtdProcessing.Ignore skips the DOCTYPE instead of throwing, so files that carry one
			// still load but their entities are never expanded.
			return new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Ignore };
		}

		public static XmlTextReader CreateTextReader(string path)
		{
			// Same ignore rule as the stream overload; the path is opened by the reader and closed
			// when the reader is disposed.
			return new XmlTextReader(path) { DtdProcessing = DtdProcessing.Ignore };
		}

		public static XmlReader CreateTextReader(System.IO.TextReader reader)
		{
			// CheckCharacters is off only in this overload, so text input with characters outside
			// the XML range loads here but would fail through the stream and path readers.
			var settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, CheckCharacters = false };
			return XmlReader.Create(reader, settings);
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlReader CreateReader(System.IO.TextReader reader, XmlReaderSettings settings = null)
		{
			// A caller's settings object is changed in place: DtdProcessing is forced to Ignore
			// even if it asked for Parse.
			if (settings == null) { settings = new XmlReaderSettings(); }
			settings.DtdProcessing = DtdProcessing.Ignore;
			return XmlReader.Create(reader, settings);
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlReader CreateReader(Stream stream, XmlReaderSettings settings = null)
		{
			if (settings == null) { settings = new XmlReaderSettings(); }
			settings.DtdProcessing = DtdProcessing.Ignore;
			return XmlReader.Create(stream, settings);
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlReader CreateReader(string path, XmlReaderSettings settings = null)
		{
			if (settings == null) { settings = new XmlReaderSettings(); }
			settings.DtdProcessing = DtdProcessing.Ignore;
			return XmlReader.Create(path, settings);
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static XmlSchema LoadSchema(Stream stream, ValidationEventHandler handler)
		{
			// Built directly rather than via CreateTextReader, but with the same DtdProcessing
			// rule set before any read.
			using (XmlTextReader xmlTextReader = new XmlTextReader(stream))
			{
				xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
				return XmlSchema.Read(xmlTextReader, handler);
			}
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static Object Deserialize(Stream stream, XmlSerializer serializer)
		{
			// DtdProcessing must be set before Deserialize starts reading, since the DOCTYPE comes
			// first in the document.
			using (XmlTextReader xmlTextReader = new XmlTextReader(stream))
			{
				xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
				return serializer.Deserialize(xmlTextReader);
			}
		}
		
		// .net disables external entity resolving in 4.5.1 by default, we can't load references however
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Limit potential impact for customer and external TibXXXX caused by loading xml files with an upgraded DLL.")]
		public static Object Deserialize(TextReader textReader, XmlSerializer serializer)
		{
			using (XmlTextReader xmlTextReader = new XmlTextReader(textReader))
			{
				xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
				return serializer.Deserialize(xmlTextReader);
			}
		}
	}
}
