/*
 * Reads any primitive Arrow array by yielding each element's value in index order, boxed as
 * object, with null slots coming through as null.
 */
using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow {
    public class PrimitiveArrowArrayReader<T, T2, T3> : ArrowArrayReader<T, T2> where T : PrimitiveArray<T3> where T2 : ArrowType where T3 : struct, System.IEquatable<T3> {
        public PrimitiveArrowArrayReader(T2 fieldType, SqlColumnName sqlColumnName) : base(fieldType, sqlColumnName) {
        }
        
        /// <summary>
        /// Iteration is deferred, so the array is read only as the caller enumerates the result.
        /// </summary>
        public override IEnumerable<object> ReadArrowArray(T arrowArray) {
            for (int i = 0; i < arrowArray.Length; i++) {
                yield return arrowArray.GetValue(i);
            }
        }
    }
}
