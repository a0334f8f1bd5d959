/*
 * Represents an ORDER BY clause as an ordered, non-empty list of sort specifications. The
 * constructor copies the input, requires at least one entry and rejects any sort key that appears
 * twice. Printing writes the specifications in their given order after the ORDER BY keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[Serializable, NotPersisted]
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedOrderByClause: ParsedSqlAst
	{
		private readonly ImmutableList<ParsedSortSpecification> sortSpecifications;


		public ParsedOrderByClause(IEnumerable<ParsedSortSpecification> sortSpecifications)
		{
			this.sortSpecifications = new ImmutableList<ParsedSortSpecification>(sortSpecifications);
			Robustness.Validate(SortSpecifications.Count > 0, "Order by clause should contain at least one sort specification");
			// Keys are compared by their string form without regard to case, so sort keys that
			// print as Sales and sales count as the same, and the second one throws with a user
			// message naming it.
			var keysToCheck = new Set<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var sortSpecification in this.sortSpecifications)
			{
				if (keysToCheck.Contains(sortSpecification.SortKey.ToString()))
				{
					throw ExceptionHelper.SetUserMessage(
						new ExpressionParseException("Can not use the same sort key multiple times in a order by clause"),
						Properties.Resources.Expression_MultipleReferencesInOrderBy, sortSpecification.SortKey);
				}
				keysToCheck.Add(sortSpecification.SortKey.ToString());
			}
		}


		public override Int32 Height
		{
			// One more than the tallest sort specification.
			get { return 1 + MaxHeight(sortSpecifications); }
		}


		public ImmutableList<ParsedSortSpecification> SortSpecifications
		{
			get { return sortSpecifications; }
		}


		public override void PrettyPrint(PrettyPrintContext context, StringBuilder resultStringBuilder)
		{
			resultStringBuilder.Append("ORDER BY");
			resultStringBuilder.Append(' ');
			// The first entry is printed without a leading comma; the constructor's non-empty
			// check is what makes index 0 valid.
			SortSpecifications[0].PrettyPrint(context, resultStringBuilder);
			for (int i = 1; i < SortSpecifications.Count; i++)
			{
				resultStringBuilder.Append(", ");
				SortSpecifications[i].PrettyPrint(context, resultStringBuilder);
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
