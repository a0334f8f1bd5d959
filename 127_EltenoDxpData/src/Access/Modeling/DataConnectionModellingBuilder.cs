/*
 * Converts a DataConnectionModelling into editable parts and back again. The copy constructor
 * turns each relation and each view into its own builder, copies the custom queries into a new
 * list and makes the adapter schema mutable. The second constructor starts empty for a given
 * adapter type. Build reverses this by building every relation and view and wrapping the results
 * in immutable lists. SetCustomModeling and CreateAdapterDataModeling exchange the schema and the
 * views with an AdapterDataModeling, which leaves relations, custom queries and the table
 * selection untouched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Mutable builder for <see cref="DataConnectionModelling"/>.
    /// </summary>
    internal class DataConnectionModellingBuilder
    {
        /// <summary>
        /// This is set only in the constructors and reused by Build for the
        /// TableIdentityCollection, so a builder keeps the adapter type it started with.
        /// </summary>
        private readonly DataAdapterTypeIdentifier typeId;

        private readonly List<DataAccessRelationBuilder> relationBuilders;
        private readonly List<VirtualJoinViewBuilder> virtualJoinViewBuilders;
        private readonly List<DataTableSchema> customQueries;

        private MutableAdapterDataSchema adapterDataSchema;
        /// <summary>
        /// Null means there is no explicit table selection. The type-id constructor starts with
        /// null, and Build passes the value unchanged to TableIdentityCollection.
        /// </summary>
        private ReadOnlyCollection<TableIdentity>? tableSelection;

        /// <summary>
        /// Creates an instance of the class from the given <see cref="DataConnectionModelling"/>.
        /// </summary>
        /// <param name="dataConnectionModelling">A data connection modelling object.</param>
        public DataConnectionModellingBuilder(DataConnectionModelling dataConnectionModelling)
        {
            this.typeId = dataConnectionModelling.TableSelection.DataAdapterTypeIdentifier;
            this.tableSelection = dataConnectionModelling.TableSelection.Tables;
            this.adapterDataSchema = dataConnectionModelling.AdapterDataSchema.AsMutable();
            // A new list is used so that adding or removing queries through CustomQueries does not
            // alter the source modelling's list.
            this.customQueries = new List<DataTableSchema>(dataConnectionModelling.CustomQueries);

            // Each relation and each view gets its own builder so it can be edited on its own;
            // Build later calls Build on every one of them.
            this.relationBuilders = dataConnectionModelling.UserDefinedRelations.Select(udr => new DataAccessRelationBuilder(udr)).ToList();
            this.virtualJoinViewBuilders = dataConnectionModelling.VirtualJoinViews.Select(vjv => new VirtualJoinViewBuilder(vjv)).ToList();
        }

        public DataConnectionModellingBuilder(DataAdapterTypeIdentifier typeId)
        {
            this.typeId = typeId;
            this.tableSelection = null;
            this.adapterDataSchema = new MutableAdapterDataSchema();

            this.relationBuilders = new List<DataAccessRelationBuilder>();
            this.virtualJoinViewBuilders = new List<VirtualJoinViewBuilder>();
            this.customQueries = new List<DataTableSchema>();
        }

        public MutableAdapterDataSchema AdapterDataSchema
        {
            get { return this.adapterDataSchema; }
            // The setter replaces the whole schema, which is what SetCustomModeling does.
            set { this.adapterDataSchema = value; }
        }

        public List<DataTableSchema> CustomQueries
        {
            get { return this.customQueries; }
        }

        public ReadOnlyCollection<TableIdentity>? TableSelection
        {
            get { return this.tableSelection; }
            set { this.tableSelection = value; }
        }

        /// <summary>
        /// There is no setter, so callers change the contents of this list rather than replace it.
        /// </summary>
        public List<DataAccessRelationBuilder> RelationBuilders
        {
            get { return this.relationBuilders; }
        }

        public List<VirtualJoinViewBuilder> VirtualJoinViewBuilders
        {
            get { return this.virtualJoinViewBuilders; }
        }

        /// <summary>
        /// Sets the custom modeling only for the modeling parts belonging to <see cref="AdapterDataModeling"/>.
        /// Such as <see cref="AdapterDataSchema"/> and <see cref="VirtualJoinViewBuilders"/>.
        /// This indirectly affects the available schema for this builder.
        /// </summary>
        /// <param name="adapterModeling"></param>
        public void SetCustomModeling(AdapterDataModeling adapterModeling)
        {
            this.AdapterDataSchema = adapterModeling.AdapterDataSchema.AsMutable();
            // Existing views are replaced, not merged. For example, with three view builders
            // present and one view in adapterModeling, only one builder remains afterwards.
            this.VirtualJoinViewBuilders.Clear();
            this.VirtualJoinViewBuilders.AddRange(adapterModeling.Views.Select(v =>
            {
                // The view Id is copied so the rebuilt view keeps its identity. Prompt definitions
                // are converted to mutable form so they can be edited through the builder.
                VirtualJoinViewBuilder viewBuilder = new VirtualJoinViewBuilder(v.TableName, v.DisplayName, null) { Id = v.Id };
                viewBuilder.PromptDefinitions.AddRange(v.PromptDefinitions.Select(p => p.AsMutable()));
                viewBuilder.AllowedImportModes = v.AllowedImportModes;
                return viewBuilder;
            }));
        }

        /// <summary>
        /// Create a <see cref="AdapterDataModeling"/> from this builder.
        /// The <see cref="AdapterDataModeling"/> can be used to serialize the modeling (<see cref="AdapterDataSchema"/>) and all
        /// <see cref="AdapterViewModeling"/> into another package or modeling parent.
        /// </summary>
        public AdapterDataModeling CreateAdapterDataModeling()
        {
            // This is the reverse of the mapping in SetCustomModeling: the view builder's Name
            // becomes DisplayName, and BaseTableName becomes TableName.
            var dataModelingBuilder = new MutableAdapterDataModeling
            {
                AdapterDataSchema = this.AdapterDataSchema.AsImmutable()
            };

            foreach (VirtualJoinViewBuilder viewBuilder in this.VirtualJoinViewBuilders)
            {
                MutableAdapterViewModeling viewModeling = new MutableAdapterViewModeling
                {
                    Id = viewBuilder.Id,
                    AllowedImportModes = viewBuilder.AllowedImportModes,
                    DisplayName = viewBuilder.Name,
                    TableName = viewBuilder.BaseTableName
                };
                foreach (MutablePromptDefinition mutablePromptDefinition in viewBuilder.PromptDefinitions)
                {
                    // The builder's own mutable prompt definitions are added as they are, without
                    // building new ones.
                    viewModeling.PromptDefinitions.Add(mutablePromptDefinition);
                }

                dataModelingBuilder.Views.Add(viewModeling);
            }

            return dataModelingBuilder.AsImmutable();
        }

        /// <summary>
        /// Build an immutable <see cref="DataConnectionModelling"/>.
        /// </summary>
        public DataConnectionModelling Build()
        {
            // Select is deferred, so the Build calls on the builders run only when these sequences
            // are consumed by the constructor call below.
            IEnumerable<DataAccessRelation> relations = this.RelationBuilders.Select(rb => rb.Build());
            IEnumerable<VirtualJoinView> immutableViews = this.VirtualJoinViewBuilders.Select(vjvb => vjvb.Build());

            return new DataConnectionModelling(new TableIdentityCollection(this.tableSelection, this.typeId), this.AdapterDataSchema.AsImmutable(),
                new ImmutableList<DataAccessRelation>(relations),
                new ImmutableList<VirtualJoinView>(immutableViews),
                new ImmutableList<DataTableSchema>(this.customQueries));
        }
    }
}
