using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// Metadata definition of OLAP cube hierarchy levels.
	/// </summary>
	/// <seealso cref="MdxEntity" />
	internal abstract class HierarchyLevelDefinition : MdxEntity
	{
		private HierarchyLevelDefinition attributeHierarchyLevel;
		private string attributeHierarchyUniqueName;

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyLevelDefinition"/> class.
		/// </summary>
		/// <param name="uniqueIdentification">The unique identification.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="dataType">The data type.</param>
		/// <param name="levelNumber">The level number.</param>
		/// <param name="levelUniqueName">Name of the level unique.</param>
		/// <param name="externalLevelNumber">The external level number.</param>
		protected HierarchyLevelDefinition(string uniqueIdentification, string caption, DataValueType dataType, int levelNumber, string levelUniqueName, int externalLevelNumber)
			: base(uniqueIdentification, caption, dataType)
		{
			LevelNumber = levelNumber;
			LevelUniqueName = levelUniqueName;
			ExternalLevelNumber = externalLevelNumber;
		}

		/// <summary>
		/// Gets the level number.
		/// </summary>
		public int LevelNumber { get; private set; }

		/// <summary>
		/// Gets the external level number.
		/// </summary>
		public int ExternalLevelNumber { get; private set; }

		/// <summary>
		/// Gets the name of the level unique.
		/// </summary>
		/// <value>The name of the level unique.</value>
		public string LevelUniqueName { get; private set; }

		/// <summary>
		/// Gets or sets the name of the attribute hierarchy unique.
		/// </summary>
		/// <value>The name of the attribute hierarchy unique.</value>
		public string AttributeHierarchyUniqueName
		{
			// Setting the name clears the cached level, so the next GetAttributeHierarchyLevel
			// looks it up again.
			get { return attributeHierarchyUniqueName; }
			set
			{
				attributeHierarchyUniqueName = value;
				attributeHierarchyLevel = null;
			}
		}

		/// <summary>
		/// Gets or sets the parent hierarchy.
		/// </summary>
		public virtual HierarchyDefinition ParentHierarchy { get; set; }

		/// <summary>
		/// Gets the name of the MDX group by level.
		/// </summary>
		/// <value>The name of the MDX group by level.</value>
		public virtual string MdxGroupByLevelName { get { return UniqueIdentifier; } }

		/// <summary>
		/// Returns the attribute hierarchy level for this level definition. If referenced level is not in the metadata, returns
		/// this level definition.
		/// </summary>
		/// <param name="environment">The environment.</param>
		public HierarchyLevelDefinition GetAttributeHierarchyLevel(MdxTranslationEnvironment environment)
		{
			// Cached after the first lookup; the environment passed on later calls is not used.
			if (attributeHierarchyLevel != null) { return attributeHierarchyLevel; }

			var attUniqueName = AttributeHierarchyUniqueName;
			var result = environment.Metadata.LookUpHierarchy(attUniqueName);
			// Falls back to this level when the hierarchy is not found; an empty Levels set makes
			// Max return null, which is then cached.
			return attributeHierarchyLevel = (result != null) ? result.Levels.Max : this;
		}
	}
}
