using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Describes a data hierarchy offering access to info about all its levels.
	/// </summary>
	internal interface IDataHierarchyMetaData : IDataPropertiesAccessor {
		/// <summary>
		/// The expression used to create the hierarchy
		/// </summary>
		string Expression { get; }
		/// <summary>
		/// Determines if this is the full root hierarchy in the data table
		/// </summary>
		bool IsPartialHierarchy { get; }
		/// <summary>
		/// Determines if the hierarchy is valid
		/// </summary>
		bool IsValid { get; }
		/// <summary>
		/// Returns the amount of hierarchy levels
		/// </summary>
		int LevelCount { get; }
		/// <summary>
		/// The name of the hierarchy
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Returns the data type the given hierarchy level
		/// </summary>
		DataType GetLevelDataType(int level);
		/// <summary>
		/// The display name of the given hierarchy level
		/// </summary>
		string GetLevelDisplayName(int level);
		/// <summary>
		/// The colmun name inside this hierarchy level
		/// </summary>
		string GetLevelName(int level);
		/// <summary>
		/// The origin of this hierarchy level
		/// </summary>
		ColumnOrigin GetLevelOrigin(int level);
	}
}
