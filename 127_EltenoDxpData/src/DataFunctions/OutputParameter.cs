/*
 * Describes one output argument of a data function as an immutable set of name, display name,
 * description, parameter type and case-insensitive settings. Instances come either from a
 * persisted XML node or from the value constructor that OutputParameterBuilder.Build calls. Save
 * writes the same element names the XPath constructor reads, and both map Value/Column/Table to
 * and from Scalar/Vector/Matrix, so a saved parameter can be read back. Equals, GetHashCode,
 * ToString, AddDataHistoryInformation and AddToHashValueBuilder only read the fields, which never
 * change after construction.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#endregion

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// A semantic description of output arguments.
    /// </summary>
    [ApiVersion("3.1.0")]
    [PersistenceVersion(6, 0)]
    public sealed class OutputParameter
    {
        readonly string name;
        readonly string displayName;
        readonly string description;
        readonly ParameterType parameterType;
        /// <summary>
        /// Built once with InvariantCultureIgnoreCase, so keys such as "MimeType" and "mimetype"
        /// address the same entry.
        /// </summary>
        readonly ImmutableDictionary<string, string> settings;

        /// <summary>
        /// Reads the child elements that Save writes: Name, Description, DisplayName, ArgumentType
        /// and ImplementationSpecificInformation. Values are taken as stored; unlike the value
        /// constructor, an empty DisplayName is not replaced by the name here.
        /// </summary>
        internal OutputParameter(XPathNavigator rootNode)
        {
            XPathNavigator node = rootNode.SelectSingleNode("Name");
            this.name = node.Value;

            XPathNavigator descriptionNode = rootNode.SelectSingleNode("Description");
            this.description = descriptionNode.Value;

            XPathNavigator displayNameNode = rootNode.SelectSingleNode("DisplayName");
            this.displayName = displayNameNode.Value;

            XPathNavigator parameterTypeNode = rootNode.SelectSingleNode("ArgumentType");
            // This is the inverse of the switch in Save: Scalar gives Value, Vector gives Column
            // and Matrix gives Table. The match is case-sensitive, so any other text, "scalar"
            // included, throws InvalidOperationException.
            if (parameterTypeNode.Value == "Scalar")
                this.parameterType = ParameterType.Value;
            else if (parameterTypeNode.Value == "Vector")
                this.parameterType = ParameterType.Column;
            else if (parameterTypeNode.Value == "Matrix")
                this.parameterType = ParameterType.Table;
            else throw ExceptionHelper.InvalidOperation("Invalid argument type {0}.", parameterTypeNode.Value);

            var settingsBuilder = new ImmutableDictionaryBuilder<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Each child of an ImplementationSpecificInformation element becomes one setting, with
            // the element name as key and its text as value; for example,
            // <MimeType>text/plain</MimeType> gives MimeType → text/plain.
            foreach (XPathNavigator settingsFolderNode in rootNode.Select("ImplementationSpecificInformation"))
            {
                // An element with no children ends the whole loop rather than skipping to the next
                // match. Save writes exactly one such element, and it is empty when there are no
                // settings.
                if (settingsFolderNode.MoveToFirstChild() == false)
                    break;

                // MoveToFirstChild and MoveToNext move the navigator returned by Select itself,
                // walking the siblings in document order.
                do
                {
                    string key = settingsFolderNode.Name;
                    string value = settingsFolderNode.Value;
                    settingsBuilder.Add(key, value);
                } while (settingsFolderNode.MoveToNext());
            }

            this.settings = settingsBuilder.Build();
        }


        /// <summary>
        /// Used by OutputParameterBuilder.Build. The name must be non-empty and the type a defined
        /// enum value; a null display name or description becomes an empty string.
        /// </summary>
        internal OutputParameter(string name, string displayName, ParameterType parameterType, string description,
            IDictionary<string, string> settings)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateEnum("parameterType", typeof(ParameterType), parameterType);
            
            this.name = name;
            this.displayName = displayName ?? string.Empty;
            this.parameterType = parameterType;
            this.description = description ?? string.Empty;


            var settingsBuilder = new ImmutableDictionaryBuilder<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // A null settings argument gives an empty dictionary, so later code can enumerate and
            // count settings without a null check.
            if (settings != null)
            {
                settingsBuilder.AddRange(settings);
            }
            this.settings = settingsBuilder.Build();

            // Falls back to the name, so a builder with no DisplayName set yields DisplayName ==
            // Name; for example, name "result" with display name null gives DisplayName "result".
            if (string.IsNullOrEmpty(this.displayName))
                this.displayName = this.name;
        }

        /// <summary>
        /// The name of the output parameter. 
        /// Must match result name provided by the backend (a full match is expected not relying on the execution sandbox wrapper).
        /// </summary>
        public string Name
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the description of the output parameter.
        /// </summary>
        public string Description
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.description;
            }
        }

        /// <summary>
        /// Gets the parameter type of the output parameter.
        /// </summary>
        public ParameterType ParameterType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.parameterType;
            }
        }

        /// <summary>
        /// A collection that defines implementation specific information that can be useful in semantic evaluation or user interface contexts.
        /// Example is a key'value pair for a "mime type" which is a hint in distinguishing parameters that may differ only by content.
        /// </summary>
        public IDictionary<string, string> Settings
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.settings; 
            }
        }

        /// <summary>
        /// Gets the display name of the output parameter.
        /// </summary>
        public string DisplayName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.displayName;
            }
        }

        /// <summary>
        /// Determines whether the specified object has the same value as the current instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns>
        /// <see langword="true" /> if the specified object is an <see cref="OutputParameter"/> and is
        /// equal to the current instance; otherwise, <see langword="false" />.
        /// </returns>
        [ApiVersion("3.1.0")]
        public override bool Equals(object obj)
        {
            OutputParameter other = obj as OutputParameter;
            if (other == null)
                return false;

            // String != is ordinal and case-sensitive, so names differing only in case are
            // unequal.
            if (this.name != other.name)
                return false;
            if (this.displayName != other.displayName)
                return false;
            if (this.description != other.description)
                return false;
            if (this.parameterType != other.parameterType)
                return false;

            // Checking the count first keeps otherSettings[i] in range in the loop below.
            if (this.settings.Count != other.settings.Count)
                return false;

            // Settings are compared pair by pair in each dictionary's enumeration order, with
            // ordinal key comparison. Keys that the dictionary treats as the same, such as
            // "MimeType" and "mimetype", therefore still make the parameters unequal.
            List<KeyValuePair<string, string>> thisSettings = new List<KeyValuePair<string, string>>(this.settings);
            List<KeyValuePair<string, string>> otherSettings = new List<KeyValuePair<string, string>>(other.settings);

            for (int i = 0; i < this.settings.Count; i++)
            {
                if (thisSettings[i].Key != otherSettings[i].Key)
                    return false;
                if (thisSettings[i].Value != otherSettings[i].Value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for an object.
        /// </summary>
        /// <returns>
        /// An integer hash code for the object.
        /// </returns>
        [ApiVersion("3.1.0")]
        public override int GetHashCode()
        {
            // Mixes the same fields in the same order that Equals checks, including settings in
            // enumeration order, so equal instances produce equal hash codes. Each step is hash =
            // hash * 17 + part, starting from 37.
            int hashCode = 37;

            hashCode = hashCode * 17 + this.name.GetHashCodeOrdinal();
            hashCode = hashCode * 17 + this.displayName.GetHashCodeOrdinal();
            hashCode = hashCode * 17 + this.description.GetHashCodeOrdinal();
            hashCode = hashCode * 17 + this.parameterType.GetHashCode();
            foreach (KeyValuePair<string, string> keyValuePair in this.settings)
            {
                hashCode = hashCode * 17 + keyValuePair.Key.GetHashCodeOrdinal();
                hashCode = hashCode * 17 + keyValuePair.Value.GetHashCodeOrdinal();
            }

            return hashCode;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        [ApiVersion("3.1.0")]
        public override string ToString()
        {
            // For a Table parameter named r with no description and one setting, the result is
            // "OutputParameter { Name = r, ParameterType = Table, Description = , DisplayName = r,
            // ImplementationSpecific = MimeType:text/plain }". Each setting is followed by a
            // space, and the enum is appended by name.
            StringBuilder builder = new StringBuilder();

            builder.Append("OutputParameter {");

            builder.Append(" Name = ");
            builder.Append(this.name);

            builder.Append(", ParameterType = ");
            builder.Append(this.parameterType);

            builder.Append(", Description = ");
            builder.Append(this.description);

            builder.Append(", DisplayName = ");
            builder.Append(this.displayName);

            builder.Append(", ImplementationSpecific = ");

            foreach (KeyValuePair<string, string> keyValuePair in this.settings)
            {
                builder.Append(keyValuePair.Key);
                builder.Append(':');
                builder.Append(keyValuePair.Value);
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Writes labelled details from resource strings. The display name is added only when it
        /// differs ordinally from the name, the description only when it is non-empty and the
        /// settings only when there are any.
        /// </summary>
        internal void AddDataHistoryInformation(DataHistoryBuilder parameterBuilder)
        {
            parameterBuilder.AddDetail(Properties.Resources.DataTableHistory_Name, this.Name);
            if (Name.EqualsOrdinal(this.DisplayName) == false)
            {
                parameterBuilder.AddDetail(Properties.Resources.DisplayName, this.DisplayName);
            }

            // A value outside the three known types adds no Type detail.
            switch (this.ParameterType)
            {
                case ParameterType.Value:
                    parameterBuilder.AddDetail(Properties.Resources.DataTableHistory_Type, Properties.Resources.DataTableHistory_TypeValue);
                    break;

                case ParameterType.Column:
                    parameterBuilder.AddDetail(Properties.Resources.DataTableHistory_Type, Properties.Resources.DataTableHistory_TypeColumn);
                    break;

                case ParameterType.Table:
                    parameterBuilder.AddDetail(Properties.Resources.DataTableHistory_Type, Properties.Resources.DataTableHistory_TypeTable);
                    break;
            }

            if (string.IsNullOrEmpty(this.Description) == false)
            {
                parameterBuilder.AddPreformattedDetail(Properties.Resources.DataTableHistory_Description, this.Description);
            }

            if (this.Settings.Count > 0)
            {
                parameterBuilder.AddDetail(Properties.Resources.DataTableHistory_Settings, this.settings);
            }
        }

        /// <summary>
        /// Feeds the name, the type as its integer value, the display name, the description and
        /// then each setting's key and value into the builder. The order is fixed, so the same
        /// parameter always contributes the same sequence. Nulls are fed in as empty strings.
        /// </summary>
        internal void AddToHashValueBuilder(HashValueBuilder hashValueBuilder)
        {
            hashValueBuilder.Add(this.name);
            hashValueBuilder.Add((int) this.parameterType);
            hashValueBuilder.Add(this.displayName ?? string.Empty);
            hashValueBuilder.Add(this.description ?? string.Empty);

            foreach (KeyValuePair<string, string> keyValuePair in this.settings)
            {
                hashValueBuilder.Add(keyValuePair.Key ?? string.Empty);
                hashValueBuilder.Add(keyValuePair.Value ?? string.Empty);
            }
        }

        internal void Save(XmlDocument xmlDocument, XmlElement rootNode)
        {
            // The major and minor numbers come from the PersistenceVersion attribute on this
            // class, 6 and 0. They are written first, ahead of the data fields.
            var versionAttribute = PersistenceVersionAttribute.Get(this.GetType());
            AddIntegerField(xmlDocument, rootNode, "PersistenceVersionMajor", versionAttribute.MajorVersion);
            AddIntegerField(xmlDocument, rootNode, "PersistenceVersionMinor", versionAttribute.MinorVersion);

            AddStringField(xmlDocument, rootNode, "Name", this.name);
            AddStringField(xmlDocument, rootNode, "Description", this.description);
            AddStringField(xmlDocument, rootNode, "DisplayName", this.displayName);

            string argumentType;
            // Must stay the exact inverse of the mapping in the XPath constructor, or saved
            // parameters cannot be loaded.
            switch (this.parameterType)
            {
                case ParameterType.Value:
                    argumentType = "Scalar";
                    break;
                case ParameterType.Column:
                    argumentType = "Vector";
                    break;
                case ParameterType.Table:
                    argumentType = "Matrix";
                    break;
                default:
                    throw ExceptionHelper.InvalidOperation("Invalid argument type {0}.", this.parameterType);
            }
            AddStringField(xmlDocument, rootNode, "ArgumentType", argumentType);

            // Each settings key becomes a child element name, which the XPath constructor reads
            // back as the key. The container is appended even when there are no settings, so the
            // reader finds an empty element.
            var settingsFolderNode = xmlDocument.CreateElement(null, "ImplementationSpecificInformation", null);

            foreach (KeyValuePair<string, string> keyValuePair in this.settings)
            {
                AddStringField(xmlDocument, settingsFolderNode, keyValuePair.Key, keyValuePair.Value);
            }

            rootNode.AppendChild(settingsFolderNode);
        }

        static void AddIntegerField(XmlDocument xmlDocument, XmlNode rootNode, string nodeName, int value)
        {
            // Formats through the Integer data type's invariant formatter, so the text does not
            // depend on the current culture.
            AddStringField(xmlDocument, rootNode, nodeName, DataType.Integer.InvariantFormatter.Format(value));
        }

        /// <summary>
        /// Creates an unqualified element holding a single text node. Characters such as &lt; are
        /// escaped when the document is written, and XPath Value returns the original text on
        /// reading.
        /// </summary>
        static void AddStringField(XmlDocument xmlDocument, XmlNode rootNode, string nodeName, string value)
        {
            XmlElement element = xmlDocument.CreateElement(null, nodeName, null);
            XmlText text = xmlDocument.CreateTextNode(value);
            element.AppendChild(text);
            rootNode.AppendChild(element);
        }
    }
}
