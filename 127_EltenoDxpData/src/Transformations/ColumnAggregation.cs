using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// A column together with the name of the aggregation method applied to it in a
    /// <see cref="PivotTransformation">Pivot Transformation</see>.
    /// <para>This object is immutable</para>
    /// </summary>
    [Serializable()]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class ColumnAggregation : ISerializable
    {
        private readonly DataColumnSignature column;
        private readonly string aggregation;

        /// <summary>
        /// Creates an instance of <see cref="ColumnAggregation" />
        /// </summary>
        /// <param name="column">The column to aggregate, or null for an aggregation without a column such as Count.</param>
        /// <param name="aggregation">The name of the aggregation method.</param>
        [ApiVersion("2.1.0")]
        public ColumnAggregation(DataColumnSignature column, string aggregation)
        {
            this.column = column;
            this.aggregation = aggregation;
        }

        /// <summary>
        /// Gets the column to aggregate; null when the aggregation takes no column.
        /// </summary>
        public DataColumnSignature Column
        {
            [ApiVersion("2.1.0")]
            get { return this.column; }
        }

        /// <summary>
        /// Gets the name of the aggregation method.
        /// </summary>
        public string Aggregation
        {
            [ApiVersion("2.1.0")]
            get { return this.aggregation; }
        }

        #region Serialization

        /// <summary>
        /// Creates an instance of <see cref="ColumnAggregation" /> from serialized data.
        /// </summary>
        private ColumnAggregation(SerializationInfo info, StreamingContext context)
        {
            this.column = (DataColumnSignature)info.GetValue("Column", typeof(DataColumnSignature));
            this.aggregation = info.GetString("Aggregation");
        }

        /// <inheritdoc />
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Column", this.column, typeof(DataColumnSignature));
            info.AddValue("Aggregation", this.aggregation);
        }

        #endregion
    }
}
