using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Implementation of the <see cref="ArrowArrayReader{TArrowArray,TArrowType}"/>
    /// delegate that returns the values of a <see cref="Date32Array"/>
    /// </summary>
    public class Date32ArrowArrayReader : ArrowArrayReader<Date32Array, Date32Type>
    {
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        public Date32ArrowArrayReader(Date32Type fieldType, SqlColumnName sqlColumnName)
            : base(fieldType, sqlColumnName)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<object> ReadArrowArray(Date32Array arrowArray)
        {
            // Each value is converted to a DateTime; day counts are measured from the Unix epoch
            // under the Arrow date32 layout.
            for (var i = 0; i < arrowArray.Length; i++)
                yield return arrowArray.GetDateTime(i);
        }
    }
}
