/*
 * Mirrors one native account label record field for field: three UTF-16 string pointers, then
 * ParentLabel left as a raw native pointer.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct AccountLabel
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string FullName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Alias;

    public nint ParentLabel;
}
