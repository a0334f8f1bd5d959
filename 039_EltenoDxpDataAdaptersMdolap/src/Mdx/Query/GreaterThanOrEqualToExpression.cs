namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// Greather than or equal to expression
  /// </summary>
  internal class GreaterThanOrEqualToExpression : BinaryExpression
  {
    public const string Operator = ">=";

    /// <summary>
    /// Initializes a new instance of the <see cref="GreaterThanOrEqualToExpression"/> class.
    /// </summary>
    /// <param name="left">Left expression.</param>
    /// <param name="right">Right expression.</param>
    public GreaterThanOrEqualToExpression(Expression left, Expression right)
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
      return StructuralCompareTo((GreaterThanOrEqualToExpression) right);
    }

    /// <summary>
    /// Compares this instance to a specified GreaterThanOrEqualToExpression.
    /// </summary>
    /// <param name="right"></param>
    /// <returns></returns>
    private int StructuralCompareTo(GreaterThanOrEqualToExpression right)
    {
      // The operand order counts: a >= b and b >= a compare as different structures.
      return StructuralCompareSubExpressions(right);
    }
    #endregion
  }
}
