/*
 * Orders expressions by their StructuralCompareTo, so expression trees can key sorted collections.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx
{
	internal sealed class ExpressionStructuralComparer : IComparer<Expression>
	{
		public int Compare(Expression x, Expression y)
		{
			return x.StructuralCompareTo(y);
		}
	}
}
