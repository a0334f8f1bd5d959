using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

/// <summary>
/// One generation (level) of a native dimension record.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct GenerationMetadata
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UniqueName;
    public ushort GenerationNumber;
    public int LevelType;
    public ushort DataType;
}
