using System;
using System.Collections.Generic;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    /// <summary>
    /// Implementation of the <see cref="ArrowArrayReader{TArrowArray,TArrowType}"/>
    /// delegate that is able to read the the values stored in a <see cref="Decimal256Array"/>.
    /// </summary>
    public class Decimal256ArrowArrayReader : ArrowArrayReader<Decimal256Array, Decimal256Type>
    {
        /// <param name="fieldType">The type of the arrow array the created reader is able to read.</param>
        /// <param name="sqlColumnName">The original column name of this array in the base table. Can be null if this array is not a field in the top level record batch.</param>
        public Decimal256ArrowArrayReader(Decimal256Type fieldType, SqlColumnName sqlColumnName)
            : base(fieldType, sqlColumnName)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<object> ReadArrowArray(Decimal256Array arrowArray)
        {
            for (var i = 0; i < arrowArray.Length; i++)
            {
                // Declared outside the try block because C# forbids yield return inside a try that
                // has a catch clause.
                decimal? decimalValue;
                
                try
                {
                    // Decimal256 values can exceed the range of System.Decimal, which makes
                    // GetValue throw OverflowException.
                    decimalValue = arrowArray.GetValue(i);
                }
                catch (OverflowException ex)
                {
                    // SqlColumnName is null for nested arrays, so the error then shows no column
                    // name.
                    throw ArrowHelper.DecimalOverflowToDataAdapterException(ex, SqlColumnName?.ColumnName, FieldType.Name);
                }
                
                yield return decimalValue;
            }
        }
    }
}
