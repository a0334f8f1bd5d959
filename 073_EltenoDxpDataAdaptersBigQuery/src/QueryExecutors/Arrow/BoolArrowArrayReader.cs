using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Implementation of the <see cref="ArrowArrayReader{TArrowArray,TArrowType}"/>
    /// delegate that returns the values of a <see cref="BooleanArray"/>
    /// </summary>
    public class BoolArrowArrayReader : ArrowArrayReader<BooleanArray, BooleanType>
    {
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        public BoolArrowArrayReader(BooleanType fieldType, SqlColumnName sqlColumnName)
            : base(fieldType, sqlColumnName)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<object> ReadArrowArray(BooleanArray arrowArray)
        {
            // GetValue returns a nullable bool, so null entries come through as null rather than
            // false.
            for (var i = 0; i < arrowArray.Length; i++)
                yield return arrowArray.GetValue(i);
        }
    }
}
