using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Configuration type for computing the output of a <see cref="DataFunction"/>  that joins a subset of data to a <see cref="DataTable"/>.  
    /// </summary>
    [SuppressMessage("DxpRules", "DXP009", Justification = "Approved breaking change")]
    [PersistenceVersion(6,0)]
    [Serializable]
    [ApiVersion("3.1.0")]
    public sealed class JoinOutput : DataFunctionOutput
    {
        #region persistence constructors
        /// <summary>
        /// Wraps an existing implementation; the runtime event relay has to be rebuilt here, as in
        /// the deserialization constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal JoinOutput(JoinOutputImpl impl)
            : base(impl)
        {
            
            InitRuntimeProperties();
        }

        private JoinOutput(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The relay is not persisted, so it is created again after deserialization.
            InitRuntimeProperties();
        }
        #endregion

        #region properties
        /// <summary>
        /// The data table that will receive the joined data.
        /// </summary>
        public DataTable DataTableReference { [ApiVersion("3.1.0")] get { return Impl.DataTableReference; } }

        /// <summary>
        /// The mapping between data function output and a data table for the joined data.
        /// </summary>
        public IDictionary<DataColumnSignature, DataColumnSignature> Map { [ApiVersion("3.1.0")] get { return Impl.Map; } }

        /// <summary>
        /// The columns in the data function output that will be ignored.
        /// </summary>
        public IList<DataColumnSignature> IgnoredColumns { [ApiVersion("3.1.0")] get { return Impl.IgnoredColumns; } }

        /// <summary>
        /// Gets the type of join used when joining the <see cref="JoinOutput"/> to the <see cref="DataTableReference"/>.
        /// </summary>
        public JoinType JoinType { [ApiVersion("3.1.0")] get { return Impl.JoinType; } }

        /// <summary>
        /// Gets the producer reference from its implementation.
        /// </summary>
        internal NameMappers.ExternalProducerReference ProducerReference { get { return Impl.ProducerReference; } }

        #endregion

        #region documentnode overrides

        internal override DataFunctionOutputType OutputType
        {
            get { return DataFunctionOutputType.Join; }
        }

        #endregion

        #region PropertyUncheckedChanged

        internal override string SummaryInformationForDisplay
        {
            get
            {
                DataTable table = DataTableReference;
                // A missing target table is shown as None in the summary, never as an empty name.
                string tableName = table == null ? Properties.Resources.None : table.Name;

                return Localization.Format(Properties.Resources.DataFunctionsJoinOutputJoinColumnsToTable, tableName);
            }
        }
        #endregion

        #region private properties

        /// <summary>
        /// The cast assumes this wrapper was always built around a JoinOutputImpl; any other
        /// implementation type throws.
        /// </summary>
        internal JoinOutputImpl Impl { get { return (JoinOutputImpl)OutputMappingImpl; } }

        #endregion

        #region Utilities

        internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
        {
            // Double dispatch: the visitor gets the join-specific overload, which checks the
            // target table and then uses the producer reference.
            return visitor.Visit(this);
        }

        #endregion

        #region persistence specific
        /// <summary>
        /// Gets the serializable object data.
        /// </summary>
        /// <param name="info">The store where data is to be serialized.</param>
        /// <param name="context">The destination context for the serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion



        #region private specific

        #region static methods



        /// <summary>
        /// Property-change events for DataTableReference are passed on from the implementation's
        /// TableReference property, because this wrapper holds no state of its own.
        /// </summary>
        private static Trigger TableReferenceTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((JoinOutput)node).Impl, JoinOutputImpl.PropertyNames.TableReference);
        }
        #endregion

        #region instance methods
        private void InitRuntimeProperties()
        {
            // Listeners of DataTableReference on this wrapper are notified when the
            // implementation's table reference changes.
            CreateEventRelay(PropertyNames.DataTableReference, TableReferenceTrigger_);
        }

        #endregion

        #endregion

        #region Property Target Names



        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DataFunctionOutput.PropertyNames

        {
            [ApiVersion("3.1.0")]

            public static readonly PropertyName DataTableReference = CreatePropertyName(nameof(DataTableReference));

        }
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
        }

        #endregion
    }
}
