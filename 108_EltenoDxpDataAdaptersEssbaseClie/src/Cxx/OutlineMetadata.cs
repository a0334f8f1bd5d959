/*
 * Top-level native record for a loaded outline: settings as flags and strings, then raw pointers
 * to cube information and to the account, dimension, account label and substitution variable
 * lists. Each list comes as a long count followed by a pointer. Marshalling follows none of these
 * pointers, so each is read separately by its element type, such as AccountMetadata or
 * SubstitutionVariable.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct OutlineMetadata
{
    [MarshalAs(UnmanagedType.I1)]
    public bool CaseSensitive;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string OutlineType;
    [MarshalAs(UnmanagedType.I1)]
    public bool SupportsDuplicateMemberNames;
    [MarshalAs(UnmanagedType.I1)]
    public bool SupportsTypedMembers;
    [MarshalAs(UnmanagedType.I1)]
    public bool SupportsVaryingAttributes;
    /// <summary>
    /// Kept as a raw byte, not a bool, so every value the native side sends survives marshalling
    /// unchanged.
    /// </summary>
    [MarshalAs(UnmanagedType.U1)]
    public byte ImpliedShare;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DateFormatString;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string AccountDimensionName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DefaultMeasureUniqueName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string AliasTableName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ApplicationStorageType;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ApplicationLocale;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string UnicodeMode;

    public nint CubeInformation;

    /// <summary>
    /// Each count must stay directly before its pointer to match the native layout.
    /// </summary>
    public long AccountsCount;
    public nint Accounts;
    public long DimensionsCount;
    public nint Dimensions;
    public long AccountLabelsCount;
    public nint AccountLabels;
    public long SubstitutionVariablesCount;
    public nint SubstitutionVariables;
}
