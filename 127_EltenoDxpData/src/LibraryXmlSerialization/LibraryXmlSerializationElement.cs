using System;
using System.Drawing;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Data.LibraryXmlSerialization
{
	/// <summary>
	/// Helper class for helping the <see cref="LibraryXmlSerializer"/>.
	/// </summary>
	internal sealed class LibraryXmlSerializationElement
	{
		#region Constants
		/// <summary>
		/// These names must match the element and attribute names the deserializer looks for, or
		/// written files cannot be read back.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal const string FormatHeader = "XmlFormat";

		#region The below constants are identical to the deserializer version.
		[DoNotUseOutsideAssemblyAttribute]
		internal const string MajorFormatVersion = "MajorFormatVersion";

		[DoNotUseOutsideAssemblyAttribute]
		internal const string MinorFormatVersion = "MinorFormatVersion";

		[DoNotUseOutsideAssemblyAttribute]
		internal const string PersistenceVersionMajor = "PersistenceVersionMajor";

		[DoNotUseOutsideAssemblyAttribute]
		internal const string PersistenceVersionMinor = "PersistenceVersionMinor";
		#endregion
		#endregion

		private readonly XmlElement node;

		private readonly XmlDocument xmlDocument;

		private LibraryXmlSerializationElement(string name, XmlDocument xmlDocument)
		{
			// No prefix and no namespace, so the output carries no namespace declarations.
			node = xmlDocument.CreateElement(null, name, null);
			this.xmlDocument = xmlDocument;
		}

		private LibraryXmlSerializationElement(ILibraryXmlSerializable objectToSerialize, XmlDocument xmlDocument)
			: this(objectToSerialize.TypeName, xmlDocument)
		{
			Type type = objectToSerialize.GetType();
			object[] persistenceVersionAttribute = type.GetCustomAttributes(
				typeof(PersistenceVersionAttribute), false);
			// Exactly one PersistenceVersionAttribute is required on the concrete type; inherited
			// attributes are not counted.
			if (persistenceVersionAttribute.Length != 1)
			{
				throw ExceptionHelper.Argument("{0} does not have a persistenceversion set", type.Name);
			}

			PersistenceVersionAttribute attr = (PersistenceVersionAttribute)persistenceVersionAttribute[0];
			// The persistence version goes in attributes, not child elements, so it stays apart
			// from the values the object adds itself.
			AddAttribute(PersistenceVersionMajor, attr.MajorVersion);
			AddAttribute(PersistenceVersionMinor, attr.MinorVersion);
		}

		/// <summary>
		/// Adds a container serialization node with the corresponding name that will act
		/// as a container for other nodes.
		/// </summary>
		/// <param name="name">Name of the container element.</param>
		/// <returns>A serialization node that will be a container for child serialization nodes.</returns>
		public LibraryXmlSerializationElement AddContainerChild(string name)
		{
			LibraryXmlSerializationElement child = new LibraryXmlSerializationElement(name, xmlDocument);
			AddChild(child);
			return child;
		}

		/// <summary>
		/// Creates a child serialization node with the name initialized
		/// from the input ILibraryXmlSerializable and then call it's Serialize method.
		/// All attributes and value nodes of the new child will be placed in this node.
		/// </summary>
		/// <param name="objectToSerialize">Object whose properties will be added to the node.</param>
		/// <returns>A serialization node with the name of the element and all the attributes
		/// and value nodes of the serializable object.</returns>
		public LibraryXmlSerializationElement AddChild(ILibraryXmlSerializable objectToSerialize)
		{
			LibraryXmlSerializationElement child = new LibraryXmlSerializationElement(objectToSerialize, xmlDocument);
			// The object writes its values before the child is attached, so a throw here leaves
			// this node unchanged.
			objectToSerialize.Serialize(child);
			AddChild(child);
			return child;
		}

		public void Add(string nodeName, Color color)
		{
			// Written as #AARRGGBB; for example opaque red (255, 255, 0, 0) becomes "#FFFF0000".
			string value = "#" + ConvertToHex(color.A) + ConvertToHex(color.R) + ConvertToHex(color.G) + ConvertToHex(color.B);
			Add(nodeName, value);
		}

		/// <summary>
		/// Helper method for adding an int directly to this node.
		/// For other datatypes, use void Add(string name, DataType type, object value).
		/// </summary>
		/// <param name="nodeName">Name of the int.</param>
		/// <param name="value">The int that will be added.</param>
		public void Add(string nodeName, int value)
		{
			Add(nodeName, DataType.Integer, value);
		}

		/// <summary>
		/// Helper method for adding an bool directly to this node.
		/// For other datatypes, use void Add(string name, DataType type, object value).
		/// </summary>
		/// <param name="nodeName">Name of the bool.</param>
		/// <param name="value">The bool that will be added.</param>
		public void Add(string nodeName, bool value)
		{
			Add(nodeName, DataType.Boolean, value);
		}

		public void Add(string nodeName, DataType valueType, object value)
		{
			// The value is formatted by the type's own formatter, so reading it back must use the
			// same DataType.
			AddElement(nodeName, valueType.StdfValueType.FormatValue(value));
		}

		public void Add(string nodeName, string value)
		{
			Add(nodeName, DataType.String, value);
		}

		/// <summary>
		/// Creates the root serialization node used when serializing the xml.
		/// </summary>
		/// <param name="xmlDocument">The XmlDocument that the root will be
		/// appended to as the parent.</param>
		/// <returns>Returns the root XmlElement with the seralizatin format header.</returns>
		[DoNotUseOutsideAssembly]
		internal static LibraryXmlSerializationElement CreateRoot(XmlDocument xmlDocument)
		{
			LibraryXmlSerializationElement root = new LibraryXmlSerializationElement(LibraryXmlSerializationElement.FormatHeader, xmlDocument);
			// The root is attached at once; children added later land inside it.
			xmlDocument.AppendChild(root.node);

			//Add the major and minor values
			root.Add(MajorFormatVersion, 1);
			root.Add(MinorFormatVersion, 0);
			return root;
		}

		private static string ConvertToHex(byte colorComponent)
		{
			// Invariant culture and "X2" always give two uppercase hex digits; 10 becomes "0A".
			return colorComponent.ToString("X2", Localization.InvariantCulture);
		}

		private void AddChild(LibraryXmlSerializationElement child)
		{
			node.AppendChild(child.node);
		}

		private void AddAttribute(string nodeName, int value)
		{
			AddAttribute(nodeName, DataType.Integer, value);
		}

		private void AddAttribute(string nodeName, DataType valueType, object value)
		{
			AddAttribute(nodeName, valueType.StdfValueType.FormatValue(value));
		}

		private void AddAttribute(string nodeName, string value)
		{
			XmlAttribute attribute = xmlDocument.CreateAttribute(null, nodeName, null);
			// Text is encoded before being stored, so the reader has to decode it.
			XmlText textNode = xmlDocument.CreateTextNode(XmlStringConvert.Encode(value));
			attribute.AppendChild(textNode);

			node.Attributes.Append(attribute);
		}

		private void AddElement(string nodeName, string value)
		{
			XmlElement element = xmlDocument.CreateElement(null, nodeName, null);
			XmlText textNode = xmlDocument.CreateTextNode(XmlStringConvert.Encode(value));
			element.AppendChild(textNode);

			node.AppendChild(element);
		}
	}
}
