using Elteno.Dxp.Data.Access.Odbc;

using Internals = Elteno.Dxp.Data.Adapters.Internals;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Interface for consuming cell data from an ODBC statement handle
    /// </summary>
    /// <typeparam name="TManaged">The managed type to consume</typeparam>
    internal interface ICellConsumer<in TManaged> : ICellConsumer {
        /// <summary>
        /// Stores already extracted data at the provided index
        /// </summary>
        /// <param name="data">The data to store</param>
        /// <param name="index">The 0-based index of the data</param>
        void ConsumeExtracted(TManaged data, int index);
    }
}
