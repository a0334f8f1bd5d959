using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// A tuple of a native MDX axis; its member count is the axis's DimensionsCount.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxTuple
{
    /// <summary>
    /// Array of MdxMember pointers, the same addresses as in MdxQueryResult.Members.
    /// </summary>
    public nint Members;
}
