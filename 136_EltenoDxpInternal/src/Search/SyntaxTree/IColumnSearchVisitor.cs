namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Visits the nodes of a column search expression.
    /// </summary>
    internal interface IColumnSearchVisitor
    {
        void Visit(ColumnSearchBinaryOperation binaryOperator);

        void Visit(ColumnSearchComparisonOperator comparisonOperator);

        void Visit(ColumnSearchName name);

        void Visit(ColumnSearchNotExpression notExpression);

        void Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression);
    }
}
