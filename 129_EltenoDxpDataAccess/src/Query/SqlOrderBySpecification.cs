using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents an ordered column specifier.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlOrderBySpecification : SqlTreeNode
	{
		/// <summary>
		/// The sorting order.
		/// </summary>
		[DataAccessApi]
		public enum SortOrdering
		{
			/// <summary>
			/// Sort using ascending values.
			/// </summary>
			Ascending,

			/// <summary>
			/// Sort using descending values.
			/// </summary>
			Descending,
		}

		internal SqlOrderBySpecification(string column, SortOrdering sortOrder)
		{
			// Throws on a null or empty column name, so the ordinal compare below always sees two
			// non-null strings.
			Robustness.ValidateArgumentNotNullOrEmptyString("column", column);

			Column = column;
			SortOrder = sortOrder;
		}

		/// <summary>
		/// The referenced column.
		/// </summary>
		public string Column { get; }

		/// <summary>
		/// The sorting order.
		/// </summary>
		public SortOrdering SortOrder { get; }

		/// <inheritdoc/>
		protected override void AcceptCore(SqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override int StructuralCompareToCore(SqlTreeNode right)
		{
			var res = LexicalCompareTypeWith(right);
			if (res != 0)
			{
				return res;
			}

			return StructuralCompareToImpl((SqlOrderBySpecification)right);
		}

		private int StructuralCompareToImpl(SqlOrderBySpecification right)
		{
			var res = string.CompareOrdinal(Column, right.Column);
			if (res != 0)
			{
				return res;
			}

			// Sort order is compared by enum value, so Ascending comes before Descending.
			return SortOrder.CompareTo(right.SortOrder);
		}
	}
}
