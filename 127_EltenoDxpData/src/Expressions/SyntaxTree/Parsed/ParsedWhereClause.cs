/*
 * Represents a WHERE clause that holds one search expression; its height, equality and hash all
 * derive from that expression alone.
 */
using System;
using System.Security.Permissions;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Provides a minimal abstraction for a Where - clause
	/// </summary>
	[Serializable]
	[NotPersisted]
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedWhereClause : ParsedSqlAst
	{
		private readonly ParsedSelectItem searchStatement;
		
		/// <summary>
		/// Initializes a new instance of the ParsedWhereClause class.
		/// </summary>
		public ParsedWhereClause(ParsedSelectItem searchStatement)
		{
			// A null expression is rejected, so Height, Equals and GetHashCode can read it
			// directly.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("searchStatement", searchStatement);
			this.searchStatement = searchStatement;
		}
		
		public override int Height
		{
			get { return 1 + searchStatement.Height; }
		}
		
		public ParsedSelectItem Statement
		{
			get { return searchStatement; }
		}
		
		public override void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
		{
			// Prints the where keyword, a space and the expression, for example where x > 1.
			// Unlike the unpivot node, it adds no new line or indentation first.
			sb.Append("where");
			sb.Append(' ');
			
			Statement.PrettyPrint(context, sb);
		}
		
		public override bool Equals(object obj)
		{
			var that = obj as ParsedWhereClause;
			if (that == null)
			{
				return false;
			}
			return this.searchStatement.Equals(that.searchStatement);
		}
		
		public override int GetHashCode()
		{
			// Returns the expression's own hash, which matches Equals because Equals compares only
			// the expression.
			return searchStatement.GetHashCode();
		}

		/// <inheritdoc />
		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc />
		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
