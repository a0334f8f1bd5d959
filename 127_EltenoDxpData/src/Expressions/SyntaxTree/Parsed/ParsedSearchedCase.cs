using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// A ParsedSelectItem for a search case expression.
	/// </summary>
	[NotPersisted]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSearchedCase : ParsedSelectItem
	{
		private readonly ImmutableList<ParsedWhenClause> whenClauses;
		private readonly bool ifCase;
		private readonly ParsedSelectItem elseClause;
		private readonly ASTLayoutInformation elseLayout;
		private readonly ASTLayoutInformation endLayout;
	
		/// <summary>
		/// Creates an instance of ParsedSearchedCase.
		/// </summary>
		/// <param name="whenClauses">The when clauses of the case.</param>
		/// <param name="elseClause">The else clause of the case, or null if no else clause should exist.</param>
		/// <param name="isIf">If if style Case</param>
		/// <param name="alias">The alias node for this node, or null if the node has no alias.</param>
		/// <param name="ast"> The layout for the select item</param>
		/// <param name="elseLayout">The layout for the else</param>
		/// <param name="endLayout">The layout for the end case</param>
		public ParsedSearchedCase(ImmutableList<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause, bool isIf = false, ParsedAlias alias = null, ASTLayoutInformation ast = null, ASTLayoutInformation elseLayout = null, ASTLayoutInformation endLayout = null)
			: base(alias, ast, CalcHeight(whenClauses, elseClause))
		{
			Robustness.ValidateArgumentNotNull("whenClauses", whenClauses);
			this.whenClauses = whenClauses;
			this.elseClause = elseClause;
			ifCase = isIf;
			this.elseLayout = elseLayout;
			this.endLayout = endLayout;
		}

		/// <summary>
		/// Height is one more than the tallest when clause or else branch. With no when clauses and
		/// no else clause the height is 1.
		/// </summary>
		private static int CalcHeight(IEnumerable<ParsedWhenClause> whenClauses, ParsedSelectItem elseClause)
		{
			int elseHeight = whenClauses.Aggregate(0, (h, node) => Math.Max(h, node.Height));
			if (elseClause != null)
				elseHeight = Math.Max(elseHeight, elseClause.Height);

			return 1 + elseHeight;
		}

		/// <summary>
		/// The when clauses of this case.
		/// </summary>
		public ImmutableList<ParsedWhenClause> WhenClauses
		{
			get { return whenClauses; }
		}

		/// <summary>
		/// The else clause of this case, or null if there's no else clause.
		/// </summary>
		public ParsedSelectItem ElseClause
		{
			get { return elseClause; }
		}

		/// <summary>
		/// The layout of the else node
		/// </summary>
		public ASTLayoutInformation ElseLayout
		{
			get { return elseLayout; }
		}

		/// <summary>
		/// The layout of the end node
		/// </summary>
		public ASTLayoutInformation EndLayout
		{
			get { return endLayout; }
		}

		/// <inheritdoc/>
		public override bool Composite
		{
			get { return true; }
		}

		/// <summary>
		/// Check to see if this a if style expression
		/// </summary>
		internal bool IsIf
		{
			get
			{
				return ifCase;
			}
		}

		/// <inheritdoc />
		public override T Accept<T>(IParsedSelectItemVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var formCase = obj as ParsedSearchedCase;
			
			if (formCase == null)
				return false;

			// Two else clauses count as equal when both are null. The next check also catches the
			// case where this node has none and the other node has one.
			if (formCase.elseClause == null && this.elseClause != null)
				return false;

			// The IsIf flag and the layouts take no part in equality, so an If form and a case
			// form with the same clauses compare equal.
			if (formCase.elseClause != null && !formCase.elseClause.Equals(this.elseClause))
				return false;

			if (formCase.whenClauses.Count != this.whenClauses.Count)
				return false;

			// When clauses are compared in order, so the same clauses in a different order make a
			// different node.
			for (int i = 0; i < this.whenClauses.Count; i++)
			{
				if (!formCase.whenClauses[i].Equals(this.whenClauses[i]))
					return false;
			}
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			int hash = 23;

			// A missing else clause adds nothing to the hash; this mirrors the null handling in
			// Equals.
			if (elseClause != null)
				hash = hash*37 + elseClause.GetHashCode();

			for (int i = 0; i < this.whenClauses.Count; i++)
				hash = hash*37 + this.whenClauses[i].GetHashCode();

			return hash;
		}

		/// <inheritdoc />
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			AddLineBreaks(context, resultStringBuilder);
			
			// The If form is printed only when there is exactly one when clause. An if-style case
			// with several clauses falls back to case/when/end text.
			if (ifCase && WhenClauses.Count == 1)
			{
				// forcing usageof aggregated function of If.
				resultStringBuilder.Append(ParsedSqlAst.GetKeyword(LayoutInformation, "If")); // an if expression
				resultStringBuilder.Append('(');

				this.whenClauses[0].IfExpression.PrettyPrint(context, resultStringBuilder);

				resultStringBuilder.Append(',');

				this.whenClauses[0].ResultExpression.PrettyPrint(context, resultStringBuilder);

				if (this.ElseClause != null)
				{
					resultStringBuilder.Append(','); // an else expression
					this.ElseClause.PrettyPrint(context, resultStringBuilder);
				}

				resultStringBuilder.Append(')');
			}
			else
			{
				resultStringBuilder.Append(ParsedSqlAst.GetKeyword(LayoutInformation, "case"));
				resultStringBuilder.Append(' ');

				foreach (ParsedWhenClause whenClause in this.WhenClauses)
				{
					resultStringBuilder.Append(' ');
					whenClause.PrettyPrint(context, resultStringBuilder);
				}

				if (this.ElseClause != null)
				{
					// When the layout records no line break before the keyword, a single space
					// keeps it apart from the text before it.
					if(!context.AddNewLines(elseLayout, resultStringBuilder))
                        resultStringBuilder.Append(' ');
					resultStringBuilder.Append(ParsedSqlAst.GetKeyword(ElseLayout, "else"));
					resultStringBuilder.Append(' ');
					this.ElseClause.PrettyPrint(context, resultStringBuilder);
				}

                // Same rule for "end": a recorded line break takes the place of the separating
                // space.
                if (!context.AddNewLines(endLayout, resultStringBuilder))
				    resultStringBuilder.Append(' ');
					
				resultStringBuilder.Append(ParsedSqlAst.GetKeyword(EndLayout, "end"));
			}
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
