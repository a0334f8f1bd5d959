using System;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Flag class represents flag expressions.
	/// </summary>
	[Serializable]
  internal sealed class Flag : Expression
	{
    /// <summary>
    /// A predefined expression for getting all levels of a dimension.
    /// </summary>
    public static readonly Flag Leaves = new Flag("LEAVES");

    /// <summary>
    /// A predefined expression for getting self and before levels.
    /// </summary>
    public static readonly Flag SelfAndBefore = new Flag("SELF_AND_BEFORE");

    /// <summary>
    /// Initializes a new instance of the <see cref="Flag"/> class.
    /// </summary>
    /// <param name="value">The name</param>
		public Flag(string value)
		{
      Value = value;
		}

    /// <summary>
    /// Gets or sets a name.
    /// </summary>
    public string Value { get; private set; }

    #region AbstractSyntaxTreeNode Overrides
    /// <summary>
    /// Text that forms image of the object.
    /// </summary>
		public override string ToString()
		{
			// The raw flag text, written out unquoted.
			return Value;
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

      // After the type check, flags are ordered by ordinal value.
      return CompareTo((Flag) right);
    }

    /// <summary>
    /// Compares specified flag with the <see cref="Value"/>.
    /// </summary>
    /// <param name="right">The right.</param>
    /// <returns></returns>
    private int CompareTo(Flag right)
    {
      // Ordinal comparison is case-sensitive and culture-independent, so "leaves" and "LEAVES" are
      // different flags.
      return string.CompareOrdinal(Value, right.Value);
    }
    #endregion
	}
}
