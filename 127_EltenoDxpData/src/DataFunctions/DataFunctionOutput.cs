using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// A base class for data function output mapping types, such as columns output and replacement output.
    /// 
    /// Represents how a single output variable in a dataframe is mapped to a data structure available in Elteno,
    /// such as a table with added columns.
    /// </summary>
    /// <seealso cref="DataFunction"/>
    [ApiVersion("3.1.0")]
    [Serializable]
    [PersistenceVersion(6, 0)]
    public abstract class DataFunctionOutput : DocumentNode
    {
        /// <summary>
        /// A cross reference to the shared implementation node; this public output object only
        /// forwards to it.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataFunctionOutputImpl> dataFunctionOutputMappingImpl;

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataFunctionOutput(DataFunctionOutputImpl dataFunctionOutputMappingImpl)
        {
            CreateProperty(PrivatePropertyNames.OutputMappingImpl, out this.dataFunctionOutputMappingImpl, dataFunctionOutputMappingImpl);
            // Has to run in both constructors, because the event relay is runtime state and is not
            // serialized.
            InitializeRuntimeProperties();
        }

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataFunctionOutput(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.OutputMappingImpl, out dataFunctionOutputMappingImpl);
            InitializeRuntimeProperties();
        }

        /// <summary>
        /// The transformations to apply to this data function output before adding the add corresponding result.
        /// 
        /// Note that the transformations can not be modified by a data function that is currently updating.
        /// </summary>
        public IList<DataTransformation> Transformations
        {
            [ApiVersion("3.1.0")]
            get
            {
                return OutputMappingImpl.Transformations;
            }
        }

        /// <summary>
        /// Gets or sets the input parameter to adapt its state from, or <value>null</value> to adapt data from all input
        /// parameters that are attachable to the filter selection. Use <see cref="DataFunctionOutputBuilder.InputToAdaptSelectionsFrom"/> for
        /// <see cref="ColumnsOutput"/> and <see cref="DataFunctionOutput"/> for <see cref="ReplacementOutput"/>.
        /// </summary>
        public InputParameter InputToAdaptSelectionFrom
        {
            [ApiVersion("3.1.0")]
            get
            {
                return OutputMappingImpl.InputToAdaptSelectionFrom;
            }
        }

        internal DataFunctionOutputImpl OutputMappingImpl
        {
            get
            {
                return dataFunctionOutputMappingImpl.Value;
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.dataFunctionOutputMappingImpl);
        }

        [ApiVersion("3.1.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            { }

            internal static readonly PropertyName Reference = DocumentNode.PropertyNames.CreatePropertyName("Reference");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            { }

            public static readonly PropertyName OutputMappingImpl = DocumentNode.PropertyNames.CreatePropertyName("OutputMappingImpl");
        }

        internal abstract DataFunctionOutputType OutputType { get; }
        internal abstract string SummaryInformationForDisplay { get; }

        internal abstract T Accept<T>(IDataFunctionOutputVisitor<T> visitor);


        private void InitializeRuntimeProperties()
        {
            // Passes on changes to the implementation's Reference property as a Reference change
            // on this node, so listeners only need to watch the public output.
            CreateEventRelay(PropertyNames.Reference,
                ReferenceTrigger_);
        }

        private static Trigger ReferenceTrigger_(DocumentNode node)
        {
            var output = (DataFunctionOutput)node;
            // Looked up each time the trigger is made, so it follows whatever implementation the
            // output currently points at.
            return Trigger.CreatePropertyTrigger(output.OutputMappingImpl, 
                DataFunctionOutputImpl.PropertyNames.Reference);
        }
    }

    /// <summary>
    /// A builder to represent how a single output variable in a data frame should be mapped to a data structure available in Elteno.
    /// </summary>
    /// <seealso cref="DataFunction"/>
    [ApiVersion("3.1.0")]
    public abstract class DataFunctionOutputBuilder
    {
        private readonly List<DataTransformation> transformations;
        private InputParameter inputParameterToAdaptSelectionsFrom;

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataFunctionOutputBuilder()
            : this(new List<DataTransformation>(), null)
        { }

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataFunctionOutputBuilder(DataFunctionOutput output)
            : this(output.Transformations, output.InputToAdaptSelectionFrom)
        {
        }

        private DataFunctionOutputBuilder(IEnumerable<DataTransformation> transformations, InputParameter inputParameterToAdaptSelectionsFrom)
        {
            // Copies the transformations, so later changes to the builder's list don't reach the
            // output it was made from, and the reverse.
            this.transformations = new List<DataTransformation>(transformations);
            this.inputParameterToAdaptSelectionsFrom = inputParameterToAdaptSelectionsFrom;
        }

        /// <summary>
        /// Gets or sets the input parameter to adapt its state from, or <value>null</value> to adapt data from all input
        /// parameters that are attachable to the filter selection. Use <see cref="DataFunctionOutputBuilder.InputToAdaptSelectionsFrom"/> for
        /// <see cref="ColumnsOutput"/> and <see cref="DataFunctionOutput"/> for <see cref="ReplacementOutput"/>.
        /// </summary>
        public InputParameter InputToAdaptSelectionsFrom
        {
            [ApiVersion("3.1.0")]
            get
            {
                return inputParameterToAdaptSelectionsFrom;
            }
            [ApiVersion("3.1.0")]
            set
            {
                inputParameterToAdaptSelectionsFrom = value;
            }
        }

        /// <summary>
        /// The transformations to apply to this data function output before adding the add corresponding result.
        /// 
        /// Note that the transformations can not be modified by a data function that is currently updating.
        /// </summary>
        public IList<DataTransformation> Transformations
        {
            [ApiVersion("3.1.0")]
            get
            {
                return transformations;
            }
        }
    }
}
