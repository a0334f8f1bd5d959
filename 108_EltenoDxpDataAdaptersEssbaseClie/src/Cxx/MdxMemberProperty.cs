/*
 * Holds one named property whose Type code is one of the constants below, with room for a number
 * in DoubleValue or text in StringValue.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct MdxMemberProperty
{
    /// <summary>
    /// Codes compared against the Type field.
    /// </summary>
    public const byte UnsignedLongType = 1;
    public const byte StringType = 2;
    public const byte BoolType = 3;
    public const byte DoubleType = 4;
    public const byte DateTimeType = 4;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string Name;
    [MarshalAs(UnmanagedType.I1)]
    public byte Type;
    public double DoubleValue;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string StringValue;
}
