namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// Base class for MDX expressions.
  /// </summary>
  internal abstract class Expression : AbstractSyntaxTreeNode
  {
    /// <summary>
    /// Root type for every MDX expression node in the tree.
    /// </summary>
    protected Expression()
    {
    }
  }
}
