/*
 * An item that turns itself into a SQL where expression, built with the factory it is given.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Modeling
{
	[DoNotUseOutsideAssembly]
	internal interface IWhereExpressionItem
	{
		SqlExpression CreateWhereExpression(WhereExpressionFactory factory);
	}
}
