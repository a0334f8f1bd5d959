namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// The operator joining the two sides of a <see cref="ColumnSearchBinaryOperation"/>.
    /// </summary>
    internal enum ColumnSearchBinaryOperationType
    {
        And,
        Or
    }
}
