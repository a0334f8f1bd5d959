/*
 * Style numbers for stylesheet text, declared out of numeric order; Comment here is 22.
 */
namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal enum StyleSheetStyles
    {
        Element = 11,
        Default = 32,
        ClassSelector = 17,
        Invalid = 12,
        Function = 13,
        Variable = 18,
        Property = 19,
        String = 16,
        PseudoClassSelector = 20,
        Color = 21,
        Comment = 22,
    }
}
