/*
 * A type conversion node wrapping one operand and a target value type. It dispatches to the
 * visitor's conversion overload and orders itself against other nodes by node type, then operand,
 * then the target type's TypeId.
 */
using System;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the ConvertExpression in the grammar.
	/// </summary>
	internal class ConvertExpression : Expression
	{
		#region [ Constructors ]

		#region Conversion-methods used by the Parser

		/// <summary>
		/// Initializes a new instance of the ConvertExpression class.
		/// </summary>
		public ConvertExpression(Expression operand, StdfValueType targetSbdfValueType)
		{
			this.Operand = operand;
			// The target type counts in ordering only through its TypeId, and only when the two
			// operands tie.
			this.TargetSbdfValueType = targetSbdfValueType;
		}

		#endregion

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets the operand.
		/// </summary>
		public Expression Operand
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the target value type.
		/// </summary>
		public StdfValueType TargetSbdfValueType
		{
			get;
			private set;
		}

		#endregion

		#region [ Methods ]

		[System.Diagnostics.CodeAnalysis.SuppressMessage
			("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			 MessageId = "0", Justification = "Validated in Callers")]
		protected override void AcceptCore(QueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			int lexicalResult = this.LexicalCompareTypeWith(right);
			if (lexicalResult != 0)
			{
				return lexicalResult;
			}

			return this.StructuralCompareTo((ConvertExpression)right);
		}

		private int StructuralCompareTo(ConvertExpression right)
		{
			int operandResult = this.Operand.StructuralCompareTo(right.Operand);
			// Two conversions of the same operand to different types tie on the operand and are
			// ordered by their TypeId values; differing operands decide the order without looking
			// at the target types.
			return operandResult == 0 ? this.TargetSbdfValueType.TypeId.CompareTo(right.TargetSbdfValueType.TypeId) : operandResult;
		}

		#endregion
	}
}
