using System;
using System.IO;
using System.Xml;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.LibraryXmlSerialization
{
	/// <summary>
	/// LibraryXmlSerializer class that contains base logic for serializing XML objects
	/// with limited namespace overhead.
	/// </summary>
	internal sealed class LibraryXmlSerializer
	{
		private readonly XmlDocument xmlDocument;

		private readonly LibraryXmlSerializationElement rootNode;

		private LibraryXmlSerializer()
		{
			// With a null resolver, no external resources are fetched while the document is
			// handled.
			xmlDocument = new XmlDocument { XmlResolver = null };
			// Create the XML Declaration, and append it to XML document
			XmlNode xmlDeclarationNode = xmlDocument.CreateNode(XmlNodeType.XmlDeclaration, string.Empty, string.Empty);
			xmlDocument.AppendChild(xmlDeclarationNode);

			rootNode = LibraryXmlSerializationElement.CreateRoot(xmlDocument);
		}

		/// <summary>
		/// Serializes the document to the specified stream while preserving
		/// encoding in the output Stream.
		/// </summary>
		/// <param name="objectToSerialize">Object to serialize.</param>
		/// <param name="stream">stream to write the serialized XML to.</param>
		public static void Serialize(ILibraryXmlSerializable objectToSerialize, Stream stream)
		{
			var deserializer = new LibraryXmlSerializer();
			// The object goes after the format version elements, as the third child the
			// deserializer expects.
			deserializer.Root.AddChild(objectToSerialize);
			deserializer.Save(stream);
		}

		/// <summary>
		/// The root serialization node where the serializer will add new nodes to the xml.
		/// </summary>
		public LibraryXmlSerializationElement Root
		{
			get { return rootNode; }
		}

		/// <summary>
		/// Save the document with proper encoding to the output stream.
		/// </summary>
		/// <param name="stream">Stream where the serialized XML will be written.</param>
		public void Save(Stream stream)
		{
			try
			{
				// Save the document with proper encoding to the output stream.
				xmlDocument.Save(stream);
			}
			catch (XmlException e)
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException(e, "Failed to save the xml document to the stream");
			}
		}
	}
}
