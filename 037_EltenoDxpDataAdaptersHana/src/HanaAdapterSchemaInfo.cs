namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Xml;

    /// <summary>
    /// Adapter-specific part of the adapter schema (embedded in <see cref="T:IDataAdapter" />).
    /// </summary>
    /// <remarks>
    /// Defines an alternative name for each table in the LogicalData-based schema that we need to store explicitly.
    /// </remarks>
    internal class HanaAdapterSchemaInfo : AdapterSchemaInfo
    {
        /// <summary>
        /// Attribute name shared with the metadata classes, so it is internal rather than private.
        /// </summary>
        internal const string AnalyticViewAttributeName = "IsAnalyticView";
        
        private const string VersionLocalName = "Version";
        /// <summary>
        /// Attribute on the Version element; the element and attribute both use the name "Version".
        /// </summary>
        private const string VersionLeapNumberAttributeName = "Version";
        
        private const string InformationViewsLocalName = "InformationViews";
        private const string RelationalDataLocalName = "RelationalDataItems";
        
        /// <summary>
        /// Keyed by EltenoName; adding an entry with a name already present replaces the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<string, HanaInformationViewMetadata> informationViews =
            new Dictionary<string, HanaInformationViewMetadata>();
        private readonly Dictionary<string, HanaRelationalDataMetadata> relationalDataMap =
            new Dictionary<string, HanaRelationalDataMetadata>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAdapterSchemaInfo"/> class. 
        /// </summary>
        /// <param name="tableMapping">A dictionary from invariantUniqueName to (schemaName, tableName).</param>
        public HanaAdapterSchemaInfo(Dictionary<string, Tuple<string, string>> tableMapping)
        {
            this.TableMapping = tableMapping;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAdapterSchemaInfo"/> class.
        /// </summary>
        public HanaAdapterSchemaInfo()
        {
            this.TableMapping = new Dictionary<string, Tuple<string, string>>();
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAdapterSchemaInfo"/> class with serialized data.
        /// </summary>
        /// <param name="element">The Xml element that is the root of the serialized data.</param>
        public HanaAdapterSchemaInfo(XmlElement element)
        {
            // Documents written without a Version element read as version 0, while WriteToXmlCore
            // always writes version 2.
            var versionElement = element.SelectSingleNode(VersionLocalName) as XmlElement;

            // A present but non-numeric Version attribute makes int.Parse throw, so construction
            // fails.
            this.VersionNumber = versionElement != null ? int.Parse(versionElement.GetAttribute(VersionLeapNumberAttributeName), CultureInfo.InvariantCulture) : 0;

            this.TableMapping = new Dictionary<string, Tuple<string, string>>();

            foreach (var mapping in element.SelectElements("Mapping/Entry"))
            {
                string uniqueName = mapping.GetAttribute("InvariantUniqueName");
                string schema = mapping.GetAttribute("SchemaName");
                string table = mapping.GetAttribute("TableName");
                // Add, not the indexer: a repeated InvariantUniqueName in the XML throws, unlike
                // AddMapping, which overwrites.
                this.TableMapping.Add(uniqueName, new Tuple<string, string>(schema, table));
            }

            // The paths here must match the element names that WriteToXmlCore writes.
            foreach (var informationView in element.SelectElements("InformationViews/InformationView"))
            {
                HanaInformationViewMetadata hanaInformationViewMetada = new HanaInformationViewMetadata(informationView);

                this.Add(hanaInformationViewMetada);
            }

            // Relational items go into a separate map, so the same name may appear both as an
            // information view and as relational data.
            foreach (var relationalData in element.SelectElements("RelationalDataItems/RelationalData"))
            {
                HanaRelationalDataMetadata hanaRelationalDataMetada = new HanaRelationalDataMetadata(relationalData);

                this.Add(hanaRelationalDataMetada);
            }
        }

        /// <summary>
        /// Gets a dictionary from uniqueTableName to (schemaName, tableName). This dictionary is also used for views,
        /// which have a 'table name'.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> TableMapping
        {
            get;
        }

        /// <summary>
        /// Only set when reading XML; the in-memory constructors leave it at 0.
        /// </summary>
        public int VersionNumber
        {
            get;
        }

        /// <summary>
        /// A live view of the dictionary's values, not a copy; it changes as items are added.
        /// </summary>
        internal ICollection<HanaInformationViewMetadata> InformationViews
        {
            get
            {
                return this.informationViews.Values;
            }
        }

        internal ICollection<HanaRelationalDataMetadata> RelationalDataItems
        {
            get
            {
                return this.relationalDataMap.Values;
            }
        }

        /// <summary>
        /// Adds a mapping from a uniqueTableName to schemaName and tableName.
        /// </summary>
        /// <param name="uniqueTableName">The invariant unique table name.</param>
        /// <param name="schemaName">The schema name.</param>
        /// <param name="tableName">The table name.</param>
        public void AddMapping(string uniqueTableName, string schemaName, string tableName)
        {
            // Overwrites any existing entry for the same unique name instead of throwing.
            this.TableMapping[uniqueTableName] = new Tuple<string, string>(schemaName, tableName);
        }

        public void Add(HanaInformationViewMetadata informationView)
        {
            this.informationViews[informationView.EltenoName] = informationView;
        }

        public void Add(HanaRelationalDataMetadata relationalData)
        {
            this.relationalDataMap[relationalData.EltenoName] = relationalData;
        }

        /// <summary>
        /// Information views take priority: relational data is consulted only if no view has this
        /// name. Returns null when neither has it.
        /// </summary>
        public AbstractHanaMetadata LookupMetadata(string eltenoTableName)
        {
            AbstractHanaMetadata metadata = this.LookupInformationView(eltenoTableName);
            if (metadata == null)
            {
                metadata = this.LookupRelationalData(eltenoTableName);
            }

            return metadata;
        }

        /// <summary>
        /// Writes this object to the specified XML <see cref="T:TextWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="T:XmlWriter" />.</param>
        /// <remarks>The caller is responsible for wrapping the call in proper XML.</remarks>
        public override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(VersionLocalName);
            // Always written as 2; the constructor reads it back into VersionNumber.
            writer.WriteAttributeString(VersionLeapNumberAttributeName, "2");
            writer.WriteEndElement();
            
            // Entries are written in dictionary order, which the reader does not depend on.
            writer.WriteStartElement("Mapping");

            foreach (var kvp in this.TableMapping)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("InvariantUniqueName", kvp.Key);
                writer.WriteAttributeString("SchemaName", kvp.Value.Item1);
                writer.WriteAttributeString("TableName", kvp.Value.Item2);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // The Mapping, InformationViews and RelationalDataItems wrappers are written even when
            // empty, so the reader's paths simply match nothing.
            writer.WriteStartElement(InformationViewsLocalName);
            foreach (var informationView in this.informationViews.Values)
            {
                informationView.WriteToXml(writer);
            }

            writer.WriteEndElement();

            writer.WriteStartElement(RelationalDataLocalName);
            foreach (var relationalData in this.relationalDataMap.Values)
            {
                relationalData.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }
        
        private HanaInformationViewMetadata LookupInformationView(string eltenoTableName)
        {
            HanaInformationViewMetadata informationView;
            if (!this.informationViews.TryGetValue(eltenoTableName, out informationView))
            {
                return null;
            }

            return informationView;
        }

        private HanaRelationalDataMetadata LookupRelationalData(string eltenoTableName)
        {
            HanaRelationalDataMetadata relationalData;
            if (!this.relationalDataMap.TryGetValue(eltenoTableName, out relationalData))
            {
                return null;
            }

            return relationalData;
        }
    }
}
