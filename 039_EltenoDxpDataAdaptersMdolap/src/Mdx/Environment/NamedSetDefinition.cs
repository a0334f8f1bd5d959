using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// Metadata definition of OLAP cube named sets.
	/// </summary>
	/// <seealso cref="HierarchyLevelDefinition" />
	internal abstract class NamedSetDefinition : HierarchyLevelDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NamedSetDefinition"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		protected NamedSetDefinition(string uniqueName, string caption)
			: base(uniqueName, caption, DataValueType.String, levelNumber: 1, levelUniqueName: uniqueName, externalLevelNumber: 1)
		{
		}

		/// <summary>
		/// Gets or sets the top level.
		/// </summary>
		public HierarchyLevelDefinition TopLevel { get; set; }

		/// <summary>
		/// Gets the parent hierarchy.
		/// </summary>
		public override HierarchyDefinition ParentHierarchy { get { return TopLevel.ParentHierarchy; } }

		/// <summary>
		/// Gets the name of the MDX group by level.
		/// </summary>
		/// <value>The name of the MDX group by level.</value>
		public override string MdxGroupByLevelName { get { return TopLevel.UniqueIdentifier; } }
	}
}
