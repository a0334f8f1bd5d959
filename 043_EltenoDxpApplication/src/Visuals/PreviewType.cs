/*
 * Chooses what a preview shows: values, result properties or column properties.
 */
namespace Elteno.Dxp.Application.Visuals
{
    enum PreviewType
    {
        Values,
        ResultProperties,
        ColumnProperties,
    }
}
