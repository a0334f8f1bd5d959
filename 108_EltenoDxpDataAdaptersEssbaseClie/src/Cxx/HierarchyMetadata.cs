/*
 * Describes one hierarchy with its names, alias, description, a one-byte Dynamic flag and its
 * deepest generation number, in the exact field order of the native struct.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct HierarchyMetadata
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UniqueName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string FullName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Alias;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Description;
    [MarshalAs(UnmanagedType.I1)]
    public bool Dynamic;
    public ushort MaxGenerationNumber;
}
