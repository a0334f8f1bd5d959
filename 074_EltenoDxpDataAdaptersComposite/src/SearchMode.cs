/*
 * Search scope choices; a missing or unmatched preference value gives Full.
 */
namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal enum SearchMode
    {
        Full,
        TablesOnly,
        None,
    }
}
