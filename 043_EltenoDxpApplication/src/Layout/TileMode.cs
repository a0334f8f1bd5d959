/*
 * Public enumeration of four tiling modes, Horizontally through Maximize, numbered 0 to 3 in
 * order.
 */
namespace Elteno.Dxp.Application.Layout
{
    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    public enum TileMode
    {
        [ApiVersion("2.0")]
        Horizontally,

        [ApiVersion("2.0")]
        Vertically,

        [ApiVersion("2.0")]
        Evenly,

        [ApiVersion("2.0")]
        Maximize,
    }
}
