using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Callers must handle a null DataTableReference once the referenced table has been removed.
    /// </summary>
    internal interface ITableReferenceFittingModel
    {
        /// <summary>
        /// Gets the data table this fitting model references, or null, if the
        /// referenced data table is gone.
        /// </summary>
        DataTable DataTableReference { get; }
    }
}
