/*
 * Path token contract exposing one flag, IsParentPointer.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree
{
    public interface IDataTreePathToken
    {
        bool IsParentPointer { get; }
    }
}
