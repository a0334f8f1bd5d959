/*
 * Two-member internal enumeration; Leaf is 0 and InnerNode is 1.
 */
namespace Elteno.Dxp.Application.Filters
{
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;

    internal enum HierarchyFilterViewNodeType
    {
        Leaf,
        InnerNode
    }
}
