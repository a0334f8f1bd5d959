/*
 * Style numbers for highlighting, most taken straight from NcfeStyles.
 */
namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal enum CustomStyles
    {
        Default = 32,
        Invalid = NcfeStyles.Invalid,
        Identifier = NcfeStyles.Identifier,
        Method = NcfeStyles.Method,
        String = NcfeStyles.String,
        ReservedWord = NcfeStyles.ReservedWord,
        LineComment = NcfeStyles.Comment,
        /// <summary>
        /// Comment is 20 in NcfeStyles, so BlockComment is 21 while LineComment stays 20.
        /// </summary>
        BlockComment = NcfeStyles.Comment+1
    }
}
