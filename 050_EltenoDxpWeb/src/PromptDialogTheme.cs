/*
 * Visual theme choice for prompt dialogs: Default or Modern.
 */
namespace Elteno.Dxp.Web
{
    internal enum PromptDialogTheme
    {
        Default,
        Modern
    }
}
