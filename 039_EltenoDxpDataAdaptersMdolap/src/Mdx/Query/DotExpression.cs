using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// Dot expression
  /// </summary>
  internal class DotExpression : Expression
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DotExpression"/> class.
    /// </summary>
    /// <param name="expression1">The expressions</param>
    /// <param name="expression2">The expressions</param>
    public DotExpression(Expression expression1, Expression expression2)
    {
      Components = new List<Expression>(2) { expression1, expression2 };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DotExpression"/> class.
    /// </summary>
    /// <param name="components">The components.</param>
    public DotExpression(IList<Expression> components)
    {
      // A null list becomes empty, so Components is never null.
      Components = components ?? new List<Expression>();
    }

    /// <summary>
    /// Gets components.
    /// </summary>
    public IList<Expression> Components { get; private set; }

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

      return StructuralCompareTo((DotExpression) right);
    }

    /// <summary>
    /// Compares thisInstance to a specified DotExpression.
    /// </summary>
    /// <param name="right"></param>
    /// <returns></returns>
    private int StructuralCompareTo(DotExpression right)
    {
      // Components are compared in order, so a.b and b.a are different.
      return MdxCommons.StructuralCompareTo(Components, right.Components);
    }
    #endregion
  }
}
