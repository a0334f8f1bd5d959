/*
 * Represents a call to a named function with an ordered argument list, and exposes two well-known
 * function names as constants. Structural comparison ranks calls by node type, base expression
 * fields, ordinal name, argument count and then each argument in turn, stopping at the first
 * difference.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a function invocation.
	/// </summary>
	[DataAccessApi]
	public class SqlFunctionCall : SqlExpression
	{
		/// <summary>
		/// Well known function: Sequence number (0-based).
		/// </summary>
		public const string Sn = "SN";

		/// <summary>
		/// Well known function: (Deprecated) Row identifier.
		/// </summary>
		public const string KeyOf = "KEYOF";

		internal SqlFunctionCall(string name, IList<SqlExpression> parameters, DataValueType expectedType)
			: base(expectedType)
		{
			// A null or empty name is rejected here. A null parameter list is replaced by an empty
			// array, and a non-null list is stored as the same reference.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			Name = name;
			Parameters = parameters ?? new SqlExpression[0];
		}

		/// <summary>
		/// The function name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The function parameters.
		/// </summary>
		public IList<SqlExpression> Parameters { get; }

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

			return StructuralCompareToImpl((SqlFunctionCall)right);
		}

		private int StructuralCompareToImpl(SqlFunctionCall right)
		{
			var res = BaseStructuralCompareExpressions(right);
			if (res != 0)
			{
				return res;
			}

			res = string.CompareOrdinal(Name, right.Name);
			if (res != 0)
			{
				return res;
			}

			res = Parameters.Count - right.Parameters.Count;
			if (res != 0)
			{
				return res;
			}

			// The counts are equal at this point, so the second enumerator is advanced in lockstep
			// without checking its MoveNext result; for f(a, b) against f(a, c) the first pair
			// ties and b against c decides.
			var thisIter = Parameters.GetEnumerator();
			var rightIter = right.Parameters.GetEnumerator();

			while (thisIter.MoveNext())
			{
				rightIter.MoveNext();

				res = thisIter.Current.StructuralCompareTo(rightIter.Current);
				if (res != 0)
				{
					return res;
				}
			}

			return 0;
		}
	}
}
