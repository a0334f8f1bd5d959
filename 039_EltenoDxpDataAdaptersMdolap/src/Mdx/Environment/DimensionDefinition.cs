using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// Metadata definition of OLAP cube dimensions.
	/// </summary>
	/// <seealso cref="MdxEntity" />
	internal class DimensionDefinition : MdxEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DimensionDefinition"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		public DimensionDefinition(string uniqueName, string caption)
			: base(uniqueName, caption)
		{
			Hierarchies = new List<HierarchyDefinition>();
		}

		/// <summary>
		/// Gets the list of exposed hierarchies.
		/// </summary>
		public ICollection<HierarchyDefinition> Hierarchies { get; private set; }

		/// <summary>
		/// Adds a hierarchy definition to this dimension.
		/// </summary>
		/// <param name="hierarchy">The hierarchy.</param>
		public void Add(HierarchyDefinition hierarchy)
		{
			// Sets the back reference before adding, so the hierarchy points to its dimension as
			// soon as it is in the list.
			hierarchy.ParentDimension = this;
			Hierarchies.Add(hierarchy);
		}

		/// <summary>
		/// Removes the specified hierarchy metadata from this dimension.
		/// </summary>
		/// <param name="hierarchyMetadata">The hierarchy metadata.</param>
		public void Remove(HierarchyDefinition hierarchyMetadata)
		{
			// Clears the back reference even when the hierarchy was not in this dimension.
			Hierarchies.Remove(hierarchyMetadata);
			hierarchyMetadata.ParentDimension = null;
		}
	}
}
