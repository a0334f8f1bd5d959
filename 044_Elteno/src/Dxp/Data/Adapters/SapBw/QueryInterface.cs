/*
 * Query interface choices; OlapBapi is first, so it is the default (0).
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum QueryInterface
    {
        OlapBapi,
        RsrMdx,
        Odbo
    }
}
