/*
 * Entry requirement choices; Optional is first, so it is the default (0).
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
    internal enum VariableEntryType
    {
        Optional,
        MandatoryNullable,
        Mandatory
    }
}
