/*
 * Describes one account member in the exact native field order, so the struct can be marshalled
 * straight from native memory. Any reordering or type change reads fields at the wrong offsets.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct AccountMetadata
{
    /// <summary>
    /// Single-character codes the string ConsolidationOperator field can be compared against, in
    /// the same order as the numeric ConsolidationType codes in Constants.
    /// </summary>
    public const string ConsolidationOperatorAdd = "+";
    public const string ConsolidationOperatorSub = "-";
    public const string ConsolidationOperatorMult = "*";
    public const string ConsolidationOperatorDiv = "/";
    public const string ConsolidationOperatorPercent = "%";
    public const string ConsolidationOperatorNoop = "~";
    public const string ConsolidationOperatorNever = "^";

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
    public ushort DataType;
    public ushort GenerationNumber;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string ConsolidationOperator;
    /// <summary>
    /// Marshalled as one byte to match a one-byte native boolean rather than the four-byte default
    /// for bool.
    /// </summary>
    [MarshalAs(UnmanagedType.I1)]
    public bool SharedMember;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DataStorage;
    public ushort ShareOption;
    public ushort ConsolidationType;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string Expression;
    public byte SolveOrder;

    /// <summary>
    /// Left as a raw native pointer that marshalling does not follow, so reading the enclosing
    /// label needs a separate step such as Marshal.PtrToStructure.
    /// </summary>
    public nint EnclosingLabel;
}
