/*
 * Describes one script parameter as an immutable value and converts it to and from two stored
 * forms: an XML element written by Write and read back by the internal constructor, and .NET
 * serialization through ISerializable and the private constructor. Both forms store the type by
 * its Name and rebuild it with ScriptParameterType.GetInstance, and both keep name and description
 * as strings. Equality compares all three values, while the hash uses only name and type name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.Scripting
{
    /// <summary>
    /// A named, typed parameter of a script, with a description. Immutable.
    /// </summary>
    [Serializable]
    [PersistenceVersion(1, 0)]
    [ApiVersion("3.3.0")]
    public sealed class ScriptParameter : ISerializable
    {
        private readonly string name;
        private readonly ScriptParameterType type;
        private readonly string description;

        /// <summary>
        /// Creates a parameter.
        /// </summary>
        [ApiVersion("3.3.0")]
        public ScriptParameter(string name, ScriptParameterType type, string description)
        {
            Robustness.ValidateArgumentNotNull(nameof(name), name);
            Robustness.ValidateArgumentNotNull(nameof(type), type);
            this.name = name;
            this.type = type;
            // A null description is stored as an empty string, so Description is never null for
            // parameters made here and Equals can compare it with plain string equality.
            this.description = description ?? string.Empty;
        }

        /// <summary>
        /// Reads a parameter from the element <see cref="Write"/> wrote.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ScriptParameter(XmlElement xmlElement)
        {
            Robustness.ValidateArgumentNotNull(nameof(xmlElement), xmlElement);
            // GetAttribute returns an empty string, not null, when the attribute is missing; name
            // and description go through XmlStringConvert.Decode, the reverse of the Encode calls
            // in Write.
            name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));
            type = ScriptParameterType.GetInstance(xmlElement.GetAttribute("Type"));
            // A missing Description element gives an empty description, matching what the public
            // constructor does for null.
            XmlElement descriptionElement = xmlElement["Description"];
            description = descriptionElement == null ? string.Empty : XmlStringConvert.Decode(descriptionElement.InnerText);
        }

        private ScriptParameter(SerializationInfo info, StreamingContext context)
        {
            // These keys must match those written by GetObjectData.
            name = info.GetString("Name");
            type = ScriptParameterType.GetInstance(info.GetString("Type"));
            description = info.GetString("Description");
        }

        /// <summary>
        /// Gets the name of the parameter, by which the script reads it.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        [ApiVersion("3.3.0")]
        public ScriptParameterType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the description of the parameter.
        /// </summary>
        [ApiVersion("3.3.0")]
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Writes the parameter as a ScriptParameter element.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ScriptParameter");
            xmlWriter.WriteAttributeString("Name", XmlStringConvert.Encode(name));
            xmlWriter.WriteAttributeString("Type", type.Name);
            // The Description element is always written, even when empty, so reading it back
            // always takes the element branch of the XML constructor.
            xmlWriter.WriteElementString("Description", XmlStringConvert.Encode(description));
            xmlWriter.WriteEndElement();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var other = obj as ScriptParameter;
            return other != null && name == other.name && type == other.type && description == other.description;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Description is left out, so parameters that differ only in description get the same
            // hash code.
            return StringComparer.Ordinal.GetHashCode(name) ^ StringComparer.Ordinal.GetHashCode(type.Name);
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", name);
            info.AddValue("Type", type.Name);
            info.AddValue("Description", description);
        }
    }
}
