/*
 * Carries one dimension's names, type, sizes and generation range in native field order. The
 * generation and hierarchy lists are not marshalled; each comes as a long count plus a raw
 * pointer.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct DimensionMetadata
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UniqueName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Description;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Category;
    public ushort DimensionType;
    [MarshalAs(UnmanagedType.I1)]
    public bool Dynamic;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DimensionDistributionType;
    public ulong DeclaredDimensionSize;
    public ulong ActualDimensionSize;
    public ushort MinGenerationNumber;
    public ushort MaxGenerationNumber;
    /// <summary>
    /// The count sits just before the pointer it goes with, and both lists must be walked by hand.
    /// </summary>
    public long GenerationsCount;
    public nint Generations;
    public long HierarchiesCount;
    public nint Hierarchies;
}
