/*
 * Represents a source hierarchy column whose data comes straight from a HierarchyColumnProducer,
 * so it reports itself as a source column and not a derived one. The producer is held as a
 * read-only property that is written and read back through serialization. Its column name is the
 * key for two lookups: one through the owning DataTable's producer for metadata and one through
 * the held producer for the materialized core column. Metadata, hierarchy, backup properties and
 * the core column all come from these lookups, which throw when the name is not found.
 * Partial-hierarchy operations are rejected because IsPartialHierarchy is false, and the core
 * column is recomputed when the producer's Columns or the owning DataColumn's Name changes.
 */
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data
{

    /// <summary>
    /// Data hierarchy source column container.
    /// </summary>
    [Serializable]
    [PersistenceVersion(11, minorVersion: 0)]
    [DoNotUseOutsideAssembly]
    sealed internal class SourceHierarchyImpl
        : DataColumnImpl,
        IHierarchyColumnImpl
    {
        /// <summary>
        /// Adds no public property names of its own; it only passes on the inherited DataColumnImpl
        /// names, and the protected constructor keeps it from being instantiated.
        /// </summary>
        public abstract new class PropertyNames : DataColumnImpl.PropertyNames
        {
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Keeps the producer's property name private to this class so it is not exposed with the
        /// public column property names.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName HierarchyColumnProducer =
                CreatePropertyName("HierarchyColumnProducer");
        }

        #region Overrides

        /// <summary>
        /// The default property overrides;
        /// </summary>
        static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

        /// <summary>
        /// Set once in either constructor; it supplies the column name, expression, producer and
        /// level details used below.
        /// </summary>
        readonly HierarchyColumnProducer hierarchyColumnProducer;

        /// <summary>
        /// Constructor
        /// </summary>
        public SourceHierarchyImpl(HierarchyColumnProducer columnProducer)
        {
            // Registers the producer as a read-only property and assigns the field through the out
            // parameter, so the field and the property hold the same producer.
            CreateReadOnlyProperty(PrivatePropertyNames.HierarchyColumnProducer,
                columnProducer, out hierarchyColumnProducer);
        }

        /// <summary>
        /// Reads the producer back under the same property name that GetObjectData writes, after
        /// the base class has restored its own state.
        /// </summary>
        private SourceHierarchyImpl(SerializationInfo info,
          StreamingContext context)
          : base(info, context)
        {
            DeserializeReadOnlyProperty(
                info,
                context,
                PrivatePropertyNames.HierarchyColumnProducer,
                out hierarchyColumnProducer);
        }

        public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
        {
            // Double dispatch: the visitor's overload for SourceHierarchyImpl handles this column.
            return visitor.Visit(this);
        }

        /// <inherit />
        public IDataHierarchyMetaData MetaData
        {
            // Comes from the metadata column lookup, so it throws when the table's producer has no
            // column with this name.
            get { return GetMetadataHierarchyColumn().ImplementationHierarchy; }
        }

        /// <inherit />
        public CxxDataHierarchyImpl CxxDataHierarchyImpl
        {
            get { return ImplementationHierarchy; }
        }

        /// <inherit />
        public bool IsPartialHierarchy
        {
            // Always false, which is why the partial-hierarchy operations below throw or do
            // nothing.
            get { return false; }
        }

        /// <inherit />
        public string Expression
        {
            get { return this.hierarchyColumnProducer.Expression; }
        }

        /// <summary>
        /// Key for both column lookups, in GetMetadataHierarchyColumn and
        /// GetMaterializedHierarchyColumn.
        /// </summary>
        internal override string ColumnProducerColumnName
        {
            get { return hierarchyColumnProducer.Name; }
        }

        internal override bool IsDerivedColumn
        {
            get { return false; }
        }

        internal override bool IsSourceColumn
        {
            get { return true; }
        }

        internal override DataColumnProducer Producer
        {
            get { return hierarchyColumnProducer; }
        }

        internal override CxxDataColumn ImplementationColumn
        {
            // No implementation column exists here; hierarchy data is reached through
            // ImplementationHierarchy instead.
            get { return null; }
        }

        public void EnqueueJobsToFetchMissingSubHierarchies(IList<HierarchyNodeId> nodeIds)
        {
            // An empty list is accepted and does nothing, while any non-empty list throws.
            if (nodeIds.Count > 0)
            {
                throw new InvalidOperationException("Attempt to enqueue jobs to fetch missing sub hierarchies on a SourceHierarchyImpl");
            }
        }

        public void AddPartialHierarchyForests(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedForests)
        {
            throw new InvalidOperationException("Attempt to add partial hierarchy forests on a SourceHierarchyImpl");
        }

        public ViewHandle QueryForNodes(List<object> path)
        {
            throw new InvalidOperationException("Attempt to query for nodes on a SourceHierarchyImpl");
        }

        public void FetchMissingSubHierarchiesOnApplicationThread(HierarchyNodeId nodeId)
        {
            throw new InvalidOperationException("Attempt to fetch missing sub hierarchies on a SourceHierarchyImpl");
        }

        /// <summary>
        /// Unlike the other partial-hierarchy operations, this one returns quietly without
        /// throwing.
        /// </summary>
        public void MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies(HierarchyNodeId nodeId)
        {
            //Nothing to do here..
        }

        #endregion

        /// <summary>
        /// Get the meta data column.
        /// </summary>
        public CachedHierarchyColumn GetMetadataHierarchyColumn()
        {
            CachedHierarchyColumn metaDataHierarchyColumn;

            // Looks the column up through the producer of the DataTable ancestor, not through the
            // held producer, so this node must sit under a DataTable.
            if (!Context.GetAncestor<DataTable>().Producer.TryGetColumn(ColumnProducerColumnName,
                    out metaDataHierarchyColumn))
            {
                throw ExceptionHelper.InvalidOperation("Failed to get column from producer.");
            }

            return metaDataHierarchyColumn;
        }

        public IHierarchyCursorBuilder CreateHierarchyCursorBuilder()
        {
            return CxxDataHierarchyImpl.CreateHierarchyCursorBuilder();
        }

        public Dictionary<HierarchyNodeId, List<DistinctDataValue>> BuildNodeIdToPathMapping(HashSet<HierarchyNodeId> nodeIds)
        {
            return CxxDataHierarchyImpl.BuildNodeIdToPathMapping(nodeIds);
        }

        public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            // History for this column is added instead by
            // AddHistoryForColumnsThatAreReallyInTheTree, as part of its main producer's history.
            throw ExceptionHelper
                .InvalidOperation(
                    "Source partial hierarchy impl columns should not generate a history of their own but rather be a part of their mainproducers history.");
        }

        internal override void AddHistoryForColumnsThatAreReallyInTheTree(
            DataHistoryBuilder builder)
        {
            // Adds a detail labelled with this column's name, then the producer appends its valid
            // level details under that detail.
            var ch = builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_IncludedHierarchy, Name);
            hierarchyColumnProducer.AddValidLevelDetails(ch);
        }

        internal override DataHierarchy HierarchyCompute()
        {
            // The hierarchy comes from the metadata column, so it shares that lookup's failure
            // when the name is missing.
            return GetMetadataHierarchyColumn().Hierarchy;
        }

        internal override ValidationResult IsValidCompute()
        {
            // Always valid, and the NeverTrigger below means the result is never re-evaluated.
            return ValidationResult.Valid;
        }

        internal override Trigger IsValidTrigger()
        {
            return Trigger.NeverTrigger;
        }

        protected override DataColumnType? GetColumnType()
        {
            return DataColumnType.Hierarchy;
        }

        protected override CachedHierarchyColumn CloneAndUpdateProperties( CachedHierarchyColumn coreColumn )
        {
            // Ordinal comparison, so case matters: if the column is named "Region" and the
            // hierarchy "region", a clone named "Region" with the same expression is returned.
            if(!coreColumn.ImplementationHierarchy.Name.EqualsOrdinal(Name))
            {
                return coreColumn.Clone(Name, coreColumn.ImplementationHierarchy.Expression );
            }

            return coreColumn;
        }

        protected override IDataColumn GetCoreColumn()
        {
            // The core column comes from the held producer, not from the table's producer.
            return GetMaterializedHierarchyColumn();
        }

        protected override Trigger GetCoreColumnTrigger()
        {
            // Recomputes the core column when the producer's column set changes, because that
            // changes the lookup result.
            var columnProducerTrigger = Trigger.CreatePropertyTrigger(Producer,
                                                                     DataColumnProducer.PropertyNames
                                                                                       .Columns);
            // Also recomputes when the owning DataColumn is renamed, because the name decides
            // whether CloneAndUpdateProperties makes a renamed clone.
            var columnTrigger = Trigger.CreatePropertyTrigger(
                Context.GetAncestor<DataColumn>(),
                DataColumn.PropertyNames.Name);

            return Trigger.CreateCompositeTrigger(columnProducerTrigger, columnTrigger);
        }

        protected override IDataPropertiesAccessor GetBackupDataPropertyContainer()
        {
            // Properties that are not set on this column fall back to the metadata hierarchy.
            return GetMetadataHierarchyColumn().ImplementationHierarchy;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base state is written first, then the producer under the name the deserialization
            // constructor reads.
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(
                info,
                context,
                PrivatePropertyNames.HierarchyColumnProducer,
                hierarchyColumnProducer);
        }

        /// <inherit />
        protected override DataPropertyContainerOverrides GetOverrides()
        {
            return PropertyOverrides;
        }

        private static DataPropertyContainerOverrides CreateOverridesStatic()
        {
            var overrides = GetDefaultPropertyOverridesStatic();

            // Pins ColumnType to Hierarchy with a stateless computer and a never trigger, matching
            // GetColumnType.
            overrides["ColumnType"] = new DataPropertyOverride<DataColumnType>(
                new StatelessPropertyComputer<DataColumnType>((node) =>
                    DataColumnType.Hierarchy), Trigger.StatelessNeverTrigger);

            return new DataPropertyContainerOverrides(GetValuePropertyOverridesStatic(), overrides,
                                                      containerOverrides);
        }

        private CachedHierarchyColumn GetMaterializedHierarchyColumn()
        {
            CachedHierarchyColumn hierarchyColumn;

            // Throws instead of returning null when the producer has no column with this name.
            if (!hierarchyColumnProducer.TryGetColumn(ColumnProducerColumnName, out hierarchyColumn))
            {
                throw ExceptionHelper.InvalidOperation("Failed to get column from producer.");
            }
            return hierarchyColumn;
        }
    }
}
