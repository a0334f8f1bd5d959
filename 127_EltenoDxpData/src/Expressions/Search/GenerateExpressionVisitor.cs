/*
 * Turns a column search syntax tree into an expression string over one column by visiting each
 * node. Chains of And or Or become one flattened _InternalBigAnd or _InternalBigOr call, NOT wraps
 * its operand, and each name term becomes a match call built by the replaceable
 * CreateMatchFunctionCall delegate. Comparison operators throw. The column name and the formatting
 * flag are fixed at construction and shared by every visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Internal.Search.SyntaxTree;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Expressions.Search
{
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	class GenerateExpressionVisitor : IColumnSearchVisitor<string>
	{
		readonly QualifiedName columnName;
		/// <summary>
		/// When true, the column is wrapped in _InternalFormat#Cache#(...) before matching; the
		/// one-argument constructor sets it to true.
		/// </summary>
		readonly bool formatValues;

		public GenerateExpressionVisitor(QualifiedName columnName)
			: this(columnName, true)
		{
		}

		public GenerateExpressionVisitor(QualifiedName columnName, bool formatValues)
		{
			this.columnName = columnName;
			this.formatValues = formatValues;

			// Each name term and each optimized-or value goes through this delegate, so replacing
			// it changes every generated match call.
			this.CreateMatchFunctionCall = CreateRxTestCiCall;
		}

		public Func<QualifiedName, ColumnSearchName, string> CreateMatchFunctionCall { get; set; }

		public string Visit(ColumnSearchBinaryOperation binaryOperator)
		{
			List<IColumnSearchExpression> arguments = new List<IColumnSearchExpression>();
			// Both operands are flattened into one list, so (a AND b) AND (c OR d) yields
			// _InternalBigAnd(a,b,<c OR d call>).
			PopulateArguments(binaryOperator.Operator, binaryOperator.First, arguments);
			PopulateArguments(binaryOperator.Operator, binaryOperator.Second, arguments);

			StringBuilder sb = new StringBuilder();
			switch (binaryOperator.Operator)
			{
				case ColumnSearchBinaryOperationType.And:
					sb.Append("_InternalBigAnd");
					break;
				case ColumnSearchBinaryOperationType.Or:
					sb.Append("_InternalBigOr");
					break;
				default:
					throw ExceptionHelper.NotImplemented("Unknown binary search operation: {0}.", binaryOperator.Operator);
			}

			sb.Append('(');
			// The separator starts empty so the first argument gets no leading comma.
			string comma = string.Empty;
			foreach (IColumnSearchExpression expr in arguments)
			{
				sb.Append(comma);
                comma = ",";
				sb.Append(expr.Accept(this));
			}
			sb.Append(')');

			return sb.ToString();
		}

		public string Visit(ColumnSearchComparisonOperator comparisonOperator)
		{
			throw ExceptionHelper.NotSupported("Comparison operators are not supported.");
		}

		public string Visit(ColumnSearchName name)
		{
			// A name whose regex is invalid becomes the constant False instead of a match call.
			if (!name.IsValidRegex)
				return "False";

			return CreateMatchFunctionCall(columnName, name);
		}

		public string Visit(ColumnSearchNotExpression notExpression)
		{
			return "NOT (" + notExpression.Expression.Accept(this) + ")";
		}

		public string Visit(ColumnSearchOptimizedOrExpression optimizedOrExpression)
		{
			StringBuilder sb = new StringBuilder();

			string or = string.Empty;
			// With MatchNull the IS NULL test comes first; with no values and MatchNull false the
			// result is an empty string.
			if (optimizedOrExpression.MatchNull)
			{
				or = " OR ";
				sb.Append(ExpressionUtilities.EscapeQualifiedName(columnName));
				sb.Append(" IS NULL");
			}

			foreach (string value in optimizedOrExpression.PropertyValues)
			{
				sb.Append(or);
				or = " OR ";
				ColumnSearchName name = new ColumnSearchName(new Elteno.Dxp.Internal.Utilities.Collections.Pair<string, bool>(value, true));
				sb.Append(CreateMatchFunctionCall(columnName, name));
			}

			return sb.ToString();
		}

		private static void PopulateArguments(ColumnSearchBinaryOperationType optype, IColumnSearchExpression arg, List<IColumnSearchExpression> args)
		{
			ColumnSearchBinaryOperation bopArg = arg as ColumnSearchBinaryOperation;
			// Recursion only descends through operands that use the same operator; a subtree with
			// the other operator stays as one argument.
			if (bopArg == null || bopArg.Operator != optype)
			{
				args.Add(arg);
				return;
			}
			PopulateArguments(optype, bopArg.First, args);
			PopulateArguments(optype, bopArg.Second, args);
		}

		/// <summary>
		/// Uses the column passed in, not the field, and escapes the regex as a string literal
		/// second argument.
		/// </summary>
		private string CreateRxTestCiCall(QualifiedName qualifiedColumnName, ColumnSearchName name)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("RxTestCI(");
			sb.Append(formatValues ? "_InternalFormat#Cache#(" : string.Empty);
			Utilities.AppendIdentifier(sb, qualifiedColumnName);
			sb.Append(formatValues ? ")" : string.Empty);
			sb.Append(", ");
			sb.Append(ExpressionUtilities.EscapeStringLiteral(name.RegexString));
			sb.Append(')');
			return sb.ToString();
		}
	}
}
