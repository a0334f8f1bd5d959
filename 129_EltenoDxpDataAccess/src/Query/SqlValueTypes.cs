using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// SQL data type abstraction. A fundamental assumption of the SQL type system is that every value contains or
	/// implicitly carries information about its data type.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlDataType : SqlTreeNode
	{
		/// <summary>
		/// The name of the SQL data type.
		/// </summary>
		public abstract String TypeName { get; }

		/// <summary>
		/// Compares regardless of concrete data type.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			// Data types have no fields, so the concrete type alone decides order and equality.
			return LexicalCompareTypeWith(right);
		}
	}

	/// <summary>
	/// A literal (constant value) represented as a DBMS bit sequence large enough to represent binary data.
	/// </summary>
	[DataAccessApi]
	public class SqlBitType : SqlDataType
	{
		internal SqlBitType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS bit sequence large enough to represent binary data.
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "BIT";
			}
		}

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

	/// <summary>
	/// A coalesce cascade expression, returning the first non-null expression value in the order they are defined.
	/// </summary>
	[DataAccessApi]
	public class SqlCoalesceExpression : SqlExpression
	{
		internal SqlCoalesceExpression(System.Collections.Generic.IList<SqlExpression> valueExpressions, DataValueType expectedType) : base(expectedType)
		{
			Parameters = valueExpressions;
		}

		/// <summary>
		/// The <see cref="SqlExpression"/> instances returning the values to "coalesce".
		/// </summary>
		public System.Collections.Generic.IList<SqlExpression> Parameters { get; }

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

		#region Structural Comparison

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlCoalesceExpression)right);
		}

		// return structural comparison for coalesce expressions
		private Int32 StructuralCompareToImpl(SqlCoalesceExpression right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}
			// The count is checked first so that the right enumerator below cannot run out during
			// the loop.
			Int32 expressionCountCompare = Parameters.Count - right.Parameters.Count;
			if (expressionCountCompare != 0)
			{
				return expressionCountCompare;
			}
			System.Collections.Generic.IEnumerator<SqlExpression> rightParameters = right.Parameters.GetEnumerator();
			foreach (SqlExpression leftParameter in Parameters)
			{
				// The result of MoveNext is ignored; this relies on the counts being equal.
				rightParameters.MoveNext();
				Int32 structuralCompare = leftParameter.StructuralCompareTo(rightParameters.Current);
				if (structuralCompare != 0)
				{
					return structuralCompare;
				}
			}
			return 0;
		}
		#endregion
	}

	/// <summary>
	///	A literal (constant value) represented as a DBMS ANSI DATE.
	/// </summary>
	[DataAccessApi]
	public class SqlDateType : SqlDataType
	{
		internal SqlDateType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS ANSI DATE
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "DATE";
			}
		}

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

	/// <summary>
	/// A literal (constant value) represented as an ANSI DATE.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlDateValue : SqlTimeRelatedConstantValue
	{
		internal SqlDateValue(DateTime value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(value, expectedType, expectedExternalType) { }

		/// <summary>
		/// An image (SQL escaped literal) representation of the type value
		/// </summary>
		public override String Image
		{
			get
			{
				// Only the date part is rendered, yet the comparison uses full ticks, so two
				// values with the same image can differ.
				return this.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Copies this <c>SqlValue</c> with a new external type
		/// </summary>
		/// <param name="expectedExternalType">the new expected external type for the copied instance, or null</param>
		/// <returns>an instance of the physically corresponding <c>SqlValue</c> with an updated expected external type</returns>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlDateValue(this.Value, this.ExpectedType, expectedExternalType);
		}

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

		#region Structural Comparison

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlDateValue)right);
		}

		// return structural comparison for SQL date values
		private Int32 StructuralCompareToImpl(SqlDateValue right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareConstantValues(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int64 lhsToRhs = this.Value.Ticks - right.Value.Ticks;
			if (lhsToRhs != 0)
			{
				// Collapses the Int64 tick difference to -1 or 1, since casting it to Int32 could
				// truncate or flip the sign.
				return lhsToRhs < 0 ? -1 : 1;
			}
			return 0;
		}

		#endregion
	}

	/// <summary>
	/// A literal (constant value) represented as a DBMS ANSI DATETIME.
	/// </summary>
	[DataAccessApi]
	public class SqlDateTimeType : SqlDataType
	{
		internal SqlDateTimeType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS ANSI DATETIME.
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "DATETIME";
			}
		}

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

	/// <summary>
	/// A literal (constant value) represented as an ANSI DATETIME.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlDateTimeValue : SqlTimeRelatedConstantValue
	{
		internal SqlDateTimeValue(DateTime value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
			: base(value, expectedType, expectedExternalType) { }

		/// <summary>
		/// An image (SQL escaped literal) representation of the type value
		/// </summary>
		public override String Image
		{
			get
			{
				// Note: The output below is specified as an ISO8601 conformant representation in ANSI SQL. But
				// this format failed on certain combinations of data sources and ODBC driver versions, so we change it to the
				// old formatting that appended sub-second precision in an ANSI conformant way.
				return FormattableString.Invariant($"{this.Value:yyyy-MM-dd HH:mm:ss.FFFFFFF}");
			}
		}

		/// <summary>
		/// Copies this <c>SqlValue</c> with a new external type
		/// </summary>
		/// <param name="expectedExternalType">the new expected external type for the copied instance, or null</param>
		/// <returns>an instance of the physically corresponding <c>SqlValue</c> with an updated expected external type</returns>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlDateTimeValue(this.Value, this.ExpectedType, expectedExternalType);
		}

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

		#region Structural Comparison

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlDateTimeValue)right);
		}

		// return structural comparison for SQL datetime values
		private Int32 StructuralCompareToImpl(SqlDateTimeValue right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareConstantValues(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int64 lhsToRhs = Value.Ticks - right.Value.Ticks;
			if (lhsToRhs != 0)
			{
				return lhsToRhs < 0 ? -1 : 1;
			}
			return 0;
		}
		#endregion
	}

	/// <summary>
	/// A literal (constant value) represented as a DBMS decimal value of given length and precision.
	/// </summary>
	[DataAccessApi]
	public class SqlDecimalType : SqlDataType
	{
		internal SqlDecimalType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS bit DECIMAL.
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "DECIMAL";
			}
		}
		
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

	/// <summary>
	/// A literal (constant value) represented as a DBMS bit DECIMAL.
	/// </summary>
	[DataAccessApi]
	public class SqlDecimalValue : SqlConstantValue
	{
		internal SqlDecimalValue(Decimal value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(expectedType, expectedExternalType)
		{
			this.Value = value;
		}

		/// <summary>
		/// The type instance, as a standard .NET value
		/// </summary>
		public Decimal Value
		{
			get;
		}

		/// <summary>
		/// An image (SQL escaped literal) representation of the type value
		/// </summary>
		public override String Image
		{
			get
			{
				return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Generic internal wrapper, used when a constant value is assigned to a specific column.
		/// </summary>
		public override Object BoxedValue
		{
			get
			{
				return Value;
			}
		}

		/// <summary>
		/// Copies this <c>SqlValue</c> with a new external type
		/// </summary>
		/// <param name="expectedExternalType">the new expected external type for the copied instance, or null</param>
		/// <returns>an instance of the physically corresponding <c>SqlValue</c> with an updated expected external type</returns>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlDecimalValue(this.Value, this.ExpectedType, expectedExternalType);
		}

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

		#region Structural Comparison

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlDecimalValue)right);
		}

		// return structural comparison for SQL decimal values
		private Int32 StructuralCompareToImpl(SqlDecimalValue right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareConstantValues(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}
			// Subtracting values near Decimal's range limits throws OverflowException.
			Decimal lhsToRhs = this.Value - right.Value;
			// Values closer than 1e-9 compare equal. Example: 1.0000000001 and 1 give 0. This
			// tolerance is not transitive.
			if (Math.Abs(lhsToRhs) < 0.000000001M)
			{
				return 0;
			}
			return lhsToRhs < Decimal.Zero ? -1 : 1;
		}

		#endregion
	}

	/// <summary>
	/// A literal (constant value) represented as a DBMS double-precision number.
	/// </summary>
	[DataAccessApi]
	public class SqlDoubleType : SqlDataType
	{
		internal SqlDoubleType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS bit DOUBLE.
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "DOUBLE";
			}
		}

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
