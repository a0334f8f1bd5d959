/*
 * Chooses whether import queries run one after another or in parallel.
 */
namespace Elteno.Dxp.Data.Access.Loader
{
	internal enum ImportQueryExecutionMode
	{
		Serial,
		Parallel
	}
}
