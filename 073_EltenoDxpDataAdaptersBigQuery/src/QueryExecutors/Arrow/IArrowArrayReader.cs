/*
 * Contract for turning one Arrow array into a sequence of per-row values.
 */
using System.Collections.Generic;
using Apache.Arrow;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow {
    public interface IArrowArrayReader {
        IEnumerable<object> ReadArrowArray(IArrowArray arrowArray);
    }
}
