namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A resource representing a hierarchy member reference in DXP.
  /// A member is uniquely identified using a key.
  /// </summary>
  internal class HierarchyMemberKeyReference : HierarchyMemberReference
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyMemberKeyReference"/> class.
    /// </summary>
    /// <param name="hierarchy"></param>
    /// <param name="ownerLevel"></param>
    /// <param name="memberKey"></param>
    public HierarchyMemberKeyReference(HierarchyReference hierarchy, LevelReference ownerLevel, string memberKey)
      : base(hierarchy, ownerLevel, memberKey)
    {
    }

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor</param>
    protected override void AcceptCore(QueryVisitor visitor)
    {
      // Dispatches to the key overload of Visit.
      visitor.Visit(this);
    }
  }
}
