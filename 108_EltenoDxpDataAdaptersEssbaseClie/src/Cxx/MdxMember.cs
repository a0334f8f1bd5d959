/*
 * Mirrors a native member record field for field; its ushort DataType, ShareOption and
 * ConsolidationType codes can be compared with the values in Constants.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxMember
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string QualifiedName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string FullName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string AliasName;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string AttrValueImage;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string GenerationName;
    public ushort GenerationNumber;
    public ushort DataType;
    [MarshalAs(UnmanagedType.I1)]
    public bool SharedMember;
    [MarshalAs(UnmanagedType.I1)]
    public bool NameIsUnique;


    public ushort ShareOption;
    public ushort ConsolidationType;
    [MarshalAs(UnmanagedType.U1)]
    public byte SolveOrder;

    /// <summary>
    /// Parent is a raw native pointer, and PropertiesCount pairs with Properties, another raw
    /// pointer; marshalling follows neither, so they are read by hand.
    /// </summary>
    public nint Parent;
    public long PropertiesCount;
    public nint Properties;
}
