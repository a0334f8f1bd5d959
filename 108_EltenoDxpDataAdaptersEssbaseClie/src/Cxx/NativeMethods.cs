namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
    /// <summary>
    /// The single shared entry point for native calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>  Instance of specific implementation of underlying native access. </summary>
        public static readonly INativeMethods Instance = new NativeMethods64();
    }
}
