using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Delegate for a method that given an Apache arrow array, reads
    /// out it's values and returns an ienumerable of these.
    /// </summary>
    public abstract class ArrowArrayReader<TArrowArray, TArrowType> : IArrowArrayReader
        where TArrowArray : IArrowArray where TArrowType : ArrowType
    {
        /// <summary>
        /// Reads out all the values of a given imported apache arrow array.
        /// </summary>
        /// <param name="arrowArray">The array to read.</param>
        /// <returns>An IEnumerable with the values read out of the array.</returns>
        public abstract IEnumerable<object> ReadArrowArray(TArrowArray arrowArray);

        /// <summary>
        /// Creates a new arrow array reader.
        /// </summary>
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        protected ArrowArrayReader(TArrowType fieldType, SqlColumnName sqlColumnName)
        {
            // The column name may be null for arrays nested inside a struct or list, so it is
            // stored without a check.
            SqlColumnName = sqlColumnName;
            FieldType = fieldType;
        }

        /// <summary>
        /// The name of the sql column which is implemented by this arrow array. May be null.
        /// </summary>
        public virtual SqlColumnName SqlColumnName { get; }

        /// <summary>
        /// The type of arrow array/field that this array reader is able to read.
        /// </summary>
        public virtual TArrowType FieldType { get; }

        /// <summary>
        /// Non-generic entry point used through IArrowArrayReader; the cast throws
        /// InvalidCastException if the array does not match TArrowArray, so callers must pair each
        /// reader with the array of its own field type.
        /// </summary>
        public IEnumerable<object> ReadArrowArray(IArrowArray arrowArray)
            => ReadArrowArray((TArrowArray) arrowArray);
    }
}
