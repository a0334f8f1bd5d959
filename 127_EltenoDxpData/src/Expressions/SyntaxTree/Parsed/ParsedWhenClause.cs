/*
 * Represents one WHEN condition THEN result part of a case expression. Both constructors store the
 * two expressions, and the one taking ANTLR nodes first turns the nodes for the clause and its
 * THEN keyword into layout information. Printing uses that layout for line breaks and keyword
 * text. Equality and hashing cover only the two expressions, so clauses that differ only in layout
 * are equal.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.Persistence;
using antlr.collections;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Represents a single When-clause part of a case-expression.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal sealed class ParsedWhenClause : ParsedSqlAst
	{
		private readonly ASTLayoutInformation layout;
		private readonly ASTLayoutInformation thenLayout;
		private readonly ParsedSelectItem ifExpression;
		private readonly ParsedSelectItem resultExpression;
		
		/// <summary>
		/// Initializes a new instance of the ParsedWhenClause class.
		/// </summary>
		public ParsedWhenClause(ParsedSelectItem ifExpression,ParsedSelectItem resultExpression, AST ast, AST thenAst)
			: this(ifExpression, resultExpression, ASTLayoutInformation.Create(ast), ASTLayoutInformation.Create(thenAst))
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the ParsedWhenClause class.
		/// </summary>
		public ParsedWhenClause(ParsedSelectItem ifExpression,ParsedSelectItem resultExpression, ASTLayoutInformation ast = null, ASTLayoutInformation thenAst = null)
		{
			// Only the two expressions are required; either layout may be null, as Create passes.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("ifExpression", ifExpression);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("resultExpression", resultExpression);
			this.ifExpression = ifExpression;
			this.resultExpression = resultExpression;
			this.layout = ast;
			this.thenLayout = thenAst;
		}
		
		public override int Height
		{
			// Height is one above the deeper child, so a condition of height 3 and a result of
			// height 1 give 4.
			get { return 1 + Math.Max(ifExpression.Height, resultExpression.Height); }
		}
		
		public ParsedSelectItem IfExpression
		{
			get { return ifExpression; }
		}

		public ParsedSelectItem ResultExpression
		{
			get { return resultExpression; }
		}
		
		public ASTLayoutInformation Layout
		{
			get { return layout; }
		}
		
		public ASTLayoutInformation ThenLayout
		{
			get { return thenLayout; }
		}

		public static ParsedWhenClause Create(ParsedSelectItem condition, ParsedSelectItem result)
		{
			// The casts select the layout-information constructor explicitly, since a bare null
			// fits the parameter types of both constructors.
			return new ParsedWhenClause(condition, result, (ASTLayoutInformation)null, (ASTLayoutInformation)null);
		}
		
		public override bool Equals(object obj)
		{
			var that = obj as ParsedWhenClause;
			if (that == null)
			{
				return false;
			}
			return that.ifExpression.Equals(this.ifExpression) && that.resultExpression.Equals(resultExpression);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			var h = 23;
			h = h*37 + ifExpression.GetHashCode();
			h = h*37 + resultExpression.GetHashCode();
			return h;
		}

		#region Pretty printing
		public override void PrettyPrint(PrettyPrintContext context, StringBuilder sb)
		{
			// Line breaks come from the clause layout first. The keywords are taken through
			// GetKeyword from the clause and THEN layouts, given when and then, with single spaces
			// around the condition.
			context.AddNewLines(Layout, sb);
			sb.Append(ParsedSqlAst.GetKeyword(Layout, "when"));
			sb.Append(' ');
			IfExpression.PrettyPrint(context, sb);
			
			sb.Append(' ');

			sb.Append(ParsedSqlAst.GetKeyword(ThenLayout, "then"));
			sb.Append(' ');
			
			ResultExpression.PrettyPrint(context, sb);
		}
		#endregion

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
