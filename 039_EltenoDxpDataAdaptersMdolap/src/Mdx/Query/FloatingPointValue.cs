using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// FloatingPointValue
  /// </summary>
  [Serializable]
  internal sealed class FloatingPointValue : NumericConstant
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FloatingPointValue"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    public FloatingPointValue(double value)
    {
      Value = value;
    }

    /// <summary>
    /// Gets Value 
    /// </summary>
    public double Value { get; private set; }

    #region NumericConstant Members

    /// <summary>
    /// Text that forms image of the object.
    /// </summary>
    public override string Image
    {
      // The "G" format yields the shortest text that represents the double exactly, under
      // invariant culture.
      get { return Value.ToString("G", CultureInfo.InvariantCulture); }
    }

    #endregion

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

      return CompareTo((FloatingPointValue) right);
    }

    /// <summary>
    /// Compares specified value with the <see cref="Value"/>.
    /// </summary>
    /// <param name="right">The right.</param>
    /// <returns></returns>
    private int CompareTo(FloatingPointValue right)
    {
      // double.CompareTo treats NaN as equal to NaN and less than every other value, so the order
      // is total even with NaN.
      return Value.CompareTo(right.Value);
    }
    #endregion
  }
}
