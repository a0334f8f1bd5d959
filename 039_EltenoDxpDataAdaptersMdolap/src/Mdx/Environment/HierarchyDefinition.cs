namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	using System.Collections.Generic;

	/// <summary>
	/// Metadata definition of OLAP cube hierarchies.
	/// </summary>
	/// <seealso cref="MdxEntity" />
	internal class HierarchyDefinition : MdxEntity
	{
		/// <summary>
		/// Orders levels by LevelNumber; the subtraction can overflow for values far apart.
		/// </summary>
		private class LevelsComparer : IComparer<HierarchyLevelDefinition>
		{
			public int Compare(HierarchyLevelDefinition x, HierarchyLevelDefinition y) { return x.LevelNumber - y.LevelNumber; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyDefinition"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		public HierarchyDefinition(string uniqueName, string caption)
			: base(uniqueName, caption)
		{
			// Because the set uses LevelNumber to tell items apart, a second level with the same
			// number is silently dropped by Add. Levels.Max is the deepest level.
			Levels = new SortedSet<HierarchyLevelDefinition>(new LevelsComparer());
		}

		/// <summary>
		/// Gets the list of exposed levels.
		/// </summary>
		public SortedSet<HierarchyLevelDefinition> Levels { get; private set; }

		/// <summary>
		/// Gets or sets the parent dimension.
		/// </summary>
		public DimensionDefinition ParentDimension { get; set; }

		/// <summary>
		/// Gets or sets the default member.
		/// </summary>
		public string DefaultMember { get; set; }

		/// <summary>
		/// Gets or sets the all member.
		/// </summary>
		public string AllMember { get; set; }
		
		/// <summary>
		/// Adds a specified hierarchy level metadata to the list of exposed levels.
		/// </summary>
		/// <param name="level">The level.</param>
		public void Add(HierarchyLevelDefinition level)
		{
			// The parent is set even when Levels.Add drops the level as a duplicate number.
			level.ParentHierarchy = this;
			Levels.Add(level);
		}
	}
}
