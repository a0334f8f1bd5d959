using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// DecimalValue
  /// </summary>
  [Serializable]
  internal sealed class DecimalValue : NumericConstant
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DecimalValue"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    public DecimalValue(decimal value)
    {
      Value = value;
    }

    /// <summary>
    /// Gets the decimal number.
    /// </summary>
    public decimal Value { get; private set; }

    #region ConstantValue Overrides
    /// <summary>
    /// Text that forms image of the object.
    /// </summary>
    public override string Image
    {
      // Invariant culture always writes '.' as the decimal separator; for example, 1.5m gives
      // "1.5" even under a culture that uses a comma.
      get { return Value.ToString(CultureInfo.InvariantCulture); }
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

      // Reached only for a right node of the same type, since the type comparison above returns
      // first otherwise.
      return CompareTo((DecimalValue) right);
    }

    /// <summary>
    /// Compares specified value with the <see cref="Value"/>.
    /// </summary>
    /// <param name="right">The right.</param>
    /// <returns></returns>
    private int CompareTo(DecimalValue right)
    {
      // Decimal comparison ignores scale, so 1.0m and 1.00m compare as equal even though their
      // Image text differs.
      return Value.CompareTo(right.Value);
    }
    #endregion
  }
}
