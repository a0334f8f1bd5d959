using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
    /// <summary>
    /// Byte order used in a well-known binary geometry.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum WKBByteOrder : byte {
        /// <summary>
        /// Big endian byte order. Most significant value first.
        /// </summary>
        XDR = 0,
        /// <summary>
        /// Little endian byte order. Least significant value first.
        /// </summary>
        NDR = 1
    }
}
