/*
 * Four UTF-16 string pointers naming one dimension; the order Name, Alias, UniqueName, Description
 * must match the native struct.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct DimensionNameData
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Alias;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UniqueName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Description;
}
