using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic; 

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// An expression in the SQL DOM is a value expression or a search/boolean expression or it is an object
	/// that represents a choice among possible expression types or it is an additional structure provided
	/// to serve as a base for the explicit expression types.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlExpression : SqlTreeNode
	{
		/// <summary>
		/// Creates a new SQL expression with an expected data value type
		/// </summary>
		/// <param name="expectedType">the value type expected to be produced by this expression, null if unspecified; see <see cref="ExpectedType"/> for details</param>
		protected SqlExpression(DataValueType expectedType)
		{
			ExpectedType = expectedType;
		}

		/// <summary>
		/// The value type expected to be produced by this expression, null if unspecified. The expectation is only defined
		/// for leaf nodes (column names and constant values) at this time. The values that are known are only those explicitly
		/// set in low level interfaces (e.g., executing one or more SQL commands without syntactic validation).
		/// </summary>
		public DataValueType ExpectedType { get; }

		/// <summary>
		/// Compares regardless of concrete expression type.
		/// </summary>
		/// <param name="right">other expression</param>
		/// <returns>lexical comparison results</returns>			
		protected Int32 BaseStructuralCompareExpressions(SqlExpression right)
		{
			// A missing expected type sorts before any present one; two missing ones compare
			// equal.
			if (ExpectedType == null)
			{
				return right.ExpectedType == null ? 0 : -1;
			}

			if (right.ExpectedType == null)
			{
				return 1;
			}

			// Only the type id is compared, so two value types with the same id compare equal
			// here.
			return ExpectedType.TypeId.CompareTo(right.ExpectedType.TypeId);
		}
	}

	#region Expressions

	/// <summary>
	/// SqlBinaryExpression and SqlCastExpression are all described together in the "Operators" section, 6.6.1.2.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlBinaryExpression : SqlExpression
	{
		internal SqlBinaryExpression(String operatorName, SqlExpression left, SqlExpression right, DataValueType expectedType)
			: base(expectedType)
		{
			Robustness.ValidateArgumentNotNull("left", left);
			Robustness.ValidateArgumentNotNull("right", right);
			Robustness.ValidateArgumentNotNullOrEmptyString("operatorName", operatorName);
			// Stored in upper case, so IsRelational and the ordinal comparison behave the same for
			// any input casing.
			this.OperatorName = operatorName.ToUpperInvariant();
			this.Left = left;
			this.Right = right;
		}

		/// <summary>
		/// The expression on the left hand side of the <c>OperatorName</c>.
		/// </summary>
		public SqlExpression Left { get; }

		/// <summary>
		/// The expression on the right hand side of the <c>OperatorName</c>.
		/// </summary>
		public SqlExpression Right { get; }

		/// <summary>
		/// The name of the operator (e.g., "AND", "OR", "-"), case-insensitive.
		/// </summary>
		public String OperatorName { get; }

		/// <summary>
		/// Indicates if this expression is a relational expression (expects a <see cref="SqlBooleanValue"/>).
		/// </summary>
		public Boolean IsRelational
		{
			get
			{
				// Any other operator, including AND and OR, is not relational.
				switch (this.OperatorName)
				{
					case "=":
					case ">":
					case ">=":
					case "<":
					case "<=":
					case "<>":
						return true;
				}
				return false;
			}
		}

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

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			// Different node types are ordered by the type comparison first; the cast below runs
			// only when the types match.
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlBinaryExpression)right);
		}

		/// <summary>
		/// Compares with structural semantics (binary comparison rules). For the purpose of structural comparison,
		/// <see cref="Left"/>, <see cref="Right"/>, and <see cref="OperatorName"/> are compared.
		/// </summary>
		/// <param name="right">other node to compare.</param>
		/// <returns>lexical comparison results</returns>
		Int32 StructuralCompareToImpl(SqlBinaryExpression right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int32 leftCompare = this.Left.StructuralCompareTo(right.Left);
			if (leftCompare != 0)
			{
				return leftCompare;
			}

			Int32 rightCompare = this.Right.StructuralCompareTo(right.Right);
			if (rightCompare != 0)
			{
				return rightCompare;
			}

			// The operator is compared last, so "a = b" and "a < b" differ only at this step.
			return String.CompareOrdinal(this.OperatorName, right.OperatorName);
		}
	}

	/// <summary>
	/// SqlBinaryExpression and SqlCastExpression are all described together in the "Operators" section, 6.6.1.2.
	/// </summary>
	[DataAccessApi]
	public class SqlCastExpression : SqlExpression
	{
		internal SqlCastExpression(SqlExpression expression, SqlDataType dataType, DataValueType expectedType) : base(expectedType)
		{
			// Neither argument is checked, so the comparison below assumes both are non-null.
			this.Expression = expression;
			this.DataType = dataType;
		}

		/// <summary>
		/// The expression to be cast to a new type
		/// </summary>
		public SqlExpression Expression { get; }

		/// <summary>
		/// The new type of the given <c>Expression</c>
		/// </summary>
		public SqlDataType DataType { get; }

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
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}
			return this.StructuralCompareToImpl((SqlCastExpression)right);
		}

		// return structural comparison for cast expression (recall SqlCastExpression & SqlBinaryExpression are
		// described together in the SQL BNF)
		private Int32 StructuralCompareToImpl(SqlCastExpression right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int32 expressionCompare = this.Expression.StructuralCompareTo(right.Expression);
			if (expressionCompare != 0)
			{
				return expressionCompare;
			}
			return this.DataType.StructuralCompareTo(right.DataType);
		}

		#endregion
	}

	/// <summary>
	///	A literal (constant value) represented as a DBMS string of given length.
	/// </summary>
	[DataAccessApi]
	public class SqlCharType : SqlDataType
	{
		internal SqlCharType() { }

		/// <summary>
		/// A literal (constant value) represented as a DBMS string of given length
		/// </summary>
		public override String TypeName
		{
			get
			{
				return "CHAR";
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
	/// A table column is a temporally ordered set of elements called the column cells.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlColumnName : SqlExpression
	{
		internal SqlColumnName(String tableName, String columnName, DataValueType expectedType, DataColumnSchema metadata) : base(expectedType)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("tableName", tableName);
			Robustness.ValidateArgumentNotNullOrEmptyString("columnName", columnName);
			this.ColumnName = columnName;
			this.TableName = tableName;
			this.Metadata = metadata;
		}

		/// <summary>
		/// Gets name of the column.
		/// </summary>
		public String ColumnName { get; }

		/// <summary>
		/// Associated column metadata.
		/// </summary>
		public DataColumnSchema Metadata { get; }

		/// <summary>
		/// Gets the qualifier of the column name.
		/// </summary>
		public String TableName { get; }

		#region Internals
		/// <summary>
		/// Gives a new node with the same names, expected type and metadata; the metadata object
		/// itself is shared.
		/// </summary>
		internal SqlColumnName CreateClone()
		{
			return new SqlColumnName(TableName, ColumnName, ExpectedType, Metadata);
		}
		#endregion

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
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlColumnName)right);
		}

		// return structural comparison for column names
		private Int32 StructuralCompareToImpl(SqlColumnName right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int32 tableNameCompare = String.CompareOrdinal(TableName, right.TableName);
			if (tableNameCompare != 0)
			{
				return tableNameCompare;
			}

			// Metadata is not compared, so columns that differ only in metadata are structurally
			// equal.
			return String.CompareOrdinal(ColumnName, right.ColumnName);
		}

		#endregion
	}

	/// <summary>
	/// A column reference is an expression with an optional alias.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlColumnReference : SqlTreeNode
	{
		/// <summary>
		/// An empty alias means there is no alias; Alias is never null.
		/// </summary>
		internal SqlColumnReference(SqlExpression expression) : this(expression, String.Empty) { }

		internal SqlColumnReference(SqlExpression expression, String alias)
		{
			Robustness.ValidateArgumentNotNull("expression", expression);
			Robustness.ValidateArgumentNotNull("alias", alias);
			this.Expression = expression;
			this.Alias = alias;
		}

		/// <summary>
		/// The expression producing the result for this specification
		/// </summary>
		public SqlExpression Expression { get; }

		/// <summary>
		/// The alias of this instance, possibly empty (with no meaning); never null
		/// </summary>
		public String Alias { get; }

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
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlColumnReference)right);
		}

		// return structural comparison for column name specifics
		Int32 StructuralCompareToImpl(SqlColumnReference right)
		{
			Int32 expressionCompare = this.Expression.StructuralCompareTo(right.Expression);
			if (expressionCompare != 0)
			{
				return expressionCompare;
			}

			// The alias is compared as well, so the same expression under different aliases is not
			// structurally equal.
			return String.CompareOrdinal(this.Alias, right.Alias);
		}

		#endregion
	}


	/// <summary>
	/// A value specification is a syntactic element whose purpose is to identify one or more values.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlConstantValue : SqlExpression
	{
		/// <summary>
		/// An image (SQL escaped literal) representation of the type value.
		/// </summary>
		public abstract String Image { get; }

		/// <summary>
		/// Generic internal wrapper, used when a constant value is assigned to a specific column.
		/// </summary>
		public abstract object BoxedValue { get; }

		/// <summary>
		/// Copies this <c>SqlValue</c> with a new external type
		/// </summary>
		/// <param name="expectedExternalType">the new expected external type for the copied instance, or null</param>
		/// <returns>an instance of the physically corresponding <c>SqlValue</c> with an updated expected external type</returns>
		public abstract SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType);

		/// <summary>
		/// Constructs the base component of a new instance with an optional expected external type.
		/// </summary>
		/// <param name="expectedType">expected value type for this field.</param>
		/// <param name="expectedExternalType">expected external type for this field (optional).</param>
		protected SqlConstantValue(DataValueType expectedType, ExternalTypeInfo expectedExternalType)
			: base(expectedType)
		{
			this.ExpectedExternalTypeInfo = expectedExternalType;
		}

		/// <summary>
		/// The data source-specific external type expected to be produced by instances of this class, null if unspecified.
		/// </summary>
		public ExternalTypeInfo ExpectedExternalTypeInfo { get; }

		/// <summary>
		/// Compares regardless of concrete expression value type.
		/// </summary>
		/// <param name="right">other numeric value</param>
		/// <returns>lexical comparison results</returns>
		protected Int32 BaseStructuralCompareConstantValues(SqlConstantValue right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			if (this.ExpectedExternalTypeInfo == null)
			{
				// A missing external type sorts before a present one, the same scheme as
				// ExpectedType.
				return right.ExpectedExternalTypeInfo != null ? -1 : 0;
			}
			if (right.ExpectedExternalTypeInfo == null)
			{
				return 1;
			}
			return this.ExpectedExternalTypeInfo.StructuralCompareTo(right.ExpectedExternalTypeInfo);
		}
	}

	/// <summary>
	/// Specification of the result column name for a corresponding column
	/// </summary>
	[DataAccessApi]
	public sealed class SqlCorrespondingColumnSpecification : SqlTreeNode
	{
		internal SqlCorrespondingColumnSpecification(SqlColumnName first, SqlColumnName second, String columnName)
		{
			if (String.IsNullOrWhiteSpace(columnName))
			{
				throw new ArgumentException("the result column name is null, empty, or whitespace(s)");
			}
			// Only the result name is checked. Null column names are stored as given and would
			// throw during comparison.
			this.FirstColumnName = first;
			this.SecondColumnName = second;
			this.ResultColumnName = columnName;
		}

		/// <summary>
		/// The column name of the first table in the union expression
		/// </summary>
		public SqlColumnName FirstColumnName { get; }

		/// <summary>
		/// The column name of the second table in the union expression
		/// </summary>
		public SqlColumnName SecondColumnName { get; }

		/// <summary>
		/// The name of the result table column
		/// </summary>
		public String ResultColumnName { get; }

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
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlCorrespondingColumnSpecification)right);
		}

		Int32 StructuralCompareToImpl(SqlCorrespondingColumnSpecification right)
		{
			Int32 firstCompare = this.FirstColumnName.StructuralCompareTo(right.FirstColumnName);
			if (firstCompare != 0)
			{
				return firstCompare;
			}

			Int32 secondCompare = this.SecondColumnName.StructuralCompareTo(right.SecondColumnName);
			if (secondCompare != 0)
			{
				return secondCompare;
			}

			return String.CompareOrdinal(this.ResultColumnName, right.ResultColumnName);
		}

		#endregion
	}

	/// <summary>
	/// The corresponding on specification is a list of corresponding column specifications; it defines the relationship between the two tables
	/// in dyadic set operations.
	/// </summary>
	[DataAccessApi]
	public class SqlCorrespondingOnSpecification : SqlTreeNode
	{
		internal SqlCorrespondingOnSpecification(IList<SqlCorrespondingColumnSpecification> correspondingColumns)
		{
			this.CorrespondingColumns = correspondingColumns;
		}

		/// <summary>
		/// The <see cref="SqlCorrespondingColumnSpecification"/> instances in the order the appear in the textual representation
		/// of this tree structure
		/// </summary>
		public IList<SqlCorrespondingColumnSpecification> CorrespondingColumns { get; }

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
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlCorrespondingOnSpecification)right);
		}

		Int32 StructuralCompareToImpl(SqlCorrespondingOnSpecification right)
		{
			// A shorter list sorts first, which also guarantees equal counts during the lockstep
			// walk below.
			Int32 correspondingCountCompare = this.CorrespondingColumns.Count - right.CorrespondingColumns.Count;

			if (correspondingCountCompare != 0)
			{
				return correspondingCountCompare;
			}

			IEnumerator<SqlCorrespondingColumnSpecification> leftCorresponding = this.CorrespondingColumns.GetEnumerator();
			IEnumerator<SqlCorrespondingColumnSpecification> rightCorresponding = right.CorrespondingColumns.GetEnumerator();

			while (leftCorresponding.MoveNext())
			{
				// Counts are equal, so advancing the right enumerator stays in step with the left
				// and never runs past the end.
				rightCorresponding.MoveNext();
				Int32 lhsToRhs = leftCorresponding.Current.StructuralCompareTo(rightCorresponding.Current);
				if (lhsToRhs != 0)
				{
					return lhsToRhs;
				}
			}

			return 0;
		}

		#endregion
	}

	/// <summary>
	/// A BETWEEN expression, testing whether the probe expression lies within an inclusive lower and upper bound.
	/// </summary>
	[DataAccessApi]
	public class SqlBetweenExpression : SqlExpression
	{
		internal SqlBetweenExpression(SqlExpression expression, SqlExpression lowerBound, SqlExpression upperBound, DataValueType expectedType) : base(expectedType)
		{
			this.Expression = expression;
			this.LowerBound = lowerBound;
			this.UpperBound = upperBound;
		}

		/// <summary>
		/// The probe expression
		/// </summary>
		public SqlExpression Expression { get; }

		/// <summary>
		/// The (inclusive) lower bound expression
		/// </summary>
		public SqlExpression LowerBound { get; }

		/// <summary>
		/// The (inclusive) upper bound expression
		/// </summary>
		public SqlExpression UpperBound { get; }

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
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlBetweenExpression)right);
		}

		// return structural comparison for between expression
		private Int32 StructuralCompareToImpl(SqlBetweenExpression right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareExpressions(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			Int32 expressionCompare = this.Expression.StructuralCompareTo(right.Expression);
			if (expressionCompare != 0)
			{
				return expressionCompare;
			}
			else
			{
				Int32 lowerCompare = this.LowerBound.StructuralCompareTo(right.LowerBound);
				if (lowerCompare != 0)
				{
					return lowerCompare;
				}
			}
			// The bounds count only after the probe expressions match: first the lower bound, then
			// the upper one.
			return this.UpperBound.StructuralCompareTo(right.UpperBound);
		}

		#endregion
	}
	#endregion
}
