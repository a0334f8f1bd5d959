using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.XPath;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Data.LibraryXmlSerialization
{
    /// <summary>
    /// A node used for deserializing
    /// </summary>
    internal sealed class LibraryXmlDeserializationNode
    {
        /// <summary>
        /// The function that we use to deserialize a sub type.
        /// </summary>
        /// <typeparam name="T">the type the function should deserialize.</typeparam>
        /// <param name="typeName">the full type name of the object we want to deserialize.</param>
        /// <param name="newNode">the deserialization node corresponding to the XML we want to deserialize.</param>
        /// <returns>the deserialized object.</returns>
        public delegate T DeserializationConstructor<T>(string typeName, LibraryXmlDeserializationNode /*!*/ newNode)
            where T : ILibraryXmlSerializable;

        private readonly XPathNavigator navigator;
        private readonly PersistenceVersionAttribute persistenceVersion;
        private readonly bool isILibrarySerializableObject;

        [DoNotUseOutsideAssembly]
        internal LibraryXmlDeserializationNode(XPathNavigator navigator, bool isILibrarySerializableObject)
        {
            // Cloned so that moving the caller's navigator afterwards does not change which
            // element this node reads.
            this.navigator = navigator.Clone();
            this.isILibrarySerializableObject = isILibrarySerializableObject;
            if (isILibrarySerializableObject)
            {
                // Serializable objects must carry both version attributes; a missing or empty one
                // throws SerializationException at construction.
                var major = this.DeserializeIntegerAttribute("PersistenceVersionMajor");
                var minor = this.DeserializeIntegerAttribute("PersistenceVersionMinor");
                this.persistenceVersion = new PersistenceVersionAttribute(major, minor);
            }
        }

        /// <summary>
        /// Gets the persisted persistence version.
        /// </summary>
        /// <value>
        /// The persistence version that this file was persisted with.
        /// </value>
        public PersistenceVersionAttribute PersistenceVersion
        {
            get
            {
                // Plain nodes from the untyped DeserializeContainer have no version, so asking for
                // one throws.
                if (!this.isILibrarySerializableObject)
                {
                    throw ExceptionHelper.Argument("Nodes that are not ILibraryXmlSerializable does not have a persistenceVersion");
                }

                return this.persistenceVersion;
            }
        }

        /// <summary>
        /// Convenience method for getting the child node.
        /// It is presumed that exactly one child with this name exists.
        /// </summary>
        /// <typeparam name="T">the type to deserialize into.</typeparam>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <returns>the deserialized object.</returns>
        public T /*!*/ Deserialize<T>(string /*!*/ nodeName) where T : ILibraryXmlSerializable
        {
            return this.Deserialize<T>(nodeName, ReflectionDeserializer<T>);
        }

        /// <summary>
        /// Convenience method for getting the child node.
        /// It is presumed that exactly one child with this name exists.
        /// </summary>
        /// <typeparam name="T">the type to deserialize into.</typeparam>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <param name="constructor">This method will be called with the found node</param>
        /// <returns>the deserialized object.</returns>
        public T /*!*/ Deserialize<T>(string /*!*/ nodeName, DeserializationConstructor<T> /*!*/ constructor) where T : ILibraryXmlSerializable
        {
            // Only the first child with this name is read; any further duplicates are ignored.
            var firstChild = this.GetOnlyChildWithThisName(nodeName);
            return constructor(firstChild.Name, new LibraryXmlDeserializationNode(firstChild, true));
        }

        /// <summary>
        /// Convenience method for getting a container - a node that does not have any values of its own, but
        /// holds a variable number of other nodes.
        /// </summary>
        /// <typeparam name="T">The type of the objects contained in the container.</typeparam>
        /// <param name="containerName">the name of the container to get.</param>
        /// <returns>the list of deserialized objects held by the container.</returns>
        public IEnumerable<T> /*!*/ DeserializeContainer<T>(string /*!*/ containerName) where T : ILibraryXmlSerializable
        {
            return this.DeserializeContainer<T>(containerName, ReflectionDeserializer<T>);
        }

        /// <summary>
        /// Convenience method for getting a container - a node that does not have any values of its own, but
        /// holds a variable number of other nodes.
        /// </summary>
        /// <typeparam name="T">The type of the objects contained in the container.</typeparam>
        /// <param name="containerName">the name of the container to get.</param>
        /// <param name="constructor">This method will be called with the found nodes</param>
        /// <returns>the list of deserialized objects held by the container.</returns>
        public IEnumerable<T> /*!*/ DeserializeContainer<T>(string /*!*/ containerName, DeserializationConstructor<T> /*!*/ constructor)
            where T : ILibraryXmlSerializable
        {
            var container = this.GetOnlyChildWithThisName(containerName);
            // An empty container gives an empty sequence. The enumeration is lazy, so lookup
            // errors appear only when it is iterated.
            if (!container.MoveToFirstChild())
            {
                yield break;
            }

            do
            {
                // Each element gets its own clone because the shared navigator keeps moving to the
                // next sibling.
                yield return constructor(container.Name, new LibraryXmlDeserializationNode(container.Clone(), true));
            }
            while (container.MoveToNext());
        }

        /// <summary>
        /// Convenience method for getting a container - a node that does not have any values of its own, but
        /// holds a variable number of other nodes.
        /// </summary>
        /// <param name="containerName">the name of the container to get.</param>
        /// <returns>the list of deserialized objects held by the container.</returns>
        public IEnumerable<LibraryXmlDeserializationNode> /*!*/ DeserializeContainer(string /*!*/ containerName)
        {
            var container = this.GetOnlyChildWithThisName(containerName);
            if (!container.MoveToFirstChild())
            {
                yield break;
            }

            do
            {
                yield return new LibraryXmlDeserializationNode(container.Clone(), false);
            }
            while (container.MoveToNext());
        }

        /// <summary>
        /// Convenience method for getting a container holding colors - a node that does not have any colors of its own, but
        /// holds a variable number of other nodes containing colors.
        /// </summary>       
        /// <param name="containerName">the name of the container to get.</param>
        /// <returns>the list of deserialized colors held by the container.</returns>
        public IEnumerable<Color> DeserializeColorContainer(string containerName)
        {
            var container = this.GetOnlyChildWithThisName(containerName);
            if (!container.MoveToFirstChild())
            {
                yield break;
            }

            do
            {
                // Each child's text is decoded as a string; an empty value is rejected before
                // color parsing.
                var nodeValue = (string)DeserializeCore(container.Value, DataType.String);
                if (string.IsNullOrEmpty(nodeValue))
                {
                    throw CreateSerializationException("Failed to deserialize color value at {0}", containerName);
                }
                yield return DeserializeColorCore(nodeValue, container.Name);
            }
            while (container.MoveToNext());
        }

        /// <summary>
        /// Gets an object contained in a container.
        /// It is required that the container contains exactly one node. Otherwise an exception will be thrown.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="containerName">the name of the container.</param>
        /// <returns>the deserialized object.</returns>
        public T /*!*/ DeserializeSingleChildContainer<T>(string /*!*/ containerName) where T : ILibraryXmlSerializable
        {
            var container = this.GetOnlyChildWithThisName(containerName);
            if (!container.MoveToFirstChild())
            {
                throw CreateSerializationException("Expected a single child for container {0}", containerName);
            }

            // Only the first child is deserialized; extra children are not checked for.
            return LibraryXmlDeserializer.Deserialize<T>(new LibraryXmlDeserializationNode(container, true));
        }

        /// <summary>
        /// Convenience method for getting a child node that should contain a bool.
        /// </summary>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <returns>the deserialized bool.</returns>
        public bool /*!*/ DeserializeBool(string /*!*/ nodeName)
        {
            return (bool)this.Deserialize(nodeName, DataType.Boolean);
        }

        /// <summary>
        /// Convenience method for getting a child node that should contain a color.
        /// </summary>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <returns>the deserialized color.</returns>
        public Color DeserializeColor(string /*!*/ nodeName)
        {
            var nodeValue = this.DeserializeString(nodeName);
            return DeserializeColorCore(nodeValue, nodeName);
        }

        /// <summary>
        /// Convenience method for getting a child node that should contain and integer.
        /// </summary>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <returns>the deserialized integer.</returns>
        public int DeserializeInteger(string /*!*/ nodeName)
        {
            return (int)this.Deserialize(nodeName, DataType.Integer);
        }

        /// <summary>
        /// Convenience method for getting a child node that should contain a value of a specific type.
        /// </summary>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <param name="valueType">the type that we should deserialize.</param>
        /// <returns>the deserialized object.</returns>
        public object /*!*/ Deserialize(string /*!*/ nodeName, DataType valueType)
        {
            var node = this.GetOnlyChildWithThisName(nodeName);
            return DeserializeCore(node.Value, valueType);
        }

        /// <summary>
        /// Convenience method for getting a child node that should contain a string.
        /// </summary>
        /// <param name="nodeName">the name of the node to deserialize from.</param>
        /// <returns>the deserialized string.</returns>
        public string DeserializeString(string nodeName)
        {
            return (string)this.Deserialize(nodeName, DataType.String);
        }

        internal static SerializationException CreateSerializationException(string message, params object[] args)
        {
            return CreateSerializationException(null, message, args);
        }

        internal static SerializationException CreateSerializationException(Exception innerException, string message, params object[] args)
        {
            return new SerializationException(Localization.FormatInvariant(message, args), innerException);
        }

        /// <summary>
        /// Expects nine characters: one leading character that is not checked, then alpha, red,
        /// green and blue as two hex digits each, e.g. "#FF102030".
        /// </summary>
        private static Color DeserializeColorCore(string colorAsString, string nodeName)
        {
            if (colorAsString.Length != 9)
            {
                throw CreateSerializationException("Failed to deserialize {0} as Color with name {1}", colorAsString, nodeName);
            }
            var alpha = 0;
            if (!int.TryParse(colorAsString.Substring(1, 2), NumberStyles.HexNumber, Localization.InvariantCulture, out alpha))
            {
                throw CreateSerializationException("Failed to deserialize {0} as Color with name {1}", colorAsString, nodeName);
            }

            var red = 0;
            if (!int.TryParse(colorAsString.Substring(3, 2), NumberStyles.HexNumber, Localization.InvariantCulture, out red))
            {
                throw CreateSerializationException("Failed to deserialize {0} as Color with name {1}", colorAsString, nodeName);
            }

            var green = 0;
            if (!int.TryParse(colorAsString.Substring(5, 2), NumberStyles.HexNumber, Localization.InvariantCulture, out green))
            {
                throw CreateSerializationException("Failed to deserialize {0} as Color with name {1}", colorAsString, nodeName);
            }

            var blue = 0;
            if (!int.TryParse(colorAsString.Substring(7, 2), NumberStyles.HexNumber, Localization.InvariantCulture, out blue))
            {
                throw CreateSerializationException("Failed to deserialize {0} as Color with name {1}", colorAsString, nodeName);
            }

            return Color.FromArgb(alpha, red, green, blue);
        }

        private static T ReflectionDeserializer<T>(string typeName, LibraryXmlDeserializationNode node) where T : ILibraryXmlSerializable
        {
            return LibraryXmlDeserializer.Deserialize<T>(node);
        }

        /// <summary>
        /// Decodes the XML escaping first, then parses with the type's own parser. The type's null
        /// value becomes null for reference types and throws for value types, so callers that cast
        /// to bool or int never see null.
        /// </summary>
        private static object DeserializeCore(string valueAsString, DataType valueType)
        {
            valueAsString = XmlStringConvert.Decode(valueAsString);
            object value = null;
            if (!valueType.StdfValueType.TryParseValue(valueAsString, out value))
            {
                throw CreateSerializationException("Failed to deserialize {0} as {1}", valueAsString, valueType.Name);
            }

            if (value == valueType.StdfValueType.NullValue)
            {
                if (valueType.RepresentationType.IsClass)
                {
                    value = null;
                }
                else
                {
                    throw CreateSerializationException("Failed to deserialize {0} as {1}. This type cannot be null.", valueAsString, valueType.Name);
                }
            }

            return value;
        }

        private int DeserializeIntegerAttribute(string nodeName)
        {
            return (int)DeserializeAttribute(nodeName, DataType.Integer);
        }

        private object DeserializeAttribute(string nodeName, DataType valueType)
        {
            // An absent attribute returns an empty string, so missing and empty are treated the
            // same.
            var attribute = this.navigator.GetAttribute(nodeName, string.Empty);
            if (string.IsNullOrEmpty(attribute))
            {
                throw CreateSerializationException("Failed to find attribute {0}", nodeName);
            }

            return DeserializeCore(attribute, valueType);
        }

        /// <summary>
        /// Returns a fresh clone so callers can move it without disturbing this node's navigator.
        /// </summary>
        private XPathNavigator GetOnlyChildWithThisName(string nodeName)
        {
            var node = this.navigator.Clone();
            if (!node.MoveToChild(nodeName, string.Empty))
            {
                throw CreateSerializationException("Failed to find node named {0}", nodeName);
            }

            return node;
        }
    }
}
