/*
 * The two union kinds: UnionAll, which in SQL keeps duplicate rows, and Union, which in SQL
 * removes them.
 */
namespace Elteno.Dxp.Data
{
	internal enum InternalUnionType
	{
		UnionAll,
		Union
	}
}
