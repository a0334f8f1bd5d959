/*
 * Members are numbered from 1, so default(0) matches none of them.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum VariableSelectionType
    {
        OneValue=1,
        Interval=2,
        Complex=3,
        MultiValue=4
    }
}
