namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the abstract HierarchyLevelMembers-expression in the grammar.
	/// </summary>
	internal abstract class AbstractHierarchyLevelMembersExpression : Expression
	{
		#region [ Constructors ]

		protected AbstractHierarchyLevelMembersExpression(LevelReference left, bool negated, LevelReference namingLevel)
		{
			this.Left = left;
			this.Negated = negated;
			this.NamingLevel = namingLevel;
		}

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets a value indicating whether this <see cref="AbstractHierarchyLevelMembersExpression"/> is negated.
		/// </summary>
		/// <value><c>true</c> if negated; otherwise, <c>false</c>.</value>
		public bool Negated
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the left.
		/// </summary>
		/// <value>The left.</value>
		public LevelReference Left
		{
			get;
			private set;
		}


		/// <summary>
		/// Gets the naming level.
		/// </summary>
		/// <value>The naming level.</value>
		public LevelReference NamingLevel
		{
			get;
			private set;
		}

		#endregion

		internal abstract AbstractHierarchyLevelMembersExpression DeepCopy();

		/// <summary>
		/// Path optimization is double-dispatched: each subclass calls the child's overload for its
		/// own parent type.
		/// </summary>
		internal abstract AbstractHierarchyLevelMembersExpression OptimizePath(AbstractHierarchyLevelMembersExpression child);

		internal abstract AbstractHierarchyLevelMembersExpression OptimizePathWhenParentIs(IsHierarchyLevelMemberExpression parent);

		internal abstract AbstractHierarchyLevelMembersExpression OptimizePathWhenParentIs(InHierarchyLevelMembersExpression parent);
	}
}
