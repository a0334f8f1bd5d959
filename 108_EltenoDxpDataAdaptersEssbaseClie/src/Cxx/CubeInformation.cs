/*
 * Holds the times of the last outline change, data load and calculation, each given both as an
 * unsigned 64-bit number and as text.
 */
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct CubeInformation
{
    /// <summary>
    /// Each number precedes its string counterpart, and the pairs must keep this order to match the
    /// native layout.
    /// </summary>
    public ulong OutlineModificationTimestamp;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string OutlineModificationTime;
    public ulong DbLoadedTimestamp;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DbLoadedTime;
    public ulong DbCalculatedTimestamp;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DbCalculatedTime;
}
