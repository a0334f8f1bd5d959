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
		FullOuter
	}
}
