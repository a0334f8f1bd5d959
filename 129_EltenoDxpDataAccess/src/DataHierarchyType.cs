using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// Provides string serialization constants for the <see cref="DataHierarchy.DataHierarchyType"/> property.
	/// </summary>
	[DataAccessApi]
	public enum DataHierarchyType {
		/// <summary>
		/// Hierarchy is a balanced hierarchy (<see cref="DataHierarchyType.Balanced"/>).
		/// </summary>
		Balanced,
		/// <summary>
		/// Hierarchy is an unbalanced hierarchy (<see cref="DataHierarchyType.Unbalanced"/>).
		/// </summary>
		Unbalanced,
		/// <summary>
		/// Hierarchy is a ragged hierarchy (<see cref="DataHierarchyType.Ragged"/>).
		/// </summary>
		Ragged,
		/// <summary>
		/// Hierarchy is a parent-child hierarchy (<see cref="DataHierarchyType.ParentChild"/>).
		/// </summary>
		ParentChild,
		/// <summary>
		/// Hierarchy whose members make the rows of a cube table (<see cref="DataHierarchyType.RowHierarchy"/>).
		/// </summary>
		RowHierarchy
	}
}
