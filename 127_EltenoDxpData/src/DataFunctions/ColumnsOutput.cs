using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// The columns output type.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public sealed class ColumnsOutput : DataFunctionOutput
    {
        #region Properties

        #region Public PropertyName arrays

        /// <summary>
        /// Abstract base class for property names in ColumnsOutput class
        /// </summary>
        [ApiVersion("3.1.0")]
        public abstract new class PropertyNames : DataFunctionOutput.PropertyNames
        {
            /// <summary>
            /// Prevent user from instantiating deriving class
            /// </summary>
            protected PropertyNames() { }

            /// <summary>
            /// DataTableReference const
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");
        }

        #endregion Public PropertyName arrays
        #endregion

        #region Constructors

        [DoNotUseOutsideAssembly]
        internal ColumnsOutput(ColumnsOutputImpl impl) : base(impl)
        {
            // Both constructors must set up the event relay, or a loaded document would not raise
            // DataTableReference updates.
            InitRuntimeProperties();
        }

        private ColumnsOutput(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            InitRuntimeProperties();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Reference to the table to which the columns will be added.
        /// </summary>
        public DataTable DataTableReference
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Returns whatever the implementation holds; may be null, which
                // SummaryInformationForDisplay shows as none.
                return Impl.TableReference;
            }
        }

        /// <summary>
        /// If update mode is active and added flag set then this setting indicates if new columns should be added during update.
        /// False if Update Mode is set to None.
        /// </summary>
        public bool AddNewColumnsWhenUpdating
        {
            [ApiVersion("3.1.0")]
            get
            {
                return Impl.AddNewColumnsWhenUpdating;
            }
        }

        /// <summary>
        /// All the new columns to be added to the data table reference
        /// </summary>
        public IList<DataColumn> ResultColumns
        {
            [ApiVersion("3.1.0")]
            get
            {
                return Impl.ResultColumns;
            }
        }

        /// <summary>
        /// The mapping of the results.
        /// </summary>
        internal ExternalProducerReference ProducerReference
        {
            get
            {
                return Impl.ProducerReference;
            }
        }

        #endregion

        #region Internal members

        #region Internal properties

        /// <summary>
        /// The output type.
        /// </summary>
        internal override DataFunctionOutputType OutputType
        {
            get
            {
                return DataFunctionOutputType.Columns;
            }
        }

        /// <summary>
        /// Returns a summary of the output mapping in a user friendly form.
        /// </summary>
        internal override string SummaryInformationForDisplay
        {
            get
            {
                DataTable table = DataTableReference;
                string name = (table == null) ? Resources.None : table.Name;
                return Localization.Format(Resources.DataFunctionsColumnsOutputAddColumnsToTable, name);
            }
        }

        /// <summary>
        /// The cast assumes this output was built with a ColumnsOutputImpl, as the internal
        /// constructor requires.
        /// </summary>
        ColumnsOutputImpl Impl => (ColumnsOutputImpl)this.OutputMappingImpl;

        #endregion Internal properties

        #endregion

        #region Internal implementation

        internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion

        /// <summary>
        /// Serializes the ColumnsOutput object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No own state is stored; everything lives in the implementation saved by the base.
            base.GetObjectData(info, context);
        }

        #region Property change triggers

        private static Trigger TableReferenceTrigger_(DocumentNode node)
        {
            // Watches the implementation's TableReference so the public DataTableReference can
            // report its changes.
            return Trigger.CreatePropertyTrigger(((ColumnsOutput)node).Impl, ColumnsOutputImpl.PropertyNames.TableReference);
        }

        #endregion

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }
        }

        void InitRuntimeProperties()
        {
            // If TableReference changes, send an update event from the special DataTableReference 
            // property.
            this.CreateEventRelay(PropertyNames.DataTableReference, TableReferenceTrigger_, EventRelayMode.PropagateEventsInAffectedViews);
        }

    }
}
