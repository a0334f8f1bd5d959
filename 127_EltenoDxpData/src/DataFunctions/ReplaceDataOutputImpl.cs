using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// An output that sends the result of a data function to a data table containing property "replaceData="true""
    /// </summary>
    [Serializable, PersistenceVersion(32, 0), DoNotUseOutsideAssembly]
    [PersistenceCompatibilityFieldAdded(32, 0, "ProducerToReplaceReference", typeof(UndoableCrossReferenceProperty<DataColumnProducer>))]
    internal sealed class ReplaceDataOutputImpl : DataFunctionOutputImpl, IHasExternalProducerReference
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ReplaceDataOutputImpl));

        /// <summary>Readonly property names of this mapping type.</summary>
        public new abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
        {
            /// <summary>The reference to the table to which data, producing properties and details may be set
            /// to be added. May be null if no table to add data to is set.</summary>
            public static readonly PropertyName TableReference = CreatePropertyName("TableReference");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Must keep this exact name. The compatibility attribute and saved documents refer to
            /// it.
            /// </summary>
            public static readonly PropertyName ProducerToReplaceReference = CreatePropertyName("ProducerToReplaceReference");
        }

        private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> producerToReplaceReference;
        private readonly UndoableProperty<ExternalProducerReference> producerReference;

        /// <summary>
        /// Constructors an instance of the replace data output mapping.
        /// </summary>
        /// <param name="table">
        /// Must not be null. Indicates which table to add the output to.
        /// </param>
        public ReplaceDataOutputImpl(DataTable table) : this(table, null)
        {
        }

        /// <summary>
        /// Constructors an instance of the replace data output mapping.
        /// </summary>
        /// <param name="table">
        /// Must not be null. Indicates which table to add the output to.
        /// </param>
        /// <param name="transformations">
        /// A list of transformations to copy. If this paramter is null, no transformations will be copied.
        /// </param>
        public ReplaceDataOutputImpl(DataTable table, IEnumerable<DataTransformation> transformations) : this(table, transformations, null, null)
        {
        }

        /// <summary>
        /// Constructors an instance of the replace data output mapping.
        /// </summary>
        /// <param name="table">
        /// The table to add the data output to.
        /// </param>
        /// <param name="transformations">
        /// A list of transformations to copy. If this parameter is null, no transformations will be copied.
        /// </param>
        /// <param name="inputParameterToAdaptSelectionsFrom">
        /// The-input parameter to adapt filtering from.
        /// </param>
        /// <param name="producerToReplace">
        /// The producer to replace.
        /// </param>
        public ReplaceDataOutputImpl(DataTable table, IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom, DataColumnProducer producerToReplace) 
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Create replace data output for table: '{0}'.", table.Name);
            }

            CreateProperty(PropertyNames.TableReference, out tableReference, table);
            CreateProperty(PrivatePropertyNames.ProducerToReplaceReference, out producerToReplaceReference, producerToReplace);
            CreateProperty(PropertyNames.Reference, out producerReference, null);
        }

        private ReplaceDataOutputImpl(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);
            DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);

            // Older documents have no such field, so it is created empty instead of being read,
            // which would fail.
            if (GetPersistedVersion(info, context, typeof(ReplaceDataOutputImpl)).IsLessThan(32, 0))
            {
                CreateProperty<DataColumnProducer>(PrivatePropertyNames.ProducerToReplaceReference, out producerToReplaceReference, null);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.ProducerToReplaceReference, out producerToReplaceReference);
            }
        }

        /// <summary>
        /// Gets the table to which the computed data from this data function will be set, or null if no table has been set.
        /// </summary>
        public DataTable DataTableReference { get { return tableReference.Value; } }

        internal override MapperReference Reference
        {
            get
            {
                return ProducerReference;
            }
        }

        /// <summary>
        /// A reference to the producer mapped, or null if no reference has been set
        /// </summary>
        public ExternalProducerReference ProducerReference { get { return producerReference.Value; } private set { producerReference.Value = value; } }

        /// <summary>
        /// Sets the producer that the mapping refers to. This function should only be called once.
        /// </summary>
        /// <param name="producer">
        /// The producer to associate with.
        /// </param>
        public void SetProducerReference(ExternalColumnProducer producer)
        {
            // This is one-shot. The producer reference also tells first-run behaviour apart from
            // later runs, so replacing it would break that.
            if (ProducerReference != null)
            {
                throw new InvalidOperationException("Producer reference has already been set");
            }

            ProducerReference = new ExternalProducerReference(producer);
        }

        DataColumnProducer ProducerToReplace { get { return producerToReplaceReference.Value; } }

        internal override void AddDataHistory(DataHistoryBuilder outputEntry)
        {
            AddTableDefiningProducerDataHistory(outputEntry, DataTableReference?.Name, ProducerReference);

            AddDefaultDataHistoryInformation(outputEntry);
        }

        internal override DataFunctionOutput CreateOutputMapping()
        {
            return new ReplaceDataOutput(this);
        }

        /// <summary>
        /// Before the first run, the dependency is the specific producer being replaced, or else
        /// the table's current producer. After that, it is the producer this output created, but
        /// only while its reference still resolves.
        /// </summary>
        internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
        {
            if (ProducerReference == null)
            {
                if (DataTableReference != null)
                {
                    if (ProducerToReplace != null)
                    {
                        producersToReplaceDependencies.Add(ProducerToReplace);
                    }
                    else
                    {
                        producersToReplaceDependencies.Add(DataTableReference.Producer);
                    }
                }
            }
            else
            {
                if (ProducerReference.HasReference)
                {
                    producersToReplaceDependencies.Add(ProducerReference.Producer);
                }
            }
        }

        /// <summary>
        /// The first run creates an external producer and installs it into the table. Later runs
        /// feed new results into that same producer.
        /// </summary>
        internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
        {
            if (ProducerReference == null)
            {
                if (DataTableReference != null)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Replacing data in table '{0}'.", DataTableReference.Name);
                    }

                    // Insert data directly into the map in the data table
                    var producer = new ExternalColumnProducer(result, function, null);
                    // When a specific producer is given, only that producer is swapped. Otherwise
                    // the whole table's data is replaced.
                    if (ProducerToReplace != null)
                    {
                        // Adding output to existing producer, replaces existing producer to create
                        // proper history and informing depedencies about change.
                        DataTableReference.ReplaceSourceProducer(ProducerToReplace, producer, false);
                    }
                    else
                    {
#pragma warning disable 612, 618
                        DataTableReference.ReplaceData(producer, false);
#pragma warning restore 612, 618
                    }

                    // Recorded after installation. From then on updates take the Set branch, and a
                    // table removed before the first run means nothing happens.
                    ProducerReference = new ExternalProducerReference(producer);
                }
            }
            else
            {
                // If the producer is gone or cannot be updated, the result is dropped without any
                // notification.
                if (ProducerReference.Producer != null && ProducerReference.Producer.CanBeUpdated())
                {
                    log.Debug("Updating data for replace data output.");
                    ProducerReference.Producer.Set(result);
                }
            }
        }

        /// <summary>
        /// Marks the table as refreshing and returns the action that clears the flag. The handle
        /// lets that action skip a table detached in the meantime.
        /// </summary>
        internal override Action SetRefreshing()
        {
            if (DataTableReference == null) return () => { };

            DataTableReference.Refreshing = true;

            DocumentNodeHandle<DataTable> referenceReference = new DocumentNodeHandle<DataTable>(DataTableReference);

            return () =>
            {
                var node = referenceReference.AttachedLiveNode;
                if (node != null) node.Refreshing = false;
            };
        }

        /// <summary>
        /// Returns an object with a serialized form of the current object's state.
        /// </summary>
        /// <param name="info">Holds the serialized object data.</param>
        /// <param name="context">Contains information about the streaming context.</param>
        protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, tableReference);
            SerializeProperty(info, context, producerReference);
            // The written order differs from the read order. Only the names have to match.
            SerializeProperty(info, context, producerToReplaceReference);
        }
    }

}
