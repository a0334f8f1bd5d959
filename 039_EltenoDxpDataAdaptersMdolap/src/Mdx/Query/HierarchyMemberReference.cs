namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// Hierarchy member reference
  /// </summary>
  internal abstract class HierarchyMemberReference : Identifier
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyMemberReference"/> class.
    /// </summary>
    /// <param name="hierarchy">The hierarchy</param>
    /// <param name="ownerLevel">The owner level</param>
    /// <param name="uniqueName">The unique name.</param>
    protected HierarchyMemberReference(HierarchyReference hierarchy, LevelReference ownerLevel, string uniqueName): base(uniqueName)
    {
      // Hierarchy and owner level are stored next to the unique name, which alone drives
      // comparison.
      Hierarchy = hierarchy;
      OwnerLevel = ownerLevel;
    }

    /// <summary>
    /// Gets Hierarchy the member belongs to.
    /// </summary>
    public HierarchyReference Hierarchy { get; private set; }

    /// <summary>
    /// Gets OwnerLevel the member belongs to.
    /// </summary>
    public LevelReference OwnerLevel { get; private set; }
  }
}
