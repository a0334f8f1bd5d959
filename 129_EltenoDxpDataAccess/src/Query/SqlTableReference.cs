using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// An abstract base for table references combining two table references in a <c>FROM</c> clause.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlBinaryTableReference : SqlTableReference
	{
		/// <summary>
		/// Constructs a new instance from two table references.
		/// </summary>
		/// <param name="left">the left hand side (first table)</param>
		/// <param name="right">the right hand side (second table)</param>
		/// <exception cref="ArgumentNullException">the passed in table references may not be null</exception>
		protected SqlBinaryTableReference(SqlTableReference left, SqlTableReference right)
		{
			Robustness.ValidateArgumentNotNull("left", left);
			Robustness.ValidateArgumentNotNull("right", right);
			this.Left = left;
			this.Right = right;
		}

		/// <summary>
		/// Gets left hand side
		/// </summary>
		public SqlTableReference Left { get; }

		/// <summary>
		/// Gets right hand side
		/// </summary>
		public SqlTableReference Right { get; }
	}

	/// <summary>
	/// The cross join operation specification, corresponding to the "cross" style of joins in ANSI SQL.
	/// </summary>
	[DataAccessApi]
	public class SqlCrossJoinOperation : SqlJoinOperation
	{
		internal SqlCrossJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition) : base(left, right, condition) { }

		#region Accept() methods

		/// <summary>
		/// Super's Accept() method body cannot be used because of CS0411 (see http://msdn.microsoft.com/en-us/library/7c6w0t7f(v=vs.80).aspx)
		/// </summary>
		/// <param name="visitor">visitor target</param>
		protected override void AcceptCore(SqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Super's Accept() method body cannot be used because of CS0411 (see http://msdn.microsoft.com/en-us/library/7c6w0t7f(v=vs.80).aspx)
		/// </summary>
		/// <param name="visitor">generic visitor target</param>
		protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		#endregion
	}
}
