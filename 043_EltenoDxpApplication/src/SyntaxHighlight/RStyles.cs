/*
 * Style numbers for another syntax; several share values with NcfeStyles, such as Invalid 12 and
 * String 16, while Comment is 11.
 */
namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal enum RStyles
    {
        Comment = 11,
        Default = 32,
        Identifier = 17,
        Invalid = 12,
        ReservedWord = 19,
        String = 16,
        SpecialWord = 22,
        SpecialOperator = 23,
        FunctionIdentifier = 24,
        BackQuoteName = 25,
        Number = 26
    }
}
