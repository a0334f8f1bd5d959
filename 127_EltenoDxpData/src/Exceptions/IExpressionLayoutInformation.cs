/*
 * Locates expression text by line and column within its source.
 */
namespace Elteno.Dxp.Data.Exceptions
{
    internal interface IExpressionLayoutInformation
    {
        int Line { get; }
        int Column { get; }
        string Text { get; }
    }
}
