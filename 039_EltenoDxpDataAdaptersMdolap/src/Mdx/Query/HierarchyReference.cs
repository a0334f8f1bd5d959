using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
  /// <summary>
  /// A resource representing a hierarchy reference in DXP.
  /// An hierarchy is uniquely identified using a key in the token. 
  /// </summary>
  internal class HierarchyReference : DxpColumnIdentifier
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyReference"/> class.
    /// </summary>
    /// <param name="hierarchy">The source of the hierarchy</param>
    public HierarchyReference(HierarchyDefinition hierarchy)
      : base(hierarchy.UniqueIdentifier)
    {
      // The unique name is taken from hierarchy.UniqueIdentifier, so a null hierarchy throws a
      // NullReferenceException here.
      Hierarchy = hierarchy;
    }

    /// <summary>
    /// Gets the hierarchy source.
    /// </summary>
    public HierarchyDefinition Hierarchy { get; private set; }

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor</param>
    protected override void AcceptCore(QueryVisitor visitor)
    {
      visitor.Visit(this);
    }
  }
}
