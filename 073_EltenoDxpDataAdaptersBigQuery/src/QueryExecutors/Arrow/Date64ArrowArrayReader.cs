using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Implementation of the <see cref="ArrowArrayReader{TArrowArray,TArrowType}"/>
    /// delegate that returns the values of a <see cref="Date64Array"/>
    /// </summary>
    public class Date64ArrowArrayReader : ArrowArrayReader<Date64Array, Date64Type>
    {
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        public Date64ArrowArrayReader(Date64Type fieldType, SqlColumnName sqlColumnName)
            : base(fieldType, sqlColumnName)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<object> ReadArrowArray(Date64Array arrowArray)
        {
            // Each value is converted to a DateTime; millisecond counts are measured from the Unix
            // epoch under the Arrow date64 layout.
            for (var i = 0; i < arrowArray.Length; i++)
                yield return arrowArray.GetDateTime(i);
        }
    }
}
