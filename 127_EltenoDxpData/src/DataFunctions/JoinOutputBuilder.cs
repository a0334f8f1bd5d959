using System.Collections.Generic;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Provides means to build an instance of <see cref="JoinOutput"/>.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class JoinOutputBuilder : DataFunctionOutputBuilder
    {
        /// <summary>
        /// Keyed by the signature on one side of the join; a second entry for the same key replaces
        /// the first rather than adding a pair.
        /// </summary>
        private readonly Dictionary<DataColumnSignature, DataColumnSignature> map;
        private readonly List<DataColumnSignature> ignoredColumns;
        /// <summary>
        /// Held through a handle rather than directly, so the builder does not keep the table node
        /// itself; DataTable reads it back through Node.
        /// </summary>
        private DocumentNodeHandle<DataTable> dataTable;
        /// <summary>
        /// Null when the public constructor is used; the built output then adds columns to the
        /// table's own producer.
        /// </summary>
        private readonly DocumentNodeHandle<DataColumnProducer> producerToAddColumnsTo;
        private JoinType joinType;
        private bool isMatchOnNull;

        /// <summary>
        /// Creates a new instance of the <see cref="JoinOutputBuilder"/> class.
        /// </summary>
        /// <param name="dataTable">The data table to join with.</param>
        /// <param name="joinType">The type of the join.</param>
        [ApiVersion("3.1.0")]
        public JoinOutputBuilder(DataTable dataTable, JoinType joinType) : this(dataTable, null, new Dictionary<DataColumnSignature, DataColumnSignature>(), new List<DataColumnSignature>(), joinType, false)
        {
        }

        /// <summary>
        /// Internal since <see cref="JoinOutput"/> and <see cref="AddColumnsSettings"/> needs to become immutable before becoming public.
        /// </summary>
        internal JoinOutputBuilder(DataTable dataTable, DataColumnProducer producerToAddColumnsTo, AddColumnsSettings settings) : this(dataTable, producerToAddColumnsTo, settings.Map, settings.IgnoredColumns, settings.JoinType, settings.TreatEmptyValuesAsEqual)
        {
        }

        /// <summary>
        /// Initializes the builder with all of its settings.
        /// </summary>
        private JoinOutputBuilder(DataTable dataTable, DataColumnProducer producerToAddColumnsTo, IDictionary<DataColumnSignature, DataColumnSignature> map, IReadOnlyList<DataColumnSignature> ignoredColumns, JoinType joinType, bool isMatchOnNull)
        {
            // The table is the only required setting; map, ignored columns and producer may all be
            // empty or null.
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
            // Copied so that edits made through Map or IgnoredColumns never reach the caller's
            // dictionary, list or AddColumnsSettings.
            this.map = new Dictionary<DataColumnSignature, DataColumnSignature>(map);
            this.ignoredColumns = new List<DataColumnSignature>(ignoredColumns);
            this.joinType = joinType;
            // Wrapped even when null; Node then yields null and Build passes null on.
            this.producerToAddColumnsTo = new DocumentNodeHandle<DataColumnProducer>(producerToAddColumnsTo);
            // The public constructor passes false, so null keys never match unless the internal
            // path sets this from AddColumnsSettings.
            this.isMatchOnNull = isMatchOnNull;
        }

        /// <summary>
        /// Gets or sets the data table to join with.
        /// </summary>
        public DataTable DataTable
        {
            [ApiVersion("3.1.0")]
            get
            {
                return dataTable.Node;
            }
            [ApiVersion("3.1.0")]
            set
            {
                // Keeps the rule that a built output always has a table; a null here is rejected
                // at once rather than in Build.
                Robustness.ValidateArgumentNotNull("dataTable", value);
                dataTable = new DocumentNodeHandle<DataTable>(value);
            }
        }

        /// <summary>
        /// Gets the map between the data columns that will be used when the join is performed.
        /// </summary>
        public IDictionary<DataColumnSignature, DataColumnSignature> Map
        {
            [ApiVersion("3.1.0")]
            get
            {
                // Returned as the live dictionary, so callers add mappings by editing it; an empty
                // map makes the output match columns automatically.
                return map;
            }
        }

        /// <summary>
        /// Gets the collection of data columns in the data table that should not be added to the active table.
        /// </summary>
        public IList<DataColumnSignature> IgnoredColumns
        {
            [ApiVersion("3.1.0")]
            get
            {
                return ignoredColumns;
            }
        }

        /// <summary>
        /// Gets and sets the type of the join.
        /// </summary>
        /// <remarks>
        /// Valid input for this property is any value defined in the <see cref="JoinType"/> enumeration.
        /// </remarks>
        public JoinType JoinType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return joinType;
            }
            [ApiVersion("3.1.0")]
            set
            {
                // Rejects undefined numeric casts of JoinType before they are stored and later
                // persisted.
                Robustness.ValidateEnum("joinType", typeof(JoinType), value);
                joinType = value;
            }
        }

        /// <summary>
        /// Gets and sets a bool to determine whether two equal values are considered to be the same or not. 
        /// <para>If set to true, null always matches null, </para>
        ///       If set to false, null always is considered different from another null.
        /// </summary>
        internal bool IsMatchOnNull
        {
            get { return isMatchOnNull; }
            set { isMatchOnNull = value; }
        }

        /// <summary>
        /// Creates a <see cref="JoinOutput"/> representing the specified <see cref="DataTable"/> or <see cref="DataColumnProducer"/>.
        /// </summary>
        /// <returns>An instance of <see cref="JoinOutput"/></returns>
        [DoNotUseOutsideAssembly]
        internal JoinOutputImpl Build()
        {
            // Checked again because the handle can give null when the table node is no longer
            // live.
            Robustness.Validate(DataTable != null, "A datatable must be set for the builder to be valid.");
            // Map and IgnoredColumns are copied into immutable collections by the output, so later
            // edits to this builder do not change it.
            return new JoinOutputImpl(DataTable, Map, JoinType, IgnoredColumns, Transformations, InputToAdaptSelectionsFrom, IsMatchOnNull, producerToAddColumnsTo.Node);
        }
    }
}
