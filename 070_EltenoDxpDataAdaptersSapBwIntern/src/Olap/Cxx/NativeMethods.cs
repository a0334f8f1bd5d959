/*
 * Shares one NativeMethods64 instance, typed as INativeMethods, with every caller.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal static class NativeMethods
    {
        public static readonly INativeMethods Instance = new NativeMethods64();
    }
}
