/*
 * Exposes a data function output that lands in a data table, split into a public facade
 * (TableOutput), a public builder, and an internal TableOutputImpl that holds the state. The
 * builder checks the suggested name and produces the impl; the impl's CreateOutputMapping wraps
 * itself in a facade, and the facade reads everything through its impl. On the first result the
 * impl creates an ExternalColumnProducer, adds a table named from the suggested name, and keeps a
 * reference to that producer; later results are pushed into the same producer. The table is found
 * as the producer's ancestor, and a change of the impl's Reference property is relayed as a change
 * of the facade's DataTableReference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// A container for information about an output from a Data Function where the output is a table.
	/// The type gives access to properties about what where the output have been placed (a data table for instance), what type
	/// of output it is and the Data Function that generated the output.
	/// To create an instance of this type the <see cref="TableOutputBuilder"/> must be used.
	/// </summary>
	[Serializable]
    [PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
    public sealed class TableOutput : DataFunctionOutput
	{
        /// <summary>
        /// Both constructors call InitRuntimeProperties, so instances made by deserialization get
        /// the same event relay as new ones.
        /// </summary>
        internal TableOutput(TableOutputImpl impl) : base(impl)
        {
            InitRuntimeProperties();
        }

        private TableOutput(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            InitRuntimeProperties();
        }

		/// <summary>
		/// The <see cref="PropertyNames"/> class defines the names of properties that are specific to the <see cref="TableOutput"/> type.
		/// See the base type <see cref="DataFunctionOutput.PropertyNames"/> for property names specific to the <see cref="DataFunctionOutput"/> type.
		/// </summary>
		[ApiVersion("3.1.0")]
		public abstract class PropertyNames : DataFunctionOutput.PropertyNames
        {
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
            protected PropertyNames()
            {
            }

			/// <summary>
			/// Gets the data table reference property name.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }
        }

		/// <summary>
		/// Built a reference to a table where the <see cref="IDataFunctionInput"/>
		/// is a <see cref="TableInputReference"/> item.
		/// </summary>
		public DataTable DataTableReference
		{
			// Null until the impl has a producer reference whose producer is set, that is, before
			// the first result has been applied.
			[ApiVersion("3.1.0")]
			get { return Impl.TableReference; }
		}

        internal ExternalProducerReference ProducerReference
        {
            get
            {
                return Impl.ProducerReference;
            }
        }

        internal string SuggestedName
        {
            get
            {
                return Impl.SuggestedName;
            }
        }

        internal override DataFunctionOutputType OutputType
        {
            get
            {
                return DataFunctionOutputType.Table;
            }
        }

        internal override string SummaryInformationForDisplay
        {
            get
            {
                // Before a table exists the summary shows the suggested name; afterwards it shows
                // the table's actual name, which can differ from the suggested one.
                var outputTable = DataTableReference == null ? SuggestedName : DataTableReference.Name;
                return Localization.Format(Resources.TableOutputSummaryDataTable, outputTable);
            }
        }

        /// <summary>
        /// The cast holds because the internal constructor takes only a TableOutputImpl and passes
        /// it to the base.
        /// </summary>
        private TableOutputImpl Impl
        {
            get
            {
                return (TableOutputImpl) OutputMappingImpl;
            }
        }

        /// <summary>
        /// Double dispatch: the visitor gets its overload for TableOutput.
        /// </summary>
        internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Table-specific state lives in TableOutputImpl, which serializes it itself.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Static so it can be handed to CreateEventRelay as a delegate. It casts the node back to
        /// TableOutput and watches the impl's Reference property, the one that SetInitialResult and
        /// SetProducerReference change through ProducerReference.
        /// </summary>
        static Trigger TableReferenceTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(
                ((TableOutput) node).Impl,
                DataFunctionOutputImpl.PropertyNames.Reference
                );
        }

        void InitRuntimeProperties()
        {
            // Connect the "DataTableReference" property to the underlying source, which is
            // the function call reference.
            CreateEventRelay(
                PropertyNames.DataTableReference,
                TableReferenceTrigger_,
                EventRelayMode.PropagateEventsInAffectedViews
                );
        }        
    }

	/// <summary>
	/// A builder type for the <see cref="TableOutput"/> class.
	/// </summary>
	[ApiVersion("3.1.0")]
    public sealed class TableOutputBuilder : DataFunctionOutputBuilder
    {
        /// <summary>
        /// Stays null only if a null name is passed in; Build rejects a null or empty name.
        /// </summary>
        private string suggestedName;

        /// <summary>
        /// Set to true in both constructors; only code in this assembly can turn it off, through
        /// AutoCreateFilters.
        /// </summary>
        private bool autoCreateFilters;

        /// <summary>
		/// Create an instance of <see cref="TableOutputBuilder"/>.
		/// </summary>
		/// <param name="suggestedName">The suggested name of the table. </param>
		[ApiVersion("3.1.0")]
		public TableOutputBuilder(string suggestedName)
        {
            this.suggestedName = suggestedName;
            this.autoCreateFilters = true;
        }

        /// <summary>
        /// Takes the existing output's suggested name; the filter flag is set to true and is not
        /// read from the existing output.
        /// </summary>
        internal TableOutputBuilder(TableOutput tableOutput) : base(tableOutput)
        {
            suggestedName = tableOutput.SuggestedName;
            autoCreateFilters = true;
        }

		/// <summary>
		/// Gets / set the suggested name. The value of this property will be used when the output is added to the document as a table.
		/// </summary>
		public string SuggestedName
        {
			[ApiVersion("3.1.0")]
			get { return suggestedName; }
			[ApiVersion("3.1.0")]
			set { suggestedName = value; }
        }

        internal bool AutoCreateFilters
        {
            get { return autoCreateFilters; }
            set { autoCreateFilters = value; }
        }

        [DoNotUseOutsideAssembly]
        internal TableOutputImpl Build()
        {
            // Checked here as well as in the TableOutputImpl constructor, so an empty name fails
            // before the impl is built.
            Robustness.Validate(!string.IsNullOrEmpty(SuggestedName),
                "The name of the table must be a valid string for the builder to be valid.");

            // Transformations and InputToAdaptSelectionsFrom come from the base builder.
            return new TableOutputImpl(SuggestedName, AutoCreateFilters, Transformations, InputToAdaptSelectionsFrom);
        }
    }

    [Serializable]
    [PersistenceVersion(11, 0)]
    internal sealed class TableOutputImpl : DataFunctionOutputImpl, IHasExternalProducerReference
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TableOutputImpl));

        public abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
        {
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Names under which the two read-only values are stored when serialized.
            /// </summary>
            public static readonly PropertyName SuggestedName = CreatePropertyName("SuggestedName");
            public static readonly PropertyName CreateFilters = CreatePropertyName("CreateFilters");
        }

        private readonly string suggestedName;

        private readonly bool createFilters;

        public TableOutputImpl(string suggestedName, bool createFilters)
            : this(suggestedName, createFilters, new List<DataTransformation>())
        {
        }

        public TableOutputImpl(string suggestedName, bool createFilters, IEnumerable<DataTransformation> transformations)
            : this(suggestedName, createFilters, transformations, null)
        {   
        }

        /// <summary>
        /// All shorter constructors end here; a null or empty suggested name throws after the base
        /// constructor has run.
        /// </summary>
        public TableOutputImpl(string suggestedName, bool createFilters, IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom)
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("suggestedName", suggestedName);

            // The guard skips formatting the message when debug logging is off.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Creating table output with suggested name: '{0}'.", suggestedName);
            }

            CreateReadOnlyProperty(PrivatePropertyNames.CreateFilters, createFilters, out this.createFilters);
            CreateReadOnlyProperty(PrivatePropertyNames.SuggestedName, suggestedName, out this.suggestedName);
            // The reference starts null; SetInitialResult or SetProducerReference fills it in
            // later.
            CreateProperty(PropertyNames.Reference, out producerReference, null);
        }

        private TableOutputImpl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the three values that GetObjectData writes.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SuggestedName, out suggestedName);
            DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CreateFilters, out createFilters);
        }

        public DataTable TableReference
        {
            get
            {
                // Null while no producer exists yet, for example before the first result.
                if (ProducerReference == null || ProducerReference.Producer == null)
                {
                    return null;
                }
                // The table is whichever DataTable is an ancestor of the producer's context, so it
                // is looked up on each get rather than stored.
                return ProducerReference.Producer.Context.GetAncestor<DataTable>();
            }
        }

        public string SuggestedName
        {
            get
            {
                return suggestedName;
            }
        }

        internal override MapperReference Reference
        {
            get
            {
                return ProducerReference;
            }
        }

        private readonly UndoableProperty<ExternalProducerReference> producerReference;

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
        /// Can be set only once: a second call throws InvalidOperationException, even with the same
        /// producer.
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
            // Uses the table's name once the table exists, and the suggested name before that.
            AddTableDefiningProducerDataHistory(outputEntry, TableReference?.Name ?? SuggestedName, ProducerReference);
            AddDefaultDataHistoryInformation(outputEntry);
        }

        internal override DataFunctionOutput CreateOutputMapping()
        {
            return new TableOutput(this);
        }

        internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
        {
            // The producer goes into the replace set only when HasReference is true;
            // producersToAddDependenciesTo is not used here.
            if (ProducerReference != null && ProducerReference.HasReference)
            {
                producersToReplaceDependencies.Add(ProducerReference.Producer);
            }
        }

        internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
        {
            // The first result creates the table; each later one updates its producer.
            if (ProducerReference == null)
            {
                SetInitialResult(result, function);
                return;
            }

            log.Debug("Updating data for table output.");

            // If the producer is gone or CanBeUpdated returns false, the result is dropped without
            // an error.
            if (ProducerReference.Producer != null && ProducerReference.Producer.CanBeUpdated())
            {
                ProducerReference.Producer.Set(result);
            }
        }

        internal void SetInitialResult(CxxViewResult result, DataFunctionImpl function)
        {
            log.Debug("Performing initial creation of table output.");
            // DataManager comes from the function's context, so the table is added to that
            // context's tables.
            var dataManager = function.Context.GetService<DataManager>();

            // Create the external column producer and table.
            var producer = new ExternalColumnProducer(result, function, null);
            // The table is added under a name made unique from suggestedName, with createFilters
            // passed as its filter flag.
            dataManager.Tables.Add(dataManager.Tables.CreateUniqueName(suggestedName), producer, createFilters, true);
            // Setting the reference after the table is added makes later UpdateResult calls take
            // the update branch instead of creating another table.
            ProducerReference = new ExternalProducerReference(producer);
        }

        /// <summary>
        /// Marks the table as refreshing and returns the action that clears the flag; with no
        /// producer, both steps do nothing.
        /// </summary>
        internal override Action SetRefreshing()
        {
            if (ProducerReference == null || ProducerReference.Producer == null)
            {
                return () => { };
            }
            TableReference.Refreshing = true;
            // A handle is kept instead of the table, so the returned action does nothing once the
            // handle no longer yields an attached live table.
            var tableHandle = new DocumentNodeHandle<DataTable>(TableReference);
            return
                () =>
                {
                    var table = tableHandle.AttachedLiveNode;
                    if (table != null)
                    {
                        table.Refreshing = false;
                    }
                };
        }

        /// <summary>
        /// Writes the three values that the deserialization constructor restores.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CreateFilters, createFilters);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SuggestedName, suggestedName);
            SerializeProperty(info, context, producerReference);
        }
    }
}
