using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// Root of a native MDX result: each count gives the number of pointers in the array that
/// follows it (members, axes, cells).
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxQueryResult
{
    /// <summary>
    /// Number of MdxMember pointers at Members.
    /// </summary>
    public long MembersCount;
    public nint Members;
    /// <summary>
    /// Number of MdxAxis pointers at Axes.
    /// </summary>
    public long AxesCount;
    public nint Axes;
    /// <summary>
    /// Number of MdxCell pointers at CellSet.
    /// </summary>
    public long CellsCount;
    public nint CellSet;
}
