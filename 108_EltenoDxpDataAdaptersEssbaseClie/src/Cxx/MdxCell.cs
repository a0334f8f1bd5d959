using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// One cell of a native MDX result; DoubleValue means nothing when IsMissing or NoAccess is set.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxCell
{
    [MarshalAs(UnmanagedType.I1)]
    public bool IsMissing;
    [MarshalAs(UnmanagedType.I1)]
    public bool NoAccess;
    public double DoubleValue;
}
