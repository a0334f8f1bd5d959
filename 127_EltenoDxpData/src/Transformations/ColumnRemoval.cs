using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Describes a remove columns operation for an <see cref="ExpressionTransformation">Expression Transformation</see>.
    /// <para>This object is immutable</para>
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class ColumnRemoval : ISerializable
    {
        private readonly ColumnSelection columnSelection;

        /// <summary>
        /// Creates an instance of <see cref="ColumnRemoval" />
        /// </summary>
        /// <param name="columnSelection">The columns to remove.</param>
        [DoNotUseOutsideAssembly]
        internal ColumnRemoval(ColumnSelection columnSelection)
        {
            Robustness.ValidateArgumentNotNull("columnSelection", columnSelection);
            this.columnSelection = columnSelection;
        }

        /// <summary>
        /// Gets the columns to remove.
        /// </summary>
        public ColumnSelection ColumnSelection
        {
            [ApiVersion("2.1.0")]
            get { return this.columnSelection; }
        }

        #region Serialization
        private ColumnRemoval(SerializationInfo info, StreamingContext context)
        {
            this.columnSelection = (ColumnSelection)info.GetValue("ColumnSelection", typeof(ColumnSelection));
        }

        [ApiVersion("2.1.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ColumnSelection", this.columnSelection, typeof(ColumnSelection));
        }
        #endregion
    }
}
