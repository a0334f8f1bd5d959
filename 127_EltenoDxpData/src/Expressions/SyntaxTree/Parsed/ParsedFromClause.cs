/*
 * Represents a FROM clause: a required table definition followed by zero or more unpivot
 * expressions. Equality and hashing compare the unpivots in order and then the tables. Printing
 * emits the keyword, the tables and each unpivot in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable]
	[NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedFromClause : ParsedSqlAst
	{
		private readonly ParsedTableDefinition sourceTables;

		private readonly List<ParsedUnpivotExpression> unpivotExpressions;

		/// <summary>
		/// Height is one above the taller of the table definition and the tallest unpivot; the fold
		/// starts at 0, so with no unpivots it is 1 + sourceTables.Height.
		/// </summary>
		public override int Height => 1 + Math.Max(sourceTables.Height, unpivotExpressions.Aggregate(0, (int h, ParsedUnpivotExpression node) => Math.Max(h, node.Height)));

		public ParsedTableDefinition SourceTables => sourceTables;

		public List<ParsedUnpivotExpression> UnpivotExpressions => unpivotExpressions;

		public ParsedFromClause(ParsedTableDefinition source, IEnumerable<ParsedUnpivotExpression> unpivotExpressions = null)
		{
			Robustness.ValidateArgumentNotNull("source", source);
			sourceTables = source;
			// The unpivots are copied into a new list, so later changes to the caller's sequence
			// do not reach this clause; null means there are none.
			this.unpivotExpressions = new List<ParsedUnpivotExpression>();
			if (unpivotExpressions != null)
			{
				this.unpivotExpressions.AddRange(unpivotExpressions);
			}
		}

		public override bool Equals(object obj)
		{
			ParsedFromClause parsedFromClause = obj as ParsedFromClause;
			if (parsedFromClause == null)
			{
				return false;
			}
			// Order matters: the same unpivots in a different order make two clauses unequal.
			if (parsedFromClause.UnpivotExpressions.Count != UnpivotExpressions.Count)
			{
				return false;
			}
			for (int i = 0; i < UnpivotExpressions.Count; i++)
			{
				if (!parsedFromClause.UnpivotExpressions[i].Equals(UnpivotExpressions[i]))
				{
					return false;
				}
			}
			return parsedFromClause.sourceTables.Equals(sourceTables);
		}

		public override int GetHashCode()
		{
			// With no unpivots the hash is 23 * 37 + tables hash = 851 + tables hash. Each unpivot
			// then multiplies by 37 and adds its own hash, in order.
			int hash = 23;
			hash = hash * 37 + sourceTables.GetHashCode();
			foreach (ParsedUnpivotExpression unpivotExpression in UnpivotExpressions)
			{
				hash = hash * 37 + unpivotExpression.GetHashCode();
			}
			return hash;
		}

		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			resultStringBuilder.Append("from");
			resultStringBuilder.Append(' ');
			sourceTables.PrettyPrint(context, resultStringBuilder);
			// A space always follows the tables, and the unpivots are appended back to back with
			// nothing between them.
			resultStringBuilder.Append(' ');
			foreach (ParsedUnpivotExpression unpivotExpression in UnpivotExpressions)
			{
				unpivotExpression.PrettyPrint(context, resultStringBuilder);
			}
		}

		protected override void AcceptCore(IParsedSqlAstVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
