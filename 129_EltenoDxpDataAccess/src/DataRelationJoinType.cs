using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Provides string serialization constants for the <see cref="DataRelation.JoinType"/> property.
	/// </summary>
	[DataAccessApi]
	public enum DataRelationJoinType {
		/// <summary>
		/// Relation is a cross join.
		/// </summary>
		Cross,
		/// <summary>
		/// Relation is an inner join.
		/// </summary>
		Inner,
		/// <summary>
		/// Relation is a left outer join.
		/// </summary>
		LeftOuter,
		/// <summary>
		/// Relation is a right outer join.
		/// </summary>
		RightOuter,
		/// <summary>
		/// Relation is a full outer join.
		/// </summary>
		FullOuter,
		/// <summary>
		/// Relation joins each row of the left table to many rows of the right table (a parent list to a list nested in its items).
		/// </summary>
		OneToMany,
		/// <summary>
		/// Relation appends the rows of the right table to the rows of the left table.
		/// </summary>
		Union
	}
}
