using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// The type of objects implementing this interface have information about a data table that can be utilized.
    /// </summary>
    internal interface IHasDataTableReference
    {
        /// <summary>
        /// Gets the table reference for this object.
        /// </summary>
        DataTable DataTableReference { get; }
        }
}
