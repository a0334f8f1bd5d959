using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
  /// <summary>
  /// A resource representing a hierarchy member reference in DXP.
  /// A member is uniquely identified using a key in the token. 
  /// </summary>
  internal class HierarchyMemberNameReference : HierarchyMemberReference
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyMemberNameReference"/> class.
    /// </summary>
    /// <param name="hierarchy">The hierarchy</param>
    /// <param name="ownerLevel">The owner level</param>
    /// <param name="namingLevel">The naming level</param>
    /// <param name="memberName">The member names</param>
    public HierarchyMemberNameReference(HierarchyReference hierarchy, LevelReference ownerLevel, LevelReference namingLevel, string memberName)
      : base(hierarchy, ownerLevel, namingLevel.HierarchyUniqueName + "." + memberName)
    {
      // The unique name is the naming level's hierarchy unique name, a dot and the member name;
      // for example, hierarchy "H" and name "X" give "H.X".
      NamingLevel = namingLevel;
      MemberNames = new List<string>(){memberName};
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HierarchyMemberNameReference"/> class.
    /// </summary>
    /// <param name="hierarchy">The hierarchy</param>
    /// <param name="ownerLevel">The owner level</param>
    /// <param name="namingLevel">The naming level</param>
    /// <param name="memberNames">The member names.</param>
    public HierarchyMemberNameReference(HierarchyReference hierarchy, LevelReference ownerLevel, LevelReference namingLevel, IList<string> memberNames)
      : base(hierarchy, ownerLevel, namingLevel.HierarchyUniqueName + "." + string.Join(".", memberNames))
    {
      // The member names are joined with dots; for example, ["A","B"] under "H" gives "H.A.B". The
      // list is kept by reference, so later changes to it alter MemberNames but not the stored
      // unique name.
      NamingLevel = namingLevel;
      MemberNames = memberNames;
    }

    /// <summary>
    /// Gets NamingLevel 
    /// </summary>
    public LevelReference NamingLevel { get; private set; }

    /// <summary>
    /// Gets MemberNames 
    /// </summary>
    public IList<string> MemberNames { get; private set; }

    #region HierarchyMemberReference Members

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor</param>
    protected override void AcceptCore(QueryVisitor visitor)
    {
      visitor.Visit(this);
    }

    #endregion
  }
}
