/*
 * Internal five-member enumeration, Panel through Gap, numbered 0 to 4 by declaration order.
 */
namespace Elteno.Dxp.Application.Layout
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal enum LinkedRectangleKind
    {
        Panel,
        Splitter,
        Cross,
        Overlap,
        Gap
    }
}
