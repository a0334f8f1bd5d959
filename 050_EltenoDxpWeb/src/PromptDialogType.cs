/*
 * Three prompt dialog types: Default, Compact and Wrapped.
 */
namespace Elteno.Dxp.Web
{
    internal enum PromptDialogType
    {
        Default,
        Compact,
        Wrapped
    }
}
