/*
 * Abstract base for serializable objects: the public WriteToXml forwards to the subclass's
 * WriteToXmlCore. Static helpers turn any IXmlSerializableObject into an unindented XML string or
 * a hash of that same XML, and load XML text into an XmlDocument. Subclasses write a format
 * version as a Version attribute and read it back, getting 0 when it is absent.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Xml
{
	internal abstract class XmlSerializableObject: IXmlSerializableObject
	{
		#region Static functions and classes

		public static XmlDocument ReadXmlFromString(string xmlString)
		{
			using (var stringReader = new StringReader(xmlString))
			{
				return SafeXmlHelper.LoadXmlDocument(stringReader);
			}
		}

		public static string WriteToXmlString(IXmlSerializableObject serializableObject)
		{
			using (var textWriter = new StringWriter(CultureInfo.InvariantCulture))
			{
				// When the target is a StringWriter, the XmlWriter takes its encoding from that
				// writer, so this Encoding setting does not decide the declared encoding.
				var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = false };
				using (var writer = XmlWriter.Create(textWriter, settings))
				{
					serializableObject.WriteToXml(writer);
					writer.Flush();
				}
				// Read after the writer's using block, so everything it buffered has reached the
				// StringWriter.
				return textWriter.ToString();
			}
		}

		public static byte[] CalculateHashBytes(IXmlSerializableObject serializableObject)
		{
			// The digest covers the exact serialized bytes, so any change in WriteToXml output or
			// in the writer settings changes the hash.
			using (var hashAlgorithm = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Md5))
			{
				var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = false };
				using (var writer = new HashStream(null, hashAlgorithm))
				using (var xmlWriter = XmlWriter.Create(writer, settings))
				{
					serializableObject.WriteToXml(xmlWriter);
				}
				// Runs after the XmlWriter has been disposed and has flushed. Finishing with an
				// empty final block completes the computation, so Hash can then be read.
				hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
				return hashAlgorithm.Hash;
			}
		}


		#endregion

		#region Protected functions and methods

		protected abstract void WriteToXmlCore(XmlWriter writer);

		#endregion

		#region Protected static members

		protected static void WriteVersionNumber(XmlWriter writer, int version)
		{
			writer.WriteAttributeString("Version", version.ToString(CultureInfo.InvariantCulture));
		}

		protected static int ReadVersionNumber(XmlElement element)
		{
			// Lets hope that there there are not to many elements without a version.
			if (!element.HasAttribute("Version")) return 0;
			// A Version attribute that is not an integer throws FormatException.
			return Int32.Parse(element.GetAttribute("Version"), CultureInfo.InvariantCulture);
		}

		#endregion

		#region IXmlSerializableObject Members

		public void WriteToXml(XmlWriter writer)
		{
			WriteToXmlCore(writer);
		}

		public string WriteToXmlString()
		{
			return WriteToXmlString(this);
		}


		#endregion
	}
}
