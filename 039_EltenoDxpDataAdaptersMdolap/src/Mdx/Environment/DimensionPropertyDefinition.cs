using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// Metadata definition of OLAP cube dimension properties. Translates to DIMENSION PROPERTIES in MDX query.
	/// </summary>
	/// <seealso cref="MdxEntity" />
	internal abstract class DimensionPropertyDefinition : MdxEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DimensionPropertyDefinition" /> class.
		/// </summary>
		/// <param name="uniqueName">The unique name.</param>
		/// <param name="name">The name.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="dimensionUniqueName">The dimension unique name.</param>
		/// <param name="hierarchyUniqueName">The hierarchy unique name.</param>
		/// <param name="levelUniqueName">The level unique name.</param>
		protected DimensionPropertyDefinition(string uniqueName, string name, string caption, DataValueType dataType, string dimensionUniqueName, string hierarchyUniqueName, string levelUniqueName)
			: base(uniqueName, caption, dataType)
		{
			// The three identifiers are stored as names only; they are not checked against the
			// metadata here.
			Name = name;
			DimensionUniqueIdentifier = dimensionUniqueName;
			HierarchyUniqueIdentifier = hierarchyUniqueName;
			LevelUniqueIdentifier = levelUniqueName;
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets a unique identifier of the dimension of the target element.
		/// </summary>
		public string DimensionUniqueIdentifier { get; }

		/// <summary>
		/// Gets a unique identifier of the hierarchy of the target element of the dimension.
		/// </summary>
		public string HierarchyUniqueIdentifier { get; }

		/// <summary>
		/// Gets a unique identifier of the level of the target element of the dimension.
		/// </summary>
		public string LevelUniqueIdentifier { get; }
	}
}
