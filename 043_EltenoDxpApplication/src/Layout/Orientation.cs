/*
 * Persisted two-member enumeration: Horizontal is 0 and Vertical is 1.
 */
namespace Elteno.Dxp.Application.Layout
{
    using Elteno.Dxp.Framework.Persistence;

    [PersistenceVersion(2, 0)]
    internal enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
