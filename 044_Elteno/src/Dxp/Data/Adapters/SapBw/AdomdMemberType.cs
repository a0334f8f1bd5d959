/*
 * Member kinds; Unknown comes first, so it is the default value (0).
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum AdomdMemberType
    {
        Unknown,
        Regular,
        All,
        Measure,
        Formula
    }
}
