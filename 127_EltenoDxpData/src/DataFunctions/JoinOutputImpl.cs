/*
 * Holds the persisted settings of a join output and applies data function results to a data table
 * through them. The settings are the target table, an optional producer to add columns to, a
 * column map, the ignored columns, the join type and the null-matching flag. Before the first
 * result arrives, ProvideDependencies registers the producer that will receive columns. The first
 * UpdateResult call then wraps the result in an ExternalColumnProducer, hands it to the table's
 * AddColumns with settings from GenerateAddColumnsSettings, and stores a reference to it. Later
 * calls push new results into that stored producer. Serialization writes each field under a
 * property name, and deserialization supplies defaults for streams persisted before versions 13.0
 * and 34.0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using log4net;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents <see cref="JoinOutput"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion(34, 0)]
    [PersistenceCompatibilityFieldAdded(34, 0, "ProducerToAddColumnsToReference", typeof(UndoableCrossReferenceProperty<DataColumnProducer>))]
    internal sealed class JoinOutputImpl : DataFunctionOutputImpl, IHasExternalProducerReference
    {
        #region Static

        /// <summary>
        /// Shared by all instances; the constructor and UpdateResult write their details only when
        /// debug logging is enabled.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(JoinOutputImpl));

        #endregion

        #region Fields

        /// <summary>
        /// Its Value can be null once the referenced table no longer exists, so every reader checks
        /// DataTableReference before use.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
        /// <summary>
        /// Null means columns are added to the table's own producer, both when dependencies are
        /// provided and when the join is first applied.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> producerToAddColumnsToReference;
        /// <summary>
        /// An empty map makes UseAutomaticMatch true, so GenerateAddColumnsSettings switches to
        /// automatic matching.
        /// </summary>
        private readonly ImmutableDictionary<DataColumnSignature, DataColumnSignature> map;
        private readonly ImmutableList<DataColumnSignature> ignoredColumns;
        private readonly JoinType joinType;
        private readonly bool isMatchOnNull;

        /// <summary>
        /// Null until the first successful UpdateResult or a SetProducerReference call; whether it
        /// is null decides which branch UpdateResult and ProvideDependencies take.
        /// </summary>
        private readonly UndoableProperty<ExternalProducerReference> producerReference;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a join with no mapping, no ignored columns, no transformations, no null matching
        /// and no explicit producer, so columns are matched automatically.
        /// </summary>
        public JoinOutputImpl(DataTable table, JoinType joinType)
            : this(table, new Dictionary<DataColumnSignature, DataColumnSignature>(), joinType, new List<DataColumnSignature>(), null, null, false, null)
        {
        }

        public JoinOutputImpl(DataTable table, IDictionary<DataColumnSignature, DataColumnSignature> map, JoinType joinType,
            IEnumerable<DataColumnSignature> ignoredColumns, IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom, bool isMatchOnNull, DataColumnProducer producerToAddColumnsTo)
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            // Only the table is required; map, ignoredColumns and producerToAddColumnsTo may be
            // null and are handled below.
            Robustness.ValidateArgumentNotNull("table", table);
            // The whole block only logs and leaves the object unchanged, so it can be skipped
            // without effect on state.
            if (log.IsDebugEnabled)
            {
                if (producerToAddColumnsTo != null)
                {
                    log.DebugFormat("Creating join output on producer '{0}' in table '{1}'.", producerToAddColumnsTo.DocumentNodeId, table.Name);
                }
                else
                {
                    log.DebugFormat("Creating join output for table '{0}'.", table.Name);
                }
                if (map != null && map.Count > 0)
                {
                    log.Debug("Mapping columns:");
                    foreach (var kvp in map)
                    {
                        log.DebugFormat("'{0}' = '{1}'", kvp.Key.Name, kvp.Value.Name);
                    }
                }
                if (ignoredColumns != null)
                {
                    foreach (var column in ignoredColumns)
                    {
                        log.DebugFormat("Ignoring column: '{0}'.", column.Name);
                    }
                }
                log.DebugFormat("JoinType: {0}.", joinType);
            }

            CreateProperty(PropertyNames.TableReference, out tableReference, table);
            CreateProperty(PrivatePropertyNames.ProducerToAddColumnsToReference, out producerToAddColumnsToReference, producerToAddColumnsTo);

            var mapBuilder = new ImmutableDictionaryBuilder<DataColumnSignature, DataColumnSignature>();
            // A null map leaves the builder empty, which gives the same automatic matching as an
            // empty dictionary.
            if (map != null)
            {
                mapBuilder.AddRange(map);
            }
            CreateReadOnlyProperty(PrivatePropertyNames.Map, mapBuilder.Build(), out this.map);

            var ignoredColumnsBuilder = new ImmutableListBuilder<DataColumnSignature>(Array.Empty<DataColumnSignature>());
            // A null sequence yields an empty list, so IgnoredColumns is never null after
            // construction.
            if (ignoredColumns != null)
            {
                ignoredColumnsBuilder.AddRange(ignoredColumns);
            }
            CreateReadOnlyProperty(PrivatePropertyNames.IgnoredColumns, ignoredColumnsBuilder.Build(), out this.ignoredColumns);
            CreateReadOnlyProperty(PrivatePropertyNames.JoinType, joinType, out this.joinType);

            // Starts null so that the first UpdateResult takes the path that creates the external
            // producer.
            CreateProperty(PropertyNames.Reference, out producerReference, null);

            CreateReadOnlyProperty(PrivatePropertyNames.IsMatchOnNull, isMatchOnNull, out this.isMatchOnNull);
        }

        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors",
            Justification = "Wrong version of install mismatch will result in unhandled exceptions if we can't add this constructor.")]
        private JoinOutputImpl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.JoinType, out joinType);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Map, out map);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IgnoredColumns, out ignoredColumns);
            DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);

            // Example: a stream persisted at 12.0 gets IsMatchOnNull false and no producer to add
            // columns to. A stream at 20.0 reads IsMatchOnNull but still gets a null producer, so
            // UpdateResult falls back to the table's producer.
            PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(JoinOutputImpl));
            if (persistedVersion.IsLessThan(13, 0))
            {
                CreateReadOnlyProperty(PrivatePropertyNames.IsMatchOnNull, false, out isMatchOnNull);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.IsMatchOnNull, out isMatchOnNull);
            }
            if (persistedVersion.IsLessThan(34, 0))
            {
                CreateProperty(PrivatePropertyNames.ProducerToAddColumnsToReference, out producerToAddColumnsToReference, null);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.ProducerToAddColumnsToReference, out producerToAddColumnsToReference);
            }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets the <see cref="DataTable"/> used as input when joining.
        /// </summary>
        /// <returns> A <see cref="DataTable"/> or null if the referenced <see cref="DataTable"/> does not exist.</returns>
        public DataTable DataTableReference
        {
            get
            {
                // May be null when the referenced table has been removed from the document.
                return tableReference.Value;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataColumnProducer"/> the function should add it's results to.
        /// </summary>
        /// <remarks>
        /// It must belong to the analysis.
        /// </remarks>
        /// <returns> A <see cref="DataColumnProducer"/> or null if the producer does not exist.</returns>
        private DataColumnProducer ProducerToAddColumnsToReference {
            get { return producerToAddColumnsToReference.Value; }
        }

        /// <summary>
        /// Gets the map defining the mapping between external and internal data columns.
        /// </summary>
        public IDictionary<DataColumnSignature, DataColumnSignature> Map
        {
            get
            {
                return map;
            }
        }

        /// <summary>
        /// Gets the collection of the data columns in the data table that should not be added to the active table.
        /// </summary>
        public IList<DataColumnSignature> IgnoredColumns
        {
            get
            {
                return ignoredColumns;
            }
        }

        /// <summary>
        /// Gets the type of the join.
        /// </summary>
        /// <remarks>
        /// Default value is <see cref="JoinType.AddMatchingRows"/>.
        /// </remarks>
        public JoinType JoinType
        {
            get
            {
                return joinType;
            }
        }

        /// <summary>
        /// The stored external producer reference, or null before the join has been applied.
        /// </summary>
        internal override MapperReference Reference
        {
            get
            {
                return ProducerReference;
            }
        }

        /// <summary>
        /// Automatic matching is used exactly when no column pairs were mapped.
        /// </summary>
        private bool UseAutomaticMatch
        {
            get { return map.Count == 0; }
        }

        #endregion

        public ExternalProducerReference ProducerReference
        {
            get
            {
                return producerReference.Value;
            }
            private set
            {
                producerReference.Value = value;
            }
        }

        /// <summary>
        /// Can only be used once; it throws when a reference already exists, whether set here or by
        /// UpdateResult.
        /// </summary>
        public void SetProducerReference(ExternalColumnProducer producer)
        {
            if (ProducerReference != null)
            {
                throw new InvalidOperationException("Producer reference has already been set");
            }
            ProducerReference = new ExternalProducerReference(producer);
        }

        internal override void AddDataHistory(DataHistoryBuilder outputEntry)
        {
            // Passes a null table name when the referenced table no longer exists.
            AddTableDefiningProducerDataHistory(outputEntry, DataTableReference?.Name, ProducerReference);
            AddDefaultDataHistoryInformation(outputEntry);
        }
        internal override DataFunctionOutput CreateOutputMapping()
        {
            return new JoinOutput(this);
        }

        internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
        {
            // Before the join exists, the receiving producer (explicit one first, else the table's
            // producer) gets a dependency added. Afterwards the external producer, when still
            // referenced, has its dependencies replaced. With neither producer nor table
            // available, nothing is added.
            if (ProducerReference == null)
            {
                if (ProducerToAddColumnsToReference != null)
                {
                    producersToAddDependenciesTo.Add(ProducerToAddColumnsToReference);
                }
                else if (DataTableReference != null)
                {
                    producersToAddDependenciesTo.Add(DataTableReference.Producer);
                }
                
            }
            else if (ProducerReference.HasReference)
            {
                producersToReplaceDependencies.Add(ProducerReference.Producer);
            }
        }

        internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
        {
            // First result: the join is created only if the table still exists; otherwise the call
            // does nothing and the reference stays null, so a later call retries.
            if (ProducerReference == null)
            {
                if (DataTableReference != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Joining data with table: '{0}'.", DataTableReference.Name);
                    }

                    // The cycle check applies only to automatically updating functions; a cycle
                    // through the table's producer raises an InvalidOperationException before
                    // anything is added.
                    if (function.UpdateBehavior == DataFunctionUpdateBehavior.Automatic && DataManager.IsCyclic(function, DataTableReference.Producer, out var cycleDescription))
                    {
                        throw ExceptionHelper.InvalidOperation(cycleDescription);
                    }

                    var producer = new ExternalColumnProducer(result, function, null);
                    var joinSettings = GenerateAddColumnsSettings();

                    // The explicit producer takes precedence, and the table's producer is used
                    // when none was given or it no longer exists.
                    DataTableReference.AddColumns(ProducerToAddColumnsToReference ?? DataTableReference.Producer, producer, joinSettings);

                    // Storing the reference routes every later call to the update branch instead
                    // of adding columns again.
                    ProducerReference = new ExternalProducerReference(producer);
                }
            }
            else if (ProducerReference.Producer != null && ProducerReference.Producer.CanBeUpdated())
            {
                // Later results replace the data in the existing producer. This is skipped
                // silently when that producer is gone or CanBeUpdated is false.
                log.Debug("Updating join data.");
                ProducerReference.Producer.Set(result);
            }
        }

        internal override Action SetRefreshing()
        {
            // Without a table there is nothing to mark, so a no-op action is returned for the
            // caller to run.
            if (DataTableReference == null)
            {
                return () => { };
            }

            DataTableReference.Refreshing = true;
            // The handle lets the returned delegate find the table again later; AttachedLiveNode
            // is null if the table is no longer attached, and then the flag is left alone.
            var dataTableHandle = new DocumentNodeHandle<DataTable>(DataTableReference);
            return delegate
            {
                DataTable table = dataTableHandle.AttachedLiveNode;
                if (table != null)
                {
                    table.Refreshing = false;
                }
            };
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The IsMatchOnNull value is always written, which matches the deserializer reading it
            // for streams at 13.0 or later.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, tableReference);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.JoinType, joinType);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Map, map);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IgnoredColumns, ignoredColumns);
            SerializeProperty(info, context, producerReference);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.IsMatchOnNull, isMatchOnNull);

            // The producer reference is written only for targets at version 34.0 or later,
            // matching the version check in the deserialization constructor.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(34, 0))
            {
                SerializeProperty(info, context, producerToAddColumnsToReference);
            }
        }

        private AddColumnsSettings GenerateAddColumnsSettings()
        {
            // Automatic matching passes no ignored columns and fixed flags true and false instead
            // of the stored ignoredColumns and isMatchOnNull.
            if (UseAutomaticMatch)
            {
                return new AddColumnsSettings(map, joinType, null, true, false);
            }
            return new AddColumnsSettings(map, joinType, ignoredColumns, isMatchOnNull);
        }

        /// <summary>
        /// Represents the names of the serializable properties.
        /// </summary>
        public new abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
        {
            /// <summary>Represents the <see cref="PropertyName"/> of the TableReference property.</summary>
            public static readonly PropertyName TableReference = CreatePropertyName("TableReference");
        }

        /// <summary>
        /// Represents the names of the serializable but not public properties.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// These names are the keys under which the fields are serialized, so renaming one
            /// would stop earlier documents from loading that field.
            /// </summary>
            public static readonly PropertyName JoinType = CreatePropertyName("JoinType");
            public static readonly PropertyName IgnoredColumns = CreatePropertyName("IgnoredColumns");
            public static readonly PropertyName Map = CreatePropertyName("Map");
            public static readonly PropertyName IsMatchOnNull = CreatePropertyName("IsMatchOnNull");
            public static readonly PropertyName ProducerToAddColumnsToReference = CreatePropertyName("ProducerToAddColumnsToReference");
            public static readonly PropertyName ResultProducerReference = CreatePropertyName("ResultProducerReference");
        }
    }
}
