using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// DateTimeValue
  /// </summary>
  [Serializable]
  internal sealed class DateTimeValue : ConstantValue
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeValue"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    public DateTimeValue(DateTime value)
    {
      Value = value;
    }
    
    /// <summary>
    /// Gets Value 
    /// </summary>
    public DateTime Value { get; private set; }

    #region ConstantValue Overrides
    /// <summary>
    /// Text that forms image of the object.
    /// </summary>
    public override string Image
    {
      // Invariant culture keeps the text independent of the thread's culture, with the default
      // general date and time format.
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
      // Nodes of different types are ordered by type first; the cast below is reached only when
      // the types compare equal.
      int compValue = LexicalCompareTypeWith(right);
      if (compValue != 0)
        return compValue;

      return CompareTo((DateTimeValue) right);
    }

    /// <summary>
    /// Compares specified value with the <see cref="Value"/>.
    /// </summary>
    /// <param name="right">The right.</param>
    /// <returns></returns>
    private int CompareTo(DateTimeValue right)
    {
      // DateTime.CompareTo compares ticks only, so values that differ only in Kind compare as
      // equal.
      return Value.CompareTo(right.Value);
    }

    #endregion
  }
}
