/*
 * Represents a join of two table definitions by a join type and, for every type except a cross
 * join, a condition. The builder raises a parse error when a non-cross join lacks a condition,
 * then passes its operands and the alias it carries to the definition constructor. That
 * constructor repeats the null checks and also requires a cross join to have no condition. The
 * node's height feeds the base class, and printing writes the join as a parenthesized, indented
 * block through the shared print context.
 */
using System;
using System.Text;
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedJoinDefinition: ParsedTableDefinition
	{
		private readonly ParsedTableDefinition left;
		private readonly ParsedTableDefinition right;
		private readonly InternalJoinType joinType;
		private readonly ParsedSelectItem condition;

		/// <summary>
		/// The height passed to the base is computed by CalcHeight from both sides and the
		/// condition.
		/// </summary>
		public ParsedJoinDefinition(ParsedTableDefinition left, ParsedTableDefinition right, InternalJoinType joinType, ParsedSelectItem condition, ParsedAlias alias = null)
			: base(alias, CalcHeight(left, right, condition))
		{
			Robustness.ValidateArgumentNotNull("left", left);
			Robustness.ValidateArgumentNotNull("right", right);
			// A cross join must have a null condition and every other join type a non-null one;
			// both rules throw through Robustness rather than as parse errors.
			if (joinType == InternalJoinType.CrossJoin)
				Robustness.Validate(condition == null, "condition must be null for cross join");
			else
				Robustness.ValidateArgumentNotNull("condition", condition);
			this.left = left;
			this.condition = condition;
			this.joinType = joinType;
			this.right = right;
		}

		public ParsedSelectItem Condition
		{
			get { return condition; }
		}


		public InternalJoinType JoinType
		{
			get { return joinType; }
		}


		public ParsedTableDefinition Right
		{
			get { return right; }
		}


		public ParsedTableDefinition Left
		{
			get { return left; }
		}


		public override ParsedTableDefinition As(String alias)
		{
			// Keeps the same children, join type and condition and only replaces the alias.
			return new ParsedJoinDefinition(left, right, joinType, condition, new ParsedAlias(alias));
		}


		/// <summary>
		/// Children and condition are compared by their own Equals, and the alias is ignored, as
		/// for a table reference. Two joins parsed separately from the same text are equal.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var other = obj as ParsedJoinDefinition;
			if (other == null)
				return false;
			return
				left.Equals(other.left) &&
				right.Equals(other.right) &&
				joinType == other.joinType &&
				Equals(condition, other.condition);
		}


		/// <summary>
		/// The condition is left out when it is null, which only happens for cross joins. The hash
		/// uses the children's own GetHashCode, as Equals uses their Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 23;
			hash = hash*37 + left.GetHashCode();
			hash = hash*37 + right.GetHashCode();
			hash = hash*37 + joinType.GetHashCode();
			if (condition != null)
				hash = hash*37 + condition.GetHashCode();
			return hash;
		}


		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			// Raises the indent after the opening parenthesis so that left, join keyword, right
			// and on clause sit one level deeper; DecreaseIndent before the closing parenthesis
			// restores the level for the caller.
			context.NewLineAndIndent(resultStringBuilder);
			resultStringBuilder.Append('(');
			context.IncreaseIndent();

			left.PrettyPrint(context, resultStringBuilder);
			// The join keyword and the on clause each start on a new line, with a single space
			// passed to NewLineAndIndent.
			context.NewLineAndIndent(resultStringBuilder, " ");
			switch (JoinType)
			{
				case InternalJoinType.InnerJoin:
					resultStringBuilder.Append("inner join ");
					break;
				case InternalJoinType.LeftOuterJoin:
					resultStringBuilder.Append("left outer join ");
					break;
				case InternalJoinType.RightOuterJoin:
					resultStringBuilder.Append("right outer join ");
					break;
				case InternalJoinType.FullOuterJoin:
					resultStringBuilder.Append("full outer join ");
					break;
				case InternalJoinType.CrossJoin:
					resultStringBuilder.Append("cross join ");
					break;
				case InternalJoinType.LeftSingleMatchJoin:
					resultStringBuilder.Append("left single match join ");
					break;
				case InternalJoinType.RightSingleMatchJoin:
					resultStringBuilder.Append("right single match join ");
					break;
				// Any join type not listed here throws, so a new enum value needs its own keyword
				// case before it can be printed.
				default:
					throw new EnumNotImplementedException<InternalJoinType>(JoinType);
			}

			right.PrettyPrint(context, resultStringBuilder);
			if (condition != null)
			{
				context.NewLineAndIndent(resultStringBuilder, " ");
				resultStringBuilder.Append("on ");
				condition.PrettyPrint(context, resultStringBuilder);
			}

			context.DecreaseIndent();
			context.NewLineAndIndent(resultStringBuilder);
			resultStringBuilder.Append(')');
		}


		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}


		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// Takes the tallest of left, right and the condition when present, plus one; left 2, right
		/// 3 and condition 4 give 5, and a cross join with sides 2 and 3 gives 4.
		/// </summary>
		private static Int32 CalcHeight(ParsedTableDefinition left, ParsedTableDefinition right, ParsedSelectItem condition)
		{
			int height = Math.Max(left.Height, right.Height);
			if (condition != null)
				height = Math.Max(height, condition.Height);
			return 1 + height;
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class ParsedJoinDefinitionBuilder: ParsedTableDefinitionBuilder
	{
		private readonly ParsedTableDefinition left;
		private readonly ParsedTableDefinition right;
		private readonly InternalJoinType joinType;
		private readonly ParsedSelectItem condition;


		public ParsedJoinDefinitionBuilder(ParsedTableDefinition left, ParsedTableDefinition right, InternalJoinType joinType, ParsedSelectItem condition)
		{
			// Only the missing condition is checked here, as a user-facing parse error; a cross
			// join that was given a condition passes this check and is rejected by the
			// ParsedJoinDefinition constructor.
			if (joinType != InternalJoinType.CrossJoin && condition == null)
				throw new ExpressionParseException("Only cross joins may omit the condition");
			this.left = left;
			this.condition = condition;
			this.joinType = joinType;
			this.right = right;
		}


		public override ParsedTableDefinition Build()
		{
			return new ParsedJoinDefinition(left, right, joinType, condition, Alias);
		}
	}
}
