using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// A cube as the native cube list names it: the application it belongs to and its own name.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct QualifiedCubeName
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ApplicationName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string CubeName;
}
