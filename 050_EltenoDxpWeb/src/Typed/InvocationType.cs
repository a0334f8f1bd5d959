/*
 * Splits invocations into those that read and those that modify.
 */
namespace Elteno.Dxp.Web.Typed
{
    internal enum InvocationType
    {
        Read,
        Modify
    }
}
