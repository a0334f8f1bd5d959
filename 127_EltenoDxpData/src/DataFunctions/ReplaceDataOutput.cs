using System;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// A data function output that replaces the data of an existing data table with its newly computed
    /// result.
    /// </summary>
    [Serializable, PersistenceVersion(6, 0), ApiVersion("3.1.0")]
    public sealed class ReplaceDataOutput : DataFunctionOutput
    {
        /// <summary>Readonly property names of this output type.</summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DataFunctionOutput.PropertyNames
        {
            /// <summary>The reference to the table to which the data function returns its result.</summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");
        }

        /// <summary>
        /// There are no private properties. The class only mirrors the naming pattern.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
        }

        /// <summary>
        /// This public wrapper delegates to the internal implementation and relays its change
        /// events.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ReplaceDataOutput(ReplaceDataOutputImpl impl) : base(impl)
        {
            InitRuntimeProperties();
        }

        private ReplaceDataOutput(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Event relays are runtime-only and are not persisted, so they must be set up again
            // after deserialization.
            InitRuntimeProperties();
        }

        /// <summary>Gets the table to which this data function will send its computed result, or null if the table is not available.</summary>
        public DataTable DataTableReference
        {
            [ApiVersion("3.1.0")]
            get
            {
                return Impl.DataTableReference;
            }
        }

        internal ExternalProducerReference ProducerReference
        {
            get
            {
                return Impl.ProducerReference;
            }
        }

        internal override DataFunctionOutputType OutputType { get { return DataFunctionOutputType.ReplaceData; } }

        internal override string SummaryInformationForDisplay
        {
            get
            {
                // Falls back to the "None" resource text when the table is unavailable.
                var tableName = DataTableReference == null ? Properties.Resources.None : DataTableReference.Name;
                return Localization.Format(Properties.Resources.ReplaceDataOutputSummaryDataTable, tableName);
            }
        }

        /// <summary>
        /// The cast holds because only ReplaceDataOutputImpl.CreateOutputMapping constructs this
        /// wrapper with its own implementation.
        /// </summary>
        private ReplaceDataOutputImpl Impl { get { return (ReplaceDataOutputImpl)OutputMappingImpl; } }

        internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc />
        protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Maps changes of the implementation's TableReference onto this wrapper's
        /// DataTableReference property, so listeners on the public API are notified.
        /// </summary>
        static Trigger TableReferenceTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReplaceDataOutput)node).Impl, ReplaceDataOutputImpl.PropertyNames.TableReference);
        }

        private void InitRuntimeProperties()
        {
            CreateEventRelay(PropertyNames.DataTableReference, TableReferenceTrigger_);
        }
    }

    /// <summary>
    /// This class is used to create new instances of a class inheriting from <see cref="DataFunctionOutput"/>.
    /// These outputs cause the result of a <see cref="DataFunction"/> to replace the data of an existing data table.
    /// </summary>
    /// <seealso cref="DataFunctionOutput"/>
    [ApiVersion("3.1.0")]
    public sealed class ReplaceDataOutputBuilder : DataFunctionOutputBuilder
    {
        /// <summary>
        /// Held through a handle, not a direct reference. This handle can be replaced by the
        /// setter, while the producer handle is fixed at construction.
        /// </summary>
        private DocumentNodeHandle<DataTable> dataTable;
        private readonly DocumentNodeHandle<DataColumnProducer> producerToReplace;

        /// <summary>
        /// Creates builder for the Replace data output. Initializes required properties.
        /// </summary>
        /// <param name="dataTable">Table where results will be added.</param>
        /// <remarks>
        /// The dataTable parameter will be validated to be non-null. An
        /// <see cref="ArgumentNullException"/> will be thrown if the parameter is <c>null</c>.
        /// </remarks>
        [ApiVersion("3.1.0")]
        public ReplaceDataOutputBuilder(DataTable dataTable)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
            // The public constructor has no producer to replace. Build then passes null, and the
            // whole table's producer becomes the dependency.
            this.producerToReplace = new DocumentNodeHandle<DataColumnProducer>(null);
        }

        internal ReplaceDataOutputBuilder(DataTable dataTable, DataColumnProducer producerToReplace)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            Robustness.ValidateArgumentNotNull("producerToReplace", producerToReplace);
            this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
            this.producerToReplace = new DocumentNodeHandle<DataColumnProducer>(producerToReplace);
        }

        /// <summary>
        /// Gets or sets the table where the results will be added.
        /// </summary>
        /// <remarks>
        /// The dataTable parameter will be validated to be non-null. An
        /// <see cref="ArgumentNullException"/> will be thrown if the parameter is <c>null</c>.
        /// </remarks>
        public DataTable DataTable
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.dataTable.Node;
            }

            [ApiVersion("3.1.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("dataTable", value);
                this.dataTable = new DocumentNodeHandle<DataTable>(value);
            }
        }

        [DoNotUseOutsideAssembly]
        internal ReplaceDataOutputImpl Build()
        {
            // The constructor and the setter already refuse null. This check guards the case where
            // the handle no longer resolves to a node.
            Robustness.Validate(DataTable != null, "A datatable must be set for the builder to be valid.");
            return new ReplaceDataOutputImpl(DataTable, this.Transformations, this.InputToAdaptSelectionsFrom, producerToReplace.Node);
        }
    }
}
