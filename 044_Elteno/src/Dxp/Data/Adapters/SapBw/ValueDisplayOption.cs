/*
 * Display choices; Key is first, so it is the default value (0).
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum ValueDisplayOption
    {
        Key,
        Text,
        KeyText,
        TextKey
    }
}
