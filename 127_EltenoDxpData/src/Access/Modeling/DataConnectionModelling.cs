using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Immutable modelling part of a connection: table selection, adapter schema, user relations,
    /// virtual join views and custom queries.
    /// </summary>
    internal class DataConnectionModelling : XmlSerializableObject
    {
        public const string XmlLocalName = "DataConnectionModelling";

        private readonly ImmutableList<DataAccessRelation> userDefinedRelations;
        private readonly TableIdentityCollection tableSelection;
        private readonly AdapterDataSchema adapterDataSchema;
        private readonly ImmutableList<VirtualJoinView> virtualJoinViews;
        private readonly ImmutableList<DataTableSchema> customQueries;

        public DataConnectionModelling(TableIdentityCollection? tableSelection, AdapterDataSchema adapterDataSchema, ImmutableList<DataAccessRelation> userDefinedRelations, ImmutableList<VirtualJoinView> virtualJoinViews, ImmutableList<DataTableSchema> customQueries)
        {
            // A null selection is accepted and stored as is, despite the non-nullable field.
            this.tableSelection = tableSelection!;
            this.adapterDataSchema = adapterDataSchema;
            this.userDefinedRelations = userDefinedRelations;
            this.virtualJoinViews = virtualJoinViews;
            this.customQueries = customQueries;
        }

        public DataConnectionModelling(XmlElement element, DataAdapterFactory? factory, DataAdapterTypeIdentifier typeIdentifier, bool supportsIterativeSchemaLoading)
        {
            // Adapters that load schema iteratively do not persist a table selection, so any
            // stored TableSelection element is ignored and an empty one is created.
            if (supportsIterativeSchemaLoading)
            {
                this.tableSelection = new TableIdentityCollection(null, typeIdentifier);
            }
            else
            {
                XmlElement? tableSelectionNode = element.SelectSingleNode("TableSelection") as XmlElement;
                this.tableSelection = new TableIdentityCollection(tableSelectionNode!, factory, typeIdentifier);
            }

            var adapterDataSchemaNode = element.SelectSingleNode("AdapterDataSchema") as XmlElement;
            this.adapterDataSchema = new AdapterDataSchema(adapterDataSchemaNode!, factory);
            // A missing list container gives an empty list rather than null.
            this.userDefinedRelations = DeserializeListOf(element, "UserDefinedRelations/Relation", c => new DataAccessRelation(c));
            this.virtualJoinViews = DeserializeListOf(element, "VirtualJoinViews/VirtualJoinView", c => new VirtualJoinView(c));
            this.customQueries = DeserializeListOf(element, "CustomQueries/DataTableSchema", c => new DataTableSchema(c));

            // SBDF files previous to version 3.10 of DPX are using the PromptFilterCollection to serialize the modeling.
            // In version 3.12 there were a change in how SBDF files store this. In that version the prompt filter
            // collection where removed in favor of a view based prompting structure. This include that adapters
            // that before had the prompts in variables now has this on the view level. To handle this, we check
            // if the adapter supports VirtualJoin, and the data connection has a single view. In that case these
            // legacy variables are added to this view on load.
            if (factory is not null)
            {
                var legacyNamedValues = factory.GetLegacyNamedParameters(this.adapterDataSchema);
                // Legacy parameters are moved onto the view only when there is exactly one view;
                // with zero or several views there is no single target, so they are dropped.
                if (legacyNamedValues.Count > 0 && this.virtualJoinViews.Count == 1)
                {
                    var builder = new VirtualJoinViewBuilder(this.virtualJoinViews[0]);
                    builder.NamedParameterValues.AddRange(legacyNamedValues);
                    // The list is rebuilt with the one updated view, because the views and the
                    // list are immutable.
                    this.virtualJoinViews = new ImmutableList<VirtualJoinView>(new[] { builder.Build() });
                }
            }
        }

        public ImmutableList<DataAccessRelation> UserDefinedRelations
        {
            get { return this.userDefinedRelations; }
        }

        public TableIdentityCollection TableSelection
        {
            get { return this.tableSelection; }
        }

        public AdapterDataSchema AdapterDataSchema
        {
            get { return this.adapterDataSchema; }
        }

        public ImmutableList<VirtualJoinView> VirtualJoinViews
        {
            get { return this.virtualJoinViews; }
        }

        public ImmutableList<DataTableSchema> CustomQueries
        {
            get { return this.customQueries; }
        }

        /// <summary>
        /// Build this <see cref="DataConnectionModelling"/> extended datasource.
        /// </summary>
        /// <returns></returns>
        public DataSchema? BuildExtendedSchema()
        {
            return ManagedDataConnectionLink.BuildExtendedDataSchema(this.AdapterDataSchema.DataSchema,
                this.UserDefinedRelations, this.CustomQueries);
        }

        /// <summary>
        /// Write this <see cref="DataConnectionModelling"/> to xml.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to write to.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            // Child order must match the element names the XML constructor selects; relations,
            // views and custom queries go inside wrapper elements.
            this.tableSelection.WriteToXml(writer);
            this.adapterDataSchema.WriteToXml(writer);
            writer.WriteElement("UserDefinedRelations", this.userDefinedRelations);
            writer.WriteElement("VirtualJoinViews", this.virtualJoinViews);
            writer.WriteElement("CustomQueries", this.customQueries);
            writer.WriteEndElement();
        }

        // Note that futher deserialization are done through constructors for the individual types.
        // The reason is that those types has a lot of required components that need to be unmarshalled and finialized.
        // The DataConnection gathers that work.
        private static ImmutableList<T> DeserializeListOf<T>(XmlElement element, string elementPath, System.Func<XmlElement, T> creator)
        {
            // The path selects matching elements in document order, and each one is built by its
            // type's own constructor.
            return new ImmutableList<T>(element.SelectElements(elementPath).Select(creator));
        }
    }
}
