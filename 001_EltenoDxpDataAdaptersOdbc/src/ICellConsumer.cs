using Elteno.Dxp.Data.Access.Odbc;
using Internals = Elteno.Dxp.Data.Adapters.Internals;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Interface for consuming cell data from an ODBC statement handle
    /// </summary>
    internal interface ICellConsumer {
        /// <summary>
        /// Consumes the data from the ODBC statement handle at the specified index, and stores the
        /// value in the local cache
        /// </summary>
        /// <param name="statementHandle">The ODBC statement handle</param>
        /// <param name="index">The 0-based index of the cell</param>
        void Consume(Handle statementHandle, int index);
    }
}
