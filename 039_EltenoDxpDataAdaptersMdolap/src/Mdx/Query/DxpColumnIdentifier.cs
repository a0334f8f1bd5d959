namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A resource representing a column identifier in DXP.
  /// </summary>
  internal abstract class DxpColumnIdentifier : Identifier
  {
    /// <summary>
    /// Base for identifiers that stand for a column.
    /// </summary>
    protected DxpColumnIdentifier(string uniqueName)
      : base(uniqueName)
    {
    }
  }
}
