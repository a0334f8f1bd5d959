/*
 * Names a dimension in MDX form, with IsAccount marshalled as one byte to match the native bool.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxDimension
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UniqueName;
    [MarshalAs(UnmanagedType.I1)]
    public bool IsAccount;
}
