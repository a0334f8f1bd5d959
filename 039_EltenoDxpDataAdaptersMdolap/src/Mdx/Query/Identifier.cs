using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A resource representing an identifier in MDX.
  /// </summary>
  internal abstract class Identifier : Expression
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Identifier"/> class.
    /// </summary>
    /// <param name="uniqueName">The unique name.</param>
    protected Identifier(string uniqueName)
    {
      UniqueName = uniqueName;
    }

    /// <summary>
    /// Gets the unique name of identifier.
    /// </summary>
    public string UniqueName { get; private set; }

    #region Compare methods
    /// <summary>
    /// Orders identifiers by their unique name alone, with an ordinal comparison, and ignores their
    /// type.
    /// </summary>
    internal sealed class NameSorter : IComparer<Identifier>
    {
      public int Compare(Identifier x, Identifier y)
      {
        return string.CompareOrdinal(x.UniqueName, y.UniqueName);
      }
    }
    #endregion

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

      return StructuralCompareTo((Identifier) right);
    }

    /// <summary>
    /// Compares this instance to a specified Identifier.
    /// </summary>
    /// <param name="right"></param>
    /// <returns></returns>
    protected int StructuralCompareTo(Identifier right)
    {
      // Only the unique name is compared, so two member references with the same name but
      // different hierarchy or owner-level objects compare as equal.
      return string.CompareOrdinal(UniqueName, right.UniqueName);
    }
    #endregion
  }
}
