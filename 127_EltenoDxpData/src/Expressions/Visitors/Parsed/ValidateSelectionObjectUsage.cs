/*
 * Walks a parsed expression and throws an ExpressionParseException when a selection object appears
 * outside a where clause or beneath anything other than And, Or and Not. One flag says whether
 * selection objects are allowed; each visit saves it, may clear it for its children and restores
 * it, so a setting in one branch never leaks into a sibling. For example, Not(Selection()) in a
 * where clause passes, while Selection() = 1 throws.
 */
using System;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// Validates the where clause expression so that selection objects are only used as full where clauses,
	/// for example  Selection() OR Column -> Invalid.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ValidateSelectionObjectUsage : ParsedSqlAstVisitor
	{
		/// <summary>
		/// Starts false, so a selection object reached without passing through a where clause is
		/// rejected.
		/// </summary>
		bool selectionObjectsAllowed;

		private static readonly Set<string> logicalMethods = CreateLogicalMethods();

		/// <summary>
		/// Constructs the visitor.
		/// </summary>
		public ValidateSelectionObjectUsage()
		{
			this.selectionObjectsAllowed = false;
		}

		/// <inheritdoc/>
		public override void Visit(ParsedWhereClause whereClause)
		{
			bool oldSelectionObjectsAllowed = this.selectionObjectsAllowed;
			this.selectionObjectsAllowed = true;
			whereClause.Statement.Accept(this);
			this.selectionObjectsAllowed = oldSelectionObjectsAllowed;
		}

		/// <inheritdoc/>
		public override void Visit(ParsedFunctionCall fc)
		{
			bool oldSelectionObjectsAllowed = this.selectionObjectsAllowed;
			// Any other function blocks selection objects for its whole subtree, even if a logical
			// one appears again below it.
			if (!IsLogicalMethod(fc.FunctionName))
			{
				this.selectionObjectsAllowed = false;
			}

			foreach (ParsedSelectItem arg in fc.Arguments)
			{
				arg.Accept(this);
			}

			this.selectionObjectsAllowed = oldSelectionObjectsAllowed;
		}

		/// <inheritdoc/>
		public override void Visit(ParsedBinaryOperator op)
		{
			bool oldSelectionObjectsAllowed = this.selectionObjectsAllowed;
			if (!IsLogicalMethod(op.OperatorSymbol))
			{
				this.selectionObjectsAllowed = false;
			}

			op.LeftHandSide.Accept(this);
			op.RightHandSide.Accept(this);
			this.selectionObjectsAllowed = oldSelectionObjectsAllowed;
		}

		/// <inheritdoc/>
		public override void Visit(ParsedSelectionObject selectionObject)
		{
			if (!this.selectionObjectsAllowed)
			{
				ExpressionParseException ex = new ExpressionParseException("Selection objects can only be used in where clauses.");
				ex.SetUserMessage(Resources.SelectionNotAllowedInExpression, true);
				throw ex;
			}
		}

		static bool IsLogicalMethod(string methodName)
		{
			return logicalMethods.Contains(methodName);
		}

		static Set<string> CreateLogicalMethods()
		{
			// Matching ignores case, so "and" or "OR" also count as logical.
			return new Set<string>(StringComparer.OrdinalIgnoreCase) { "And", "Or", "Not" };
		}
	}
}
