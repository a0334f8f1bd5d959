namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// Division expression
  /// </summary>
  internal class DivideExpression : BinaryExpression
  {
    public const string Operator = "/";

    /// <summary>
    /// Initializes a new instance of the <see cref="DivideExpression"/> class.
    /// </summary>
    /// <param name="left">Left expression.</param>
    /// <param name="right">Right expression.</param>
    public DivideExpression(Expression left, Expression right)
      : base(left, Operator, right)
    {
    }

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor</param>
    protected override void AcceptCore(QueryVisitor visitor)
    {
      visitor.Visit(this);
    }

    #region Compare methods
    /// <summary>
    /// Compares this instance to a specified node and indicates whether this instance
    /// precedes, follows, or appears in the same position in the sort order as the specified
    /// node.
    /// </summary>
    /// <param name="right">The node to compare.</param>
    /// <returns></returns>
    protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
    {
      int compValue = LexicalCompareTypeWith(right);
      if (compValue != 0)
        return compValue;

      // The type check above guarantees that the cast succeeds.
      return StructuralCompareTo((DivideExpression) right);
    }

    /// <summary>
    /// Compares this instance to a specified DivideExpression.
    /// </summary>
    /// <param name="right"></param>
    /// <returns></returns>
    private int StructuralCompareTo(DivideExpression right)
    {
      // Division is not commutative, so the sub-expressions are compared in order.
      return StructuralCompareSubExpressions(right);
    }
    #endregion
  }
}
