/*
 * An empty type with only a parameterless constructor and no state.
 */
namespace Elteno.Dxp.Data.Cursors
{
    internal sealed class CursorRow
    {
        public CursorRow()
        {
        }
    }
}
