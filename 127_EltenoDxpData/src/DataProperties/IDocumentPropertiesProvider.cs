/*
 * Supplies the DataPropertyContainer that holds document properties.
 */
using Elteno.Dxp.Data.Transformations;

namespace Elteno.Dxp.Data.DataProperties
{
    internal interface IDocumentPropertiesProvider
    {
        DataPropertyContainer DataPropertyContainer { get; }
    }
}
