using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents an input parameter for a published data function.
    /// </summary>
    [ApiVersion("3.1.0")]
    [PersistenceVersion(6, 0)]
    public sealed partial class InputParameter
    {
        #region Private members

        /// <summary>
        /// The name of the parameter.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// The parameter type.
        /// </summary>
        private readonly ParameterType parameterType;

        /// <summary>
        /// The display name of the parameter, i.e. the name the one configuring the data function on the server will see.
        /// </summary>
        private readonly string displayName;

        /// <summary>
        /// The description of the parameter.
        /// </summary>
        private readonly string description;

        /// <summary>
        /// Indicates if the input is optional or not.
        /// </summary>
        private readonly bool optional;

        /// <summary>
        /// The settings for the parameter.
        /// </summary>
        private readonly ImmutableDictionary<string, string> settings;

        /// <summary>
        /// The allowed types of the parameter.
        /// </summary>
        private readonly ImmutableDictionary<DataType, bool> allowedDataTypes;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an <see cref="InputParameter"/> instance from the given xml data.
        /// </summary>
        /// <param name="rootNode">The xml root node.</param>
        /// <param name="libraryEntryRedirector">The library entry redirector.</param>
        internal InputParameter(XPathNavigator rootNode, LibraryEntryRedirector libraryEntryRedirector)
        {
            XPathNavigator nameNode = rootNode.SelectSingleNode("Name");
            this.name = nameNode.Value;

            XPathNavigator descriptionNode = rootNode.SelectSingleNode("Description");
            this.description = descriptionNode.Value;

            XPathNavigator displayNameNode = rootNode.SelectSingleNode("DisplayName");
            this.displayName = displayNameNode.Value;

            XPathNavigator isOptionalNode = rootNode.SelectSingleNode("IsOptional");
            // Any text other than "true" in any casing, including an empty node, reads as not
            // optional. A missing node throws, as do missing Name, Description or DisplayName
            // nodes.
            this.optional = isOptionalNode.Value.Equals("true", StringComparison.OrdinalIgnoreCase);

            XPathNavigator argTypeNode = rootNode.SelectSingleNode("ArgumentType");
            // The names compared here are case-sensitive and must match those written in Save:
            // Scalar maps to Value, Vector to Column and Matrix to Table.
            if (argTypeNode.Value == "Scalar")
            {
                this.parameterType = ParameterType.Value;
            }
            else if (argTypeNode.Value == "Vector")
            {
                this.parameterType = ParameterType.Column;
            }
            else if (argTypeNode.Value == "Matrix")
            {
                this.parameterType = ParameterType.Table;
            }
            else
            {
                throw ExceptionHelper.InvalidOperation("Invalid parameter type {0}.", argTypeNode.Value);
            }

            ImmutableDictionaryBuilder<string, string> settingsBuilder =
                new ImmutableDictionaryBuilder<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Only the first ImplementationSpecificInformation element with children is read: an
            // empty one ends the loop with break, so later elements are skipped, not merely the
            // empty one.
            foreach (XPathNavigator settnginsNode in
                rootNode.Select("ImplementationSpecificInformation"))
            {
                if (!settnginsNode.MoveToFirstChild())
                {
                    break;
                }

                do
                {
                    string key = settnginsNode.Name;
                    // Setting values pass through the redirector on load, so a loaded parameter
                    // can hold different setting text than the XML did; settings that are merely
                    // constructed are never redirected.
                    string value = libraryEntryRedirector.RedirectIdentifiersInText(settnginsNode.Value);
                    // A duplicate key, including one that differs only in case, reaches the
                    // builder unchecked, since the dictionary compares keys ignoring case.
                    settingsBuilder.Add(key, value);
                }
                while (settnginsNode.MoveToNext());
            }

            this.settings = settingsBuilder.Build();

            ImmutableDictionaryBuilder<DataType, bool> allowedDataTypesBuilder =
                new ImmutableDictionaryBuilder<DataType, bool>();
            foreach (XPathNavigator dataTypeNode in
                rootNode.Select("AllowedTypes/DataType"))
            {
                // An empty AllowedTypes list loads as an empty dictionary, which the class reads
                // as every data type being allowed, not none.
                allowedDataTypesBuilder.Add(DataType.FromName(dataTypeNode.Value), true);
            }

            this.allowedDataTypes = allowedDataTypesBuilder.Build();
        }

        /// <summary>
        /// Creates a new <see cref="InputParameter"/> instance using the provided parameters.
        /// </summary>
        /// <param name="name">The name of the new <see cref="InputParameter"/> instance.</param>
        /// <param name="displayName">The display name of the parameter, i.e. the name the one configuring the data function on the server will see.</param>
        /// <param name="parameterType">The type of parameter used by the new <see cref="InputParameter"/> instance.</param>
        /// <param name="description">The description of the new <see cref="InputParameter"/> instance.</param>
        /// <param name="optional">A boolean that toggles if this parameter is optional or not.</param>
        /// <param name="settings"> The custom settings to be used for the new <see cref="InputParameter"/> instance.</param>
        /// <param name="allowedDataTypes">A list of data types that are allowed for this parameter.</param>
        internal InputParameter(string name, string displayName, ParameterType parameterType, string description, bool optional, IDictionary<string, string> settings, IEnumerable<DataType> allowedDataTypes)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateEnum("parameterType", typeof(ParameterType), parameterType);

            this.name = name;
            this.displayName = displayName ?? string.Empty;
            this.parameterType = parameterType;
            this.description = description ?? string.Empty;
            this.optional = optional;

            ImmutableDictionaryBuilder<string, string> settingsBuilder =
                new ImmutableDictionaryBuilder<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (settings != null)
            {
                settingsBuilder.AddRange(settings);
            }

            this.settings = settingsBuilder.Build();

            // Duplicate data types collapse into one key here, so passing the same type twice
            // equals passing it once.
            IDictionary<DataType, bool> dataTypeHash = new Dictionary<DataType, bool>();
            if (allowedDataTypes != null)
            {
                foreach (DataType dataType in allowedDataTypes)
                {
                    dataTypeHash[dataType] = true;
                }
            }

            this.allowedDataTypes = new ImmutableDictionary<DataType, bool>(dataTypeHash);

            // The fallback runs after the null-to-empty step, so both a null and an empty display
            // name become the name.
            if (string.IsNullOrEmpty(this.displayName))
            {
                this.displayName = name;
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the name of the parameter.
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
        /// Gets the description of the parameter.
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
        /// Gets the type of parameter.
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
        /// Gets the settings for the parameter.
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
        /// Gets the display name of the parameter, i.e. the name the one configuring the data function on the server will see.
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
        /// Gets a boolean that indicates if this parameter is optional or not.
        /// </summary>
        public bool IsOptional
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.optional;
            }
        }

        /// <summary>
        /// Gets a list of data types that are allowed for this parameter.
        /// </summary>
        public IList<DataType> AllowedDataTypes
        {
            [ApiVersion("3.1.0")]
            get
            {
                List<DataType> tempTypes = new List<DataType>();
                // An empty set means no restriction, so the full list of available types is
                // returned. The list is a fresh copy each time, so changing it has no effect on
                // the parameter.
                if (this.allowedDataTypes.Count == 0)
                {
                    tempTypes.AddRange(DataType.AvailableDataTypes);
                }
                else
                {
                    tempTypes.AddRange(this.allowedDataTypes.Keys);
                }

                return tempTypes;
            }
        }

        #endregion

        /// <summary>
        /// Gets a boolean indicating whether the specified data type is allowed for this parameter.
        /// </summary>
        /// <param name="dataType">Data type to check.</param>
        [ApiVersion("3.1.0")]
        public bool IsAllowedDataType(DataType dataType)
        {
            // With no restriction recorded every type passes, in line with AllowedDataTypes.
            if (this.allowedDataTypes.Count == 0)
            {
                return true;
            }

            return this.allowedDataTypes.ContainsKey(dataType);
        }

        #region Public methods

        /// <summary>
        /// Determines whether the specified InputParameter object represents the same data function input parameter as the current InputParameter object.
        /// </summary>
        /// <param name="obj">The InputParameter object that is to be compared with the current InputParameter object.</param>
        /// <returns>A boolean indicating whether or not the two data function input parameters are the same.</returns>
        [ApiVersion("3.1.0")]
        public override bool Equals(object obj)
        {
            InputParameter compare = obj as InputParameter;
            if (compare == null)
            {
                return false;
            }

            if (this.name != compare.name)
            {
                return false;
            }

            if (this.displayName != compare.displayName)
            {
                return false;
            }

            if (this.description != compare.description)
            {
                return false;
            }

            if (this.parameterType != compare.parameterType)
            {
                return false;
            }

            // Settings and allowed types are compared by position in enumeration order, not as
            // sets. Two parameters holding the same entries in a different order therefore compare
            // unequal, and GetHashCode also folds them in order.
            if (this.settings.Count != compare.settings.Count)
            {
                return false;
            }

            if (this.optional != compare.optional)
            {
                return false;
            }

            List<KeyValuePair<string, string>> settings =
                new List<KeyValuePair<string, string>>(this.settings);
            List<KeyValuePair<string, string>> compareSettings =
                new List<KeyValuePair<string, string>>(compare.settings);
            for (int i = 0; i < this.settings.Count; i++)
            {
                if (settings[i].Key != compareSettings[i].Key)
                {
                    return false;
                }

                if (settings[i].Value != compareSettings[i].Value)
                {
                    return false;
                }
            }

            if (this.allowedDataTypes.Count != compare.allowedDataTypes.Count)
            {
                return false;
            }

            List<DataType> dataTypes = new List<DataType>(this.allowedDataTypes.Keys);
            List<DataType> compareDataTypes = new List<DataType>(compare.allowedDataTypes.Keys);
            // Data types are matched by reference, so this relies on each data type being a single
            // shared instance.
            for (int i = 0; i < this.allowedDataTypes.Count; i++)
            {
                if (!ReferenceEquals(dataTypes[i], compareDataTypes[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the hash code for the data function input parameter.
        /// </summary>
        /// <returns>The hash code for the data function input parameter.</returns>
        [ApiVersion("3.1.0")]
        public override int GetHashCode()
        {
            // Each step multiplies by 17 and adds the next hash; int overflow wraps silently in
            // the default unchecked context. The fields and their order match those compared in
            // Equals, so equal parameters get equal hashes.
            int hash = 37;
            hash = (hash * 17) + this.name.GetHashCodeOrdinal();
            hash = (hash * 17) + this.displayName.GetHashCodeOrdinal();
            hash = (hash * 17) + this.description.GetHashCodeOrdinal();
            hash = (hash * 17) + this.parameterType.GetHashCode();
            hash = (hash * 17) + this.optional.GetHashCode();
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                hash = (hash * 17) + pair.Key.GetHashCodeOrdinal();
                hash = (hash * 17) + pair.Value.GetHashCodeOrdinal();
            }

            foreach (DataType dataType in this.allowedDataTypes.Keys)
            {
                hash = (hash * 17) + dataType.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Returns a text description of the input parameter.
        /// </summary>
        /// <returns>The input parameter as a string.</returns>
        [ApiVersion("3.1.0")]
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("InputParameter {");
            output.Append(" Name = ");
            output.Append(this.name);
            output.Append(", ParameterType = ");
            output.Append(this.parameterType);
            output.Append(", Description = ");
            output.Append(this.description);
            output.Append(", DisplayName = ");
            output.Append(this.displayName);
            output.Append(", Optional = ");
            output.Append(this.optional);
            output.Append(", AllowedDataTypes = ");
            foreach (DataType dataType in this.allowedDataTypes.Keys)
            {
                output.Append(dataType);
                output.Append(' ');
            }

            output.Append(", Settings = ");
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                output.Append(pair.Key);
                output.Append(':');
                output.Append(pair.Value);
                output.Append(' ');
            }

            output.Append('}');
            return output.ToString();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Gets all the columns in the given collection that has a data type that is allowed by this parameter.
        /// </summary>
        /// <param name="columns">The collection to get the allowed columns from.</param>
        /// <returns>Collection of columns that is allowed by this parameter.</returns>
        internal IEnumerable<DataColumn> GetAllowedDataColumns(IEnumerable<DataColumn> columns)
        {
            return columns.Where(column => IsAllowedDataType(column.DataType));
        }

        /// <summary>
        /// Gets a list of the allowed types of input handlers, for this parameter.
        /// </summary>
        /// <param name="isNewDocument">Is this a new document or not.</param>
        /// <param name="onlyExternalTables">True if only external table handlers are to be allowed.</param>
        /// <param name="supportsProperties">Does the function definition support properties as input (properties includes document properties, and on analytic documents, data table and column properties)? This is the default for Analytics DXP data functions, and false for Information DXP data functions.</param>
        /// <param name="supportsTableAndColumnProperties">Does the function definition support data table and column properties as input? This is only relevant if the DXP context can display document, data table and column properties in the client, which is the default for Analytics DXP. It does not apply to Information DXP as that context can only display document properties.</param>
        /// <returns>An enumerable of allowed input handler types.</returns>
        internal IEnumerable<DataFunctionInputType> GetAllowedInputHandlerTypes(bool isNewDocument, bool onlyExternalTables, bool supportsProperties = true, bool supportsTableAndColumnProperties = true)
        {
            switch (this.ParameterType)
            {
                case ParameterType.Value: // Scalar parameter.

                    // A literal value is offered only when at least one allowed type is simple.
                    // With no restriction this is true whenever any available type is simple.
                    if (AllowedDataTypes.Any(dt => dt.IsSimple))
                    {
                        yield return DataFunctionInputType.Value;
                    }

                    if (supportsProperties)
                    {
                        yield return DataFunctionInputType.DocumentProperty;
                        // Table and column properties need an existing analysis with data tables,
                        // so they are left out for new documents or external-only tables, and
                        // wherever the context cannot show them.
                        if (!isNewDocument && !onlyExternalTables && supportsTableAndColumnProperties)
                        {
                            yield return DataFunctionInputType.DataTableProperty;
                            yield return DataFunctionInputType.ColumnProperty;
                        }
                    }

                    break;
                case ParameterType.Column: // Column parameter.
                    if (!isNewDocument && !onlyExternalTables)
                    {
                        yield return DataFunctionInputType.Column;
                    }

                    break;
                case ParameterType.Table: // Table parameter.
                    if (!isNewDocument && !onlyExternalTables)
                    {
                        // A whole table is offered only when the parameter accepts every available
                        // type; otherwise only column selection and column search are offered.
                        if (FunctionDefinitionModel.AvailableDataTypes.All(this.IsAllowedDataType))
                        {
                            yield return DataFunctionInputType.Table;
                        }

                        yield return DataFunctionInputType.Columns;
                        yield return DataFunctionInputType.ColumnSearch;
                    }

                    break;
                default:
                    throw new EnumNotImplementedException<ParameterType>(this.ParameterType);
            }

            // Expressions and the None choice follow the per-type options, so None is always last
            // and is offered for every parameter type.
            if (!isNewDocument && !onlyExternalTables)
            {
                yield return DataFunctionInputType.Expression;
            }

            yield return DataFunctionInputType.None;
        }

        /// <summary>
        /// Adds the information about this parameter to the given history builder.
        /// </summary>
        /// <param name="parameterBuilder">Builder.</param>
        internal void AddDataHistoryInformation(DataHistoryBuilder parameterBuilder)
        {
            parameterBuilder.AddDetail(Resources.DataTableHistory_Name, Name);
            // The display name is recorded only when it differs ordinally from the name, which it
            // does not after the constructor's fallback.
            if (!Name.EqualsOrdinal(DisplayName))
            {
                parameterBuilder.AddDetail(Resources.DisplayName, DisplayName);
            }

            switch (this.ParameterType)
            {
                case ParameterType.Value:
                    parameterBuilder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_TypeValue);
                    break;
                case ParameterType.Column:
                    parameterBuilder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_TypeColumn);
                    break;
                case ParameterType.Table:
                    parameterBuilder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_TypeTable);
                    break;
            }

            if (!string.IsNullOrEmpty(this.Description))
            {
                parameterBuilder.AddPreformattedDetail(Resources.DataTableHistory_Description, Description);
            }

            parameterBuilder.AddDetail(Resources.DataTableHistory_Required, IsOptional ? Resources.No : Resources.Yes);

            ImmutableListBuilder<string> tempTypes = new ImmutableListBuilder<string>();
            // An empty set is recorded as "All", in line with IsAllowedDataType treating it as no
            // restriction.
            if (this.allowedDataTypes.Count == 0)
            {
                tempTypes.Add(Resources.DataTableHistory_All);
            }
            else
            {
                foreach (DataType dataType in this.allowedDataTypes.Keys)
                {
                    tempTypes.Add(dataType.Name);
                }
            }

            parameterBuilder.AddDetail(Resources.DataTableHistory_AllowedDataTypes, tempTypes.Build());

            if (this.Settings.Count > 0)
            {
                parameterBuilder.AddDetail(Resources.DataTableHistory_Settings, this.settings);
            }
        }

        /// <summary>
        /// Adds values to the hash value.
        /// </summary>
        /// <param name="hashValueBuilder">A hash value builder.</param>
        internal void AddToHashValueBuilder(HashValueBuilder hashValueBuilder)
        {
            // The field order here feeds the hash, so reordering these calls changes every hash
            // value computed from a parameter.
            hashValueBuilder.Add(this.name);
            hashValueBuilder.Add((int)this.parameterType);
            hashValueBuilder.Add(this.displayName ?? string.Empty);
            hashValueBuilder.Add(this.description ?? string.Empty);
            hashValueBuilder.Add(this.optional);

            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                hashValueBuilder.Add(pair.Key ?? string.Empty);
                hashValueBuilder.Add(pair.Value ?? string.Empty);
            }

            foreach (DataType dataType in this.allowedDataTypes.Keys)
            {
                hashValueBuilder.Add(dataType.Name);
            }
        }

        /// <summary>
        /// Saves the input parameter to the current XML document.
        /// </summary>
        /// <param name="xmlDocument">The document object.</param>
        /// <param name="rootNode">The XML node to save the input parameter to.</param>
        internal void Save(XmlDocument xmlDocument, XmlElement rootNode)
        {
            // The persistence version is written first, ahead of the fields; the XML reader shown
            // ignores these two elements.
            PersistenceVersionAttribute versionAttribute = PersistenceVersionAttribute.Get(this.GetType());
            AddIntegerField(xmlDocument, rootNode, "PersistenceVersionMajor", versionAttribute.MajorVersion);
            AddIntegerField(xmlDocument, rootNode, "PersistenceVersionMinor", versionAttribute.MinorVersion);

            AddStringField(xmlDocument, rootNode, "Name", this.name);
            AddStringField(xmlDocument, rootNode, "Description", this.description);
            AddStringField(xmlDocument, rootNode, "DisplayName", this.displayName);
            AddStringField(xmlDocument, rootNode, "IsOptional", this.IsOptional ? "true" : "false");
            // The type names must stay in sync with the XML reader, which is case-sensitive.
            string argumentType;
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
            // Settings are written as child elements named by their keys and read back by element
            // name, so a key that is not a valid XML name fails here; the XML reader also treats
            // every child of this element as a setting.
            XmlElement settingsElement = xmlDocument.CreateElement(null, "ImplementationSpecificInformation", null);
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                AddStringField(xmlDocument, settingsElement, pair.Key, pair.Value);
            }

            rootNode.AppendChild(settingsElement);
            XmlElement settable = xmlDocument.CreateElement(null, "AllowedTypes", null);
            foreach (DataType dataType in this.allowedDataTypes.Keys)
            {
                AddStringField(xmlDocument, settable, "DataType", dataType.Name);
            }

            rootNode.AppendChild(settable);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A helper function that adds an integer value to the xml document.
        /// </summary>
        /// <param name="xmlDocument">The document.</param>
        /// <param name="rootNode">The node.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="value">The value.</param>
        private static void AddIntegerField(XmlDocument xmlDocument, XmlNode rootNode, string nodeName, int value)
        {
            AddStringField(xmlDocument, rootNode, nodeName, DataType.Integer.InvariantFormatter.Format(value));
        }

        /// <summary>
        /// A helper function that adds a string value to the xml document.
        /// </summary>
        /// <param name="xmlDocument">The document.</param>
        /// <param name="rootNode">The node.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="value">The value.</param>
        private static void AddStringField(XmlDocument xmlDocument, XmlNode rootNode, string nodeName, string value)
        {
            XmlElement newElement = xmlDocument.CreateElement(null, nodeName, null);
            XmlText textElement = xmlDocument.CreateTextNode(value);
            newElement.AppendChild(textElement);
            rootNode.AppendChild(newElement);
        }
        #endregion
    }
}
