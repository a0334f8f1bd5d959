/*
 * Names hash versions for compatibility: two earlier ones and Current.
 */
namespace Elteno.Dxp.Data.Collections
{
	internal enum CompatibilityHashVersion
	{
		Pre50,
		Pre60,
		Current
	}
}
