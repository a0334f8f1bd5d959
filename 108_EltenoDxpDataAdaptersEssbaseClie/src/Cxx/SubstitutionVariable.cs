/*
 * Pairs a variable name and value with the application and database they belong to, as four UTF-16
 * string pointers in native field order.
 */
using System.Runtime.InteropServices;
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct SubstitutionVariable
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ApplicationName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string DatabaseName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string VariableName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string VariableValue;
}
