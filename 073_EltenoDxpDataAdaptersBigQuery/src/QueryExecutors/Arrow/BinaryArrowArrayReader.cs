using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Implementation of the <see cref="ArrowArrayReader{TArrowArray,TArrowType}"/>
    /// delegate that returns an IEnumerable of byte arrays out of a
    /// <see cref="BinaryArray"/>.
    /// </summary>
    public class BinaryArrowArrayReader : ArrowArrayReader<BinaryArray, BinaryType>
    {
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        public BinaryArrowArrayReader(BinaryType fieldType, SqlColumnName sqlColumnName)
            : base(fieldType, sqlColumnName)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<object> ReadArrowArray(BinaryArray arrowArray)
        {
            // Null entries are returned as null; each value is copied into a new array so it stays
            // valid after the batch buffers are gone.
            for (var i = 0; i < arrowArray.Length; i++)
                yield return arrowArray.IsNull(i) ? null : arrowArray.GetBytes(i).ToArray();
        }
    }
}
