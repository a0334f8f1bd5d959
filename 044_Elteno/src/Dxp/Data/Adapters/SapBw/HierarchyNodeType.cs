/*
 * Node kinds with explicit values; default(0) is Cube, while Unknown is 7.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum HierarchyNodeType
    {
        Cube=0,
        BexVariable=1,
        Fact = 2,
        Dimension = 3,
        Hierarchy = 4,
        Level = 5,
        NamedSet = 6,
        Unknown = 7
    }
}
