using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents the output of a join excluding row selections.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    public sealed class JoinOutput : DataFunctionOutput
    {
        #region Construction
        /// <summary>
        /// Only built from an existing implementation, so this wrapper holds no state of its own.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal JoinOutput(JoinOutputImpl impl) : base(impl)
        {
        }

        private JoinOutput(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the <see cref="DataTable"/> used as input when joining.
        /// </summary>
        /// <returns> A <see cref="DataTable"/> or null if the referenced <see cref="DataTable"/> does not exist.</returns>
        [ApiVersion("3.1.0")]
        public DataTable DataTableReference
        {
            // Null when the referenced table has been removed from the document.
            get
            {
                return Impl.DataTableReference;
            }
        }

        /// <summary>
        /// Gets the map defining the mapping between external and internal data columns.
        /// </summary>
        [ApiVersion("3.1.0")]
        public System.Collections.Generic.IDictionary<DataColumnSignature, DataColumnSignature> Map
        {
            get
            {
                // The map is immutable, so changing the join settings means building a new output
                // rather than editing this one.
                return Impl.Map;
            }
        }

        /// <summary>
        /// Gets the collection of the data columns in the data table that should not be added to the active table.
        /// </summary>
        [ApiVersion("3.1.0")]
        public System.Collections.Generic.IList<DataColumnSignature> IgnoredColumns
        {
            get
            {
                // Read-only in the same way as Map, and left out of the join when columns are
                // matched automatically.
                return Impl.IgnoredColumns;
            }
        }

        /// <summary>
        /// Gets the type of the join.
        /// </summary>
        /// <remarks>
        /// Default value is <see cref="JoinType.AddMatchingRows"/>.
        /// </remarks>
        [ApiVersion("3.1.0")]
        public JoinType JoinType
        {
            get
            {
                return Impl.JoinType;
            }
        }

        #endregion

        /// <summary>
        /// The base stores the implementation; this cast holds because the only constructor that
        /// takes an implementation takes a JoinOutputImpl.
        /// </summary>
        internal JoinOutputImpl Impl
        {
            get
            {
                return (JoinOutputImpl)OutputMappingImpl;
            }
        }

        /// <summary>
        /// Represents the names of the serializable properties.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DataFunctionOutput.PropertyNames
        {
        }
        #region IPersistable MEMBERS

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing is written beyond the base, since all the join state is kept and saved by
            // the implementation.
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
