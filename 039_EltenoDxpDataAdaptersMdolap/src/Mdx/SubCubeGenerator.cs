/*
 * Turns a boolean filter expression tree into a sub-cube restriction by visiting it depth-first
 * and building SubCubeExpression values on a private stack. Membership tests on hierarchy levels
 * become ground expressions, and AND and OR nodes pop their operands' results and push the
 * combined value. Conversions are passed through, and the remaining overridden node kinds abort
 * the walk with NotSupportedException after debug logging. TryGenerate is the entry point: it
 * creates a fresh generator, runs the visit, and pops the remaining stack entry as the result.
 * While EmptyResult is false, each supported visit leaves exactly one net entry on the stack,
 * which lets the operator visits pop in pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using log4net;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	/// <summary>
	/// <para>
	/// This visitor traverses an expression and constructs a <see
	/// cref="SubCubeExpression"/>.  The visitor's result is not guaranteed to be the most
	/// optimal among possible sub-cube expressions; sometimes the expression is
	/// unnecessarily complex.
	/// </para>
	/// </summary>
	internal class SubCubeGenerator : QueryVisitor
	{
		#region Static

		private static readonly ILog Logger = LogManager.GetLogger(typeof (SubCubeGenerator));

		#endregion

		#region Fields and Properties

		/// <summary>
		/// Holds partial results in post-order: a child's SubCubeExpression is pushed before its
		/// parent consumes it, so for A AND B the stack holds A, then B, when the AND combines
		/// them.
		/// </summary>
		private readonly Stack<SubCubeExpression> stack = new Stack<SubCubeExpression>();

		/// <summary>
		/// Checked by the operator visits before they pop and reported by TryGenerate; while it is
		/// true, operators stop combining and TryGenerate ignores the stack.
		/// </summary>
		public bool EmptyResult { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Private so that instances come only from TryGenerate, each starting a single walk with
		/// an empty stack and EmptyResult false.
		/// </summary>
		private SubCubeGenerator()
		{
			EmptyResult = false;
		}

		#endregion

		#region Visitor methods

			#region IsHierarchyLevelMemberExpression

		/// <summary>
		/// A single-member test becomes an IN-members restriction on the same level and member,
		/// keeping its negation, so AND and OR only ever combine ground forms.
		/// </summary>
		public override void Visit(IsHierarchyLevelMemberExpression node)
		{
			var inExpression = new InHierarchyLevelMembersExpression(node.Left, node.NamingLevel, node.Right, node.Negated);
			stack.Push(new SubCubeGroundSingleHierarchyAndExpression(inExpression));
		}

			#endregion

			#region Operators

		public override void Visit(AndExpression node)
		{
			node.Left.Accept(this);
			node.Right.Accept(this);
			// Once an empty result is flagged, the operands' entries are left unconsumed, since
			// TryGenerate then does not read the stack.
			if (EmptyResult)
			{
				return;
			}
			// The right operand was visited last, so it is on top and popped first; for A AND B
			// this pops B into right, then A into left.
			SubCubeExpression right = stack.Pop();
			SubCubeExpression left = stack.Pop();
			stack.Push(left.And(right));
		}

		/// <summary>
		/// An IS NULL operand contributes nothing to the sub-cube and is skipped, so x OR y IS NULL
		/// yields just x's restriction; opCount counts how many operand results were pushed.
		/// </summary>
		public override void Visit(OrExpression node)
		{
			int opCount = 0;
			if (!(node.Left is IsNullExpression))
			{
				node.Left.Accept(this);
				opCount++;
			}
			if (!(node.Right is IsNullExpression))
			{
				node.Right.Accept(this);
				opCount++;
			}
			// With both sides skipped, nothing was pushed and there is nothing to combine, so the
			// walk is aborted.
			if (opCount == 0)
			{
				ThrowNotSupportedException(node, "Sub-cube: An OR whose operands are both IS NULL tests is not supported.");
				return;
			}
			// With exactly one pushed operand, its entry already stands as the OR's result and
			// stays on the stack unchanged.
			if (EmptyResult || opCount < 2)
			{
				return;
			}
			SubCubeExpression right = stack.Pop();
			SubCubeExpression left = stack.Pop();
			stack.Push(left.Or(right));
		}

		/// <summary>
		/// Only NOT directly over a single-member test is handled, by flipping that test's Negated
		/// flag; any other operand, including another NOT, is rejected.
		/// </summary>
		public override void Visit(NotExpression node)
		{
			var operand = node.Expression as IsHierarchyLevelMemberExpression;
			if (operand == null)
			{
				ThrowNotSupportedException(node, "Sub-cube: The operand negated by the NOT operator is not supported.");
				return;
			}
			// The lone member is wrapped in a one-element list; for NOT over a member test with
			// Negated false, this builds an IN over that one member with Negated true.
			var inExpression = new InHierarchyLevelMembersExpression(
																operand.Left,
																operand.NamingLevel,
																new List<HierarchyMemberReference>{ operand.Right },
																!operand.Negated);
			stack.Push(new SubCubeGroundSingleHierarchyAndExpression(inExpression));
		}

		public override void Visit(InHierarchyLevelMembersExpression node)
		{

			// A non-negated IN over no members can match nothing, so it becomes a false
			// restriction on the level's parent hierarchy; a negated empty list is kept as an
			// ordinary ground expression.
			if (!node.Negated && node.Right.Count == 0)
			{
				stack.Push(new SubCubeFalseExpression(node.Left.UnderlyingLevel.ParentHierarchy));
				return;
			}
			stack.Push(new SubCubeGroundSingleHierarchyAndExpression(node));
		}

			#endregion

			#region Unsupported node types

		/// <exception cref="NotSupportedException"/>
		public override void Visit(Flag node)
		{
			// Every node kind in this region ends the walk here, and the exception propagates out
			// of TryGenerate, which does not catch it.
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SetDefinitionExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(IsExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(IsNullExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(XorExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(LessThanExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(LessThanOrEqualToExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(GreaterThanExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(GreaterThanOrEqualToExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(EqualsExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(NotEqualsExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(MemberRangeExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(ConcatenationExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(AddExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SubtractExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(MultiplyExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(DivideExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(PowerExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(UnaryMinusExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(CoalesceExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SimpleCaseExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SearchedCaseExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(WhenClause node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(Property node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(AggregationFunctionCall node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(FunctionCall node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(Null node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SetLiteral node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(TruthValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(StringValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(IntegerValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(DecimalValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(FloatingPointValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(DateTimeValue node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(SetReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(MeasureReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(HierarchyReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(LevelReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(HierarchyMemberNameReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(HierarchyMemberKeyReference node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(ColumnKeyExpression node)
		{
			ThrowNotSupportedException(node);
		}

		/// <exception cref="NotSupportedException"/>
		public override void Visit(DotExpression node)
		{
			ThrowNotSupportedException(node);
		}

			#endregion

			#region Ignored operators

		/// <summary>
		/// Conversions are transparent: only the operand is visited, so its result stands for the
		/// whole conversion node on the stack.
		/// </summary>
		public override void Visit(ConvertExpression node)
		{
			node.Operand.Accept(this);
		}

			#endregion

		#endregion

		#region Helper methods

		/// <exception cref="NotSupportedException"/>
		private static void ThrowNotSupportedException(
			AbstractSyntaxTreeNode node,
			[Localizable(false)] string message = null
			)
		{
			// The node dump is built only when debug logging is on, since formatting the subtree
			// with QueryVisitorDebugger would otherwise be wasted work.
			if (Logger.IsDebugEnabled)
			{
				string displayMessage = message == null ? string.Empty : (message + "\n");
				Logger.Debug("ADOMD: Not supported exception: \n"
					+ displayMessage
					+ QueryVisitorDebugger.Debug(node)
					);
			}
			// A null message yields an exception carrying its default message rather than a null
			// one.
			if (message == null)
			{
				throw new NotSupportedException();
			}
			throw new NotSupportedException(message);
		}

		/// <summary>
		/// Returns true with a null subCubeExpression and emptyResult true when the visit flags an
		/// empty result; otherwise the result is the top stack entry, and the return value tells
		/// whether it is non-null. Unsupported input throws instead of returning false.
		/// </summary>
		public static bool TryGenerate(Expression expression, out SubCubeExpression subCubeExpression, out bool emptyResult)
		{
			var generator = new SubCubeGenerator();
			expression.Accept(generator);
			emptyResult = generator.EmptyResult;
			if (emptyResult)
			{
				Logger.Debug("ADOMD: Sub-cube expression generation: The visitor deduced an empty result");
				subCubeExpression = null;
				return true;
			}
			// A completed walk leaves one entry on the stack, the root node's result.
			subCubeExpression = generator.stack.Pop();
			// A false restriction at the root, such as one from a top-level IN over an empty
			// member list, also counts as an empty result even though a non-null expression is
			// returned.
			emptyResult = subCubeExpression is SubCubeFalseExpression;
			return subCubeExpression != null;
		}

		#endregion
	}
}
