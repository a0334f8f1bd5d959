using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// A immutable prompt value.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class PromptValue
    {
        internal const string PromptValueXml = "PromptValue";
        internal const string DisplayNameJsonTag = "displayValue";
        internal const string InvariantDisplayNameJsonTag = "invariantDisplayValue";
        internal const string ValueJsonTag = "value";

        private const string DisplayNameXml = "DisplayName";
        private const string ValueXml = "Value";
        private const string InvariantDisplayNameXml = "InvariantDisplayName";
        private const string PathXml = "Path";
        private const string PathValueXml = "PathValue";

        private readonly object value;
        private readonly IReadOnlyList<string> path;
        private readonly string displayName;
        private readonly string invariantDisplayName;

        /// <summary>
        /// Throws when path is null. Value and the display names may be null.
        /// </summary>
        internal PromptValue(object value, IEnumerable<string> path, string displayName, string invariantDisplayName)
        {
            Robustness.ValidateArgumentNotNull("path", path);

            this.value = value;
            this.path = path.ToList().AsReadOnly();
            this.displayName = displayName;
            this.invariantDisplayName = invariantDisplayName;
        }


        /// <summary>
        /// Reads a PromptValue element. A missing Value child leaves value null. More than one
        /// Value child throws because of SingleOrDefault.
        /// </summary>
        internal PromptValue(XmlElement element, DataValueType valueType)
        {
            displayName = element.ReadElementString(DisplayNameXml, null);

            var valueElement = element.SelectElements(ValueXml).SingleOrDefault();
            if (valueElement != null)
            {
                value = valueType.Accept(new InvariantPromptValueParser(valueElement.InnerText));
            }
            
            invariantDisplayName = element.ReadElementString(InvariantDisplayNameXml, null);
            path = element.SelectElements("Path/" + PathValueXml).Select(pathElement => pathElement.InnerText).ToList();
        }


        /// <summary>
        /// Returns the value.
        /// </summary>
        public object Value => value;

        /// <summary>
        /// Returns path of prompt value.
        /// </summary>
        public IReadOnlyList<string> Path => path;

        /// <summary>
        /// Returns the display name.
        /// </summary>
        public string DisplayName => displayName;

        /// <summary>
        /// Returns the invariant display name.
        /// </summary>
        public string InvariantDisplayName => invariantDisplayName; 

        /// <summary>
        /// Writes the prompt value to XML.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        /// <param name="type">The value type of the prompt.</param>
        public void WriteToXml(XmlWriter writer, DataValueType type)
        {
            // A bare Value element is written before the PromptValue element, so older readers
            // that look at Values/Value still find the selection. Newer readers ignore it.
            PromptDefinition.SerializeLegacyValues(writer, value);

            writer.WriteStartElement(PromptValueXml);
            writer.WriteElementStringEncoded(DisplayNameXml, displayName);
            writer.WriteElementStringEncoded(InvariantDisplayNameXml, invariantDisplayName);
            // A null value writes no Value element, which the reader turns back into null.
            if (value != null)
            {
                var formatter = new InvariantPromptValueFormatter(value);
                var str = type.Accept(formatter);
                writer.WriteElementString(ValueXml, str);
            }
            writer.WriteStartElement(PathXml);
            foreach (var pathValue in path)
            {
                writer.WriteElementString(PathValueXml, pathValue);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #region Equality implementation

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            // Only the value is hashed, which fits with Equals, since equal instances always have
            // equal values.
            return Value != null ? Value.GetHashCode() : 0;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as PromptValue);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PromptValue" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="PromptValue" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="PromptValue" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PromptValue other)
        {
            // Equality compares the value and the path only. The display names are ignored.
            if (other == null)
                return false;
            if (other == this)
                return true;
            if (!Equals(value, other.value))
                return false;
            // The constructors always set path, so the null branches matter only if path is null.
            if (path != null && other.path != null)
                return path.SequenceEqual(other.path);
            return path == null && other.path == null;
        }

        #endregion

        internal JsonBundle ToJson()
        {
            var json = new JsonBundle();
            // DateTime is turned into an invariant string for JSON. Every other value is written
            // as it is.
            var date = value as DateTime?;
            if (date != null)
            {
                json[ValueJsonTag] =  DataValueType.DateTime.Accept(new InvariantPromptValueFormatter(date));
            }
            else
            {
                json[ValueJsonTag] =  value;
            }
            json["path"] = path;
            json[DisplayNameJsonTag] = displayName;
            json[InvariantDisplayNameJsonTag] = invariantDisplayName;
            return json;
        }

        internal MutablePromptValue AsMutable()
        {
            var mutablePromptValue = new MutablePromptValue();
            foreach (var value in path)
            {
                mutablePromptValue.Path.Add(value);
            }
            mutablePromptValue.DisplayName = displayName;
            mutablePromptValue.Value = value;
            mutablePromptValue.InvariantDisplayName = invariantDisplayName;
            return mutablePromptValue;
        }
    }
}
