using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// One axis of a native MDX result: its dimensions and its tuples, each tuple holding one member
/// per dimension.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxAxis
{
    /// <summary>
    /// Number of MdxDimension pointers at Dimensions, and of member pointers in each tuple.
    /// </summary>
    public long DimensionsCount;
    public nint Dimensions;
    /// <summary>
    /// Number of MdxTuple pointers at Tuples.
    /// </summary>
    public long TuplesCount;
    public nint Tuples;
}
