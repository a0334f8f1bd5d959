using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    ///  Data table schema class that is used to describe the structure of data that also
    ///  contains all the columns.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataTableSchema : IXmlSerializableObject, INamedObject
    {
        /// <summary>
        /// The key that the data table schema attributes collection may contain to indicate a case insensitive collation.
        /// </summary>
        public const string CaseInsensitiveCollationAttributeName = "CaseInsensitiveCollation";

        /// <summary>
        /// The key that the data table schema attributes collection will contain if the DataTable is a custom query
        /// </summary>
        public const string IsCustomQueryAttributeName = "IsCustomQuery";

        /// <summary>
        /// The key that the data table schema attributes collection may contain to indicate the custom query.
        /// </summary>
        public const string CustomQueryAttributeName = "CustomQuery";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether this data table supports relations or not.
        /// </summary>
        public const string SupportsRelationsAttributeName = "SupportsRelations";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether this data table supports primary key or not.
        /// </summary>
        public const string SupportsPrimaryKeyAttributeName = "SupportsPrimaryKey";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether this data table supports customizing the definition from the UI.
        /// </summary>
        public const string SupportsCustomDefinitionAttributeName = "SupportsCustomDefinition";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether this data table supports using on demand loading or not.
        /// </summary>
        public const string SupportsOnDemandAttributeName = "SupportsOnDemand";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether the data table definition was initiated and defined by the user.
        /// </summary>
        public const string IsUserDefinedAttributeName = "IsUserDefined";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate whether this data table uses users and groups.
        /// </summary>
        public const string UseUsersAndGroupsAttributeName = "UseUsersAndGroups";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate in which sub-group this data table should belong.
        /// </summary>
        public const string GroupAttributeName = "Group";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate what the display name of the table should be in the user interface.
        /// </summary>
        public const string TableDisplayNameAttributeName = "TableDisplayName";

        /// <summary>
        /// The attribute name to use in the Attributes collection to indicate the approval stamp for the query.
        /// </summary>
        internal const string CustomQueryApprovalAttributeName = "CustomQueryApproved";

        /// <summary>
        /// The XML local name that the <see cref="DataTableSchema"/> use when serialized into XML.
        /// </summary>
        public const string XmlLocalName = "DataTableSchema";
        private const string PromptDefinitionsXml = "PromptDefinitionsXml";

        private readonly ReadOnlyAttributes attributes;

        private readonly DataColumnSchemaCollection columns;
        private readonly DataHierarchySchemaCollection hierarchies;
        private readonly ReadOnlyCollection<DataTableConstraintSchema> constraints;

        private readonly string name;
        private readonly string displayName;

        private readonly AllowedImportModes allowedImportModes;

        private readonly DataTableNamedParameterCollection namedParameters;

        /// <summary>
        /// Constructor for DataTableSchema.
        /// </summary>
        public DataTableSchema(string name, string displayName, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, IEnumerable<DataHierarchySchema> hierarchies, IEnumerable<DataTableConstraintSchema> constraints)
            : this(name, displayName, attributes, columns, hierarchies, constraints, Array.Empty<DataTableNamedParameter>())
        {
        }

        /// <summary>
        /// Constructor for DataTableSchema.
        /// </summary>
        public DataTableSchema(string name, string displayName, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, IEnumerable<DataHierarchySchema> hierarchies, IEnumerable<DataTableConstraintSchema> constraints, IEnumerable<DataTableNamedParameter> parameters)
            : this(name, displayName, AllowedImportModes.All, attributes, columns, hierarchies, constraints, parameters)
        {
        }

        /// <summary>
        /// Constructor for DataTableSchema.
        /// </summary>
        public DataTableSchema(string name, string displayName, AllowedImportModes allowedImportModes, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, IEnumerable<DataHierarchySchema> hierarchies, IEnumerable<DataTableConstraintSchema> constraints)
            : this(name, displayName, allowedImportModes, attributes, columns, hierarchies, constraints, Array.Empty<DataTableNamedParameter>())
        {
        }

        /// <summary>
        /// Constructor for DataTableSchema.
        /// </summary>
        public DataTableSchema(string name, string displayName, AllowedImportModes allowedImportModes, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, IEnumerable<DataHierarchySchema> hierarchies, IEnumerable<DataTableConstraintSchema> constraints, IEnumerable<DataTableNamedParameter> parameters)
        {
            this.name = name;
            this.displayName = displayName;
            this.allowedImportModes = allowedImportModes;
            this.attributes = new ReadOnlyAttributes(attributes);
            this.columns = new DataColumnSchemaCollection(columns);
            this.hierarchies = new DataHierarchySchemaCollection(hierarchies);
            this.constraints = new List<DataTableConstraintSchema>(constraints).AsReadOnly();
            namedParameters = new DataTableNamedParameterCollection(parameters);
            // The public constructors always start with an empty prompt list; only the internal
            // overload and the XML constructor fill it.
            PromptDefinitions = new List<PromptDefinition>().AsReadOnly();
        }

        internal DataTableSchema(string name, string displayName, AllowedImportModes allowedImportModes, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, IEnumerable<DataHierarchySchema> hierarchies, IEnumerable<DataTableConstraintSchema> constraints, IEnumerable<DataTableNamedParameter> parameters, IEnumerable<PromptDefinition> promptDefinitions) :
            this(name, displayName, allowedImportModes, attributes, columns,
                hierarchies, constraints, parameters)
        {
            this.PromptDefinitions = new List<PromptDefinition>(promptDefinitions).AsReadOnly();
        }

        internal DataTableSchema(XmlElement element)
        {
            this.name = element.ReadAttribute("Name");
            this.displayName = element.ReadAttribute("DisplayName");
            // A missing AllowedImportModes element reads as All, the same default the public
            // constructors use.
            this.allowedImportModes = element.ReadElementEnum("AllowedImportModes", AllowedImportModes.All);

            // Columns are registered in the context before hierarchies and constraints are read,
            // because both look columns up by name through it; reading them first would find no
            // columns.
            DataTableSchemaDeserializationContext context = new DataTableSchemaDeserializationContext();

            List<DataColumnSchema> columns = new List<DataColumnSchema>();
            foreach (XmlElement child in element.SelectElements("Columns/DataColumnSchema"))
            {
                DataColumnSchema column = new DataColumnSchema(child);
                columns.Add(column);
                // The context's Add throws on a duplicate column name, so two columns with the
                // same name stop deserialization.
                context.Add(column);
            }
            this.columns = new DataColumnSchemaCollection(columns);

            List<DataHierarchySchema> hierarchies = new List<DataHierarchySchema>();
            foreach (XmlElement child in element.SelectElements("Hierarchies/DataHierarchySchema"))
            {
                hierarchies.Add(new DataHierarchySchema(child, context));
            }
            this.hierarchies = new DataHierarchySchemaCollection(hierarchies);

            List<DataTableConstraintSchema> constraints = new List<DataTableConstraintSchema>();
            foreach (XmlElement child in element.SelectElements("Constraints/DataTableConstraintSchema"))
            {
                constraints.Add(new DataTableConstraintSchema(child, context));
            }
            this.constraints = constraints.AsReadOnly();

            var attributes = element.ReadStringDictionary("Attributes/Attribute");

            string customQuery;
            string knownSha1;
            // When a stored custom query carries an approval stamp, the stamp is passed through
            // TryConvertApprovalBasedOnSha1 with the query text, table name, script type and
            // licensed feature before the attributes become read-only, and the returned value
            // replaces the stored stamp.
            if (attributes != null && attributes.TryGetValue(CustomQueryAttributeName, out customQuery) && attributes.TryGetValue(CustomQueryApprovalAttributeName, out knownSha1))
                attributes[CustomQueryApprovalAttributeName] = ApprovalStamp.TryConvertApprovalBasedOnSha1(knownSha1,
                    customQuery, name, ScriptTrustService.ScriptType.CustomQuery.ToString(),
                    LicensedFeatures.CustomQuery);
            this.attributes = new ReadOnlyAttributes(attributes);

            List<DataTableNamedParameter> parameters = new List<DataTableNamedParameter>();
            foreach (XmlElement child in element.SelectElements("NamedParameters/DataTableNamedParameter"))
                parameters.Add(new DataTableNamedParameter(child));
            namedParameters = new DataTableNamedParameterCollection(parameters);

            // This path must match the PromptDefinitionsXml element name that WriteToXml uses.
            IEnumerable<PromptDefinition> promptDefinitions = element.SelectElements("PromptDefinitionsXml/PromptDefinition").Select(ch => new PromptDefinition(ch));
            this.PromptDefinitions = new List<PromptDefinition>(promptDefinitions).AsReadOnly();
        }

        /// <summary>
        /// Returns all the allowed reader modes for this data view schema.
        /// </summary>
        public AllowedImportModes AllowedImportModes
        {
            get { return this.allowedImportModes; }
        }

        /// <summary>
        /// Gets a read-only dictionary containing additional data described by the creator of the data table schema.
        /// </summary>
        public IDictionary<string, string> Attributes
        {
            get { return this.attributes; }
        }

        /// <summary>
        /// Gets a value indicating whether the table schema has the IsCustomQuery attribute
        /// </summary>
        public bool IsCustomQuery
        {
            get { return GetBoolAttribute(IsCustomQueryAttributeName, false); }
        }

        /// <summary>
        /// Gets a value indicating whether the table schema has the UseUsersAndGroups attribute
        /// </summary>
        public bool UseUsersAndGroups
        {
            get { return GetBoolAttribute(UseUsersAndGroupsAttributeName, false); }
        }

        /// <summary>
        ///  Gets a value indicating whether the table supports relations to other tables, based on this tables primary key.
        /// </summary>
        public bool SupportsRelations
        {
            // SupportsRelations, SupportsPrimaryKey and SupportsOnDemand default to true when the
            // attribute is absent, while the other flags default to false.
            get { return GetBoolAttribute(SupportsRelationsAttributeName, true); }
        }

        /// <summary>
        /// Gets a value indicating whether the table supports primary key or not.
        /// </summary>
        public bool SupportsPrimaryKey
        {
            get { return GetBoolAttribute(SupportsPrimaryKeyAttributeName, true); }
        }

        /// <summary>
        /// Gets a value indicating whether the table supports on demand loading or not.
        /// </summary>
        public bool SupportsOnDemand
        {
            get { return GetBoolAttribute(SupportsOnDemandAttributeName, true); }
        }

        /// <summary>
        /// Gets a value indicating whether the table supports customizing the definition from the UI or not.
        /// </summary>
        public bool SupportsCustomDefinition
        {
            get { return GetBoolAttribute(SupportsCustomDefinitionAttributeName, false); }
        }

        /// <summary>
        /// Gets a value indicating whether the table definition was initiated and defined by the user.
        /// </summary>
        public bool IsUserDefined
        {
            get { return GetBoolAttribute(IsUserDefinedAttributeName, false); }
        }

        /// <summary>
        /// Gets a string containing the CustomQuery contained in the attributes.
        /// </summary>
        public string CustomQuery
        {
            get
            {
                string customQuery;
                if (!this.attributes.TryGetValue(CustomQueryAttributeName, out customQuery))
                    return null;

                return customQuery;
            }
        }

        /// <summary>
        /// Gets a value indicating if the table schema has the HasCaseInsensitiveCollation attribute.
        /// </summary>
        public bool HasCaseInsensitiveCollation
        {
            get { return GetBoolAttribute(CaseInsensitiveCollationAttributeName, false); }
        }

        /// <summary>
        /// Gets the name of the group that this data table should be organized under.
        /// </summary>
        public string Group
        {
            get
            {
                string value;
                if (this.attributes.TryGetValue(GroupAttributeName, out value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the name to use when displayin this data table in the user interface.
        /// </summary>
        public string TableDisplayName
        {
            get
            {
                string value;
                if (this.attributes.TryGetValue(TableDisplayNameAttributeName, out value))
                {
                    return value;
                }
                // Falls back to the schema's own display name when no TableDisplayName attribute
                // is present.
                return this.displayName;
            }
        }

        /// <summary>
        /// Gets a collection containing all the columns in the data table schema.
        /// </summary>
        public DataColumnSchemaCollection Columns
        {
            get { return this.columns; }
        }

        /// <summary>
        /// Gets a collection containing all the hierarchies in the data table schema.
        /// </summary>
        public DataHierarchySchemaCollection Hierarchies
        {
            get { return this.hierarchies; }
        }

        /// <summary>
        /// Gets a list of constraints for this table.
        /// </summary>
        public ReadOnlyCollection<DataTableConstraintSchema> Constraints
        {
            get { return this.constraints; }
        }

        /// <summary>
        /// The name of the schema
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// The display name of the schema
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
        }

        /// <summary>
        /// The qualified display name which has the following syntax: Group.DisplayName
        /// </summary>
        public string QualifiedDisplayName
        {
            get
            {
                string value;
                if (this.attributes.TryGetValue(TableDisplayNameAttributeName, out value))
                {
                    // Group and the display name attribute are joined with a dot, and empty parts
                    // are dropped, so Group "Sales" with name "Orders" gives "Sales.Orders" and no
                    // group gives "Orders"; without the attribute the plain display name is
                    // returned even when a group is set.
                    return string.Join(".", new[] { Group, value }.Where(p => !string.IsNullOrEmpty(p)));
                }
                return this.displayName;
            }
        }

        /// <summary>
        /// Gets the passthru parameters.
        /// </summary>
        public DataTableNamedParameterCollection NamedParameters
        {
            get { return namedParameters; }
        }

        /// <summary>
        /// Gets the approval stamp which corresponds to a DataTableSchema's custom query, or null if there is none.
        /// </summary>
        public string CustomQueryApprovedStamp
        {
            get
            {
                string stamp;
                if (this.attributes.TryGetValue(CustomQueryApprovalAttributeName, out stamp))
                {
                    return stamp;
                }
                return null;
            }
        }

        internal IEnumerable<PromptDefinition> PromptDefinitions { get; private set; }

        /// <summary>
        /// Serializes to XML
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeIfNotNullOrEmpty("Name", this.name);
            writer.WriteAttributeIfNotNullOrEmpty("DisplayName", this.displayName);
            // AllowedImportModes is always written as an element, even when it is All.
            writer.WriteElementString("AllowedImportModes", this.allowedImportModes.ToString());
            writer.WriteElement("Columns", this.columns);
            writer.WriteElement("Hierarchies", this.hierarchies);
            writer.WriteElement("Constraints", this.constraints);
            writer.WriteStringDictionary("Attributes", "Attribute", this.attributes);
            writer.WriteElement("NamedParameters", this.namedParameters);
            writer.WriteElement(PromptDefinitionsXml, this.PromptDefinitions);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns true if any column or hierarchy has a default member that is different from the all member
        /// </summary>
        public bool IsAnyDefaultMemberNotTheAllMember()
        {
            if (Columns.Any(c => DefaultDifferentFromAll(c.Attributes)))
            {
                return true;
            }
            return Hierarchies.Any(hierarchy => DefaultDifferentFromAll(hierarchy.Attributes));
        }

        private static bool DefaultDifferentFromAll(IDictionary<string, string> attributes)
        {
            string defaultMember;
            string allMember;
            // Only a column or hierarchy carrying both attributes with different values counts; a
            // missing ALLMEMBER means no difference. The comparison is ordinal and case-sensitive.
            if (attributes.TryGetValue("DEFAULTMEMBER", out defaultMember))
            {
                if (attributes.TryGetValue("ALLMEMBER", out allMember))
                {
                    if (defaultMember != allMember)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a <see cref="MutableDataTableSchema"/> that is a deep clone of this <see cref="DataTableSchema"/>.
        /// </summary>
        /// <returns>A <see cref="MutableDataTableSchema"/> that is a deep clone of this <see cref="DataTableSchema"/></returns>
        public MutableDataTableSchema AsMutable()
        {
            MutableDataTableSchema result = new MutableDataTableSchema(this.name, this.displayName)
            {
                AllowedImportModes = this.allowedImportModes
            };

            foreach (DataColumnSchema column in this.columns)
                result.Columns.Add(column.AsMutable());

            // Constraints are copied after columns so that they can bind to the new mutable
            // columns instead of the immutable ones.
            foreach (DataTableConstraintSchema constraint in constraints)
                result.Constraints.Add(constraint.AsMutable(result.Columns));

            foreach (DataHierarchySchema hierarchy in this.hierarchies)
                result.Hierarchies.Add(hierarchy.AsMutable(result));

            foreach (KeyValuePair<string, string> attribute in this.attributes)
                result.Attributes.Add(attribute.Key, attribute.Value);

            foreach (DataTableNamedParameter parameter in this.namedParameters)
                result.NamedParameters.Add(parameter.AsMutable());

            foreach (MutablePromptDefinition promptDefinition in PromptDefinitions.Select(p => p.AsMutable()))
                result.PromptDefinitions.Add(promptDefinition);

            return result;
        }

        /// <summary>
        /// Creates a new empty table data view schema.
        /// </summary>
        internal static DataTableSchema CreateEmpty()
        {
            return new DataTableSchema("EmptySchema", "EmptySchema", new Dictionary<string, string>(),
                new List<DataColumnSchema>(), new List<DataHierarchySchema>(), new List<DataTableConstraintSchema>(),
                new List<DataTableNamedParameter>());
        }

        /// <summary>
        /// Any present value other than "True" in any casing counts as false, so "1" or "yes" turns
        /// a default-true flag off.
        /// </summary>
        private bool GetBoolAttribute(string attributeName, bool defaultValue)
        {
            string attributeValue;
            if (attributes.TryGetValue(attributeName, out attributeValue))
                return attributeValue.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            return defaultValue;
        }
    }
}
