namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Visits the nodes of a column search expression, computing a result of type
    /// <typeparamref name="T"/> for each.
    /// </summary>
    internal interface IColumnSearchVisitor<T>
    {
        T Visit(ColumnSearchBinaryOperation binaryOperator);

        T Visit(ColumnSearchComparisonOperator comparisonOperator);

        T Visit(ColumnSearchName name);

        T Visit(ColumnSearchNotExpression notExpression);

        T Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression);
    }
}
