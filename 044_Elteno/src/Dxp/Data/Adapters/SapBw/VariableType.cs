/*
 * Members are numbered from 1, so the default value 0 names none of them.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum VariableType
    {
        Member=1,
        Numeric=2,
        Hierarchy=3
    }
}
