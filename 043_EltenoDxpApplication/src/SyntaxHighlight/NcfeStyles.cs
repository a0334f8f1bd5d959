/*
 * Style numbers for one highlighting syntax; values skip 14, 15 and 21 through 31.
 */
namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal enum NcfeStyles
    {
        Alias = 11,
        Invalid = 12,
        Method = 13,
        String = 16,
        Identifier = 17,
        Preprocessor = 18,
        ReservedWord = 19,
        Comment = 20,
        Default = 32
    }
}
